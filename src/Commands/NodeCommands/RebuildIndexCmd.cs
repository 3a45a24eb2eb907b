/*
 * Rechecks every metadata reference of the project's engine and reports success in the status bar.
 * The command is offered only on the project node.
 */
using System;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	/// <summary>
	/// 重建索引
	/// </summary>
	class RebuildIndexCmd : NodeCommandBase
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidRebuildIndex;
		}

		public override Microsoft.VisualStudio.Project.QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
		{
			if (nodeType == MetadataNodeType.ProjectNode)
				return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
			return QueryStatusResult.INVISIBLE;
		}

		protected override void CommandExecute()
		{
			// The as-cast yields null for any other node type. The guard also skips a project that
			// has no studio context or engine, so in those cases nothing runs and no prompt
			// appears.
			MetadataProjectNode proj = this.TargetNode as MetadataProjectNode;
			if (proj != null && proj.StudioContext!=null && proj.StudioContext.Engine!=null)
			{
				proj.StudioContext.Engine.RefManager.CheckAllReferences(true);
				Package.ShowPromptInStatusBar("重建索引成功.");
			}
		}
	}
}
