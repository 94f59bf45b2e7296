/*
 * Offers one launcher entry per configured search engine: it turns the typed text into that
 * engine's query URL and opens the URL on the default action. LoadSettings sets the data folder.
 * It then reads the settings from a SQLite file, or recreates the file with defaults when it is
 * missing or fails the schema check, so it must run before the other calls, which need
 * settingsObject and pluginDataDir. Initialize and UpdateSettingsFromPanel rebuild the entry list
 * from the engines and fetch favicons into an ico cache folder on a background thread. Process
 * refills the same entry objects on each call, and StoreSettings writes the current settings over
 * the database rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PluginCore;
using PluginCore.Utilities;
using System.Data.SQLite;
using log4net;
using System.Runtime.Remoting.Messaging;

namespace WebSearch
{
    /// <summary>
    /// This plugin is designed to let users search the Web for 
    /// information using predefined set of Web Searchers
    /// </summary>
    public class WebSearchPlugin : IPlugin, IFilteringCommand, ICommand, ICustomSettingsStorageProvider, ICustomSettingsPanelProvider
    {
        public const string PLUGIN_NAME = "WebSearch";
        /// <summary>
        /// Passed to the schema check and to database creation; a stored database that
        /// IsDatabaseSchemaOk rejects for this number is deleted and rebuilt with default settings.
        /// </summary>
        private const int PLUGIN_VERSION = 2;

        #region Plugin properties
        string pluginName = PLUGIN_NAME;
        string pluginCommand = "websearch";
        string pluginGuid = "5703ff79-66e7-43f6-a23b-ce7020d5302e";
        string pluginHelp = "http://www.launcher-help.example/";
        string pluginDesc = "Plugin that allows to search the Web";
        string pluginAuth = "Example Software Ltd";
        /// <summary>
        /// Set only in LoadSettings, either read from the database or new defaults; the settings
        /// panel, entry building and both database writes dereference it.
        /// </summary>
        WebSearchSettings settingsObject;
        /// <summary>
        /// Created on the first GetCustomSettingsPanel call and reused after that.
        /// </summary>
        SettingsForm form;
        #endregion

        const string DB_FILENAME = "websearch.db3";

        /// <summary>
        /// Data directory plus PLUGIN_NAME, set in LoadSettings; holds the database file and the
        /// ico cache folder.
        /// </summary>
        string pluginDataDir = null; // plugin data directory
        /// <summary>
        /// Parallel to settingsObject.SearchEngines: entry i wraps engine i, and LoadFavicons
        /// relies on that to attach icons by index.
        /// </summary>
        List<WebSearchObject> objects;

        #region IPlugin properties
        delegate void BackgroundDelegate();
        static readonly ILog log = LogManager.GetLogger(typeof(WebSearchPlugin));

        /// <summary>
        /// Returns user readable plugin name
        /// </summary>
        public string Name
        {
            get { return pluginName; }
        }

        /// <summary>
        /// Returns plugin command
        /// </summary>
        public string Command
        {
            get { return pluginCommand; }
        }

        /// <summary>
        /// Plugin Guid as System.String
        /// </summary>
        public string Guid
        {
            get { return pluginGuid; }
        }

        /// <summary>
        /// Plugin author
        /// </summary>
        public string Author
        {
            get { return pluginAuth; }
        }

        /// <summary>
        /// Plugin short description
        /// </summary>
        public string Description
        {
            get { return pluginDesc; }
        }

        /// <summary>
        /// Returns plugin help file path
        /// </summary>
        public string Help
        {
            get { return pluginHelp; }
        }
		

        /// <summary>
        /// Returns plugin settings object
        /// </summary>
        public ICommandSettings Settings
        {
            get { return settingsObject; }
        }
        #endregion

        #region IPlugin members
        /// <summary>
        /// Store any local settings
        /// </summary>
        public void StoreSettings(string dataDir)
        {
            // The dataDir argument is ignored in favour of the path remembered by LoadSettings.
            StoreSettingsToDatabase();
        }

        /// <summary>
        /// Loads local (program-run specific information)
        /// </summary>
        /// <param name="dataDir"></param>
        public void LoadSettings(string dataDir)
        {
            this.pluginDataDir = Path.Combine(dataDir, PLUGIN_NAME);

            CheckAndCreateDatabase();
        }

        /// <summary>
        /// Create and returns "Settings" panel
        /// </summary>
        /// <returns>Settings panel</returns>
        public Panel GetCustomSettingsPanel()
        {
            // The form is bound to the settingsObject that is current at the first call and is
            // kept for every later call.
            if (form == null)
                 form = new SettingsForm(settingsObject);
            
            return form.GetPanel();
        }

        /// <summary>
        /// Read settings from panel
        /// </summary>
        public void UpdateSettingsFromPanel()
        {
            if (form != null)
                form.UpdateSettingsObject();
            
            // Rebuilds the entries and reloads icons so that edited engines take effect; the edits
            // reach the database only when StoreSettings runs.
            LoadObjectsAsync();
        }
        #endregion

        #region ICommand members
        public void Initialize(string dataDir)
        {
            LoadObjectsAsync();
        }

        private void LoadObjectsAsync()
        {
            // A fresh list replaces the old one, so earlier entries and their icons are dropped,
            // and every icon is taken again from the cache or the web.
            objects = new List<WebSearchObject>(settingsObject.SearchEngines.Count);
            foreach(WebSearchSettings.Engine engine in settingsObject.SearchEngines) {
                WebSearchObject wo = new WebSearchObject();
                wo.Engine = engine;
                objects.Add(wo);
            }

            // Icons are fetched on a thread pool thread through the delegate's BeginInvoke with an
            // empty callback, so this method returns at once; until LoadFavicons reaches an entry,
            // that entry's Icon stays null.
            BackgroundDelegate b = new BackgroundDelegate(() =>
            { 
                LoadFavicons();
            });

            b.BeginInvoke(new AsyncCallback((IAsyncResult res) =>
            {
            }), null);
        }


        private void LoadFavicons()
        {
            string icoPath = Path.Combine(pluginDataDir, "ico");
            if (!Directory.Exists(icoPath)) {
                Directory.CreateDirectory(icoPath);
            }

            // Collects the cache path of each engine with a valid URL, whether or not its icon
            // loaded, so that the cleanup below keeps those files.
            List<string> usedIcons = new List<string>(settingsObject.SearchEngines.Count);

            for (int i = 0; i < settingsObject.SearchEngines.Count; i++)
            {
                WebSearchSettings.Engine engine = settingsObject.SearchEngines[i];

                // Engines whose URL is not an absolute, well-formed URI get no icon, and Process
                // skips them too.
                if (Uri.IsWellFormedUriString(engine.URL, UriKind.Absolute))
                {
                    // The file name comes from the host that Web.Url2Host gives for the URL, so
                    // engines on the same host share one cached file.
                    string icoFile = Path.Combine(icoPath, Web.Url2Host(engine.URL) + ".ico");

                    // A cached file is reused as is; delete it to force a fresh download. A failed
                    // download leaves this engine without an icon and goes on with the next.
                    try
                    {
                        if (!File.Exists(icoFile))
                            Web.DownloadFile(Web.GetFaviconUrl(engine.Domain), icoFile);

                        objects[i].Icon = Icon.ExtractAssociatedIcon(icoFile);
                    }
                    catch (Exception e)
                    {
                        log.Warn("Can't load an icon for websearch", e);
                    }

                    usedIcons.Add(icoFile);
                }
            }

            //Cleaning not used icons
            string[] files = Directory.GetFiles(icoPath, "*.ico");

            // Directory.GetFiles returns paths prefixed with icoPath, the same form that
            // Path.Combine produced for usedIcons, so a plain string match decides. Any other .ico
            // file, such as one for a removed engine, is deleted, and a failed delete is only
            // logged.
            Array.ForEach(files, delegate(string file)
            {
                if (!usedIcons.Contains(file))
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        log.Warn("Can't delete not used icon for websearch", e);
                    }
            });
        }

        public void Dispose()
        {
        }


        /// <summary>
        /// Perform action when the default action is clicked
        /// </summary>
        /// <param name="element">selected element</param>
        /// <param name="special">could be true if default action was invoked by space key, and false if by enter key</param>
        public void PerformDefaultAction(IFilterableObject element,  bool special)
        {
            // Description holds the query URL built by Process; Process.Start hands it to the
            // shell, which opens it with the default handler. The special flag makes no difference
            // here.
            if (!string.IsNullOrEmpty(element.Description))
            {
                //Opening URL
                System.Diagnostics.Process.Start(element.Description);
            }
        }

        /// <summary>
        /// Method invoked when plugin is selected to filter mode, 
        /// and user type something
        /// </summary>
        /// <param name="source">source list</param>
        /// <param name="args">parameter user typed</param>
        /// <returns>a list with filtered results</returns>
        public List<IFilterableObject> Process(List<IFilterableObject> source, string args)
        {
            // The source list is not consulted; the result is built only from objects, one entry
            // per engine with a usable URL.
            List<IFilterableObject> foundObjects = new List<IFilterableObject>();

            foreach (WebSearchObject wo in objects)
            {
                if (Uri.IsWellFormedUriString(wo.Engine.URL, UriKind.Absolute))
                {
                    StringBuilder sb = new StringBuilder(wo.Engine.URL);
                    StringBuilder sbDescription;

                    if (!String.IsNullOrEmpty(args))
                    {
                        // The escaped text is appended straight onto the engine URL, so that URL
                        // must end with its query prefix. For example, a URL ending in ?q= with
                        // args a b ends in ?q=a%20b, and the entry is named Search Google for “a
                        // b”.
                        sb.Append(Uri.EscapeDataString(args));
                        sbDescription = new StringBuilder("Search");
                        if (!String.IsNullOrEmpty(wo.Engine.Name))
                            sbDescription.Append(' ').Append(wo.Engine.Name);

                        sbDescription.Append(" for “").Append(args).Append("”");
                    }
                    else
                    {
                        // With no text typed, the URL stays unchanged, so the entry opens the
                        // engine's bare query URL under a name such as Open Google.
                        sbDescription = new StringBuilder("Open ").Append(wo.Engine.Name);
                    }
                    // The same WebSearchObject instances are changed in place on every call, so
                    // lists returned earlier show the latest name and URL.
                    wo.Name = sbDescription.ToString();
                    wo.Description = sb.ToString();

                    foundObjects.Add(wo);
                }
            }


            return foundObjects;
        }

        #endregion // ICommand members

        #region Database functions
        private void StoreSettingsToDatabase()
        {
            String path = Path.Combine(pluginDataDir, DB_FILENAME);


            // CheckAndCreateDatabase creates the file before the first store; if the file is
            // missing here, nothing is written.
            if (File.Exists(path))
            {
                try
                {
                    DateTime startTime = DateTime.Now;

                    using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}", path)))
                    {
                        dbConnection.Open();

                        // All deletes and inserts share one transaction. If any statement throws,
                        // Commit is not reached, the old rows stay in place, and the error is only
                        // logged.
                        using (var transaction = dbConnection.BeginTransaction())
                        {
                            using (SQLiteCommand cmd = dbConnection.CreateCommand())
                            {
                                // Clearing tables
                                cmd.CommandText = "DELETE FROM [settings];";
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "DELETE FROM [engines];";
                                cmd.ExecuteNonQuery();
                            }

                            using (SQLiteCommand cmd = dbConnection.CreateCommand())
                            {
                                // Filling settings table
                                cmd.CommandText = "INSERT INTO [settings] VALUES (@RecordName, @RecordValue);";

                                // The settings table stores only the command alias, under the name
                                // commandAlias that LoadSettingsFromDatabase looks up.
                                cmd.Parameters.AddWithValue("@RecordName", "commandAlias");
                                cmd.Parameters.AddWithValue("@RecordValue", settingsObject.CommandAlias);
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = @"INSERT INTO [engines] VALUES (@Name, @URL);";

                                foreach (WebSearchSettings.Engine eng in settingsObject.SearchEngines)
                                {
                                    // Engines with both fields empty are not stored. An empty
                                    // field is written as NULL, which LoadSettingsFromDatabase
                                    // reads back as null.
                                    if (!String.IsNullOrEmpty(eng.Name) || !String.IsNullOrEmpty(eng.URL))
                                    {
                                        if (String.IsNullOrEmpty(eng.Name))
                                            cmd.Parameters.AddWithValue("@Name", DBNull.Value);
                                        else
                                            cmd.Parameters.AddWithValue("@Name", eng.Name);

                                        if (String.IsNullOrEmpty(eng.URL))
                                            cmd.Parameters.AddWithValue("@URL", DBNull.Value);
                                        else
                                            cmd.Parameters.AddWithValue("@URL", eng.URL);


                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }

                            transaction.Commit();
                        }
                    }


                    log.DebugFormat("Settings have been stored with SQLite in {0} ms", (DateTime.Now - startTime).TotalMilliseconds);
                }
                catch (Exception ex)
                {
                    log.Error("Error occured while storing settings to a database", ex);
                }
            }
        }

        /// <summary>
        /// Any failure is logged and replaces settingsObject with defaults, discarding values that
        /// were read before the error.
        /// </summary>
        private void LoadSettingsFromDatabase(String dbFilename)
        {
            try
            {
                DateTime startTime = DateTime.Now;

                using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}", dbFilename)))
                {
                    dbConnection.Open();

                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = dbConnection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT * FROM [settings];";

                            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                            // Rows become name/value pairs; the UNIQUE name column keeps the keys
                            // passed to Add distinct.
                            Dictionary<string, string> vals = new Dictionary<string, string>();

                            if (sqlite_datareader.HasRows)
                            {
                                while (sqlite_datareader.Read())
                                {
                                    object nameObj = sqlite_datareader["name"];
                                    object valObj = sqlite_datareader["value"];

                                    if (nameObj != null)
                                        vals.Add(nameObj.ToString(), valObj != null ? valObj.ToString() : null);
                                }
                            }
                            sqlite_datareader.Close();


                            // settingsObject is created here; when the read fails, the catch
                            // below puts the defaults in its place.
                            settingsObject = new WebSearchSettings();

                            // A missing commandAlias row keeps the default alias set by the
                            // constructor.
                            if (vals.ContainsKey("commandAlias"))
                                settingsObject.CommandAlias = vals["commandAlias"];


                            cmd.CommandText = "SELECT * FROM [engines];";

                            sqlite_datareader = cmd.ExecuteReader();
                            // An empty engines table keeps the default engine list; otherwise the
                            // stored rows replace it completely, in table order.
                            if (sqlite_datareader.HasRows)
                            {
                                settingsObject.SearchEngines.Clear();

                                while (sqlite_datareader.Read())
                                {
                                    // Columns are read by position, which relies on name then url
                                    // as created in CreateSettingsDatabase; NULL becomes null.
                                    string name = sqlite_datareader.IsDBNull(0) ? null : sqlite_datareader.GetString(0),
                                           url = sqlite_datareader.IsDBNull(1) ? null : sqlite_datareader.GetString(1);
                                    
                                    settingsObject.SearchEngines.Add(new WebSearchSettings.Engine(name, url));
                                }
                            }
                            sqlite_datareader.Close();
                        }
                        transaction.Commit();
                    }
                }

                log.DebugFormat("Settings have been read with SQLite in {0} ms", (DateTime.Now - startTime).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                log.Error("Error occured while reading a database", ex);
                settingsObject = new WebSearchSettings();
            }
        }

        private void CreateSettingsDatabase(string dbFilename)
        {
            // The settings and engines columns must match what StoreSettingsToDatabase inserts by
            // position and what LoadSettingsFromDatabase reads, so a change here means changing
            // both.
            string ddlSql = @"CREATE TABLE [settings] (
                [name] VARCHAR(40) UNIQUE NOT NULL, 
                [value] VARCHAR(260)  NULL
                );
                CREATE TABLE [engines] (
                [name] VARCHAR(40) NULL, 
                [url] VARCHAR(512) NULL
                );
                CREATE TABLE [version_info] (
                [version_number] INTEGER  UNIQUE NOT NULL,
                [ddl_query] TEXT  NOT NULL
                );";

            // PLUGIN_VERSION goes in with the DDL; it is the same number IsDatabaseSchemaOk later
            // checks against.
            DatabaseUtils.CreateSettingsDatabase(dbFilename, ddlSql, PLUGIN_VERSION, log);
        }

        private void CheckAndCreateDatabase()
        {
            //if db file exists
            string fullPath = Path.Combine(pluginDataDir, DB_FILENAME);

            // A missing file, or one that fails the schema check, is deleted and rebuilt, and any
            // settings it held are lost. The new file is filled with the default engines and
            // alias.
            if (!File.Exists(fullPath) || !DatabaseUtils.IsDatabaseSchemaOk(fullPath, PLUGIN_VERSION))
            {
                //Database file doesn't exist or has wrong schema
                if (File.Exists(fullPath))
                    File.Delete(fullPath);

                //create file database with table structure
                CreateSettingsDatabase(fullPath);

                settingsObject = new WebSearchSettings();

                //fill database
                StoreSettingsToDatabase();
            }
            else
            {
                LoadSettingsFromDatabase(fullPath);
            }
        }
        #endregion // Database functions


    }


    /// <summary>
    /// One launcher entry for one search engine. Engine links back to the settings entry and Icon
    /// is set by the background icon load. Process rewrites Name and Description, and Description
    /// carries the URL to open.
    /// </summary>
    class WebSearchObject : IFilterableObject, ICustomIconProvider
    {
        string name;
        string type;
        string description;
        Icon icon;
        WebSearchSettings.Engine engine;

        public WebSearchObject()
        {

        }

        public WebSearchObject(string name, string description)
            : this()
        {
            this.name = name;
            this.description = description;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }


        /// <summary>
        /// Fixed to the plugin's name for every entry.
        /// </summary>
        public string PluginName
        {
            get { return WebSearchPlugin.PLUGIN_NAME; }
        }

        public Icon Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
            }
        }

        public WebSearchSettings.Engine Engine
        {
            get
            {
                return this.engine;
            }
            set
            {
                this.engine = value;
            }
        }
    }
}
