/*
 * Renders a template to a string by walking its parsed tree with values the page has set
 * beforehand. Callers fill three static dictionaries: SetBlock gives loop pass counts, SetElect
 * condition flags and SetLabel variable text. They then call RunParse, which takes the tree from a
 * per-file cache, renders it recursively and clears those dictionaries. A stack of SkinData tracks
 * the open loops, so a name like Item.Title resolves to a per-pass key such as Item.Title_2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Velvara.Common;
using Velvara.Template.Model;

namespace Velvara.Template
{
    public static class SkinTheme
    {
        /// <summary>
        /// Read by GetSkinTree only when a file is parsed for the first time; trees already cached
        /// keep the skin they were parsed with.
        /// </summary>
        private static string _SkinName;

        public static string SkinName
        {
            set { _SkinName = value; }
        }

        /// <summary>
        /// 设置分块循环
        /// </summary>
        public static void SetBlock(string strLab, int intNums)
        {
            // Inserts or overwrites. A count of zero or below, or a name that was never set, makes
            // the matching LOOP render nothing.
            if (_BlockCache.ContainsKey(strLab))
                _BlockCache[strLab] = intNums;
            else
                _BlockCache.Add(strLab, intNums);
        }
        /// <summary>
        /// 设置判断项内容
        /// </summary>
        public static void SetElect(string strLab, bool bolVal)
        {
            // A condition name that was never set counts as false, so its negated form !name
            // counts as true.
            if (_ElectCache.ContainsKey(strLab))
                _ElectCache[strLab] = bolVal;
            else
                _ElectCache.Add(strLab, bolVal);
        }
        /// <summary>
        /// 设置自定义标签
        /// </summary>
        public static void SetLabel(string strLab, string strVal)
        {
            if (_LabelCache.ContainsKey(strLab))
                _LabelCache[strLab] = strVal;
            else
                _LabelCache.Add(strLab, strVal);
        }

        #region 运行解析
        /// <summary>
        /// 执行运行模板内容
        /// </summary>
        public static string RunParse(string strFileName)
        {
            // Values set by the page are cleared after rendering, even when it fails, so that they
            // never leak into the next page; parsed trees are kept.
            try
            {
                return RunParse(GetSkinTree(strFileName), null, strFileName);
            }
            finally
            {
                _LabelCache.Clear();
                _BlockCache.Clear();
                _ElectCache.Clear();
            }
        }

        /// <summary>
        /// 递归运行模板
        /// </summary>
        private static string RunParse(SkinTreeNode<SkinNode> oTree, List<SkinData> cTable, string strFileName)
        {
            // The top-level call starts an empty loop stack. Recursive calls share that one list,
            // so an entry pushed for a LOOP is popped by the nested call that renders it.
            if (cTable == null) cTable = new List<SkinData>();

            bool bolLoop = false;
            int intBlockNums = 1;
            if (oTree.Content is TblSkinNode)
            {
                // A LOOP subtree is rendered only after the caller has pushed its SkinData, so the
                // top of the stack gives the pass count. IF subtrees and the root render once and
                // pop nothing.
                bolLoop = cTable.Count > 0;
                intBlockNums = bolLoop ? cTable[cTable.Count - 1].Count : 1;
                //动态生成的已经生成过不再生成
                if (string.IsNullOrEmpty(PostSkin))
                {
                    // Rebuilds the loop body as template text. Variables go back inside braces,
                    // and other nodes, including language and nested LOOP nodes, add only their
                    // Value. Condition nodes add their direct children in the same way but not
                    // themselves or anything deeper.
                    StringBuilder tStrBuilder = new StringBuilder();
                    foreach (var tree in oTree.Childs)
                    {
                        if (tree.Content is ConSkinNode)
                        {
                            foreach (var tt in tree.Childs)
                            {
                                if (tt.Content is VarSkinNode)
                                {
                                    tStrBuilder.Append("{");
                                    tStrBuilder.Append(tt.Content.Value);
                                    tStrBuilder.Append("}");
                                }
                                else if (!(tt.Content is ConSkinNode))
                                {
                                    tStrBuilder.Append(tt.Content.Value);
                                }
                            }
                        }
                        else if (tree.Content is VarSkinNode)
                        {
                            tStrBuilder.Append("{");
                            tStrBuilder.Append(tree.Content.Value);
                            tStrBuilder.Append("}");
                        }
                        else if (!(tree.Content is ConSkinNode))
                        {
                            tStrBuilder.Append(tree.Content.Value);
                        }
                    }
                    PostSkin = tStrBuilder.ToString(); //理论上同一个类型的子节点是一样滴
                }
            }

            int intTableIndex;

            StringBuilder tBuilder = new StringBuilder();
            // Each pass sets the Index at the top of the stack before rendering the children, so
            // nested names resolve against the current pass; with Count 3 the body renders for
            // Index 0, 1 and 2.
            for (int j = 0; j < intBlockNums; j++)
            {
                if (bolLoop)
                {
                    cTable[cTable.Count - 1].Index = j;
                }
                foreach (var tChild in oTree.Childs)
                {
                    SkinNode tNodeStru = tChild.Content;
                    //----------------- 文本节点
                    if (tNodeStru is TxtSkinNode)
                    {
                        tBuilder.Append(tNodeStru.Value);
                        continue;
                    }
                    //----------------- 语言项节点
                    if (tNodeStru is LanSkinNode)
                    {
                        tBuilder.Append(GetLan(tNodeStru.Value));
                        continue;
                    }
                    //----------------- LOOP节点
                    if (tNodeStru is TblSkinNode)
                    {
                        string tRenderStru = tNodeStru.Value;
                        // A dotted name whose prefix matches an open loop gets that loop's pass
                        // appended, so LOOP Item.Sub inside pass 2 of Item reads its count from
                        // Item.Sub_2. The check IndexOf > 0 skips names that start with a dot.
                        if (tRenderStru.IndexOf('.') > 0)
                        {
                            intTableIndex = GetTbl(tRenderStru.Split('.')[0], cTable);
                            if (intTableIndex != -1)
                                tRenderStru = string.Format("{0}_{1}", tRenderStru, intTableIndex);
                        }

                        int tIntBlockCount = GetTbl(tRenderStru);
                        if (tIntBlockCount != 0)
                        {
                            // The pushed entry keeps the name as written, not the suffixed key, so
                            // deeper names match on the plain prefix.
                            cTable.Add(new SkinData(tNodeStru.Value, tIntBlockCount, -1));
                            tBuilder.Append(RunParse(tChild, cTable, strFileName));
                        }
                        continue;
                    }
                    //----------------- IF节点
                    if (tNodeStru is ConSkinNode)
                    {
                        string tRenderStru = tNodeStru.Value;
                        if (tRenderStru.IndexOf('.') > 0)
                        {
                            intTableIndex = GetTbl(tRenderStru.Split('.')[0], cTable);
                            // For !Item.Flag in pass 2 of Item, the prefix !Item matches once its
                            // '!' is trimmed. The key becomes !Item.Flag_2, and GetCon negates the
                            // flag stored under Item.Flag_2.
                            if (intTableIndex != -1)
                                tRenderStru = string.Format("{0}_{1}", tRenderStru, intTableIndex);
                        }

                        if (GetCon(tRenderStru))
                        {
                            tBuilder.Append(RunParse(tChild, cTable, strFileName));
                        }
                        continue;
                    }
                    //------------------ 变量节点
                    if (tNodeStru is VarSkinNode)
                    {
                        string tRenderStru = tNodeStru.Value;
                        if (tRenderStru.IndexOf('.') > 0)
                        {
                            intTableIndex = GetTbl(tRenderStru.Split('.')[0], cTable);
                            if (intTableIndex != -1)
                                tRenderStru = string.Format("{0}_{1}", tRenderStru, intTableIndex);
                        }

                        // Variables use the same suffixing, so {Item.Title} in pass 0 of Item
                        // reads the label Item.Title_0, while undotted names read the label as
                        // written.
                        tBuilder.Append(GetVar(tRenderStru));
                        continue;
                    }
                }
            }
            if (bolLoop)
                cTable.RemoveAt(cTable.Count - 1);

            return tBuilder.ToString();
        }
        #endregion

        #region 获取缓存

        private static readonly Dictionary<string, bool> _ElectCache = new Dictionary<string, bool>();
        private static readonly Dictionary<string, int> _BlockCache = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> _LabelCache = new Dictionary<string, string>();
        private static readonly Dictionary<string, SkinTree<SkinNode>> _Cache = new Dictionary<string, SkinTree<SkinNode>>();

        public static void ClearCache()
        {
            _BlockCache.Clear();
            _Cache.Clear();
            _ElectCache.Clear();
            _LabelCache.Clear();
        }

        /// <summary>
        /// 获取模板解析树
        /// </summary>
        private static SkinTree<SkinNode> GetSkinTree(string strFileName)
        {
            // Trees are cached by file name alone, so the same file under another skin reuses the
            // first tree until ClearCache runs.
            if (!_Cache.ContainsKey(strFileName))
            {
                var oTree = new SkinExec().Parse(_SkinName, strFileName);
                _Cache.Add(strFileName, oTree);
                return oTree;
            }
            return _Cache[strFileName];
        }

        private static bool GetCon(string strVal)
        {
            bool bolVal = false;
            if (string.IsNullOrEmpty(strVal)) return bolVal;
            bool bolLogic = false;
            if (strVal[0] == '!')//非操作
            {
                bolLogic = true;
                // TrimStart removes every leading '!', so !!Flag is treated like !Flag rather than
                // as a double negation.
                strVal = strVal.TrimStart('!');
            }
            _ElectCache.TryGetValue(strVal, out bolVal);
            return bolLogic ? !bolVal : bolVal;
        }
        private static int GetTbl(string strVal)
        {
            int intVal = 0;
            if (!string.IsNullOrEmpty(strVal))
            {
                _BlockCache.TryGetValue(strVal, out intVal);
            }
            return intVal;
        }
        private static int GetTbl(string strText, List<SkinData> sList)
        {

            foreach (var sData in sList)
            {
                // Searches from the outermost loop, so when two open loops share a name the outer
                // one's pass is used. A result of -1 means no open loop has that name, and the key
                // stays unsuffixed.
                if (sData.Table.Equals(strText.TrimStart('!')))
                {
                    return sData.Index;
                }
            }
            return -1;
        }
        private static string GetLan(string strVal)
        {
            string strMsg = string.Empty;
            if (!string.IsNullOrEmpty(strVal))
            {
                strMsg = SiteLoad.GetLan(strVal);
            }
            return strMsg;
        }
        private static string GetVar(string strVal)
        {

            if (!string.IsNullOrEmpty(strVal))
            {
                // TryGetValue overwrites strVal, so a missing label returns null instead of its
                // name, and Append adds nothing for it.
                _LabelCache.TryGetValue(strVal, out strVal);
            }
            return strVal;
        }

        /// <summary>
        /// Set from the first LOOP body rendered while it is empty; the finally block in RunParse
        /// and ClearCache leave it as it is.
        /// </summary>
        public  static string PostSkin = string.Empty;

        #endregion
    }
}
