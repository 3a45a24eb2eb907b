/*
 * Code-generation options dialog bound to one hierarchy node. The checkboxes start from the node's
 * stored settings, and callers read GenerateConsoleTest and GenerateWebSite after the dialog
 * closes. When the never-prompt box is ticked, the OK handler saves those choices on the node and
 * turns its prompt off.
 */
using System;
using System.Windows.Forms;

using Microsoft.VisualStudio.Project;

using VALRELIO.Studio.Controls.Common;
using VALRELIO.Studio.Common.Utils;


namespace VALRELIO.Studio.VSExtension.Designer.Commands.NodeCommands
{
    public partial class GenerateCodeDialog : StudioForm
    {
        private HierarchyNode node;
        public GenerateCodeDialog(HierarchyNode node)
        {
            InitializeComponent();
            this.node = node;
            // Biz generation is always on, and the designer also disables its checkbox.
            cbGenerateBiz.Checked = true;
            cbGenerateTest.Checked = node.GetGenerateConsoleTest();
            cbGenerateWebSite.Checked = node.GetGenerateWebSite(); 
        }

        public bool GenerateConsoleTest
        {
            get
            {
                return cbGenerateTest.Checked;
            }
        }

        public bool GenerateWebSite
        {
            get
            {
                return cbGenerateWebSite.Checked;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Without the never-prompt box nothing is saved. OK still closes the dialog through
            // the button's DialogResult.
            if (cbNeverPrompt.Checked)
            {
                node.SetGenerateConsoleTest(GenerateConsoleTest);
                node.SetGenerateWebSite(GenerateWebSite);
                node.SetShowGeneratePrompt(false);
                UIUtils.ShowPrompt("您选择了不再显示此窗体，以后要更改代码生成选项，请在项目属性里设置");
            }
        }
    }
}
