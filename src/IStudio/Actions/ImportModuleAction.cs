/*
 * Imports business form components chosen in a dialog into a selected metadata project. Run takes
 * the project from the navigator selection, shows the import dialog filtered by NodeFilter, and
 * hands the checked nodes to ImportSelectNodes. ImportSelectNodes first records each form's
 * ancestor packages in the project's packages info and saves it. It then deep-clones each form and
 * its referenced metadata into the project, and finally expands and selects the new navigator
 * nodes. ImportSelectNodes and NodeFilter are public static, so other actions can call them
 * without this action's selection state.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Controls.IStudio.Actions;
    using VALRELIO.Studio.Controls.IStudio.Model;
    using VALRELIO.Studio.Controls.IStudio.Navigator;
    using VALRELIO.Studio.Controls.IStudio.Services;
    using VALRELIO.Studio.Controls.IStudio.Wizard.ImportModule;
    using VALRELIO.Studio.Extensibility.Service;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.Engine;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
    using VALRELIO.Studio.VSExtension.Designer.IStudio.SlnExtender;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using VALRELIO.Studio.VSExtension.Designer.Services.Impl;
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Runtime.Metadata.Model.BizComponent;
    using VALRELIO.Runtime.Metadata.Model.BizForm;
    using VALRELIO.Runtime.Metadata.Model.Packages;
    using VALRELIO.Runtime.Metadata.ModelTree;

    internal class ImportModuleAction : StudioUIActionBase
    {
        /// <summary>
        /// 执行动作
        /// </summary>
        public override void Run()
        {
            // Any failure in selection, dialog or import is caught here and shown with the full
            // exception text, so nothing propagates to the caller. The success prompt appears only
            // after OK was pressed and the import returned.
            try
            {
                var targetProj = GetSelectProject();
                // A null project (nothing selected, or the first selection is not a project node)
                // ends the action silently, before any dialog is shown.
                if (targetProj == null)
                {
                    return;
                }
                using (var dialog = new ImportModuleDialog())
                {
                    // The dialog only offers nodes that pass NodeFilter, so modules under the
                    // solution's own prefix are not offered for import.
                    dialog.InitData(new NodeFilter(NodeFilter));
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        var checkedNodes = dialog.CheckedNodes;
                        ImportSelectNodes(targetProj, checkedNodes);
                        UIUtils.ShowPrompt("导入成功.");
                    }
                }
            }
            catch (Exception ex)
            {
                UIUtils.ShowError("导入失败:" + ex.ToString());
            }
        }

        /// <summary>
        /// Rejects null nodes and nodes whose full name is the solution's project prefix code or
        /// lies under it. With prefix "Abc", both "Abc" and "Abc.Sales" are rejected, while
        /// "AbcX.Sales" passes because the check needs the dot right after the prefix. The prefix
        /// is read from the current solution on every call.
        /// </summary>
        public static bool NodeFilter(INavigatorNode node)
        {
            if (node == null)
            {
                return false;
            }
            var projCode = IStudioSlnExtender.GetProjPrefixCode(DesignerPackage.Instance.DTE2.Solution);
            if (node.FullName == projCode || node.FullName.StartsWith(projCode + "."))
            {
                return false;
            }
            return true;
        }

        public static void ImportSelectNodes(MetadataProjectNode projNode, INavigatorNode[] nodes)
        {
            // A null or empty selection returns before the packages info is read or saved.
            if (nodes == null || nodes.Length == 0)
            {
                return;
            }
            var packageFullName = Commands.NodeCommands.MaintainPackagesInfoCmd.GetPackageFullName(projNode);
            var packagesInfo = projNode.StudioContext.Engine.TryGetObject<IPackagesInfo>(packageFullName);
            // Collecting first fills packagesInfo with the ancestor packages, so the save that
            // follows persists them before any metadata is added.
            var bizCompNodes = CollectBizComps(nodes, packagesInfo);

            // 把项目信息也存下来.
            projNode.StudioContext.Engine.SaveObject(packagesInfo);
            var addedNodes = AddBizComps(projNode, bizCompNodes);
            if (addedNodes != null)
            {
                // 添加成功的节点，展开.
                SelectExpandNodes(addedNodes);
            }
        }

        /// <summary>
        /// For each node, pushes the node and all its ancestors onto a stack, then pops from the
        /// root downward, expanding each level including the node itself, so parents open before
        /// children. The model of the last node is then used to select all nodes at once. An empty
        /// array leaves model null and selects nothing.
        /// </summary>
        private static void SelectExpandNodes(INavigatorNode[] nodes)
        {
            NavigatorTreeModel model = null;
            foreach (var node in nodes)
            {
                var p = new Stack<INavigatorNode>();
                var curNode = node;
                while (curNode != null)
                {
                    p.Push(curNode);
                    curNode = curNode.Parent;
                }
                var n = p.Pop();
                while (n != null)
                {
                    n.Expand(true);
                    if (p.Count > 0)
                    {
                        n = p.Pop();
                    }
                    else
                    {
                        n = null;
                    }
                }
                model = node.Model;
            }
            if (model != null)
            {
                model.SetSelectNode(nodes);
            }
        }

        /// <summary>
        /// Handles only BizForm nodes; other node types are skipped, as are forms the global engine
        /// cannot find. For each form, its referenced metadata objects are cloned and added before
        /// the form's own clone, and each added object is refreshed in the project engine by full
        /// name. The returned array has one entry per form handled.
        /// </summary>
        private static INavigatorNode[] AddBizComps(MetadataProjectNode projNode, IList<INavigatorNode> bizCompNodes)
        {
            var slnContainer = StudioServiceManager.GetService<IStudioSlnContainerService>();
            IList<INavigatorNode> addedNodes = new List<INavigatorNode>();
            foreach (var node in bizCompNodes)
            {
                if (node.NodeType == "BizForm")
                {
                    var srcBizForm = AppSysGlobalMetadataEngine.Instance.TryGetObject<IBizFormInfo>(node.FullName);
                    if (srcBizForm == null)
                    {
                        continue;
                    }

                    MetadataFileNode newNode = null;
                    try
                    {
                        // Node insert events stay suspended while several objects are added. The
                        // finally block resumes them even if an add throws, so the tree model is
                        // not left suspended.
                        slnContainer.Root.Model.BeginSuspendNodeInsertEvent();

                        // 先添加数据库访问的部分.
                        foreach (var refMetadata in srcBizForm.RefMetadataObjects)
                        {
                            var refMetadataName = refMetadata.MetadataObjectName;

                            var srcRefMetadata = AppSysGlobalMetadataEngine.Instance.TryGetObject(refMetadataName);
                            // A null source object yields a null clone and is skipped.
                            var newRefMetadata = CreateNewFromRefMetadata(srcRefMetadata);
                            if (newRefMetadata != null)
                            {
                                StudioBizMetadataSelectService.AddMetdataToReferences(projNode, newRefMetadata, AppSysGlobalMetadataEngine.Instance);
                                projNode.AddMetadataObject(newRefMetadata);
                                projNode.StudioContext.Engine.RefreshObject(newRefMetadata.FullName);
                            }
                        }

                        var newBizForm = CreateNewFromRefMetadata(srcBizForm);
                        StudioBizMetadataSelectService.AddMetdataToReferences(projNode, srcBizForm, AppSysGlobalMetadataEngine.Instance);
                        newNode = projNode.AddMetadataObject(newBizForm);
                        projNode.StudioContext.Engine.RefreshObject(newBizForm.FullName);
                    }
                    finally
                    {
                        slnContainer.Root.Model.EndSuspendNodeInsertEvent();
                    }
                    // The navigator node for the new file node is looked up after events resume,
                    // searching recursively from the solution root.
                    var navigator = slnContainer.Root.FindNodeByNodeTag(newNode, true);
                    addedNodes.Add(navigator);
                }
            }
            return addedNodes.ToArray();
        }

        /// <summary>
        /// 创建新的业务元模型，其编号是新的.
        /// </summary>
        /// <param name="metadata">引用的业务元模型</param>
        private static IRootMetadataObject CreateNewFromRefMetadata(IRootMetadataObject metadata)
        {
            if (metadata == null)
            {
                return null;
            }
            // Only the clone is marked user-defined; the source object passed in is not modified
            // here.
            var newBizForm = metadata.DeepClone();
            newBizForm.IsUserDefine = true;

            return newBizForm;
        }

        /// <summary>
        /// Keeps only BizForm nodes, in input order. For each one whose tag is a model tree node,
        /// it registers that node's ancestor packages, starting at its parent rather than the form
        /// itself. Forms without such a tag are still kept for import.
        /// </summary>
        private static IList<INavigatorNode> CollectBizComps(INavigatorNode[] nodes, IPackagesInfo packagesInfo)
        {
            var bizCompNodes = new List<INavigatorNode>();
            foreach (var node in nodes)
            {
                if ("BizForm" == node.NodeType)
                {
                    var tag = node.NodeTag as IModelTreeNode;
                    if (tag != null)
                    {
                        AddPackages(packagesInfo, tag.Parent);
                    }
                    bizCompNodes.Add(node);
                }
            }
            return bizCompNodes;
        }

        /// <summary>
        /// Walks recursively from treeNode up to the root, adding a package entry with a copy of
        /// the alias for each ancestor whose full name is not yet listed. Two forms in the same
        /// package therefore add that package once. For a form under "A.B", entries for "A.B" and
        /// then its parent are added if missing. Recursion stops at a null parent.
        /// </summary>
        private static void AddPackages(IPackagesInfo packagesInfo, IModelTreeNode treeNode)
        {
            if (treeNode == null)
            {
                return;
            }
            // The duplicate check compares full names only, so an existing entry keeps its current
            // alias and name.
            if (!packagesInfo.MultilangualFields.Any(item => item.FullName == treeNode.FullName))
            {
                var newAlias = new MultilingualField();
                newAlias.Assign(treeNode.Alias);
                packagesInfo.MultilangualFields.Add(new PackageItemInfo() { Alias = newAlias, FullName = treeNode.FullName, Name = treeNode.Name });
            }
            AddPackages(packagesInfo, treeNode.Parent);
        }

        /// <summary>
        /// Only the first selected object is examined. Anything other than a metadata navigator
        /// node tagged with a project node gives null.
        /// </summary>
        private MetadataProjectNode GetSelectProject()
        {
            if (Selection.SelectedCount == 0)
            {
                return null;
            }
            var node = Selection.SelectedObjects[0] as MetadataNavigatorNode;
            if (node != null)
            {
                return node.NodeTag as MetadataProjectNode;
            }
            return null;
        }

        public override bool IsEnabled
        {
            get
            {
                // Enabled only when the first selected node is the solution folder with the fixed
                // name, or a project node whose parent is that folder. IsVisible mirrors this, so
                // the command is hidden everywhere else.
                if (Selection.SelectedCount > 0)
                {
                    var node = Selection.SelectedObjects[0] as MetadataNavigatorNode;
                    if (node != null)
                    {
                        if (node.NodeType == "SolutionFolder" && node.Name == "修改标准产品")
                        {
                            return true;
                        }
                        if (node.NodeTag is MetadataProjectNode && node.Parent.NodeType == "SolutionFolder" && node.Parent.Name == "修改标准产品")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public override bool IsVisible
        {
            get
            {
                return IsEnabled;
            }
        }

        public override string Text
        {
            get { return "导入业务组件"; }
        }

        public override string Group
        {
            get
            {
                return "2Import";
            }
        }
    }
}
