/*
 * Three menu commands that act on a metadata item identified by a string passed to Invoke(object).
 * Two of them walk the metadata projects under the first Solution Explorer root and call
 * FindNodeByFullName on each project. The locate command opens and selects every matching file
 * node. If no project holds the name, it deep-clones the object from the passed context's
 * design-time engine and shows it through MetadataViewerToolWindowCmd.ShowMetadata. The remove
 * command deletes matching files from storage, and the GSQL command instead pushes its text into
 * the GSQL tool window and shows it. Invoke(object) has to run first, because it stores the name
 * or text in the field that CommandExecute reads.
 */
using System;
using System.Linq;

using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using VALRELIO.Studio.Controls.Common;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Studio.Common.Context;


namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    class MetadataLocateByNameCmd : MenuCommandBase
    {
        /// <summary>
        /// Full name to locate, set by Invoke(object) and read by CommandExecute.
        /// </summary>
        private string _metadataFullName = "";
        /// <summary>
        /// Context whose design-time engine is used when no project file matches the name.
        /// </summary>
        private StudioContext _StudioContex;

        public override void Invoke(object arg)
        {
            // A null argument makes the call a no-op. Any other argument that is not a
            // MetadataLocatedInfo throws.
            if (arg != null)
            {
                MetadataLocatedInfo info = arg as MetadataLocatedInfo;
                if (info == null) { throw new Exception("Invoke参数不能为空，必须为MetadataLocatedInfo类型"); }
                this._metadataFullName = info.MetadataFullName;
                this._StudioContex = info.MetadataContext;
                CommandExecute();
            }
        }

        public override void Invoke()
        {
            base.Invoke();
        }

        #region ISimpleCommand实现

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidMetadataLocateByNameCmd;
        }

        protected override void CommandExecute()
        {
            // Stays true unless some metadata project contains the name. When several projects
            // contain it, each match is opened and selected.
            bool isRunTimeMetadata = true;
            if (DTE2.Solution != null && DTE2.Solution.IsOpen)
            {
                // Item(1) is the first top-level Solution Explorer entry, and EnumChildProject
                // visits the projects beneath it.
                UIHierarchyItem item = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                item.EnumChildProject(project =>
                {
                    if (project.IsMetadataProject())
                    {
                        MetadataProjectNode node = project.Object as MetadataProjectNode;
                        MetadataFileNode metadataNode = node.FindNodeByFullName(this._metadataFullName);
                        if (metadataNode != null)
                        {
                            metadataNode.OpenEditor(false);
                            metadataNode.Select();
                            isRunTimeMetadata = false;
                        }
                    }
                });
            }
            // Fallback when the name is not a file in any open metadata project, including when no
            // solution is open. The object is then read from the stored context's engine, and an
            // unknown name throws.
            if (isRunTimeMetadata == true)
            {
                IMetadataDesigntimeEngine engine = this._StudioContex.Engine;
                IRootMetadataObject result = engine.TryGetObject(_metadataFullName);
                if (result == null)
                    throw new Exception(string.Format("{0}：{1}", Resources.CanNotFindMetadataFromDesigneEngin, _metadataFullName));
                // The viewer receives the result of DeepClone rather than the engine's own
                // instance. An engine-aware clone is given the source object's engine.
                IRootMetadataObject clone = result.DeepClone();
                if (clone is IMetadataEngineAware)
                {
                    (clone as IMetadataEngineAware).Engine = (result as IMetadataEngineAware).Engine;
                }
                // The wait cursor spans the viewer call, which may create and fill a new tool
                // window.
                Cursor.Current = Cursors.WaitCursor;
                MetadataViewerToolWindowCmd.ShowMetadata(clone, this._StudioContex);
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion
    }

    class NamedSqlTestByGsqlCmd : MenuCommandBase
    {
        private string _gsql = "";

        public override void Invoke(object arg)
        {
            if (arg != null)
            {
                this._gsql = arg.ToString();
                CommandExecute();
            }
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidNamedSqlTestByGsqlCmd;
        }

        protected override void CommandExecute()
        {
            // Null or empty text leaves the window untouched.
            if (!string.IsNullOrEmpty(_gsql))
            {
                // The single GSQL window (instance 0) is created on demand, so each call
                // overwrites its SQL text before showing it.
                ToolWindow.GSQLToolWindow toolWindow = FindGSQLToolWindow();
                toolWindow.SqlText = this._gsql;
                IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;
                Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Show());
            }
        }

        private ToolWindow.GSQLToolWindow FindGSQLToolWindow()
        {
            ToolWindow.GSQLToolWindow window = Package.FindToolWindow(typeof(ToolWindow.GSQLToolWindow), 0, true) as ToolWindow.GSQLToolWindow;
            if ((null == window) || (null == window.Frame))
            {
                // Thrown when the window or its frame could not be obtained even with create set
                // to true.
                throw new NotSupportedException(Resources.CanNotCreateImportTableWindow);
            }
            return window;
        }
    }

    class RemoveMetadataByNameCmd : MenuCommandBase
    {
        private string _metadataFullName = "";

        #region MenuCommandBase成员
        public override void Invoke(object arg)
        {
            if (arg != null)
            {
                // The argument's ToString() is taken as the metadata full name.
                this._metadataFullName = arg.ToString();
                CommandExecute();
            }
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidNewEntityByCmd;
        }

        protected override void CommandExecute()
        {
            if (DTE2.Solution != null && DTE2.Solution.IsOpen)
            {
                UIHierarchyItem item = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                item.EnumChildProject(project =>
                {
                    if (project.IsMetadataProject())
                    {
                        MetadataProjectNode node = project.Object as MetadataProjectNode;
                        MetadataFileNode metadataNode = node.FindNodeByFullName(this._metadataFullName);
                        // DELITEMOP_DeleteFromStorage removes the file from storage, not only from
                        // the project, and every project holding the name loses its copy.
                        if (metadataNode != null) { metadataNode.Parent.DeleteItem((uint)__VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage, metadataNode.ID); }
                    }
                });
            }
        }
        #endregion
    }
}
