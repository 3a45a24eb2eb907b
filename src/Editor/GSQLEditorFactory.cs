using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOLEServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VALRELIO.Studio.VSExtension.Designer.Editor
{
    /// <summary>
    /// GSQL编辑器的Editor工厂类
    /// </summary>
    [Guid("6474F68B-B832-4EC2-A171-D12B177D0CB0")]
    public class GSQLEditorFactory : IVsEditorFactory, IDisposable
    {
        #region Fields
        private Microsoft.VisualStudio.Shell.ServiceProvider vsServiceProvider;
        #endregion

        #region IVsEditorFactory Members

        /// <summary>
        /// Used for closing any resources opened in the Init method. It is called by the
        /// Environment (inside IVsUIShellOpenDocument::OpenStandardEditor and
        /// OpenSpecificEditor) when the editor is closed.
        /// </summary>
        /// <returns>S_OK if function succeeds, error code otherwise</returns>
        public int Close()
        {
            return VSConstants.S_OK;
        }


        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView, IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting, out IntPtr ppunkDocView, out IntPtr ppunkDocData, out string pbstrEditorCaption, out Guid pguidCmdUI, out int pgrfCDW)
        {
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = GuidList.guidGSQLEditorFactory;
            pbstrEditorCaption = null;
            pgrfCDW = 0;

            // This editor factory doesn't support opening a file without the specified name, e.g it does not support new file.
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // Create the Document (editor)
            GSQLEditorPane newEditor = new GSQLEditorPane(pszMkDocument);

            // Create new Editor and DocData.
            ppunkDocView = Marshal.GetIUnknownForObject(newEditor);
            // The pane serves as both the view and the document data, so the same object is handed
            // back twice.
            ppunkDocData = Marshal.GetIUnknownForObject(newEditor);

            // Set caption to empty the editor will set the caption itself lated.
            pbstrEditorCaption = "";

            return VSConstants.S_OK;
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;

            // Only the primary logical view is supported, and it maps to a null physical view.
            if (VSConstants.LOGVIEWID_Primary == rguidLogicalView)
                return VSConstants.S_OK; // Primary view uses NULL as pbstrPhysicalView.

            return VSConstants.E_NOTIMPL;
        }

        public int SetSite(IOLEServiceProvider psp)
        {
            this.vsServiceProvider = new ServiceProvider(psp);
            return VSConstants.S_OK;
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Cleanup used resources.
        /// </summary>
        public void Dispose()
        {
            // Disposal releases and clears the service provider under a lock on this instance.
            lock (this)
            {
                this.vsServiceProvider.Dispose();
                this.vsServiceProvider = null;
            }
        }
        #endregion
    }
}
