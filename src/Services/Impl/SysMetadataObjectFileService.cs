/*
 * Returns the stream for a system metadata object by full name, read through the shared
 * AppSysGlobalMetadataStorage instance.
 */
using System.IO;
using VALRELIO.Studio.Controls.IStudio.Services;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Engine;

namespace VALRELIO.Studio.VSExtension.Designer.Services.Impl
{
    internal class SysMetadataObjectFileService : ISysMetadataObjectFileService
    {
        public Stream GetObjectStream(string metadataFullName)
        {
            return AppSysGlobalMetadataStorage.Instance.GetObjectStream(metadataFullName);
        }
    }
}
