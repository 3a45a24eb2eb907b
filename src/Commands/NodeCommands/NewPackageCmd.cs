/*
 * Offers an add-package command on project, folder and metadata-references nodes and hides it
 * elsewhere. Execution forwards command 245 of the standard Visual Studio command set to the
 * target node, so the node's own command handling does the work.
 */
using System;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    using VALRELIO.Studio.Common;

    internal class NewPackageCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddPackage;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            switch(nodeType)
            {
                case MetadataNodeType.MetadataProject:
                case MetadataNodeType.Folder:
                case MetadataNodeType.MetadataReferences:
                    {
                        return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
                    }
                default:
                    {
                        return QueryStatusResult.INVISIBLE;
                    }
            }
        }

        protected override void CommandExecute()
        {
            // Passes the node's ID with no input or output arguments.
            TargetNode.ExecCommand((uint)TargetNode.ID, ref Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet97, 245u, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
