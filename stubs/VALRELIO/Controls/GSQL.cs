// Stand-in for the maker's GSQL query control (VALRELIO.Studio.Controls.GSQL): SQL text, parameters, executing through a connection and showing the rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Runtime.GSql.Dialect;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.Controls.GSQL
{
    /// <summary>
    /// GSQL 参数的取值：每个参数一行，值以字符串传给命令
    /// </summary>
    public class GSqlParameterDialog : StudioForm
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public GSqlParameterDialog()
        {
            this.Text = "GSQL 参数";
            this.Size = new Size(400, 300);
            AddOkCancel(null);
        }

        /// <summary>
        /// 已填写的参数值
        /// </summary>
        public IDictionary<string, string> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// 每个参数一个以参数名命名的文本框；确定后记下填写的值
        /// </summary>
        public void ShowGSqlParameters(List<string> parameters)
        {
            foreach (var old in this.Controls.OfType<TableLayoutPanel>().ToArray())
            {
                this.Controls.Remove(old);
                old.Dispose();
            }
            TableLayoutPanel table = AddFieldTable();
            table.AutoScroll = true;
            var boxes = new List<TextBox>();
            foreach (string name in (parameters ?? new List<string>()).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                string value;
                _values.TryGetValue(name, out value);
                TextBox box = AddTextField(table, name, name + ":");
                box.Text = value;
                boxes.Add(box);
            }
            if (this.ShowDialog() == DialogResult.OK)
            {
                foreach (TextBox box in boxes)
                {
                    _values[box.Name] = box.Text;
                }
            }
        }
    }

    /// <summary>
    /// GSQL 查询控件：上方为 SQL 文本，下方为结果（行或受影响的行数、错误）
    /// </summary>
    public class GSQLQueryCtrl : StudioUserControl
    {
        private readonly TextBox _text;
        private readonly DataGridView _result;
        private readonly TextBox _messages;
        private readonly SplitContainer _split;
        private readonly GSqlParameterDialog _parameterDialog = new GSqlParameterDialog();

        public GSQLQueryCtrl()
        {
            _split = new SplitContainer();
            _split.Dock = DockStyle.Fill;
            _split.Orientation = Orientation.Horizontal;
            _text = new TextBox();
            _text.Name = "SqlText";
            _text.Multiline = true;
            _text.AcceptsReturn = true;
            _text.AcceptsTab = true;
            _text.ScrollBars = ScrollBars.Both;
            _text.WordWrap = false;
            _text.Dock = DockStyle.Fill;
            _text.Font = new Font(FontFamily.GenericMonospace, 10f);
            _text.TextChanged += delegate
            {
                if (SQLTextChanged != null)
                {
                    SQLTextChanged(this, EventArgs.Empty);
                }
            };
            _text.KeyDown += OnTextKeyDown;
            _text.DragOver += delegate(object s, DragEventArgs e)
            {
                TextViewDragHandlers.Raise(TextViewDragOver, this, e);
            };
            _text.DragDrop += delegate(object s, DragEventArgs e)
            {
                TextViewDragHandlers.Raise(TextViewDrop, this, e);
            };
            _text.AllowDrop = true;
            _result = new DataGridView();
            _result.Name = "Result";
            _result.Dock = DockStyle.Fill;
            _result.ReadOnly = true;
            _result.AllowUserToAddRows = false;
            _messages = new TextBox();
            _messages.Name = "Messages";
            _messages.Dock = DockStyle.Bottom;
            _messages.Multiline = true;
            _messages.ReadOnly = true;
            _messages.Height = 48;
            _split.Panel1.Controls.Add(_text);
            _split.Panel2.Controls.Add(_result);
            _split.Panel2.Controls.Add(_messages);
            this.Controls.Add(_split);
            this.ExecutionKey = Keys.F9;
        }

        public event EventHandler SQLTextChanged;

        /// <summary>
        /// 在文本中按下执行键
        /// </summary>
        public event EventHandler ExecutionKeyPress;

        /// <summary>
        /// 拖动经过文本区时调用的处理程序
        /// </summary>
        [Browsable(false)]
        public TextViewDragHandlers TextViewDragOver { get; set; }

        /// <summary>
        /// 在文本区放下时调用的处理程序
        /// </summary>
        [Browsable(false)]
        public TextViewDragHandlers TextViewDrop { get; set; }

        /// <summary>
        /// 执行键：任一按键枚举的值（WinForms 的 Keys，或宿主给出的其他按键枚举），按名称对应到 WinForms 的按键
        /// </summary>
        [Browsable(false)]
        public Enum ExecutionKey { get; set; }

        public string SqlText
        {
            get { return _text.Text; }
            set { _text.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// 要执行的 GSQL：有选中文本时为选中部分，否则为全部
        /// </summary>
        [Browsable(false)]
        public string ExecutedGSQL
        {
            get { return _text.SelectionLength > 0 ? _text.SelectedText : _text.Text; }
        }

        public bool ShowResultWindow
        {
            get { return !_split.Panel2Collapsed; }
            set { _split.Panel2Collapsed = !value; }
        }

        [Browsable(false)]
        public GSqlParameterDialog ParameterDialog
        {
            get { return _parameterDialog; }
        }

        /// <summary>
        /// 按方言翻译后在连接上执行；有结果集时列出其行，否则给出受影响的行数。参数取参数对话框中填写的值
        /// </summary>
        public void Execute(IDbConnection connection, IDialect dialect)
        {
            string gsql = ExecutedGSQL;
            _result.DataSource = null;
            if (string.IsNullOrWhiteSpace(gsql))
            {
                _messages.Text = "没有要执行的语句";
                return;
            }
            bool opened = false;
            try
            {
                List<string> parameters;
                string sql = dialect == null ? gsql : dialect.TranslateGSql(gsql, out parameters);
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                    opened = true;
                }
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var pair in _parameterDialog.Values)
                    {
                        if (ContainsParameter(gsql, pair.Key))
                        {
                            IDbDataParameter p = command.CreateParameter();
                            p.ParameterName = pair.Key;
                            p.Value = (object)pair.Value ?? DBNull.Value;
                            command.Parameters.Add(p);
                        }
                    }
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        var table = new DataTable();
                        if (reader.FieldCount > 0)
                        {
                            table.Load(reader);
                            _result.DataSource = table;
                            _messages.Text = string.Format("{0} 行", table.Rows.Count);
                        }
                        else
                        {
                            _messages.Text = string.Format("{0} 行受影响", reader.RecordsAffected);
                        }
                    }
                }
                ShowResultWindow = true;
            }
            catch (Exception ex)
            {
                _messages.Text = ex.Message;
                ShowResultWindow = true;
            }
            finally
            {
                if (opened)
                {
                    connection.Close();
                }
            }
        }

        private static bool ContainsParameter(string gsql, string name)
        {
            return gsql.IndexOf("@" + name, StringComparison.OrdinalIgnoreCase) >= 0
                || gsql.IndexOf(":" + name, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            Keys key;
            if (ExecutionKey != null && Enum.TryParse(ExecutionKey.ToString(), true, out key) && e.KeyData == key && ExecutionKeyPress != null)
            {
                e.Handled = true;
                ExecutionKeyPress(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// 文本区拖放事件的处理程序表。以 += / -= 加减任意委托（宿主程序可能给出其他界面库的拖放处理程序）；
    /// 拖放发生时调用其中的 WinForms DragEventHandler，其他类型的处理程序收不到 WinForms 的事件参数，不调用
    /// </summary>
    public sealed class TextViewDragHandlers
    {
        private readonly Delegate[] _handlers;

        private TextViewDragHandlers(Delegate[] handlers)
        {
            _handlers = handlers;
        }

        public static TextViewDragHandlers operator +(TextViewDragHandlers list, Delegate handler)
        {
            var handlers = new List<Delegate>(list == null ? new Delegate[0] : list._handlers);
            if (handler != null)
            {
                handlers.Add(handler);
            }
            return new TextViewDragHandlers(handlers.ToArray());
        }

        public static TextViewDragHandlers operator -(TextViewDragHandlers list, Delegate handler)
        {
            var handlers = new List<Delegate>(list == null ? new Delegate[0] : list._handlers);
            int index = handlers.FindLastIndex(h => h.Equals(handler));
            if (index >= 0)
            {
                handlers.RemoveAt(index);
            }
            return new TextViewDragHandlers(handlers.ToArray());
        }

        internal static void Raise(TextViewDragHandlers list, object sender, DragEventArgs e)
        {
            if (list == null)
            {
                return;
            }
            foreach (DragEventHandler handler in list._handlers.OfType<DragEventHandler>())
            {
                handler(sender, e);
            }
        }
    }
}
