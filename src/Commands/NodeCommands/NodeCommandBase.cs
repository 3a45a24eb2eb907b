/*
 * Abstract base for commands run on a metadata project tree node. Execute records the node, its
 * project folder and the parameter, sets MetadataProjectNode.Current, and only then calls the
 * subclass's CommandExecute. Subclasses therefore read TargetNode, ProjectFolder, CommandParam and
 * StudioContext from that state. Exceptions from CommandExecute are shown as one error listing the
 * messages of the whole inner-exception chain. The start and finish of each command are logged,
 * and the command ID is requested from the subclass once and then cached.
 */
using System;
using log4net;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    /// <summary>
    /// 节点命令基类
    /// </summary>
    abstract class NodeCommandBase
    {
        /// <summary>
        /// 命令Id
        /// </summary>
        private uint? _commandID;

        /// <summary>
        /// Taken from DesignerPackage.Instance when the command is constructed.
        /// </summary>
        protected DesignerPackage Package { get; set; }

        ILog _log;

        public NodeCommandBase()
        {
            this._log = LogManager.GetLogger(GetType());
            this.Package = DesignerPackage.Instance;
        }

        /// <summary>
        /// 查询命令状态
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="pCmdText"></param>
        /// <returns></returns>
        public virtual QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // By default every node type is supported and enabled; subclasses such as
            // DeployFileCmd narrow this.
            return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
        }

        /// <summary>
        /// 菜单命令ID
        /// </summary>
        public uint CommandID
        {
            get
            {
                // GetCommandID is called on first access only; later reads return the cached
                // value.
                if (!_commandID.HasValue)
                {
                    _commandID = GetCommandID();
                }
                return _commandID ?? 0;
            }
        }

        /// <summary>
        /// 获取菜单命令ID
        /// </summary>
        /// <returns></returns>
        protected abstract uint GetCommandID();

        /// <summary>
        /// 执行命令（供派生类执行特定命令）
        /// </summary>
        protected abstract void CommandExecute();

        /// <summary>
        /// 命令被调用时会被执行
        /// </summary>
        /// <param name="targetNode"></param>
        public void Execute(HierarchyNode targetNode, object param = null)
        {
            // targetNode must not be null. All state is assigned before CommandExecute, which
            // relies on it.
            ProjectFolder = targetNode.ProjectMgr.ProjectFolder;
            TargetNode = targetNode;
            // The "as" cast leaves Current null when the node's project manager is not a
            // MetadataProjectNode.
            MetadataProjectNode.Current = targetNode.ProjectMgr as MetadataProjectNode;
            CommandParam = param;
            this._log.InfoFormat("node command start, targetnode: [{0}]", TargetNode.Caption);
            try
            {
                CommandExecute();
            }
            catch (Exception e)
            {
                string message = e.Message;
                Exception inner = e.InnerException;
                // An outer message "A" with inner "B" gives "A" and "B" on separate lines.
                while (inner != null)
                {
                    message = message + Environment.NewLine + inner.Message;
                    inner = inner.InnerException;
                }
                VALRELIO.Studio.Common.Utils.UIUtils.ShowError(string.Format("执行命令[{0}]时发生错误，信息如下\n{1}",this.GetType().ToString(), message));
            }
            // Logged even after a failure, because the exception is caught above.
            this._log.InfoFormat("node command finish, targetnode: [{0}]", TargetNode.Caption);
        }

        protected string ProjectFolder { get; private set; }

        protected HierarchyNode TargetNode { get; private set; }

        /// <summary>
        /// Resolved from TargetNode on each access, so it is usable only after Execute has set the
        /// node.
        /// </summary>
        protected StudioContext StudioContext
        {
            get
            {
                return TargetNode.GetStudioContext();
            }
        }

        /// <summary>
        /// 当前命令的参数
        /// </summary>
        protected object CommandParam { get; private set; }
    }
}
