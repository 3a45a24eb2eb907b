// Stands in for Visual Studio's shell: WindowPane and ToolWindowPane.
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// A pane whose WinForms control the host places in a frame: the host sites it
    /// (IVsWindowPane.SetSite runs Initialize), asks for its window under a parent handle and
    /// closes it (OnClose).
    /// </summary>
    public abstract class WindowPane : IVsWindowPane, IDisposable
    {
        private System.IServiceProvider _provider;

        protected WindowPane(System.IServiceProvider provider)
        {
            _provider = provider;
        }

        public virtual IWin32Window Window
        {
            get { return null; }
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void OnClose()
        {
            Dispose();
        }

        protected object GetService(Type serviceType)
        {
            return _provider == null ? null : _provider.GetService(serviceType);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                IDisposable window = Window as IDisposable;
                if (window != null)
                {
                    window.Dispose();
                }
            }
        }

        #region IVsWindowPane

        int IVsWindowPane.SetSite(IOleServiceProvider psp)
        {
            _provider = new ServiceProvider(psp);
            Initialize();
            return VSConstants.S_OK;
        }

        // Puts the control under the parent window the host made (Mono's WinForms handles).
        int IVsWindowPane.CreatePaneWindow(IntPtr hwndParent, int x, int y, int cx, int cy, out IntPtr hwnd)
        {
            IWin32Window window = Window;
            if (window == null)
            {
                hwnd = IntPtr.Zero;
                return VSConstants.E_FAIL;
            }
            Control control = window as Control;
            if (control != null)
            {
                Control parent = Control.FromHandle(hwndParent);
                if (parent != null)
                {
                    control.Parent = parent;
                }
                control.SetBounds(x, y, cx, cy);
            }
            hwnd = window.Handle;
            return VSConstants.S_OK;
        }

        int IVsWindowPane.GetDefaultSize(SIZE[] size)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsWindowPane.ClosePane()
        {
            OnClose();
            return VSConstants.S_OK;
        }

        int IVsWindowPane.LoadViewState(IStream pstream)
        {
            return VSConstants.S_OK;
        }

        int IVsWindowPane.SaveViewState(IStream pstream)
        {
            return VSConstants.S_OK;
        }

        int IVsWindowPane.TranslateAccelerator(MSG[] lpmsg)
        {
            return VSConstants.S_FALSE;
        }

        #endregion
    }

    /// <summary>
    /// A pane shown in a tool window frame; the package sets the frame when it creates the pane.
    /// </summary>
    public abstract class ToolWindowPane : WindowPane
    {
        private string _caption;
        private object _frame;

        protected ToolWindowPane()
            : base(null)
        {
        }

        protected ToolWindowPane(System.IServiceProvider provider)
            : base(provider)
        {
        }

        // Setting it after the frame exists retitles the frame.
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                IVsWindowFrame frame = _frame as IVsWindowFrame;
                if (frame != null)
                {
                    frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, value);
                }
            }
        }

        public object Frame
        {
            get { return _frame; }
            internal set { _frame = value; }
        }
    }
}
