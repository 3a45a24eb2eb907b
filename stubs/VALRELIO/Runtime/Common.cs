// Stand-in for the maker's runtime application, logging and system-info managers (VALRELIO.Runtime.Common, .Common.Logging, .Core).
using System;
using log4net;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 运行时应用程序的全局设置
    /// </summary>
    public static class VALRELIOApplicationManager
    {
        /// <summary>
        /// 为 true 时，缺少业务配置文件不视为错误（设计器中没有业务配置）
        /// </summary>
        public static bool IgnoreBizConfigNotExistError { get; set; }
    }
}

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 运行时日志：交给 log4net
    /// </summary>
    public static class VALRELIOLogManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(VALRELIOLogManager));

        /// <summary>
        /// 运行时日志的输出由宿主的 log4net 配置决定；这里只记下运行时日志已启用
        /// </summary>
        public static void Initialize()
        {
            _log.Debug("VALRELIO runtime logging initialized.");
        }
    }
}

namespace VALRELIO.Runtime.Core
{
    using System.Collections.Generic;
    using System.Globalization;
    using VALRELIO.Runtime.Metadata.Model;

    /// <summary>
    /// 运行时的系统信息：支持的语言，第一个为当前语言
    /// </summary>
    public class SystemInfo
    {
        private static readonly SystemInfo _instance = new SystemInfo();
        private readonly List<CultureInfo> _cultures = new List<CultureInfo>();

        private SystemInfo()
        {
        }

        public static SystemInfo Instance
        {
            get { return _instance; }
        }

        public void InitCultures(CultureInfo[] cultures)
        {
            _cultures.Clear();
            if (cultures != null)
            {
                _cultures.AddRange(cultures);
            }
            if (_cultures.Count > 0)
            {
                MultilingualField.CurrentCulture = _cultures[0];
            }
        }
    }
}
