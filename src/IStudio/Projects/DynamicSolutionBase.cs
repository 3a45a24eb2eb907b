using System;
using EnvDTE80;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Projects
{
    /// <summary>
    /// Base of the generated-solution jobs: gives them the package, its DTE and the package as
    /// service provider.
    /// </summary>
    internal abstract class DynamicSolutionBase
    {
        protected DesignerPackage Package
        {
            get { return DesignerPackage.Instance; }
        }

        protected DTE2 DTE2
        {
            get { return this.Package.DTE2; }
        }

        protected IServiceProvider ServiceProvider
        {
            get { return this.Package; }
        }
    }
}
