/*
 * Provides the node context-menu commands that gather BI theme metadata and hand it to the
 * warehouse and cube builders. Two of the commands appear only while Alt is held. Both collect
 * every child node of the target whose metadata type is BITheme and resolve each full name through
 * StudioContext.Engine. The data-warehouse command joins the generated GSQL lines and opens them
 * in the GSQL tool window, and the cube command reports its outcome in the status bar. Two further
 * test commands return INVISIBLE from every status query.
 */
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Extensibility;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class CreateDWCmd : NodeCommandBase
    {
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            // Control.ModifierKeys is read at the moment the menu asks for status, so the command
            // is offered only while Alt is held; otherwise it stays hidden whatever the base class
            // would decide.
            bool altPressed = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
            if (altPressed)
            {
                return base.QueryCommandStatus(nodeType, pCmdText);
            }

            return QueryStatusResult.INVISIBLE;
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCreateDW;
        }

        protected override void CommandExecute()
        {
            // The steps run in a set order: collect the themes, build the script, then show it. A
            // failed step has already shown its own error, so the method simply stops there.
            Package.ShowPromptInStatusBar("正在获取主题元数据...");
            Dictionary<string, IThemeInfo> themeContainer = null;
            // GetAllBIThemes has already shown an error dialog when it returns false, so no
            // further message is needed here.
            if (!GetAllBIThemes(out themeContainer))
            {
                return;
            }

            Package.ShowPromptInStatusBar("正在生成数据仓库脚本...");
            DWBuilderResult result = DWDatatableBuilder.Instance.BuildDW(themeContainer);

            if (!result.Success)
            {
                // A blank ErrorMsg falls back to the generic failure text, so the user always sees
                // a message.
                string message = string.IsNullOrWhiteSpace(result.ErrorMsg) ? "数据仓库创建失败！" : result.ErrorMsg;
                UIUtils.ShowError(message);
                return;
            }

            // The builder returns one statement per list entry, and these are joined into a single
            // text block for the editor window.
            string sqlText = Convert2SqlBlock(result.GsqlText);

            GSQLToolWindow wnd = Package.GetGSQLToolWindow();
            wnd.SqlText = sqlText;
            IVsWindowFrame windowFrame = (IVsWindowFrame)wnd.Frame;
            // ThrowOnFailure turns a failing HRESULT from Show into an exception, so the success
            // prompt below is reached only once the window is actually displayed.
            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Show());

            Package.ShowPromptInStatusBar("数据仓库脚本生成成功.");
        }

        /// <summary>
        /// Joins the non-blank lines, each followed by a newline. A null or empty list gives an
        /// empty string. For example, ["CREATE A", " ", "CREATE B"] becomes "CREATE A", newline,
        /// "CREATE B", newline.
        /// </summary>
        private string Convert2SqlBlock(List<string> sqlTextList)
        {
            if (sqlTextList == null || sqlTextList.Count == 0)
            {
                return string.Empty;
            }
            // The list count serves only as an initial capacity; the builder grows as lines are
            // appended.
            StringBuilder sqlBlock = new StringBuilder(sqlTextList.Count);
            foreach (string s in sqlTextList)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }
                sqlBlock.AppendLine(s);
            }
            return sqlBlock.ToString();
        }

        /// <summary>
        /// themeContainer is always assigned a new dictionary, even when the method returns false.
        /// The caller must check the return value before using it.
        /// </summary>
        private bool GetAllBIThemes(out Dictionary<string, IThemeInfo> themeContainer)
        {
            themeContainer = new Dictionary<string, IThemeInfo>();
            List<string> themeNames = new List<string>();
            // Only MetadataFileNode instances whose MetadataType is BITheme are kept, and the key
            // used later is each node's MetadataFullName.
            this.TargetNode.EnumChildNode(node =>
            {
                if (node is MetadataFileNode)
                {
                    MetadataFileNode metadataFileNode = node as MetadataFileNode;
                    if (metadataFileNode.MetadataType == Runtime.Metadata.Model.RootObjectType.BITheme)
                    {
                        themeNames.Add(metadataFileNode.MetadataFullName);
                    }
                }
            });
            // With no theme nodes, an error is shown and false is returned so that no build is
            // attempted.
            if (themeNames == null || themeNames.Count == 0)
            {
                UIUtils.ShowError("没有BI主题，不需要创建数据仓库。");
                return false;
            }

            bool flag = false;
            IThemeInfo theme = null;
            // Resolution stops at the first name the engine cannot return. Themes added before
            // that point stay in the dictionary, but the method reports failure.
            foreach (string name in themeNames)
            {
                theme = StudioContext.Engine.TryGetObject<IThemeInfo>(name);
                if (theme == null)
                {
                    flag = true;
                    UIUtils.ShowError(string.Format("数据仓库创建失败。BI主题{0}元数据不存在！", name));
                    break;
                }
                // Dictionary.Add throws ArgumentException if the same full name was collected
                // twice.
                themeContainer.Add(name, theme);
            }

            return !flag;
        }
    }

    class CreateCubeCmd : NodeCommandBase
    {
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            bool altPressed = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
            if (altPressed)
            {
                return base.QueryCommandStatus(nodeType, pCmdText);
            }

            return QueryStatusResult.INVISIBLE;
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCreateCube;
        }

        /// <summary>
        /// Mirrors CreateDWCmd up to the build, but also writes a cancel notice to the status bar
        /// when theme collection fails.
        /// </summary>
        protected override void CommandExecute()
        {
            Package.ShowPromptInStatusBar("正在获取主题元数据...");
            Dictionary<string, IThemeInfo> themeContainer = null;
            if (!GetAllBIThemes(out themeContainer))
            {
                Package.ShowPromptInStatusBar("没有主题元数据，已取消生成多维数据库。");
                return;
            }

            string message = string.Empty;
            // On failure the message is shown both as an error dialog and in the status bar. On
            // success a non-blank ErrorMsg replaces the default success text.
            BuilderResult result = CubeBuilder.Instance.BuildCube(themeContainer);
            if (!result.Success)
            {
                message = string.IsNullOrWhiteSpace(result.ErrorMsg) ? "多维数据库创建失败！" : result.ErrorMsg;
                UIUtils.ShowError(message);
            }
            else
            {
                message = string.IsNullOrWhiteSpace(result.ErrorMsg) ? "多维数据库创建成。" : result.ErrorMsg;
            }
            Package.ShowPromptInStatusBar(message);
        }

        /// <summary>
        /// Same collection rules as CreateDWCmd.GetAllBIThemes, including the same error texts.
        /// </summary>
        private bool GetAllBIThemes(out Dictionary<string, IThemeInfo> themeContainer)
        {
            themeContainer = new Dictionary<string, IThemeInfo>();
            List<string> themeNames = new List<string>();
            this.TargetNode.EnumChildNode(node =>
            {
                if (node is MetadataFileNode)
                {
                    MetadataFileNode metadataFileNode = node as MetadataFileNode;
                    if (metadataFileNode.MetadataType == Runtime.Metadata.Model.RootObjectType.BITheme)
                    {
                        themeNames.Add(metadataFileNode.MetadataFullName);
                    }
                }
            });
            if (themeNames == null || themeNames.Count == 0)
            {
                UIUtils.ShowError("没有BI主题，不需要创建数据仓库。");
                return false;
            }

            bool flag = false;
            IThemeInfo theme = null;
            foreach (string name in themeNames)
            {
                theme = StudioContext.Engine.TryGetObject<IThemeInfo>(name);
                if (theme == null)
                {
                    flag = true;
                    UIUtils.ShowError(string.Format("数据仓库创建失败。BI主题{0}元数据不存在！", name));
                    break;
                }
                themeContainer.Add(name, theme);
            }

            return !flag;
        }
    }

    class ETLIncrementCmd4Test : NodeCommandBase
    {
        /// <summary>
        /// Returns INVISIBLE for every node type and key state, so the command is never offered in
        /// the menu.
        /// </summary>
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            return QueryStatusResult.INVISIBLE;
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidETLIncrementCmd4Test;
        }

        protected override void CommandExecute()
        {
        }
    }

    class ETLTotalityCmd4Test : NodeCommandBase
    {
        /// <summary>
        /// Returns INVISIBLE unconditionally, just as ETLIncrementCmd4Test does.
        /// </summary>
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            return QueryStatusResult.INVISIBLE;
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidETLTotalityCmd4Test;
        }

        protected override void CommandExecute()
        {
        }
    }
}
