/*
 * Moves one or more metadata files into another namespace folder of the same metadata project and
 * refactors references to their full names. The command runs once per selected node, so the static
 * _metadataFiles list gathers nodes across calls according to NodeCommandCenter.State. The move
 * itself happens only on a single-node call or on the closing call of a multi-node run.
 * MoveMetadata adds the files that entity links point to, asks for a destination, checks for name
 * clashes, saves and closes files, previews and runs the refactor, relabels the nodes and updates
 * namespaces. The nested item classes wrap hierarchy nodes so the dialog can browse the project
 * tree.
 */
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Refactoring;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.Metadata.References;
using VALRELIO.Studio.Metadata.References.Command;
using VALRELIO.Studio.Metadata.References.Process;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class MoveMetadataCmd : NodeCommandBase
    {
        /// <summary>
        /// Shared across instances and calls. It is filled by CommandExecute during a multi-node
        /// run and cleared at the start of a run, on a non-file node, and in MoveMetadata's finally
        /// block.
        /// </summary>
        private static List<MetadataFileNode> _metadataFiles = new List<MetadataFileNode>();

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidMoveMetadata;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // Enabled only in the RuntimeMetadata environment, and there only for node types other
            // than project, folder and Unknow; in every other case the command reports
            // NOTSUPPORTED.
            if (Package.CurrentEnv == VALRELIO.Studio.Common.Context.StudioEnv.RuntimeMetadata && nodeType != MetadataNodeType.MetadataProject && nodeType != MetadataNodeType.Unknow && nodeType != MetadataNodeType.MetadataFolder)
            {
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            }
            return QueryStatusResult.NOTSUPPORTED;
        }

        protected override void CommandExecute()
        {
            // A non-file node clears the pending list, so a multi-node run that reaches one drops
            // the nodes collected so far.
            MetadataFileNode metadataNode = this.TargetNode as MetadataFileNode;
            if (metadataNode == null)
            {
                UIUtils.ShowPrompt("请选择元数据文件节点.");
                _metadataFiles.Clear();
                return;
            }

            // 单项操作
            if (NodeCommandCenter.State == CommandCenterState.ExecutingOnSingleNode)
            {
                // Single-node call: the list is reset to just this node and the move runs at once.
                _metadataFiles.Clear();
                _metadataFiles.Add(metadataNode);
                MoveMetadata();
                return;
            }
            // First call of a multi-node run: the list is reset to this node, and the move waits
            // for later calls.
            if (NodeCommandCenter.State == CommandCenterState.StartExecuteOnMultiNodes)
            {
                _metadataFiles.Clear();
                _metadataFiles.Add(metadataNode);
                return;
            }
            // Closing call of a multi-node run: the node is added and one move runs for the whole
            // batch. Example: three files seen as Start, Executing, End leave all three in the
            // list when MoveMetadata runs.
            if (NodeCommandCenter.State == CommandCenterState.EndExecuteOnMultiNodes)
            {
                _metadataFiles.Add(metadataNode);
                MoveMetadata();
                return;
            }
            // Intermediate call of a multi-node run: the node is only appended.
            if (NodeCommandCenter.State == CommandCenterState.ExecutingOnMultiNodes)
            {
                _metadataFiles.Add(metadataNode);
                return;
            }

        }

        // 添加关联节点
        private void AddRelationNodes()
        {
            // Relation targets are gathered separately and appended after the loop, because
            // _metadataFiles is being enumerated.
            List<MetadataFileNode> relationNodes = new List<MetadataFileNode>();
            HashSet<string> relationNames = new HashSet<string>();
            foreach (MetadataFileNode metaFileNode in _metadataFiles)
            {
                // Only entity files are inspected. For each link property, the file node named by
                // RelationName is looked up in the same project.
                if (metaFileNode.MetadataType == RootObjectType.Entity)
                {
                    IMetadataDesigntimeEngine engine = metaFileNode.GetStudioContext().Engine;
                    IPersistentEntityInfo entityInfo = engine.TryGetObject<IPersistentEntityInfo>(metaFileNode.MetadataFullName);
                    foreach (IPropertyInfo propInfo in entityInfo.Properties)
                    {
                        if (propInfo is ILinkPropertyInfo)
                        {
                            string relationName = ((ILinkPropertyInfo)propInfo).RelationName;
                            if (!relationNames.Contains(relationName))
                            {
                                MetadataFileNode relationNode = metaFileNode.ProjectMgr.FindNodeByFullName(relationName);
                                // Each relation is added at most once: relationNames filters
                                // repeats across entities, and nodes already in the move list are
                                // skipped.
                                if (relationNode != null && !_metadataFiles.Contains(relationNode))
                                {
                                    relationNames.Add(relationName);
                                    relationNodes.Add(relationNode as MetadataFileNode);
                                }
                            }
                        }
                    }
                }
            }
            _metadataFiles.AddRange(relationNodes.ToArray());
        }

        // 移动元数据
        private void MoveMetadata()
        {
            try
            {
                // Relation nodes are added first, so they move together with the selected entities
                // and count in the project and clash checks below.
                AddRelationNodes();

                MoveMetadataContext context = new MoveMetadataContext();
                List<IRootMetadataObject> metadataObjects = new List<IRootMetadataObject>();
                IMetadataDesigntimeEngine engine = null;
                MetadataProjectNode projectNode = null;
                // All files must belong to one project; the first mismatch shows a prompt and
                // returns, and the finally block still runs. The engine kept is the last file's
                // engine.
                foreach (MetadataFileNode metaFile in _metadataFiles)
                {
                    MetadataProjectNode pDmg = (MetadataProjectNode)metaFile.ProjectMgr;
                    if (projectNode != null && projectNode != pDmg)
                    {
                        UIUtils.ShowPrompt("请选择同一个元数据工程下的元数据对象");
                        return;
                    }
                    projectNode = pDmg;
                    engine = metaFile.GetStudioContext().Engine;
                    IRootMetadataObject metadata = engine.TryGetObject(metaFile.MetadataFullName);
                    metadataObjects.Add(metadata);
                }
                // The dialog browses from the project root item and leaves the chosen destination
                // in context.DestItem.
                context.RootItem = new IProjectItem[] { new ProjectItem(projectNode) };
                context.MetadataObjects = metadataObjects.ToArray();
                context.Engine = engine;
                MoveMetadataDialog dialog = new MoveMetadataDialog(context);
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // DestItem is cast back to the private item type that ProjectItem and GetChildren
                // hand to the dialog, to reach its hierarchy node.
                AbstractHierarchyNodeItem destItem = (AbstractHierarchyNodeItem)context.DestItem;
                if (!CanMove(_metadataFiles.ToArray(), destItem.Node))
                {
                    return;
                }

                SaveFiles();

                // Old full names are captured before the refactor so each can be refreshed in the
                // engine once the move is done.
                string[] oldMetadataFullNames = GetMetadataFileFullNames();
                string destProjectFullName = context.DestItem.FullName;
                // Builds a command that renames /FullName for each file whose namespace differs
                // from the destination's full name.
                IRefactorCommand excuteCmd = GetNeedRefactorModelAndContent(destProjectFullName, engine, _metadataFiles);

                // 预览更改并关闭打开的句柄
                try
                {
                    // Each metadata object touched by the preview is saved and closed once, with
                    // names compared ignoring case. An exception here shows the full error text
                    // and returns before Excute runs.
                    HashSet<string> hasClosed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    excuteCmd.ChangePreview.PreviewChange((metadata, objectPath, oldValue, newValue) =>
                    {
                        if (!hasClosed.Contains(metadata.FullName))
                        {
                            hasClosed.Add(metadata.FullName);
                            MetadataFileNode node = projectNode.FindNodeByFullName(metadata.FullName);
                            if (node != null)
                            {
                                node.SaveAndClose();
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    UIUtils.ShowError(ex.ToString());
                    return;
                }
                excuteCmd.Excute();

                foreach (MetadataFileNode metaFile in _metadataFiles)
                {
                    // The new virtual name is FileName under the destination's virtual path, or
                    // FileName alone when that path is empty. Example: Sales and Order.xml give
                    // Sales\Order.xml.
                    string newVirtualNodeName = null;
                    if (!string.IsNullOrEmpty(destItem.Node.VirtualNodeName))
                    {
                        newVirtualNodeName = Path.Combine(destItem.Node.VirtualNodeName, metaFile.FileName);
                    }
                    else
                    {
                        newVirtualNodeName = metaFile.FileName;
                    }
                    IRootMetadataObject metadataObject = engine.TryGetObject(metaFile.MetadataFullName);
                    // Files whose namespace changes are saved again. The node is then re-parented
                    // under destItem.Node through SetEditLabel, and the object's Namespace is
                    // written and saved in the engine only when it differs.
                    if (metaFile.GetNameSpace() != destItem.FullName)
                    {
                        metaFile.SaveMetadata();
                    }
                    
                    metaFile.SetEditLabel(metaFile.FileName, newVirtualNodeName, destItem.Node);
                    if (metadataObject.Namespace != destItem.FullName)
                    {
                        metadataObject.Namespace = destItem.FullName;
                        engine.SaveObject(metadataObject);
                    }
                }
                // Every full name captured before the refactor is refreshed in the engine once all
                // files are relabelled.
                Array.ForEach(oldMetadataFullNames, oldMetadataFullName => {engine.RefreshObject(oldMetadataFullName);});
            }
            finally
            {
                // Runs on every exit, early returns included: the pending list is emptied and the
                // target node's project file is saved if it is a metadata project.
                _metadataFiles.Clear();
                ProjectNode tp = this.TargetNode.ProjectMgr;
                if (tp != null && tp is MetadataProjectNode)
                {
                    ((MetadataProjectNode)tp).SaveProjectFileOnly();
                }
            }
        }

        // 判断是否能移动
        public static bool CanMove(MetadataFileNode[] fileNodes, HierarchyNode targetNode)
        {
            // For each file, checks whether a file of that name already exists at the project base
            // URI plus the target's virtual path. Example: base C:\Proj, virtual Sales and file
            // Order.xml give C:\Proj\Sales\Order.xml. The first clash shows an error and returns
            // false; an empty array returns true.
            foreach (MetadataFileNode fileNode in fileNodes)
            {
                string orginNodeFolder = targetNode.ProjectMgr.BaseURI.AbsoluteUrl;
                string reletivePath = null;
                if (!string.IsNullOrEmpty(targetNode.VirtualNodeName))
                {
                    reletivePath = Path.Combine(targetNode.VirtualNodeName, fileNode.FileName);
                }
                else
                {
                    reletivePath = fileNode.FileName;
                }

                if (File.Exists(Path.Combine(orginNodeFolder, reletivePath)))
                {
                    UIUtils.ShowError(string.Format("要移动的元数据【{0}】在目标目录已经存在，无法移动.", fileNode.Caption));
                    return false;
                }
            }
            return true;
        }

        // 获取所有需要刷新的元数据
        private string[] GetMetadataFileFullNames()
        {
            // Names follow the move-list order, including the relation nodes added by
            // AddRelationNodes.
            List<string> metadatafullnames = new List<string>(_metadataFiles.Count);
            foreach (MetadataFileNode metaFileNode in _metadataFiles)
            {
                metadatafullnames.Add(metaFileNode.MetadataFullName);
            }
            return metadatafullnames.ToArray();
        }

        // 获取需要修改的元数据模型和文件内容
        public static IRefactorCommand GetNeedRefactorModelAndContent(string newNamespace, IMetadataDesigntimeEngine engine, List<MetadataFileNode> oldMetaFileNodes)
        {
            // Returns null for an empty namespace, a null engine, or a null or empty list, and
            // also when building the command throws.
            if (string.IsNullOrEmpty(newNamespace) || engine == null || oldMetaFileNodes == null || oldMetaFileNodes.Count == 0) return null;
            try
            {
                List<MetadataDescription> describtions = new List<MetadataDescription>();
                foreach (MetadataFileNode metaFile in oldMetaFileNodes)
                {
                    // Files already in the destination namespace get no description. The new name
                    // keeps the text after the last dot: Demo.Sales.Order moved to Demo.Crm gives
                    // Demo.Crm.Order. A name without a dot is kept whole, because LastIndexOf
                    // returns -1.
                    string oldNameSpace = metaFile.GetNameSpace();
                    if (newNamespace != oldNameSpace)
                    {
                        string oldMetadataFullName = metaFile.MetadataFullName;
                        string oldPureMetadataFullName = oldMetadataFullName.Substring(oldMetadataFullName.LastIndexOf('.') + 1);
                        string newMetadataFullName = newNamespace + "." + oldPureMetadataFullName;
                        IRootMetadataObject metadataObj = engine.TryGetObject(oldMetadataFullName);
                        if (metadataObj != null)
                        {
                            // Each description renames the object's /FullName from the old to the
                            // new full name; objects the engine cannot find are skipped.
                            describtions.Add(new MetadataDescription(oldMetadataFullName, metadataObj.ObjectType, "/FullName", oldMetadataFullName, newMetadataFullName));
                        }
                    }
                }
                // The command is built on the engine's reference manager and changes nothing until
                // Excute is called.
                IRefactorCommand excuteCmd = new DefaultRefactorCommand(engine.RefManager, describtions.ToArray());
                return excuteCmd;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same last-segment rule as the refactor names, applied only to names in the pending list;
        /// any other name is returned unchanged.
        /// </summary>
        private string GetNewMetadataFullName(string oldMetadataFullName, string newNamespace)
        {
            foreach (MetadataFileNode metaFile in _metadataFiles)
            {
                string metadataFullName = metaFile.MetadataFullName;
                if (oldMetadataFullName == metadataFullName)
                {
                    //获取元数据的纯名称（非命名空间+名称）
                    string pureMetadataName = metadataFullName.Substring(metadataFullName.LastIndexOf('.') + 1);
                    string newMetadataFullName = newNamespace + "." + pureMetadataName;
                    return newMetadataFullName;
                }
            }
            return oldMetadataFullName;
        }

        private void SaveFiles()
        {
            foreach (MetadataFileNode fileNode in _metadataFiles)
            {
                fileNode.SaveAndClose();
            }
        }

        // 项
        private abstract class AbstractHierarchyNodeItem : IProjectItem
        {
            /// <summary>
            /// The wrapped hierarchy node; subclasses read it for FullName, and Node exposes it.
            /// </summary>
            protected HierarchyNode _node;
            public abstract ProjectItemType ItemType { get; }
            public abstract string FullName { get; }

            internal AbstractHierarchyNodeItem(HierarchyNode node)
            {
                _node = node;
            }
            public string DisplayName { get { return _node.Caption; } }
            /// <summary>
            /// Metadata files are leaves; every other item lists the matching children of its
            /// wrapped node.
            /// </summary>
            public IProjectItem[] GetChildren(ProjectItemType childType)
            {
                if (this.ItemType == ProjectItemType.MetadataFile)
                {
                    return new IProjectItem[0];
                }
                return GetChildren(_node, childType);
            }
            internal static IProjectItem[] GetChildren(HierarchyNode node, ProjectItemType itemType)
            {
                List<IProjectItem> childItems = new List<IProjectItem>();
                HierarchyNode childNode = node.FirstChild;
                while (childNode != null)
                {
                    if (childNode is MetadataFileNode && (itemType & ProjectItemType.MetadataFile) == ProjectItemType.MetadataFile)
                    {
                        childItems.Add(new MetadataItem(childNode as MetadataFileNode));
                    }
                    else if (childNode is MetadataFolderNode && (itemType & ProjectItemType.MetadataFolder) == ProjectItemType.MetadataFolder)
                    {
                        childItems.Add(new FolderItem(childNode as MetadataFolderNode));
                    }
                    else if (childNode is MetadataVirtualFolderNode && (itemType & ProjectItemType.VirtualFolder) == ProjectItemType.VirtualFolder)
                    {
                        childItems.Add(new VirtualFolderItem(childNode as MetadataVirtualFolderNode));
                    }

                    childNode = childNode.NextSibling;
                }
                return childItems.ToArray();
            }

            public HierarchyNode Node { get { return _node; } }
        }

        // 工程
        private class ProjectItem : AbstractHierarchyNodeItem
        {
            internal ProjectItem(MetadataProjectNode node)
                : base(node)
            {
            }
            public override ProjectItemType ItemType { get { return ProjectItemType.MetadataProject; } }
            /// <summary>
            /// A project item's full name is the project's RootNamespace, which is the namespace
            /// files get when moved to the root.
            /// </summary>
            public override string FullName { get { return ((MetadataProjectNode)_node).RootNamespace; } }
        }

        // 文件夹节点
        private class FolderItem : AbstractHierarchyNodeItem
        {
            internal FolderItem(MetadataFolderNode node)
                : base(node)
            { }
            public override ProjectItemType ItemType { get { return ProjectItemType.MetadataFolder; } }
            /// <summary>
            /// Folder and virtual folder items report their node's namespace, which is compared
            /// with file namespaces during the move.
            /// </summary>
            public override string FullName { get { return _node.GetNameSpace(); } }
        }

        // 虚拟文件夹节点
        private class VirtualFolderItem : AbstractHierarchyNodeItem
        {
            internal VirtualFolderItem(MetadataVirtualFolderNode node)
                : base(node)
            { }
            public override ProjectItemType ItemType { get { return ProjectItemType.VirtualFolder; } }
            public override string FullName { get { return _node.GetNameSpace(); } }
        }

        // 元数据项
        private class MetadataItem : AbstractHierarchyNodeItem
        {
            public MetadataItem(MetadataFileNode node)
                : base(node)
            { }
            public override ProjectItemType ItemType { get { return ProjectItemType.MetadataFile; } }
            /// <summary>
            /// File items report their metadata full name.
            /// </summary>
            public override string FullName { get { return ((MetadataFileNode)_node).MetadataFullName; } }
        }
    }
}
