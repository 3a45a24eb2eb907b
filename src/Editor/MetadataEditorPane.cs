/*
 * Hosts the metadata editor control for the file node held in MetadataFileNode.Current, and acts
 * as both the shell's document view and its doc data. Initialize picks an editor control from the
 * root object type of the file name. It loads the engine's copy of the metadata object into that
 * control and listens to the object's change events, which mark the pane dirty. A save goes from
 * SaveDocData through the shell's SaveDocDataToFile into Save and then InnerSave. InnerSave writes
 * the editor into the model and saves it, then persists the other objects that the studio
 * context's DirtyObjects records against this object, and writes the project and metadata files
 * last. Closing with unsaved edits asks the engine to refresh the affected objects, and _isSaving
 * blocks nested saves.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Listener;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.UI;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.Editor.BizForm;
using VALRELIO.Studio.Editor.Utils;
using VALRELIO.Studio.Metadata.Model.Converter;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using log4net;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Application = System.Windows.Forms.Application;
using Constants = EnvDTE.Constants;
using Control = System.Windows.Forms.Control;
using MessageBox = System.Windows.Forms.MessageBox;

namespace VALRELIO.Studio.VSExtension.Designer.Editor
{
    /// <summary>
    /// 元数据编辑界面的Pane
    /// </summary>
    [ComVisible(true)]
    public sealed class MetadataEditorPane : WindowPane, IVsPersistDocData, IPersistFileFormat, IOleComponent, IVsWindowFrameNotify2
    {
        private static ILog _log = LogManager.GetLogger(typeof(MetadataEditorPane));
        #region Private Fields

        private string _projectFolder;
        private string _fileName;
        /// <summary>
        /// Cookie returned by FRegisterComponent. Zero means the pane is not registered, which is
        /// why Initialize registers only when it is zero, and OnClose revokes this cookie.
        /// </summary>
        private uint _componentId;
        private Control _editor;
        /// <summary>
        /// Set by the three change handlers and by the rules in SaveCurrentEditor. Cleared by Load,
        /// InitNew and a successful save, and reported to the shell as 1 or 0 through IsDirty and
        /// IsDocDataDirty.
        /// </summary>
        private bool _isDirty;
        private MetadataFileNode _fileNode;
        private MetadataProjectNode _projectNode;
        private string _metadataFullName;
        /// <summary>
        /// The engine's object for _metadataFullName. The editor control reads it and writes back
        /// into it, and this same instance is saved and used as the key for DirtyObjects lookups.
        /// </summary>
        private IRootMetadataObject _metadataObject;
        private StudioContext _studioContext;
        /// <summary>
        /// Guard that is true only while InnerSave runs, so a nested InnerSave call returns S_OK
        /// without doing anything.
        /// </summary>
        private bool _isSaving;

        #endregion Private Fields

        /// <summary>
        /// Only the document path is stored here. Every other field is filled in Initialize, which
        /// WindowPane runs once the pane is sited.
        /// </summary>
        public MetadataEditorPane(string fileName)
            : base(null)
        {
            this._fileName = fileName;
        }


        #region Virtual Methods

        protected override void Initialize()
        {
            base.Initialize();

            IOleComponentManager mgr = (IOleComponentManager)GetService(typeof(SOleComponentManager));

            // Registration happens at most once per pane. A non-zero cookie means the pane is
            // already registered with the component manager.
            if (this._componentId == 0 && mgr != null)
            {
                OLECRINFO[] crinfo = new OLECRINFO[1];
                crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO));
                // Asks for idle and periodic idle callbacks. The 100 ms interval below sets how
                // often periodic idle time is requested.
                crinfo[0].grfcrf = (uint)_OLECRF.olecrfNeedIdleTime |
                                               (uint)_OLECRF.olecrfNeedPeriodicIdleTime;
                crinfo[0].grfcadvf = (uint)_OLECADVF.olecadvfModal |
                                                    (uint)_OLECADVF.olecadvfRedrawOff |
                                                    (uint)_OLECADVF.olecadvfWarningsOff;
                crinfo[0].uIdleTimeInterval = 100;

                Microsoft.VisualStudio.ErrorHandler.Succeeded(mgr.FRegisterComponent(this, crinfo, out _componentId));
            }
            // The node comes from the static MetadataFileNode.Current, which the editor factory
            // also requires to be non-null. The project, studio context, full name and folder are
            // all read from that node.
            this._fileNode = MetadataFileNode.Current;
            this._projectNode = this._fileNode.ProjectMgr as MetadataProjectNode;
            this._studioContext = this._fileNode.GetStudioContext();
            this._metadataFullName = this._fileNode.MetadataFullName;
            this._projectFolder = this._fileNode.ProjectMgr.ProjectFolder;
            RootObjectType type = RootObjectTypeHelper.GetRootObjectType(this._fileName);
            _log.DebugFormat("create editor start: {0}", type.ToString());
            // A BizForm editor also gets its test-run request wired to the node's run command.
            this._editor = EditorUtils.GetEditor(type);
            if (type == RootObjectType.BizForm) {
                ObserveBizFormTestRun(_editor);
                
            }
            _log.DebugFormat("create editor finish: {0}", type.ToString());

            // Registering the pane on its node lets other panes reach it through node.Editor. They
            // use it to call SaveCurrentEditor, read _isDirty, or call SaveAndClose.
            this._fileNode.Editor = this;
            (_editor as IStudioModelEditor).Context = _studioContext;

            // The context is assigned before ModelToEditor, so the editor already has the engine
            // and context when it loads the object.
            _metadataObject = _studioContext.Engine.GetObject(this._metadataFullName);
            (_editor as IStudioModelEditor).ModelToEditor(_metadataObject);

            // Only objects that implement IValueChangeNotifier can mark the pane dirty through
            // events. For any other object, _isDirty changes only through the persistence methods.
            if (_metadataObject is IValueChangeNotifier) {
                IValueChangeNotifier notifier = _metadataObject as IValueChangeNotifier;
                notifier.MetadataPropertyChanged += new PropertyChangedHandler(this.PropertyChangedHandler);
                notifier.ListChanged += new ListChangedEventHandler(this.ListChangedEventHandler);
                notifier.MapChanged += new MapChangedEventHandler(this.MapChangedEventHandler);
            }
        }

        /// <summary>
        /// 观察BizForm TestRun的操作
        /// </summary>
        private void ObserveBizFormTestRun(Control control) {
            // The cast relies on Initialize calling this method only for RootObjectType.BizForm.
            var bizForm = control as BizFormEditor;
            bizForm.DelegateTestRun += delegate {
                _fileNode.ExecuteNodeCommand(PkgCmdIDList.cmdidRunBizForm, null);
            };
        }

        /// <summary>
        /// All three handlers only set _isDirty, so any property, list or map change on the root
        /// object makes the document count as unsaved.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedArgs args) {
            this._isDirty = true;
        }

        private void ListChangedEventHandler(object sender, ListChangedEventArgs e)
        {
            this._isDirty = true;
        }

        private void MapChangedEventHandler(object sender, MapChangedEventArgs e)
        {
            this._isDirty = true;
        }

        #endregion Virtual Methods

        #region Overriden Properties

        /// <summary>
        /// The shell hosts the editor control returned here as the pane's window.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return this._editor;
            }
        }

        internal Control EditCtrl {
            get {
                return _editor;
            }
        }

        #endregion Overriden Properties

        #region Private Methods

        /// <summary>
        /// The handlers are detached first, so refreshing objects below cannot set _isDirty again.
        /// Removal with new delegate instances works because delegates compare equal by target and
        /// method.
        /// </summary>
        protected override void OnClose()
        {
            if (_metadataObject is IValueChangeNotifier) {
                IValueChangeNotifier notifier = _metadataObject as IValueChangeNotifier;
                notifier.MetadataPropertyChanged -= new PropertyChangedHandler(this.PropertyChangedHandler);
                notifier.ListChanged -= new ListChangedEventHandler(this.ListChangedEventHandler);
                notifier.MapChanged -= new MapChangedEventHandler(this.MapChangedEventHandler);
            }

            // A dirty pane at this point is closing without a save. The engine is asked to refresh
            // this object and every related object recorded as Dirty, Added or Removed, and then
            // those records for this object are dropped.
            if (_isDirty)
            {
                // The related objects must be collected before Clear runs, because Clear removes
                // the records that GetRefMetadata reads.
                var influnceMetadata = _studioContext.DirtyObjects.GetRefMetadata<IRootMetadataObject>(_metadataObject, DirtyState.Dirty | DirtyState.Added | DirtyState.Removed);
                _studioContext.Engine.RefreshObject(this._metadataFullName);
                foreach (var obj in influnceMetadata)
                {
                    _studioContext.Engine.RefreshObject(obj.FullName);
                }
                _studioContext.DirtyObjects.Clear(_metadataObject);
            }

            IOleComponentManager compMgr = GetService(typeof(SOleComponentManager)) as IOleComponentManager;
            compMgr.FRevokeComponent(this._componentId);
            // Detaching from the node means later saves of related objects go through the engine
            // instead of calling this pane.
            _fileNode.Editor = null;
            this.Dispose(true);

            base.OnClose();
        }

        #endregion Private Methods

        #region IOleComponent Members

        /// <summary>
        /// The IOleComponent members below are stubs. FQueryTerminate returns TRUE, so the pane
        /// never blocks termination.
        /// </summary>
        public int FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked)
        {
            return VSConstants.S_OK;
        }

        public int FDoIdle(uint grfidlef)
        {
            return VSConstants.S_OK;
        }

        public int FPreTranslateMessage(MSG[] pMsg)
        {
            return VSConstants.S_OK;
        }

        public int FQueryTerminate(int fPromptUser)
        {
            return VSConstants.TRUE;
        }

        public int FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
        {
            return VSConstants.S_OK;
        }

        public IntPtr HwndGetWindow(uint dwWhich, uint dwReserved)
        {
            return IntPtr.Zero;
        }

        public void OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo,
                                            int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved)
        {
            return;
        }

        public void OnAppActivate(int fActive, uint dwOtherThreadID)
        {
            return;
        }

        public void OnEnterState(uint uStateID, int fEnter)
        {
            return;
        }

        public void OnLoseActivation()
        {
            return;
        }

        public void Terminate()
        {
            return;
        }

        #endregion IOleComponent Members

        #region IPersistFileFormat Members

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int GetGuidEditorType(out Guid pClassID)
        {
            return ((IPersistFileFormat)this).GetClassID(out pClassID);
        }

        public int IsDocDataDirty(out int pfDirty)
        {
            return ((IPersistFileFormat)this).IsDirty(out pfDirty);
        }

        /// <summary>
        /// The pane always reports that it can be reloaded. ReloadDocData and LoadDocData both go
        /// to Load, which only clears the dirty flag and does not reread the file.
        /// </summary>
        public int IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 1;
            return VSConstants.S_OK;
        }
        public int LoadDocData(string pszMkDocument)
        {
            return ((IPersistFileFormat)this).Load(pszMkDocument, 0, 0);
        }

        /// <summary>
        /// Registration and renaming are accepted without changing any state, so _fileName keeps
        /// the path given to the constructor.
        /// </summary>
        public int OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            return VSConstants.S_OK;
        }

        public int ReloadDocData(uint grfFlags)
        {
            return ((IPersistFileFormat)this).Load(_fileName, grfFlags, 0);
        }

        public int RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// A plain or silent save first asks the query-edit/query-save service for permission. On
        /// approval, the shell's SaveDocDataToFile calls back into IPersistFileFormat.Save on this
        /// pane. Save As and Save Copy As are refused with an exception.
        /// </summary>
        public int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 0;
            int hr = VSConstants.S_OK;

            switch (dwSave)
            {
                case VSSAVEFLAGS.VSSAVE_Save:
                case VSSAVEFLAGS.VSSAVE_SilentSave:
                    IVsQueryEditQuerySave2 queryEditQuerySave = (IVsQueryEditQuerySave2)GetService(typeof(SVsQueryEditQuerySave));
                    // Call QueryEditFile to get permission to save the file.
                    uint result;
                    hr = queryEditQuerySave.QuerySaveFile(_fileName,           // Name of the file to be tested.
                                                                 0,                       // No flags for saving.,
                                                                 null,                    // No VSQEQS_FILE_ATTRIBUTE_DATA structures.
                                                                 out result);             // Result of the testing request.
                    // When the permission query fails, its HRESULT is returned with
                    // pbstrMkDocumentNew still null and pfSaveCanceled still 0.
                    if (ErrorHandler.Failed(hr))
                    {
                        return hr;
                    }

                    // Process the result of QueryEditFile
                    switch ((tagVSQuerySaveResult)result)
                    {
                        // No save but continue: nothing is written, the save is not marked as
                        // canceled, and S_OK is returned.
                        case tagVSQuerySaveResult.QSR_NoSave_Continue:

                            break;
                        case tagVSQuerySaveResult.QSR_NoSave_Cancel:

                            // A non-zero pfSaveCanceled tells the caller that the save was
                            // canceled, even though S_OK is returned.
                            pfSaveCanceled = -1;
                            break;
                        case tagVSQuerySaveResult.QSR_SaveOK:
                            IVsUIShell shell = (IVsUIShell)GetService(typeof(SVsUIShell));
                            hr = shell.SaveDocDataToFile(dwSave,
                                                                this,
                                                                _fileName,
                                                                out pbstrMkDocumentNew,
                                                                out pfSaveCanceled);
                            if (ErrorHandler.Failed(hr))
                            {
                                return hr;
                            }
                            break;

                        case tagVSQuerySaveResult.QSR_ForceSaveAs:
                            IVsUIShell shell1 = (IVsUIShell)GetService(typeof(SVsUIShell));
                            // A forced Save As passes the SaveAs flag but still uses the current
                            // _fileName.
                            hr = shell1.SaveDocDataToFile(VSSAVEFLAGS.VSSAVE_SaveAs,
                                                                this,
                                                                _fileName,
                                                                out pbstrMkDocumentNew,
                                                                out pfSaveCanceled);
                            if (ErrorHandler.Failed(hr))
                            {
                                return hr;
                            }
                            break;

                        default:
                            // Cannot continue... QueryEditQuerySave returned an unsupported result.
                            throw new NotSupportedException("Unsupported result from QEQS");
                    }
                    break;
                case VSSAVEFLAGS.VSSAVE_SaveAs:
                case VSSAVEFLAGS.VSSAVE_SaveCopyAs:
                    // The message states that metadata objects cannot be saved under another name.
                    throw new Exception("元数据对象不允许另存为");
                default:
                    throw new ArgumentException("Unsupported Save flag");
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// An untitled path is ignored; InitNew(0) only clears the dirty flag.
        /// </summary>
        public int SetUntitledDocPath(string pszDocDataPath)
        {
            return ((IPersistFileFormat)this).InitNew(0);
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = Guid.Empty;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Always reports the constructor's path and format index 0, the only index InitNew
        /// accepts.
        /// </summary>
        public int GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            pnFormatIndex = 0;
            ppszFilename = _fileName;
            return VSConstants.S_OK;
        }

        public int GetFormatList(out string ppszFormatList)
        {
            char nullChar = '\n';

            //Fill in your extension for files that you want to save
            string format = String.Format(CultureInfo.InvariantCulture, "Metadata (*{0}){1}*{0}{1}{1}", ".xml", nullChar);

            ppszFormatList = format;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Any index other than 0 is rejected with E_INVALIDARG and the dirty flag is left as it
        /// was.
        /// </summary>
        public int InitNew(uint nFormatIndex)
        {
            if (nFormatIndex != 0)
            {
                return VSConstants.E_INVALIDARG;
            }
            this._isDirty = false;
            return VSConstants.S_OK;
        }

        public int IsDirty(out int pfIsDirty)
        {
            if (_isDirty)
            {
                pfIsDirty = 1;
            }
            else
            {
                pfIsDirty = 0;
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// The file name, mode and read-only flag are ignored. Content comes from the engine in
        /// Initialize, so loading only resets the dirty flag.
        /// </summary>
        public int Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            this._isDirty = false;

            return VSConstants.S_OK;
        }

        public int Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            // While the project node is saving its project file only, the metadata is not written
            // and S_OK is returned.
            if (_projectNode.SavingProjectFileOnly) {
                return VSConstants.S_OK;
            }
            return InnerSave();
        }

        /// <summary>
        /// The order is: this editor, then the related objects, then the project file if the
        /// project is dirty, then the metadata file if this pane is dirty again.
        /// </summary>
        private int InnerSave() {
            if (this._isSaving) {
                return VSConstants.S_OK;
            }
            // On failure the previous dirty state is restored so the document still shows as
            // unsaved. The error is shown and an error code is returned instead of throwing.
            bool oldDirty = this._isDirty;
            try {
                this._isSaving = true;
                // S_FALSE means the user refused to save and close open derived pages. Nothing has
                // been written in that case, and _isDirty keeps its value.
                if (!SaveCurrentEditor()) {
                    return VSConstants.S_FALSE;
                }
                SaveInflunceEditor();
                int projectIsDirty;
                _projectNode.IsDirty(out projectIsDirty);
                if (projectIsDirty == 1) {
                    _projectNode.SaveProjectFileOnly();
                }
                // SaveCurrentEditor has already cleared _isDirty, so this runs only if a change
                // event fired during the later steps. For example, saving a related entity that
                // changed this object sets _isDirty back to true, and the file is then written
                // here.
                if (this._isDirty) {
                    _fileNode.SaveMetadata();
                    this._isDirty = false;
                }
                return VSConstants.S_OK;
            }
            catch (Exception ex) {
                this._isDirty = oldDirty;
                UIUtils.ShowError("保存时出现异常：" + ex.Message);
                return VSConstants.E_FAIL;
            }
            finally {
                this._isSaving = false;
            }
        }

        /// <summary>
        /// Also called on other panes, from SaveInflunceEditor and from the table sync, to push
        /// their editor contents into the engine.
        /// </summary>
        private bool SaveCurrentEditor() {
            // For a page, saving stops here if the user declines to save and close open derived
            // pages; nothing is written in that case and false is returned.
            if (_fileNode.MetadataType == RootObjectType.PageInfo && !RefreshDerivedPages()){
                return false;
            }
            // Commits any edit still in progress in the control, so EditorToModel copies its value
            // into the model.
            UIUtils.EndCurrentEdit(_editor);
            (_editor as IStudioModelEditor).EditorToModel();

            _studioContext.Engine.SaveObject(_metadataObject);
            // The engine save comes before the table sync, so the converter reads the saved
            // entity.
            SynTableOnEntitySave(_metadataObject);

            try {
                Validate(_fileNode);
                // _isDirty is still the value from before the save at this point, so code is
                // generated only for a pane that had changes.
                if (_isDirty && _fileNode.GetGenerateOnSave())
                {
                    _fileNode.ExecuteNodeCommand(PkgCmdIDList.cmdidGenerateCode, null);
                }
            }
            finally
            {
                // The flag is cleared even if validation or code generation throws. InnerSave's
                // catch then puts back the previous value.
                this._isDirty = false;
            }
            return true;
        }

        /// <summary>
        /// Only persistent entities are synced, and only when the node's sync-on-save option is
        /// set.
        /// </summary>
        private void SynTableOnEntitySave(IRootMetadataObject rootMetadata) {
            if (!(rootMetadata is IPersistentEntityInfo)){
                return;
            }
            bool syn = _fileNode.GetSynTableOnEntitySave();
            if (!syn) {
                return;
            }
            var persistentEntity = (IPersistentEntityInfo)rootMetadata;
            // && binds tighter than ||, so the sync is skipped for an abstract entity that neither
            // uses its parent's table nor lends its table to subclasses, or for any entity without
            // a table name. An abstract entity with UseParentTable true is still synced.
            if (persistentEntity.IsAbstracted && !persistentEntity.UseParentTable && !persistentEntity.AllowSubUseMyTable
                || String.IsNullOrEmpty(persistentEntity.TableName)) {
                return;
            }
            var entityNode = _projectNode.FindNodeByFullName(persistentEntity.FullName);
            if (entityNode == null) {
                return;
            }
            string tableName = persistentEntity.TableName;
            // When the target table is open in an editor, that editor's state is first written to
            // the engine, before the converter produces the table again.
            if (!String.IsNullOrEmpty(tableName)) {
                var tableNode = _projectNode.FindNodeByFullName(tableName);
                if (tableNode != null && tableNode.Editor != null) {
                    tableNode.Editor.SaveCurrentEditor();
                }
            }
            var converter = ModelConverterFactory.GetConverter(RootObjectType.Entity, RootObjectType.PersistentTable);
            try {
                var tables = converter.Convert(_studioContext.Engine, new IRootMetadataObject[] { persistentEntity }, null);
                var parentNode = entityNode.Parent;
                var entityNamespace = persistentEntity.Namespace;
                // A table that already has a node is closed, saved and refreshed in the engine. A
                // new table is added under the entity's parent when it shares the entity's
                // namespace; otherwise AddMetadataObject is given a null parent.
                foreach (var table in tables) {
                    var fileNode = _projectNode.FindNodeByFullName(table.FullName);
                    if (fileNode != null) {
                        fileNode.Close();
                        _studioContext.Engine.SaveObject(table);
                        _studioContext.Engine.RefreshObject(table.FullName);
                    }
                    else if (table.Namespace == entityNamespace) {
                        _projectNode.AddMetadataObject(table, parentNode);
                    }
                    else {
                        _projectNode.AddMetadataObject(table, null);
                    }
                }
                // The entity node is saved only after all of its tables have been handled.
                entityNode.SaveMetadata();
            }
            catch (Exception ex) {
                // Sync errors are shown and not rethrown, so the entity's own save still counts as
                // successful.
                UIUtils.ShowError(String.Format("实体 [{0}] 同步表模型出错，信息如下:\n{1}", persistentEntity.FullName, ex.Message));
            }

        }

        /// <summary>
        /// Searches every metadata project in the solution for PageInfo objects whose
        /// ParentPageName equals this page's full name. Returns true when there are none. When some
        /// are open, the user must agree to save and close them, or false is returned.
        /// </summary>
        private bool RefreshDerivedPages() {
            var projects = SolutionExtension.GetMetdataProjects(DesignerPackage.Instance.DTE2.Solution);
            var derivedPageNodes = new List<MetadataFileNode>();
            var editors = new List<MetadataEditorPane>();
            foreach (var project in projects) {
                project.EnumChildNode(node => {
                    if (node is MetadataFileNode) {
                        var fileNode = node as MetadataFileNode;
                        if (fileNode.MetadataType == RootObjectType.PageInfo) {
                            // Pages not in the engine cache are skipped. The return leaves only
                            // this lambda call, not the whole scan.
                            if (!project.StudioContext.Engine.HasObjectInCache(fileNode.MetadataFullName)) {
                                return;
                            }
                            IPageInfo obj = project.StudioContext.Engine.GetObject<IPageInfo>(fileNode.MetadataFullName);
                            if (obj.ParentPageName == this._fileNode.MetadataFullName) {
                                derivedPageNodes.Add(fileNode);
                                if (fileNode.Editor != null) {
                                    editors.Add(fileNode.Editor);
                                }
                            }
                        }
                    }
                });
            }
            if (derivedPageNodes.Count == 0) {
                return true;
            }
            if (editors.Count > 0) {
                const string prompt = "您正在保存一个页面，发现有此页面的派生页面正在编辑，如下所示:\n{0}点击确定自动保存并关闭这些编辑器，点击取消放弃此次保存操作";
                var pageNames = "";
                foreach (var editor in editors) {
                    // Captions are joined with a newline and placed into the prompt's {0} slot.
                    pageNames += editor._fileNode.Caption+"\n";
                }
                if (!UIUtils.ConfirmOKCancel(string.Format(prompt, pageNames))){
                    return false;
                }
                foreach (var editor in editors) {
                    editor._fileNode.SaveAndClose();
                }
            }
            // Each derived page is refreshed through its own project's engine, which may not be
            // this pane's engine.
            foreach (var fileNode in derivedPageNodes) {
                (fileNode.ProjectMgr as MetadataProjectNode).StudioContext.Engine.RefreshObject(fileNode.MetadataFullName);
            }
            return true;
        }

        /// <summary>
        /// Handles the DirtyObjects records that reference this object. Removed objects are dropped
        /// from the engine or deleted from storage. Dirty objects are saved through their open
        /// editor or through the engine. Added objects get new file nodes. Nodes saved or added
        /// here are validated afterwards, and the records are then cleared.
        /// </summary>
        private void SaveInflunceEditor() {
            // With no records the method returns early and Clear is not called.
            if (_studioContext.DirtyObjects.GetRefCount<IRootMetadataObject>(_metadataObject)==0)
            {
                return;
            }
            foreach (var obj in _studioContext.DirtyObjects.GetRefMetadata<IRootMetadataObject>(_metadataObject, DirtyState.Removed))
            {
                var fullName = obj.FullName;
                var node = _projectNode.FindNodeByFullName(fullName);
                if (node == null) {
                    _studioContext.Engine.RemoveObject(fullName);
                }
                else {
                    // An object that still has a node is removed through the project, which
                    // deletes its file from storage.
                    _projectNode.DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, node.ID, true);
                }
            }

            var nodes = new List<MetadataFileNode>();

            foreach (var obj in _studioContext.DirtyObjects.GetRefMetadata<IRootMetadataObject>(_metadataObject, DirtyState.Dirty))
            {
                var node = _projectNode.FindNodeByFullName(obj.FullName);
                if (node == null) {
                    // Thrown inside InnerSave's try, so the save is reported as failed with
                    // E_FAIL.
                    throw new Exception("受影响的元数据对象必须有对应的文件节点");
                }

                if (node.Editor != null) {
                    // An open editor validates its own object in SaveCurrentEditor, so only
                    // objects without an open editor are added to the validation list.
                    node.Editor.SaveCurrentEditor();
                }
                else {
                    _studioContext.Engine.SaveObject(obj);
                    SynTableOnEntitySave(obj);
                    nodes.Add(node);
                }
            }
            var parentNode = this._fileNode.Parent;
            var parentNamespace = this._metadataObject.Namespace;

            foreach (var obj in _studioContext.DirtyObjects.GetRefMetadata<IRootMetadataObject>(this._metadataObject, DirtyState.Added)) {
                MetadataFileNode node;
                // A new object is placed beside this file only when it shares the namespace and
                // this file has a parent node; otherwise AddMetadataObject is given a null parent.
                if (parentNamespace == obj.Namespace && parentNode != null ) {
                    node = _projectNode.AddMetadataObject(obj, parentNode);
                }
                else {
                    node = _projectNode.AddMetadataObject(obj, null);
                }
                SynTableOnEntitySave(obj);
                // AddMetadataObject may return null, and such objects are not validated.
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            foreach (var node in nodes) {
                this.Validate(node);
            }
            _studioContext.DirtyObjects.Clear(_metadataObject);
        }

        /// <summary>
        /// Runs only when validate-on-save is enabled. Earlier messages for the object are cleared
        /// first, so only the new results are listed.
        /// </summary>
        private void Validate(MetadataFileNode fileNode) {
            if (DesignerPackage.Instance.ValidationOptions.ValidateOnSave) {
                _studioContext.MessageContainer.Clear(fileNode.MetadataFullName);
                fileNode.ExecuteNodeCommand(PkgCmdIDList.cmdidValidateMetadata, false);
            }
        }

        public int SaveCompleted(string pszFilename)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// A clean pane returns S_OK at once. A dirty pane looks for a related Dirty, Added or
        /// Removed object whose open editor is also dirty. If it finds one, the pane must be saved
        /// before closing. For example, with a related entity open and dirty, the user is prompted.
        /// OK plus an InnerSave returning S_OK lets the close continue. Cancel, or S_FALSE from a
        /// declined derived-page prompt, returns E_ABORT.
        /// </summary>
        public int OnClose(ref uint pgrfSaveOptions)
        {
            if (!this._isDirty)
            {
                return VSConstants.S_OK;
            }
            bool foundOtherDirty = false;
            foreach (var obj in _studioContext.DirtyObjects.GetRefMetadata<IRootMetadataObject>(this._metadataObject, DirtyState.Dirty | DirtyState.Added | DirtyState.Removed))
            {
                // This object is skipped because its own dirty state was already checked above.
                if (obj != this._metadataObject)
                {
                    var node = _projectNode.FindNodeByFullName(obj.FullName);
                    if (node != null && node.Editor != null && node.Editor._isDirty)
                    {
                        foundOtherDirty = true;
                        break;
                    }
                }

            }
            if (foundOtherDirty)
            {
                string prompt = "正在关闭的编辑器和其他一些编辑器有关联，必须保存之后才允许关闭。现在要保存吗？";
                if (UIUtils.ConfirmOKCancel(prompt))
                {
                    if (InnerSave() != VSConstants.S_OK)
                    {
                        return VSConstants.E_ABORT;
                    }
                }
                else
                {
                    return VSConstants.E_ABORT;
                }
            }
            return VSConstants.S_OK;
        }

        #endregion IPersistFileFormat Members

    }
}
