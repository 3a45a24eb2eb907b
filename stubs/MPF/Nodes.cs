// Stands in for MPF (Managed Package Framework for Projects): file and folder nodes and the project-file item behind each node.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Build.Evaluation;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>The project-file item a node stands for; a virtual element has no item and keeps its metadata itself.</summary>
    public class ProjectElement
    {
        private readonly ProjectNode itemProject;
        private readonly bool isVirtual;
        private Dictionary<string, string> virtualProperties;

        /// <summary>An element over an item the project file already has.</summary>
        public ProjectElement(ProjectNode project, ProjectItem existingItem, bool virtualFolder)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            this.itemProject = project;
            this.Item = existingItem;
            // The virtualFolder argument is ignored in this stub: the element counts as virtual
            // exactly when existingItem is null. MPF instead takes virtual-ness from the flag and
            // throws ArgumentNullException when a non-virtual element is given no item.
            this.isVirtual = existingItem == null;
            if (this.isVirtual)
            {
                this.virtualProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>Adds a new item of the given type to the project file.</summary>
        public ProjectElement(ProjectNode project, string itemPath, string itemType)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (string.IsNullOrEmpty(itemPath))
            {
                throw new ArgumentNullException("itemPath");
            }
            this.itemProject = project;
            this.Item = project.BuildProject.AddItem(itemType, itemPath)[0];
            project.SetProjectFileDirty(true);
        }

        public ProjectItem Item { get; internal set; }

        /// <summary>The item type (Compile, EmbeddedResource, Folder, ...).</summary>
        public string ItemName
        {
            get { return this.Item == null ? string.Empty : this.Item.ItemType; }
            set
            {
                if (this.Item != null && !string.Equals(this.Item.ItemType, value, StringComparison.Ordinal))
                {
                    this.Item.ItemType = value;
                    this.itemProject.SetProjectFileDirty(true);
                }
            }
        }

        public string GetMetadata(string attributeName)
        {
            if (this.isVirtual)
            {
                string value;
                return this.virtualProperties.TryGetValue(attributeName, out value) ? value : string.Empty;
            }
            if (this.Item == null)
            {
                return string.Empty;
            }
            if (string.Equals(attributeName, ProjectFileConstants.Include, StringComparison.OrdinalIgnoreCase))
            {
                return this.Item.EvaluatedInclude;
            }
            return this.Item.GetMetadataValue(attributeName);
        }

        public string GetEvaluatedMetadata(string attributeName)
        {
            return this.GetMetadata(attributeName);
        }

        /// <summary>Sets a metadata value; null removes it, and Include renames the item.</summary>
        public void SetMetadata(string attributeName, string attributeValue)
        {
            if (this.isVirtual)
            {
                this.virtualProperties[attributeName] = attributeValue;
                return;
            }
            if (this.Item == null)
            {
                return;
            }
            if (string.Equals(attributeName, ProjectFileConstants.Include, StringComparison.OrdinalIgnoreCase))
            {
                this.Rename(attributeValue);
                return;
            }
            if (attributeValue == null)
            {
                this.Item.RemoveMetadata(attributeName);
            }
            else
            {
                this.Item.SetMetadataValue(attributeName, attributeName == "LogicPath" ? AsProjectPath(attributeValue) : attributeValue);
            }
            this.itemProject.SetProjectFileDirty(true);
        }

        /// <summary>
        /// A relative path as the project file keeps it (as Visual Studio writes it on Windows): backslashes, none doubled.
        /// The callers build paths with Path.Combine and Path.DirectorySeparatorChar, which are '/' here.
        /// </summary>
        private static string AsProjectPath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) && path.Length > 1)
            {
                return path;
            }
            string result = path.Replace('/', '\\');
            while (result.Contains("\\\\"))
            {
                result = result.Replace("\\\\", "\\");
            }
            return result;
        }

        public void Rename(string newPath)
        {
            if (this.Item == null || string.Equals(this.Item.EvaluatedInclude, newPath, StringComparison.Ordinal))
            {
                return;
            }
            this.Item.Rename(AsProjectPath(newPath));
            this.itemProject.SetProjectFileDirty(true);
        }

        /// <summary>Re-reads the project so the item's evaluated values follow its last changes.</summary>
        public void RefreshProperties()
        {
            if (!this.isVirtual && this.itemProject.BuildProject != null)
            {
                this.itemProject.BuildProject.ReevaluateIfNecessary();
            }
        }

        public void RemoveFromProjectFile()
        {
            if (this.Item == null)
            {
                return;
            }
            this.itemProject.BuildProject.RemoveItem(this.Item);
            this.Item = null;
            this.itemProject.SetProjectFileDirty(true);
        }

        /// <summary>The full path of the item's file or folder on disk.</summary>
        public string GetFullPathForElement()
        {
            string include = Utilities.ToLocalPath(this.GetMetadata(ProjectFileConstants.Include));
            if (string.IsNullOrEmpty(include))
            {
                return this.itemProject.ProjectFolder;
            }
            return Path.IsPathRooted(include) ? include : Path.Combine(this.itemProject.ProjectFolder, include);
        }
    }

    [ComVisible(true)]
    public class FileNode : HierarchyNode
    {
        private static readonly Guid fileItemTypeGuid = new Guid("6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C");

        public FileNode(ProjectNode root, ProjectElement element)
            : base(root, element)
        {
        }

        /// <summary>The file name shown in the tree, from the item's include.</summary>
        public virtual string FileName
        {
            get { return Path.GetFileName(Utilities.ToLocalPath(this.ItemNode.GetMetadata(ProjectFileConstants.Include))); }
            set { this.SetEditLabel(value); }
        }

        public override string Caption
        {
            get { return Path.GetFileName(Utilities.ToLocalPath(this.ItemNode.GetMetadata(ProjectFileConstants.Include))); }
        }

        public override string Url
        {
            get { return this.ItemNode == null ? string.Empty : this.ItemNode.GetFullPathForElement(); }
        }

        public override Guid ItemTypeGuid
        {
            get { return fileItemTypeGuid; }
        }

        public override int SortPriority
        {
            get { return 500; }
        }

        /// <summary>Renames the file in its folder.</summary>
        public override int SetEditLabel(string label)
        {
            string include = this.ItemNode.GetMetadata(ProjectFileConstants.Include);
            int cut = include.LastIndexOfAny(new char[] { '\\', '/' });
            return this.SetEditLabel(label, cut < 0 ? label : include.Substring(0, cut + 1) + label);
        }

        /// <summary>Moves the file to its new path (relative to the project) on disk and in the project file.</summary>
        protected internal virtual int SetEditLabel(string label, string relativePath)
        {
            string oldName = this.Url;
            string newName = Path.Combine(this.ProjectMgr.ProjectFolder, Utilities.ToLocalPath(relativePath));
            if (NativeMethods.IsSamePath(oldName, newName))
            {
                return VSConstants.S_OK;
            }
            this.RenameInStorage(oldName, newName);
            this.ItemNode.Rename(relativePath);
            DocumentManager.RenameDocument(this.ProjectMgr.Site, oldName, newName, this.ID);
            this.ReDraw(UIHierarchyElement.Caption);
            return VSConstants.S_OK;
        }

        protected virtual void RenameInStorage(string oldName, string newName)
        {
            if (File.Exists(oldName))
            {
                File.Move(oldName, newName);
            }
        }

        protected internal override void DeleteFromStorage(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        protected bool IsFileOnDisk(string path)
        {
            return File.Exists(path);
        }

        /// <summary>Renames the dependent files of a node (DependentUpon children) after the node itself.</summary>
        protected virtual void RenameChildNodes(FileNode parentNode)
        {
            for (HierarchyNode child = parentNode.FirstChild; child != null; child = child.NextSibling)
            {
                FileNode childFile = child as FileNode;
                if (childFile != null)
                {
                    childFile.ItemNode.SetMetadata(ProjectFileConstants.DependentUpon, parentNode.FileName);
                    childFile.ReDraw(UIHierarchyElement.Caption);
                }
            }
        }

        /// <summary>Puts the item's old include back after a failed rename.</summary>
        protected virtual void RecoverFromRenameFailure(string fileThatFailed, string originalFileName)
        {
            if (this.ItemNode != null && !string.IsNullOrEmpty(originalFileName))
            {
                this.ItemNode.Rename(originalFileName);
            }
        }

        public virtual DocumentManager GetDocumentManager()
        {
            return new FileDocumentManager(this);
        }

        /// <summary>Opens the file in its standard editor and shows it.</summary>
        protected override void DoDefaultAction()
        {
            IVsWindowFrame frame;
            Guid logicalView = Guid.Empty;
            ErrorHandler.ThrowOnFailure(this.GetDocumentManager().Open(ref logicalView, IntPtr.Zero, out frame));
            if (frame != null)
            {
                frame.Show();
            }
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((int)cmd)
                {
                    case VsCommands.Open:
                    case VsCommands.Cut:
                    case VsCommands.Copy:
                    case VsCommands.Rename:
                        result = QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                }
            }
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }
    }

    [ComVisible(true)]
    public class FolderNode : HierarchyNode
    {
        private static readonly Guid folderItemTypeGuid = new Guid("6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C");

        public FolderNode(ProjectNode root, string relativePath, ProjectElement element)
            : base(root, element)
        {
            this.VirtualNodeName = relativePath.TrimEnd('\\', '/');
        }

        /// <summary>The last part of the folder's path in the tree.</summary>
        public override string Caption
        {
            get
            {
                string name = this.VirtualNodeName;
                int cut = name.LastIndexOfAny(new char[] { '\\', '/' });
                return cut < 0 ? name : name.Substring(cut + 1);
            }
        }

        public override string Url
        {
            get { return Path.Combine(this.ProjectMgr.ProjectFolder, Utilities.ToLocalPath(this.VirtualNodeName)) + Path.DirectorySeparatorChar; }
        }

        public override Guid ItemTypeGuid
        {
            get { return folderItemTypeGuid; }
        }

        public override int SortPriority
        {
            get { return 300; }
        }

        public override bool CanAcceptChildren
        {
            get { return true; }
        }

        public override string GetMkDocument()
        {
            return this.Url;
        }

        public virtual void CreateDirectory()
        {
            Directory.CreateDirectory(Utilities.ToLocalPath(this.Url));
        }

        public virtual void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        protected internal override void DeleteFromStorage(string path)
        {
            this.DeleteFolder(Utilities.ToLocalPath(path));
        }

        /// <summary>The physical folder a new folder made under this one goes to.</summary>
        public virtual string GetNewFolderPhysicalPath()
        {
            return this.ItemNode.GetMetadata(ProjectFileConstants.Include);
        }

        /// <summary>Moves the folder's directory on disk; the caller updates the project file and the children.</summary>
        protected virtual void RenameDirectory(string newPath)
        {
            string oldPath = Utilities.ToLocalPath(this.Url).TrimEnd(Path.DirectorySeparatorChar);
            newPath = Utilities.ToLocalPath(newPath).TrimEnd(Path.DirectorySeparatorChar);
            if (Directory.Exists(oldPath) && !NativeMethods.IsSamePath(oldPath, newPath))
            {
                Directory.Move(oldPath, newPath);
            }
        }

        /// <summary>The item's LogicPath becomes its old include (its place in the tree); the include becomes the physical folder.</summary>
        public void SwapIncludeAndLogicPath(string physicalPath)
        {
            this.ItemNode.SetMetadata("LogicPath", this.ItemNode.GetMetadata(ProjectFileConstants.Include));
            this.ItemNode.Rename(physicalPath);
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((int)cmd)
                {
                    case VsCommands.Paste:
                    case VsCommands.Rename:
                        result = QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                }
            }
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }
    }

    public abstract partial class HierarchyNode
    {
        /// <summary>The node's place in the tree as the project file records it (LogicPath), else its include.</summary>
        public string GetLogicPath()
        {
            if (this.ItemNode == null || this is ProjectNode)
            {
                return string.Empty;
            }
            string logicPath = this.ItemNode.GetMetadata("LogicPath");
            return string.IsNullOrEmpty(logicPath) ? this.ItemNode.GetMetadata(ProjectFileConstants.Include) : logicPath;
        }

        public void SetLogicPath(string logicPath)
        {
            if (this.ItemNode != null)
            {
                this.ItemNode.SetMetadata("LogicPath", logicPath);
            }
        }
    }
}
