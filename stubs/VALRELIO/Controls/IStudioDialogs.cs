// Stand-in for the maker's IStudio dialogs and wizards (VALRELIO.Studio.Controls.IStudio.Wizard.*/.Option/.Navigator): new solution, new project, import module, options, page selection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.Common.Wizard;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Extensibility.Service;

namespace VALRELIO.Studio.Controls.IStudio.Wizard.NewSolution
{
    /// <summary>
    /// 新建实施方案时的输入校验：置 Pass = false 并给出 ErrorMsg 即拒绝
    /// </summary>
    public class NewTSlnDialogChangedEventArgs : EventArgs
    {
        public NewTSlnDialogChangedEventArgs()
        {
            Pass = true;
        }

        public bool Pass { get; set; }

        public string ErrorMsg { get; set; }
    }

    /// <summary>
    /// 新建实施方案：名称、位置、项目前缀编码与名称、说明
    /// </summary>
    public class NewTSlnDialog : StudioForm
    {
        private readonly TextBox _name;
        private readonly TextBox _dir;
        private readonly TextBox _prefixCode;
        private readonly TextBox _prefixName;
        private readonly TextBox _description;

        public NewTSlnDialog()
        {
            this.Text = "新建实施方案";
            this.Size = new Size(480, 260);
            var table = AddFieldTable();
            _name = AddTextField(table, "SolutionName", "方案名称:");
            _dir = AddTextField(table, "SolutionDir", "位置:");
            _prefixCode = AddTextField(table, "ProjPrefixCode", "项目前缀编码:");
            _prefixName = AddTextField(table, "ProjPrefixName", "项目前缀名称:");
            _description = AddTextField(table, "SolutionDescription", "说明:");
            AddOkCancel(CheckInput);
        }

        public event EventHandler<NewTSlnDialogChangedEventArgs> ValidateInput;

        public string SolutionName
        {
            get { return _name.Text.Trim(); }
        }

        public string SolutionDir
        {
            get { return _dir.Text.Trim(); }
        }

        public string ProjPrefixCode
        {
            get { return _prefixCode.Text.Trim(); }
        }

        public string ProjPrefixName
        {
            get { return _prefixName.Text.Trim(); }
        }

        public string SolutionDescription
        {
            get { return _description.Text.Trim(); }
        }

        private bool CheckInput()
        {
            string error = null;
            if (SolutionName.Length == 0)
            {
                error = "方案名称不能为空";
            }
            else if (SolutionName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                error = string.Format("方案名称 [{0}] 含有不能用于文件名的字符", SolutionName);
            }
            else if (SolutionDir.Length == 0)
            {
                error = "位置不能为空";
            }
            else if (Directory.Exists(Path.Combine(SolutionDir, SolutionName)) && Directory.EnumerateFileSystemEntries(Path.Combine(SolutionDir, SolutionName)).Any())
            {
                error = string.Format("目录 [{0}] 已存在且不为空", Path.Combine(SolutionDir, SolutionName));
            }
            else if (ProjPrefixCode.Length == 0 || !ProjPrefixCode.Split('.').All(NameChecks.IsIdentifier))
            {
                error = "项目前缀编码不能为空，且只能由字母、数字、下划线和点组成";
            }
            else if (ProjPrefixName.Length == 0)
            {
                error = "项目前缀名称不能为空";
            }
            if (error == null && ValidateInput != null)
            {
                var e = new NewTSlnDialogChangedEventArgs();
                ValidateInput(this, e);
                if (!e.Pass)
                {
                    error = e.ErrorMsg ?? "输入不正确";
                }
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

namespace VALRELIO.Studio.Controls.IStudio.Option
{
    /// <summary>
    /// 维护选项：应用安装目录和应用地址（主机:端口）
    /// </summary>
    public class MaintainOptionDialog : StudioForm
    {
        private readonly TextBox _setupDir;
        private readonly TextBox _url;

        public MaintainOptionDialog(string appInstallPath, string applicationUrl)
        {
            this.Text = "维护选项";
            this.Size = new Size(480, 160);
            var table = AddFieldTable();
            _setupDir = AddTextField(table, "ApplicationSetupDir", "应用安装目录:");
            _setupDir.Text = appInstallPath;
            _url = AddTextField(table, "ApplicationUrl", "应用地址(主机:端口):");
            _url.Text = applicationUrl;
            AddOkCancel(CheckInput);
        }

        public string ApplicationSetupDir
        {
            get { return _setupDir.Text.Trim(); }
        }

        public string ApplicationUrl
        {
            get { return _url.Text.Trim(); }
        }

        private bool CheckInput()
        {
            string error = null;
            if (ApplicationSetupDir.Length == 0)
            {
                error = "应用安装目录不能为空";
            }
            else if (!Directory.Exists(ApplicationSetupDir))
            {
                error = string.Format("应用安装目录 [{0}] 不存在", ApplicationSetupDir);
            }
            else
            {
                string[] parts = ApplicationUrl.Split(':');
                int port;
                if (parts.Length != 2 || parts[0].Trim().Length == 0 || !int.TryParse(parts[1], out port) || port <= 0 || port > 65535)
                {
                    error = "应用地址应为 主机:端口";
                }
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

namespace VALRELIO.Studio.Controls.IStudio.Wizard.ImportModule
{
    /// <summary>
    /// 勾选导航树上的节点（如业务组件）。树取自解决方案容器，按过滤器隐藏节点；勾选父节点即勾选其子节点
    /// </summary>
    internal class NodeCheckTree : CheckBoxList
    {
        public NodeCheckTree()
            : base("Nodes")
        {
        }

        public void Fill(NodeFilter filter)
        {
            this.Controls.Clear();
            var container = StudioServiceManager.GetService<IStudioSlnContainerService>();
            if (container == null || container.Root == null)
            {
                return;
            }
            AddChildren(container.Root, filter, 0);
        }

        private void AddChildren(INavigatorNode parent, NodeFilter filter, int depth)
        {
            foreach (object item in parent.Nodes)
            {
                var node = item as INavigatorNode;
                // 过滤器按元数据全名判断；没有全名的结构节点（解决方案、解决方案文件夹）总是列出
                if (node == null || (filter != null && !string.IsNullOrEmpty(node.FullName) && !filter(node)))
                {
                    continue;
                }
                CheckBox box = Add(node.FullName ?? node.Name ?? string.Empty, node.DisplayText, depth, false, node);
                box.CheckedChanged += OnCheckedChanged;
                AddChildren(node, filter, depth + 1);
            }
        }

        public INavigatorNode[] CheckedNodes
        {
            get { return CheckedItems.Select(b => (INavigatorNode)b.Tag).ToArray(); }
        }

        /// <summary>
        /// 勾选一个节点即勾选其下所有节点
        /// </summary>
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            var box = (CheckBox)sender;
            var node = (INavigatorNode)box.Tag;
            foreach (CheckBox other in Items)
            {
                if (other != box && IsUnder((INavigatorNode)other.Tag, node))
                {
                    other.Checked = box.Checked;
                }
            }
        }

        private static bool IsUnder(INavigatorNode node, INavigatorNode ancestor)
        {
            for (INavigatorNode p = node.Parent; p != null; p = p.Parent)
            {
                if (p == ancestor)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 选择要导入的业务组件
    /// </summary>
    public class ImportModuleDialog : StudioForm
    {
        private readonly NodeCheckTree _tree;

        public ImportModuleDialog()
        {
            this.Text = "导入业务组件";
            this.Size = new Size(460, 480);
            _tree = new NodeCheckTree();
            this.Controls.Add(_tree);
            AddOkCancel(CheckInput);
        }

        public void InitData(NodeFilter filter)
        {
            _tree.Fill(filter);
        }

        public INavigatorNode[] CheckedNodes
        {
            get { return _tree.CheckedNodes; }
        }

        private bool CheckInput()
        {
            if (CheckedNodes.Length == 0)
            {
                UIUtils.ShowPrompt("请至少选择一个业务组件");
                return false;
            }
            return true;
        }
    }
}

namespace VALRELIO.Studio.Controls.IStudio.Wizard.NewProject
{
    /// <summary>
    /// 新项目的编码、名称、说明
    /// </summary>
    public class ProjectInfo
    {
        public string Code { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// 新建项目向导：编码、名称、说明；完成前由 ValidateWizardData 校验
    /// </summary>
    public class NewProjectWizard : StudioForm
    {
        private readonly ProjectInfo _info = new ProjectInfo();
        private readonly TextBox _code;
        private readonly TextBox _name;
        private readonly TextBox _description;

        public NewProjectWizard()
        {
            this.Text = "新建项目";
            this.Size = new Size(460, 190);
            var table = AddFieldTable();
            _code = AddTextField(table, "Code", "项目编码:");
            _name = AddTextField(table, "DisplayName", "项目名称:");
            _description = AddTextField(table, "Description", "说明:");
            AddOkCancel(CheckInput);
        }

        public event EventHandler<WizardValidateEventArgs> ValidateWizardData;

        public ProjectInfo ProjectInfo
        {
            get
            {
                _info.Code = _code.Text.Trim();
                _info.DisplayName = _name.Text.Trim();
                _info.Description = _description.Text.Trim();
                return _info;
            }
        }

        private bool CheckInput()
        {
            string error = null;
            if (ValidateWizardData != null)
            {
                var e = new WizardValidateEventArgs();
                ValidateWizardData(this, e);
                if (!e.Pass)
                {
                    error = e.ErrorMsg ?? "输入不正确";
                }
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

namespace VALRELIO.Studio.Controls.IStudio.Wizard.Materialized
{
    using VALRELIO.Studio.Controls.IStudio.Wizard.ImportModule;
    using VALRELIO.Studio.Controls.IStudio.Wizard.NewProject;

    /// <summary>
    /// 修改标准产品的项目：另外勾选要从标准产品导入的业务组件
    /// </summary>
    public class NewModifyProjectWizard : NewProjectWizard
    {
        private readonly NodeCheckTree _tree;

        public NewModifyProjectWizard(NodeFilter filter)
        {
            this.Text = "新建修改标准产品项目";
            this.Size = new Size(460, 480);
            _tree = new NodeCheckTree();
            this.Controls.Add(_tree);
            _tree.BringToFront();
            var fields = this.Controls.OfType<TableLayoutPanel>().FirstOrDefault();
            if (fields != null)
            {
                fields.Dock = DockStyle.Top;
                fields.AutoSize = true;
            }
            _tree.Fill(filter);
        }

        public INavigatorNode[] SelectedNodes
        {
            get { return _tree.CheckedNodes; }
        }
    }

    /// <summary>
    /// 新增（插件）项目
    /// </summary>
    public class NewAddinProjectWizard : NewProjectWizard
    {
        public NewAddinProjectWizard()
        {
            this.Text = "新建项目";
        }
    }
}

namespace VALRELIO.Studio.Controls.IStudio.Navigator
{
    /// <summary>
    /// 从业务表单的多个页面中选择一个
    /// </summary>
    public class PageSelectDialog : StudioForm
    {
        private readonly ListBox _pages;
        private IBizPageBaseInfo[] _items = new IBizPageBaseInfo[0];

        public PageSelectDialog()
        {
            this.Text = "选择页面";
            this.Size = new Size(400, 320);
            _pages = new ListBox();
            _pages.Name = "Pages";
            _pages.Dock = DockStyle.Fill;
            _pages.DoubleClick += delegate
            {
                if (CheckInput())
                {
                    this.DialogResult = DialogResult.OK;
                }
            };
            this.Controls.Add(_pages);
            AddOkCancel(CheckInput);
        }

        public void InitData(IBizPageBaseInfo[] pages)
        {
            _items = pages ?? new IBizPageBaseInfo[0];
            _pages.Items.Clear();
            foreach (var page in _items)
            {
                _pages.Items.Add(string.IsNullOrEmpty(page.Namespace) ? page.Name : page.Namespace + "." + page.Name);
            }
            if (_items.Length > 0)
            {
                _pages.SelectedIndex = 0;
            }
        }

        public IBizPageBaseInfo GetSelectPage()
        {
            int index = _pages.SelectedIndex;
            return index >= 0 && index < _items.Length ? _items[index] : null;
        }

        private bool CheckInput()
        {
            if (_pages.SelectedIndex < 0)
            {
                UIUtils.ShowPrompt("请选择一个页面");
                return false;
            }
            return true;
        }
    }
}
