/*
 * Opens viewer tool windows for root metadata objects, keeping at most one tracked window per full
 * name. A static map from full name to tool-window instance id lets a repeat request for the same
 * name return the window already showing it. A window that exists but is hidden is replaced by a
 * fresh pane under a new random id. ShowMetadata is the entry point: it gets the pane from
 * CreateNewToolWindow and shows its frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    class MetadataViewerToolWindowCmd
    {
        /// <summary>
        /// Static, so every caller shares it. Ids are unique across names because a newly drawn id
        /// is redrawn until it is unused.
        /// </summary>
        private static Dictionary<string, int> _ExistWindowId = new Dictionary<string, int>();

        public static void ShowMetadata(IRootMetadataObject metadata, StudioContext context)
        {
            ToolWindowPane window = CreateNewToolWindow(metadata, context);
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        private static ToolWindowPane CreateNewToolWindow(IRootMetadataObject metadata, StudioContext context)
        {
            int id = GetNewWindowId(metadata.FullName, false);
            ToolWindowPane window = null;
            DesignerPackage instance = DesignerPackage.Instance;
            window = instance.FindToolWindow(typeof(ToolWindow.MetadataViewerToolWindow), id, false) as ToolWindow.MetadataViewerToolWindow;
            if ((null != window) && (null != window.Frame))
            {
                // A visible window is reused as is. One that exists but is not visible has its map
                // entry dropped and gets a new id, so a new pane is created instead of reshowing
                // the old one.
                if (((IVsWindowFrame)window.Frame).IsVisible() == VSConstants.S_OK)
                    return window;
                window = null;
                id = GetNewWindowId(metadata.FullName, true);
            }
            // Assigned before the pane is created so the value is already in place during
            // construction.
            ToolWindow.MetadataViewerToolWindow.MetadataObjectType = metadata.ObjectType;
            window = instance.CreateNewToolWindow(typeof(ToolWindow.MetadataViewerToolWindow), id) as ToolWindow.MetadataViewerToolWindow;
            if ((null == window) || (null == window.Frame))
            {
                throw new NotSupportedException(Resources.CanNotCreateMetadataViewerToolWindow);
            }
            (window as ToolWindow.MetadataViewerToolWindow).FillWindow(metadata, context);
            return window;
        }

        /// <summary>
        /// With deleteOldId false, an existing id for the name is returned as is. Otherwise a
        /// random id in [0, int.MaxValue) is drawn, redrawn while any other name already holds it,
        /// and recorded for this name.
        /// </summary>
        private static int GetNewWindowId(string metadataFullName, bool deleteOldId)
        {
            int start = 0;
            int end = int.MaxValue;
            if (_ExistWindowId.ContainsKey(metadataFullName))
            {
                if (deleteOldId)
                {
                    _ExistWindowId.Remove(metadataFullName);
                }
                else
                {
                    return _ExistWindowId[metadataFullName];
                }
            }

            if (_ExistWindowId.Count == int.MaxValue)
            {
                throw new Exception("您打开的窗口太多，请关闭一些窗口以释放资源。");
            }
            
            Random randomNumGen = new Random();
            int result = randomNumGen.Next(start, end);
            while (_ExistWindowId.ContainsValue(result))
            {
                result = randomNumGen.Next(start, end);
            }
            _ExistWindowId.Add(metadataFullName, result);
            return result;
        }
    }
}
