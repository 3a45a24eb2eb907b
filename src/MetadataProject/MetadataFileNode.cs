/*
 * Represents one metadata file as a node in the Visual Studio project hierarchy and keeps its
 * dotted metadata full name, caption, icon and project item in step with the file. The constructor
 * derives the root object type and node kind from the file name and computes the full name from
 * the project-relative path and root namespace. A rename runs SetEditLabel(label) → CheckName → an
 * optional refactoring preview and execute → SetEditLabel(label, relPath, parent) → RenameDocument
 * → RenameFileNode or RenameCaseOnlyChange, and the metadata object is then saved through the
 * studio engine under its new name. Opening goes through ExecCommandOnNode, OpenDocument and
 * DoDefaultAction, which publish the node in the static Current property while the editor opens.
 * Alias, description and regeneration checks read the engine cache or the file's last-write time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.Automation;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.Xml;
using System.Xml.Linq;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.Metadata.References;
using VALRELIO.Studio.VSExtension.Designer.Editor;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.Controls.Refactoring;
using VALRELIO.Studio.VSExtension.Designer.Commands;
using Microsoft.VisualStudio.Data.Services;
using System.Xml.Serialization;
using EnvDTE;
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using VALRELIO.Studio.Controls;
using VALRELIO.Studio.Common.Utils;
using log4net;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    [CLSCompliant(false), ComVisible(true)]
    public class MetadataFileNode : FileNode
    {
        /// <summary>
        /// Command id in the Std2K command group that QueryStatusOnNode reports as invisible for
        /// every metadata file node.
        /// </summary>
        private const int HiddenStd2KCommandId = 1110;

        /// <summary>
        /// Created on the first GetAutomationObject call and returned on every later call.
        /// </summary>
        private OAMetadataFileItem automationObject;

        /// <summary>
        /// Points at the node being opened. DoDefaultAction sets it and resets it to null in a
        /// finally block. The Open/OpenWith command path and OpenEditor set it without resetting
        /// it.
        /// </summary>
        internal static MetadataFileNode Current { get; private set; }

        /// <summary>
        /// Computed once in the constructor from FileName. It decides whether the node is hidden,
        /// which icon it shows and which node commands NodeCommandCenter enables.
        /// </summary>
        private MetadataNodeType _nodeType;

        /// <summary>
        /// Taken from the file name when the node is constructed and not recomputed after renames.
        /// It supplies the extension used to build full names and captions.
        /// </summary>
        private RootObjectType _metadataType;
        internal RootObjectType MetadataType { get { return _metadataType; } }

        /// <summary>
        /// Dotted name used as the key for engine lookups, saves and message clearing. It is
        /// recomputed after every rename.
        /// </summary>
        private string _metadataFullName;
        internal string MetadataFullName { get { return _metadataFullName; } }

        /// <summary>
        /// Order matters here: _metadataType and _nodeType must be set before
        /// CalculateMetadataFullName runs, because that method reads the extension and checks for
        /// PackageDefinition.
        /// </summary>
        internal MetadataFileNode(ProjectNode root, ProjectElement e)
            : base(root, e)
        {
            _metadataType = this.FileName.GetRootObjectType();
            _nodeType = GetNodeType();

            // Package definition and workflow files are marked as hidden items, so the hierarchy
            // does not display them as ordinary entries.
            if (_nodeType == MetadataNodeType.PackageDefinition || _nodeType == MetadataNodeType.WorkFlow)
            {
                this.SetProperty((int)__VSHPROPID.VSHPROPID_IsHiddenItem, true);
            }

            // The NodeProperties object is cast with 'as' and used at once, so
            // CreatePropertiesObject must return a MetadataFileNodeProperties for every metadata
            // type, including the entity and page variants.
            _metadataFullName = CalculateMetadataFullName(e);

            (this.NodeProperties as MetadataFileNodeProperties).SetBuildAction(BuildAction.EmbeddedResource);
        }

        /// <summary>
        /// Builds the dotted name from the file path. For example, with project folder "C:\Proj\"
        /// and file "C:\Proj\Sales\Order" plus the type extension, the folder and extension are
        /// removed to give "Sales\Order". Separators then become dots ("Sales.Order"), and a root
        /// namespace "Acme" gives "Acme.Sales.Order".
        /// </summary>
        private string CalculateMetadataFullName(ProjectElement e)
        {
            string fullPath = e.GetFullPathForElement();
            string extension = _metadataType.GetExtension();

            // Trim removes leftover separators at both ends, so the first path segment is not
            // preceded by an empty name part.
            string fullName = fullPath.Replace(this.ProjectMgr.ProjectFolder, string.Empty)
                                      .Replace(extension, string.Empty)
                                      .Trim(Path.DirectorySeparatorChar)
                                      .Replace(Path.DirectorySeparatorChar, '.');

            string rootNamespace = this.GetRootNamespace();
            if (!string.IsNullOrEmpty(rootNamespace))
            {
                fullName = rootNamespace + "." + fullName;
            }

            // Package definitions ignore the path-derived name completely and take the
            // project-wide package name from MaintainPackagesInfoCmd.
            if (_nodeType == MetadataNodeType.PackageDefinition)
            {
                fullName = MaintainPackagesInfoCmd.GetPackageFullName(this.ProjectMgr);
            }

            return fullName;
        }

        /// <summary>
        /// Re-derives the full name from the current project item, for callers that change the path
        /// or root namespace outside a rename.
        /// </summary>
        public void ResetMetadataFullName()
        {
            _metadataFullName = CalculateMetadataFullName(this.ItemNode);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override int SetEditLabel(string label)
        {
            // An unchanged label is treated as a successful no-op, so nothing on disk or in the
            // engine is touched.
            if (GetEditLabel() == label)
            {
                return VSConstants.S_OK;
            }

            string ExceedName;
            // Labels rejected by IsEffectiveName show a message box containing the offending text.
            // The method then returns S_OK without renaming anything.
            if (!this.IsEffectiveName(label, out ExceedName))
            {
                System.Windows.MessageBox.Show(string.Format("元数据名称非法，不能包含\"{0}\"", ExceedName));
                return VSConstants.S_OK;
            }

            string extension = _metadataType.GetExtension();

            // The type extension is appended so that CheckName and the file-level rename work on
            // the real file name rather than the bare label.
            label = label + extension;

            var studioContext = this.GetStudioContext();

            // The engine object is fetched by the old full name now, because _metadataFullName is
            // recalculated once the file has been renamed.
            var oldMetadata = studioContext.Engine.TryGetObject(_metadataFullName);

            string oldFullName = _metadataFullName;

            string relPath = null;
            bool invalid = false;
            // CheckName sets its 'invalid' flag to true only when every check passes. A false
            // value therefore means the project is missing or closed, and its E_FAIL code is
            // returned unchanged.
            var ret = CheckName(ref label, out relPath, out invalid);
            if (!invalid)
                return ret;

            // The namespace is everything before the last dot of the old full name. For example,
            // "Acme.Sales.Order" gives oldNs "Acme.Sales" and oldName "Order".
            string oldNs = oldFullName.Remove(oldFullName.LastIndexOf('.'));
            string newNs = string.Empty;
            int index = -1;

            string oldName = oldFullName.Substring(oldFullName.LastIndexOf('.') + 1);
            // The extension sits right after a non-empty base name (CheckName guarantees one), so
            // index is positive. For the label "Invoice" plus extension, newNs becomes
            // "Acme.Sales.Invoice", which is the complete new full name.
            if ((index = label.IndexOf(extension)) > 0)
            {
                newNs = oldNs + "." + label.Remove(index);
            }

            // Takes the text after the last dot of the new full name, for example "Invoice".
            string newName = newNs.Substring(newNs.LastIndexOf('.') + 1);

            if (StudioGlobalContext.RefactoringEnabled)
            {
                // The refactoring describes two changes to the same object: the "/FullName" path
                // goes from the old to the new full name, and the "/Name" path goes from the old
                // to the new short name. The engine's reference manager locates the dependent
                // metadata.
                var refactorCommand = new DefaultRefactorCommand(studioContext.Engine.RefManager, new MetadataDescription(_metadataFullName, _metadataType, "/FullName", oldFullName, newNs),
                                                                                                  new MetadataDescription(_metadataFullName, _metadataType, "/Name", oldName, newName));

                // The handler shows the change preview for the rename. If it returns false,
                // neither the file nor the object is renamed, and only the project-file save below
                // still runs.
                if (RefactorExuteHandler.Handler(refactorCommand.ChangePreview, oldFullName, newNs))
                {
                    try
                    {
                        // Makes sure each affected metadata file is saved and closed only once,
                        // even when the preview reports several changes inside it. Names are
                        // compared case-insensitively.
                        HashSet<string> hasClosed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        refactorCommand.ChangePreview.PreviewChange((metadata, objectPath, oldValue, newValue) =>
                        {
                            if (!hasClosed.Contains(metadata.FullName))
                            {
                                hasClosed.Add(metadata.FullName);
                                var fileNode = this.ProjectMgr.FindNodeByFullName(metadata.FullName);
                                if (fileNode != null)
                                {
                                    fileNode.SaveAndClose();
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure while closing affected documents aborts before any file or
                        // object is renamed.
                        UIUtils.ShowError(ex.ToString());
                        return ret;
                    }

                    // The file and hierarchy node are renamed first. Only then are the in-memory
                    // object's name and namespace updated and the object saved.
                    ret = this.SetEditLabel(label, relPath);

                    oldMetadata.Name = newName;
                    // The namespace stays the old one, because a rename from the label only
                    // changes the last segment of the full name.
                    oldMetadata.Namespace = oldNs;

                    // Recomputed from the renamed project item so later lookups and messages use
                    // the new key.
                    _metadataFullName = CalculateMetadataFullName(this.ItemNode);

                    this.GetStudioContext().Engine.SaveObject(oldMetadata);

                    // The refactoring rewrites references in dependent metadata. If it fails, an
                    // error is shown and the method returns, leaving the file and the object
                    // already renamed.
                    if (!refactorCommand.Excute())
                    {
                        UIUtils.ShowError("重构失败.");
                        return ret;
                    }

                    // The object still cached under its old full name is evicted, so the engine
                    // does not serve both names.
                    if (this.GetStudioContext().Engine.HasObjectInCache(oldFullName))
                    {
                        this.GetStudioContext().Engine.RemoveObject(oldFullName);
                    }
                }
            }
            else
            {
                // Without refactoring, the file and object are renamed the same way, but
                // references elsewhere are not rewritten and the old cache entry is left in place.
                ret = this.SetEditLabel(label, relPath);

                oldMetadata.Name = newName;
                oldMetadata.Namespace = oldNs;

                _metadataFullName = CalculateMetadataFullName(this.ItemNode);

                this.GetStudioContext().Engine.SaveObject(oldMetadata);

            }

            // the solution needs to be saved
            ProjectNode project = this.ProjectMgr;
            // Only the project file is written. This persists the renamed Include and LogicPath
            // metadata without going through a full solution save.
            if (project != null && project is MetadataProjectNode)
            {
                ((MetadataProjectNode)project).SaveProjectFileOnly();
            }

            return ret;
        }

        /// <summary>
        /// Forwards with a null parent so the node's current Parent is used as the rename target.
        /// </summary>
        protected internal override int SetEditLabel(string label, string relativePath)
        {
            return SetEditLabel(label, relativePath, null);
        }

        /// <summary>
        /// Performs the physical and logical rename relative to a parent node. Passing a different
        /// parent moves the item under that parent.
        /// </summary>
        protected internal int SetEditLabel(string label, string relativePath, HierarchyNode parentNode = null)
        {
            int returnValue = VSConstants.S_OK;

            // We can rename the item if we have a project for it
            uint oldId = this.ID;

            if (parentNode == null)
                parentNode = this.Parent;

            // Both paths are built from the parent: the physical path from its Include, and the
            // logical path from its LogicPath metadata. When the parent is the project itself,
            // both are just the label.
            string newPhysicalName = GetNewPhysicalPath(parentNode, label);
            string newLogicalPath = GetNewLogicPath(parentNode, label);

            // must the file really be renamed? This bizarre conditon is for C++ automation with our project
            if (!Path.IsPathRooted(newPhysicalName))
            {
                // A relative physical path is anchored to the directory that holds the project
                // file.
                newPhysicalName = Path.Combine(Path.GetDirectoryName(this.ProjectMgr.BaseURI.Uri.LocalPath), newPhysicalName);
            }

            // When the path matches the current Url exactly, including case, and the logical path
            // is unchanged, the method returns 1 (the value of S_FALSE) before touching anything.
            // A case-only difference falls through and is renamed.
            if (NativeMethods.IsSamePath(newPhysicalName, this.Url))
            {
                if (String.CompareOrdinal(newPhysicalName, Url) == 0
                    && String.CompareOrdinal(newLogicalPath, GetLogicPath()) == 0)
                {
                    // Return without setting returnValue to S_FALSE as the
                    // rename is still successful even though we did not do
                    // anything because the file name is the same.
                    return 1;
                }
            }
            else
            {
                // An existing target file blocks the rename unless the old file is already gone
                // and the file names match exactly. That covers an item whose file was moved on
                // disk beforehand.
                if (IsFileOnDisk(newPhysicalName))
                {
                    // If the original file is gone, we can rename the item. Only
                    // case this could happen is if a file is md moved then its
                    // item is renamed to the correct case, in that case url and
                    // newName will have differences in case (which we allow).
                    if (IsFileOnDisk(this.Url)
                            || string.Compare(Path.GetFileName(newPhysicalName), Path.GetFileName(this.Url),
                                              StringComparison.Ordinal) != 0)
                        // A file already exists on disk
                        throw new InvalidOperationException(
                            String.Format(CultureInfo.CurrentCulture,
                                          SR.GetString(SR.FileCannotBeRenamedToAnExistingFile,
                                                       CultureInfo.CurrentUICulture), label));
                }

                // Paths longer than MAX_PATH are rejected before any file is touched.
                if (newPhysicalName.Length > NativeMethods.MAX_PATH)
                {
                    // The new file path is too long
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture,
                                      SR.GetString(SR.PathTooLong, CultureInfo.CurrentUICulture), label));
                }
            }

            string documentOldName = this.Url;

            // The old Include is kept so RecoverFromRenameFailure can restore the project item if
            // the rename throws.
            string oldMSBuildKeyInclude = ItemNode.GetMetadata(ProjectFileConstants.Include);

            try
            {
                // RenameDocument returns false when there is no document table or the document
                // belongs to another hierarchy. Nothing has been renamed in that case.
                if (!RenameDocument(documentOldName, newPhysicalName, newLogicalPath, parentNode))
                    return VSConstants.S_FALSE;

                _metadataFullName = CalculateMetadataFullName(this.ItemNode);
            }
            catch (Exception e)
            {
                // The failure is traced and the project item restored before the exception is
                // rethrown to the caller.
                Trace.WriteLine("Exception : " + e.Message);
                this.RecoverFromRenameFailure(newPhysicalName, oldMSBuildKeyInclude);
                returnValue = Marshal.GetHRForException(e);
                throw;
            }

            // on successful rename, the path is expected to either be
            //   (a) a legal file path,    or
            //   (b) null or zero-length in the app-data-folder case.
            if (returnValue == VSConstants.S_OK
                || returnValue == VSConstants.S_FALSE
                || returnValue == VSConstants.OLE_E_PROMPTSAVECANCELLED)
            {
                // check that the project has not been unloaded ...
                if (oldId != this.ID)
                {
                    // RenameFileNode copies the new node's item id into this.ID, so after a full
                    // node replacement whose id differs, this branch reports S_FALSE instead of
                    // S_OK.
                    return VSConstants.S_FALSE;
                }
                return VSConstants.S_OK;
            }
            else
            {
                return returnValue;
            }
        }

        /// <summary>
        /// Depth-first search of this node's subtree. A child matches by VirtualNodeName ignoring
        /// case, or, when it has no virtual name or is a folder, by document moniker, Url or
        /// project base plus logical path. An empty name returns null.
        /// </summary>
        internal override HierarchyNode FindChild(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            for (HierarchyNode n = this.FirstChild; n != null; n = n.NextSibling)
            {
                if (!string.IsNullOrEmpty(n.VirtualNodeName) && string.Compare(n.VirtualNodeName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return n;
                }

                if (string.IsNullOrEmpty(n.VirtualNodeName) || n is FolderNode || n is MetadataVirtualFolderNode)
                {
                    if (NativeMethods.IsSamePath(n.GetMkDocument(), name)
                        || NativeMethods.IsSamePath(n.Url, name)
                        || NativeMethods.IsSamePath(System.IO.Path.Combine(n.ProjectMgr.BaseURI.AbsoluteUrl, n.GetLogicPath()), name))  // LogicPath的路径相同时 也会是相同节点 
                    {
                        return n;
                    }
                }

                // Recurses into each child before moving to the next sibling, so the first match
                // in depth-first order wins.
                HierarchyNode ret = n.FindChild(name);
                if (ret != null)
                    return ret;
            }

            return null;
        }

        /// <summary>
        /// Renames the file on disk and in the running document table, then either replaces the
        /// hierarchy node or, when only casing changed, updates it in place.
        /// </summary>
        internal bool RenameDocument(string oldName, string newName, string newLogicPath, HierarchyNode parentNode = null)
        {
            // Without the running document table nothing is renamed and false is returned.
            IVsRunningDocumentTable rdt = GetService(typeof(IVsRunningDocumentTable)) as IVsRunningDocumentTable;
            if (rdt == null)
            {
                return false;
            }

            IVsHierarchy hierarchy;
            uint itemId;
            IntPtr docData = IntPtr.Zero;
            uint cookie;

            // Suspend file change events so that our own SaveAs doesn't trigger a reload
            var SuspendFileChanges = new SuspendFileChanges(ProjectMgr.Site, oldName);
            // File change notifications for the old path are suspended so the rename is not
            // reported back as an external change. They are resumed in the finally block.
            SuspendFileChanges.Suspend();

            try
            {
                // Suspend MSBuild re-evaluation so that we can create the target with old name and avoid re-entrant build
                ProjectMgr.SuspendMSBuild();

                // RDT_NoLock looks up the open document without taking a lock. Any returned
                // docData pointer is released in the finally block.
                ErrorHandler.ThrowOnFailure(rdt.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, oldName, out hierarchy, out itemId, out docData, out cookie));

                if (hierarchy != null)
                {
                    // A document registered to a different hierarchy is left alone. The finally
                    // block still resumes MSBuild and file change events.
                    if (!Utilities.IsSameComObject(hierarchy, ProjectMgr))
                    {
                        return false;
                    }
                }

                // The disk rename is skipped only when the old file is missing and the new one
                // already exists, meaning the file was already moved.
                if (IsFileOnDisk(oldName) || !IsFileOnDisk(newName))
                {
                    RenameInStorage(oldName, newName);
                }

                string fileNameWithExtension = System.IO.Path.GetFileName(newName);

                // The document window caption uses the same text as the node caption, which can be
                // the alias in the DSL environment.
                string metadataCaption = GetMetadataCaption(fileNameWithExtension);

                // Update running document table, no save routines are expected to come from in here.
                DocumentManager.UpdateCaption(ProjectMgr.Site, metadataCaption, docData);

                // Same file path and same logical path mean a case-only change. Any difference in
                // the logical path forces a full node replacement even when the file path is the
                // same.
                bool fileIsSame = NativeMethods.IsSamePath(oldName, newName);
                if (String.CompareOrdinal(newLogicPath, GetLogicPath()) != 0)
                    fileIsSame = false;

                if (!fileIsSame)
                {
                    // Fix the node by removing the old one and readd the new one.
                    if (!ProjectMgr.QueryEditProjectFile(false))
                    {
                        // If the user declines to edit the project file, the cancel code is thrown
                        // as an exception. SetEditLabel catches it, restores the item and
                        // rethrows.
                        throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
                    }

                    // rename the node...
                    RenameFileNode(oldName, newName, newLogicPath, parentNode);
                }
                else
                {
                    // If only the file casing changed, simply update the child node caption
                    RenameCaseOnlyChange(fileNameWithExtension, newLogicPath);
                }
            }
            finally
            {
                // MSBuild evaluation resumes and runs the project's re-evaluate target after all
                // item changes are made, even when the rename failed.
                ProjectMgr.ResumeMSBuild(ProjectMgr.ReEvaluateProjectFileTargetName);

                // Now that all updates have been done, resume file change events
                SuspendFileChanges.Resume();

                if (docData != IntPtr.Zero)
                {
                    Marshal.Release(docData);
                }
            }

            return true;
        }

        /// <summary>
        /// Renames an item if the only change to the path is the file case.
        /// If a vjproj file were open in notepad, the text wouldn't change,
        /// but the path in the hierarchy would still update "properly".
        /// Only the child nodes need to be fixed since all of this node's info
        /// is still valid.
        /// </summary>
        /// <param name="newFileName">The new file moniker</param>
        private void RenameCaseOnlyChange(string newFileName, string newLogicPath)
        {
            // Update the include for the project item
            string existingInclude = ItemNode.Item.EvaluatedInclude;
            // When the Include is just the file name (ignoring case), it is replaced outright.
            // Otherwise its directory part is kept, for example "Sales\order" plus extension
            // becomes "Sales\Order" plus extension.
            if (String.Compare(existingInclude, newFileName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Note if we just did ItemNode.Item.Xml.Include = newFileName
                // then the project XML is updated, but the VSHierarchy is not.
                ItemNode.Item.Xml.Include = newFileName;
            }
            else
            {
                // The case change is in the actual item in the project (first node)
                string path = Path.GetDirectoryName(existingInclude);
                ItemNode.Item.Xml.Include = Path.Combine(path, newFileName);
            }

            // Update the logical path
            if (String.Compare(GetLogicPath(), newLogicPath, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // The logical path is written only when it differs beyond letter case. A case-only
                // difference there leaves the stored value unchanged.
                this.SetLogicPath(newLogicPath);
            }

            ItemNode.RefreshProperties();
            ReDraw(UIHierarchyElement.Caption);

            // Update the child node captions
            RenameChildNodes(this);

            // After the full hierarchy is updated (including children), refresh the property browser as it may have been displaying
            // one of our properties that has changed.
            IVsUIShell shell = ProjectMgr.Site.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (shell == null)
            {
                // Without the UI shell service the property browser cannot be refreshed, so the
                // rename reports failure by throwing.
                throw new InvalidOperationException();
            }

            ErrorHandler.ThrowOnFailure(shell.RefreshPropertyBrowser(0));

            //更新主界面显示信息
            RefreshUIHirarKeyItem();
        }

        /// <summary>
        /// Chooses the parent for the replacement node when none is given. The directory of the
        /// node's current logical path is resolved to the project root, to a matching folder found
        /// by FindChild, or else to the current Parent.
        /// </summary>
        private FileNode RenameFileNode(string oldFileName, string newFileName, string newLogicPath, HierarchyNode parentNode = null)
        {
            HierarchyNode parent = parentNode;

            //如果没有指定父节点
            if (parent == null)
            {
                //取逻辑路径的父路径
                string newParentFolder = Path.GetDirectoryName(this.GetLogicPath());
                // A trailing separator is added so the folder can be compared with the project
                // base URL and matched by FindChild in the same form those use.
                if (!newParentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    newParentFolder = newParentFolder + Path.DirectorySeparatorChar;
                }

                if (NativeMethods.IsSamePath(this.ProjectMgr.BaseURI.AbsoluteUrl, newParentFolder))
                {
                    parent = this.ProjectMgr;
                }
                else
                {
                    parent = this.ProjectMgr.FindChild(newParentFolder);

                    if (parent == null)
                    {
                        parent = this.Parent;
                    }
                }
            }

            return this.RenameFileNode(oldFileName, newFileName, newLogicPath, parent.ID);
        }

        /// <summary>
        /// Overwritten from the base to handle case sensitive file systems
        /// </summary>
        private FileNode RenameFileNode(string oldFileName, string newFileName, string newLogicPath, uint newParentId)
        {
            //如果旧的文件名和旧的文件名相同 且 逻辑路径相同 就不需要重命名
            if (String.Compare(oldFileName, newFileName, StringComparison.Ordinal) == 0
                && String.Compare(newLogicPath, GetLogicPath(), StringComparison.Ordinal) == 0)
            {
                // No change in case
                return null;
            }

            // OnItemDeleted runs before removal, which also clears the engine messages stored
            // under the node's current full name.
            this.OnItemDeleted();

            // Remove the old node. The new one will take its place.
            this.Parent.RemoveChild(this);

            // Add a new FileNode with the new name.
            string[] files = new string[] { newFileName };
            VSADDRESULT[] result = new VSADDRESULT[1];
            Guid empty = Guid.Empty;
            // Adds a fresh file node for the new path under the chosen parent. Its project item is
            // then swapped for the existing one, so metadata on the original item survives.
            ErrorHandler.ThrowOnFailure(this.ProjectMgr.AddItemWithSpecific(
                                                                            newParentId,//这里应该用新的路径
                                                                            VSADDITEMOPERATION.VSADDITEMOP_OPENFILE,
                                                                            null,
                                                                            0,
                                                                            files,
                                                                            IntPtr.Zero,
                                                                            0,
                                                                            ref empty,
                                                                            null,
                                                                            ref empty,
                                                                            result
                                                                            ));
            // Locates the node just added by its new file name, searching from the project root.
            FileNode uiHierarchyItem = this.ProjectMgr.FindChild(newFileName) as FileNode;

            // Copy over the itemid since the shell uses this, and is unaware we removed 
            // the old node and added a new one.                   
            this.ID = uiHierarchyItem.ID;

            // The new item's evaluated Include and DependentUpon are captured before its project
            // item is removed, so they can be copied onto the reused item.
            string evalItemName = uiHierarchyItem.ItemNode.Item.EvaluatedInclude;
            string dependentUpon = uiHierarchyItem.ItemNode.GetMetadata(ProjectFileConstants.DependentUpon);

            //新添加的Item节点，丢弃它， 改为用现有的节点
            uiHierarchyItem.ItemNode.RemoveFromProjectFile();

            //用原有的Item节点
            uiHierarchyItem.ItemNode = this.ItemNode;
            // The reused item keeps its item type and gets the new Include and LogicPath.
            // DependentUpon is set only when the new item had one.
            uiHierarchyItem.ItemNode.Item.ItemType = this.ItemNode.ItemName;
            uiHierarchyItem.ItemNode.Item.Xml.Include = evalItemName;

            uiHierarchyItem.ItemNode.SetMetadata("LogicPath", newLogicPath);

            if (!string.IsNullOrEmpty(dependentUpon))
            {
                uiHierarchyItem.ItemNode.SetMetadata(ProjectFileConstants.DependentUpon, dependentUpon);
            }

            uiHierarchyItem.ItemNode.RefreshProperties();

            // The running document table entry is moved to the new moniker and the new item id, so
            // an open editor stays attached.
            DocumentManager.RenameDocument(this.ProjectMgr.Site, oldFileName, newFileName, uiHierarchyItem.ID);

            RefreshUIHirarKeyItem();
            // Fix first child.
            uiHierarchyItem.FirstChild = this.FirstChild;

            return null;
        }

        /// <summary>
        /// Validates a file label and builds its relative path. It returns E_FAIL with
        /// invalid=false when there is no open project, and throws InvalidOperationException for
        /// empty, too long or invalid names, a sibling caption clash or a leading period. On
        /// success it sets invalid=true.
        /// </summary>
        private int CheckName(ref string label, out string strRelPath, out bool invalid)
        {
            invalid = false;

            strRelPath = "";

            if (this.ProjectMgr == null || this.ProjectMgr.IsClosed)
            {
                return (int)VSConstants.E_FAIL;
            }

            // Validate the filename.
            if (string.IsNullOrEmpty(label))
            {
                throw new InvalidOperationException(SR.GetString(SR.ErrorInvalidFileName, CultureInfo.CurrentUICulture));
            }
            else if (label.Length > NativeMethods.MAX_PATH)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, SR.GetString(SR.PathTooLong, CultureInfo.CurrentUICulture), label));
            }

            if (Utilities.IsFileNameInvalid(label))
                throw new InvalidOperationException(SR.GetString(SR.ErrorInvalidFileName, CultureInfo.CurrentUICulture));

            // Check to see if a file or folder with that name already belongs to this virtual folder
            // Unlike the base class implementation of this method, we compare against the captions of the child nodes, not the file names
            for (HierarchyNode n = this.Parent.FirstChild; n != null; n = n.NextSibling)
            {
                // Compares against sibling captions ignoring case and skips this node itself, so
                // re-entering the same name does not count as a clash.
                if (n != this && String.Compare(n.Caption, label, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    throw new InvalidOperationException(
                        String.Format(CultureInfo.CurrentCulture, SR.GetString(SR.FileOrFolderAlreadyExists,
                                                                               CultureInfo.CurrentUICulture), label));
                }
            }

            string fileName = Path.GetFileNameWithoutExtension(label);
            // The name part must be non-empty and must not start with a period, for example a
            // label that is only the extension is rejected.
            if (string.IsNullOrEmpty(fileName) || fileName[0] == '.')
                throw new InvalidOperationException(SR.GetString(SR.FileNameCannotContainALeadingPeriod, CultureInfo.CurrentUICulture));

            strRelPath = label;
            // Prefixes the caption of every enclosing FolderNode, stopping at the first non-folder
            // ancestor. For example, "Order" plus extension under folder "Sales" becomes
            // "Sales\Order" plus extension.
            for (HierarchyNode p = this.Parent; p != null && p is FolderNode; p = p.Parent)
            {
                strRelPath = Path.Combine(p.Caption, strRelPath);
            }

            invalid = true;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// When the parent is the project node the bare name is used. Otherwise the parent's
        /// Include, trimmed of a trailing separator, is joined with the name, for example "Sales\"
        /// gives "Sales\Order" plus extension.
        /// </summary>
        private string GetNewPhysicalPath(HierarchyNode newParent, string newName)
        {
            var metadataProjectNode = newParent as MetadataProjectNode;
            if (metadataProjectNode != null)
            {
                return newName;
            }

            string path = newParent.ItemNode.GetMetadata(ProjectFileConstants.Include).TrimEnd(Path.DirectorySeparatorChar);

            return string.IsNullOrEmpty(path) ? newName : Path.Combine(path, newName);
        }

        /// <summary>
        /// Same construction as the physical path, but based on the parent's LogicPath metadata, so
        /// virtual folders can differ from disk folders.
        /// </summary>
        private string GetNewLogicPath(HierarchyNode newParent, string newName)
        {
            var metadataProjectNode = newParent as MetadataProjectNode;
            if (metadataProjectNode != null)
                return newName;

            string path = newParent.GetLogicPath().TrimEnd(Path.DirectorySeparatorChar);

            return string.IsNullOrEmpty(path) ? newName : Path.Combine(path, newName);
        }

        /// <summary>
        /// Expands this node recursively in Solution Explorer after a rename. Workflow and package
        /// definitions are skipped, and nothing happens when the window is not available.
        /// </summary>
        private void RefreshUIHirarKeyItem()
        {
            IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, SolutionExplorer);

            //warning: WorkFlow 刷新会出错，但是会造成死锁，目前情况下ProjectMgr就是面板数据ViewPanelItem类型
            //Data 也刷新了 会导致IOException，因为当前DocmentPane也在尝试写文件 有同步问题，但是因为都没有数据更改才重写所以影响不大
            //IOException "another process in use" ,但是UI程序不会停止进程，重新保存就可以了
            if (w != null)
            {
                //增量编译WorkflowItem，修改后状态SolutionExplorer重新刷新，getEditLabel、can'tget get  无法拷贝访问磁盘上的文件
                if (this.MetadataType == RootObjectType.WorkFlowDefinition
                    || MetadataType == RootObjectType.PackageDefinition)
                {
                    return;
                }

                ErrorHandler.ThrowOnFailure(w.ExpandItem(ProjectMgr, ID, EXPANDFLAGS.EXPF_ExpandFolderRecursively));
            }
        }

        /// <summary>
        /// Display caption: the file name without the type extension, or the alias in the DSL
        /// environment.
        /// </summary>
        public override string Caption
        {
            get
            {
                return GetMetadataCaption();
            }
        }

        /// <summary>
        /// A LinkedIntoProjectAt path takes precedence. Otherwise only the file name part of the
        /// Include is returned.
        /// </summary>
        public override string FileName
        {
            get
            {
                string fileName = this.ItemNode.GetMetadata("LinkedIntoProjectAt");
                if (fileName == null || fileName.Length == 0)
                {
                    fileName = this.ItemNode.GetMetadata(ProjectFileConstants.Include);
                    fileName = Path.GetFileName(fileName);
                }
                return fileName;
            }

            set
            {
                base.FileName = value;
            }
        }

        /// <summary>
        /// Returns the properties associated with a specific type of metadata file.
        /// </summary>
        /// <returns></returns>
        protected override NodeProperties CreatePropertiesObject()
        {
            if (this.MetadataType == RootObjectType.ArchitecturalLayer)
            {
                return new EntityNodeProperties(this);
            }

            if (this.MetadataType == RootObjectType.Page)
            {
                return new PageNodeProperties(this);
            }

            return new MetadataFileNodeProperties(this);
        }

        /// <summary>
        /// Clears file attributes that could block deletion, then tries the recycle bin. A
        /// non-blank result string is treated as failure and falls back to the base permanent
        /// delete. A path that does not exist is ignored.
        /// </summary>
        protected internal override void DeleteFromStorage(string path)
        {
            //支持解除file锁
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                //先删除到回收站，如果出现异常，则直接删除物理文件。
                string rst = VisualBasicDeleteToRecycleHelper.DeleteFile(path);
                if (!string.IsNullOrWhiteSpace(rst))
                {
                    base.DeleteFromStorage(path);
                }
            }
        }

        /// <summary>
        /// Get the Caption that is displayed when the item is initially renamed.
        /// </summary>
        /// <returns></returns>
        public override string GetEditLabel()
        {
            // Cuts at the first dot of the file name, for example "a.b.c" gives "a". The inline
            // editor therefore starts without any extension.
            string fileName = Path.GetFileName(this.FileName);
            string NameWithoutExt = fileName.Remove(fileName.IndexOf('.'));

            return NameWithoutExt;
        }



        public override object GetAutomationObject()
        {
            if (this.automationObject == null)
            {
                this.automationObject = new OAMetadataFileItem(this.ProjectMgr.GetAutomationObject() as OAProject, this);
            }

            return automationObject;
        }

        public override int SortPriority
        {
            // Adds a type-specific offset to the base priority so metadata files group by type in
            // the hierarchy.
            get { return base.SortPriority + GetNodeSortPriority(); }
        }

        /// <summary>
        /// Offsets for each root type, for example enumerations 10 and pages 120. Workflow
        /// definitions share 170 with assembly definitions, and unlisted types get 500.
        /// </summary>
        private int GetNodeSortPriority()
        {
            switch (MetadataType)
            {
                case RootObjectType.Enumeration:
                    return 10;

                case RootObjectType.ValueType:
                    return 20;

                case RootObjectType.Structure:
                    return 30;

                case RootObjectType.Event:
                    return 40;

                case RootObjectType.EventProcedure:
                    return 41;

                case RootObjectType.StateMachine:
                    return 49;

                case RootObjectType.ArchitecturalLayer:
                    return +110;

                case RootObjectType.Page:
                    return 120;

                case RootObjectType.LinkEntityDefinition:
                    return 130;

                case RootObjectType.BusinessRuleDefinition:
                    return 140;

                case RootObjectType.DynamicValidationDefinition:
                    return 150;

                case RootObjectType.ClassDefinition:
                    return 160;

                case RootObjectType.AssemblyDefinition:
                    return 170;

                case RootObjectType.DataTaskDefinition:
                    return 180;

                case RootObjectType.DataRelationDefinition:
                    return 190;

                case RootObjectType.DataStoreReferenece:
                    return 200;

                case RootObjectType.ClassEntityDefinition:
                    return 210;

                case RootObjectType.PackageDefinition:
                    return 220;

                case RootObjectType.WorkFlowDefinition:
                    return 170;

                default:
                    return 500;
            }
        }

        /// <summary>
        /// Non-metadata file names map to FakeNode. Each listed root object type maps to its node
        /// kind, and any other type also falls back to FakeNode.
        /// </summary>
        internal MetadataNodeType GetNodeType()
        {
            if (!this.FileName.IsMetadataFile())
            {
                return MetadataNodeType.FakeNode;
            }

            var rootObjectType = this.FileName.GetRootObjectType();
            switch (rootObjectType)
            {
                case RootObjectType.DataStoreReferenece:
                    return MetadataNodeType.DataStore;

                case RootObjectType.Page:
                    return MetadataNodeType.BusinessDataView;

                case RootObjectType.AssemblyDefinition:
                    return MetadataNodeType.References;

                case RootObjectType.ClassDefinition:
                    return MetadataNodeType.Class;

                case RootObjectType.DataTaskDefinition:
                    return MetadataNodeType.DataProcess;

                case RootObjectType.LinkEntityDefinition:
                    return MetadataNodeType.LinkComplexView;

                case RootObjectType.WorkFlowDefinition:
                    return MetadataNodeType.WorkFlow;

                case RootObjectType.Enumeration:
                    return MetadataNodeType.Enum;

                case RootObjectType.ValueType:
                    return MetadataNodeType.Value;

                case RootObjectType.Structure:
                    return MetadataNodeType.Struct;

                case RootObjectType.StateMachine:
                    return MetadataNodeType.StateMachine;

                case RootObjectType.Event:
                    return MetadataNodeType.Event;

                case RootObjectType.ArchitecturalLayer:
                    return MetadataNodeType.EntityType;

                case RootObjectType.ClassEntityDefinition:
                    return MetadataNodeType.ClassEntityDefinition;

                case RootObjectType.PackageDefinition:
                    return MetadataNodeType.PackageDefinition;

                case RootObjectType.DataRelationDefinition:
                    return MetadataNodeType.DataRelation;

                case RootObjectType.EventProcedure:
                    return MetadataNodeType.EventProcedure;

                case RootObjectType.BusinessRuleDefinition:
                    return MetadataNodeType.BusinessRule;

                case RootObjectType.DynamicValidationDefinition:
                    return MetadataNodeType.DynamicValidation;

                case RootObjectType.Interface:
                    return MetadataNodeType.Interface;

                case RootObjectType.Delegate:
                    return MetadataNodeType.Delegate;

                default:
                    return MetadataNodeType.FakeNode;
            }
        }

        /// <summary>
        /// Fake nodes use the base icon. A file missing from disk gets a fixed image at an offset
        /// below ImageOffset, and otherwise the node kind's numeric value is added to ImageOffset.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                if (_nodeType == MetadataNodeType.FakeNode)
                    return base.ImageIndex;

                bool existFile = File.Exists(this.Url);

                if (!existFile)
                    return (int)MetadataProjectNode.ImageOffset - 39;

                return (int)MetadataProjectNode.ImageOffset + (int)_nodeType;
            }
        }

        public override void ReDraw(UIHierarchyElement element)
        {
            // The requested element is ignored: icon, source-control state and caption are always
            // redrawn together.
            base.ReDraw(UIHierarchyElement.Icon | UIHierarchyElement.SccState | UIHierarchyElement.Caption);
        }

        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(MetadataFileNode));
        /// <summary>
        /// Opens the file with its default editor, one open at a time, and logs the start and end.
        /// </summary>
        protected override void DoDefaultAction()
        {
            _log.InfoFormat("open metadata file start: {0}", FileName);

            bool lockWasTaken = false;
            var type = typeof(MetadataFileNode);
            try
            {
                // 同一时间最多只允许一个文件打开
                System.Threading.Monitor.Enter(type, ref lockWasTaken);

                // Current names this node for the whole base open and is reset to null afterwards,
                // even when opening throws.
                Current = this;
                try
                {
                    this.ReDraw(UIHierarchyElement.Icon);
                    base.DoDefaultAction();
                }
                finally
                {
                    Current = null;
                }
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(type);
            }

            _log.InfoFormat("open metadata file finish: {0}", FileName);
        }

        /// <summary>
        /// Routes open and save commands for this node. A missing or closed project reports every
        /// command as not supported.
        /// </summary>
        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (this.ProjectMgr == null || this.ProjectMgr.IsClosed)
            {
                return (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }

            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.SaveSolution:
                        // The project is saved and its dirty flag cleared before the base class
                        // handles the solution save.
                        this.ProjectMgr.Save(null, 1, 1);
                        this.ProjectMgr.SetProjectFileDirty(false);
                        return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
                    case VSConstants.VSStd97CmdID.OpenWith:
                    case VSConstants.VSStd97CmdID.Open:
                        MetadataFileNode.Current = this;
                        this.ReDraw(UIHierarchyElement.Icon);
                        // Open and OpenWith go through OpenDocument, which checks for the file
                        // already being open in another editor.
                        return this.OpenDocument(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
                    default:
                        break;
                }
            }
            else if (cmdGroup == VsMenus.guidVsUIHierarchyWindowCmds)
            {
                switch (cmd)
                {
                    case (int)VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick:
                    case (int)VsUIHierarchyWindowCmdIds.UIHWCMDID_EnterKey:
                        // Double-click and Enter open the document. Every other hierarchy-window
                        // command is reported as not supported and never reaches the base class.
                        return this.OpenDocument(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
                    default:
                        return (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
                }
            }

            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == GuidList.guidNodeCmdSet)
            {
                try
                {
                    // Node-specific commands are resolved by node kind. Any exception from the
                    // lookup turns into S_FALSE, leaving the result as it was.
                    result = NodeCommandCenter.QueryCommandStatus(cmd, this._nodeType, pCmdText);
                }
                catch (System.Exception)
                {
                    return VSConstants.S_FALSE;
                }
                return VSConstants.S_OK;
            }
            else if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.ViewForm:
                    case VSConstants.VSStd97CmdID.ViewCode:
                        // View Form and View Code are hidden for metadata files.
                        result = QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                    default:
                        break;
                }
            }
            else if (cmdGroup == VsMenus.guidStandardCommandSet2K)
            {
                VSConstants.VSStd2KCmdID cmd2K = (VSConstants.VSStd2KCmdID)cmd;

                switch ((int)cmd2K)
                {
                    case HiddenStd2KCommandId:
                        result = QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                    default:
                        break;
                }
            }

            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        public override void OnItemDeleted()
        {
            // After the base deletion handling, all messages stored under this node's full name
            // are cleared inside a change bracket. Failures there are swallowed so deletion is not
            // interrupted.
            base.OnItemDeleted();
            try
            {
                var context = this.GetStudioContext();
                context.MessageContainer.BeginChangeContainer();
                context.MessageContainer.Clear(this.MetadataFullName);
                context.MessageContainer.EndChangeContainer();
            }
            catch { }
        }

        /// <summary>
        /// -1 means no time has been recorded yet, so the first IsNeedRegenerate call always
        /// reports a change.
        /// </summary>
        long _oldLastWriterTime = -1;

        /// <summary>
        /// Each read returns a new delegate. CreateServices answers EnvDTE.ProjectItem requests
        /// with the automation object and returns null for any other service type.
        /// </summary>
        internal OleServiceProvider.ServiceCreatorCallback ServiceCreator
        {
            get { return new OleServiceProvider.ServiceCreatorCallback(this.CreateServices); }
        }

        private object CreateServices(Type serviceType)
        {
            object service = null;
            if (typeof(EnvDTE.ProjectItem) == serviceType)
            {
                service = this.GetAutomationObject();
            }

            return service;
        }


        /// <summary>
        /// Assigned from outside this class. OpenEditor returns its EditCtrl when it is set.
        /// </summary>
        internal MetadataEditorPane Editor { get; set; }

        /// <summary>
        /// With IsFirstOpen false, the Enter-key hierarchy command is replayed through
        /// ExecCommandOnNode. Otherwise DoDefaultAction opens the file. Null is returned when no
        /// editor is attached afterwards.
        /// </summary>
        internal Control OpenEditor(bool IsFirstOpen = true)
        {
            //这个条件是因为当工程已经打开时，单击打开元数据，会执行两次OpenEditor
            if (!IsFirstOpen)
            {
                MetadataFileNode.Current = this;
                this.ExecCommandOnNode(Microsoft.VisualStudio.Project.VsMenus.guidVsUIHierarchyWindowCmds, (uint)Microsoft.VisualStudio.Shell.Interop.VsUIHierarchyWindowCmdIds.UIHWCMDID_EnterKey, 0, (IntPtr)0, (IntPtr)0);
            }
            else
            {
                this.DoDefaultAction();
            }
            if (Editor != null)
            {
                return Editor.EditCtrl;
            }

            return null;
        }

        /// <summary>
        /// Looks the file up in the running document table by Url before opening it.
        /// </summary>
        private int OpenDocument(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            IVsHierarchy ownerHierarchy;
            IVsPersistDocData existingDocument = null;
            uint existingCookie = unchecked((uint)-1);
            uint existingItemId;
            VsShellUtilities.GetRDTDocumentInfo(this.ProjectMgr.Site, this.Url, out ownerHierarchy
                , out existingCookie
                , out existingDocument
                , out existingItemId);

            // A file that is not registered in the table opens through the base command handler as
            // usual.
            if (ownerHierarchy == null || existingItemId == 0)
            {
                return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
            }

            // A file open in a different kind of editor can only be reopened after the user agrees
            // to save and close it. The engine object is then refreshed from disk before the base
            // handler opens it again. Declining returns S_FALSE.
            if (existingDocument != null && !(existingDocument is MetadataEditorPane))
            {
                string assetInfoText = string.Format("文档\n{0}\n已经打开，是否关闭它？", GetMkDocument());
                if (UIUtils.ConfirmYesNo(assetInfoText))
                {
                    this.SaveAndClose();
                    if (this.ProjectMgr is MetadataProjectNode)
                    {
                        (this.ProjectMgr as MetadataProjectNode).StudioContext.Engine.RefreshObject(this._metadataFullName);
                    }
                    return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
                }
                else
                {
                    return VSConstants.S_FALSE;
                }
            }

            // Already open in the metadata editor: the base handler brings that window forward.
            if (existingDocument != null && existingDocument is MetadataEditorPane)
            {
                return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
            }

            // Registered in the table but without document data, so nothing is opened.
            return VSConstants.S_FALSE;
        }


        /// <summary>
        /// Starts from the given file name, or from the base caption, and keeps the text before the
        /// first occurrence of the extension, for example "Order" plus extension gives "Order". In
        /// the DSL environment a non-empty alias for the current culture replaces it.
        /// </summary>
        private string GetMetadataCaption(string fileNameWithExtension = null)
        {
            string extension = _metadataType.GetExtension();

            string filenameWithoutExt = base.Caption;

            if (!string.IsNullOrWhiteSpace(fileNameWithExtension))
            {
                filenameWithoutExt = fileNameWithExtension;
            }

            string fileWithoutExt = filenameWithoutExt.Substring(0, filenameWithoutExt.IndexOf(extension));

            StudioEnv env = DesignerPackage.Instance.CurrentEnv;

            if (env == StudioEnv.DSL)
            {
                IMultilingualField alias = this.MetadataAlias;
                if (alias != null)
                {
                    var aliasStr = alias.GetValue(CultureInfo.CurrentCulture);

                    if (!string.IsNullOrEmpty(aliasStr))
                    {
                        fileWithoutExt = aliasStr;
                    }
                }
            }

            return fileWithoutExt;
        }

        /// <summary>
        /// Returns true when any non-blank generated path is missing, without updating the stored
        /// time. Otherwise it compares the file's last write time (as a FILETIME value) with the
        /// stored one.
        /// </summary>
        public bool IsNeedRegenerate(string[] generateFileFullPaths, bool setLastWriteTime = true)
        {
            FileInfo fileInfo = new FileInfo(this.Url);

            foreach (string generateFileFullPath in generateFileFullPaths)
            {
                // Blank entries in the list are skipped rather than counted as missing.
                if (!string.IsNullOrWhiteSpace(generateFileFullPath) && !File.Exists(generateFileFullPath))
                {
                    return true;
                }
            }

            // A changed time reports true and, unless setLastWriteTime is false, stores the new
            // time. The next call then returns false until the file changes again.
            if (fileInfo.LastWriteTime.ToFileTime() != _oldLastWriterTime)
            {
                if (setLastWriteTime)
                    _oldLastWriterTime = fileInfo.LastWriteTime.ToFileTime();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Records the file's current write time so later IsNeedRegenerate calls only react to
        /// newer writes.
        /// </summary>
        public void SetLastWriteTime()
        {
            FileInfo fileInfo = new FileInfo(this.Url);
            _oldLastWriterTime = fileInfo.LastWriteTime.ToFileTime();
        }

        /// <summary>
        /// Alias read from the file and the write time it was read at. Used only when the engine
        /// has no cached object for this name.
        /// </summary>
        DateTime _lastReadMetadataAliasTime;
        IMultilingualField _alias;
        /// <summary>
        /// Prefers the alias of the engine's cached object. Otherwise it reads the alias from the
        /// file, re-reading only when the write time changed, and substitutes an empty multilingual
        /// field so the result is never null.
        /// </summary>
        public IMultilingualField MetadataAlias
        {
            get
            {
                var engine = this.GetStudioContext().Engine;

                //如果cache中有
                if (engine.HasObjectInCache(_metadataFullName))
                {
                    // warning: 始终不会是null
                    var metadata = engine.TryGetObject(_metadataFullName);
                    return metadata.Alias;
                }

                var info = new FileInfo(this.Url);
                if (_alias == null || info.LastWriteTime != _lastReadMetadataAliasTime)
                {
                    var stream = info.OpenRead();
                    var alias = MetadataFileAliasHelper.ReadAlias(stream, true);
                    if (alias == null)
                        alias = new MultilingualField();
                    _alias = alias;
                    _lastReadMetadataAliasTime = info.LastWriteTime;
                }

                return _alias;
            }
        }
        /// <summary>
        /// Description read from the file and the write time it was read at, mirroring the alias
        /// cache.
        /// </summary>
        DateTime _lastReadMetadataDescriptionTime;
        IMultilingualField _description;
        /// <summary>
        /// Same lookup as MetadataAlias but for the description: cached engine object first, then
        /// the file, re-read only after a write, with an empty field when none is stored.
        /// </summary>
        public IMultilingualField MetadataDescription
        {
            get
            {
                var engine = this.GetStudioContext().Engine;

                //如果cache中有
                if (engine.HasObjectInCache(_metadataFullName))
                {
                    // warning: 始终不会是null
                    var metadata = engine.TryGetObject(_metadataFullName);
                    return metadata.Description;
                }

                var info = new FileInfo(this.Url);
                if (_description == null || info.LastWriteTime != _lastReadMetadataDescriptionTime)
                {
                    var stream = info.OpenRead();
                    var description = MetadataFileAliasHelper.ReadDescription(stream, true);
                    if (description == null)
                        description = new MultilingualField();
                    _description = description;
                    _lastReadMetadataDescriptionTime = info.LastWriteTime;
                }

                return _description;
            }
        }
    }
}
