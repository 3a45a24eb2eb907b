/*
 * Backs the property grid for a metadata project file by reading and writing through the hierarchy
 * node. The build action maps to the project item's type name, the full path to the node's URL,
 * and the file name to its caption. Renaming goes through the node's edit-label handling rather
 * than changing the item directly. The build action setter is private, so outside callers change
 * it only through SetBuildAction. Subclasses add their own metadata-backed switches on top of
 * these.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using IVsPackage = Microsoft.VisualStudio.Shell.Interop.IVsPackage;
using IVsWindowFrame = Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame;
using VSConstants = Microsoft.VisualStudio.VSConstants;
using SRCategoryAttribute = Microsoft.VisualStudio.Project.SRCategoryAttribute;
using SRDescriptionAttribute = Microsoft.VisualStudio.Project.SRDescriptionAttribute;
using SR = Microsoft.VisualStudio.Project.SR;
using VALRELIO.Runtime.Metadata.Model.UI;
using VALRELIO.Runtime.Core;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// Represents the properties of a file node.
    /// </summary>
    [CLSCompliant(false), ComVisible(true)]
    public class MetadataFileNodeProperties : NodeProperties
    {
        #region properties
        [SRDescription("BuildActionDescription")]
        [SRCategory("Advanced")]
        [LocDisplayName("BuildAction")]
        public virtual BuildAction BuildAction
        {
            get
            {
                // The item's type name, such as "Compile" or "None", doubles as the build action.
                string action = this.Node.ItemNode.ItemName;


                // An empty item name maps to None instead of reaching Enum.Parse, which throws on
                // an empty string.
                if (string.IsNullOrEmpty(action))
                {
                    return BuildAction.None;
                }

                // Parsing is case-sensitive, so an item type that matches no BuildAction member
                // throws ArgumentException.
                return (BuildAction)Enum.Parse(typeof(BuildAction), action);
            }
            private set
            {
                // Writing the enum name changes the item type, so BuildAction.Compile stores
                // "Compile".
                Node.ItemNode.ItemName = value.ToString();
            }
        }

        [SRDescription("FullPathDescription")]
        [SRCategory("Misc")]
        [LocDisplayName("FullPath")]
        public string FullPath
        {
            get
            {
                return this.Node.Url;
            }
        }

        /// <summary>
        /// Gets or sets the file name of the FileNode.
        /// </summary>
        [SRDescription("FileNameDescription")]
        [SRCategory("Misc")]
        [LocDisplayName("FileName")]
        [Browsable(false)]
        public string FileName
        {
            get
            {
                return this.Node.Caption;
            }
            set
            {
                // SetEditLabel runs the node's rename logic, so setting the name acts like a
                // rename rather than a plain field write.
                this.Node.SetEditLabel(value);
            }
        }

        [Browsable(false)]
        public string Extension
        {
            get
            {
                // The extension comes from the caption, so "Order.entity" yields ".entity", and a
                // caption without a dot yields an empty string.
                return Path.GetExtension(this.Node.Caption);
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Constructor for the FileNodeProperties
        /// </summary>
        /// <param name="node">Associated file node</param>
        public MetadataFileNodeProperties(HierarchyNode node)
            : base(node)
        {
        }
        #endregion

        #region overridden methods
        /// <summary>
        /// Returns the class name of the node.
        /// </summary>
        public override string GetClassName()
        {
            // The shared file-properties caption, localized for the current UI culture, is
            // reported as the class name.
            return SR.GetString(SR.FileProperties, CultureInfo.CurrentUICulture);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Set build action
        /// </summary>
        /// <param name="buildAction">The new build action</param>
        public void SetBuildAction(BuildAction buildAction)
        {
            // This is the public route to the private BuildAction setter.
            BuildAction = buildAction;
        }

        #endregion
    }
}
