namespace VALRELIO.Studio.VSExtension.Designer.Controls
{
    /// <summary>
    /// Kinds of generated files, named after the upper-cased file extension; the names are also
    /// the image keys of the file list in GenerateFileSelectDialog.
    /// </summary>
    public enum TargetNodeImageType
    {
        CS,
        ASPX,
        CSS,
        JS,
        RESX
    }
}
