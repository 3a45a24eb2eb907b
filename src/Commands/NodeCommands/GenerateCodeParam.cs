/*
 * Public two-value enum choosing between ForPulish and ForRegenerate for code generation.
 */
using VALRELIO.Studio.VSExtension.Designer.MetadataProject;
using log4net;
using Microsoft.VisualStudio.Shell;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    public enum GenerateCodeParam
    {
        ForPulish,
        ForRegenerate
    }
}
