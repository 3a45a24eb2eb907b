using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Project.Automation;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// Automation object (EnvDTE.Project) of a metadata project.
    /// </summary>
    [ComVisible(true)]
    public class OAMetadataProject : OAProject
    {
        public OAMetadataProject(MetadataProjectNode project)
            : base(project)
        {
        }
    }
}
