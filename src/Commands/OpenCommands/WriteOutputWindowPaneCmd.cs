using System;
using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    /// <summary>
    /// Writes a line to the studio's output window pane: args[0] is the text, an optional
    /// args[1] (bool) clears the pane first. While a writer action is set (SetWriterAction), each
    /// line is also handed to it, e.g. to echo publishing output into a progress dialog.
    /// </summary>
    class WriteOutputWindowPaneCmd : OpenCommandBase
    {
        private Action<string> _writerAction;

        public override string CommandName
        {
            get { return StudioOpenCmdNames.WriteOutputWindowPaneCmdName; }
        }

        /// <summary>
        /// Sets the action that also receives every line written; null removes it.
        /// </summary>
        internal void SetWriterAction(Action<string> writerAction)
        {
            _writerAction = writerAction;
        }

        public override ExecuteCommandResult Execute(params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return ExecuteCommandResult.FailResult("执行命令" + this.CommandName + "时出错，参数为空");
            }
            string message = args[0] == null ? string.Empty : args[0].ToString();
            bool clear = args.Length > 1 && args[1] is bool && (bool)args[1];
            try
            {
                Package.WriteLineOutput(message, clear);
                Action<string> writerAction = _writerAction;
                if (writerAction != null)
                {
                    writerAction(message);
                }
                return ExecuteCommandResult.SuccessResult(null);
            }
            catch (Exception ex)
            {
                return ExecuteCommandResult.FailResult(ex.Message);
            }
        }
    }
}
