/*
 * Opens the configured application URL in the default browser, adding a page path when one can be
 * found. For a BizForm node the path is the form's default activity Url if there is one, otherwise
 * its only page's Url, otherwise a page the user picks in PageSelectDialog. Cancelling that dialog
 * aborts the run. Other nodes, or no selection, open the root URL.
 */
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Studio.Controls.IStudio.Navigator;
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    internal class TestRunAction : StudioUIActionBase
    {
        public override void Run()
        {
            string adress = StudioGlobalContext.AppUrl.Adress;

            if (string.IsNullOrEmpty(adress))
            {
                UIUtils.ShowPrompt("应用Url获取失败，请先配置应用地址和端口.");
                return;
            }
            string pageRelativePath = null;
            if (Selection.SelectedCount > 0)
            {
                var node = Selection.SelectedObjects[0] as MetadataNavigatorNode;
                // GetPageRelativePath returns false only when the user cancels page selection; in
                // every other case it returns true, and a null path opens the root URL.
                if (!GetPageRelativePath(node, out pageRelativePath))
                    return;
            }
            ShowInBrowse(pageRelativePath);
        }

        private bool GetPageRelativePath(MetadataNavigatorNode node, out string pageRelativePath)
        {
            pageRelativePath = null;
            // Non-BizForm nodes return true with a null path.
            if (node.NodeType == "BizForm")
            { //是业务组件
                var fileNode = node.NodeTag as MetadataFileNode;
                var bizForm = fileNode.GetStudioContext()
                    .Engine.TryGetObject<IBizFormInfo>(fileNode.MetadataFullName);
                // A form the engine cannot find also falls back to the root URL.
                if (bizForm == null)
                    return true;
                // The default activity wins over the page list.
                var defaultActivityObj = bizForm.DefaultActivity;
                if (defaultActivityObj != null)
                {
                    pageRelativePath = defaultActivityObj.Url;
                    return true;
                }
               
                var bizPages = bizForm.Pages.ToArray();
                if (bizPages.Length == 0)
                {
                    pageRelativePath = null;
                    return true;
                }
                var selPage = GetBizPage(bizPages);
                if (selPage == null)
                    return false;
                pageRelativePath = selPage.Url;
                return true;
            }
            return true;
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="bizPages"></param>
        /// <returns></returns>
        private IBizPageBaseInfo GetBizPage(IBizPageBaseInfo[] bizPages)
        {
            // With exactly one page no dialog is shown.
            if (bizPages.Length == 1)
                return bizPages[0];
            
            using (var dlg = new PageSelectDialog())
            {
                dlg.InitData(bizPages);
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    IBizPageBaseInfo result = dlg.GetSelectPage();
                    // The is test also rejects null, so an OK with no page selected returns null
                    // and aborts the run.
                    if (result is IBizPageBaseInfo)
                        return result;
                }
            }
            return null;
        }

        private void ShowInBrowse(string pageRelativePath = null)
        {
            // The address is checked again here because ShowInBrowse reads it on its own.
            string adress = StudioGlobalContext.AppUrl.Adress;


            if (string.IsNullOrEmpty(adress))
            {
                UIUtils.ShowPrompt("应用Url获取失败，请先配置应用地址和端口.");

                return;
            }
            var port = string.IsNullOrEmpty(StudioGlobalContext.AppUrl.Port) ? "80" : StudioGlobalContext.AppUrl.Port;
            string url = string.Format("http://{0}:{1}", adress, port);
            if (!string.IsNullOrEmpty(pageRelativePath))
            {
                url = string.Format("{0}/{1}", url, pageRelativePath);
            }
            // Starting a URL hands it to the system's default handler, normally the browser.
            System.Diagnostics.Process.Start(url);
        }
        public override string Text
        {
            get { return "测试运行"; }
        }

        public override bool IsVisible
        {
            get
            {
                return Selection != null && Selection.SelectedCount > 0;
            }
        }

        public override string Group
        {
            get
            {
                return "3Publish";
            }
        }
    }
}
