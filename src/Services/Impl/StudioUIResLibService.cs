/*
 * Builds a Reslibrary for a root metadata object from a comma-separated project property. The
 * project is chosen by matching its studio-context engine to the object's own engine. Each entry
 * of the property value becomes one ResModel in Lib.
 */
using System;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.Controls.Editor.Page.ResLib;
using VALRELIO.Studio.Controls.Editor.Page;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    internal class StudioUIResLibService : IStudioUIResLibService
    {
        /// <summary>
        /// 获取类库
        /// </summary>
        /// <param name="rootMetadataObject"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public Reslibrary GetUIResLib(IRootMetadataObject rootMetadataObject,string propName)
        {
            Reslibrary reslib = new Reslibrary();

            // A null object yields an empty library. An engine-aware object whose engine is null
            // yields null further down, so callers can receive either result.
            if (rootMetadataObject == null)
            {
                return reslib;
            }

            try
            {
                // This stays empty when the object does not carry its engine or when no project
                // matches, and an empty library is then returned.
                string resLibrary = "";
                if (rootMetadataObject is IMetadataEngineAware)
                {
                    IMetadataEngine engine = (rootMetadataObject as IMetadataEngineAware).Engine;
                    if (engine == null)
                    {
                        return null;
                    }

                    foreach (MetadataProjectNode projectNode in DesignerPackage.Instance.MetadataProjects)
                    {
                        if (projectNode != null && projectNode.StudioContext.Engine == engine)
                        {
                            // Only the first project owning the same engine instance is read.
                            resLibrary = projectNode.GetProjectProperty(propName, true);
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(resLibrary))
                {
                    // Entries are kept exactly as written. For example, "a, b," gives "a", " b"
                    // and "", which makes three ResModels with the space and the empty name
                    // included.
                    string[] libs = resLibrary.Split(',');
                    foreach (var item in libs)
                    {
                        reslib.Lib.Add(new ResModel
                        {
                            Name = item
                        });
                    }
                }
            }
            catch (Exception)
            {
                
            }
            // Exceptions raised during the lookup are caught and dropped. The library is returned
            // with whatever entries were added before the failure.
            return reslib;
        }

    }
}
