/*
 * A Solution Explorer folder node for a metadata project whose place in the tree comes from its
 * "LogicPath" metadata and VirtualNodeName rather than from a directory of its own. It adds child
 * virtual folders and physical package folders, routes command status to NodeCommandCenter, and
 * renames by rewriting logic paths. A rename runs SetEditLabel (validation and sibling check),
 * then RenameFolder (this node first, then each child under the new VirtualNodeName). On failure,
 * RollBackLogicPath may restore the old name, and the project file is saved in every case.
 * Deleting through this node removes nothing on disk, because both delete overrides are empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using VALRELIO.Studio.Common;
using System.Diagnostics;
using System.IO;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using System.Globalization;
using VALRELIO.Studio.Common.Context;


namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    public class MetadataVirtualFolderNode : FolderNode
    {
        /// <summary>
        /// Set only after base disposal has run, and read through IsDisposed.
        /// </summary>
        private bool _isDisposed;
        #region ctor
        public MetadataVirtualFolderNode(ProjectNode root, string relativePath, ProjectElement element)
            : base(root, relativePath, element)
        {
        }
        #endregion ctor
        #region Overridden properties

        public override int ImageIndex
        {
            get
            {
                // Index into the project's shared image list: the project's offset plus the
                // virtual folder slot.
                return MetadataProjectNode.ImageOffset + (int)MetadataProjectNode.ProjectImageIndex.MetadataVirtualFolder;
            }
        }

        public override string Url
        {
            get
            {
                string strUrl = ItemNode.Item.EvaluatedInclude;
                // An include that is just a separator maps this node to the project root; a rooted
                // include is used as is; a relative one is resolved against the project's base
                // URI.
                if (strUrl.Equals(Path.DirectorySeparatorChar.ToString()) || strUrl.Equals("\\"))
                    return this.ProjectMgr.BaseURI.AbsoluteUrl;
                //If it is a relative name, combine with project directory url
                if (Path.IsPathRooted(strUrl))
                    //Return the full path as URL
                    return new Microsoft.VisualStudio.Shell.Url(strUrl).AbsoluteUrl;
                else
                    //Return the URL
                    return new Microsoft.VisualStudio.Shell.Url(ProjectMgr.BaseURI, strUrl).AbsoluteUrl;
            }
        }
        public bool IsDisposed { get { return _isDisposed; } }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _isDisposed = true;
        }

        /// <summary>
        /// Left empty, so deleting this node never removes a directory from disk.
        /// </summary>
        public override void DeleteFolder(string path)
        {
        }


        /// <summary>
        /// Left empty for the same reason: nothing under this node's path is removed from storage.
        /// </summary>
        internal protected override void DeleteFromStorage(string path)
        {
        }

        public override string GetMkDocument()
        {
            // Returns the raw include, not the resolved path that Url builds from it.
            return this.ItemNode.Item.EvaluatedInclude;
        }



        public override int AddNewVirtualFolder(string newVirtualName = null)
        {
            // This refusal throws instead of returning an HRESULT, because it sits outside the try
            // below and callers see the exception.
            if (!this.ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            //Get a folder proposed name
            try
            {
                string folderName = newVirtualName;
                if (string.IsNullOrEmpty(folderName))
                {
                    // A failing HRESULT becomes a COMException here, and the catch below turns it
                    // back into the returned error code.
                    ErrorHandler.ThrowOnFailure(this.ProjectMgr.GenerateUniqueItemName(this.ID, string.Empty, "虚节点", out folderName));
                }
                //Check that the folder doesn't already exist under this node.
                if (FindChild(folderName) != null)
                {
                    UIUtils.ShowError("新建的文件夹已经存在.");
                    return VSConstants.S_FALSE;
                }
                //Create a new virtual folder under this node
                HierarchyNode node = ((MetadataProjectNode)ProjectMgr).CreateVirtualFolderNodes(Path.Combine(VirtualNodeName, folderName));
                if (node is MetadataVirtualFolderNode)
                {
                    ((MetadataProjectNode)node.ProjectMgr).SaveProjectFileOnly();
                }
                //Expand the the folder that contains the node that was just added.
                if (!Utilities.IsInAutomationFunction(this.ProjectMgr.Site))
                {
                    // Skipped under automation, so no UI expansion or rename prompt happens there.
                    IVsUIHierarchyWindow uiWindow = UIHierarchyUtilities.GetUIHierarchyWindow(this.ProjectMgr.Site, SolutionExplorer);
                    if (uiWindow != null)
                    {
                        ErrorHandler.ThrowOnFailure(uiWindow.ExpandItem(ProjectMgr, node.ID, EXPANDFLAGS.EXPF_SelectItem));
                        //Trigger a rename
                        IVsUIShell shellService = (IVsUIShell)this.ProjectMgr.Site.GetService(typeof(SVsUIShell));
                        if (shellService == null)
                        {
                            // The node has already been created and saved at this point; only the
                            // rename prompt is lost.
                            return VSConstants.E_FAIL;
                        }

                        object affectedItem = null;
                        Guid commandUiGuid = VsMenus.guidStandardCommandSet97;
                        // Posting Rename queues it after this method returns, so the freshly
                        // selected node opens in label edit.
                        ErrorHandler.ThrowOnFailure(shellService.PostExecCommand(ref commandUiGuid, (uint)VsCommands.Rename, 0, ref affectedItem));
                    }
                }
            }
            catch (COMException ex)
            {
                Trace.WriteLine("Exception : " + ex.Message);
                return ex.ErrorCode;
            }

            return 0;
        }

        //添加的物理文件夹
        protected override int AddNewFolder()
        {
            // Adds a physical package folder: proposes a unique "Package" name, lets the dialog
            // replace it, creates the directory and saves the project, but posts no rename.
            if (!this.ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            //Get a folder proposed name
            try
            {
                string folderName;
                ErrorHandler.ThrowOnFailure(this.ProjectMgr.GenerateUniqueItemName(this.ID, string.Empty, "Package", out folderName));
                // A cancelled dialog ends the operation with S_FALSE before anything is created.
                if (!SetPackageAlias(ref folderName)) return VSConstants.S_FALSE;
                //Check that the proposed folder name isn't already on disk.
                if (Directory.Exists(Path.Combine(this.Url, folderName)))
                {
                    UIUtils.ShowError("新建的文件夹在磁盘上已经存在，请先删除.");
                    return VSConstants.S_FALSE;
                }
                //Create a new folder under idParent
                HierarchyNode node = this.ProjectMgr.CreateFolderNodes(Path.Combine(VirtualNodeName, folderName));
                // The directory is created only when the project returns a FolderNode, and the
                // save follows it.
                if (node is FolderNode)
                {
                    ((FolderNode)node).CreateDirectory();
                    //Save project
                    ((MetadataProjectNode)node.ProjectMgr).SaveProjectFileOnly();
                }
                //Expand the the folder that contains the node that was just added.
                if (!Utilities.IsInAutomationFunction(this.ProjectMgr.Site))
                {
                    IVsUIHierarchyWindow uiWindow = UIHierarchyUtilities.GetUIHierarchyWindow(this.ProjectMgr.Site, SolutionExplorer);
                    if (uiWindow != null)
                    {
                        ErrorHandler.ThrowOnFailure(uiWindow.ExpandItem(ProjectMgr, node.ID, EXPANDFLAGS.EXPF_SelectItem));
                    }
                }
            }
            catch (COMException ex)
            {
                Trace.WriteLine("Exception : " + ex.Message);
                return ex.ErrorCode;
            }
            return 0;
        }
        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            // Custom node commands get their status from NodeCommandCenter; if it throws, S_FALSE
            // reports the command as unhandled and leaves result unchanged.
            if (cmdGroup == GuidList.guidNodeCmdSet)
            {
                try
                {
                    result = NodeCommandCenter.QueryCommandStatus(cmd, MetadataNodeType.MetadataVirtualFolder, pCmdText);
                }
                catch (Exception)
                {
                    return VSConstants.S_FALSE;
                }
                return VSConstants.S_OK;
            }
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                var vsCmdId = (VSConstants.VSStd97CmdID)cmd;
                // Add New Item and New Folder are hidden; AddNewVirtualFolder and AddNewFolder are
                // the ways to add content here.
                if (vsCmdId == VSConstants.VSStd97CmdID.AddNewItem || vsCmdId == VSConstants.VSStd97CmdID.NewFolder) //hide add item and new folder
                {
                    result = QueryStatusResult.INVISIBLE;
                    return VSConstants.S_OK;
                }
            }
            if (cmdGroup == VsMenus.guidStandardCommandSet2K)
            {
                var vsCmdId = (VSConstants.VSStd2KCmdID)cmd;
                if (vsCmdId == VSConstants.VSStd2KCmdID.INCLUDEINPROJECT) //hide include in project
                {
                    result = QueryStatusResult.INVISIBLE;
                    return VSConstants.S_OK;
                }
            }
            // Every other command falls through to the folder base behaviour.
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        public override string GetNewFolderPhysicalPath()
        {

            string newFolderPhysicalPath = "";
            try
            {
                // Returns the parent's evaluated Include, an empty string when that is empty, or
                // "\" when reading it throws (for example with no parent item).
                var parentIncludePath = Parent.ItemNode.GetEvaluatedMetadata(ProjectFileConstants.Include);
                if (!string.IsNullOrEmpty(parentIncludePath))
                {
                    newFolderPhysicalPath = parentIncludePath;
                }
            }
            catch
            {
                newFolderPhysicalPath = "\\";
            }
            return newFolderPhysicalPath;
        }

        private bool SetPackageAlias(ref string oldFolderName)
        {
            // Shows the package dialog seeded with the proposed name; on OK the ref argument takes
            // the dialog's name. The dialog is disposed in every case.
            using (var pkgDlg = new PackagesMultilanguageDialog(PackageOperationType.Add))
            {
                pkgDlg.LoadParameters(oldFolderName,this);
                if (pkgDlg.ShowDialog() == DialogResult.OK)
                {
                    oldFolderName = pkgDlg.PackageName;
                    return true;
                }
                return false;
            }
        }

        public bool InvokeAddNewFolder()
        {
            var ret = AddNewFolder();
            // Only S_OK counts as success, so a cancelled dialog or an existing directory
            // (S_FALSE) and returned COM errors all give false.
            return ret == VSConstants.S_OK;
        }

        public override string GetEditLabel()
        {
            // The label is the last segment of VirtualNodeName, e.g. "A\B\C" gives "C"; a trailing
            // separator would give an empty label.
            string fname = VirtualNodeName;
            string[] strName = fname.Split(Path.DirectorySeparatorChar);
            fname = strName[strName.GetUpperBound(0)];                               // 文件名
            return fname;
        }

        /// <summary>
        /// Replaces the last segment of this node's logic path with newName and rebases each child
        /// reached by EnumChildNode; SetEditLabel passes the old caption here to undo a failed
        /// rename.
        /// </summary>
        public bool RollBackLogicPath(string newName)
        {
            var realNewLogicPath = string.Empty;
            var oldLogicPath = GetLogicPath().TrimEnd(Path.DirectorySeparatorChar);
            if (!oldLogicPath.Contains(Path.DirectorySeparatorChar.ToString()))
            {
                realNewLogicPath = newName;
            }
            else
            {
                // Example: old "A\B\" trims to "A\B", its parent is "A", and newName "X" gives
                // "A\X"; a path without a separator is replaced whole.
                var oldParentLogicPath = oldLogicPath.Remove(oldLogicPath.LastIndexOf(Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar);
                realNewLogicPath = Path.Combine(oldParentLogicPath, newName);
            }
            VirtualNodeName = realNewLogicPath;
            // Stored with a trailing backslash, the same form RenameFolder writes through
            // SetLogicPath.
            ItemNode.SetMetadata("LogicPath", string.Format("{0}\\", realNewLogicPath));
            ItemNode.RefreshProperties();
            this.EnumChildNode(child =>
            {
                var logicPath = child.GetLogicPath();
                if (string.IsNullOrEmpty(logicPath))
                    return;
                // The old prefix is cut by length, e.g. child "A\B\C\f" loses "A\B" to leave "C\f"
                // and becomes "A\X\C\f"; children with no logic path are skipped.
                var lastPath = Path.Combine(realNewLogicPath, logicPath.Remove(0, oldLogicPath.Length).TrimStart(Path.DirectorySeparatorChar));
                child.ItemNode.Item.SetMetadataValue("LogicPath", lastPath);
            });
            IVsUIHierarchyWindow uiWindow = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, HierarchyNode.SolutionExplorer);
            if (uiWindow != null)
            {
                ErrorHandler.ThrowOnFailure(uiWindow.ExpandItem(ProjectMgr, ID, EXPANDFLAGS.EXPF_SelectItem));
            }
            return true;
        }

        /// <summary>
        /// Moves this node to newParentRelPath\newName and then rebuilds each direct child's logic
        /// path under the new VirtualNodeName.
        /// </summary>
        public bool RenameFolder(string newParentRelPath, string newName)
        {
            //是否和原有的相同
            string _realNewVname = Path.Combine(newParentRelPath, newName);
            // An unchanged path returns true at once, with no metadata written.
            if (NativeMethods.IsSamePath(_realNewVname, VirtualNodeName))
            {
                // Return if it succeeded or failed.
                return true;
            }
            var realNewLogicPath = _realNewVname;
            var _newPhysicalParentPath = GetNewPhysicalPath();
            // VirtualNodeName has to change before the child loop, because every child path below
            // is built from it.
            VirtualNodeName = realNewLogicPath;
            SetLogicPath(realNewLogicPath + Path.DirectorySeparatorChar);
            // The include is renamed to the parent's physical path plus a separator, not to a path
            // built from newName; under the project root it becomes just the separator.
            ItemNode.Rename(_newPhysicalParentPath + Path.DirectorySeparatorChar);
            var project = ProjectMgr as MetadataProjectNode; if (project != null) project.SynFolderPathCache(this);
            for (HierarchyNode n = this.FirstChild; n != null; n = n.NextSibling)
            {
                // Folder and virtual folder children recurse with their own names, so their
                // subtrees are rebased too; file children only get a new logic path.
                if (n is MetadataFolderNode)
                {
                    var node = (MetadataFolderNode)n;
                    node.RenameFolder(VirtualNodeName, node.GetName());

                }
                else if (n is MetadataFileNode)
                {
                    var node = (MetadataFileNode)n;
                    var newLogicPath = Path.Combine(VirtualNodeName, node.FileName);
                    node.SetEditLabel(node.FileName, newLogicPath);
                }
                else if (n is MetadataVirtualFolderNode)
                {
                    var node = (MetadataVirtualFolderNode)n;
                    node.RenameFolder(VirtualNodeName, node.GetName());
                }
                else if (!string.IsNullOrEmpty(n.GetEditLabel()))
                {
                    // Any other child with a label re-applies that same label.
                    n.SetEditLabel(n.GetEditLabel());
                }
            }


            IVsUIHierarchyWindow uiWindow = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, HierarchyNode.SolutionExplorer);
            if (uiWindow != null)
            {
                ErrorHandler.ThrowOnFailure(uiWindow.ExpandItem(ProjectMgr, ID, EXPANDFLAGS.EXPF_SelectItem));
            }
            // Return success.
            return true;

        }

        public override int SetEditLabel(string label)
        {

            string invalidPackName;
            // An invalid name shows a message but returns S_OK, so the edit ends with nothing
            // renamed.
            if (!this.IsEffectiveName(label, out invalidPackName))
            {
                MessageBox.Show("虚节点名称非法，不能包含\"" + invalidPackName + "\"");
                return VSConstants.S_OK; ;
            }
            string oldLogicPath = Caption;
            // Validate the filename.
            if (String.Compare(Path.GetFileName(this.Url.TrimEnd('\\')), label, StringComparison.Ordinal) == 0)
            {
                // Return success
                return VSConstants.S_OK;
            }
            // Used only in the duplicate-name error message.
            string newVirtualPath = Path.Combine(new DirectoryInfo(this.Url).Parent.FullName, label);
            //判断是否重名
            HierarchyNode siblingNode = Parent.FirstChild;
            while (siblingNode != null)
            {
                // Siblings are compared by Caption, ignoring case, so "Data" and "data" clash.
                if (!Object.ReferenceEquals(siblingNode, this) &&
                    String.Compare(siblingNode.Caption, label, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return ShowFileOrFolderAlreadExistsErrorMessage(newVirtualPath);
                }

                siblingNode = siblingNode.NextSibling;
            }
            try
            {
                try
                {
                    RenameFolder(Parent.VirtualNodeName, label);
                    // Update the user interface
                    ProjectMgr.GetService(typeof(SVsUIShell));
                    OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_Caption, 0);
                }
                catch (Exception ex)
                {
                    // Rollback runs only with refactoring enabled, and its own errors are ignored
                    // so the original failure is the one reported.
                    if (StudioGlobalContext.RefactoringEnabled)
                        try
                        {
                            this.RollBackLogicPath(oldLogicPath);
                        }
                        catch (Exception)
                        {

                        }
                    // The original error message is wrapped in the localized rename-folder
                    // message.
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, SR.GetString(SR.RenameFolder, CultureInfo.CurrentUICulture), ex.Message));
                }
            }
            finally
            {
                // The project file is saved after success and after failure alike, including a
                // rolled-back rename.
                if(ProjectMgr is MetadataProjectNode)
                ((MetadataProjectNode)ProjectMgr).SaveProjectFileOnly();
            }
            return VSConstants.S_OK;
        }
        /// <summary>
        /// Called by the rename folder to show already exist error message
        /// </summary>
        /// <returns></returns>
        private int ShowFileOrFolderAlreadExistsErrorMessage(string newPath)
        {

            // Interactively this shows a message box and returns S_OK; under automation it throws,
            // so scripted callers see the failure.
            string errorMessage = string.Format(CultureInfo.CurrentCulture, SR.GetString(SR.FileOrFolderAlreadyExists, CultureInfo.CurrentUICulture), newPath);
            if (!Utilities.IsInAutomationFunction(ProjectMgr.Site))
            {
                ShowError(errorMessage);
                return VSConstants.S_OK;
            }
            else
            {
                throw new InvalidOperationException(errorMessage);
            }

        }
        /// <summary>
        /// Shows an error message in a message box
        /// </summary>
        /// <param name="errorMessage"></param>
        private void ShowError(string errorMessage)
        {
            string title = null;
            OLEMSGICON icon = OLEMSGICON.OLEMSGICON_CRITICAL;
            OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_OK;
            OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;

            // A null title leaves the shell to choose it; critical icon with a single OK button.
            Microsoft.VisualStudio.Shell.VsShellUtilities.ShowMessageBox(ProjectMgr.Site, title, errorMessage, icon, buttons, defaultButton);
        }

        //根据名称计算物理目录
        private string GetNewPhysicalPath()
        {
            // A node directly under the project has no physical parent path.
            if (Parent is MetadataProjectNode)
                return string.Empty;
            // Uses the parent's unevaluated Include with trailing separators trimmed, e.g.
            // "Pkg\Sub\" gives "Pkg\Sub"; RenameFolder adds the separator back.
            var metaPath = Parent.ItemNode.GetMetadata(ProjectFileConstants.Include).TrimEnd(Path.DirectorySeparatorChar);
            if (string.IsNullOrEmpty(metaPath))
            {
                return string.Empty;
            }
            return metaPath;
        }
    }
}
