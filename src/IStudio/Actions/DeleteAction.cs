/*
 * Implements the Delete command for the navigator tree. It first reduces the selection to its
 * topmost nodes, then wraps each one in a process that matches its node type. After a yes/no
 * confirmation, it deletes them all through one composite process. Visibility looks only at the
 * first selected node, while enablement requires every selected object to be a navigator node
 * other than a solution or solution folder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess;
using VALRELIO.Studio.Common.Context;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    class DeleteAction : StudioUIActionBase
    {
        public override void Run()
        {
            // Nodes that have a selected ancestor are dropped here, so no separate process is
            // created for a child that its parent's process already covers.
            IList<INavigatorNode> nodes = CalcDeleteNodes();
            CompositeNavigatorNodeProcess process = new CompositeNavigatorNodeProcess();
            foreach (INavigatorNode node in nodes)
            {
                // One unsupported node type aborts the whole command before the confirmation is
                // shown, so nothing is deleted when the selection mixes supported and unsupported
                // types.
                INavigatorNodeProcess childProcess = CreateNodeProcess(node);
                if (childProcess != null)
                {
                    process.Add(childProcess);
                }
                else
                {
                    UIUtils.ShowPrompt("选择的节点不支持删除");
                    return;
                }
            }
            if (UIUtils.ConfirmYesNo("确定删除选择的节点?"))
            {
                // The composite receives Delete and then AfterDelete, in that order, and only
                // after the user answers yes.
                process.Delete();
                process.AfterDelete();
            }
        }

        /// <summary>
        /// Keeps only the selected nodes that have no selected ancestor. Each incoming node evicts
        /// kept nodes it is an ancestor of, and is skipped if a kept node is its ancestor. Example:
        /// selecting form F, then its package P, then project R adds F, then P evicts F and is
        /// added, then R is added, giving [P, R].
        /// </summary>
        private IList<INavigatorNode> CalcDeleteNodes()
        {
            IList originNodes = Selection.SelectedObjects;
            List<INavigatorNode> toBeDeleteNodes = new List<INavigatorNode>();
            bool hasTreaked = false;
            foreach (INavigatorNode node in originNodes)
            {
                hasTreaked = false;
                // ToArray snapshots the list so that kept nodes can be removed while the loop
                // runs.
                foreach (INavigatorNode toBeDetectedNode in toBeDeleteNodes.ToArray())
                {
                    if (IsParentOfOther(node, toBeDetectedNode))
                    {
                        toBeDeleteNodes.Remove(toBeDetectedNode);
                    }
                    else if (IsParentOfOther(toBeDetectedNode, node))
                    {
                        hasTreaked = true;
                        break;
                    }
                }
                if (!hasTreaked)
                {
                    toBeDeleteNodes.Add(node);
                }
            }

            return toBeDeleteNodes;
        }

        /// <summary>
        /// Walks up the Parent chain from child, so it returns true for any ancestor, not only the
        /// direct parent, and false when child is a root.
        /// </summary>
        private bool IsParentOfOther(INavigatorNode parent, INavigatorNode child)
        {
            while (child.Parent != null)
            {
                if (child.Parent == parent)
                {
                    return true;
                }
                child = child.Parent;
            }
            return false;
        }

        /// <summary>
        /// Only the three listed node types map to a process; any other type yields null, which Run
        /// treats as unsupported.
        /// </summary>
        private INavigatorNodeProcess CreateNodeProcess(INavigatorNode node)
        {
            if (node.NodeType == "Project")
            {
                return new ProjectNodeProcess(node);
            }
            if (node.NodeType == "Package")
            {
                return new PackageNodeProcess(node);
            }
            if (node.NodeType == "BizForm")
            {
                return new BizFormNodeProcess(node);
            }
            return null;
        }

        public override string Text
        {
            get
            {
                // The ampersand marks D as the menu access key.
                return "删除(&D)";
            }
        }

        public override Keys? ShortcutKey
        {
            get
            {
                return System.Windows.Forms.Keys.Delete;
            }
        }

        public override string Group
        {
            get
            {
                return "5Edit";
            }
        }
        
        public override bool IsVisible
        {
            get
            {
                INavigatorNode node = SelectedNode;
                // Only the first selected node is checked; solutions and solution folders hide the
                // command.
                return node != null && node.NodeType != "Solution"
                    && node.NodeType != "SolutionFolder";
            }
        }

        public override bool IsEnabled
        {
            get
            {
                // An empty selection disables the command, as does any selected object that is not
                // a navigator node or is a solution or solution folder.
                if (Selection.SelectedCount > 0)
                {
                    IList nodes = Selection.SelectedObjects;
                    foreach (object obj in nodes)
                    {
                        if (obj is INavigatorNode)
                        {
                            INavigatorNode node = (INavigatorNode)obj;
                            if (node.NodeType == "Solution" || node.NodeType == "SolutionFolder")
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        protected INavigatorNode SelectedNode
        {
            get
            {
                if (Selection.SelectedCount > 0)
                {
                    // Yields null when the first selected object is not a navigator node.
                    INavigatorNode result = Selection.SelectedObjects[0] as INavigatorNode;
                    return result;
                }
                return null;
            }
        }
    }
}
