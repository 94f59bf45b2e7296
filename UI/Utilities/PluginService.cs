/*
 * Finds plugin and filter types in the plugin folder's DLLs, creates one instance of each, and
 * keeps the plugins and filters they provide. ReloadPlugins first unloads the current set, which
 * stores each plugin's settings and disposes it. It then builds new lists and swaps them in at the
 * end, then refreshes the completion box. The lookup methods search these lists, matching plugins
 * only among the enabled ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;
using PluginCore;

namespace UI.Utilities
{
    /// <summary>
    /// A loaded plugin.
    /// </summary>
    public class PluginWrapper
    {
        public PluginWrapper(IPlugin instance, bool enabled)
        {
            Instance = instance;
            Enabled = enabled;
        }

        public IPlugin Instance { get; private set; }

        /// <summary>
        /// False when the plugin's Name is among the disabled plugins: it is not initialized.
        /// </summary>
        public bool Enabled { get; private set; }
    }

    /// <summary>
    /// Loads the plugins and filters of the plugin folder.
    /// </summary>
    public class PluginService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PluginService));

        /// <summary>
        /// Both lists are replaced, not cleared, on reload and unload, so a list taken earlier from
        /// LoadedPlugins or Filters keeps the old contents.
        /// </summary>
        private List<PluginWrapper> plugins = new List<PluginWrapper>();
        private List<IFilteringCommand> filters = new List<IFilteringCommand>();

        /// <summary>
        /// Every loaded plugin, enabled or not.
        /// </summary>
        public List<PluginWrapper> LoadedPlugins
        {
            get { return plugins; }
        }

        public List<PluginWrapper> EnabledPlugins
        {
            // FindAll builds a new list on every call.
            get { return plugins.FindAll(delegate(PluginWrapper pw) { return pw.Enabled; }); }
        }

        public List<IFilteringCommand> Filters
        {
            get { return filters; }
        }

        public void ReloadPlugins()
        {
            UnloadPlugins();

            string dataDir = PathHelper.DataDir;
            List<string> disabled = GlobalServices.Instance.ProgramSettings.DisabledPlugins;
            // The folder setting is combined with the program folder; Path.Combine returns the
            // setting itself when it is an absolute path.
            string pluginsDir = Path.Combine(PathHelper.AppDir, GlobalServices.Instance.ProgramSettings.PluginsDirectory);
            var loaded = new List<PluginWrapper>();
            var loadedFilters = new List<IFilteringCommand>();

            foreach (Type type in PluginTypes(pluginsDir))
            {
                try
                {
                    // One instance is created per type, and a class that is both a plugin and a
                    // filter provider serves both roles through that single instance.
                    object instance = Activator.CreateInstance(type);
                    IPlugin plugin = instance as IPlugin;
                    if (plugin != null)
                    {
                        // Each plugin gets its own subfolder named after its Name, but
                        // LoadSettings and Initialize receive the data folder itself.
                        Directory.CreateDirectory(Path.Combine(dataDir, plugin.Name));
                        // Settings are loaded even for disabled plugins, so UnloadPlugins can
                        // store them again.
                        plugin.LoadSettings(dataDir);
                        // Disabled names are compared with List.Contains, which is an exact,
                        // case-sensitive match.
                        bool enabled = !disabled.Contains(plugin.Name);
                        if (enabled)
                            plugin.Initialize(dataDir);
                        loaded.Add(new PluginWrapper(plugin, enabled));
                    }
                    IFilterSetProvider provider = instance as IFilterSetProvider;
                    // Filters are taken whether or not the plugin is enabled; a provider whose
                    // Filters is null adds none.
                    if (provider != null && provider.Filters != null)
                        loadedFilters.AddRange(provider.Filters);
                }
                catch (Exception e)
                {
                    // An exception from any step is logged with the type's name, and the loop goes
                    // on to the next type.
                    log.Error("Cannot load the plugin " + type.FullName, e);
                }
            }

            // The fields are assigned only after the loop, so lookups keep seeing the previous
            // lists until the whole reload completes.
            plugins = loaded;
            filters = loadedFilters;
            log.InfoFormat("{0} plugin(s) and {1} filter(s) have been loaded", plugins.Count, filters.Count);
            // This runs after the swap so the completion box is built from the new plugins and
            // filters.
            GlobalServices.Instance.CompletionService.UpdateCompletionBox();
        }

        /// <summary>
        /// A missing folder gives an empty list. Only public, non-abstract classes that implement
        /// IPlugin or IFilterSetProvider are returned.
        /// </summary>
        private static List<Type> PluginTypes(string pluginsDir)
        {
            var types = new List<Type>();
            if (!Directory.Exists(pluginsDir))
                return types;

            foreach (string file in Directory.GetFiles(pluginsDir, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (type.IsClass && !type.IsAbstract &&
                            (typeof(IPlugin).IsAssignableFrom(type) || typeof(IFilterSetProvider).IsAssignableFrom(type)))
                            types.Add(type);
                    }
                }
                catch (Exception e)
                {
                    // An assembly that fails to load or to list its types is logged and skipped;
                    // the other DLLs are still scanned.
                    log.Error("Cannot load the assembly " + file, e);
                }
            }
            return types;
        }

        public void UnloadPlugins()
        {
            // Every wrapper is included, disabled ones too, so a plugin that was never initialized
            // is still asked to store its settings and is disposed.
            foreach (PluginWrapper pw in plugins)
            {
                try
                {
                    pw.Instance.StoreSettings(PathHelper.DataDir);
                    pw.Instance.Dispose();
                }
                catch (Exception e)
                {
                    log.Error("Error occured while unloading the plugin " + pw.Instance.Name, e);
                }
            }
            // The lists are reset even when some plugins failed to unload.
            plugins = new List<PluginWrapper>();
            filters = new List<IFilteringCommand>();
        }

        /// <summary>
        /// The enabled plugin of that Name, or null.
        /// </summary>
        public IPlugin LookupPluginByName(string name)
        {
            // The first enabled plugin with an equal Name wins; disabled plugins are never
            // returned.
            PluginWrapper found = EnabledPlugins.Find(delegate(PluginWrapper pw) { return pw.Instance.Name == name; });
            return found == null ? null : found.Instance;
        }

        /// <summary>
        /// The enabled plugin whose alias (Settings.CommandAlias, else Command) is that word, or null.
        /// </summary>
        public IPlugin LookupPluginByAlias(string alias)
        {
            PluginWrapper found = EnabledPlugins.Find(delegate(PluginWrapper pw) { return Alias(pw.Instance) == alias; });
            return found == null ? null : found.Instance;
        }

        /// <summary>
        /// When the plugin's Settings has a CommandAlias such as "ws", that is the alias. When
        /// CommandAlias is null or empty, or Settings is null, the plugin's Command is used.
        /// </summary>
        public static string Alias(IPlugin plugin)
        {
            if (plugin.Settings != null && !String.IsNullOrEmpty(plugin.Settings.CommandAlias))
                return plugin.Settings.CommandAlias;
            return plugin.Command;
        }

        public IFilteringCommand LookupFilter(string name)
        {
            // This searches every loaded filter, including those from disabled plugins, returns
            // the first with an equal name, and returns null when there is none.
            return filters.Find(delegate(IFilteringCommand filter) { return filter.Name == name; });
        }
    }
}
