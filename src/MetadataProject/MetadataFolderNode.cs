/*
 * Serves as the Solution Explorer node for a metadata package folder: it renames the package on
 * disk, in the project file and in metadata namespaces, adds child packages and virtual folders,
 * hides some standard commands and sends deletes to the recycle bin. A rename starts in
 * SetEditLabel, which rejects clashing names, builds one MetadataDescription per metadata object
 * under the old namespace with CalcRefactorParams, and may preview, close affected editors, probe
 * the move with CanMove and run the refactor command. ResetMetadataNamespace and RenameFolder then
 * update namespaces, the directory, the project item and every descendant node. If that step
 * fails, the reverse refactor is run, and the project file is saved either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Diagnostics;


using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;

using VALRELIO.Runtime.Core;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using VALRELIO.Runtime.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.Controls.Refactoring;
using VALRELIO.Studio.Metadata.References;



namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// 元数据包（文件夹）节点视图
    /// </summary>
    public class MetadataFolderNode : FolderNode
    {
        public override string GetEditLabel()
        {
            // A null label gives the hierarchy no text to edit in place; label editing is taken
            // over in ExecCommandOnNode, which runs RenamePackageCmd instead.
            return null;
        }

        #region 重命名包
         /// <summary>
        /// 判断重命名的文件名是否冲突
        /// </summary>
        /// <param name="oldDir"></param>
        /// <param name="newDir"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        private bool CanMove(string oldDir, string newDir, out string exception)
        {
            exception = "";
            bool moved = false;
            try
            {
                // Probes the rename by moving the directory to newDir and straight back, so the
                // result is true only when both moves succeed and the folder ends at oldDir.
                Directory.Move(oldDir, newDir);
                // Set after the first move so the catch block knows the folder may now be sitting
                // under newDir.
                moved = true;
                Directory.Move(newDir, oldDir);
            }
            catch (Exception e)
            {
                exception = e.Message;
                // The folder is moved back only if the first move happened, it is now at newDir
                // and nothing is at oldDir; if that also fails, both messages are joined into
                // exception.
                if (moved && Directory.Exists(newDir) && !Directory.Exists(oldDir))
                {
                    try
                    {
                        Directory.Move(newDir, oldDir);
                    }
                    catch (Exception e2)
                    {
                        exception = e.Message + Environment.NewLine + e2.Message;
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// 覆盖基类的重命名功能，增加了对文件实体，依赖关系等等的处理
        /// </summary>
        /// <param name="newParentRelPath">父路径</param>
        /// <param name="newName">新名称</param>
        /// <returns></returns>
        public bool RenameFolder(string newParentRelPath, string newName)
        {
            // Logical path under the new parent; for example parent "Sales" and name "Bills" give
            // "Sales\Bills".
            string newPath = Path.Combine(newParentRelPath, newName);

            // An unchanged path returns at once without touching disk, project item or children.
            if (NativeMethods.IsSamePath(newPath, VirtualNodeName))
            {
                return true;//一样就返回
            }
            string newLogicPath = newPath;
            // Physical path is built from the parent's Include metadata, not from the logical
            // path, because the two can differ under virtual folders.
            string newPhysicalPath = GetNewPhysicalPath(newName);

            //项目一级的包重命名，不需要重命名包实体名称
            if (!string.Equals(Path.GetFileName(this.ItemNode.GetMetadata(ProjectFileConstants.Include).TrimEnd(Path.DirectorySeparatorChar)), newName, StringComparison.OrdinalIgnoreCase))
            {
                // The directory is renamed only when the last segment of this item's Include
                // differs from newName, ignoring case; children reached by the recursive calls
                // below are passed their own name, so for them this normally skips the disk move
                // and only paths are refreshed.
                RenameDirectory(Path.Combine(this.ProjectMgr.ProjectFolder, newPhysicalPath));
            }
            //重命名文件实体
            VirtualNodeName = newLogicPath;

            // Logic path and Include both carry a trailing separator, matching how folder items
            // are stored.
            SetLogicPath(newLogicPath + Path.DirectorySeparatorChar);//修改逻辑路径

            this.ItemNode.Rename(newPhysicalPath + Path.DirectorySeparatorChar);

            MetadataProjectNode projectNode = this.ProjectMgr as MetadataProjectNode;
            if (projectNode != null)
            {
                // The project's folder path cache is synced only after this node's own paths are
                // updated, so it sees the new values.
                projectNode.SynFolderPathCache(this);
            }

            // Walks the direct children: package folders and virtual folders recurse with this
            // node's new VirtualNodeName as their parent path, so the rename spreads depth-first;
            // file nodes get a new label path; any other node with a label re-applies it.
            for (HierarchyNode node = FirstChild; node != null; node = node.NextSibling)
            {
                if (node is MetadataFolderNode)
                {
                    MetadataFolderNode subNode = (MetadataFolderNode)node;
                    subNode.RenameFolder(this.VirtualNodeName, subNode.GetName());//这里递归调用，处理相对关系
                }
                else if (node is MetadataFileNode)
                {
                    MetadataFileNode fileNode = (MetadataFileNode)node;

                    string path = System.IO.Path.Combine(VirtualNodeName, fileNode.FileName);
                    fileNode.SetEditLabel(fileNode.FileName, path);
                }
                else if (node is MetadataVirtualFolderNode)
                {
                    MetadataVirtualFolderNode subNode = (MetadataVirtualFolderNode)node;
                    subNode.RenameFolder(this.VirtualNodeName, subNode.GetName());//这里递归调用，处理相对关系
                }
                else if (!string.IsNullOrEmpty(node.GetEditLabel()))
                {
                    node.SetEditLabel(node.GetEditLabel());
                }
            }

            //展开一次树
            IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, HierarchyNode.SolutionExplorer);
            // Expands the renamed node in Solution Explorer; a missing window is skipped quietly.
            if (w != null)
            {
                ErrorHandler.ThrowOnFailure(w.ExpandItem(ProjectMgr as IVsUIHierarchy, ID, EXPANDFLAGS.EXPF_ExpandFolder));
            }

            return true;
        }

        /// <summary>
        /// 包重命名
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public override int SetEditLabel(string label)
        {
            // A label equal to the current last segment of Url (ordinal, case-sensitive) is a
            // no-op; for example Url "C:\P\Sales\" trims to "Sales".
            if (string.Compare(Path.GetFileName(this.Url.TrimEnd('\\')), label, StringComparison.Ordinal) == 0)
            {
                return VSConstants.S_OK;
            }
            // The target is a sibling directory of this folder, under the same physical parent.
            string newPath = Path.Combine(new DirectoryInfo(this.Url).Parent.FullName, label);

            HierarchyNode node;
            // A sibling with the same caption, ignoring case, blocks the rename even if no
            // directory exists for it yet.
            for (node = this.Parent.FirstChild; node != null; node = node.NextSibling)
            {
                if (!object.ReferenceEquals(node, this) && String.Compare(node.Caption, label, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return this.ShowFileOrFolderAlreadExistsErrorMessage(newPath);
                }
            }

            //若文件或目录已经存在,提示用户
            if (Directory.Exists(newPath) || File.Exists(newPath))
            {
                // Also blocks the rename when a file or directory with that name already exists on
                // disk.
                return this.ShowFileOrFolderAlreadExistsErrorMessage(newPath);
            }


            //-------------------------------------
            //计算原包的命名
            //计算重命名后包的新的命名
            //获取名称空间，计算出对应的新旧元数据，刷新引用名称
            //-------------------------------------          

            IMetadataDesigntimeEngine engine = this.GetStudioContext().Engine;
            // oldName is the folder's own directory name, which CalcRefactorParams combines with
            // the parent path into the old namespace.
            string oldName = new DirectoryInfo(Url).Name;

            // An empty array means no metadata objects live under the package; the refactor branch
            // is then skipped.
            MetadataDescription[] refactorParams = this.CalcRefactorParams(oldName, label, engine);

            //直接修改命名
            DefaultRefactorCommand cmd;

            //重命名预览，确认
            //用户实际的操作是对包进行重新命名

            if (StudioGlobalContext.RefactoringEnabled && refactorParams.Length > 0)//判断是否打开重构
            {
                // The command is built from the engine's reference manager and the computed
                // full-name changes.
                cmd = new DefaultRefactorCommand(this.GetStudioContext().Engine.RefManager, refactorParams);

                // If the user declines the preview, the method returns 1 (S_FALSE) before anything
                // on disk has changed.
                if (!RefactorExuteHandler.Handler(cmd.ChangePreview, oldName, label))
                {
                    return 1;
                }

                try
                {

                    //重命名
                    //事前记录受影响的文件
                    HashSet<string> hasClosed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Each affected metadata file is saved and closed once, deduplicated by full
                    // name ignoring case, before any move, so open editors don't hold stale names.
                    cmd.ChangePreview.PreviewChange((metadata, objectPath, oldValue, newValue) =>
                    {
                        if (!hasClosed.Contains(metadata.FullName))
                        {
                            hasClosed.Add(metadata.FullName);

                            MetadataFileNode node1 = this.ProjectMgr.FindNodeByFullName(metadata.FullName);
                            if (node1 != null)
                            {
                                node1.SaveAndClose();
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    UIUtils.ShowError(ex.ToString());
                    return 1;
                }

                string exceptinInfo;
                // The move is probed before Excute so that references aren't refactored when the
                // directory can't actually be renamed.
                if (!CanMove(this.Url, newPath, out exceptinInfo))
                {
                    ShowError(exceptinInfo);
                    return 1;
                }

                if (!cmd.Excute())
                {
                    return 1;
                }
            }
            // Runs whether or not refactoring is enabled: it sets the new namespace on each found
            // object and drops its old full name from the engine.
            IRootMetadataObject[] changedMtdObjects = ResetMetadataNamespace(engine, refactorParams);

            try
            {
                // The parent's VirtualNodeName is used as the new parent path because a rename
                // keeps the package under the same parent.
                RenameFolder(this.Parent.VirtualNodeName, label);
                // Objects with changed namespaces are saved only after the folder rename succeeds.
                foreach (IRootMetadataObject obj in changedMtdObjects)
                {
                    engine.SaveObject(obj);
                }

                //刷新属性页
                IVsUIShell uiShell = this.ProjectMgr.GetService(typeof(SVsUIShell)) as IVsUIShell;
                // The property browser is refreshed and a caption change is raised so the UI shows
                // the new name.
                ErrorHandler.ThrowOnFailure(uiShell.RefreshPropertyBrowser(0));

                this.OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_Caption, 0);

            }
            catch (Exception e)
            {

                //最后一切要回滚
                if (StudioGlobalContext.RefactoringEnabled)//判断是否打开重构
                {
                    try
                    {
                        //计算重命名包的参数
                        refactorParams = CalcRefactorParams(label, oldName, engine);

                        //若没有参数，直接跳出，一定是对空包进行了重命名
                        if (refactorParams.Length > 0)
                        {
                            // The rollback swaps old and new names in CalcRefactorParams, so the
                            // same refactor runs in reverse; any failure during rollback is
                            // swallowed so that the original error is the one reported.
                            cmd = new DefaultRefactorCommand(this.GetStudioContext().Engine.RefManager, refactorParams);

                            cmd.Excute();

                            //修改名称空间,两个命名保存
                            changedMtdObjects = ResetMetadataNamespace(engine, refactorParams);
                            foreach (IRootMetadataObject obj in changedMtdObjects)
                            {
                                engine.SaveObject(obj);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // The original failure is rethrown wrapped in a localized
                // InvalidOperationException.
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, SR.GetString(SR.RenameFolder, CultureInfo.CurrentUICulture), e.Message));
            }
            finally
            {
                // The project file is saved whether the rename succeeded or failed.
                ProjectNode temp = this.ProjectMgr;
                if (temp != null && temp is MetadataProjectNode)
                {
                    ((MetadataProjectNode)temp).SaveProjectFileOnly();
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// 重新设置包名
        /// </summary>
        /// <param name="engine">元数据引擎</param>
        /// <param name="refactorParams"></param>
        private static IRootMetadataObject[] ResetMetadataNamespace(IMetadataDesigntimeEngine engine, MetadataDescription[] refactorParams)
        {
            //一个个恢复
            List<IRootMetadataObject> changedMtdObjects = new List<IRootMetadataObject>();
            //清除引用
            foreach (var set in refactorParams)
            {
                // Objects the engine cannot find are skipped and left out of the returned array.
                IRootMetadataObject obj = engine.TryGetObject(set.MetadataFullName);
                if (obj != null)
                {
                    // The new namespace is the new full name minus its last segment; for example
                    // "Co.Sales.Bills.Invoice" gives "Co.Sales.Bills". Names built by
                    // CalcRefactorParams always contain a dot.
                    string newFullName = set.NewValue.ToString();
                    obj.Namespace = newFullName.Remove(newFullName.LastIndexOf('.')).Trim('.');
                    // The old full name is removed from the engine; the caller must save the
                    // returned objects so they are stored under the new name.
                    engine.RemoveObject(set.OldValue.ToString());
                    changedMtdObjects.Add(obj);
                }
            }

            return changedMtdObjects.ToArray();
        }

        private MetadataDescription[] CalcRefactorParams(string oldName, string newName, IMetadataDesigntimeEngine engine)
        {          
            // The project's root namespace is prefixed to the folder path, unless it is empty.
            string namespaceRoot = this.GetRootNamespace();
            // For a top-level package the relative parent is empty; otherwise it is the parent's
            // Url with the project base URL removed, for example "Sales\".
            string relativeParent = this.Parent is MetadataProjectNode?string.Empty:this.Parent.Url.Remove(0, this.ProjectMgr.BaseURI.AbsoluteUrl.Length); 

            string fullNamespace = System.IO.Path.Combine(relativeParent, oldName);
            // Separators become dots and outer dots are trimmed; "Sales\" plus "Orders" gives
            // "Sales\Orders" and then "Sales.Orders", or "Co.Sales.Orders" with root "Co".
            fullNamespace = fullNamespace.Replace(System.IO.Path.DirectorySeparatorChar, '.').Trim('.');

            string refactorOldFullNamespace = string.IsNullOrEmpty(namespaceRoot) ? fullNamespace : namespaceRoot + "." + fullNamespace;

            string fullNamespaceNew = System.IO.Path.Combine(relativeParent, newName);
            fullNamespaceNew = fullNamespaceNew.Replace(System.IO.Path.DirectorySeparatorChar, '.').Trim('.');
            
            string refactorNewFulNamespace = string.IsNullOrEmpty(namespaceRoot) ? fullNamespaceNew : namespaceRoot + "." + fullNamespaceNew;
            
            // Every metadata full name under the context's metadata path is checked against the
            // old namespace.
            string[] fullNames = engine.GetFullNames(this.GetStudioContext().MetadataPath);

            List<MetadataDescription> refSet = new List<MetadataDescription>();
            foreach (string fullName in fullNames)
            {
                //看前缀，需要 “k.”
                if (fullName.StartsWith(refactorOldFullNamespace + "."))
                {
                    // The trailing dot in the prefix keeps "Co.Sales.OrdersX.A" from matching
                    // "Co.Sales.Orders"; objects the engine can't load are skipped.
                    IRootMetadataObject obj = engine.TryGetObject(fullName);
                    if (obj != null)
                    {

                        // Describes a change to the "/FullName" property: with new name "Bills",
                        // "Co.Sales.Orders.Invoice" becomes "Co.Sales.Bills.Invoice", keeping
                        // everything after the old prefix.
                        MetadataDescription description = new MetadataDescription(fullName, obj.ObjectType, "/FullName"
                              , fullName, refactorNewFulNamespace + "." + fullName.Substring(refactorOldFullNamespace.Length + 1));

                        refSet.Add(description);
                    }
                }
            }
            return refSet.ToArray();

        }


        /// <summary>
        /// In interactive use it shows the message and returns S_OK, so SetEditLabel ends without
        /// renaming; under automation it throws instead.
        /// </summary>
        private int ShowFileOrFolderAlreadExistsErrorMessage(string newPath)
        {
            //如果已经存在对应目录,则不能重命名
            string errorMessage = string.Format(CultureInfo.CurrentCulture, SR.GetString(SR.FileOrFolderAlreadyExists, CultureInfo.CurrentUICulture), newPath);

            if (!Utilities.IsInAutomationFunction(this.ProjectMgr.Site))
            {
                ShowError(errorMessage);

                return VSConstants.S_OK;
            }
            else
                throw new InvalidOperationException(errorMessage);
        }


        /// <summary>
        /// Shows a modal critical message box with only an OK button and no title.
        /// </summary>
        private void ShowError(string errorMessage)
        {
            string title = null;
            OLEMSGICON icon = OLEMSGICON.OLEMSGICON_CRITICAL;
            OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_OK;
            OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;

            VsShellUtilities.ShowMessageBox(this.ProjectMgr.Site, title, errorMessage, icon, buttons, defaultButton);
        }

        #endregion

        /// <summary>
        /// 获取一个新的物理路径
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        private string GetNewPhysicalPath(string newName)
        {
            // A top-level package's physical path is just its name.
            if (this.Parent is MetadataProjectNode)
            {
                return newName;
            }

            //父对象是文件夹，就要层层往上获取
            string parentName = this.Parent.ItemNode.GetMetadata("Include").TrimEnd(Path.DirectorySeparatorChar);
            if (string.IsNullOrEmpty(parentName))
            {
                return newName;
            }
            return Path.Combine(parentName, newName);
        }

        public override int ImageIndex
        {
            get
            {
                // Every package folder uses the same icon, offset into the project's image list.
                return MetadataProjectNode.ImageOffset + (int)MetadataProjectNode.ProjectImageIndex.MetadataFolder;
            }
        }

        public MetadataFolderNode(ProjectNode root, string relativePath, ProjectElement element)
            : base(root, relativePath, element)
        {

        }

        /// <summary>
        /// override 包的完整的文件路径
        /// </summary>
        public override string Url
        {
            get
            {
                // A rooted Include is used as is; a relative one is resolved against the project
                // base URI.
                string rel = ItemNode.Item.EvaluatedInclude;

                Url u = Path.IsPathRooted(rel) ? new Url(rel) : new Url(ProjectMgr.BaseURI, rel);
                return u.AbsoluteUrl;
            }
        }

        protected override int AddNewFolder()
        {
            // Throws when source control refuses to let the project file be edited.
            if (!ProjectMgr.QueryEditProjectFile(false))
            {
                // We could not get the edit token from the SCC, so bail out
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }
            try
            {
                string folderName;
                // A unique default name seeded with "Package" is generated, then offered in the
                // alias dialog.
                ErrorHandler.ThrowOnFailure(ProjectMgr.GenerateUniqueItemName(this.ID, String.Empty, "Package", out folderName));
                // The dialog may change the name; cancelling returns S_FALSE and nothing is
                // created.
                if (!SetPackageAlias(ref folderName))
                {
                    return VSConstants.S_FALSE;
                }
                // Because this folder's Url ends with a separator, GetDirectoryName yields the
                // folder itself, so this checks for an existing child directory.
                if (Directory.Exists(Path.Combine(Path.GetDirectoryName(Url), folderName)))
                {
                    VALRELIO.Studio.Common.Utils.UIUtils.ShowError("新建的文件夹已经存在.");
                    return VSConstants.S_FALSE;
                }

                // Creates the hierarchy node, then the directory on disk, then saves the project
                // file.
                HierarchyNode folderNode = this.ProjectMgr.CreateFolderNodes(Path.Combine(this.VirtualNodeName, folderName));
                if (folderNode is FolderNode)
                {
                    ((FolderNode)folderNode).CreateDirectory();
                    ((MetadataProjectNode)folderNode.ProjectMgr).SaveProjectFileOnly();
                }

                // Expands the new folder only when not running under automation.
                if (!Microsoft.VisualStudio.Project.Utilities.IsInAutomationFunction(ProjectMgr.Site))
                {
                    IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, HierarchyNode.SolutionExplorer);
                    if (w != null)
                    {
                        ErrorHandler.ThrowOnFailure(w.ExpandItem(ProjectMgr as IVsUIHierarchy, folderNode.ID, EXPANDFLAGS.EXPF_ExpandFolder));
                    }                   
                }
            }
            catch (COMException e)
            {
                // COM failures are traced and returned as their HRESULT; other exceptions
                // propagate.
                Trace.WriteLine("Exception : " + e.Message);
                return e.ErrorCode;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// 新建一个虚节点
        /// 名称可以指定
        /// </summary>
        /// <returns></returns>
        public override int AddNewVirtualFolder( string newVirtualFolder = null)
        {
            if (!ProjectMgr.QueryEditProjectFile(false))
            {
                // We could not get the edit token from the SCC, so bail out
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }
            try
            {                           
                // A caller-supplied name is used as given; otherwise a unique name is generated.
                string folderName = newVirtualFolder;
                if (string.IsNullOrEmpty(folderName))
                {
                    ErrorHandler.ThrowOnFailure(ProjectMgr.GenerateUniqueItemName(this.ID, String.Empty, "虚节点", out folderName));
                }
                if (string.IsNullOrEmpty(folderName))
                {
                    return VSConstants.S_FALSE;
                }
                // A child with the same name blocks creation with a message and S_FALSE.
                if (FindChild(folderName) != null)
                {
                    VALRELIO.Studio.Common.Utils.UIUtils.ShowError("新建的文件夹已经存在.");
                    return VSConstants.S_FALSE;
                }

                MetadataProjectNode projectNode = this.ProjectMgr as MetadataProjectNode;

                // Virtual folders are created through the metadata project node; no directory is
                // made on disk, only the project file is saved.
                HierarchyNode folderNode = projectNode.CreateVirtualFolderNodes(Path.Combine(this.VirtualNodeName, folderName));

                if (folderNode is MetadataVirtualFolderNode)
                {
                    ((MetadataProjectNode)folderNode.ProjectMgr).SaveProjectFileOnly();
                }

                if (!Microsoft.VisualStudio.Project.Utilities.IsInAutomationFunction(ProjectMgr.Site))
                {
                    IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, HierarchyNode.SolutionExplorer);
                    if (w != null)
                    {
                        ErrorHandler.ThrowOnFailure(w.ExpandItem(ProjectMgr as IVsUIHierarchy, folderNode.ID, EXPANDFLAGS.EXPF_ExpandFolder));

                        IVsUIShell vsUiShell = this.ProjectMgr.Site.GetService(typeof(SVsUIShell)) as IVsUIShell;
                        if (vsUiShell == null)
                        {
                            return VSConstants.E_FAIL;
                        }

                        object param = null;
                        Guid guidStandardCommandSet = Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet97;
                        // Posts the standard Rename command, which runs after this method returns,
                        // so the user can name the new virtual folder at once.
                        ErrorHandler.ThrowOnFailure(vsUiShell.PostExecCommand(ref guidStandardCommandSet, (uint)VSConstants.VSStd97CmdID.Rename, 0, ref param));

                    }
                }
            }
            catch (COMException e)
            {
                Trace.WriteLine("Exception : " + e.Message);
                return e.ErrorCode;
            }

            return VSConstants.S_OK;
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            //只隐藏
            if (cmdGroup == GuidList.guidNodeCmdSet)
            {
                try
                {
                    // Node commands are resolved for the Package node type; if resolving throws,
                    // the command is reported as unsupported with S_FALSE.
                    result = VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands.NodeCommandCenter.QueryCommandStatus(cmd,MetadataNodeType.Package, pCmdText);
                }
                catch (Exception)
                {
                    return VSConstants.S_FALSE;
                }
                return VSConstants.S_OK;
            }
            else if (cmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet97)
            {
                // Add New Item and New Folder are hidden for packages; new packages are added
                // through this node's own commands.
                if (cmd == (uint)VSConstants.VSStd97CmdID.AddNewItem)
                {
                    result = QueryStatusResult.INVISIBLE;
                    return VSConstants.S_OK;
                }
                else if (cmd == (uint)VSConstants.VSStd97CmdID.NewFolder)
                {
                    result = QueryStatusResult.INVISIBLE;
                    return VSConstants.S_OK;
                }
            }
            else if (cmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet2K)
            {
                VSConstants.VSStd2KCmdID gcmd = (VSConstants.VSStd2KCmdID)cmd;
                // Incremental search is hidden as well; every other command falls to the base
                // class.
                if (gcmd == VSConstants.VSStd2KCmdID.INCREMENTALSEARCH)
                {
                    result = QueryStatusResult.INVISIBLE;
                    return VSConstants.S_OK;
                }
            }

            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>
        /// 删除包 
        /// </summary>
        /// <param name="path"></param>
        public override void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                //需要使用vs的删除方法，将其删除到回收站
                string ret = VALRELIO.Studio.VSExtension.Designer.IStudio.VisualBasicDeleteToRecycleHelper.DeleteDir(path);
                if (!(string.IsNullOrWhiteSpace(ret)))
                {
                    base.DeleteFolder(path);
                }
            }
        }

       /// <summary>
        /// Execute a command on the HierarchyNode object.
        /// This should only be called when the HierarchyNode represents the node selected in the UI.
        /// </summary>
        /// <param name="cmdGroup">Unique identifier of the command group</param>
        /// <param name="cmd">The command to execute</param>
        /// <param name="nCmdexecopt">values describe how the object should execute the command</param>
        /// <param name="pvaIn">Pointer to a VARIANTARG structure containing input arguments.</param>
        /// <param name="pvaOut">Pointer to VARIANTARG structure to receive command output.</param>
        /// <returns>If the method succeeds, it returns S_OK. If it fails, it returns an error code.</returns>
        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {            
            if (cmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidVsUIHierarchyWindowCmds)
            {
                // Starting a label edit runs the package rename command instead of in-place
                // editing.
                if (cmd == (uint)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_StartLabelEdit)
                {
                    VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands.RenamePackageCmd renameCmd = new VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands.RenamePackageCmd();
                    renameCmd.Execute(this, null);
                    return VSConstants.S_OK;
                }
            }

            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>
        /// 通过文件夹删除文件
        /// </summary>
        /// <param name="info"></param>
        private void DeleteFileByDirectory(DirectoryInfo info)
        {
            // Deletes depth-first: subdirectories, then files, then the directory itself.
            foreach (DirectoryInfo subInfo in info.GetDirectories())
            {
                this.DeleteFileByDirectory(subInfo);
            }

            foreach (FileInfo subInfo in info.GetFiles())
            {
                // Read-only, hidden and archive flags are cleared first so that Delete is not
                // refused.
                subInfo.Attributes = subInfo.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);//去掉只读、隐藏、存档属性
                subInfo.Delete();
            }
            info.Attributes = info.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive); //去掉只读、隐藏、存档属性
            info.Delete();
        }

        private bool SetPackageAlias(ref string oldFolderName)
        {
            // Opens the multilingual package dialog in Add mode, seeded with the generated name.
            using (VALRELIO.Studio.VSExtension.Designer.ToolWindow.PackagesMultilanguageDialog frm = new VALRELIO.Studio.VSExtension.Designer.ToolWindow.PackagesMultilanguageDialog(VALRELIO.Studio.VSExtension.Designer.ToolWindow.PackageOperationType.Add))
            {
                frm.LoadParameters(oldFolderName, this);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // On OK the chosen package name replaces the caller's name through the ref
                    // parameter.
                    oldFolderName = frm.PackageName;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        /// <summary>
        ///  主要供addin调用，不公开修饰符，因为结构树动作打开
        /// </summary>
        /// <returns></returns>
        public bool InvokeAddNewFolder()
        {
            // Returns true only for S_OK; a cancelled dialog or an existing folder gives S_FALSE
            // and so false.
            return this.AddNewFolder() == VSConstants.S_OK;
        }

    }
}
