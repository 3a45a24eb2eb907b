using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection;

using log4net;
using VSLangProj;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.Automation;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.Collections;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;

using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Common.Validation;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.VSExtension.Designer.Commands;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
using VALRELIO.Runtime.Metadata.Model.Packages;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Studio.Controls.Refactoring;
using System.Diagnostics.Contracts;
using System.Xml.Serialization;
using VALRELIO.Studio.Metadata.References.Change;
using VALRELIO.Studio.Metadata;
using VALRELIO.Studio.Metadata.References.Command;
using VALRELIO.Studio.Metadata.References.Process;

using DataObject = Microsoft.VisualStudio.Project.DataObject;
using NodeCommands = VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;
using ProjectItem = Microsoft.Build.Evaluation.ProjectItem;


namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
	[Guid("B4F86300-037A-42D3-9A39-3E6628BB3C46")]
	public partial class MetadataProjectNode : ProjectNode
	{
        /// <summary>
        /// File-name suffixes of the two library assemblies. AddComponent drops any selector entry
        /// whose file ends with either of them, and does not list it in the rejection message.
        /// </summary>
        private const string VALRELIO_RUNTIME_METADATA = "VALRELIO.Runtime.Metadata.dll";
        private const string VALRELIO_STUDIO_METADATA = "VALRELIO.Studio.Metadata.dll";
        /// <summary>
        /// Project-relative path of the XML support file that stores the joined reference names.
        /// When it is absent, it is copied from the package template and included as a hidden
        /// EmbeddedResource.
        /// </summary>
        internal const string ASSEMBLYREFFILE_RELATIVE_PATH = @"MetadataAssemblyInfo.xml";
        /// <summary>
        /// Project-relative path of the AssemblyInfo source. Its AssemblyVersion and
        /// AssemblyFileVersion attributes follow the project's AssemblyVersion property, and
        /// ProcessFiles keeps this item out of the tree.
        /// </summary>
        internal const string ASSEMBLYFILE_RELATIVE_PATH = @"Properties\AssemblyInfo.cs";
        /// <summary>
        /// Display text returned by the ProjectType override.
        /// </summary>
        internal const string ProjectTypeName = "元数据工程";

        /// <summary>
        /// Data format detected by DragEnter. DragOver reuses it to recompute the effect as
        /// modifier keys change, so while it is None, DragOver leaves the effect at none.
        /// </summary>
        private DropDataType dropDataType = DropDataType.None;
        /// <summary>
        /// Nodes selected when this project packaged drag or clipboard data. Drop, IsDropContinue,
        /// RefactorMetadata and GetMetadataFileNodeList all read it. It is only refreshed when this
        /// project packages a selection.
        /// </summary>
        private List<HierarchyNode> selectedNodes = null;
        /// <summary>
        /// Drop target after redirection through GetDragTargetHandlerNode. OnDropNotify reads it
        /// afterwards to decide which dropped flag to pass to the base.
        /// </summary>
        private HierarchyNode targetNode = null;
        /// <summary>
        /// Set by AddComponent when the user agrees to continue after some entries were rejected.
        /// The finally block of AddProjectReference clears it and reopens the dialog.
        /// </summary>
        private bool _isAddReferenceContinue = false;
        /// <summary>
        /// Designer Package that owns this project.
        /// </summary>
        private DesignerPackage package;
        /// <summary>
        /// Automation object.
        /// </summary>
        private VSProject vsProject;
        private readonly static ILog _log = LogManager.GetLogger(typeof(MetadataProjectNode));
        /// <summary>
        /// Cache behind RootNamespace. The project-property-changed handler refreshes it whenever
        /// the RootNamespace property changes.
        /// </summary>
        private string _rootNamespace;

        /// <summary>
        /// Created on first access of the StudioContext property, under a lock. A few methods read
        /// this field directly, but only after an earlier property access in the same call has
        /// initialized it.
        /// </summary>
        private StudioContext _studioContext = null;
        /// <summary>
        /// Becomes true in AddFileFromTemplate when the package reports a studio environment other
        /// than None. It is exposed read-only through IsNewCreate.
        /// </summary>
        private bool _isNewCreate = false;

        /// <summary>
        /// Starts with no effect and records the format of the incoming data. Only a recognised
        /// format gets an effect derived from the key state. Returning S_OK with no effect refuses
        /// the drop without raising an error.
        /// </summary>
        public override int DragEnter(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            pdwEffect = (uint)DROPEFFECT.DROPEFFECT_NONE;
            dropDataType = ProjectNode.QueryDropDataType(pDataObject);
            if (dropDataType != DropDataType.None)
            {
                pdwEffect = (uint)QueryDropEffect(dropDataType, grfKeyState);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Processes dragging items over this ProjectNode instance. It checks the state of the ALT, CTRL and SHIFT keys and set the pdwEffect accordingly.
        /// </summary>
        /// <param name="grfKeyState">A bitwise combination of one or more of the following flags: MK_ALT, MK_CONTROL or MK_SHIFT.</param>
        /// <param name="itemid">Item identifier of the node that is being dragged over.</param>
        /// <param name="pdwEffect">Current DoDragDrop effect.</param>
        /// <returns>If the method succeeds, it returns S_OK. Otherwise it returns an error code. </returns>
        public override int DragOver(uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            var overNode = this.NodeFromItemId(itemid);

            // 引用目录和引用文件不允许我们移动
            if (overNode is ReferenceContainerNode || overNode is ReferenceNode)
            {
                return VSConstants.E_NOTIMPL;
            }

            // Selecting the hovered node gives the tree visible feedback about the prospective
            // drop target while dragging.
            overNode.Select();

            pdwEffect = (uint)DROPEFFECT.DROPEFFECT_NONE;

            // We always allow drag and drop when debugging
            DBGMODE debugMode = Microsoft.VisualStudio.Shell.VsShellUtilities.GetDebugMode(this.Site) & ~DBGMODE.DBGMODE_EncMask;
            // The edit-and-continue bits are masked off above so that those sub-states still
            // compare equal to Run or Break. In that case S_OK returns before the closed and
            // acceptance checks, with the effect still at none.
            if (debugMode == DBGMODE.DBGMODE_Run || debugMode == DBGMODE.DBGMODE_Break)
            {
                return VSConstants.S_OK;
            }

            if (this.IsClosed || this.Site == null)
            {
                return VSConstants.E_UNEXPECTED;
            }
            // A target that CanTargetNodeAcceptDrop rejects returns E_NOTIMPL, the same code used
            // for reference nodes.
            if (!this.CanTargetNodeAcceptDrop(itemid))
            {
                return VSConstants.E_NOTIMPL;
            }

            if (this.dropDataType != DropDataType.None)
            {
                pdwEffect = (uint)QueryDropEffect(dropDataType, grfKeyState);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Moves metadata nodes in stages. It rejects empty or same-folder drops, asks
        /// MoveMetadataCmd whether the models can move, shows the refactoring preview through
        /// IsDropContinue, lets MPF move the items, then rewrites namespaces with RefactorMetadata
        /// and refreshes the engine under the old names. Any stage that declines returns S_FALSE
        /// and leaves the effect at none.
        /// </summary>
        public override int Drop(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            if (pDataObject == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            pdwEffect = (uint)DROPEFFECT.DROPEFFECT_NONE;
            targetNode = this.NodeFromItemId(itemid);

            if (targetNode != null)
            {
                // A drop on a file or other leaf is redirected to the node that handles drops for
                // it, before any comparison is made.
                targetNode = targetNode.GetDragTargetHandlerNode();//获取处理目标节点
                // selectedNodes is only filled when this project packaged the drag, so an empty or
                // null list is reported with the cross-project warning and the drop is refused.
                if (selectedNodes == null || selectedNodes.Count == 0)
                {
                    UIUtils.ShowWarn("跨元数据工程无法进行拖动操作！");
                    return VSConstants.S_FALSE;
                }
                // Each dragged node is compared with the target. The same parent, or a different
                // parent with the same namespace, would leave the metadata namespace unchanged, so
                // the whole drop is refused with a warning. The message names the first selected
                // node, using its metadata full name when that node is a metadata file.
                foreach (var item in selectedNodes)
                {
                    string fullName = selectedNodes[0] is MetadataFileNode ? (selectedNodes[0] as MetadataFileNode).MetadataFullName : selectedNodes[0].Caption;

                    if (item.Parent == targetNode)
                    {
                        UIUtils.ShowWarn(string.Format("无法移动 \"{0}\".目标文件夹与原文件夹相同！", fullName));
                        return VSConstants.S_FALSE;
                    }
                    else if (item.Parent != targetNode && item.Parent.GetNameSpace() == targetNode.GetNameSpace())
                    {
                        UIUtils.ShowWarn(string.Format("无法移动 \"{0}\".目标文件夹与原文件夹相同！", fullName));
                        return VSConstants.S_FALSE;
                    }
                }
            }
            else
            {
                return VSConstants.S_FALSE;
            }

            // Only metadata file nodes take part in the move check and the refactoring; folders in
            // the selection are filtered out here.
            List<MetadataFileNode> modelList = GetMetadataFileNodeList(selectedNodes.ToArray());
            if (NodeCommands.MoveMetadataCmd.CanMove(modelList.ToArray(),targetNode) == false)
            {
                return VSConstants.S_FALSE;
            }
            // IsDropContinue shows the change preview. On confirmation, it saves and closes the
            // editor of every object the change touches before anything is moved.
            if (!IsDropContinue(itemid))
            {
                return VSConstants.S_FALSE;
            }
            int hr = VSConstants.S_OK;
            try
            {
                // Moved models are saved and closed first, so no open editor keeps content from
                // before the move. Their full names are captured before the move changes them,
                // because the engine is refreshed under these old names afterwards.
                List<string> oldFullNameList = new List<string>();
                foreach (MetadataFileNode model in modelList)
                {
                    HierarchyNodeExtension.SaveAndClose(model);
                    oldFullNameList.Add(model.MetadataFullName);
                }

                DropDataType dataType = DropDataType.None;
                // ProcessSelectionDataObject performs the hierarchy move. The returned format sets
                // the reported effect and the result code: S_OK for Shell data and E_FAIL for
                // every other format.
                dataType = ProcessSelectionDataObject(pDataObject, targetNode);
                pdwEffect = (uint)ProjectNode.QueryDropEffect(dataType, grfKeyState);
                hr = dataType != DropDataType.Shell ? VSConstants.E_FAIL : VSConstants.S_OK;

                // Refactoring runs after the move whatever hr holds. It uses the namespace of the
                // node under the drop point, not the redirected handler node.
                RefactorMetadata(itemid);
                Array.ForEach<string>(oldFullNameList.ToArray(), oldMetadataFullName => { StudioContext.Engine.RefreshObject(oldMetadataFullName); });

                // Outside automation, the target folder is expanded so the moved items are
                // visible.
                if (!Utilities.IsInAutomationFunction(targetNode.ProjectMgr.Site))
                {
                    //expand
                    IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(this.ProjectMgr.Site, SolutionExplorer);
                    if (w != null)
                    {
                        ErrorHandler.ThrowOnFailure(w.ExpandItem(this.ProjectMgr, targetNode.ID, EXPANDFLAGS.EXPF_ExpandFolder));
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                // Only a missing file is handled here. The message is traced, shown in a critical
                // box unless running under automation, and E_FAIL is returned. Other exceptions
                // propagate to the caller.
                Trace.WriteLine("Exception : " + e.Message);

                if (!Utilities.IsInAutomationFunction(this.Site))
                {
                    string message = e.Message;
                    string title = string.Empty;
                    OLEMSGICON icon = OLEMSGICON.OLEMSGICON_CRITICAL;
                    OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_OK;
                    OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;
                    VsShellUtilities.ShowMessageBox(this.Site, title, message, icon, buttons, defaultButton);
                }

                return VSConstants.E_FAIL;
            }
            return hr;
        }
        public override int OnDropNotify(int fDropped, uint dwEffects)
        {
            // targetNode was stored by Drop. When the drop landed on the project node itself, the
            // base call receives 1 as the dropped flag instead of the caller's value.
            if (targetNode != null && targetNode is MetadataProjectNode)
            {
                return base.OnDropNotify(1, dwEffects);//重置DragDrop状态以停止DoDragDrop
            }
            return base.OnDropNotify(fDropped, dwEffects);
        }

        /// <summary>
        /// Builds the data object for a drag, cut or copy. It snapshots the selected nodes into
        /// selectedNodes, puts their clipboard text in the CF_VSSTGPROJECTITEMS format, adds a
        /// project clip descriptor holding this project's document path, and optionally
        /// cut-highlights the items. Returns null when nothing could be packaged or a COM call
        /// fails.
        /// </summary>
        internal override Microsoft.VisualStudio.Project.DataObject PackageSelectionDataObject(bool cutHighlightItems)
        {
            // Get ready for another operation
            this.CleanupSelectionDataObject(false, false, false);

            StringBuilder selectionContext = new StringBuilder();

            // With the drag and drop API we create a data objects and then pass this object to the
            // system to start the drag and drop operation.
            DataObject selectionDataObject = null;

            try
            {
                // The snapshot taken here is what a later Drop on this project uses to tell which
                // nodes are being moved.
                selectedNodes = this.GetSelectedNodes().ToList();
                if (selectedNodes != null)
                {
                    // Store the items dragged in the doDragDropInvocationContext.
                    this.InstantiateItemsDraggedOrCutOrCopiedList();

                    // Prepare cummulative prebuilt stringbuilder to be put on clipboard.
                    StringBuilder builder = null;

                    // Multi-selection and single selection append the same per-node clipboard
                    // text. A node whose builder is null contributes nothing.
                    if (selectedNodes.Count > 1)
                    {
                        foreach (HierarchyNode node in selectedNodes)
                        {
                            builder = node.PrepareSelectedNodesForClipBoard();

                            if (builder != null)
                            {
                                selectionContext.Append(builder);
                            }
                        }
                    }
                    else if (selectedNodes.Count == 1)
                    {
                        HierarchyNode node = selectedNodes[0];

                        builder = node.PrepareSelectedNodesForClipBoard();

                        if (builder != null)
                        {
                            selectionContext.Append(builder);
                        }
                    }
                }


                // Set the data that will be dragged. Data is IDataObject.
                IntPtr pbBuffer = PackageSelectionData(selectionContext, false);
                // An empty buffer means no node produced clipboard data, so null is returned and
                // no data object is offered.
                if (pbBuffer == IntPtr.Zero)
                {
                    return null;
                }

                // Create the object used to store our data.
                FORMATETC selectionFormatetc = DragDropHelper.CreateFormatEtc(DragDropHelper.CF_VSSTGPROJECTITEMS);
                selectionDataObject = new DataObject();
                selectionDataObject.SetData(selectionFormatetc, pbBuffer);

                // The second format carries this project's document path as a descriptor. It is
                // attached only when packaging that path succeeded.
                IntPtr pbClipboardDescriptor = this.PackageSelectionData(new StringBuilder(this.GetMkDocument()), true);
                if (pbClipboardDescriptor != IntPtr.Zero)
                {
                    selectionDataObject.SetData(DragDropHelper.CreateFormatEtc(DragDropHelper.CF_VSPROJECTCLIPDESCRIPTOR), pbClipboardDescriptor);
                }

                if (cutHighlightItems)
                {
                    // Now that the attribute have been saved, highlight the nodes so that after the paste,
                    // the user can see the items that have been cut.
                    bool isFirstIter = true;

                    // Get the window so that we can highlight the items
                    IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(this.Site, SolutionExplorer);
                    if (w != null)
                    {
                        // The first item replaces any previous cut highlight and every later item
                        // is added to it, so only the current set appears cut.
                        foreach (HierarchyNode item in this.ItemsDraggedOrCutOrCopied)
                        {
                            ErrorHandler.ThrowOnFailure(w.ExpandItem(this, item.ID, isFirstIter ? EXPANDFLAGS.EXPF_CutHighlightItem : EXPANDFLAGS.EXPF_AddCutHighlightItem));
                            isFirstIter = false;
                        }
                    }
                }

            }
            catch (COMException e)
            {
                Trace.WriteLine("Exception : " + e.Message);
                selectionDataObject = null;
            }

            return selectionDataObject;
        }


        private void RefactorMetadata(uint itemid)
        {
            try
            {
                // Takes the namespace of the node under the drop point and asks MoveMetadataCmd
                // for a refactor command covering the selected metadata models. Executing that
                // command rewrites the models and their references for the new namespace. An empty
                // model list does nothing, and any exception is rethrown to Drop.
                HierarchyNode referenceNode = NodeFromItemId(itemid);
                string nameSpace = referenceNode.GetNameSpace();
                List<MetadataFileNode> modelList = GetMetadataFileNodeList(selectedNodes.ToArray());
                if (modelList == null || modelList.Count == 0)
                {
                    return;
                }
                IRefactorCommand command = NodeCommands.MoveMetadataCmd.GetNeedRefactorModelAndContent(nameSpace, referenceNode.ProjectMgr.GetStudioContext().Engine, modelList);
                command.Excute();
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 获取当前选中的元数据节点集合
        /// </summary>
        /// <param name="hierarchyNodes"></param>
        /// <returns></returns>
        private List<MetadataFileNode> GetMetadataFileNodeList(HierarchyNode[] hierarchyNodes)
        {
            // The list is built from the selectedNodes field captured at drag start, keeping only
            // MetadataFileNode entries in selection order. An empty or null selection yields an
            // empty list, never null.
            List<MetadataFileNode> metadataFileNodeList = new List<MetadataFileNode>();
            if (selectedNodes != null && selectedNodes.Count > 0)
            {
                foreach (var node in selectedNodes)
                {
                    if (node is MetadataFileNode)
                    {
                        metadataFileNodeList.Add((node as MetadataFileNode));
                    }
                }
            }
            return metadataFileNodeList;
        }

        /// <summary>
        /// 判断确定菜单是否显示，移动操作后的显示效果
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns></returns>
        private bool IsDropContinue(uint itemid)
        {
            // Returns false when the target is missing or nothing is selected. Returns true
            // straight away when the selection holds no metadata files, since then nothing needs
            // refactoring.
            HierarchyNode node = this.NodeFromItemId(itemid);
            if (node == null)
            {
                return false;
            }
            string nameSpace = node.GetNameSpace();
            if (selectedNodes == null || selectedNodes.Count == 0)
            {
                return false;
            }
            List<MetadataFileNode> metadataFileNodeList = GetMetadataFileNodeList(selectedNodes.ToArray());
            if (metadataFileNodeList == null || metadataFileNodeList.Count == 0)
            {
                return true;
            }
            // The same kind of refactor command that RefactorMetadata later executes is built here
            // only for its preview. RefactorExuteHandler.Handler shows the preview and returns the
            // user's choice.
            IStudioContext studioContext = node.ProjectMgr.GetStudioContext();
            IRefactorCommand cmd = NodeCommands.MoveMetadataCmd.GetNeedRefactorModelAndContent(nameSpace, studioContext.Engine, metadataFileNodeList);
            bool isContinue = RefactorExuteHandler.Handler(cmd.ChangePreview, "", nameSpace);
            if (isContinue)
            {
                try
                {
                    HashSet<string> hasClosed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    // PreviewChange calls back once per changed value. hasClosed compares names
                    // without regard to case, so each affected object's editor is saved and closed
                    // only once; for example, three changed properties of one object trigger a
                    // single SaveAndClose. Objects without a node in this project are skipped.
                    cmd.ChangePreview.PreviewChange(new PreviewCallBack((metadata, objectPath, oldValue, newValue) =>
                    {
                        if (hasClosed.Contains(metadata.FullName)) return;
                        hasClosed.Add(metadata.FullName);
                        var node1 = node.ProjectMgr.FindNodeByFullName(metadata.FullName);
                        if (node1 != null)
                        {
                            node1.SaveAndClose();
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // A failure while closing editors is shown as an error and cancels the drop by
                    // returning false.
                    UIUtils.ShowError(ex.ToString());
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Called back by the Add Reference dialog with the chosen components. Each pointer is
        /// marshalled into VSCOMPONENTSELECTORDATA and sorted. The two library assemblies are
        /// dropped silently. Entries whose file ends with .Metadata.dll or .Metadata.mdproj, or
        /// whose title ends with .Metadata, are kept. The rest are listed in a message; for
        /// example, Sales.Metadata.dll is kept while Helpers.dll titled Helpers is listed and
        /// skipped.
        /// </summary>
        public override int AddComponent(VSADDCOMPOPERATION dwAddCompOperation, uint cComponents, IntPtr[] rgpcsdComponents, IntPtr hwndDialog, VSADDCOMPRESULT[] pResult)
        {
            if (rgpcsdComponents == null || pResult == null)
            {
                return VSConstants.E_FAIL;
            }

            // Failure is the default result; only the success branch below changes it.
            pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Failure;

            IReferenceContainer refContainer = this.GetReferenceContainer();
            if (refContainer == null)
            {
                return VSConstants.E_NOTIMPL;
            }

            List<VSCOMPONENTSELECTORDATA> datas = new List<VSCOMPONENTSELECTORDATA>();
            StringBuilder _isAddReferenceContinueMessage = new StringBuilder();
            for (int i = 0; i < cComponents; i++)
            {
                VSCOMPONENTSELECTORDATA selectorData = new VSCOMPONENTSELECTORDATA();
                IntPtr ptr = rgpcsdComponents[i];
                selectorData = (VSCOMPONENTSELECTORDATA)Marshal.PtrToStructure(ptr, typeof(VSCOMPONENTSELECTORDATA));
                if (!selectorData.bstrFile.EndsWith(VALRELIO_RUNTIME_METADATA) && !selectorData.bstrFile.EndsWith(VALRELIO_STUDIO_METADATA))
                {
                    if (!selectorData.bstrFile.EndsWith(".Metadata.dll") && !selectorData.bstrFile.EndsWith(".Metadata.mdproj") && !selectorData.bstrTitle.EndsWith(".Metadata"))
                    {
                        if (_isAddReferenceContinueMessage.Length == 0)
                        {
                            _isAddReferenceContinueMessage.Append("非元数据工程或程序集引用无法添加：\n\r");
                        }
                        _isAddReferenceContinueMessage.AppendFormat(string.Format("{0}\n\r", selectorData.bstrTitle));
                        continue;
                    }
                    datas.Add(selectorData);
                }
            }
            // When something was rejected, the user is asked whether to continue. The answer is
            // stored in _isAddReferenceContinue so AddProjectReference can act on it after the
            // dialog closes.
            if (string.IsNullOrEmpty(_isAddReferenceContinueMessage.ToString()) == false)
            {
                _isAddReferenceContinueMessage.AppendFormat(string.Format("是否仍要继续添加！"));
                if (UIUtils.ConfirmYesNo(_isAddReferenceContinueMessage.ToString()))
                {
                    _isAddReferenceContinue = true;
                }
                else
                {
                    _isAddReferenceContinue = false;
                }
            }
            // Accepted entries are added in order. The first AddReferenceFromSelectorData call
            // that returns null sets Success and returns, so entries after it are not processed in
            // this call. When no call returns null, S_OK is returned with the result still
            // Failure.
            foreach (var item in datas)
            {
                if (refContainer.AddReferenceFromSelectorData(item, null) == null)
                {
                    pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Success;
                    return VSConstants.S_OK;
                }
            }
            return VSConstants.S_OK;
        }
        /// <summary>
        /// Handles command invocation.
        /// </summary>
        /// <returns>A COM result code.</returns>
        public override int AddProjectReference()
        {
            // Opens the component selector with four tabs: a COM+ tab listing the picker
            // directories, a solution tab, a browse tab rooted at the project directory, and the
            // MRU tab.
            IVsComponentSelectorDlg4 componentDialog;
            string browseLocation = Path.GetDirectoryName(this.BaseURI.Uri.LocalPath);

            var dynamicTabs = new List<VSCOMPONENTSELECTORTABINIT>
                {
                    new VSCOMPONENTSELECTORTABINIT
                    {
                        guidTab = VSConstants.GUID_COMPlusPage,
                        varTabInitInfo = GetComponentPickerDirectories()
                    },
                    new VSCOMPONENTSELECTORTABINIT
                    {
                        varTabInitInfo = (int)__VSHPROPID.VSHPROPID_ShowProjInSolutionPage,
                        guidTab = VSConstants.GUID_SolutionPage
                    },
                    new VSCOMPONENTSELECTORTABINIT
                    {
                        varTabInitInfo = 0,
                        guidTab = VSConstants.GUID_BrowseFilePage
                    },
                    new VSCOMPONENTSELECTORTABINIT
                    {
                        guidTab = GUID_MruPage
                    }
                };

            //Might be empty but it is ok according to MPF
            dynamicTabs.ForEach(tab => tab.dwSize = (uint)Marshal.SizeOf(typeof(VSCOMPONENTSELECTORTABINIT)));

            // Delegate everything to the service implementing IVsComponentSelectorDlg, if any.
            componentDialog = this.GetService(typeof(IVsComponentSelectorDlg)) as IVsComponentSelectorDlg4;

            try
            {
                // If the selector service is not available, nothing is shown and S_OK is returned.
                if (componentDialog != null)
                {
                    // The solution-projects page is hidden while the dialog is open and restored
                    // in finally. The file filter limits browsing to names ending in
                    // .Metadata.dll.
                    this.ShowProjectInSolutionPage = false;
                    string filter = "Component Files (*.Metadata.dll)\0*.Metadata.dll\0";

                    //Get the size back from the dialog settings only by reference
                    uint pX = ProjectNode.addComponentDialogSizeX;
                    uint pY = ProjectNode.addComponentDialogSizeY;
                    //Show the dialog
                    ErrorHandler.ThrowOnFailure(componentDialog.ComponentSelectorDlg5(67u,
                        this,             //Pass IVsComponentUser
                        0,                          //Reserved
                        null,                       //Tab for initial selection
                        SR.GetString(SR.AddReferenceDialogTitle, CultureInfo.CurrentUICulture), //Title
                        "VS.AddReference",          //Help topic
                        ref pX,
                        ref pY,
                        (uint)dynamicTabs.Count,
                        dynamicTabs.ToArray(),
                        ref ProjectNode.addComponentLastActiveTab,
                        filter,  //The dialog will only display the assemblies that match the filter
                        ref browseLocation,
                        this.TargetFrameworkMoniker.FullName));
                }
            }
            catch (COMException e)
            {
                Trace.WriteLine("Exception : " + e.Message);
                return e.ErrorCode;
            }
            finally
            {
                // The finally block also runs after a COM error. If AddComponent recorded that the
                // user wants to continue, the flag is cleared before the recursive call, so the
                // dialog reopens once more only if AddComponent sets it again.
                ShowProjectInSolutionPage = true;

                if (_isAddReferenceContinue)
                {
                    _isAddReferenceContinue = false;
                    AddProjectReference();
                }
            }
            return VSConstants.S_OK;
        }
        #region Add MetadataAssemblyInfo.xml File
        /// <summary>
        /// Template copy of the reference XML under the package folder.
        /// CompatibleWithOlderReference copies it into projects that lack it.
        /// </summary>
        private string MetadataAssemblyInfoTemplatePath
        {
            get
            {
                return Path.Combine(this.Package.PackageFolder, "Templates\\Projects\\MetadataProject", ASSEMBLYREFFILE_RELATIVE_PATH);
            }
        }

        /// <summary>
        /// Location of the reference XML inside this project's folder.
        /// </summary>
        private string MetadataAssemblyInfoTargetPath
        {
            get
            {
                return Path.Combine(ProjectFolder, ASSEMBLYREFFILE_RELATIVE_PATH);
            }
        }

        /// <summary>
        /// Writes the current reference list into the XML support file. The joined string is built
        /// first, then the file path is resolved, which may recreate the file from the template. An
        /// empty path ends the sync quietly. Called after every reference add or removal.
        /// </summary>
        public void SynAssemblyReferencesToXmlFile()
        {
            string content = GetRefAssemblyConfig();

            string metadataAssemblyInfoFilePath = GetMetadataAssemblyInfoFilePath();
            if (string.IsNullOrEmpty(metadataAssemblyInfoFilePath)) return;

            SynAssemblyReferencesToMetadataAssemblyInfo(content, metadataAssemblyInfoFilePath);
        }

        /// <summary>
        /// Restores the reference XML for projects where the MSBuild item or the file on disk is
        /// missing. The template is copied if the file is absent, its $ModuleName$ token is
        /// replaced, and an EmbeddedResource item is added unless one with that include already
        /// exists.
        /// </summary>
        public void CompatibleWithOlderReference()
        {
            if (IsFileExist(ASSEMBLYREFFILE_RELATIVE_PATH))
                return;

            SynCompatibleFile(MetadataAssemblyInfoTemplatePath, MetadataAssemblyInfoTargetPath);
            ReplaceFileVariable(MetadataAssemblyInfoTargetPath);
            AddCompatibleItem(ASSEMBLYREFFILE_RELATIVE_PATH, "EmbeddedResource");
        }

        /// <summary>
        /// Rewrites the file only when the stored AssemblyReferences string differs from the new
        /// one, so unchanged references leave it untouched. An unreadable file makes DeSerialize
        /// return null and nothing is written. A null configuration, meaning no references,
        /// replaces a stored value too.
        /// </summary>
        private void SynAssemblyReferencesToMetadataAssemblyInfo(string assemblyConfig, string assemblyFilePath)
        {
            if (string.IsNullOrEmpty(assemblyFilePath)) return;
            MetadataAssemblyInfo metadataAssemblyInfo = DeSerialize(assemblyFilePath);
            if (metadataAssemblyInfo == null)
                return;

            if (string.Equals(metadataAssemblyInfo.AssemblyReferences, assemblyConfig))
                return;

            metadataAssemblyInfo.AssemblyReferences = assemblyConfig;
            Serialize(metadataAssemblyInfo, assemblyFilePath);
        }

        /// <summary>
        /// Resolves the XML file through the MSBuild project loaded for this node's Url. With no
        /// EmbeddedResource items, the compatibility file is created and the default path used.
        /// Otherwise the item whose evaluated include equals the constant exactly is taken; if none
        /// matches, First throws and the catch returns null. A file missing on disk is recreated
        /// before the path is returned.
        /// </summary>
        private string GetMetadataAssemblyInfoFilePath()
        {
            try
            {
                ICollection<Microsoft.Build.Evaluation.Project> projects = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(this.ProjectMgr.Url);
                if (projects == null || projects.Count == 0)
                    return null;

                Microsoft.Build.Evaluation.Project project = projects.First();
                if (project == null)
                    return null;

                string assemblyItemInclude = string.Empty;
                if (project.GetItems("EmbeddedResource").Count == 0)
                {
                    CompatibleWithOlderReference();
                    assemblyItemInclude = ASSEMBLYREFFILE_RELATIVE_PATH;
                }
                else
                {
                    assemblyItemInclude = project.GetItems("EmbeddedResource").Where(item => item.EvaluatedInclude.Equals(ASSEMBLYREFFILE_RELATIVE_PATH)).First().EvaluatedInclude;
                }


                if (string.IsNullOrEmpty(assemblyItemInclude)) return null;

                string assemblyFilePath = Path.Combine(this.ProjectMgr.ProjectFolder, assemblyItemInclude);
                if (!File.Exists(assemblyFilePath))
                {
                    CompatibleWithOlderReference();
                }

                return assemblyFilePath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Joins the names with semicolons and no trailing separator; for example, A, B, C gives
        /// A;B;C and an empty array gives null. Each name is compared with the last element by
        /// value, so the input must hold distinct names, which GetRefAssemblyFullNames provides
        /// through Distinct.
        /// </summary>
        private string FormatRefAssemblyFullNames(string[] assemblyFullNames)
        {
            string assemblyConfig = null;
            foreach (string referename in assemblyFullNames)
            {

                if (referename != assemblyFullNames.Last())
                {
                    assemblyConfig += string.Format("{0};", referename);
                }
                else
                {
                    assemblyConfig += referename;
                }
            }
            return assemblyConfig;
        }

        /// <summary>
        /// 获取程序集引用的配置串
        /// </summary>
        /// <returns></returns>
        private string GetRefAssemblyConfig()
        {
            // Returns null when there are no references, otherwise the semicolon-joined string.
            string[] assemblyFullNames = GetRefAssemblyFullNames();
            if (assemblyFullNames != null && assemblyFullNames.Length > 0)
                return FormatRefAssemblyFullNames(assemblyFullNames);
            return null;
        }
        /// <summary>
        /// 获取程序集引用的集合
        /// </summary>
        /// <returns></returns>
        private string[] GetRefAssemblyFullNames()
        {
            // Collects each reference caption in the MetadataProjectRefContainerNode, followed by
            // the names that reference itself refers to, then removes duplicates. Nothing is
            // collected when the container is of another type or has no automation object.
            List<string> refAssemblyFullNames = new List<string>();

            MetadataProjectRefContainerNode metadataProRefContNode = this.GetReferenceContainer() as MetadataProjectRefContainerNode;
            if (metadataProRefContNode != null)
            {
                if (metadataProRefContNode.Object != null)
                {
                    IList<ReferenceNode> referenceNodes = metadataProRefContNode.EnumReferences();
                    foreach (ReferenceNode referenceNode in referenceNodes)
                    {
                        refAssemblyFullNames.Add(referenceNode.Caption);
                        string[] refRefAssemblyFullNames = GetRefAssemblyRefFullNames(referenceNode.Url);
                        if (refRefAssemblyFullNames != null && refRefAssemblyFullNames.Length > 0)
                            refAssemblyFullNames.AddRange(refRefAssemblyFullNames);
                    }
                }
            }
            return refAssemblyFullNames.Distinct().ToArray();
        }
        /// <summary>
        /// A url ending in metadata.dll, in any letter case, is loaded as an assembly and its
        /// recorded reference names are read. Any other url is treated as a project path and
        /// resolved among the loaded metadata projects.
        /// </summary>
        private string[] GetRefAssemblyRefFullNames(string assemblyFile)
        {
            if (assemblyFile.ToLower().EndsWith("metadata.dll"))
            {
                Assembly assembly = Assembly.LoadFile(assemblyFile);
                if (null == assembly)
                    return null;

                return assembly.GetMetadataAssemblyInfoRefFullNames();
            }
            else
            {
                return GetProjectReferenceFullNames(assemblyFile);
            }
        }
        /// <summary>
        /// Matches loaded metadata projects by exact Url string; when several match, the last one
        /// wins. No match returns null.
        /// </summary>
        private string[] GetProjectReferenceFullNames(string projectFullName)
        {
            MetadataProjectNode metadata = null;
            foreach (MetadataProjectNode item in this.Package.MetadataProjects)
            {
                if (item.Url == projectFullName)
                {
                    metadata = item;
                }
            }
            if (metadata != null)
            {
                return GetProjectReferenceFullNames(metadata);
            }
            return null;
        }
        /// <summary>
        /// Returns the captions of the given project's direct reference nodes only, one level deep,
        /// or null when that project reports no reference list.
        /// </summary>
        private string[] GetProjectReferenceFullNames(MetadataProjectNode metadata)
        {
            if (metadata == null)
                return null;

            if (metadata.GetReferenceNodes() == null)
                return null;

            List<string> RefFullNames = new List<string>();
            foreach (var item in metadata.GetReferenceNodes())
            {
                RefFullNames.Add(item.Caption);
            }
            return RefFullNames.ToArray();
        }
        /// <summary>
        /// 将MetadataAssemblyInfo序列化为XML流
        /// 并写入本地XML文件
        /// </summary>
        /// <param name="metadataAssemblyInfo"></param>
        /// <param name="filePath"></param>
        public void Serialize(MetadataAssemblyInfo metadataAssemblyInfo, string filePath)
        {
            // FileMode.Create truncates an existing file, so the new XML fully replaces the
            // previous content. The writer uses UTF-8 and declares the xsi and xsd prefixes on the
            // root element.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                if (fs == null)
                    return;
                XmlSerializer xser = new XmlSerializer(typeof(MetadataAssemblyInfo));

                using (XmlTextWriter xtw = new XmlTextWriter(fs, Encoding.UTF8))
                {
                    if (xtw == null)
                        return;
                    XmlSerializerNamespaces nms = new XmlSerializerNamespaces();
                    nms.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    nms.Add("xsd", "http://www.w3.org/2001/XMLSchema");
                    xser.Serialize(xtw, metadataAssemblyInfo, nms);
                }
            }
        }
        /// <summary>
        /// 将XML文件反序列化为MetadataAssemblyInfo对象
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public MetadataAssemblyInfo DeSerialize(string filePath)
        {
            // Any failure, such as a missing or locked file or XML that does not match
            // MetadataAssemblyInfo, is swallowed and yields null. Callers treat null as a reason
            // to skip the sync.
            try
            {
                MetadataAssemblyInfo metadataAssemblyInfo = null;
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    if (fs == null)
                        return null;
                    XmlSerializer xse = new XmlSerializer(typeof(MetadataAssemblyInfo));
                    metadataAssemblyInfo = (MetadataAssemblyInfo)xse.Deserialize(fs);
                }
                return metadataAssemblyInfo;
            }
            catch
            { }
            return null;
        }

        #endregion

        #region Update AssemblyInfo.cs File

        /// <summary>
        /// Template copy of the AssemblyInfo source under the package folder.
        /// CompatibleWithOlderVersion copies it into projects that lack it.
        /// </summary>
        private string AssemblyTemplatePath
        {
            get
            {
                return Path.Combine(this.Package.PackageFolder, "Templates\\Projects\\MetadataProject", ASSEMBLYFILE_RELATIVE_PATH);
            }
        }

        /// <summary>
        /// Location of the AssemblyInfo source inside this project's folder.
        /// </summary>
        private string AssemblyTargetPath
        {
            get
            {
                return Path.Combine(ProjectFolder, ASSEMBLYFILE_RELATIVE_PATH);
            }
        }

        public string GetAssemblyVersionNumberFromFile()
        {
            string assemblyContent = GetAssemblyFileContent();
            if (string.IsNullOrEmpty(assemblyContent))
                return null;

            string[] contents = assemblyContent.Split(new char[] { '[', ']' });
            foreach (string content in contents)
            {
                if (content.StartsWith("assembly: AssemblyVersion") && !content.Contains("*"))
                {
                    string number = content.Remove(content.LastIndexOf('\"')).Substring(content.IndexOf('\"')).Trim('\"');
                    return number;
                }
            }
            return null;
        }

        /// <summary>
        /// Same recovery as CompatibleWithOlderReference, applied to the AssemblyInfo source and
        /// added as a Compile item.
        /// </summary>
        public void CompatibleWithOlderVersion()
        {
            if (IsFileExist(ASSEMBLYFILE_RELATIVE_PATH))
                return;

            SynCompatibleFile(AssemblyTemplatePath, AssemblyTargetPath);
            ReplaceFileVariable(AssemblyTargetPath);
            AddCompatibleItem(ASSEMBLYFILE_RELATIVE_PATH, "Compile");
        }

        /// <summary>
        /// Pushes the project's AssemblyVersion property into the source file. It stops quietly
        /// when the property, the file path or the file content is empty. GetAssemblyFileContent
        /// throws when the resolved file does not exist.
        /// </summary>
        private void SynAssemblyVersionToFile()
        {
            string value = GetProjectProperty(GeneralPropertyPageTag.AssemblyVersion.ToString(), true);
            if (string.IsNullOrEmpty(value))
                return;

            string assemblyFilePath = GetAssemblyFilePath();
            if (string.IsNullOrEmpty(assemblyFilePath))
                return;

            string assemblyfileContent = GetAssemblyFileContent();
            if (string.IsNullOrEmpty(assemblyfileContent))
                return;

            SynAssemblyVersionNumberToFile(value, assemblyFilePath, assemblyfileContent);
        }

        private void UpdateAssemblyVersion()
        {
            string value = GetProjectProperty(GeneralPropertyPageTag.AssemblyVersion.ToString(), false);
            if (string.IsNullOrEmpty(value))
            {
                value = GetAssemblyVersionNumberFromFile();
                if (string.IsNullOrEmpty(value))
                {
                    // When neither source has a version, this restores the template
                    // AssemblyInfo.cs and reads it once more. It gives up if no readable
                    // version is found.
                    CompatibleWithOlderVersion();
                    value = GetAssemblyVersionNumberFromFile();
                    if (string.IsNullOrEmpty(value))
                        return;
                }
            }

            string assemblyVersion = value;

            if (assemblyVersion.Contains("."))
            {
                string lastNumber = assemblyVersion.Split(new char[] { '.' }).Last();

                int lastNumberInt = int.Parse(lastNumber);
                lastNumberInt = lastNumberInt + 1;


                assemblyVersion = string.Format("{0}.{1}",
                    assemblyVersion.Remove(assemblyVersion.LastIndexOf(".")),
                    lastNumberInt);
            }

            // Storing goes through the SetProjectProperty override, which also rewrites the
            // AssemblyInfo source with the new number.
            SetProjectProperty(GeneralPropertyPageTag.AssemblyVersion.ToString(), assemblyVersion);
        }

        private void SynAssemblyVersionNumberToFile(string number, string assemblyFilePath, string assemblyFileContent)
        {
            if (string.IsNullOrEmpty(assemblyFilePath)) return;
            if (string.IsNullOrEmpty(assemblyFileContent)) return;

            StringBuilder sb = new StringBuilder();

            string[] contents = assemblyFileContent.Split(new char[] { '[', ']' });
            foreach (string content in contents)
            {
                if (string.IsNullOrEmpty(content)) continue;

                if (content.StartsWith("assembly: AssemblyVersion") && !content.Contains("*"))
                {
                    sb.Append("[" + string.Format("assembly: AssemblyVersion(\"{0}\")", number) + "]");
                }
                else if (content.StartsWith("assembly: AssemblyFileVersion") && !content.Contains("*"))
                {
                    sb.Append("[" + string.Format("assembly: AssemblyFileVersion(\"{0}\")", number) + "]");
                }
                else if (content.StartsWith("\r\n") || content.StartsWith("using") || content.StartsWith("//"))
                {
                    sb.Append(content);
                }
                else
                {
                    sb.Append("[" + content + "]");
                }
            }
            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                // The file is overwritten completely and written as UTF-8.
                using (StreamWriter sw = new StreamWriter(assemblyFilePath, false, Encoding.UTF8))
                {
                    {
                        sw.Write(sb.ToString());
                        sw.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Unlike the other helpers, this one throws when the resolved file is missing, naming the
        /// project in the message. A read failure returns null instead.
        /// </summary>
        private string GetAssemblyFileContent()
        {
            string assemblyFilePath = GetAssemblyFilePath();
            if (string.IsNullOrEmpty(assemblyFilePath))
                return null;

            if (!File.Exists(assemblyFilePath))
            {
                throw new Exception(
                    string.Format("当前工程{0}缺少AssemblyInfo.cs，请添加后操作！",
                    Path.GetFileNameWithoutExtension(ProjectFile)));
            }

            try
            {
                using (FileStream fs = new FileStream(assemblyFilePath, FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves the source file from the loaded MSBuild project. With no Compile items, the
        /// compatibility file is created and the default path used; otherwise the first Compile
        /// item's include is taken as the path. A missing file is recreated from the template
        /// before the path is returned, and any exception gives null.
        /// </summary>
        private string GetAssemblyFilePath()
        {
            try
            {
                ICollection<Microsoft.Build.Evaluation.Project> projects = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(this.ProjectMgr.Url);
                if (projects == null || projects.Count == 0)
                    return null;

                Microsoft.Build.Evaluation.Project project = projects.First();
                if (project == null)
                    return null;

                string assemblyItemInclude = string.Empty;
                if (project.GetItems("Compile").Count == 0)
                {
                    CompatibleWithOlderVersion();
                    assemblyItemInclude = ASSEMBLYFILE_RELATIVE_PATH;
                }
                else
                {
                    assemblyItemInclude = project.GetItems("Compile").First().EvaluatedInclude;
                }


                if (string.IsNullOrEmpty(assemblyItemInclude)) return null;

                string assemblyFilePath = Path.Combine(this.ProjectMgr.ProjectFolder, assemblyItemInclude);
                if (!File.Exists(assemblyFilePath))
                {
                    CompatibleWithOlderVersion();
                }

                return assemblyFilePath;
            }
            catch
            {
                return null;
            }
        }

        #region 公共模板程序集引用、AssemblyInfo.cs

        /// <summary>
        /// Creates the target directory when needed and copies the template only when the target
        /// file does not exist, so an existing file is never overwritten. An empty source or target
        /// path does nothing.
        /// </summary>
        private void SynCompatibleFile(string sourceFilePath, string targetFilePath)
        {
            if (string.IsNullOrEmpty(sourceFilePath)) return;
            if (string.IsNullOrEmpty(targetFilePath)) return;

            string dir = Path.GetDirectoryName(targetFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            if (!File.Exists(targetFilePath))
            {
                File.Copy(sourceFilePath, targetFilePath);
            }
        }

        /// <summary>
        /// Replaces every $ModuleName$ token with the project file name without extension, for
        /// example Sales.Metadata for Sales.Metadata.mdproj, then truncates and rewrites the file.
        /// A file without the token is rewritten with the same content.
        /// </summary>
        private void ReplaceFileVariable(string file)
        {
            string content = null;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    content = sr.ReadToEnd();
                }
            }

            content = content.Replace("$ModuleName$", Path.GetFileNameWithoutExtension(Url));

            using (FileStream fs = new FileStream(file, FileMode.Truncate, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(content);
                }
            }
        }

        /// <summary>
        /// Adds the support file to the loaded MSBuild project unless an item with that evaluated
        /// include already exists. Compile items are added plainly. EmbeddedResource items are
        /// hidden from the tree, marked as Content, and given a LogicalName equal to the relative
        /// path, which becomes their manifest resource name. Any other item type throws.
        /// </summary>
        private void AddCompatibleItem(string relativePath, string itemType)
        {
            ICollection<Microsoft.Build.Evaluation.Project> projects = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(this.ProjectMgr.Url);
            if (projects == null || projects.Count == 0)
                return;

            Microsoft.Build.Evaluation.Project project = projects.First();
            if (project == null)
                return;

            if (project.GetItemsByEvaluatedInclude(relativePath).Count > 0)
                return;


            if (itemType == "Compile")
            {
                project.AddItem("Compile", relativePath);
            }
            else if (itemType == "EmbeddedResource")
            {
                IList<ProjectItem> item = project.AddItem("EmbeddedResource", relativePath);
                if (item != null && item.Count > 0)
                {
                    ProjectItem proItem = item.First();
                    proItem.SetMetadataValue("Visible", "False");
                    proItem.SetMetadataValue("SubType", "Content");
                    proItem.SetMetadataValue("LogicalName", relativePath);

                }
            }
            else
            {
                throw new Exception(string.Format("工程{0} 添加兼容文件项失败！", Path.GetFileNameWithoutExtension(Url)));
            }
        }

        /// <summary>
        /// 判断工程文件项是否有效
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        private bool IsFileExist(string relativePath)
        {
            // True only when the project has an item with this evaluated include and the file also
            // exists under the project folder. If either is missing it returns false, which makes
            // the compatibility methods rebuild the file and the item.
            ICollection<Microsoft.Build.Evaluation.Project> projects =
                ProjectCollection.GlobalProjectCollection.GetLoadedProjects(this.ProjectMgr.Url);
            if (projects == null || projects.Count == 0)
                return false;

            Microsoft.Build.Evaluation.Project project = projects.First();
            if (project == null)
                return false;

            bool findProFile = false;
            if (project.GetItemsByEvaluatedInclude(relativePath).Count > 0)
            {
                findProFile = true;
            }

            bool findActualFile = false;
            string actualFile = Path.Combine(this.ProjectFolder, relativePath);
            if (File.Exists(actualFile))
            {
                findActualFile = true;
            }

            if (findActualFile)
                return findProFile;
            else
                return false;
        }

        #endregion

        #endregion

        #region Members

        /// <summary>
        /// Reads the property on first use and caches it. An empty result is not cached, so the
        /// next read asks the project again.
        /// </summary>
        public string RootNamespace
        {
            get
            {
                if (string.IsNullOrEmpty(_rootNamespace))
                    _rootNamespace = GetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString(), true);
                return _rootNamespace;
            }

        }

        /// <summary>
        /// The base package cast to DesignerPackage; the cast gives null when the owner is of
        /// another type.
        /// </summary>
        internal DesignerPackage Package
        {
            get { return base.Package as DesignerPackage; }
        }

        #region Static Members
		/// <summary>
		/// The shared image strip is loaded once per process from the bitmap embedded in the
		/// designer assembly. Each instance appends it to its own image handler in
		/// InitializeImageList.
		/// </summary>
		static MetadataProjectNode()
		{
			ImageList = Utilities.GetImageList(typeof(DesignerPackage).Assembly.GetManifestResourceStream("VALRELIO.Studio.VSExtension.Designer.Resources.Images_24bit.bmp"));
		}

		internal static MetadataProjectNode Current { get; set; }

        /// <summary>
        /// Cache of folder and virtual folder nodes keyed by path with the trailing separator
        /// removed, for example Pkg\Sub. Creation, moves and deletion must keep it in step with the
        /// tree.
        /// </summary>
        private Dictionary<string, FolderNode> _folderNodes = new Dictionary<string, FolderNode>();

        /// <summary>
        /// Double-checked lazy creation. The unlocked check avoids taking the lock on every access,
        /// and the second check inside the lock keeps two threads from both running
        /// InitStudioContext.
        /// </summary>
        internal StudioContext StudioContext
        {
            get{
                if (_studioContext == null) {
                    lock (this) {
                        if (_studioContext == null) { InitStudioContext(); }
                    }
                }    
                return _studioContext;
            }
        }

        /// <summary>
        /// 获取或设置节点图标列表
        /// </summary>
        internal static ImageList ImageList { get; set; }

        /// <summary>
        /// 获取或设置节点图标在图标列表中的偏移值
        /// </summary>
        internal static int ImageOffset { get; set; }
        #endregion

        #region Public Members
        /// <summary>
        /// The image list is appended before anything else so that ImageOffset is valid for
        /// ImageIndex. The property-change subscription keeps the RootNamespace cache current.
        /// </summary>
        public MetadataProjectNode(DesignerPackage package)
        {
            this.package = package;
            InitializeImageList();
            this.CanProjectDeleteItems = true;
            this.SupportsProjectDesigner = true;

            this.OnProjectPropertyChanged += new EventHandler<ProjectPropertyChangedArgs>(MetadataProjectNode_OnProjectPropertyChanged);
        }

        /// <summary>
        /// Only RootNamespace changes refresh the cache; other properties are ignored.
        /// </summary>
        void MetadataProjectNode_OnProjectPropertyChanged(object sender, ProjectPropertyChangedArgs e)
        {
            if (e.PropertyName == GeneralPropertyPageTag.RootNamespace.ToString())
            {
                _rootNamespace = GetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString(), true);
            }
        }

        /// <summary>
        /// Created on first use and then reused. CreateServices hands this same instance to file
        /// nodes.
        /// </summary>
        protected internal VSProject VSProject
        {
            get
            {
                if (this.vsProject == null)
                {
                    this.vsProject = new OAVSProject(this);
                }
                return this.vsProject;
            }
        }

        /// <summary>
        /// Number of metadata files. CreateFileNode increments it, and removal of metadata files or
        /// relation nodes decrements it.
        /// </summary>
        public int MetadataFileCount { get; set; }

        public bool SavingProjectFileOnly { get; set; }

        public bool  IsNewCreate
        {
            get { return _isNewCreate; }
        }

        #endregion

        #region Overriden methods
        /// <summary>
        /// After the base load succeeds, the reference events are hooked and the engine checks
        /// every reference, which also forces StudioContext creation. Any exception, including one
        /// from the base load, sets canceled to 1 and shows the message instead of propagating.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "iid")]
        public override void Load(string fileName, string location, string name, uint flags, ref Guid iidProject, out int canceled)
        {
            try
            {
                base.Load(fileName, location, name, flags, ref iidProject, out canceled);
                this.VSProject.Events.ReferencesEvents.ReferenceAdded += OnReferenceAdded;
                this.VSProject.Events.ReferencesEvents.ReferenceRemoved += OnReferenceRemoved;
                this.StudioContext.Engine.RefManager.CheckAllReferences(false);
            }
            catch (Exception ex)
            {
                canceled = 1;
                UIUtils.ShowError("加载项目的时候发生异常，信息如下：\n" + ex.Message);
            }
        }



        /// <summary>
        /// The project file is saved first, then the XML support file is rewritten from the current
        /// reference list.
        /// </summary>
        void OnReferenceRemoved(VSLangProj.Reference reference)
        {
            HierarchyNodeExtension.SaveProjectFileOnly(this);

            SynAssemblyReferencesToXmlFile();
        }

        /// <summary>
        /// A project reference pulls in the references of that project, and an assembly reference
        /// pulls in the reference paths recorded in the assembly. Afterwards the project file is
        /// saved and the XML support file resynced.
        /// </summary>
        void OnReferenceAdded(VSLangProj.Reference reference)
        {
            if (reference.SourceProject != null && reference.SourceProject != null)
            {
                EnvDTE.Project refProject = reference.SourceProject;
                AddProjectRef(refProject);
            }
            else
            {
                AddAssemblyRef(reference);
            }

            HierarchyNodeExtension.SaveProjectFileOnly(this);

            SynAssemblyReferencesToXmlFile();
        }

        /// <summary>
        /// A clean build first deletes relation files whose entities or link properties no longer
        /// exist.
        /// </summary>
        public override void PrepareBuild(string config, bool cleanBuild)
        {
            if (cleanBuild)
            {
                ClearInvalidRelation();
            }
            base.PrepareBuild(config, cleanBuild);
        }

        /// <summary>
        /// 在工程属性更新的时候调用，主要处理“程序集版本号”属性发生变化时，更新AssemblyInfo.cs文件
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        public override void SetProjectProperty(string propertyName, string propertyValue)
        {
            // The base stores the value first, so SynAssemblyVersionToFile reads the new
            // AssemblyVersion when it rewrites the source file.
            base.SetProjectProperty(propertyName, propertyValue);

            if (propertyName.Equals(GeneralPropertyPageTag.AssemblyVersion.ToString()))
            { SynAssemblyVersionToFile(); }
        }

        /// <summary>
        /// When validation on compile is enabled, the validation command runs first and the build
        /// starts only if it left no errors. With errors, the advanced option ValidateSuck lets the
        /// user confirm building anyway. Otherwise, or on refusal, the message goes to the output
        /// pane and the callback reports Failed for the target.
        /// </summary>
        internal override void BuildAsync(uint vsopts, string config, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
        {
            if (Package.ValidationOptions.ValidateOnCompile)
            {
                this.ExecuteNodeCommand(PkgCmdIDList.cmdidValidateMetadata, true);
                if (StudioContext.MessageContainer.ErrorCount == 0)
                {
                    base.BuildAsync(vsopts, config, output, target, uiThreadCallback);
                }
                else
                {
                    string tipInfo = "元数据校验未通过，不允许编译";
                    if (Package.GeneralOptions.HasAdvanceCommand("ValidateSuck"))
                    {
                        if (UIUtils.ConfirmYesNo("元数据校验未通过，确定要编译吗？"))
                            base.BuildAsync(vsopts, config, output, target, uiThreadCallback);
                        else
                        {
                            output.OutputStringThreadSafe(tipInfo + "\n");
                            uiThreadCallback.Invoke(MSBuildResult.Failed, target);
                        }
                    }
                    else
                    {
                        UIUtils.ShowError(tipInfo);
                        output.OutputStringThreadSafe(tipInfo + "\n");
                        uiThreadCallback.Invoke(MSBuildResult.Failed, target);
                    }
                }
            }
            else
            {
                base.BuildAsync(vsopts, config, output, target, uiThreadCallback);
            }
        }

        /// <summary>
        /// Returning null gives the project node no editable label.
        /// </summary>
        public override string GetEditLabel()
        {
            return null;
        }

        /// <summary>
        /// 初始化属性的 Name 和 RootNameSpace
        /// </summary>
        protected override void InitializeProjectProperties()
        {
            // Fills AssemblyName and Name from the project file name when they are empty.
            // RootNamespace gets the same name with a trailing .Metadata removed in any letter
            // case; for example, Sales.Metadata gives Sales. RootNamespace is left alone while a
            // studio project is being created, and nothing happens when the file name is empty.
            string fileName = Path.GetFileNameWithoutExtension(this.FileName);
            if (string.IsNullOrEmpty(fileName))
                return;

            if (string.IsNullOrEmpty(GetProjectProperty(ProjectFileConstants.AssemblyName)))
            {
                SetProjectProperty(ProjectFileConstants.AssemblyName, fileName);
            }
            if (string.IsNullOrEmpty(GetProjectProperty(ProjectFileConstants.Name)))
            {
                SetProjectProperty(ProjectFileConstants.Name, fileName);
            }
            if (!ProjectSessionContext.Instance.IsIStudioProjectCreating)
            {
                string rootNamespace = fileName;
                if (rootNamespace.ToUpper().EndsWith(".METADATA"))
                {
                    rootNamespace = rootNamespace.Substring(0, rootNamespace.Length - ".METADATA".Length);
                }
                if (string.IsNullOrEmpty(GetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString())))
                {
                    SetProjectProperty(GeneralPropertyPageTag.RootNamespace.ToString(), rootNamespace);
                }
            }
        }

        /// <summary>
        /// Uses the Guid attribute on this class as the project type identity.
        /// </summary>
        public override Guid ProjectGuid
        {
            get
            {
                return typeof(MetadataProjectNode).GUID;
            }
        }

        public override string ProjectType
        {
            get
            {
                return MetadataProjectNode.ProjectTypeName;
            }
        }

        /// <summary>
        /// Points at the first image that InitializeImageList appended.
        /// </summary>
        public override int ImageIndex
        {
            get { return MetadataProjectNode.ImageOffset; }
        }

        /// <summary>
        /// Each call creates a new automation wrapper.
        /// </summary>
        public override object GetAutomationObject()
        {
            return new OAMetadataProject(this);
        }

        /// <summary>
        /// Creates nodes only for metadata files and .diagram files, matched case-insensitively;
        /// any other item returns null.
        /// </summary>
        public override FileNode CreateFileNode(ProjectElement item)
        {
            _log .Debug(string .Format ("Project [{0}] adding file [{1}]", this.Caption, item.Item.UnevaluatedInclude ));

            string path = item.GetFullPathForElement();
            // An item without LogicPath whose Include ends with a lowercased MetadataNodeType name
            // gets its Include copied into LogicPath. The full path is then read again, after the
            // metadata change.
            if (string.IsNullOrEmpty(item.GetMetadata("LogicPath")) && Enum.GetNames(typeof(MetadataNodeType)).Any(typeItem => item.GetMetadata("Include").EndsWith(typeItem.ToLower())))
            {
                item.SetMetadata("LogicPath", item.GetMetadata("Include"));
                path = item.GetFullPathForElement();
            }

            if (RootObjectTypeHelper.IsMetadataFile(path))
            {
                // Each node registers service creators for the automation project, its own project
                // item and VSProject. CreateServices answers the two project-level types.
                MetadataFileNode fileNode = new MetadataFileNode(this, item);
                fileNode.OleServiceProvider.AddService(typeof(EnvDTE.Project), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);
                fileNode.OleServiceProvider.AddService(typeof(EnvDTE.ProjectItem), fileNode.ServiceCreator, false);
                fileNode.OleServiceProvider.AddService(typeof(VSLangProj.VSProject), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);

                _log .Debug (string .Format ("Project [{0}] finish add file [{1}]", this.Caption, item.Item.UnevaluatedInclude));
                // Only metadata files count towards MetadataFileCount; diagrams do not.
                MetadataFileCount++;
                return fileNode;
            }
            else if (Path.GetExtension(path).Equals(".diagram", StringComparison.InvariantCultureIgnoreCase))
            {
                MetaDataDiagramNode nodeInfo = new MetaDataDiagramNode(this, item);
                nodeInfo.OleServiceProvider.AddService(typeof(EnvDTE.Project), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);
                nodeInfo.OleServiceProvider.AddService(typeof(EnvDTE.ProjectItem), nodeInfo.ServiceCreator, false);
                nodeInfo.OleServiceProvider.AddService(typeof(VSLangProj.VSProject), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);

                _log .Debug (string .Format ("Project [{0}] finish add file [{1}]", this.Caption, item.Item.UnevaluatedInclude));
                return nodeInfo;
            }

            return null;
        }

        /// <summary>
        /// Key files go to the base unchanged. Every other template has $ModuleName$ replaced: with
        /// the root namespace for ordinary files, and with the package namespace for .packages
        /// files. A null namespace becomes empty. Reset clears the replacement table after a
        /// successful untoken so it does not carry into the next template.
        /// </summary>
        public override void AddFileFromTemplate(string source, string target)
        {
            if (Package.CurrentEnv != StudioEnv.None)
            {
                _isNewCreate = true;
            }


            if (!File.Exists(source))
            {
                throw new FileNotFoundException(String.Format("Template file not found: {0}", source));
            }
            if (source.ToLower().EndsWith(".snk"))
            {
                base.AddFileFromTemplate(source, target);
                return;
            }

            string nameSpace = this.GetRootNamespace();
            if (source.ToLower().EndsWith(".packages"))
            {
                nameSpace = NodeCommands.MaintainPackagesInfoCmd.GetPackageNamespace(this);
            }
            if (nameSpace == null) { nameSpace = string.Empty; }
            FileTemplateProcessor.AddReplace("$ModuleName$", nameSpace);
            try
            {
                FileTemplateProcessor.UntokenFile(source, target);
                FileTemplateProcessor.Reset();
            }
            catch (Exception e)
            {
                // Untokenising errors are wrapped in FileLoadException naming the target file.
                throw new FileLoadException("Failed to add template file to project", target, e);
            }
        }

        public override int DeleteItem(uint delItemOp, uint itemId)
        {
            return DeleteItem(delItemOp, itemId, false);
        }

        /// <summary>
        /// A missing node is treated as already deleted. Before the base delete, engine and cache
        /// state tied to the node is cleared according to its type: metadata files leave the
        /// engine, project references drop the reference engine for the referenced project's
        /// directory, assembly references drop the assembly, and folders clear caches, package
        /// entries and contained files.
        /// </summary>
        internal int DeleteItem(uint delItemOp, uint itemId, bool silent)
        {
            HierarchyNode node = this.NodeFromItemId(itemId);
            if (node == null)
                return VSConstants.S_OK;

            if (node is MetadataFileNode)
            {
                MetadataFileNode fileNode = node as MetadataFileNode;
                RemoveFileNode(fileNode);
            }

            // The reference engine is keyed by the directory of the referenced project file.
            if (node is ProjectReferenceNode)
            {
                ProjectReferenceNode prn = node as ProjectReferenceNode;
                string tempPath = Path.GetDirectoryName(prn.Url);
                this.StudioContext.Engine.RemoveRefEngine(tempPath);
            }

            if (node is AssemblyReferenceNode)
            {
                AssemblyReferenceNode arn = node as AssemblyReferenceNode;
                // Assembly references are removed from the engine by their full path.
                string tempPath = arn.Url;
                this.StudioContext.Engine.RemoveAssembly(tempPath);
            }


            if (node is FolderNode)
            { RemoveFolderInfo(node); }

            // The base delete runs only after that cleanup, and the project is saved after every
            // delete.
            int result = base.DeleteItem(delItemOp, itemId);
            this.SaveProject();

            return result;
        }

        /// <summary>
        /// Deleting can trigger saves of related objects. Validation on save, generate-on-save and
        /// table sync on entity save are switched off for the duration and restored in finally,
        /// each only if it was on.
        /// </summary>
        void RemoveFileNode(MetadataFileNode fileNode)
        {
            bool generateOnSave = this.GetGenerateOnSave();
            bool synTableOnEntitySave = this.GetSynTableOnEntitySave();
            var valid = (DesignerPackage.Instance.ValidationOptions.ValidateOnSave);
            try
            {
                if (valid) DesignerPackage.Instance.ValidationOptions.ValidateOnSave = false;
                if (generateOnSave)
                {
                    this.SetGenerateOnSave(false);
                }
                if (synTableOnEntitySave)
                {
                    this.SetSynTableOnEntitySave(false);
                }
                SaveInflucenceMetadataOnDelete(fileNode);
            }
            finally
            {
                if (valid) DesignerPackage.Instance.ValidationOptions.ValidateOnSave = valid;
                if (generateOnSave)
                {
                    this.SetGenerateOnSave(generateOnSave);
                }
                if (synTableOnEntitySave)
                {
                    this.SetSynTableOnEntitySave(synTableOnEntitySave);
                }
            }
            // Deleting an entity also removes its relations. An engine error while looking up the
            // entity is treated as not found and skips this step.
            string fullName = fileNode.MetadataFullName;
            //删除实体的时候还要把相关的关系删除
            if (fileNode.MetadataType == RootObjectType.Entity)
            {
                IRootMetadataObject temp = null;
                try
                {
                    temp = StudioContext.Engine.TryGetObject(fullName);
                }
                catch(Exception)
                {
                    temp = null;
                }
                if (temp != null)
                {                
                    RemoveRelationShip(fileNode, temp as PersistentEntityInfo);
                }
            }
            // The object leaves the engine and its validation messages are cleared. StudioContext
            // was accessed just above, so the field is initialized by this point.
            StudioContext.Engine.RemoveObject(fullName);

            _studioContext.MessageContainer.Clear(fullName);

            MetadataFileCount--;
        }

        /// <summary>
        /// Saves metadata affected by the deletion. A node with an open editor saves through that
        /// editor and nothing else. Otherwise, objects that reference it with Entity, ViewModel or
        /// UI dirty state are looked up, and the first one with an open editor is saved. A failed
        /// or empty lookup ends the method without saving.
        /// </summary>
        void SaveInflucenceMetadataOnDelete(MetadataFileNode fileNode)
        {
            if (fileNode == null) { return; }

            //有元数据编辑器的元数据保存
            if (fileNode.Editor != null)
            {
                var value = fileNode.Editor.Save(null, 0, 0);
                return;
            }

            string fullName = fileNode.MetadataFullName;
            IRootMetadataObject metadata = null;

            try
            {
                metadata = StudioContext.Engine.TryGetObject(fullName);
                if (metadata == null) return;
            }
            catch (Exception)
            {
                return;
            }

            //没有打开元数据编辑器的元数据保存：
            var  influenceMetadatas = StudioContext.DirtyObjects.GetRefMetadata<IRootMetadataObject>(metadata, DirtyState.Entity | DirtyState.ViewModel | DirtyState.UI);//只有类行实体、视图模型、UI显示控件直接关联的对象
            foreach (var influenceMetadata in influenceMetadatas)
            {
                var node = this.FindNodeByFullName(influenceMetadata.FullName);
                if (node != null&&node.Editor !=null)
                {
                    node.Editor.Save(null, 0, 0);
                    break;
                }
            }
        }


        /// <summary>
        /// 初始化StudioContext
        /// 只运行一次
        /// </summary>
        private void InitStudioContext()
        {
            // Runs under the lock in the StudioContext getter. The engine is rooted at the project
            // folder and reads through a storage wrapper around this node.
            _studioContext = new StudioContext();

            string path = this.ProjectFolder;
            _studioContext.MetadataPath = path;

            _log.InfoFormat("Init engine start. path:{0}", path);
            _studioContext.Engine = VALRELIO.Studio.Metadata.Engine.MetadataDesigntimeEngineFactory.GetEngine(this.ProjectFolder,new MetadataProjectNodeStorage(this));
            _log.InfoFormat("Init engine finish. path:{0}",path);
        }

        /// <summary>
        /// ImageOffset is the handler's image count before appending; for example, 20 built-in
        /// images put the first project image at index 20. Because the offset is static, the most
        /// recently constructed project sets it for all instances.
        /// </summary>
        private void InitializeImageList()
        {
            //创建一个StudioProject浮标ImageList的偏移量
            MetadataProjectNode.ImageOffset = this.ImageHandler.ImageList.Images.Count;
            foreach (System.Drawing.Image img in ImageList.Images)
            {
                this.ImageHandler.AddImage(img);
            }
        }

        /// <summary>
        /// Supplies the project's own reference container and folder node types to MPF.
        /// </summary>
        protected override ReferenceContainerNode CreateReferenceContainerNode()
        {
            return new MetadataProjectRefContainerNode(this);
        }

        protected internal override FolderNode CreateFolderNode(string path, ProjectElement element)
        {
            return new MetadataFolderNode(this, path, element);
        }

        /// <summary>
        /// Walks the path one segment at a time, creating or reusing each level with
        /// VerifySubFolderExists. A rooted path must start with the project folder, compared
        /// case-insensitively, and is cut to the part after it; otherwise ArgumentException is
        /// thrown. For Pkg\Sub, the levels are Pkg\ under the project and Pkg\Sub\ under Pkg, and
        /// empty segments are skipped. Returns the deepest node, or the project itself when no
        /// segment remains.
        /// </summary>
        public override HierarchyNode CreateFolderNodes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (Path.IsPathRooted(path))
            {
                if (string.Compare(this.ProjectFolder, 0, path, 0, this.ProjectFolder.Length, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    throw new ArgumentException("The path is not relative", "path");
                }

                path = path.Substring(this.ProjectFolder.Length);
            }

            string[] parts = path.Split(Path.DirectorySeparatorChar, '\\');
            path = String.Empty;
            HierarchyNode curParent = this;
            for (int i = 0; i < parts.Length; ++i)
            {
                if (parts[i].Length == 0)
                    continue;

                path += parts[i] + "\\";

                curParent = VerifySubFolderExists(path, curParent);
            }

            return curParent;
        }

        /// <summary>
        /// 添加新的文件夹节点
        /// </summary>
        /// <returns></returns>
        protected override int AddNewFolder()
        {
            // Requires permission to edit the project file and throws the cancelled-prompt
            // exception without it. The generated name, Package1, Package2 and so on, goes through
            // SetPackageAlias, where the user may change it. Cancelling, an empty name, or an
            // existing directory next to the project file returns 1 without creating anything.
            if (!ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            try
            {
                // Generate a new name
                string newFolderName;
                ErrorHandler.ThrowOnFailure(ProjectMgr.GenerateUniqueItemName(this.ID, string.Empty, "Package", out newFolderName));

                if (!SetPackageAlias(ref newFolderName))
                {
                    return 1;
                }

                if (string.IsNullOrEmpty(newFolderName))
                    return 1;

                if (Directory.Exists(Path.Combine(Path.GetDirectoryName(Url), newFolderName)))
                {
                    UIUtils.ShowError("新建的文件夹已经存在.");
                    return 1;
                }

                // The folder node and its directory are created and the project file saved.
                // Outside automation, the folder is expanded and a Rename command is posted, so
                // the user edits the name in place after this method returns.
                HierarchyNode newFolder = ProjectMgr.CreateFolderNodes(Path.Combine(VirtualNodeName, newFolderName));
                if (newFolder is FolderNode)
                {
                    ((FolderNode)newFolder).CreateDirectory();
                    this.SaveProjectFileOnly();
                }

                if (!Utilities.IsInAutomationFunction(ProjectMgr.Site))
                {
                    IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, SolutionExplorer);
                    if (w != null)
                    {
                        ErrorHandler.ThrowOnFailure(w.ExpandItem(ProjectMgr, newFolder.ID, EXPANDFLAGS.EXPF_ExpandFolder));
                        IVsUIShell uiShell = ProjectMgr.Site.GetService(typeof(SVsUIShell)) as IVsUIShell;
                        if (uiShell == null)
                        {
                            return VSConstants.E_FAIL;
                        }
                        object dummy = null;
                        System.Guid gepguid = VsMenus.guidStandardCommandSet97;
                        ErrorHandler.ThrowOnFailure(uiShell.PostExecCommand(ref gepguid, (uint)VSConstants.VSStd97CmdID.Rename, 0, ref dummy));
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

        /// <summary>
        /// Cache hits return at once. A path registered in the MSBuild project as a VirtualFolder
        /// is routed to the virtual variant. Otherwise the base creates or finds the physical
        /// folder, and the result is cached under the trimmed key.
        /// </summary>
        protected override FolderNode VerifySubFolderExists(string path, HierarchyNode parent)
        {
            string pathKey = path.TrimEnd(Path.DirectorySeparatorChar);

            if (_folderNodes.ContainsKey(pathKey))
            {
                return _folderNodes[pathKey];
            }

            string nodeType = GetExistPathType(path);
            if (!string.IsNullOrEmpty(nodeType) && nodeType.Equals("VirtualFolder"))
            {
                return VerifyVirtualSubFolderExists(path, parent);
            }

            FolderNode folderNode = base.VerifySubFolderExists(path, parent);
            _folderNodes[pathKey] = folderNode;
            return folderNode;
        }

        /// <summary>
        /// 虚节点移动-同步文件夹路径缓存信息
        /// </summary>
        public void SynFolderPathCache(FolderNode folderNode)
        {
            // After a folder node moves, its cache entry is re-keyed to its current
            // VirtualNodeName with the trailing separator removed. Only entries of the same node
            // type are searched, and nothing changes when the key already matches. Any other
            // folder type throws.
            string oldKey = folderNode.VirtualNodeName;
            if (string.IsNullOrEmpty(oldKey))
                return;

            oldKey = oldKey.TrimEnd(Path.DirectorySeparatorChar);

            //获取产生变化的Key
            KeyValuePair<string, FolderNode>[] pairs = null;
            if (folderNode is MetadataFolderNode)
                pairs = _folderNodes.Where(item => item.Value is MetadataFolderNode).ToArray();
            else if (folderNode is MetadataVirtualFolderNode)
                pairs = _folderNodes.Where(item => item.Value is MetadataVirtualFolderNode).ToArray();
            else
                throw new Exception(string.Format("同步文件夹路径缓存错误：{0}", folderNode.GetNameSpace()));

            foreach (var pair in pairs)
            {
                if (pair.Value == folderNode)
                {
                    if (NativeMethods.IsSamePath(pair.Key, oldKey))
                        break;

                    _folderNodes.Remove(pair.Key);
                    _folderNodes.Add(oldKey, folderNode);
                    break;
                }
            }
        }
        /// <summary>
        /// The General and UI resource library pages are the configuration-independent property
        /// pages.
        /// </summary>
        protected override Guid[] GetConfigurationIndependentPropertyPages()
        {
            return new Guid[]{
				typeof(GeneralPropertyPage).GUID,
				typeof(UIResLibraryPage).GUID
			};
        }
        #endregion

        #region Query Status and Invoke Delegation;
        /// <summary>
        /// Node commands are resolved by the command center for the Project node type, and any
        /// failure there returns 1 instead of a status. Add New Item, New Folder and View Form are
        /// hidden on the project node; other standard commands fall through to the base.
        /// </summary>
        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == GuidList.guidNodeCmdSet)
            {
                try
                {
                    result = NodeCommands.NodeCommandCenter.QueryCommandStatus(cmd, MetadataNodeType.Project, pCmdText);
                }
                catch (Exception)
                {
                    return 1;
                }
                return VSConstants.S_OK;
            }

            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.AddNewItem:
                    case VSConstants.VSStd97CmdID.NewFolder:
                    case VSConstants.VSStd97CmdID.ViewForm:
                        result = QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                    default:
                        break;
                }
            }

            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>
        /// Build and Rebuild from the context menu save the packages object first.
        /// SavePackagesBeforeComplite throws if that object is missing, and the exception ends the
        /// command. Otherwise the base then runs the command.
        /// </summary>
        protected override int ExecCommandIndependentOfSelection(Guid cmdGroup, uint cmdId, uint cmdExecOpt, IntPtr vaIn, System.IntPtr vaOut, CommandOrigin commandOrigin, out bool handled)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmdId)
                {
                    case VSConstants.VSStd97CmdID.BuildCtx:
                    case VSConstants.VSStd97CmdID.RebuildCtx:
                        //编译前操作
                        SavePackagesBeforeComplite();

                        return base.ExecCommandIndependentOfSelection(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut, commandOrigin, out handled);
                    default:
                        break;
                }
            }
            return base.ExecCommandIndependentOfSelection(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut, commandOrigin, out handled);
        }

        /// <summary>
        /// Node commands run once per selected node while NodeCommandCenter.State marks the batch.
        /// With three nodes the states are Start, Executing and End; with two, Start and End; with
        /// one, ExecutingOnSingleNode. The finally block returns the state to Idle even when a
        /// command throws, and a batch that completes is reported as handled.
        /// </summary>
        protected override int ExecCommandThatDependsOnSelectedNodes(Guid cmdGroup, uint cmdId, uint cmdExecOpt, IntPtr vaIn, IntPtr vaOut, CommandOrigin commandOrigin, IList<HierarchyNode> selectedNodes, out bool handled)
        {

            if (selectedNodes.Count == 0)
            {
                return base.ExecCommandThatDependsOnSelectedNodes(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut, commandOrigin, selectedNodes, out handled);
            }

            if (cmdGroup == GuidList.guidNodeCmdSet)
            {
                try
                {
                    if (selectedNodes.Count > 1)
                    {
                        for (int i = 0; i < selectedNodes.Count; i++)
                        {
                            if (i == 0)
                            {
                                NodeCommandCenter.State = CommandCenterState.StartExecuteOnMultiNodes;
                            }
                            else if (i == selectedNodes.Count - 1)
                            {
                                NodeCommandCenter.State = CommandCenterState.EndExecuteOnMultiNodes;
                            }
                            else
                            {
                                NodeCommandCenter.State = CommandCenterState.ExecutingOnMultiNodes;
                            }
                            NodeCommandCenter.ExecCommand(cmdId, selectedNodes[i], null);
                        }
                    }
                    else
                    {
                        NodeCommandCenter.State = CommandCenterState.ExecutingOnSingleNode;
                        NodeCommandCenter.ExecCommand(cmdId, selectedNodes[0], null);
                    }
                }
                finally
                {
                    NodeCommandCenter.State = CommandCenterState.Idle;
                }

                handled = true;
                return VSConstants.S_OK;
            }

            return base.ExecCommandThatDependsOnSelectedNodes(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut, commandOrigin, selectedNodes, out handled);
        }


        #endregion

        #region methods need to override project new item add

        /// <summary>
        /// Before the base adds files, each existing source is copied to a temporary file whose
        /// metadata namespace is set to the target node's namespace. A file that cannot be
        /// rewritten is passed on unchanged. The finally block deletes every temporary copy,
        /// recognised as a path not in the original list, whether or not the add succeeded.
        /// </summary>
        public override int AddItem(uint itemIdLoc, VSADDITEMOPERATION op, string itemName, uint filesToOpen, string[] files, IntPtr dlgOwner, VSADDRESULT[] result)
        {
            List<string> tmpFiles = new List<string>();

            try
            {
                var node = NodeFromItemId(itemIdLoc);
                var nameSpace = node.GetNameSpace();
                for (int i = 0; i < files.Length; i++)
                {
                    if (File.Exists(files[i]))
                    {
                        string tmpNewNamespaceFile = CreateReNamespaceTmpFile(files[i], nameSpace);
                        if (string.IsNullOrEmpty(tmpNewNamespaceFile))
                        {
                            tmpFiles.Add(files[i]);
                        }
                        else
                        {
                            tmpFiles.Add(tmpNewNamespaceFile);
                        }

                    }
                    else
                    {
                        tmpFiles.Add(files[i]);
                    }
                }

                var result1 = base.AddItem(itemIdLoc, op, itemName, filesToOpen, tmpFiles.ToArray(), dlgOwner, result);

                return result1;
            }
            finally
            {
                foreach (var item in tmpFiles)
                {
                    if (File.Exists(item) && !files.Contains(item))
                    {
                        File.Delete(item);
                    }
                }
            }
        }

        /// <summary>
        /// Handles adding items so that virtual folders can receive them. The location is walked up
        /// until it reaches the project, a folder, a virtual folder, or a file when file nodes may
        /// have children. Linking is refused and wizards run directly. Cloned items are named after
        /// itemName, opened files after their source name, and both go into the base directory of
        /// the resolved node.
        /// </summary>
        public override int AddItemWithSpecific(uint itemIdLoc, VSADDITEMOPERATION op, string itemName, uint filesToOpen, string[] files, IntPtr dlgOwner, uint editorFlags, ref Guid editorType, string physicalView, ref Guid logicalView, VSADDRESULT[] result)
        {
            if (files == null || result == null || files.Length == 0 || result.Length == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // 查找可以容纳新项的父节点（工程、文件夹、虚节点）
            HierarchyNode node = this.NodeFromItemId(itemIdLoc);
            if (node == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            while (!(node is ProjectNode) && !(node is FolderNode) && !(node is MetadataVirtualFolderNode) && (!this.CanFileNodesHaveChilds || !(node is FileNode)))
            {
                node = node.Parent;
            }

            switch (op)
            {
                case VSADDITEMOPERATION.VSADDITEMOP_LINKTOFILE:
                    return VSConstants.E_NOTIMPL;
                case VSADDITEMOPERATION.VSADDITEMOP_RUNWIZARD:
                    result[0] = this.RunWizard(node, itemName, files[0], dlgOwner);
                    return VSConstants.S_OK;
                default:
                    break;
            }

            string[] actualFiles = new string[files.Length];
            VSQUERYADDFILEFLAGS[] flags = this.GetQueryAddFileFlags(files);

            // 计算文件要复制到的目录
            string baseDir = this.GetBaseDirectoryForAddingFiles(node);
            if (string.IsNullOrEmpty(baseDir))
            {
                return VSConstants.E_FAIL;
            }

            List<string> targetFiles = new List<string>();
            for (int i = 0; i < files.Length; i++)
            {
                string target = string.Empty;
                string source = files[i];
                switch (op)
                {
                    case VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE:
                        string clonefile = Path.GetFileName(itemName);
                        target = Path.Combine(baseDir, clonefile);
                        break;
                    case VSADDITEMOPERATION.VSADDITEMOP_OPENFILE:
                        string filename = Path.GetFileName(source);
                        target = Path.Combine(baseDir, filename);
                        break;
                }
                targetFiles.Add(target);
            }

            // The tracker may veto the whole batch before anything is copied, and editing the
            // project file must be allowed.
            if (!this.Tracker.CanAddItems(targetFiles.ToArray(), flags))
            {
                return VSConstants.E_FAIL;
            }

            if (!this.ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            int filesActuallyAdded = 0;
            for (int i = 0; i < targetFiles.Count; i++)
            {
                bool replace = false;
                string fullTargetPath = targetFiles[i];
                string source = files[i];
                result[0] = VSADDRESULT.ADDRESULT_Failure;

                // If a child already exists at the target and its source path is the same, that
                // file is skipped as cancelled. Otherwise the user decides on overwriting, and a
                // cancel or error ends the whole call.
                HierarchyNode existingChild = this.FindChild(fullTargetPath);
                if (existingChild != null)
                {
                    if (NativeMethods.IsSamePath(source, fullTargetPath))
                    {
                        result[0] = VSADDRESULT.ADDRESULT_Cancel;
                        continue;
                    }
                    int canOverWrite = this.CanOverwriteExistingItem(source, fullTargetPath);
                    if (canOverWrite == (int)OleConstants.OLECMDERR_E_CANCELED)
                    {
                        result[0] = VSADDRESULT.ADDRESULT_Cancel;
                        return canOverWrite;
                    }
                    else if (canOverWrite == VSConstants.S_OK)
                    {
                        replace = true;
                    }
                    else
                    {
                        return canOverWrite;
                    }
                }

                // When source and target differ, a file already on disk that is not being replaced
                // needs a yes from the user. Copying or untokenising runs while change
                // notifications for the target are ignored, and the finally block turns them back
                // on.
                if (!NativeMethods.IsSamePath(source, fullTargetPath))
                {
                    if (!replace && File.Exists(fullTargetPath))
                    {
                        string message = string.Format(CultureInfo.CurrentCulture, SR.GetString(SR.FileAlreadyExists, CultureInfo.CurrentUICulture), fullTargetPath);
                        string title = string.Empty;
                        OLEMSGICON icon = OLEMSGICON.OLEMSGICON_QUERY;
                        OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_YESNO;
                        OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;

                        int msgboxResult = VsShellUtilities.ShowMessageBox(this.Site, title, message, icon, buttons, defaultButton);
                        if (msgboxResult == NativeMethods.IDNO)
                        {
                            result[0] = VSADDRESULT.ADDRESULT_Cancel;
                            return (int)OleConstants.OLECMDERR_E_CANCELED;
                        }
                    }

                    IVsFileChangeEx fileChange = this.Site.GetService(typeof(SVsFileChangeEx)) as IVsFileChangeEx;
                    if (fileChange == null)
                    {
                        throw new InvalidOperationException();
                    }

                    try
                    {
                        ErrorHandler.ThrowOnFailure(fileChange.IgnoreFile(0, fullTargetPath, 1));
                        if (op == VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE)
                        {
                            this.AddFileFromTemplate(source, fullTargetPath);
                        }
                        else
                        {
                            PackageUtilities.CopyUrlToLocal(new Uri(source), fullTargetPath);
                        }
                    }
                    finally
                    {
                        ErrorHandler.ThrowOnFailure(fileChange.IgnoreFile(0, fullTargetPath, 0));
                    }
                }

                // A replaced item updates the existing node, and a new one gets a node under the
                // resolved parent. result holds the outcome of the last file processed.
                if (replace)
                {
                    this.OverwriteExistingItem(existingChild);
                }
                else
                {
                    this.AddNewFileNodeToHierarchy(node, fullTargetPath);
                }

                result[0] = VSADDRESULT.ADDRESULT_Success;
                // actualFiles is filled from index 0 in add order, so skipped files leave empty
                // slots only at the end.
                actualFiles[filesActuallyAdded++] = fullTargetPath;
            }

            // The parent is notified once after the loop, not once per file.
            if (filesActuallyAdded > 0)
            {
                node.OnItemsAppended(node);
            }

            // 所有文件添加完后再打开需要打开的文件
            bool openFile = (editorFlags & (uint)__VSSPECIFICEDITORFLAGS.VSSPECIFICEDITOR_DoOpen) != 0;
            // Opening requires the do-open flag and requires that actualFiles has no more slots
            // than filesToOpen. Empty editor types open with the default view, and each frame
            // obtained is shown.
            if (openFile && (actualFiles.Length <= filesToOpen))
            {
                for (int i = 0; i < filesToOpen; ++i)
                {
                    if (!string.IsNullOrEmpty(actualFiles[i]))
                    {
                        string file = actualFiles[i];
                        HierarchyNode child = this.FindChild(file);
                        if (child != null)
                        {
                            IVsWindowFrame windowFrame = null;
                            if (editorType == Guid.Empty)
                            {
                                Guid view = Guid.Empty;
                                ErrorHandler.ThrowOnFailure(this.OpenItem(child.ID, ref view, IntPtr.Zero, out windowFrame));
                            }
                            else
                            {
                                ErrorHandler.ThrowOnFailure(this.OpenItemWithSpecific(child.ID, editorFlags, ref editorType, physicalView, ref logicalView, IntPtr.Zero, out windowFrame));
                            }

                            if (windowFrame != null)
                            {
                                ErrorHandler.ThrowOnFailure(windowFrame.Show());
                            }
                        }
                    }
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Generates suggestedRoot, a number and ext, starting at 1; for example Package1, then
        /// Package2 when Package1 is taken. An empty root becomes NewFolder. A candidate is
        /// rejected when a child has that caption or, since folderMode is true, when a directory of
        /// that name exists beside the node; for a project node, the project file's directory is
        /// used. An empty virtual folder checks only the directory, and a childless node of any
        /// other kind accepts the first candidate.
        /// </summary>
        public override int GenerateUniqueItemName(uint itemIdLoc, string ext, string suggestedRoot, out string itemName)
        {
            string basePath = string.Empty;
            string value = string.Empty;

            itemName = string.Empty;

            int index = 1;
            bool found = false;

            //Find the node from the itemid
            HierarchyNode node = this.NodeFromItemId(itemIdLoc);
            if (!String.IsNullOrEmpty(ext))
            {
                value = ext.Trim();
            }

            if (!String.IsNullOrEmpty(suggestedRoot))
            {
                suggestedRoot = suggestedRoot.Trim();
            }

            if (suggestedRoot == null || suggestedRoot.Length == 0)
            {
                suggestedRoot = "NewFolder";
            }

            bool folderMode = true;
            while (!found)
            {
                basePath = suggestedRoot;
                if (index > 0)
                {
                    basePath = basePath + index.ToString(CultureInfo.CurrentCulture);
                }

                if (value.Length > 0)
                {
                    basePath = basePath + value;
                }
                index++;

                found = true;

                string url = node.Url;
                if (node is ProjectNode)
                {
                    url = Path.GetDirectoryName(node.Url);
                }
                string tmpNewName = Path.Combine(url, basePath);
                if (node is MetadataVirtualFolderNode && node.FirstChild == null)
                {
                    if (folderMode)
                    {
                        if (Directory.Exists(tmpNewName))
                        {
                            found = false;
                        }
                    }
                    else
                    {
                        if (File.Exists(tmpNewName))
                        {
                            found = false;
                        }
                    }
                }
                for (HierarchyNode n = node.FirstChild; n != null; n = n.NextSibling)
                {
                    if (basePath == n.Caption)
                    {
                        found = false;
                        break;
                    }
                    else if (folderMode)
                    {
                        if (Directory.Exists(tmpNewName))
                        {
                            found = false;
                            break;
                        }
                    }
                    else
                    {
                        if (File.Exists(tmpNewName))
                        {
                            found = false;
                            break;
                        }
                    }
                }
            }

            itemName = basePath;
            return VSConstants.S_OK;
        }
        /// <summary>
        /// Deserialises the metadata object from sourceFile, sets its Namespace, and writes it to a
        /// file of the same name in a folder under the local application data directory, creating
        /// that folder when needed. Any failure returns an empty string, which AddItem treats as a
        /// signal to use the original file.
        /// </summary>
        private string CreateReNamespaceTmpFile(string sourceFile, string newNameSpcae)
        {
            try
            {
                IRootMetadataObject metadateObject;
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                dir = Path.Combine(dir, "Braletor\\T6\\Studio");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string fileName = sourceFile.Substring(sourceFile.LastIndexOf(Path.DirectorySeparatorChar)).Trim(Path.DirectorySeparatorChar);
                string tmpFileName = Path.Combine(dir, fileName);
                using (FileStream fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                {
                    metadateObject = global::VALRELIO.Runtime.Metadata.Engine.Serialization.MetadataSerializer.Instance.DeserializeObject(fs) as IRootMetadataObject;
                    metadateObject.Namespace = newNameSpcae;
                }
                using (Stream stream = File.OpenWrite(tmpFileName))
                {
                    global::VALRELIO.Runtime.Metadata.Engine.Serialization.MetadataSerializer.Instance.SerializeObject(metadateObject, stream);
                }

                return tmpFileName;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 实施资源释放回调
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Clears validation messages and removes the project from the package's project list
            // before the base disposal.
            StudioContext.MessageContainer.Clear();

            this.Package.MetadataProjects.Remove(this);

            base.Dispose(disposing);
        }
        #endregion

        #region 编译前操作

        /// <summary>
        /// Looks up the packages object by its full name and saves it. A missing object throws with
        /// the project caption in the message.
        /// </summary>
        void SavePackagesBeforeComplite()
        {
            string fullName = NodeCommands.MaintainPackagesInfoCmd.GetPackageFullName(this);
            IRootMetadataObject metadataPackage = StudioContext.Engine.TryGetObject(fullName);
            if (metadataPackage == null) { throw new Exception(string.Format("当前工程：{0}Packages文件丢失，请检查！", this.Caption)); }
            StudioContext.Engine.SaveObject(metadataPackage);
        }
        #endregion

        #region
        /// <summary>
        /// Shows the package naming dialog seeded with the generated name. OK replaces
        /// newFolderName with the entered package name and returns true; any other result returns
        /// false. The form is disposed either way.
        /// </summary>
        bool SetPackageAlias(ref string newFolderName)
        {
            using (var frm = new PackagesMultilanguageDialog(PackageOperationType.Add))
            {
                frm.LoadParameters(newFolderName, this);
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    newFolderName = frm.PackageName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 移除包时候删除Packages的引用
        /// </summary>
        /// <param name="node"></param>
        void DeletePackageItemfromPackages(MetadataFolderNode node)
        {
            // Removes every package entry whose full name equals the folder's namespace, then
            // saves the packages object. The entries are copied to an array first so the
            // collection can be modified during the loop. Nothing happens when the object is
            // missing or is not an IPackagesInfo.
            string packageName = NodeCommands.MaintainPackagesInfoCmd.GetPackageFullName(this);
            IMetadataObject packageInfo = StudioContext.Engine.TryGetObject(packageName);
            if (packageInfo != null)
            {
                if (packageInfo is IPackagesInfo)
                {
                    IPackagesInfo package = packageInfo as IPackagesInfo;
                    IPackageItemInfo[] tempPackages = package.MultilangualFields.ToArray();
                    foreach (var item in tempPackages)
                    {
                        if (!string.IsNullOrEmpty(item.FullName) && item.FullName == node.GetNameSpace())
                        {
                            package.MultilangualFields.Remove(item);
                        }
                    }
                    StudioContext.Engine.SaveObject(package);
                }
            }
        }
        #endregion

        /// <summary>
        /// 删除实体，同时删除实体相关的关系文件
        /// </summary>
        void RemoveRelationShip(HierarchyNode node,PersistentEntityInfo persistentEntityInfo)
        {
            // For each link property that names a relation: the opposite-end property is removed,
            // the relation leaves the engine, and the relation's node, if found, is removed, the
            // file count decreased and the project saved. The properties are copied to an array
            // before iterating.
            Array.ForEach(persistentEntityInfo.Properties.ToArray(), property => {
                if (property is ILinkPropertyInfo && !string.IsNullOrEmpty((property as ILinkPropertyInfo).RelationName))
                {
                    var linkProperty = property as ILinkPropertyInfo;//找到对应的关系
                    
                    //双向关系时删除对端属性
                    RemoveDestinationLinkProperty(linkProperty);
                    var relationFullName = linkProperty.RelationName;
                    StudioContext .Engine .RemoveObject(relationFullName);//删除工程中该关系的引用
                    var relationModelNode = HierarchyNodeExtension.FindNodeByFullName(node.ProjectMgr, relationFullName);
                    if (relationModelNode != null)
                    {
                        relationModelNode.Remove(true);
                        this.MetadataFileCount--;
                        this.SaveProject();
                    }
                }
            });
        }
        /// <summary>
        /// 删除双向关系时时要同时删除另一端的属性
        /// 删除规则 通过删除的实体名查找另一方的实体名字
        /// 另一方中对应属性
        /// 删除对象并保存
        /// </summary>
        /// <param name="linkProperty"></param>
        void RemoveDestinationLinkProperty(ILinkPropertyInfo linkProperty)
        {
            // Only bidirectional relations between two different entities are touched. When the
            // deleted side is the source, or the source entity no longer resolves, the named
            // destination property is removed from the destination entity and that entity saved.
            // The mirrored check handles the destination side. Any exception is swallowed.
            VALRELIO.Runtime.Metadata.Model.Entity.IRelationInfo relation = null;
            try
            {
                relation = StudioContext.Engine.TryGetObject(linkProperty.RelationName) as VALRELIO.Runtime.Metadata.Model.Entity.IRelationInfo;
                if (relation != null && relation.IsBidirectional)
                {
                    bool isSelfRelation = relation.SourceEntityName == relation.DestinationEntityName;
                    if (isSelfRelation)
                    {
                        return;
                    }
                    if (relation.SourceEntity == null || relation.SourceProperty == linkProperty)
                    {
                        if (relation.DestinationEntity != null && !string.IsNullOrEmpty(linkProperty.Relation.DestinationPropertyName))
                        {
                            relation.DestinationEntity.Properties.Remove(linkProperty.Relation.DestinationPropertyName);
                            _studioContext.Engine.SaveObject(relation.DestinationEntity);
                        }
                    }
                    if (relation.DestinationEntity == null || relation.DestinationProperty == linkProperty)
                    {
                        if (relation.SourceEntity != null && !string.IsNullOrEmpty(linkProperty.Relation.SourceEntityName))
                        {
                            relation.SourceEntity.Properties.Remove(linkProperty.Relation.SourcePropertyName);
                            _studioContext.Engine.SaveObject(relation.SourceEntity);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Answers only the VSProject and automation project types; any other type yields null.
        /// </summary>
        private object CreateServices(Type serviceType)
        {
            object service = null;
            if (typeof(VSLangProj.VSProject) == serviceType)
            {
                service = this.VSProject;
            }
            else if (typeof(EnvDTE.Project) == serviceType)
            {
                service = this.GetAutomationObject();
            }

            return service;
        }


        /// <summary>
        /// 删除选中节点时，删除节点包含的子节点中关联的文件以及文件夹
        /// </summary>
        /// <param name="node"></param>
        void RemoveFolderInfo(HierarchyNode node)
        {
            // Clears the cache entry of the deleted folder and of each child folder EnumChildNode
            // visits, and removes each visited metadata file from the engine through
            // RemoveFileNode.
            if (node is FolderNode)
            {
                RemoveFolderCache((FolderNode)node);
            }

            HierarchyNodeExtension.EnumChildNode(node, child =>
            {
                if (child is FolderNode)
                {
                    RemoveFolderCache((FolderNode)child);
                }
                if (child is MetadataFileNode)
                {
                    RemoveFileNode((MetadataFileNode)child);
                }

            });
        }

        /// <summary>
        /// 删除文件夹或者虚节点的同时,将Package节点下对应的文件移除
        /// 并且将缓存的目录节点进行移除
        /// </summary>
        /// <param name="node">删除的节点</param>
        void RemoveFolderCache(FolderNode node)
        {
            // Package folders also lose their entry in the packages object. The cache key is the
            // logic path with the trailing separator trimmed, the same way VerifySubFolderExists
            // trims its keys.
            if (node is MetadataFolderNode)
            {
                DeletePackageItemfromPackages(node as MetadataFolderNode);
            }


            string key = node.GetLogicPath().TrimEnd(Path.DirectorySeparatorChar);
            if (_folderNodes.ContainsKey(key))
                _folderNodes.Remove(key);
        }

        /// <summary>
        /// 对项目下个元数据校验关联关系是否正确
        /// </summary>
        private void ClearInvalidRelation()
        {
            // Checks every relation metadata file and deletes its node in three cases: the
            // relation file is gone, neither end entity resolves, or neither entity still has the
            // link property the relation names. A relation that fails to load for any other reason
            // is left as it is.
            this.EnumChildNode(node =>
            {
                if (node is MetadataFileNode)
                {
                    MetadataFileNode metaDataFile = node as MetadataFileNode;
                    if (metaDataFile.MetadataType == VALRELIO.Runtime.Metadata.Model.RootObjectType.Relation)
                    {
                        IRelationInfo relationInfo = null;
                        try
                        {
                            relationInfo = _studioContext.Engine.GetObject<IRelationInfo>(metaDataFile.MetadataFullName);
                        }
                        catch (VALRELIO.Runtime.Metadata.Engine.VALRELIOMetadataException ex)
                        {
                            // Only a wrapped FileNotFoundException removes the node. Any other
                            // engine error leaves relationInfo null and the relation is skipped.
                            if (ex.InnerException != null) //遍历子节点的引用的时候有元数据已经删除了
                                if (ex.InnerException is System.IO.FileNotFoundException)
                                {
                                    // Deleting from storage with silent set to true removes
                                    // the item without prompting.
                                    DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, node.ID, true);
                                    return;
                                }
                        }

                        if (relationInfo == null)
                            return;
                        string sourceEntityName = relationInfo.SourceEntityName;
                        string destinationEntityName = relationInfo.DestinationEntityName;
                        IPersistentEntityInfo sourceEntity = _studioContext.Engine.TryGetObject<IPersistentEntityInfo>(sourceEntityName);
                        IPersistentEntityInfo destinationEntity = _studioContext.Engine.TryGetObject<IPersistentEntityInfo>(destinationEntityName);

                        if (sourceEntity == null && destinationEntity == null)
                        {
                            DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, node.ID, true);//删除节点
                            return;
                        }

                        // A side counts as missing when its entity is missing, its property name
                        // is empty, or the named property is not a link property.
                        ILinkPropertyInfo sourceLinkProperty = sourceEntity == null || string.IsNullOrEmpty(relationInfo.SourcePropertyName) ? null : sourceEntity[relationInfo.SourcePropertyName] as ILinkPropertyInfo;
                        ILinkPropertyInfo destLinkProperty = destinationEntity == null || string.IsNullOrEmpty(relationInfo.DestinationPropertyName) ? null : destinationEntity[relationInfo.DestinationPropertyName] as ILinkPropertyInfo;

                        if (sourceLinkProperty == null && destLinkProperty == null)
                        {
                            DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, node.ID, true);//删除节点
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 添加项目引用
        /// </summary>
        /// <param name="refProject">引用项目信息</param>
        private void AddProjectRef(EnvDTE.Project refProject)
        {
            // Adds each reference of the referenced project to this project. Metadata assemblies
            // become assembly references; others become project references to the loaded metadata
            // project with the same Url. If such a project is not loaded, the method returns and
            // the remaining references are not added. Null entries are skipped.
            IList<ReferenceNode> referenceNodes = refProject.GetReferenceNodes();
            if (referenceNodes != null && referenceNodes.Count > 0)
            {
                IReferenceContainer referenceContainer = GetReferenceContainer();

                foreach (ReferenceNode item in referenceNodes)
                {
                    if (item != null)
                    {
                        VSCOMPONENTSELECTORDATA data = new VSCOMPONENTSELECTORDATA();
                        if (item.Url.ToLower().EndsWith(".metadata.dll"))
                        {
                            data = GetAssemblyReferenceData(item.Url);
                        }
                        else
                        {
                            MetadataProjectNode mpn = GetMetadataProjectNodeByUrl(item.Url);
                            if (mpn == null) return;
                            data = GetProjectReferenceData(mpn);
                        }
                       
                        if (referenceContainer != null) { referenceContainer.AddReferenceFromSelectorData(data, null); }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the referenced assembly and adds every non-empty path recorded in it as an
        /// assembly reference. An empty reference path does nothing.
        /// </summary>
        private void AddAssemblyRef(VSLangProj.Reference reference)
        {
            if (string.IsNullOrEmpty(reference.Path))
                return;

            Assembly asm = Assembly.LoadFile(reference.Path);
            string[] referenceInfoPaths = asm.GetMetadataAssemblyInfoRefFullPaths();

            IReferenceContainer referenceContainer = GetReferenceContainer();
            foreach (var item in referenceInfoPaths)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    VSCOMPONENTSELECTORDATA data = GetAssemblyReferenceData(item);
                    referenceContainer.AddReferenceFromSelectorData(data, null);
                }
            }
        }

        /// <summary>
        /// 获取引用项目信息
        /// </summary>
        /// <param name="metadata">引用的项目节点</param>
        /// <returns></returns>
        private VSCOMPONENTSELECTORDATA GetProjectReferenceData(MetadataProjectNode metadata)
        {
            // For C:\p\Sales.Metadata.mdproj, bstrFile becomes C:\p\Sales.Metadata. The project
            // reference string becomes the project GUID, a bar, then
            // Sales.Metadata.mdproj\Sales.Metadata.mdproj.
            VSCOMPONENTSELECTORDATA data = new VSCOMPONENTSELECTORDATA();
            data.bstrFile = Path.Combine(Path.GetDirectoryName(metadata.Url), Path.GetFileNameWithoutExtension(metadata.Url));
            string tempPath = Path.Combine(Path.GetFileName(metadata.Url), Path.GetFileName(metadata.Url));
            data.bstrProjRef = string.Format("{0}|{1}", metadata.ProjectIDGuid.ToString(), tempPath);
            data.bstrTitle = metadata.Caption;
            data.dwSize = 56;
            data.type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project;
            return data;
        }

        /// <summary>
        /// 获取程序集引用信息
        /// </summary>
        /// <param name="assemblyFile">程序集文件</param>
        /// <returns></returns>
        private VSCOMPONENTSELECTORDATA GetAssemblyReferenceData(string assemblyFile)
        {
            // Assembly references are described as COM+ components titled by the file name without
            // extension, for example Sales.Metadata for Sales.Metadata.dll.
            return new VSCOMPONENTSELECTORDATA()
            {
                bstrFile = assemblyFile,
                bstrTitle = System.IO.Path.GetFileNameWithoutExtension(assemblyFile),
                dwSize = 56u,
                type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_ComPlus
            };
        }
        /// <summary>
        /// 根据Url获取对应的节点
        /// </summary>
        /// <param name="projectUrl">项目的Url</param>
        /// <returns></returns>
        private MetadataProjectNode GetMetadataProjectNodeByUrl(string projectUrl)
        {
            // Returns the first loaded metadata project whose Url matches exactly, letter case
            // included, or null.
            foreach (MetadataProjectNode item in this.Package.MetadataProjects)
            {
                if (item.Url == projectUrl)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region AddNewFolder
        /// <summary>
        /// Same walk as CreateFolderNodes, but each level goes through
        /// VerifyVirtualSubFolderExists.
        /// </summary>
        public HierarchyNode CreateVirtualFolderNodes(string logicPath)
        {
            if (string.IsNullOrEmpty(logicPath))
            {
                throw new ArgumentNullException("logicPath");
            }

            if (Path.IsPathRooted(logicPath))
            {
                if (string.Compare(this.ProjectFolder, 0, logicPath, 0, this.ProjectFolder.Length, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    throw new ArgumentException("The path is not relative", "path");
                }

                logicPath = logicPath.Substring(this.ProjectFolder.Length);
            }

            string[] parts = logicPath.Split(Path.DirectorySeparatorChar, '\\');
            logicPath = String.Empty;
            HierarchyNode curParent = this;
            for (int i = 0; i < parts.Length; ++i)
            {
                if (parts[i].Length == 0)
                    continue;

                logicPath += parts[i] + "\\";

                curParent = VerifyVirtualSubFolderExists(logicPath, curParent);
            }

            return curParent;
        }

        /// <summary>
        /// 添加新的虚节点
        /// </summary>
        /// <returns></returns>
        public override int AddNewVirtualFolder(string newVirtualName = null)
        {
            // Works like AddNewFolder but without the package dialog. An explicit name is used as
            // given; otherwise a unique name is generated from the virtual-node root. An existing
            // child of the project with that name returns 1. No directory is created here; only
            // the project file is saved.
            if (!ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(VSConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            try
            {
                // Generate a new name
                string basePath = newVirtualName;
                if (string.IsNullOrEmpty(basePath))
                {
                    ErrorHandler.ThrowOnFailure(ProjectMgr.GenerateUniqueItemName(this.ID, string.Empty, "虚节点", out basePath));
                }

                if (string.IsNullOrEmpty(basePath))
                    return 1;

                if (FindChild(basePath) != null)
                {
                    UIUtils.ShowError("新建的文件夹已经存在.");
                    return 1;
                }

                HierarchyNode newFolder = CreateVirtualFolderNodes(Path.Combine(VirtualNodeName, basePath));
                if (newFolder is MetadataVirtualFolderNode)
                {
                    this.SaveProjectFileOnly();
                }

                if (!Utilities.IsInAutomationFunction(ProjectMgr.Site))
                {
                    IVsUIHierarchyWindow w = UIHierarchyUtilities.GetUIHierarchyWindow(ProjectMgr.Site, SolutionExplorer);
                    if (w != null)
                    {
                        ErrorHandler.ThrowOnFailure(w.ExpandItem(ProjectMgr, newFolder.ID, EXPANDFLAGS.EXPF_ExpandFolder));
                        IVsUIShell uiShell = ProjectMgr.Site.GetService(typeof(SVsUIShell)) as IVsUIShell;
                        if (uiShell == null)
                        {
                            return VSConstants.E_FAIL;
                        }
                        object dummy = null;
                        System.Guid gepguid = VsMenus.guidStandardCommandSet97;
                        ErrorHandler.ThrowOnFailure(uiShell.PostExecCommand(ref gepguid, (uint)VSConstants.VSStd97CmdID.Rename, 0, ref dummy));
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

        /// <summary>
        /// 创建虚拟物理目录的时候，限制目录下是否存在物理目录，如果存在，就直接返回物理父节点
        /// </summary>
        /// <param name="path"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private FolderNode VerifyVirtualSubFolderExists(string path, HierarchyNode parent)
        {
            // Cached nodes return at once, and a path registered as a physical Folder goes to
            // VerifySubFolderExists. Otherwise a VirtualFolder item with the same LogicPath,
            // compared without case or trailing backslash, is reused. If none exists, a new item
            // is written, the node added, and its include swapped for a generated physical path.
            // The node, or null when parent was null, is cached under the trimmed key.
            string pathKey = path.TrimEnd(Path.DirectorySeparatorChar);

            if (_folderNodes.ContainsKey(pathKey))
            {
                return _folderNodes[pathKey];
            }

            string nodeType = GetExistPathType(path);
            if (!string.IsNullOrEmpty(nodeType) && nodeType.Equals("Folder"))
            {
                return VerifySubFolderExists(path, parent);
            }

            MetadataVirtualFolderNode folderNode = null;
            Url url = new Url(this.BaseURI, path);
            string absolutePath = url.AbsoluteUrl;
            if (null != path && null != parent)
            {
                ProjectElement item = null;
                //Try to retrieve an item for this folder if it exists in the msbuild file (explicitly included)
                foreach (ProjectItem candidate in this.BuildProject.GetItems("VirtualFolder"))
                {
                    string candidateLogicPath = candidate.GetMetadataValue("LogicPath").TrimEnd(new char[] { '\\' });
                    if (string.Compare(candidateLogicPath, path.TrimEnd(new char[] { '\\' }), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        //We found an item for the folder
                        item = new ProjectElement(this, candidate, false);
                        break;
                    }
                }

                if (item == (ProjectElement)null)
                {
                    //We did not find an element for this folder so create one
                    item = AddVirtualNodeToMsBuild(path);
                    //Create the folder node
                    folderNode = CreateVirtualFolderNode(path, item);
                    parent.AddChild(folderNode);
                    //自动创建物理目录名称
                    string newFolderName = folderNode.GetNewFolderPhysicalPath();
                    if (!string.IsNullOrEmpty(newFolderName))
                    {
                        folderNode.SwapIncludeAndLogicPath(newFolderName);
                    }
                }
                else
                {
                    //We found the element for the folder so just create the node
                    folderNode = CreateVirtualFolderNode(path, item);
                    parent.AddChild(folderNode);
                }
            }

            _folderNodes[pathKey] = folderNode;
            return (FolderNode)folderNode;
        }

        /// <summary>
        /// Adds a VirtualFolder item whose include is the folder path, made relative to the project
        /// base when it is rooted.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ToMs")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Ms")]
        protected virtual ProjectElement AddVirtualNodeToMsBuild(string folder)
        {
            ProjectElement item;
            string path = PackageUtilities.MakeRelativeIfRooted(folder, this.BaseURI);
            item = this.CreateMsBuildFileItem(path, "VirtualFolder");
            return item;
        }

        /// <summary>
        /// 创建虚节点
        /// </summary>
        /// <param name="path"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        protected internal MetadataVirtualFolderNode CreateVirtualFolderNode(string path, ProjectElement element)
        {
            return new MetadataVirtualFolderNode(this, path, element);
        }

        /// <summary>
        /// Returns the item type of the first project item whose LogicPath equals path exactly,
        /// letter case and trailing separator included, or an empty string. Callers compare the
        /// result with Folder and VirtualFolder.
        /// </summary>
        string GetExistPathType(string path)
        {
            foreach (ProjectItem item in this.BuildProject.Items)
            {
                if (item == null) { continue; }
                string tempPath = item.GetMetadataValue("LogicPath");
                if (tempPath == path)
                {
                    return item.ItemType;
                }
            }
            return "";
        }
        #endregion
        #region Create Module Nodes

        /// <summary>
        /// Builds every folder and virtual folder from the LogicPath map in key order, so a parent
        /// path such as A sorts before A\B and is created first. Any other item type throws.
        /// </summary>
        protected internal override void ProcessFolders()
        {
            Dictionary<string, string> dict = GetFolderDict();
            foreach (var item in dict.OrderBy(v => v.Key))
            {
                if (item.Value.Equals("Folder"))
                {
                    CreateFolderNodes(item.Key);
                }
                else if (item.Value.Equals("VirtualFolder"))
                {
                    CreateVirtualFolderNodes(item.Key);
                }
                else
                {
                    throw new Exception(string.Format("未处理的目录类型:[{0}]", item.Value));
                }
            }
        }

        /// <summary>
        /// Adds one node per distinct file item, comparing includes without regard to case.
        /// Filtered item types, non-file types and the AssemblyInfo source are left out of the
        /// tree. Items with DependentUpon are held back and attached after all independent files
        /// exist, when file nodes may have children.
        /// </summary>
        protected internal override void ProcessFiles()
        {
            List<string> dependentList = new List<string>();
            Dictionary<string, ProjectItem> dependentItemsMap = new Dictionary<string, ProjectItem>();

            Dictionary<string, ProjectItem> uniqueItemsMap = new Dictionary<string, ProjectItem>();

            foreach (ProjectItem item in this.BuildProject.Items)
            {
                if (FilterItemTypeToBeAddedToHierarchy(item.ItemType) || !IsItemTypeFileType(item.ItemType) || item.EvaluatedInclude.Equals(MetadataProjectNode.ASSEMBLYFILE_RELATIVE_PATH) || uniqueItemsMap.ContainsKey(item.EvaluatedInclude.ToUpperInvariant()))
                {
                    continue;
                }

                uniqueItemsMap.Add(item.EvaluatedInclude.ToUpperInvariant(), item);
                string assemblyRelative = item.GetMetadataValue(ProjectFileConstants.DependentUpon);

                if (!CanFileNodesHaveChilds || String.IsNullOrEmpty(assemblyRelative))
                {
                    this.AddIndependentFileNode(item);
                }
                else
                {
                    dependentList.Add(item.EvaluatedInclude);
                    dependentItemsMap.Add(item.EvaluatedInclude, item);
                }
            }

            if (CanFileNodesHaveChilds)
            {
                this.ProcessDependentFileNodes(dependentList, dependentItemsMap);
            }
        }

        /// <summary>
        /// Maps each Folder and VirtualFolder item's LogicPath to its item type. An item without
        /// LogicPath gets its include copied into that metadata, which upgrades older project
        /// files. Two items with the same LogicPath make Add throw.
        /// </summary>
        Dictionary<string, string> GetFolderDict()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            var items = BuildProject.GetItems("Folder").Concat(BuildProject.GetItems("VirtualFolder"));
            string filePath;
            foreach (var item in items)
            {
                //还原旧的虚节点类型
                filePath = "";
                filePath = item.GetMetadataValue("LogicPath");
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = item.EvaluatedInclude;
                    item.SetMetadataValue("LogicPath", filePath);
                }
                if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(item.ItemType))
                {
                    result.Add(filePath, item.ItemType);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Returns true only when AddNewFolder returned S_OK; cancellation and error codes give
        /// false.
        /// </summary>
        public bool InvokeAddNewFolder()
        {
            return AddNewFolder() == VSConstants.S_OK;
        }
    }
}
