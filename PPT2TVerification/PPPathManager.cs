using System;
using System.IO;

namespace PPT2TVerification
{
    /// <summary>
    /// The program's folders under ApplicationData\SollaNo, as AlvoNor keeps its own. Each getter
    /// creates its folder first, because callers write straight into it.
    /// </summary>
    public static class PPPathManager
    {
        private static string RootFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SollaNo\PPT2TVerification";

        public static string UserDataFolder
        {
            get { return CreateFolder(RootFolder); }
        }

        public static string DebugImageDataFolder
        {
            get { return CreateFolder(RootFolder + @"\DebugImage"); }
        }

        public static string AnalyDataFolder
        {
            get { return CreateFolder(RootFolder + @"\AnalyData"); }
        }

        private static string CreateFolder(string folder)
        {
            // CreateDirectory does nothing when the folder is already there.
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
