/*
 * Public states covering idle, single-node, programmatic and multi-node execution, where the
 * multi-node case has separate start, in-progress and end values.
 */
using VALRELIO.Studio.VSExtension.Designer;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.VSExtension.Designer.Options;

using Microsoft.VisualStudio.Shell;
using EnvDTE80;
using EnvDTE;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    public enum CommandCenterState
    {
        Idle,
        ExecutingOnSingleNode,
        StartExecuteOnMultiNodes,
        ExecutingOnMultiNodes,
        EndExecuteOnMultiNodes,
        ExecutingProgrammatically,
    }
}
