using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// A SolutionListener class implementing the IVsSolutionEvents interface.
    /// The class defines SOLUTION Event handlers that for now aren't actually
    /// used but designated as unused as many of the useful event handler functions
    /// return an HResult that needs to successfully complete in order for dependent
    /// Project Heirarchies to load in the solution. Specifically, the debug launch
    /// requires a Solution with a Project to load and the Project can't be loaded
    /// until event handlers proffer a successful return value. It may be possible to
    /// write a full implementation for servicing the SOLUTION Events but this is
    /// how the original authors solved it.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class SolutionListener : IVsSolutionEvents3, IVsSolutionEvents4, IDisposable
    {
        #region fields
        private uint eventsCookie;
        private IVsSolution solution;
        private IServiceProvider serviceProvider;
        private bool isDisposed;
        /// <summary>
        /// Shared by every listener instance, so Dispose calls on different listeners run one at a
        /// time under the same lock.
        /// </summary>
        private static volatile object Mutex = new object();
        #endregion

        #region ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionListener"/> class.
        /// </summary>
        /// <param name="serviceProviderParameter">An instance of the <see cref="System.IServiceProvider"/> interface that will be used to retrive services.</param>
        protected SolutionListener(IServiceProvider serviceProviderParameter)
        {
            if(serviceProviderParameter == null)
            {
                throw new ArgumentNullException("serviceProviderParameter");
            }

            this.serviceProvider = serviceProviderParameter;
            // The 'as' cast gives null when the provider has no SVsSolution; the next check turns
            // that into an exception, so no listener exists without a solution.
            this.solution = this.serviceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if(this.solution == null)
            {
                throw new InvalidOperationException();
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the event handler cookie.
        /// </summary>
        protected uint EventsCookie
        {
            get
            {
                return this.eventsCookie;
            }
        }

        /// <summary>
        /// Gets the solution object.
        /// </summary>
        protected IVsSolution Solution
        {
            get
            {
                return this.solution;
            }
        }

        /// <summary>
        /// Gets the service provider.
        /// </summary>
        protected IServiceProvider ServiceProvider
        {
            get
            {
                return this.serviceProvider;
            }
        }
        #endregion

        #region IVsSolutionEvents methods

        // Summaries documented by http://msdn.microsoft.com/en-us/library/bb145434.aspx
        public virtual int OnAfterCloseSolution(object reserved)
        {
            // Every handler in this class returns E_NOTIMPL. Subclasses override the events they
            // handle and may return the base result.
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterClosingChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterLoadProject(IVsHierarchy stubHierarchy, IVsHierarchy realHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterMergeSolution(object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterOpenProject(IVsHierarchy hierarchy, int added)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterOpeningChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeCloseProject(IVsHierarchy hierarchy, int removed)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeCloseSolution(object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeClosingChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeOpeningChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeUnloadProject(IVsHierarchy realHierarchy, IVsHierarchy rtubHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryCloseProject(IVsHierarchy hierarchy, int removing, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryCloseSolution(object pUnkReserved, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }
        #endregion

        #region IVsSolutionEvents3 methods

        // Summaries documented by http://msdn.microsoft.com/en-us/library/microsoft.visualstudio.shell.interop.ivssolutionevents3.aspx
        public virtual int OnAfterAsynchOpenProject(IVsHierarchy hierarchy, int added)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterChangeProjectParent(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterRenameProject(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryChangeProjectParent(IVsHierarchy hierarchy, IVsHierarchy newParentHier, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        #region methods
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose(true) has already released the event subscription, so finalization adds
            // nothing more.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Register the event listener.
        /// </summary>
        public void Init()
        {
            // The constructor throws when the solution service is missing, so this check always
            // passes here.
            if(this.solution != null)
            {
                // Events arrive only after this call. Call it once: a second call replaces the
                // cookie, and Dispose unadvises only the stored one.
                ErrorHandler.ThrowOnFailure(this.solution.AdviseSolutionEvents(this, out this.eventsCookie));
            }
        }
        /// <summary>
        /// Dispose implementation.
        /// </summary>
        /// <param name="disposing">If true, it means the method is called from Idisposable. If false, it is called from the finalizer.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Microsoft.VisualStudio.Shell.Interop.IVsSolution.UnadviseSolutionEvents(System.UInt32)")]
        protected virtual void Dispose(bool disposing)
        {
            // Read outside the lock, then written inside it; a second call after completion
            // returns without locking.
            if (!this.isDisposed)
            {
                lock (Mutex)
                {
                    // Unadvise only on the disposing path and only if Init obtained a cookie other
                    // than VSCOOKIE_NIL; the finalizer path never calls into the solution.
                    if (disposing && this.eventsCookie != (uint)ShellConstants.VSCOOKIE_NIL && this.solution != null)
                    {
                        this.solution.UnadviseSolutionEvents(this.eventsCookie);
                        // Resetting the cookie means a later Dispose cannot unadvise the same
                        // cookie twice.
                        this.eventsCookie = (uint)ShellConstants.VSCOOKIE_NIL;
                    }
                    // Set even when nothing was unadvised, so a finalizer call after an explicit
                    // Dispose returns at the first check.
                    this.isDisposed = true;
                }
            }
        }

        #endregion
    }
}
