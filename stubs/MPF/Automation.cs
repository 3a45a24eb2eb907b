// Stands in for MPF (Managed Package Framework for Projects): the automation (EnvDTE/VSLangProj) objects of a project and its items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.Automation
{
    /// <summary>EnvDTE.Project over a project node.</summary>
    [ComVisible(true)]
    public class OAProject : EnvDTE.Project
    {
        private readonly ProjectNode project;

        public OAProject(ProjectNode project)
        {
            this.project = project;
        }

        public ProjectNode Project
        {
            get { return this.project; }
        }

        public virtual string Name
        {
            get { return this.project.Caption; }
            // Setting the name throws here, while EnvDTE.Project.Name can be set in Visual Studio
            // to rename the project.
            set { throw new NotImplementedException(); }
        }

        public virtual string FileName
        {
            get { return this.project.Url; }
        }

        public virtual string FullName
        {
            get { return this.project.Url; }
        }

        /// <summary>The project file's path relative to the solution folder, as the solution names it.</summary>
        public virtual string UniqueName
        {
            get
            {
                IVsSolution solution = this.project.GetService(typeof(SVsSolution)) as IVsSolution;
                string uniqueName;
                if (solution != null && ErrorHandler.Succeeded(solution.GetUniqueNameOfProject(this.project, out uniqueName)))
                {
                    return uniqueName;
                }
                return this.project.ProjectFile;
            }
        }

        public virtual string Kind
        {
            get { return this.project.ProjectGuid.ToString("B").ToUpperInvariant(); }
        }

        public virtual object Object
        {
            get { return this.project.Object; }
        }

        public virtual DTE DTE
        {
            get { return (DTE)this.project.GetService(typeof(DTE)); }
        }

        public virtual bool IsDirty
        {
            get { return this.project.IsProjectFileDirty; }
            set { this.project.SetProjectFileDirty(value); }
        }

        public virtual bool Saved
        {
            get { return !this.IsDirty; }
            set { this.IsDirty = !value; }
        }

        public virtual ProjectItems ProjectItems
        {
            get { return new OAProjectItems(this, this.project); }
        }

        public virtual void Save(string FileName = "")
        {
            ErrorHandler.ThrowOnFailure(this.project.Save(string.IsNullOrEmpty(FileName) ? null : FileName, 1, 0));
        }

        public virtual void SaveAs(string NewFileName)
        {
            ErrorHandler.ThrowOnFailure(this.project.Save(NewFileName, 1, 0));
        }

        /// <summary>
        /// Collection, Properties, Globals, CodeModel, Delete and the extender members throw
        /// NotImplementedException here. In Visual Studio, Collection gives the solution's
        /// Projects, Properties gives the project's properties and Delete removes the project from
        /// the solution.
        /// </summary>
        public virtual Projects Collection
        {
            get { throw new NotImplementedException(); }
        }

        public virtual Properties Properties
        {
            get { throw new NotImplementedException(); }
        }

        public virtual object get_Extender(string ExtenderName)
        {
            throw new NotImplementedException();
        }

        public virtual object ExtenderNames
        {
            get { throw new NotImplementedException(); }
        }

        public virtual string ExtenderCATID
        {
            get { throw new NotImplementedException(); }
        }

        public virtual ConfigurationManager ConfigurationManager
        {
            get { return new OAConfigurationManager(this); }
        }

        public virtual Globals Globals
        {
            get { throw new NotImplementedException(); }
        }

        public virtual ProjectItem ParentProjectItem
        {
            get { throw new NotImplementedException(); }
        }

        public virtual CodeModel CodeModel
        {
            get { throw new NotImplementedException(); }
        }

        public virtual void Delete()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>EnvDTE.ConfigurationManager of a project: its active configuration.</summary>
    [ComVisible(true)]
    public class OAConfigurationManager : ConfigurationManager
    {
        private readonly OAProject project;

        public OAConfigurationManager(OAProject project)
        {
            this.project = project;
        }

        /// <summary>The configuration and platform the project file is evaluated with (its Configuration and Platform properties).</summary>
        public Configuration ActiveConfiguration
        {
            get { return new OAConfiguration(this, this.project.Project); }
        }

        public DTE DTE
        {
            get { return this.project.DTE; }
        }

        public object Parent
        {
            get { return this.project; }
        }

        /// <summary>
        /// Item, Count, enumeration and the row and platform members throw here, whereas Visual
        /// Studio's configuration manager lists, adds and deletes configurations and platforms.
        /// Only ActiveConfiguration, DTE and Parent work.
        /// </summary>
        public Configuration Item(object index, string Platform = "")
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerator GetEnumerator()
        {
            throw new NotImplementedException();
        }

        public Configurations ConfigurationRow(string Name)
        {
            throw new NotImplementedException();
        }

        public Configurations AddConfigurationRow(string NewName, string ExistingName, bool Propagate)
        {
            throw new NotImplementedException();
        }

        public void DeleteConfigurationRow(string Name)
        {
            throw new NotImplementedException();
        }

        public object ConfigurationRowNames
        {
            get { throw new NotImplementedException(); }
        }

        public Configurations Platform(string Name)
        {
            throw new NotImplementedException();
        }

        public Configurations AddPlatform(string NewName, string ExistingName, bool Propagate)
        {
            throw new NotImplementedException();
        }

        public void DeletePlatform(string Name)
        {
            throw new NotImplementedException();
        }

        public object PlatformNames
        {
            get { throw new NotImplementedException(); }
        }

        public object SupportedPlatforms
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>EnvDTE.Configuration: a project configuration, whose properties are the project file's properties as evaluated for it.</summary>
    [ComVisible(true)]
    public class OAConfiguration : Configuration
    {
        private readonly OAConfigurationManager manager;
        private readonly ProjectNode project;

        public OAConfiguration(OAConfigurationManager manager, ProjectNode project)
        {
            this.manager = manager;
            this.project = project;
        }

        public Properties Properties
        {
            get { return new OAProperties(this, this.project); }
        }

        public DTE DTE
        {
            get { return this.manager.DTE; }
        }

        public ConfigurationManager Collection
        {
            get { return this.manager; }
        }

        /// <summary>
        /// ConfigurationName and PlatformName throw here, though in Visual Studio they give the
        /// names of the configuration and the platform, such as Debug.
        /// </summary>
        public string ConfigurationName
        {
            get { throw new NotImplementedException(); }
        }

        public string PlatformName
        {
            get { throw new NotImplementedException(); }
        }

        public vsConfigurationType Type
        {
            get { throw new NotImplementedException(); }
        }

        public object Owner
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsBuildable
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsRunable
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsDeployable
        {
            get { throw new NotImplementedException(); }
        }

        public object Object
        {
            get { throw new NotImplementedException(); }
        }

        public object get_Extender(string ExtenderName)
        {
            throw new NotImplementedException();
        }

        public object ExtenderNames
        {
            get { throw new NotImplementedException(); }
        }

        public string ExtenderCATID
        {
            get { throw new NotImplementedException(); }
        }

        public OutputGroups OutputGroups
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>EnvDTE.Properties over the project file's evaluated properties (through the MSBuild project).</summary>
    [ComVisible(true)]
    public class OAProperties : Properties
    {
        private readonly object parent;
        private readonly ProjectNode project;

        public OAProperties(object parent, ProjectNode project)
        {
            this.parent = parent;
            this.project = project;
        }

        /// <summary>A property by its name.</summary>
        public Property Item(object index)
        {
            // Any name gives a property object here, with no check that the project defines it,
            // and a number fails the cast to string. EnvDTE.Properties.Item in Visual Studio also
            // takes a 1-based index, and Count and enumeration, which throw here, work there too.
            return new OAProperty(this, this.project, (string)index);
        }

        public object Parent
        {
            get { return this.parent; }
        }

        public DTE DTE
        {
            get { return (DTE)this.project.GetService(typeof(DTE)); }
        }

        public object Application
        {
            get { throw new NotImplementedException(); }
        }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerator GetEnumerator()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>EnvDTE.Property: one property of the project file, its value as evaluated.</summary>
    [ComVisible(true)]
    public class OAProperty : Property
    {
        private readonly OAProperties properties;
        private readonly ProjectNode project;
        private readonly string name;

        public OAProperty(OAProperties properties, ProjectNode project, string name)
        {
            this.properties = properties;
            this.project = project;
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }

        public object Value
        {
            get { return this.project.GetProjectProperty(this.name); }
            // Setting a value throws here, whereas in Visual Studio EnvDTE.Property.Value can be
            // set to change the property.
            set { throw new NotImplementedException(); }
        }

        public Properties Parent
        {
            get { return this.properties; }
        }

        public Properties Collection
        {
            get { return this.properties; }
        }

        public DTE DTE
        {
            get { return this.properties.DTE; }
        }

        public object Application
        {
            get { throw new NotImplementedException(); }
        }

        public short NumIndices
        {
            get { throw new NotImplementedException(); }
        }

        public object Object
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public object get_IndexedValue(object Index1, object Index2 = null, object Index3 = null, object Index4 = null)
        {
            throw new NotImplementedException();
        }

        public void set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object Val)
        {
            throw new NotImplementedException();
        }

        public void let_Value(object lppvReturn)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>EnvDTE.ProjectItems: the automation objects of a node's children.</summary>
    [ComVisible(true)]
    public class OAProjectItems : ProjectItems
    {
        private readonly OAProject project;
        private readonly HierarchyNode node;

        public OAProjectItems(OAProject project, HierarchyNode node)
        {
            this.project = project;
            this.node = node;
        }

        private List<ProjectItem> Items
        {
            get
            {
                List<ProjectItem> items = new List<ProjectItem>();
                for (HierarchyNode child = this.node.FirstChild; child != null; child = child.NextSibling)
                {
                    ProjectItem item = child.GetAutomationObject() as ProjectItem;
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>An item by its 1-based index or by its name.</summary>
        public ProjectItem Item(object index)
        {
            List<ProjectItem> items = this.Items;
            if (index is int)
            {
                return items[(int)index - 1];
            }
            string name = index as string;
            ProjectItem found = items.Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new ArgumentException("index");
            }
            return found;
        }

        public IEnumerator GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        public object Parent
        {
            get { return this.node.GetAutomationObject(); }
        }

        public EnvDTE.Project ContainingProject
        {
            get { return this.project; }
        }

        public DTE DTE
        {
            get { return this.project.DTE; }
        }

        public string Kind
        {
            get { return EnvDTE.Constants.vsProjectItemKindPhysicalFolder; }
        }

        /// <summary>Adds an existing file to the project, under this node.</summary>
        public ProjectItem AddFromFile(string FileName)
        {
            VSADDRESULT[] result = new VSADDRESULT[1];
            ErrorHandler.ThrowOnFailure(this.project.Project.AddItem(this.node.ID, VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, Path.GetFileName(FileName), 0, new string[] { FileName }, IntPtr.Zero, result));
            HierarchyNode added = this.project.Project.FindChild(Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileName(FileName)));
            return added == null ? null : added.GetAutomationObject() as ProjectItem;
        }

        /// <summary>
        /// AddFromTemplate, AddFromDirectory, AddFolder and AddFromFileCopy throw here. In Visual
        /// Studio they add an item from a template, the contents of a directory, a new folder, and
        /// a copy of a file placed in the project's folder.
        /// </summary>
        public ProjectItem AddFromTemplate(string FileName, string Name)
        {
            throw new NotImplementedException();
        }

        public ProjectItem AddFromDirectory(string Directory)
        {
            throw new NotImplementedException();
        }

        public ProjectItem AddFolder(string Name, string Kind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}")
        {
            throw new NotImplementedException();
        }

        public ProjectItem AddFromFileCopy(string FilePath)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>EnvDTE.ProjectItem over a node.</summary>
    [ComVisible(true)]
    public class OAProjectItem : ProjectItem
    {
        private readonly OAProject project;
        private readonly HierarchyNode node;

        public OAProjectItem(OAProject project, HierarchyNode node)
        {
            this.project = project;
            this.node = node;
        }

        public HierarchyNode Node
        {
            get { return this.node; }
        }

        public virtual string Name
        {
            get { return this.node.Caption; }
            set { ErrorHandler.ThrowOnFailure(this.node.SetEditLabel(value)); }
        }

        /// <summary>
        /// FileCount is fixed at 1 and get_FileNames ignores its index, giving the node's document
        /// for every index. In Visual Studio, FileNames picks one of the item's files by index.
        /// </summary>
        public virtual short FileCount
        {
            get { return 1; }
        }

        public virtual string get_FileNames(short index)
        {
            return this.node.GetMkDocument();
        }

        public virtual ProjectItems ProjectItems
        {
            get { return new OAProjectItems(this.project, this.node); }
        }

        public virtual ProjectItems Collection
        {
            get { return new OAProjectItems(this.project, this.node.Parent); }
        }

        public virtual EnvDTE.Project ContainingProject
        {
            get { return this.project; }
        }

        public virtual object Object
        {
            get { return this.node; }
        }

        public virtual string Kind
        {
            get { return this.node.ItemTypeGuid.ToString("B").ToUpperInvariant(); }
        }

        public virtual DTE DTE
        {
            get { return this.project.DTE; }
        }

        public virtual void Remove()
        {
            this.node.Remove(false);
        }

        public virtual void Delete()
        {
            this.node.Remove(true);
        }

        /// <summary>
        /// IsDirty, Saved, Save, SaveAs, Properties, Open, Document, FileCodeModel and the other
        /// members below that throw are not provided here. In Visual Studio, project items report
        /// their saved state, open in editor windows and expose their document and code model.
        /// </summary>
        public virtual bool IsDirty
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public virtual bool SaveAs(string NewFileName)
        {
            throw new NotImplementedException();
        }

        public virtual Properties Properties
        {
            get { throw new NotImplementedException(); }
        }

        public virtual bool get_IsOpen(string ViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}")
        {
            throw new NotImplementedException();
        }

        public virtual Window Open(string ViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}")
        {
            throw new NotImplementedException();
        }

        public virtual void ExpandView()
        {
            throw new NotImplementedException();
        }

        public virtual object get_Extender(string ExtenderName)
        {
            throw new NotImplementedException();
        }

        public virtual object ExtenderNames
        {
            get { throw new NotImplementedException(); }
        }

        public virtual string ExtenderCATID
        {
            get { throw new NotImplementedException(); }
        }

        public virtual bool Saved
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public virtual ConfigurationManager ConfigurationManager
        {
            get { throw new NotImplementedException(); }
        }

        public virtual FileCodeModel FileCodeModel
        {
            get { throw new NotImplementedException(); }
        }

        public virtual void Save(string FileName = "")
        {
            throw new NotImplementedException();
        }

        public virtual Document Document
        {
            get { throw new NotImplementedException(); }
        }

        public virtual EnvDTE.Project SubProject
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>EnvDTE.ProjectItem over a file node.</summary>
    [ComVisible(true)]
    public class OAFileItem : OAProjectItem
    {
        public OAFileItem(OAProject project, FileNode node)
            : base(project, node)
        {
        }
    }

    /// <summary>VSLangProj.VSProject over a project node: its references.</summary>
    [ComVisible(true)]
    public class OAVSProject : VSLangProj.VSProject
    {
        private readonly ProjectNode project;

        public OAVSProject(ProjectNode project)
        {
            this.project = project;
        }

        public VSLangProj.References References
        {
            get
            {
                ReferenceContainerNode container = this.project.GetReferenceContainer() as ReferenceContainerNode;
                return container == null ? null : container.Object as VSLangProj.References;
            }
        }

        public EnvDTE.Project Project
        {
            get { return this.project.GetAutomationObject() as EnvDTE.Project; }
        }

        public DTE DTE
        {
            get { return (DTE)this.project.GetService(typeof(DTE)); }
        }

        public VSLangProj.BuildManager BuildManager
        {
            // BuildManager, Imports, Refresh, WorkOffline and the other members that throw are not
            // provided here, unlike VSLangProj.VSProject in Visual Studio. Only References,
            // Project, DTE and Events work.
            get { throw new NotImplementedException(); }
        }

        public ProjectItem CreateWebReferencesFolder()
        {
            throw new NotImplementedException();
        }

        public ProjectItem WebReferencesFolder
        {
            get { throw new NotImplementedException(); }
        }

        public ProjectItem AddWebReference(string bstrUrl)
        {
            throw new NotImplementedException();
        }

        public string TemplatePath
        {
            get { throw new NotImplementedException(); }
        }

        public void Refresh()
        {
            throw new NotImplementedException();
        }

        public bool WorkOffline
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public VSLangProj.Imports Imports
        {
            get { throw new NotImplementedException(); }
        }

        public VSLangProj.VSProjectEvents Events
        {
            get { return this.events ?? (this.events = new OAVSProjectEvents(this.project)); }
        }

        private OAVSProjectEvents events;

        public void CopyProject(string bstrDestFolder, string bstrDestUNCPath, VSLangProj.prjCopyProjectOption copyProjectOption, string bstrUsername, string bstrPassword)
        {
            throw new NotImplementedException();
        }

        public void Exec(VSLangProj.prjExecCommand command, int bSuppressUI, object varIn, out object pVarOut)
        {
            throw new NotImplementedException();
        }

        public void GenerateKeyPairFiles(string strPublicPrivateFile, string strPublicOnlyFile = "0")
        {
            throw new NotImplementedException();
        }

        public string GetUniqueFilename(object pDispatch, string bstrRoot, string bstrDesiredExt)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>VSLangProj.References over a references folder: adding an assembly by its path.</summary>
    [ComVisible(true)]
    public class OAReferences : VSLangProj.References
    {
        private readonly ReferenceContainerNode container;

        public OAReferences(ReferenceContainerNode container)
        {
            this.container = container;
        }

        public int Count
        {
            get { return this.container.EnumReferences().Count; }
        }

        /// <summary>Adds a reference to an assembly file; returns the new reference's automation object, null when none was added.</summary>
        public VSLangProj.Reference Add(string bstrPath)
        {
            VSCOMPONENTSELECTORDATA data = new VSCOMPONENTSELECTORDATA();
            data.type = VSCOMPONENTTYPE.VSCOMPONENTTYPE_File;
            data.bstrFile = bstrPath;
            data.bstrTitle = Path.GetFileNameWithoutExtension(bstrPath);
            ReferenceNode node = this.container.AddReferenceFromSelectorData(data, null);
            return node == null ? null : new OAReference(node);
        }

        public object Parent
        {
            get { return this.container.ProjectMgr.GetAutomationObject(); }
        }

        public EnvDTE.Project ContainingProject
        {
            get { return this.container.ProjectMgr.GetAutomationObject() as EnvDTE.Project; }
        }

        public DTE DTE
        {
            get { return (DTE)this.container.GetService(typeof(DTE)); }
        }

        /// <summary>
        /// Item, enumeration, Find, AddActiveX and AddProject throw here. In Visual Studio,
        /// VSLangProj.References looks references up by index or identity and adds COM and project
        /// references, while here only Add of an assembly path and Count work.
        /// </summary>
        public VSLangProj.Reference Item(object index)
        {
            throw new NotImplementedException();
        }

        public IEnumerator GetEnumerator()
        {
            throw new NotImplementedException();
        }

        public VSLangProj.Reference Find(string bstrIdentity)
        {
            throw new NotImplementedException();
        }

        public VSLangProj.Reference AddActiveX(string bstrTypeLibGuid, int lMajorVer = 0, int lMinorVer = 0, int lLocaleId = 0, string bstrWrapperTool = "")
        {
            throw new NotImplementedException();
        }

        public VSLangProj.Reference AddProject(EnvDTE.Project pProject)
        {
            throw new NotImplementedException();
        }
    }
}
