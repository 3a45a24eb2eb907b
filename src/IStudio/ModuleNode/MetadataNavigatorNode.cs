/*
 * Wraps a DTE solution, a solution folder or a project hierarchy node as a navigator tree node,
 * and builds its child navigator nodes from that target. Setting NodeTag loads the children once
 * and moves the child-added and child-removed subscriptions from the old target to the new one, so
 * the child list follows later hierarchy changes. Under a solution the children are its solution
 * folders, under a solution folder its metadata projects, and under hierarchy nodes they are
 * projects, metadata folders and BizForm files, with plain folders flattened into the parent. A
 * rename through DisplayText writes the new alias into the project, package info or metadata
 * object before the caption changes.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.Project;
using EnvDTE;
using EnvDTE80;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
using System.Collections;
using MetadataProject = VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Runtime = VALRELIO.Runtime;
using System.Collections.Generic;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode
{
    public class MetadataNavigatorNode : NavigatorNodeBase,IDisposable
    {
        #region consts
        public const string TYPE_SOLUTION = "Solution";
        public const string TYPE_SOLUTION_FOLDER = "SolutionFolder";
        public const string TYPE_PROJECT = "Project";
        public const string TYPE_PACKAGE = "Package";
        public const string TYPE_METADATA_BIZFORM = "BizForm";
        #endregion

        /// <summary>
        /// Created in the constructor with this node as owner. Filled by LoadChildren and
        /// CreateChild, and kept in step with the hierarchy by the event handlers.
        /// </summary>
        private MetadataNavigatorNodeCollection _nodes = null;
        /// <summary>
        /// Set after the first load, whether that load came from the NodeTag setter or the Nodes
        /// getter, so that children are not loaded twice. Refresh reloads without touching this
        /// flag.
        /// </summary>
        private bool _hasInit = false;
        private object _nodeTag;


        #region overrides
        public override string DisplayText
        {
            get
            {
                return base.DisplayText;
            }
            set
            {
                // Returning early when the text is unchanged skips every save below.
                string oldName = base.DisplayText;
                if (oldName == value)
                    return;

                // For a project, the alias is stored as the ProjectAlias project property. It is
                // also stored in the package info entry whose FullName equals the project's
                // RootNamespace, under the current culture. The project file is saved and the
                // caption changes even when no package entry is found.
                if (this.NodeTag is MetadataProject.MetadataProjectNode)
                {
                    MetadataProject.MetadataProjectNode node = this.NodeTag as MetadataProject.MetadataProjectNode;
                    node.SetProjectProperty(MetadataProject.GeneralPropertyPageTag.ProjectAlias.ToString(), value);
                    //包package.xml
                    string packageFullName = MaintainPackagesInfoCmd.GetPackageFullName(node);
                    VALRELIO.Studio.Common.Context.StudioContext studioContext = node.GetStudioContext();
                    var engine = studioContext.Engine;
                    var package = engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.Packages.IPackagesInfo>(packageFullName);
                    //不能为引用的包
                    if (package != null && !engine.IsFromRefEngineOrRefAssembly(packageFullName))
                    {
                        var pkgInfo = package.MultilangualFields.Where(item => item.FullName.Equals(node.RootNamespace)).FirstOrDefault();
                        if (pkgInfo != null)
                        {
                            pkgInfo.Alias.SetValue(studioContext.CurrentCulture, value);
                            studioContext.Engine.SaveObject(package);
                        }
                    }


                    node.SaveProjectFileOnly();

                    base.DisplayText = value;
                    return;
                }

                // For a metadata folder, the package entry is matched on this navigator node's
                // FullName rather than on a namespace. The caption changes only when that entry
                // exists and is saved; in every other case the setter returns and keeps the old
                // caption.
                if (this.NodeTag is MetadataProject.MetadataFolderNode)
                {

                    HierarchyNode node = this.NodeTag as HierarchyNode;
                    string packageFullName = MaintainPackagesInfoCmd.GetPackageFullName(node.ProjectMgr);
                    VALRELIO.Studio.Common.Context.StudioContext studioContext = node.GetStudioContext();
                    var engine = studioContext.Engine;
                    var package = engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.Packages.IPackagesInfo>(packageFullName);
                    //不能为引用的包
                    if (package != null && !engine.IsFromRefEngineOrRefAssembly(packageFullName))
                    {
                        var pkgInfo = package.MultilangualFields.Where(item => item.FullName.Equals(this.FullName)).FirstOrDefault();

                        if (pkgInfo != null)
                        {


                            pkgInfo.Alias.SetValue(studioContext.CurrentCulture, value);
                            studioContext.Engine.SaveObject(package);
                            base.DisplayText = value;
                            return;
                        }
                    }
                    return;
                }



                // The open file is saved and closed first, then the alias is set on the engine's
                // object and SaveMetadata writes it. If the engine has no object for
                // MetadataFullName, the metadata is still saved and the caption still changes.
                if (this.NodeTag is MetadataProject.MetadataFileNode)
                {
                    MetadataProject.MetadataFileNode node = this.NodeTag as MetadataProject.MetadataFileNode;

                    node.SaveAndClose();



                    VALRELIO.Studio.Common.Context.StudioContext studioContext = node.GetStudioContext();
                    var engine = studioContext.Engine;
                    var metadataObj = engine.TryGetObject(node.MetadataFullName);
                    if (metadataObj != null)
                        metadataObj.Alias.SetValue(studioContext.CurrentCulture, value);

                    node.SaveMetadata();

                    base.DisplayText = value;
                    return;
                }

                // Any other tag type only changes the caption.
                base.DisplayText = value;
            }
        }
        public MetadataNavigatorNode()
        {
            _nodes = new MetadataNavigatorNodeCollection(this);
        }
        public override object NodeTag
        {
            get
            {
                return _nodeTag;
            }
            set
            {
                // The old value is kept so that its event handlers can be detached after the swap.
                var oldValue = this._nodeTag;
                this._nodeTag = value;

                
                // Children are loaded only on the first non-null assignment. A later assignment
                // does not reload them; Refresh does that.
                if (!this._hasInit && this.NodeTag != null)
                {
                    // The HierarchyNode overload walks hierarchy children. The object overload
                    // handles a DTE Solution or SolutionFolder, and adds nothing for any other
                    // type.
                    if (this.NodeTag is HierarchyNode)
                    {
                        LoadChildren((HierarchyNode)this.NodeTag);
                    }
                    else
                    {
                        LoadChildren(this.NodeTag);
                    }
                    this._hasInit = true;
                }

                // Detaching before attaching means that assigning the same target twice still
                // leaves exactly one subscription per event.
                RemoveListener(oldValue);
                AddListener(_nodeTag);
            }
        }

        private void AddListener(object value)
        {
            if (value != null && value is HierarchyNode)
            {
                (_nodeTag as HierarchyNode).OnChildAdded += MetadataNavigatorNode_OnChildAdded;
                (_nodeTag as HierarchyNode).OnChildRemoved += MetadataNavigatorNode_OnChildRemoved;
            }
        }
        private void RemoveListener(object oldValue)
        {
            if (oldValue != null && oldValue is HierarchyNode)
            {
                (oldValue as HierarchyNode).OnChildAdded -= MetadataNavigatorNode_OnChildAdded;
                (oldValue as HierarchyNode).OnChildRemoved -= MetadataNavigatorNode_OnChildRemoved;
            }
        }

        /// <summary>
        /// Skips a child that some direct navigator child already wraps, compared by reference.
        /// Otherwise it goes through CreateChild, which may add nothing (a non-BizForm file) or add
        /// the contents of a plain folder.
        /// </summary>
        private void MetadataNavigatorNode_OnChildAdded(object sender, HierarchyNodeEventArgs e)
        {
            HierarchyNode childNode = e.Child;
            if (childNode == null)
                return;

            //check exists.
            foreach (INavigatorNode node in this._nodes)
            {
                if (node is MetadataNavigatorNode)
                {
                    if (((MetadataNavigatorNode)node).NodeTag == childNode)
                        return;
                }
            }

            CreateChild(childNode);
        }

        /// <summary>
        /// Matching on the removed node or on its direct children also drops items that were
        /// flattened out of a plain folder, but only one level deep.
        /// </summary>
        private void MetadataNavigatorNode_OnChildRemoved(object sender, HierarchyNodeEventArgs e)
        {
            HierarchyNode childNode = e.Child;
            if (childNode == null)
                return;

            // Iterates over a copy because the collection is changed inside the loop. Every
            // match is removed.
            foreach (INavigatorNode node in _nodes.ToArray())
            {
                if (node is MetadataNavigatorNode)
                {
                    HierarchyNode nodeTag = ((MetadataNavigatorNode)node).NodeTag as HierarchyNode;
                    //移除Node时，移除其节点，同时移除其子节点
                    if (nodeTag == childNode || nodeTag.Parent == childNode)
                    {
                        this._nodes.Remove(node);
                    }
                    
                }
            }
        }
        public override IList Nodes
        {
            get
            {
                // Loads through Refresh on first access if no load has happened yet.
                if (!this._hasInit && this.NodeTag != null)
                {
                    this.Refresh();
                    this._hasInit = true;
                }

                return _nodes;
            }
        }
        /// <summary>
        /// Clears and reloads the children from the current NodeTag. The event subscriptions are
        /// left as they are.
        /// </summary>
        public void Refresh()
        {
            this._nodes.Clear();
            if (this.NodeTag is HierarchyNode)
            {
                LoadChildren((HierarchyNode)this.NodeTag);
            }
            else
            {
                LoadChildren(this.NodeTag);
            }

        }
        /// <summary>
        /// Reads the collection directly, so unlike Nodes it never triggers the lazy load.
        /// </summary>
        public override int Count
        {
            get
            {
                return _nodes.Count;
            }
        }

        //加载solution级的子节点
        private void LoadChildren(object node)
        {
            // For a solution, only top-level projects whose Object is a SolutionFolder become
            // children; ordinary projects at the root are skipped.
            if (node is Solution)
            {
                foreach (var item in ((Solution)node))
                {
                    if (item is Project)//解决方案文件夹
                    {
                        var solutionFolder = ((Project)item).Object as SolutionFolder;
                        if (solutionFolder != null)
                        {
                            var child = NavigatorNodeFactory.CreateNode(solutionFolder);
                            if (child != null)
                                this._nodes.Add(child);
                        }
                    }
                }
            }
            else if (node is SolutionFolder)
            {
                // Solution-folder contents are reached through the folder's parent project's
                // ProjectItems. Only items wrapping a MetadataProjectNode through
                // OAMetadataProject are kept.
                SolutionFolder folder = (SolutionFolder)node;
                var parentProject = folder.Parent;
                var projectItems = parentProject.ProjectItems;
                foreach (var item in projectItems)//解决方案文件夹里面的所有子节点 （Solution Items 只是filter）主要是获取交错存储的 Project
                {
                    var projItem = item as ProjectItem;
                    var oaProj = projItem.Object as MetadataProject.OAMetadataProject;
                    MetadataProject.MetadataProjectNode projNode = null;
                    if (oaProj != null)
                    {
                        projNode = oaProj.Project as MetadataProject.MetadataProjectNode;
                    }
                    if (projNode != null)
                    {
                        var child = NavigatorNodeFactory.CreateNode(projNode);
                        if (child != null)
                            this._nodes.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the FirstChild/NextSibling chain, so children keep hierarchy order.
        /// </summary>
        private void LoadChildren(HierarchyNode node)
        {
            HierarchyNode currChild = node.FirstChild;
            while (currChild != null)
            {
                this.CreateChild(currChild);
                currChild = currChild.NextSibling;
            }
        }

        /// <summary>
        /// Projects and metadata folders become single nodes. A plain FolderNode is recursed into,
        /// so its contents land directly in this node's list. A file becomes a node only when it is
        /// a BizForm.
        /// </summary>
        private void CreateChild(HierarchyNode child)
        {
            if (child is MetadataProject.MetadataProjectNode)
            {
                this._nodes.Add(NavigatorNodeFactory.CreateNode((MetadataProject.MetadataProjectNode)child));
                return;
            }
            if (child is FolderNode)
            {
                //指向Document
                if (child is MetadataProject.MetadataFolderNode)
                {
                    //DocumentNode directions.
                    this._nodes.Add(NavigatorNodeFactory.CreateNode((MetadataProject.MetadataFolderNode)child));
                    return;
                }

                LoadChildren(child);
                return;
            }
            if (child is MetadataProject.MetadataFileNode)
            {
                if (((MetadataProject.MetadataFileNode)child).MetadataType == RootObjectType.BizForm)
                    this._nodes.Add(NavigatorNodeFactory.CreateNode((MetadataProject.MetadataFileNode)child));
            }
        }

        //有子节点就得返回True，即使加载时，还是没有任何子节点。
        public override bool HasChild
        {
            get
            {
                // Metadata file nodes are always leaves, whatever the base reports.
                if (this.NodeTag != null && (this.NodeTag is MetadataProject.MetadataFileNode))
                    return false;
                return base.HasChild;
            }
        }

        /// <summary>
        /// Only detaches from the current target; the child list is not cleared.
        /// </summary>
        public void Dispose()
        {
            RemoveListener(this._nodeTag);
        }

        #endregion
    }
}
