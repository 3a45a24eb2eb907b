/*
 * Converts a data table's metadata into entity metadata, as a command on DataTable nodes. It looks
 * up the table by the node's full name, asks for a full name when the table name has no
 * underscore, runs the DataTable-to-Entity converter, and adds each resulting object to the
 * project under the table node's parent, selecting each new node. A static confirmation result is
 * kept across executions and passed by reference to the add step, so during a multi-node run later
 * nodes reuse the answer given for earlier ones.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Project;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.Model.Converter;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;


namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 数据表生成实体的命令。
    /// </summary>
    internal class TableToEntityCmd : NodeCommandBase
    {

        /// <summary>
        /// This field is static so that the answer survives from one node's execution to the next.
        /// It is reset to Yes only in the command-center states checked below.
        /// </summary>
        private static ConfirmResult _confirmResult;

        /// <summary>
        /// 重写获得命令值的方法。
        /// </summary>
        /// <returns></returns>
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidTableToEntity;
        }

        /// <summary>
        /// 重写判断命令是否可用的方法。
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="pCmdText"></param>
        /// <returns></returns>
        public override QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
        {
            if (nodeType == Common.MetadataNodeType.DataTable)
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            else
                return QueryStatusResult.INVISIBLE;
        }

        /// <summary>
        /// 重写结点执行体。
        /// </summary>
        protected override void CommandExecute()
        {
            MetadataFileNode dataTableMetadataFileNode = TargetNode as MetadataFileNode;
            // Targets that are not metadata file nodes are ignored silently.
            if (dataTableMetadataFileNode == null)
                return;

            VALRELIO.Studio.Metadata.Model.Converter.IModelConverter converter = ModelConverterFactory.GetConverter(RootObjectType.DataTable, RootObjectType.Entity);
            
            IRootMetadataObject table1 = StudioContext.Engine.GetObject(dataTableMetadataFileNode.MetadataFullName);

            IRootMetadataObject[] clrEntities = null;
            try
            {
                // Stays empty when the table name contains an underscore, because the dialog is
                // then skipped.
                string newMetadataFullName = "";

                //如果表格的名字不包括"_"则提示要输入其全名
                if (!table1.Name.Contains("_"))
                {
                    using (var frm = new VALRELIO.Studio.VSExtension.Designer.ToolWindow.SetFullNameDialog(StudioContext.Engine))
                    {
                        frm.InitTableFullName = table1.FullName;

                        // Cancel ends the command with nothing converted or added.
                        if (frm.ShowDialog() == DialogResult.Cancel)
                            return;
                        newMetadataFullName = frm.FullName;
                    }
                }
                // Passes one table and one name as parallel arrays, so the name at index 0 belongs
                // to the table at index 0.
                clrEntities = converter.Convert(StudioContext.Engine, new IRootMetadataObject[] { table1 ,}, new string[] { newMetadataFullName, });
            }
            catch (Exception ex)
            {
                // Errors from the dialog or the conversion are shown with the table's full name,
                // and no entity is added.
                UIUtils.ShowError(string.Format("表 [{0}] 生成实体出错，信息如下:\n{1}", table1.FullName, ex.Message));
                return;
            }

            // The reset happens for single-node runs, at the start of a multi-node run and for
            // programmatic runs, but not on later nodes of a multi-node run.
            if (NodeCommandCenter.State == CommandCenterState.ExecutingOnSingleNode
                || NodeCommandCenter.State == CommandCenterState.StartExecuteOnMultiNodes
                || NodeCommandCenter.State == CommandCenterState.ExecutingProgrammatically)
            {
                _confirmResult = ConfirmResult.Yes;  // 表示每次最多确定一次即可。
            }

            foreach (IRootMetadataObject clrEntity in clrEntities)
            {
                //==更新界面==
                HierarchyNode rivalNode = TargetNode.ProjectMgr.TryAddMetadataObject(clrEntity, ref _confirmResult, TargetNode.Parent);
                // Nodes are selected one after another, so the last converted entity stays
                // selected.
                rivalNode.Select();
            }
        }
    }


}
