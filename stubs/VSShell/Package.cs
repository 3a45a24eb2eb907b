// Stands in for Visual Studio's shell: the managed Package base class.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// A package sited by the host. It serves its own menu command service and passes every other
    /// service request on to the host's service provider. Tool windows and option pages are made
    /// once and kept.
    /// </summary>
    public abstract class Package : IVsPackage, IServiceProvider
    {
        private ServiceProvider _site;
        private OleMenuCommandService _menuCommandService;
        private readonly Dictionary<string, ToolWindowPane> _toolWindows = new Dictionary<string, ToolWindowPane>();
        private readonly Dictionary<Type, DialogPage> _pages = new Dictionary<Type, DialogPage>();
        private readonly List<uint> _projectTypeCookies = new List<uint>();
        private readonly List<uint> _editorCookies = new List<uint>();
        private static ServiceProvider _globalProvider;

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Only the menu command service is served from the package itself. The shell's Package is
        /// also a service container and serves services added to it before asking the host; this
        /// stub has no such container.
        /// </summary>
        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService))
            {
                if (_menuCommandService == null)
                {
                    _menuCommandService = new OleMenuCommandService(this);
                }
                return _menuCommandService;
            }
            return _site == null ? null : _site.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        // A host service for code that has no site of its own: the first sited package's site.
        public static object GetGlobalService(Type serviceType)
        {
            // This gives null until some package has been sited. The shell's version asks the
            // running host's global provider, which exists before any package is sited.
            return _globalProvider == null ? null : _globalProvider.GetService(serviceType);
        }

        #region Factories

        // Registers the factory with the host under the GUID of its type.
        protected void RegisterProjectFactory(IVsProjectFactory factory)
        {
            IVsRegisterProjectTypes register = (IVsRegisterProjectTypes)GetService(typeof(SVsRegisterProjectTypes));
            Guid guid = factory.GetType().GUID;
            uint cookie;
            ErrorHandler.ThrowOnFailure(register.RegisterProjectType(ref guid, factory, out cookie));
            _projectTypeCookies.Add(cookie);
        }

        // Registers the factory with the host under the GUID of its type.
        protected void RegisterEditorFactory(IVsEditorFactory factory)
        {
            IVsRegisterEditors register = (IVsRegisterEditors)GetService(typeof(SVsRegisterEditors));
            Guid guid = factory.GetType().GUID;
            uint cookie;
            ErrorHandler.ThrowOnFailure(register.RegisterEditor(ref guid, factory, out cookie));
            _editorCookies.Add(cookie);
        }

        #endregion

        #region Tool windows

        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            if (_toolWindows.TryGetValue(ToolWindowKey(toolWindowType, id), out pane))
            {
                return pane;
            }
            return create ? CreateToolWindow(toolWindowType, id) : null;
        }

        // Makes the pane of that type and id once and asks the host's UI shell for its frame.
        protected ToolWindowPane CreateToolWindow(Type toolWindowType, int id)
        {
            string key = ToolWindowKey(toolWindowType, id);
            ToolWindowPane pane;
            if (_toolWindows.TryGetValue(key, out pane))
            {
                return pane;
            }

            pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            // Only MultiInstances is read from the registration. The orientation, style, docking
            // window and transient flag the attribute names have no effect here, whereas the shell
            // registers them and uses them to place the frame.
            ProvideToolWindowAttribute registration = FindToolWindowRegistration(toolWindowType);
            uint flags = (uint)__VSCREATETOOLWIN.CTW_fInitNew;
            if (registration != null && registration.MultiInstances)
            {
                flags |= (uint)__VSCREATETOOLWIN.CTW_fMultiInstance;
            }

            IVsUIShell shell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid clsid = Guid.Empty;
            Guid persistenceSlot = toolWindowType.GUID;
            Guid autoActivate = Guid.Empty;
            IVsWindowFrame frame;
            ErrorHandler.ThrowOnFailure(shell.CreateToolWindow(flags, (uint)id, pane, ref clsid, ref persistenceSlot, ref autoActivate,
                null, pane.Caption, null, out frame));
            pane.Frame = frame;
            _toolWindows[key] = pane;
            return pane;
        }

        private static string ToolWindowKey(Type toolWindowType, int id)
        {
            return toolWindowType.FullName + "#" + id.ToString(CultureInfo.InvariantCulture);
        }

        private ProvideToolWindowAttribute FindToolWindowRegistration(Type toolWindowType)
        {
            foreach (ProvideToolWindowAttribute attribute in GetType().GetCustomAttributes(typeof(ProvideToolWindowAttribute), true))
            {
                if (attribute.ToolType == toolWindowType)
                {
                    return attribute;
                }
            }
            return null;
        }

        #endregion

        #region Option pages

        // "Category.Page" names a page by this package's ProvideOptionPage registrations.
        protected virtual object GetAutomationObject(string name)
        {
            if (name == null)
            {
                return null;
            }
            int dot = name.IndexOf('.');
            if (dot < 0)
            {
                return null;
            }
            string category = name.Substring(0, dot);
            string page = name.Substring(dot + 1);
            // Pages are matched whatever supportsAutomation was given, since the attribute here
            // drops that flag. The shell's Package returns only pages registered as supporting
            // automation.
            foreach (ProvideOptionPageAttribute attribute in GetType().GetCustomAttributes(typeof(ProvideOptionPageAttribute), true))
            {
                if (string.Equals(attribute.CategoryName, category, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(attribute.PageName, page, StringComparison.OrdinalIgnoreCase))
                {
                    return GetDialogPage(attribute.PageType);
                }
            }
            return null;
        }

        // One instance per page type, loaded from the user's store when first made.
        protected DialogPage GetDialogPage(Type dialogPageType)
        {
            DialogPage page;
            if (!_pages.TryGetValue(dialogPageType, out page))
            {
                page = (DialogPage)Activator.CreateInstance(dialogPageType);
                page.LoadSettingsFromStorage();
                _pages[dialogPageType] = page;
            }
            return page;
        }

        // Shows the page in a modal options dialog.
        public void ShowOptionPage(Type optionsPageType)
        {
            string caption = optionsPageType.Name;
            foreach (ProvideOptionPageAttribute attribute in GetType().GetCustomAttributes(typeof(ProvideOptionPageAttribute), true))
            {
                if (attribute.PageType == optionsPageType)
                {
                    caption = attribute.CategoryName + " - " + attribute.PageName;
                    break;
                }
            }
            // The shell opens its Tools > Options dialog at this page instead of a separate
            // one-page form.
            GetDialogPage(optionsPageType).ShowDialog(caption);
        }

        #endregion

        #region IVsPackage

        int IVsPackage.SetSite(IOleServiceProvider psp)
        {
            if (psp == null)
            {
                if (_site != null)
                {
                    _site.Dispose();
                    _site = null;
                }
                return VSConstants.S_OK;
            }
            _site = new ServiceProvider(psp);
            _globalProvider = _globalProvider ?? _site;
            Initialize();
            return VSConstants.S_OK;
        }

        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = 1;
            return VSConstants.S_OK;
        }

        // Unregisters the factories; the host closes the frames (and with them the panes).
        int IVsPackage.Close()
        {
            IVsRegisterProjectTypes projectTypes = GetService(typeof(SVsRegisterProjectTypes)) as IVsRegisterProjectTypes;
            if (projectTypes != null)
            {
                foreach (uint cookie in _projectTypeCookies)
                {
                    projectTypes.UnregisterProjectType(cookie);
                }
            }
            _projectTypeCookies.Clear();

            IVsRegisterEditors editors = GetService(typeof(SVsRegisterEditors)) as IVsRegisterEditors;
            if (editors != null)
            {
                foreach (uint cookie in _editorCookies)
                {
                    editors.UnregisterEditor(cookie);
                }
            }
            _editorCookies.Clear();
            return VSConstants.S_OK;
        }

        int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = GetAutomationObject(pszPropName);
            return ppDisp == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        // The host asks for a registered tool window by its persistence slot.
        int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
        {
            foreach (ProvideToolWindowAttribute attribute in GetType().GetCustomAttributes(typeof(ProvideToolWindowAttribute), true))
            {
                if (attribute.ToolType.GUID == rguidPersistenceSlot)
                {
                    CreateToolWindow(attribute.ToolType, 0);
                    return VSConstants.S_OK;
                }
            }
            return VSConstants.E_FAIL;
        }

        int IVsPackage.ResetDefaults(uint grfFlags)
        {
            return VSConstants.S_OK;
        }

        int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return VSConstants.E_NOTIMPL;
        }

        #endregion
    }
}
