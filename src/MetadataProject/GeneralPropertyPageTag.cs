/*
 * Internal tags for general property page settings, numbered from RootNamespace = 0 upward, so
 * PrefixCode, the last one, is 14.
 */
namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    internal enum GeneralPropertyPageTag
    {
        RootNamespace = 0,
        OutputPath,
        GenerateConsoleTest,
        GenerateWebSite,
        ShowGeneratePrompt,
        GenerateOnSave,
        SynTableOnEntitySave,
		SeperatePageAndJs,
        AssemblyVersion,
        ProjectAlias,
        ProjectDescription,		
        Actions,
        Rules,
        Functions,
		PrefixCode
    }
}
