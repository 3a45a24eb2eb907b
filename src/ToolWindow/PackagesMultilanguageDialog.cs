/*
 * Collects a package name and a multilingual alias when a package folder is added or renamed, then
 * records them in the project's package info object. LoadParameters must run before the dialog is
 * shown: it reads the hierarchy node, picks the messages for the current environment, gathers the
 * sibling names that are already taken, and then binds the alias through InitUIControlInfo. Edits
 * to the name box or the alias rerun ValidatePackageName, which turns the OK button on or off. In
 * the IStudio environment the alias row comes first and generates the name through a pinyin
 * conversion. Clicking OK adds or updates the matching package item, prunes redundant entries and
 * saves the object through the studio engine.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Listener;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Packages;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.ToolWindow
{
    /// <summary>
    /// 创建或重命名目录
    /// </summary>
    public partial class PackagesMultilanguageDialog : StudioForm
    {
        /// <summary>
        /// Message texts are assigned in LoadParameters according to the environment; until then
        /// they are null.
        /// </summary>
        private string _folderNameIsNotNull;
        private string _folderNameIsInvalidChar;
        private string _folderNameIsExist;
        private string _multilanguageNotNull;
        private PackageOperationType _operationType;
        private string _folderName;
        private string _newPackageNameSpace;
        private MetadataProjectNode _projNode;
        private HierarchyNode _parentNode;
        private List<string> _projectPackagesFullName;
        private StudioContext _studioContext;
        private IPackagesInfo packagesInfo;
        /// <summary>
        /// Holds the lowercased first dot-segment of each sibling file or directory name, so
        /// duplicate checks ignore case and file extensions.
        /// </summary>
        private List<string> _existPackageNames = new List<string>();

        internal string PackageName
        {
            get { return txtFolderName.Text; }
        }

        internal MultilingualField Alias
        {
            get { return multiLanguageEditorCtrl1.BindingField; }
        }

        #region Constructor

        /// <param name="operationType">操作类型</param>
        internal PackagesMultilanguageDialog(PackageOperationType operationType = PackageOperationType.Add)
        {
            InitializeComponent();
            _operationType = operationType;
            // Validation dereferences _parentNode, which LoadParameters sets before it writes the
            // name box, so the first TextChanged that arrives finds it ready.
            txtFolderName.TextChanged += txtFolderName_TextChanged;
        }

        private void txtFolderName_TextChanged(object sender, EventArgs e)
        {
            ValidatePackageName(_projNode != null && _projNode.Package.CurrentEnv == StudioEnv.IStudio);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, leaving its message in
        /// lblTipInfo and OK disabled. The display-name check runs only when isIStudo is true,
        /// which the handlers pass in IStudio.
        /// </summary>
        private void ValidatePackageName(bool isIStudo = false)
        {
            // The message is cleared first so that a passing check leaves no stale text.
            lblTipInfo.Text = "";
            if (isIStudo && multiLanguageEditorCtrl1.BindingField != null && String.IsNullOrEmpty(multiLanguageEditorCtrl1.BindingField.GetValue(System.Globalization.CultureInfo.CurrentCulture)))
            {
                lblTipInfo.Text = _multilanguageNotNull;
                btnOk.Enabled = false;
                return;
            }
            if (String.IsNullOrEmpty(txtFolderName.Text))
            {
                lblTipInfo.Text = _folderNameIsNotNull;
                btnOk.Enabled = false;
                return;
            }
            String invalidChar;
            if (!_parentNode.IsEffectiveName(txtFolderName.Text, out invalidChar))
            {
                // A rejected name with an empty invalidChar still disables OK but leaves the
                // message blank.
                if (!string.IsNullOrEmpty(invalidChar))
                {
                    lblTipInfo.Text = string.Format(_folderNameIsInvalidChar, invalidChar);
                }
                btnOk.Enabled = false;
                return;
            }

            if (!MetaNameValidatorUtils.ValidateMetadataName(txtFolderName.Text, out invalidChar, 30))
            {
                // On failure the out value is shown directly as the message rather than formatted
                // into a template.
                lblTipInfo.Text = invalidChar;
                btnOk.Enabled = false;
                return;
            }

            // The whole typed name is lowercased and matched against stored first segments; for
            // example, typing "Sales" next to a sibling "sales.xml" is rejected.
            if (_existPackageNames.Contains(txtFolderName.Text.ToLower()))
            {
                if (!String.IsNullOrEmpty(txtFolderName.Text))
                {
                    lblTipInfo.Text = string.Format(_folderNameIsExist, txtFolderName.Text.Trim());
                }
                btnOk.Enabled = false;
                return;
            }
            btnOk.Enabled = true;
        }

        /// <summary>
        /// 加载参数
        /// </summary>
        /// <param name="folderName">目录名</param>
        internal void LoadParameters(String folderName, HierarchyNode hierarchyNode)
        {
            _folderName = folderName;
            // Hard-cast: a node whose ProjectMgr is not a MetadataProjectNode throws here, before
            // the soft cast below.
            _projectPackagesFullName = MaintainPackagesInfoCmd.GetProjectPackagesFullName(
                (MetadataProjectNode) hierarchyNode.ProjectMgr);
            _projNode = hierarchyNode.ProjectMgr as MetadataProjectNode;
            _parentNode = hierarchyNode;
            _studioContext = hierarchyNode.GetStudioContext();
            _folderNameIsNotNull = _projNode.Package.CurrentEnv == StudioEnv.IStudio ? "编码不能为空." : "包名称不能为空.";
            _folderNameIsInvalidChar = _projNode.Package.CurrentEnv == StudioEnv.IStudio
                                           ? "编码包涵无效字符\"{0}\"."
                                           : "包名称包涵无效字符\"{0}\".";
            _folderNameIsExist = _projNode.Package.CurrentEnv == StudioEnv.IStudio ? "编码\"{0}\"已存在." : "节点\"{0}\"已存在.";

            _multilanguageNotNull = _projNode.Package.CurrentEnv == StudioEnv.IStudio ? "目录名称不能为空." : "";

            // In IStudio the code box starts empty because the alias generates it; elsewhere it is
            // prefilled with the current folder name, which fires TextChanged and validates.
            txtFolderName.Text = _projNode.Package.CurrentEnv == StudioEnv.IStudio ? "" : _folderName;

            switch (_operationType)
            {
                case PackageOperationType.Add:
                    _newPackageNameSpace = hierarchyNode.GetNameSpace();
                    String fullName;
                    // For the project node the siblings are the entries of the directory that
                    // contains the project file; for a folder node they are the folder's own
                    // entries.
                    if (hierarchyNode is ProjectNode)
                    {
                        fullName = Path.GetDirectoryName(hierarchyNode.Url).TrimEnd(Path.DirectorySeparatorChar);
                    }
                    else
                    {
                        fullName = hierarchyNode.Url.TrimEnd(Path.DirectorySeparatorChar);
                    }
                    Array.ForEach(Directory.GetFileSystemEntries(fullName), item =>
                        {
                            _existPackageNames.Add(Path.GetFileName(item).ToLower().Split('.').First());
                        });
                    break;
                case PackageOperationType.Rename:
                    String ns = hierarchyNode.GetNameSpace();

                    // Rename looks at the entries of the parent directory instead, because the
                    // siblings of the renamed folder are the ones that matter.
                    fullName = hierarchyNode.Url.TrimEnd(Path.DirectorySeparatorChar);
                    String dir = Path.GetDirectoryName(fullName);

                    Array.ForEach(Directory.GetFileSystemEntries(dir), item =>
                        {
                            _existPackageNames.Add(Path.GetFileName(item).ToLower().Split('.').First());
                        });
                    // Removing the folder's own name lets the user keep the current name without a
                    // duplicate error.
                    _existPackageNames.Remove(folderName.ToLower());
                    _projectPackagesFullName.Remove(ns);
                    // Dropping the last segment gives the parent namespace, for example
                    // "Root.Sales.Orders" becomes "Root.Sales", under which the renamed item is
                    // stored.
                    _newPackageNameSpace = ns.Remove(ns.LastIndexOf('.'));
                    break;
            }

            // Runs with the display-name check off, and before the alias is bound; in IStudio,
            // InitIStudioFormStyle then disables OK and shows the alias message anyway.
            ValidatePackageName();
            InitUIControlInfo();
        }

        /// <summary>
        /// Used only outside IStudio: alias changes revalidate without the display-name check.
        /// </summary>
        private void BindingField_MapChanged(object sender, MapChangedEventArgs e)
        {
            ValidatePackageName();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Only the named handler can be detached here.
            if (multiLanguageEditorCtrl1.BindingField != null)
            {
                multiLanguageEditorCtrl1.BindingField.MapChanged -= BindingField_MapChanged;
            }
            base.OnClosed(e);
        }

        private void InitUIControlInfo()
        {

            String packageFullName = MaintainPackagesInfoCmd.GetPackageFullName(_projNode);
            // When no package info object exists, no alias is bound and OK saves nothing, though
            // the button's DialogResult still closes the dialog as OK.
            packagesInfo = _studioContext.Engine.TryGetObject<IPackagesInfo>(packageFullName);
            multiLanguageEditorCtrl1.Context = _studioContext;
            if (packagesInfo != null)
            {
                // Uses the original _folderName, so a rename finds the existing item; for example,
                // namespace "Root.Sales" and folder "Orders" give "Root.Sales.Orders".
                String newItemFullName = String.Format("{0}.{1}", _newPackageNameSpace, _folderName);

                if (packagesInfo.MultilangualFields.Any(packageItem => packageItem.FullName.Equals(newItemFullName)))
                {
                    // An existing entry's alias is reused, so the editor shows the stored names.
                    multiLanguageEditorCtrl1.BindingField =
                        (MultilingualField)packagesInfo.MultilangualFields.Where(packageItem => packageItem.FullName.Equals(newItemFullName))
                                    .First().Alias;
                }
                else
                {
                    MultilingualField alias = new MultilingualField();
                    alias.DefaultNotifyEnabled = true;

                    multiLanguageEditorCtrl1.BindingField = alias;
                }
            }

            if (_projNode.Package.CurrentEnv == StudioEnv.IStudio)
            {
                InitIStudioFormStyle();
            }
            else
            {
                if (multiLanguageEditorCtrl1.BindingField != null)
                {
                    // Removing before adding keeps the handler attached once even if
                    // LoadParameters runs more than once.
                    multiLanguageEditorCtrl1.BindingField.MapChanged -= BindingField_MapChanged;
                    multiLanguageEditorCtrl1.BindingField.MapChanged += BindingField_MapChanged;
                }
            }

        }

        private void InitIStudioFormStyle()
        {
            btnOk.Enabled = false;
            lblTipInfo.Text = _multilanguageNotNull;
            this.Text = "目录名称输入框";
            lblFolderName.Text = "编   码:";
            lblMultiLanguage.Text = "目录名称:";

            // Adding a control that is already in the table moves it to the new cell, so these
            // four calls swap rows 1 and 2 to put the display name on top.
            tableLayoutPanel1.Controls.Add(this.lblFolderName, 0, 2);
            tableLayoutPanel1.Controls.Add(this.txtFolderName, 1, 2);
            tableLayoutPanel1.Controls.Add(this.lblMultiLanguage, 0, 1);
            tableLayoutPanel1.Controls.Add(this.multiLanguageEditorCtrl1, 1, 1);

            multiLanguageEditorCtrl1.Focus();
            // The tab order is swapped to match the new row order.
            int i = txtFolderName.TabIndex;
            txtFolderName.TabIndex = multiLanguageEditorCtrl1.TabIndex;
            multiLanguageEditorCtrl1.TabIndex = i;
            if (multiLanguageEditorCtrl1.BindingField != null)
            {
                multiLanguageEditorCtrl1.BindingField.MapChanged -= BindingField_MapChanged;
                // A lambda cannot be removed later, so OnClosed cannot detach this handler.
                // Setting the text also fires TextChanged, which validates again.
                multiLanguageEditorCtrl1.BindingField.MapChanged += (object sender, MapChangedEventArgs e) =>
                    {
                        ValidatePackageName(true);
                        txtFolderName.Text = PinyinHelper.GetPascalPinyin(
                            multiLanguageEditorCtrl1.BindingField.GetValue(
                                System.Globalization.CultureInfo.CurrentCulture));
                    };
            }

        }
        #endregion

        /// <summary>
        /// The grid is not revalidated here; OK is only enabled when the last validation passed.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (packagesInfo != null)
            {
                MaintainPackagesInfoCmd.AddRootNamespace(packagesInfo, _projNode);
                String packageFullName = txtFolderName.Text;
                if (!String.IsNullOrEmpty(_newPackageNameSpace))
                {
                    // The name is qualified with the namespace chosen in LoadParameters, for
                    // example "Root.Sales" plus "Orders"; with an empty namespace the bare name is
                    // used.
                    packageFullName = String.Format("{0}.{1}", _newPackageNameSpace, txtFolderName.Text);
                }

                if (!packagesInfo.MultilangualFields.Any(packageItem => packageItem.FullName.Equals(packageFullName)))
                {
                    IPackageItemInfo packageItemInfo = new PackageItemInfo
                        {
                            Name = txtFolderName.Text,
                            FullName = packageFullName
                        };
                    ((AbstractMetadataObject) packageItemInfo).Alias = multiLanguageEditorCtrl1.BindingField;
                    // The ShowInModuleTree flag is set only on newly created items; existing items
                    // keep their ExtData.
                    packageItemInfo.ExtData.SetValue("ShowInModuleTree", "true");
                    packagesInfo.MultilangualFields.Add(packageItemInfo);

                    _projectPackagesFullName.Add(packageFullName);
                }
                else
                {
                    // An existing item with the same full name only has its alias replaced.
                    packagesInfo.MultilangualFields.Where(packageItem => packageItem.FullName.Equals(packageFullName))
                                .First().Alias = multiLanguageEditorCtrl1.BindingField;

                    _projectPackagesFullName.Add(packageFullName);
                }
                // The list passed in here always holds the new full name and, after a rename, no
                // longer holds the old namespace removed in LoadParameters.
                MaintainPackagesInfoCmd.RemoveRedundancyPackagesInfo(_projectPackagesFullName.ToArray(), packagesInfo);

                _studioContext.Engine.SaveObject(packagesInfo);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The button's DialogResult already ends a modal dialog; Close also covers a dialog
            // shown modelessly.
            Close();
        }
    }
}
