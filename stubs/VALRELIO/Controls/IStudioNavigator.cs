// Stand-in for the maker's IStudio navigator (VALRELIO.Studio.Controls.IStudio.Actions/.Services/.Navigator): UI actions, the services the navigator calls, and the navigator tree control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Runtime.GSql.Client.Translator;
using VALRELIO.Runtime.GSql.Dialect;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Extensibility.Service;

namespace VALRELIO.Studio.Controls.IStudio.Actions
{
    /// <summary>
    /// 导航树上选中的对象
    /// </summary>
    public class NavigatorSelection
    {
        private readonly ArrayList _objects;

        public NavigatorSelection(IEnumerable objects)
        {
            _objects = new ArrayList();
            if (objects != null)
            {
                foreach (object o in objects)
                {
                    _objects.Add(o);
                }
            }
        }

        public IList SelectedObjects
        {
            get { return ArrayList.ReadOnly(_objects); }
        }

        public int SelectedCount
        {
            get { return _objects.Count; }
        }
    }

    /// <summary>
    /// 导航树右键菜单上的一个动作。ParentAction 给出上级菜单动作的类名；Group 相同的动作排在一起
    /// </summary>
    public abstract class StudioUIActionBase
    {
        private NavigatorSelection _selection = new NavigatorSelection(null);

        public NavigatorSelection Selection
        {
            get { return _selection; }
            set { _selection = value ?? new NavigatorSelection(null); }
        }

        public abstract string Text { get; }

        public virtual string Group
        {
            get { return string.Empty; }
        }

        public virtual int Priority
        {
            get { return 0; }
        }

        public virtual Keys? ShortcutKey
        {
            get { return null; }
        }

        public virtual bool IsVisible
        {
            get { return true; }
        }

        public virtual bool IsEnabled
        {
            get { return true; }
        }

        public virtual string ParentAction
        {
            get { return null; }
        }

        public abstract void Run();
    }

    /// <summary>
    /// "新建" 菜单：本身不做事，ParentAction 为 "NewContainerAction" 的动作挂在其下
    /// </summary>
    public class NewContainerAction : StudioUIActionBase
    {
        public override string Text
        {
            get { return "新建"; }
        }

        public override string Group
        {
            get { return "1New"; }
        }

        public override void Run()
        {
        }
    }
}

namespace VALRELIO.Studio.Controls.IStudio.Services
{
    /// <summary>
    /// IStudio 解决方案的导航树容器
    /// </summary>
    public interface IStudioSlnContainerService
    {
        NavigatorNodeBase Root { get; }

        NodeFilter Filter { get; }

        event EventHandler AfterRefresh;

        void Refresh();

        void RevertRuntimeLibraryPath();
    }

    /// <summary>
    /// 打开导航节点的编辑器；能处理返回 true
    /// </summary>
    public interface IStudioEditorService
    {
        bool OpenEditor(INavigatorNode node);
    }

    /// <summary>
    /// 汉字转拼音
    /// </summary>
    public interface IStudioPinyinService
    {
        string GetPascalStylePinyin(string chineseChars);

        string GetLowerStylePinyin(string chineseChars);

        string GetShortPinyin(string chineseChars);
    }

    /// <summary>
    /// 读取系统（标准产品）元数据对象的存储内容
    /// </summary>
    public interface ISysMetadataObjectFileService
    {
        Stream GetObjectStream(string metadataFullName);
    }

    /// <summary>
    /// 导航动作的可用状态
    /// </summary>
    public interface INavigatorActionStatusService
    {
        bool CanRename(INavigatorNode node);
    }

    /// <summary>
    /// 业务元数据的选择服务
    /// </summary>
    public interface IStudioBizMetadataSelectService
    {
    }

    /// <summary>
    /// 给出导航树右键菜单的动作
    /// </summary>
    public interface INavigatorUIActionService
    {
        StudioUIActionBase[] GetActions();
    }

    /// <summary>
    /// 从已加载的程序集中找出所有动作类（StudioUIActionBase 的非抽象子类，有无参构造函数），各建一个实例
    /// </summary>
    public class DefaultNavigatorActionBuildService : INavigatorUIActionService
    {
        public StudioUIActionBase[] GetActions()
        {
            var result = new List<StudioUIActionBase>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (!type.IsClass || type.IsAbstract || !typeof(StudioUIActionBase).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (ctor == null)
                    {
                        continue;
                    }
                    result.Add((StudioUIActionBase)ctor.Invoke(null));
                }
            }
            return result.OrderBy(a => a.Group, StringComparer.Ordinal).ThenBy(a => a.Priority).ThenBy(a => a.Text, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>
    /// 在默认数据源上执行 GSQL：按数据源的提供程序选方言，译成本地 SQL 后执行
    /// </summary>
    public class GSqlExcuteService : IGSqlExcuteService
    {
        public GSqlExcuteResult ExcuteGSql(string gsql)
        {
            StudioDataSource ds = StudioGlobalContext.DataSources.FirstOrDefault(d => d.IsDefault)
                ?? StudioGlobalContext.DataSources.FirstOrDefault();
            if (ds == null)
            {
                return new GSqlExcuteResult(false, "未配置数据源");
            }
            try
            {
                IDialect dialect = TranslatorFactory.GetTranslator(GetNativeDatabase(ds.ProviderName));
                List<string> parameters;
                string sql = dialect.TranslateGSql(gsql, out parameters);
                if (parameters != null && parameters.Count > 0)
                {
                    return new GSqlExcuteResult(false, "脚本中含有未赋值的参数: " + string.Join(", ", parameters));
                }
                DbProviderFactory factory = DbProviderFactories.GetFactory(ds.ProviderName);
                using (DbConnection connection = factory.CreateConnection())
                {
                    connection.ConnectionString = ds.ConnectionString;
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
                return new GSqlExcuteResult(true, null);
            }
            catch (Exception ex)
            {
                return new GSqlExcuteResult(false, ex.Message);
            }
        }

        internal static string GetNativeDatabase(string providerName)
        {
            string p = providerName ?? string.Empty;
            if (p.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Oracle";
            }
            return "Microsoft SQL Server";
        }
    }
}

namespace VALRELIO.Studio.Controls.IStudio.Navigator
{
    /// <summary>
    /// 导航树：显示 IStudio 解决方案容器的节点，右键菜单为各动作
    /// </summary>
    public class NavigatorCtrl : UserControl
    {
        private readonly TreeView _tree;
        private readonly ContextMenuStrip _menu;
        private IStudioSlnContainerService _container;
        private NavigatorTreeModel _model;
        private NodeFilter _filter;
        private StudioUIActionBase[] _actions = new StudioUIActionBase[0];
        private bool _syncing;
        private bool _expanding;
        private IVsSolution _solution;
        private uint _solutionEventsCookie;

        public NavigatorCtrl()
        {
            this.Name = "NavigatorCtrl";
            _tree = new TreeView();
            _tree.Name = "NavigatorTree";
            _tree.Dock = DockStyle.Fill;
            _tree.HideSelection = false;
            _tree.ImageList = new ImageList();
            _tree.BeforeExpand += new TreeViewCancelEventHandler(OnBeforeExpand);
            _tree.AfterSelect += new TreeViewEventHandler(OnAfterSelect);
            _tree.NodeMouseClick += new TreeNodeMouseClickEventHandler(OnNodeMouseClick);
            _tree.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(OnNodeDoubleClick);
            _tree.KeyDown += new KeyEventHandler(OnTreeKeyDown);
            _menu = new ContextMenuStrip();
            _menu.Name = "NavigatorMenu";
            _menu.Opening += delegate { BuildMenu(); };
            _tree.ContextMenuStrip = _menu;
            this.Controls.Add(_tree);
        }

        /// <summary>
        /// 取得解决方案容器和动作，填充树
        /// </summary>
        public void InitModuleData()
        {
            _container = StudioServiceManager.GetService<IStudioSlnContainerService>();
            var actionService = StudioServiceManager.GetService<INavigatorUIActionService>();
            if (actionService != null)
            {
                _actions = actionService.GetActions();
            }
            if (_container == null)
            {
                return;
            }
            _container.AfterRefresh += delegate { Reload(); };
            // 解决方案打开或关闭时刷新容器，树随之重新加载
            _solution = Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution;
            if (_solution != null)
            {
                _solution.AdviseSolutionEvents(new SolutionEvents(_container), out _solutionEventsCookie);
            }
            Reload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _solution != null)
            {
                _solution.UnadviseSolutionEvents(_solutionEventsCookie);
                _solution = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 解决方案打开、关闭之后刷新导航树容器
        /// </summary>
        private class SolutionEvents : IVsSolutionEvents
        {
            private readonly IStudioSlnContainerService _container;

            public SolutionEvents(IStudioSlnContainerService container)
            {
                _container = container;
            }

            public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
            {
                _container.Refresh();
                return VSConstants.S_OK;
            }

            public int OnAfterCloseSolution(object pUnkReserved)
            {
                _container.Refresh();
                return VSConstants.S_OK;
            }

            public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
            {
                return VSConstants.S_OK;
            }

            public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
            {
                return VSConstants.S_OK;
            }

            public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
            {
                return VSConstants.S_OK;
            }

            public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
            {
                return VSConstants.S_OK;
            }

            public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
            {
                return VSConstants.S_OK;
            }

            public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
            {
                return VSConstants.S_OK;
            }

            public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
            {
                return VSConstants.S_OK;
            }

            public int OnBeforeCloseSolution(object pUnkReserved)
            {
                return VSConstants.S_OK;
            }
        }

        /// <summary>
        /// 当前选中的导航节点
        /// </summary>
        private INavigatorNode[] SelectedNodes
        {
            get { return _model == null ? new INavigatorNode[0] : _model.SelectedNodes; }
        }

        /// <summary>
        /// 当前选中节点上可见的动作（含子菜单的动作），按菜单顺序
        /// </summary>
        private StudioUIActionBase[] GetVisibleActions()
        {
            var selection = new NavigatorSelection(SelectedNodes);
            var visible = new List<StudioUIActionBase>();
            foreach (var action in _actions)
            {
                action.Selection = selection;
                bool ok;
                try
                {
                    ok = action.IsVisible;
                }
                catch (Exception)
                {
                    ok = false;
                }
                if (ok)
                {
                    visible.Add(action);
                }
            }
            // 作为上级菜单的动作，没有可见的子动作时不显示
            visible.RemoveAll(parent => (parent is NewContainerAction || _actions.Any(a => a.ParentAction == parent.GetType().Name))
                && !visible.Any(a => a.ParentAction == parent.GetType().Name));
            return visible.ToArray();
        }

        private void Reload()
        {
            if (_model != null)
            {
                _model.NodeInserted -= OnModelNodeInserted;
                _model.NodeRemoved -= OnModelNodeRemoved;
                _model.NodeChanged -= OnModelNodeChanged;
                _model.NodeExpanded -= OnModelNodeExpanded;
                _model.SelectionChanged -= OnModelSelectionChanged;
            }
            INavigatorNode root = _container.Root;
            _filter = _container.Filter;
            _model = new NavigatorTreeModel(root);
            _model.NodeInserted += OnModelNodeInserted;
            _model.NodeRemoved += OnModelNodeRemoved;
            _model.NodeChanged += OnModelNodeChanged;
            _model.NodeExpanded += OnModelNodeExpanded;
            _model.SelectionChanged += OnModelSelectionChanged;
            _tree.BeginUpdate();
            try
            {
                _tree.Nodes.Clear();
                FillChildren(_tree.Nodes, root);
            }
            finally
            {
                _tree.EndUpdate();
            }
        }

        private bool Accept(INavigatorNode node)
        {
            return node != null && (_filter == null || _filter(node));
        }

        private TreeNode CreateTreeNode(INavigatorNode node)
        {
            var treeNode = new TreeNode(node.DisplayText);
            treeNode.Name = node.FullName ?? node.Name ?? string.Empty;
            treeNode.Tag = node;
            if (node.Image != null)
            {
                string key = node.NodeType ?? "";
                if (!_tree.ImageList.Images.ContainsKey(key))
                {
                    _tree.ImageList.Images.Add(key, node.Image);
                }
                treeNode.ImageKey = key;
                treeNode.SelectedImageKey = key;
            }
            if (node.HasChild)
            {
                // 占位，展开时再填
                treeNode.Nodes.Add(new TreeNode());
            }
            return treeNode;
        }

        private void FillChildren(TreeNodeCollection target, INavigatorNode parent)
        {
            target.Clear();
            foreach (object item in parent.Nodes)
            {
                var node = item as INavigatorNode;
                if (Accept(node))
                {
                    TreeNode treeNode = CreateTreeNode(node);
                    target.Add(treeNode);
                    if (node.IsExpanded)
                    {
                        FillChildren(treeNode.Nodes, node);
                        treeNode.Expand();
                    }
                }
            }
        }

        private static bool IsPlaceholder(TreeNode treeNode)
        {
            return treeNode.Nodes.Count == 1 && treeNode.Nodes[0].Tag == null;
        }

        private TreeNode FindTreeNode(TreeNodeCollection nodes, INavigatorNode node)
        {
            foreach (TreeNode treeNode in nodes)
            {
                if (treeNode.Tag == node)
                {
                    return treeNode;
                }
                TreeNode found = FindTreeNode(treeNode.Nodes, node);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void OnModelNodeInserted(object sender, NodeCollectionChangedEvent e)
        {
            RefreshChildren(sender as INavigatorNode);
        }

        private void OnModelNodeRemoved(object sender, NodeCollectionChangedEvent e)
        {
            RefreshChildren(sender as INavigatorNode);
        }

        private void RefreshChildren(INavigatorNode parent)
        {
            if (parent == null || parent == _model.Root)
            {
                FillChildren(_tree.Nodes, _model.Root);
                return;
            }
            TreeNode treeNode = FindTreeNode(_tree.Nodes, parent);
            if (treeNode == null)
            {
                return;
            }
            if (treeNode.IsExpanded)
            {
                FillChildren(treeNode.Nodes, parent);
                return;
            }
            treeNode.Nodes.Clear();
            if (parent.HasChild)
            {
                treeNode.Nodes.Add(new TreeNode());
            }
        }

        private void OnModelNodeChanged(object sender, NodeCollectionChangedEvent e)
        {
            if (e.Node == _model.Root)
            {
                FillChildren(_tree.Nodes, _model.Root);
                return;
            }
            TreeNode treeNode = FindTreeNode(_tree.Nodes, e.Node);
            if (treeNode != null)
            {
                treeNode.Text = e.Node.DisplayText;
            }
        }

        private void OnModelNodeExpanded(object sender, NodeCollectionChangedEvent e)
        {
            if (_expanding)
            {
                return;
            }
            TreeNode treeNode = FindTreeNode(_tree.Nodes, e.Node);
            if (treeNode == null)
            {
                return;
            }
            if (e.Index == 1)
            {
                treeNode.Expand();
            }
            else
            {
                treeNode.Collapse();
            }
        }

        private void OnModelSelectionChanged(object sender, EventArgs e)
        {
            if (_syncing)
            {
                return;
            }
            INavigatorNode[] nodes = _model.SelectedNodes;
            if (nodes.Length == 0 || nodes[0] == null)
            {
                return;
            }
            TreeNode treeNode = ShowTreeNode(nodes[0]);
            if (treeNode != null)
            {
                _syncing = true;
                try
                {
                    _tree.SelectedNode = treeNode;
                }
                finally
                {
                    _syncing = false;
                }
            }
        }

        /// <summary>
        /// 找到节点对应的树节点；节点尚未显示（上级未展开、或刚插入还未刷新）时，先填充其上级
        /// </summary>
        private TreeNode ShowTreeNode(INavigatorNode node)
        {
            if (node == null || node == _model.Root)
            {
                return null;
            }
            TreeNodeCollection siblings = _tree.Nodes;
            if (node.Parent != null && node.Parent != _model.Root)
            {
                TreeNode parent = ShowTreeNode(node.Parent);
                if (parent == null)
                {
                    return null;
                }
                if (IsPlaceholder(parent) || !parent.Nodes.Cast<TreeNode>().Any(n => n.Tag == node))
                {
                    FillChildren(parent.Nodes, node.Parent);
                }
                siblings = parent.Nodes;
            }
            return siblings.Cast<TreeNode>().FirstOrDefault(n => n.Tag == node);
        }

        private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node.Tag as INavigatorNode;
            if (node == null)
            {
                return;
            }
            if (IsPlaceholder(e.Node))
            {
                FillChildren(e.Node.Nodes, node);
            }
            if (!node.IsExpanded)
            {
                _expanding = true;
                try
                {
                    node.Expand(true);
                }
                finally
                {
                    _expanding = false;
                }
            }
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_syncing || _model == null)
            {
                return;
            }
            var node = e.Node == null ? null : e.Node.Tag as INavigatorNode;
            _syncing = true;
            try
            {
                _model.SetSelectNode(node == null ? new INavigatorNode[0] : new[] { node });
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                _tree.SelectedNode = e.Node;
            }
        }

        private void OnNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node.Tag as INavigatorNode;
            if (node == null)
            {
                return;
            }
            foreach (var service in StudioServiceManager.GetServices<IStudioEditorService>())
            {
                if (service.OpenEditor(node))
                {
                    return;
                }
            }
        }

        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            foreach (var action in GetVisibleActions())
            {
                if (action.ShortcutKey.HasValue && action.ShortcutKey.Value == e.KeyData && action.IsEnabled)
                {
                    RunSafely(action);
                    e.Handled = true;
                    return;
                }
            }
        }

        private void BuildMenu()
        {
            _menu.Items.Clear();
            StudioUIActionBase[] visible = GetVisibleActions();
            var byName = new Dictionary<string, ToolStripMenuItem>();
            var top = new List<StudioUIActionBase>();
            foreach (var action in visible)
            {
                string parent = action.ParentAction;
                if (string.IsNullOrEmpty(parent) || !visible.Any(a => a.GetType().Name == parent))
                {
                    top.Add(action);
                }
            }
            string lastGroup = null;
            foreach (var action in top)
            {
                if (lastGroup != null && action.Group != lastGroup)
                {
                    _menu.Items.Add(new ToolStripSeparator());
                }
                lastGroup = action.Group;
                _menu.Items.Add(CreateItem(action, visible));
            }
        }

        private ToolStripMenuItem CreateItem(StudioUIActionBase action, StudioUIActionBase[] visible)
        {
            var item = new ToolStripMenuItem(action.Text);
            item.Name = action.GetType().Name;
            item.Enabled = action.IsEnabled;
            if (action.ShortcutKey.HasValue)
            {
                item.ShortcutKeyDisplayString = action.ShortcutKey.Value.ToString();
            }
            string name = action.GetType().Name;
            var children = visible.Where(a => a.ParentAction == name).ToArray();
            if (children.Length > 0)
            {
                foreach (var child in children)
                {
                    item.DropDownItems.Add(CreateItem(child, visible));
                }
            }
            else
            {
                item.Click += delegate { RunSafely(action); };
            }
            return item;
        }

        private static void RunSafely(StudioUIActionBase action)
        {
            try
            {
                action.Run();
            }
            catch (Exception ex)
            {
                UIUtils.ShowError(ex.Message);
            }
        }
    }
}
