// Stands in for Visual Studio (the host): its automation model (EnvDTE DTE/DTE2) over the host's solution, windows and documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

namespace StudioHost
{
    internal sealed class Dte
    {
        private const uint Root = 0xFFFFFFFE;
        internal static readonly DTE2 Instance = Stub.Of<DTE2>(new Dte());
        internal static readonly Dictionary<string, object> GlobalValues = new Dictionary<string, object>();
        internal static readonly HashSet<string> Persisted = new HashSet<string>();

        public static void AddServices(ServiceProvider sp)
        {
            sp.Add(typeof(DTE), Instance);
            sp.Add(typeof(SDTE), Instance);
        }

        public DTE get_DTE()
        {
            return Instance;
        }

        public EnvDTE.Solution get_Solution()
        {
            return Stub.Of<EnvDTE.Solution>(new DteSolution(this));
        }

        public ToolWindows get_ToolWindows()
        {
            return Stub.Of<ToolWindows>(new Explorer());
        }

        public Windows get_Windows()
        {
            return Stub.Of<Windows>(new WindowList());
        }

        public ItemOperations get_ItemOperations()
        {
            return Stub.Of<ItemOperations>(new WindowList());
        }

        public Documents get_Documents()
        {
            return Stub.Of<Documents>(new DocumentList());
        }

        public Document get_ActiveDocument()
        {
            Frame frame = Program.Shell.ActiveDocument;
            return frame == null ? null : DocumentList.Of(frame);
        }

        public Debugger get_Debugger()
        {
            return Stub.Of<Debugger>(new NoDebugger());
        }

        public Events get_Events()
        {
            return Stub.Of<Events>(new BuildEventSource());
        }

        /// <summary>The projects selected in Solution Explorer.</summary>
        public object get_ActiveSolutionProjects()
        {
            IVsHierarchy selected = Program.Solution.SelectedHierarchy;
            return selected == null ? new object[0] : new[] { ExtObject(selected, Root) };
        }

        /// <summary>The named IDE commands the package runs; any other is not available here, as VS says of an unknown one.</summary>
        public void ExecuteCommand(string name, string args)
        {
            switch (name)
            {
                case "File.SaveAll":
                    new DocumentList().SaveAll();
                    Program.Solution.SaveSolutionElement(0, null, 0);
                    break;
                // In this stub, both commands do nothing at all. In Visual Studio,
                // Project.SetasStartUpProject makes the selected project the solution's startup
                // project.
                case "Project.SetasStartUpProject":
                case "Project.SetAsStartPage":
                    // The startup project and start page matter only to a debugger, which this host does not have.
                    break;
                case "File.ViewinBrowser":
                    // This stub only writes a console line. Visual Studio's File.ViewinBrowser
                    // opens the selected file in a web browser.
                    Console.WriteLine("[host] File.ViewinBrowser: no web browser in this host");
                    break;
                case "File.OpenProject":
                    string file = Program.Shell.AskFileName("打开项目", "");
                    if (file != null)
                    {
                        Program.Solution.Open(file);
                    }
                    break;
                case "ClassViewContextMenus.ClassViewMultiselectProjectreferencesItems.Properties":
                    Program.Shell.ShowProperties(Program.Solution.SelectedItems.Count == 0 ? "" : Program.Solution.SelectedItems[0].ToString());
                    break;
                case "Edit.Delete":
                    Guid std97 = new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819");
                    ((Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget)Program.Solution.SelectedHierarchy).Exec(ref std97, 17, 0, IntPtr.Zero, IntPtr.Zero);
                    break;
                default:
                    throw new ArgumentException(string.Format("Command \"{0}\" is not available.", name));
            }
        }

        private static object ExtObject(IVsHierarchy hier, uint item)
        {
            object value;
            hier.GetProperty(item, (int)__VSHPROPID.VSHPROPID_ExtObject, out value);
            return value;
        }

        // The solution's top level as DTE lists it: solution folders and projects (their automation objects).
        private static IEnumerable<object> Projects
        {
            get { return Program.Solution.ChildrenOf(null).Select(ProjectOf).Where(p => p != null); }
        }

        private static object ProjectOf(object child)
        {
            var folder = child as Solution.Folder;
            return folder != null ? Stub.Of<Project>(new FolderHandler(folder)) : ExtObject((IVsHierarchy)child, Root);
        }

        private static T Item<T>(IEnumerable<T> items, object index, Func<T, string> name)
        {
            var list = items.ToList();
            string key = index as string;
            T found = key != null ? list.FirstOrDefault(i => string.Equals(name(i), key, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(index) >= 1 && Convert.ToInt32(index) <= list.Count ? list[Convert.ToInt32(index) - 1] : default(T);
            if (found == null)
            {
                throw new ArgumentException("no item " + index);
            }
            return found;
        }

        private sealed class DteSolution
        {
            private readonly Dte _dte;

            public DteSolution(Dte dte)
            {
                _dte = dte;
            }

            public bool get_IsOpen()
            {
                return Program.Solution.FileName != null;
            }

            public string get_FullName()
            {
                return Program.Solution.FileName ?? "";
            }

            public EnvDTE.Projects get_Projects()
            {
                return Stub.Of<EnvDTE.Projects>(new ProjectList());
            }

            // foreach over the solution: its top-level projects and solution folders.
            public IEnumerator GetEnumerator()
            {
                return Projects.ToList().GetEnumerator();
            }

            public EnvDTE.Properties get_Properties()
            {
                return Stub.Of<EnvDTE.Properties>(new SolutionProperties());
            }

            public Globals get_Globals()
            {
                return Stub.Of<Globals>(_dte);
            }

            public SolutionBuild get_SolutionBuild()
            {
                return Stub.Of<SolutionBuild>(new Build());
            }

            /// <summary>
            /// The exclusive argument is ignored here, so the project always joins the open
            /// solution. In Visual Studio, true closes the current solution and adds the project to
            /// a new one.
            /// </summary>
            public Project AddFromFile(string fileName, bool exclusive)
            {
                return (Project)ExtObject(Program.Solution.AddProject(fileName, null), Root);
            }

            public Project AddSolutionFolder(string name)
            {
                return (Project)ProjectOf(Program.Solution.AddFolder(name, null));
            }

            public void Create(string destination, string name)
            {
                Program.Solution.Create(destination, name);
            }

            public void SaveAs(string fileName)
            {
                Program.Solution.SaveAs(fileName);
            }

            public ProjectItem FindProjectItem(string fileName)
            {
                foreach (IVsHierarchy hier in Program.Solution.Projects)
                {
                    int found;
                    uint item;
                    var project = hier as IVsProject;
                    if (project != null && project.IsDocumentInProject(fileName, out found, new VSDOCUMENTPRIORITY[1], out item) >= 0 && found != 0)
                    {
                        return ExtObject(hier, item) as ProjectItem;
                    }
                }
                return null;
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>The solution's properties as DTE gives them: its name (the file name without extension).</summary>
        private sealed class SolutionProperties
        {
            /// <summary>
            /// Only "Name" is offered; any other index throws ArgumentException. Visual Studio's
            /// Solution.Properties holds further properties besides the name.
            /// </summary>
            public Property Item(object index)
            {
                if (!"Name".Equals(index))
                {
                    throw new ArgumentException("no property " + index);
                }
                return Stub.Of<Property>(this);
            }

            public object get_Value()
            {
                return System.IO.Path.GetFileNameWithoutExtension(Program.Solution.FileName);
            }
        }

        /// <summary>A solution folder as DTE shows it: a Project of the solution-items kind whose Object is the SolutionFolder.</summary>
        private sealed class FolderHandler
        {
            private readonly Solution.Folder _folder;

            public FolderHandler(Solution.Folder folder)
            {
                _folder = folder;
            }

            public string get_Name()
            {
                return _folder.Name;
            }

            public string get_Kind()
            {
                return EnvDTE.Constants.vsProjectKindSolutionItems;
            }

            // A solution folder has no file: its unique name is its name and id, its full name empty.
            public string get_UniqueName()
            {
                return _folder.Name + _folder.Id.ToString("B").ToUpperInvariant();
            }

            public string get_FullName()
            {
                return "";
            }

            public object get_Object()
            {
                return Stub.Of<SolutionFolder>(this);
            }

            // SolutionFolder.Parent: the folder as a project.
            public Project get_Parent()
            {
                return Stub.Of<Project>(this);
            }

            public Project AddFromFile(string fileName)
            {
                return (Project)ExtObject(Program.Solution.AddProject(fileName, _folder), Root);
            }

            public Project AddSolutionFolder(string name)
            {
                return (Project)ProjectOf(Program.Solution.AddFolder(name, _folder));
            }

            /// <summary>What the folder holds, as items: each project (its SubProject) or folder in it.</summary>
            public ProjectItems get_ProjectItems()
            {
                return Stub.Of<ProjectItems>(new FolderItems(_folder));
            }

            public Project AddFromTemplate(string fileName, string destination, string projectName)
            {
                return (Project)ExtObject(Program.Solution.AddFromTemplate(fileName, destination, projectName, _folder), Root);
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        private sealed class FolderItems
        {
            private readonly Solution.Folder _folder;

            public FolderItems(Solution.Folder folder)
            {
                _folder = folder;
            }

            private IEnumerable<FolderItem> Items
            {
                get { return Program.Solution.ChildrenOf(_folder).Select(c => new FolderItem((Project)ProjectOf(c))); }
            }

            public int get_Count()
            {
                return Items.Count();
            }

            public ProjectItem Item(object index)
            {
                return Stub.Of<ProjectItem>(Dte.Item(Items, index, i => i.get_Name()));
            }

            public IEnumerator GetEnumerator()
            {
                return Items.Select(i => Stub.Of<ProjectItem>(i)).ToList().GetEnumerator();
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>An item of a solution folder: a project (or folder) in it.</summary>
        private sealed class FolderItem
        {
            private readonly Project _project;

            public FolderItem(Project project)
            {
                _project = project;
            }

            public string get_Name()
            {
                return _project.Name;
            }

            public Project get_SubProject()
            {
                return _project;
            }

            // Remove on a project in a solution folder: the project leaves the solution (its files stay).
            public void Remove()
            {
                IVsHierarchy hier = Program.Solution.Projects.FirstOrDefault(h => ExtObject(h, Root) is Project && ((Project)ExtObject(h, Root)).FullName == _project.FullName);
                if (hier != null)
                {
                    Program.Solution.CloseSolutionElement(0, hier, 0);
                }
            }

            public object get_Object()
            {
                return _project;
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        private sealed class ProjectList
        {
            public int get_Count()
            {
                return Projects.Count();
            }

            public Project Item(object index)
            {
                return (Project)Dte.Item(Projects, index, p => ((Project)p).Name);
            }

            public IEnumerator GetEnumerator()
            {
                return Projects.ToList().GetEnumerator();
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        #region Globals (kept in the solution file's ExtensibilityGlobals section)

        public object get_VariableValue(string name)
        {
            object value;
            GlobalValues.TryGetValue(name, out value);
            return value;
        }

        public void set_VariableValue(string name, object value)
        {
            GlobalValues[name] = value;
        }

        public bool get_VariableExists(string name)
        {
            return GlobalValues.ContainsKey(name);
        }

        public void set_VariablePersists(string name, bool value)
        {
            if (value)
            {
                Persisted.Add(name);
            }
            else
            {
                Persisted.Remove(name);
            }
        }

        public object get_VariableNames()
        {
            return GlobalValues.Keys.ToArray();
        }

        #endregion

        private sealed class Build
        {
            public SolutionConfiguration get_ActiveConfiguration()
            {
                return Stub.Of<SolutionConfiguration>(new Build());
            }

            /// <summary>
            /// The name is always "Debug" in this stub. Visual Studio's SolutionConfiguration.Name
            /// gives whichever configuration is active, for example "Release".
            /// </summary>
            public string get_Name()
            {
                return "Debug";
            }
        }

        /// <summary>DTE.Events and its BuildEvents: raised around the builds the host runs (Program's node command).</summary>
        internal sealed class BuildEventSource
        {
            private static _dispBuildEvents_OnBuildBeginEventHandler _begin;
            private static _dispBuildEvents_OnBuildDoneEventHandler _done;

            public BuildEvents get_BuildEvents()
            {
                return Stub.Of<BuildEvents>(this);
            }

            public void add_OnBuildBegin(_dispBuildEvents_OnBuildBeginEventHandler handler)
            {
                _begin += handler;
            }

            public void remove_OnBuildBegin(_dispBuildEvents_OnBuildBeginEventHandler handler)
            {
                _begin -= handler;
            }

            public void add_OnBuildDone(_dispBuildEvents_OnBuildDoneEventHandler handler)
            {
                _done += handler;
            }

            public void remove_OnBuildDone(_dispBuildEvents_OnBuildDoneEventHandler handler)
            {
                _done -= handler;
            }

            /// <summary>Runs a build between OnBuildBegin and OnBuildDone, as VS raises them.</summary>
            internal static void Raise(vsBuildScope scope, vsBuildAction action, Action build)
            {
                if (_begin != null)
                {
                    _begin(scope, action);
                }
                try
                {
                    build();
                }
                finally
                {
                    if (_done != null)
                    {
                        _done(scope, action);
                    }
                }
            }
        }

        private sealed class NoDebugger
        {
            // Nothing is ever being debugged here: there is no debugger.
            public dbgDebugMode get_CurrentMode()
            {
                // The mode is fixed at design mode here. Visual Studio's Debugger.CurrentMode
                // reports run or break mode while a program is being debugged.
                return dbgDebugMode.dbgDesignMode;
            }

            /// <summary>
            /// Nothing is started: this stub only prints a line. Visual Studio's Debugger.Go starts
            /// or resumes debugging, and waitForBreakOrEnd can block until a break or the end; here
            /// that argument is ignored.
            /// </summary>
            public void Go(bool waitForBreakOrEnd)
            {
                Console.WriteLine("[host] Debug.Start: no debugger in this host");
            }

            /// <summary>
            /// The body is empty, so nothing is paused. Visual Studio's Debugger.Break breaks into
            /// the program being debugged.
            /// </summary>
            public void Break(bool waitForBreakMode)
            {
            }
        }

        /// <summary>Solution Explorer (ToolWindows.SolutionExplorer, a UIHierarchy) over the host's tree and selection.</summary>
        private sealed class Explorer
        {
            public UIHierarchy get_SolutionExplorer()
            {
                return Stub.Of<UIHierarchy>(this);
            }

            public UIHierarchyItems get_UIHierarchyItems()
            {
                return Stub.Of<UIHierarchyItems>(new Items(null, 0, Program.Solution.FileName == null ? new UIItem[0] : new[] { new UIItem(null, 0) }));
            }

            /// <summary>
            /// The node at a path of names from the solution down, e.g. "Demo\Demo.Metadata\Sales\Order"; a name may itself
            /// hold folders, as a C# project's item does ("Demo\Demo.WebSite\Demo\Sales\Home\Home.js").
            /// </summary>
            public UIHierarchyItem GetItem(string names)
            {
                string[] parts = names.Split('\\');
                var item = new UIItem(null, 0);
                if (Program.Solution.FileName == null || !string.Equals(item.get_Name(), parts[0], StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("no item " + names);
                }
                string name = null;
                foreach (string part in parts.Skip(1))
                {
                    name = name == null ? part : name + "\\" + part;
                    UIItem child = item.Children().FirstOrDefault(c => string.Equals(c.get_Name(), name, StringComparison.OrdinalIgnoreCase));
                    if (child != null)
                    {
                        item = child;
                        name = null;
                    }
                }
                if (name != null)
                {
                    throw new ArgumentException("no item " + names);
                }
                return Stub.Of<UIHierarchyItem>(item);
            }

            public object get_SelectedItems()
            {
                return Program.Solution.SelectedItems.Select(i => (object)Stub.Of<UIHierarchyItem>(new UIItem(Program.Solution.SelectedHierarchy, i))).ToArray();
            }

            public void DoDefaultAction()
            {
                // Double click: opens the selected file; on a folder or project it expands or collapses it.
                IVsHierarchy hier = Program.Solution.SelectedHierarchy;
                uint item = Program.Solution.SelectedItems[0];
                Program.Shell.Edit(item.ToString());
                if (Solution.Children(hier, item).Any())
                {
                    Program.Solution.Explorer.ExpandItem((IVsUIHierarchy)hier, item, Program.Solution.IsExpanded(hier, item) ? EXPANDFLAGS.EXPF_CollapseFolder : EXPANDFLAGS.EXPF_ExpandFolder);
                }
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>A node of Solution Explorer: the solution (no hierarchy), a project root or an item.</summary>
        private sealed class UIItem
        {
            private readonly IVsHierarchy _hier;
            private readonly uint _item;
            private readonly Solution.Folder _folder;

            public UIItem(IVsHierarchy hier, uint item, Solution.Folder folder = null)
            {
                _hier = hier;
                _item = item;
                _folder = folder;
            }

            private static UIItem Node(object child)
            {
                var folder = child as Solution.Folder;
                return folder != null ? new UIItem(null, 0, folder) : new UIItem((IVsHierarchy)child, Root);
            }

            private bool IsSolution
            {
                get { return _hier == null && _folder == null; }
            }

            /// <summary>The items this one is among: its parent node's children (a solution folder's or the solution's, for a project).</summary>
            public UIHierarchyItems get_Collection()
            {
                if (IsSolution)
                {
                    return new Explorer().get_UIHierarchyItems();
                }
                if (_folder != null || _item == Root)
                {
                    Solution.Folder parent = Program.Solution.ParentOf((object)_folder ?? _hier);
                    return new UIItem(null, 0, parent).get_UIHierarchyItems();
                }
                object item;
                _hier.GetProperty(_item, (int)__VSHPROPID.VSHPROPID_Parent, out item);
                return new UIItem(_hier, Solution.Id(item)).get_UIHierarchyItems();
            }

            public string get_Name()
            {
                return _folder != null ? _folder.Name : IsSolution ? Path.GetFileNameWithoutExtension(Program.Solution.FileName) : Solution.Name(_hier, _item);
            }

            public object get_Object()
            {
                return _folder != null ? ProjectOf(_folder) : IsSolution ? (object)Instance.Solution : ExtObject(_hier, _item);
            }

            public UIHierarchyItems get_UIHierarchyItems()
            {
                return Stub.Of<UIHierarchyItems>(new Items(_hier, _item, Children().ToArray()));
            }

            internal IEnumerable<UIItem> Children()
            {
                return _hier == null ? Program.Solution.ChildrenOf(_folder).Select(Node) : Solution.Children(_hier, _item).Select(c => new UIItem(_hier, c));
            }

            public void Select(vsUISelectionType how)
            {
                // A node with no hierarchy (the solution or a solution folder) is never selected
                // in this stub, and the selection stays as it was. Visual Studio selects such
                // nodes in Solution Explorer like any other.
                if (_hier == null)
                {
                    return;
                }
                if (how == vsUISelectionType.vsUISelectionTypeToggle || how == vsUISelectionType.vsUISelectionTypeExtend)
                {
                    if (Program.Solution.SelectedHierarchy == _hier)
                    {
                        Program.Solution.SelectedItems.Add(_item);
                        return;
                    }
                }
                Program.Solution.SelectedHierarchy = _hier;
                Program.Solution.SelectedItems = new List<uint> { _item };
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        private sealed class Items
        {
            private readonly IVsHierarchy _hier;
            private readonly uint _item;
            private readonly UIItem[] _items;

            public Items(IVsHierarchy hier, uint item, UIItem[] items)
            {
                _hier = hier;
                _item = item;
                _items = items;
            }

            public int get_Count()
            {
                return _items.Length;
            }

            public UIHierarchyItem Item(object index)
            {
                return Stub.Of<UIHierarchyItem>(Dte.Item(_items, index, i => i.get_Name()));
            }

            public IEnumerator GetEnumerator()
            {
                return _items.Select(i => Stub.Of<UIHierarchyItem>(i)).ToList().GetEnumerator();
            }

            public bool get_Expanded()
            {
                return _hier == null || Program.Solution.IsExpanded(_hier, _item);
            }

            public void set_Expanded(bool value)
            {
                if (_hier != null)
                {
                    Program.Solution.Explorer.ExpandItem((IVsUIHierarchy)_hier, _item, value ? EXPANDFLAGS.EXPF_ExpandFolder : EXPANDFLAGS.EXPF_CollapseFolder);
                }
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>Windows (the output window, Solution Explorer) and ItemOperations.</summary>
        private sealed class WindowList
        {
            private const string Output = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}";

            /// <summary>
            /// Only the output window and these two tool windows are known here; any other kind
            /// throws ArgumentException. Visual Studio's Windows.Item resolves every window kind
            /// the IDE has.
            /// </summary>
            public Window Item(object index)
            {
                string kind = Convert.ToString(index).ToUpperInvariant();
                if (kind == Output)
                {
                    return Stub.Of<Window>(new OutputWindowHandler());
                }
                if (kind == "{3AE79031-E1BC-11D0-8F78-00A0C9110057}" || kind == "{74946827-37A0-11D2-A273-00C04F8EF4FF}")
                {
                    return Stub.Of<Window>(new ToolWindowHandler(kind[1] == '3' ? "解决方案资源管理器" : "服务器资源管理器"));
                }
                throw new ArgumentException("no window " + index);
            }

            /// <summary>
            /// viewKind is ignored, so the file opens as the host's Edit opens it. Visual Studio's
            /// ItemOperations.OpenFile uses that view kind to pick the view, such as code or
            /// designer.
            /// </summary>
            public Window OpenFile(string fileName, string viewKind)
            {
                Program.Shell.Edit(fileName);
                Frame frame = Program.Shell.ActiveDocument;
                return frame == null ? null : DocumentList.Of(frame).ActiveWindow;
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>A tool window of the IDE itself (Solution Explorer, Server Explorer) as DTE sees it.</summary>
        private sealed class ToolWindowHandler
        {
            private static readonly HashSet<string> Shown = new HashSet<string>();
            private readonly string _caption;

            public ToolWindowHandler(string caption)
            {
                _caption = caption;
            }

            public void Activate()
            {
                if (Shown.Add(_caption))
                {
                    Console.WriteLine("[window] {0}", _caption);
                }
            }

            /// <summary>
            /// The value is dropped. Visual Studio's Window.AutoHides turns auto-hide on or off for
            /// the tool window.
            /// </summary>
            public void set_AutoHides(bool value)
            {
            }

        }

        /// <summary>The output window as DTE sees it (Window and OutputWindow), over the host's panes.</summary>
        private sealed class OutputWindowHandler
        {
            /// <summary>
            /// Setting Visible has no effect in this stub. On Visual Studio's Window it shows or
            /// hides the window.
            /// </summary>
            public void set_Visible(bool value)
            {
            }

            public object get_Object()
            {
                return Stub.Of<OutputWindow>(this);
            }

            public OutputWindowPanes get_OutputWindowPanes()
            {
                return Stub.Of<OutputWindowPanes>(this);
            }

            public OutputWindowPane Item(object index)
            {
                return Stub.Of<OutputWindowPane>(Dte.Item(Program.Shell.Panes, index, p => p.Name));
            }

            public OutputWindowPane Add(string name)
            {
                return Stub.Of<OutputWindowPane>(Program.Shell.AddPane(name));
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>Documents, and each open document (Document and its Window) over its frame.</summary>
        private sealed class DocumentList
        {
            public static Document Of(Frame frame)
            {
                return Stub.Of<Document>(new DocumentHandler(frame));
            }

            private static IEnumerable<Frame> Frames
            {
                get { return Program.Shell.DocumentFrames; }
            }

            public int get_Count()
            {
                return Frames.Count();
            }

            public IEnumerator GetEnumerator()
            {
                return Frames.Select(Of).ToList().GetEnumerator();
            }

            public void SaveAll()
            {
                foreach (Shell.Doc doc in Program.Shell.AllDocs.Where(d => d.Frame != null && !new DocumentHandler(d.Frame).get_Saved()).ToList())
                {
                    Program.Shell.Save(doc);
                }
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        /// <summary>A text document and a point in it (TextDocument, TextPoint, EditPoint) over the text editor's buffer.</summary>
        private sealed class TextHandler
        {
            private readonly Shell.TextBuffer _text;
            private readonly int _at;

            public TextHandler(Shell.TextBuffer text, int at)
            {
                _text = text;
                _at = at;
            }

            public TextPoint get_StartPoint()
            {
                return Stub.Of<TextPoint>(new TextHandler(_text, 0));
            }

            public EditPoint CreateEditPoint()
            {
                return Stub.Of<EditPoint>(new TextHandler(_text, _at));
            }

            public void Insert(string text)
            {
                _text.Insert(_at, text);
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }

        private sealed class DocumentHandler
        {
            private readonly Frame _frame;

            public DocumentHandler(Frame frame)
            {
                _frame = frame;
            }

            private Shell.Doc Doc
            {
                get { return Program.Shell.AllDocs.First(d => d.Frame == _frame); }
            }

            public string get_FullName()
            {
                return Doc.Moniker;
            }

            public bool get_Saved()
            {
                int dirty = 0;
                var data = Doc.Data as IVsPersistDocData;
                if (data != null)
                {
                    data.IsDocDataDirty(out dirty);
                }
                return dirty == 0;
            }

            public void Close(vsSaveChanges save)
            {
                uint flags = save == vsSaveChanges.vsSaveChangesYes ? (uint)__FRAMECLOSE.FRAMECLOSE_SaveIfDirty
                    : save == vsSaveChanges.vsSaveChangesNo ? (uint)__FRAMECLOSE.FRAMECLOSE_NoSave : (uint)__FRAMECLOSE.FRAMECLOSE_PromptSave;
                _frame.CloseFrame(flags);
            }

            public Window get_ActiveWindow()
            {
                return Stub.Of<Window>(this);
            }

            // The document's window: Window.Document, and Activate on either brings the window to the front.
            public Document get_Document()
            {
                return Stub.Of<Document>(this);
            }

            public void Activate()
            {
                _frame.Show();
            }

            /// <summary>The document's text (TextDocument) when it is open in the text editor; null for other editors.</summary>
            public object Object(string modelKind)
            {
                var text = Doc.Data as Shell.TextBuffer;
                return modelKind == "TextDocument" && text != null ? Stub.Of<TextDocument>(new TextHandler(text, 0)) : null;
            }

            public DTE get_DTE()
            {
                return Instance;
            }
        }
    }
}
