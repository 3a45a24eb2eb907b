/*
 * A template for navigator node operations: the public Rename, Delete and Publish call the virtual
 * DoRename, DoDelete and DoPublish on TargetNode, and these return false unless a subclass
 * overrides them. Delete also picks the node to select once the target is gone. AfterDelete is an
 * empty hook that Delete itself does not call.
 */
using VALRELIO.Studio.Controls.IStudio.Model;
using Microsoft.VisualStudio.Shell.Interop;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess
{
    public abstract class NavigatorNodeProcessBase : INavigatorNodeProcess
    {

        #region constructor
        public NavigatorNodeProcessBase(INavigatorNode node)
        {
            this.TargetNode = node;
        }
        #endregion

      


        #region implements INavigatorNodeProcess

        public bool Rename()
        {
            return this.DoRename(this.TargetNode);
        }
        public bool Delete()
        {
            INavigatorNode p = this.TargetNode;
            // The replacement is chosen before deleting, while the neighbours are still reachable:
            // the previous sibling, else the next sibling, else the parent. For example, deleting
            // the only child selects its parent.
            INavigatorNode nextSelectNode = p.PreviousNode;
            if (nextSelectNode == null)
                nextSelectNode = p.NextNode;
            if (nextSelectNode == null)
                nextSelectNode = p.Parent;

            
            bool result = this.DoDelete(p);

            // The selection moves only when the delete succeeded.
            if (nextSelectNode != null)
            {
                // 删除当前节点以后， 选中此结点之前或之后的某个结点。
                if (result)
                    nextSelectNode.Model.SetSelectNode(new INavigatorNode[] { nextSelectNode });
            }

            return result;
        }

        public bool Publish()
        {
            return this.DoPublish(this.TargetNode);
        }

        #endregion

        #region protected virtual methods
        protected virtual bool DoRename(INavigatorNode node)
        {
            return false;
        }
        protected virtual bool DoDelete(INavigatorNode node)
        {
            return false;
        }

        protected virtual bool DoPublish(INavigatorNode node)
        {
            return false;
        }
        #endregion

        public INavigatorNode TargetNode { get; private set; }


        /// <summary>
        /// An empty hook. Delete does not call it, so the caller must invoke it after Delete.
        /// </summary>
        public virtual void AfterDelete()
        {
            
        }
    }
}
