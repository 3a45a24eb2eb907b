// Stands in for MPF (Managed Package Framework for Projects): ProjectNode, the root of the project tree, loaded from the project file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Build.Evaluation;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using MSBuild = Microsoft.Build.Evaluation;

namespace Microsoft.VisualStudio.Project
{
    public class ProjectPropertyChangedArgs : EventArgs
    {
        internal ProjectPropertyChangedArgs(string propertyName, string oldValue, string newValue)
        {
            this.PropertyName = propertyName;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public string PropertyName { get; private set; }

        public string OldValue { get; private set; }

        public string NewValue { get; private set; }
    }

    /// <summary>The project: loads the project file, builds the tree from its items, saves and builds it.</summary>
    [ComVisible(true)]
    public abstract partial class ProjectNode : HierarchyNode, IVsProject3, IVsComponentUser, IPersistFileFormat
    {
        private const uint FirstItemId = 256;
        /// <summary>The component picker's size and the tab it showed last; the dialog writes them back.</summary>
        internal static uint addComponentDialogSizeX;
        internal static uint addComponentDialogSizeY;
        internal static Guid addComponentLastActiveTab;
        /// <summary>The component picker's "recent" tab.</summary>
        protected static readonly Guid GUID_MruPage = new Guid("19B97F03-9594-4C1C-BE28-25FF030113B3");
        /// <summary>The target ResumeMSBuild is given when the project only needs re-reading.</summary>
        internal string ReEvaluateProjectFileTargetName
        {
            get { return "ReEvaluateProjectFile"; }
        }

        private readonly List<HierarchyNode> itemIds = new List<HierarchyNode>();
        private readonly Dictionary<uint, IVsHierarchyEvents> eventSinks = new Dictionary<uint, IVsHierarchyEvents>();
        private uint nextEventCookie = 1;
        private ServiceProvider site;
        private IOleServiceProvider oleSite;
        private string filename;
        private Url baseUri;
        private bool isDirty;
        private bool isClosed;
        private int suspendMSBuildCount;
        private ImageHandler imageHandler;
        private Guid projectIdGuid;
        private TrackDocumentsHelper tracker;
        private TokenProcessor tokenProcessor;

        protected ProjectNode()
        {
            this.ShowProjectInSolutionPage = true;
        }

        public event EventHandler<ProjectPropertyChangedArgs> OnProjectPropertyChanged;

        #region properties
        public ServiceProvider Site
        {
            get { return this.site; }
        }

        internal IOleServiceProvider OleSite
        {
            get { return this.oleSite; }
        }

        public ProjectPackage Package { get; set; }

        public ProjectCollection BuildEngine { get; set; }

        public MSBuild.Project BuildProject { get; set; }

        public bool IsClosed
        {
            get { return this.isClosed; }
        }

        public bool CanProjectDeleteItems { get; set; }

        public bool SupportsProjectDesigner { get; set; }

        public bool ShowProjectInSolutionPage { get; set; }

        public virtual bool CanFileNodesHaveChilds
        {
            get { return false; }
        }

        /// <summary>The project file's name (callers combine it with ProjectFolder).</summary>
        public string ProjectFile
        {
            get { return Path.GetFileName(this.filename); }
        }

        public string FileName
        {
            get { return Path.GetFileName(this.filename); }
        }

        /// <summary>The project file's folder (callers take its parent with Path.GetDirectoryName for the sibling Biz/WebSite projects).</summary>
        public string ProjectFolder
        {
            get { return Path.GetDirectoryName(this.filename); }
        }

        public Url BaseURI
        {
            get
            {
                if (this.baseUri == null && this.filename != null)
                {
                    this.baseUri = new Url(this.ProjectFolder + Path.DirectorySeparatorChar);
                }
                return this.baseUri;
            }
        }

        public override string Url
        {
            get { return this.filename; }
        }

        public override string Caption
        {
            get { return Path.GetFileNameWithoutExtension(this.filename); }
        }

        public override Guid ItemTypeGuid
        {
            get { return this.ProjectGuid; }
        }

        /// <summary>The project type's guid (the factory's).</summary>
        public abstract Guid ProjectGuid { get; }

        public abstract string ProjectType { get; }

        /// <summary>This project's own id, kept in the project file.</summary>
        public Guid ProjectIDGuid
        {
            get
            {
                if (this.projectIdGuid == Guid.Empty)
                {
                    string stored = this.GetProjectProperty(ProjectFileConstants.ProjectGuid);
                    Guid parsed;
                    this.projectIdGuid = Guid.TryParse(stored, out parsed) ? parsed : Guid.NewGuid();
                }
                return this.projectIdGuid;
            }
            set
            {
                this.projectIdGuid = value;
                this.SetProjectProperty(ProjectFileConstants.ProjectGuid, value.ToString("B").ToUpperInvariant());
            }
        }

        public FrameworkName TargetFrameworkMoniker
        {
            get
            {
                string identifier = this.GetProjectProperty("TargetFrameworkIdentifier");
                string version = this.GetProjectProperty("TargetFrameworkVersion");
                return new FrameworkName(string.IsNullOrEmpty(identifier) ? ".NETFramework" : identifier, new Version(string.IsNullOrEmpty(version) ? "4.0" : version.TrimStart('v')));
            }
        }

        /// <summary>The token replacements applied to files copied from a template.</summary>
        protected internal TokenProcessor FileTemplateProcessor
        {
            get
            {
                if (this.tokenProcessor == null)
                {
                    this.tokenProcessor = new TokenProcessor();
                }
                return this.tokenProcessor;
            }
        }

        public ImageHandler ImageHandler
        {
            get
            {
                if (this.imageHandler == null)
                {
                    this.imageHandler = new ImageHandler();
                }
                return this.imageHandler;
            }
        }

        internal TrackDocumentsHelper Tracker
        {
            get
            {
                if (this.tracker == null)
                {
                    this.tracker = new TrackDocumentsHelper(this);
                }
                return this.tracker;
            }
        }

        public override bool CanAcceptChildren
        {
            get { return true; }
        }

        public override int SortPriority
        {
            get { return 0; }
        }

        /// <summary>The nodes by item id (256 up); removed nodes leave null.</summary>
        public IList<HierarchyNode> ItemIdMap
        {
            get { return this.itemIds.AsReadOnly(); }
        }

        internal IEnumerable<IVsHierarchyEvents> HierarchyEventSinks
        {
            get { return this.eventSinks.Values.ToArray(); }
        }
        #endregion

        #region item ids and event sinks
        internal uint AddItemId(HierarchyNode node)
        {
            this.itemIds.Add(node);
            return FirstItemId + (uint)(this.itemIds.Count - 1);
        }

        internal void RemoveItemId(uint itemId)
        {
            if (itemId >= FirstItemId && itemId - FirstItemId < this.itemIds.Count)
            {
                this.itemIds[(int)(itemId - FirstItemId)] = null;
            }
        }

        public HierarchyNode NodeFromItemId(uint itemId)
        {
            if (itemId == VSConstants.VSITEMID_ROOT)
            {
                return this;
            }
            if (itemId >= FirstItemId && itemId - FirstItemId < this.itemIds.Count)
            {
                return this.itemIds[(int)(itemId - FirstItemId)];
            }
            return null;
        }

        internal uint AdviseEvents(IVsHierarchyEvents sink)
        {
            uint cookie = this.nextEventCookie++;
            this.eventSinks.Add(cookie, sink);
            return cookie;
        }

        internal void UnadviseEvents(uint cookie)
        {
            this.eventSinks.Remove(cookie);
        }
        #endregion

        #region site, load, close
        public override int SetSite(IOleServiceProvider site)
        {
            this.oleSite = site;
            this.site = site == null ? null : new ServiceProvider(site);
            return VSConstants.S_OK;
        }

        public override int GetSite(out IOleServiceProvider site)
        {
            site = this.oleSite;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Opens the project file (copying the template first when <paramref name="flags"/> asks to clone it)
        /// and builds the tree from its items.
        /// </summary>
        public virtual void Load(string fileName, string location, string name, uint flags, ref Guid iidProject, out int canceled)
        {
            canceled = 0;
            if (this.BuildEngine == null)
            {
                this.BuildEngine = ProjectCollection.GlobalProjectCollection;
            }
            bool clone = (flags & (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE) != 0;
            fileName = Utilities.ToLocalPath(fileName);
            location = Utilities.ToLocalPath(location);
            string templateFolder = Path.GetDirectoryName(fileName);
            if (clone)
            {
                string projectName = string.IsNullOrEmpty(name) ? Path.GetFileName(fileName) : name;
                if (string.IsNullOrEmpty(Path.GetExtension(projectName)))
                {
                    projectName += Path.GetExtension(fileName);
                }
                this.filename = Path.Combine(location, projectName);
                Directory.CreateDirectory(location);
                this.FileTemplateProcessor.Reset();
                this.FileTemplateProcessor.AddReplace("$ProjectGuid$", Guid.NewGuid().ToString("B").ToUpperInvariant());
                this.FileTemplateProcessor.UntokenFile(fileName, this.filename);
                this.FileTemplateProcessor.Reset();
            }
            else
            {
                this.filename = Path.GetFullPath(fileName);
            }
            this.baseUri = null;
            if (this.BuildProject == null || !NativeMethods.IsSamePath(this.BuildProject.FullPath, this.filename))
            {
                this.BuildProject = this.LoadBuildProject(this.filename);
            }
            this.InitializeProjectProperties();
            if (clone)
            {
                this.CopyTemplateItems(templateFolder);
            }
            this.ProcessReferences();
            this.ProcessFolders();
            this.ProcessFiles();
            if (clone)
            {
                this.Save(this.filename, 1, 0);
            }
        }

        private MSBuild.Project LoadBuildProject(string path)
        {
            return this.BuildEngine.GetLoadedProjects(path).FirstOrDefault() ?? this.BuildEngine.LoadProject(path);
        }

        /// <summary>
        /// Copies each file item of a template next to the new project file, untokenized by AddFileFromTemplate;
        /// a template file may carry a ".template" suffix (Properties\AssemblyInfo.cs.template).
        /// </summary>
        private void CopyTemplateItems(string templateFolder)
        {
            foreach (ProjectItem item in this.BuildProject.Items.ToList())
            {
                if (!this.IsItemTypeFileType(item.ItemType))
                {
                    continue;
                }
                string include = Utilities.ToLocalPath(item.EvaluatedInclude);
                string source = Path.Combine(templateFolder, include);
                if (!File.Exists(source))
                {
                    source += ".template";
                }
                string target = Path.Combine(this.ProjectFolder, include);
                if (!File.Exists(source) || File.Exists(target))
                {
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                this.AddFileFromTemplate(source, target);
            }
        }

        /// <summary>Sets the properties a new or loaded project must have; the project type fills them.</summary>
        protected virtual void InitializeProjectProperties()
        {
        }

        /// <summary>Copies a template file into the project.</summary>
        public virtual void AddFileFromTemplate(string source, string target)
        {
            if (!File.Exists(source))
            {
                throw new FileNotFoundException(string.Format("Template file not found: {0}", source));
            }
            File.Copy(source, target, true);
        }

        protected virtual void ProcessReferences()
        {
            ReferenceContainerNode container = this.CreateReferenceContainerNode();
            if (container == null)
            {
                return;
            }
            this.AddChild(container);
            container.LoadReferencesFromBuildProject(this.BuildProject);
        }

        protected virtual ReferenceContainerNode CreateReferenceContainerNode()
        {
            return new ReferenceContainerNode(this);
        }

        public IReferenceContainer GetReferenceContainer()
        {
            for (HierarchyNode child = this.FirstChild; child != null; child = child.NextSibling)
            {
                IReferenceContainer container = child as IReferenceContainer;
                if (container != null)
                {
                    return container;
                }
            }
            return null;
        }

        /// <summary>Makes the folder nodes of the project file's Folder items.</summary>
        protected internal virtual void ProcessFolders()
        {
            foreach (ProjectItem item in this.BuildProject.GetItems(ProjectFileConstants.Folder).ToList())
            {
                this.CreateFolderNodes(Utilities.ToLocalPath(item.EvaluatedInclude));
            }
        }

        /// <summary>Makes the file nodes of the project file's file items.</summary>
        protected internal virtual void ProcessFiles()
        {
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ProjectItem item in this.BuildProject.Items.ToList())
            {
                if (this.FilterItemTypeToBeAddedToHierarchy(item.ItemType) || !this.IsItemTypeFileType(item.ItemType) || !seen.Add(item.EvaluatedInclude))
                {
                    continue;
                }
                this.AddIndependentFileNode(item);
            }
        }

        protected virtual bool FilterItemTypeToBeAddedToHierarchy(string itemType)
        {
            return string.Equals(itemType, ProjectFileConstants.Reference, StringComparison.OrdinalIgnoreCase)
                || string.Equals(itemType, ProjectFileConstants.ProjectReference, StringComparison.OrdinalIgnoreCase);
        }

        protected virtual bool IsItemTypeFileType(string type)
        {
            return Enum.GetNames(typeof(BuildAction)).Any(action => string.Equals(action, type, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds the node of a file item under the folder its LogicPath (else its include) names.</summary>
        protected HierarchyNode AddIndependentFileNode(ProjectItem item)
        {
            string logicPath = item.GetMetadataValue("LogicPath");
            if (string.IsNullOrEmpty(logicPath))
            {
                logicPath = item.EvaluatedInclude;
            }
            FileNode node = this.CreateFileNode(new ProjectElement(this, item, false));
            if (node == null)
            {
                return null;
            }
            int cut = logicPath.LastIndexOfAny(new char[] { '\\', '/' });
            HierarchyNode parent = cut <= 0 ? this : this.CreateFolderNodes(Utilities.ToLocalPath(logicPath.Substring(0, cut)));
            parent.AddChild(node);
            return node;
        }

        /// <summary>Adds file items that name a parent file (DependentUpon) under that file's node.</summary>
        protected void ProcessDependentFileNodes(IList<string> dependentList, IDictionary<string, ProjectItem> dependentItems)
        {
            foreach (string include in dependentList)
            {
                ProjectItem item = dependentItems[include];
                string parentInclude = item.GetMetadataValue(ProjectFileConstants.DependentUpon);
                string folder = Path.GetDirectoryName(Utilities.ToLocalPath(include));
                HierarchyNode parent = this.FindChild(Path.Combine(this.ProjectFolder, folder, Utilities.ToLocalPath(parentInclude)));
                FileNode node = parent is FileNode ? this.CreateFileNode(new ProjectElement(this, item, false)) : null;
                if (node != null)
                {
                    parent.AddChild(node);
                }
                else if (!(parent is FileNode))
                {
                    this.AddIndependentFileNode(item);
                }
            }
        }

        public virtual FileNode CreateFileNode(ProjectElement item)
        {
            return new FileNode(this, item);
        }

        protected internal virtual FolderNode CreateFolderNode(string path, ProjectElement element)
        {
            return new FolderNode(this, path, element);
        }

        /// <summary>Finds or makes the folder nodes of a relative path, one level at a time.</summary>
        public virtual HierarchyNode CreateFolderNodes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            HierarchyNode parent = this;
            string current = string.Empty;
            foreach (string part in path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current += part + "\\";
                parent = this.VerifySubFolderExists(current, parent);
            }
            return parent;
        }

        /// <summary>The folder node of a path under a parent: found in the tree or the project file, else made.</summary>
        protected virtual FolderNode VerifySubFolderExists(string path, HierarchyNode parent)
        {
            string trimmed = path.TrimEnd('\\', '/');
            for (HierarchyNode child = parent.FirstChild; child != null; child = child.NextSibling)
            {
                FolderNode existing = child as FolderNode;
                if (existing != null && string.Equals(existing.VirtualNodeName.TrimEnd('\\', '/'), trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return existing;
                }
            }
            ProjectElement element = null;
            foreach (ProjectItem candidate in this.BuildProject.GetItems(ProjectFileConstants.Folder))
            {
                string logicPath = candidate.GetMetadataValue("LogicPath");
                string key = string.IsNullOrEmpty(logicPath) ? candidate.EvaluatedInclude : logicPath;
                if (string.Equals(key.TrimEnd('\\', '/'), trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    element = new ProjectElement(this, candidate, false);
                    break;
                }
            }
            if (element == null)
            {
                element = this.CreateMsBuildFileItem(path, ProjectFileConstants.Folder);
                element.SetMetadata("LogicPath", path);
            }
            FolderNode folder = this.CreateFolderNode(path, element);
            parent.AddChild(folder);
            return folder;
        }

        /// <summary>Adds an item of the given type to the project file.</summary>
        protected internal ProjectElement CreateMsBuildFileItem(string include, string itemType)
        {
            return new ProjectElement(this, include, itemType);
        }

        public override int Close()
        {
            if (this.isClosed)
            {
                return VSConstants.S_OK;
            }
            this.Dispose(true);
            this.isClosed = true;
            if (this.BuildEngine != null && this.BuildProject != null)
            {
                // The file's XML goes too, so that opening the project again reads it from disk.
                this.BuildEngine.UnloadProject(this.BuildProject);
                this.BuildEngine.UnloadProject(this.BuildProject.Xml);
            }
            return VSConstants.S_OK;
        }
        #endregion

        #region properties of the project file
        public string GetProjectProperty(string propertyName)
        {
            return this.GetProjectProperty(propertyName, true);
        }

        /// <summary>The evaluated value of a project property, or null when the project is not loaded.</summary>
        public virtual string GetProjectProperty(string propertyName, bool resetCache)
        {
            if (this.BuildProject == null)
            {
                return null;
            }
            if (resetCache)
            {
                this.BuildProject.ReevaluateIfNecessary();
            }
            // An undefined property gives an empty string here, because MSBuild's GetPropertyValue
            // returns one. MPF reads the property from the evaluated project instance and gives
            // null when it is not defined, so a null check that works against MPF never fires
            // against this stub.
            return this.BuildProject.GetPropertyValue(propertyName);
        }

        public virtual void SetProjectProperty(string propertyName, string propertyValue)
        {
            if (this.BuildProject == null)
            {
                return;
            }
            string oldValue = this.GetProjectProperty(propertyName, true);
            if (string.Equals(oldValue ?? string.Empty, propertyValue ?? string.Empty, StringComparison.Ordinal))
            {
                return;
            }
            this.BuildProject.SetProperty(propertyName, propertyValue ?? string.Empty);
            this.SetProjectFileDirty(true);
            EventHandler<ProjectPropertyChangedArgs> handler = this.OnProjectPropertyChanged;
            if (handler != null)
            {
                handler(this, new ProjectPropertyChangedArgs(propertyName, oldValue, propertyValue));
            }
        }

        public void SetProjectFileDirty(bool value)
        {
            this.isDirty = value;
        }

        public bool IsProjectFileDirty
        {
            get { return this.isDirty || (this.BuildProject != null && this.BuildProject.IsDirty); }
        }

        /// <summary>Writes the project file (to another file when a name is given); returns an HRESULT.</summary>
        public virtual int Save(string fileToBeSaved, int remember, uint formatIndex)
        {
            if (this.BuildProject == null)
            {
                return VSConstants.E_UNEXPECTED;
            }
            string target = string.IsNullOrEmpty(fileToBeSaved) ? this.filename : fileToBeSaved;
            this.BuildProject.Save(target);
            if (remember != 0 && !NativeMethods.IsSamePath(target, this.filename))
            {
                this.filename = target;
                this.baseUri = null;
            }
            this.isDirty = false;
            return VSConstants.S_OK;
        }

        /// <summary>IPersistFileFormat.IsDirty: whether the project file has unsaved changes.</summary>
        public virtual int IsDirty(out int isDirty)
        {
            isDirty = this.IsProjectFileDirty ? 1 : 0;
            return VSConstants.S_OK;
        }

        public int GetClassID(out Guid classId)
        {
            classId = this.ProjectGuid;
            return VSConstants.S_OK;
        }

        public int GetCurFile(out string fileName, out uint formatIndex)
        {
            fileName = this.filename;
            formatIndex = 0;
            return VSConstants.S_OK;
        }

        public int GetFormatList(out string formatList)
        {
            string extension = Path.GetExtension(this.filename);
            formatList = string.Format("{0} (*{1})\n*{1}\n", this.ProjectType, extension);
            return VSConstants.S_OK;
        }

        public int SaveCompleted(string fileName)
        {
            return VSConstants.S_OK;
        }

        public int InitNew(uint formatIndex)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int Load(string fileName, uint mode, int readOnly)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual bool QueryEditProjectFile(bool suppressUI)
        {
            // This stub only checks that the project is still open. It never consults the shell's
            // query-edit service. MPF calls QueryEditFiles on the project file, which can refuse
            // the edit, for example when a source-control checkout is declined.
            return !this.isClosed;
        }

        internal void SuspendMSBuild()
        {
            this.suspendMSBuildCount++;
        }

        /// <summary>Ends a SuspendMSBuild; the last one re-reads the project.</summary>
        internal void ResumeMSBuild(string targetName)
        {
            // The target named in targetName is ignored here; the last resume only re-evaluates
            // the project. MPF's ResumeMSBuild builds the given target through MSBuild once the
            // count drops back to zero and the project is dirty.
            if (this.suspendMSBuildCount > 0 && --this.suspendMSBuildCount == 0 && this.BuildProject != null)
            {
                this.BuildProject.ReevaluateIfNecessary();
            }
        }

        protected virtual Guid[] GetConfigurationIndependentPropertyPages()
        {
            return new Guid[0];
        }

        public override object GetProperty(int propId)
        {
            switch (propId)
            {
                case (int)__VSHPROPID.VSHPROPID_TypeName:
                    return this.ProjectType;
                case (int)__VSHPROPID.VSHPROPID_ProjectDir:
                    return this.ProjectFolder;
                case (int)__VSHPROPID.VSHPROPID_ExpandByDefault:
                    return true;
                case (int)__VSHPROPID.VSHPROPID_ShowProjInSolutionPage:
                    return this.ShowProjectInSolutionPage;
                case (int)__VSHPROPID.VSHPROPID_DefaultNamespace:
                    return this.GetProjectProperty("RootNamespace");
                case (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList:
                    return string.Join(";", this.GetConfigurationIndependentPropertyPages().Select(g => g.ToString("B")).ToArray());
                case (int)__VSHPROPID2.VSHPROPID_SupportsProjectDesigner:
                    return this.SupportsProjectDesigner;
            }
            return base.GetProperty(propId);
        }

        public override string GetMkDocument()
        {
            return this.filename;
        }

        /// <summary>The project's browse object, which property pages take the project from.</summary>
        protected override NodeProperties CreatePropertiesObject()
        {
            return new NodeProperties(this);
        }
        #endregion

        #region IVsProject3
        public virtual int IsDocumentInProject(string mkDoc, out int found, VSDOCUMENTPRIORITY[] pri, out uint itemId)
        {
            HierarchyNode node = NativeMethods.IsSamePath(mkDoc, this.filename) ? this : this.FindChild(mkDoc);
            found = node == null ? 0 : 1;
            itemId = node == null ? VSConstants.VSITEMID_NIL : node.ID;
            if (pri != null && pri.Length > 0)
            {
                pri[0] = node == null ? VSDOCUMENTPRIORITY.DP_Unsupported : VSDOCUMENTPRIORITY.DP_Standard;
            }
            return VSConstants.S_OK;
        }

        public int GetMkDocument(uint itemId, out string mkDoc)
        {
            HierarchyNode node = this.NodeFromItemId(itemId);
            mkDoc = node == null ? null : node.GetMkDocument();
            return node == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public virtual int OpenItem(uint itemId, ref Guid logicalView, IntPtr punk, out IVsWindowFrame frame)
        {
            frame = null;
            FileNode node = this.NodeFromItemId(itemId) as FileNode;
            if (node == null)
            {
                return VSConstants.E_FAIL;
            }
            return node.GetDocumentManager().Open(ref logicalView, punk, out frame);
        }

        public virtual int OpenItemWithSpecific(uint itemId, uint editorFlags, ref Guid editorType, string physicalView, ref Guid logicalView, IntPtr docDataExisting, out IVsWindowFrame frame)
        {
            frame = null;
            FileNode node = this.NodeFromItemId(itemId) as FileNode;
            if (node == null)
            {
                return VSConstants.E_FAIL;
            }
            return node.GetDocumentManager().OpenWithSpecific(editorFlags, ref editorType, physicalView, ref logicalView, docDataExisting, out frame);
        }

        public virtual int GetItemContext(uint itemId, out IOleServiceProvider psp)
        {
            HierarchyNode node = this.NodeFromItemId(itemId);
            psp = node == null ? null : node.OleServiceProvider;
            return node == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public virtual int GenerateUniqueItemName(uint itemIdLoc, string ext, string suggestedRoot, out string itemName)
        {
            HierarchyNode node = this.NodeFromItemId(itemIdLoc) ?? this;
            string root = string.IsNullOrEmpty(suggestedRoot) ? "NewFolder" : suggestedRoot.Trim();
            string extension = ext == null ? string.Empty : ext.Trim();
            for (int index = 1; ; index++)
            {
                string candidate = root + index + extension;
                bool taken = false;
                for (HierarchyNode n = node.FirstChild; n != null && !taken; n = n.NextSibling)
                {
                    taken = string.Equals(n.Caption, candidate, StringComparison.OrdinalIgnoreCase);
                }
                if (!taken)
                {
                    itemName = candidate;
                    return VSConstants.S_OK;
                }
            }
        }

        public virtual int AddItem(uint itemIdLoc, VSADDITEMOPERATION op, string itemName, uint filesToOpen, string[] files, IntPtr dlgOwner, VSADDRESULT[] result)
        {
            Guid empty = Guid.Empty;
            return this.AddItemWithSpecific(itemIdLoc, op, itemName, filesToOpen, files, dlgOwner, 0, ref empty, null, ref empty, result);
        }

        /// <summary>Copies (or clones from a template) the files into the folder of the location node and adds their nodes.</summary>
        public virtual int AddItemWithSpecific(uint itemIdLoc, VSADDITEMOPERATION op, string itemName, uint filesToOpen, string[] files, IntPtr dlgOwner, uint editorFlags, ref Guid editorType, string physicalView, ref Guid logicalView, VSADDRESULT[] result)
        {
            if (files == null || result == null || files.Length == 0 || result.Length == 0)
            {
                return VSConstants.E_INVALIDARG;
            }
            HierarchyNode node = this.NodeFromItemId(itemIdLoc);
            if (node == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            node = node.GetDragTargetHandlerNode();
            if (op == VSADDITEMOPERATION.VSADDITEMOP_LINKTOFILE)
            {
                return VSConstants.E_NOTIMPL;
            }
            if (op == VSADDITEMOPERATION.VSADDITEMOP_RUNWIZARD)
            {
                result[0] = this.RunWizard(node, itemName, files[0], dlgOwner);
                return VSConstants.S_OK;
            }
            string baseDir = this.GetBaseDirectoryForAddingFiles(node);
            HierarchyNode lastAdded = null;
            foreach (string source in files)
            {
                string target = Path.Combine(baseDir, op == VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE ? Path.GetFileName(itemName) : Path.GetFileName(source));
                HierarchyNode existing = this.FindChild(target);
                // An existing target file is silently overwritten here without calling
                // CanOverwriteExistingItem or the document tracker. MPF asks
                // CanOverwriteExistingItem first and sets ADDRESULT_Cancel when the user answers
                // No.
                if (!NativeMethods.IsSamePath(source, target))
                {
                    if (op == VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE)
                    {
                        this.AddFileFromTemplate(source, target);
                    }
                    else
                    {
                        File.Copy(source, target, true);
                    }
                }
                lastAdded = existing ?? this.AddNewFileNodeToHierarchy(node, target);
                result[0] = VSADDRESULT.ADDRESULT_Success;
            }
            if (lastAdded != null && filesToOpen > 0 && lastAdded is FileNode)
            {
                IVsWindowFrame frame;
                Guid view = logicalView;
                ErrorHandler.ThrowOnFailure(this.OpenItem(lastAdded.ID, ref view, IntPtr.Zero, out frame));
                if (frame != null)
                {
                    frame.Show();
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>Runs an add-item wizard (a .vsz) through the automation model.</summary>
        protected internal virtual VSADDRESULT RunWizard(HierarchyNode parentNode, string itemName, string wizardToRun, IntPtr dlgOwner)
        {
            EnvDTE.DTE dte = this.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
            if (dte == null)
            {
                return VSADDRESULT.ADDRESULT_Failure;
            }
            object[] contextParams = new object[]
            {
                EnvDTE.Constants.vsWizardAddItem,
                this.Caption,
                null,
                this.GetBaseDirectoryForAddingFiles(parentNode),
                itemName,
                string.Empty,
                false
            };
            EnvDTE.wizardResult wizardResult = dte.LaunchWizard(wizardToRun, ref contextParams);
            return wizardResult == EnvDTE.wizardResult.wizardResultSuccess ? VSADDRESULT.ADDRESULT_Success
                : wizardResult == EnvDTE.wizardResult.wizardResultCancel ? VSADDRESULT.ADDRESULT_Cancel : VSADDRESULT.ADDRESULT_Failure;
        }

        protected VSQUERYADDFILEFLAGS[] GetQueryAddFileFlags(string[] files)
        {
            return files.Select(f => VSQUERYADDFILEFLAGS.VSQUERYADDFILEFLAGS_NoFlags).ToArray();
        }

        /// <summary>The physical folder new files of a node go to.</summary>
        protected virtual string GetBaseDirectoryForAddingFiles(HierarchyNode nodeToAddFile)
        {
            if (nodeToAddFile == null || nodeToAddFile is ProjectNode)
            {
                return this.ProjectFolder;
            }
            if (nodeToAddFile is FolderNode)
            {
                return Utilities.ToLocalPath(nodeToAddFile.Url);
            }
            return Path.GetDirectoryName(nodeToAddFile.Url);
        }

        /// <summary>Asks whether an existing item may be replaced: S_OK, or OLECMDERR_E_CANCELED.</summary>
        protected virtual int CanOverwriteExistingItem(string originalFileName, string computedNewFileName)
        {
            string message = string.Format(SR.GetString(SR.FileAlreadyExists, System.Globalization.CultureInfo.CurrentUICulture), Path.GetFileName(computedNewFileName));
            int answer = VsShellUtilities.ShowMessageBox(this.Site, string.Empty, message, OLEMSGICON.OLEMSGICON_QUERY, OLEMSGBUTTON.OLEMSGBUTTON_YESNO, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            return answer == NativeMethods.IDNO ? OleConstants.OLECMDERR_E_CANCELED : VSConstants.S_OK;
        }

        /// <summary>After its file was replaced on disk, the node is redrawn and the project marked changed.</summary>
        protected virtual void OverwriteExistingItem(HierarchyNode existingNode)
        {
            existingNode.ReDraw(UIHierarchyElement.Icon | UIHierarchyElement.Caption);
            this.SetProjectFileDirty(true);
        }

        /// <summary>Adds a file already on disk to the project file and the tree, under the given parent.</summary>
        protected internal virtual HierarchyNode AddNewFileNodeToHierarchy(HierarchyNode parentNode, string fileName)
        {
            string include = PackageUtilities.MakeRelativeIfRooted(fileName, this.BaseURI);
            string itemType = string.Equals(Path.GetExtension(fileName), ".cs", StringComparison.OrdinalIgnoreCase) ? BuildAction.Compile.ToString() : BuildAction.Content.ToString();
            ProjectElement element = this.CreateMsBuildFileItem(include, itemType);
            string parentLogicPath = parentNode is ProjectNode ? string.Empty : parentNode.GetLogicPath();
            element.SetMetadata("LogicPath", string.IsNullOrEmpty(parentLogicPath) ? include : parentLogicPath.TrimEnd('\\', '/') + "\\" + Path.GetFileName(fileName));
            FileNode child = this.CreateFileNode(element);
            if (child == null)
            {
                return null;
            }
            parentNode.AddChild(child);
            this.SetProjectFileDirty(true);
            return child;
        }

        public virtual int RemoveItem(uint reserved, uint itemId, out int result)
        {
            HierarchyNode node = this.NodeFromItemId(itemId);
            result = node == null || node == this ? 0 : 1;
            if (result != 0)
            {
                node.Remove(false);
            }
            return VSConstants.S_OK;
        }

        public virtual int ReopenItem(uint itemId, ref Guid editorType, string physicalView, ref Guid logicalView, IntPtr docDataExisting, out IVsWindowFrame frame)
        {
            return this.OpenItemWithSpecific(itemId, 0, ref editorType, physicalView, ref logicalView, docDataExisting, out frame);
        }

        public virtual int TransferItem(string oldMkDoc, string newMkDoc, IVsWindowFrame frame)
        {
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region references
        public virtual int AddComponent(VSADDCOMPOPERATION dwAddCompOperation, uint cComponents, IntPtr[] rgpcsdComponents, IntPtr hwndDialog, VSADDCOMPRESULT[] pResult)
        {
            if (rgpcsdComponents == null || pResult == null)
            {
                return VSConstants.E_FAIL;
            }
            pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Failure;
            IReferenceContainer references = this.GetReferenceContainer();
            if (references == null)
            {
                return VSConstants.E_NOTIMPL;
            }
            for (int i = 0; i < cComponents; i++)
            {
                VSCOMPONENTSELECTORDATA data = (VSCOMPONENTSELECTORDATA)Marshal.PtrToStructure(rgpcsdComponents[i], typeof(VSCOMPONENTSELECTORDATA));
                if (references.AddReferenceFromSelectorData(data, null) != null)
                {
                    pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Success;
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>Shows the host's component picker for this project.</summary>
        public virtual int AddProjectReference()
        {
            IVsComponentSelectorDlg4 dialog = this.GetService(typeof(SVsComponentSelectorDlg)) as IVsComponentSelectorDlg4;
            if (dialog == null)
            {
                return VSConstants.E_FAIL;
            }
            VSCOMPONENTSELECTORTABINIT[] tabs = new VSCOMPONENTSELECTORTABINIT[]
            {
                new VSCOMPONENTSELECTORTABINIT { dwSize = (uint)Marshal.SizeOf(typeof(VSCOMPONENTSELECTORTABINIT)), guidTab = VSConstants.GUID_COMPlusPage, varTabInitInfo = this.GetComponentPickerDirectories() },
                new VSCOMPONENTSELECTORTABINIT { dwSize = (uint)Marshal.SizeOf(typeof(VSCOMPONENTSELECTORTABINIT)), guidTab = VSConstants.GUID_SolutionPage, varTabInitInfo = (int)__VSHPROPID.VSHPROPID_ShowProjInSolutionPage }
            };
            string browseLocation = this.ProjectFolder;
            return dialog.ComponentSelectorDlg5(0, this, 0, null, SR.GetString(SR.AddReferenceDialogTitle, System.Globalization.CultureInfo.CurrentUICulture), "VS.AddReference",
                ref addComponentDialogSizeX, ref addComponentDialogSizeY, (uint)tabs.Length, tabs, ref addComponentLastActiveTab, string.Empty, ref browseLocation, this.TargetFrameworkMoniker.FullName);
        }

        /// <summary>The folders the assembly tab of the picker lists: the project's output folder.</summary>
        protected virtual string GetComponentPickerDirectories()
        {
            string output = this.GetProjectProperty("OutputPath");
            return string.IsNullOrEmpty(output) ? this.ProjectFolder : Path.Combine(this.ProjectFolder, Utilities.ToLocalPath(output));
        }
        #endregion

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IVsHierarchyEvents sink in this.HierarchyEventSinks)
                {
                    sink.OnInvalidateItems(VSConstants.VSITEMID_ROOT);
                }
                this.eventSinks.Clear();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
