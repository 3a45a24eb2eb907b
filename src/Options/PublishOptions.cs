/*
 * Option page holding the publish switches. Four of them are shown in the options grid under one
 * category; the rest are hidden from the grid and are set through code. The PublishContext
 * property converts between these fields and a PublishContext object in both directions, and adds
 * two flags read from the general options.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    [Guid("A6A8D150-6CD7-4C2C-9550-42D66A4FEA79")]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public class PublishOptions : AbstractStudioOptionPage
    {
        /// <summary>
        /// Each field backs one property and is copied one-to-one in both directions by
        /// PublishContext.
        /// </summary>
        private bool _generateCode;
        private bool _publishAuth;
        private bool _publishPortalMenu;
        private bool _createTable;
        private bool _hideWizard;
        private bool _isIStudioEnv;
        private bool _showCreateTableWarning;
        private bool _hideOutputWinPane;
        private bool _deployCurrProjDllOnly;
        private bool _deployToUserDir;

        /// <summary>
        /// 值为true时，在不发布完成后不显示对话框
        /// 此属性可能被外部代码设置为true
        /// </summary>        
        private bool _hideCompletedDialog;


        /// <summary>
        /// Publishing authorization items is on by default; every other switch starts off.
        /// </summary>
        public PublishOptions()            
        {
            _publishAuth = true;
        }

        [Category("发布")]
        [DisplayName("生成代码")]
        [Description("发布前生成代码，生成代码失败将终止发布")]
        public bool GenerateCode
        {
            get { return _generateCode; }
            set { _generateCode = value; }
        }


        [Category("发布")]
        [DisplayName("发布权限项")]
        [Description("将业务表单中的权限项发布到App权限系统中")]
        public bool PublishAuth
        {
            get { return _publishAuth; }
            set { _publishAuth = value; }
        }

        [Category("发布")]
        [DisplayName("发布到门户菜单")]
        [Description("业务表单中的页面将直接发布到App门户的默认菜单中")]
        public bool PublishPortalMenu
        {
            get { return _publishPortalMenu; }
            set { _publishPortalMenu = value; }
        }

        [Category("发布")]
        [DisplayName("重建数据库表")]
        [Description("重建数据库表将重新创建新表，此操作将导致原数据库表中的数据丢失")]
        public bool CreateTable
        {
            get { return _createTable; }
            set { _createTable = value; }
        }

        /// <summary>
        /// Browsable(false) keeps this switch and the hidden ones after it out of the options grid,
        /// and the Hidden serialization setting marks them as not designer-serialized, so their
        /// values arrive from code such as the PublishContext setter.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HideWizard
        {            
            get { return _hideWizard; }
            set { _hideWizard = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsIStudioEnv
        {
            get { return _isIStudioEnv; }
            set { _isIStudioEnv = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCreateTableWarning
        {
            get { return _showCreateTableWarning; }
            set { _showCreateTableWarning = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HideOutputWinPane
        {
            get { return _hideOutputWinPane; }
            set { _hideOutputWinPane = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DeployCurrProjDllOnly
        {
            get { return _deployCurrProjDllOnly; }
            set { _deployCurrProjDllOnly = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DeployToUserDir
        {
            get { return _deployToUserDir; }
            set { _deployToUserDir = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HideCompletedDialog
        {
            get { return _hideCompletedDialog; }
            set { _hideCompletedDialog = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VALRELIO.Studio.Extensibility.PublishContext PublishContext
        {
            get
            {
                // A new object is built on every read, so edits to the returned context do not
                // reach this page unless the context is assigned back through the setter.
                PublishContext context = new PublishContext
                {
                    GenerateCode = _generateCode,
                    PublishAuth = _publishAuth,
                    PublishPortalMenu = _publishPortalMenu,
                    CreateTable = _createTable,
                    IsIStudioEnv = _isIStudioEnv,
                    HideWizard = _hideWizard,
                    ShowCreateTableWarning = _showCreateTableWarning,
                    HideOutputWinPane = _hideOutputWinPane,
                    DeployCurrProjOnly = _deployCurrProjDllOnly,                 
                    DeployToUserDir = _deployToUserDir,
                    HideCompletedDialog = _hideCompletedDialog,                    
                };
                               
                // These two flags are looked up in the general options' advance commands on each
                // read instead of being stored on this page, which is why the setter does not copy
                // them back.
                context.IgnoreValidateFailed = DesignerPackage.Instance.GeneralOptions.HasAdvanceCommand("ValidateSuck");
                context.IgnoreGenerateCodeFailed = DesignerPackage.Instance.GeneralOptions.HasAdvanceCommand("GenerateCodeSuck");

                return context;
            }
            // Copies the eleven stored switches back from the context; value must not be null,
            // since every member access on it would throw.
            set 
            {
                _generateCode = value.GenerateCode;
                _publishAuth = value.PublishAuth;
                _publishPortalMenu = value.PublishPortalMenu;
                _createTable = value.CreateTable;
                _isIStudioEnv = value.IsIStudioEnv;
                _hideWizard = value.HideWizard;
                _showCreateTableWarning = value.ShowCreateTableWarning;
                _hideOutputWinPane = value.HideOutputWinPane;
                // The page's DeployCurrProjDllOnly pairs with the context's DeployCurrProjOnly.
                _deployCurrProjDllOnly = value.DeployCurrProjOnly;
                _deployToUserDir = value.DeployToUserDir;
                _hideCompletedDialog = value.HideCompletedDialog;
            }
        }

        /// <summary>
        /// Empty, so saving this page persists its settings but assigns nothing to a global
        /// context.
        /// </summary>
        public override void AssignToGlobalContext()
        {
        }
    }
}
