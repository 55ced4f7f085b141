/*
 * Turns a template file into a SkinTree of SkinNode objects. The public Parse reads the file for
 * the given skin and replaces each INCLUDE comment with the named file's text. It then hands the
 * whole text to the private Parse, which splits it into text, tag, language and variable nodes. IF
 * and LOOP tags open a subtree that takes the following nodes until END or ENDIF returns to its
 * parent. The public Parse sets _SkinName, and GetSkinText reads it, so it must be set before any
 * file is read.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Velvara.Common;
using Velvara.Template.Model;

namespace Velvara.Template
{
    public class SkinExec
    {
        private string _SkinName;

        /// <summary>
        /// 获取 Skin Template 内容
        /// </summary>
        private string GetSkinText(string strFileName)
        {
            // Looks under Themes\{theme}\{skin} first and falls back to Themes\Default with the
            // same file name; File.ReadAllText throws if that fallback file is missing too.
            string strSkinPath = Path.Combine(Path.Combine(Factory.RootPath,
                string.Format("Themes\\{0}\\{1}", SiteLoad.Scheme.Theme, _SkinName)), strFileName);
            if (!File.Exists(strSkinPath))
            {
                strSkinPath = Path.Combine(Path.Combine(Factory.RootPath, "Themes\\Default"), strFileName);
            }
            return File.ReadAllText(strSkinPath);
        }

        /// <summary>
        /// Skin 参数正则模式串
        /// </summary>
        private readonly string[] RexPat = new string[]{
         @"(<!--\s*(?<RUN>ELSE|ENDIF|END|ELSEIF|IF|LOOP)\s*(?<EXE>.*?)\s*-->)",//RUN
         "({Lan\\[\\\"(?<LAN>[a-zA-Z0-9]+)\\\"\\]\\})",//Language
         "({(?<VAL>[a-zA-Z0-9_.]+)\\})"//Variables
     };

        readonly string IncPat = @"(<!--\s*INCLUDE\s+(?<INCLUDE>.*?)\s*-->)";

        /// <summary>
        /// 对指定的内容解析成Skin类型对象
        /// </summary>
        private SkinTree<SkinNode> Parse(string strSkinText)
        {
            SkinTree<SkinNode> oTree = new SkinTree<SkinNode>();
            // The three patterns are joined as alternatives, so each match fills only one of the
            // RUN, LAN or VAL groups and the others read as empty; Singleline lets an IF or LOOP
            // argument span lines.
            Regex oRegex = new Regex(string.Join("|", RexPat), RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // currTree is where new nodes are added; it moves down on IF, LOOP and ELSE and back
            // up on END and ENDIF.
            SkinTreeNode<SkinNode> currTree = oTree;

            int intPrevIndex = 0;

            foreach (Match oMatch in oRegex.Matches(strSkinText))
            {
                string strRUN = oMatch.Groups["RUN"].Value.ToUpper();
                string strEXE = oMatch.Groups["EXE"].Value;

                string strLAN = oMatch.Groups["LAN"].Value;
                string strVAL = oMatch.Groups["VAL"].Value;

                int tIndex = oMatch.Index;
                // Text between the previous match's end and this match becomes one text node, so
                // the literal parts of the template come through unchanged.
                if (tIndex > intPrevIndex)
                {
                    currTree.AddChild(new TxtSkinNode(strSkinText.Substring(intPrevIndex, tIndex - intPrevIndex)));
                }

                if (strRUN.Length > 0)
                {
                    switch (strRUN)
                    {
                        case "IF":
                            currTree = currTree.AddChild(new ConSkinNode(strEXE));
                            break;
                        case "LOOP":
                            currTree = currTree.AddChild(new TblSkinNode(strEXE));
                            break;
                        case "END":
                            currTree = currTree.Parent;
                            break;
                        case "ENDIF":
                            currTree = currTree.Parent;
                            break;
                        case "ELSE":
                            // ELSE closes the open IF and opens a sibling condition on the negated
                            // name, e.g. IF Logged becomes !Logged and IF !Logged becomes Logged; the
                            // ELSE block still needs its own closing tag.
                            if (!(currTree.Content is ConSkinNode)) throw new Exception("无效的 ELSE 模块");
                            string elseVal = currTree.Content.Value.StartsWith("!") ? currTree.Content.Value.Substring(1) : string.Format("!{0}", currTree.Content.Value);
                            currTree = currTree.Parent;//ELSE IF 无法处理
                            currTree = currTree.AddChild(new ConSkinNode(elseVal));
                            break;
                    }
                }
                if (strLAN.Length > 0)
                {
                    currTree.AddChild(new LanSkinNode(strLAN));
                }
                if (strVAL.Length > 0)
                {
                    currTree.AddChild(new VarSkinNode(strVAL));
                }
                intPrevIndex = oMatch.Index + oMatch.Length;
            }
            // Text after the last tag, or the whole text when there are no tags, becomes the final
            // node.
            if (intPrevIndex < strSkinText.Length)
            {
                currTree.AddChild(new TxtSkinNode(strSkinText.Substring(intPrevIndex)));
            }
            return oTree;
        }

        public SkinTree<SkinNode> Parse(string strSkinName, string strFileName)
        {
            this._SkinName = strSkinName;
            string strSkinText = GetSkinText(strFileName);


            MatchEvaluator mEvaluator = new MatchEvaluator(IncludeHandler);
            // Inclusion runs once, before parsing, and the inserted text is not scanned again, so
            // INCLUDE tags inside an included file stay as literal text.
            strSkinText = Regex.Replace(strSkinText, IncPat, mEvaluator, RegexOptions.IgnoreCase);

            return Parse(strSkinText);
        }


        private string IncludeHandler(Match token)
        {
            string strVal = token.Groups["INCLUDE"].Value;
            if (!string.IsNullOrEmpty(strVal))
            {
                // GetSkinText resolves the path under the same skin, so an included file also
                // falls back to the default theme.
                return GetSkinText(strVal);
            }
            return string.Empty;
        }
    }
}
