/*
 * Exposes a GenerateService switch for an entity file in the property grid, kept as text in the
 * project item's metadata. The constructor writes true whenever that metadata is empty, so the
 * getter can call bool.Parse without checking for a missing value.
 */
using System;
using Microsoft.VisualStudio.Project;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    [CLSCompliant(false), ComVisible(true)]
    public class EntityNodeProperties : MetadataFileNodeProperties
    {
        private const string GENERATE_SERVICE = "GenerateService";

        public EntityNodeProperties(HierarchyNode node)
            : base(node)
        {
            if (string.IsNullOrEmpty(Node.ItemNode.GetMetadata(GENERATE_SERVICE)))
            {
                GenerateService = true;
            }

        }

        [DisplayName("GenerateService")]
        [Description("是否生成服务")]
        [SRCategory("Advanced")]
        public virtual bool GenerateService
        {
            get
            {
                return bool.Parse(Node.ItemNode.GetMetadata(GENERATE_SERVICE));
            }
            set
            {
                // value.ToString() stores "True" or "False", both of which bool.Parse reads back.
                Node.ItemNode.SetMetadata(GENERATE_SERVICE, value.ToString());
            }
        }
    }
}
