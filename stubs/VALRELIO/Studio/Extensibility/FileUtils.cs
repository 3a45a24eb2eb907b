// Stand-in for the maker's deployment file helpers (VALRELIO.Studio.Extensibility.Utils): copying folders and assemblies into a deployment layout.
using System;
using System.IO;

namespace VALRELIO.Studio.Extensibility.Utils
{
    /// <summary>
    /// 部署时复制文件的工具
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 应用的系统程序集目录；其中已有的程序集不再部署
        /// </summary>
        public static string AppSystemDir { get; set; }

        /// <summary>
        /// 复制整个目录（含子目录），覆盖已有文件
        /// </summary>
        public static void CopyDir(string sourceDir, string destDir)
        {
            CopyDir(sourceDir, destDir, null);
        }

        /// <summary>
        /// 复制目录（含子目录）中 filter 接受的文件；filter 得到文件名
        /// </summary>
        public static void CopyDir(this string sourceDir, string destDir, Func<string, bool> filter)
        {
            if (string.IsNullOrEmpty(sourceDir) || !Directory.Exists(sourceDir))
            {
                return;
            }
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string name = Path.GetFileName(file);
                if (filter == null || filter(name))
                {
                    File.Copy(file, Path.Combine(destDir, name), true);
                }
            }
            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                CopyDir(dir, Path.Combine(destDir, Path.GetFileName(dir)), filter);
            }
        }

        /// <summary>
        /// 是否部署该程序集：名称以本系统（工程名的第一段）开头的总是部署；应用系统目录中已有的不部署
        /// </summary>
        public static bool IsCopySystemFile(string projectName, string file)
        {
            string name = Path.GetFileName(file ?? string.Empty);
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            string system = (projectName ?? string.Empty).Split('.')[0];
            if (system.Length > 0 && name.StartsWith(system + ".", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(AppSystemDir) && File.Exists(Path.Combine(AppSystemDir, name)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 平台自己的程序集（VALRELIO.*）
        /// </summary>
        public static bool IsSpecialSystemFile(this string file)
        {
            string name = Path.GetFileName(file ?? string.Empty);
            return name.StartsWith("VALRELIO.", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 把程序集复制到部署目录的 Biz\Assembly 下：用户目录为 User\工程命名空间，否则为 System
        /// </summary>
        public static void CopyToAssembliesDir(this FileInfo file, string destPath, string initNamespace, bool deployToUserDir)
        {
            if (file == null || !file.Exists)
            {
                return;
            }
            string dir = deployToUserDir
                ? Path.Combine(destPath, "Biz", "Assembly", "User", initNamespace ?? string.Empty)
                : Path.Combine(destPath, "Biz", "Assembly", "System");
            Directory.CreateDirectory(dir);
            file.CopyTo(Path.Combine(dir, file.Name), true);
        }

        /// <summary>
        /// 把目录中符合 searchPattern 的程序集复制到部署目录（见上）
        /// </summary>
        public static void CopyToAssembliesDir(this string sourceDir, string destPath, string searchPattern, string initNamespace, bool deployToUserDir)
        {
            if (string.IsNullOrEmpty(sourceDir) || !Directory.Exists(sourceDir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(sourceDir, searchPattern))
            {
                new FileInfo(file).CopyToAssembliesDir(destPath, initNamespace, deployToUserDir);
            }
        }
    }
}
