/*
 * Node command that duplicates a metadata object as a new file beside the original. It reads the
 * object from the design-time engine and asks for a new namespace and name. It then adds a renamed
 * deep clone to the same parent folder and opens its editor.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class CopyNewCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCopyNew;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            if (Package.CurrentEnv == StudioEnv.Design && nodeType != MetadataNodeType.Folder)
            {
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            }
            // INVISIBLE hides the command entirely outside Design mode and on folder nodes.
            return QueryStatusResult.INVISIBLE;
        }

        protected override void CommandExecute()
        {
            MetadataFileNode node = TargetNode as MetadataFileNode;
            IRootMetadataObject rootObj = StudioContext.Engine.GetObject(node.MetadataFullName);
            
            using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
            {
                // The dialog starts in the original's namespace with a suggested name; for
                // example, Order becomes Order_Copy.
                dlg.InitNamespace = rootObj.Namespace;
                dlg.Name_ = rootObj.Name + "_Copy";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A clone is made only when the dialog is accepted. Its namespace and name
                    // come from the dialog, and only the current culture's alias gets the suffix
                    // appended.
                    IRootMetadataObject cloneObj = rootObj.DeepClone();

                    cloneObj.Namespace = dlg.Namespace;
                    cloneObj.Name = dlg.Name_;
                    string aliasStr = cloneObj.Alias.GetValue(CultureInfo.CurrentCulture);
                    cloneObj.Alias.SetValue(CultureInfo.CurrentCulture, aliasStr + "拷贝");

                    // The copy is added to the project under the original's parent, and its editor
                    // is opened.
                    MetadataFileNode cloneNode = TargetNode.ProjectMgr.AddMetadataObject(cloneObj, TargetNode.Parent);
                    cloneNode.OpenEditor(true);
                }
            }
        }
    }
}
