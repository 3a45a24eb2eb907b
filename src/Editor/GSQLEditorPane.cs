#region 引用
using System;
using System.Windows.Forms;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.Common.Utils;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOLEServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
#endregion

namespace VALRELIO.Studio.VSExtension.Designer.Editor
{
    /// <summary>
    /// 代码编辑控件
    /// </summary>
     [ComVisible(true)]
    public class GSQLEditorPane : WindowPane, IVsPersistDocData, IPersistFileFormat, IOleComponent
    {
        #region Fields
        private string _fileName;
        private GSQLCtrl _editor;
        private bool _isSaving;

        #endregion

        public GSQLEditorPane(string fileName):base(null)
        {
            this._fileName = fileName;
        }

        protected override void Initialize()
        {
            // The control is created here, not in the constructor, so the Window property stays
            // null until the pane has been initialised.
            this._editor = new GSQLCtrl();
            this._editor.OpenSaveVisible = false;
            this._editor.FileName = this._fileName;
        }

        public override IWin32Window Window
        {
            get { return _editor; }
        }


        #region IOleComponent Members
        public int FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked)
        {
            return 0;
        }
        public int FDoIdle(uint grfidlef)
        {
            return 0;
        }
        public int FPreTranslateMessage(MSG[] pMsg)
        {
            return 0;
        }
        public int FQueryTerminate(int fPromptUser)
        {
            // Returning 1 never blocks shutdown of the message loop.
            return 1;
        }
        public int FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
        {
            return 0;
        }
        public IntPtr HwndGetWindow(uint dwWhich, uint dwReserved)
        {
            return IntPtr.Zero;
        }
        public void OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved)
        {
        }
        public void OnAppActivate(int fActive, uint dwOtherThreadID)
        {
        }
        public void OnEnterState(uint uStateID, int fEnter)
        {
        }
        public void OnLoseActivation()
        {
        }
        public void Terminate()
        {
        }
        #endregion

        public int Close()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// On conversion it is likely that ppClassID is still null.
        /// See CorFlags.ReplaceManaged
        /// </summary>
        /// <param name="pClassID">Out of editor class id (corflags</param>
        /// <returns></returns>
        public int GetGuidEditorType(out Guid pClassID)
        {
            return this.GetClassID(out pClassID);
        }
 
        /// <summary>
        /// called after load to determine why the file changed.
        /// </summary>
        /// <param name="pfDirty"></param>
        /// <returns></returns>
        public int IsDocDataDirty(out int pfDirty)
        {
            return this.IsDirty(out pfDirty);
        }
 
        /// <summary>
        /// Test if the doc data can be ReLoad
        /// </summary>
        /// <param name="pfReloadable">Out Pointer of editor flag, store in hiearachy.sln open command flag</param>
        /// <returns></returns>
        public int IsDocDataReloadable(out int pfReloadable)
        {
            // The document always reports itself as reloadable.
            pfReloadable = 1;
            return VSConstants.S_OK;
        }

        public int LoadDocData(string pszMkDocument)
        {
            return this.Load(pszMkDocument, 0, 0);
        }

        public int OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {

            return VSConstants.S_OK;
        }

        public int ReloadDocData(uint grfFlags)
        {
            // Reloading always uses the file name given at construction, since renames do not
            // update it.
            return this.Load(this._fileName, grfFlags, 0);
        }

        public int RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// This is the function called when the user or system attempts a save
        /// on the document. The flow here is important.
        /// step 1. Ask various entities (QueryEdit/QuerySave) if it is ok to save.
        /// step 2. If we are doing a silent save, or if the user wants to cancel,
        ///         we are done.
        /// step 3. Finally, save the file and return!
        /// 
        /// save notes:
        /// 
        /// VSSAVEFLAGS_SaveAs  : Always pop the save as dialog. We should use the existing directory for the dialog
        /// VSSAVEFLAGS_SaveCopyAs
        /// VSSAVEFLAGS_SaveIfDirtyAs
        /// 
        /// VSSAVEFLAGS_SilentSave : 
        /// We are supposed to save, but donâ€™t do any popups and donâ€™t check to see 
        /// if the doc or project is read-only. This is often used during shutdown, etc.
        /// So you should also not do QueryEdit/QuerySave if this is set. 
        /// The VSSAVEFLAGS_SilentSave flag means to suppress all UI and defaults to the previously saved file name. 
        /// This is called during automation (SolutionEvents::BeforeClosing) 
        /// in order to prevent the save dialog from popping up 
        /// while the environment is trying to close the solution.
        /// 
        /// VSSAVEFLAGS_NoSave:
        /// Don't actually save, but do notify the running document 
        /// table(IsItemDirty or vice verse). This is often used to note 
        /// that the solution is being saved, when we actually delegate that down 
        /// to solution save, or similar.
        /// </summary>
        /// <param name="dwSave">Save Notes as described above.</param>
        /// <param name="pbstrMkDocumentNew"></param>
        /// <param name="pfSaveCanceled"></param>
        /// <returns></returns>
        public int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            // make sure the out parameters are set
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 0;

            int hr = VSConstants.S_OK;
            // Only Save, SaveCopyAs, SaveAs and SilentSave are handled; any other flag throws.
            switch (dwSave)
            {
                // Save the file
                case VSSAVEFLAGS.VSSAVE_Save:
                case VSSAVEFLAGS.VSSAVE_SaveCopyAs:

                    // Ask to see if it is ok to save.
                    IVsQueryEditQuerySave2 queryEditQuerySave = (IVsQueryEditQuerySave2)GetService(typeof(SVsQueryEditQuerySave));

                    // Now call the QueryEditQuerySave method to find out if editing is allowed.
                    uint qef;
                    // Save and SaveCopyAs first ask the query-edit/query-save service, which may
                    // refuse or demand a Save As.
                    hr = queryEditQuerySave.QuerySaveFile(
                            _fileName,
                            0,     // flags
                            null,   // file attributes
                            out qef);

                    // If the call failed, return an error.
                    if (ErrorHandler.Failed(hr))
                        return hr;

                    switch ((tagVSQuerySaveResult)qef)
                    {
                        // Query returns - do not save, but continue
                        case tagVSQuerySaveResult.QSR_NoSave_Continue:
                            break;

                        // Query returns - the user canceled the save
                        case tagVSQuerySaveResult.QSR_NoSave_Cancel:
                            // ~0 sets every bit of the flag, which reports the save as cancelled
                            // to the shell.
                            pfSaveCanceled = ~0;
                            break;

                        // Query returns we can continue with the save
                        case tagVSQuerySaveResult.QSR_SaveOK:
                            //// call the shell to do the save for us
                            IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
                            // The shell performs the write and calls back into
                            // IPersistFileFormat.Save on this pane.
                            hr = uiShell.SaveDocDataToFile(dwSave, this, this._fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                            if (ErrorHandler.Failed(hr))
                                return hr;
                            break;

                        // In this case (which only occurs during a non-silent save),
                        // the SaveFile should always do a SaveAs.
                        case tagVSQuerySaveResult.QSR_ForceSaveAs:
                            // call the shell to do the save for us
                            IVsUIShell uiShellSaveAs = (IVsUIShell)GetService(typeof(SVsUIShell));
                            hr = uiShellSaveAs.SaveDocDataToFile(VSSAVEFLAGS.VSSAVE_SaveAs, this, this._fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                            if (ErrorHandler.Failed(hr))
                                return hr;
                            break;
                        default:
                            throw new NotSupportedException("Unsupported result from QEQS");

                    }
                    break;
                case VSSAVEFLAGS.VSSAVE_SaveAs:
                // SaveAs and SilentSave skip the query-save step and go straight to the shell.
                case VSSAVEFLAGS.VSSAVE_SilentSave:
                    // Do a SaveAs
                    IVsUIShell uiShellSaveAs2 = (IVsUIShell)GetService(typeof(SVsUIShell));
                    hr = uiShellSaveAs2.SaveDocDataToFile(dwSave, this, this._fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                    if (ErrorHandler.Failed(hr))
                        return hr;
                    break;
                default:
                    throw new ArgumentException("Unsupported Save flag");
            }

            return VSConstants.S_OK;
        }

        public int SetUntitledDocPath(string pszDocDataPath)
        {
            return this.InitNew(0);
        }
        
        #region IPersistFileFormat Members

        public int GetClassID(out Guid pClassID)
        {
            pClassID = Guid.Empty;
            return VSConstants.S_OK;
        }

        public int GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            pnFormatIndex = 0;
            ppszFilename = this._fileName;
            return VSConstants.S_OK;
        }

        public int GetFormatList(out string ppszFormatList)
        {
            const char formatDelimiter = '\n';
            // Format list entries are separated by newlines: a display name, then its filter, with
            // a double newline ending the list.
            string formats = String.Format(CultureInfo.InvariantCulture, "GSQL (*.gsql){0}*.gsql{0}{0}", formatDelimiter);
            ppszFormatList = formats;
            return VSConstants.S_OK;
        }

        public int InitNew(uint nFormatIndex)
        {
            // Only the single format at index 0 is supported.
            if (nFormatIndex != 0)
                return VSConstants.E_INVALIDARG;
            return VSConstants.S_OK;
        }

        public int IsDirty(out int pfIsDirty)
        {
            // Dirty state comes from the editor control, so the pane keeps no separate flag.
            if (this._editor.IsDirty)
            {
                pfIsDirty = 1;
            }
            else
            {
                pfIsDirty = 0;
            }
            return VSConstants.S_OK;
        }

        public int Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            // Nothing is read here; the control loads its own content from the file name set in
            // Initialize.
            return VSConstants.S_OK;
        }

        public int Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            // The guard stops a save that re-enters while one is already running from writing
            // again.
            if (this._isSaving)
            {
                return VSConstants.S_OK;
            }

            try
            {
                this._isSaving = true;
                if (pszFilename == null)
                {
                    this._editor.DoSave();
                }
                else
                {
                    this._editor.DoSaveAs(pszFilename, fRemember != 0);
                    if (fRemember != 0)
                    {
                        this._fileName = pszFilename;
                    }
                }
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                UIUtils.ShowError("保存时出现异常：" + ex.Message);
                // A failed save is shown to the user and reported as an error code; the flag is
                // cleared in either case.
                return VSConstants.E_FAIL;
            }
            finally
            {
                this._isSaving = false;
            }
            
        }

        public int SaveCompleted(string pszFilename)
        {
            return VSConstants.S_OK;
        }

        #endregion

    }
}
