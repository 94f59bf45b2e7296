/*
 * Finds files and folders on the local drives by name through an in-memory index built on
 * background threads. Initialize queues a job that loads the drives' index files, or scans when
 * any is missing or unreadable, and a timer queues a rescan every UpdateInterval minutes.
 * StartWork runs these jobs one after another, and each finished index is published whole through
 * the volatile field that Process reads. Settings live in a SQLite database that LoadSettings
 * creates or reads and StoreSettings rewrites.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using LocalSearch.Computer;
using log4net;
using PluginCore;
using PluginCore.Utilities;

[assembly: InternalsVisibleTo("Obbevel.Tests")]

namespace LocalSearch
{
	/// <summary>
	/// Searches the names of the files and folders of every fixed drive. The index is built in the
	/// background, from the drives' index files when they can be read, otherwise by scanning, and
	/// scanned again every UpdateInterval minutes.
	/// </summary>
	public class LocalSearch : IPlugin, IFilteringCommand, ICustomSettingsStorageProvider, ICustomSettingsPanelProvider
	{
		public delegate void Operation();

		public const string PLUGIN_NAME = "LocalSearch";
		private const int PLUGIN_VERSION = 1;
		private const string DB_FILENAME = "localsearch.db3";
		private const int WAIT_MILLISECONDS = 200;

		private static readonly ILog log = LogManager.GetLogger(typeof(LocalSearch));

		private string pluginDataDir;
		private LocalSearchSettings settingsObject = new LocalSearchSettings();
		private SettingsForm form;
		/// <summary>
		/// Null until the first build ends, then swapped whole for a finished index and never built
		/// in place, which is why readers copy it to a local first.
		/// </summary>
		private volatile InMemoryIndex index;
		private System.Threading.Timer timer;
		/// <summary>
		/// The most recently started job's thread, or null once that thread has ended; StartWork
		/// reads and writes it under workerLock.
		/// </summary>
		private Thread worker;
		private readonly object workerLock = new object();

		public string Name { get { return PLUGIN_NAME; } }
		public string Command { get { return "search"; } }
		public string Guid { get { return "3f0c1f8e-8f43-4a51-9d0e-6a2b7c5d9e41"; } }
		public string Help { get { return "Type search and words of a file or folder name, or a \"phrase\"."; } }
		public string Author { get { return PluginConstants.COMPANY_NAME; } }
		public string Description { get { return "Plugin that finds files and folders on the local drives by name"; } }
		public ICommandSettings Settings { get { return settingsObject; } }

		public void Initialize(string dataDir)
		{
			pluginDataDir = Path.Combine(dataDir, PLUGIN_NAME);
			// Dispose cancels the shared canceller, so it is reset before new work starts.
			ThreadCanceller.Instance.Reset();
			List<string> excluded = new List<string>(settingsObject.ExcludeDirectories);
			StartWork(delegate {
				InMemoryIndex loaded = LoadIndexFiles() ?? Scan(excluded);
				// Create runs before the field is set, so Process never searches a half-built
				// index.
				loaded.Create();
				index = loaded;
			});
			TimeSpan interval = TimeSpan.FromMinutes(settingsObject.UpdateInterval);
			// The first tick comes one full interval after Initialize: with UpdateInterval 30,
			// rescans are queued at 30, 60, 90 minutes. Each tick copies the exclusions current at
			// that moment.
			timer = new System.Threading.Timer(delegate { UpdateIndex(new List<string>(settingsObject.ExcludeDirectories), null); }, null, interval, interval);
		}

		public void Dispose()
		{
			// Stopping the timer first keeps new jobs from being queued. Joining only the newest
			// thread is enough, because each job thread joins its predecessor before it works.
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			ThreadCanceller.Instance.Cancel();
			Thread running = worker;
			if (running != null) running.Join();
		}

		/// <summary>
		/// Scans again with the given exclusions, replaces the index and its files, then calls back.
		/// </summary>
		public void UpdateIndex(List<string> excluded, Operation callback)
		{
			// The callback runs on the worker thread and only when the scan succeeds; a cancelled
			// or failed scan is logged by StartWork and skips it.
			StartWork(delegate {
				InMemoryIndex scanned = Scan(excluded);
				scanned.Create();
				index = scanned;
				if (callback != null) callback();
			});
		}

		public List<IFilterableObject> Process(List<IFilterableObject> source, string args)
		{
			// One read of the volatile field, so the check and the search use the same index even
			// if a job swaps it meanwhile.
			InMemoryIndex current = index;
			if (current == null)
			{
				// The bar repeats the query while it gets a WaitObject; the pause keeps it from spinning.
				Thread.Sleep(WAIT_MILLISECONDS);
				return new List<IFilterableObject> { new WaitObject() };
			}
			return current.Find(args);
		}

		public void PerformDefaultAction(IFilterableObject element, bool special)
		{
			IFilterableFileObject file = element as IFilterableFileObject;
			if (file != null)
			{
				new ProcessHelper().StartAsync(file.Path);
			}
		}

		public Panel GetCustomSettingsPanel()
		{
			if (form == null)
			{
				form = new SettingsForm(settingsObject, this);
			}
			return form.GetPanel();
		}

		public void UpdateSettingsFromPanel()
		{
			// Nothing is copied when the panel was never created. Changing the timer restarts its
			// count, so the next rescan comes a full new interval later.
			if (form != null)
			{
				form.UpdateSettingsObject();
				TimeSpan interval = TimeSpan.FromMinutes(settingsObject.UpdateInterval);
				if (timer != null) timer.Change(interval, interval);
			}
		}

		#region Background work
		/// <summary>
		/// Runs the work on a background thread, after the work started before it has ended.
		/// </summary>
		private void StartWork(ThreadStart work)
		{
			lock (workerLock)
			{
				Thread previous = worker;
				Thread next = null;
				next = new Thread(delegate() {
					try
					{
						// Jobs run strictly in order: a timer rescan queued while Initialize is
						// still loading waits for that load to end.
						if (previous != null) previous.Join();
						work();
					}
					catch (OperationCanceledException)
					{
						log.Info("Indexing has been cancelled");
					}
					catch (Exception e)
					{
						log.Error("Error occured while indexing files", e);
					}
					finally
					{
						lock (workerLock)
						{
							// Clears worker only when no newer job has replaced it, so Dispose can
							// still find and join the newest.
							if (worker == next) worker = null;
						}
					}
				});
				next.IsBackground = true;
				worker = next;
				next.Start();
			}
		}

		private InMemoryIndex Scan(List<string> excluded)
		{
			CollectionsBasedIndex scanned = new CollectionsBasedIndex();
			PerfomanceTest.InvokeWithTimeMeasure(log, "Drives have been scanned in {0} s", delegate {
				// MyComputer.LoadFromSystem gets AppendDrive and a callback that writes each
				// drive's records to its index file, which a later Initialize loads instead of
				// scanning.
				new MyComputer().LoadFromSystem(excluded, scanned.AppendDrive, delegate(Drive drive) {
					drive.SaveToFile(IndexFile(drive.Name));
				});
			});
			return scanned;
		}

		/// <summary>
		/// The index from the drives' index files, or null when one is missing or can't be read.
		/// </summary>
		private InMemoryIndex LoadIndexFiles()
		{
			// All or nothing: one missing or unreadable file makes the caller rescan every drive.
			CollectionsBasedIndex loaded = new CollectionsBasedIndex();
			foreach (Drive drive in new MyComputer().Drives)
			{
				string file = IndexFile(drive.Name);
				if (!File.Exists(file)) return null;
				try
				{
					loaded.AppendDrive(Drive.LoadFromFile(file));
				}
				catch (IndexFileException e)
				{
					log.Warn("The index file cannot be read, the drives are scanned", e);
					return null;
				}
			}
			return loaded;
		}

		private string IndexFile(char driveName)
		{
			// The drive letter's character code names the file: drive C gives drive-67.index.
			return Path.Combine(pluginDataDir, String.Format("drive-{0}.index", (int)driveName));
		}
		#endregion

		#region Settings datastore
		public void LoadSettings(string dataDir)
		{
			// StoreSettings builds its path from this field, not from its argument, so the field
			// must be set before StoreSettings runs below.
			pluginDataDir = Path.Combine(dataDir, PLUGIN_NAME);
			string dbFilename = Path.Combine(pluginDataDir, DB_FILENAME);

			if (!File.Exists(dbFilename) || !DatabaseUtils.IsDatabaseSchemaOk(dbFilename, PLUGIN_VERSION))
			{
				if (File.Exists(dbFilename))
					File.Delete(dbFilename);

				DatabaseUtils.CreateSettingsDatabase(dbFilename, @"CREATE TABLE [settings] (
					[name] VARCHAR(40) UNIQUE NOT NULL,
					[value] VARCHAR(260) NULL
					);
					CREATE TABLE [exclude_directories] (
					[directory] VARCHAR(260) NOT NULL
					);
					CREATE TABLE [version_info] (
					[version_number] INTEGER UNIQUE NOT NULL,
					[ddl_query] TEXT NOT NULL
					);", PLUGIN_VERSION, log);
				// Starts from defaults and writes them, so the new database holds a full set of
				// rows.
				settingsObject = new LocalSearchSettings();
				StoreSettings(dataDir);
			}
			else
			{
				LoadSettingsFromDatabase(dbFilename);
			}
		}

		public void StoreSettings(string dataDir)
		{
			string dbFilename = Path.Combine(pluginDataDir, DB_FILENAME);
			if (!File.Exists(dbFilename)) return;

			try
			{
				using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}", dbFilename)))
				{
					dbConnection.Open();
					// Old rows are deleted and the current ones inserted in one transaction; if
					// any step throws, Commit is not reached, disposing the transaction rolls it
					// back, and the error is only logged.
					using (SQLiteTransaction transaction = dbConnection.BeginTransaction())
					{
						using (SQLiteCommand cmd = dbConnection.CreateCommand())
						{
							cmd.CommandText = "DELETE FROM [settings]; DELETE FROM [exclude_directories];";
							cmd.ExecuteNonQuery();
						}
						InsertSetting(dbConnection, "commandAlias", settingsObject.CommandAlias);
						InsertSetting(dbConnection, "updateInterval", settingsObject.UpdateInterval.ToString());
						foreach (string dir in settingsObject.ExcludeDirectories)
						{
							using (SQLiteCommand cmd = dbConnection.CreateCommand())
							{
								cmd.CommandText = "INSERT INTO [exclude_directories] VALUES (@Directory);";
								cmd.Parameters.AddWithValue("@Directory", dir);
								cmd.ExecuteNonQuery();
							}
						}
						transaction.Commit();
					}
				}
			}
			catch (Exception e)
			{
				log.Error("Error occured while storing settings to a database", e);
			}
		}

		private static void InsertSetting(SQLiteConnection dbConnection, string name, string value)
		{
			using (SQLiteCommand cmd = dbConnection.CreateCommand())
			{
				cmd.CommandText = "INSERT INTO [settings] VALUES (@RecordName, @RecordValue);";
				cmd.Parameters.AddWithValue("@RecordName", name);
				cmd.Parameters.AddWithValue("@RecordValue", value);
				cmd.ExecuteNonQuery();
			}
		}

		private void LoadSettingsFromDatabase(string dbFilename)
		{
			try
			{
				// Read into a fresh object that replaces the settings only after every row is
				// read, so a failure leaves the current settings as they were.
				var loaded = new LocalSearchSettings();
				// Default exclusions are dropped so only the stored rows remain.
				loaded.ExcludeDirectories.Clear();
				using (SQLiteConnection dbConnection = new SQLiteConnection(String.Format("Data Source={0}", dbFilename)))
				{
					dbConnection.Open();
					using (SQLiteCommand cmd = dbConnection.CreateCommand())
					{
						cmd.CommandText = "SELECT name, value FROM [settings];";
						using (SQLiteDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								// A NULL value is passed on as null; rows with other names are
								// ignored.
								string value = reader.IsDBNull(1) ? null : reader.GetString(1);
								if (reader.GetString(0) == "commandAlias")
									loaded.CommandAlias = value;
								else if (reader.GetString(0) == "updateInterval")
									loaded.UpdateInterval = int.Parse(value);
							}
						}
						cmd.CommandText = "SELECT directory FROM [exclude_directories];";
						using (SQLiteDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
								loaded.ExcludeDirectories.Add(reader.GetString(0));
						}
					}
				}
				settingsObject = loaded;
			}
			catch (Exception e)
			{
				log.Error("Error occured while reading a database", e);
			}
		}
		#endregion
	}
}
