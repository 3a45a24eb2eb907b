/*
 * Finds the files that code generation produced from a selected metadata node and opens the one
 * the user wants. CommandExecute asks GetGenerateFileNames for candidate paths. That method builds
 * a business project directory from the metadata project folder and the node's namespace, or a web
 * page directory from the node's full name, and then adds file names that depend on the metadata
 * type. An optional CommandParam keeps only paths with a given ending. A single match opens
 * directly, while several are offered in a selection dialog. LocateTargetNode then searches the
 * paired non-metadata projects in Solution Explorer, opens the file there, or tells the user it
 * was not found.
 */
using System.IO;
using System.Linq;
using EnvDTE;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Resource;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using System;
using System.Collections.Generic;
using VALRELIO.Studio.Common;
using System.Globalization;
using EnvDTE80;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 定位代码生成文件
    /// </summary>
    internal class LocateGenerateFileCmd : NodeCommandBase
    {
        #region 常量定义

        /// <summary>
        /// These three postfixes pair projects by name. A metadata project ending in ".Metadata"
        /// maps to the project with the same prefix ending in ".Biz" or ".WebSite", both when
        /// building folder paths and when matching project names in LocateTargetNode.
        /// </summary>
        private const string META_POSTFIX = ".Metadata";

        private const string BIZ_POSTFIX = ".Biz";

        private const string WEB_POSTFIX = ".WebSite";

        /// <summary>
        /// C#后缀
        /// </summary>
        public const string CS_EXTENSION = ".cs";

        /// <summary>
        /// Resx后缀
        /// </summary>
        public const string RESX_EXTENSION = ".resx";

        /// <summary>
        /// WebForm页面后缀
        /// </summary>
        public const string ASPX_EXTENSION = ".aspx";

        /// <summary>
        /// JavaScript后缀
        /// </summary>
        public const string JS_EXTENSION = ".js";

        /// <summary>
        /// SyleSheet后缀
        /// </summary>
        public const string CSS_EXTENSION = ".css";

        /// <summary>
        /// 实体生成文件目录
        /// </summary>
        public const string ENTITY_FOLDER = "Entities";

        /// <summary>
        /// 服务生成目录
        /// </summary>
        public const string SERVICE_FOLDER = "Services";

        /// <summary>
        /// 资源生成目录
        /// </summary>
        public const string RESOURCE_FOLDERS = "Resources";

        /// <summary>
        /// 命名SQL生成目录
        /// </summary>
        public const string NAMEDSQL_FOLDERS = "Utils";

        /// <summary>
        /// 页面控制器生成目录
        /// </summary>
        public const string PAGE_CONTROLLER_FOLDERS = "Controllers";

        /// <summary>
        /// 页面资源生成目录
        /// </summary>
        public const string PAGE_APPLOCALRESOURCES_FOLDERS = "App_LocalResources";

        /// <summary>
        /// 生成文件Service间隔符
        /// </summary>
        public const string INTERVAL_SERVICE = "Service";

        /// <summary>
        /// 生成文件Readonly间隔符
        /// </summary>
        public const string INTERVAL_READONLY = "Readonly";

        /// <summary>
        /// 生成文件UIController间隔符
        /// </summary>
        public const string INTERVAL_UICONTROLLER = "UIController";

        #endregion 常量定义

        /// <summary>
        /// 获取菜单命令ID
        /// </summary>
        /// <returns></returns>
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidLocateGenerateFile;
        }

        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            // Only the listed node types show the command as enabled; every other node type hides
            // the menu item instead of greying it out.
            switch (nodeType)
            {
                case MetadataNodeType.Entity:
                case MetadataNodeType.BizForm:
                case MetadataNodeType.BizPage:
                case MetadataNodeType.Service:
                case MetadataNodeType.NamedSql:
                case MetadataNodeType.Resource:
                case MetadataNodeType.Command:
                case MetadataNodeType.Report:
                    return QueryStatusResult.ENABLED | QueryStatusResult.SUPPORTED;
                default:
                    return QueryStatusResult.INVISIBLE;
            }
        }

        #region 重载方法

        protected override void CommandExecute()
        {
            if (this.TargetNode == null) return;

            // Only a MetadataFileNode carries the MetadataFullName and MetadataType that the path
            // building needs, so any other node does nothing.
            MetadataFileNode metadataFileNode = this.TargetNode as MetadataFileNode;
            if (metadataFileNode == null) return;

            string[] fileNames = GetGenerateFileNames(metadataFileNode);
            // A null result means the short name was empty or the metadata project folder does not
            // end in ".Metadata"; in both cases the command stops without a prompt.
            if (fileNames == null) return;
            if (this.CommandParam != null && !string.IsNullOrEmpty(this.CommandParam.ToString()))
            {
                // The parameter is matched with EndsWith against the full path, so ".js" keeps
                // only the script of a BizPage and drops its .aspx and controller paths.
                fileNames = fileNames.Where(fileName => fileName.EndsWith(this.CommandParam.ToString())).ToArray();
            }

            // An empty list returns silently; the "not found" prompt only appears after a concrete
            // path was tried.
            if (fileNames.Length == 0)
                return;
            else if (fileNames.Length == 1)
            {
                LocateTargetNode(fileNames.First());
            }
            else
            {
                using (GenerateFileSelectDialog dlg = new GenerateFileSelectDialog(fileNames))
                {
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string targetFileName = dlg.Result;
                        // An empty Result after OK means no row was picked, so nothing is opened.
                        if (!string.IsNullOrEmpty(targetFileName))
                        {
                            LocateTargetNode(targetFileName);
                        }
                    }
                }
            }
        }

        #region 私有方法

        /// <summary>
        /// 获取生成文件的文件名列表
        /// </summary>
        /// <param name="metadataFileNode"></param>
        /// <returns></returns>
        private string[] GetGenerateFileNames(MetadataFileNode metadataFileNode)
        {
            string fileName = "";
            List<string> filePathList = new List<string>();
            string currentProjectRootDir = metadataFileNode.ProjectMgr.ProjectFolder;
            // The short name is the last dot-separated segment of the full name; for example
            // "Shop.Sales.Order" gives "Order".
            string shortFileName = metadataFileNode.MetadataFullName.Split('.').LastOrDefault();
            if (string.IsNullOrEmpty(shortFileName)) return null;
            // This directory already includes the namespace subfolders, e.g. "...\Shop.Biz\Sales";
            // the type-specific folder and file name are appended below.
            string tagBizProjectDir = this.GetTargetBizProjectDir(currentProjectRootDir);
            if (string.IsNullOrEmpty(tagBizProjectDir)) return null;

            // For a BizPage, the controller path is added only when the node generates a
            // controller, and the .aspx/.js paths only when a web directory can be derived.
            if (metadataFileNode.MetadataType == RootObjectType.BizPage)
            {
                if (metadataFileNode.GenerateController())
                {
                    // For example "Order" gives "OrderUIController.cs" under the Controllers
                    // folder of the business directory.
                    fileName = string.Format("{0}{1}{2}", shortFileName, INTERVAL_UICONTROLLER, CS_EXTENSION);
                    filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, PAGE_CONTROLLER_FOLDERS, fileName));
                }

                string tagWebProjectDir = this.GetTargetWebProjectDir(currentProjectRootDir);
                if (!string.IsNullOrEmpty(tagWebProjectDir))
                {
                    this.CreatePageWebTagFiePath(tagWebProjectDir, metadataFileNode, ref filePathList);
                }
                
            }
            else
            {
                switch (metadataFileNode.MetadataType)
                {
                    case RootObjectType.Command:
                        // A Command maps to a single "<name>.cs" in the Entities folder, the same
                        // pattern that BizForm and BizXform use below.
                        fileName = string.Format("{0}{1}", shortFileName, CS_EXTENSION);
                        filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, ENTITY_FOLDER, fileName));
                        break;
                    case RootObjectType.Entity:
                        this.CreateEntityTagFiePath(tagBizProjectDir, shortFileName, ref filePathList);
                        break;
                    case RootObjectType.Service:
                        fileName = string.Format("{0}{1}{2}", shortFileName, INTERVAL_SERVICE, CS_EXTENSION);
                        filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, SERVICE_FOLDER, fileName));
                        break;
                    case RootObjectType.NamedSql:
                        // For a NamedSql, "Utils" is used both as the file name suffix and as the
                        // folder, e.g. "Query" gives "Utils\QueryUtils.cs".
                        fileName = string.Format("{0}{1}{2}", shortFileName, NAMEDSQL_FOLDERS, CS_EXTENSION);
                        filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, NAMEDSQL_FOLDERS, fileName));
                        break;
                    case RootObjectType.Resource:
                        // Resources recompute the business directory without namespace subfolders,
                        // so every .resx path sits in the Resources folder at the root of the
                        // business project.
                        tagBizProjectDir = this.GetTargetBizProjectDir(currentProjectRootDir, true);
                        this.CreateResourceTagFiePath(tagBizProjectDir, metadataFileNode, ref filePathList);
                        break;
                    case RootObjectType.BizForm:
                    case RootObjectType.BizXform:                 
                        fileName = string.Format("{0}{1}", shortFileName, CS_EXTENSION);
                        filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, ENTITY_FOLDER, fileName));
                        break;
                    // Types without a case add nothing, so an empty array is returned and
                    // CommandExecute stops at its length check.
                    default:
                        break;
                }
            }          

            return filePathList.ToArray();
        }

        /// <summary>
        /// 查询目标节点,并定位
        /// </summary>
        /// <param name="targetFileName"></param>
        private void LocateTargetNode(string targetFileName)
        {
            // This flag is set inside the enumeration callback and read after it, to decide
            // whether to show the missing-file prompt.
            bool isExistTarget = false;
            // Without an open solution no project is searched and the user goes straight to the
            // prompt.
            if (this.Package.DTE2.Solution != null && this.Package.DTE2.Solution.IsOpen)
            {
                // UIHierarchyItems is 1-based, so Item(1) is the solution's root node in Solution
                // Explorer.
                UIHierarchyItem solutionIIem = this.Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                solutionIIem.EnumChildProjectUIHierarchyItem((uiHierarchyItem) =>
                {
                    Project project = uiHierarchyItem.GetProjectIntf();
                    if (!project.IsMetadataProject())
                    {
                        // For example a caption of "Shop.Metadata" makes the projects named
                        // "Shop.Biz" and "Shop.WebSite" the only candidates; the other projects
                        // are skipped.
                        string metaProjectName = this.TargetNode.ProjectMgr.Caption;
                        if (project.Name == metaProjectName.Replace(META_POSTFIX, BIZ_POSTFIX) || 
                            project.Name == metaProjectName.Replace(META_POSTFIX, WEB_POSTFIX))
                        {
                            // The search uses the full path built by GetGenerateFileNames, so the
                            // path must match the item's location in the project.
                            ProjectItem targetITem = project.ProjectItems.FindProjectItemByFile(targetFileName);
                            if (targetITem != null)
                            {
                                // The file is opened in its primary view and activated first, so
                                // that LocateSolutionItemCmd can then select that active document
                                // in Solution Explorer.
                                targetITem.Open(EnvDTE.Constants.vsViewKindPrimary).Document.Activate();
                                //定位到解决方案中当前选中的项
                                LocateSolutionItemCmd locateCmd = new LocateSolutionItemCmd();
                                locateCmd.Invoke();
 
                                isExistTarget = true;
                                // The callback returns true once the file is found and false for
                                // every project that did not contain it.
                                return true;
                            }

                        }
                    }
                    return false; 
                });
            }

            if (!isExistTarget)
            {
                // Only the last path segment is shown, e.g. "Order.cs" rather than the whole
                // directory.
                UIUtils.ShowPrompt(string.Format("目标文件：{0} 不存在，无法定位！", targetFileName.Split(Path.DirectorySeparatorChar).Last()));
            }
 
        }

        /// <summary>
        /// 创建实体标签生成文件
        /// </summary>
        /// <param name="tagBizProjectDir"></param>
        /// <param name="fileName"></param>
        /// <param name="filePathList"></param>
        private void CreateEntityTagFiePath(string tagBizProjectDir, string fileName, ref List<string> filePathList)
        {
            // An entity yields four paths. For "Order" they are Entities\Order.cs,
            // Entities\Order.Readonly.cs, Services\OrderService.cs and
            // Services\OrderService.Readonly.cs.
            string shortFileName = string.Format("{0}{1}",fileName,CS_EXTENSION);
            filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, ENTITY_FOLDER, shortFileName));

            shortFileName = string.Format("{0}.{1}{2}", fileName, INTERVAL_READONLY, CS_EXTENSION);
            filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, ENTITY_FOLDER, shortFileName));

            shortFileName = string.Format("{0}{1}{2}", fileName, INTERVAL_SERVICE, CS_EXTENSION);
            filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, SERVICE_FOLDER, shortFileName));

            shortFileName = string.Format("{0}{1}.{2}{3}", fileName, INTERVAL_SERVICE, INTERVAL_READONLY, CS_EXTENSION);
            filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, SERVICE_FOLDER, shortFileName));

        }

        /// <summary>
        /// 创建资源标签生成文件
        /// </summary>
        /// <param name="tagBizProjectDir"></param>
        /// <param name="metadataFileNode"></param>
        /// <param name="filePathList"></param>
        private void CreateResourceTagFiePath(string tagBizProjectDir, MetadataFileNode metadataFileNode, ref List<string> filePathList)
        {
            // The resource object is looked up in the node's studio engine by full name. If it is
            // not an IResourceInfo or has no items, no path is added.
            IResourceInfo resourceItem = metadataFileNode.GetStudioContext().Engine.TryGetObject(metadataFileNode.MetadataFullName) as IResourceInfo;
            if (resourceItem != null && resourceItem.Items.Count > 0)
            {
                List<string> culltures = new List<string>();
                // This collects, across all items, each culture that has a non-empty text, in
                // order of first appearance and without duplicates.
                Array.ForEach(resourceItem.Items.ToArray(), item => this.GetResourceCultureItem(item, ref culltures));
                foreach (var item in culltures)
                {
                    // The full metadata name is kept here, not the short name; for example
                    // "Shop.Res.Common" with culture "zh-CN" gives "Shop.Res.Common.zh-CN.resx".
                    string fileName = string.Format("{0}.{1}{2}", metadataFileNode.MetadataFullName, item, RESX_EXTENSION);
                    filePathList.Add(this.GetTargetBizProjectFilePath(tagBizProjectDir, RESOURCE_FOLDERS, fileName));
                }
            }

        }

        /// <summary>
        /// 创建页面WEB生成文件
        /// </summary>
        /// <param name="tagWebProjectDir"></param>
        /// <param name="metadataFileNode"></param>
        /// <param name="filePathList"></param>
        private void CreatePageWebTagFiePath(string tagWebProjectDir, MetadataFileNode metadataFileNode, ref List<string> filePathList)
        {
            // The page directory already ends in the full name as folders, so for
            // "Shop.Pages.OrderList" the files are ...\Shop\Pages\OrderList\OrderList.aspx and
            // OrderList.js.
            string shortFileName = metadataFileNode.MetadataFullName.Split('.').Last();
            string fileName = string.Format("{0}{1}", shortFileName, ASPX_EXTENSION);
            filePathList.Add(this.GetTargetWebProjectFilePath(tagWebProjectDir, fileName));

            fileName = string.Format("{0}{1}", shortFileName, JS_EXTENSION);
            filePathList.Add(this.GetTargetWebProjectFilePath(tagWebProjectDir, fileName));
        }

        /// <summary>
        /// 筛选文化类型项
        /// </summary>
        /// <param name="item"></param>
        /// <param name="cultures"></param>
        private void GetResourceCultureItem(IResourceItemInfo item, ref List<string> cultures)
        {
            // Each item maps cultures to texts; a culture counts only when its text is non-empty,
            // and Contains keeps the shared list unique.
            foreach (KeyValuePair<CultureInfo, string> info in item.Value.Values)
            {
                if (!string.IsNullOrEmpty(info.Value) && !cultures.Contains(info.Key.ToString()))
                    cultures.Add(info.Key.ToString());
            }
        }

        /// <summary>
        /// 获取业务项目目录
        /// </summary>
        /// <param name="isResourceTagDir">是否资源标签目录</param>
        /// <returns>业务项目目录</returns>
        private string GetTargetBizProjectDir(string metadataProjectFolder, bool isResourceTagDir = false)
        {
            // A folder without the ".Metadata" ending yields an empty string, which makes
            // GetGenerateFileNames return null.
            if (metadataProjectFolder.EndsWith(META_POSTFIX))
            {
                MetadataFileNode metadataFileNode = this.TargetNode as MetadataFileNode;

                // The last dot segment is swapped for ".Biz"; for example "C:\src\Shop.Metadata"
                // becomes "C:\src\Shop.Biz".
                string projectFolder = metadataProjectFolder.Remove(metadataProjectFolder.LastIndexOf('.')) + BIZ_POSTFIX;
                if (isResourceTagDir) //不需要计算命名空间下的各级目录
                    return projectFolder;
                string targetNamespace = metadataFileNode.GetNameSpace();
                string rootNamespace = metadataFileNode.GetRootNamespace();
                string subFolder = targetNamespace;
                if (!string.IsNullOrEmpty(rootNamespace))
                {
                    // The subfolder is the namespace after the root namespace prefix. With root
                    // "Shop" and namespace "Shop.Sales.Orders" it is "Sales.Orders", which becomes
                    // Sales\Orders below; when the two are equal it is empty. Without a root
                    // namespace the whole namespace is used.
                    subFolder = targetNamespace == rootNamespace ? string.Empty : targetNamespace.Remove(0, rootNamespace.Length).Trim('.');
                }

                if (!string.IsNullOrEmpty(subFolder))
                {
                    if (subFolder.Contains("."))
                    {
                        return Path.Combine(projectFolder, subFolder.Replace('.', Path.DirectorySeparatorChar));
                    }
                    else
                        return Path.Combine(projectFolder, subFolder);
                }

                return projectFolder;
            }

            return string.Empty;
        }

        /// <summary>
        /// WEB项目目录
        /// </summary>
        /// <param name="metadataRootDir"></param>
        /// <returns>WEB项目目录</returns>
        private string GetTargetWebProjectDir(string metadataRootDir)
        {
            if (metadataRootDir.EndsWith(META_POSTFIX))
            {
                MetadataFileNode metadataFileNode = this.TargetNode as MetadataFileNode;

                // "Shop.Metadata" becomes "Shop.WebSite", and the page's full name is turned into
                // nested folders under it.
                string webProjectFolder = metadataRootDir.Remove(metadataRootDir.LastIndexOf('.')) + WEB_POSTFIX;              
                string pageFolder = metadataFileNode.MetadataFullName.Replace('.', Path.DirectorySeparatorChar);

                return Path.Combine(webProjectFolder, pageFolder);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取目标为目录，文件名称拼接的文件路径，业务相关
        /// </summary>
        /// <param name="bizProjectDir"></param>
        /// <param name="assignFolder"></param>
        /// <param name="targetFileName"></param>
        /// <returns></returns>
        private string GetTargetBizProjectFilePath(string bizProjectDir, string assignFolder, string targetFileName)
        {
            // Path.Combine joins the project directory, the type folder and the file name.
            return Path.Combine(bizProjectDir, assignFolder, targetFileName);
        }

        /// <summary>
        /// 获取目标为目录，文件名称拼接的文件路径，页面相关
        /// </summary>
        /// <param name="webProjectDir"></param>
        /// <param name="assignFolder"></param>
        /// <param name="targetFileName"></param>
        /// <returns></returns>
        private string GetTargetWebProjectFilePath(string webProjectDir, string targetFileName, string assignFolder="")
        {
            // With no folder given, which is how CreatePageWebTagFiePath calls it, the file sits
            // directly in the page directory.
            if (!string.IsNullOrEmpty(assignFolder))
                return Path.Combine(webProjectDir, assignFolder, targetFileName);
            else
                return Path.Combine(webProjectDir, targetFileName);            
        }

        #endregion 私有方法

        #endregion 重载方法
    }
}
