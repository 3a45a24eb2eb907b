/*
 * Template for actions that create navigator nodes. The sealed Run subscribes to the target
 * collection's NodeAdded event, calls the subclass's DoRun, and unsubscribes afterwards. Any node
 * added to the target during DoRun has its parent expanded and is selected in the tree model. The
 * target is SelectedNode unless GetTargetNode is overridden.
 */
using System;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.Controls.IStudio.Actions;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    /// <summary>
    /// 新建树节点基类.
    /// </summary>
    public abstract class NewNodeActionBase : AddinFolderInnerAction
    {
        protected abstract void DoRun(INavigatorNode targetNode);

        public sealed override void Run()
        {
            INavigatorNode targetNode = GetTargetNode();
            try
            {
                // Only a NavigatorNodeCollection exposes NodeAdded; for other collections, or a
                // null target, DoRun still runs but nothing is auto-selected.
                if (targetNode != null && targetNode.Nodes is NavigatorNodeCollection)
                {
                    ((NavigatorNodeCollection)(targetNode.Nodes)).NodeAdded
                        += new EventHandler<NodeCollectionChangedEvent>(NewNodeActionBase_NodeAdded);
                }
                DoRun(targetNode);
            }
            finally
            {
                // Unsubscribing in finally keeps a throwing DoRun from leaving the handler
                // attached. A new delegate instance removes the old one because delegates compare
                // equal by target and method.
                if (targetNode != null && targetNode.Nodes is NavigatorNodeCollection)
                {
                    ((NavigatorNodeCollection)(targetNode.Nodes)).NodeAdded
                        -= new EventHandler<NodeCollectionChangedEvent>(NewNodeActionBase_NodeAdded);
                }
            }

        }

        void NewNodeActionBase_NodeAdded(object sender, NodeCollectionChangedEvent e)
        {
            var addedNode = e.Node;
            if (addedNode == null)
                return;

            #region 展开父节点

            if (addedNode.Parent != null)
                addedNode.Parent.Expand(true);
            #endregion

            var treeModel = addedNode.Model;
            // Selection uses the added node's own tree model and replaces the selection with that
            // single node.
            if (treeModel != null)
                treeModel.SetSelectNode(new[] { addedNode });
        }

        public override string Group
        {
            get
            {
                return "1New";
            }
        }
        protected virtual INavigatorNode GetTargetNode()
        {
            return SelectedNode;
        }
    }
}
