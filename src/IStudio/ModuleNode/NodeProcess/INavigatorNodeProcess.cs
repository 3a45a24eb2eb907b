/*
 * Node operations: Rename, Delete and Publish return bool; AfterDelete returns nothing.
 */
namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess
{
	public interface INavigatorNodeProcess
	{
		bool Rename();
		bool Delete();
		void AfterDelete();
		bool Publish();
	}
}
