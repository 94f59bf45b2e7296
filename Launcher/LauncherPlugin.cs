/*
 * Indexes launchable files found under the user's configured root directories into a SQLite
 * database kept in a per-plugin data directory, searches that index by typed text, and launches
 * the chosen file. The in-memory shortcuts list and history dictionary mirror the ind_shortcuts
 * and calls tables: searches read only memory, and each launch changes memory and then rewrites
 * both tables. LoadSettings has to run before Initialize, because it creates or loads the database
 * and sets settingsObject, and the index rebuild reads both. Without them the rebuild either skips
 * its work or fails inside its own catch and only logs. Each database method opens its own
 * connection and commits its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

using IWshRuntimeLibrary;
using log4net;

using PluginCore;
using PluginCore.Utilities;

namespace Launcher
{
    /// <summary>
    /// Serves as the launch command, does its own filtering of results, and keeps its settings in
    /// its own database rather than in the host's default storage.
    /// </summary>
    public class LauncherPlugin : IPlugin, IFilteringCommand, ICustomSettingsStorageProvider, ICustomSettingsPanelProvider
    {
        #region Plugin description
        /// <summary>
        /// Also names the subdirectory under the host data directory, since pluginName is built
        /// from it and combined with dataDir in LoadSettings and Initialize.
        /// </summary>
        public const string PLUGIN_NAME = "Launcher";
        public string Name { get { return pluginName; } }
        public string Command { get { return pluginCommand; } }
        public string Guid { get { return pluginGuid; } }
        public string Author { get { return pluginAuth; } }
        public string Description { get { return pluginDesc; } }
        public string Help { get { return pluginHelp; } }
        #endregion

        #region Constants
        private string pluginName = PLUGIN_NAME;
        private string pluginCommand = "launch";
        private string pluginGuid = "e6cfa8c5-8657-4f84-a1a4-ec1baf08afed";
        private string pluginHelp = "http://www.pipyapp.example/";
        private string pluginDesc = "Plugin that allows to launch applications easily";
        private string pluginAuth = "nordetec LLC";
        /// <summary>
        /// Written into the schema by CreateSettingsDatabase and compared by IsDatabaseSchemaOk.
        /// When a stored database does not match it, CheckAndCreateDatabase deletes the file, so
        /// the index, history and settings are all lost and rebuilt from defaults.
        /// </summary>
        private const int PLUGIN_VERSION = 2;
        /// <summary>
        /// Every database method looks for this file inside pluginDataDir, and all of them except
        /// the create path do nothing when it is absent.
        /// </summary>
        private const string LAUNCHER_DB_FILENAME = "launcher.db3";
        #endregion

        #region Persistent members
        /// <summary>
        /// Set by both LoadSettings and Initialize from the host data directory. Each database
        /// method builds its file path from it, so it must be set before any of them run.
        /// </summary>
        private string pluginDataDir;
        /// <summary>
        /// Stays null until LoadSettingsFromDatabase or CheckAndCreateDatabase assigns it. After
        /// that it is replaced as a whole object rather than edited in place on each load.
        /// </summary>
        private LauncherSettings settingsObject;
        /// <summary>
        /// Names in this list stay unique because every addition goes through containsShortcut.
        /// Usage counts are bumped here on launch and written back by SaveShortcuts.
        /// </summary>
        private List<LaunchInfo> shortcuts = new List<LaunchInfo>();
        /// <summary>
        /// Maps a lowercased search text to a program name. UpdateHistory keeps at most one entry
        /// per text and one per program, matching the unique columns of the calls table.
        /// </summary>
        private Dictionary<string, string> history = new Dictionary<string, string>();
        #endregion

        #region Auxillary members
        /// <summary>
        /// Created on the first panel request and bound to the settings object that is current at
        /// that moment.
        /// </summary>
        private CustomSettingsForm form;
        private static readonly ILog log = LogManager.GetLogger(typeof(LauncherPlugin));
        #endregion

        #region Private nested types
        /// <summary>
        /// Pairs a directory path with its last write time. Times put into it are UTC, both from
        /// the file system and from the database after ToUniversalTime, so two values can be
        /// compared directly.
        /// </summary>
        private struct DirInfo
        {
            public readonly string path;
            public DateTime modified;

            public DirInfo(string path, DateTime modified)
            {
                this.path = path;
                this.modified = modified;
            }
        }
        #endregion

        #region Public interface
        public ICommandSettings Settings
        {
            // Returns the live settings object, not a copy, and null before settings have been
            // loaded.
            get { return settingsObject; }
        }

        public System.Windows.Forms.Panel GetCustomSettingsPanel()
        {
            // The form is built once and reused, so later calls return a panel over the same form.
            if (form == null)
            {
                form = new CustomSettingsForm(settingsObject);
            }

            return form.GetPanel();
        }

        /// <summary>
        /// Copies the panel's values into settingsObject and rescans at once. Nothing is written to
        /// the settings tables here; that happens only when the host calls StoreSettings. If the
        /// panel was never requested, the call does nothing.
        /// </summary>
        public void UpdateSettingsFromPanel()
        {
            if (form != null)
            {
                form.UpdateSettingsObject();

                // Rescanning now makes added roots searchable right away. Removing a root empties
                // the index before the rescan, as described in UpdateShortcutsIndex.
                UpdateShortcutsIndex();                           
            }
        }

        public void Initialize(string dataDir)
        {
            // Same path as LoadSettings computes, so either call is enough for the database
            // methods to find the file.
            pluginDataDir = Path.Combine(dataDir, pluginName);

            // The index is rebuilt before history is loaded. That order does not matter for
            // correctness, because Process drops any history entry whose program is not in the
            // index.
            UpdateShortcutsIndex();
            // Replaces the dictionary outright. A missing database file gives an empty history.
            history = RestoreHistory();
        }

        /// <summary>
        /// No resources are held between calls, since each database method opens and closes its own
        /// connection.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Rewrites the whole ind_shortcuts table from the in-memory list in one transaction, so
        /// stored usage counts follow memory. Errors are logged and not rethrown.
        /// </summary>
        private void SaveShortcuts()
        {
            string dbFilename = Path.Combine(pluginDataDir, LAUNCHER_DB_FILENAME);

            if (File.Exists(dbFilename))
            {
                try
                {
                    DateTime currentTime = DateTime.Now;

                    using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}",
                        dbFilename)))
                    {
                        dbConnection.Open();

                        SQLiteTransaction transaction = dbConnection.BeginTransaction();

                        SQLiteCommand deleteCmd = dbConnection.CreateCommand();
                        // Emptying the table first makes it match the list exactly, with no
                        // leftover rows for shortcuts dropped from memory.
                        deleteCmd.CommandText = "DELETE FROM [ind_shortcuts];";
                        deleteCmd.ExecuteNonQuery();

                        SQLiteCommand cmd = dbConnection.CreateCommand();
                        cmd.CommandText = "INSERT INTO [ind_shortcuts] VALUES (@ProgramName, @Description, @ShortcutPath, @DirPath, @Usage);";

                        // A row that violates a constraint, such as a repeated shortcut_path, is
                        // logged and skipped, and the remaining rows are still inserted.
                        foreach (LaunchInfo shortcut in this.shortcuts)
                        {
                            cmd.Parameters.AddWithValue("@ProgramName", shortcut.Name);
                            cmd.Parameters.AddWithValue("@Description", shortcut.Description);
                            cmd.Parameters.AddWithValue("@ShortcutPath", shortcut.Path);
                            cmd.Parameters.AddWithValue("@DirPath", shortcut.DirectoryPath);
                            cmd.Parameters.AddWithValue("@Usage", shortcut.Usage);

                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (SQLiteException e)
                            {
                                log.Error("A non-critical error occured while updating a shortcuts index", e);
                                cmd.Parameters.Clear();
                            }
                        }

                        // Only this commit makes the delete and the inserts durable. An exception
                        // before it leaves them uncommitted and lands in the outer catch.
                        transaction.Commit();
                    }

                    log.DebugFormat("Shortcuts have been stored with SQLite in {0} ms",
                        (DateTime.Now - currentTime).TotalMilliseconds);
                }
                catch(Exception e)
                {
                    log.Error("Error occured while storing shortcuts", e);
                }
            }
        }

        /// <summary>
        /// Rewrites the calls table from the history dictionary, using the same delete-then-insert
        /// pattern inside one transaction as SaveShortcuts.
        /// </summary>
        private void SaveHistory()
        {
            string dbFilename = Path.Combine(pluginDataDir, LAUNCHER_DB_FILENAME);

            if (File.Exists(dbFilename))
            {
                try
                {
                    DateTime currentTime = DateTime.Now;

                    using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}",
                        dbFilename)))
                    {
                        dbConnection.Open();

                        SQLiteTransaction transaction = dbConnection.BeginTransaction();

                        SQLiteCommand deleteCmd = dbConnection.CreateCommand();
                        deleteCmd.CommandText = "DELETE FROM [calls];";
                        deleteCmd.ExecuteNonQuery();

                        SQLiteCommand cmd = dbConnection.CreateCommand();
                        cmd.CommandText = "INSERT INTO [calls] VALUES (@ContractedInput, @ProgramName);";
                        // program_name is UNIQUE in the calls table; UpdateHistory keeps one input
                        // per program.
                        foreach (string input in history.Keys)
                        {
                            cmd.Parameters.AddWithValue("@ContractedInput", input);
                            cmd.Parameters.AddWithValue("@ProgramName", history[input]);

                            // No per-row catch here: a constraint error on any row ends the loop
                            // before the commit and goes to the outer catch, which logs it.
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }

                    log.DebugFormat("Command shortcuts have been stored with SQLite in {0} ms",
                        (DateTime.Now - currentTime).TotalMilliseconds);
                }
                catch (Exception e)
                {
                    log.Error("Error occured while storing command shortcuts", e);
                }
            }
        }

        /// <summary>
        /// The dataDir argument is not used; the path comes from pluginDataDir, which LoadSettings
        /// or Initialize set earlier.
        /// </summary>
        public void StoreSettings(string dataDir)
        {
            StoreSettingsToDatabase();
        }

        public void LoadSettings(string dataDir)
        {
            // Must be set before CheckAndCreateDatabase, which builds the database path from it.
            pluginDataDir = Path.Combine(dataDir, pluginName);

            CheckAndCreateDatabase();
        }

        /// <summary>
        /// Reads the calls table into a new dictionary. If an error occurs partway, the entries
        /// read before it are returned and the error is only logged.
        /// </summary>
        private Dictionary<string, string> RestoreHistory()
        {
            var backup = new Dictionary<string, string>();

            string dbFilename = Path.Combine(pluginDataDir, LAUNCHER_DB_FILENAME);

            if (File.Exists(dbFilename))
            {
                try
                {
                    DateTime currentTime = DateTime.Now;

                    using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}",
                        dbFilename)))
                    {
                        dbConnection.Open();

                        SQLiteTransaction transaction = dbConnection.BeginTransaction();

                        SQLiteCommand cmd = dbConnection.CreateCommand();
                        cmd.CommandText = "SELECT contracted_input, program_name FROM [calls];";

                        SQLiteDataReader dbReader = cmd.ExecuteReader();

                        if (dbReader.HasRows)
                        {
                            while (dbReader.Read())
                            {
                                Object contractedInput = dbReader["contracted_input"];
                                Object programName = dbReader["program_name"];

                                if (contractedInput != null && programName != null)
                                {
                                    // contracted_input is the table's primary key, so the keys
                                    // read here are unique and Add does not meet a duplicate.
                                    backup.Add(contractedInput.ToString(), programName.ToString());
                                }
                            }
                        }

                        dbReader.Close();

                        transaction.Commit();
                    }

                    log.DebugFormat("Command shortcuts have been read with SQLite in {0} ms",
                        (DateTime.Now - currentTime).TotalMilliseconds);
                }
                catch (Exception e)
                {
                    log.Error("Error occured while reading command shortcuts", e);
                }
            }

            return backup;
        }

        /// <summary>
        /// Acts only on LaunchObject items whose file still exists; for any other element, or for a
        /// file that has since been removed, nothing happens. The special flag is not used.
        /// </summary>
        public void PerformDefaultAction(IFilterableObject element, bool special)
        {
            if (element is LaunchObject)
            {
                LaunchObject launch = (LaunchObject)element;

                if (File.Exists(launch.Path))
                {
                    ProcessHelper helper = new ProcessHelper();
                    helper.StartAsync(launch.Path);

                    // Both changes are made in memory first, and then the two tables are rewritten
                    // from memory, so the database reflects this launch once both saves finish.
                    UpdateHistory(launch);
                    UpdateShortcutsUsage(launch);

                    SaveHistory();
                    SaveShortcuts();
                }
            }
        }
        #endregion

        #region History members
        /// <summary>
        /// Remembers the last program chosen for a given search text. A later choice for the same
        /// text replaces the earlier one, a program keeps only the last text it was chosen under,
        /// and an empty or null text is not recorded.
        /// </summary>
        private void UpdateHistory(LaunchObject item)
        {
            // Tag holds the lowercased search text that Process assigned when it built the item.
            if (!String.IsNullOrEmpty(item.Tag))
            {
                if (history.ContainsKey(item.Tag))
                {
                    history.Remove(item.Tag);
                }

                // Iterates over a copy of the keys, because removing from a Dictionary while
                // enumerating it throws InvalidOperationException. Example: with "no"→Notepad
                // stored, launching Notepad under "not" removes "no" here and then adds
                // "not"→Notepad.
                foreach (string input in new List<string>(history.Keys))
                {
                    if (history[input] == item.Name)
                    {
                        history.Remove(input);
                    }
                }

                // Add cannot collide, because any entry under this text was removed above.
                history.Add(item.Tag, item.Name);
            }
        }
        #endregion

        /// <summary>
        /// Bumps the usage count of the indexed shortcut with the same name. An item that is no
        /// longer in the index is ignored.
        /// </summary>
        private void UpdateShortcutsUsage(LaunchObject item)
        {
            LaunchInfo shortcut = findLaunchInfoByName(item.Name);

            if (shortcut != null)
            {
                shortcut.IncrementUsage();
            }
        }

        /// <summary>
        /// Linear search with case-sensitive Equals that returns the first match, or null. The name
        /// must not be null, since Equals is called on it.
        /// </summary>
        private LaunchInfo findLaunchInfoByName(string name)
        {
            foreach (LaunchInfo shortcut in shortcuts)
            {
                if (name.Equals(shortcut.Name))
                {
                    return shortcut;
                }
            }

            return null;
        }

        #region Searching routines
        /// <summary>
        /// The source list is ignored, and results come only from this plugin's index. Null or
        /// empty text yields an empty list. Otherwise history matches come first and then name
        /// matches, with no name appearing twice.
        /// </summary>
        public List<IFilterableObject> Process(List<IFilterableObject> source, string args)
        {
            List<LaunchObject> launchObjects = new List<LaunchObject>();

            if (args != null)
            {
                // Lowercasing matches the form in which Tag, and so every history key, was stored.
                // That lets "NOT" find the key "not".
                string request = args.ToLower();

                if (!String.IsNullOrEmpty(request))
                {
                    List<LaunchInfo> historyShortcuts = new List<LaunchInfo>();

                    foreach (string key in history.Keys)
                    {
                        // Substring match on the stored text: typing "no" finds a history key
                        // "not" and puts its program ahead of plain name matches. Entries whose
                        // program has left the index are skipped.
                        if (key.Contains(request) && findLaunchInfoByName(history[key]) != null)
                        {
                            historyShortcuts.Add(findLaunchInfoByName(history[key]));
                        }
                    }

                    List<LaunchInfo> matchingInCache = new List<LaunchInfo>();

                    foreach (LaunchInfo shortcut in this.shortcuts)
                    {
                        string name = shortcut.Name;

                        // Matches anywhere in the name regardless of case; for example "pad"
                        // matches "Notepad".
                        if (name.ToLower().Contains(request))
                        {
                            matchingInCache.Add(shortcut);
                        }
                    }

                    // Orders name matches using LaunchInfo's own comparison. History matches keep
                    // their position ahead of them.
                    matchingInCache.Sort();

                    foreach (LaunchInfo shortcut in matchingInCache)
                    {
                        // Skips shortcuts already listed through history, so each name appears
                        // once.
                        if (!containsShortcut(shortcut.Name, historyShortcuts))
                        {
                            historyShortcuts.Add(shortcut);
                        }
                    }

                    foreach (LaunchInfo shortcut in historyShortcuts)
                    {
                        LaunchObject item = new LaunchObject(shortcut.Name, shortcut.Description, shortcut.Path);
                        // Carrying the typed text on the item lets PerformDefaultAction record it
                        // in history when the item is launched.
                        item.Tag = request;

                        launchObjects.Add(item);
                    }
                }
            }

            // Copies into a list of the interface type, because List<LaunchObject> cannot be
            // returned as List<IFilterableObject>.
            List<IFilterableObject> result = new List<IFilterableObject>();

            foreach (LaunchObject item in launchObjects)
            {
                result.Add(item);
            }

            return result;
        }
        #endregion              

        #region Shortcuts cache members
        /// <summary>
        /// Incrementally rebuilds the index in one transaction. It purges rows for directories that
        /// changed on disk or were removed, scans new and changed directories for files, and keeps
        /// the stored rows of unchanged directories. It then records the current roots for the next
        /// run. Any uncaught error is logged, and nothing is committed.
        /// </summary>
        private void UpdateShortcutsIndex()
        {
            string dbFilename = Path.Combine(pluginDataDir, LAUNCHER_DB_FILENAME);

            if (File.Exists(dbFilename))
            {
                try
                {
                    DateTime currentTime = DateTime.Now;

                    using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}",
                        dbFilename)))
                    {
                        dbConnection.Open();

                        using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                        {
                            using (SQLiteCommand cmd = dbConnection.CreateCommand())
                            {
                                SQLiteDataReader dbReader = null;

                                // obtaining a list of registered parent directories        

                                cmd.CommandText = "SELECT dir_path from [ind_parent_directories];";
                                dbReader = cmd.ExecuteReader();

                                List<string> parents = new List<string>();

                                if (dbReader.HasRows)
                                {
                                    while (dbReader.Read())
                                    {
                                        string parentDir = dbReader.GetString(0);

                                        parents.Add(parentDir);
                                    }
                                }

                                dbReader.Close();

                                // clearing indexes if parent directories have been deleted

                                if (parents.Count > settingsObject.Directories.Count)
                                {
                                    cmd.CommandText = "DELETE FROM [ind_directories];";
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText = "DELETE FROM [ind_shortcuts];";
                                    cmd.ExecuteNonQuery();
                                }

                                // deregisterring parent directories

                                cmd.CommandText = "DELETE FROM [ind_parent_directories];";
                                // The registered roots are written again near the end from the
                                // current settings, for the next run's comparison.
                                cmd.ExecuteNonQuery();

                                // obtaining a known list of directories 

                                cmd.CommandText = "SELECT dir_path, modified FROM [ind_directories];";
                                dbReader = cmd.ExecuteReader();

                                List<DirInfo> fsDirs = new List<DirInfo>();

                                if (dbReader.HasRows)
                                {
                                    while (dbReader.Read())
                                    {
                                        string dirPath = dbReader.GetString(0);
                                        // Converted to UTC so it can be compared with
                                        // GetLastWriteTimeUtc below on the same basis.
                                        DateTime modified = dbReader.GetDateTime(1).ToUniversalTime();                                      

                                        fsDirs.Add(new DirInfo(dirPath, modified));
                                    }
                                }

                                dbReader.Close();

                                // find and purge changed directories compared to file system state 

                                List<DirInfo> changedDirs = new List<DirInfo>();
                                List<DirInfo> unchangedDirs = new List<DirInfo>();
                                List<DirInfo> deletedDirs = new List<DirInfo>();
                                List<string> existingDirs = new List<string>();

                                // Stored directories that no longer exist go to deletedDirs, and
                                // their rows are purged with those of the changed ones.
                                foreach (DirInfo fsDir in fsDirs)
                                {
                                    if (Directory.Exists(fsDir.path))
                                    {
                                        existingDirs.Add(fsDir.path);
                                        // A path that still exists goes into existingDirs, whether
                                        // or not it changed, so the scan below does not treat it
                                        // as new.
                                        DateTime fileTimeStamp = Directory.GetLastWriteTimeUtc(fsDir.path);

                                        // Write times are taken in UTC here and are compared with
                                        // the stored time, read back in UTC. A directory counts as
                                        // changed only when its time is strictly later.
                                        if (DateTime.Compare(fileTimeStamp, fsDir.modified) > 0)
                                        {
                                            changedDirs.Add(new DirInfo(fsDir.path, fileTimeStamp));
                                        }
                                        else
                                        {
                                            unchangedDirs.Add(fsDir);
                                        }
                                    }                                    
                                    else
                                    {
                                        deletedDirs.Add(fsDir);
                                    }
                                }

                                // Builds one named parameter per purged directory. With two
                                // directories, the text becomes "@ChangedDir0,@ChangedDir1", and
                                // both DELETE statements use it inside IN (...).
                                var changedPaths = new StringBuilder();
                                int changedIndex = 0;

                                foreach (DirInfo changedDir in changedDirs.Concat(deletedDirs))
                                {
                                    string paramName = "@ChangedDir" + changedIndex++;
                                    changedPaths.Append(paramName);
                                    changedPaths.Append(",");
                                    cmd.Parameters.AddWithValue(paramName, changedDir.path);
                                }

                                if (changedIndex > 0)
                                {
                                    // Drops the trailing comma left by the loop.
                                    changedPaths.Remove(changedPaths.Length - 1, 1);

                                    cmd.CommandText = String.Format("DELETE FROM [ind_directories] WHERE dir_path in ({0});", changedPaths);
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText = String.Format("DELETE FROM [ind_shortcuts] WHERE dir_path in ({0});", changedPaths);
                                    cmd.ExecuteNonQuery();

                                    // Clears these parameters so they are not bound to the later
                                    // INSERT statements on the same command.
                                    cmd.Parameters.Clear();
                                }                          

                                // finding all directories according to the file system state

                                List<DirInfo> parentDirs = new List<DirInfo>();

                                // Walks every configured root recursively. A root that is missing
                                // or unreadable adds no directories.
                                foreach (string parentDir in settingsObject.Directories)
                                {
                                    // Each root contributes itself and every directory below it,
                                    // with UTC write times.
                                    parentDirs.AddRange(getDirs(parentDir));
                                }

                                List<DirInfo> fileSystemDirs = new List<DirInfo>();                               

                                foreach (DirInfo dir in parentDirs)
                                {
                                    // Keeps only directories absent from the stored index, so
                                    // these are the new ones. Changed directories are excluded
                                    // here and scanned separately below.
                                    if (!existingDirs.Contains(dir.path))
                                    {
                                        fileSystemDirs.Add(dir);
                                    }
                                }

                                // Holds the rows left after the purge, which belong to unchanged
                                // directories. They are keyed by program name, and the first row
                                // read wins when a name repeats.
                                Dictionary<string, LaunchInfo> fsShortcuts = new Dictionary<string, LaunchInfo>();
                                
                                // obtaining a known list of shortcuts

                                cmd.CommandText = "SELECT program_name, description, shortcut_path, dir_path, usage FROM [ind_shortcuts];";
                                dbReader = cmd.ExecuteReader();

                                if (dbReader.HasRows)
                                {
                                    while (dbReader.Read())
                                    {
                                        string shortcutName = dbReader.GetString(0);
                                        string shortcutDesc = dbReader.GetString(1);
                                        string shortcutPath = dbReader.GetString(2);
                                        string parentDirPath = dbReader.GetString(3);
                                        int usage = dbReader.GetInt32(4);

                                        if (!fsShortcuts.ContainsKey(shortcutName))
                                        {
                                            fsShortcuts.Add(shortcutName, 
                                                new LaunchInfo(shortcutName, shortcutDesc, shortcutPath, parentDirPath, usage));
                                        }
                                        
                                    }
                                }

                                dbReader.Close();

                                // The list is rebuilt from scans first, and stored rows are
                                // appended at the end, so a freshly scanned shortcut wins over a
                                // stored one of the same name.
                                shortcuts.Clear();

                                updateShortcutsInfo(shortcuts, fileSystemDirs, settingsObject.Extensions);
                                // New directories are scanned before changed ones. With
                                // containsShortcut, the first file found under a name is the one
                                // kept.
                                updateShortcutsInfo(shortcuts, changedDirs, settingsObject.Extensions);

                                // Only the scanned shortcuts are inserted. Rows for unchanged
                                // directories were never deleted, so they are already in the
                                // table, and new rows start with usage 0.
                                cmd.CommandText = "INSERT INTO [ind_shortcuts] VALUES (@ProgramName, @Description, @ShortcutPath, @DirPath, @Usage);";

                                foreach (LaunchInfo shortcut in shortcuts)
                                {
                                    cmd.Parameters.AddWithValue("@ProgramName", shortcut.Name);
                                    cmd.Parameters.AddWithValue("@Description", shortcut.Description);
                                    cmd.Parameters.AddWithValue("@ShortcutPath", shortcut.Path);
                                    cmd.Parameters.AddWithValue("@DirPath", shortcut.DirectoryPath);
                                    cmd.Parameters.AddWithValue("@Usage", shortcut.Usage);

                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (SQLiteException e)
                                    {
                                        log.Error("A non-critical error occured while updating a shortcuts index", e);
                                        cmd.Parameters.Clear();
                                    }
                                }

                                // Records new and changed directories with their current write
                                // times. Rows for changed ones were deleted above, so these
                                // inserts do not hit the primary key.
                                cmd.CommandText = "INSERT INTO [ind_directories] VALUES (@DirPath, @Modified);";

                                foreach (DirInfo dir in fileSystemDirs)
                                {
                                    cmd.Parameters.AddWithValue("@DirPath", dir.path);
                                    cmd.Parameters.AddWithValue("@Modified", dir.modified);

                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (SQLiteException e)
                                    {
                                        log.Error("A non-critical error occured while updating a directories index", e);
                                        cmd.Parameters.Clear();
                                    }
                                }

                                foreach (DirInfo dir in changedDirs)
                                {
                                    cmd.Parameters.AddWithValue("@DirPath", dir.path);
                                    cmd.Parameters.AddWithValue("@Modified", dir.modified);

                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (SQLiteException e)
                                    {
                                        log.Error("A non-critical error occured while updating a directories index", e);
                                        cmd.Parameters.Clear();
                                    }
                                }
                                
                                // Registers the configured roots so the next run can tell whether
                                // one was removed.
                                cmd.CommandText = "INSERT INTO [ind_parent_directories] VALUES (@DirPath);";

                                foreach (string parentDir in settingsObject.Directories)
                                {
                                    cmd.Parameters.AddWithValue("@DirPath", parentDir);

                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (SQLiteException e)
                                    {
                                        log.Error("A non-critical error occured while updating a directories index", e);
                                        cmd.Parameters.Clear();
                                    }
                                }

                                // Appends stored shortcuts from unchanged directories that no
                                // scanned shortcut already covers by name. They keep their stored
                                // usage counts.
                                foreach (string key in fsShortcuts.Keys)
                                {
                                    if (!containsShortcut(key, shortcuts))
                                    {
                                        shortcuts.Add(fsShortcuts[key]);
                                    }
                                }
                            }

                            transaction.Commit();
                        }
                    }

                    log.DebugFormat("Index has been updated with SQLite in {0} ms",
                        (DateTime.Now - currentTime).TotalMilliseconds);
                }
                catch (Exception e)
                {
                    log.Error("Error occured while reading a database", e);
                }
            }
        }

        /// <summary>
        /// Scans each directory in turn and adds each shortcut whose name is not yet known. For
        /// example, Notepad.lnk found in two directories is kept only from the first one scanned.
        /// </summary>
        private static void updateShortcutsInfo(List<LaunchInfo> knownShortcuts, List<DirInfo> dirs, List<string> extensions)
        {
            foreach (DirInfo dir in dirs)
            {                
                List<LaunchInfo> shortcutsInDir = getShortcutsFromDirectory(dir, extensions);

                foreach (LaunchInfo shortcut in shortcutsInDir)
                {
                    if (!containsShortcut(shortcut.Name, knownShortcuts))
                    {
                        knownShortcuts.Add(shortcut);
                    }
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive name comparison, so "notepad" and "Notepad" count as different
        /// shortcuts.
        /// </summary>
        private static bool containsShortcut(string name, List<LaunchInfo> knownShortcuts)
        {
            foreach (LaunchInfo shortcut in knownShortcuts)
            {
                if (name.Equals(shortcut.Name))
                {
                    return true;
                }
            }

            return false;
        }     

        /// <summary>
        /// Returns the directory and all its descendants, depth first, with UTC last write times.
        /// If its children cannot be listed, the directory and everything below it are left out.
        /// </summary>
        private static List<DirInfo> getDirs(string parent)
        {      
            var result = new List<DirInfo>();
            
            result.Add(new DirInfo(parent, Directory.GetLastWriteTimeUtc(parent)));

            string[] childrenDirs;

            // A directory that is missing or cannot be read is left out, with all below it.
            try
            {
                childrenDirs = Directory.GetDirectories(parent);
            }
            catch (IOException)
            {
                return new List<DirInfo>();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<DirInfo>();
            }

            // Recursion stops at a directory with no children, which contributes only its own
            // entry.
            if (childrenDirs.Length > 0)
            {
                foreach (string childDir in childrenDirs)
                {
                    result.AddRange(getDirs(childDir));
                }
            }

            return result;
        }

        /// <summary>
        /// Lists files directly in the directory, not in subdirectories, whose extension is in the
        /// configured list. Directory.GetFiles is not guarded here, so an unreadable directory
        /// throws to UpdateShortcutsIndex, whose outer catch logs the error and skips the commit.
        /// </summary>
        private static List<LaunchInfo> getShortcutsFromDirectory(DirInfo dirInfo, List<string> extensions)
        {
            var shell = new WshShell();
            var result = new List<LaunchInfo>();

            foreach (string file in Directory.GetFiles(dirInfo.path))
            {
                string ext = Path.GetExtension(file);

                // GetExtension includes the dot, so the list must hold values like ".lnk".
                // List.Contains compares case-sensitively, so ".LNK" would not match.
                if (extensions.Contains(ext))
                {
                    WshShortcut sf = null;

                    try
                    {
                        // Any file can match the extension list. If WSH cannot open the file as a
                        // shortcut, sf stays null and the description falls back to empty.
                        sf = shell.CreateShortcut(file) as WshShortcut;
                    }
                    catch
                    {  
                    }

                    // The name shown and searched is the file name without its extension.
                    string name = Path.GetFileNameWithoutExtension(file);                
                    string description = "";

                    try
                    {
                        description = (sf != null) ? sf.Description : "";
                    }
                    catch
                    {
                    }

                    // Stores the full file path, which becomes shortcut_path, the table's primary
                    // key. Usage starts at 0.
                    var info = new LaunchInfo(name, description, Path.GetFullPath(file), dirInfo.path, 0);

                    result.Add(info);
                }
            }

            return result;
        }
        #endregion
                
        #region Settings datastore members
        /// <summary>
        /// Replaces the extensions, directories and settings tables in one transaction from the
        /// current settingsObject. Only commandAlias is written to the key-value settings table.
        /// The method does nothing when the file is missing, and errors are only logged.
        /// </summary>
        private void StoreSettingsToDatabase()
        {
            string dbFilename = Path.Combine(pluginDataDir, LAUNCHER_DB_FILENAME);

            if (File.Exists(dbFilename))
            {
                try
                {
                    DateTime currentTime = DateTime.Now;

                    using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}",
                        dbFilename)))
                    {
                        dbConnection.Open();

                        using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                        {
                            using (SQLiteCommand cmd = dbConnection.CreateCommand())
                            {
                                // All three deletes run as one command text, so the tables are
                                // emptied before any insert.
                                cmd.CommandText = "DELETE FROM [extensions];" +
                                    "DELETE FROM [directories];" +
                                    "DELETE FROM [settings];";
                                cmd.ExecuteNonQuery();
                            }

                            using (SQLiteCommand cmd = dbConnection.CreateCommand())
                            {
                                cmd.CommandText = "INSERT INTO [settings] VALUES (@RecordName, @RecordValue);";
                                cmd.Parameters.AddWithValue("@RecordName", "commandAlias");
                                cmd.Parameters.AddWithValue("@RecordValue", settingsObject.CommandAlias);

                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "INSERT INTO [directories] VALUES (@DirPath);";

                                foreach (string dirPath in settingsObject.Directories)
                                {
                                    cmd.Parameters.AddWithValue("@DirPath", dirPath);

                                    cmd.ExecuteNonQuery();
                                }

                                cmd.CommandText = "INSERT INTO [extensions] VALUES (@FileExt);";

                                foreach (string ext in settingsObject.Extensions)
                                {
                                    cmd.Parameters.AddWithValue("@FileExt", ext);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            transaction.Commit();
                        }
                    }

                    log.DebugFormat("Settings have been stored with SQLite in {0} ms",
                        (DateTime.Now - currentTime).TotalMilliseconds);
                }
                catch (Exception e)
                {
                    log.Error("Error occured while storing settings to a database", e);
                }
            }
        }

        /// <summary>
        /// Reads extensions, root directories and the key-value settings into a new
        /// LauncherSettings object. Only commandAlias is taken from the key-value rows. On any
        /// error, default settings replace whatever was read.
        /// </summary>
        private void LoadSettingsFromDatabase(string dbFilename)
        {
            try
            {
                DateTime currentTime = DateTime.Now;

                using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}",
                    dbFilename)))
                {
                    dbConnection.Open();

                    using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = dbConnection.CreateCommand())
                        {
                            // Each of these tables has a single column, so column 0 is that value.
                            cmd.CommandText = "SELECT * FROM [extensions];";

                            SQLiteDataReader dbReader = cmd.ExecuteReader();

                            List<string> extensions = new List<string>();

                            if (dbReader.HasRows)
                            {
                                while (dbReader.Read())
                                {
                                    string ext = dbReader.GetString(0);

                                    if (ext != null)
                                    {
                                        extensions.Add(ext);
                                    }
                                }
                            }

                            dbReader.Close();

                            cmd.CommandText = "SELECT * FROM [directories];";

                            dbReader = cmd.ExecuteReader();

                            List<string> directories = new List<string>();

                            if (dbReader.HasRows)
                            {
                                while (dbReader.Read())
                                {
                                    string dirPath = dbReader.GetString(0);

                                    if (dirPath != null)
                                    {
                                        directories.Add(dirPath);
                                    }
                                }
                            }

                            dbReader.Close();

                            cmd.CommandText = "SELECT * FROM [settings];";

                            dbReader = cmd.ExecuteReader();

                            Dictionary<string, string> savedSettings = new Dictionary<string, string>();

                            if (dbReader.HasRows)
                            {
                                while (dbReader.Read())
                                {
                                    Object settingName = dbReader["name"];
                                    Object settingValue = dbReader["value"];
                                    
                                    if (settingName != null)
                                    {                                        
                                        if (settingValue != null)
                                        {
                                            // The name column is unique in the schema, so Add does
                                            // not meet a duplicate name.
                                            savedSettings.Add(settingName.ToString(), settingValue.ToString());
                                        }
                                        else
                                        {
                                            savedSettings.Add(settingName.ToString(), null);
                                        }
                                    }
                                }
                            }

                            dbReader.Close();

                            settingsObject = new LauncherSettings();
                            settingsObject.Directories = directories;
                            settingsObject.Extensions = extensions;

                            // When no alias row exists, the alias keeps the LauncherSettings
                            // default.
                            if (savedSettings.ContainsKey("commandAlias"))
                            {
                                settingsObject.CommandAlias = savedSettings["commandAlias"];
                            }
                        }

                        transaction.Commit();
                    }
                }

                log.DebugFormat("Settings have been read with SQLite in {0} ms",
                    (DateTime.Now - currentTime).TotalMilliseconds);
            }
            catch (Exception e)
            {
                log.Error("Error occured while reading a database", e);
                // Ensures settingsObject is never left null after a failed load.
                settingsObject = new LauncherSettings();
            }
        }

        /// <summary>
        /// Schema for the database. version_info is what DatabaseUtils.IsDatabaseSchemaOk checks
        /// against PLUGIN_VERSION.
        /// </summary>
        private void CreateSettingsDatabase(string dbFilename)
        {
            // Both columns of calls are unique, so each text and each program appears once.
            // ind_shortcuts is keyed by shortcut_path, not program_name, so two files with the
            // same name could both be stored; the in-memory index keeps only one.
            string ddlQuery = @"CREATE TABLE [settings] (
                [name] VARCHAR(40) UNIQUE NOT NULL, 
                [value] VARCHAR(260)  NULL
                );
                CREATE TABLE [calls] (
                [contracted_input] VARCHAR(40)  UNIQUE NOT NULL PRIMARY KEY,
                [program_name] VARCHAR(80)  UNIQUE NOT NULL
                );
                CREATE TABLE [directories] (
                [directory] VARCHAR(260)  UNIQUE NOT NULL PRIMARY KEY
                );
                CREATE TABLE [extensions] (
                [extension] VARCHAR(20)  UNIQUE NOT NULL PRIMARY KEY
                );
                CREATE TABLE [ind_directories] (
                [dir_path] VARCHAR(260)  UNIQUE NOT NULL PRIMARY KEY,
                [modified] TIMESTAMP  NOT NULL
                );
                CREATE TABLE [ind_parent_directories] (
                [dir_path] VARCHAR(260)  UNIQUE NOT NULL PRIMARY KEY
                );
                CREATE TABLE [ind_shortcuts] (
                [program_name] VARCHAR(260)  NOT NULL,
                [description] VARCHAR(260)  NULL,
                [shortcut_path] VARCHAR(260)  UNIQUE NOT NULL PRIMARY KEY,
                [dir_path] VARCHAR(260)  NOT NULL,
                [usage] INTEGER NOT NULL
                );
                CREATE TABLE [version_info] (
                [version_number] INTEGER  UNIQUE NOT NULL,
                [ddl_query] TEXT  NOT NULL
                );";

            // Hands the schema and the version to the shared helper, which creates the file.
            DatabaseUtils.CreateSettingsDatabase(dbFilename, ddlQuery, PLUGIN_VERSION, log);
        }

        /// <summary>
        /// Recreates the database when it is missing or its version differs, and otherwise loads
        /// the stored settings. Either way, settingsObject is set afterwards.
        /// </summary>
        private void CheckAndCreateDatabase()
        {
            string dbFilename = Path.Combine(pluginDataDir, LAUNCHER_DB_FILENAME);

            if (!File.Exists(dbFilename) ||
                !DatabaseUtils.IsDatabaseSchemaOk(dbFilename, PLUGIN_VERSION))
            {
                if (File.Exists(dbFilename))
                {
                    // Deleting the old file drops the index, the history and the user's settings
                    // together.
                    File.Delete(dbFilename);
                }
                
                CreateSettingsDatabase(dbFilename);

                settingsObject = new LauncherSettings();

                // Writes the defaults at once, so the next start loads them instead of recreating
                // the file again.
                StoreSettingsToDatabase();
            }
            else
            {
                LoadSettingsFromDatabase(dbFilename);
            }
        }
        #endregion
    }
}
