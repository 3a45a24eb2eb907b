using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace VALRELIO.Studio.VSExtension.Designer.Commands
{
    /// <summary>
    /// Commands of the extension that other parts of the studio call by name rather than through
    /// a menu: DesignerPackage registers them at start, Execute runs one with its argument.
    /// </summary>
    public static class VSExtensionCmdCall
    {
        private static readonly Dictionary<string, MenuCommand> _commands = new Dictionary<string, MenuCommand>(StringComparer.Ordinal);

        /// <summary>
        /// Registers the command under the name; a second registration of the name replaces the
        /// first.
        /// </summary>
        public static void CommandRegister(string name, MenuCommand command)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            _commands[name] = command;
        }

        /// <summary>
        /// Runs the command registered under the name with the argument; an unknown name throws.
        /// </summary>
        public static void Execute(string name, object arg)
        {
            MenuCommand command;
            if (name == null || !_commands.TryGetValue(name, out command))
            {
                throw new ArgumentException(string.Format("未注册的命令: {0}", name), "name");
            }
            command.Invoke(arg);
        }
    }
}
