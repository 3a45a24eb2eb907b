/*
 * Abstract base for node commands that create a metadata object. A subclass supplies the object
 * through GetAddedObject. The base adds it to the target node's project, lets ProcessBeforeOpen
 * prepare it, then opens its editor. An exception from GetAddedObject is shown with its message
 * and stops the command; a null object or a null added node ends it quietly.
 */
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 新建（编辑）元数据命令
    /// </summary>
    internal abstract class NewMetadataCmd : NodeCommandBase
    {
        protected override void CommandExecute()
        {
            IRootMetadataObject newObj = null;
            try
            {
                newObj = GetAddedObject();
            }
            catch (System.Exception e)
            {
                UIUtils.ShowError(string.Format("创建元数据对象时出错，信息如下:\n{0}", e.Message));
                return;
            }
          
            if (newObj != null)
            {
                // The new object is added under TargetNode, the node the command was run on.
                var newNode = TargetNode.ProjectMgr.AddMetadataObject(newObj, TargetNode);
                if (newNode != null)
                {
                    // Runs after the object is in the project and before the editor opens.
                    ProcessBeforeOpen(newObj);
                    newNode.OpenEditor(true);
                }
            }
        }

        /// <summary>
        /// 增加元数据对象
        /// </summary>
        /// <returns></returns>
        protected abstract IRootMetadataObject GetAddedObject();


        /// <summary>
        /// 打开之前的准备工作供派生类调用
        /// </summary>
        /// <param name="rootObj"></param>
        protected virtual void ProcessBeforeOpen(IRootMetadataObject rootObj)
        {
        }


        /// <summary>
        /// 获取根命名空间
        /// </summary>
        /// <returns></returns>
        protected virtual string GetInitNameSpace()
        {
            // By default the namespace comes from the target node; subclasses may override this.
            return TargetNode.GetNameSpace();
        }
    }
}
