/*
 * Offers a batch update of page and resource metadata on metadata project nodes. It opens an
 * UpdatePageMetadatasDialog built on the studio engine of the target node and shows it modally.
 */
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Editor.Page.UpdateTools;
using System.Collections.Generic;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using System.Windows.Forms;
using VALRELIO.Studio.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 批量更新页面及资源元数据
    /// </summary>
    internal class UpdatePageMetadatasCmd : NodeCommandBase
    {
        private static List<MetadataFileNode> _metadataFiles = new List<MetadataFileNode>();
        /// <summary>
        /// 获取菜单命令ID
        /// </summary>
        /// <returns></returns>
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidUpdate;
        }


        #region 重载方法

        public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            // Only the project node itself enables the command.
            if (nodeType == MetadataNodeType.MetadataProject)
            {
                return Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED | Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED;
            }
            else
            {
                // On other nodes the command is reported as not supported rather than hidden.
                return Microsoft.VisualStudio.Project.QueryStatusResult.NOTSUPPORTED;
            }
        }

        protected override void CommandExecute()
        {
            // The dialog gets the engine of the selected project's studio context, so updates
            // apply to that project's metadata.
            var dlg = new UpdatePageMetadatasDialog(this.TargetNode.GetStudioContext().Engine);
            dlg.ShowDialog();
        }
        #endregion
    }
}
