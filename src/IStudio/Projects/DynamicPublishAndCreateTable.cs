/*
 * Publishes a metadata hierarchy node for the IStudio environment. Execute forwards to Publish,
 * which sets a fixed group of Package.PublishOptions flags and then runs the publish node command
 * on the node. A second path, BuildDataTable, collects the data tables under a node and turns them
 * into one GSql script with GSqlCodeGenerator. It then runs that script through
 * IGSqlExcuteService, stopping at the first failed result.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Projects
{

using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.CodeGen;
using VALRELIO.Runtime.Metadata.CodeGen.Table;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.Extensibility.Service;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using Microsoft.VisualStudio.Project;
using System;
using System.Collections.Generic;

internal class DynamicPublishAndCreateTable : DynamicSolutionBase
    { 
        #region Public properties
        
		private const string PUBLISH_COMMAND_STRING_ID = "VALRELIO.StudioAddin.Publish.PublishCommand";

        /// <summary>
        /// Every read returns a new object. Only the Package options persist between calls.
        /// </summary>
        public static DynamicPublishAndCreateTable Instance
        {
            get
            {
                return new DynamicPublishAndCreateTable();
            }
        }
		
		/// <summary>
		/// A null node is ignored. Any failure reaches the caller as a plain Exception that carries
		/// only the original message, prefixed.
		/// </summary>
		public void Execute(HierarchyNode node)
		{
			if (node == null)
            {
                return;
            }
            try
            {
                this.Publish(node);

            }
            catch (Exception ex)
            {
				throw new Exception(string.Format("实施工具发布失败：{0}",ex.Message));
			}
		}

        private void Publish(HierarchyNode node)
        {
            if (node == null)
            {
                return;
            }
            try
            {
                // Each call first resets the options to the same fixed values, then dispatches the
                // publish command for this node.
                InitPublishContext();
                NodeCommandCenter.ExecCommand(PkgCmdIDList.cmdidPublish, node, null);
                
            }
            catch (Exception ex)
            {
				throw;
            }
		}
		
		/// <summary>
		/// Order matters: tables are gathered, then turned into script text, then executed. A null
		/// table array flows through as a null script array, and nothing runs.
		/// </summary>
		private void BuildDataTable(HierarchyNode node)
		{
            if (node == null)
            {
                return;
            }
            try
            {
                 //生成建表语句
                IDataTableInfo[] tables = GetDataTableArray(node);
                string[] gsqlTextArray = this.GetGsqlTextArray(tables);
                //执行建表语句
                this.CreateDataTableByGsql(gsqlTextArray);
            }
            catch (Exception ex)
            {
				throw ;
            }
            
		}
        
        #region 生成建表语句GSql
        /// <summary>
        /// Null or empty input gives null. Otherwise the result has one element: a single script
        /// built with the DataBase, Create, Drop, Alter and AddRelation flags.
        /// </summary>
        private string[] GetGsqlTextArray(IDataTableInfo[] tables)
        {
            if (tables ==null || tables.Length ==0)
            {
                return null;
            }
            try {
                List<string> gsqlTextList = new List<string>();
                GSqlCodeGenerator codeGenerator = new GSqlCodeGenerator();

                gsqlTextList.Add(codeGenerator.Generate(tables, GenerateGSqlFlag.DataBase | GenerateGSqlFlag.Create | GenerateGSqlFlag.Drop | GenerateGSqlFlag.Alter | GenerateGSqlFlag.AddRelation));

                return gsqlTextList.ToArray();

            }catch (Exception ex)
            {
                throw;
            }
        }
        #endregion
         
        #region 执行建表语句
        /// <summary>
        /// Empty scripts are skipped. The first result with Result false throws with its
        /// ErrorMessage, so later scripts are not run.
        /// </summary>
        private void CreateDataTableByGsql(string[] gsqlTextArray)
        {
            if (gsqlTextArray == null || gsqlTextArray.Length == 0)
            {
                return ;
            }
            try
            {
                IGSqlExcuteService gsqlService = StudioServiceManager.GetService<IGSqlExcuteService>();

                foreach (string sql in gsqlTextArray)
                {
                    if (string.IsNullOrEmpty(sql))
                    {
                        continue;
                    }
                    var result = gsqlService.ExcuteGSql(sql);
                    if (! result.Result)
                    {
                        throw new Exception(result.ErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        #region 获取某一个节点下的所有数据表

         /// <summary>
         /// A project node yields every DataTable root object in its engine. A BizComponent file
         /// node yields the tables of the persistent entities the component references. Other file
         /// node types give an empty array, and any other node kind throws.
         /// </summary>
         private IDataTableInfo[] GetDataTableArray(HierarchyNode node)
        {
            if (node ==null)
            {
                return null;
            }
            
            IMetadataDesigntimeEngine engine = (node.ProjectMgr as MetadataProjectNode).StudioContext.Engine;
            if (engine ==null)
            {
                return null;
            }
            var resultTableList = new List<IDataTableInfo>();
            if (node is MetadataProjectNode)
            {
                engine.VisitObjects((IRootMetadataObject obj, ref bool cancel) => {
                    if (obj != null && obj is IDataTableInfo)
                    {
                        // Objects coming from a referenced engine or assembly are skipped, so only
                        // this project's own tables are collected. The entity branch below uses
                        // the same check.
                        if (engine.IsFromRefEngineOrRefAssembly(obj.FullName))
                        {
                            return;
                        }
                        resultTableList.Add(obj as IDataTableInfo);
                    }
                },RootObjectType.DataTable);
            }
            else if (node is MetadataFileNode)
            {
                MetadataFileNode fileNode = node as MetadataFileNode;
                if (fileNode.MetadataType == RootObjectType.BizComponent)
                {
                    if (!string.IsNullOrEmpty(fileNode.MetadataFullName))
                    {
                        IBizComponentInfo bizObj = (node.ProjectMgr as MetadataProjectNode).StudioContext.Engine.TryGetObject(fileNode.MetadataFullName) as IBizComponentInfo;
                        if (bizObj != null)
                        {
                            foreach (var item in bizObj.RefMetadataObjects)
                            {
                                if (item == null)
                                {
                                    continue;
                                }
                                if (item is IPersistentEntityInfo)
                                {
                                    IPersistentEntityInfo entity = item as IPersistentEntityInfo;
                                    // Entities without a table are skipped rather than failing the
                                    // whole collection.
                                    if (entity.Table == null)
                                    {
                                        continue;
                                    }
                                    if (engine.IsFromRefEngineOrRefAssembly(entity.Table.FullName))
                                    {
                                        continue;
                                    }
                                    resultTableList.Add(entity.Table);
                                }

                            }
                        }
                    }
                }
            }else
            {
                throw new Exception(string.Format("发布{0}失败!", node.Url));
            }
            return resultTableList.ToArray();
        }
        #endregion

        #region 初始化 Package.PublishOptions
        private void InitPublishContext()
        {
            // Table creation, user-dir deploy, portal menu and auth publishing are switched on.
            // Code generation is switched off, and the wizard is hidden while the output pane and
            // completion dialog stay visible.
            Package.PublishOptions.CreateTable = true;
            Package.PublishOptions.DeployToUserDir = true;
            Package.PublishOptions.ShowCreateTableWarning = true;
            Package.PublishOptions.PublishPortalMenu = true;
            Package.PublishOptions.PublishAuth = true;
            Package.PublishOptions.IsIStudioEnv = true;
            Package.PublishOptions.HideOutputWinPane = false;
            Package.PublishOptions.GenerateCode = false;
            Package.PublishOptions.HideWizard = true;
            Package.PublishOptions.HideCompletedDialog = false;
        }
        #endregion
        #endregion
    }
}
