namespace VALRELIO.Studio.VSExtension.Designer
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx (embedded as
    /// VALRELIO.Studio.VSExtension.Designer.Resources.resources).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("VALRELIO.Studio.VSExtension.Designer.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string CanNotCreateValidationWindow
        {
            get { return ResourceManager.GetString("CanNotCreateValidationWindow", Culture); }
        }

        internal static string CanNotCreateImportTableWindow
        {
            get { return ResourceManager.GetString("CanNotCreateImportTableWindow", Culture); }
        }

        internal static string CanNotCreateModuleSolutionWindow
        {
            get { return ResourceManager.GetString("CanNotCreateModuleSolutionWindow", Culture); }
        }

        internal static string CanNotCreateMetadataViewerToolWindow
        {
            get { return ResourceManager.GetString("CanNotCreateMetadataViewerToolWindow", Culture); }
        }

        internal static string CanNotFindMetadataFromDesigneEngin
        {
            get { return ResourceManager.GetString("CanNotFindMetadataFromDesigneEngin", Culture); }
        }

        internal static string NavigatorToolWindow
        {
            get { return ResourceManager.GetString("NavigatorToolWindow", Culture); }
        }

        internal static string GSQLToolWindow
        {
            get { return ResourceManager.GetString("GSQLToolWindow", Culture); }
        }

        internal static string ValidationErrorToolWindow
        {
            get { return ResourceManager.GetString("ValidationErrorToolWindow", Culture); }
        }

        internal static string ImportTableToolWindow
        {
            get { return ResourceManager.GetString("ImportTableToolWindow", Culture); }
        }

        internal static string GeneralCaption
        {
            get { return ResourceManager.GetString("GeneralCaption", Culture); }
        }

        internal static string Advanced
        {
            get { return ResourceManager.GetString("Advanced", Culture); }
        }

        internal static string Application
        {
            get { return ResourceManager.GetString("Application", Culture); }
        }

        internal static string Project
        {
            get { return ResourceManager.GetString("Project", Culture); }
        }

        internal static string RootNamespace
        {
            get { return ResourceManager.GetString("RootNamespace", Culture); }
        }

        internal static string RootNamespaceDescription
        {
            get { return ResourceManager.GetString("RootNamespaceDescription", Culture); }
        }

        internal static string OutputPath
        {
            get { return ResourceManager.GetString("OutputPath", Culture); }
        }

        internal static string OutputPathDescription
        {
            get { return ResourceManager.GetString("OutputPathDescription", Culture); }
        }

        internal static string ProjectFile
        {
            get { return ResourceManager.GetString("ProjectFile", Culture); }
        }

        internal static string ProjectFileDescription
        {
            get { return ResourceManager.GetString("ProjectFileDescription", Culture); }
        }

        internal static string ProjectFolder
        {
            get { return ResourceManager.GetString("ProjectFolder", Culture); }
        }

        internal static string ProjectFolderDescription
        {
            get { return ResourceManager.GetString("ProjectFolderDescription", Culture); }
        }

        internal static string OutputFile
        {
            get { return ResourceManager.GetString("OutputFile", Culture); }
        }

        internal static string OutputFileDescription
        {
            get { return ResourceManager.GetString("OutputFileDescription", Culture); }
        }

        internal static string PrefixCode
        {
            get { return ResourceManager.GetString("PrefixCode", Culture); }
        }

        internal static string PrefixCodeDescription
        {
            get { return ResourceManager.GetString("PrefixCodeDescription", Culture); }
        }
    }
}
