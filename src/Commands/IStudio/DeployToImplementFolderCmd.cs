/*
 * Menu command that asks the shared dynamic project creator for a project with a random numeric
 * name under a fixed solution folder, then shows a prompt.
 */
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.VSExtension.Designer.IStudio.Projects;
using Microsoft.VisualStudio.Project;
using VALRELIO.Studio.VSExtension.Designer.Commands.MenuCommands;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.IStudio
{
    internal class DeployToImplementFolderCmd : MenuCommandBase
    {
        protected override uint GetCommandID()
        {
            return PkgCmdIDList.cmdidDeployToImplementFolder;
        }

        protected override void CommandExecute()
        {
            System.Random random = new System.Random();
            DynamicCreateProjectInput createProjectInput = new DynamicCreateProjectInput
            {
                ProjectName = random.Next(100000).ToString(),
                SolutionFolder = "修改标准产品"
            };

            DynamicCreateProject.Instance.CreateProject(createProjectInput);


            UIUtils.ShowPrompt("前方施工，请绕行！");
        }

    }
}
