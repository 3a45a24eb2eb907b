/*
 * Prompts for a full name and returns a new entity diagram. The dialog is prefilled with the
 * target node's namespace and the default name NewEntityDiagram.
 */
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Runtime.Metadata.Model.Diagram;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	class NewMetadataDiagramCmd : NewMetadataCmd
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidAddDiagram;
		}

		protected override Runtime.Metadata.Model.IRootMetadataObject GetAddedObject()
		{
			using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
			{
				dlg.InitNamespace = this.GetInitNameSpace();
				dlg.Name_ = "NewEntityDiagram";
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// The object carries the namespace and name from the dialog, plus version
					// 1.0.0.0.
					EntityDiagram diagram = new EntityDiagram();
					diagram.Namespace = dlg.Namespace;
					diagram.Name = dlg.Name_;
					diagram.SysVersion = "1.0.0.0";
					return diagram;
				}
				// Cancelling returns null, so no diagram is produced.
				return null;
			}
		}
	}
}
