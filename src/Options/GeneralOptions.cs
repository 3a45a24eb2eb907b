/*
 * Holds general settings for the studio options page. Defaults are set in the constructor, values
 * are loaded and stored by the AbstractStudioOptionPage base, and Window creates the editing
 * control on demand. AssignToGlobalContext pushes the values into StudioGlobalContext, building
 * the resource path list and a culture list headed by the current culture, and then passes the
 * cultures to SystemInfo. HasAdvanceCommand checks whether a name appears in the
 * semicolon-separated advanced command setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VALRELIO.Studio.VSExtension.Designer.Options
{
    using System.Globalization;
    using System.Threading;

    using VALRELIO.Runtime.Core;
    using VALRELIO.Studio.Common.Context;

    /// <summary>
    /// Exposed to COM under this fixed GUID.
    /// </summary>
    [Guid("A99F4210-D230-4133-A5D0-FE2DF3886C11")]
    [CLSCompliant(false)]
    [ComVisible(true)]
    public class GeneralOptions : AbstractStudioOptionPage
    {
        #region constants
        /// <summary>
        /// Default header template; %User%, %Date% and %Year% are placeholders that this class does
        /// not fill in.
        /// </summary>
        private const string UNIT_HEADER = "/************************************************************************************************\r\n *\r\n * 创建：%User% %Date%\r\n * 功能：\r\n *\r\n * Copyright (c) 1998-%Year% Braletor Corporation\r\n *\r\n *************************************************************************************************/\r\n";

 
        #endregion

        #region progperties
        public GeneralOptions()
            : base()
        {
            this._unitHeader = UNIT_HEADER;
            this._displayMode = MetadataDisplayMode.Class;
            // Default cultures, separated by ';' as AssignToGlobalContext expects; it also accepts
            // ','.
            this._supportCulture = "zh-CN;zh-TW;en";
            this._currentCulture = "zh-CN";
        }
        #endregion

        #region properties

        public string RuntimeLibraryPath
        {
            get { return this._runtimeLibraryPath; }
            set { this._runtimeLibraryPath = value; }
        }

        public string ResourcePath
        {
            get { return _resourcePath; }
            set { _resourcePath = value; }
        }

        public string UserResourcePath
        {
            get { return _UserResourcePath; }
            set { _UserResourcePath = value; }
        }

        public string CurrentCulture
        {
            get { return _currentCulture; }
            set { _currentCulture = value; }
        }

        public string SupportCulture
        {
            get { return _supportCulture; }
            set { _supportCulture = value; }
        }

        public string UnitHeader
        {
            get
            {
                // Null or empty falls back to the default template, so callers never receive an
                // empty header.
                if (string.IsNullOrEmpty(_unitHeader))
                {
                    return UNIT_HEADER;
                }
                return _unitHeader;
            }
            set { _unitHeader = value; }
        }

        public Common.Context.MetadataDisplayMode DisplayMode
        {
            get { return _displayMode; }
            set { _displayMode = value; }
        }

        public string AdvanceCommand
        {
            get { return _advanceCommand; }
            set { _advanceCommand = value; }
        }
        #endregion

        #region field
        private string _runtimeLibraryPath;
        private string _resourcePath;
        private string _UserResourcePath;
        private string _currentCulture;
        private string _supportCulture;
        private string _unitHeader;
        private MetadataDisplayMode _displayMode;
        private MetadataDisplayMode _oldDisplayModel;
        private string _advanceCommand;
        #endregion

        protected override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                // Each read creates a new control bound to this page.
                return new GeneralOptionsCtrl
                {
                    Location = new System.Drawing.Point(0, 0),
                    Options = this
                };
            }
        }

        public override void LoadSettingsFromStorage()
        {
            base.LoadSettingsFromStorage();

            // Snapshot of the display mode as it was just loaded from storage.
            this._oldDisplayModel = _displayMode;
        }

        public override void AssignToGlobalContext()
        {
            StudioGlobalContext.RuntimeLibraryPath = RuntimeLibraryPath;
            StudioGlobalContext.DisplayModel = DisplayMode;

            // The system resource path always comes first; the user path is added only when it is
            // non-blank and not already in the list.
            StudioGlobalContext.ResourcePaths.Clear();
            StudioGlobalContext.ResourcePaths.Add(this.ResourcePath);
            if (!string.IsNullOrWhiteSpace(this.UserResourcePath)
                    && !StudioGlobalContext.ResourcePaths.Contains(this.UserResourcePath))
            {
                StudioGlobalContext.ResourcePaths.Add(this.UserResourcePath);
            }

            // 资源目录，里面存放的皆是资源
            StudioGlobalContext.SysResourcePath = this.ResourcePath;
            StudioGlobalContext.UserResourcePath = this.UserResourcePath;

            var cultures = this.SupportCulture;

            StudioGlobalContext.SupportCultures.Clear();
            if (!string.IsNullOrEmpty(cultures))
            {
                // Empty entries are dropped, so "zh-CN;;en," yields two names.
                foreach (var cultur in cultures.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    try
                    {
                        // GetCultureInfo throws for an unknown name; the catch skips that entry,
                        // and cultures already in the list are not added twice.
                        var currCulture = CultureInfo.GetCultureInfo(cultur);
                        if (!StudioGlobalContext.SupportCultures.Contains(currCulture))
                        {
                            StudioGlobalContext.SupportCultures.Add(currCulture);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            try
            {
                // A null or invalid name falls back to the current thread's culture.
                StudioGlobalContext.CurrentCulture = CultureInfo.GetCultureInfo(this.CurrentCulture);
            }
            catch (Exception)
            {
                StudioGlobalContext.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            }
            
            // Moves the current culture to the front: with the default cultures and current "en",
            // [zh-CN, zh-TW, en] becomes [en, zh-CN, zh-TW].
            if (StudioGlobalContext.SupportCultures.Contains(StudioGlobalContext.CurrentCulture))
            {
                StudioGlobalContext.SupportCultures.Remove(StudioGlobalContext.CurrentCulture);
            }
            StudioGlobalContext.SupportCultures.Insert(0, StudioGlobalContext.CurrentCulture);

            SystemInfo.Instance.InitCultures(StudioGlobalContext.SupportCultures.ToArray());
        }

        /// <summary>
        /// Case-insensitive exact match against each ';'-separated entry, with no trimming: for
        /// "Build;Deploy", "deploy" matches, but for "Build; Deploy" it does not. A blank setting
        /// returns false.
        /// </summary>
        public bool HasAdvanceCommand(string cmd)
        {
            if (string.IsNullOrWhiteSpace(this._advanceCommand))
            {
                return false;
            }
            
            foreach (var _cmd in this._advanceCommand.Split(';'))
            {
                if (cmd.ToLower() == _cmd.ToLower())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
