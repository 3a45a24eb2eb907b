/*
 * Creates metadata project nodes for the package, gives each the package's service provider and
 * adds it to the package's project list. Before delegating to the base factory, it rewrites the
 * project name to end in ".Metadata.mdproj", points the location at a matching folder, and unloads
 * any held build project when flags mark a reload. A one-second Windows Forms timer, once started,
 * runs the Properties command a single time for the most recently created project and then stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using log4net;


using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio;
using VALRELIO.Studio.Common.Context;
using log4net.Config;
using VALRELIO.Runtime.Core;

using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// 元数据项目工厂，用于创建项目
    /// </summary>

    [System.Runtime.InteropServices.Guid("B4F86300-037A-42D3-9A39-3E6628BB3C46")]
    public class MetadataProjectFactory : ProjectFactory
    {
        private DesignerPackage _package;
        private MetadataProjectNode _projectNode;
        public MetadataProjectFactory( DesignerPackage package)
            : base(package)
        {
            this._package = package;
            // A Windows Forms timer ticks on the UI thread, every 1000 ms once started.
            _timer = new Timer();
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Interval = 1000;
        }
		
        /// <summary>
        /// 创建元数据项目
        /// </summary>
        /// <returns></returns>
        protected override ProjectNode CreateProject()
        {
            // Each call replaces _projectNode, so the timer acts only on the latest project.
            this._projectNode = new MetadataProjectNode( this._package);
            this._projectNode.SetSite((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)((System.IServiceProvider)this._package).GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)));
			_package.MetadataProjects.Add(_projectNode);

            return this._projectNode;

        }
		

       	private static readonly ILog log = LogManager.GetLogger(typeof(MetadataProjectFactory)); 
		/// <summary>
		/// 创建项目的方法，如果创建带中继器中继器的METAPROJ，那么将会重定向到虚节点下
		/// </summary>
        /// <param name="fileName">文件名称</param>
        /// <param name="location">物理存放位置</param>
        /// <param name="name">项目名称</param>
        /// <param name="flags">取值为0或"2"，为"2"时表示该项目被Unload过</param>
        /// <param name="projectGuid">项目GUID</param>
        /// <param name="project">可以操作的项目指针</param>
        /// <param name="canceled">是否取消创建，一般用于校验等处理</param>      
        protected override void CreateProject(string fileName, string location, string name, uint flags, ref Guid projectGuid, out IntPtr project, out int canceled)
		{
            log.Info("create project node start");
            // "Foo.mdproj" becomes "Foo.Metadata.mdproj"; a name ending in neither form is left
            // unchanged.
            if (!(string.IsNullOrEmpty(name)))
            {
                if (!(name.EndsWith(".Metadata.mdproj")))
                {
                    name = name.Replace(".mdproj", ".Metadata.mdproj");
                }
                if (!(string.IsNullOrEmpty(location)))
                {
                    // Location is cut at the last occurrence of the name's first segment and gets
                    // the name minus its extension; "C:\Work\Foo\" with "Foo.Metadata.mdproj"
                    // becomes "C:\Work\Foo.Metadata\".
                    int cut = location.LastIndexOf(name.Split(new char[] { '.' }).First());
                    int dot = name.LastIndexOf('.');
                    if (cut >= 0 && dot >= 0)
                    {
                        location = location.Remove(cut) + name.Remove(dot) + "\\";
                    }
                }
            }
            //重新打开项目，需要释放BuildProject、Project引用
            if ((2 == flags) && (BuildEngine != null) && (BuildProject != null))
            {
                BuildEngine.UnloadProject(this.BuildProject);
                BuildEngine.UnloadProject(this.BuildProject.Xml);
                BuildProject = null;
            }

            base.CreateProject(fileName, location, name, flags, ref projectGuid, out project, out canceled);
			
            log.Info("create project node finish");  

          }
        private Timer _timer;
        /// <summary>
        /// 计时器触发时执行一次属性命令
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {

            // Runs the Properties command once, then clears the node so later ticks do nothing.
            if (_projectNode != null)  //如果项目节点不为null 则执行属性命令
            {
                DTE2 dte = DesignerPackage.Instance.DTE2;
                dte.ExecuteCommand("ClassViewContextMenus.ClassViewMultiselectProjectreferencesItems.Properties", "");

                _projectNode = null;
            }
            // The timer stops after the first tick whether or not a project was pending.
            _timer.Stop();//--触发一次后可以停止计时器
        }
    }
    }
