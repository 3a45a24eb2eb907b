// Stands in for Visual Studio (the host): the shell's services: UI shell, window frames, editors and the running
// document table, status bar, output window, registrations, component manager, file change and edit queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace StudioHost
{
    internal sealed class Shell
    {
        internal const int S_OK = 0;
        internal const int S_FALSE = 1;
        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int PromptSaveCancelled = unchecked((int)0x8004000C);
        internal static readonly Guid SolutionExplorerSlot = new Guid("3ae79031-e1bc-11d0-8f78-00a0c9110057");

        // From the package's registration attributes, as VS reads them from its pkgdef.
        internal readonly Dictionary<string, Guid> EditorByExtension = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<Guid, string> ProjectTemplates = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, string> _projectExtensions = new Dictionary<Guid, string>();
        internal readonly List<Type> ToolWindowTypes = new List<Type>();
        private readonly List<object[]> _optionPages = new List<object[]>();
        private readonly List<Type> _objects = new List<Type>();

        private readonly Dictionary<Guid, IVsEditorFactory> _editors = new Dictionary<Guid, IVsEditorFactory>();
        private readonly Dictionary<Guid, IVsProjectFactory> _projectFactories = new Dictionary<Guid, IVsProjectFactory>();
        private readonly HashSet<object> _sited = new HashSet<object>();
        private readonly List<Frame> _frames = new List<Frame>();
        private readonly List<Doc> _docs = new List<Doc>();
        private readonly Dictionary<uint, IOleComponent> _components = new Dictionary<uint, IOleComponent>();
        private readonly Dictionary<Guid, OutputPane> _panes = new Dictionary<Guid, OutputPane>();
        private uint _nextCookie = 1;
        private string _statusText = "";
        internal Frame ActiveDocument;

        public void AddServices(ServiceProvider sp)
        {
            sp.Add(typeof(SVsUIShell), Stub.Of<IVsUIShell>(this));
            sp.Add(typeof(SVsRegisterEditors), Stub.Of<IVsRegisterEditors>(this));
            sp.Add(typeof(SVsRegisterProjectTypes), Stub.Of<IVsRegisterProjectTypes>(this));
            var docs = new Docs(this);
            sp.Add(typeof(SVsUIShellOpenDocument), Stub.Of<IVsUIShellOpenDocument>(docs));
            sp.Add(typeof(SVsRunningDocumentTable), Stub.Of<IVsRunningDocumentTable>(docs));
            sp.Add(typeof(IVsRunningDocumentTable), Stub.Of<IVsRunningDocumentTable>(docs));
            sp.Add(typeof(SVsQueryEditQuerySave), Stub.Of<IVsQueryEditQuerySave2>(docs));
            sp.Add(typeof(SVsFileChangeEx), Stub.Of<IVsFileChangeEx>(docs));
            sp.Add(typeof(SVsStatusbar), Stub.Of<IVsStatusbar>(new StatusBar(this)));
            sp.Add(typeof(SVsOutputWindow), Stub.Of<IVsOutputWindow>(new OutputWindow(this)));
            // The panes VS always has: Build (named 生成 in the Chinese IDE) and General.
            var build = new Guid("1bd8a850-02d1-11d1-bee7-00a0c913d1f8");
            var general = new Guid("3c24d581-5591-4884-a571-9fe89915cd64");
            _panes[build] = new OutputPane(build, "生成");
            _panes[general] = new OutputPane(general, "常规");
            sp.Add(typeof(SOleComponentManager), Stub.Of<IOleComponentManager>(new ComponentManager(this)));
            sp.Add(typeof(SVsComponentSelectorDlg), Stub.Of<IVsComponentSelectorDlg4>(new ComponentSelector()));
            sp.Add(typeof(IVsComponentSelectorDlg), Stub.Of<IVsComponentSelectorDlg4>(new ComponentSelector()));
            sp.Add(typeof(EnvDTE.IVsExtensibility), Stub.Of<EnvDTE.IVsExtensibility>(new Extensibility()));
            sp.Add(typeof(Microsoft.VisualStudio.Data.Services.IVsDataExplorerConnectionManager), new Microsoft.VisualStudio.Data.Services.DataExplorerConnectionManager());
            sp.Add(typeof(IServiceProvider), sp);
        }

        /// <summary>What VS reads from the package's registration attributes (editor extensions, project factory, tool windows, option pages).</summary>
        public void ReadRegistration(Type packageType)
        {
            foreach (CustomAttributeData a in CustomAttributeData.GetCustomAttributes(packageType))
            {
                var args = a.ConstructorArguments.Select(x => x.Value).ToArray();
                switch (a.Constructor.DeclaringType.Name)
                {
                    case "ProvideEditorExtensionAttribute":
                        EditorByExtension[(string)args[1]] = ((Type)args[0]).GUID;
                        break;
                    case "ProvideProjectFactoryAttribute":
                        ProjectTemplates[((Type)args[0]).GUID] = (string)args[5];
                        _projectExtensions[((Type)args[0]).GUID] = (string)args[3];
                        break;
                    case "ProvideToolWindowAttribute":
                        ToolWindowTypes.Add((Type)args[0]);
                        break;
                    case "ProvideOptionPageAttribute":
                        _optionPages.Add(args);
                        break;
                    case "ProvideObjectAttribute":
                        _objects.Add((Type)args[0]);
                        break;
                }
            }
        }

        internal string ProjectExtension(Guid projectType)
        {
            return _projectExtensions[projectType];
        }

        internal IVsProjectFactory ProjectFactory(string file, ref Guid projectType)
        {
            if (projectType == Guid.Empty)
            {
                string ext = Path.GetExtension(file).TrimStart('.');
                projectType = _projectExtensions.Where(p => string.Equals(p.Value, ext, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).FirstOrDefault();
            }
            IVsProjectFactory factory;
            if (!_projectFactories.TryGetValue(projectType, out factory))
            {
                throw new InvalidOperationException("no project factory registered for " + file);
            }
            if (_sited.Add(factory))
            {
                factory.SetSite(Program.Services);
            }
            return factory;
        }

        #region IVsRegisterProjectTypes, IVsRegisterEditors

        public int RegisterProjectType(ref Guid rguidProjType, IVsProjectFactory pVsPF, out uint pdwCookie)
        {
            _projectFactories[rguidProjType] = pVsPF;
            pdwCookie = _nextCookie++;
            return S_OK;
        }

        /// <summary>
        /// Unlike Visual Studio, which drops the project factory registered under the cookie, this
        /// stub ignores the cookie and keeps the factory in _projectFactories, so ProjectFactory
        /// can still hand it out after unregistering.
        /// </summary>
        public int UnregisterProjectType(uint dwCookie)
        {
            return S_OK;
        }

        public int RegisterEditor(ref Guid rguidEditor, IVsEditorFactory pVsPF, out uint pdwCookie)
        {
            _editors[rguidEditor] = pVsPF;
            pdwCookie = _nextCookie++;
            return S_OK;
        }

        /// <summary>
        /// The cookie is ignored here and the factory stays in _editors, so EditorFactory still
        /// finds it; Visual Studio removes the editor factory registered under that cookie.
        /// </summary>
        public int UnregisterEditor(uint dwCookie)
        {
            return S_OK;
        }

        #endregion

        #region IVsUIShell

        public int FindToolWindow(uint grfFTW, ref Guid rguidPersistenceSlot, out IVsWindowFrame ppWindowFrame)
        {
            return FindToolWindowEx(grfFTW, ref rguidPersistenceSlot, 0, out ppWindowFrame);
        }

        public int FindToolWindowEx(uint grfFTW, ref Guid rguidPersistenceSlot, uint dwToolWinId, out IVsWindowFrame ppWindowFrame)
        {
            Guid slot = rguidPersistenceSlot;
            Frame frame = _frames.FirstOrDefault(f => !f.IsDocument && f.Slot == slot && f.ToolId == dwToolWinId);
            if (frame == null && (grfFTW & (uint)__VSFINDTOOLWIN.FTW_fForceCreate) != 0 && Program.Package != null && ToolWindowTypes.Any(t => t.GUID == slot))
            {
                // A registered tool window not made yet: its package makes it.
                ((IVsPackage)Program.Package).CreateTool(ref slot);
                frame = _frames.FirstOrDefault(f => !f.IsDocument && f.Slot == slot && f.ToolId == dwToolWinId);
            }
            if (frame == null && slot == SolutionExplorerSlot)
            {
                frame = new Frame(null, "解决方案资源管理器", false) { Slot = slot };
                frame.Props[(int)__VSFPROPID.VSFPROPID_DocView] = Program.Solution.Explorer;
                _frames.Add(frame);
            }
            ppWindowFrame = frame == null ? null : frame.Proxy;
            return frame == null ? S_FALSE : S_OK;
        }

        public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot,
            ref Guid rguidAutoActivate, IServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame)
        {
            var frame = new Frame(punkTool, pszCaption, false) { Slot = rguidPersistenceSlot, ToolId = dwToolWindowId };
            frame.Props[(int)__VSFPROPID.VSFPROPID_GuidPersistenceSlot] = rguidPersistenceSlot;
            frame.Props[(int)__VSFPROPID.VSFPROPID_Type] = 2;
            _frames.Add(frame);
            ppWindowFrame = frame.Proxy;
            return S_OK;
        }

        /// <summary>
        /// The component role, help file, help context and system-alert flag are ignored in this
        /// stub. The chosen answer is mapped by its index to the Win32 button ids, so ok gives 1,
        /// cancel 2, abort 3, retry 4, ignore 5, yes 6 and no 7.
        /// </summary>
        public int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile, uint dwHelpContextID,
            OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult)
        {
            string[][] sets =
            {
                new[] { "ok" }, new[] { "ok", "cancel" }, new[] { "abort", "retry", "ignore" }, new[] { "yes", "no", "cancel" },
                new[] { "yes", "no" }, new[] { "retry", "cancel" }, new[] { "yes", "yesall", "no", "cancel" }
            };
            string[] buttons = sets[Math.Min((int)msgbtn, sets.Length - 1)];
            string answer = Program.Ask(pszTitle, pszText, buttons, (int)msgdefbtn);
            pnResult = Array.IndexOf(new[] { "", "ok", "cancel", "abort", "retry", "ignore", "yes", "no" }, answer);
            return S_OK;
        }

        /// <summary>Saves a document through its IPersistFileFormat; Save As first asks for the new file name.</summary>
        public int SaveDocDataToFile(VSSAVEFLAGS grfSave, object pPersistFile, string pszUntitledPath, out string pbstrDocumentNew, out int pfCanceled)
        {
            var persist = (IPersistFileFormat)pPersistFile;
            string file;
            uint format;
            persist.GetCurFile(out file, out format);
            file = file ?? pszUntitledPath;
            pbstrDocumentNew = null;
            pfCanceled = 0;
            if (grfSave == VSSAVEFLAGS.VSSAVE_SaveAs || grfSave == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
            {
                file = AskFileName("另存文件为", file);
                if (file == null)
                {
                    pfCanceled = 1;
                    return S_OK;
                }
            }
            int hr = persist.Save(file, grfSave == VSSAVEFLAGS.VSSAVE_SaveCopyAs ? 0 : 1, format);
            // S_FALSE: the pane wrote nothing (its user declined).
            if (hr == S_OK)
            {
                Console.WriteLine("[saved] {0}", file);
            }
            if (hr >= 0)
            {
                persist.SaveCompleted(file);
                pbstrDocumentNew = file;
            }
            return hr;
        }

        /// <summary>VS's file dialog: a file name (field FileName) and OK/Cancel; null when cancelled.</summary>
        internal string AskFileName(string title, string file)
        {
            var name = new TextBox { Name = "FileName", Text = file, Dock = DockStyle.Top };
            var ok = new Button { Name = "btnOK", Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            using (var form = new Form { Text = title, Height = 140, AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.AddRange(new Control[] { name, ok, cancel });
                return form.ShowDialog() == DialogResult.OK ? Path.GetFullPath(name.Text) : null;
            }
        }

        /// <summary>A command posted to run once the current one is done: Rename starts editing the selected node's label.</summary>
        public int PostExecCommand(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, ref object pvaIn)
        {
            Guid group = pguidCmdGroup;
            Program.Posted.Enqueue(delegate
            {
                IVsHierarchy hier = Program.Solution.SelectedHierarchy;
                if (hier == null)
                {
                    return;
                }
                if (group == new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819") && nCmdID == (uint)VSConstants.VSStd97CmdID.Rename)
                {
                    object label;
                    hier.GetProperty(Program.Solution.SelectedItems[0], (int)__VSHPROPID.VSHPROPID_EditLabel, out label);
                    // As VS: a node that gives no edit label is not put into label editing.
                    if (label != null)
                    {
                        Console.WriteLine("[explorer] editing the name of '{0}' (rename <new name>)", label);
                    }
                    return;
                }
                ErrorCheck(((IOleCommandTarget)hier).Exec(ref group, nCmdID, nCmdexecopt, IntPtr.Zero, IntPtr.Zero));
            });
            return S_OK;
        }

        public int GetDocumentWindowEnum(out IEnumWindowFrames ppenum)
        {
            ppenum = Stub.Of<IEnumWindowFrames>(new ComEnum<IVsWindowFrame>(_frames.Where(f => f.IsDocument).Select(f => f.Proxy).ToList()));
            return S_OK;
        }

        /// <summary>
        /// Does nothing in this stub, while Visual Studio refreshes the Properties window. A grid
        /// set up by ShowProperties changes only when its SelectedObject is set again.
        /// </summary>
        public int RefreshPropertyBrowser(int dispid)
        {
            return S_OK;
        }

        #endregion

        #region Windows: frames, documents

        internal Frame LastShown
        {
            get { return _frames.LastOrDefault(f => f == _lastShown && f.Form.Visible) ?? _frames.LastOrDefault(f => f.Form.Visible); }
        }

        private Frame _lastShown;

        internal void Activate(Frame frame)
        {
            _lastShown = frame;
            if (frame.IsDocument)
            {
                ActiveDocument = frame;
            }
        }

        internal IEnumerable<Frame> DocumentFrames
        {
            get { return _frames.Where(f => f.IsDocument).ToList(); }
        }

        internal int CloseFrame(Frame frame, uint grfSaveOptions)
        {
            var notify = frame.Props.ContainsKey((int)__VSFPROPID.VSFPROPID_ViewHelper) ? frame.Props[(int)__VSFPROPID.VSFPROPID_ViewHelper] as IVsWindowFrameNotify2 : null;
            if (notify == null)
            {
                notify = frame.Pane as IVsWindowFrameNotify2;
            }
            if (notify != null)
            {
                notify.OnClose(ref grfSaveOptions);
            }
            Doc doc = _docs.FirstOrDefault(d => d.Frame == frame);
            if (doc != null && IsDirty(doc) && grfSaveOptions != (uint)__FRAMECLOSE.FRAMECLOSE_NoSave)
            {
                string answer = grfSaveOptions == (uint)__FRAMECLOSE.FRAMECLOSE_SaveIfDirty ? "yes"
                    : Program.Ask("Microsoft Visual Studio", "是否保存对以下各项的更改?\n" + doc.Moniker, new[] { "yes", "no", "cancel" }, 0);
                if (answer == "cancel")
                {
                    return PromptSaveCancelled;
                }
                // A save that fails keeps the window open, as in VS.
                int hr = answer == "yes" ? Save(doc) : S_OK;
                if (hr < 0)
                {
                    return hr;
                }
            }
            var pane = frame.Pane as IVsWindowPane;
            if (pane != null)
            {
                pane.ClosePane();
            }
            if (frame.Form.Visible)
            {
                Console.WriteLine("[window closed] {0}", frame.Caption);
            }
            frame.Form.Close();
            frame.Form.Dispose();
            _frames.Remove(frame);
            if (doc != null)
            {
                _docs.Remove(doc);
                var data = doc.Data as IVsPersistDocData;
                if (data != null && !ReferenceEquals(data, frame.Pane))
                {
                    data.Close();
                }
            }
            if (ActiveDocument == frame)
            {
                ActiveDocument = _frames.LastOrDefault(f => f.IsDocument);
            }
            return S_OK;
        }

        private static bool IsDirty(Doc doc)
        {
            var data = doc.Data as IVsPersistDocData;
            int dirty = 0;
            if (data != null)
            {
                data.IsDocDataDirty(out dirty);
            }
            return dirty != 0;
        }

        internal int Save(Doc doc)
        {
            var data = doc.Data as IVsPersistDocData;
            if (data == null)
            {
                return S_OK;
            }
            string newName;
            int canceled;
            // The pane saves through SaveDocDataToFile, which says [saved] when the file is written.
            return data.SaveDocData(VSSAVEFLAGS.VSSAVE_Save, out newName, out canceled);
        }

        internal IVsEditorFactory EditorFactory(ref Guid editorType, string moniker)
        {
            if (editorType == Guid.Empty)
            {
                Guid byExtension;
                EditorByExtension.TryGetValue(Path.GetExtension(moniker), out byExtension);
                editorType = byExtension;
            }
            IVsEditorFactory factory;
            if (!_editors.TryGetValue(editorType, out factory))
            {
                return null;
            }
            if (_sited.Add(factory))
            {
                factory.SetSite(Program.Services);
            }
            return factory;
        }

        /// <summary>Opens a document in an editor: finds it in the table, else asks the factory for a view and data, registers and loads them.</summary>
        internal int OpenEditor(string moniker, Guid editorType, string physicalView, Guid logicalView, IVsUIHierarchy hier, uint itemid, IntPtr docDataExisting, out IVsWindowFrame frame)
        {
            frame = null;
            Doc doc = FindDoc(moniker);
            if (doc != null && doc.Frame != null)
            {
                frame = doc.Frame.Proxy;
                return S_OK;
            }
            IVsEditorFactory factory = EditorFactory(ref editorType, moniker);
            if (factory == null && editorType == Guid.Empty && File.Exists(moniker))
            {
                // No editor registered for the file type: VS's own text editor opens it.
                return OpenText(moniker, hier, itemid, out frame);
            }
            if (factory == null)
            {
                Console.WriteLine("[host] no editor for {0}", Path.GetFileName(moniker));
                return E_FAIL;
            }
            if (physicalView == null)
            {
                factory.MapLogicalView(ref logicalView, out physicalView);
            }
            if (doc != null && docDataExisting == IntPtr.Zero)
            {
                docDataExisting = Stub.ToPointer(doc.Data);
            }
            if (docDataExisting == new IntPtr(-1))
            {
                docDataExisting = IntPtr.Zero;
            }
            IntPtr view, data;
            string caption;
            Guid cmdUI;
            int flags;
            int hr = factory.CreateEditorInstance((uint)__VSCREATEEDITORFLAGS.CEF_OPENFILE, moniker, physicalView, hier, itemid, docDataExisting,
                out view, out data, out caption, out cmdUI, out flags);
            if (hr < 0)
            {
                return hr;
            }
            object docView = Stub.FromPointer(view);
            if (doc == null)
            {
                object docData = data != IntPtr.Zero ? Stub.FromPointer(data) : Stub.FromPointer(docDataExisting);
                doc = new Doc { Cookie = _nextCookie++, Moniker = moniker, Hierarchy = hier, ItemId = itemid, Data = docData };
                _docs.Add(doc);
                var persist = docData as IVsPersistDocData;
                if (persist != null && data != IntPtr.Zero)
                {
                    hr = persist.LoadDocData(moniker);
                    if (hr < 0)
                    {
                        _docs.Remove(doc);
                        return hr;
                    }
                    persist.OnRegisterDocData(doc.Cookie, hier, itemid);
                }
            }
            var f = new Frame(docView, Path.GetFileName(moniker) + (caption ?? ""), true);
            f.Props[(int)__VSFPROPID.VSFPROPID_OwnerCaption] = Path.GetFileName(moniker);
            f.Props[(int)__VSFPROPID.VSFPROPID_EditorCaption] = caption ?? "";
            f.Props[(int)__VSFPROPID.VSFPROPID_DocData] = doc.Data;
            f.Props[(int)__VSFPROPID.VSFPROPID_DocCookie] = doc.Cookie;
            f.Props[(int)__VSFPROPID.VSFPROPID_pszMkDocument] = moniker;
            f.Props[(int)__VSFPROPID.VSFPROPID_Hierarchy] = hier;
            f.Props[(int)__VSFPROPID.VSFPROPID_ItemID] = itemid;
            f.Props[(int)__VSFPROPID.VSFPROPID_guidEditorType] = editorType;
            f.Props[(int)__VSFPROPID.VSFPROPID_Type] = 1;
            doc.Frame = f;
            _frames.Add(f);
            frame = f.Proxy;
            return S_OK;
        }

        private int OpenText(string moniker, IVsUIHierarchy hier, uint itemid, out IVsWindowFrame frame)
        {
            var text = new TextBuffer();
            var doc = new Doc { Cookie = _nextCookie++, Moniker = moniker, Hierarchy = hier, ItemId = itemid, Data = text };
            text.LoadDocData(moniker);
            _docs.Add(doc);
            var f = new Frame(null, Path.GetFileName(moniker), true);
            f.Props[(int)__VSFPROPID.VSFPROPID_DocData] = text;
            f.Props[(int)__VSFPROPID.VSFPROPID_DocCookie] = doc.Cookie;
            f.Props[(int)__VSFPROPID.VSFPROPID_pszMkDocument] = moniker;
            f.Props[(int)__VSFPROPID.VSFPROPID_Type] = 1;
            doc.Frame = f;
            _frames.Add(f);
            frame = f.Proxy;
            return S_OK;
        }

        /// <summary>The text editor's document (VS's core editor): the file's text, saved back as it is.</summary>
        internal sealed class TextBuffer : IVsPersistDocData
        {
            private string _file;
            private bool _dirty;
            public string Text = "";

            public void Insert(int at, string text)
            {
                Text = Text.Insert(at, text);
                _dirty = true;
            }

            public int GetGuidEditorType(out Guid pClassID)
            {
                pClassID = Guid.Empty;
                return S_OK;
            }

            public int IsDocDataDirty(out int pfDirty)
            {
                pfDirty = _dirty ? 1 : 0;
                return S_OK;
            }

            public int SetUntitledDocPath(string pszDocDataPath)
            {
                return S_OK;
            }

            public int LoadDocData(string pszMkDocument)
            {
                _file = pszMkDocument;
                Text = File.ReadAllText(pszMkDocument);
                _dirty = false;
                return S_OK;
            }

            public int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
            {
                File.WriteAllText(_file, Text);
                _dirty = false;
                pbstrMkDocumentNew = _file;
                pfSaveCanceled = 0;
                return S_OK;
            }

            public int Close()
            {
                return S_OK;
            }

            public int OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
            {
                return S_OK;
            }

            public int RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
            {
                _file = pszMkDocumentNew;
                return S_OK;
            }

            public int IsDocDataReloadable(out int pfReloadable)
            {
                pfReloadable = 1;
                return S_OK;
            }

            public int ReloadDocData(uint grfFlags)
            {
                return LoadDocData(_file);
            }
        }

        internal Doc FindDoc(string moniker)
        {
            return _docs.FirstOrDefault(d => string.Equals(d.Moniker, moniker, StringComparison.OrdinalIgnoreCase));
        }

        internal IList<Doc> AllDocs
        {
            get { return _docs; }
        }

        internal uint NextCookie()
        {
            return _nextCookie++;
        }

        #endregion

        #region Typed commands: edit, save, close, options

        /// <summary>edit &lt;item id&gt;: a double click on the node in Solution Explorer; edit &lt;file&gt;: File > Open (through the project holding it).</summary>
        internal void Edit(string what)
        {
            uint id;
            if (uint.TryParse(what.Split('/').Last(), out id))
            {
                Program.Solution.Select(new[] { what });
                Guid windowCommands = new Guid("60481700-078b-11d1-aaf8-00a0c9055a90");
                ErrorCheck(((IVsUIHierarchy)Program.Solution.SelectedHierarchy).ExecCommand(Program.Solution.SelectedItems[0], ref windowCommands,
                    (uint)VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick, 0, IntPtr.Zero, IntPtr.Zero));
                return;
            }
            IVsWindowFrame frame;
            Guid view = Guid.Empty;
            IServiceProvider sp;
            IVsUIHierarchy hier;
            ErrorCheck(new Docs(this).OpenDocumentViaProject(Path.GetFullPath(what), ref view, out sp, out hier, out id, out frame));
            if (frame != null)
            {
                frame.Show();
            }
        }

        internal void Save(string what)
        {
            Doc doc = string.IsNullOrEmpty(what) ? _docs.FirstOrDefault(d => d.Frame == ActiveDocument) : FindDoc(Path.GetFullPath(what));
            if (doc == null)
            {
                Console.WriteLine("[host] no such open document");
                return;
            }
            ErrorCheck(Save(doc));
        }

        internal void Close(string what)
        {
            Doc doc = string.IsNullOrEmpty(what) ? _docs.FirstOrDefault(d => d.Frame == ActiveDocument) : FindDoc(Path.GetFullPath(what));
            if (doc == null || doc.Frame == null)
            {
                Console.WriteLine("[host] no such open document");
                return;
            }
            int hr = doc.Frame.Proxy.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
            if (hr != PromptSaveCancelled)
            {
                ErrorCheck(hr);
            }
        }

        /// <summary>options &lt;page&gt;: Tools > Options on a page the package registered (by page name or type name).</summary>
        internal void ShowOptions(string name)
        {
            object[] page = _optionPages.FirstOrDefault(p => ((Type)p[0]).Name == name || (string)p[2] == name || p[1] + "." + p[2] == name);
            if (page == null)
            {
                Console.WriteLine("[host] no option page {0} ({1})", name, string.Join(", ", _optionPages.Select(p => p[1] + "." + p[2])));
                return;
            }
            Program.PackageType.GetMethod("ShowOptionPage", new[] { typeof(Type) }).Invoke(Program.Package, new object[] { page[0] });
        }

        /// <summary>
        /// properties [id]: a project's property pages (VSHPROPID_PropertyPagesCLSIDList, made from the package's ProvideObject
        /// types) in a modal dialog; any other node's browse object in the Properties window.
        /// </summary>
        internal void ShowProperties(string id)
        {
            Program.Solution.Select(new[] { string.IsNullOrEmpty(id) ? "root" : id });
            IVsHierarchy hier = Program.Solution.SelectedHierarchy;
            uint item = Program.Solution.SelectedItems[0];
            object browse, list = null;
            hier.GetProperty(item, (int)__VSHPROPID.VSHPROPID_BrowseObject, out browse);
            if (item == 0xFFFFFFFE)
            {
                hier.GetProperty(item, (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList, out list);
            }
            var pages = Convert.ToString(list).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => _objects.FirstOrDefault(t => t.GUID == new Guid(g))).Where(t => t != null)
                .Select(t => (IPropertyPage)Activator.CreateInstance(t)).ToList();
            if (pages.Count == 0 && browse == null)
            {
                Console.WriteLine("[host] {0} has no properties", Solution.Name(hier, item));
                return;
            }
            if (pages.Count == 0)
            {
                var frame = _frames.FirstOrDefault(f => f.Slot == PropertiesSlot) ?? new Frame(null, "属性", false) { Slot = PropertiesSlot };
                if (!_frames.Contains(frame))
                {
                    frame.Form.Controls.Add(new PropertyGrid { Name = "propertyGrid", Dock = DockStyle.Fill, ToolbarVisible = false });
                    _frames.Add(frame);
                }
                ((PropertyGrid)frame.Form.Controls[0]).SelectedObject = browse;
                frame.Show();
                return;
            }
            var ok = new Button { Name = "btnOK", Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            var tabs = new TabControl { Dock = DockStyle.Fill };
            using (var form = new Form { Text = Solution.Name(hier, item) + " 属性页", Width = 640, Height = 480, AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.AddRange(new Control[] { tabs, ok, cancel });
                var site = Stub.Of<IPropertyPageSite>(new PageSite());
                foreach (IPropertyPage page in pages)
                {
                    var info = new PROPPAGEINFO[1];
                    page.SetPageSite(site);
                    page.GetPageInfo(info);
                    var tab = new TabPage(info[0].pszTitle);
                    tabs.TabPages.Add(tab);
                    page.SetObjects(1, new[] { browse });
                    page.Activate(tab.Handle, new[] { new RECT { right = tab.Width, bottom = tab.Height } }, 1);
                    page.Show(1);
                }
                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (IPropertyPage page in pages.Where(p => p.IsPageDirty() == S_OK))
                    {
                        ErrorCheck(page.Apply());
                    }
                }
                foreach (IPropertyPage page in pages)
                {
                    page.Deactivate();
                }
            }
        }

        private static readonly Guid PropertiesSlot = new Guid("eefa5220-e298-11d0-8f78-00a0c9110057");

        private sealed class PageSite
        {
            public void OnStatusChange(uint dwFlags)
            {
            }

        }

        internal static void ErrorCheck(int hr)
        {
            if (hr < 0)
            {
                Console.WriteLine("[host] failed: 0x{0:X8}", hr);
            }
        }

        #endregion

        /// <summary>After each command: flushes the output window and lets idle components run.</summary>
        internal void Idle()
        {
            foreach (var pane in _panes.Values)
            {
                pane.Flush();
            }
            foreach (var component in _components.Values.ToList())
            {
                component.FDoIdle(uint.MaxValue);
            }
        }

        internal sealed class Doc
        {
            public uint Cookie;
            public string Moniker;
            public IVsHierarchy Hierarchy;
            public uint ItemId;
            public object Data;
            public Frame Frame;
        }

        /// <summary>IVsUIShellOpenDocument, IVsRunningDocumentTable, IVsQueryEditQuerySave2, IVsFileChangeEx.</summary>
        private sealed class Docs
        {
            private readonly Shell _shell;

            public Docs(Shell shell)
            {
                _shell = shell;
            }

            public int OpenStandardEditor(uint grfOpenStandard, string pszMkDocument, ref Guid rguidLogicalView, string pszOwnerCaption, IVsUIHierarchy pHier,
                uint itemid, IntPtr punkDocDataExisting, IServiceProvider psp, out IVsWindowFrame ppWindowFrame)
            {
                return _shell.OpenEditor(pszMkDocument, Guid.Empty, null, rguidLogicalView, pHier, itemid, punkDocDataExisting, out ppWindowFrame);
            }

            public int OpenSpecificEditor(uint grfOpenSpecific, string pszMkDocument, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView,
                string pszOwnerCaption, IVsUIHierarchy pHier, uint itemid, IntPtr punkDocDataExisting, IServiceProvider pSPHierContext, out IVsWindowFrame ppWindowFrame)
            {
                return _shell.OpenEditor(pszMkDocument, rguidEditorType, pszPhysicalView, rguidLogicalView, pHier, itemid, punkDocDataExisting, out ppWindowFrame);
            }

            public int OpenDocumentViaProject(string pszMkDocument, ref Guid rguidLogicalView, out IServiceProvider ppSP, out IVsUIHierarchy ppHier, out uint pitemid, out IVsWindowFrame ppWindowFrame)
            {
                int found;
                IsDocumentInAProject(pszMkDocument, out ppHier, out pitemid, out ppSP, out found);
                if (found != 0)
                {
                    return ((IVsProject)ppHier).OpenItem(pitemid, ref rguidLogicalView, new IntPtr(-1), out ppWindowFrame);
                }
                return _shell.OpenEditor(pszMkDocument, Guid.Empty, null, rguidLogicalView, null, 0, IntPtr.Zero, out ppWindowFrame);
            }

            public int IsDocumentInAProject(string pszMkDocument, out IVsUIHierarchy ppUIH, out uint pitemid, out IServiceProvider ppSP, out int pDocInProj)
            {
                foreach (IVsHierarchy hier in Program.Solution.Projects)
                {
                    int found;
                    VSDOCUMENTPRIORITY[] priority = new VSDOCUMENTPRIORITY[1];
                    var project = hier as IVsProject;
                    if (project != null && project.IsDocumentInProject(pszMkDocument, out found, priority, out pitemid) >= 0 && found != 0)
                    {
                        ppUIH = hier as IVsUIHierarchy;
                        ppSP = Program.Services;
                        pDocInProj = 1;
                        return S_OK;
                    }
                }
                ppUIH = null;
                pitemid = 0;
                ppSP = null;
                pDocInProj = 0;
                return S_OK;
            }

            /// <summary>
            /// The logical view and the grfIDO flags are ignored here, so a match is made on the
            /// moniker alone. An open window is never activated, even where Visual Studio would
            /// activate it for IDO_ActivateIfOpen.
            /// </summary>
            public int IsDocumentOpen(IVsUIHierarchy pHierCaller, uint itemidCaller, string pszMkDocument, ref Guid rguidLogicalView, uint grfIDO,
                out IVsUIHierarchy ppHierOpen, uint[] pitemidOpen, out IVsWindowFrame ppWindowFrame, out int pfOpen)
            {
                Doc doc = _shell.FindDoc(pszMkDocument);
                ppHierOpen = doc == null ? null : doc.Hierarchy as IVsUIHierarchy;
                if (pitemidOpen != null && pitemidOpen.Length > 0)
                {
                    pitemidOpen[0] = doc == null ? 0 : doc.ItemId;
                }
                ppWindowFrame = doc == null || doc.Frame == null ? null : doc.Frame.Proxy;
                pfOpen = doc == null || doc.Frame == null ? 0 : 1;
                return S_OK;
            }

            /// <summary>
            /// The lock type is ignored and no lock counts are kept, so a later unlock has nothing
            /// to release. Visual Studio counts read and edit locks per document in the running
            /// document table.
            /// </summary>
            public int FindAndLockDocument(uint dwRDTLockType, string pszMkDocument, out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData, out uint pdwCookie)
            {
                Doc doc = _shell.FindDoc(pszMkDocument);
                ppHier = doc == null ? null : doc.Hierarchy;
                pitemid = doc == null ? 0 : doc.ItemId;
                ppunkDocData = doc == null ? IntPtr.Zero : Stub.ToPointer(doc.Data);
                pdwCookie = doc == null ? 0 : doc.Cookie;
                return doc == null ? S_FALSE : S_OK;
            }

            /// <summary>
            /// Unlike Visual Studio, no running document table event sink hears of the rename. The
            /// frame's caption also keeps the old file name; only its moniker property changes.
            /// </summary>
            public int RenameDocument(string pszMkDocumentOld, string pszMkDocumentNew, IntPtr pHier, uint itemidNew)
            {
                Doc doc = _shell.FindDoc(pszMkDocumentOld);
                if (doc != null)
                {
                    doc.Moniker = pszMkDocumentNew;
                    if (pHier != new IntPtr(-1) && pHier != IntPtr.Zero)
                    {
                        doc.Hierarchy = (IVsHierarchy)Stub.FromPointer(pHier);
                    }
                    if (itemidNew != VSConstantsItemNil)
                    {
                        doc.ItemId = itemidNew;
                    }
                    if (doc.Frame != null)
                    {
                        doc.Frame.Props[(int)__VSFPROPID.VSFPROPID_pszMkDocument] = pszMkDocumentNew;
                    }
                }
                return S_OK;
            }

            private const uint VSConstantsItemNil = 0xFFFFFFFF;

            /// <summary>Saves the dirty documents (all, a project's, or one by cookie), as File > Save All does.</summary>
            public int SaveDocuments(uint grfSaveOpts, IVsHierarchy pHier, uint itemid, uint docCookie)
            {
                // The save options are ignored, so no prompt is ever shown, even where Visual
                // Studio would ask first for RDTSAVEOPT_PromptSave. The itemid is ignored too, so
                // a hierarchy selects all of its documents. A cookie of 0 means any document.
                foreach (Doc doc in _shell._docs.Where(d => (docCookie == 0 || d.Cookie == docCookie) && (pHier == null || d.Hierarchy == pHier)).ToList())
                {
                    int dirty = 0;
                    var data = doc.Data as IVsPersistDocData;
                    if (data != null && data.IsDocDataDirty(out dirty) >= 0 && dirty != 0)
                    {
                        _shell.Save(doc);
                    }
                }
                return S_OK;
            }

            /// <summary>
            /// A read-only file is refused at once with QSR_NoSave_UserCanceled, and the user is
            /// never asked. Visual Studio lets the user decide what to do with a read-only file. A
            /// file that does not exist yet gives QSR_SaveOK.
            /// </summary>
            public int QuerySaveFile(string pszMkDocument, uint rgf, VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo, out uint pdwQSResult)
            {
                bool readOnly = File.Exists(pszMkDocument) && (File.GetAttributes(pszMkDocument) & FileAttributes.ReadOnly) != 0;
                pdwQSResult = (uint)(readOnly ? tagVSQuerySaveResult.QSR_NoSave_UserCanceled : tagVSQuerySaveResult.QSR_SaveOK);
                return S_OK;
            }

            // Nobody here advises file changes, so there is nothing to ignore or to sync.
            public int IgnoreFile(uint VSCOOKIE, string pszMkDocument, int fIgnore)
            {
                return S_OK;
            }

            public int SyncFile(string pszMkDocument)
            {
                return S_OK;
            }
        }

        private sealed class StatusBar
        {
            private readonly Shell _shell;

            public StatusBar(Shell shell)
            {
                _shell = shell;
            }

            public int SetText(string pszText)
            {
                if (pszText != _shell._statusText)
                {
                    _shell._statusText = pszText ?? "";
                    if (_shell._statusText.Length > 0)
                    {
                        Console.WriteLine("[status] {0}", _shell._statusText);
                    }
                }
                return S_OK;
            }

            // Nothing here freezes the status bar.
            public int IsFrozen(out int pfFrozen)
            {
                pfFrozen = 0;
                return S_OK;
            }

            public int Progress(ref uint pdwCookie, int fInProgress, string pwszLabel, uint nComplete, uint nTotal)
            {
                if (pdwCookie == 0)
                {
                    pdwCookie = _shell.NextCookie();
                }
                if (fInProgress != 0)
                {
                    Console.WriteLine("[status] {0} {1}/{2}", pwszLabel, nComplete, nTotal);
                }
                return S_OK;
            }

        }

        /// <summary>IVsOutputWindow over the panes that DTE's OutputWindow shares.</summary>
        internal sealed class OutputWindow
        {
            private readonly Shell _shell;

            public OutputWindow(Shell shell)
            {
                _shell = shell;
            }

            /// <summary>
            /// The initial-visibility and clear-with-solution flags are ignored here, while Visual
            /// Studio uses them to show the pane and to clear it when the solution closes.
            /// </summary>
            public int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution)
            {
                if (!_shell._panes.ContainsKey(rguidPane))
                {
                    _shell._panes[rguidPane] = new OutputPane(rguidPane, pszPaneName);
                }
                return S_OK;
            }

            public int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane)
            {
                OutputPane pane;
                _shell._panes.TryGetValue(rguidPane, out pane);
                ppPane = pane == null ? null : Stub.Of<IVsOutputWindowPane>(pane);
                return pane == null ? E_FAIL : S_OK;
            }

        }

        internal IEnumerable<OutputPane> Panes
        {
            get { return _panes.Values; }
        }

        internal OutputPane AddPane(string name)
        {
            var pane = new OutputPane(Guid.NewGuid(), name);
            _panes[pane.Guid] = pane;
            return pane;
        }

        /// <summary>An output window pane (IVsOutputWindowPane and EnvDTE.OutputWindowPane): prints its text line by line.</summary>
        internal sealed class OutputPane
        {
            private readonly StringBuilder _line = new StringBuilder();
            public readonly Guid Guid;

            public string Name { get; set; }

            public OutputPane(Guid guid, string name)
            {
                Guid = guid;
                Name = name;
            }

            public int OutputString(string pszOutputString)
            {
                _line.Append(pszOutputString);
                string text = _line.ToString();
                int end = text.LastIndexOf('\n');
                if (end >= 0)
                {
                    foreach (string line in text.Substring(0, end).Split('\n'))
                    {
                        Console.WriteLine("[output:{0}] {1}", Name, line.TrimEnd('\r'));
                    }
                    _line.Remove(0, end + 1);
                }
                return S_OK;
            }

            /// <summary>
            /// This stub writes on the calling thread, the same as OutputString. Visual Studio
            /// queues the text for the UI thread.
            /// </summary>
            public int OutputStringThreadSafe(string pszOutputString)
            {
                return OutputString(pszOutputString);
            }

            public void Flush()
            {
                if (_line.Length > 0)
                {
                    OutputString("\n");
                }
            }

            /// <summary>
            /// Only the pending partial line is dropped. Lines that were already printed stay on
            /// the console, whereas Visual Studio empties all of the pane's text.
            /// </summary>
            public int Clear()
            {
                _line.Length = 0;
                return S_OK;
            }

            /// <summary>
            /// Does nothing in this stub; in Visual Studio it brings the pane to the front of the
            /// Output window.
            /// </summary>
            public int Activate()
            {
                return S_OK;
            }

            public int GetName(ref string pbstrPaneName)
            {
                pbstrPaneName = Name;
                return S_OK;
            }

            public string get_Guid()
            {
                return Guid.ToString("B").ToUpperInvariant();
            }
        }

        /// <summary>IOleComponentManager: registered components get their idle time after each command.</summary>
        private sealed class ComponentManager
        {
            private readonly Shell _shell;

            public ComponentManager(Shell shell)
            {
                _shell = shell;
            }

            /// <summary>
            /// The registration info in pcrinfo is ignored, so every registered component gets
            /// FDoIdle after each command, whatever idle flags it asked for. Visual Studio only
            /// gives idle time to components that registered for it.
            /// </summary>
            public int FRegisterComponent(IOleComponent piComponent, OLECRINFO[] pcrinfo, out uint pdwComponentID)
            {
                pdwComponentID = _shell.NextCookie();
                _shell._components[pdwComponentID] = piComponent;
                return 1;
            }

            public int FRevokeComponent(uint dwComponentID)
            {
                return _shell._components.Remove(dwComponentID) ? 1 : 0;
            }

        }
    }

    /// <summary>VS's Add Reference dialog (IVsComponentSelectorDlg4): solution projects, assemblies of a folder, a browsed file.</summary>
    internal sealed class ComponentSelector
    {
        /// <summary>
        /// The flags, preselected components, dialog size, start tab, browse filters and target
        /// framework are ignored by this stub. Only the projects tab and the assembly-folder tab
        /// initializers shape the lists it shows.
        /// </summary>
        public int ComponentSelectorDlg5(uint grfFlags, IVsComponentUser pUser, uint cComponents, IntPtr[] rgpcsdComponents, string lpszDlgTitle, string lpszHelpTopic,
            ref uint pxDlgSize, ref uint pyDlgSize, uint cTabInitializers, VSCOMPONENTSELECTORTABINIT[] rgcstiTabInitializers, ref Guid pguidStartOnThisTab,
            string pszBrowseFilters, ref string pbstrBrowseLocation, string TargetFrameworkMoniker)
        {
            var tabs = rgcstiTabInitializers.Take((int)cTabInitializers).ToList();
            var projects = new ListBox { Name = "lstProjects", Dock = DockStyle.Top, Height = 120, SelectionMode = SelectionMode.MultiExtended };
            var assemblies = new ListBox { Name = "lstAssemblies", Dock = DockStyle.Top, Height = 120, SelectionMode = SelectionMode.MultiExtended };
            var browse = new TextBox { Name = "txtBrowse", Dock = DockStyle.Top, Text = pbstrBrowseLocation ?? "" };
            if (tabs.Any(t => t.guidTab == new Guid("9a341d97-5a64-11d3-bff9-00c04f990235")))
            {
                foreach (IVsHierarchy hier in Program.Solution.Projects)
                {
                    object show;
                    if (hier.GetProperty(0xFFFFFFFE, (int)__VSHPROPID.VSHPROPID_ShowProjInSolutionPage, out show) < 0 || !(show is bool) || (bool)show)
                    {
                        projects.Items.Add(Solution.Name(hier, 0xFFFFFFFE));
                    }
                }
            }
            foreach (VSCOMPONENTSELECTORTABINIT tab in tabs.Where(t => t.guidTab == new Guid("9a341d96-5a64-11d3-bff9-00c04f990235") && t.varTabInitInfo is string))
            {
                foreach (string folder in ((string)tab.varTabInitInfo).Split(';').Where(Directory.Exists))
                {
                    assemblies.Items.AddRange(Directory.GetFiles(folder, "*.dll").Cast<object>().ToArray());
                }
            }
            var ok = new Button { Name = "btnOK", Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            using (var form = new Form { Text = lpszDlgTitle, AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.AddRange(new Control[] { browse, assemblies, projects, ok, cancel });
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return Shell.S_OK;
                }
            }
            var chosen = new List<VSCOMPONENTSELECTORDATA>();
            foreach (string name in projects.SelectedItems)
            {
                IVsHierarchy hier = Program.Solution.Projects.First(h => Solution.Name(h, 0xFFFFFFFE) == name);
                string file, projref;
                ((IVsProject)hier).GetMkDocument(0xFFFFFFFE, out file);
                Program.Solution.GetProjrefOfProject(hier, out projref);
                chosen.Add(new VSCOMPONENTSELECTORDATA { type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project, bstrTitle = name, bstrFile = file, bstrProjRef = projref });
            }
            foreach (string file in assemblies.SelectedItems.Cast<string>().Concat(File.Exists(browse.Text) ? new[] { browse.Text } : new string[0]))
            {
                chosen.Add(new VSCOMPONENTSELECTORDATA { type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_ComPlus, bstrTitle = Path.GetFileNameWithoutExtension(file), bstrFile = Path.GetFullPath(file) });
            }
            if (chosen.Count == 0)
            {
                return Shell.S_OK;
            }
            IntPtr[] data = chosen.Select(d =>
            {
                d.dwSize = (uint)Marshal.SizeOf(typeof(VSCOMPONENTSELECTORDATA));
                IntPtr p = Marshal.AllocCoTaskMem((int)d.dwSize);
                Marshal.StructureToPtr(d, p, false);
                return p;
            }).ToArray();
            try
            {
                return pUser.AddComponent(VSADDCOMPOPERATION.VSADDCOMPOP_ADD, (uint)data.Length, data, IntPtr.Zero, new VSADDCOMPRESULT[1]);
            }
            finally
            {
                foreach (IntPtr p in data)
                {
                    Marshal.DestroyStructure(p, typeof(VSCOMPONENTSELECTORDATA));
                    Marshal.FreeCoTaskMem(p);
                }
            }
        }
    }

    /// <summary>IVsExtensibility: whether an automation (DTE) call from outside is running; none ever is here.</summary>
    internal sealed class Extensibility
    {
        public int IsInAutomationFunction()
        {
            return 0;
        }
    }

    /// <summary>A window frame (IVsWindowFrame): a form holding a tool window pane or a document view.</summary>
    internal sealed class Frame
    {
        public readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        public readonly Form Form;
        public readonly object Pane;
        public readonly bool IsDocument;
        public readonly IVsWindowFrame Proxy;
        public Guid Slot;
        public uint ToolId;

        public Frame(object pane, string caption, bool isDocument)
        {
            Pane = pane;
            IsDocument = isDocument;
            Proxy = Stub.Of<IVsWindowFrame>(this);
            Props[(int)__VSFPROPID.VSFPROPID_Caption] = caption;
            Props[(int)__VSFPROPID.VSFPROPID_DocView] = pane;
            Form = new Form { Text = caption, Width = 900, Height = 640, ShowInTaskbar = false };
            var windowPane = pane as IVsWindowPane;
            if (windowPane != null)
            {
                windowPane.SetSite(Program.Services);
                IntPtr hwnd;
                windowPane.CreatePaneWindow(Form.Handle, 0, 0, Form.ClientSize.Width, Form.ClientSize.Height, out hwnd);
                Control control = Control.FromHandle(hwnd);
                if (control != null && control.Parent == null)
                {
                    Form.Controls.Add(control);
                }
                if (control != null && control.Parent == Form)
                {
                    control.Dock = DockStyle.Fill;
                }
            }
        }

        public string Caption
        {
            get { return Convert.ToString(Props[(int)__VSFPROPID.VSFPROPID_Caption]); }
        }

        public int Show()
        {
            if (!Form.Visible)
            {
                Form.Show();
                Console.WriteLine("[window] {0}", Caption);
            }
            Program.Shell.Activate(this);
            return Shell.S_OK;
        }

        public int IsVisible()
        {
            return Form.Visible ? Shell.S_OK : Shell.S_FALSE;
        }

        public int CloseFrame(uint grfSaveOptions)
        {
            return Program.Shell.CloseFrame(this, grfSaveOptions);
        }

        public int GetProperty(int propid, out object pvar)
        {
            Props.TryGetValue(propid, out pvar);
            return Shell.S_OK;
        }

        public int SetProperty(int propid, object var)
        {
            Props[propid] = var;
            if (propid == (int)__VSFPROPID.VSFPROPID_OwnerCaption || propid == (int)__VSFPROPID.VSFPROPID_EditorCaption)
            {
                // A document window's caption is its owner caption (the file name) and the editor's caption.
                object owner, editor;
                Props.TryGetValue((int)__VSFPROPID.VSFPROPID_OwnerCaption, out owner);
                Props.TryGetValue((int)__VSFPROPID.VSFPROPID_EditorCaption, out editor);
                Props[(int)__VSFPROPID.VSFPROPID_Caption] = Convert.ToString(owner) + editor;
            }
            Form.Text = Caption;
            return Shell.S_OK;
        }

        public int GetGuidProperty(int propid, out Guid pguid)
        {
            object value;
            Props.TryGetValue(propid, out value);
            pguid = value is Guid ? (Guid)value : Guid.Empty;
            return Shell.S_OK;
        }

        public int SetGuidProperty(int propid, ref Guid rguid)
        {
            Props[propid] = rguid;
            return Shell.S_OK;
        }

    }
}
