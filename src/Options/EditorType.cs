/*
 * Public enum for two editor modes: New (0), Edit (1).
 */
using System.ComponentModel;
using Microsoft.VisualStudio.Shell;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    public enum EditorType
    {
        New,
        Edit
    }
}
