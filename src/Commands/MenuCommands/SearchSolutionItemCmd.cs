/*
 * Menu command that lets the user pick any metadata object from all metadata projects in the open
 * solution and then opens it. The selection dialog is given the design-time engines of every
 * metadata project, and the command itself serves as the dialog's filter, accepting every item.
 * After a pick, matching file nodes in the projects are opened and selected. If there are none,
 * the first project context whose engine resolves the name supplies a deep clone shown in the
 * metadata viewer window. The command is visible only while at least one metadata project is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using EnvDTE;
using EnvDTE80;

using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    class SearchSolutionItemCmd : MenuCommandBase,IMetadataFilter
    {
        private string[] _projNamespaceList;

        public SearchSolutionItemCmd()
        {
        }


        /// <summary>
        /// Filter handed to the selection dialog. It returns true for every engine, name and type,
        /// so nothing is hidden.
        /// </summary>
        public bool Accept(IMetadataDesigntimeEngine engine, string fullName, VALRELIO.Runtime.Metadata.Model.RootObjectType objType)
        {
            return true;
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidSearchSolutionItem;
        }

        protected override void CommandExecute()
        {
            using (MetadataSelectDialog dialog = new MetadataSelectDialog(GetAllMetadataEngine()))
            {
                dialog.Text = "搜索元数据";
                dialog.Filter = this;
                dialog.MoreEngineMetadataType = new RootObjectType[] { RootObjectType.IntegerEnum, RootObjectType.StringEnum, RootObjectType.NamedSql, 
                    RootObjectType.Class, RootObjectType.BizAssembly, RootObjectType.BizEvent, RootObjectType.BizInterface, RootObjectType.BizOperation, 
                    RootObjectType.BizFileStorage, RootObjectType.BizStringStorage, RootObjectType.ResourceNamed, RootObjectType.Message };
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    bool isProjectNode = false;
                    // Gathers the context of every metadata project visited, whether or not it
                    // holds the chosen name, for the engine lookup below.
                    List<StudioContext> allProjectContext = new List<StudioContext>();
                    string selectMetadataFullName = dialog.Result;
                    if (DTE2.Solution != null && DTE2.Solution.IsOpen)
                    {
                        UIHierarchyItem item = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                        item.EnumChildProject(project =>
                        {
                            if (project.IsMetadataProject())
                            {
                                MetadataProjectNode node = project.Object as MetadataProjectNode;
                                MetadataFileNode metadataNode = node.FindNodeByFullName(selectMetadataFullName);
                                if (metadataNode != null)
                                {
                                    // Each project with a matching file opens and selects it. One
                                    // hit anywhere skips the engine path.
                                    isProjectNode = true;
                                    metadataNode.OpenEditor(false);
                                    metadataNode.Select();
                                }
                                allProjectContext.Add(node.StudioContext);
                            }
                        });
                    }
                    if (!isProjectNode)
                    {
                        // With no metadata project contexts there is no engine to ask, so the
                        // not-found exception is thrown.
                        if (allProjectContext == null || allProjectContext.Count == 0)
                            ThrowMetadataNotFoundException(selectMetadataFullName);
                        // Where is lazy, so each First() below re-runs TryGetObject over the
                        // contexts in project order until the first one that resolves the name.
                        IEnumerable<StudioContext> engineSet = allProjectContext.Where(e => e.Engine.TryGetObject(selectMetadataFullName) != null);
                        if (engineSet == null) { ThrowMetadataNotFoundException(selectMetadataFullName); }

                        IRootMetadataObject result = engineSet.First().Engine.TryGetObject(selectMetadataFullName);
                        if (result == null) { ThrowMetadataNotFoundException(selectMetadataFullName); }
                        // The viewer receives the clone. An engine-aware clone is attached to the
                        // source object's engine.
                        IRootMetadataObject clone = result.DeepClone();
                        if (clone is IMetadataEngineAware)
                        {
                            (clone as IMetadataEngineAware).Engine = (result as IMetadataEngineAware).Engine;
                        }
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        // The same first resolving context is passed to the viewer along with the
                        // clone.
                        MetadataViewerToolWindowCmd.ShowMetadata(clone, engineSet.First());
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Always throws. The message joins the resource text and the name with a full-width colon.
        /// </summary>
        private static void ThrowMetadataNotFoundException(string selectMetadataFullName)
        {
            throw new Exception(string.Format("{0}：{1}", Resources.CanNotFindMetadataFromDesigneEngin, selectMetadataFullName));
        }

        protected override bool CommandVisible()
        {
            // For example, a solution without metadata projects yields an empty engine array and
            // hides the command.
            return GetAllMetadataEngine().Length > 0;
        }

        /// <summary>
        /// Collects RootNamespace of each metadata project under the first Solution Explorer root.
        /// Returns an empty array when no solution is open.
        /// </summary>
        private string[] GetAllProjectNamespace()
        {
            List<string> projectNameList = new List<string>();
            if (DTE2.Solution != null && DTE2.Solution.IsOpen)
            {
                UIHierarchyItem item = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                item.EnumChildProject(project =>
                {
                    if (project.IsMetadataProject())
                    {
                        projectNameList.Add((project.Object as MetadataProjectNode).RootNamespace);
                    }
                });
            }
            return projectNameList.ToArray();
        }

        private IMetadataDesigntimeEngine[] GetAllMetadataEngine()
        {
            List<IMetadataDesigntimeEngine> engineList = new List<IMetadataDesigntimeEngine>();
            // The Count check guards Item(1), since the Solution Explorer collection is indexed
            // from 1 and may be empty.
            if (DTE2.Solution != null && DTE2.Solution.IsOpen && Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Count > 0)
            {
                UIHierarchyItem item = Package.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1);
                item.EnumChildProject(project =>
                {
                    if (project.IsMetadataProject())
                    {
                        MetadataProjectNode node = project.Object as MetadataProjectNode;
                        engineList.Add(node.StudioContext.Engine);
                    }
                });
            }
            return engineList.ToArray();
        }
    }
}
