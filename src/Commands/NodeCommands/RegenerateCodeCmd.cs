/*
 * Re-runs code generation on the target node after a yes/no confirmation. The command borrows the
 * visibility of the generate-code command and passes GenerateCodeParam.ForRegenerate to it.
 */
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Extensibility;
using Microsoft.VisualStudio.Project;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 重新生成代码
    /// </summary>
    class RegenerateCodeCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidRegenerateCode;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            // Visibility mirrors cmdidGenerateCode for the same node type, so the command appears
            // exactly where generation is available.
            return NodeCommandCenter.QueryCommandStatus(PkgCmdIDList.cmdidGenerateCode, nodeType, pCmdText);
        }

        protected override void CommandExecute()
        {
            string confirm = "是否继续生成(注意：除了js文件(*.js)不覆盖，其余代码(*.aspx、*.jsx、*.Readonly.cs)都将被覆盖)?";
            // Answering No leaves the files untouched. Yes delegates to the generate-code command
            // with the regenerate parameter.
            if (UIUtils.ConfirmYesNo(confirm))
            {
                NodeCommandCenter.ExecCommand(PkgCmdIDList.cmdidGenerateCode, this.TargetNode, GenerateCodeParam.ForRegenerate);
            }
        }
    }
}
