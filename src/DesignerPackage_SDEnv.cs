/*
 * Adds an "SD" region to DesignerPackage with InitializeSD and DisposeSD. Both have empty bodies,
 * so calling them has no effect.
 */
using System.Windows.Forms;
using System;
using VALRELIO.Runtime.Metadata.Model;


namespace VALRELIO.Studio.VSExtension.Designer
{
    using System;

    using Microsoft.Win32;
    using Microsoft.VisualStudio;


    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.Build.Framework;


    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// 
    /// </summary>
    public partial class DesignerPackage
    {
        #region SD

        private void InitializeSD()
        {
        }

        private void DisposeSD()
        {
        }

        #endregion SD
    }
}
