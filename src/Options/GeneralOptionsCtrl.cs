/*
 * Binds a GeneralOptions object to the page's controls and checks the values the user types or
 * picks. The Options setter links each text box to an options property with two-way bindings, sets
 * the metadata display radio buttons and runs the path checks. After that, the event handlers
 * write changes back: bindings push text edits, rb_CheckedChanged writes DisplayMode, and the
 * folder buttons go through SelectFolder. All checks report through the one errorProvider1.
 * Picking a system resource folder also updates slot 0 of StudioGlobalContext.ResourcePaths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;

using VALRELIO.Runtime.Core;
using VALRELIO.Studio.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    public partial class GeneralOptionsCtrl : StudioUserControl
    {
        /// <summary>
        /// Builds the control tree only; nothing is bound until Options is assigned.
        /// </summary>
        public GeneralOptionsCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until the Options setter runs; rb_CheckedChanged and btnUserRes_Click dereference
        /// it.
        /// </summary>
        private GeneralOptions _options;

        /// <summary>
        /// Separators for the supported-culture list; the first one, ";", is also used when the
        /// list is joined back together.
        /// </summary>
        private readonly string[] SPLITSEPERATORS = new string[] { ";", "," };

        public GeneralOptions Options
        {
            get { return _options; }
            // Assigning null only resets the field; any bindings made for an earlier object stay
            // on the controls.
            set
            {
                _options = value;
                if(_options != null)
                {
                    // Each Clear comes before its Add because WinForms throws when a second
                    // binding targets the same "Text" property. OnPropertyChanged pushes every
                    // keystroke to the options object at once.
                    tbLibPath.DataBindings.Clear();
                    tbLibPath.DataBindings.Add("Text", _options, "RuntimeLibraryPath", false, DataSourceUpdateMode.OnPropertyChanged);
                    txtSysRes.DataBindings.Clear();
                    txtSysRes.DataBindings.Add("Text", _options, "ResourcePath", false, DataSourceUpdateMode.OnPropertyChanged);
                    txtUserRes.DataBindings.Clear();
                    txtUserRes.DataBindings.Add("Text", _options, "UserResourcePath", false, DataSourceUpdateMode.OnPropertyChanged);
                    tbUnitHeader.DataBindings.Clear();
                    tbUnitHeader.DataBindings.Add("Text", _options, "UnitHeader", false, DataSourceUpdateMode.OnPropertyChanged);
                    tbCurrentCulture.DataBindings.Clear();
                    tbCurrentCulture.DataBindings.Add("Text", _options, "CurrentCulture", false, DataSourceUpdateMode.OnPropertyChanged);
                    tbSupportCulture.DataBindings.Clear();
                    tbSupportCulture.DataBindings.Add("Text", _options, "SupportCulture", false, DataSourceUpdateMode.OnPropertyChanged);
                    tbAdvanceCommand.DataBindings.Clear();
                    tbAdvanceCommand.DataBindings.Add("Text", _options, "AdvanceCommand", false, DataSourceUpdateMode.OnPropertyChanged);
                    // Checking a radio button raises rb_CheckedChanged, which writes the same
                    // DisplayMode back; this works because _options is already assigned. A value
                    // outside the three cases leaves the current selection as it is.
                    switch (_options.DisplayMode)
                    {
                        case MetadataDisplayMode.Name:
                            rbName.Checked = true;
                            break;
                        case MetadataDisplayMode.Alias:
                            rbAlias.Checked = true;
                            break;
                        case MetadataDisplayMode.NameAndAlias:
                            rbNameAndAlias.Checked = true;
                            break;
                    }
                    // Runs after the bindings exist, so the path boxes already hold the new
                    // object's values.
                    SetErrors();
                }
            }
        }

        /// <summary>
        /// Returns the chosen folder, or initFolder if the dialog is cancelled, so callers can
        /// assign the result without checking.
        /// </summary>
        private string SelectFolder(string initFolder)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = "选择目录";
                if(!string.IsNullOrEmpty(initFolder))
                {
                    dlg.SelectedPath = initFolder;
                }

                if(dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.SelectedPath;
                }
                return initFolder;
            }
        }

        private void btnLibPath_Click(object sender, EventArgs e)
        {
            // Setting Text raises TextChanged, which re-runs SetErrors, and the binding stores the
            // path in RuntimeLibraryPath.
            tbLibPath.Text = SelectFolder(tbLibPath.Text);
        }

        private void btnResPath_Click(object sender, EventArgs e)
        {
        }

        private void tbUnitHeader_KeyDown(object sender, KeyEventArgs e)
        {
            // Gives Ctrl+A a select-all action in the multiline header box.
            if(e.KeyCode == Keys.A && e.Control)
            {
                tbUnitHeader.SelectAll();
            }
        }

        /// <summary>
        /// All three radio buttons share this handler. A switch fires it twice, once for the button
        /// being unchecked and once for the button being checked, and both calls read the button
        /// that is now checked.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            if(rbName.Checked)
            {
                _options.DisplayMode = MetadataDisplayMode.Name;
            }
            else if(rbAlias.Checked)
            {
                _options.DisplayMode = MetadataDisplayMode.Alias;
            }
            else if(rbNameAndAlias.Checked)
            {
                _options.DisplayMode = MetadataDisplayMode.NameAndAlias;
            }
        }

        private void tbPath_TextChanged(object sender, EventArgs e)
        {
            SetErrors();
        }

        /// <summary>
        /// Checks only the library path and the system resource path. An empty box gets the
        /// "required" message, and a box naming a missing folder such as C:\none gets the "does not
        /// exist" message. An empty message removes the icon.
        /// </summary>
        private void SetErrors()
        {
            if (tbLibPath.Text == "")
            {
                errorProvider1.SetError(tbLibPath, "运行期类库目录必须填写");
            }
            else if (!Directory.Exists(tbLibPath.Text))
            {
                errorProvider1.SetError(tbLibPath, "指定的运行期类库目录不存在");
            }
            else
            {
                errorProvider1.SetError(tbLibPath, "");
            }

            if (txtSysRes.Text == "")
            {
                errorProvider1.SetError(txtSysRes, "资源目录必须填写");
            }
            else if (!Directory.Exists(txtSysRes.Text))
            {
                errorProvider1.SetError(txtSysRes, "指定的资源目录不存在");
            }
            else
            {
                errorProvider1.SetError(txtSysRes, "");
            }
        }

        private void tbLibPath_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Alt+P opens the same folder picker as the button.
            if(e.KeyCode == Keys.P  && e.Control && e.Alt)
            {
                tbLibPath.Text = SelectFolder(tbLibPath.Text);
            }
        }

        private void tbSupportCulture_MouseLeave(object sender, EventArgs e)
        {
            // The box is read-only, so the check runs only when the user has focused it, not when
            // the mouse merely passes over it.
            if(!tbSupportCulture.Focused)
            {
                return;
            }
            var text = tbSupportCulture.Text.Trim();
            if(text.Length == 0)
            {
                errorProvider1.SetError(tbCurrentCulture, "语言不能为空");
                UIUtils.ShowError("语言不能为空");
                tbCurrentCulture.Focus();
            }
            // For example, "zh-CN;en-US,,xx" becomes ["zh-CN","en-US","xx"]; empty pieces are
            // dropped.
            var cultures = text.Split(SPLITSEPERATORS, StringSplitOptions.RemoveEmptyEntries);
            string[] errorCultures;
            var rt = ValidateCulture(cultures, out errorCultures);
            if(rt)
            {
                // Clear removes every icon on the provider, including the path errors set by
                // SetErrors.
                errorProvider1.Clear();
                return;
            }
            if(errorCultures != null || errorCultures.Length > 0)
            {
                // Keeps only the names that parsed. For example, "zh-CN,xx" becomes "zh-CN".
                // Assigning the text pushes it to SupportCulture through the binding.
                var normalCultures = from culture in cultures.Cast<string>() where !errorCultures.Contains(culture) select culture;
                text = string.Join(SPLITSEPERATORS[0], normalCultures);
                tbSupportCulture.Text = text;
                var msg = string.Format("[支持的语言]中，语言[{0}]因为格式错误而被移除，请重新设置。", string.Join(",", errorCultures));
                errorProvider1.SetError(tbCurrentCulture, msg);
                UIUtils.ShowError(msg);
                tbSupportCulture.Focus();
            }
        }

        /// <summary>
        /// Returns true for a null or empty list. Otherwise each name goes to
        /// CultureInfo.GetCultureInfo, and any name that throws is collected. errorCultureNames
        /// stays null whenever the result is true.
        /// </summary>
        private bool ValidateCulture(string[] cultureNames, out string[] errorCultureNames)
        {
            errorCultureNames = null;
            if(cultureNames == null || cultureNames.Length == 0)
            {
                return true;
            }
            var tempErrorCultureNames = new List<string>();
            foreach(var cultureName in cultureNames)
            {
                try
                {
                    // The result is discarded; only the exception matters.
                    CultureInfo.GetCultureInfo(cultureName);
                }
                catch(Exception)
                {
                    tempErrorCultureNames.Add(cultureName);
                }
            }
            if(tempErrorCultureNames.Count > 0)
            {
                errorCultureNames = tempErrorCultureNames.ToArray();
                return false;
            }
            else
            {
                return true;
            }
        }

        private void btnSysRes_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled, the old text comes back and is still written to the
            // global list below.
            txtSysRes.Text = SelectFolder(txtSysRes.Text);
            // Index 0 of ResourcePaths holds the system resource path: the path is added when the
            // list is empty and replaced otherwise.
            if (StudioGlobalContext.ResourcePaths.Count == 0)
            {
                StudioGlobalContext.ResourcePaths.Add(txtSysRes.Text);
            }
            else
            {
                StudioGlobalContext.ResourcePaths[0] = txtSysRes.Text;
            }
        }

        private void btnUserRes_Click(object sender, EventArgs e)
        {
            // Clears any earlier error first, so a valid new choice leaves no icon.
            errorProvider1.SetError(txtUserRes, string.Empty);
            txtUserRes.Text = SelectFolder(txtUserRes.Text);

            if (string.IsNullOrWhiteSpace(txtUserRes.Text))
            {
                return;
            }

            // An ordinal string compare, so paths that differ only in case or in a trailing
            // separator count as different.
            if (txtUserRes.Text == _options.ResourcePath)
            {
                txtUserRes.Text = string.Empty;
                errorProvider1.SetError(txtUserRes, "用户资源目录与系统资源目录相同，请重新设置！");
            }
        }
    }
}
