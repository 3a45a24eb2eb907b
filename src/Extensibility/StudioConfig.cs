/*
 * Implements IStudioConfig by reading the designer package's option pages on every property
 * access, so values stay in step with the current options. Invalid option text falls back to
 * defaults rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using VALRELIO.Studio.Common;
using VALRELIO.Studio.Extensibility;

namespace VALRELIO.Studio.VSExtension.Designer.Extensibility
{
    public class StudioConfig : IStudioConfig
    {
        public string AssembliesPath
        {
            get { return DesignerPackage.Instance.GeneralOptions.RuntimeLibraryPath; }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                string currentCulturer = DesignerPackage.Instance.GeneralOptions.CurrentCulture;
                try
                {
                    // A missing or unknown culture name throws here, and the current thread's
                    // culture is returned instead.
                    return CultureInfo.GetCultureInfo(currentCulturer);
                }
                catch (Exception)
                {
                    return Thread.CurrentThread.CurrentCulture;
                }
            }
        }

        public ImeMode ImeMode
        {
            get
            {
                // This returns the same value whatever the options contain.
                return ImeMode.Hangul;
            }
        }

        public string[] ResourcePath
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(DesignerPackage.Instance.GeneralOptions.ResourcePath))
                {
                    return new string[0];
                }
                // Empty entries are kept. For example, "a;;b" gives three entries, and the middle
                // one is empty.
                return DesignerPackage.Instance.GeneralOptions.ResourcePath.Split(';');
            }
        }

        List<CultureInfo> _SupportCultures = new List<CultureInfo>();
        public List<CultureInfo> SupportCultures
        {
            get
            {
                try
                {
                    // The same list instance is cleared and rebuilt on each read, so a list kept
                    // from an earlier read changes too.
                    _SupportCultures.Clear();
                    string calchars = DesignerPackage.Instance.GeneralOptions.SupportCulture;
                    // Both ';' and ',' separate names. For example, "zh-CN;en-US,zh-CN" gives two
                    // cultures because the repeated name is skipped.
                    foreach (string c in calchars.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        CultureInfo cul = CultureInfo.GetCultureInfo(c);
                        if (!_SupportCultures.Contains(cul))
                        {
                            _SupportCultures.Add(cul);
                        }
                    }
                }
                catch (Exception)
                {
                }

                return _SupportCultures;
            }
        }

        public string AppAddress
        {
            get { return DesignerPackage.Instance.AppOptions.Address; }
        }

        public string AppPort
        {
            get { return DesignerPackage.Instance.AppOptions.Port; }
        }

        public string AppInstallPath
        {
            get { return DesignerPackage.Instance.AppOptions.AppInstallPath; }
        }


        public PublishContext PublishContext
        {
            get
            {
                return DesignerPackage.Instance.PublishOptions.PublishContext;
            }
            set
            {
                DesignerPackage.Instance.PublishOptions.PublishContext = value;
            }
        }

        /// <summary>
        /// 获取指定配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetConfig(string key)
        {
            // Returns null for every key.
            return null;
        }
    }
}
