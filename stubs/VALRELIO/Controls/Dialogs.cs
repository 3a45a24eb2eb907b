// Stand-in for the maker's designer dialogs and checks (VALRELIO.Studio.Controls.Common/.Utils/.Refactoring/.Editor.*): plain WinForms dialogs whose fields are controls named as the properties.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.CodeGen.Table;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.Model.UI;
using VALRELIO.Runtime.Validation;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Common.Validation;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.Controls.Common
{
    /// <summary>
    /// 在一个或多个引擎中按名称查找、选择一个元数据
    /// </summary>
    public class MetadataSelectDialog : StudioForm
    {
        private readonly IMetadataDesigntimeEngine[] _engines;
        private readonly TextBox _search;
        private readonly ListView _list;

        public MetadataSelectDialog(IMetadataDesigntimeEngine[] engines)
        {
            _engines = engines ?? new IMetadataDesigntimeEngine[0];
            this.Text = "选择元数据";
            this.Size = new Size(560, 420);
            _search = new TextBox();
            _search.Name = "Search";
            _search.Dock = DockStyle.Top;
            _search.TextChanged += delegate { FillList(); };
            _list = new ListView();
            _list.Name = "Result";
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.MultiSelect = false;
            _list.HideSelection = false;
            _list.Columns.Add("全名", 360);
            _list.Columns.Add("类型", 140);
            _list.DoubleClick += delegate
            {
                if (CheckInput())
                {
                    this.DialogResult = DialogResult.OK;
                }
            };
            this.Controls.Add(_list);
            this.Controls.Add(_search);
            AddOkCancel(CheckInput);
        }

        public MetadataSelectDialog(IMetadataDesigntimeEngine engine, bool showMoreEngine, bool multiSelect)
            : this(engine == null ? null : new[] { engine })
        {
            _list.MultiSelect = multiSelect;
        }

        /// <summary>
        /// 只列出过滤器接受的元数据
        /// </summary>
        public IMetadataFilter Filter { get; set; }

        /// <summary>
        /// 可选的元数据类型；为空时列出全部类型
        /// </summary>
        public RootObjectType[] MetadataType { get; set; }

        /// <summary>
        /// 另外可选的类型
        /// </summary>
        public RootObjectType[] MoreEngineMetadataType { get; set; }

        /// <summary>
        /// 选中的元数据全名
        /// </summary>
        public string Result
        {
            get { return _list.SelectedItems.Count == 0 ? null : _list.SelectedItems[0].Text; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FillList();
        }

        /// <summary>
        /// 列出的类型：没有指定 MetadataType 时为全部类型，否则为 MetadataType 加上 MoreEngineMetadataType
        /// </summary>
        private IEnumerable<RootObjectType> Types()
        {
            if (MetadataType == null || MetadataType.Length == 0)
            {
                return null;
            }
            return MetadataType.Concat(MoreEngineMetadataType ?? new RootObjectType[0]).Distinct();
        }

        private void FillList()
        {
            string filter = _search.Text.Trim();
            var seen = new HashSet<string>();
            IEnumerable<RootObjectType> types = Types();
            _list.BeginUpdate();
            try
            {
                _list.Items.Clear();
                foreach (var engine in _engines)
                {
                    if (engine == null)
                    {
                        continue;
                    }
                    foreach (string fullName in engine.GetFullNames())
                    {
                        if (seen.Contains(fullName))
                        {
                            continue;
                        }
                        if (filter.Length > 0 && fullName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }
                        RootObjectType type = engine.GetMetadataType(fullName) ?? RootObjectType.Unknown;
                        if (types != null && !types.Contains(type))
                        {
                            continue;
                        }
                        if (Filter != null && !Filter.Accept(engine, fullName, type))
                        {
                            continue;
                        }
                        seen.Add(fullName);
                        var item = new ListViewItem(fullName);
                        item.Name = fullName;
                        item.SubItems.Add(type.ToString());
                        _list.Items.Add(item);
                    }
                }
            }
            finally
            {
                _list.EndUpdate();
            }
        }

        /// <summary>
        /// 选中输入的全名（宿主的 "按控件名填字段" 写入 Search 时使用）
        /// </summary>
        private bool CheckInput()
        {
            if (_list.SelectedItems.Count == 0)
            {
                ListViewItem exact = _list.Items.Cast<ListViewItem>().FirstOrDefault(i => string.Equals(i.Text, _search.Text.Trim(), StringComparison.OrdinalIgnoreCase));
                if (exact == null && _list.Items.Count == 1)
                {
                    exact = _list.Items[0];
                }
                if (exact != null)
                {
                    exact.Selected = true;
                }
            }
            if (_list.SelectedItems.Count == 0)
            {
                UIUtils.ShowPrompt("请选择一个元数据");
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 多语言文本的编辑：每种支持的语言一个文本框（以语言名命名），改动写回绑定的字段
    /// </summary>
    public class MultiLanguageEditorCtrl : StudioUserControl
    {
        private readonly TableLayoutPanel _table;
        private MultilingualField _field;
        private StudioContext _context;
        private bool _readOnly;
        private bool _multiLine;
        private bool _filling;

        public MultiLanguageEditorCtrl()
        {
            _table = new TableLayoutPanel();
            _table.Dock = DockStyle.Fill;
            _table.ColumnCount = 2;
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.Controls.Add(_table);
        }

        public MultilingualField BindingField
        {
            get { return _field; }
            set
            {
                _field = value;
                Rebuild();
            }
        }

        public StudioContext Context
        {
            get { return _context; }
            set
            {
                _context = value;
                Rebuild();
            }
        }

        public bool IsReadOnlyMode
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                foreach (Control c in _table.Controls)
                {
                    if (c is TextBox)
                    {
                        ((TextBox)c).ReadOnly = value;
                    }
                }
            }
        }

        public bool MultiLine
        {
            get { return _multiLine; }
            set
            {
                _multiLine = value;
                Rebuild();
            }
        }

        private IEnumerable<CultureInfo> Cultures()
        {
            var cultures = new List<CultureInfo>();
            CultureInfo current = _context != null ? _context.CurrentCulture : StudioGlobalContext.CurrentCulture;
            cultures.Add(current);
            IEnumerable<CultureInfo> supported = _context != null ? _context.SupportCultures : StudioGlobalContext.SupportCultures;
            foreach (var c in supported)
            {
                if (!cultures.Contains(c))
                {
                    cultures.Add(c);
                }
            }
            return cultures;
        }

        private void Rebuild()
        {
            _filling = true;
            try
            {
                _table.Controls.Clear();
                _table.RowStyles.Clear();
                _table.RowCount = 0;
                List<CultureInfo> cultures = Cultures().ToList();
                foreach (var culture in cultures)
                {
                    var box = new TextBox();
                    box.Name = culture.Name.Length == 0 ? "Invariant" : culture.Name;
                    box.Dock = DockStyle.Fill;
                    box.Multiline = _multiLine;
                    box.ReadOnly = _readOnly;
                    box.Tag = culture;
                    box.Text = _field == null ? string.Empty : (_field.GetValue(culture) ?? string.Empty);
                    box.TextChanged += OnTextChanged;
                    int row = _table.RowCount;
                    _table.RowCount = row + 1;
                    _table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    if (cultures.Count > 1)
                    {
                        var lbl = new Label();
                        lbl.AutoSize = true;
                        lbl.Text = culture.Name;
                        _table.Controls.Add(lbl, 0, row);
                    }
                    _table.Controls.Add(box, 1, row);
                }
            }
            finally
            {
                _filling = false;
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (_filling || _field == null)
            {
                return;
            }
            var box = (TextBox)sender;
            _field.SetValue((CultureInfo)box.Tag, box.Text);
        }
    }
}

namespace VALRELIO.Studio.Controls.Common.Wizard
{
    /// <summary>
    /// 向导完成前的校验：不通过时给出错误信息，向导不关闭
    /// </summary>
    public class WizardValidateEventArgs : EventArgs
    {
        public WizardValidateEventArgs()
        {
            Pass = true;
        }

        public bool Pass { get; set; }

        public string ErrorMsg { get; set; }
    }
}

namespace VALRELIO.Studio.Controls.Common.Service
{
    /// <summary>
    /// 新建元数据时，取父节点下已有子节点的名称
    /// </summary>
    public interface IStudioQueryFullNameDialogService
    {
        string[] GetValidateFileNodeNames(string parentFullName);

        string[] GetValidateFolderNodeNames(string parentFullName);
    }
}

namespace VALRELIO.Studio.Controls.Utils
{
    /// <summary>
    /// 元数据校验：名称、命名空间，以及表的列和主键
    /// </summary>
    public static class ValidateUtils
    {
        public static ValidationResults Validate(IRootMetadataObject obj)
        {
            var results = new ValidationResults();
            if (obj == null)
            {
                return results;
            }
            if (string.IsNullOrEmpty(obj.Name))
            {
                results.AddResult(new ValidationResult("名称不能为空", ValidationResultType.Error, "/Name"));
            }
            else if (!NameChecks.IsIdentifier(obj.Name))
            {
                results.AddResult(new ValidationResult(string.Format("名称 [{0}] 只能由字母、数字和下划线组成，且不能以数字开头", obj.Name), ValidationResultType.Error, "/Name"));
            }
            if (string.IsNullOrEmpty(obj.Namespace))
            {
                results.AddResult(new ValidationResult("命名空间不能为空", ValidationResultType.Error, "/Namespace"));
            }
            var table = obj as IDataTableInfo;
            if (table != null)
            {
                ValidateTable(table, results);
            }
            return results;
        }

        private static void ValidateTable(IDataTableInfo table, ValidationResults results)
        {
            if (table.Columns.Count == 0)
            {
                results.AddResult(new ValidationResult(string.Format("表 [{0}] 没有列", table.FullName), ValidationResultType.Error, "/Columns"));
            }
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < table.Columns.Count; i++)
            {
                string name = table.Columns[i].Name;
                string key = string.Format("/Columns[{0}]", i);
                if (string.IsNullOrEmpty(name))
                {
                    results.AddResult(new ValidationResult("列名不能为空", ValidationResultType.Error, key));
                }
                else if (!names.Add(name))
                {
                    results.AddResult(new ValidationResult(string.Format("列名 [{0}] 重复", name), ValidationResultType.Error, key));
                }
            }
            if (table.PrimaryKey == null || table.PrimaryKey.Columns.Count == 0)
            {
                results.AddResult(new ValidationResult(string.Format("表 [{0}] 没有主键", table.FullName), ValidationResultType.Warning, "/PrimaryKey"));
                return;
            }
            foreach (var column in table.PrimaryKey.Columns)
            {
                if (!names.Contains(column.ColumnName ?? string.Empty))
                {
                    results.AddResult(new ValidationResult(string.Format("主键列 [{0}] 不是表的列", column.ColumnName), ValidationResultType.Error, "/PrimaryKey"));
                }
            }
        }

        /// <summary>
        /// 校验一个元数据，结果替换消息容器中该元数据原有的消息，并交给打开的编辑器
        /// </summary>
        public static void Validate(MessageContainer container, IStudioModelEditor editor, IRootMetadataObject obj)
        {
            if (obj == null)
            {
                return;
            }
            ValidationResults results = Validate(obj);
            IMetadataDesigntimeEngine engine = editor != null && editor.Context != null ? editor.Context.Engine : null;
            Clear(container, engine, obj.FullName);
            foreach (var result in results)
            {
                container.Add(new ValidationMessage
                {
                    Engine = engine,
                    FullName = obj.FullName,
                    Description = result.Message,
                    Level = GetLevel(result.Type),
                    MetadataPath = result.ValidationUri == null ? null : result.ValidationUri.Key,
                    MetadataType = obj.ObjectType.ToString(),
                    ValidationResult = result
                });
            }
            if (editor != null)
            {
                editor.SetValidationResult(results.ToArray(), null);
            }
        }

        public static void Clear(MessageContainer container, IMetadataDesigntimeEngine engine, string fullName)
        {
            if (container != null)
            {
                container.Clear(fullName);
            }
        }

        public static MessageLevel GetLevel(ValidationResultType type)
        {
            switch (type)
            {
                case ValidationResultType.Error:
                    return MessageLevel.Error;
                case ValidationResultType.Warning:
                    return MessageLevel.Warning;
                default:
                    return MessageLevel.Info;
            }
        }
    }

    /// <summary>
    /// 选择要生成建库脚本的表及生成方式
    /// </summary>
    public class GenerateGSqlDialog : StudioForm
    {
        private readonly CheckBoxList _tables;
        private readonly CheckBox _drop;
        private readonly CheckBox _create;
        private readonly CheckBox _alter;
        private readonly CheckBox _relation;
        private readonly CheckBox _database;

        public GenerateGSqlDialog()
        {
            this.Text = "生成建库脚本";
            this.Size = new Size(480, 460);
            _tables = new CheckBoxList("Tables");
            var options = new FlowLayoutPanel();
            options.Dock = DockStyle.Bottom;
            options.Height = 56;
            _database = AddOption(options, "DataBase", "整个数据库", false);
            _drop = AddOption(options, "Drop", "删除表", false);
            _create = AddOption(options, "Create", "建表", true);
            _alter = AddOption(options, "Alter", "修改表", false);
            _relation = AddOption(options, "AddRelation", "外键关系", false);
            this.Controls.Add(_tables);
            this.Controls.Add(options);
            AddOkCancel(CheckInput);
        }

        private static CheckBox AddOption(FlowLayoutPanel panel, string name, string text, bool isChecked)
        {
            var box = new CheckBox();
            box.Name = name;
            box.Text = text;
            box.AutoSize = true;
            box.Checked = isChecked;
            panel.Controls.Add(box);
            return box;
        }

        public void InitTables(TableItem[] tables)
        {
            _tables.Controls.Clear();
            foreach (var t in tables)
            {
                _tables.Add(t.FullName, t.FullName, 0, t.Checked, t);
            }
        }

        public string[] SelectedTables
        {
            get { return _tables.CheckedItems.Select(b => b.Name).ToArray(); }
        }

        public GenerateGSqlFlag Flag
        {
            get
            {
                GenerateGSqlFlag flag = GenerateGSqlFlag.None;
                if (_database.Checked)
                {
                    flag |= GenerateGSqlFlag.DataBase;
                }
                if (_drop.Checked)
                {
                    flag |= GenerateGSqlFlag.Drop;
                }
                if (_create.Checked)
                {
                    flag |= GenerateGSqlFlag.Create;
                }
                if (_alter.Checked)
                {
                    flag |= GenerateGSqlFlag.Alter;
                }
                if (_relation.Checked)
                {
                    flag |= GenerateGSqlFlag.AddRelation;
                }
                return flag;
            }
        }

        private bool CheckInput()
        {
            if (!_tables.CheckedItems.Any())
            {
                UIUtils.ShowPrompt("请至少选择一张表");
                return false;
            }
            if (!_drop.Checked && !_create.Checked && !_alter.Checked && !_relation.Checked)
            {
                UIUtils.ShowPrompt("请至少选择一种生成方式");
                return false;
            }
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Refactoring
{
    /// <summary>
    /// 选择元数据移动到的目标（工程、目录或虚拟目录）
    /// </summary>
    public class MoveMetadataDialog : StudioForm
    {
        private readonly MoveMetadataContext _context;
        private readonly ListBox _dest;
        private readonly List<IProjectItem> _items = new List<IProjectItem>();

        public MoveMetadataDialog(MoveMetadataContext context)
        {
            _context = context;
            this.Text = "移动元数据";
            this.Size = new Size(420, 460);
            var label = new Label();
            label.Dock = DockStyle.Top;
            label.AutoSize = false;
            label.Height = 40;
            label.Text = "移动: " + string.Join(", ", (context.MetadataObjects ?? new IRootMetadataObject[0]).Where(o => o != null).Select(o => o.FullName).ToArray());
            _dest = new ListBox();
            _dest.Name = "DestItem";
            _dest.Dock = DockStyle.Fill;
            this.Controls.Add(_dest);
            this.Controls.Add(label);
            AddOkCancel(CheckInput);
            foreach (var item in context.RootItem ?? new IProjectItem[0])
            {
                AddItem(item);
            }
        }

        /// <summary>
        /// 工程及其下的目录、虚拟目录，按树的先序列出，以全名显示
        /// </summary>
        private void AddItem(IProjectItem item)
        {
            _items.Add(item);
            _dest.Items.Add(item.FullName ?? item.DisplayName);
            foreach (var child in item.GetChildren(ProjectItemType.MetadataFolder | ProjectItemType.VirtualFolder))
            {
                AddItem(child);
            }
        }

        private bool CheckInput()
        {
            if (_dest.SelectedIndex < 0)
            {
                UIUtils.ShowPrompt("请选择移动到的位置");
                return false;
            }
            _context.DestItem = _items[_dest.SelectedIndex];
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Page
{
    /// <summary>
    /// 新建页面：命名空间、名称，可选父页面
    /// </summary>
    public class NewPageDialog : StudioForm
    {
        private readonly StudioContext _context;
        private readonly TextBox _namespace;
        private readonly TextBox _name;
        private readonly ComboBox _parent;
        private PageInfo _page;

        public NewPageDialog(StudioContext context, string initNamespace)
        {
            _context = context;
            this.Text = "新建页面";
            this.Size = new Size(440, 190);
            var table = AddFieldTable();
            _namespace = AddTextField(table, "Namespace", "命名空间:");
            _namespace.Text = initNamespace;
            _name = AddTextField(table, "Name_", "名称:");
            _name.Text = "NewPage";
            _parent = new ComboBox();
            _parent.Name = "ParentPageName";
            _parent.Dock = DockStyle.Fill;
            _parent.Items.Add(string.Empty);
            if (context != null && context.Engine != null)
            {
                foreach (string page in context.Engine.GetFullNames(RootObjectType.Page))
                {
                    _parent.Items.Add(page);
                }
            }
            AddField(table, "父页面:", _parent);
            AddOkCancel(CheckInput);
        }

        public IPageInfo PageInfo
        {
            get { return _page; }
        }

        private bool CheckInput()
        {
            string ns = _namespace.Text.Trim();
            string name = _name.Text.Trim();
            string error = NameChecks.CheckFullName(ns, name);
            string fullName = ns + "." + name;
            if (error == null && _context != null && _context.Engine != null && _context.Engine.HasObject(fullName))
            {
                error = string.Format("页面 [{0}] 已经存在", fullName);
            }
            string parent = _parent.Text.Trim();
            if (error == null && parent.Length > 0 && _context != null && _context.Engine != null && !_context.Engine.HasObject(parent))
            {
                error = string.Format("父页面 [{0}] 不存在", parent);
            }
            if (error != null)
            {
                UIUtils.ShowError(error);
                return false;
            }
            _page = new PageInfo();
            _page.Namespace = ns;
            _page.Name = name;
            _page.SysVersion = "1.0.0.0";
            _page.ParentPageName = parent.Length == 0 ? null : parent;
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Page.UpdateTools
{
    /// <summary>
    /// 批量更新页面元数据：选中的页面按当前模型重新保存
    /// </summary>
    public class UpdatePageMetadatasDialog : StudioForm
    {
        private readonly IMetadataDesigntimeEngine _engine;
        private readonly CheckBoxList _pages;

        public UpdatePageMetadatasDialog(IMetadataDesigntimeEngine engine)
        {
            _engine = engine;
            this.Text = "更新页面元数据";
            this.Size = new Size(460, 420);
            _pages = new CheckBoxList("Pages");
            if (engine != null)
            {
                foreach (string page in engine.GetFullNames(RootObjectType.Page))
                {
                    if (!engine.IsFromRefEngineOrRefAssembly(page))
                    {
                        _pages.Add(page, page, 0, true, null);
                    }
                }
            }
            this.Controls.Add(_pages);
            AddOkCancel(UpdatePages);
        }

        private bool UpdatePages()
        {
            if (!_pages.CheckedItems.Any())
            {
                UIUtils.ShowPrompt("请至少选择一个页面");
                return false;
            }
            int count = 0;
            foreach (CheckBox item in _pages.CheckedItems)
            {
                IRootMetadataObject page = _engine.TryGetObject(item.Name);
                if (page != null)
                {
                    _engine.SaveObject(page);
                    count++;
                }
            }
            UIUtils.ShowPrompt(string.Format("已更新 {0} 个页面", count));
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.Query
{
    /// <summary>
    /// 新建查询：命名空间和名称写回给定的查询对象
    /// </summary>
    public class NewQueryEntityDialog : StudioForm
    {
        private readonly StudioContext _context;
        private readonly TextBox _namespace;
        private readonly TextBox _name;
        private IQueryEntityInfo _query;

        public NewQueryEntityDialog(StudioContext context)
        {
            _context = context;
            this.Text = "新建查询";
            this.Size = new Size(420, 160);
            var table = AddFieldTable();
            _namespace = AddTextField(table, "Namespace", "命名空间:");
            _name = AddTextField(table, "Name_", "名称:");
            AddOkCancel(CheckInput);
        }

        public IQueryEntityInfo QueryEntity
        {
            get { return _query; }
            set
            {
                _query = value;
                _namespace.Text = value == null ? string.Empty : value.Namespace;
                _name.Text = value == null ? string.Empty : value.Name;
            }
        }

        private bool CheckInput()
        {
            string ns = _namespace.Text.Trim();
            string name = _name.Text.Trim();
            string error = NameChecks.CheckFullName(ns, name);
            string fullName = ns + "." + name;
            if (error == null && _context != null && _context.Engine != null && _context.Engine.HasObject(fullName))
            {
                error = string.Format("元数据 [{0}] 已经存在", fullName);
            }
            if (error != null)
            {
                UIUtils.ShowError(error);
                return false;
            }
            if (_query != null)
            {
                _query.Namespace = ns;
                _query.Name = name;
            }
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Common
{
    using VALRELIO.Runtime.Metadata.Model;

    /// <summary>
    /// 新建业务数据类型模板：命名空间和名称
    /// </summary>
    public class NewBizDataTypeDialog : StudioForm
    {
        private readonly StudioContext _context;
        private readonly TextBox _namespace;
        private readonly TextBox _name;

        public NewBizDataTypeDialog(StudioContext context)
        {
            _context = context;
            this.Text = "新建业务数据类型";
            this.Size = new Size(420, 160);
            var table = AddFieldTable();
            _namespace = AddTextField(table, "InitNamespace", "命名空间:");
            _name = AddTextField(table, "MetaDataName", "名称:");
            AddOkCancel(CheckInput);
        }

        public string InitNamespace
        {
            get { return _namespace.Text.Trim(); }
            set { _namespace.Text = value; }
        }

        public string MetaDataName
        {
            get { return _name.Text.Trim(); }
            set { _name.Text = value; }
        }

        /// <summary>
        /// 按输入建出业务数据类型模板
        /// </summary>
        public IRootMetadataObject Create()
        {
            var info = new BizDataTypeInfo();
            info.Namespace = InitNamespace;
            info.Name = MetaDataName;
            info.SysVersion = "1.0.0.0";
            return info;
        }

        private bool CheckInput()
        {
            string error = NameChecks.CheckFullName(InitNamespace, MetaDataName);
            string fullName = InitNamespace + "." + MetaDataName;
            if (error == null && _context != null && _context.Engine != null && _context.Engine.HasObject(fullName))
            {
                error = string.Format("元数据 [{0}] 已经存在", fullName);
            }
            if (error != null)
            {
                UIUtils.ShowError(error);
                return false;
            }
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.Editor.BI
{
    using VALRELIO.Runtime.Metadata.Model.BI;

    /// <summary>
    /// 新建 BI 维度：命名空间和名称
    /// </summary>
    public class CreateDimDialog : StudioForm
    {
        private readonly StudioContext _context;
        private readonly TextBox _namespace;
        private readonly TextBox _name;
        private BIDimensionInfo _dim;

        public CreateDimDialog(StudioContext context)
        {
            _context = context;
            this.Text = "新建维度";
            this.Size = new Size(420, 160);
            var table = AddFieldTable();
            _namespace = AddTextField(table, "Namespace", "命名空间:");
            _name = AddTextField(table, "Name_", "名称:");
            AddOkCancel(CheckInput);
        }

        public string InitNamespace
        {
            get { return _namespace.Text; }
            set { _namespace.Text = value; }
        }

        public string Name_
        {
            get { return _name.Text.Trim(); }
            set { _name.Text = value; }
        }

        public BIDimensionInfo DimInfo
        {
            get { return _dim; }
        }

        private bool CheckInput()
        {
            string ns = _namespace.Text.Trim();
            string error = NameChecks.CheckFullName(ns, Name_);
            string fullName = ns + "." + Name_;
            if (error == null && _context != null && _context.Engine != null && _context.Engine.HasObject(fullName))
            {
                error = string.Format("元数据 [{0}] 已经存在", fullName);
            }
            if (error != null)
            {
                UIUtils.ShowError(error);
                return false;
            }
            _dim = new BIDimensionInfo();
            _dim.Namespace = ns;
            _dim.Name = Name_;
            _dim.SysVersion = "1.0.0.0";
            return true;
        }
    }
}
