// Stand-in for the maker's business form model (VALRELIO.Runtime.Metadata.Model.BizForm): forms, their pages, activities, permission items and templates.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Model.BizComponent;

namespace VALRELIO.Runtime.Metadata.Model.BizForm
{
    /// <summary>
    /// 业务表单中的页面
    /// </summary>
    public interface IBizPageBaseInfo
    {
        string Name { get; }

        string Namespace { get; }

        string Url { get; }
    }

    /// <summary>
    /// 自定义页面（不由页面元数据生成）
    /// </summary>
    public interface IBizCustomPageInfo : IBizPageBaseInfo
    {
    }

    /// <summary>
    /// 属于某个业务表单的对象
    /// </summary>
    internal interface IBizFormOwned
    {
        IBizFormInfo BizForm { get; set; }
    }

    public enum BizFormType
    {
        Single,
        Template
    }

    /// <summary>
    /// 业务表单
    /// </summary>
    public interface IBizFormInfo : IBizComponentInfo
    {
        BizPageCollection Pages { get; }

        IBizActivityInfo DefaultActivity { get; }
    }

    /// <summary>
    /// 业务表单的页面集合：加入的页面归属于该表单
    /// </summary>
    public class BizPageCollection : Collection<IBizPageBaseInfo>
    {
        private readonly IBizFormInfo _owner;

        public BizPageCollection(IBizFormInfo owner)
        {
            _owner = owner;
        }

        public IBizPageBaseInfo[] ToArray()
        {
            return this.ToArray<IBizPageBaseInfo>();
        }

        protected override void InsertItem(int index, IBizPageBaseInfo item)
        {
            var owned = item as IBizFormOwned;
            if (owned != null)
            {
                owned.BizForm = _owner;
            }
            base.InsertItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed();
        }

        private void Changed()
        {
            var owner = _owner as AbstractMetadataObject;
            if (owner != null)
            {
                owner.OnListChanged();
            }
        }
    }

    public class BizFormInfo : AbstractRootMetadataObject, IBizFormInfo
    {
        private readonly List<RefMetadataObject> _refMetadataObjects = new List<RefMetadataObject>();
        private readonly List<IBizActivityInfo> _activities = new List<IBizActivityInfo>();
        private readonly List<BizAuthItemInfo> _authItems = new List<BizAuthItemInfo>();
        private readonly BizPageCollection _pages;
        private BizFormTemplateInfo _template;

        public BizFormInfo()
        {
            _pages = new BizPageCollection(this);
        }

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BizForm; }
        }

        private BizFormType _bizFormType;

        public BizFormType BizFormType
        {
            get { return _bizFormType; }
            set { SetProperty(ref _bizFormType, value); }
        }

        private string _masterEntityName;

        public string MasterEntityName
        {
            get { return _masterEntityName; }
            set { SetProperty(ref _masterEntityName, value); }
        }

        public List<RefMetadataObject> RefMetadataObjects
        {
            get { return _refMetadataObjects; }
        }

        public BizPageCollection Pages
        {
            get { return _pages; }
        }

        public List<IBizActivityInfo> Activities
        {
            get { return _activities; }
        }

        [XmlIgnore]
        public IBizActivityInfo DefaultActivity
        {
            get { return _activities.FirstOrDefault(a => a.IsDefaultActivity); }
        }

        public List<BizAuthItemInfo> AuthItems
        {
            get { return _authItems; }
        }

        /// <summary>
        /// 表单模板的全名
        /// </summary>
        private string _templateName;

        public string TemplateName
        {
            get { return _templateName; }
            set { SetProperty(ref _templateName, value); }
        }

        [XmlIgnore]
        public BizFormTemplateInfo Template
        {
            get
            {
                if (_template == null && Engine != null && !string.IsNullOrEmpty(TemplateName))
                {
                    _template = Engine.TryGetObject<BizFormTemplateInfo>(TemplateName);
                }
                return _template;
            }
            set
            {
                _template = value;
                TemplateName = value == null ? null : value.FullName;
            }
        }
    }

    /// <summary>
    /// 业务表单模板
    /// </summary>
    public class BizFormTemplateInfo : BizFormInfo
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BizFormTemplate; }
        }
    }

    /// <summary>
    /// 业务表单明细模板
    /// </summary>
    public class BizFormDetailTemplateInfo : BizFormInfo
    {
        public override RootObjectType ObjectType
        {
            get { return RootObjectType.BizFormDetailTemplate; }
        }
    }
}
