/*
 * Menu command that saves the solution state through the dynamic sync helper, then runs code
 * generation and build for each metadata project listed by the package, one after another, with no
 * extra argument.
 */
using EnvDTE;
using EnvDTE80;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    internal class GenerateCodeAndBuildCmd : MenuCommandBase
    {
        static ConfirmResult _confirmResult;
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidGenerateCodeAndBuild;
        }

        protected override void CommandExecute()
        {
            // The save happens once, before the loop, so every project's generation runs after it.
            DynamicSynSolutionToFile.Instance.Save();
            foreach (var project in Package.MetadataProjects)
            {
                DynamicGenerateCodeAndBuild.Instance.Execute(project, null);
            }
        }

    }
}
