/*
 * Represents an assembly reference in the metadata project and writes its Name and AssemblyName
 * metadata into its project item. Before the reference is added, an existing reference with the
 * same caption but a different path is selected and deleted through the Edit.Delete command.
 */
using System;
using Microsoft.VisualStudio.Project;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    class MetadataAssemblyReferenceNode : AssemblyReferenceNode
    {
        public MetadataAssemblyReferenceNode(ProjectNode root, ProjectElement element)
            : base(root, element)
        {
        }

        public MetadataAssemblyReferenceNode(ProjectNode root, string assemblyPath)
            : base(root, assemblyPath)
        {
        }

        protected override void BindReferenceData()
        {
            // Creates a Reference item named after the assembly when there is no backing element,
            // so the metadata calls below have a target.
            if (this.ItemNode == null || this.ItemNode.Item == null)
            {
                this.ItemNode = new ProjectElement(this.ProjectMgr, AssemblyName.Name, Microsoft.VisualStudio.Project.ProjectFileConstants.Reference);
            }

            this.ItemNode.SetMetadata(ProjectFileConstants.Name, AssemblyName.Name);
            if (!string.IsNullOrEmpty(this.Url))
            {
                // Stores only the file name, so a Url of C:\libs\Foo.dll gives Foo.dll.
                this.ItemNode.SetMetadata(ProjectFileConstants.AssemblyName, System.IO.Path.GetFileName(this.Url));
            }
            else
            {
                this.ItemNode.SetMetadata(ProjectFileConstants.AssemblyName, null);
            }
            this.SetReferenceProperties();
        }

        protected override bool CanAddReference(out ReferenceNode.CannotAddReferenceErrorMessage errorHandler)
        {
            errorHandler = null;
            // Check that this file is not already referenced
            ReferenceContainerNode referencesFolder = this.ProjectMgr.FindChild("引用") as ReferenceContainerNode;
            ReferenceNode existReference = null;
            Action<HierarchyNode> action = delegate(HierarchyNode reference)
            {
                // Keeps the last matching child. A child with the same caption and the same Url
                // does not count as a clash.
                if (reference.Caption == this.Caption && reference.Url != this.Url)
                {
                    existReference = reference as ReferenceNode;
                }
            };
            HierarchyNodeExtension.EnumChildNode(referencesFolder, action);
            if (existReference != null)
            {
                HierarchyNodeExtension.Select(existReference);
                (this.ProjectMgr as MetadataProjectNode).Package.DTE2.ExecuteCommand("Edit.Delete", "");
                // The base check is skipped once a clashing reference has been removed.
                return true;
            }
            return base.CanAddReference(out errorHandler);
        }
    }
}
