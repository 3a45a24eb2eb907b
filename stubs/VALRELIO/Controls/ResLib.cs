// Stand-in for the maker's page resource-library controls (VALRELIO.Studio.Controls.Editor.Page.ResLib): the project's action/function library lists and copying them to the web site.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Controls.Common;

namespace VALRELIO.Studio.Controls.Editor.Page.ResLib
{
    /// <summary>
    /// 资源库中的一项
    /// </summary>
    public class ResModel
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 资源库：若干资源项
    /// </summary>
    public class Reslibrary
    {
        private readonly List<ResModel> _lib = new List<ResModel>();

        public List<ResModel> Lib
        {
            get { return _lib; }
        }
    }

    /// <summary>
    /// 取得元数据所属工程的资源库
    /// </summary>
    public interface IStudioUIResLibService
    {
        Reslibrary GetUIResLib(IRootMetadataObject rootMetadataObject, string propName);
    }

    /// <summary>
    /// 工程的一个资源库列表（逗号分隔的名称），每行一个名称，改动后以逗号连接交给 OnEdited
    /// </summary>
    public class ResLibForProjectCtrl : StudioUserControl
    {
        public delegate void Edited(string value);

        private readonly DataGridView _grid;
        private bool _filling;

        public ResLibForProjectCtrl()
        {
            _grid = new DataGridView();
            _grid.Name = "Grid";
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = true;
            _grid.AllowUserToDeleteRows = true;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("Name", "名称");
            _grid.CellValueChanged += delegate { RaiseEdited(); };
            _grid.RowsRemoved += delegate { RaiseEdited(); };
            this.Controls.Add(_grid);
        }

        public event Edited OnEdited;

        public void InitGrid(string value)
        {
            _filling = true;
            try
            {
                _grid.Rows.Clear();
                foreach (string name in Split(value))
                {
                    _grid.Rows.Add(name);
                }
            }
            finally
            {
                _filling = false;
            }
        }

        /// <summary>
        /// 当前列表，以逗号连接
        /// </summary>
        public string Value
        {
            get
            {
                var names = new List<string>();
                foreach (DataGridViewRow row in _grid.Rows)
                {
                    if (row.IsNewRow)
                    {
                        continue;
                    }
                    string name = Convert.ToString(row.Cells[0].Value).Trim();
                    if (name.Length > 0)
                    {
                        names.Add(name);
                    }
                }
                return string.Join(",", names.ToArray());
            }
        }

        private void RaiseEdited()
        {
            if (!_filling && OnEdited != null)
            {
                OnEdited(Value);
            }
        }

        internal static IEnumerable<string> Split(string value)
        {
            return (value ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
        }
    }

    /// <summary>
    /// 工程属性页上的资源库：动作库和函数库两页
    /// </summary>
    public class ResLibTabCtrl : StudioUserControl
    {
        public ResLibForProjectCtrl resCtrlAction;
        public ResLibForProjectCtrl resCtrlFunction;

        public ResLibTabCtrl()
        {
            var tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            resCtrlAction = new ResLibForProjectCtrl();
            resCtrlAction.Name = "resCtrlAction";
            resCtrlAction.Dock = DockStyle.Fill;
            resCtrlFunction = new ResLibForProjectCtrl();
            resCtrlFunction.Name = "resCtrlFunction";
            resCtrlFunction.Dock = DockStyle.Fill;
            var actionPage = new TabPage("动作库");
            actionPage.Controls.Add(resCtrlAction);
            var functionPage = new TabPage("函数库");
            functionPage.Controls.Add(resCtrlFunction);
            tabs.TabPages.Add(actionPage);
            tabs.TabPages.Add(functionPage);
            this.Controls.Add(tabs);
        }

        public StudioContext Context { get; set; }
    }

    /// <summary>
    /// 资源库文件的处理
    /// </summary>
    public static class ResLibHelper
    {
        /// <summary>
        /// 在资源目录中找出各动作库的脚本文件（文件名为库名，或库名目录下的文件），复制到站点的 ResLib 目录；返回复制出的文件
        /// </summary>
        public static List<string> CopyActionsToWebSite(StudioContext context, string actions, string webSiteDir)
        {
            var copied = new List<string>();
            var roots = new List<string>();
            if (context != null)
            {
                roots.AddRange(context.ResourcePaths);
                roots.Add(context.UserResourcePath);
                roots.Add(context.SysResourcePath);
            }
            roots = roots.Where(r => !string.IsNullOrEmpty(r) && Directory.Exists(r)).Distinct().ToList();
            string target = Path.Combine(webSiteDir, "ResLib");
            foreach (string lib in ResLibForProjectCtrl.Split(actions))
            {
                foreach (string file in FindLibFiles(roots, lib))
                {
                    Directory.CreateDirectory(target);
                    string dest = Path.Combine(target, Path.GetFileName(file));
                    File.Copy(file, dest, true);
                    if (!copied.Contains(dest))
                    {
                        copied.Add(dest);
                    }
                }
            }
            return copied;
        }

        private static IEnumerable<string> FindLibFiles(IEnumerable<string> roots, string lib)
        {
            foreach (string root in roots)
            {
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string dirName = Path.GetFileName(Path.GetDirectoryName(file));
                    if (string.Equals(Path.GetFileNameWithoutExtension(file), lib, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(dirName, lib, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return file;
                    }
                }
            }
        }
    }
}
