/*
 * Builds the root object for a new enum. A dialog prefilled with the default namespace and
 * "NewEnum" asks for the full name. On OK it returns an EnumInfo with the chosen namespace, name
 * and version 1.0.0.0. Any other dialog result returns null.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Enums;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    internal class NewEnumCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddEnum;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
            {
                dlg.InitNamespace = GetInitNameSpace();
                dlg.Name_ = "NewEnum";

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //创建Enum
                    IEnumInfo enumObj = new EnumInfo();
                    enumObj.Namespace = dlg.Namespace;
                    enumObj.Name = dlg.Name_;
                    enumObj.SysVersion = "1.0.0.0";

                    return enumObj as IRootMetadataObject; 
                }
            }
            // Null signals that the dialog was cancelled and nothing should be added.
            return null;
        }
    }
}
