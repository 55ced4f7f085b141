// Stand-in for Microsoft SQL Server (stubs/): speaks enough TDS for Mono's SqlClient on loopback and runs the SQL on SQLite. Not part of the site.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStub;

enum TokenKind { Space, Str, Ident, Word, Punct }
readonly record struct Token(TokenKind Kind, string Text);
enum ColumnType { TinyInt, SmallInt, Int, BigInt, Bit, DateTime, Float, NVarChar, VarBinary }

// One connection's SQLite side: the current database, T-SQL statements and their TDS results.
sealed class Engine : IDisposable
{
    public static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };
    static readonly object CreateLock = new object();
    readonly string dir;
    SqliteConnection conn;
    public string Database { get; private set; }

    public Engine(string dir) { this.dir = dir; }
    public void Dispose() => conn?.Dispose();

    static IEnumerable<string> DatabaseNames(string dir) =>
        Directory.GetFiles(dir).Where(f => f.EndsWith(".db", StringComparison.Ordinal)).Select(Path.GetFileNameWithoutExtension);

    public static string FindDatabase(string dir, string name) =>
        DatabaseNames(dir).FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));

    static SqliteConnection Connect(string dir, string name, SqliteOpenMode mode)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(dir, name + ".db"), Mode = mode, Pooling = false }.ToString());
        c.Open();
        raw.sqlite3_busy_timeout(c.Handle, 30000);
        return c;
    }

    public static void CreateFile(string dir, string name)
    {
        using var c = Connect(dir, name, SqliteOpenMode.ReadWriteCreate);
        raw.sqlite3_exec(c.Handle, "PRAGMA journal_mode=WAL");
    }

    public void Open(string name)
    {
        var c = Connect(dir, name, SqliteOpenMode.ReadWrite);
        c.CreateFunction("getdate", () => Tds.FormatDate(DateTime.Now));
        conn?.Dispose();
        conn = c;
        Database = name;
    }

    // Runs a batch (or sp_executesql's statement) and writes its tokens: one DONE (DONEINPROC in an RPC) per statement.
    public void Run(string sql, Dictionary<string, object> prms, TdsWriter w, bool rpc, bool moreAfter)
    {
        var statements = Split(Lex(sql));
        bool failed = false;
        // The first failing statement ends the batch here, whereas SQL Server goes on after
        // statement-level errors such as a duplicate key or a NULL in a NOT NULL column.
        for (int i = 0; i < statements.Count && !failed; i++)
        {
            var part = new TdsWriter();
            try
            {
                var (status, cmd, count) = Execute(statements[i], prms, part);
                w.Append(part);
                bool last = !rpc && i == statements.Count - 1;
                w.Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(status | (last ? 0 : Tds.DoneMore)), cmd, count);
            }
            catch (Exception e)
            {
                w.Error(e as SqlError ?? new SqlError(50000, e.Message));
                failed = true;
            }
        }
        if (rpc)
        {
            if (!failed) { w.B(0x79); w.I32(0); }
            w.Done(0xFE, (ushort)((failed ? Tds.DoneError : 0) | (moreAfter ? Tds.DoneMore : 0)), 0, 0);
        }
        else if (failed || statements.Count == 0) w.Done(0xFD, failed ? Tds.DoneError : (ushort)0, 0, 0);
    }

    (ushort status, ushort cmd, long count) Execute(List<Token> t, Dictionary<string, object> prms, TdsWriter w)
    {
        var sig = Enumerable.Range(0, t.Count).Where(k => t[k].Kind != TokenKind.Space).ToList();
        string Up(int k) => k >= 0 && k < sig.Count ? t[sig[k]].Text.ToUpperInvariant() : "";
        if (Up(0) == "USE" && sig.Count >= 2)
        {
            string name = Unquote(t[sig[1]]);
            string found = FindDatabase(dir, name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
            string old = Database;
            Open(found);
            w.EnvChange(1, found, old);
            w.Message(false, 5701, 0, $"Changed database context to '{found}'.");
            return (0, 0, 0);
        }
        if (Up(0) == "CREATE" && Up(1) == "DATABASE" && sig.Count >= 3)
        {
            string name = Unquote(t[sig[2]]);
            // Names over 120 characters, names starting with a dot, and names holding a character
            // not allowed in a file name are refused here. SQL Server takes bracketed names of up
            // to 128 characters.
            if (name.Length == 0 || name.Length > 120 || name.StartsWith('.') || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new SqlError(50000, $"The stub cannot keep a database named '{name}' as a file.");
            lock (CreateLock)
            {
                if (FindDatabase(dir, name) != null)
                    throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
                CreateFile(dir, name);
            }
            return (0, 0, 0);
        }
        string sql = Translate(t, sig, Up, out bool sysdatabases);
        if (Program.Log) Console.Error.WriteLine($"[{Database}] {sql}");
        if (sysdatabases) RefreshSysDatabases();
        return Sqlite(sql, Up(0), prms, w);
    }

    // Only what SQLite reads differently: SELECT TOP n, 'True'/'False' against bit columns, IDENTITY primary keys, (max) lengths,
    // SCOPE_IDENTITY(), master..sysdatabases; and n(var)char(n) columns get a length check, as SQL Server refuses longer values.
    string Translate(List<Token> t, List<int> sig, Func<int, string> Up, out bool sysdatabases)
    {
        var o = t.Select(x => x.Text).ToArray();
        void Blank(int k) => o[sig[k]] = "";
        sysdatabases = false;

        string limit = null;
        int top = Up(1) == "DISTINCT" ? 2 : 1;
        bool IsCount(int k) => k < sig.Count && (Up(k).All(char.IsDigit) || Up(k).StartsWith('@')) && Up(k).Length > 0;
        if (Up(0) == "SELECT" && Up(top) == "TOP")
        {
            if (IsCount(top + 1)) { limit = o[sig[top + 1]]; Blank(top); Blank(top + 1); }
            else if (Up(top + 1) == "(" && IsCount(top + 2) && Up(top + 3) == ")") { limit = o[sig[top + 2]]; for (int k = top; k <= top + 3; k++) Blank(k); }
        }

        HashSet<string> bitColumns = null;
        bool IsBitColumn(int k) => k >= 0 && k < sig.Count && t[sig[k]].Kind is TokenKind.Ident or TokenKind.Word &&
            (bitColumns ??= BitColumns()).Contains(Unquote(t[sig[k]]));
        bool Compared(int op, int col) => Up(op) is "=" or "<>" or "!=" && IsBitColumn(col);
        for (int k = 0; k < sig.Count; k++)
        {
            var tok = t[sig[k]];
            if (tok.Kind == TokenKind.Str && Unquote(tok).ToLowerInvariant() is var v && (v == "true" || v == "false") && (Compared(k - 1, k - 2) || Compared(k + 1, k + 2)))
                o[sig[k]] = v == "true" ? "1" : "0";
            if (Up(k) == "MAX" && Up(k - 1) == "(" && Up(k + 1) == ")" && (Up(k - 2).EndsWith("CHAR") || Up(k - 2).EndsWith("BINARY")))
                o[sig[k]] = "2147483647"; // nvarchar(max): SQLite wants a number there
            if (Up(k) == "SCOPE_IDENTITY" && Up(k + 1) == "(")
                o[sig[k]] = "last_insert_rowid"; // the connection's last IDENTITY value, as a batch reads it after its INSERT
            if (tok.Kind is TokenKind.Ident or TokenKind.Word && Unquote(tok).Equals("sysdatabases", StringComparison.OrdinalIgnoreCase))
            {
                for (int j = k; Up(j - 1) == ".";)
                {
                    Blank(--j);
                    if (j > 0 && Up(j - 1) != "." && t[sig[j - 1]].Kind is TokenKind.Ident or TokenKind.Word) Blank(--j);
                }
                o[sig[k]] = "temp.sysdatabases";
                sysdatabases = true;
            }
        }

        if (Up(0) == "CREATE" && Up(1) == "TABLE")
        {
            void Column(int s, int e)
            {
                if (s < 0 || e - s < 2) return;
                var words = Enumerable.Range(s, e - s).Select(Up).ToList();
                int pk = words.IndexOf("PRIMARY");
                // IDENTITY numbers values only together with PRIMARY KEY, and its seed and
                // increment are dropped, so values start at 1 and step by 1. SQL Server honours
                // IDENTITY(seed, increment) on any integer column.
                if (words.Contains("IDENTITY") && pk > 0 && pk + 1 < words.Count && words[pk + 1] == "KEY")
                {
                    o[sig[s + 1]] = "INTEGER PRIMARY KEY AUTOINCREMENT";
                    for (int k = s + 2; k < e; k++) Blank(k);
                }
                else if (words[1] is "NVARCHAR" or "VARCHAR" or "NCHAR" or "CHAR" && e - s >= 5 && words[2] == "(" && int.TryParse(words[3], out int n) && words[4] == ")")
                    o[sig[e - 1]] += $" CONSTRAINT [stub_length] CHECK (length({o[sig[s]]}) <= {n})"; // SQL Server refuses longer values
            }
            for (int k = 2, depth = 0, start = -1; k < sig.Count; k++)
            {
                string u = Up(k);
                if (u == "(" && ++depth == 1) start = k + 1;
                else if (u == ")" && --depth == 0) { Column(start, k); start = -1; }
                else if (u == "," && depth == 1) { Column(start, k); start = k + 1; }
            }
        }
        if (limit != null) o[sig[^1]] += " LIMIT " + limit;
        return string.Concat(o);
    }

    HashSet<string> BitColumns()
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in Query("SELECT p.name FROM sqlite_schema m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND lower(trim(p.type)) = 'bit'"))
            set.Add((string)row[0]);
        return set;
    }

    void RefreshSysDatabases()
    {
        var sb = new StringBuilder("CREATE TEMP TABLE IF NOT EXISTS sysdatabases(name nvarchar(128) COLLATE NOCASE, dbid smallint); DELETE FROM temp.sysdatabases;");
        int next = SystemDatabases.Length + 1;
        foreach (var name in DatabaseNames(dir).OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
        {
            int id = Array.FindIndex(SystemDatabases, s => s.Equals(name, StringComparison.OrdinalIgnoreCase)) + 1;
            sb.Append($"INSERT INTO temp.sysdatabases VALUES('{name.Replace("'", "''")}', {(id > 0 ? id : next++)});");
        }
        if (raw.sqlite3_exec(conn.Handle, sb.ToString()) != raw.SQLITE_OK) throw Failure();
    }

    SqlError Failure()
    {
        string m = raw.sqlite3_errmsg(conn.Handle).utf8_to_string();
        if (m.StartsWith("CHECK constraint failed: stub_length")) return new SqlError(8152, "String or binary data would be truncated.");
        // Only the error number is mapped, and the text stays in SQLite's wording, unlike SQL
        // Server's messages for these numbers.
        int number = m.StartsWith("no such table") ? 208 : m.StartsWith("no such column") ? 207 : m.Contains("syntax error") ? 102
            : m.StartsWith("UNIQUE constraint") ? 2627 : m.StartsWith("NOT NULL constraint") ? 515 : m.Contains("already exists") ? 2714 : 50000;
        return new SqlError(number, m);
    }

    List<object[]> Query(string sql)
    {
        sqlite3_stmt stmt = null;
        try { return Step(sql, null, out stmt, out _); }
        finally { stmt?.Dispose(); }
    }

    List<object[]> Step(string sql, Dictionary<string, object> prms, out sqlite3_stmt stmt, out int columns)
    {
        if (raw.sqlite3_prepare_v2(conn.Handle, sql, out stmt, out string _) != raw.SQLITE_OK) throw Failure();
        columns = stmt.IsInvalid ? 0 : raw.sqlite3_column_count(stmt);
        var rows = new List<object[]>();
        if (stmt.IsInvalid) return rows;
        for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
        {
            string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
            if (name == null || name[0] != '@' || name.StartsWith("@@")) throw new SqlError(102, $"Incorrect syntax near '{name ?? "?"}'.");
            if (prms == null || !prms.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            _ = v switch
            {
                null => raw.sqlite3_bind_null(stmt, i),
                long l => raw.sqlite3_bind_int64(stmt, i, l),
                _ => raw.sqlite3_bind_text(stmt, i, (string)v),
            };
        }
        int rc;
        while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
        {
            var row = new object[columns];
            for (int c = 0; c < columns; c++)
                row[c] = raw.sqlite3_column_type(stmt, c) switch
                {
                    raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c),
                    raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
                    raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(),
                    raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
                    _ => null,
                };
            rows.Add(row);
        }
        if (rc != raw.SQLITE_DONE) { var e = Failure(); stmt.Dispose(); throw e; }
        return rows;
    }

    (ushort, ushort, long) Sqlite(string sql, string verb, Dictionary<string, object> prms, TdsWriter w)
    {
        sqlite3_stmt stmt = null;
        try
        {
            var rows = Step(sql, prms, out stmt, out int columns);
            if (columns > 0)
            {
                WriteResult(stmt, columns, rows, w);
                return (Tds.DoneCount, 0xC1, rows.Count);
            }
            ushort cmd = verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
            return cmd == 0 ? ((ushort)0, (ushort)0, 0L) : (Tds.DoneCount, cmd, raw.sqlite3_changes(conn.Handle));
        }
        finally { stmt?.Dispose(); }
    }

    void WriteResult(sqlite3_stmt stmt, int columns, List<object[]> rows, TdsWriter w)
    {
        var types = new ColumnType[columns];
        var pad = new int[columns];
        w.B(0x81); w.U16(columns);
        for (int c = 0; c < columns; c++)
        {
            // Every text column is described as nvarchar(max) and decimal or money columns as
            // float, whatever the declaration. SQL Server reports the declared type and length.
            types[c] = FromDeclaration(raw.sqlite3_column_decltype(stmt, c).utf8_to_string(), out pad[c]) ?? FromValues(rows, c);
            w.I32(0); w.U16(1);
            switch (types[c])
            {
                case ColumnType.TinyInt: w.B(0x26); w.B(1); break;
                case ColumnType.SmallInt: w.B(0x26); w.B(2); break;
                case ColumnType.Int: w.B(0x26); w.B(4); break;
                case ColumnType.BigInt: w.B(0x26); w.B(8); break;
                case ColumnType.Bit: w.B(0x68); w.B(1); break;
                case ColumnType.DateTime: w.B(0x6F); w.B(8); break;
                case ColumnType.Float: w.B(0x6D); w.B(8); break;
                case ColumnType.NVarChar: w.B(0xE7); w.U16(0xFFFF); w.Bytes(Tds.Collation); break;
                case ColumnType.VarBinary: w.B(0xA5); w.U16(0xFFFF); break;
            }
            string name = raw.sqlite3_column_name(stmt, c).utf8_to_string() ?? "";
            w.BVarChar(name.Length > 128 ? name.Substring(0, 128) : name);
        }
        foreach (var row in rows)
        {
            w.B(0xD1);
            for (int c = 0; c < columns; c++) WriteValue(w, types[c], row[c], pad[c]);
        }
    }

    static ColumnType? FromDeclaration(string d, out int pad)
    {
        pad = 0;
        if (string.IsNullOrWhiteSpace(d)) return null;
        d = d.Trim().ToLowerInvariant();
        var fixedChar = Regex.Match(d, @"^n?char\s*\(\s*(\d+)\s*\)$");
        if (fixedChar.Success) { pad = int.Parse(fixedChar.Groups[1].Value); return ColumnType.NVarChar; }
        if (d.Contains("char") || d.Contains("text") || d.Contains("clob") || d.Contains("xml") || d.Contains("uniqueidentifier") || d == "sysname") return ColumnType.NVarChar;
        if (d.Contains("binary") || d.Contains("image") || d.Contains("blob")) return ColumnType.VarBinary;
        if (d == "bigint" || d == "integer") return ColumnType.BigInt;
        if (d == "tinyint") return ColumnType.TinyInt;
        if (d == "smallint") return ColumnType.SmallInt;
        if (d.Contains("int")) return ColumnType.Int;
        if (d == "bit") return ColumnType.Bit;
        if (d.StartsWith("datetime") || d == "date" || d == "smalldatetime") return ColumnType.DateTime;
        if (d.Contains("real") || d.Contains("floa") || d.Contains("doub") || d.Contains("dec") || d.Contains("numeric") || d.Contains("money")) return ColumnType.Float;
        return null;
    }

    static readonly Regex StoredDate = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");

    static ColumnType FromValues(List<object[]> rows, int c)
    {
        bool any = false, ints = true, numbers = true, blobs = true, fitsInt = true, dates = true;
        foreach (var row in rows)
        {
            var v = row[c];
            if (v == null) continue;
            any = true;
            if (v is long l) { blobs = false; fitsInt &= l >= int.MinValue && l <= int.MaxValue; }
            else if (v is double) { ints = blobs = false; }
            else if (v is byte[]) { ints = numbers = false; }
            else ints = numbers = blobs = false;
            dates &= v is string s && StoredDate.IsMatch(s); // e.g. MAX([LastTime]) has no declared type
        }
        return !any ? ColumnType.Int : ints ? (fitsInt ? ColumnType.Int : ColumnType.BigInt) : numbers ? ColumnType.Float : blobs ? ColumnType.VarBinary : dates ? ColumnType.DateTime : ColumnType.NVarChar;
    }

    static SqlError ConversionError(object v, string type) => v is string s
        ? new SqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type {type}.")
        : new SqlError(529, $"Explicit conversion from data type {(v is double ? "float" : "varbinary(max)")} to {type} is not allowed.");

    static void WriteValue(TdsWriter w, ColumnType type, object v, int pad)
    {
        var inv = CultureInfo.InvariantCulture;
        if (v == null)
        {
            if (type is ColumnType.NVarChar or ColumnType.VarBinary) w.I64(-1); else w.B(0);
            return;
        }
        switch (type)
        {
            case ColumnType.TinyInt: case ColumnType.SmallInt: case ColumnType.Int: case ColumnType.BigInt:
            {
                string name = type.ToString().ToLowerInvariant();
                long l = v switch
                {
                    long x => x,
                    double x => (long)x,
                    string s when long.TryParse(s.Trim(), NumberStyles.Integer, inv, out long x) => x,
                    _ => throw ConversionError(v, name),
                };
                int size = type switch { ColumnType.TinyInt => 1, ColumnType.SmallInt => 2, ColumnType.Int => 4, _ => 8 };
                if (type == ColumnType.TinyInt ? l is < 0 or > 255 : size < 8 && (l < -(1L << (size * 8 - 1)) || l >= 1L << (size * 8 - 1)))
                    throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {name}.");
                w.B((byte)size);
                for (int i = 0; i < size; i++) w.B((byte)(l >> (8 * i)));
                break;
            }
            case ColumnType.Bit:
            {
                bool b = v switch
                {
                    long x => x != 0,
                    double x => x != 0,
                    string s when s.Trim() is "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) => true,
                    string s when s.Trim() is "0" || s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) => false,
                    _ => throw ConversionError(v, "bit"),
                };
                w.B(1); w.B(b ? (byte)1 : (byte)0);
                break;
            }
            case ColumnType.DateTime:
            {
                DateTime d = v switch
                {
                    string s when DateTime.TryParseExact(s.Trim(), new[] { Tds.DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" }, inv, DateTimeStyles.None, out var x) => x,
                    string s when DateTime.TryParse(s, inv, DateTimeStyles.None, out var x) => x,
                    long x => Tds.Base1900.AddDays(x),
                    double x => Tds.Base1900.AddDays(x),
                    string => throw new SqlError(241, "Conversion failed when converting date and/or time from character string."),
                    _ => throw ConversionError(v, "datetime"),
                };
                var (days, ticks) = Tds.ToSqlDateTime(d);
                w.B(8); w.I32(days); w.I32((int)ticks);
                break;
            }
            case ColumnType.Float:
            {
                double d = v switch
                {
                    long x => x,
                    double x => x,
                    string s when double.TryParse(s.Trim(), NumberStyles.Float, inv, out var x) => x,
                    _ => throw ConversionError(v, "float"),
                };
                w.B(8); w.I64(BitConverter.DoubleToInt64Bits(d));
                break;
            }
            case ColumnType.NVarChar:
            {
                string s = v switch { long x => x.ToString(inv), double x => x.ToString("R", inv), byte[] b => "0x" + Convert.ToHexString(b), _ => (string)v };
                w.Plp(Encoding.Unicode.GetBytes(s.Length < pad ? s.PadRight(pad) : s));
                break;
            }
            case ColumnType.VarBinary:
                w.Plp(v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, inv)));
                break;
        }
    }

    static string Unquote(Token t) => t.Kind switch
    {
        TokenKind.Str => t.Text.Length >= 2 ? t.Text[1..^1].Replace("''", "'") : t.Text,
        TokenKind.Ident when t.Text.StartsWith('[') => t.Text.Substring(1, t.Text.Length - (t.Text.Length > 1 && t.Text.EndsWith(']') ? 2 : 1)).Replace("]]", "]"),
        TokenKind.Ident => t.Text.Trim('"').Replace("\"\"", "\""),
        _ => t.Text,
    };

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c is '_' or '@' or '#' or '$';

    static int Close(string s, int i, char q)
    {
        for (i++; i < s.Length; i++)
            if (s[i] == q) { if (i + 1 < s.Length && s[i + 1] == q) i++; else return i + 1; }
        return s.Length;
    }

    static List<Token> Lex(string s)
    {
        var r = new List<Token>();
        for (int i = 0, n = s.Length; i < n;)
        {
            int st = i;
            char c = s[i], nx = i + 1 < n ? s[i + 1] : '\0';
            TokenKind k;
            if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; k = TokenKind.Space; }
            else if (c == '-' && nx == '-') { while (i < n && s[i] != '\n') i++; k = TokenKind.Space; }
            else if (c == '/' && nx == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; k = TokenKind.Space; }
            else if (c == '\'' || (c is 'N' or 'n' && nx == '\'')) { if (c != '\'') st = ++i; i = Close(s, i, '\''); k = TokenKind.Str; }
            else if (c == '[') { i = Close(s, i, ']'); k = TokenKind.Ident; }
            else if (c == '"') { i = Close(s, i, '"'); k = TokenKind.Ident; }
            else if (IsWordChar(c)) { while (i < n && IsWordChar(s[i])) i++; k = TokenKind.Word; }
            else { i += i + 1 < n && s.Substring(i, 2) is "<>" or "!=" or ">=" or "<=" or "||" ? 2 : 1; k = TokenKind.Punct; }
            r.Add(new Token(k, s.Substring(st, i - st)));
        }
        return r;
    }

    static List<List<Token>> Split(List<Token> tokens)
    {
        var result = new List<List<Token>>();
        var current = new List<Token>();
        foreach (var t in tokens.Append(new Token(TokenKind.Punct, ";")))
        {
            if (t.Kind != TokenKind.Punct || t.Text != ";") { current.Add(t); continue; }
            if (current.Any(x => x.Kind != TokenKind.Space)) result.Add(current);
            current = new List<Token>();
        }
        return result;
    }
}
