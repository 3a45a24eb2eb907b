// Stands in for MSBuild's evaluation API (Microsoft.Build.Evaluation): projects loaded, evaluated and edited over their XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;

namespace Microsoft.Build.Evaluation
{
    /// <summary>
    /// The loaded projects, at most one per full path (compared without regard to case), and the
    /// global properties handed to every project loaded here.
    /// </summary>
    public class ProjectCollection
    {
        private static readonly object globalLock = new object();
        private static ProjectCollection globalProjectCollection;

        private readonly List<Project> loadedProjects = new List<Project>();
        private readonly Dictionary<string, ProjectRootElement> rootElements = new Dictionary<string, ProjectRootElement>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> globalProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ProjectCollection()
        {
        }

        public static ProjectCollection GlobalProjectCollection
        {
            get
            {
                lock (globalLock)
                {
                    if (globalProjectCollection == null)
                    {
                        globalProjectCollection = new ProjectCollection();
                    }
                    return globalProjectCollection;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (this.loadedProjects)
                {
                    return this.loadedProjects.Count;
                }
            }
        }

        public ICollection<Project> LoadedProjects
        {
            get
            {
                lock (this.loadedProjects)
                {
                    return this.loadedProjects.ToList();
                }
            }
        }

        internal IDictionary<string, string> GlobalProperties
        {
            get
            {
                lock (this.loadedProjects)
                {
                    return new Dictionary<string, string>(this.globalProperties, StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        public ICollection<Project> GetLoadedProjects(string fullPath)
        {
            string path = Path.GetFullPath(fullPath);
            lock (this.loadedProjects)
            {
                return this.loadedProjects.Where(p => string.Equals(p.FullPath, path, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        /// <summary>Returns the project already loaded for that path, or loads it.</summary>
        public Project LoadProject(string fileName)
        {
            lock (this.loadedProjects)
            {
                // A project already loaded from the path is returned whatever its global
                // properties. MSBuild also matches on global properties and tools version, and
                // loads a separate project when they differ.
                Project loaded = this.GetLoadedProjects(fileName).FirstOrDefault();
                return loaded ?? new Project(fileName, this);
            }
        }

        /// <summary>Sets a global property here and on every project loaded here.</summary>
        public void SetGlobalProperty(string name, string value)
        {
            List<Project> projects;
            lock (this.loadedProjects)
            {
                this.globalProperties[name] = value;
                projects = this.loadedProjects.ToList();
            }
            foreach (Project project in projects)
            {
                project.SetGlobalProperty(name, value);
            }
        }

        public void UnloadProject(Project project)
        {
            lock (this.loadedProjects)
            {
                if (!this.loadedProjects.Remove(project))
                {
                    throw new InvalidOperationException(string.Format("The project \"{0}\" is not loaded in this collection.", project.FullPath));
                }
            }
        }

        /// <summary>Drops the cached XML of a file, so that the next load reads the file again.</summary>
        public void UnloadProject(ProjectRootElement projectRootElement)
        {
            lock (this.loadedProjects)
            {
                if (this.loadedProjects.Any(p => p.Xml == projectRootElement))
                {
                    throw new InvalidOperationException(string.Format("The project file \"{0}\" is still used by a loaded project.", projectRootElement.FullPath));
                }
                string key = this.rootElements.Where(pair => pair.Value == projectRootElement).Select(pair => pair.Key).FirstOrDefault();
                if (key != null)
                {
                    this.rootElements.Remove(key);
                }
            }
        }

        internal ProjectRootElement OpenRootElement(string fullPath)
        {
            lock (this.loadedProjects)
            {
                // The XML of an unloaded project is kept (with its unsaved edits) for the next load,
                // unless it has none and the file changed on disk since.
                ProjectRootElement root;
                if (!this.rootElements.TryGetValue(fullPath, out root)
                    || (!root.HasUnsavedChanges && File.GetLastWriteTimeUtc(fullPath) != root.FileTimeUtc))
                {
                    root = ProjectRootElement.Open(fullPath);
                    this.rootElements[fullPath] = root;
                }
                return root;
            }
        }

        internal void Register(Project project)
        {
            lock (this.loadedProjects)
            {
                if (this.GetLoadedProjects(project.FullPath).Count > 0)
                {
                    throw new InvalidOperationException(string.Format("An equivalent project (a project with the same path) is already loaded in the project collection: \"{0}\".", project.FullPath));
                }
                this.loadedProjects.Add(project);
            }
        }
    }

    /// <summary>
    /// A project file evaluated: properties (last definition wins, $(Name) expanded, conditions
    /// tested), then items with their metadata in document order. Edits go to the XML and the
    /// project reevaluates before its next read.
    /// </summary>
    public class Project
    {
        private readonly object evaluationLock = new object();
        private readonly Dictionary<string, string> globalProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Evaluator.Result evaluated;
        private bool needsEvaluation = true;

        public Project(string projectFile)
            : this(projectFile, ProjectCollection.GlobalProjectCollection)
        {
        }

        internal Project(string projectFile, ProjectCollection collection)
        {
            this.ProjectCollection = collection;
            foreach (KeyValuePair<string, string> pair in collection.GlobalProperties)
            {
                this.globalProperties[pair.Key] = pair.Value;
            }
            this.Xml = collection.OpenRootElement(Path.GetFullPath(projectFile));
            this.Xml.Changed += (sender, e) => this.Invalidate();
            collection.Register(this);
        }

        internal ProjectCollection ProjectCollection { get; private set; }

        public ProjectRootElement Xml { get; private set; }

        public string FullPath
        {
            get { return this.Xml.FullPath; }
        }

        public string DirectoryPath
        {
            get { return this.Xml.DirectoryPath; }
        }

        public bool IsDirty
        {
            // This stub reports unsaved XML edits: the value stays true after reevaluation until
            // the file is saved, and a global property change leaves it false. MSBuild's
            // Project.IsDirty instead means that the project needs reevaluation.
            get { return this.Xml.HasUnsavedChanges; }
        }

        /// <summary>Every item, in document order.</summary>
        public ICollection<ProjectItem> Items
        {
            get { return this.Evaluated().Items.ToList(); }
        }

        /// <summary>Counts evaluations, so that cached build snapshots can tell they are out of date.</summary>
        internal int EvaluationCount { get; private set; }

        public ICollection<ProjectItem> GetItems(string itemType)
        {
            return this.Evaluated().Items.Where(i => string.Equals(i.ItemType, itemType, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public ICollection<ProjectItem> GetItemsByEvaluatedInclude(string evaluatedInclude)
        {
            return this.Evaluated().Items.Where(i => string.Equals(i.EvaluatedInclude, evaluatedInclude, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>The evaluated value, or an empty string when the property is not defined.</summary>
        public string GetPropertyValue(string name)
        {
            ProjectProperty property = this.GetProperty(name);
            return property == null ? string.Empty : property.EvaluatedValue;
        }

        internal ProjectProperty GetProperty(string name)
        {
            ProjectProperty property;
            return this.Evaluated().Properties.TryGetValue(name, out property) ? property : null;
        }

        /// <summary>
        /// Changes the definition that won the evaluation when it is in this file; otherwise adds
        /// the property to the first PropertyGroup without a condition.
        /// </summary>
        public ProjectProperty SetProperty(string name, string unevaluatedValue)
        {
            lock (this.evaluationLock)
            {
                ProjectProperty existing = this.GetProperty(name);
                if (existing != null && existing.Element != null && existing.Element.Document == this.Xml.Document)
                {
                    if (existing.UnevaluatedValue == unevaluatedValue)
                    {
                        return existing;
                    }
                    existing.Element.Value = unevaluatedValue;
                }
                else
                {
                    XElement root = this.Xml.Document.Root;
                    XNamespace ns = this.Xml.Namespace;
                    XElement group = root.Elements(ns + "PropertyGroup").FirstOrDefault(g => g.Attribute("Condition") == null);
                    if (group == null)
                    {
                        group = new XElement(ns + "PropertyGroup");
                        XElement first = root.Elements().FirstOrDefault();
                        if (first != null)
                        {
                            first.AddBeforeSelf(group, new XText("\n" + XmlLayout.IndentOf(first)));
                        }
                        else
                        {
                            XmlLayout.AppendChild(root, group);
                        }
                    }
                    XmlLayout.AppendChild(group, new XElement(ns + name, unevaluatedValue));
                }
                this.Xml.MarkChanged();
                return this.GetProperty(name);
            }
        }

        /// <summary>Sets a global property (it overrides the file's definitions); true if it changed.</summary>
        public bool SetGlobalProperty(string name, string escapedValue)
        {
            lock (this.evaluationLock)
            {
                string old;
                if (this.globalProperties.TryGetValue(name, out old) && old == escapedValue)
                {
                    return false;
                }
                this.globalProperties[name] = escapedValue;
                this.Invalidate();
                return true;
            }
        }

        /// <summary>
        /// Adds an item element after the last item of the same type (in a group without a
        /// condition), or in a new ItemGroup after the last one.
        /// </summary>
        public IList<ProjectItem> AddItem(string itemType, string unevaluatedInclude)
        {
            lock (this.evaluationLock)
            {
                XElement root = this.Xml.Document.Root;
                XNamespace ns = this.Xml.Namespace;
                var element = new XElement(ns + itemType, new XAttribute("Include", unevaluatedInclude));
                List<XElement> groups = root.Elements(ns + "ItemGroup").ToList();
                XElement sameType = groups.Where(g => g.Attribute("Condition") == null)
                    .SelectMany(g => g.Elements(ns + itemType)).LastOrDefault();
                if (sameType != null)
                {
                    XmlLayout.InsertAfter(sameType, element);
                }
                else
                {
                    var group = new XElement(ns + "ItemGroup");
                    XElement after = groups.LastOrDefault() ?? root.Elements(ns + "PropertyGroup").LastOrDefault();
                    if (after != null)
                    {
                        XmlLayout.InsertAfter(after, group);
                    }
                    else
                    {
                        XmlLayout.AppendChild(root, group);
                    }
                    XmlLayout.AppendChild(group, element);
                }
                this.Xml.MarkChanged();
                return this.Evaluated().Items.Where(i => i.Element == element).ToList();
            }
        }

        /// <summary>Removes the item's element (and its ItemGroup when that becomes empty).</summary>
        public bool RemoveItem(ProjectItem item)
        {
            lock (this.evaluationLock)
            {
                if (item == null || !this.Evaluated().Items.Contains(item))
                {
                    return false;
                }
                XElement group = item.Element.Parent;
                XmlLayout.Remove(item.Element);
                if (group != null && group.Parent != null && !group.HasElements)
                {
                    XmlLayout.Remove(group);
                }
                this.Xml.MarkChanged();
                return true;
            }
        }

        public void RemoveItems(IEnumerable<ProjectItem> items)
        {
            foreach (ProjectItem item in items.ToList())
            {
                this.RemoveItem(item);
            }
        }

        public void ReevaluateIfNecessary()
        {
            this.Evaluated();
        }

        public void Save(string path)
        {
            this.Xml.Save(path);
        }

        public void Save(string path, Encoding encoding)
        {
            this.Xml.Save(path, encoding);
        }

        /// <summary>Builds the project as it is in memory with its default targets.</summary>
        public bool Build()
        {
            return this.Build(new string[0], Enumerable.Empty<ILogger>());
        }

        public bool Build(string[] targets, IEnumerable<ILogger> loggers)
        {
            return this.CreateProjectInstance().Build(targets, loggers);
        }

        /// <summary>A snapshot of the project as it is now: its XML text and global properties.</summary>
        internal ProjectInstance CreateProjectInstance()
        {
            lock (this.evaluationLock)
            {
                this.Evaluated();
                return new ProjectInstance(this.FullPath, this.Xml.ToXmlText(this.Xml.Encoding), this.Xml.Encoding, this.globalProperties);
            }
        }

        internal void Invalidate()
        {
            lock (this.evaluationLock)
            {
                this.needsEvaluation = true;
            }
        }

        private Evaluator.Result Evaluated()
        {
            lock (this.evaluationLock)
            {
                if (this.needsEvaluation || this.evaluated == null)
                {
                    this.evaluated = Evaluator.Evaluate(this, this.globalProperties, this.evaluated);
                    this.needsEvaluation = false;
                    this.EvaluationCount++;
                }
                return this.evaluated;
            }
        }
    }

    public class ProjectProperty
    {
        internal ProjectProperty(string name, string unevaluatedValue, string escapedValue, XElement element)
        {
            this.Name = name;
            this.UnevaluatedValue = unevaluatedValue;
            this.EscapedValue = escapedValue;
            this.Element = element;
        }

        internal string Name { get; private set; }

        internal string UnevaluatedValue { get; private set; }

        internal string EvaluatedValue
        {
            get { return Evaluator.Unescape(this.EscapedValue); }
        }

        internal string EscapedValue { get; private set; }

        /// <summary>The XML that defined the value; null for global, reserved and environment properties.</summary>
        internal XElement Element { get; private set; }
    }

    /// <summary>One evaluated item. It stays the same object across reevaluations of its element.</summary>
    public class ProjectItem
    {
        /// <summary>
        /// RecursiveDir, ModifiedTime, CreatedTime and AccessedTime are missing from this list.
        /// Here they can be set as ordinary metadata and are never computed, whereas MSBuild
        /// reserves and computes them along with these seven.
        /// </summary>
        private static readonly string[] WellKnownMetadata = { "FullPath", "RootDir", "Filename", "Extension", "RelativeDir", "Directory", "Identity" };

        private Dictionary<string, string> metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string escapedInclude;

        internal ProjectItem(Project project, XElement element, int index)
        {
            this.Project = project;
            this.Element = element;
            this.Index = index;
        }

        internal Project Project { get; private set; }

        public ProjectItemElement Xml
        {
            get { return this.Project.Xml.ItemElementFor(this.Element); }
        }

        public string ItemType
        {
            get { return this.Element.Name.LocalName; }
            set { this.Xml.ItemType = value; }
        }

        public string UnevaluatedInclude
        {
            get { return this.Xml.Include; }
            set { this.Xml.Include = value; }
        }

        public string EvaluatedInclude
        {
            get
            {
                this.Project.ReevaluateIfNecessary();
                return Evaluator.Unescape(this.escapedInclude);
            }
        }

        internal XElement Element { get; private set; }

        internal int Index { get; private set; }

        /// <summary>The evaluated value of the metadata (well-known ones computed from the include), or an empty string.</summary>
        public string GetMetadataValue(string name)
        {
            this.Project.ReevaluateIfNecessary();
            string wellKnown = this.GetWellKnownMetadata(name);
            if (wellKnown != null)
            {
                return wellKnown;
            }
            string value;
            return this.metadata.TryGetValue(name, out value) ? Evaluator.Unescape(value) : string.Empty;
        }

        /// <summary>Sets the metadata on the item's element: an existing child element or attribute, or a new child element.</summary>
        public void SetMetadataValue(string name, string unevaluatedValue)
        {
            if (WellKnownMetadata.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException(string.Format("\"{0}\" is a reserved item metadata and cannot be set.", name));
            }
            XElement child = this.Element.Elements().LastOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            XAttribute attribute = Evaluator.MetadataAttributes(this.Element).FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            if (child != null)
            {
                if (child.Value == unevaluatedValue)
                {
                    return;
                }
                child.Value = unevaluatedValue;
            }
            else if (attribute != null)
            {
                if (attribute.Value == unevaluatedValue)
                {
                    return;
                }
                attribute.Value = unevaluatedValue;
            }
            else
            {
                XmlLayout.AppendChild(this.Element, new XElement(this.Element.Name.Namespace + name, unevaluatedValue));
            }
            this.Project.Xml.MarkChanged();
        }

        public bool RemoveMetadata(string name)
        {
            bool removed = false;
            foreach (XElement child in this.Element.Elements().Where(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                XmlLayout.Remove(child);
                removed = true;
            }
            foreach (XAttribute attribute in Evaluator.MetadataAttributes(this.Element).Where(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                attribute.Remove();
                removed = true;
            }
            if (removed)
            {
                if (!this.Element.HasElements && this.Element.Nodes().All(n => n is XText && ((XText)n).Value.Trim().Length == 0))
                {
                    this.Element.RemoveNodes();
                }
                this.Project.Xml.MarkChanged();
            }
            return removed;
        }

        /// <summary>Changes the include to the new name.</summary>
        public void Rename(string name)
        {
            this.Xml.Include = name;
        }

        internal void Update(string include, Dictionary<string, string> evaluatedMetadata)
        {
            this.escapedInclude = include;
            this.metadata = evaluatedMetadata;
        }

        private string GetWellKnownMetadata(string name)
        {
            string include = this.EvaluatedInclude;
            string path = include.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            switch (name.ToLowerInvariant())
            {
                case "identity":
                    return include;
                case "fullpath":
                    return Path.GetFullPath(Path.Combine(this.Project.DirectoryPath, path));
                case "rootdir":
                    return Path.GetPathRoot(Path.GetFullPath(Path.Combine(this.Project.DirectoryPath, path)));
                case "filename":
                    return Path.GetFileNameWithoutExtension(path);
                case "extension":
                    return Path.GetExtension(path);
                case "relativedir":
                    int cut = Math.Max(include.LastIndexOf('\\'), include.LastIndexOf('/'));
                    return cut >= 0 ? include.Substring(0, cut + 1) : string.Empty;
                case "directory":
                    string full = Path.GetFullPath(Path.Combine(this.Project.DirectoryPath, path));
                    string dir = Path.GetDirectoryName(full) ?? string.Empty;
                    string rootDir = Path.GetPathRoot(full) ?? string.Empty;
                    dir = dir.Length >= rootDir.Length ? dir.Substring(rootDir.Length) : dir;
                    return dir.Length > 0 ? dir + Path.DirectorySeparatorChar : dir;
                default:
                    return null;
            }
        }
    }
}
