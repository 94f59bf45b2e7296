/*
 * Stores the plugin's user settings, annotated with DisplayName and Description for a property
 * editor; the setters replace an unusable alias and clamp the interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PluginCore;

namespace LocalSearch
{
    /// <summary>
    /// Plugin settings: command alias, update interval and directories excluded from scanning
    /// </summary>
    public class LocalSearchSettings : ICommandSettings
    {
		private const int minUpdateInterval = 10;
		private const int maxUpdateInterval = 1440;
		private string commandAlias = "search";
		private int updateInterval = 30;
		private List<string> excludeDirectories = new List<string>();

		public LocalSearchSettings()
		{        
			// Environment-variable names such as %WINDIR% are stored as written, while the two
			// GetFolderPath entries are resolved to absolute paths when the settings are
			// constructed.
			excludeDirectories.Add("%WINDIR%");
			excludeDirectories.Add("%APPDATA%");
			excludeDirectories.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
			excludeDirectories.Add("%CommonProgramFiles%");
			excludeDirectories.Add("%TEMP%");
			excludeDirectories.Add(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
		}

		[DisplayName("Command Alias")]
		[Description("Alias for plugin command.")]
		public string CommandAlias
		{
			get { return commandAlias; }
			set { commandAlias = PluginCore.Utilities.StringUtil.GetOrDefault(value, "search"); }
		}

		[DisplayName("Update interval")]
		[Description("Update interval in minutes to scam for file system changes.")]
		public int UpdateInterval
		{
			get { return updateInterval; }
			set
			{
				// Example: 5 becomes 10, 2000 becomes 1440, 60 stays 60.
				if (value < minUpdateInterval)
					updateInterval = minUpdateInterval;
				else if (value > maxUpdateInterval)
					updateInterval = maxUpdateInterval;
				else
					updateInterval = value;
			}
		}

		[DisplayName("List of directories to exclude from local search")]
		[Description("Sets list of directories to exclude from search")]
		public List<string> ExcludeDirectories
		{
			get { return excludeDirectories; }
			// The list is stored and returned as is, without copying, so edits to the returned
			// list change the settings.
			set { excludeDirectories = value; }
		}
	}
}
