using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
	/// <summary>
	/// A couple of helper methods to access the IVsUIHierarchyWindow interface
	/// </summary>
	[CLSCompliant(false)]
	public static class UIHierarchyUtilities
	{

		#region Methods

		/// <summary>
		/// Gets the IVsUIHierarchyWindow interface matching the specified Persistence slot GUID.
		/// 
		/// </summary>
		/// <param name="serviceProvider">Service Provider</param>
		/// <param name="persistenceSlot">The Persistence slot GUID.</param>
		/// <returns>the IVsUIHierarchyWindow</returns>
		public static IVsUIHierarchyWindow GetUIHierarchyWindow(IServiceProvider serviceProvider, Guid persistenceSlot)
		{
			// The service provider is required, and a missing shell service is reported as
			// InvalidOperationException, not by returning null.
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			IVsUIShell shell = serviceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
			if (shell == null)
			{
				throw new InvalidOperationException();
			}

			object pvar = null;
			IVsWindowFrame ppWindowFrame = null;
			IVsUIHierarchyWindow window = null;
			try
			{
				ErrorHandler.ThrowOnFailure(shell.FindToolWindow(0, ref persistenceSlot, out ppWindowFrame));
				ErrorHandler.ThrowOnFailure(ppWindowFrame.GetProperty(-3001, out pvar));
			}
			finally
			{
				// Runs even when a call above throws. If the frame property comes back null,
				// window stays null and the method returns null.
				if (pvar != null)
				{
					window = (IVsUIHierarchyWindow)pvar;
				}
			}
			return window;
		}
		#endregion
	}
}
