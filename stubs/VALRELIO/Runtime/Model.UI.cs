// Stand-in for the maker's page model (VALRELIO.Runtime.Metadata.Model.UI): a page's size, views and parent page.
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.BizComponent;

namespace VALRELIO.Runtime.Metadata.Model.UI
{
    /// <summary>
    /// 页面
    /// </summary>
    public interface IPageInfo : IRootMetadataObject
    {
        /// <summary>
        /// 父页面的全名；派生页面从它继承
        /// </summary>
        string ParentPageName { get; set; }

        int PageWidth { get; set; }

        int PageHeight { get; set; }

        List<IBizViewInfo> Views { get; }
    }

    public class PageInfo : AbstractRootMetadataObject, IPageInfo
    {
        private readonly List<IBizViewInfo> _views = new List<IBizViewInfo>();

        public override RootObjectType ObjectType
        {
            get { return RootObjectType.Page; }
        }

        private bool _isAbstracted;

        public bool IsAbstracted
        {
            get { return _isAbstracted; }
            set { SetProperty(ref _isAbstracted, value); }
        }

        private string _parentPageName;

        public string ParentPageName
        {
            get { return _parentPageName; }
            set { SetProperty(ref _parentPageName, value); }
        }

        private int _pageWidth;

        public int PageWidth
        {
            get { return _pageWidth; }
            set { SetProperty(ref _pageWidth, value); }
        }

        private int _pageHeight;

        public int PageHeight
        {
            get { return _pageHeight; }
            set { SetProperty(ref _pageHeight, value); }
        }

        public List<IBizViewInfo> Views
        {
            get { return _views; }
        }
    }
}
