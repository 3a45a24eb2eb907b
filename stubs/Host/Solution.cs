// Stands in for Visual Studio (the host): the solution (IVsSolution and its events), Solution Explorer's tree and
// selection (IVsUIHierarchyWindow, IVsMonitorSelection).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Shell.Interop;

namespace StudioHost
{
    internal sealed class Solution
    {
        private const uint Root = 0xFFFFFFFE;
        private const uint Nil = 0xFFFFFFFF;
        private const uint MultiSelection = 0xFFFFFFFD;

        private readonly List<IVsHierarchy> _projects = new List<IVsHierarchy>();
        private readonly Dictionary<IVsHierarchy, Guid> _types = new Dictionary<IVsHierarchy, Guid>();
        private static readonly Guid FolderType = new Guid("2150e333-8fdc-42a3-9474-1a3956d46de8");
        private static readonly Guid CSharpType = new Guid("fae04ec0-301f-11d3-bf4b-00c04f79efbc");
        private readonly List<Folder> _folders = new List<Folder>();
        // The solution folder each project (IVsHierarchy) or folder sits in; none for the top level.
        private readonly Dictionary<object, Folder> _parents = new Dictionary<object, Folder>();
        private readonly Dictionary<uint, IVsSolutionEvents> _listeners = new Dictionary<uint, IVsSolutionEvents>();
        private readonly HashSet<KeyValuePair<IVsHierarchy, uint>> _expanded = new HashSet<KeyValuePair<IVsHierarchy, uint>>();
        private uint _nextCookie = 1;
        private string _file;
        internal IVsHierarchy SelectedHierarchy;
        internal List<uint> SelectedItems = new List<uint>();
        internal readonly IVsUIHierarchyWindow Explorer;

        public Solution()
        {
            Explorer = Stub.Of<IVsUIHierarchyWindow>(new ExplorerWindow(this));
        }

        public void AddServices(ServiceProvider sp)
        {
            sp.Add(typeof(SVsSolution), Stub.Of<IVsSolution>(this, typeof(IVsHierarchy)));
            sp.Add(typeof(IVsSolution), Stub.Of<IVsSolution>(this, typeof(IVsHierarchy)));
            sp.Add(typeof(SVsShellMonitorSelection), Stub.Of<IVsMonitorSelection>(new MonitorSelection(this)));
        }

        internal bool IsExpanded(IVsHierarchy hier, uint item)
        {
            return _expanded.Contains(new KeyValuePair<IVsHierarchy, uint>(hier, item));
        }

        internal IList<IVsHierarchy> Projects
        {
            get { return _projects; }
        }

        internal string FileName
        {
            get { return _file; }
        }

        #region Typed commands: open, new, close, tree, select

        /// <summary>Opens a .sln (its projects through their factories) or a project file alone.</summary>
        internal void Open(string path)
        {
            if (!Close())
            {
                return;
            }
            // An IStudio solution (.tsln) is a solution file of the same format.
            if (string.Equals(Path.GetExtension(path), ".sln", StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetExtension(path), ".tsln", StringComparison.OrdinalIgnoreCase))
            {
                _file = path;
                var project = new Regex("^Project\\(\"(?<type>[^\"]+)\"\\)\\s*=\\s*\"(?<name>[^\"]*)\",\\s*\"(?<path>[^\"]*)\",\\s*\"(?<id>[^\"]*)\"");
                var entry = new Regex("^\\s*(?<name>[^=\\s]+)\\s*=\\s*(?<value>.*)$");
                var byId = new Dictionary<Guid, object>();
                var nested = new Dictionary<Guid, Guid>();
                string section = null;
                foreach (string text in File.ReadAllLines(path))
                {
                    Match m = project.Match(text);
                    Match e = entry.Match(text);
                    section = text.Contains("GlobalSection(") ? text.Split('(', ')')[1] : text.Contains("EndGlobalSection") ? null : section;
                    if (m.Success && new Guid(m.Groups["type"].Value) == FolderType)
                    {
                        var folder = new Folder { Name = m.Groups["name"].Value, Id = new Guid(m.Groups["id"].Value) };
                        _folders.Add(folder);
                        byId[folder.Id] = folder;
                    }
                    else if (m.Success)
                    {
                        // A listed project whose file does not exist is skipped here and never
                        // joins the solution. Visual Studio still shows such an entry in Solution
                        // Explorer, as an unavailable project.
                        string file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), m.Groups["path"].Value.Replace('\\', Path.DirectorySeparatorChar)));
                        // A C# project the solution lists is opened by the host's C# project system (CSharpProject).
                        if (File.Exists(file))
                        {
                            byId[new Guid(m.Groups["id"].Value)] = OpenProject(file, new Guid(m.Groups["type"].Value), new Guid(m.Groups["id"].Value), false);
                        }
                    }
                    else if (section == "ExtensibilityGlobals" && e.Success && !text.Contains("GlobalSection"))
                    {
                        Dte.GlobalValues[e.Groups["name"].Value] = e.Groups["value"].Value.Trim();
                        Dte.Persisted.Add(e.Groups["name"].Value);
                    }
                    else if (section == "NestedProjects" && e.Success && !text.Contains("GlobalSection"))
                    {
                        nested[new Guid(e.Groups["name"].Value)] = new Guid(e.Groups["value"].Value.Trim());
                    }
                }
                foreach (var pair in nested.Where(n => byId.ContainsKey(n.Key) && byId.ContainsKey(n.Value)))
                {
                    _parents[byId[pair.Key]] = (Folder)byId[pair.Value];
                }
            }
            else
            {
                _file = Path.ChangeExtension(path, ".sln");
                // A project opened alone keeps its own guid (its ProjectGuid), as VS keeps it.
                Match own = Regex.Match(File.ReadAllText(path), "<ProjectGuid>(?<id>[^<]+)</ProjectGuid>");
                OpenProject(path, Guid.Empty, own.Success ? new Guid(own.Groups["id"].Value) : Guid.NewGuid(), false);
            }
            Fire(e => e.OnAfterOpenSolution(null, 0));
            Console.WriteLine("[solution] {0} ({1} projects)", Path.GetFileName(_file), _projects.Count);
        }

        /// <summary>A new project cloned from a template into location (VS's new project dialog), in a new solution in the folder above.</summary>
        internal void CreateFromTemplate(Guid projectType, string template, string location, string name)
        {
            if (!Close())
            {
                return;
            }
            Directory.CreateDirectory(location);
            _file = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(location)), Path.GetFileNameWithoutExtension(name) + ".sln");
            IVsHierarchy hier = CreateProject(projectType, template, location, name, (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE, Guid.NewGuid());
            Fire(e => e.OnAfterOpenProject(hier, 1));
            Fire(e => e.OnAfterOpenSolution(null, 1));
            Write();
            SelectedHierarchy = hier;
            SelectedItems = new List<uint> { Root };
            Console.WriteLine("[solution] {0} created", _file);
        }

        /// <summary>A new project cloned from a template into location, added to the open solution (in a folder or at the top level).</summary>
        internal IVsHierarchy AddFromTemplate(string template, string location, string name, Folder parent)
        {
            Directory.CreateDirectory(location);
            IVsHierarchy hier = CreateProject(Guid.Empty, template, location, name, (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE, Guid.NewGuid());
            if (parent != null)
            {
                _parents[hier] = parent;
            }
            Fire(e => e.OnAfterOpenProject(hier, 1));
            return hier;
        }

        private IVsHierarchy OpenProject(string file, Guid projectType, Guid projectId, bool added)
        {
            IVsHierarchy hier = CreateProject(projectType, file, Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file), (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE, projectId);
            Fire(e => e.OnAfterOpenProject(hier, added ? 1 : 0));
            return hier;
        }

        private IVsHierarchy CreateProject(Guid projectType, string file, string location, string name, uint flags, Guid projectId)
        {
            IVsHierarchy hier;
            if (projectType == CSharpType || projectType == Guid.Empty && string.Equals(Path.GetExtension(file), ".csproj", StringComparison.OrdinalIgnoreCase))
            {
                // A C# project is opened by VS's own C# project system (here CSharpProject), not by a package's factory.
                projectType = CSharpType;
                hier = CSharpProject.Open(file);
            }
            else
            {
                hier = FromFactory(ref projectType, file, location, name, flags);
            }
            hier.SetGuidProperty(Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, ref projectId);
            _projects.Add(hier);
            _types[hier] = projectType;
            return hier;
        }

        private static IVsHierarchy FromFactory(ref Guid projectType, string file, string location, string name, uint flags)
        {
            IVsProjectFactory factory = Program.Shell.ProjectFactory(file, ref projectType);
            Guid iid = typeof(IVsHierarchy).GUID;
            IntPtr pointer;
            int canceled;
            int hr = factory.CreateProject(file, location, name, flags, ref iid, out pointer, out canceled);
            if (hr < 0 || canceled != 0 || pointer == IntPtr.Zero)
            {
                throw new InvalidOperationException(string.Format("the project factory did not create {0} (0x{1:X8})", file, hr));
            }
            return (IVsHierarchy)Stub.FromPointer(pointer);
        }

        /// <summary>Writes the solution file, as VS does when it saves the solution.</summary>
        private void Write()
        {
            var text = new StringBuilder();
            // In IStudio mode (an .IStudioEnv beside the package) the IStudio shell writes its own header.
            bool iStudio = File.Exists(Path.Combine(Path.GetDirectoryName(Program.PackageType.Assembly.Location), ".IStudioEnv"));
            // The solution file written here holds only the header, the folder and project
            // entries, and the ExtensibilityGlobals and NestedProjects sections. Visual Studio
            // also writes configuration sections such as SolutionConfigurationPlatforms,
            // ProjectConfigurationPlatforms and SolutionProperties.
            text.AppendLine().AppendLine("Microsoft Visual Studio Solution File, Format Version 11.00")
                .AppendLine(iStudio ? "# Braletor TPlatform IStudio Solution File, Format Version 1.0" : "# Visual Studio 2010");
            foreach (Folder folder in _folders)
            {
                text.AppendFormat("Project(\"{0}\") = \"{1}\", \"{1}\", \"{2}\"", FolderType.ToString("B").ToUpperInvariant(), folder.Name, folder.Id.ToString("B").ToUpperInvariant())
                    .AppendLine().AppendLine("EndProject");
            }
            foreach (IVsHierarchy hier in _projects)
            {
                text.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"", _types[hier].ToString("B").ToUpperInvariant(), Property(hier, Root, __VSHPROPID.VSHPROPID_Name) ?? Name(hier, Root),
                    UniqueName(hier), IdOf(hier).ToString("B").ToUpperInvariant()).AppendLine().AppendLine("EndProject");
            }
            text.AppendLine("Global");
            var globals = Dte.GlobalValues.Where(g => Dte.Persisted.Contains(g.Key)).ToList();
            if (globals.Count > 0)
            {
                text.AppendLine("\tGlobalSection(ExtensibilityGlobals) = postSolution");
                foreach (var pair in globals)
                {
                    text.AppendFormat("\t\t{0} = {1}", pair.Key, pair.Value).AppendLine();
                }
                text.AppendLine("\tEndGlobalSection");
            }
            if (_parents.Count > 0)
            {
                text.AppendLine("\tGlobalSection(NestedProjects) = preSolution");
                foreach (var pair in _parents)
                {
                    Guid child = pair.Key is Folder ? ((Folder)pair.Key).Id : IdOf((IVsHierarchy)pair.Key);
                    text.AppendFormat("\t\t{0} = {1}", child.ToString("B").ToUpperInvariant(), pair.Value.Id.ToString("B").ToUpperInvariant()).AppendLine();
                }
                text.AppendLine("\tEndGlobalSection");
            }
            text.AppendLine("EndGlobal");
            File.WriteAllText(_file, text.ToString(), Encoding.UTF8);
        }

        /// <summary>A solution folder: a node of the solution that holds projects and folders.</summary>
        internal sealed class Folder
        {
            public string Name;
            public Guid Id;
        }

        private static Guid IdOf(IVsHierarchy hier)
        {
            Guid id;
            hier.GetGuidProperty(Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out id);
            return id;
        }

        /// <summary>What sits directly in a solution folder (or at the solution's top level): folders, then projects.</summary>
        internal IEnumerable<object> ChildrenOf(Folder parent)
        {
            return _folders.Where(f => ParentOf(f) == parent).Cast<object>().Concat(_projects.Where(p => ParentOf(p) == parent));
        }

        internal Folder ParentOf(object child)
        {
            Folder parent;
            _parents.TryGetValue(child, out parent);
            return parent;
        }

        internal Folder AddFolder(string name, Folder parent)
        {
            var folder = new Folder { Name = name, Id = Guid.NewGuid() };
            _folders.Add(folder);
            if (parent != null)
            {
                _parents[folder] = parent;
            }
            return folder;
        }

        /// <summary>Adds an existing project to the solution, in a folder or at the top level (DTE's AddFromFile).</summary>
        internal IVsHierarchy AddProject(string file, Folder parent)
        {
            if (_file == null)
            {
                _file = Path.ChangeExtension(file, ".sln");
                Fire(e => e.OnAfterOpenSolution(null, 1));
            }
            IVsHierarchy hier = OpenProject(Path.GetFullPath(file), Guid.Empty, Guid.NewGuid(), true);
            if (parent != null)
            {
                _parents[hier] = parent;
            }
            return hier;
        }

        /// <summary>A new empty solution (DTE's Solution.Create); SaveAs writes it.</summary>
        internal void Create(string folder, string name)
        {
            if (Close())
            {
                _file = Path.Combine(folder, name + ".sln");
                Fire(e => e.OnAfterOpenSolution(null, 1));
            }
        }

        internal void SaveAs(string file)
        {
            _file = file.EndsWith(".sln", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".tsln", StringComparison.OrdinalIgnoreCase) ? file : file + ".sln";
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            Write();
        }

        internal bool Close()
        {
            if (_file == null)
            {
                return true;
            }
            int cancel = 0;
            // Only OnQueryCloseSolution is asked before closing here. Visual Studio also asks each
            // open project through OnQueryCloseProject, and any listener can veto the close there.
            Fire(e => { int c = 0; e.OnQueryCloseSolution(null, ref c); cancel |= c; });
            if (cancel != 0)
            {
                Console.WriteLine("[host] closing the solution was cancelled");
                return false;
            }
            foreach (Frame frame in Program.Shell.DocumentFrames)
            {
                if (frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave) == Shell.PromptSaveCancelled)
                {
                    return false;
                }
            }
            foreach (IVsHierarchy hier in _projects.Where(IsDirty).ToList())
            {
                // Each dirty project is asked about in its own prompt, in project order, and the
                // first "cancel" stops the close. Visual Studio instead lists all unsaved items
                // together in one save-changes dialog.
                string answer = Program.Ask("Microsoft Visual Studio", "是否保存对以下各项的更改?\n" + Name(hier, Root), new[] { "yes", "no", "cancel" }, 0);
                if (answer == "cancel")
                {
                    return false;
                }
                if (answer == "yes")
                {
                    ((IPersistFileFormat)hier).Save(null, 1, 0);
                }
            }
            Fire(e => e.OnBeforeCloseSolution(null));
            foreach (IVsHierarchy hier in _projects.ToList())
            {
                Fire(e => e.OnBeforeCloseProject(hier, 0));
                hier.Close();
            }
            _projects.Clear();
            _types.Clear();
            _folders.Clear();
            _parents.Clear();
            SelectedHierarchy = null;
            SelectedItems.Clear();
            _file = null;
            Dte.GlobalValues.Clear();
            Dte.Persisted.Clear();
            Fire(e => e.OnAfterCloseSolution(null));
            Console.WriteLine("[solution] closed");
            return true;
        }

        private void Fire(Action<IVsSolutionEvents> raise)
        {
            // Only the IVsSolutionEvents methods are raised here. Visual Studio also calls the
            // members of IVsSolutionEvents2, 3 and 4 (such as OnBeforeOpenSolution and
            // OnAfterMergeSolution) on sinks that implement those interfaces.
            foreach (IVsSolutionEvents listener in _listeners.Values.ToList())
            {
                // A listener's failure comes back to VS as an HRESULT it ignores; the others still hear the event.
                try
                {
                    raise(listener);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[host] solution event to {0} failed: {1}", listener.GetType().Name, Program.Describe(e));
                }
            }
        }

        internal static uint Id(object value)
        {
            if (value is int)
            {
                return unchecked((uint)(int)value);
            }
            return value == null ? Nil : Convert.ToUInt32(value);
        }

        private static object Property(IVsHierarchy hier, uint item, __VSHPROPID propid)
        {
            object value;
            return hier.GetProperty(item, (int)propid, out value) >= 0 ? value : null;
        }

        internal static string Name(IVsHierarchy hier, uint item)
        {
            return Convert.ToString(Property(hier, item, __VSHPROPID.VSHPROPID_Caption) ?? Property(hier, item, __VSHPROPID.VSHPROPID_Name));
        }

        internal static IEnumerable<uint> Children(IVsHierarchy hier, uint item)
        {
            for (uint child = Id(Property(hier, item, __VSHPROPID.VSHPROPID_FirstChild)); child != Nil; child = Id(Property(hier, child, __VSHPROPID.VSHPROPID_NextSibling)))
            {
                yield return child;
            }
        }

        /// <summary>Solution Explorer's tree: "id name" per node; with several projects an id is written project/id.</summary>
        internal void PrintTree()
        {
            if (_file == null)
            {
                Console.WriteLine("(no solution)");
                return;
            }
            Console.WriteLine("解决方案“{0}”({1} 个项目)", Path.GetFileNameWithoutExtension(_file), _projects.Count);
            PrintChildren(null, 1);
        }

        private void PrintChildren(Folder folder, int depth)
        {
            foreach (object child in ChildrenOf(folder))
            {
                var sub = child as Folder;
                if (sub != null)
                {
                    Console.WriteLine("{0}[{1}]", new string(' ', depth * 2), sub.Name);
                    PrintChildren(sub, depth + 1);
                }
                else
                {
                    PrintNode((IVsHierarchy)child, Root, depth, _projects.Count > 1 ? (_projects.IndexOf((IVsHierarchy)child) + 1) + "/" : "");
                }
            }
        }

        private void PrintNode(IVsHierarchy hier, uint item, int depth, string prefix)
        {
            bool selected = hier == SelectedHierarchy && SelectedItems.Contains(item);
            // "*" marks the selection, "[expanded]" a node whose children Solution Explorer shows.
            bool expanded = IsExpanded(hier, item) && Children(hier, item).Any();
            Console.WriteLine("{0}{1}{2} {3}{4}{5}", new string(' ', depth * 2), prefix, item == Root ? "root" : item.ToString(), Name(hier, item), selected ? "  *" : "", expanded ? "  [expanded]" : "");
            foreach (uint child in Children(hier, item))
            {
                PrintNode(hier, child, depth + 1, prefix);
            }
        }

        /// <summary>select id... (an id is "257", "root", or "2/257" for the second project).</summary>
        internal void Select(string[] ids)
        {
            IVsHierarchy hier = null;
            var items = new List<uint>();
            foreach (string id in ids)
            {
                string[] parts = id.Split('/');
                IVsHierarchy project = parts.Length > 1 ? _projects[int.Parse(parts[0]) - 1] : SelectedHierarchy != null && _projects.Contains(SelectedHierarchy) ? SelectedHierarchy : _projects.LastOrDefault();
                if (project == null)
                {
                    throw new InvalidOperationException("no project is open");
                }
                string item = parts[parts.Length - 1];
                items.Add(item == "root" ? Root : uint.Parse(item));
                hier = project;
            }
            SelectedHierarchy = hier;
            SelectedItems = items;
        }

        #endregion

        #region IVsSolution

        public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
        {
            pdwCookie = _nextCookie++;
            _listeners[pdwCookie] = pSink;
            return Shell.S_OK;
        }

        public int UnadviseSolutionEvents(uint dwCookie)
        {
            _listeners.Remove(dwCookie);
            return Shell.S_OK;
        }

        public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
        {
            Guid type = rguidEnumOnlyThisType;
            // Here the type filter applies whenever the guid is not empty, and grfEnumFlags is
            // ignored. In Visual Studio the guid filters only when EPF_MATCHTYPE is set, and flags
            // such as EPF_LOADEDINSOLUTION or EPF_UNLOADEDINSOLUTION choose which projects are
            // listed.
            ppenum = Stub.Of<IEnumHierarchies>(new ComEnum<IVsHierarchy>(_projects.Where(p => type == Guid.Empty || _types[p] == type).ToList()));
            return Shell.S_OK;
        }

        private string UniqueName(IVsHierarchy hier)
        {
            string file;
            ((IVsProject)hier).GetMkDocument(Root, out file);
            // The project file relative to the solution's folder, e.g. Demo.Metadata\Demo.Metadata.mdproj or ..\Other\Other.mdproj.
            Uri relative = new Uri(Path.GetDirectoryName(_file) + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(Path.GetFullPath(file)));
            return Uri.UnescapeDataString(relative.ToString()).Replace('/', '\\');
        }

        public int GetUniqueNameOfProject(IVsHierarchy pHierarchy, out string pbstrUniqueName)
        {
            pbstrUniqueName = UniqueName(pHierarchy);
            return Shell.S_OK;
        }

        public int GetProjectOfGuid(ref Guid rguidProjectID, out IVsHierarchy ppHierarchy)
        {
            Guid wanted = rguidProjectID;
            ppHierarchy = _projects.FirstOrDefault(p => { Guid g; p.GetGuidProperty(Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out g); return g == wanted; });
            return ppHierarchy == null ? Shell.E_FAIL : Shell.S_OK;
        }

        public int GetProjrefOfProject(IVsHierarchy pHierarchy, out string pbstrProjref)
        {
            Guid id;
            pHierarchy.GetGuidProperty(Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out id);
            pbstrProjref = id.ToString("B").ToUpperInvariant() + "|" + UniqueName(pHierarchy);
            return Shell.S_OK;
        }

        public int CloseSolutionElement(uint grfCloseOpts, IVsHierarchy pHier, uint docCookie)
        {
            if (pHier == null && docCookie == 0)
            {
                Close();
            }
            else if (pHier != null)
            {
                Fire(e => e.OnBeforeCloseProject(pHier, 1));
                pHier.Close();
                _projects.Remove(pHier);
                _parents.Remove(pHier);
            }
            else
            {
                var doc = Program.Shell.AllDocs.FirstOrDefault(d => d.Cookie == docCookie);
                if (doc != null && doc.Frame != null)
                {
                    return doc.Frame.CloseFrame(grfCloseOpts);
                }
            }
            return Shell.S_OK;
        }

        private static bool IsDirty(IVsHierarchy hier)
        {
            int dirty = 0;
            var persist = hier as IPersistFileFormat;
            return persist != null && persist.IsDirty(out dirty) >= 0 && dirty != 0;
        }

        /// <summary>Saves the dirty documents, then the dirty projects, and the solution file (File > Save All).</summary>
        public int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie)
        {
            var rdt = (IVsRunningDocumentTable)Program.Services.GetService(typeof(SVsRunningDocumentTable));
            rdt.SaveDocuments(grfSaveOpts, pHier, Root, docCookie);
            foreach (IVsHierarchy hier in _projects.Where(h => (pHier == null || h == pHier) && docCookie == 0 && IsDirty(h)).ToList())
            {
                ((IPersistFileFormat)hier).Save(null, 1, 0);
            }
            if (pHier == null && docCookie == 0 && _file != null)
            {
                Write();
            }
            return Shell.S_OK;
        }

        #endregion

        #region IVsHierarchy (the solution node: its folders and projects, each project a nested hierarchy)

        // The solution's own item ids: root, then 1.. for its folders and projects.
        private List<object> Nodes
        {
            get { return _folders.Cast<object>().Concat(_projects).ToList(); }
        }

        private object NodeOf(uint item)
        {
            List<object> nodes = Nodes;
            return item >= 1 && item <= nodes.Count ? nodes[(int)item - 1] : null;
        }

        private uint ItemOf(object node)
        {
            return node == null ? Nil : (uint)Nodes.IndexOf(node) + 1;
        }

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            object node = itemid == Root ? null : NodeOf(itemid);
            List<object> siblings = ChildrenOf(node == null ? null : ParentOf(node)).ToList();
            // The solution node here answers only name, caption, first child and next sibling, and
            // returns E_FAIL for any other property. The Visual Studio solution hierarchy answers
            // many more, such as VSHPROPID_Parent and the icon properties.
            switch (propid)
            {
                case (int)__VSHPROPID.VSHPROPID_Name:
                case (int)__VSHPROPID.VSHPROPID_Caption:
                    pvar = itemid == Root ? Path.GetFileNameWithoutExtension(_file) : node is Folder ? ((Folder)node).Name : Name((IVsHierarchy)node, Root);
                    return Shell.S_OK;
                case (int)__VSHPROPID.VSHPROPID_FirstChild:
                case (int)__VSHPROPID.VSHPROPID_FirstVisibleChild:
                    pvar = node is IVsHierarchy ? Nil : ItemOf(ChildrenOf(node as Folder).FirstOrDefault());
                    return Shell.S_OK;
                case (int)__VSHPROPID.VSHPROPID_NextSibling:
                case (int)__VSHPROPID.VSHPROPID_NextVisibleSibling:
                    int index = siblings.IndexOf(node);
                    pvar = itemid == Root || index + 1 >= siblings.Count ? Nil : ItemOf(siblings[index + 1]);
                    return Shell.S_OK;
            }
            pvar = null;
            return Shell.E_FAIL;
        }

        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            var project = NodeOf(itemid) as IVsHierarchy;
            // The interface asked for in iidHierarchyNested is ignored: the project's pointer is
            // returned whatever the iid. Visual Studio returns the nested hierarchy as the
            // requested interface.
            ppHierarchyNested = project == null ? IntPtr.Zero : Stub.ToPointer(project);
            pitemidNested = project == null ? Nil : Root;
            return project == null ? Shell.E_FAIL : Shell.S_OK;
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            pbstrName = itemid == Root ? _file : null;
            return itemid == Root ? Shell.S_OK : Shell.E_FAIL;
        }

        #endregion

        /// <summary>Solution Explorer (IVsUIHierarchyWindow): selects and expands nodes as the package asks.</summary>
        private sealed class ExplorerWindow
        {
            private readonly Solution _solution;

            public ExplorerWindow(Solution solution)
            {
                _solution = solution;
            }

            public int ExpandItem(IVsUIHierarchy pUIH, uint itemid, EXPANDFLAGS expf)
            {
                var key = new KeyValuePair<IVsHierarchy, uint>(pUIH, itemid);
                // The flags are matched only as single values. A combination such as
                // EPF_SelectItem with EXPF_ExpandParentsToShowItem matches no branch and changes
                // nothing here. Visual Studio treats EXPANDFLAGS as bit flags and applies each one
                // that is set.
                if (expf == EXPANDFLAGS.EXPF_SelectItem)
                {
                    _solution.SelectedHierarchy = pUIH;
                    _solution.SelectedItems = new List<uint> { itemid };
                }
                else if (expf == EXPANDFLAGS.EXPF_AddSelectItem && pUIH == _solution.SelectedHierarchy)
                {
                    _solution.SelectedItems.Add(itemid);
                }
                else if (expf == EXPANDFLAGS.EXPF_UnSelectItem)
                {
                    _solution.SelectedItems.Remove(itemid);
                }
                else if (expf == EXPANDFLAGS.EXPF_ExpandFolder || expf == EXPANDFLAGS.EXPF_ExpandParentsToShowItem)
                {
                    // EXPF_ExpandParentsToShowItem marks the item itself as expanded here. In
                    // Visual Studio that flag expands the item's ancestors so the item becomes
                    // visible, and leaves the item itself as it was.
                    _solution._expanded.Add(key);
                }
                else if (expf == EXPANDFLAGS.EXPF_CollapseFolder)
                {
                    _solution._expanded.Remove(key);
                }
                return Shell.S_OK;
            }

        }

        /// <summary>IVsMonitorSelection over the Solution Explorer selection.</summary>
        private sealed class MonitorSelection
        {
            private readonly Solution _solution;

            public MonitorSelection(Solution solution)
            {
                _solution = solution;
            }

            public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
            {
                ppSC = IntPtr.Zero;
                ppMIS = null;
                if (_solution.SelectedHierarchy == null || _solution.SelectedItems.Count == 0)
                {
                    ppHier = IntPtr.Zero;
                    pitemid = Nil;
                }
                else if (_solution.SelectedItems.Count == 1)
                {
                    ppHier = Stub.ToPointer(_solution.SelectedHierarchy);
                    pitemid = _solution.SelectedItems[0];
                }
                else
                {
                    ppHier = IntPtr.Zero;
                    pitemid = MultiSelection;
                    ppMIS = Stub.Of<IVsMultiItemSelect>(this);
                }
                return Shell.S_OK;
            }

            public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
            {
                pcItems = (uint)_solution.SelectedItems.Count;
                pfSingleHierarchy = 1;
                return Shell.S_OK;
            }

            public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
            {
                for (int i = 0; i < cItems && i < _solution.SelectedItems.Count; i++)
                {
                    rgItemSel[i].itemid = _solution.SelectedItems[i];
                    rgItemSel[i].pHier = (grfGSI & (uint)__VSGSIFLAGS.GSI_fOmitHierPtrs) != 0 ? null : _solution.SelectedHierarchy;
                }
                return Shell.S_OK;
            }
        }
    }
}
