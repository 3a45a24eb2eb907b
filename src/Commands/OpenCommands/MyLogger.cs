/*
 * Implements an MSBuild logger that records compile errors. Initialize subscribes to ErrorRaised,
 * and each error overwrites ErrorMsg with formatted text giving the project file, message, code,
 * file, line and column. The other ILogger members only store values or do nothing.
 */
using Microsoft.Build.Framework;

namespace VALRELIO.Studio.VSExtension.Designer.Commands.OpenCommands
{
    class MyLogger : ILogger
    {
        /// <summary>
        /// Holds only the most recent error. It stays null when no error was raised.
        /// </summary>
        private string _errorMsg;

        /// <summary>
        /// 错误信息，需要错误信息时候可以在文件内找到
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return _errorMsg;
            }
        }

        #region ILogger 成员

        public void Initialize(IEventSource eventSource)
        {
            // Only error events are subscribed; warnings and messages are ignored.
            eventSource.ErrorRaised += new BuildErrorEventHandler(eventSource_ErrorRaised);
        }

        void eventSource_ErrorRaised(object sender, BuildErrorEventArgs e)
        {
            // Each call overwrites the previous text, so after several errors only the last one is
            // reported.
            _errorMsg = string.Format("项目文件[{0}] 编译失败，详细信息：{1}\r\n\t错误编码：{2} 文件：{3} 行：{4} 列：{5}", e.ProjectFile, e.Message, e.Code, e.File, e.LineNumber, e.ColumnNumber);
        }

        public string Parameters
        {
            get;
            set;
        }

        public void Shutdown()
        {
        }

        public LoggerVerbosity Verbosity
        {
            get;
            set;
        }
        #endregion
    }
}
