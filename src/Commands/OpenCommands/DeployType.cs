/*
 * Internal enum that tells a directory target from a file target, where Dir has underlying value 0
 * and File has 1.
 */
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VS = EnvDTE;
using VSP = EnvDTE80;
using System.Windows.Forms;
using System.IO;

using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.VSExtension.Designer.Options;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{    
    enum DeployType
    {
        Dir,
        File
    }
}
