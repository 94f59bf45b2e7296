/*
 * Keeps the program's preferences in memory with defaults and persists them in an SQLite file in
 * the data directory. LoadSettings either rebuilds that file from the current values, when it is
 * missing or has another schema version, or reads it back. SaveSettings clears and rewrites every
 * row inside one transaction. The settings table holds name/value text pairs, disabled_plugins
 * holds one plugin name per row, and version_info holds the schema number. Values are turned into
 * text on write and parsed on read, a key missing from the file leaves its default, and database
 * errors are logged through log4net and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Globalization;

using UI.Utilities;
using log4net;

namespace UI
{
	public class ProgramSettings
	{
        #region private fields

        /// <summary>
        /// These initial values are what a newly created file receives, and what stays in effect
        /// for any key the loaded file lacks.
        /// </summary>
        private List<string> disabledPlugins	=	new List<string>();
        private string pluginsDirectory			=	"Plugins";
        private Color highlightColor			=	Color.Black;
        private bool cmdFontStyleItalic			=	false;
        private bool cmdFontStyleBold			=	true;
        /// <summary>
        /// The default hotkey is stored as the strings "Win" and "Escape", because the constructor
        /// calls ToString on both arguments.
        /// </summary>
        private KeySettings keySettings			=	new KeySettings(KeySettings.WIN_MODIFIER, Keys.Escape);
        private string skinName					=	GlobalConstants.DEFAULT_SKIN_NAME;
        private Point obbevelPosition				=	Point.Empty;
        private string defaultCommand			=	GlobalConstants.DEFAULT_COMMAND;
        private int welcomeCount				=	GlobalConstants.WELCOME_COUNT;
        /// <summary>
        /// MinValue is also what loading assigns when the stored date text does not match
        /// DATE_FORMAT.
        /// </summary>
        private DateTime lastUpdateCheck		=	DateTime.MinValue;
        /// <summary>
        /// 0.0.0 is also what loading assigns when the stored version text cannot be parsed.
        /// </summary>
        private Version latestVersion			=	new Version(0, 0, 0);

        #endregion

        #region public methods

        public DateTime LastUpdateCheck
        {
            get { return lastUpdateCheck; }
            set { lastUpdateCheck = value; }
        }

        public Version LatestVersion
        {
            get { return latestVersion; }
            set { latestVersion = value; }
        }

        /// <summary>
        /// The setter replaces the list reference, and loading assigns a newly built list, so a
        /// list obtained from the getter earlier no longer reflects loaded values.
        /// </summary>
        public List<string> DisabledPlugins
        {
            get { return disabledPlugins; }
            set { disabledPlugins = value; }
        }

        public string PluginsDirectory
        {
            get { return pluginsDirectory; }
            set { pluginsDirectory = value; }
        }

		public KeySettings KeySettings
		{
			get { return this.keySettings; }
			set { this.keySettings = value; }
		}

        public Color HighlightColor
        {
            get { return this.highlightColor; }
            set { this.highlightColor = value; }
        }

        /// <summary>
        /// This text form is what goes into the database. ToHtml gives a name for a known color,
        /// for example "Black", and #RRGGBB otherwise; FromHtml accepts both forms and throws on
        /// unreadable text.
        /// </summary>
        public string HighlightColorHtml
        {
            get { return ColorTranslator.ToHtml(this.HighlightColor); }
            set { this.HighlightColor = ColorTranslator.FromHtml(value); }
        }

        public string SkinName
        {
            get { return skinName; }
            set { skinName = value; }
        }

        public bool CommandFontStyleItalic
        {
            get { return this.cmdFontStyleItalic; }
            set { this.cmdFontStyleItalic = value; }
        }

        public bool CommandFontStyleBold
        {
            get { return this.cmdFontStyleBold; }
            set { this.cmdFontStyleBold = value; }
        }

        public Point ObbevelPosition
        {
            get { return this.obbevelPosition; }
            set { this.obbevelPosition = value; }
        }

        public string DefaultCommand
        {
            get { return defaultCommand; }
            set { defaultCommand = value; }
        }

        public int WelcomeCount
        {
            get { return welcomeCount; }
            set { welcomeCount = value; }
        }

        /// <summary>
        /// Entry point for loading. A missing file or a schema other than PROGRAM_SETTINGS_VERSION
        /// is deleted and rebuilt from the current in-memory values, so any stored preferences in
        /// an old-schema file are lost.
        /// </summary>
        public void CheckAndCreateDatabase()
        {
            // StoreSettingsToDatabase builds the same path on its own, so the two must stay in
            // step.
            string appConfigFilename = Path.Combine(UI.Utilities.PathHelper.DataDir, GlobalConstants.SETTING_FILENAME);

            // The short-circuit means the schema is only checked when the file exists.
            if ((false == File.Exists(appConfigFilename)) || (false == IsDatabaseSchemaOk(appConfigFilename)))
            {
                if (File.Exists(appConfigFilename))
                {
                    File.Delete(appConfigFilename);
                }

                // Tables and the version row must exist before the store step. If creation fails,
                // the file is deleted, the store finds no file and writes nothing, and the
                // in-memory defaults remain.
                CreateSettingsDatabase(appConfigFilename);
                StoreSettingsToDatabase();
            }
            else
            {
                LoadSettingsFromDatabase(appConfigFilename);
            }
        }

        /// <summary>
        /// Returns true only when version_info holds PROGRAM_SETTINGS_VERSION. Any error, including
        /// a missing table or a non-database file, counts as not OK.
        /// </summary>
        private bool IsDatabaseSchemaOk(string dbFilename)
        {
            bool isDatabaseSchemaOk = false;

            try
            {
                DateTime dtStart = DateTime.Now;

                using (SQLiteConnection conn = new SQLiteConnection(String.Format("Data Source={0}", dbFilename)))
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "SELECT version_number FROM [version_info];";

                            SQLiteDataReader reader = cmd.ExecuteReader();

                            // Every row is scanned, and one row matching the version is enough. A
                            // non-integer value makes GetInt32 throw, which the catch turns into
                            // false.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    int versionNumber = reader.GetInt32(0);

                                    if (versionNumber == PROGRAM_SETTINGS_VERSION)
                                    {
                                        isDatabaseSchemaOk = true;
                                        break;
                                    }
                                }
                            }

                            reader.Close();
                        }

                        transaction.Commit();
                    }
                }
            }
            catch (Exception)
            {
                isDatabaseSchemaOk = false;
            }

            return isDatabaseSchemaOk;
        }

        /// <summary>
        /// Creates an empty database file, then creates the three tables and writes the version row
        /// in one transaction. Settings rows are written afterwards by StoreSettingsToDatabase.
        /// </summary>
        private void CreateSettingsDatabase(string dbFilename)
        {
            SQLiteConnection.CreateFile(dbFilename);

            try
            {
                DateTime dtStart = DateTime.Now;

                using (SQLiteConnection conn = new SQLiteConnection(String.Format("Data Source={0}", dbFilename)))
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        // Create database structure
                        string createDatabaseStructureQuery = @"CREATE TABLE [settings] (
                            [name] VARCHAR(40) UNIQUE NOT NULL, 
                            [value] VARCHAR(260) NOT NULL
                            );
                            CREATE TABLE [disabled_plugins] (
                            [plugin_name] VARCHAR(260)  UNIQUE NOT NULL PRIMARY KEY
                            );
                            CREATE TABLE [version_info] (
                            [version_number] INTEGER  UNIQUE NOT NULL,
                            [ddl_query] TEXT  NOT NULL
                            );";

                        using (SQLiteCommand cmdCreateDatabase = conn.CreateCommand())
                        {
                            cmdCreateDatabase.CommandText = createDatabaseStructureQuery;
                            cmdCreateDatabase.ExecuteNonQuery();
                        }

                        // Store version information
                        using (SQLiteCommand cmdStoreVersionInfo = new SQLiteCommand(conn))
                        {
                            // The DDL text is stored next to its version number, so the file
                            // records the structure it was built with.
                            cmdStoreVersionInfo.CommandText = "INSERT INTO [version_info] VALUES (@VersionNumber, @DdlQuery);";
                            cmdStoreVersionInfo.Parameters.AddWithValue("@VersionNumber", PROGRAM_SETTINGS_VERSION);
                            cmdStoreVersionInfo.Parameters.AddWithValue("@DdlQuery", createDatabaseStructureQuery);
                            cmdStoreVersionInfo.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }

                log.DebugFormat("Program settings have been stored with SQLite in {0} ms", (DateTime.Now - dtStart).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                log.Error("Error occured while creating a database", ex);

                // Deleting a partial file means the next CheckAndCreateDatabase sees no file and
                // tries again, instead of reading a half-built database.
                if (File.Exists(dbFilename))
                {
                    File.Delete(dbFilename);
                }
            }
        }

        /// <summary>
        /// Writes one settings row per property, plus one disabled_plugins row per list entry. It
        /// uses the caller's connection, and both tables must already be empty. Each value is
        /// written as text that LoadSettingsFromDatabase knows how to parse back.
        /// </summary>
        private void InsertSettings(SQLiteConnection conn)
        {
            using (SQLiteCommand cmdStoreSettings = new SQLiteCommand(conn))
            {
                cmdStoreSettings.CommandText = "INSERT INTO [settings] VALUES (@ParamName, @ParamValue);";


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "PluginsDirectory");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.PluginsDirectory);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "HighlightColorHtml");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.HighlightColorHtml);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "SkinName");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.SkinName);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "CommandFontStyleItalic");
                // Booleans are written as "true" or "false", which Boolean.Parse reads back on
                // load.
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.CommandFontStyleItalic ? "true" : "false");
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "CommandFontStyleBold");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.CommandFontStyleBold ? "true" : "false");
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "KeySettings.Modifier");
                // A null Modifier or Key would break the NOT NULL column and make the whole store
                // fail.
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.KeySettings.Modifier);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "KeySettings.Key");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.KeySettings.Key);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "ObbevelPosition.X");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.ObbevelPosition.X);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "ObbevelPosition.Y");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.ObbevelPosition.Y);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "DefaultCommand");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.DefaultCommand);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "WelcomeCount");
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.WelcomeCount);
                cmdStoreSettings.ExecuteNonQuery();


                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "LastUpdateCheck");
                // The invariant culture keeps the digits and separators the same on every machine,
                // so TryParseExact with the same format reads them back.
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.LastUpdateCheck.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
                cmdStoreSettings.ExecuteNonQuery();

                
                cmdStoreSettings.Parameters.AddWithValue("@ParamName", "LatestVersion");
                // ToString(3) writes major.minor.build, for example 1.2.3 for version 1.2.3.4. It
                // throws if the version has fewer than three parts, which aborts the whole store.
                cmdStoreSettings.Parameters.AddWithValue("@ParamValue", this.LatestVersion.ToString(3));
                cmdStoreSettings.ExecuteNonQuery();

                // insert the disabled plugins
                cmdStoreSettings.CommandText = "INSERT INTO [disabled_plugins] VALUES (@PluginName);";

                foreach (string currentDisabledPlugin in this.DisabledPlugins)
                {
                    cmdStoreSettings.Parameters.AddWithValue("@PluginName", currentDisabledPlugin);
                    cmdStoreSettings.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes nothing unless the file already exists, so it relies on CheckAndCreateDatabase
        /// having created it. The delete and all inserts share one transaction. If any insert
        /// throws, Commit is never reached and the earlier rows stay as they were; the error is
        /// only logged.
        /// </summary>
        private void StoreSettingsToDatabase()
        {
            string file = Path.Combine(UI.Utilities.PathHelper.DataDir, GlobalConstants.SETTING_FILENAME);
            if (File.Exists(file))
	    	{
                try
                {
                    DateTime dtStart = DateTime.Now;

                    using (SQLiteConnection conn = new SQLiteConnection(String.Format("Data Source={0}", file)))
                    {
                        conn.Open();
                        using (SQLiteTransaction transaction = conn.BeginTransaction())
                        {
                            // Clear existing settings
                            using (SQLiteCommand cmdClearExistingSettings = conn.CreateCommand())
                            {
                                cmdClearExistingSettings.CommandText = "DELETE FROM [disabled_plugins]; DELETE FROM [settings];";
                                cmdClearExistingSettings.ExecuteNonQuery();
                            }

                            // insert the settings
                            InsertSettings(conn);
                            // commit
                            transaction.Commit();
                        }
                    }
                    log.DebugFormat("Program settings have been stored with SQLite in {0} ms", (DateTime.Now - dtStart).TotalMilliseconds);
                }
                catch (Exception ex)
                {
                    log.Error("Error occured while storing settings to a database", ex);
                }
            }
        }

        /// <summary>
        /// Reads both tables into local collections first, then applies each setting whose key is
        /// present, in a fixed order. A parse that throws, as Boolean.Parse, Int32.Parse or
        /// FromHtml can, jumps to the catch. Settings applied before it keep their new values, and
        /// all later ones keep their previous values.
        /// </summary>
        private void LoadSettingsFromDatabase(string dbFilename)
        {
            try
            {
                DateTime dtStart = DateTime.Now;

                using (SQLiteConnection conn = new SQLiteConnection(String.Format("Data Source={0}", dbFilename)))
                {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        // Load disabled plugins
                        using (SQLiteCommand cmdLoadSettings = conn.CreateCommand())
                        {
                            cmdLoadSettings.CommandText = "SELECT * FROM [disabled_plugins];";

                            SQLiteDataReader reader = cmdLoadSettings.ExecuteReader();
                            List<string> lstDisabledPlugins = new List<string>();
                            string pluginName;
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The plugin table has a single column, so column 0 is the
                                    // plugin name.
                                    pluginName = reader.GetString(0);
                                    lstDisabledPlugins.Add(pluginName);
                                }
                            }
                            reader.Close();

                            // Load settings
                            cmdLoadSettings.CommandText = "SELECT * FROM [settings];";
                            reader = cmdLoadSettings.ExecuteReader();
                            Dictionary<string,string> lstSettings = new Dictionary<string,string>();

                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Names are UNIQUE in the table, so Dictionary.Add cannot meet
                                    // a duplicate key from this file.
                                    var key = reader["name"];
                                    var value = reader["value"];

                                    if (key != null)
                                    {
                                        if (value != null)
                                        {
                                            lstSettings.Add(key.ToString(), value.ToString());
                                        }
                                        else
                                        {
                                            lstSettings.Add(key.ToString(), null);
                                        }
                                    }
                                }
                            }
                            reader.Close();

                            // Set the values in this instance

                            this.DisabledPlugins = lstDisabledPlugins;

                            if (lstSettings.ContainsKey("PluginsDirectory"))
                            {
                                this.PluginsDirectory = lstSettings["PluginsDirectory"];
                            }

                            if (lstSettings.ContainsKey("HighlightColorHtml"))
                            {
                                this.HighlightColorHtml = lstSettings["HighlightColorHtml"];
                            }

                            if (lstSettings.ContainsKey("SkinName"))
                            {
                                this.SkinName = lstSettings["SkinName"];
                            }

                            if (lstSettings.ContainsKey("CommandFontStyleItalic"))
                            {
                                this.CommandFontStyleItalic = Boolean.Parse(lstSettings["CommandFontStyleItalic"]);
                            }

                            if (lstSettings.ContainsKey("CommandFontStyleBold"))
                            {
                                this.CommandFontStyleBold = Boolean.Parse(lstSettings["CommandFontStyleBold"]);
                            }

                            // The hotkey is only replaced when both parts are stored; otherwise
                            // the current one stays.
                            if (lstSettings.ContainsKey("KeySettings.Modifier") && lstSettings.ContainsKey("KeySettings.Key"))
                            {
                                this.KeySettings = new KeySettings(lstSettings["KeySettings.Modifier"], lstSettings["KeySettings.Key"]);
                            }

                            if (lstSettings.ContainsKey("ObbevelPosition.X") && lstSettings.ContainsKey("ObbevelPosition.Y"))
                            {
                                // Both coordinates must be present. Unreadable text makes
                                // Int32.Parse throw and ends the load at this point.
                                this.ObbevelPosition = new Point(Int32.Parse(lstSettings["ObbevelPosition.X"]), Int32.Parse(lstSettings["ObbevelPosition.Y"]));
                            }

                            if (lstSettings.ContainsKey("DefaultCommand"))
                            {
                                this.DefaultCommand = lstSettings["DefaultCommand"];
                            }

                            if (lstSettings.ContainsKey("WelcomeCount"))
                            {
                                // TryParse writes straight into the field. Unreadable text yields
                                // 0, not GlobalConstants.WELCOME_COUNT.
                                if (false == Int32.TryParse(lstSettings["WelcomeCount"], out welcomeCount))
                                {
                                    welcomeCount = 0;
                                }
                            }

                            if (lstSettings.ContainsKey("LatestVersion"))
                            {
                                Version newVersion = new Version(0, 0, 0);

                                try
                                {
                                    // The Version constructor throws on text such as "abc". The
                                    // empty catch then leaves newVersion at 0.0.0.
                                    newVersion = new Version(lstSettings["LatestVersion"]);
                                }
                                catch (Exception)
                                {
                                }

                                LatestVersion = newVersion;
                            }

                            if (lstSettings.ContainsKey("LastUpdateCheck"))
                            {
                                string foundLastUpdateCheck = lstSettings["LastUpdateCheck"];
                                DateTime dtLastUpdate;
                                // The text must match DATE_FORMAT exactly. A value with a time
                                // part, or with a different order of fields, fails and becomes
                                // MinValue.
                                bool fTryParse = DateTime.TryParseExact(foundLastUpdateCheck, DATE_FORMAT,
                                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dtLastUpdate);

                                if (false == fTryParse)
                                {
                                    dtLastUpdate = DateTime.MinValue;
                                }

                                LastUpdateCheck = dtLastUpdate;
                            }
                        }
                        // Only reads happen in this transaction, so the commit changes no data.
                        transaction.Commit();
                    }
                }
                log.DebugFormat("Program settings have been read with SQLite in {0} ms", (DateTime.Now - dtStart).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                log.Error("Error occured while reading a database", ex);
            }
        }

        /// <summary>
        /// Saves nothing if the file has not been created yet, so LoadSettings normally runs first.
        /// </summary>
        public void SaveSettings()
        {
            StoreSettingsToDatabase();
        }

        /// <summary>
        /// Besides reading, this may delete and rewrite the file when it is missing or has a
        /// different schema version.
        /// </summary>
        public void LoadSettings()
        {
            CheckAndCreateDatabase();
        }

        #endregion
        
        /// <summary>
        /// Schema version written to version_info, and the one IsDatabaseSchemaOk accepts.
        /// </summary>
        const int PROGRAM_SETTINGS_VERSION = 2;
        /// <summary>
        /// Used both to write and to parse LastUpdateCheck. Changing it would make dates already
        /// stored fail to parse, so they would load as MinValue.
        /// </summary>
        public const string DATE_FORMAT = "yyyy-MM-dd";

        static readonly ILog log = LogManager.GetLogger("ProgramSettings");
	}
}
