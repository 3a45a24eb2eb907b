// Stands in for MPF (Managed Package Framework for Projects): HierarchyNode, the base of every node of the project tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = System.IServiceProvider;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    public class HierarchyNodeEventArgs : EventArgs
    {
        public HierarchyNodeEventArgs(HierarchyNode child)
        {
            this.Child = child;
        }

        public HierarchyNode Child { get; private set; }
    }

    /// <summary>
    /// A node of the project tree. The project node (<see cref="ProjectNode"/>) owns the tree and answers the
    /// host's IVsUIHierarchy/IOleCommandTarget calls; every other node forwards them to it.
    /// </summary>
    [ComVisible(true)]
    public abstract partial class HierarchyNode : IVsUIHierarchy, IOleCommandTarget, IVsHierarchyDeleteHandler, IDisposable
    {
        /// <summary>The persistence slot of the Solution Explorer tool window.</summary>
        public static readonly Guid SolutionExplorer = new Guid("3AE79031-E1BC-11D0-8F78-00A0C9110057");

        private ProjectNode projectMgr;
        private ProjectElement itemNode;
        private HierarchyNode parentNode;
        private HierarchyNode nextSibling;
        private HierarchyNode firstChild;
        private uint hierarchyId;
        private string virtualNodeName = string.Empty;
        private NodeProperties nodeProperties;
        private readonly OleServiceProvider oleServiceProvider = new OleServiceProvider();
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private bool isDisposed;

        /// <summary>The project node itself: its manager is itself and its id is VSITEMID_ROOT.</summary>
        protected HierarchyNode()
        {
            this.projectMgr = this as ProjectNode;
            this.hierarchyId = VSConstants.VSITEMID_ROOT;
        }

        protected HierarchyNode(ProjectNode root, ProjectElement element)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }
            this.projectMgr = root;
            this.itemNode = element;
            this.hierarchyId = root.AddItemId(this);
        }

        /// <summary>Raised on the parent when a child node is added under it or removed from it.</summary>
        public event EventHandler<HierarchyNodeEventArgs> OnChildAdded;
        public event EventHandler<HierarchyNodeEventArgs> OnChildRemoved;

        #region properties
        public ProjectNode ProjectMgr
        {
            get { return this.projectMgr; }
        }

        public uint ID
        {
            get { return this.hierarchyId; }
            internal set { this.hierarchyId = value; }
        }

        public ProjectElement ItemNode
        {
            get { return this.itemNode; }
            set { this.itemNode = value; }
        }

        public HierarchyNode Parent
        {
            get { return this.parentNode; }
        }

        public HierarchyNode FirstChild
        {
            get { return this.firstChild; }
            set { this.firstChild = value; }
        }

        public HierarchyNode NextSibling
        {
            get { return this.nextSibling; }
        }

        /// <summary>The node's path inside the project tree (folders: their relative path).</summary>
        public string VirtualNodeName
        {
            get { return this.virtualNodeName; }
            set { this.virtualNodeName = value; }
        }

        public abstract string Url { get; }

        public abstract string Caption { get; }

        public abstract Guid ItemTypeGuid { get; }

        public virtual int ImageIndex
        {
            get { return -1; }
        }

        public virtual int SortPriority
        {
            get { return 1000; }
        }

        /// <summary>The automation side of the node (EnvDTE.Project.Object, ReferenceContainer.Object).</summary>
        public virtual object Object
        {
            get { return this; }
        }

        public NodeProperties NodeProperties
        {
            get
            {
                if (this.nodeProperties == null)
                {
                    this.nodeProperties = this.CreatePropertiesObject();
                }
                return this.nodeProperties;
            }
        }

        public OleServiceProvider OleServiceProvider
        {
            get { return this.oleServiceProvider; }
        }

        /// <summary>False for nodes that cannot hold children of their own.</summary>
        public virtual bool CanAcceptChildren
        {
            get { return false; }
        }
        #endregion

        #region tree
        public virtual void AddChild(HierarchyNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Children are kept in SortPriority order (references, folders, files), then by caption: a file node that is
            // removed and added again (rename) comes back where it was.
            HierarchyNode previous = null;
            for (HierarchyNode n = this.firstChild; n != null && (n.SortPriority < node.SortPriority
                || n.SortPriority == node.SortPriority && string.Compare(n.Caption, node.Caption, StringComparison.OrdinalIgnoreCase) <= 0); n = n.nextSibling)
            {
                previous = n;
            }
            node.parentNode = this;
            if (previous == null)
            {
                node.nextSibling = this.firstChild;
                this.firstChild = node;
            }
            else
            {
                node.nextSibling = previous.nextSibling;
                previous.nextSibling = node;
            }
            this.OnItemAdded(node, previous);
            EventHandler<HierarchyNodeEventArgs> added = this.OnChildAdded;
            if (added != null)
            {
                added(this, new HierarchyNodeEventArgs(node));
            }
        }

        public virtual void RemoveChild(HierarchyNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            HierarchyNode previous = null;
            for (HierarchyNode n = this.firstChild; n != null; previous = n, n = n.nextSibling)
            {
                if (n != node)
                {
                    continue;
                }
                if (previous == null)
                {
                    this.firstChild = n.nextSibling;
                }
                else
                {
                    previous.nextSibling = n.nextSibling;
                }
                // The removed node keeps its parent and next sibling: a walk over NextSibling that removes and adds
                // back each node goes on, and listeners see where the node was.
                EventHandler<HierarchyNodeEventArgs> removed = this.OnChildRemoved;
                if (removed != null)
                {
                    removed(this, new HierarchyNodeEventArgs(n));
                }
                return;
            }
            throw new InvalidOperationException("Node not found");
        }

        /// <summary>The child (at any depth) whose document, URL or virtual name is the given name.</summary>
        internal virtual HierarchyNode FindChild(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            for (HierarchyNode n = this.FirstChild; n != null; n = n.NextSibling)
            {
                if ((!string.IsNullOrEmpty(n.VirtualNodeName) && string.Compare(n.VirtualNodeName, name, StringComparison.OrdinalIgnoreCase) == 0)
                    || NativeMethods.IsSamePath(n.GetMkDocument(), name) || NativeMethods.IsSamePath(n.Url, name))
                {
                    return n;
                }
                HierarchyNode found = n.FindChild(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The node that takes dropped items: this node if it holds children, otherwise its parent.</summary>
        public virtual HierarchyNode GetDragTargetHandlerNode()
        {
            HierarchyNode node = this;
            while (node != null && !(node is ProjectNode) && !(node is FolderNode))
            {
                node = node.Parent;
            }
            return node ?? this;
        }
        #endregion

        #region labels, documents, properties
        public virtual string GetMkDocument()
        {
            return this.Url;
        }

        public virtual string GetEditLabel()
        {
            return this.Caption;
        }

        public virtual int SetEditLabel(string label)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual object GetAutomationObject()
        {
            return null;
        }

        protected virtual NodeProperties CreatePropertiesObject()
        {
            return null;
        }

        /// <summary>Answers a VSHPROPID for this node.</summary>
        public virtual object GetProperty(int propId)
        {
            object stored;
            if (this.properties.TryGetValue(propId, out stored))
            {
                return stored;
            }
            switch (propId)
            {
                case (int)__VSHPROPID.VSHPROPID_Parent:
                    return ItemIdOf(this.parentNode);
                case (int)__VSHPROPID.VSHPROPID_FirstChild:
                    return ItemIdOf(this.firstChild);
                case (int)__VSHPROPID.VSHPROPID_FirstVisibleChild:
                    return ItemIdOf(FirstVisible(this.firstChild));
                case (int)__VSHPROPID.VSHPROPID_NextSibling:
                    return ItemIdOf(this.nextSibling);
                case (int)__VSHPROPID.VSHPROPID_NextVisibleSibling:
                    return ItemIdOf(FirstVisible(this.nextSibling));
                case (int)__VSHPROPID.VSHPROPID_Caption:
                case (int)__VSHPROPID.VSHPROPID_Name:
                    return this.Caption;
                case (int)__VSHPROPID.VSHPROPID_SaveName:
                    return this.Url;
                case (int)__VSHPROPID.VSHPROPID_EditLabel:
                    return this.GetEditLabel();
                case (int)__VSHPROPID.VSHPROPID_IconIndex:
                case (int)__VSHPROPID.VSHPROPID_OpenFolderIconIndex:
                    return this.ImageIndex;
                case (int)__VSHPROPID.VSHPROPID_Expandable:
                    return this.firstChild != null;
                case (int)__VSHPROPID.VSHPROPID_SortPriority:
                    return this.SortPriority;
                case (int)__VSHPROPID.VSHPROPID_ExtObject:
                    return this.GetAutomationObject();
                case (int)__VSHPROPID.VSHPROPID_BrowseObject:
                    return this.NodeProperties;
                case (int)__VSHPROPID.VSHPROPID_IsHiddenItem:
                case (int)__VSHPROPID.VSHPROPID_IsNonMemberItem:
                    return false;
                case (int)__VSHPROPID.VSHPROPID_ProjectDir:
                    return this.ProjectMgr.ProjectFolder;
            }
            return null;
        }

        private static int ItemIdOf(HierarchyNode node)
        {
            return unchecked((int)(node == null ? VSConstants.VSITEMID_NIL : node.ID));
        }

        /// <summary>The node itself or the first sibling after it that is not hidden (VSHPROPID_IsHiddenItem).</summary>
        private static HierarchyNode FirstVisible(HierarchyNode node)
        {
            while (node != null && true.Equals(node.GetProperty((int)__VSHPROPID.VSHPROPID_IsHiddenItem)))
            {
                node = node.nextSibling;
            }
            return node;
        }

        /// <summary>Stores a VSHPROPID value for this node; the edit label renames the node.</summary>
        public virtual int SetProperty(int propid, object value)
        {
            if (propid == (int)__VSHPROPID.VSHPROPID_EditLabel)
            {
                return this.SetEditLabel(value as string);
            }
            this.properties[propid] = value;
            return VSConstants.S_OK;
        }

        public object GetService(Type type)
        {
            if (this.ProjectMgr == null || this.ProjectMgr.Site == null)
            {
                return null;
            }
            return this.ProjectMgr.Site.GetService(type);
        }
        #endregion

        #region events to the host
        /// <summary>Tells the advised sinks that a property of the node changed.</summary>
        public virtual void OnPropertyChanged(HierarchyNode node, int propid, uint flags)
        {
            if (node == null || this.ProjectMgr == null)
            {
                return;
            }
            foreach (IVsHierarchyEvents sink in this.ProjectMgr.HierarchyEventSinks)
            {
                sink.OnPropertyChanged(node.ID, propid, flags);
            }
        }

        /// <summary>Tells the sinks a child was added under this node, after the given sibling.</summary>
        private void OnItemAdded(HierarchyNode child, HierarchyNode previous)
        {
            if (this.ProjectMgr == null)
            {
                return;
            }
            uint previousId = previous == null ? VSConstants.VSITEMID_NIL : previous.ID;
            foreach (IVsHierarchyEvents sink in this.ProjectMgr.HierarchyEventSinks)
            {
                sink.OnItemAdded(this.ID, previousId, child.ID);
            }
        }

        public void OnItemsAppended(HierarchyNode parent)
        {
            foreach (IVsHierarchyEvents sink in this.ProjectMgr.HierarchyEventSinks)
            {
                sink.OnItemsAppended(parent.ID);
            }
        }

        /// <summary>Tells the sinks the node is gone and frees its id.</summary>
        public virtual void OnItemDeleted()
        {
            if (this.ProjectMgr == null)
            {
                return;
            }
            foreach (IVsHierarchyEvents sink in this.ProjectMgr.HierarchyEventSinks)
            {
                sink.OnItemDeleted(this.ID);
            }
        }

        public virtual void ReDraw(UIHierarchyElement element)
        {
            if ((element & UIHierarchyElement.Icon) != 0)
            {
                this.OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_IconIndex, 0);
            }
            if ((element & UIHierarchyElement.Caption) != 0)
            {
                this.OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_Caption, 0);
            }
            if ((element & UIHierarchyElement.SccState) != 0)
            {
                this.OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_StateIconIndex, 0);
            }
        }
        #endregion

        #region removing
        /// <summary>Removes the node and its children from the tree and the project file; the files too when asked.</summary>
        public virtual void Remove(bool removeFromStorage)
        {
            for (HierarchyNode child = this.FirstChild; child != null; )
            {
                HierarchyNode next = child.NextSibling;
                child.Remove(removeFromStorage);
                child = next;
            }
            string documentToRemove = this.GetMkDocument();
            if (removeFromStorage && !string.IsNullOrEmpty(documentToRemove))
            {
                this.CloseDocumentWindow();
                this.DeleteFromStorage(documentToRemove);
            }
            if (this.ItemNode != null)
            {
                this.ItemNode.RemoveFromProjectFile();
            }
            this.OnItemDeleted();
            if (this.Parent != null)
            {
                this.Parent.RemoveChild(this);
            }
            this.ProjectMgr.RemoveItemId(this.ID);
            this.ProjectMgr.SetProjectFileDirty(true);
        }

        protected internal virtual void DeleteFromStorage(string path)
        {
        }

        /// <summary>Closes the editor window of the node's document, if one is open.</summary>
        protected virtual void CloseDocumentWindow()
        {
            IVsUIShellOpenDocument openDocument = this.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (openDocument == null)
            {
                return;
            }
            Guid logicalView = Guid.Empty;
            IVsUIHierarchy hierarchy;
            IVsWindowFrame frame;
            int open;
            if (ErrorHandler.Succeeded(openDocument.IsDocumentOpen(null, 0, this.GetMkDocument(), ref logicalView, (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView, out hierarchy, new uint[1], out frame, out open)) && open != 0 && frame != null)
            {
                frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
            }
        }
        #endregion

        #region commands
        protected virtual void DoDefaultAction()
        {
        }

        /// <summary>
        /// This returns E_NOTIMPL unless a subclass overrides it. MPF's HierarchyNode instead
        /// creates a uniquely named folder under the node and opens its name for editing in
        /// Solution Explorer.
        /// </summary>
        protected virtual int AddNewFolder()
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int AddNewVirtualFolder(string newVirtualName = null)
        {
            return VSConstants.E_NOTIMPL;
        }

        protected virtual int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((int)cmd)
                {
                    case VsCommands.NewFolder:
                        if (this.CanAcceptChildren)
                        {
                            result = QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                            return VSConstants.S_OK;
                        }
                        break;
                    case VsCommands.Delete:
                    case VsCommands.Remove:
                        if (!(this is ProjectNode))
                        {
                            result = QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                            return VSConstants.S_OK;
                        }
                        break;
                }
            }
            return OleConstants.OLECMDERR_E_NOTSUPPORTED;
        }

        protected virtual int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (cmdGroup == VsMenus.guidVsUIHierarchyWindowCmds)
            {
                if (cmd == (uint)VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick || cmd == (uint)VsUIHierarchyWindowCmdIds.UIHWCMDID_EnterKey)
                {
                    this.DoDefaultAction();
                    return VSConstants.S_OK;
                }
            }
            else if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((int)cmd)
                {
                    case VsCommands.Open:
                        this.DoDefaultAction();
                        return VSConstants.S_OK;
                    case VsCommands.NewFolder:
                        return this.AddNewFolder();
                    case VsCommands.Delete:
                        return this.ProjectMgr.DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, this.ID);
                    case VsCommands.Remove:
                        return this.ProjectMgr.DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject, this.ID);
                }
            }
            return OleConstants.OLECMDERR_E_NOTSUPPORTED;
        }

        internal int QueryStatusOnNodeInternal(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            return this.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        internal int ExecCommandOnNodeInternal(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return this.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>The node's entry in a clipboard or drag list: its document path.</summary>
        protected internal virtual StringBuilder PrepareSelectedNodesForClipBoard()
        {
            // The entry here is the bare document path. MPF's HierarchyNode writes the item's
            // project reference from IVsSolution.GetProjrefOfItem instead, and returns null when
            // the solution gives none.
            string document = this.GetMkDocument();
            if (this is ProjectNode || this is ReferenceNode || this is ReferenceContainerNode || string.IsNullOrEmpty(document))
            {
                return null;
            }
            this.ProjectMgr.ItemsDraggedOrCutOrCopied.Add(this);
            return new StringBuilder(document).Append('\0');
        }
        #endregion

        #region IVsUIHierarchy / IOleCommandTarget: the project node answers for every item id
        public virtual int SetSite(IOleServiceProvider site)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int GetSite(out IOleServiceProvider site)
        {
            site = null;
            return VSConstants.E_NOTIMPL;
        }

        public virtual int QueryClose(out int canClose)
        {
            canClose = 1;
            return VSConstants.S_OK;
        }

        public virtual int Close()
        {
            this.Dispose(true);
            return VSConstants.S_OK;
        }

        public virtual int GetGuidProperty(uint itemId, int propid, out Guid guid)
        {
            guid = Guid.Empty;
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            if (node == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            if (propid == (int)__VSHPROPID.VSHPROPID_TypeGuid)
            {
                guid = node.ItemTypeGuid;
                return VSConstants.S_OK;
            }
            if (propid == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)
            {
                guid = this.ProjectMgr.ProjectIDGuid;
                return VSConstants.S_OK;
            }
            return VSConstants.E_NOTIMPL;
        }

        public virtual int SetGuidProperty(uint itemId, int propid, ref Guid guid)
        {
            if (propid == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)
            {
                this.ProjectMgr.ProjectIDGuid = guid;
                return VSConstants.S_OK;
            }
            return VSConstants.E_NOTIMPL;
        }

        public int GetProperty(uint itemId, int propId, out object propVal)
        {
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            propVal = node == null ? null : node.GetProperty(propId);
            if (node == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            return propVal == null ? NativeMethods.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
        }

        public int SetProperty(uint itemId, int propid, object value)
        {
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            return node == null ? VSConstants.E_INVALIDARG : node.SetProperty(propid, value);
        }

        public virtual int GetNestedHierarchy(uint itemId, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pItemId)
        {
            ppHierarchyNested = IntPtr.Zero;
            pItemId = 0;
            return VSConstants.E_FAIL;
        }

        public virtual int GetCanonicalName(uint itemId, out string name)
        {
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            name = node == null ? null : node.GetMkDocument();
            return node == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public virtual int ParseCanonicalName(string name, out uint itemId)
        {
            itemId = VSConstants.VSITEMID_NIL;
            if (NativeMethods.IsSamePath(name, this.ProjectMgr.GetMkDocument()))
            {
                itemId = VSConstants.VSITEMID_ROOT;
                return VSConstants.S_OK;
            }
            HierarchyNode node = this.ProjectMgr.FindChild(name);
            if (node == null)
            {
                return VSConstants.E_FAIL;
            }
            itemId = node.ID;
            return VSConstants.S_OK;
        }

        public int AdviseHierarchyEvents(IVsHierarchyEvents sink, out uint cookie)
        {
            cookie = this.ProjectMgr.AdviseEvents(sink);
            return VSConstants.S_OK;
        }

        public int UnadviseHierarchyEvents(uint cookie)
        {
            this.ProjectMgr.UnadviseEvents(cookie);
            return VSConstants.S_OK;
        }

        public virtual int QueryStatusCommand(uint itemId, ref Guid guidCmdGroup, uint cCmds, OLECMD[] cmds, IntPtr pCmdText)
        {
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            if (node == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            return this.ProjectMgr.QueryStatusSelection(guidCmdGroup, cCmds, cmds, pCmdText, new List<HierarchyNode> { node });
        }

        public virtual int ExecCommand(uint itemId, ref Guid guidCmdGroup, uint nCmdId, uint nCmdExecOpt, IntPtr pvaIn, IntPtr pvaOut)
        {
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            if (node == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            return this.ProjectMgr.InternalExecCommand(guidCmdGroup, nCmdId, nCmdExecOpt, pvaIn, pvaOut, CommandOrigin.UiHierarchy, new List<HierarchyNode> { node });
        }

        public virtual int QueryStatus(ref Guid guidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            return this.ProjectMgr.QueryStatusSelection(guidCmdGroup, cCmds, prgCmds, pCmdText, this.ProjectMgr.GetSelectedNodes());
        }

        public virtual int Exec(ref Guid guidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            return this.ProjectMgr.InternalExecCommand(guidCmdGroup, nCmdId, nCmdexecopt, pvaIn, pvaOut, CommandOrigin.OleCommandTarget, this.ProjectMgr.GetSelectedNodes());
        }

        public int Unused0()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int Unused1()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int Unused2()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int Unused3()
        {
            return VSConstants.E_NOTIMPL;
        }

        public int Unused4()
        {
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region IVsHierarchyDeleteHandler: the project node removes the item
        public virtual int QueryDeleteItem(uint delItemOp, uint itemId, out int candelete)
        {
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            candelete = node != null && !(node is ProjectNode) && this.ProjectMgr.CanProjectDeleteItems ? 1 : 0;
            return VSConstants.S_OK;
        }

        /// <summary>Removes the item; DELITEMOP_DeleteFromStorage deletes its files too.</summary>
        public virtual int DeleteItem(uint delItemOp, uint itemId)
        {
            if (!(this is ProjectNode))
            {
                return this.ProjectMgr.DeleteItem(delItemOp, itemId);
            }
            HierarchyNode node = this.ProjectMgr.NodeFromItemId(itemId);
            if (node == null || node is ProjectNode)
            {
                return VSConstants.E_INVALIDARG;
            }
            node.Remove(delItemOp == (uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage);
            return VSConstants.S_OK;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }
            this.isDisposed = true;
            if (disposing)
            {
                for (HierarchyNode child = this.FirstChild; child != null; child = child.NextSibling)
                {
                    child.Dispose(true);
                }
            }
        }
        #endregion
    }
}
