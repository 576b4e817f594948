using System.Diagnostics;

namespace Common
{
    public static class IOEx
    {
        /// <summary>
        /// Opens the folder in Explorer.
        /// </summary>
        public static void OpenDirectory(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        /// <summary>
        /// Opens the file's folder in Explorer with the file selected.
        /// </summary>
        public static void OpenDirectoryAndSelectFile(string filePath)
        {
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + filePath + "\"") { UseShellExecute = true });
        }
    }
}
