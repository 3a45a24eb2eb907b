// Stands in for Visual Studio's shell: ServiceProvider, VsShellUtilities and the message box they show.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// A managed service provider over the host's OLE service provider. A service is asked for by
    /// the GUID of its type; the host hands back an IUnknown, which is turned back into the
    /// object (the host is managed and in the same process, so this is the host's own object).
    /// </summary>
    public class ServiceProvider : System.IServiceProvider, IDisposable
    {
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        private IOleServiceProvider _provider;

        public ServiceProvider(IOleServiceProvider sp)
        {
            _provider = sp;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            if (_provider == null)
            {
                return null;
            }
            if (serviceType == typeof(IOleServiceProvider))
            {
                return _provider;
            }

            Guid guidService = serviceType.GUID;
            Guid iid = IID_IUnknown;
            IntPtr unknown;
            int hr = _provider.QueryService(ref guidService, ref iid, out unknown);
            if (ErrorHandler.Failed(hr) || unknown == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        public void Dispose()
        {
            _provider = null;
        }
    }

    /// <summary>
    /// The one place message boxes go through. A scripted host sets Handler to print the text and
    /// answer; without a handler a WinForms message box is shown.
    /// Handler arguments: caption, text, buttons, icon, default button; it returns the button pressed.
    /// </summary>
    public static class MessageBoxHook
    {
        public static Func<string, string, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, DialogResult> Handler;

        public static DialogResult Show(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            var handler = Handler;
            if (handler != null)
            {
                return handler(caption, text, buttons, icon, defaultButton);
            }
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }

    /// <summary>
    /// Shell helpers, each done through the services of the site it is given.
    /// </summary>
    public static class VsShellUtilities
    {
        // Returns the button pressed as the shell's IDOK (1) .. IDNO (7), the values DialogResult shares.
        public static int ShowMessageBox(IServiceProvider serviceProvider, string title, string message, OLEMSGICON icon, OLEMSGBUTTON msgButton, OLEMSGDEFBUTTON defaultButton)
        {
            MessageBoxButtons buttons;
            switch (msgButton)
            {
                case OLEMSGBUTTON.OLEMSGBUTTON_OKCANCEL:
                    buttons = MessageBoxButtons.OKCancel;
                    break;
                case OLEMSGBUTTON.OLEMSGBUTTON_ABORTRETRYIGNORE:
                    buttons = MessageBoxButtons.AbortRetryIgnore;
                    break;
                case OLEMSGBUTTON.OLEMSGBUTTON_YESNOCANCEL:
                case OLEMSGBUTTON.OLEMSGBUTTON_YESALLNOCANCEL:
                    buttons = MessageBoxButtons.YesNoCancel;
                    break;
                case OLEMSGBUTTON.OLEMSGBUTTON_YESNO:
                    buttons = MessageBoxButtons.YesNo;
                    break;
                case OLEMSGBUTTON.OLEMSGBUTTON_RETRYCANCEL:
                    buttons = MessageBoxButtons.RetryCancel;
                    break;
                default:
                    buttons = MessageBoxButtons.OK;
                    break;
            }

            MessageBoxIcon boxIcon;
            switch (icon)
            {
                case OLEMSGICON.OLEMSGICON_CRITICAL:
                    boxIcon = MessageBoxIcon.Error;
                    break;
                case OLEMSGICON.OLEMSGICON_QUERY:
                    boxIcon = MessageBoxIcon.Question;
                    break;
                case OLEMSGICON.OLEMSGICON_WARNING:
                    boxIcon = MessageBoxIcon.Warning;
                    break;
                case OLEMSGICON.OLEMSGICON_INFO:
                    boxIcon = MessageBoxIcon.Information;
                    break;
                default:
                    boxIcon = MessageBoxIcon.None;
                    break;
            }

            MessageBoxDefaultButton boxDefault;
            switch (defaultButton)
            {
                case OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_SECOND:
                    boxDefault = MessageBoxDefaultButton.Button2;
                    break;
                case OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_THIRD:
                case OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FOURTH:
                    boxDefault = MessageBoxDefaultButton.Button3;
                    break;
                default:
                    boxDefault = MessageBoxDefaultButton.Button1;
                    break;
            }

            return (int)MessageBoxHook.Show(title, message, buttons, boxIcon, boxDefault);
        }

        // The hierarchy window in the tool window of that persistence slot, or null.
        public static IVsUIHierarchyWindow GetUIHierarchyWindow(IServiceProvider serviceProvider, Guid persistenceSlot)
        {
            IVsUIShell shell = serviceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (shell == null)
            {
                return null;
            }
            IVsWindowFrame frame;
            if (ErrorHandler.Failed(shell.FindToolWindow(0, ref persistenceSlot, out frame)) || frame == null)
            {
                return null;
            }
            object view;
            if (ErrorHandler.Failed(frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out view)))
            {
                return null;
            }
            return view as IVsUIHierarchyWindow;
        }

        // Looks the document up in the running document table without locking it. A document that
        // is not open comes back with a null hierarchy and item id 0.
        public static void GetRDTDocumentInfo(IServiceProvider site, string documentName, out IVsHierarchy hierarchy, out uint docCookie, out IVsPersistDocData persistDocData, out uint itemid)
        {
            hierarchy = null;
            docCookie = 0;
            persistDocData = null;
            itemid = 0;

            IVsRunningDocumentTable rdt = site.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
            if (rdt == null)
            {
                return;
            }
            IVsHierarchy foundHierarchy;
            uint foundItem;
            uint foundCookie;
            IntPtr docData;
            int hr = rdt.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, documentName, out foundHierarchy, out foundItem, out docData, out foundCookie);
            if (ErrorHandler.Failed(hr) || hr == VSConstants.S_FALSE)
            {
                return;
            }
            hierarchy = foundHierarchy;
            itemid = foundItem;
            docCookie = foundCookie;
            if (docData != IntPtr.Zero)
            {
                try
                {
                    persistDocData = Marshal.GetObjectForIUnknown(docData) as IVsPersistDocData;
                }
                finally
                {
                    Marshal.Release(docData);
                }
            }
        }

        // Design mode when the host has no debugger.
        public static DBGMODE GetDebugMode(IServiceProvider serviceProvider)
        {
            IVsDebugger debugger = serviceProvider.GetService(typeof(SVsShellDebugger)) as IVsDebugger;
            if (debugger == null)
            {
                return DBGMODE.DBGMODE_Design;
            }
            DBGMODE[] mode = new DBGMODE[1];
            ErrorHandler.ThrowOnFailure(debugger.GetMode(mode));
            return mode[0];
        }
    }
}
