// Stands in for Visual Studio (the host): the user at the keyboard answering modal dialogs and message boxes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace StudioHost
{
    internal static class Dialogs
    {
        private static readonly HashSet<Form> _announced = new HashSet<Form>();

        /// <summary>When a modal dialog is open: applies the next script line to the one on top, and says so.</summary>
        public static bool Tick()
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null)
            {
                return false;
            }
            bool messageBox = form.GetType().Name == "MessageBoxForm";
            if (_announced.Add(form))
            {
                form.FormClosed += delegate { _announced.Remove(form); };
                Announce(form, messageBox);
            }
            string line = Program.NextLine();
            if (line == null)
            {
                form.DialogResult = DialogResult.Cancel;
                return true;
            }
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words[0].ToLowerInvariant();
            if (verb == "fields")
            {
                Program.Echo(line);
                PrintFields(form);
            }
            else if (verb == "ok" || verb == "cancel" || verb == "answer" || ((verb == "set" || verb == "click") && !messageBox))
            {
                Program.Echo(line);
                Program.Nest(delegate { Apply(form, line); });
            }
            else
            {
                Console.WriteLine("[host] dialog '{0}' is open: it is cancelled", form.Text);
                Program.PushBack(line);
                Program.Nest(delegate { Apply(form, "cancel"); });
            }
            return true;
        }

        /// <summary>set &lt;control or grid property&gt; &lt;value&gt;, click &lt;button&gt;, ok, cancel, answer &lt;button&gt; on a form.</summary>
        internal static void Apply(Form form, string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words[0].ToLowerInvariant();
            try
            {
                if (verb == "set" && words.Length >= 2)
                {
                    SetValue(form, words[1], words.Length > 2 ? words[2] : "");
                }
                else if (verb == "click" && words.Length == 2)
                {
                    // A toolbar button (by name or text), else a button control.
                    ToolStripItem item = ToolStripItems(form).FirstOrDefault(i => i.Name == words[1] || i.Text.Replace("&", "") == words[1]);
                    if (item != null)
                    {
                        item.PerformClick();
                    }
                    else
                    {
                        ((IButtonControl)Find(form, words[1])).PerformClick();
                    }
                }
                else if (verb == "ok" || verb == "cancel" || (verb == "answer" && words.Length == 2))
                {
                    Press(form, verb == "answer" ? words[1] : verb);
                }
                else
                {
                    Console.WriteLine("[host] usage: set <name> <value> | click <name> | ok | cancel | answer <button>");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[host] {0}: {1}", verb, Program.Inner(e).Message);
            }
        }

        private static void Announce(Form form, bool messageBox)
        {
            if (messageBox)
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                var buttons = AllControls(form).OfType<Button>().Where(b => b.Visible).Select(b => b.Text.Replace("&", "").ToLowerInvariant());
                Console.WriteLine("[message] {0}: {1} [{2}]", form.Text, text == null ? "" : text.GetValue(form), string.Join("/", buttons));
                return;
            }
            Console.WriteLine("[dialog] {0}", form.Text);
            PrintFields(form);
        }

        /// <summary>The fields a user sees: named input controls, and the rows of property grids.</summary>
        internal static void PrintFields(Control form)
        {
            foreach (Control c in AllControls(form).Where(c => c.Visible && c.Enabled && !string.IsNullOrEmpty(c.Name) && IsField(c)))
            {
                Console.WriteLine("  {0} ({1}) = {2}", c.Name, c.GetType().Name, Value(c));
            }
            foreach (ToolStripItem item in ToolStripItems(form).Where(i => i.Available && i.Enabled && !(i is ToolStripSeparator)))
            {
                Console.WriteLine("  {0} ({1}) = '{2}'", item.Name, item.GetType().Name, item.Text);
            }
            foreach (PropertyGrid grid in AllControls(form).OfType<PropertyGrid>().Where(g => g.SelectedObject != null))
            {
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(grid.SelectedObject).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable))
                {
                    Console.WriteLine("  {0} [{1}] = '{2}'", p.Name, p.Category, p.Converter.ConvertToString(p.GetValue(grid.SelectedObject)));
                }
            }
        }

        private static bool IsField(Control c)
        {
            return c is TextBoxBase || c is ComboBox || c is ListBox || c is CheckBox || c is RadioButton || c is NumericUpDown
                || c is DateTimePicker || c is ButtonBase || c is ListView || c is DataGridView || c is TreeView || (c is Label && c.Text.Length > 0);
        }

        private static string Value(Control c)
        {
            if (c is CheckBox)
            {
                return ((CheckBox)c).Checked.ToString();
            }
            if (c is RadioButton)
            {
                return ((RadioButton)c).Checked.ToString();
            }
            if (c is ListControl)
            {
                var list = (ListControl)c;
                var items = c is ComboBox ? (System.Collections.IList)((ComboBox)c).Items : ((ListBox)c).Items;
                string ticked = c is CheckedListBox ? " ticked [" + string.Join(", ", ((CheckedListBox)c).CheckedItems.Cast<object>().Select(list.GetItemText)) + "]" : "";
                return "'" + c.Text + "' of [" + string.Join(", ", items.Cast<object>().Select(list.GetItemText)) + "]" + ticked;
            }
            if (c is ListView)
            {
                return string.Join("", ((ListView)c).Items.Cast<ListViewItem>().Select(i => "\n    " + string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text))));
            }
            if (c is TreeView)
            {
                // The nodes the tree holds (loaded ones), indented by level.
                return string.Join("", TreeNodes(((TreeView)c).Nodes).Select(n => "\n    " + new string(' ', n.Level * 2) + n.Text));
            }
            if (c is DataGridView)
            {
                return string.Join("", ((DataGridView)c).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => "\n    " + string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(x => Convert.ToString(x.FormattedValue)))));
            }
            return "'" + c.Text + "'";
        }

        private static IEnumerable<TreeNode> TreeNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in TreeNodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                // A property grid's own parts are not fields: its rows are listed from its object.
                foreach (Control child in c is PropertyGrid ? Enumerable.Empty<Control>() : AllControls(c))
                {
                    yield return child;
                }
            }
        }

        /// <summary>The items of the form's toolbars and menus, with the items of their drop-downs.</summary>
        private static IEnumerable<ToolStripItem> ToolStripItems(Control form)
        {
            var pending = new Stack<ToolStripItem>(AllControls(form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Reverse());
            while (pending.Count > 0)
            {
                ToolStripItem item = pending.Pop();
                yield return item;
                foreach (ToolStripItem child in item is ToolStripDropDownItem ? ((ToolStripDropDownItem)item).DropDownItems.Cast<ToolStripItem>().Reverse() : Enumerable.Empty<ToolStripItem>())
                {
                    pending.Push(child);
                }
            }
        }

        private static Control Find(Form form, string name)
        {
            Control c = form.Controls.Find(name, true).FirstOrDefault();
            if (c == null)
            {
                throw new ArgumentException("no control named " + name + " in '" + form.Text + "'");
            }
            return c;
        }

        private static void SetValue(Form form, string name, string value)
        {
            Control c = form.Controls.Find(name, true).FirstOrDefault();
            if (c == null)
            {
                // A row of a property grid, typed in as the user does: the grid then reports the change.
                PropertyGrid grid = AllControls(form).OfType<PropertyGrid>().FirstOrDefault(g => g.SelectedObject != null && TypeDescriptor.GetProperties(g.SelectedObject)[name] != null);
                if (grid == null)
                {
                    throw new ArgumentException("no control or property named " + name + " in '" + form.Text + "'");
                }
                PropertyDescriptor property = TypeDescriptor.GetProperties(grid.SelectedObject)[name];
                object old = property.GetValue(grid.SelectedObject);
                property.SetValue(grid.SelectedObject, property.Converter.ConvertFromString(value));
                grid.Refresh();
                GridItem item = GridItems(grid).FirstOrDefault(i => i.PropertyDescriptor != null && i.PropertyDescriptor.Name == name);
                typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(item, old) });
                return;
            }
            if (c is CheckBox)
            {
                ((CheckBox)c).Checked = bool.Parse(value);
            }
            else if (c is RadioButton)
            {
                ((RadioButton)c).Checked = bool.Parse(value);
            }
            else if (c is NumericUpDown)
            {
                ((NumericUpDown)c).Value = decimal.Parse(value);
            }
            else if (c is DateTimePicker)
            {
                ((DateTimePicker)c).Value = DateTime.Parse(value);
            }
            else if (c is CheckedListBox)
            {
                // An item of a checked list is ticked, as a click on its box does.
                int index = IndexOf((ListControl)c, value);
                if (index < 0)
                {
                    throw new ArgumentException("no item " + value + " in " + name);
                }
                ((CheckedListBox)c).SetItemChecked(index, true);
            }
            else if (c is ListControl && IndexOf((ListControl)c, value) >= 0)
            {
                ((ListControl)c).SelectedIndex = IndexOf((ListControl)c, value);
            }
            else
            {
                c.Text = value;
            }
        }

        private static IEnumerable<GridItem> GridItems(PropertyGrid grid)
        {
            GridItem root = grid.SelectedGridItem;
            while (root != null && root.Parent != null)
            {
                root = root.Parent;
            }
            var pending = new Stack<GridItem>();
            if (root != null)
            {
                pending.Push(root);
            }
            while (pending.Count > 0)
            {
                GridItem item = pending.Pop();
                yield return item;
                foreach (GridItem child in item.GridItems)
                {
                    pending.Push(child);
                }
            }
        }

        private static int IndexOf(ListControl list, string value)
        {
            var items = list is ComboBox ? (System.Collections.IList)((ComboBox)list).Items : ((ListBox)list).Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (list.GetItemText(items[i]) == value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Presses OK/Cancel (the form's accept/cancel button when it has one) or the button of a result.</summary>
        private static void Press(Form form, string answer)
        {
            DialogResult result;
            if (!Enum.TryParse(answer, true, out result))
            {
                throw new ArgumentException("no button " + answer);
            }
            IButtonControl button = result == DialogResult.OK ? form.AcceptButton : result == DialogResult.Cancel ? form.CancelButton : null;
            if (button == null)
            {
                button = AllControls(form).OfType<Button>().FirstOrDefault(b => b.Visible && (b.DialogResult == result || string.Equals(b.Text.Replace("&", ""), answer, StringComparison.OrdinalIgnoreCase)));
            }
            if (button != null)
            {
                button.PerformClick();
            }
            else
            {
                form.DialogResult = result;
            }
        }
    }
}

namespace StudioHost
{
    /// <summary>The message-box hooks of the shell and the maker's UIUtils: the text is printed, the answer comes from the script.</summary>
    internal static class Hooks
    {
        public static void Install()
        {
            Microsoft.VisualStudio.Shell.MessageBoxHook.Handler = delegate(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                // MessageBoxButtons.YesNoCancel gives yes/no/cancel; Button2 is 0x100.
                string[] names = Regex.Matches(buttons.ToString(), "OK|[A-Z][a-z]+").Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToArray();
                string answer = Program.Ask(caption, text, names, (int)defaultButton >> 8);
                return (DialogResult)Enum.Parse(typeof(DialogResult), answer, true);
            };
        }
    }
}
