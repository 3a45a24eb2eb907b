// Stands in for MPF (Managed Package Framework for Projects): the package that owns project types, and the project factory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Build.Evaluation;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using MSBuild = Microsoft.Build.Evaluation;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>A package that offers a project type; it keeps the solution listeners it starts.</summary>
    public abstract class ProjectPackage : Package
    {
        private readonly List<IDisposable> solutionListeners = new List<IDisposable>();

        /// <summary>The solution listeners the package started and keeps alive.</summary>
        public IList<IDisposable> SolutionListeners
        {
            get { return this.solutionListeners; }
        }

        /// <summary>The help context of the package's project type.</summary>
        public abstract string ProductUserContext { get; }
    }

    /// <summary>Makes project nodes for the host: opens a project file, or a new project from a template.</summary>
    public abstract class ProjectFactory : IVsProjectFactory
    {
        private readonly ProjectPackage package;
        private IOleServiceProvider site;

        protected ProjectFactory(ProjectPackage package)
        {
            this.package = package;
            this.BuildEngine = ProjectCollection.GlobalProjectCollection;
        }

        protected ProjectPackage Package
        {
            get { return this.package; }
        }

        /// <summary>The project collection the projects are loaded into.</summary>
        protected ProjectCollection BuildEngine { get; set; }

        /// <summary>The project file being opened, while CreateProject runs.</summary>
        protected MSBuild.Project BuildProject { get; set; }

        protected abstract ProjectNode CreateProject();

        /// <summary>Makes the node and loads the project file into it; the node goes back as an IUnknown.</summary>
        protected virtual void CreateProject(string fileName, string location, string name, uint flags, ref Guid projectGuid, out IntPtr project, out int canceled)
        {
            project = IntPtr.Zero;
            ProjectNode node = this.CreateProject();
            node.Package = this.package;
            node.BuildEngine = this.BuildEngine;
            if ((flags & (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE) != 0)
            {
                this.BuildProject = this.BuildEngine.LoadProject(fileName);
                node.BuildProject = this.BuildProject;
            }
            try
            {
                node.Load(fileName, location, name, flags, ref projectGuid, out canceled);
            }
            finally
            {
                this.BuildProject = null;
            }
            if (canceled == 0)
            {
                project = Marshal.GetIUnknownForObject(node);
            }
        }

        public int CanCreateProject(string fileName, uint flags, out int canCreate)
        {
            canCreate = 1;
            return VSConstants.S_OK;
        }

        int IVsProjectFactory.CreateProject(string fileName, string location, string name, uint flags, ref Guid projectGuid, out IntPtr project, out int canceled)
        {
            this.CreateProject(fileName, location, name, flags, ref projectGuid, out project, out canceled);
            return project == IntPtr.Zero && canceled == 0 ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int SetSite(IOleServiceProvider site)
        {
            this.site = site;
            return VSConstants.S_OK;
        }

        public int Close()
        {
            this.site = null;
            return VSConstants.S_OK;
        }
    }
}
