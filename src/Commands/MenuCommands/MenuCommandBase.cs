/*
 * Serves as the base class for the package's menu commands. The constructor takes the
 * DesignerPackage singleton as package, service provider and DTE2 source, then runs the
 * CommandInitialize hook. Subclasses supply the command number and the action. Invoke wraps the
 * action with logging and an error dialog, and OleStatus hides or disables the command through the
 * virtual hooks.
 */
using System;
using System.ComponentModel.Design;
using EnvDTE;
using EnvDTE80;
using log4net;
using Microsoft.VisualStudio.Shell;
using VALRELIO.Studio.Common.Utils;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    internal abstract class MenuCommandBase : MenuCommand
    {
        private CommandID _commandID;
        private readonly ILog _log;

        protected abstract uint GetCommandID();

        protected abstract void CommandExecute();
        
        protected DesignerPackage Package { get; private set; }
        protected DTE2 DTE2 { get; private set; }
        protected IServiceProvider ServiceProvider { get; private set; }
        
        public MenuCommandBase()
            : base(null, null)
        {
            _log = LogManager.GetLogger(this.GetType());
            Package = DesignerPackage.Instance;
            ServiceProvider = Package;
            DTE2 = Package.DTE2;
            // This virtual hook is called from the base constructor, so an override runs before
            // the derived class's constructor body and field initializers that follow it.
            CommandInitialize();
        }
        
        public override CommandID CommandID
        {
            get
            {
                if (_commandID == null)
                {
                    // The ID is built on first access from the shared command set GUID and the
                    // subclass's number, then cached.
                    _commandID = new CommandID(GuidList.guidMenuCmdSet, (int)GetCommandID());
                }
                return _commandID;
            }
        }

        public override void Invoke()
        {
            _log.InfoFormat("menu command [{0}] start", CommandID);
            try
            {
                this.CommandExecute();
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user instead of propagating, so the "finish" log
                // line is still written after a failure.
                UIUtils.ShowError(string.Format("执行命令[{0}]时发生错误，信息如下\n{1}", this.GetType().ToString(), ex.Message));
            }
            _log.InfoFormat("menu command [{0}] finish", CommandID);
        }

        public override int OleStatus
        {
            get
            {
                if (!CommandVisible())
                {
                    // A hidden command reports SUPPORTED with INVISIBLE, while a disabled one
                    // reports only SUPPORTED, without the ENABLED flag.
                    return (int) (Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_SUPPORTED | Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_INVISIBLE);
                }
                if (!CommandEnabled())
                {
                    return (int) (Microsoft.VisualStudio.OLE.Interop.OLECMDF.OLECMDF_SUPPORTED);
                }
                return base.OleStatus;
            }
        }
        protected virtual void CommandInitialize()
        {
        }

        protected virtual bool CommandVisible()
        {
            return true;
        }

        protected virtual bool CommandEnabled()
        {
            return true;
        }
    }
}
