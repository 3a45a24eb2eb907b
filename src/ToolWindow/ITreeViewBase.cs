/*
 * Read-only internal contract that supplies a WinForms TreeView, its all-node and checked-node
 * counts, and a TreeViewSelectChanged.
 */
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    interface ITreeViewBase
    {
        TreeView CurrentTreeView { get; }

        int TreeViewAllNodesCount { get; }
        int TreeViewCheckedNodesCount { get; }

        TreeViewSelectChanged OnTreeViewSelectChanged { get;}
    }
}
