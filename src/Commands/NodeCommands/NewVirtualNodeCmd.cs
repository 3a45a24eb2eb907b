/*
 * Adds a virtual folder beneath the selected node. The command is shown only on project, virtual
 * folder and metadata folder nodes.
 */
using System;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.Common.Utils;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	/// <summary>
	/// 创建新的虚拟节点
	/// </summary>
	class NewVirtualNodeCmd : NodeCommandBase
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidAddVirtualNode;
		}

		public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
		{
			switch (nodeType)
			{
				case MetadataNodeType.ProjectNode:
				case MetadataNodeType.VirtualFolderNode:
				case MetadataNodeType.MetaDataFolderNode:
					return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
			}
			// Every other node type hides the command instead of greying it out.
			return Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
		}

		protected override void CommandExecute()
		{
			// The folder is created straight on the target node; this class opens no dialog of its
			// own.
			TargetNode.AddNewVirtualFolder(null);
		}
	}
}
