/*
 * Renames a metadata folder node. The multilingual package dialog opens with the node's current
 * caption, and if the user confirms, the returned package name becomes the node's edit label.
 */
using System;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using VALRELIO.Studio.Common.Utils;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	/// <summary>
	/// 重命名分类夹
	/// </summary>
	class RenamePackageCmd : NodeCommandBase
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidRenamePackage;
		}

		public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
		{
			if (nodeType == MetadataNodeType.MetaDataFolderNode)
				return Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
			return Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
		}

		protected override void CommandExecute()
		{

			// A direct cast, so a target that is not a folder would throw; QueryCommandStatus
			// enables the command only on MetaDataFolderNode.
			MetadataFolderNode node = (MetadataFolderNode)(this.TargetNode);
			string text = node.Caption;
			// Cancelling stops here, so the label is left untouched.
			if (!SetPackageAlias(ref text)) return;

			node.SetEditLabel(text);
		}


		/// <summary>
		/// On OK, overwrites the ref argument with the dialog's PackageName and returns true. On
		/// cancel the string stays as it was and false is returned.
		/// </summary>
		private bool SetPackageAlias(ref string oldFolderName)
		{
			using (PackagesMultilanguageDialog dialog = new PackagesMultilanguageDialog(PackageOperationType.Rename))
			{
				dialog.LoadParameters(oldFolderName, this.TargetNode);
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					oldFolderName = dialog.PackageName;
					return true;
				}
				return false;
			}
		}
	}
}
