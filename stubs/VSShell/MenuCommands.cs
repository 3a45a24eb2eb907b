// Stands in for Visual Studio's shell: OleMenuCommand and OleMenuCommandService.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public class OleMenuCommand : MenuCommand
    {
        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id)
        {
        }
    }

    /// <summary>
    /// The package's command table: the package adds its commands, the host finds one by its
    /// CommandID, reads its OleStatus and invokes it.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    }
}
