// Stand-in for the maker's IStudio navigator model (VALRELIO.Studio.Controls.IStudio.Model[.Impl]): nodes, node collections, the tree model with selection, resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace VALRELIO.Studio.Controls.IStudio.Model
{
    /// <summary>
    /// 导航树上的一个节点
    /// </summary>
    public interface INavigatorNode
    {
        string Name { get; set; }

        string DisplayText { get; set; }

        string FullName { get; set; }

        string NodeType { get; set; }

        object NodeTag { get; set; }

        Image Image { get; set; }

        INavigatorNode Parent { get; set; }

        IList Nodes { get; }

        bool HasChild { get; }

        bool IsExpanded { get; }

        INavigatorNode PreviousNode { get; }

        INavigatorNode NextNode { get; }

        NavigatorTreeModel Model { get; set; }

        void Expand(bool expand);

        INavigatorNode FindNodeByNodeTag(object nodeTag, bool recursive);
    }

    /// <summary>
    /// 节点过滤：返回 false 的节点（及其子节点）不显示
    /// </summary>
    public delegate bool NodeFilter(INavigatorNode node);

    /// <summary>
    /// 子节点集合的增删事件参数
    /// </summary>
    public class NodeCollectionChangedEvent : EventArgs
    {
        public NodeCollectionChangedEvent(INavigatorNode node, int index)
        {
            Node = node;
            Index = index;
        }

        public INavigatorNode Node { get; private set; }

        public int Index { get; private set; }
    }

    /// <summary>
    /// 一个节点的子节点；加入的节点以所有者为父节点，增删通知树模型
    /// </summary>
    public class NavigatorNodeCollection : Collection<INavigatorNode>
    {
        private readonly INavigatorNode _owner;

        public NavigatorNodeCollection(INavigatorNode owner)
        {
            _owner = owner;
        }

        public event EventHandler<NodeCollectionChangedEvent> NodeAdded;

        public event EventHandler<NodeCollectionChangedEvent> NodeRemoved;

        protected override void InsertItem(int index, INavigatorNode item)
        {
            base.InsertItem(index, item);
            if (item != null)
            {
                item.Parent = _owner;
            }
            OnAdded(item, index);
        }

        protected override void RemoveItem(int index)
        {
            INavigatorNode item = this[index];
            base.RemoveItem(index);
            OnRemoved(item, index);
        }

        protected override void SetItem(int index, INavigatorNode item)
        {
            INavigatorNode old = this[index];
            base.SetItem(index, item);
            if (item != null)
            {
                item.Parent = _owner;
            }
            OnRemoved(old, index);
            OnAdded(item, index);
        }

        protected override void ClearItems()
        {
            var items = new List<INavigatorNode>(this);
            base.ClearItems();
            for (int i = items.Count - 1; i >= 0; i--)
            {
                OnRemoved(items[i], i);
            }
        }

        private void OnAdded(INavigatorNode item, int index)
        {
            var e = new NodeCollectionChangedEvent(item, index);
            if (NodeAdded != null)
            {
                NodeAdded(this, e);
            }
            NavigatorTreeModel model = _owner == null ? null : _owner.Model;
            if (model != null)
            {
                model.OnNodeInserted(_owner, e);
            }
        }

        private void OnRemoved(INavigatorNode item, int index)
        {
            var e = new NodeCollectionChangedEvent(item, index);
            if (NodeRemoved != null)
            {
                NodeRemoved(this, e);
            }
            NavigatorTreeModel model = _owner == null ? null : _owner.Model;
            if (model != null)
            {
                model.OnNodeRemoved(_owner, e);
            }
        }
    }

    /// <summary>
    /// 节点的基类；子节点放在 NavigatorNodeCollection 中，树模型取自根节点
    /// </summary>
    public class NavigatorNodeBase : INavigatorNode
    {
        private readonly NavigatorNodeCollection _nodes;
        private NavigatorTreeModel _model;
        private string _displayText;
        private bool _expanded;

        public NavigatorNodeBase()
        {
            _nodes = new NavigatorNodeCollection(this);
        }

        public string Name { get; set; }

        public virtual string DisplayText
        {
            get { return _displayText ?? Name; }
            set
            {
                _displayText = value;
                NavigatorTreeModel model = Model;
                if (model != null)
                {
                    model.OnNodeChanged(this);
                }
            }
        }

        public string FullName { get; set; }

        public string NodeType { get; set; }

        public virtual object NodeTag { get; set; }

        public Image Image { get; set; }

        public INavigatorNode Parent { get; set; }

        public virtual IList Nodes
        {
            get { return _nodes; }
        }

        public virtual int Count
        {
            get { return Nodes.Count; }
        }

        public virtual bool HasChild
        {
            get { return Count > 0; }
        }

        public bool IsExpanded
        {
            get { return _expanded; }
        }

        public INavigatorNode PreviousNode
        {
            get
            {
                IList siblings = Parent == null ? null : Parent.Nodes;
                int index = siblings == null ? -1 : siblings.IndexOf(this);
                return index > 0 ? siblings[index - 1] as INavigatorNode : null;
            }
        }

        public INavigatorNode NextNode
        {
            get
            {
                IList siblings = Parent == null ? null : Parent.Nodes;
                int index = siblings == null ? -1 : siblings.IndexOf(this);
                return index >= 0 && index < siblings.Count - 1 ? siblings[index + 1] as INavigatorNode : null;
            }
        }

        /// <summary>
        /// 根节点持有树模型，其余节点沿父节点取得
        /// </summary>
        public NavigatorTreeModel Model
        {
            get
            {
                if (_model != null)
                {
                    return _model;
                }
                return Parent == null ? null : Parent.Model;
            }
            set { _model = value; }
        }

        public void Expand(bool expand)
        {
            _expanded = expand;
            NavigatorTreeModel model = Model;
            if (model != null)
            {
                model.OnNodeExpanded(this, expand);
            }
        }

        public INavigatorNode FindNodeByNodeTag(object nodeTag, bool recursive)
        {
            if (nodeTag == null)
            {
                return null;
            }
            foreach (object item in Nodes)
            {
                var node = item as INavigatorNode;
                if (node == null)
                {
                    continue;
                }
                if (object.Equals(node.NodeTag, nodeTag))
                {
                    return node;
                }
                if (recursive)
                {
                    INavigatorNode found = node.FindNodeByNodeTag(nodeTag, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }

    /// <summary>
    /// 导航树的模型：根节点、选中的节点，以及节点增删、展开、选中的通知
    /// </summary>
    public class NavigatorTreeModel
    {
        private readonly INavigatorNode _root;
        private INavigatorNode[] _selected = new INavigatorNode[0];
        private int _suspendInsert;

        public NavigatorTreeModel(INavigatorNode root)
        {
            _root = root;
            root.Model = this;
        }

        public INavigatorNode Root
        {
            get { return _root; }
        }

        public INavigatorNode[] SelectedNodes
        {
            get { return _selected; }
        }

        public event EventHandler<NodeCollectionChangedEvent> NodeInserted;

        public event EventHandler<NodeCollectionChangedEvent> NodeRemoved;

        public event EventHandler<NodeCollectionChangedEvent> NodeChanged;

        public event EventHandler<NodeCollectionChangedEvent> NodeExpanded;

        public event EventHandler SelectionChanged;

        /// <summary>
        /// 批量加节点时暂停插入通知；结束时整体通知一次（以根节点为参数）
        /// </summary>
        public void BeginSuspendNodeInsertEvent()
        {
            _suspendInsert++;
        }

        public void EndSuspendNodeInsertEvent()
        {
            if (_suspendInsert == 0)
            {
                return;
            }
            _suspendInsert--;
            if (_suspendInsert == 0 && NodeChanged != null)
            {
                NodeChanged(this, new NodeCollectionChangedEvent(_root, -1));
            }
        }

        public void SetSelectNode(INavigatorNode[] nodes)
        {
            _selected = nodes == null ? new INavigatorNode[0] : (INavigatorNode[])nodes.Clone();
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        internal void OnNodeInserted(INavigatorNode parent, NodeCollectionChangedEvent e)
        {
            if (_suspendInsert == 0 && NodeInserted != null)
            {
                NodeInserted(parent, e);
            }
        }

        internal void OnNodeRemoved(INavigatorNode parent, NodeCollectionChangedEvent e)
        {
            if (NodeRemoved != null)
            {
                NodeRemoved(parent, e);
            }
        }

        internal void OnNodeChanged(INavigatorNode node)
        {
            if (NodeChanged != null)
            {
                NodeChanged(this, new NodeCollectionChangedEvent(node, -1));
            }
        }

        internal void OnNodeExpanded(INavigatorNode node, bool expand)
        {
            if (NodeExpanded != null)
            {
                NodeExpanded(this, new NodeCollectionChangedEvent(node, expand ? 1 : 0));
            }
        }
    }
}

namespace VALRELIO.Studio.Controls.IStudio.Model.Impl
{
    using VALRELIO.Studio.Controls.IStudio.Model;

    /// <summary>
    /// 不带业务含义的节点（如导航树的不可见根）
    /// </summary>
    public class DefaultNavigatorNode : NavigatorNodeBase
    {
    }
}

namespace VALRELIO.Studio.Controls.IStudio
{
    /// <summary>
    /// 导航树节点的图标，按节点类型画出（首字母 + 颜色）
    /// </summary>
    public static class IStudioResource
    {
        private static readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();

        public static Image ImageSolution
        {
            get { return GetImage("S", Color.SteelBlue); }
        }

        public static Image ImageSolutionFolder
        {
            get { return GetImage("F", Color.Goldenrod); }
        }

        public static Image ImageProject
        {
            get { return GetImage("P", Color.SeaGreen); }
        }

        public static Image ImagePackage
        {
            get { return GetImage("K", Color.DarkOrange); }
        }

        public static Image ImageBizForm
        {
            get { return GetImage("B", Color.MediumPurple); }
        }

        private static Image GetImage(string letter, Color color)
        {
            Image image;
            lock (_images)
            {
                if (_images.TryGetValue(letter, out image))
                {
                    return image;
                }
                var bmp = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bmp))
                using (var brush = new SolidBrush(color))
                using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold))
                {
                    g.Clear(Color.Transparent);
                    g.FillRectangle(brush, 1, 1, 14, 14);
                    g.DrawString(letter, font, Brushes.White, 2f, 1f);
                }
                _images[letter] = bmp;
                return bmp;
            }
        }
    }
}
