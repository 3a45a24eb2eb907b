// Stand-in for the maker's business-form dialogs (VALRELIO.Studio.Controls.Editor.BizForm[.NewWizard]): the new-form wizard and the run configuration dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.UI;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Extensibility.Service;

namespace VALRELIO.Studio.Controls.Editor.BizForm.NewWizard
{
    /// <summary>
    /// 解决方案范围内的重名检查
    /// </summary>
    public interface IStudioBizNewWizardService
    {
        bool IsExistSameNameInSln(string name, RootObjectType objectType);
    }

    /// <summary>
    /// 新建业务表单向导的输入与结果
    /// </summary>
    public class NewBizFormContext
    {
        private readonly List<IRootMetadataObject> _metadatasToAdd = new List<IRootMetadataObject>();

        public NewBizFormContext(StudioContext studioContext)
        {
            StudioContext = studioContext;
        }

        public StudioContext StudioContext { get; private set; }

        public BizFormInfo BizForm { get; set; }

        public string InitNamespace { get; set; }

        public BizFormCreateType CreateType { get; set; }

        /// <summary>
        /// 随表单一起加入工程的其他元数据
        /// </summary>
        public List<IRootMetadataObject> MetadatasToAdd
        {
            get { return _metadatasToAdd; }
        }
    }

    /// <summary>
    /// 新建业务表单（模板、明细模板）：命名空间、名称、显示名称写回上下文中的表单
    /// </summary>
    public class NewBizFormWizard : StudioForm
    {
        private readonly NewBizFormContext _context;
        private readonly TextBox _namespace;
        private readonly TextBox _name;
        private readonly TextBox _alias;

        public NewBizFormWizard(NewBizFormContext context)
        {
            _context = context;
            this.Text = "新建业务表单";
            this.Size = new Size(440, 190);
            var table = AddFieldTable();
            _namespace = AddTextField(table, "Namespace", "命名空间:");
            _name = AddTextField(table, "Name_", "名称:");
            _alias = AddTextField(table, "Alias", "显示名称:");
            _namespace.Text = context.InitNamespace ?? (context.BizForm == null ? null : context.BizForm.Namespace);
            if (context.BizForm != null)
            {
                _name.Text = context.BizForm.Name;
                _alias.Text = context.BizForm.Alias == null ? null : context.BizForm.Alias.GetValue(Culture);
            }
            AddOkCancel(CheckInput);
        }

        private System.Globalization.CultureInfo Culture
        {
            get { return _context.StudioContext != null ? _context.StudioContext.CurrentCulture : StudioGlobalContext.CurrentCulture; }
        }

        private bool CheckInput()
        {
            string ns = _namespace.Text.Trim();
            string name = _name.Text.Trim();
            string error = NameChecks.CheckFullName(ns, name);
            string fullName = ns + "." + name;
            var engine = _context.StudioContext == null ? null : _context.StudioContext.Engine;
            if (error == null && engine != null && engine.HasObject(fullName))
            {
                error = string.Format("元数据 [{0}] 已经存在", fullName);
            }
            RootObjectType type = _context.BizForm == null ? RootObjectType.BizForm : _context.BizForm.ObjectType;
            if (error == null)
            {
                foreach (var service in StudioServiceManager.GetServices<IStudioBizNewWizardService>())
                {
                    if (service.IsExistSameNameInSln(name, type))
                    {
                        error = string.Format("解决方案中已有名为 [{0}] 的业务表单", name);
                        break;
                    }
                }
            }
            if (error != null)
            {
                UIUtils.ShowError(error);
                return false;
            }
            if (_context.BizForm != null)
            {
                _context.BizForm.Namespace = ns;
                _context.BizForm.Name = name;
                if (_alias.Text.Trim().Length > 0 && _context.BizForm.Alias != null)
                {
                    _context.BizForm.Alias.SetValue(Culture, _alias.Text.Trim());
                }
            }
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.BizForm
{
    /// <summary>
    /// 运行业务表单前的设置：运行的页面、数据源、是否建库、生成代码、调试运行
    /// </summary>
    public class RunBizFormConfigDialog : StudioForm
    {
        private readonly ComboBox _page;
        private readonly ComboBox _dataSource;
        private readonly CheckBox _createDb;
        private readonly CheckBox _generateCode;
        private readonly CheckBox _debug;
        private List<IPageInfo> _pages = new List<IPageInfo>();
        private List<StudioDataSource> _dataSources = new List<StudioDataSource>();

        public RunBizFormConfigDialog()
        {
            this.Text = "运行业务表单";
            this.Size = new Size(460, 250);
            var table = AddFieldTable();
            _page = new ComboBox();
            _page.Name = "SelectedPageFullName";
            _page.Dock = DockStyle.Fill;
            AddField(table, "运行页面:", _page);
            _dataSource = new ComboBox();
            _dataSource.Name = "SelectedDataSource";
            _dataSource.Dock = DockStyle.Fill;
            _dataSource.DropDownStyle = ComboBoxStyle.DropDownList;
            AddField(table, "数据源:", _dataSource);
            _createDb = new CheckBox();
            _createDb.Name = "IsCreateNewDatabase";
            _createDb.Text = "创建数据库表";
            _createDb.AutoSize = true;
            AddField(table, string.Empty, _createDb);
            _generateCode = new CheckBox();
            _generateCode.Name = "IsGenerateCode";
            _generateCode.Text = "生成代码";
            _generateCode.AutoSize = true;
            AddField(table, string.Empty, _generateCode);
            _debug = new CheckBox();
            _debug.Name = "IsRunDebug";
            _debug.Text = "调试运行";
            _debug.AutoSize = true;
            AddField(table, string.Empty, _debug);
            AddOkCancel(CheckInput);
        }

        public StudioContext StudioContext { get; set; }

        public List<StudioDataSource> StudioDataSources
        {
            get { return _dataSources; }
            set
            {
                _dataSources = value ?? new List<StudioDataSource>();
                _dataSource.Items.Clear();
                foreach (var ds in _dataSources)
                {
                    _dataSource.Items.Add(ds.Name);
                }
                int index = _dataSources.FindIndex(d => d.IsDefault);
                _dataSource.SelectedIndex = index >= 0 ? index : (_dataSources.Count > 0 ? 0 : -1);
            }
        }

        public List<IPageInfo> Pages
        {
            get { return _pages; }
            set
            {
                _pages = value ?? new List<IPageInfo>();
                _page.Items.Clear();
                foreach (var p in _pages)
                {
                    _page.Items.Add(p.FullName);
                }
                if (_page.SelectedIndex < 0 && _page.Items.Count > 0)
                {
                    _page.SelectedIndex = 0;
                }
            }
        }

        public IPageInfo DefaultPage
        {
            get { return _pages.FirstOrDefault(p => p.FullName == _page.Text); }
            set
            {
                if (value != null)
                {
                    if (!_page.Items.Contains(value.FullName))
                    {
                        _page.Items.Add(value.FullName);
                    }
                    _page.Text = value.FullName;
                }
            }
        }

        public bool IsGenerateCode
        {
            get { return _generateCode.Checked; }
            set { _generateCode.Checked = value; }
        }

        public bool IsCreateNewDatabase
        {
            get { return _createDb.Checked; }
        }

        public bool IsRunDebug
        {
            get { return _debug.Checked; }
        }

        public StudioDataSource SelectedDataSource
        {
            get { return _dataSources.FirstOrDefault(d => d.Name == _dataSource.Text); }
        }

        public string SelectedPageFullName
        {
            get { return _page.Text.Trim(); }
        }

        private bool CheckInput()
        {
            if (SelectedPageFullName.Length == 0)
            {
                UIUtils.ShowPrompt("请选择要运行的页面");
                return false;
            }
            if (IsCreateNewDatabase && SelectedDataSource == null)
            {
                UIUtils.ShowPrompt("创建数据库表需要选择数据源");
                return false;
            }
            return true;
        }
    }
}
