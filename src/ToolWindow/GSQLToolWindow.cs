/*
 * Hosts a GSQLCtrl inside a Visual Studio tool window pane. The constructor sets the caption and
 * builds the control, Window hands that control to the shell, and ConnectionName and SqlText pass
 * through to it.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using System;
using VALRELIO.Runtime.GSql;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    [Guid("6944D67A-DC52-4177-AA6E-7B29E89703F9")]
    public class GSQLToolWindow : ToolWindowPane
    {
        private GSQLCtrl _window = null;
        private string _connectionName;

        public GSQLToolWindow() : base(null)
        {
            this.Caption = global::VALRELIO.Studio.VSExtension.Designer.Resources.GSQLToolWindow;
            _window = new GSQLCtrl();
        }

        public override IWin32Window Window
        {
            get
            {
                return _window;
            }
        }

        internal string ConnectionName
        {
            get { return _connectionName; }
            set
            {
                // The name is stored here and also pushed to the control, so the getter returns
                // the stored copy rather than reading the control.
                _connectionName = value;
                _window.ConnectionName = value;
            }
        }

        public string SqlText
        {
            get { return _window.SqlText; }
            set { _window.SqlText = value; }
        }
    }
}
