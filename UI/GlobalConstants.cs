using System.Runtime.CompilerServices;
using PluginCore;

[assembly: InternalsVisibleTo("Obbevel.Tests")]

namespace UI
{
    public static class GlobalConstants
    {
        public const string MUTEX_GUID = "{6b0f3a52-9d1e-4c8a-b7e4-2f5c0d9a8e13}";
        /// <summary>
        /// The bar's title, by which a second start finds the running bar.
        /// </summary>
        public const string APPLICATION_NAME = "Command Line - Obbevel";
        /// <summary>
        /// Sprite sheet of 16x16 cells in AppDir\Resources.
        /// </summary>
        public const string IMAGES_FILENAME = "images.png";
        public const string DEFAULT_SKIN_NAME = "default";
        /// <summary>
        /// The Launcher's alias.
        /// </summary>
        public const string DEFAULT_COMMAND = "launch";
        public const int WELCOME_COUNT = 3;
        public const string SETTING_FILENAME = "settings.db3";
        public const string UPDATE_FILE = PluginConstants.COMPANY_WEBSITE + "version.txt";
        /// <summary>
        /// The help page, relative to the program's folder.
        /// </summary>
        public const string HELP_PATH = "help.html";
    }
}
