using System;
using System.Collections.Generic;
using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    /// <summary>
    /// The open commands by name. Initialize fills the table (DesignerPackage calls it from its
    /// constructor); Execute runs a command by name and reports an unknown name as a failed
    /// result.
    /// </summary>
    static class OpenCommandCenter
    {
        private static Dictionary<string, OpenCommandBase> _commands = new Dictionary<string, OpenCommandBase>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Rebuilds the table, so calling it again starts from the built-in commands only.
        /// </summary>
        public static void Initialize()
        {
            _commands = new Dictionary<string, OpenCommandBase>(StringComparer.OrdinalIgnoreCase);
            AddCommand(new DeployToFolderCmd());
            AddCommand(new DeployFileToAppCmd());
            AddCommand(new ShowOptionPageCmd());
            AddCommand(new WriteOutputWindowPaneCmd());
        }

        private static void AddCommand(OpenCommandBase command)
        {
            _commands[command.CommandName] = command;
        }

        public static bool HasCommand(string commandName)
        {
            return commandName != null && _commands.ContainsKey(commandName);
        }

        /// <summary>
        /// The command registered under the name, or null.
        /// </summary>
        public static OpenCommandBase GetCommand(string commandName)
        {
            OpenCommandBase command;
            if (commandName != null && _commands.TryGetValue(commandName, out command))
            {
                return command;
            }
            return null;
        }

        public static ExecuteCommandResult Execute(string commandName, params object[] args)
        {
            OpenCommandBase command = GetCommand(commandName);
            if (command == null)
            {
                return ExecuteCommandResult.FailResult(string.Format("命令[{0}]不存在", commandName));
            }
            return command.Execute(args);
        }
    }
}
