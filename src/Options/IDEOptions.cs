/*
 * An options page of eight boolean switches for IDE add-on commands and refactoring, shown in a
 * property grid under one category. The constructor turns every switch on, and each property
 * simply reads or writes its backing field. Only UseRefactoring reaches the rest of the program:
 * AssignToGlobalContext copies it into StudioGlobalContext. The ComVisible and Guid attributes
 * give the class a fixed COM identity, so changing the Guid changes how it is identified.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using VALRELIO.Studio.Common.Context;


namespace VALRELIO.Studio.VSExtension.Designer.Options
{
	/// <summary>
	/// IDE增强选项页
	/// </summary>
	[ComVisible(true), CLSCompliant(false)]
	[Guid("556F874A-0428-4C37-9A78-030CD1663940")]
	public class IDEOptions : AbstractStudioOptionPage
	{
        /// <summary>
        /// Plain backing fields with no change notification; a new value is seen only by code that
        /// reads the property.
        /// </summary>
        private bool _formatWhenSave;
        private bool _showCloseAllCommand;
        private bool _showCollapseCommand;
        private bool _showLocateCommand;
        private bool _showGSQLCommand;
        private bool _showValidateWindowCommand;
        private bool _showUnitHeaderCommand;
        private bool _useRefactoring;

        /// <summary>
        /// 构造函数
        /// </summary>
        public IDEOptions()
        {
            // Every feature is on by default, so a new page has all menu items shown and
            // refactoring enabled.
            _formatWhenSave = true;
            _showCloseAllCommand = true;
            _showCollapseCommand = true;
            _showLocateCommand = true;
            _showGSQLCommand = true;
            _showValidateWindowCommand = true;
            _showUnitHeaderCommand = true;
            _useRefactoring = true;
        }

        /// <summary>
        /// 保存时格式化
        /// </summary>
        [DisplayName("保存时格式化")]
        [Category("IDE增强")]
        [Description("保存时格式化当前文本编辑器中的内容")]
        public bool FormatWhenSave
        {
            // DisplayName, Category and Description above set the label, the group and the help
            // text in the property grid.
            get
            {
                return _formatWhenSave;
            }
            set
            {
                _formatWhenSave = value;
            }
        }

        /// <summary>
        /// 显示“全部关闭”命令
        /// </summary>
        [Category("IDE增强")]
        [DisplayName("显示\"全部关闭\"菜单项")]
        [Description("在文档页签的上下文菜单中显示显示\"全部关闭\"菜单项")]
        public bool ShowCloseAllCommand
        {
            // Same pattern as FormatWhenSave: a direct read and write of the field with no checks.
            get
            {
                return _showCloseAllCommand;
            }
            set
            {
                _showCloseAllCommand = value;
            }
        }

        /// <summary>
        /// 显示“收拢到项目”命令
        /// </summary>
        [Description("在解决方案管理器的工具栏上显示\"收拢到项目\"按钮")]
        [Category("IDE增强")]
        [DisplayName("显示\"收拢到项目\"按钮")]
        public bool ShowCollapseCommand
        {
            get
            {
                return _showCollapseCommand;
            }
            set
            {
                _showCollapseCommand = value;
            }
        }

        /// <summary>
        /// 显示“定位当前文件”命令
        /// </summary>
        [Description("在解决方案管理器的工具栏上显示\"定位当前文件\"按钮")]
        [Category("IDE增强")]
        [DisplayName("显示\"定位当前文件\"按钮")]
        public bool ShowLocateCommand
        {
            get
            {
                return _showLocateCommand;
            }
            set
            {
                _showLocateCommand = value;
            }
        }

        /// <summary>
        /// 显示“新建G-SQL查询”命令
        /// </summary>
        [Description("在服务器资源管理器的数据连接的上下文菜单上显示\"新建G-SQL查询\"菜单项")]
        [DisplayName("显示\"新建G-SQL查询\"菜单项")]
        [Category("IDE增强")]
        public bool ShowGSQLCommand
        {
            // Has no effect on StudioGlobalContext; only the field changes.
            get
            {
                return _showGSQLCommand;
            }
            set
            {
                _showGSQLCommand = value;
            }
        }

        /// <summary>
        /// 显示“元数据校验错误列表”菜单
        /// </summary>
        [Category("IDE增强")]
        [DisplayName("显示\"元数据校验错误列表\"菜单项")]
        [Description("在 [视图->其他窗口] 菜单上显示\"元数据校验错误列表\"菜单项")]
        public bool ShowValidateWindowCommand
        {
            get
            {
                return _showValidateWindowCommand;
            }
            set
            {
                _showValidateWindowCommand = value;
            }
        }

        /// <summary>
        /// 显示“创建单元头”菜单
        /// </summary>
        [DisplayName("显示\"创建单元头\"菜单项")]
        [Category("IDE增强")]
        [Description("在代码编辑器右键菜单上显示\"创建单元头\"菜单项")]
        public bool ShowUnitHeaderCommand
        {
            get
            {
                return _showUnitHeaderCommand;
            }
            set
            {
                _showUnitHeaderCommand = value;
            }
        }

        /// <summary>
        /// 使用重构功能
        /// </summary>
        [Category("IDE增强")]
        [DisplayName("使用重构功能")]
        [Description("使用重构功能，比如修改元数据的名称时，同时修改引用了此元数据名称的地方")]
        public bool UseRefactoring
        {
            get
            {
                // The flag is read here by AssignToGlobalContext.
                return _useRefactoring;
            }
            set
            {
                _useRefactoring = value;
            }
        }

        #region Implements Methods From AbstractStudioOptionPage
        /// <summary>
        /// 将此选项页面对象全局分配给GTP.Studio.Common.Context.StudioGlobalContext，将此选项页面的体现反应到系统的动态修改中
        /// </summary>
        public override void AssignToGlobalContext()
        {
            // Copies just the refactoring flag, so a changed UseRefactoring takes effect globally
            // only after this call; the other seven switches are not copied.
            StudioGlobalContext.RefactoringEnabled = this.UseRefactoring;
        }
        #endregion
    }
}
