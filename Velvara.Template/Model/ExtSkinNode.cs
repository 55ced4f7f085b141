/*
 * Defines the node kinds the parser builds from template tags. LanSkinNode holds a language key,
 * TblSkinNode a LOOP name and ConSkinNode an IF or ELSE condition, and each keeps the tag's
 * argument as Value. SkinData holds the state of one open loop while the renderer walks a LOOP
 * block.
 */
namespace Velvara.Template.Model
{
    #region 系统自定义节点
    /// <summary>
    /// 系统皮肤扩充类型节点
    /// </summary>
    public class ExtSkinNode : SkinNode
    {
        public ExtSkinNode(string name) : base(name) { }
    }

    /// <summary>
    /// 系统皮肤语言类型节点
    /// </summary>
    public class LanSkinNode : ExtSkinNode
    {
        public LanSkinNode(string name) : base(name) { }
    }

    /// <summary>
    /// 系统皮肤分块类型节点
    /// </summary>
    public class TblSkinNode : ExtSkinNode
    {
        private readonly string _Each;

        public TblSkinNode(string name) : base(name) { }
        public TblSkinNode(string name, string each) : base(name) { _Each = each; }

        public string Each
        {
            get { return _Each; }
        }
    }
    
    /// <summary>
    /// One entry of the renderer's loop stack: Table is the LOOP name as written, Count its number
    /// of passes and Index the pass being rendered, which stays -1 until the first pass.
    /// </summary>
    internal class SkinData
    {
        public readonly int Count;
        public int Index;
        public readonly string Table;

        public SkinData(string table, int count, int index)
        {
            Table = table;
            Count = count;
            Index = index;
        }
    }

    /// <summary>
    /// 系统皮肤条件类型节点
    /// </summary>
    public class ConSkinNode : ExtSkinNode
    {
        public ConSkinNode(string name) : base(name) { }
    }
    #endregion
}
