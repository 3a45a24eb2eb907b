using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Fills the metadata viewer from a metadata object and the context it came from.
    /// </summary>
    public delegate void MetadataViewerToolWindowHandler(IRootMetadataObject obj, StudioContext context);
}
