using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    /// <summary>
    /// 应用（平台站点）选项页：App 的安装目录和访问地址
    /// </summary>
    [Guid("4EB3D87B-92F7-4448-B614-2588C3477C29")]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public class AppOptions : AbstractStudioOptionPage
    {
        private string _appInstallPath;
        private string _address;
        private string _port;

        /// <summary>
        /// The port defaults to 80; the install path and address start empty and must be set by
        /// the user.
        /// </summary>
        public AppOptions()
        {
            _port = "80";
        }

        [Category("平台站点")]
        [DisplayName("安装目录")]
        [Description("App 的安装目录，必须是本机的绝对路径")]
        public string AppInstallPath
        {
            get { return _appInstallPath; }
            set { _appInstallPath = value; }
        }

        [Category("平台站点")]
        [DisplayName("地址")]
        [Description("App 站点的地址（主机名或IP）")]
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        [Category("平台站点")]
        [DisplayName("端口")]
        [Description("App 站点的端口")]
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// The install path and the address with its port go to StudioGlobalContext.
        /// </summary>
        public override void AssignToGlobalContext()
        {
            StudioGlobalContext.AppInstallPath = this.AppInstallPath;
            StudioGlobalContext.AppUrl = new StudioAppUrl
            {
                Adress = this.Address,
                Port = this.Port
            };
        }
    }
}
