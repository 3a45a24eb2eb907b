using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    /// <summary>
    /// An open command: a command of the studio that add-ins and other commands run by its name
    /// through OpenCommandCenter, with free-form arguments.
    /// </summary>
    abstract class OpenCommandBase
    {
        /// <summary>
        /// The name the command is registered and called under (one of StudioOpenCmdNames).
        /// </summary>
        public abstract string CommandName { get; }

        public abstract ExecuteCommandResult Execute(params object[] args);

        protected DesignerPackage Package
        {
            get { return DesignerPackage.Instance; }
        }
    }
}
