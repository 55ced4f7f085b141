using System.Collections.Generic;

namespace Velvara.Template.Model
{
    /// <summary>
    /// 系统皮肤类型节点基类
    /// </summary>
    public abstract class SkinNode
    {
        /// <summary> 节点内容 </summary>
        public readonly string Value;

        /// <summary>
        /// Value holds the raw text, tag name or condition expression, depending on the node type.
        /// </summary>
        internal SkinNode(string Value)
        {
            this.Value = Value;
        }
    }

    /// <summary>
    /// 系统皮肤文本类型节点
    /// </summary>
    public class TxtSkinNode : SkinNode
    {
        public TxtSkinNode(string text)
            : base(text)
        { }
    }

    /// <summary>
    /// 树节点
    /// </summary>
    public class SkinTreeNode<T>
    {
        /// <summary> 树的子结点 </summary>
        private readonly List<SkinTreeNode<T>> _Childs;
        /// <summary> 树状元素数据 </summary>
        public T _Data;
        /// <summary> 树状父节点 </summary>
        private readonly SkinTreeNode<T> _Parent;

        /// <summary>
        /// 构造函数：初始化
        /// </summary>
        public SkinTreeNode()
        {
            this._Childs = new List<SkinTreeNode<T>>();
            // A node built this way has no parent and no data; a tree root is made this way.
            this._Data = default(T);
        }
        /// <summary>
        /// 构造函数：初始化
        /// </summary>
        /// <param name="Data">内容</param>
        /// <param name="Parent">父节点</param>
        public SkinTreeNode(T Data, SkinTreeNode<T> Parent)
        {
            this._Childs = new List<SkinTreeNode<T>>();
            this._Data = Data;
            this._Parent = Parent;
        }

        /// <summary>
        /// 添加一个子结点
        /// </summary>
        /// <param name="Data">元素信息</param>
        /// <returns>树状结点</returns>
        public SkinTreeNode<T> AddChild(T Data)
        {
            // Returns the new child so that the caller can step into it as the current block.
            SkinTreeNode<T> tree = new SkinTreeNode<T>(Data, this);
            this._Childs.Add(tree);
            return tree;
        }

        /// <summary>
        /// 获取结点是否存在子结点
        /// </summary>
        /// <returns>存在true,不存在false</returns>
        public bool HasChilds()
        {
            return !(this._Childs.Count == 0);
        }

        #region get/set
        /// <summary>
        /// 获取结点的所有子结点
        /// </summary>
        public List<SkinTreeNode<T>> Childs
        {
            get { return this._Childs; }
        }

        /// <summary>
        /// 树状结点内容
        /// </summary>
        public T Content
        {
            get { return this._Data; }
            set { this._Data = value; }
        }

        /// <summary>
        /// 获取父结点
        /// </summary>
        public SkinTreeNode<T> Parent
        {
            get { return this._Parent; }
        }

        /// <summary>
        /// 获取根结点
        /// </summary>
        public SkinTreeNode<T> Root
        {
            // Follows parents up until it reaches a node with no parent; this always ends because
            // the parent is readonly and only set at construction.
            get
            {
                SkinTreeNode<T> oRoot = this;
                while (oRoot.Parent != null)
                {
                    oRoot = oRoot.Parent;
                }
                return oRoot;
            }
        }
        #endregion
    }

    /// <summary>
    /// 树
    /// </summary>
    /// <typeparam name="T">节点内容类型</typeparam>
    public class SkinTree<T> : SkinTreeNode<T>
    {
        /// <summary>
        /// 构造函数：初始化
        /// </summary>
        public SkinTree() { }
        /// <summary>
        /// 构造函数：初始化
        /// </summary>
        public SkinTree(T Root) : base(Root, null) { }
    }
}
