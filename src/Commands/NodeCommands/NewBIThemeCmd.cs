/*
 * Adds a BI theme when the command is invoked while Alt is held. A name dialog supplies the
 * namespace and name, and GetAddedObject builds the ThemeInfo itself, returning it (or null on
 * cancel) to the NewMetadataCmd base.
 */
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Studio.Common;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Controls.Editor.BI;
using VALRELIO.Studio.Extensibility;
using Microsoft.VisualStudio.Project;
using System.Windows.Forms;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    class NewBIThemeCmd : NewMetadataCmd
    {
        public override QueryStatusResult QueryCommandStatus(MetadataNodeType nodeType, System.IntPtr pCmdText)
        {
            bool altPressed = (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
            if (altPressed)
            {
                return base.QueryCommandStatus(nodeType, pCmdText);
            }
            return QueryStatusResult.INVISIBLE;
        }

        protected override Runtime.Metadata.Model.IRootMetadataObject GetAddedObject()
        {
            // The dialog only collects the full name; the theme object is created here, after the
            // dialog closes with OK.
            using (QueryFullNameDialog adlg = new QueryFullNameDialog(StudioContext.Engine))
            {
                adlg.InitNamespace = this.GetInitNameSpace();
                adlg.Name_ = "NewBITheme";
                var result = adlg.ShowDialog();
                // Any result other than OK, including Cancel, returns null and creates no theme.
                if (result != DialogResult.OK)
                {
                    return null;
                }

                ThemeInfo theme = new ThemeInfo();
                theme.Namespace = adlg.Namespace;
                theme.Name = adlg.Name_;
                theme.SysVersion = "1.0.0.0";
                return theme;
            }
        }

        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidAddBITheme;
        }
    }
}
