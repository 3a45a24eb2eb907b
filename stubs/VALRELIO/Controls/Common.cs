// Stand-in for the maker's common UI controls (VALRELIO.Studio.Controls.Common): form/control bases, the model editor base, progress and name dialogs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Listener;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Validation;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.Metadata.References;

namespace VALRELIO.Studio.Controls.Common
{
    /// <summary>
    /// 设计器中所有对话框的基类
    /// </summary>
    public class StudioForm : Form
    {
        public StudioForm()
        {
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// 加一对名为 "OK"/"Cancel" 的按钮；OK 先经 check 校验，校验不过则对话框不关闭
        /// </summary>
        protected void AddOkCancel(Func<bool> check)
        {
            var panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Bottom;
            panel.FlowDirection = FlowDirection.RightToLeft;
            panel.Height = 36;
            var cancel = new Button();
            cancel.Name = "Cancel";
            cancel.Text = "取消";
            cancel.DialogResult = DialogResult.Cancel;
            var ok = new Button();
            ok.Name = "OK";
            ok.Text = "确定";
            ok.Click += delegate
            {
                if (check == null || check())
                {
                    this.DialogResult = DialogResult.OK;
                }
            };
            panel.Controls.Add(cancel);
            panel.Controls.Add(ok);
            this.Controls.Add(panel);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        /// <summary>
        /// 加一行 "标签 + 文本框"，文本框以 name 命名
        /// </summary>
        protected TextBox AddTextField(TableLayoutPanel table, string name, string label)
        {
            var box = new TextBox();
            box.Name = name;
            box.Dock = DockStyle.Fill;
            AddField(table, label, box);
            return box;
        }

        protected void AddField(TableLayoutPanel table, string label, Control control)
        {
            var lbl = new Label();
            lbl.Text = label;
            lbl.AutoSize = true;
            lbl.Anchor = AnchorStyles.Left;
            int row = table.RowCount;
            table.RowCount = row + 1;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.Controls.Add(lbl, 0, row);
            table.Controls.Add(control, 1, row);
        }

        protected TableLayoutPanel AddFieldTable()
        {
            var table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            table.RowCount = 0;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            table.Padding = new Padding(8);
            this.Controls.Add(table);
            table.BringToFront();
            return table;
        }
    }

    /// <summary>
    /// 设计器中所有用户控件的基类
    /// </summary>
    public class StudioUserControl : UserControl
    {
    }

    /// <summary>
    /// 元数据模型编辑器
    /// </summary>
    public interface IStudioModelEditor
    {
        StudioContext Context { get; set; }

        void ModelToEditor(IRootMetadataObject model);

        void EditorToModel();

        void SetValidationResult(ValidationResult[] results, ValidationResult current);
    }

    /// <summary>
    /// 模型编辑器的基类：一个属性表格直接编辑模型对象，下方列出校验结果
    /// </summary>
    public class StudioModelEditorBaseCtrl : StudioUserControl, IStudioModelEditor
    {
        private readonly PropertyGrid _grid;
        private readonly ListBox _messages;
        private IRootMetadataObject _model;
        private string _modelFullName;
        private bool _readOnly;

        public StudioModelEditorBaseCtrl()
        {
            _grid = new PropertyGrid();
            _grid.Name = "PropertyGrid";
            _grid.Dock = DockStyle.Fill;
            _grid.ToolbarVisible = false;
            _messages = new ListBox();
            _messages.Name = "ValidationResults";
            _messages.Dock = DockStyle.Bottom;
            _messages.Height = 60;
            _messages.Visible = false;
            this.Controls.Add(_grid);
            this.Controls.Add(_messages);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public StudioContext Context { get; set; }

        [Browsable(false)]
        public bool IsReadOnlyMode
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        /// <summary>
        /// 表格直接编辑模型，模型的属性改动由模型自己发出修改通知；只读时表格展示模型的只读视图
        /// </summary>
        public void ModelToEditor(IRootMetadataObject model)
        {
            if (_model is IValueChangeNotifier)
            {
                (_model as IValueChangeNotifier).MetadataPropertyChanged -= OnModelPropertyChanged;
            }
            _model = model;
            _modelFullName = model == null ? null : model.FullName;
            if (_model is IValueChangeNotifier)
            {
                (_model as IValueChangeNotifier).MetadataPropertyChanged += OnModelPropertyChanged;
            }
            ShowModel();
        }

        /// <summary>
        /// 模型改名（名称或命名空间）后，经引擎的引用管理找出引用旧全名的对象，确认后改为新全名，
        /// 并把它们作为受影响的对象登记在上下文中，随此编辑器一起保存（或在不保存关闭时重新加载）
        /// </summary>
        private void OnModelPropertyChanged(object sender, PropertyChangedArgs args)
        {
            string oldFullName = _modelFullName;
            _modelFullName = _model.FullName;
            if (_readOnly || !StudioGlobalContext.RefactoringEnabled || oldFullName == _modelFullName)
            {
                return;
            }
            var command = new DefaultRefactorCommand(Context.Engine.RefManager,
                new MetadataDescription(oldFullName, _model.ObjectType, "/FullName", oldFullName, _modelFullName));
            if (!command.HasChanges || !RefactorExuteHandler.Handler(command.ChangePreview, oldFullName, _modelFullName))
            {
                return;
            }
            foreach (IRootMetadataObject referrer in command.Apply())
            {
                DirtyState kind = referrer.ObjectType == RootObjectType.Entity ? DirtyState.Entity
                    : referrer.ObjectType == RootObjectType.Page ? DirtyState.UI : DirtyState.None;
                Context.DirtyObjects.Add(_model, referrer, DirtyState.Dirty | kind);
            }
        }

        private void ShowModel()
        {
            if (_model == null)
            {
                _grid.SelectedObject = null;
                return;
            }
            _grid.SelectedObject = _readOnly ? (object)new ReadOnlyObjectView(_model) : _model;
        }

        /// <summary>
        /// 表格直接写模型，这里只结束正在进行的编辑
        /// </summary>
        public void EditorToModel()
        {
            if (_grid.ContainsFocus)
            {
                this.Parent?.Focus();
            }
            _grid.Refresh();
        }

        public void SetReadOnly(bool readOnly)
        {
            _readOnly = readOnly;
            ShowModel();
        }

        public void SetValidationResult(ValidationResult[] results, ValidationResult current)
        {
            _messages.Items.Clear();
            if (results != null)
            {
                foreach (var r in results)
                {
                    string key = r.ValidationUri == null ? "" : r.ValidationUri.Key;
                    _messages.Items.Add(string.Format("[{0}] {1} {2}", r.Type, key, r.Message));
                }
            }
            _messages.Visible = _messages.Items.Count > 0;
            if (current != null)
            {
                _messages.SelectedIndex = Array.IndexOf(results, current);
            }
        }

    }

    /// <summary>
    /// 只读地展示一个对象：属性同原对象，但都不能写
    /// </summary>
    internal class ReadOnlyObjectView : CustomTypeDescriptor
    {
        private readonly object _target;

        public ReadOnlyObjectView(object target)
            : base(TypeDescriptor.GetProvider(target).GetTypeDescriptor(target))
        {
            _target = target;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection source = attributes == null ? base.GetProperties() : base.GetProperties(attributes);
            return new PropertyDescriptorCollection(source.Cast<PropertyDescriptor>().Select(p => (PropertyDescriptor)new ReadOnlyProperty(p)).ToArray(), true);
        }

        /// <summary>
        /// 属性的所有者是视图自己，表格因此经由只读属性取值
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        private class ReadOnlyProperty : PropertyDescriptor
        {
            private readonly PropertyDescriptor _inner;

            public ReadOnlyProperty(PropertyDescriptor inner)
                : base(inner)
            {
                _inner = inner;
            }

            public override Type ComponentType
            {
                get { return _inner.ComponentType; }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                get { return _inner.PropertyType; }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return _inner.GetValue(Unwrap(component));
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                throw new InvalidOperationException(string.Format("属性 [{0}] 只读", Name));
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            private static object Unwrap(object component)
            {
                var view = component as ReadOnlyObjectView;
                return view == null ? component : view._target;
            }
        }
    }

    /// <summary>
    /// 进度对话框：在界面线程上执行一个耗时操作，操作中可以随时更新提示
    /// </summary>
    public class ProgressDialog : StudioForm
    {
        private readonly Label _message;

        public ProgressDialog()
        {
            this.Text = "请稍候";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.Size = new Size(420, 110);
            this.StartPosition = FormStartPosition.CenterScreen;
            _message = new Label();
            _message.Name = "Message";
            _message.Dock = DockStyle.Fill;
            _message.TextAlign = ContentAlignment.MiddleLeft;
            var bar = new ProgressBar();
            bar.Dock = DockStyle.Bottom;
            bar.Style = ProgressBarStyle.Marquee;
            this.Controls.Add(_message);
            this.Controls.Add(bar);
        }

        /// <summary>
        /// 能否中途关闭
        /// </summary>
        public bool CancelEnabled
        {
            get { return this.ControlBox; }
            set { this.ControlBox = value; }
        }

        public void SetMessage(string message)
        {
            _message.Text = message;
            _message.Refresh();
            Application.DoEvents();
        }

        public static void Excute(Action<ProgressDialog> action)
        {
            using (var dialog = new ProgressDialog())
            {
                dialog.Show();
                try
                {
                    action(dialog);
                }
                finally
                {
                    dialog.Close();
                }
            }
        }
    }

    /// <summary>
    /// 输入新元数据的命名空间和名称
    /// </summary>
    public class QueryFullNameDialog : StudioForm
    {
        private readonly IMetadataDesigntimeEngine _engine;
        private readonly TextBox _namespace;
        private readonly TextBox _name;

        public QueryFullNameDialog(IMetadataDesigntimeEngine engine)
        {
            _engine = engine;
            this.Text = "请输入元数据名称";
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

        public string Namespace
        {
            get { return _namespace.Text.Trim(); }
        }

        public string Name_
        {
            get { return _name.Text.Trim(); }
            set { _name.Text = value; }
        }

        public string FullName
        {
            get { return string.IsNullOrEmpty(Namespace) ? Name_ : Namespace + "." + Name_; }
        }

        private bool CheckInput()
        {
            string error = NameChecks.CheckFullName(Namespace, Name_);
            if (error == null && _engine != null && _engine.HasObject(FullName))
            {
                error = string.Format("元数据 [{0}] 已经存在", FullName);
            }
            if (error != null)
            {
                UIUtils.ShowError(error);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 可勾选的一列项：每项一个以项的全名命名的复选框，层次以缩进表示
    /// </summary>
    internal class CheckBoxList : FlowLayoutPanel
    {
        public CheckBoxList(string name)
        {
            this.Name = name;
            this.Dock = DockStyle.Fill;
            this.FlowDirection = FlowDirection.TopDown;
            this.WrapContents = false;
            this.AutoScroll = true;
        }

        public CheckBox Add(string name, string text, int depth, bool isChecked, object tag)
        {
            var box = new CheckBox();
            box.Name = name;
            box.Text = text;
            box.AutoSize = true;
            box.Checked = isChecked;
            box.Tag = tag;
            box.Margin = new Padding(3 + depth * 16, 1, 3, 1);
            this.Controls.Add(box);
            return box;
        }

        public IEnumerable<CheckBox> Items
        {
            get { return this.Controls.OfType<CheckBox>(); }
        }

        public IEnumerable<CheckBox> CheckedItems
        {
            get { return Items.Where(b => b.Checked); }
        }
    }

    /// <summary>
    /// 命名检查：名称由字母、数字、下划线组成，不以数字开头；命名空间是以点分隔的名称
    /// </summary>
    internal static class NameChecks
    {
        public static bool IsIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name) || char.IsDigit(name[0]))
            {
                return false;
            }
            return name.All(c => c == '_' || char.IsLetterOrDigit(c));
        }

        /// <summary>
        /// 返回错误信息；通过返回 null
        /// </summary>
        public static string CheckFullName(string ns, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "名称不能为空";
            }
            if (!IsIdentifier(name))
            {
                return string.Format("名称 [{0}] 不合法：只能由字母、数字和下划线组成，且不能以数字开头", name);
            }
            if (string.IsNullOrEmpty(ns))
            {
                return "命名空间不能为空";
            }
            if (!ns.Split('.').All(IsIdentifier))
            {
                return string.Format("命名空间 [{0}] 不合法", ns);
            }
            return null;
        }
    }
}
