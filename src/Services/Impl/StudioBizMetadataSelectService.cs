using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    /// <summary>
    /// The business metadata selection service handed to the maker's controls. It also lets the
    /// importing of standard-product forms reference the assemblies their metadata comes from.
    /// </summary>
    internal class StudioBizMetadataSelectService : IStudioBizMetadataSelectService
    {
        /// <summary>
        /// Adds to the project a reference to the assembly the engine loaded the metadata from;
        /// metadata the engine did not load from an assembly adds nothing.
        /// </summary>
        internal static void AddMetdataToReferences(MetadataProjectNode projNode, IRootMetadataObject metadata, IMetadataDesigntimeEngine engine)
        {
            if (projNode == null || metadata == null || engine == null)
            {
                return;
            }
            string assemblyPath = engine.GetRefEngineFullPath(metadata.FullName);
            if (!string.IsNullOrEmpty(assemblyPath))
            {
                projNode.AddAssemblyReferences(new string[] { assemblyPath });
            }
        }
    }
}
