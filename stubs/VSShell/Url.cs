// Stands in for Visual Studio's shell: Url, a file location made absolute against a base.
using System;
using System.IO;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// An absolute file path. Backslashes in a project's relative paths are read as directory
    /// separators; a trailing separator is kept, so a folder's path ends with one.
    /// </summary>
    public class Url
    {
        private readonly string _absolutePath;

        public Url(string path)
        {
            _absolutePath = Path.GetFullPath(Localize(path));
        }

        public Url(Url baseUrl, string relPath)
        {
            _absolutePath = Path.GetFullPath(Path.Combine(baseUrl._absolutePath, Localize(relPath)));
        }

        public string AbsoluteUrl
        {
            get { return _absolutePath; }
        }

        public Uri Uri
        {
            get { return new Uri(_absolutePath); }
        }

        private static string Localize(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
