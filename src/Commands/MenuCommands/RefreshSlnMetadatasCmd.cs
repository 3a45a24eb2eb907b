using System.Collections.Generic;
using EnvDTE;
using Microsoft.VisualStudio.Project;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands
{
    /// <summary>
    /// Menu command 518: refreshes the metadata of every metadata project in the solution. Open
    /// metadata editors are closed first, then each project's captions are redrawn and its engine
    /// reloads its objects.
    /// </summary>
    internal class RefreshSlnMetadatasCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidRefreshSlnMetadatas;
        }

        protected override void CommandExecute()
        {
            CloseMetdataEditors();
            foreach (MetadataProjectNode project in new List<MetadataProjectNode>(Package.MetadataProjects))
            {
                StudioContext studioContext = project.StudioContext;
                if (studioContext == null)
                {
                    continue;
                }
                project.EnumChildNode(node =>
                {
                    try
                    {
                        node.ReDraw(UIHierarchyElement.Caption);
                    }
                    catch { }
                });
                studioContext.Engine.Refresh();
            }
            Package.ShowPromptInStatusBar("刷新解决方案元数据成功");
        }

        protected override bool CommandEnabled()
        {
            return Package.MetadataProjects.Count > 0;
        }

        /// <summary>
        /// Closes every open document that is a metadata file, asking to save the changed ones.
        /// </summary>
        internal static void CloseMetdataEditors()
        {
            Documents documents = DesignerPackage.Instance.DTE2.Documents;
            List<Document> metadataDocuments = new List<Document>();
            foreach (Document doc in documents)
            {
                if (doc != null && !string.IsNullOrEmpty(doc.FullName) && RootObjectTypeHelper.IsMetadataFile(doc.FullName))
                {
                    metadataDocuments.Add(doc);
                }
            }
            foreach (Document doc in metadataDocuments)
            {
                doc.Close(vsSaveChanges.vsSaveChangesPrompt);
            }
        }
    }
}
