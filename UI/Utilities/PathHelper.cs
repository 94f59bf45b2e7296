using System;
using System.IO;

namespace UI.Utilities
{
    /// <summary>
    /// The program's folders: its own, the user's data folder and the skins folder.
    /// </summary>
    public static class PathHelper
    {
        public static string AppDir
        {
            get { return Path.GetDirectoryName(typeof(PathHelper).Assembly.Location); }
        }

        public static string DataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obbevel"); }
        }

        public static string SkinsDir
        {
            get { return Path.Combine(AppDir, "Skins"); }
        }

        public static void PrepareDataDir()
        {
            Directory.CreateDirectory(DataDir);
        }
    }
}
