using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Raised by an ITreeViewBase implementer when the selected node of its tree changes.
    /// </summary>
    delegate void TreeViewSelectChanged(object sender, TreeViewEventArgs e);
}
