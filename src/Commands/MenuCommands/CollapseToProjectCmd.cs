/*
 * Collapses Solution Explorer so that project nodes stay visible while the nodes under them are
 * folded. Execute walks the tree below the first top-level item depth-first. During the walk it
 * pushes every node that has children onto a stack and collects project nodes in a list. It then
 * pops the stack to collapse each parent that is not a solution folder. Next it re-expands the
 * collection holding each project, and for projects whose own children are still expanded it
 * selects them and runs the default action. Both static collections are shared by every call and
 * are emptied only at the end of a run.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using EnvDTE80;
using EnvDTE;

using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    internal class CollapseToProjectCmd : MenuCommandBase
    {
        /// <summary>
        /// Project nodes found during the walk, in visit order.
        /// </summary>
        private static List<UIHierarchyItem> projectItems = new List<UIHierarchyItem>();
        /// <summary>
        /// Nodes are pushed parent-first, so popping yields children before their parents and inner
        /// nodes are collapsed first.
        /// </summary>
        private static Stack<UIHierarchyItem> parentItems = new Stack<UIHierarchyItem>(); 

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidCollapseToProject;
        }

        protected override void CommandExecute()
        {
            Execute();
        }

        protected override bool CommandVisible()
        {
            return Package.IDEOptions.ShowCollapseCommand;
        }

        internal static void Execute()
        {
            // The walk starts at the children of the first top-level item, so that item itself is
            // never pushed or collapsed.
            EnumHierarchyItems(DesignerPackage.Instance.DTE2.ToolWindows.SolutionExplorer.UIHierarchyItems.Item(1).UIHierarchyItems, delegate(UIHierarchyItem item)
            {
                //找出ProjectNode
                if (item.UIHierarchyItems.Count > 0)//如果存在子节点,就放进堆栈中稍后操作
                {
                    parentItems.Push(item);
                }
                if (UIHierarchyExtension.IsProjectNode(item))
                {
                    projectItems.Add(item);
                }
            });

            //收缩解决方案
            while (parentItems.Count > 0)
            {
                UIHierarchyItem parentItem = parentItems.Pop();
                // Solution folders are left expanded so projects nested in them remain shown.
                if (!UIHierarchyExtension.IsSolutionFolderNode(parentItem))
                {
                    parentItem.UIHierarchyItems.Expanded = false;
                }
            }

            foreach (UIHierarchyItem child in projectItems)
            {
                //展开工程节点
                child.Collection.Expanded = true;

                if (child.UIHierarchyItems.Expanded)
                {
                    // Selection comes first because DoDefaultAction acts on the current Solution
                    // Explorer selection.
                    child.Select(vsUISelectionType.vsUISelectionTypeSelect);
                    DesignerPackage.Instance.DTE2.ToolWindows.SolutionExplorer.DoDefaultAction();
                }
            }
            // Reset the shared static lists so the next run starts empty.
            projectItems.Clear();
            parentItems.Clear();
        }

        /// <summary>
        /// Pre-order recursion: the action sees each node before any of its descendants.
        /// </summary>
        private static void EnumHierarchyItems(UIHierarchyItems items, Action<UIHierarchyItem> action)
        {
            foreach (UIHierarchyItem item in items)
            {
                action(item);
                if (item.UIHierarchyItems.Count > 0)
                {
                    EnumHierarchyItems(item.UIHierarchyItems, action);
                }
            }
        }
    }
}
