namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// What PackagesMultilanguageDialog is opened for: adding a new package or renaming one.
    /// </summary>
    internal enum PackageOperationType
    {
        Add,
        Rename
    }
}
