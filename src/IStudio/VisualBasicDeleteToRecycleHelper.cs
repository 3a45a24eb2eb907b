using System;
using Microsoft.VisualBasic.FileIO;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio
{
    /// <summary>
    /// Deletes files and folders to the recycle bin through the Visual Basic file system API.
    /// Each method returns an empty string on success and the error text when the delete failed,
    /// so the caller can fall back to a plain delete.
    /// </summary>
    internal static class VisualBasicDeleteToRecycleHelper
    {
        internal static string DeleteFile(string path)
        {
            try
            {
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        internal static string DeleteDir(string path)
        {
            try
            {
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
