// Stands in for Visual Studio's shell: the package registration attributes (read at run time by Package and, through their constructor arguments, by the host; nothing is written to a registry).
using System;

namespace Microsoft.VisualStudio.Shell
{
    public enum VsDockStyle
    {
        Tabbed = 4,
        AlwaysFloat = 5,
    }

    public enum ToolWindowOrientation
    {
        Top = 1,
        Left = 2,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        /// <summary>
        /// The GUID argument is dropped here. The shell's attribute keeps it as LoadGuid for the
        /// package's auto-load registration.
        /// </summary>
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
            ToolType = toolType;
        }

        public Type ToolType { get; private set; }

        public ToolWindowOrientation Orientation { get; set; }

        public VsDockStyle Style { get; set; }

        // GUID of the window this one docks beside.
        public string Window { get; set; }

        public bool Transient { get; set; }

        public bool MultiInstances { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideOptionPageAttribute : Attribute
    {
        /// <summary>
        /// The two resource IDs and supportsAutomation are ignored here. The shell's attribute
        /// keeps them for registration and for automation lookup.
        /// </summary>
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation)
        {
            PageType = pageType;
            CategoryName = categoryName;
            PageName = pageName;
        }

        public Type PageType { get; private set; }

        public string CategoryName { get; private set; }

        public string PageName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideObjectAttribute : Attribute
    {
        public ProvideObjectAttribute(Type objectType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideProjectFactoryAttribute : Attribute
    {
        /// <summary>
        /// Every argument is dropped here. The shell's attribute keeps them to write the project
        /// type's registration.
        /// </summary>
        public ProvideProjectFactoryAttribute(Type factoryType, string name, string displayProjectFileExtensions, string defaultProjectExtension, string possibleProjectExtensions, string projectTemplatesDirectory)
        {
        }

        public string LanguageVsTemplate { get; set; }

        public bool NewProjectRequireNewFolderVsTemplate { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideEditorExtensionAttribute : Attribute
    {
        public ProvideEditorExtensionAttribute(Type factoryType, string extension, int priority)
        {
        }

        public int NameResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class ProvideEditorLogicalViewAttribute : Attribute
    {
        public ProvideEditorLogicalViewAttribute(Type factoryType, string logicalViewGuid)
        {
        }
    }
}
