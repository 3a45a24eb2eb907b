// Stands in for Visual Studio's shell: an interop enum the NuGet interop package (17.14) does not carry.
namespace Microsoft.VisualStudio.Shell.Interop
{
    /// <summary>
    /// Commands the hierarchy window sends to a hierarchy (documented values).
    /// </summary>
    public enum VsUIHierarchyWindowCmdIds
    {
        UIHWCMDID_DoubleClick = 2,
        UIHWCMDID_EnterKey = 3,
    }
}
