// Stands in for MPF (Managed Package Framework for Projects): VSLangProj's project events and the automation object of one reference.
using System;
using System.Runtime.InteropServices;
using EnvDTE;

namespace Microsoft.VisualStudio.Project.Automation
{
    /// <summary>VSLangProj.VSProjectEvents of a project: its references' events.</summary>
    [ComVisible(true)]
    public class OAVSProjectEvents : VSLangProj.VSProjectEvents
    {
        private readonly ProjectNode project;
        private OAReferencesEvents referencesEvents;

        public OAVSProjectEvents(ProjectNode project)
        {
            this.project = project;
        }

        public VSLangProj.ReferencesEvents ReferencesEvents
        {
            get { return this.referencesEvents ?? (this.referencesEvents = new OAReferencesEvents(this.project)); }
        }

        public VSLangProj.BuildManagerEvents BuildManagerEvents
        {
            get { throw new NotImplementedException(); }
        }

        public VSLangProj.ImportsEvents ImportsEvents
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>VSLangProj.ReferencesEvents: raised as a reference node joins or leaves the references folder.</summary>
    [ComVisible(true)]
    public class OAReferencesEvents : VSLangProj.ReferencesEvents
    {
        public event VSLangProj._dispReferencesEvents_ReferenceAddedEventHandler ReferenceAdded;
        public event VSLangProj._dispReferencesEvents_ReferenceChangedEventHandler ReferenceChanged;
        public event VSLangProj._dispReferencesEvents_ReferenceRemovedEventHandler ReferenceRemoved;

        public OAReferencesEvents(ProjectNode project)
        {
            HierarchyNode container = project.GetReferenceContainer() as HierarchyNode;
            if (container != null)
            {
                container.OnChildAdded += this.OnChildAdded;
                container.OnChildRemoved += this.OnChildRemoved;
            }
        }

        private void OnChildAdded(object sender, HierarchyNodeEventArgs e)
        {
            ReferenceNode node = e.Child as ReferenceNode;
            if (node != null && this.ReferenceAdded != null)
            {
                this.ReferenceAdded(new OAReference(node));
            }
        }

        private void OnChildRemoved(object sender, HierarchyNodeEventArgs e)
        {
            ReferenceNode node = e.Child as ReferenceNode;
            if (node != null && this.ReferenceRemoved != null)
            {
                this.ReferenceRemoved(new OAReference(node));
            }
        }
    }

    /// <summary>VSLangProj.Reference over a reference node: its name, file and source project.</summary>
    [ComVisible(true)]
    public class OAReference : VSLangProj.Reference
    {
        private readonly ReferenceNode node;

        public OAReference(ReferenceNode node)
        {
            this.node = node;
        }

        public string Name
        {
            get { return this.node.Caption; }
        }

        public string Identity
        {
            get { return this.node.Caption; }
        }

        public string Path
        {
            get { return this.node.Url; }
        }

        public VSLangProj.prjReferenceType Type
        {
            get { return VSLangProj.prjReferenceType.prjReferenceTypeAssembly; }
        }

        /// <summary>The solution's project a project reference names; null for an assembly reference.</summary>
        public EnvDTE.Project SourceProject
        {
            get
            {
                if (!(this.node is ProjectReferenceNode))
                {
                    return null;
                }
                foreach (EnvDTE.Project project in this.DTE.Solution.Projects)
                {
                    if (NativeMethods.IsSamePath(project.FullName, this.node.Url))
                    {
                        return project;
                    }
                }
                return null;
            }
        }

        public EnvDTE.Project ContainingProject
        {
            get { return this.node.ProjectMgr.GetAutomationObject() as EnvDTE.Project; }
        }

        public VSLangProj.References Collection
        {
            get
            {
                HierarchyNode container = this.node.ProjectMgr.GetReferenceContainer() as HierarchyNode;
                return container == null ? null : container.Object as VSLangProj.References;
            }
        }

        public DTE DTE
        {
            get { return (DTE)this.node.ProjectMgr.GetService(typeof(DTE)); }
        }

        public void Remove()
        {
            this.node.Remove(false);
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

        public string Description
        {
            get { throw new NotImplementedException(); }
        }

        public string Culture
        {
            get { throw new NotImplementedException(); }
        }

        public int MajorVersion
        {
            get { throw new NotImplementedException(); }
        }

        public int MinorVersion
        {
            get { throw new NotImplementedException(); }
        }

        public int RevisionNumber
        {
            get { throw new NotImplementedException(); }
        }

        public int BuildNumber
        {
            get { throw new NotImplementedException(); }
        }

        public bool StrongName
        {
            get { throw new NotImplementedException(); }
        }

        public string PublicKeyToken
        {
            get { throw new NotImplementedException(); }
        }

        public string Version
        {
            get { throw new NotImplementedException(); }
        }

        public bool CopyLocal
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }
}
