// Stand-in for the maker's UI helpers (VALRELIO.Studio.Common.Utils): message boxes and small input dialogs.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace VALRELIO.Studio.Common.Utils
{
    /// <summary>
    /// 确认对话框的结果（批量操作时带“全部”选项）
    /// </summary>
    public enum ConfirmResult
    {
        None,
        Yes,
        No,
        YesToAll,
        NoToAll,
        IngoreAll
    }

    /// <summary>
    /// 消息框。全部经过 Microsoft.VisualStudio.Shell.MessageBoxHook：宿主设置了 Handler 时由它回答，
    /// 否则显示 WinForms 消息框。
    /// </summary>
    public static class UIUtils
    {
        private const string PromptCaption = "提示";
        private const string ErrorCaption = "错误";
        private const string WarnCaption = "警告";
        private const string ConfirmCaption = "确认";

        public static void ShowPrompt(string message)
        {
            MessageBoxHook.Show(PromptCaption, message, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

        public static void ShowError(string message)
        {
            MessageBoxHook.Show(ErrorCaption, message, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }

        public static void ShowWarn(string message)
        {
            MessageBoxHook.Show(WarnCaption, message, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        public static bool ConfirmYesNo(string message)
        {
            return MessageBoxHook.Show(ConfirmCaption, message, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        public static bool ConfirmOKCancel(string message)
        {
            return MessageBoxHook.Show(ConfirmCaption, message, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK;
        }

        public static DialogResult ConfirmYesNoCancel(string message)
        {
            return MessageBoxHook.Show(ConfirmCaption, message, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// 批量确认。singleChoice 为 false 时另有“全部是”“全部否”；宿主的 Handler 只能回答是/否。
        /// </summary>
        public static ConfirmResult ConfirmYesNo(string message, bool singleChoice)
        {
            if (singleChoice || MessageBoxHook.Handler != null)
            {
                return ConfirmYesNo(message) ? ConfirmResult.Yes : ConfirmResult.No;
            }
            using (var form = new ConfirmAllForm(message))
            {
                form.ShowDialog();
                return form.Result;
            }
        }

        /// <summary>
        /// 输入一个字符串；取消时返回 null
        /// </summary>
        public static string QueryInputStr(string prompt, string defaultValue)
        {
            using (var form = new InputForm(prompt, defaultValue))
            {
                return form.ShowDialog() == DialogResult.OK ? form.InputText : null;
            }
        }

        /// <summary>
        /// 提交控件里尚未结束的编辑
        /// </summary>
        public static void EndCurrentEdit(Control control)
        {
            if (control == null)
            {
                return;
            }
            foreach (Control child in control.Controls)
            {
                EndCurrentEdit(child);
            }
            var grid = control as DataGridView;
            if (grid != null && grid.IsCurrentCellInEditMode)
            {
                grid.EndEdit();
            }
            var container = control as ContainerControl;
            if (container != null)
            {
                container.Validate();
            }
        }

        private sealed class ConfirmAllForm : Form
        {
            internal ConfirmResult Result = ConfirmResult.None;

            internal ConfirmAllForm(string message)
            {
                Text = ConfirmCaption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = false;
                MaximizeBox = false;
                ClientSize = new Size(420, 130);
                var label = new Label { Name = "lblMessage", Text = message, Location = new Point(12, 12), Size = new Size(396, 70) };
                Controls.Add(label);
                AddButton("btnYes", "是(&Y)", ConfirmResult.Yes, 12);
                AddButton("btnYesToAll", "全部是(&A)", ConfirmResult.YesToAll, 112);
                AddButton("btnNo", "否(&N)", ConfirmResult.No, 212);
                AddButton("btnNoToAll", "全部否(&L)", ConfirmResult.NoToAll, 312);
            }

            private void AddButton(string name, string text, ConfirmResult result, int x)
            {
                var button = new Button { Name = name, Text = text, Location = new Point(x, 92), Size = new Size(92, 26) };
                button.Click += (s, e) =>
                {
                    Result = result;
                    DialogResult = DialogResult.OK;
                };
                Controls.Add(button);
            }
        }

        private sealed class InputForm : Form
        {
            private readonly TextBox _text;

            internal string InputText
            {
                get { return _text.Text; }
            }

            internal InputForm(string prompt, string defaultValue)
            {
                Text = prompt;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = false;
                MaximizeBox = false;
                ClientSize = new Size(360, 100);
                Controls.Add(new Label { Name = "lblPrompt", Text = prompt, Location = new Point(12, 12), Size = new Size(336, 20) });
                _text = new TextBox { Name = "txtInput", Text = defaultValue ?? "", Location = new Point(12, 36), Size = new Size(336, 22) };
                Controls.Add(_text);
                var ok = new Button { Name = "btnOK", Text = "确定", DialogResult = DialogResult.OK, Location = new Point(192, 66), Size = new Size(75, 26) };
                var cancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(273, 66), Size = new Size(75, 26) };
                Controls.Add(ok);
                Controls.Add(cancel);
                AcceptButton = ok;
                CancelButton = cancel;
            }
        }
    }
}
