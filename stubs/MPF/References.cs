// Stands in for MPF (Managed Package Framework for Projects): the references folder and its assembly and project references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Build.Evaluation;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    public interface IReferenceContainer
    {
        IList<ReferenceNode> EnumReferences();

        ReferenceNode AddReferenceFromSelectorData(VSCOMPONENTSELECTORDATA selectorData, string wrapperTool);

        void LoadReferencesFromBuildProject(Microsoft.Build.Evaluation.Project buildProject);
    }

    /// <summary>The references folder of a project.</summary>
    [ComVisible(true)]
    public class ReferenceContainerNode : HierarchyNode, IReferenceContainer
    {
        internal const string ReferencesNodeVirtualName = "引用";
        private static readonly Guid referenceContainerTypeGuid = new Guid("6BB5F8F0-4483-11D3-8BCF-00C04F8EC28C");

        public ReferenceContainerNode(ProjectNode root)
            : base(root, new ProjectElement(root, null, true))
        {
            this.VirtualNodeName = ReferencesNodeVirtualName;
        }

        public override string Caption
        {
            get { return ReferencesNodeVirtualName; }
        }

        public override string Url
        {
            get { return this.VirtualNodeName; }
        }

        public override Guid ItemTypeGuid
        {
            get { return referenceContainerTypeGuid; }
        }

        public override int SortPriority
        {
            get { return 200; }
        }

        /// <summary>The folder's automation object: VSLangProj.References.</summary>
        public override object Object
        {
            get { return new Automation.OAReferences(this); }
        }

        public override string GetMkDocument()
        {
            return null;
        }

        /// <summary>Add Reference (standard 2000 set, 1113) on the folder opens the project's component picker; the folder itself cannot be deleted or removed.</summary>
        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet2K && cmd == AddReferenceCommand)
            {
                result = QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                return VSConstants.S_OK;
            }
            if (cmdGroup == VsMenus.guidStandardCommandSet97 && (cmd == VsCommands.Delete || cmd == VsCommands.Remove))
            {
                return OleConstants.OLECMDERR_E_NOTSUPPORTED;
            }
            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }

        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet2K && cmd == AddReferenceCommand)
            {
                return this.ProjectMgr.AddProjectReference();
            }
            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        private const uint AddReferenceCommand = 1113;

        public IList<ReferenceNode> EnumReferences()
        {
            List<ReferenceNode> references = new List<ReferenceNode>();
            for (HierarchyNode child = this.FirstChild; child != null; child = child.NextSibling)
            {
                ReferenceNode reference = child as ReferenceNode;
                if (reference != null)
                {
                    references.Add(reference);
                }
            }
            return references;
        }

        /// <summary>Makes the reference nodes of the project file's Reference and ProjectReference items.</summary>
        public void LoadReferencesFromBuildProject(Microsoft.Build.Evaluation.Project buildProject)
        {
            foreach (ProjectItem item in buildProject.GetItems(ProjectFileConstants.Reference).ToList())
            {
                this.AddIfCreated(this.CreateAssemblyReferenceNode(new ProjectElement(this.ProjectMgr, item, false)));
            }
            foreach (ProjectItem item in buildProject.GetItems(ProjectFileConstants.ProjectReference).ToList())
            {
                this.AddIfCreated(this.CreateProjectReferenceNode(new ProjectElement(this.ProjectMgr, item, false)));
            }
        }

        private void AddIfCreated(ReferenceNode node)
        {
            if (node != null)
            {
                this.AddChild(node);
            }
        }

        /// <summary>Adds the reference a component picker entry names; null when it was not added.</summary>
        public ReferenceNode AddReferenceFromSelectorData(VSCOMPONENTSELECTORDATA selectorData, string wrapperTool)
        {
            ReferenceNode node;
            switch (selectorData.type)
            {
                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project:
                    node = this.CreateProjectReferenceNode(selectorData);
                    break;
                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_File:
                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_ComPlus:
                    node = this.CreateAssemblyReferenceNode(selectorData.bstrFile);
                    break;
                default:
                    return null;
            }
            if (node == null || !node.AddReference())
            {
                return null;
            }
            return node;
        }

        protected virtual AssemblyReferenceNode CreateAssemblyReferenceNode(ProjectElement element)
        {
            return new AssemblyReferenceNode(this.ProjectMgr, element);
        }

        protected virtual AssemblyReferenceNode CreateAssemblyReferenceNode(string fileName)
        {
            return new AssemblyReferenceNode(this.ProjectMgr, fileName);
        }

        protected virtual ProjectReferenceNode CreateProjectReferenceNode(ProjectElement element)
        {
            return new ProjectReferenceNode(this.ProjectMgr, element);
        }

        protected virtual ProjectReferenceNode CreateProjectReferenceNode(VSCOMPONENTSELECTORDATA selectorData)
        {
            return new ProjectReferenceNode(this.ProjectMgr, selectorData.bstrTitle, selectorData.bstrFile, selectorData.bstrProjRef);
        }
    }

    /// <summary>A reference of the project; adding it writes its item into the project file.</summary>
    [ComVisible(true)]
    public abstract class ReferenceNode : HierarchyNode
    {
        public delegate void CannotAddReferenceErrorMessage();

        protected ReferenceNode(ProjectNode root, ProjectElement element)
            : base(root, element)
        {
        }

        protected ReferenceNode(ProjectNode root)
            : base(root, null)
        {
        }

        public override Guid ItemTypeGuid
        {
            get { return Guid.Empty; }
        }

        /// <summary>Adds the reference to the project file and the references folder unless it is there already.</summary>
        internal bool AddReference()
        {
            ReferenceContainerNode container = this.ProjectMgr.GetReferenceContainer() as ReferenceContainerNode;
            CannotAddReferenceErrorMessage errorHandler = null;
            if (container == null || !this.CanAddReference(out errorHandler))
            {
                if (errorHandler != null)
                {
                    errorHandler();
                }
                this.ProjectMgr.RemoveItemId(this.ID);
                return false;
            }
            this.BindReferenceData();
            container.AddChild(this);
            this.ProjectMgr.SetProjectFileDirty(true);
            return true;
        }

        /// <summary>False when a reference to the same file is already in the folder.</summary>
        protected virtual bool CanAddReference(out CannotAddReferenceErrorMessage errorHandler)
        {
            errorHandler = null;
            ReferenceContainerNode container = this.ProjectMgr.GetReferenceContainer() as ReferenceContainerNode;
            return container == null || !container.EnumReferences().Any(existing => existing != this && NativeMethods.IsSamePath(existing.Url, this.Url));
        }

        /// <summary>Writes the reference's item into the project file.</summary>
        protected abstract void BindReferenceData();

        /// <summary>A reference never deletes the file it points to.</summary>
        protected internal override void DeleteFromStorage(string path)
        {
        }

        protected override void CloseDocumentWindow()
        {
        }
    }

    [ComVisible(true)]
    public class AssemblyReferenceNode : ReferenceNode
    {
        private string assemblyPath;
        private AssemblyName assemblyName;

        /// <summary>A reference the project file has: the file its HintPath (else its include) names, relative to the project.</summary>
        public AssemblyReferenceNode(ProjectNode root, ProjectElement element)
            : base(root, element)
        {
            string hintPath = Utilities.ToLocalPath(element.GetMetadata(ProjectFileConstants.HintPath));
            string include = element.GetMetadata(ProjectFileConstants.Include);
            string path = string.IsNullOrEmpty(hintPath) ? include : hintPath;
            this.assemblyPath = Path.IsPathRooted(path) ? path : Path.GetFullPath(Path.Combine(root.ProjectFolder, path));
            this.assemblyName = File.Exists(this.assemblyPath) ? AssemblyName.GetAssemblyName(this.assemblyPath) : new AssemblyName(include);
        }

        /// <summary>A new reference to an assembly file; it throws when the file is no assembly.</summary>
        public AssemblyReferenceNode(ProjectNode root, string assemblyPath)
            : base(root)
        {
            this.assemblyPath = assemblyPath;
            this.assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
        }

        public AssemblyName AssemblyName
        {
            get { return this.assemblyName; }
        }

        public override string Caption
        {
            get { return this.assemblyName.Name; }
        }

        public override string Url
        {
            get { return this.assemblyPath; }
        }

        protected override void BindReferenceData()
        {
            if (this.ItemNode == null || this.ItemNode.Item == null)
            {
                this.ItemNode = new ProjectElement(this.ProjectMgr, this.assemblyName.Name, ProjectFileConstants.Reference);
            }
            this.SetReferenceProperties();
        }

        /// <summary>Records where the assembly is, relative to the project.</summary>
        protected void SetReferenceProperties()
        {
            if (!string.IsNullOrEmpty(this.assemblyPath))
            {
                this.ItemNode.SetMetadata(ProjectFileConstants.HintPath, PackageUtilities.MakeRelativeIfRooted(this.assemblyPath, this.ProjectMgr.BaseURI));
            }
        }
    }

    [ComVisible(true)]
    public class ProjectReferenceNode : ReferenceNode
    {
        private readonly string referencedProjectFullPath;
        private readonly string referencedProjectName;
        private readonly Guid referencedProjectGuid;

        /// <summary>A project reference the project file has.</summary>
        public ProjectReferenceNode(ProjectNode root, ProjectElement element)
            : base(root, element)
        {
            string include = Utilities.ToLocalPath(element.GetMetadata(ProjectFileConstants.Include));
            this.referencedProjectFullPath = Path.IsPathRooted(include) ? include : Path.GetFullPath(Path.Combine(root.ProjectFolder, include));
            string name = element.GetMetadata(ProjectFileConstants.Name);
            this.referencedProjectName = string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(include) : name;
            string guid = element.GetMetadata(ProjectFileConstants.Project);
            this.referencedProjectGuid = string.IsNullOrEmpty(guid) ? Guid.Empty : new Guid(guid);
        }

        /// <summary>A new reference to a project of the solution, as the component picker describes it ("{guid}|...").</summary>
        public ProjectReferenceNode(ProjectNode root, string referencedProjectName, string projectPath, string projectReference)
            : base(root)
        {
            this.referencedProjectName = referencedProjectName;
            string guid = string.IsNullOrEmpty(projectReference) ? null : projectReference.Split('|')[0];
            this.referencedProjectGuid = string.IsNullOrEmpty(guid) ? Guid.Empty : new Guid(guid);
            this.referencedProjectFullPath = this.ResolveProjectFile(projectPath);
        }

        /// <summary>The referenced project's file: from the solution by its guid, else the project file at (or named by) the path.</summary>
        private string ResolveProjectFile(string projectPath)
        {
            IVsSolution solution = this.GetService(typeof(SVsSolution)) as IVsSolution;
            IVsHierarchy hierarchy;
            Guid guid = this.referencedProjectGuid;
            if (solution != null && guid != Guid.Empty && ErrorHandler.Succeeded(solution.GetProjectOfGuid(ref guid, out hierarchy)) && hierarchy != null)
            {
                string document;
                if (ErrorHandler.Succeeded(hierarchy.GetCanonicalName(VSConstants.VSITEMID_ROOT, out document)) && !string.IsNullOrEmpty(document))
                {
                    return document;
                }
            }
            if (File.Exists(projectPath))
            {
                return projectPath;
            }
            string folder = Path.GetDirectoryName(projectPath);
            string match = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(projectPath) + ".*proj").FirstOrDefault() : null;
            return match ?? projectPath;
        }

        public string ReferencedProjectName
        {
            get { return this.referencedProjectName; }
        }

        public override string Caption
        {
            get { return this.referencedProjectName; }
        }

        public override string Url
        {
            get { return this.referencedProjectFullPath; }
        }

        protected override void BindReferenceData()
        {
            this.ItemNode = new ProjectElement(this.ProjectMgr, PackageUtilities.MakeRelativeIfRooted(this.referencedProjectFullPath, this.ProjectMgr.BaseURI), ProjectFileConstants.ProjectReference);
            this.ItemNode.SetMetadata(ProjectFileConstants.Name, this.referencedProjectName);
            if (this.referencedProjectGuid != Guid.Empty)
            {
                this.ItemNode.SetMetadata(ProjectFileConstants.Project, this.referencedProjectGuid.ToString("B").ToUpperInvariant());
            }
        }
    }
}
