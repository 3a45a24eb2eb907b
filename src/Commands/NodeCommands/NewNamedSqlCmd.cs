/*
 * Builds a named SQL metadata object from the namespace and name the user confirms in the
 * full-name dialog. It returns null if the dialog is cancelled.
 */
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Runtime.Metadata.Model.NamedSql;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	class NewNamedSqlCmd : NewMetadataCmd
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidAddNamedSql;
		}

		protected override Runtime.Metadata.Model.IRootMetadataObject GetAddedObject()
		{
			using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
			{
				dlg.InitNamespace = this.GetInitNameSpace();
				// Default name offered to the user, who may change it before confirming.
				dlg.Name_= "NewNamedSql";
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// The result is typed through INamedSqlInfo and given version 1.0.0.0.
					INamedSqlInfo diagram = new NamedSqlInfo();
					diagram.Namespace = dlg.Namespace;
					diagram.Name = dlg.Name_;
					diagram.SysVersion = "1.0.0.0";
					return diagram;
				}
				return null;
			}
		}
	}
}
