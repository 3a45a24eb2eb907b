/*
 * Runs a business form from the metadata designer, as a command on Activity nodes. It saves the
 * node's editor, asks the user whether to continue when validation errors exist, checks that the
 * form can run, and shows a configuration dialog. Based on the dialog, it can create the form's
 * tables in the chosen data source from generated GSql, trigger code generation, and then either
 * debug the matching ".WebSite" project with the page as start page or open the page in a browser.
 * Both routes find the page's .aspx file in Solution Explorer by walking the solution's
 * IVsHierarchy recursively with a stack of node names.
 */
using VS = Microsoft.VisualStudio;
using VSS = Microsoft.VisualStudio.Shell;
using IVsHierarchy = Microsoft.VisualStudio.Shell.Interop.IVsHierarchy;
using IVsSolution = Microsoft.VisualStudio.Shell.Interop.IVsSolution;
using SVsSolution = Microsoft.VisualStudio.Shell.Interop.SVsSolution;
using Microsoft.VisualStudio.Project;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Studio;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 运行业务表单命令。
    /// </summary>
    internal class RunBizFormCmd : NodeCommandBase
    {
        /// <summary>
        /// Set from TargetNode at the start of each CommandExecute, then used for saving, for code
        /// generation and in the error message.
        /// </summary>
        private VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataFileNode _fileNode;
        private VALRELIO.Runtime.Metadata.Model.BizForm.IBizFormInfo _bizForm;
        /// <summary>
        /// Dotted full name of the page chosen in the dialog; it must be assigned before
        /// FormatPageFilePath runs, because that method reads it.
        /// </summary>
        private string _runPageFullName;
        /// <summary>
        /// Holds the path to search for while the hierarchy is enumerated, because the
        /// ProcessHierarchyNode callback signature has no parameter for it.
        /// </summary>
        private string _targetFileName;

        /// <summary>
        /// 获得命令值。
        /// </summary>
        /// <returns></returns>
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidRunBizForm;
        }

        /// <summary>
        /// 判断命令是否可用。
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="pCmdText"></param>
        /// <returns></returns>
        public override QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // The command is visible and enabled only on Activity nodes; every other node type
            // hides it.
            if (nodeType == Common.MetadataNodeType.Activity)
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            else
                return QueryStatusResult.INVISIBLE;
        }

        /// <summary>
        /// 结点执行体。
        /// </summary>
        protected override void CommandExecute()
        {
            // The finally block restores the default cursor on every exit, including the early
            // return when the user declines to continue.
            Cursor.Current = Cursors.WaitCursor;

            _fileNode = TargetNode as VALRELIO.Studio.VSExtension.Designer.MetadataProject.MetadataFileNode;
            // _bizForm is read before the try block, so a null _fileNode throws outside the error
            // dialog; a null _bizForm is reported by the error dialog under the node's full name.
            _bizForm = StudioContext.Engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.BizForm.IBizFormInfo>(_fileNode.MetadataFullName);

            try
            {
                // The editor is saved before the error count is read, and the run only goes ahead
                // when there are no errors or the user chooses to continue.
                if (!SaveAndValidate())
                    return;
                RunBizFormConfig();
            }
            catch (Exception ex)
            {
                VALRELIO.Studio.Common.Utils.UIUtils.ShowError("测试运行业务表单 \"" + (_bizForm != null ? _bizForm.Name : _fileNode.MetadataFullName) + "\" 发生异常结束。\r\n详细信息：" + ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns false only when the message container reports errors and the user answers No;
        /// when no editor is open, nothing is saved.
        /// </summary>
        private bool SaveAndValidate()
        {
            if (_fileNode.Editor != null)
                _fileNode.Editor.Save(null, 0, 0);
            if (StudioContext.MessageContainer.ErrorCount > 0)
            {
                if (!VALRELIO.Studio.Common.Utils.UIUtils.ConfirmYesNo("元数据校验未通过，是否继续测试运行业务表单?"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each failed check throws, and CommandExecute shows the message in its error dialog. A
        /// form whose only page is a custom page is rejected, but a form with two pages passes even
        /// if one of them is custom.
        /// </summary>
        private void RunBizFormConfig()
        {
            //没有默认活动页面，不能运行
            if (_bizForm.DefaultActivity == null)
                throw new Exception("没有默认活动页面，不能运行！");
            //没有页面，不能运行
            if (_bizForm.Pages.Count == 0)
                throw new Exception("没有页面，不能运行！");
            //只有自定义页面，不能运行
            if (_bizForm.Pages.Count == 1 && (_bizForm.Pages[0] is VALRELIO.Runtime.Metadata.Model.BizForm.IBizCustomPageInfo))
                throw new Exception("只有自定义页面，不能运行！");

            // The using block disposes the dialog after it closes, whatever the user chose.
            using (var dialog = new VALRELIO.Studio.Controls.Editor.BizForm.RunBizFormConfigDialog())
            {
                dialog.StudioContext = StudioContext;
                dialog.StudioDataSources = StudioContext.DataSources;
                // The generate-code option starts from the project's generate-on-save setting, and
                // the user can change it in the dialog.
                dialog.IsGenerateCode = TargetNode.ProjectMgr.GetGenerateOnSave();
                dialog.Pages = GetBizFormPages();
                dialog.DefaultPage = StudioContext.Engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.UI.IPageInfo>(_bizForm.DefaultActivity.MetadataObjectName);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    if (dialog.IsCreateNewDatabase)
                    {
                        // Tables are created before code generation and before the page is run, so
                        // the chosen database has the form's tables when the page opens.
                        CreateNewDatabase(dialog.SelectedDataSource);
                    }
                    if (dialog.IsGenerateCode)
                    {
                        _fileNode.ExecuteNodeCommand(PkgCmdIDList.cmdidGenerateCode, null);
                    }
                    // Stored before either route, because both SetWebsiteConfig and ViewInBrowser
                    // build the .aspx path from it.
                    _runPageFullName = dialog.SelectedPageFullName;
                    // Solution Explorer is activated because the later DTE commands act on the
                    // item selected there.
                    Package.DTE2.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer).Activate();
                    if (dialog.IsRunDebug)
                    {
                        // The start page and startup project are set before the debugger starts,
                        // so that the debug session opens the chosen page.
                        SetWebsiteConfig();
                        RunDebugger();
                    }
                    else
                    {
                        ViewInBrowser(FormatPageFilePath());
                    }
                }
            }
        }

        /// <summary>
        /// Collects the pages the form references, in RefMetadataObjects order. Any reference that
        /// does not resolve aborts the run with an exception, and a form with no page references
        /// yields an empty list.
        /// </summary>
        private System.Collections.Generic.List<VALRELIO.Runtime.Metadata.Model.UI.IPageInfo> GetBizFormPages()
        {
            var pages = new System.Collections.Generic.List<VALRELIO.Runtime.Metadata.Model.UI.IPageInfo>();
            foreach (RefMetadataObject refObj in _bizForm.RefMetadataObjects)
            {
                if (refObj.ObjectType == RootObjectType.Page)
                {
                    VALRELIO.Runtime.Metadata.Model.UI.IPageInfo page = this.StudioContext.Engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.UI.IPageInfo>(refObj.MetadataObjectName);
                    if (page == null)
                        throw new Exception(string.Format("运行失败，未找到页面模型 [{0}]", refObj.MetadataObjectName));
                    pages.Add(page);
                }
            }
            return pages;
        }

        private void CreateNewDatabase(Common.Context.StudioDataSource dataSource)
        {
            System.Collections.Generic.List<VALRELIO.Runtime.Metadata.Model.Table.IDataTableInfo> tables = GetBizFormTables();
            var codeGen = new Runtime.Metadata.CodeGen.Table.GSqlCodeGenerator();
            // The flags ask for CREATE TABLE statements plus statements that add NOT NULL columns,
            // all generated into one script.
            string gsql = codeGen.Generate(tables, Runtime.Metadata.CodeGen.Table.GenerateGSqlFlag.CreateTable | Runtime.Metadata.CodeGen.Table.GenerateGSqlFlag.AlterTableAddNotNullColumns);
            ExecuteGSql(gsql, dataSource);
        }

        /// <summary>
        /// Follows the same lookup pattern as GetBizFormPages, but for data table references; any
        /// table that does not resolve throws.
        /// </summary>
        private System.Collections.Generic.List<VALRELIO.Runtime.Metadata.Model.Table.IDataTableInfo> GetBizFormTables()
        {
            var tables = new System.Collections.Generic.List<VALRELIO.Runtime.Metadata.Model.Table.IDataTableInfo>();
            foreach (RefMetadataObject refObj in _bizForm.RefMetadataObjects)
            {
                if (refObj.ObjectType == RootObjectType.DataTable)
                {
                    VALRELIO.Runtime.Metadata.Model.Table.IDataTableInfo table = this.StudioContext.Engine.TryGetObject<VALRELIO.Runtime.Metadata.Model.Table.IDataTableInfo>(refObj.MetadataObjectName);
                    if (table == null)
                        throw new Exception(string.Format("运行失败，未找到表模型 [{0}]", refObj.MetadataObjectName));
                    tables.Add(table);
                }
            }
            return tables;
        }

        public void ExecuteGSql(string gsql, VALRELIO.Studio.Common.Context.StudioDataSource dataSource)
        {
            // An empty or whitespace-only script returns before any connection is opened.
            if (string.IsNullOrEmpty(gsql.Trim()))//没有gsql时，返回
                return;
            Runtime.GSql.Client.ADO.GSqlProviderFactory factory;
            string nativeDb;
            // The ADO provider name chooses both the GSql factory and the native database name.
            // Only SqlClient and OracleClient are accepted, and anything else throws.
            switch (dataSource.ProviderName)
            {
                case "System.Data.SqlClient":
                    factory = Runtime.GSql.Client.ADO.GSqlProviderFactory.GetDefaultProviderFactory(Runtime.GSql.Client.NativeDb.SqlServer);
                    nativeDb = "Microsoft SQL Server";
                    break;
                case "System.Data.OracleClient":
                    factory = Runtime.GSql.Client.ADO.GSqlProviderFactory.GetDefaultProviderFactory(Runtime.GSql.Client.NativeDb.Oracle);
                    nativeDb = "Oracle";
                    break;
                default:
                    throw new Exception("不支持的数据源连接字符串，系统暂只支持Sql Server和Oracle两种数据库，请更换正确的数据源");
            }

            var conn = factory.CreateConnection();
            // The connection string gets two prefixes: the native database and translate mode. For
            // example, SQL Server with "Data Source=x" becomes "native database=Microsoft SQL
            // Server;gsql mode=TRANSLATE;Data Source=x".
            conn.ConnectionString = "native database=" + nativeDb + ";gsql mode=TRANSLATE;" + dataSource.ConnectionString;
            conn.Open();
            // The whole script runs as one command in one transaction, and it is committed only
            // after ExecuteNonQuery returns.
            var tran = conn.BeginTransaction();
            try
            {
                var cmd = factory.CreateCommand();
                cmd.Connection = conn;
                cmd.CommandText = gsql;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Transaction = tran;
                cmd.ExecuteNonQuery();
                tran.Commit();
            }
            catch (Exception ex)
            {
                // After the rollback, the original exception is wrapped; its full ToString text,
                // including the stack trace, goes into the new message.
                tran.Rollback();
                throw new Exception("执行SQL脚本发生错误：" + ex);
            }
            finally
            {
                // The connection is closed after both commit and rollback, as long as it is still
                // open.
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
        }

        private void SetWebsiteConfig()
        {
            // Derives the website project name from the metadata project name. For example,
            // "Shop.Metadata" becomes "Shop.WebSite"; every occurrence of ".Metadata" is replaced.
            string targetProjectName = (this.TargetNode.ProjectMgr.GetAutomationObject() as EnvDTE.Project).Name;
            targetProjectName = targetProjectName.Replace(".Metadata", ".WebSite");
            SetStartUpProject(targetProjectName);
            SetStartPage(FormatPageFilePath());
        }

        /// <summary>
        /// Maps the page's dotted name to a file under the website folder. For example, folder
        /// "C:\src\Shop.Metadata" and page "Orders.UI.Edit" give
        /// "C:\src\Shop.WebSite\Orders\UI\Edit\Edit.aspx": each dot becomes a directory separator,
        /// and the last segment names the .aspx file.
        /// </summary>
        private string FormatPageFilePath()
        {
            string projectFolder = this.TargetNode.ProjectMgr.ProjectFolder;
            projectFolder = projectFolder.Replace(".Metadata", ".WebSite");
            string pagePath = _runPageFullName.Replace('.', System.IO.Path.DirectorySeparatorChar);
            string pageFileName = _runPageFullName.Substring(_runPageFullName.LastIndexOf('.') + 1) + ".aspx";

            return System.IO.Path.Combine(projectFolder, pagePath, pageFileName);
        }

        private void SetStartUpProject(string targetProjectName)
        {
            bool startProjectSetted = false;
            // When no solution is open, the method returns without setting a project and without
            // throwing.
            if (Package.DTE2.Solution != null && Package.DTE2.Solution.IsOpen)
            {
                // Starts from the first top-level item in Solution Explorer and looks up the
                // project by name beneath it.
                EnvDTE.UIHierarchyItem projFolder = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                EnvDTE.UIHierarchyItem projItem = projFolder.FindChildProjectItem(targetProjectName);
                if (projItem != null)
                {
                    projItem.Select(EnvDTE.vsUISelectionType.vsUISelectionTypeSelect);
                    // SetasStartUpProject applies to the item selected in Solution Explorer, which
                    // is why the project is selected first.
                    Package.DTE2.ExecuteCommand("Project.SetasStartUpProject", "");
                    startProjectSetted = true;
                }
                if (!startProjectSetted)
                {
                    throw new Exception(string.Format("目标项目：{0} 不存在，请确定该项目已经正确生成。", targetProjectName));
                }
            }
        }

        private void SetStartPage(string targetFileName)
        {
            // Selecting the file node first lets SetAsStartPage apply to that file.
            SelectNestedNode(targetFileName);
            Package.DTE2.ExecuteCommand("Project.SetAsStartPage", "");
        }

        private void RunDebugger()
        {
            try
            {
                // Exceptions raised while starting the debugger are ignored, so no error dialog
                // appears for them.
                Package.DTE2.Debugger.Go(true);
            }
            catch { }

        }
        private void ViewInBrowser(string targetFileName)
        {
            SelectNestedNode(targetFileName);
            // ViewinBrowser opens the file that SelectNestedNode selected.
            Package.DTE2.ExecuteCommand("File.ViewinBrowser", "");
        }

        /// <summary>
        /// Gets IVsSolution through the package's service provider and uses the same object as the
        /// root IVsHierarchy. The walk starts at VSITEMID_ROOT, visits visible nodes only and stops
        /// at the first match. If the file is not found, nothing is selected.
        /// </summary>
        private void SelectNestedNode(string targetFileName)
        {
            _targetFileName = targetFileName;
            System.IServiceProvider sp = Package as System.IServiceProvider;
            IVsSolution solution = (IVsSolution)sp.GetService(typeof(SVsSolution));
            if (solution != null)
            {
                IVsHierarchy slnHierarchy = solution as IVsHierarchy;
                if (slnHierarchy != null)
                {
                    bool cancel = false;
                    System.Collections.Generic.List<string> pathStack = new System.Collections.Generic.List<string>();
                    EnumHierarchyItems(ref pathStack, slnHierarchy, VS.VSConstants.VSITEMID_ROOT, 0, true, true, ref cancel, new ProcessHierarchyNode(ProcessNode));
                }
            }
        }

        /// <summary>
        /// The callback receives the names of the items from the root down to the current item, and
        /// it can set cancel to stop the walk.
        /// </summary>
        public delegate void ProcessHierarchyNode(System.Collections.Generic.List<string> pathStack, IVsHierarchy hierarchy, uint itemid, ref bool cancel);

        /// <summary>
        /// Compares canonical names without regard to case. On a match it rebuilds the path one
        /// segment at a time, joined by backslashes, for UIHierarchy.GetItem. For example,
        /// ["Sln","Shop.WebSite","Edit.aspx"] yields "Sln", then "Sln\Shop.WebSite", then
        /// "Sln\Shop.WebSite\Edit.aspx". Each item is selected, so the last one, the file, ends up
        /// selected.
        /// </summary>
        void ProcessNode(System.Collections.Generic.List<string> pathStack, IVsHierarchy hierarchy, uint itemid, ref bool cancel)
        {
            string fileFullPath;
            hierarchy.GetCanonicalName(itemid, out fileFullPath);
            if (string.Compare(_targetFileName, fileFullPath, true) == 0)
            {
                cancel = true;
                EnvDTE.UIHierarchy solutionExplorer = Package.DTE2.ToolWindows.SolutionExplorer;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < pathStack.Count; i++)
                {
                    if (i > 0)
                        sb.Append('\\');
                    sb.Append(pathStack[i]);
                    try
                    {
                        EnvDTE.UIHierarchyItem item = solutionExplorer.GetItem(sb.ToString());
                        item.Select(EnvDTE.vsUISelectionType.vsUISelectionTypeSelect);
                        // Only ancestors are expanded; the target item itself is never expanded,
                        // and neither are collapsed .cs nodes.
                        if (i < pathStack.Count - 1)
                        {
                            if (item.UIHierarchyItems.Expanded == false && !sb.ToString().EndsWith(".cs"))//如果子结点没有展开,且不为.cs结点则展开结点
                            {
                                // DoDefaultAction acts on the item just selected, which expands
                                // it.
                                solutionExplorer.DoDefaultAction();
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Hierarchy properties return item ids boxed as different integer types. Unchecked casts
        /// turn them into uint; for example, int -2 becomes 0xFFFFFFFE. Null or any other type
        /// becomes VSITEMID_NIL, which ends the sibling loop.
        /// </summary>
        private uint GetItemId(object pvar)
        {
            if (pvar == null) return VS.VSConstants.VSITEMID_NIL;
            if (pvar is int) return (uint)((int)pvar);
            if (pvar is uint) return (uint)pvar;
            if (pvar is short) return (uint)((short)pvar);
            if (pvar is ushort) return ((ushort)pvar);
            if (pvar is long) return (uint)((long)pvar);
            return VS.VSConstants.VSITEMID_NIL;
        }
        /// <summary>
        /// Walks the tree depth first. A node with a nested hierarchy, such as a project under the
        /// solution, is entered at its nested root without a name being pushed, because that root
        /// pushes its own. Other nodes push their name, invoke the callback and then walk their
        /// children.
        /// </summary>
        private void EnumHierarchyItems(ref System.Collections.Generic.List<string> pathStack, IVsHierarchy hierarchy, uint itemid, int recursionLevel, bool hierIsSolution, bool visibleNodesOnly, ref bool cancel, ProcessHierarchyNode processNodeFunc)
        {
            // Once a match sets cancel, every later call returns at once, so the remaining
            // siblings are skipped.
            if (cancel)
                return;
            int hr;
            IntPtr nestedHierarchyObj;
            uint nestedItemId;
            Guid hierGuid = typeof(IVsHierarchy).GUID;
            hr = hierarchy.GetNestedHierarchy(itemid, ref hierGuid, out nestedHierarchyObj, out nestedItemId);
            if (hr == VS.VSConstants.S_OK && nestedHierarchyObj != IntPtr.Zero)
            {
                IVsHierarchy nestedHierarchy = Marshal.GetObjectForIUnknown(nestedHierarchyObj) as IVsHierarchy;
                // Releases the reference returned by GetNestedHierarchy; the managed object keeps
                // its own reference.
                Marshal.Release(nestedHierarchyObj);
                if (nestedHierarchy != null)
                {
                    EnumHierarchyItems(ref pathStack, nestedHierarchy, nestedItemId, recursionLevel, false, visibleNodesOnly, ref cancel, processNodeFunc);
                }
                else
                {
                    return;
                }
            }
            else
            {
                object pVar;
                hierarchy.GetProperty(itemid, (int)(VS.Shell.Interop.__VSHPROPID.VSHPROPID_Name),out pVar);
                // The name is pushed before the callback runs, so the path includes the current
                // item. The matching pop after the children are walked keeps the stack at the
                // current depth.
                pathStack.Add((string)pVar);
                processNodeFunc(pathStack, hierarchy, itemid, ref cancel);
                recursionLevel++;
                // Visible-child properties are used when visibleNodesOnly is set or for the
                // solution's direct children. Because SelectNestedNode passes true, the
                // visible-child properties are always used here.
                hr = hierarchy.GetProperty(itemid, (visibleNodesOnly || (hierIsSolution && recursionLevel == 1)) ? (int)(VS.Shell.Interop.__VSHPROPID.VSHPROPID_FirstVisibleChild) : (int)(VS.Shell.Interop.__VSHPROPID.VSHPROPID_FirstChild), out pVar);
                if (hr == VS.VSConstants.S_OK)
                {
                    uint childItemId = GetItemId(pVar);
                    while (childItemId != VS.VSConstants.VSITEMID_NIL)
                    {
                        EnumHierarchyItems(ref pathStack, hierarchy, childItemId, recursionLevel, false, visibleNodesOnly, ref cancel, processNodeFunc);
                        hr = hierarchy.GetProperty(childItemId, (visibleNodesOnly || (hierIsSolution && recursionLevel == 1)) ? (int)(VS.Shell.Interop.__VSHPROPID.VSHPROPID_NextVisibleSibling) : (int)(VS.Shell.Interop.__VSHPROPID.VSHPROPID_NextSibling), out pVar);
                        if (hr == VS.VSConstants.S_OK)
                        {
                            childItemId = GetItemId(pVar);
                        }
                        else
                        {
                            // A failed HRESULT throws, and the exception travels up to
                            // CommandExecute's error dialog. A success code other than S_OK ends
                            // the loop through break.
                            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(hr);
                            break;
                        }
                    }
                }
                pathStack.RemoveAt(pathStack.Count - 1);
            }
        }
    }
}
