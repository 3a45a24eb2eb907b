/*
 * Checks whether any root metadata object of the given type, in any metadata project open in the
 * solution, already has the given name. For each project it asks that project's design-time engine
 * to visit its objects, and it sets a shared flag when a name matches.
 */
using System;
using VALRELIO.Studio.Controls.Editor.BizForm.NewWizard;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Studio.Metadata.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    internal class StudioBizNewWizardService : IStudioBizNewWizardService
    {
        public bool IsExistSameNameInSln(string name, RootObjectType objectType)
        {
            bool isExist = false;
            foreach (MetadataProjectNode projectNode in DesignerPackage.Instance.MetadataProjects)
            {
                IMetadataDesigntimeEngine engine = projectNode.GetStudioContext().Engine;
                // Projects whose studio context has no engine are skipped, so their objects are
                // never compared.
                if (engine != null)
                {
                    engine.VisitObjects(
                        delegate(IRootMetadataObject obj, ref bool cancel)
                        {
                           // string.Equals(string) is ordinal and case-sensitive, so "Order" and
                           // "order" count as different names.
                           if (obj.Name.Equals(name))
                           {
                               // Setting cancel only affects this project's visit. The outer loop
                               // is not broken, so the remaining projects are still visited.
                               isExist = cancel = true;
                            
                           }
                        }, objectType);
                }
            }

            return isExist;
        }
    }
}
