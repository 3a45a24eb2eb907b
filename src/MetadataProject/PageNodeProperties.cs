/*
 * Adds page-generation switches to a metadata file's property grid, each stored as text in the
 * project item's metadata under a fixed key. Missing metadata is not written on construction;
 * instead the getters fall back to defaults: SameAsProjectDefine for HTML/JS separation, true for
 * page generation and false for controller generation. The controller switch also consults the
 * studio engine and reports true for abstract pages whatever the stored value.
 */
using System;
using System.ComponentModel;
using Microsoft.VisualStudio.Project;
using System.Runtime.InteropServices;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.UI;
using VALRELIO.Runtime.Core;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    [CLSCompliant(false), ComVisible(true)]
    public class PageNodeProperties : MetadataFileNodeProperties
    {
        private const string SEP_HTML_JS = "SeperateHtmlAndJs";
        private const string GENERATE_PAGE = "GeneratePage";
        private const string GENERATE_CONTROLLER = "GenerateController";

        public PageNodeProperties(HierarchyNode node)
            : base(node)
        { }

        #region Page Properties  

        [DisplayName("SeperateHtmlAndJs")]
        [Description("生成页面时分离Html和Js")]
        [SRCategory("Advanced")]
        public SeperatePageAndJsOption SeperatePageAndJs
        {
            get
            {
                string keyvalue = Node.ItemNode.GetMetadata(SEP_HTML_JS);
                if (string.IsNullOrEmpty(keyvalue))
                {
                    //默认应该是工程
                    return SeperatePageAndJsOption.SameAsProjectDefine;
                }
                // A stored name that matches no SeperatePageAndJsOption member makes Enum.Parse
                // throw.
                return (SeperatePageAndJsOption)Enum.Parse(typeof(SeperatePageAndJsOption), keyvalue);
            }

            set
            {
                Node.ItemNode.SetMetadata(SEP_HTML_JS, value.ToString());
            }
        }


        [DisplayName("GeneratePage")]
        [Description("是否生成页面。如果标记为false，则生成代码时跳过本页面(不生成相关的JS,aspx,资源等文件)。")]
        [SRCategory("Advanced")]
        public bool GeneratePage
        {
            get
            {
                string keyvalue = Node.ItemNode.GetMetadata(GENERATE_PAGE);
                if (string.IsNullOrEmpty(keyvalue))
                {
                    // Pages are generated by default when the key was never set.
                    return true;
                }
                return bool.Parse(keyvalue);
            }

            set
            {
                Node.ItemNode.SetMetadata(GENERATE_PAGE, value.ToString());
            }
        }


        [DisplayName("GenerateController")]
        [Description("是否生成控制器。如果标记为false，则生成代码时不生成本页面独有的控制器。")]
        [SRCategory("Advanced")]
        public bool GenerateController
        {
            get
            {
                // The node must be a MetadataFileNode, because its metadata full name is the key
                // for the engine lookup.
                string mName = (this.Node as MetadataFileNode).MetadataFullName;
                var pageInfo = this.Node.GetStudioContext().Engine.TryGetObject<PageInfo>(mName);
                // An abstract page forces true, so any value stored through the setter is ignored
                // for it. When no page info is found, the getter falls through to the metadata.
                if (pageInfo != null && pageInfo.IsAbstracted)
                { return true; }

                string keyvalue = Node.ItemNode.GetMetadata(GENERATE_CONTROLLER);
                if (string.IsNullOrEmpty(keyvalue))
                {
                    //默认应该是False
                    return false;
                }
                return bool.Parse(keyvalue);
            }

            set
            {
                // The setter writes "True" or "False", the forms that bool.Parse reads back in the
                // getter.
                Node.ItemNode.SetMetadata(GENERATE_CONTROLLER, value.ToString());
            }
        }


        #endregion

    }
}
