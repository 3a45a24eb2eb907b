/*
 * Option page with debug settings for the platform site: a debug-mode switch plus the ID, code and
 * name of the debug user, all shown in the options grid under one category.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System;
using System.Xml.Serialization;
using System.ComponentModel;


namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    [Guid("C214C53F-6540-4FDD-B156-FA697A0757AE")]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public class TDebugOptions : AbstractStudioOptionPage
    {
        /// <summary>
        /// There is no AssignToGlobalContext override, so saving only persists these values through
        /// the base page.
        /// </summary>
        private bool _appDebugMode;
        private string _appDebugUserID;
        private string _appDebugUserCode;
        private string _appDebugUserName;

        /// <summary>
        /// The defaults turn debug mode on and preset a debug user, whose ID, code and name must
        /// exist in the database as the property descriptions require.
        /// </summary>
        public TDebugOptions()
        {
            _appDebugMode = true;
            _appDebugUserID = "0";
            _appDebugUserCode = "admin";
            _appDebugUserName = "管理员"; 
        }

        [Category("T平台调试")]
        [DisplayName("平台站点启用调试模式")]
        [Description("Debug模式有以下特点：\n  1. 不需要登陆，默认获得调试用户的身份\n  2. 不进行权限校验")]
        public bool AppDebugMode
        {
            get { return _appDebugMode; }
            set { _appDebugMode = value; }
        }

        [Category("T平台调试")]
        [DisplayName("调试用户ID")]
        [Description("调试用户的ID，必须在数据库中存在")]
        public string AppDebugUserID
        {
            get { return _appDebugUserID; }
            set { _appDebugUserID = value; }
        }

        [Category("T平台调试")]
        [DisplayName("调试用户编码")]
        [Description("调试用户的编码，必须在数据库中存在")]
        public string AppDebugUserCode
        {
            get { return _appDebugUserCode; }
            set { _appDebugUserCode = value; }
        }

        [Category("T平台调试")]
        [DisplayName("调试用户名称")]
        [Description("调试用户的名称，必须在数据库中存在")]
        public string AppDebugUserName
        {
            get { return _appDebugUserName; }
            set { _appDebugUserName = value; }
        }
    }
}
