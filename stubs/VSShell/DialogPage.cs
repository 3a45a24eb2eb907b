// Stands in for Visual Studio's shell: DialogPage, an options page kept in the user's registry.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// An options page. Its public read-write properties (those not marked
    /// DesignerSerializationVisibility.Hidden) are kept as strings under
    /// HKEY_CURRENT_USER\Software\Microsoft\VisualStudio\10.0\DialogPage\&lt;page type full name&gt;.
    /// </summary>
    public abstract class DialogPage
    {
        /// <summary>
        /// This root has a fixed version. The shell's page uses the running host's own user
        /// registry root instead.
        /// </summary>
        private const string UserRegistryRoot = @"Software\Microsoft\VisualStudio\10.0";

        // The page's control; by default a property grid over the page.
        protected virtual IWin32Window Window
        {
            get
            {
                return new PropertyGrid
                {
                    SelectedObject = this,
                    ToolbarVisible = false,
                };
            }
        }

        private string SettingsRegistryPath
        {
            get { return UserRegistryRoot + @"\DialogPage\" + GetType().FullName; }
        }

        public virtual void LoadSettingsFromStorage()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsRegistryPath))
            {
                if (key == null)
                {
                    return;
                }
                foreach (PropertyDescriptor property in StoredProperties())
                {
                    string text = key.GetValue(property.Name) as string;
                    if (text != null)
                    {
                        property.SetValue(this, property.Converter.ConvertFromInvariantString(text));
                    }
                }
            }
        }

        public virtual void SaveSettingsToStorage()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsRegistryPath))
            {
                foreach (PropertyDescriptor property in StoredProperties())
                {
                    object value = property.GetValue(this);
                    if (value == null)
                    {
                        key.DeleteValue(property.Name, false);
                    }
                    else
                    {
                        key.SetValue(property.Name, property.Converter.ConvertToInvariantString(value));
                    }
                }
            }
        }

        private PropertyDescriptorCollection StoredProperties()
        {
            PropertyDescriptorCollection stored = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(this))
            {
                if (!property.IsReadOnly
                    && property.SerializationVisibility != DesignerSerializationVisibility.Hidden
                    && property.Converter.CanConvertTo(typeof(string))
                    && property.Converter.CanConvertFrom(typeof(string)))
                {
                    stored.Add(property);
                }
            }
            return stored;
        }

        // The options dialog: OK saves the page, Cancel puts back the values it had before (or what
        // is stored). The buttons are named btnOK and btnCancel for a scripted host.
        internal void ShowDialog(string caption)
        {
            // The shell shows option pages inside its own Tools > Options dialog, next to other
            // pages, not in a one-page form like this.
            PropertyDescriptorCollection properties = StoredProperties();
            object[] before = new object[properties.Count];
            for (int i = 0; i < properties.Count; i++)
            {
                before[i] = properties[i].GetValue(this);
            }

            Control control = (Control)Window;
            using (Form form = new Form())
            {
                form.Name = "OptionsDialog";
                form.Text = caption;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(Math.Max(control.Width, 400), Math.Max(control.Height, 300) + 40);

                Button ok = new Button { Name = "btnOK", Text = "确定", DialogResult = DialogResult.OK };
                Button cancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    Height = 40,
                    FlowDirection = FlowDirection.RightToLeft,
                };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);

                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    SaveSettingsToStorage();
                }
                else
                {
                    for (int i = 0; i < properties.Count; i++)
                    {
                        properties[i].SetValue(this, before[i]);
                    }
                    // A page that saved while open keeps what it saved.
                    LoadSettingsFromStorage();
                }
            }
        }
    }
}
