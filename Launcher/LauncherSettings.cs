/*
 * Holds the launcher's command alias and its directory and extension lists, starting from the
 * user's and the common Start Menu folders and the .lnk extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PluginCore;
using PluginCore.Utilities;

namespace Launcher
{
    /// <summary>
    /// Plugin settings: command alias, folders scanned for shortcuts and the extensions indexed
    /// </summary>
    public class LauncherSettings : ICommandSettings
    {
        /// <summary>
        /// Used both as the initial alias and by the CommandAlias setter, through
        /// StringUtil.GetOrDefault.
        /// </summary>
        private const string defaultAlias = "launch";
        private string commandAlias = defaultAlias;
        private List<string> directories = new List<string>();
        private List<string> extensions = new List<string>();

        public LauncherSettings()
        {
            AddFolder(Environment.SpecialFolder.StartMenu);
            AddFolder(Environment.SpecialFolder.CommonStartMenu);
            // Extensions keep the dot, as Path.GetExtension gives them.
            extensions.Add(".lnk");
        }

        private void AddFolder(Environment.SpecialFolder folder)
        {
            // Skips a folder the system gives no path for and a path already listed, so two Start
            // Menu folders resolving to one path are added once.
            string path = Environment.GetFolderPath(folder);
            if (!String.IsNullOrEmpty(path) && !directories.Contains(path))
                directories.Add(path);
        }

        [DisplayName("Command Alias")]
        [Description("Alias for plugin command.")]
        public string CommandAlias
        {
            get { return commandAlias; }
            set { commandAlias = StringUtil.GetOrDefault(value, defaultAlias); }
        }

        [DisplayName("Directories")]
        [Description("Directories scanned for shortcuts")]
        public List<string> Directories
        {
            get { return directories; }
            // Both list setters store the given list itself, not a copy, so later changes to that
            // list show through.
            set { directories = value; }
        }

        [DisplayName("Extensions")]
        [Description("Extensions of the files indexed")]
        public List<string> Extensions
        {
            get { return extensions; }
            set { extensions = value; }
        }
    }
}
