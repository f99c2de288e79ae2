// Stand-in for the SimpleFileBrowser asset: the load dialog prints its title and reads the picked
// path from standard input; an empty line or the end of input cancels it.
using System;
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();
        public enum PickMode { Files, Folders, FilesAndFolders }

        public class Filter
        {
            public Filter(string name, params string[] extensions) { }
        }

        public static bool SingleClickMode;

        // The dialog lists no files to pick from, so filters change nothing.
        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) { }
        public static void SetDefaultFilter(string defaultFilter) { }
        public static void SetExcludedExtensions(params string[] excludedExtensions) { }

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection,
            string initialPath, string initialFilename, string title, string loadButtonText)
        {
            Console.WriteLine(title + ":");
            string path = Console.In.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path)) onCancel?.Invoke();
            else onSuccess?.Invoke(new[] { path });
            return true;
        }
    }

    public static class FileBrowserHelpers
    {
        public static string ReadTextFromFile(string path) => File.ReadAllText(path);
    }
}
