/*
 * Looks up a data table definition by its full name in the app-system engine that
 * InternalIStudioHelper returns, as the backing for delta-script creation.
 */
using VALRELIO.Studio.Extensibility.Service.Interfaces;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Studio.VSExtension.Designer.IStudio;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    public class StudioCreateDeltaScriptService : IStudioCreateDeltaScriptService
    {
        public IDataTableInfo GetDeltaAssemblyTable(string fullName)
        {
            return InternalIStudioHelper.GetAppSysEngine().TryGetObject<IDataTableInfo>(fullName);
        }
    }
}
