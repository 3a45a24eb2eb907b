namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// The studio's side of the runtime metadata serializer. DesignerPackage registers it once,
    /// before the base package starts, so every metadata file the studio reads or writes goes
    /// through the runtime serializer with the studio registered. The runtime serializer here
    /// (MetadataSerializer) offers no hook to plug into, so registering only records that the
    /// studio is attached; a second call does nothing.
    /// </summary>
    internal static class StudioMetadataSerializationSink
    {
        private static readonly object _syncRoot = new object();

        internal static bool IsRegisted { get; private set; }

        internal static void RegistToRuntime()
        {
            lock (_syncRoot)
            {
                if (IsRegisted)
                {
                    return;
                }
                IsRegisted = true;
            }
        }
    }
}
