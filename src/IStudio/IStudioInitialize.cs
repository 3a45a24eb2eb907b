/*
 * Registers a StudioInternalServiceProvider with StudioServiceManager through a singleton whose
 * Init runs that registration at most once.
 */
using VALRELIO.Studio.Extensibility.Service;
using VALRELIO.Studio.VSExtension.Designer.Services;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio
{
    public class IStudioInitialize
    {
        private IStudioInitialize()
        {
        }

        public static readonly IStudioInitialize Instance = new IStudioInitialize();

        private bool _hasInit;
        private object LOCK = new object();
        public void Init()
        {
            // The unlocked test skips locking after setup, and the second test under LOCK stops
            // concurrent callers from registering twice. The flag is set only after DoInit
            // returns, so if registration throws, a later call retries it.
            if (_hasInit == false)
            {
                lock (LOCK)
                {
                    if (_hasInit == false)
                    {
                        this.DoInit();
                        _hasInit = true;
                    }
                }
            }
        }

        private void DoInit()
        {
            this.RegistServiceProvider();
        }

        private void RegistServiceProvider()
        {
            StudioServiceManager.RegistServiceProvider(new StudioInternalServiceProvider());
        }
    }
}
