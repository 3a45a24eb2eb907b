/*
 * Hosts the navigator control in a Visual Studio tool window pane that can refuse to close.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.VSExtension.Designer;
using VALRELIO.Studio.Controls;
using VALRELIO.Studio.Controls.IStudio.Navigator;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow.IStudio
{
    [Guid("739E48FA-ABAE-4ADE-8EF1-ACCC4B65E6EA")]
    public class NavigatorWindowPane : ToolWindowPane, IVsWindowFrameNotify2
    {
        NavigatorCtrl _navigatorCtrl;
        private bool _hasInit = false;

        public NavigatorWindowPane()
        {
            this.Caption = Resources.NavigatorToolWindow;
            this._navigatorCtrl = new NavigatorCtrl();
        }

        public override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                // _hasInit makes InitModuleData run only once, on the first request for the window
                // rather than at construction.
                if (!_hasInit)
                {
                    this._navigatorCtrl.InitModuleData();
                    _hasInit = true;
                }
                return this._navigatorCtrl;
            }
        }

        public int OnClose(ref uint pgrfSaveOptions)
        {
            // In the VSTE environment, returning E_ABORT refuses the close request and keeps the
            // pane open; elsewhere, S_OK lets it close.
            if (Common.Context.StudioGlobalContext.CurrentEnv == Common.Context.StudioEnv.VSTE)
            {
                return VSConstants.E_ABORT;
            }
            return VSConstants.S_OK;
        }
    }
}
