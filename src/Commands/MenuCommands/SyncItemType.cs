/*
 * Classifies a sync target as a file, a directory or neither; with no access modifier, the enum is
 * internal to the assembly.
 */
using VALRELIO.Studio.VSExtension.Designer;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using VS = EnvDTE;
using VSP = EnvDTE80;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    enum SyncItemType
    {
        File,
        Directory,
        Unknown
    }
}
