/*
 * Refreshes a project's metadata from the project node. Child node captions are redrawn first,
 * then open metadata editors are closed through RefreshSlnMetadatasCmd, and finally the engine
 * refreshes.
 */
using System;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
	/// <summary>
	/// 刷新项目对象
	/// </summary>
	class RefreshProjMetadatasCmd : NodeCommandBase
	{
		protected override uint GetCommandID()
		{
			return PkgCmdIDList.cmdidRefreshProjMetadatas;
		}

		public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
		{
			if(nodeType ==MetadataNodeType.ProjectNode)return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
			return QueryStatusResult.INVISIBLE;
		}

		protected override void CommandExecute()
		{
			StudioContext studioContext = this.StudioContext;
			if (studioContext != null)
			{
				TargetNode.EnumChildNode((node) =>
				{
					// An exception from one node's redraw is swallowed so that the enumeration
					// carries on over the remaining children.
					try
					{
						node.ReDraw(UIHierarchyElement.Caption);
					}
					catch { }
				});

				RefreshSlnMetadatasCmd.CloseMetdataEditors();
				// Runs after the editors are closed, so no editor is still open while the engine
				// refreshes.
				studioContext.Engine.Refresh();
			}
			// Sits outside the null check, so the prompt appears even when there is no studio
			// context.
			UIUtils.ShowPrompt("刷新成功.");
		}
	}
}
