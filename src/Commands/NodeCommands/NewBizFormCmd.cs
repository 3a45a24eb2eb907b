/*
 * Creates a BizForm through a multi-step wizard rather than a simple name dialog. NewBizForm seeds
 * a context with a BizFormInfo, the initial namespace, the default name NewBillForm and the
 * default bill-form creation type. It returns the context only when the wizard ends with OK.
 * GetAddedObject then adds every extra metadata object the wizard collected before returning the
 * form.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Editor.BizForm.NewWizard;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	/// <summary>
	/// 新建BizForm
	/// </summary>
	class NewBizFormCmd : NewMetadataCmd
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidAddBizForm;
		}

		protected override Runtime.Metadata.Model.IRootMetadataObject GetAddedObject()
		{
			NewBizFormContext ctx = NewBizForm(StudioContext, this.GetInitNameSpace());
			if (ctx != null)
			{
				// Each companion object is added to the project under the target node here, while
				// only the form itself is returned to the caller.
				foreach (IRootMetadataObject addObj in ctx.MetadatasToAdd)
				{
					TargetNode.ProjectMgr.AddMetadataObject(addObj, TargetNode);
				}
				return ctx.BizForm;
			}
			return null;
		}

		public static NewBizFormContext NewBizForm(StudioContext studioContext, string initNamespace)
		{
			NewBizFormContext ctx;
			ctx = new NewBizFormContext(studioContext);

			VALRELIO.Runtime.Metadata.Model.BizForm.BizFormInfo bizForm = new Runtime.Metadata.Model.BizForm.BizFormInfo();
			bizForm.Namespace = initNamespace;
			bizForm.Engine = studioContext.Engine;
			ctx.BizForm = bizForm;
			ctx.InitNamespace = bizForm.Namespace;
			bizForm.Name = "NewBillForm";
			bizForm.SysVersion = "1.0.0.0";
			
			ctx.CreateType = BizFormCreateType.DefaultBillForm;
			using (NewBizFormWizard wiz = new NewBizFormWizard(ctx))
			{
				if (wiz.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					return ctx;
			}

			// Any result other than OK gives null, so GetAddedObject adds nothing.
			return null;
		}

	}
}
