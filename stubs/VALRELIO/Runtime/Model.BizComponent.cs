// Stand-in for the maker's business component model (VALRELIO.Runtime.Metadata.Model.BizComponent): referenced objects, activities, permission items, page views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.UI;

namespace VALRELIO.Runtime.Metadata.Model.BizComponent
{
    /// <summary>
    /// 业务组件：引用一组元数据对象
    /// </summary>
    public interface IBizComponentInfo : IRootMetadataObject
    {
        List<RefMetadataObject> RefMetadataObjects { get; }
    }

    #region 活动与权限

    public enum BizActivityType
    {
        ViewPage,
        Operation
    }

    /// <summary>
    /// 业务活动：打开页面（某一状态）或执行实体操作
    /// </summary>
    public interface IBizActivityInfo : IMetadataObject
    {
        bool IsDefaultActivity { get; set; }

        /// <summary>
        /// 页面或实体的全名
        /// </summary>
        string MetadataObjectName { get; set; }

        /// <summary>
        /// 打开页面的活动在站点中的相对地址；其他活动为 null
        /// </summary>
        string Url { get; }
    }

    public class BizActivityInfo : AbstractMetadataObject, IBizActivityInfo
    {
        [XmlIgnore]
        public string Url
        {
            get
            {
                if (ActivityType != BizActivityType.ViewPage || string.IsNullOrEmpty(MetadataObjectName))
                {
                    return null;
                }
                string url = FullNames.PageUrl(MetadataObjectName);
                return string.IsNullOrEmpty(PageState) ? url : url + "?PageState=" + Uri.EscapeDataString(PageState);
            }
        }

        private BizActivityType _activityType;

        public BizActivityType ActivityType
        {
            get { return _activityType; }
            set { SetProperty(ref _activityType, value); }
        }

        private bool _isDefaultActivity;

        public bool IsDefaultActivity
        {
            get { return _isDefaultActivity; }
            set { SetProperty(ref _isDefaultActivity, value); }
        }

        private string _metadataObjectName;

        public string MetadataObjectName
        {
            get { return _metadataObjectName; }
            set { SetProperty(ref _metadataObjectName, value); }
        }

        private string _pageState;

        public string PageState
        {
            get { return _pageState; }
            set { SetProperty(ref _pageState, value); }
        }

        private string _flowNodeType;

        public string FlowNodeType
        {
            get { return _flowNodeType; }
            set { SetProperty(ref _flowNodeType, value); }
        }

        private string _operationName;

        public string OperationName
        {
            get { return _operationName; }
            set { SetProperty(ref _operationName, value); }
        }
    }

    public enum AuthItemLabel
    {
        Custom,
        ViewAction,
        CreateAction,
        EditAction,
        DeleteAction
    }

    public enum AuthBindingType
    {
        Page,
        PageState,
        Service,
        WinAction
    }

    /// <summary>
    /// 权限项绑定的一个对象：页面、页面状态、服务操作或页面动作
    /// </summary>
    public class AuthBindingInfo
    {
        public AuthBindingType BindingType { get; set; }

        public string MetadataObjectName { get; set; }

        public string PageState { get; set; }

        public string ServiceOperation { get; set; }

        public string PageAction { get; set; }
    }

    /// <summary>
    /// 权限项：授予即授予其全部绑定
    /// </summary>
    public class BizAuthItemInfo : AbstractMetadataObject
    {
        private readonly List<AuthBindingInfo> _bindings = new List<AuthBindingInfo>();

        private AuthItemLabel _label;

        public AuthItemLabel Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        private string _group;

        public string Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        public List<AuthBindingInfo> Bindings
        {
            get { return _bindings; }
        }
    }

    #endregion

    #region 页面视图

    /// <summary>
    /// 页面中的一个视图
    /// </summary>
    public interface IBizViewInfo
    {
        string Name { get; set; }
    }

    public class BizToolbarCategoryInfo
    {
        private readonly List<string> _items = new List<string>();

        public string AlignType { get; set; }

        public string CategoryType { get; set; }

        /// <summary>
        /// 工具按钮（页面动作名）
        /// </summary>
        public List<string> Items
        {
            get { return _items; }
        }
    }

    public interface IBizToolbarViewInfo : IBizViewInfo
    {
        List<BizToolbarCategoryInfo> Categories { get; }
    }

    public class BizToolbarViewInfo : IBizToolbarViewInfo
    {
        private readonly List<BizToolbarCategoryInfo> _categories = new List<BizToolbarCategoryInfo>();

        public string Name { get; set; }

        public List<BizToolbarCategoryInfo> Categories
        {
            get { return _categories; }
        }
    }

    public class BizTabInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// 页签中显示的视图名
        /// </summary>
        public string RefView { get; set; }
    }

    public interface IBizTabViewInfo : IBizViewInfo
    {
        int ActiveTabIndex { get; set; }

        string TabPosition { get; set; }

        List<BizTabInfo> Tabs { get; }
    }

    public class BizTabViewInfo : IBizTabViewInfo
    {
        private readonly List<BizTabInfo> _tabs = new List<BizTabInfo>();

        public string Name { get; set; }

        public int ActiveTabIndex { get; set; }

        public string TabPosition { get; set; }

        public List<BizTabInfo> Tabs
        {
            get { return _tabs; }
        }
    }

    public interface IBizGridViewInfo : IBizViewInfo
    {
        List<string> Columns { get; }

        bool AllowMultiRowSelect { get; set; }

        string DataSourceName { get; set; }

        int Headers { get; set; }

        bool ShowFootRow { get; set; }

        bool ShowRowNumber { get; set; }

        int Width { get; set; }

        int Height { get; set; }
    }

    public class BizGridViewInfo : IBizGridViewInfo
    {
        private readonly List<string> _columns = new List<string>();

        public string Name { get; set; }

        public List<string> Columns
        {
            get { return _columns; }
        }

        public bool AllowMultiRowSelect { get; set; }

        public string DataSourceName { get; set; }

        /// <summary>
        /// 表头行数
        /// </summary>
        public int Headers { get; set; }

        public bool ShowFootRow { get; set; }

        public bool ShowRowNumber { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// 实体视图中的一组字段
    /// </summary>
    public class BizFieldCategoryInfo
    {
        private readonly List<string> _fields = new List<string>();

        public string Name { get; set; }

        public string Text { get; set; }

        public int ColCount { get; set; }

        public int RowCount { get; set; }

        public int LabelWidth { get; set; }

        public string LayoutStyle { get; set; }

        public List<string> Fields
        {
            get { return _fields; }
        }
    }

    public interface IBizEntityViewInfo : IBizViewInfo
    {
        List<BizFieldCategoryInfo> Categories { get; }

        string CategoryStyle { get; set; }

        string DataSourceName { get; set; }
    }

    public class BizEntityViewInfo : IBizEntityViewInfo
    {
        private readonly List<BizFieldCategoryInfo> _categories = new List<BizFieldCategoryInfo>();

        public string Name { get; set; }

        public List<BizFieldCategoryInfo> Categories
        {
            get { return _categories; }
        }

        public string CategoryStyle { get; set; }

        public string DataSourceName { get; set; }
    }

    #endregion

    #region 业务表单中的页面与实体

    /// <summary>
    /// 业务表单中的页面：视图与尺寸取自所引用的页面元数据
    /// </summary>
    public interface IBizPageInfo : IBizPageBaseInfo
    {
        IList<IBizViewInfo> Views { get; }

        int PageWidth { get; }

        int PageHeight { get; }
    }

    public class BizPageInfo : IBizPageInfo, IBizFormOwned
    {
        private BizPageInfo()
        {
        }

        public BizPageInfo(IBizFormInfo bizForm, string pageFullName)
        {
            BizForm = bizForm;
            PageFullName = pageFullName;
        }

        [XmlIgnore]
        [Browsable(false)]
        public IBizFormInfo BizForm { get; set; }

        public string PageFullName { get; set; }

        public string Name
        {
            get { return FullNames.NameOf(PageFullName); }
        }

        public string Namespace
        {
            get { return FullNames.NamespaceOf(PageFullName); }
        }

        /// <summary>
        /// 站点中页面的相对地址：命名空间/页面名/页面名.aspx
        /// </summary>
        public string Url
        {
            get { return FullNames.PageUrl(PageFullName); }
        }

        [XmlIgnore]
        public IList<IBizViewInfo> Views
        {
            get
            {
                IPageInfo page = Page;
                return page == null ? new List<IBizViewInfo>() : page.Views.ToList();
            }
        }

        public int PageWidth
        {
            get { return Page == null ? 0 : Page.PageWidth; }
        }

        public int PageHeight
        {
            get { return Page == null ? 0 : Page.PageHeight; }
        }

        private IPageInfo Page
        {
            get
            {
                IMetadataEngine engine = FullNames.EngineOf(BizForm);
                return engine == null ? null : engine.TryGetObject<IPageInfo>(PageFullName);
            }
        }
    }

    /// <summary>
    /// 业务表单中的实体：实体经关系引用的其他实体
    /// </summary>
    public class BizEntityInfo
    {
        public BizEntityInfo(IBizFormInfo bizForm, string entityFullName)
        {
            BizForm = bizForm;
            EntityFullName = entityFullName;
        }

        public IBizFormInfo BizForm { get; private set; }

        public string EntityFullName { get; private set; }

        public List<BizEntityInfo> RefEntities
        {
            get
            {
                var result = new List<BizEntityInfo>();
                IMetadataEngine engine = FullNames.EngineOf(BizForm);
                IEntityInfo entity = engine == null ? null : engine.TryGetObject<IEntityInfo>(EntityFullName);
                if (entity == null)
                {
                    return result;
                }
                foreach (ILinkPropertyInfo link in entity.Properties.OfType<ILinkPropertyInfo>())
                {
                    IRelationInfo relation = link.Relation;
                    if (relation == null)
                    {
                        continue;
                    }
                    string other = relation.SourceEntityName == EntityFullName ? relation.DestinationEntityName : relation.SourceEntityName;
                    if (!string.IsNullOrEmpty(other) && !result.Any(r => r.EntityFullName == other))
                    {
                        result.Add(new BizEntityInfo(BizForm, other));
                    }
                }
                return result;
            }
        }
    }

    internal static class FullNames
    {
        public static string NameOf(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return fullName;
            }
            return fullName.Substring(fullName.LastIndexOf('.') + 1);
        }

        public static string NamespaceOf(string fullName)
        {
            int dot = string.IsNullOrEmpty(fullName) ? -1 : fullName.LastIndexOf('.');
            return dot < 0 ? string.Empty : fullName.Substring(0, dot);
        }

        /// <summary>
        /// 页面在站点中的相对地址：命名空间/页面名/页面名.aspx
        /// </summary>
        public static string PageUrl(string pageFullName)
        {
            string name = NameOf(pageFullName);
            string ns = NamespaceOf(pageFullName);
            string folder = string.IsNullOrEmpty(ns) ? name : ns.Replace('.', '/') + "/" + name;
            return folder + "/" + name + ".aspx";
        }

        public static IMetadataEngine EngineOf(object owner)
        {
            var aware = owner as IMetadataEngineAware;
            return aware == null ? null : aware.Engine;
        }
    }

    #endregion
}
