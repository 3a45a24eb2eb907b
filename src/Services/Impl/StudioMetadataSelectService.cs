/*
 * Runs LocateGenerateFileCmd for a root metadata object. It first finds the open project whose
 * studio-context engine is the same instance as the object's own engine. It then looks up the file
 * node with the object's full name in that project. A null object, an object that does not carry
 * its engine, a null engine and an object with no matching node all return without doing anything.
 */
using System;
using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands;
using VALRELIO.Studio.Metadata.Service;
using VALRELIO.Studio.Common.Context;
using VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    internal class StudioMetadataSelectService : IStudioMetadataSelectService
    {
        #region IStudioMetadataSelectService Members

        public void LocateGenerateFile(IRootMetadataObject rootMetadataObject)
        {
            if (rootMetadataObject == null)
            {
                return;
            }

            try
            {
                // Only objects that expose their engine can be matched to a project. Any other
                // object falls through and nothing happens.
                if (rootMetadataObject is IMetadataEngineAware)
                {
                    IMetadataEngine engine = (rootMetadataObject as IMetadataEngineAware).Engine;
                    if (engine == null)
                    {
                        return;
                    }

                    foreach (MetadataProjectNode projectNode in DesignerPackage.Instance.MetadataProjects)
                    {
                        // The == between the two engines compares references, so only the project
                        // that owns this exact engine instance qualifies.
                        if (projectNode != null && projectNode.StudioContext.Engine == engine)
                        {
                            MetadataFileNode fileNode = projectNode.FindNodeByFullName(rootMetadataObject.FullName);
                            // The found node's full name is compared again, so the command runs
                            // only on an exact match.
                            if (fileNode != null && fileNode.MetadataFullName.Equals(rootMetadataObject.FullName))
                            {
                                LocateGenerateFileCmd cmd = new LocateGenerateFileCmd();
                                cmd.Execute(fileNode, null);
                                // The search stops after the first command has run.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The bare throw passes the exception to the caller with its stack trace kept.
                throw;
            }
        }

        #endregion
    }
}
