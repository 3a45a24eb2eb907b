/*
 * A studio UI action that shows a fixed prompt through UIUtils when run, and whose menu text uses
 * "&P" to make P its access key.
 */
using VALRELIO.Studio.Controls.IStudio.Actions;
using VALRELIO.Studio.Common.Utils;
using VALRELIO.Studio.Controls.IStudio.Model;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.Actions
{
    internal class ShowPropertiesAction : StudioUIActionBase
    {
        public override void Run()
        {
            UIUtils.ShowPrompt("暂时还未实现.");
        }

        public override string Text
        {
            get { return "属性(&P)"; }
        }
    }
}
