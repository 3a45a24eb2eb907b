/*
 * Static registry that maps command IDs to node command objects and routes status queries and
 * executions to them. Initialize creates the dictionary and registers the built-in commands, so it
 * must run before any other member is used. QueryCommandStatus and ExecCommand look up the command
 * by ID and delegate to it. An unknown ID yields NOTSUPPORTED for a status query and does nothing
 * for an execution.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// Metadata根节点的命令(主要分为增加单个实体,批量,生成代码,运行等等)
    /// </summary>
    public static class NodeCommandCenter
    {
        /// <summary>
        /// Keyed by each command's CommandID; null until Initialize runs.
        /// </summary>
        private static Dictionary<uint, NodeCommandBase> _commands;

        public static CommandCenterState State { get; set; }

        public static void Initialize()
        {
            // A fresh dictionary on every call, so calling Initialize again drops anything
            // registered earlier and re-adds only the commands listed below.
            _commands = new Dictionary<uint, NodeCommandBase>();
            AddCommand(new TestCmd());//test command

            AddCommand(new NewPackageCmd());

            AddCommand(new NewEntityCmd());
            AddCommand(new NewEnumCmd());
            AddCommand(new NewQueryCmd());
            AddCommand(new NewServiceCmd());
            AddCommand(new NewTableCmd());
            AddCommand(new NewPageCmd());
            AddCommand(new NewNamedSqlCmd());
            AddCommand(new NewMetadataDiagramCmd());
            AddCommand(new NewResourceCmd());
            AddCommand(new NewPocoCmd());

            AddCommand(new NewBizDimCmd());
            AddCommand(new NewDataDictCmd());
            AddCommand(new NewVirtualNodeCmd());
            AddCommand(new NewBizFormCmd());
            AddCommand(new NewBizFormTemplateCmd());
            AddCommand(new NewBizFormDetailTemplateCmd());
            AddCommand(new NewBizDataTypeTemplateCmd());
            AddCommand(new NewBIDimensionCmd());
            AddCommand(new NewBIThemeCmd());
             
            AddCommand(new CreateCubeCmd());
            AddCommand(new CreateDWCmd());
            AddCommand(new ETLIncrementCmd4Test());
            AddCommand(new ETLTotalityCmd4Test());

            AddCommand(new GenerateCodeCmd());//generate code
            AddCommand(new RegenerateCodeCmd());//regenerate code
            AddCommand(new ValidateMetadataCmd());

            AddCommand(new ImportTableCmd());
            AddCommand(new TableToEntityCmd());
            AddCommand(new EntityToTableCmd());
            AddCommand(new GenerateSQLCmd());//generate create table sql

            AddCommand(new RefreshProjMetadatasCmd());
            AddCommand(new SearchProjMetadatasCmd());
            AddCommand(new MaintainPackagesInfoCmd());
            AddCommand(new CopyNewCmd());
            AddCommand(new CopyFullNameCmd());
            AddCommand(new RenamePackageCmd());
            AddCommand(new RebuildIndexCmd());
            AddCommand(new LocateGenerateFileCmd());
            AddCommand(new MoveMetadataCmd());

            AddCommand(new RunBizFormCmd());
            AddCommand(new UpdatePageMetadatasCmd());

            AddCommand(new DeployFileCmd());
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so two commands sharing a CommandID cannot
        /// both be registered, and Initialize stops at the second one. Calling this before
        /// Initialize fails because the dictionary is still null.
        /// </summary>
        internal static void AddCommand(NodeCommandBase cmd)
        {
            _commands.Add(cmd.CommandID, cmd);
        }

        private static NodeCommandBase GetCommand(uint cmdID)
        {
            NodeCommandBase cmd;
            // TryGetValue leaves cmd null when no command has this ID, which callers test for.
            _commands.TryGetValue(cmdID, out cmd);
            return cmd;
        }

        public static QueryStatusResult QueryCommandStatus(uint cmdID, MetadataNodeType nodeType, IntPtr pCmdText)
        {
            NodeCommandBase cmd = GetCommand(cmdID);
            if (cmd != null)
            {
                // The command decides support and state from the node type; pCmdText is passed
                // through unchanged.
                return cmd.QueryCommandStatus(nodeType, pCmdText);
            }
            // Returned for IDs with no registered command.
            return QueryStatusResult.NOTSUPPORTED;
        }

        public static void ExecCommand(uint cmdID, HierarchyNode targetNode, object param = null)
        {
            NodeCommandBase cmd = GetCommand(cmdID);
            // An unregistered ID is silently ignored; param defaults to null and is handed to the
            // command as is.
            if (cmd != null)
            {
                cmd.Execute(targetNode, param);
            }
        }
    }
}
