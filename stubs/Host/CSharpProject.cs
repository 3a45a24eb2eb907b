// Stands in for Visual Studio's C# project system (the host's part): a .csproj in the solution as a hierarchy and its
// automation objects (EnvDTE Project/ProjectItems/ProjectItem, VSLangProj VSProject/References) over the project file,
// through MSBuild's Project (AddItem, RemoveItem, Save).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using MSBuildItem = Microsoft.Build.Evaluation.ProjectItem;
using MSBuildProject = Microsoft.Build.Evaluation.Project;
using ProjectCollection = Microsoft.Build.Evaluation.ProjectCollection;

namespace StudioHost
{
    /// <summary>
    /// A C# project (IVsHierarchy, IVsProject, IPersistFileFormat): its file items as nodes (256 + their index), an item
    /// with DependentUpon under the item it depends on. Items added through automation go into the project file, which is
    /// saved as VS saves a project (Save All, or when the solution closes).
    /// </summary>
    internal sealed class CSharpProject
    {
        internal static readonly Guid TypeGuid = new Guid("fae04ec0-301f-11d3-bf4b-00c04f79efbc");
        private const uint Root = 0xFFFFFFFE;
        private const uint Nil = 0xFFFFFFFF;
        private const uint FirstItem = 256;
        // The item types Solution Explorer shows as files.
        private static readonly string[] FileTypes = { "Compile", "EmbeddedResource", "Content", "None" };
        private readonly MSBuildProject _msbuild;
        private readonly bool _loadedHere;
        private Guid _id;

        private CSharpProject(string file)
        {
            // As VS's C# project system does, the project is loaded into the global project collection (or taken from it
            // when the solution already loaded it for MSBuild).
            _loadedHere = ProjectCollection.GlobalProjectCollection.GetLoadedProjects(file).Count == 0;
            _msbuild = ProjectCollection.GlobalProjectCollection.LoadProject(file);
        }

        internal static IVsHierarchy Open(string file)
        {
            return Stub.Of<IVsHierarchy>(new CSharpProject(file), typeof(IVsUIHierarchy), typeof(IVsProject), typeof(IPersistFileFormat));
        }

        private List<MSBuildItem> Files
        {
            get { return _msbuild.Items.Where(i => FileTypes.Contains(i.ItemType)).ToList(); }
        }

        private string PathOf(MSBuildItem item)
        {
            return Path.Combine(_msbuild.DirectoryPath, item.EvaluatedInclude.Replace('\\', Path.DirectorySeparatorChar));
        }

        private MSBuildItem ParentOf(MSBuildItem item)
        {
            string parent = item.GetMetadataValue("DependentUpon");
            if (string.IsNullOrEmpty(parent))
            {
                return null;
            }
            string path = Path.Combine(Path.GetDirectoryName(PathOf(item)), parent);
            return Files.FirstOrDefault(f => PathOf(f) == path);
        }

        private List<MSBuildItem> ChildrenOf(MSBuildItem parent)
        {
            return Files.Where(f => ParentOf(f) == parent).ToList();
        }

        private uint IdOf(MSBuildItem item)
        {
            // An id is the item's current position in Files plus 256, so adding or removing an
            // item shifts the ids of those after it. For example, removing the item with id 257
            // makes the old 258 become 257. Visual Studio keeps an item's id for as long as the
            // item exists.
            return item == null ? Nil : FirstItem + (uint)Files.IndexOf(item);
        }

        /// <summary>The project file's path relative to the project folder ("Sales\Order.cs"), or the full path outside it.</summary>
        private string Relative(string file)
        {
            var folder = new Uri(_msbuild.DirectoryPath + Path.DirectorySeparatorChar);
            Uri relative = folder.MakeRelativeUri(new Uri(Path.GetFullPath(file)));
            string text = Uri.UnescapeDataString(relative.ToString());
            return Path.IsPathRooted(text) ? file : text.Replace('/', '\\');
        }

        #region IVsHierarchy, IVsProject, IPersistFileFormat

        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            List<MSBuildItem> files = Files;
            MSBuildItem item = itemid >= FirstItem && itemid - FirstItem < files.Count ? files[(int)(itemid - FirstItem)] : null;
            pvar = null;
            if (itemid != Root && item == null)
            {
                return Shell.E_FAIL;
            }
            switch (propid)
            {
                case (int)__VSHPROPID.VSHPROPID_Name:
                case (int)__VSHPROPID.VSHPROPID_Caption:
                    // An item's name and caption are its whole Include text, such as
                    // "Sales\Order.cs". Visual Studio gives only the file name, "Order.cs".
                    pvar = item == null ? Path.GetFileNameWithoutExtension(_msbuild.FullPath) : item.EvaluatedInclude;
                    return Shell.S_OK;
                case (int)__VSHPROPID.VSHPROPID_FirstChild:
                case (int)__VSHPROPID.VSHPROPID_FirstVisibleChild:
                    pvar = IdOf(ChildrenOf(item).FirstOrDefault());
                    return Shell.S_OK;
                case (int)__VSHPROPID.VSHPROPID_NextSibling:
                case (int)__VSHPROPID.VSHPROPID_NextVisibleSibling:
                    List<MSBuildItem> siblings = item == null ? new List<MSBuildItem>() : ChildrenOf(ParentOf(item));
                    int index = siblings.IndexOf(item);
                    pvar = index < 0 || index + 1 >= siblings.Count ? Nil : IdOf(siblings[index + 1]);
                    return Shell.S_OK;
                case (int)__VSHPROPID.VSHPROPID_Parent:
                    // There are no folder nodes. A file in a subfolder that has no DependentUpon
                    // gets the root as its parent, whereas in Visual Studio the folder appears as
                    // a node between the two.
                    pvar = item == null ? Nil : ParentOf(item) == null ? Root : IdOf(ParentOf(item));
                    return Shell.S_OK;
                case (int)__VSHPROPID.VSHPROPID_ExtObject:
                    pvar = item == null ? (object)Stub.Of<Project>(new Automation(this)) : Stub.Of<ProjectItem>(new Item(this, item));
                    return Shell.S_OK;
            }
            // A property this code does not handle gives E_FAIL. A Visual Studio hierarchy answers
            // DISP_E_MEMBERNOTFOUND for a property it does not support.
            return Shell.E_FAIL;
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            // The itemid is ignored, so every item answers with the project's own id and type
            // guid. In Visual Studio, an item's TypeGuid names the kind of item it is, for example
            // a physical file.
            pguid = propid == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid ? _id : propid == (int)__VSHPROPID.VSHPROPID_TypeGuid ? TypeGuid : Guid.Empty;
            return pguid == Guid.Empty ? Shell.E_FAIL : Shell.S_OK;
        }

        public int SetGuidProperty(uint itemid, int propid, ref Guid rguid)
        {
            if (itemid != Root || propid != (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)
            {
                return Shell.E_FAIL;
            }
            _id = rguid;
            return Shell.S_OK;
        }

        public int GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            List<MSBuildItem> files = Files;
            pbstrMkDocument = itemid == Root ? _msbuild.FullPath : itemid >= FirstItem && itemid - FirstItem < files.Count ? PathOf(files[(int)(itemid - FirstItem)]) : null;
            return pbstrMkDocument == null ? Shell.E_FAIL : Shell.S_OK;
        }

        /// <summary>No item of a C# project holds another hierarchy.</summary>
        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            ppHierarchyNested = IntPtr.Zero;
            pitemidNested = Nil;
            return Shell.E_FAIL;
        }

        /// <summary>An item's canonical name is its file's path, the project's its project file.</summary>
        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            return GetMkDocument(itemid, out pbstrName);
        }

        /// <summary>Solution Explorer's double click: opens a file in its editor (on the project the window expands it).</summary>
        public int ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            string file;
            if (nCmdID == (uint)VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick && itemid != Root && GetMkDocument(itemid, out file) == Shell.S_OK)
            {
                Dte.Instance.ItemOperations.OpenFile(file, EnvDTE.Constants.vsViewKindPrimary);
            }
            return Shell.S_OK;
        }

        public int Close()
        {
            if (_loadedHere && ProjectCollection.GlobalProjectCollection.GetLoadedProjects(_msbuild.FullPath).Contains(_msbuild))
            {
                ProjectCollection.GlobalProjectCollection.UnloadProject(_msbuild);
            }
            return Shell.S_OK;
        }

        public int IsDirty(out int pfIsDirty)
        {
            pfIsDirty = _msbuild.IsDirty ? 1 : 0;
            return Shell.S_OK;
        }

        public int Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            string file = pszFilename ?? _msbuild.FullPath;
            _msbuild.Save(file);
            // Saving also prints the file's path to the console, which Visual Studio does not do.
            // fRemember and nFormatIndex are ignored.
            Console.WriteLine("[saved] {0}", file);
            return Shell.S_OK;
        }

        #endregion

        /// <summary>The project as DTE sees it (EnvDTE.Project).</summary>
        private sealed class Automation
        {
            private readonly CSharpProject _project;

            public Automation(CSharpProject project)
            {
                _project = project;
            }

            public string get_Name()
            {
                return Path.GetFileNameWithoutExtension(_project._msbuild.FullPath);
            }

            public string get_FullName()
            {
                return _project._msbuild.FullPath;
            }

            public string get_Kind()
            {
                return TypeGuid.ToString("B").ToUpperInvariant();
            }

            public ProjectItems get_ProjectItems()
            {
                return Stub.Of<ProjectItems>(new Items(_project, null));
            }

            /// <summary>The language project (VSLangProj VSProject, VSProject2): its references.</summary>
            public object get_Object()
            {
                return Stub.Of<VSLangProj.VSProject>(new References(_project), typeof(VSLangProj80.VSProject2));
            }

            public DTE get_DTE()
            {
                return Dte.Instance;
            }

            public ConfigurationManager get_ConfigurationManager()
            {
                return Stub.Of<ConfigurationManager>(new ActiveConfiguration(_project, null));
            }
        }

        /// <summary>
        /// ConfigurationManager.ActiveConfiguration, its Properties and one Property: the MSBuild project's properties as
        /// the project file gives them for its configuration.
        /// </summary>
        private sealed class ActiveConfiguration
        {
            private readonly CSharpProject _project;
            private readonly string _name;

            public ActiveConfiguration(CSharpProject project, string name)
            {
                _project = project;
                _name = name;
            }

            public Configuration get_ActiveConfiguration()
            {
                return Stub.Of<Configuration>(this);
            }

            public Properties get_Properties()
            {
                return Stub.Of<Properties>(this);
            }

            public Property Item(object index)
            {
                return Stub.Of<Property>(new ActiveConfiguration(_project, (string)index));
            }

            public object get_Value()
            {
                return _project._msbuild.GetPropertyValue(_name);
            }
        }

        /// <summary>The items of the project or of one item (those depending on it): ProjectItems.</summary>
        private sealed class Items
        {
            private readonly CSharpProject _project;
            private readonly MSBuildItem _parent;

            public Items(CSharpProject project, MSBuildItem parent)
            {
                _project = project;
                _parent = parent;
            }

            public int get_Count()
            {
                return _project.ChildrenOf(_parent).Count;
            }

            public IEnumerator GetEnumerator()
            {
                return _project.ChildrenOf(_parent).Select(i => Stub.Of<ProjectItem>(new Item(_project, i))).ToList().GetEnumerator();
            }

            /// <summary>Adds a file on disk: C# source to compile, .resx as an embedded resource, others as content.</summary>
            public ProjectItem AddFromFile(string fileName)
            {
                string ext = Path.GetExtension(fileName).ToLowerInvariant();
                string type = ext == ".cs" ? "Compile" : ext == ".resx" ? "EmbeddedResource" : "Content";
                MSBuildItem added = _project._msbuild.AddItem(type, _project.Relative(fileName))[0];
                if (_parent != null)
                {
                    added.SetMetadataValue("DependentUpon", Path.GetFileName(_project.PathOf(_parent)));
                }
                return Stub.Of<ProjectItem>(new Item(_project, added));
            }

            public DTE get_DTE()
            {
                return Dte.Instance;
            }
        }

        /// <summary>A file of the project (ProjectItem).</summary>
        private sealed class Item
        {
            private readonly CSharpProject _project;
            private readonly MSBuildItem _item;

            public Item(CSharpProject project, MSBuildItem item)
            {
                _project = project;
                _item = item;
            }

            public string get_Name()
            {
                return Path.GetFileName(_project.PathOf(_item));
            }

            public short get_FileCount()
            {
                return 1;
            }

            public string get_FileNames(short index)
            {
                return _project.PathOf(_item);
            }

            public ProjectItems get_ProjectItems()
            {
                return Stub.Of<ProjectItems>(new Items(_project, _item));
            }

            /// <summary>The language item (VSLangProj VSProjectItem).</summary>
            public object get_Object()
            {
                return Stub.Of<VSLangProj.VSProjectItem>(this);
            }

            /// <summary>Opens the file in its editor (ItemOperations.OpenFile): its window.</summary>
            public Window Open(string viewKind)
            {
                return Dte.Instance.ItemOperations.OpenFile(_project.PathOf(_item), viewKind);
            }

            /// <summary>Removes the item (and those depending on it) from the project and deletes its file.</summary>
            public void Delete()
            {
                foreach (MSBuildItem child in _project.ChildrenOf(_item))
                {
                    new Item(_project, child).Delete();
                }
                string file = _project.PathOf(_item);
                _project._msbuild.RemoveItem(_item);
                File.Delete(file);
            }

            public DTE get_DTE()
            {
                return Dte.Instance;
            }
        }

        /// <summary>The project's references (VSProject.References, References): assembly and project references.</summary>
        private sealed class References
        {
            private readonly CSharpProject _project;

            public References(CSharpProject project)
            {
                _project = project;
            }

            public VSLangProj.References get_References()
            {
                return Stub.Of<VSLangProj.References>(this);
            }

            private List<MSBuildItem> All
            {
                get { return _project._msbuild.Items.Where(i => i.ItemType == "Reference" || i.ItemType == "ProjectReference").ToList(); }
            }

            public int get_Count()
            {
                return All.Count;
            }

            public VSLangProj.Reference Item(object index)
            {
                List<MSBuildItem> all = All;
                string name = index as string;
                MSBuildItem found = name != null ? all.FirstOrDefault(i => new Reference(_project, i).get_Name() == name) : all[Convert.ToInt32(index) - 1];
                return found == null ? null : Stub.Of<VSLangProj.Reference>(new Reference(_project, found));
            }

            // A reference that is already there is handed back, not added twice.
            private MSBuildItem Existing(string type, string include)
            {
                return All.FirstOrDefault(i => i.ItemType == type && string.Equals(i.EvaluatedInclude, include, StringComparison.OrdinalIgnoreCase));
            }

            public VSLangProj.Reference Add(string bstrPath)
            {
                string include = Path.GetFileNameWithoutExtension(bstrPath);
                MSBuildItem added = Existing("Reference", include);
                if (added == null)
                {
                    added = _project._msbuild.AddItem("Reference", include)[0];
                    added.SetMetadataValue("HintPath", _project.Relative(bstrPath));
                }
                return Stub.Of<VSLangProj.Reference>(new Reference(_project, added));
            }

            public VSLangProj.Reference AddProject(Project pProject)
            {
                string include = _project.Relative(pProject.FullName);
                MSBuildItem added = Existing("ProjectReference", include);
                if (added == null)
                {
                    added = _project._msbuild.AddItem("ProjectReference", include)[0];
                    added.SetMetadataValue("Name", pProject.Name);
                }
                return Stub.Of<VSLangProj.Reference>(new Reference(_project, added));
            }

            public DTE get_DTE()
            {
                return Dte.Instance;
            }
        }

        /// <summary>One reference (VSLangProj Reference): an assembly by name and hint path, or a project.</summary>
        private sealed class Reference
        {
            private readonly CSharpProject _project;
            private readonly MSBuildItem _item;

            public Reference(CSharpProject project, MSBuildItem item)
            {
                _project = project;
                _item = item;
            }

            public string get_Name()
            {
                string name = _item.GetMetadataValue("Name");
                return !string.IsNullOrEmpty(name) ? name
                    : _item.ItemType == "ProjectReference" ? Path.GetFileNameWithoutExtension(_project.PathOf(_item)) : _item.EvaluatedInclude.Split(',')[0];
            }

            /// <summary>The referenced file: the hint path of an assembly, the project file of a project.</summary>
            public string get_Path()
            {
                string hint = _item.GetMetadataValue("HintPath");
                return string.IsNullOrEmpty(hint) ? _project.PathOf(_item) : Path.Combine(_project._msbuild.DirectoryPath, hint.Replace('\\', Path.DirectorySeparatorChar));
            }
        }
    }
}
