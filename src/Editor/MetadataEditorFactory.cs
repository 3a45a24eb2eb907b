using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VALRELIO.Studio.VSExtension.Designer.Editor
{
    /// <summary>
    /// 实现IVsEditorFactory接口用于发射编辑器
    /// </summary>
    [Guid("47117862-e59d-478f-8e86-12a13d6b719a")]
    public sealed class MetadataEditorFactory : IVsEditorFactory, IDisposable
    {

        #region Private Fields

        private ServiceProvider vsServiceProvider;

        #endregion Private Fields

        #region IVsEditorFactory Members

        public object GetService(Type serviceType)
        {
            return this.vsServiceProvider.GetService(serviceType);
        }
        /// <summary>
        /// 关闭编辑器库
        /// </summary>
        /// <returns></returns>
        public int Close()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// 发射元数据编辑器
        /// </summary>
        /// <param name="grfCreateDoc">创建编辑器的选项</param>
        /// <param name="pszMkDocument">选中的文档路径</param>
        /// <param name="pszPhysicalView">视图名称，本方法无用</param>
        /// <param name="pvHier">选中文件所在的节点</param>
        /// <param name="itemid">选中文件在节点树中的ID</param>
        /// <param name="punkDocDataExisting">用来装载一个已经存在的DocData</param>
        /// <param name="ppunkDocView">装载编辑器的Pane</param>
        /// <param name="ppunkDocData">元数据文档数据，用于保存与文件操作</param>
        /// <param name="pbstrEditorCaption">显示的标题</param>
        /// <param name="pguidCmdUI">元数据编辑器类型ID</param>
        /// <param name="pgrfCDW">控制DocData是否被保存</param>
        /// <returns></returns>
        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView, 
                                        IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting, 
                                        out IntPtr ppunkDocView, out IntPtr ppunkDocData, 
                                        out string pbstrEditorCaption, out Guid pguidCmdUI, out int pgrfCDW)
        {
            // Every out parameter is assigned before any early return, so each error path still
            // hands the shell defined values.
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = GuidList.guidMetadataEditorFactory;
            pbstrEditorCaption = null;
            pgrfCDW = 0;

            // The editor reads its file node from MetadataFileNode.Current, so opening a file
            // outside that node context is rejected as an unsupported format.
            if (MetadataFileNode.Current == null)
            {
                return VSConstants.VS_E_UNSUPPORTEDFORMAT;
            }

            // At least one of the open-file or silent flags must be set; any other creation
            // request is refused.
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // The pane is its own doc data, so an already loaded doc data cannot be shared.
            if (punkDocDataExisting != IntPtr.Zero)
            {
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }
            
            // Create the Editor Instance 
            MetadataEditorPane metadataEditorPane = new MetadataEditorPane(pszMkDocument);
            
            // Get the IUnknown for the DocView, DocData and the CmdUI for the respective
            //  CreateEditorInstance out parameters.
            ppunkDocView = Marshal.GetIUnknownForObject(metadataEditorPane);
            // The same pane object serves as both view and doc data, so save, dirty tracking and
            // the window all live in one instance.
            ppunkDocData = Marshal.GetIUnknownForObject(metadataEditorPane);
            // An empty caption leaves the shell's default title on the frame.
            pbstrEditorCaption = "";

            return VSConstants.S_OK;
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;	// initialize out parameter

            // we support only a single physical view
            if (VSConstants.LOGVIEWID_Primary == rguidLogicalView)
            {
                // Only the primary logical view is mapped; every other view returns E_NOTIMPL.
                return VSConstants.S_OK;	// primary view uses NULL as pbstrPhysicalView
            }
            else
            {
                return VSConstants.E_NOTIMPL;
            }
        }

        public int SetSite(IServiceProvider psp)
        {
            // This must run before GetService, which otherwise dereferences a null provider.
            vsServiceProvider = new ServiceProvider(psp);

            return VSConstants.S_OK;
        }

        #endregion IVsEditorFactory Members
        #region IDisposable Members
        public void Dispose()
        {
            // Dispose nulls the provider, so GetService afterwards throws; Dispose must run only
            // once.
            lock (this)
            {
                this.vsServiceProvider.Dispose();
                this.vsServiceProvider = null;
            }
        }

        #endregion IDisposable Members
    }
}
