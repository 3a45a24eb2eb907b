/*
 * Bridges an add-in command object into the metadata project tree's context menu. When the shell
 * queries status, the selected node's type is translated into the add-in's own node-type
 * enumeration, the add-in decides visibility, and the menu text is written straight into the
 * native OLECMDTEXT buffer. On execution the root metadata objects behind the target node are
 * gathered and passed as an array to the add-in, together with the engine and the command
 * parameter. For a project node these are every matching metadata file, and for a file node just
 * that file. Both paths dereference TargetCommand without a check, so it must be assigned before
 * the shell calls in.
 */
namespace VALRELIO.Studio.VSExtension.Designer.Extensibility
{
    using VALRELIO.Runtime.Metadata.Engine;
    using VALRELIO.Runtime.Metadata.Model;
    using VALRELIO.Studio.Common;
    using VALRELIO.Studio.Common.Utils;
    using VALRELIO.Studio.Extensibility;
    using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
    using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Project;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using EnvDTE;
    using EnvDTE80;

    /// <summary>
    /// 加载的视角节点命令
    /// </summary>
    class AddinNodeCommand : NodeCommandBase
    {
        /// <summary>
        /// 目标命令
        /// </summary>
        public IStudioNodeCommand TargetCommand { get; set; }

        /// <summary>
        /// 视角命令ID
        /// </summary>
        public uint CommandID
        {
            // Returned unchanged by GetCommandID; nothing in this class assigns it, so whoever
            // creates the command must set it.
            get;
            set;
        }

        /// <summary>
        /// 命令文本
        /// </summary>
        public string CommandText
        {
            get
            {
                // Without a target command the menu text is an empty string rather than an
                // exception.
                if (TargetCommand != null)
                {
                    return TargetCommand.Text;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取命令ID
        /// </summary>
        /// <returns>命令ID</returns>
        protected override uint GetCommandID()
        {
            return this.CommandID;
        }

        /// <summary>
        /// 查询命令状态
        /// </summary>
        /// <param name="nodeType">当前选择的节点类型</param>
        /// <param name="pCmdText">命令执行文本</param>
        /// <returns>返回当前节点的可见状态</returns>
        public override QueryStatusResult QueryCommandStatus(VALRELIO.Studio.Common.MetadataNodeType nodeType, IntPtr pCmdText)
        {
            // The add-in API uses its own node-type enumeration, so the studio type is translated
            // first; types without a mapping end up as Other.
            ExtenMetadataNodeType metadataNodeType = ConvertNodeType(nodeType);

            if (TargetCommand.IsVisable(metadataNodeType))
            {
                // The translated type from the latest visible status query stays on the target
                // command, so the add-in can tell which kind of node it was shown for.
                TargetCommand.ExecuteNodeType = metadataNodeType;
                // Text is written only for visible commands; the invisible branch leaves the
                // caller's buffer untouched.
                SetOleCmdText(pCmdText, CommandText);
                return QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
            }

            // The command is hidden, not merely disabled, when the add-in rejects the node type.
            return QueryStatusResult.INVISIBLE;

        }

        /// <summary>
        /// 转换节点类型
        /// </summary>
        /// <param name="nodeType">当前GTP节点类型</param>
        /// <returns>返回 转换后的 <see cref="ExtenMetadataNodeType"/></returns>
        private ExtenMetadataNodeType ConvertNodeType(MetadataNodeType nodeType)
        {
            // The mapping is mostly one-to-one by name, except that Form maps to WinForm and
            // WorkFlow maps to WorkFlowOrApprovalPage; any value without a case falls through to
            // Other, the same result as MetadataNodeType.Other.
            switch (nodeType)
            {
                //窗体
                case VALRELIO.Studio.Common.MetadataNodeType.Form:
                    return ExtenMetadataNodeType.WinForm;
                //工作流、审批页面
                case MetadataNodeType.WorkFlow:
                    return ExtenMetadataNodeType.WorkFlowOrApprovalPage;

                //根目录树节点
                case MetadataNodeType.ProjectNode:
                    return ExtenMetadataNodeType.ProjectNode;
                //工具箱
                case MetadataNodeType.ToolBox:
                    return ExtenMetadataNodeType.ToolBox;
                //实体图
                case MetadataNodeType.EntityDiagram:
                    return ExtenMetadataNodeType.EntityDiagram;
                //处理图
                case MetadataNodeType.ProcessDiagram:
                    return ExtenMetadataNodeType.ProcessDiagram;
                //物理文件
                case MetadataNodeType.PhysicalFile:
                    return ExtenMetadataNodeType.PhysicalFile;
                //接口节点
                case MetadataNodeType.WebService:
                    return ExtenMetadataNodeType.WebService;

                //项目树根节点
                case MetadataNodeType.BizFormNode:
                    return ExtenMetadataNodeType.BizFormNode;
                //布局
                case MetadataNodeType.BizForm:
                    return ExtenMetadataNodeType.BizForm;
                //服务
                case MetadataNodeType.Service:
                    return ExtenMetadataNodeType.Service;
                //结果树
                case MetadataNodeType.ResultTree:
                    return ExtenMetadataNodeType.ResultTree;
                //操作计划树
                case MetadataNodeType.OperationPlanTree:
                    return ExtenMetadataNodeType.OperationPlanTree;
                //服务树
                case MetadataNodeType.ServiceTree:
                    return ExtenMetadataNodeType.ServiceTree;
                //报表
                case MetadataNodeType.ReportForm:
                    return ExtenMetadataNodeType.ReportForm;
                //构件
                case MetadataNodeType.Component:
                    return ExtenMetadataNodeType.Component;
                //业务组件
                case MetadataNodeType.Biz:
                    return ExtenMetadataNodeType.Biz;
                //契约
                case MetadataNodeType.Contract:
                    return ExtenMetadataNodeType.Contract;
                //控件库
                case MetadataNodeType.ControlLibrary:
                    return ExtenMetadataNodeType.ControlLibrary;
                //动态实体
                case MetadataNodeType.Entity:
                    return ExtenMetadataNodeType.Entity;
                case MetadataNodeType.CS:
                    return ExtenMetadataNodeType.CS;
                case MetadataNodeType.Feature:
                    return ExtenMetadataNodeType.Feature;
                case MetadataNodeType.Other:
                    return ExtenMetadataNodeType.Other;
                default:
                    return ExtenMetadataNodeType.Other;
            }
        }

        /// <summary>
        /// 设置当前菜单项的文本
        /// </summary>
        /// <param name="pCmdText">菜单互操作对象指针</param>
        /// <param name="text">菜单文本</param>
        private void SetOleCmdText(IntPtr pCmdText, string text)
        {
            // The structure is read only to learn cwBuf, the capacity of the caller's character
            // buffer; the text itself is written through raw pointer offsets into the caller's
            // memory.
            OLECMDTEXT oleText = (OLECMDTEXT)Marshal.PtrToStructure(pCmdText, typeof(OLECMDTEXT));
            char[] menuText = text.ToCharArray();
            // Get the offset to the rgwz member.
            IntPtr offset = (IntPtr)((long)pCmdText + (long)Marshal.OffsetOf(typeof(OLECMDTEXT), "rgwz"));

            // Get the offset to the cwActual member.
            IntPtr pInt = (IntPtr)((long)pCmdText + (long)Marshal.OffsetOf(typeof(OLECMDTEXT), "cwActual"));

            // Copy the chars of the menu text from the menuText char array.
            int numCharsToCopy = (int)Math.Min(oleText.cwBuf - 1, menuText.Length);
            // One slot of cwBuf is kept for the terminator: with cwBuf 10 and an 11-character
            // text, 9 characters are copied, the zero char goes at byte offset 18 (two bytes per
            // UTF-16 char) and cwActual becomes 10; shorter texts are copied whole.
            Marshal.Copy(menuText, 0, offset, numCharsToCopy);
            // Append a zero char.
            Marshal.WriteInt16((IntPtr)((long)offset + (numCharsToCopy * 2)), 0);
            // Write the number of actual chars copied into output variable pcwActual.
            Marshal.WriteInt32(pInt, numCharsToCopy + 1);
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        protected override void CommandExecute()
        {
            try
            {
                // The finally block resets the cursor, so it is restored even when the add-in
                // throws.
                Cursor.Current = Cursors.WaitCursor;
                List<IRootMetadataObject> listroot = new List<IRootMetadataObject>();
                //【1】批量添加窗体、物理文件
                if (this.TargetNode is ProjectNode)
                {
                    // A project node gathers every metadata file below it that the add-in accepts,
                    // so the add-in gets all of them in one call.
                    List<IRootMetadataObject> matched = this.GetAllMatchedRootMetadataObjects(TargetNode);
                    if (matched != null && matched.Count > 0)
                    {
                        listroot.AddRange(matched);
                    }
                }
                //单个窗体、物理文件添加
                else if (TargetNode is FileNode)
                {
                    // File nodes that are not metadata files contribute nothing, which leaves the
                    // list empty and leads to the prompt below.
                    MetadataFileNode file = TargetNode as MetadataFileNode;
                    if (file != null)
                    {

                        // Files whose metadata object the engine does not return are skipped.
                        var rootTag = this.StudioContext.Engine.TryGetObject(file.MetadataFullName);

                        if (rootTag != null)
                        {
                            listroot.Add(rootTag);
                        }
                    }
                }
                // The add-in is never invoked with an empty array; the user is told that no
                // metadata was found instead.
                if (listroot != null && listroot.Count > 0)
                {
                    TargetCommand.Execute(listroot.ToArray(), this.StudioContext.Engine, this.CommandParam);
                }
                else
                {
                    UIUtils.ShowPrompt("执行当前命令的元数据信息为空");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by the add-in, is shown with the command text
                // and the full exception instead of being passed on to the shell.
                UIUtils.ShowError(string.Format("执行命令[{0}]发生异常终止。\r\n详细信息如下：{1}", this.CommandText, ex));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// 获取所有匹配的 RootMetadataObjects
        /// </summary>
        /// <param name="targetNode">元数据工程节点</param>
        /// <returns>返回获取所有匹配的 RootMetadataObjects</returns>
        private List<IRootMetadataObject> GetAllMatchedRootMetadataObjects(HierarchyNode targetNode)
        {
            List<IRootMetadataObject> results = new List<IRootMetadataObject>();
            // The callback runs for each child node that EnumChildNode visits; only metadata files
            // pass, and of those only the ones whose translated type the add-in accepts through
            // AccessNodeType.
            targetNode.EnumChildNode(node =>
            {
                if (node is MetadataFileNode)
                {

                    MetadataFileNode metadataFile = node as MetadataFileNode;

                    if (TargetCommand.AccessNodeType(ConvertNodeType(metadataFile.GetNodeType())))
                    {
                        // Objects the engine does not return are dropped silently, so the result
                        // can be shorter than the number of matching files, or empty.
                        var rootobject = this.StudioContext.Engine.TryGetObject(metadataFile.MetadataFullName);
                        if (rootobject != null)
                        {
                            results.Add(rootobject);
                        }
                    }
                }
            });

            return results;
        }

        /// <summary>
        /// 获取所有的元数据工程
        /// </summary>
        /// <returns>返回 MetadataProjectNode 数组</returns>
        private MetadataProjectNode[] GetMetdataProjects()
        {
            // With no open solution an empty array is returned instead of querying for projects.
            Solution solution = Package.DTE2.Solution;
            if (solution == null || !solution.IsOpen)
            {
                return new MetadataProjectNode[0];
            }
            return solution.GetMetdataProjects();
        }
    }
}
