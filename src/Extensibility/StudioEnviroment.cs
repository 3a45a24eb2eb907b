/*
 * Gives add-ins their environment: a single StudioConfig instance and access to the registered
 * open commands, forwarded to OpenCommandCenter.
 */
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands;

namespace VALRELIO.Studio.VSExtension.Designer.Extensibility
{
    public class StudioEnviroment : IStudioEnviroment
    {
        StudioConfig _studioConfig = new StudioConfig();
        public IStudioConfig StudioConfig
        {
            get { return _studioConfig; }
            // Assigned values are ignored, so the configuration object never changes.
            set { }
        }

        public ExecuteCommandResult ExecuteOpenCommand(string commandName, params object[] args)
        {
            return OpenCommandCenter.Execute(commandName, args);
        }

        public bool HasOpenCommand(string commandName)
        {
            return OpenCommandCenter.HasCommand(commandName);
        }
    }
}
