using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Editor.BizForm.NewWizard;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    internal class NewBizFormTemplateCmd : NewMetadataCmd
    {
 
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddBizFormTemplate;
        }
        #region ”Ú–‘÷ÿ‘ÿ

        public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            // Shift is read when the menu status is queried, so the item only appears if Shift is
            // down as the menu opens. In that case the base class rules decide the status.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                return base.QueryCommandStatus(nodeType,pCmdText);
            }
            return Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            var bizFormCtx = new NewBizFormContext(this.StudioContext);
            BizFormInfo newBizForm = new BizFormTemplateInfo();
            newBizForm.Namespace = this.GetInitNameSpace();
            newBizForm.Engine = this.StudioContext.Engine; 
            bizFormCtx.BizForm = newBizForm;
            bizFormCtx.InitNamespace = newBizForm.Namespace;
            bizFormCtx.BizForm.Name = "NewTemplate";
            newBizForm.SysVersion = "1.0.0.0";
            bizFormCtx.CreateType = BizFormCreateType.BizFormTemplate;
            using (var dlg = new NewBizFormWizard(bizFormCtx) { Text = "新建业务表单模板" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The wizard may produce several metadata objects; all of them are added here,
                    // while only the form itself is returned to the base command.
                    foreach (var metadata in bizFormCtx.MetadatasToAdd)
                        this.TargetNode.ProjectMgr.AddMetadataObject(metadata, this.TargetNode);
                    return bizFormCtx.BizForm;
                }
            }
            return null;
        }

        #endregion 
    }
}
