/*
 * Validates the business component files under the selected navigator nodes and reports the
 * results in the validation-error tool window and the status bar. CalcValidateNodes drops selected
 * nodes whose ancestor is also selected, and CalcBizComponents collects the BizForm file nodes
 * under the rest. For each file, Validate checks the component and each metadata object it
 * references, maps the referenced objects' paths into the component's path space, and replaces the
 * component's messages in its container. It also passes the results to an open editor. Run's
 * finally block updates the window and status bar even when validation throws.
 */
using System;
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.VSExtension.Designer.ToolWindow;
using System.Collections.Generic;
using VALRELIO.Studio.Controls.IStudio.Model;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Runtime.Validation;
using VALRELIO.Runtime.Metadata.Model.BizComponent;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Controls.Utils;
using VALRELIO.Studio.Metadata.Model.Mapping;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Common.Validation;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
using System.Linq;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    public class ValidateAction : StudioUIActionBase
    {
        public override void Run()
        {
            // The window is fetched before validating so the finally block can use it.
            var toolWindow = DesignerPackage.Instance.GetValidationErrorToolWindow();
            try
            {
                Validate();
            }
            finally
            {
                // The window is shown when there is any message, but the status depends only on
                // ErrorCount, so a run with warnings only shows the window and still reports
                // "校验通过".
                if (StudioGlobalContext.MessageContainer.Count > 0)
                {
                    var winFrame = (Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame)toolWindow.Frame;
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(winFrame.Show());
                }
                toolWindow.RefreshErrorStatus();
                if (StudioGlobalContext.MessageContainer.ErrorCount == 0)
                {
                    DesignerPackage.Instance.ShowPromptInStatusBar("校验通过");
                }
                else
                {
                    DesignerPackage.Instance.ShowPromptInStatusBar("校验失败");
                }
            }
        }

        void Validate()
        {
            IList<MetadataFileNode> fileNodes = CalcBizComponents();
            IMetadataDesigntimeEngine engine;
            IBizComponentInfo bizCompInfo;
            RefMetadataObject[] refMetadatas;
            MessageContainer messageContainer;
            List<ValidationResult> allResults;
            string fullName;
            string validationPath;
            ValidationMessage message;
            IStudioModelEditor editor;
            foreach (var bizCompFile in fileNodes)
            {
                // Sets the static current project to this file's project before its engine is
                // used.
                MetadataProjectNode.Current = bizCompFile.ProjectMgr as MetadataProjectNode;
                engine = bizCompFile.GetStudioContext().Engine;
                bizCompInfo = engine.TryGetObject<IBizComponentInfo>(bizCompFile.MetadataFullName);
                refMetadatas = bizCompInfo.RefMetadataObjects.ToArray();
                messageContainer = bizCompFile.GetStudioContext().MessageContainer;
                // Changes to the container are bracketed by BeginChangeContainer and
                // EndChangeContainer, with the end call in finally so it runs even when validation
                // throws.
                messageContainer.BeginChangeContainer();
                try
                {
                    allResults = new List<ValidationResult>();
                    allResults.AddRange(ValidateUtils.Validate(bizCompInfo));
                    allResults.AddRange(ValidateRefMetadata(engine, bizCompInfo, refMetadatas));
                    fullName = bizCompInfo.FullName;
                    // The container is cleared for the component's full name before the new
                    // messages are added.
                    ValidateUtils.Clear(messageContainer, engine, fullName);
                    foreach (var result in allResults)
                    {
                        // A result without a ValidationUri gets a null MetadataPath.
                        validationPath = result.ValidationUri == null ? null : result.ValidationUri.Key;
                        message = new ValidationMessage()
                        {
                            Engine = engine,
                            FullName = fullName,
                            Description = result.Message,
                            Level = ValidateUtils.GetLevel(result.Type),
                            MetadataPath = validationPath,
                            MetadataType = bizCompInfo.ObjectType.ToString(),
                            ValidationResult = result
                        };
                        messageContainer.Add(message);
                    }

                    //Update Editor Result
                    editor = bizCompFile.Editor == null ? null : bizCompFile.Editor.EditCtrl as IStudioModelEditor;

                    if (editor != null)
                        editor.SetValidationResult(allResults.ToArray(), null);
                }
                finally
                {
                    messageContainer.EndChangeContainer();
                }
            }
        }

        /// <summary>
        /// Validates each referenced root object by name. It skips references with an empty name or
        /// one the engine cannot resolve. Each result's ValidationUri.Key is rewritten in place to
        /// a path inside the component, and results without a ValidationUri are kept unchanged.
        /// </summary>
        IList<ValidationResult> ValidateRefMetadata(IMetadataDesigntimeEngine engine, IBizComponentInfo bizComp, RefMetadataObject[] refMetadatas)
        {
            List<ValidationResult> allResult = new List<ValidationResult>();
            string metadataName;
            IRootMetadataObject refMetadata;
            ValidationResults results;
            foreach (var objRef in refMetadatas)
            {
                metadataName = objRef.MetadataObjectName;
                if (string.IsNullOrEmpty(metadataName))
                    continue;
                refMetadata = engine.TryGetObject(metadataName);
                if (refMetadata == null)
                    continue;
                results = ValidateUtils.Validate(refMetadata);
                foreach (var item in results)
                {
                    if (item.ValidationUri == null)
                        continue;
                    var key = item.ValidationUri.Key;
                    item.ValidationUri.Key = CalcBizCompObjectPath(bizComp, refMetadata, key);
                }
                allResult.AddRange(results);
            }
            return allResult;
        }

        /// <summary>
        /// Only BizEntityObject and BizPageInfo objects have a path mapping; any other type maps to
        /// "/".
        /// </summary>
        private string CalcBizCompObjectPath(IBizComponentInfo bizComp, IRootMetadataObject childMetadata, string childMetadataObjectPath)
        {
            if (childMetadata.ObjectType == RootObjectType.BizEntityObject)
                return new BizEntityObjectPathMapping().CalcBizCompObjectPath(bizComp, childMetadata, childMetadataObjectPath);
            else if (childMetadata.ObjectType == RootObjectType.BizPageInfo)
                return new BizPageObjectPathMapping().CalcBizCompObjectPath(bizComp, childMetadata, childMetadataObjectPath);
            return "/";
        }
        public override string Text
        {
            get { return "验证"; }
        }

        public override string Group
        {
            get
            {
                return "3Publish";
            }
        }

        public override bool IsVisible
        {
            get
            {
                return Selection != null && Selection.SelectedCount > 0;
            }
        }

        private IList<MetadataFileNode> CalcBizComponents()
        {
            // Nodes are first deduplicated by ancestry and then expanded into BizForm file nodes.
            IList<INavigatorNode> nodes = CalcValidateNodes();
            List<MetadataFileNode> fileNodes = new List<MetadataFileNode>();
            CalcBizComponents(fileNodes, nodes.ToArray());
            return fileNodes;
        }

        /// <summary>
        /// 计算所有已选项目中的业务对象组件元数据文件节点.
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="nodes"></param>
        private void CalcBizComponents(IList<MetadataFileNode> collection, params INavigatorNode[] nodes)
        {
            MetadataFileNode fileNode;
            INavigatorNode[] nodeCollection;
            foreach (var node in nodes)
            {
                if (node.NodeType == "BizForm")
                {
                    fileNode = ((MetadataNavigatorNode)node).NodeTag as MetadataFileNode;
                    if (fileNode == null)
                        break;
                    collection.Add(fileNode);
                }
                else if (node.HasChild)
                {
                    nodeCollection = new INavigatorNode[node.Nodes.Count];
                    node.Nodes.CopyTo(nodeCollection, 0);
                    CalcBizComponents(collection, nodeCollection);
                }
            }

        }

        /// <summary>
        /// 计算需要验证的节点.只有父节点选择的情况下，可除去子节点.
        /// </summary>
        /// <returns></returns>
        private IList<INavigatorNode> CalcValidateNodes()
        {
            // Example: with the selection [Folder F inside Project P, P, X], F is added first. P
            // then removes F as its descendant and is added, and X is added, giving [P, X]. The
            // loop works on a ToArray snapshot so items can be removed during the loop.
            var items = Selection.SelectedObjects;
            List<INavigatorNode> collection = new List<INavigatorNode>();
            bool isContinue = false;
            foreach (INavigatorNode item in items)
            {
                isContinue = false;
                foreach (INavigatorNode collectedNode in collection.ToArray())
                {
                    if (IsParentOfOther(item, collectedNode))
                    {
                        collection.Remove(collectedNode);
                    }
                    else if (IsParentOfOther(collectedNode, item))
                    {
                        isContinue = true;
                        break;
                    }   
                }
                if (!isContinue)
                    collection.Add(item);
            }
           
            return collection;
        }

        /// <summary>
        /// Walks up from child through every ancestor, not only the direct parent. The comparison
        /// is by reference, and a node is never its own ancestor.
        /// </summary>
        private bool IsParentOfOther(INavigatorNode parent, INavigatorNode child)
        {
            INavigatorNode tmpChild = child;
            while (tmpChild.Parent != null)
            {
                if (tmpChild.Parent == parent)
                    return true;
                tmpChild = tmpChild.Parent;
            }
            return false;
        }
    }
}
