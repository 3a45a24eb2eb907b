using System;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// Responsible for invoking methods on the main window thread.
    /// </summary>
    class MainWindowUIThreadInvoker
    {
        /// <summary>
        /// A hidden control created on the thread that calls Initialize; its handle anchors Invoke
        /// to that thread.
        /// </summary>
        private static Control s_uiThreadControl;

        public static void Initialize()
        {
            // Only created in the VSTE environment and only once; elsewhere every call runs
            // directly on the caller's thread.
            if (s_uiThreadControl == null && Common.Context.StudioGlobalContext.CurrentEnv == Common.Context.StudioEnv.VSTE)
            {
                s_uiThreadControl = new Control();
                // Reading Handle forces the window handle to be created now, on this thread;
                // without a handle InvokeRequired reports false and calls would not be marshalled.
                IntPtr pHandle = s_uiThreadControl.Handle;
            }
        }

        /// <summary>
        /// Invokes the specified method on the shell UI thread.
        /// </summary>
        /// <param name="method">
        /// Method to execute.  Method should return 'void'.
        /// </param>
        public static object Invoke(Delegate method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            // Runs the method directly when no anchor control exists or the caller is already on
            // its thread; otherwise it blocks until the UI thread has run it.
            if (s_uiThreadControl == null || !s_uiThreadControl.InvokeRequired)
            {
                return method.DynamicInvoke();
            }
            else
            {
                return s_uiThreadControl.Invoke(method);
            }
        }
        /// <summary>
        /// Invokes the specified method on the shell UI thread.
        /// </summary>
        /// <param name="method">
        /// Method to execute.  Method should return 'void'.
        /// </param>
        /// <param name="args">
        /// Arguments for 'method'.
        /// </param>
        public static object Invoke(Delegate method, params object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            // Same rule as the overload above, written as the inverse condition; args go through
            // unchanged to the method.
            if (s_uiThreadControl != null && s_uiThreadControl.InvokeRequired)
            {
                return s_uiThreadControl.Invoke(method, args);
            }
            else
            {
                return method.DynamicInvoke(args);
            }
        }
    }
}
