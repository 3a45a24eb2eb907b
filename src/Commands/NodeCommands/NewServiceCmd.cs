/*
 * Builds the root object for a new service. A dialog prefilled with the default namespace and
 * "NewService" asks for the full name. On OK it returns a ServiceInfo with that namespace and name
 * and version 1.0.0.0. Cancelling returns null.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Service;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    internal class NewServiceCmd : NewMetadataCmd
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddService;
        }

        protected override IRootMetadataObject GetAddedObject()
        {
            using (QueryFullNameDialog dlg = new QueryFullNameDialog(StudioContext.Engine))
            {
                dlg.InitNamespace = GetInitNameSpace();
                dlg.Name_ = "NewService";

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //创建服务
                    IServiceInfo service = new ServiceInfo();
                    service.Namespace = dlg.Namespace;
                    service.Name = dlg.Name_;
                    service.SysVersion = "1.0.0.0";

                    return service as IRootMetadataObject; 
                }
            }
            // Null when the dialog ends with anything but OK.
            return null;
        }
    }
}
