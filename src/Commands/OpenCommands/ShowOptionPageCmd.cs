/*
 * Turns a StudioOptionType argument into an option page type and asks the package to show that
 * page. Bad arguments, unsupported values and exceptions all come back as failed results rather
 * than being thrown.
 */
using System;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.Options;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    /// <summary>
    /// Shows an option page: args[0] is a StudioOptionType. ExternalOption is the page of the
    /// external App (install folder and address), AppOptions.
    /// </summary>
    class ShowOptionPageCmd : OpenCommandBase
    {
        public override string CommandName
        {
            get { return StudioOpenCmdNames.ShowOptionPageCmdName; }
        }

        public override ExecuteCommandResult Execute(params object[] args)
        {
            // Missing, null or wrongly typed first arguments fail here. The enum cast below would
            // throw on any of them.
            if (args == null || args.Length == 0 || !(args[0] is StudioOptionType))
            {
                return ExecuteCommandResult.FailResult("执行命令" + this.CommandName + "时出错，参数必须为StudioOptionType");
            }
            Type pageType;
            switch ((StudioOptionType)args[0])
            {
                case StudioOptionType.ExternalOption:
                    pageType = typeof(AppOptions);
                    break;
                // Every other StudioOptionType value fails here, and the message names the value.
                // A new page needs its own case above.
                default:
                    return ExecuteCommandResult.FailResult("执行命令" + this.CommandName + "时出错，不支持的选项页: " + args[0]);
            }
            try
            {
                Package.ShowOptionPage(pageType);
                return ExecuteCommandResult.SuccessResult(null);
            }
            catch (Exception ex)
            {
                // Only the exception's message goes back to the caller, without its stack trace.
                return ExecuteCommandResult.FailResult(ex.Message);
            }
        }
    }
}
