/*
 * Node command that copies the selected metadata file's full name to the clipboard. It is enabled
 * only in the Design environment and only for nodes that are not folders. Clipboard failures are
 * reported to the user through prompts instead of being thrown.
 */
using System;
using System.Windows;

using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Project;

using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Utils;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class CopyFullNameCmd : NodeCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCopyFullName;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            if (Package.CurrentEnv == StudioEnv.Design && nodeType != MetadataNodeType.Folder)
            {
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            }
            return QueryStatusResult.NOTSUPPORTED;
        }

        protected override void CommandExecute()
        {
            MetadataFileNode node = TargetNode as MetadataFileNode;
            try
            {
                // Passing true keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(node.MetadataFullName, true);
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                UIUtils.ShowPrompt("未能将数据置于剪贴板中。剪贴板可能正在被其他进程使用。");
            }
            catch (System.Threading.ThreadStateException)
            {
                UIUtils.ShowPrompt("非单线程单元模式。");
            }
            catch (ArgumentNullException)
            {
                UIUtils.ShowPrompt("复制内容不能为空。");
            }
        }

    }
}
