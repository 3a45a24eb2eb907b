using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    /// <summary>
    /// 元数据校验选项页：何时自动校验元数据
    /// </summary>
    [Guid("87FB969C-648B-40EA-84F8-48578108A817")]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public class ValidationOptions : AbstractStudioOptionPage
    {
        private bool _validateOnSave;
        private bool _validateOnCompile;
        private bool _validateOnGenerateCode;

        /// <summary>
        /// Every automatic validation is on until the user turns it off.
        /// </summary>
        public ValidationOptions()
        {
            _validateOnSave = true;
            _validateOnCompile = true;
            _validateOnGenerateCode = true;
        }

        [Category("元数据校验")]
        [DisplayName("保存时校验")]
        [Description("保存元数据时校验元数据")]
        public bool ValidateOnSave
        {
            get { return _validateOnSave; }
            set { _validateOnSave = value; }
        }

        [Category("元数据校验")]
        [DisplayName("编译时校验")]
        [Description("编译元数据工程前校验工程内的元数据，有错误时不编译")]
        public bool ValidateOnCompile
        {
            get { return _validateOnCompile; }
            set { _validateOnCompile = value; }
        }

        [Category("元数据校验")]
        [DisplayName("生成代码时校验")]
        [Description("生成代码前校验元数据，有错误时不生成代码")]
        public bool ValidateOnGenerateCode
        {
            get { return _validateOnGenerateCode; }
            set { _validateOnGenerateCode = value; }
        }
    }
}
