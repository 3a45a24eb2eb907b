using System;

namespace VALRELIO.Studio.VSExtension.Designer
{
    /// <summary>
    /// GUIDs of the package, its editor factories and its two command sets. The package and
    /// editor-factory values equal the [Guid] attributes on DesignerPackage, MetadataEditorFactory
    /// and GSQLEditorFactory and the values EnviromentGuard writes to the registry.
    /// </summary>
    static class GuidList
    {
        public const string guidDesignerPkgString = "7285a454-9625-4590-bf44-1fcf1d6c613c";
        public const string guidMenuCmdSetString = "0b0f5f66-e79f-45d8-be1e-1857b1f5ed3d";
        public const string guidNodeCmdSetString = "525c2bc5-8964-49d3-a340-81e8b6a4eb69";
        public const string guidMetadataEditorFactoryString = "47117862-e59d-478f-8e86-12a13d6b719a";
        public const string guidGSQLEditorFactoryString = "6474F68B-B832-4EC2-A171-D12B177D0CB0";

        public static readonly Guid guidDesignerPkg = new Guid(guidDesignerPkgString);
        public static readonly Guid guidMenuCmdSet = new Guid(guidMenuCmdSetString);
        public static readonly Guid guidNodeCmdSet = new Guid(guidNodeCmdSetString);
        public static readonly Guid guidMetadataEditorFactory = new Guid(guidMetadataEditorFactoryString);
        public static readonly Guid guidGSQLEditorFactory = new Guid(guidGSQLEditorFactoryString);
    }
}
