/*
 * Creates a SQLite settings database together with a version record, and later checks that record
 * against a plugin version. CreateSettingsDatabase runs the caller's DDL and inserts the version
 * row in a single transaction, so both are committed together or neither is. IsDatabaseSchemaOk
 * reads every stored version number and reports whether any of them matches. When it returns
 * false, the caller can rebuild the database with CreateSettingsDatabase.
 */
using System;
using System.Data.SQLite;
using System.IO;
using log4net;

namespace PluginCore.Utilities
{
    public static class DatabaseUtils
    {
        public static void CreateSettingsDatabase(string dbFilename, string ddlQuery, int pluginVersion, ILog log)
        {
            // This call is outside the try, so a failure to create the file reaches the caller
            // instead of being logged.
            SQLiteConnection.CreateFile(dbFilename);

            try
            {
                DateTime startTime = DateTime.Now;

                using (var dbConnection = new SQLiteConnection(string.Format("Data Source={0}", dbFilename)))
                {
                    dbConnection.Open();

                    using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
                    {
                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {
                            // The DDL must create a version_info table with exactly two columns,
                            // because the INSERT below gives two values by position.
                            command.CommandText = ddlQuery;
                            command.ExecuteNonQuery();
                        }

                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "INSERT INTO [version_info] VALUES (@VersionNumber, @DdlQuery);";
                            command.Parameters.AddWithValue("@VersionNumber", pluginVersion);
                            // The DDL text itself is stored next to the version number.
                            command.Parameters.AddWithValue("@DdlQuery", ddlQuery);
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }

                log.DebugFormat("Settings have been stored with SQLite in {0} ms", (DateTime.Now - startTime).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                log.Error("Error occured while creating a database", ex);
                // On any failure, the partly built file is removed so that no database without a
                // committed version row remains.
                if (File.Exists(dbFilename))
                    File.Delete(dbFilename);            
            }
        }

        public static bool IsDatabaseSchemaOk(string dbFilename, int pluginVersion)
        {
            bool result = false;
            
            try
            {
                DateTime start = DateTime.Now;

                using (var dbConnection = new SQLiteConnection(string.Format("Data Source={0}", dbFilename)))
                {
                    dbConnection.Open();

                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        using (var command = dbConnection.CreateCommand())
                        {
                            command.CommandText = "SELECT version_number FROM [version_info];";

                            var reader = command.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    int versionNumberFromDb = reader.GetInt32(0);

                                    // For example, if the stored rows are 1 and 2 and
                                    // pluginVersion is 2, the loop stops at the second row and
                                    // returns true. An empty table returns false.
                                    if (pluginVersion == versionNumberFromDb)
                                    {
                                        result = true;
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
                // A missing table, a failed connection or a value that is not an integer all give
                // false, the same result as a version mismatch.
                result = false;
            }

            return result;
        }
    }
}
