using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Editor.BizForm.NewWizard;
using VALRELIO.Studio.Extensibility;
using Microsoft.VisualStudio.Project;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class NewBizFormDetailTemplateCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddBizFormDetailTemplate;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            bool shiftPressed = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            if (shiftPressed)
            {
                return base.QueryCommandStatus(nodeType, pCmdText);
            }
            return QueryStatusResult.INVISIBLE;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            NewBizFormContext context = new NewBizFormContext(StudioContext);
            // info and context.BizForm are the same object, so the name set through
            // context.BizForm and the version set on info both land on the single form.
            BizFormInfo info = new BizFormDetailTemplateInfo() { Namespace = GetInitNameSpace(), Engine = StudioContext.Engine };
            context.BizForm =info;
            context.InitNamespace = info.Namespace;
            context.BizForm.Name = "NewDetailTemplate";
            info.SysVersion = "1.0.0.0";
            // Create type and form type are set before the wizard opens so that it runs in
            // template mode.
            context.CreateType = BizFormCreateType.AddTemplate;
            context.BizForm.BizFormType = BizFormType.Template;
            using (NewBizFormWizard wzd = new NewBizFormWizard(context) { Text = "新建业务表单明细模板" })
            {
                if (wzd.ShowDialog() == DialogResult.OK)
                {
                    // Companion objects in MetadatasToAdd are added to the project under the
                    // target node before the form itself is returned. Cancelling adds nothing.
                    foreach (IRootMetadataObject obj in context.MetadatasToAdd)
                    {
                        this.TargetNode.ProjectMgr.AddMetadataObject(obj, this.TargetNode);
                    }
                    return context.BizForm;
                }
                return null;
            }
        }
    }
}
