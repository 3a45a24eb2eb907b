// Stands in for MPF (Managed Package Framework for Projects): the project's command routing, selection, drag/drop, cut/paste and build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

namespace Microsoft.VisualStudio.Project
{
    public abstract partial class ProjectNode : IVsHierarchyDropDataTarget, IVsHierarchyDropDataSource2
    {
        /// <summary>The build output pane of the output window.</summary>
        private static readonly Guid BuildOutputPane = new Guid("1BD8A850-02D1-11D1-BEE7-00A0C913D1F8");
        /// <summary>What Cut/Copy put aside for Paste: the host has no OLE clipboard for data objects.</summary>
        private static DataObject clipboardData;
        private static bool clipboardCut;

        private List<HierarchyNode> itemsDraggedOrCutOrCopied;
        private DropDataType dragSourceType = DropDataType.None;
        private string buildConfiguration = "Debug";

        protected internal IList<HierarchyNode> ItemsDraggedOrCutOrCopied
        {
            get { return this.itemsDraggedOrCutOrCopied; }
        }

        #region command routing
        /// <summary>Combines the selected nodes' answers for the (first) command into OLECMDF flags; the host asks one at a time.</summary>
        internal int QueryStatusSelection(Guid cmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText, IList<HierarchyNode> selectedNodes)
        {
            if (prgCmds == null || cCmds == 0)
            {
                return VSConstants.E_INVALIDARG;
            }
            if (selectedNodes.Count == 0)
            {
                selectedNodes = new List<HierarchyNode> { this };
            }
            bool supported = false;
            QueryStatusResult combined = QueryStatusResult.NOTSUPPORTED;
            foreach (HierarchyNode node in selectedNodes)
            {
                QueryStatusResult result = QueryStatusResult.NOTSUPPORTED;
                int hr = node.QueryStatusOnNodeInternal(cmdGroup, prgCmds[0].cmdID, pCmdText, ref result);
                if (hr != VSConstants.S_OK || result == QueryStatusResult.NOTSUPPORTED)
                {
                    continue;
                }
                combined = supported ? (combined & result) | (result & QueryStatusResult.INVISIBLE) : result;
                supported = true;
            }
            if (!supported)
            {
                return OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            prgCmds[0].cmdf = (uint)combined;
            return VSConstants.S_OK;
        }

        internal int InternalExecCommand(Guid cmdGroup, uint cmdId, uint cmdExecOpt, IntPtr vaIn, IntPtr vaOut, CommandOrigin commandOrigin, IList<HierarchyNode> selectedNodes)
        {
            bool handled;
            int hr = this.ExecCommandIndependentOfSelection(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut, commandOrigin, out handled);
            if (handled)
            {
                return hr;
            }
            return this.ExecCommandThatDependsOnSelectedNodes(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut, commandOrigin, selectedNodes, out handled);
        }

        /// <summary>Project-wide commands: build, rebuild and clean.</summary>
        protected virtual int ExecCommandIndependentOfSelection(Guid cmdGroup, uint cmdId, uint cmdExecOpt, IntPtr vaIn, IntPtr vaOut, CommandOrigin commandOrigin, out bool handled)
        {
            handled = false;
            if (cmdGroup != VsMenus.guidStandardCommandSet97)
            {
                return OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            string target;
            switch ((int)cmdId)
            {
                case VsCommands.BuildCtx:
                    target = "Build";
                    break;
                case VsCommands.RebuildCtx:
                    target = "Rebuild";
                    break;
                case VsCommands.CleanCtx:
                    target = "Clean";
                    break;
                default:
                    return OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            handled = true;
            string config = this.GetProjectProperty(ProjectFileConstants.Configuration);
            if (string.IsNullOrEmpty(config))
            {
                config = this.buildConfiguration;
            }
            IVsOutputWindowPane output = this.GetBuildOutputPane();
            this.PrepareBuild(config, target != "Build");
            this.BuildAsync(0, config, output, target, (result, buildTarget) =>
            {
                if (output != null)
                {
                    output.OutputStringThreadSafe(string.Format("========== {0} {1}: {2} ==========\n", this.Caption, buildTarget, result == MSBuildResult.Successful ? "成功" : "失败"));
                }
            });
            return VSConstants.S_OK;
        }

        /// <summary>Runs the command on each selected node; cut, copy and paste work on the selection as a whole.</summary>
        protected virtual int ExecCommandThatDependsOnSelectedNodes(Guid cmdGroup, uint cmdId, uint cmdExecOpt, IntPtr vaIn, IntPtr vaOut, CommandOrigin commandOrigin, IList<HierarchyNode> selectedNodes, out bool handled)
        {
            handled = false;
            if (selectedNodes == null || selectedNodes.Count == 0)
            {
                return OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((int)cmdId)
                {
                    case VsCommands.Cut:
                    case VsCommands.Copy:
                        handled = true;
                        return this.CutCopySelection(selectedNodes, (int)cmdId == VsCommands.Cut);
                    case VsCommands.Paste:
                        handled = true;
                        return this.PasteFromClipboard(selectedNodes[0]);
                }
            }
            int hr = OleConstants.OLECMDERR_E_NOTSUPPORTED;
            foreach (HierarchyNode node in selectedNodes.ToList())
            {
                hr = node.ExecCommandOnNodeInternal(cmdGroup, cmdId, cmdExecOpt, vaIn, vaOut);
                if (hr != OleConstants.OLECMDERR_E_NOTSUPPORTED)
                {
                    handled = true;
                }
                if (ErrorHandler.Failed(hr) && hr != OleConstants.OLECMDERR_E_NOTSUPPORTED)
                {
                    break;
                }
            }
            return hr;
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                switch ((int)cmd)
                {
                    case VsCommands.BuildCtx:
                    case VsCommands.RebuildCtx:
                    case VsCommands.CleanCtx:
                        result = QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                    case VsCommands.Paste:
                        result = QueryStatusResult.SUPPORTED | (clipboardData != null ? QueryStatusResult.ENABLED : QueryStatusResult.NOTSUPPORTED);
                        return VSConstants.S_OK;
                }
            }
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>The nodes of this project the host's selection holds.</summary>
        protected internal IList<HierarchyNode> GetSelectedNodes()
        {
            List<HierarchyNode> selected = new List<HierarchyNode>();
            IVsMonitorSelection monitor = this.GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
            if (monitor == null)
            {
                return selected;
            }
            IntPtr hierarchyPtr = IntPtr.Zero;
            IntPtr containerPtr = IntPtr.Zero;
            try
            {
                uint itemId;
                IVsMultiItemSelect multiSelect;
                ErrorHandler.ThrowOnFailure(monitor.GetCurrentSelection(out hierarchyPtr, out itemId, out multiSelect, out containerPtr));
                if (itemId == NativeMethods.VSITEMID_SELECTION && multiSelect != null)
                {
                    uint count;
                    int singleHierarchy;
                    ErrorHandler.ThrowOnFailure(multiSelect.GetSelectionInfo(out count, out singleHierarchy));
                    VSITEMSELECTION[] items = new VSITEMSELECTION[count];
                    ErrorHandler.ThrowOnFailure(multiSelect.GetSelectedItems(0, count, items));
                    foreach (VSITEMSELECTION item in items)
                    {
                        HierarchyNode node = (item.pHier == null || Utilities.IsSameComObject(item.pHier, this)) ? this.NodeFromItemId(item.itemid) : null;
                        if (node != null)
                        {
                            selected.Add(node);
                        }
                    }
                }
                else if (hierarchyPtr != IntPtr.Zero && Utilities.IsSameComObject(Marshal.GetObjectForIUnknown(hierarchyPtr), this))
                {
                    HierarchyNode node = this.NodeFromItemId(itemId);
                    if (node != null)
                    {
                        selected.Add(node);
                    }
                }
            }
            finally
            {
                if (hierarchyPtr != IntPtr.Zero)
                {
                    Marshal.Release(hierarchyPtr);
                }
                if (containerPtr != IntPtr.Zero)
                {
                    Marshal.Release(containerPtr);
                }
            }
            return selected;
        }
        #endregion

        #region build
        private IVsOutputWindowPane GetBuildOutputPane()
        {
            IVsOutputWindow outputWindow = this.GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
            if (outputWindow == null)
            {
                return null;
            }
            Guid paneGuid = BuildOutputPane;
            IVsOutputWindowPane pane;
            if (ErrorHandler.Failed(outputWindow.GetPane(ref paneGuid, out pane)) || pane == null)
            {
                outputWindow.CreatePane(ref paneGuid, "生成", 1, 1);
                outputWindow.GetPane(ref paneGuid, out pane);
            }
            return pane;
        }

        /// <summary>Gets the project ready to build: the configuration to use, the project file written out.</summary>
        public virtual void PrepareBuild(string config, bool cleanBuild)
        {
            this.buildConfiguration = config;
            if (this.IsProjectFileDirty)
            {
                this.Save(null, 1, 0);
            }
        }

        /// <summary>Builds a target of the project file through MSBuild; the result goes to the callback.</summary>
        internal virtual void BuildAsync(uint vsopts, string config, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
        {
            // Despite its name, this stub builds to completion on the calling thread and only then
            // invokes the callback. MPF's BuildAsync hands the build to the MSBuild build manager,
            // returns at once, and calls back on the UI thread when the build ends.
            MSBuildResult result = MSBuildResult.Failed;
            try
            {
                this.BuildProject.SetGlobalProperty(ProjectFileConstants.Configuration, config);
                ILogger[] loggers = output == null ? new ILogger[0] : new ILogger[] { new OutputPaneLogger(output) };
                result = this.BuildProject.Build(new string[] { target }, loggers) ? MSBuildResult.Successful : MSBuildResult.Failed;
            }
            catch (Exception e)
            {
                if (output != null)
                {
                    output.OutputStringThreadSafe(e.Message + "\n");
                }
            }
            if (uiThreadCallback != null)
            {
                uiThreadCallback(result, target);
            }
        }

        /// <summary>Writes MSBuild's errors, warnings and important messages to an output window pane.</summary>
        private sealed class OutputPaneLogger : ILogger
        {
            private readonly IVsOutputWindowPane pane;

            public OutputPaneLogger(IVsOutputWindowPane pane)
            {
                this.pane = pane;
                this.Verbosity = LoggerVerbosity.Normal;
            }

            public LoggerVerbosity Verbosity { get; set; }

            public string Parameters { get; set; }

            public void Initialize(IEventSource eventSource)
            {
                eventSource.ErrorRaised += (sender, e) => this.Write(string.Format("{0}({1},{2}): error {3}: {4}", e.File, e.LineNumber, e.ColumnNumber, e.Code, e.Message));
                eventSource.WarningRaised += (sender, e) => this.Write(string.Format("{0}({1},{2}): warning {3}: {4}", e.File, e.LineNumber, e.ColumnNumber, e.Code, e.Message));
                eventSource.MessageRaised += (sender, e) =>
                {
                    if (e.Importance == MessageImportance.High)
                    {
                        this.Write(e.Message);
                    }
                };
            }

            private void Write(string text)
            {
                this.pane.OutputStringThreadSafe(text + "\n");
            }

            public void Shutdown()
            {
            }
        }
        #endregion

        #region drag and drop, cut and paste
        /// <summary>The kind of data a data object holds: this host's project items, or shell files.</summary>
        protected internal static DropDataType QueryDropDataType(IDataObject pDataObject)
        {
            if (pDataObject == null)
            {
                return DropDataType.None;
            }
            if (pDataObject.QueryGetData(new FORMATETC[] { DragDropHelper.CreateFormatEtc(DragDropHelper.CF_VSSTGPROJECTITEMS) }) == VSConstants.S_OK)
            {
                return DropDataType.VsStg;
            }
            if (pDataObject.QueryGetData(new FORMATETC[] { DragDropHelper.CreateFormatEtc(DragDropHelper.CF_VSREFPROJECTITEMS) }) == VSConstants.S_OK)
            {
                return DropDataType.VsRef;
            }
            if (pDataObject.QueryGetData(new FORMATETC[] { DragDropHelper.CreateFormatEtc(NativeMethods.CF_HDROP) }) == VSConstants.S_OK)
            {
                return DropDataType.Shell;
            }
            return DropDataType.None;
        }

        /// <summary>Copy with CTRL, link with CTRL+SHIFT or ALT, move otherwise.</summary>
        protected internal static DROPEFFECT QueryDropEffect(DropDataType dropDataType, uint grfKeyState)
        {
            if (dropDataType == DropDataType.None)
            {
                return DROPEFFECT.DROPEFFECT_NONE;
            }
            bool control = (grfKeyState & NativeMethods.MK_CONTROL) != 0;
            bool shift = (grfKeyState & NativeMethods.MK_SHIFT) != 0;
            bool alt = (grfKeyState & NativeMethods.MK_ALT) != 0;
            if ((control && shift) || alt)
            {
                return DROPEFFECT.DROPEFFECT_LINK;
            }
            if (control || dropDataType == DropDataType.Shell)
            {
                return DROPEFFECT.DROPEFFECT_COPY;
            }
            return DROPEFFECT.DROPEFFECT_MOVE;
        }

        protected bool CanTargetNodeAcceptDrop(uint itemId)
        {
            HierarchyNode target = this.NodeFromItemId(itemId);
            return target != null && !(target is ReferenceContainerNode) && !(target is ReferenceNode);
        }

        public virtual int DragEnter(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            this.dragSourceType = QueryDropDataType(pDataObject);
            pdwEffect = (uint)QueryDropEffect(this.dragSourceType, grfKeyState);
            return VSConstants.S_OK;
        }

        public virtual int DragOver(uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            pdwEffect = this.CanTargetNodeAcceptDrop(itemid) ? (uint)QueryDropEffect(this.dragSourceType, grfKeyState) : (uint)DROPEFFECT.DROPEFFECT_NONE;
            return VSConstants.S_OK;
        }

        public virtual int DragLeave()
        {
            this.dragSourceType = DropDataType.None;
            return VSConstants.S_OK;
        }

        public virtual int Drop(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            HierarchyNode target = this.NodeFromItemId(itemid);
            if (pDataObject == null || target == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            DropDataType type = this.ProcessSelectionDataObject(pDataObject, target.GetDragTargetHandlerNode());
            pdwEffect = (uint)QueryDropEffect(type, grfKeyState);
            return VSConstants.S_OK;
        }

        /// <summary>Starts a drag of the selected nodes: the data object holding them, moving or copying.</summary>
        public virtual int GetDropInfo(out uint pdwOKEffects, out IDataObject ppDataObject, out IDropSource ppDropSource)
        {
            ppDropSource = null;
            ppDataObject = this.PackageSelectionDataObject(false);
            pdwOKEffects = ppDataObject == null ? (uint)DROPEFFECT.DROPEFFECT_NONE : (uint)(DROPEFFECT.DROPEFFECT_MOVE | DROPEFFECT.DROPEFFECT_COPY);
            return ppDataObject == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        /// <summary>After a drag from this project: a move removes the dragged nodes here.</summary>
        public virtual int OnDropNotify(int fDropped, uint dwEffects)
        {
            bool moved = fDropped != 0 && (dwEffects & (uint)DROPEFFECT.DROPEFFECT_MOVE) != 0;
            this.CleanupSelectionDataObject(fDropped != 0, false, moved);
            return VSConstants.S_OK;
        }

        public virtual int OnBeforeDropNotify(IDataObject pDataObject, uint dwEffect, out int pfCancelDrop)
        {
            // This stub always lets the drop go ahead without prompting. MPF checks here whether
            // any dragged item's document is open with unsaved changes and offers to save it
            // first.
            pfCancelDrop = 0;
            return VSConstants.S_OK;
        }

        protected internal void InstantiateItemsDraggedOrCutOrCopiedList()
        {
            this.itemsDraggedOrCutOrCopied = new List<HierarchyNode>();
        }

        /// <summary>Ends a drag or cut: a move deletes the source nodes that were not dropped onto themselves.</summary>
        protected internal void CleanupSelectionDataObject(bool dropped, bool cut, bool moved)
        {
            if (this.itemsDraggedOrCutOrCopied == null || this.itemsDraggedOrCutOrCopied.Count == 0)
            {
                return;
            }
            if (dropped && moved)
            {
                foreach (HierarchyNode node in this.itemsDraggedOrCutOrCopied.ToList())
                {
                    if (node.Parent != null && !File.Exists(node.GetMkDocument()))
                    {
                        node.Remove(false);
                    }
                    else if (node.Parent != null)
                    {
                        node.Remove(true);
                    }
                }
            }
            this.itemsDraggedOrCutOrCopied.Clear();
        }

        /// <summary>A data object holding the selected nodes' documents (CF_VSSTGPROJECTITEMS).</summary>
        internal virtual DataObject PackageSelectionDataObject(bool cutHighlightItems)
        {
            // cutHighlightItems is ignored in this stub, so a cut leaves the selected nodes
            // looking as they were. MPF uses the flag to grey the cut items in the hierarchy
            // window, and CleanupSelectionDataObject's cut argument to remove that highlight
            // again.
            this.CleanupSelectionDataObject(false, false, false);
            this.InstantiateItemsDraggedOrCutOrCopiedList();
            StringBuilder selection = new StringBuilder();
            foreach (HierarchyNode node in this.GetSelectedNodes())
            {
                StringBuilder entry = node.PrepareSelectedNodesForClipBoard();
                if (entry != null)
                {
                    selection.Append(entry);
                }
            }
            IntPtr data = this.PackageSelectionData(selection, false);
            if (data == IntPtr.Zero)
            {
                return null;
            }
            DataObject dataObject = new DataObject();
            dataObject.SetData(DragDropHelper.CreateFormatEtc(DragDropHelper.CF_VSSTGPROJECTITEMS), data);
            return dataObject;
        }

        /// <summary>An HGLOBAL holding a DROPFILES list of the given NUL-separated entries.</summary>
        protected internal IntPtr PackageSelectionData(StringBuilder sb, bool addEndFormatDelimiter)
        {
            if (sb == null || sb.Length == 0 || this.itemsDraggedOrCutOrCopied == null && !addEndFormatDelimiter)
            {
                return IntPtr.Zero;
            }
            if (addEndFormatDelimiter && sb[sb.Length - 1] != '\0')
            {
                sb.Append('\0');
            }
            sb.Append('\0');
            return DragDropHelper.CreateDropFiles(sb.ToString());
        }

        /// <summary>
        /// Adds the dropped documents to the target folder through AddItem; returns the kind of data that was dropped, or
        /// None when nothing was added (e.g. dropped onto the folder the files are in).
        /// </summary>
        protected internal DropDataType ProcessSelectionDataObject(IDataObject dataObject, HierarchyNode targetNode)
        {
            DropDataType type = QueryDropDataType(dataObject);
            if (type == DropDataType.None)
            {
                return type;
            }
            ushort format = type == DropDataType.VsStg ? DragDropHelper.CF_VSSTGPROJECTITEMS : type == DropDataType.VsRef ? DragDropHelper.CF_VSREFPROJECTITEMS : NativeMethods.CF_HDROP;
            string[] files = DragDropHelper.GetDroppedFiles(format, dataObject);
            HierarchyNode folder = targetNode.GetDragTargetHandlerNode();
            string[] toAdd = files.Where(f => File.Exists(f) && !NativeMethods.IsSamePath(Path.GetDirectoryName(f), this.GetBaseDirectoryForAddingFiles(folder))).ToArray();
            if (toAdd.Length == 0)
            {
                return DropDataType.None;
            }
            VSADDRESULT[] result = new VSADDRESULT[1];
            ErrorHandler.ThrowOnFailure(this.AddItem(folder.ID, VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, null, 0, toAdd, IntPtr.Zero, result));
            return result[0] == VSADDRESULT.ADDRESULT_Success ? type : DropDataType.None;
        }

        private int CutCopySelection(IList<HierarchyNode> selectedNodes, bool cut)
        {
            if (clipboardData != null)
            {
                clipboardData.FreeData();
            }
            clipboardData = this.PackageSelectionDataObject(cut);
            clipboardCut = cut;
            return clipboardData == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        /// <summary>Adds what Cut/Copy put aside to the target folder; a cut then removes the sources if they were added.</summary>
        private int PasteFromClipboard(HierarchyNode targetNode)
        {
            if (clipboardData == null)
            {
                return VSConstants.S_FALSE;
            }
            if (this.ProcessSelectionDataObject(clipboardData, targetNode) != DropDataType.None && clipboardCut)
            {
                this.CleanupSelectionDataObject(true, true, true);
                clipboardData.FreeData();
                clipboardData = null;
                clipboardCut = false;
            }
            return VSConstants.S_OK;
        }
        #endregion
    }
}
