using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using log4net;

namespace LocalSearch.Computer
{
	/// <summary>
	/// Operation applied to each drive as it is loaded.
	/// </summary>
	internal delegate void DriveOperation(Drive drive);

	/// <summary>
	/// One entry of a drive: its name and the id of the folder holding it.
	/// </summary>
	internal class FileRecord
	{
		public string Name;
		public ulong ParentId;

		public FileRecord(string name, ulong parentId)
		{
			Name = name;
			ParentId = parentId;
		}
	}

	/// <summary>
	/// The folders and files of one fixed drive, keyed by an id for each entry. The root's id is in
	/// neither map, so every parent chain ends at the root.
	/// </summary>
	internal class Drive : IEnumerable<FileRecord>
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Drive));

		private const ulong RootId = 0;
		private const string IndexFileMagic = "OBBEVEL-INDEX-1";

		private readonly string fsType;
		private readonly char name;
		private string rootPath;
		private Dictionary<ulong, FileRecord> directories = new Dictionary<ulong, FileRecord>();
		private Dictionary<ulong, FileRecord> files = new Dictionary<ulong, FileRecord>();

		private Drive(string fsType, char name)
		{
			this.fsType = fsType;
			this.name = name;
		}

		/// <summary>
		/// Gives the drive of that letter. Every file system is read the same way, through System.IO.
		/// </summary>
		public static Drive CreateByType(string fsType, char name)
		{
			return new Drive(fsType, name);
		}

		public char Name { get { return name; } }

		public string FsType { get { return fsType; } }

		public Dictionary<ulong, FileRecord> Directories { get { return directories; } }

		public Dictionary<ulong, FileRecord> Files { get { return files; } }

		/// <summary>
		/// The root directory of the system's drive of this name.
		/// </summary>
		public string RootPath
		{
			get
			{
				if (rootPath != null) return rootPath;
				foreach (DriveInfo info in DriveInfo.GetDrives())
				{
					if (info.Name[0] == name) return rootPath = info.RootDirectory.FullName;
				}
				throw new DriveNotFoundException(name.ToString());
			}
		}

		/// <summary>
		/// Reads every folder and file of the drive. Folders that can't be read are skipped, links and
		/// other reparse points are not followed, and excluded folders are not entered.
		/// </summary>
		public void LoadFromSystem(List<string> excludeDirs)
		{
			directories.Clear();
			files.Clear();
			List<string> excluded = ExpandExcluded(excludeDirs);
			ulong nextId = RootId + 1;
			var pending = new Stack<KeyValuePair<ulong, DirectoryInfo>>();
			pending.Push(new KeyValuePair<ulong, DirectoryInfo>(RootId, new DirectoryInfo(RootPath)));

			while (pending.Count > 0)
			{
				ThreadCanceller.Instance.ThrowIfCancellationRequested();
				var current = pending.Pop();
				FileSystemInfo[] entries;
				try
				{
					entries = current.Value.GetFileSystemInfos();
				}
				catch (Exception e)
				{
					if (!(e is IOException || e is UnauthorizedAccessException || e is SecurityException)) throw;
					log.DebugFormat("Skipping {0}: {1}", current.Value.FullName, e.Message);
					continue;
				}

				foreach (FileSystemInfo entry in entries)
				{
					ulong id = nextId++;
					var record = new FileRecord(entry.Name, current.Key);
					if ((entry.Attributes & FileAttributes.Directory) == 0)
					{
						files.Add(id, record);
						continue;
					}
					directories.Add(id, record);
					if ((entry.Attributes & FileAttributes.ReparsePoint) == 0 && !IsExcluded(entry.FullName, excluded))
					{
						pending.Push(new KeyValuePair<ulong, DirectoryInfo>(id, (DirectoryInfo)entry));
					}
				}
			}
		}

		/// <summary>
		/// Removes the records under an excluded folder.
		/// </summary>
		public void Exclude(List<string> excludeDirs)
		{
			List<string> excluded = ExpandExcluded(excludeDirs);
			if (excluded.Count == 0) return;

			var removed = new HashSet<ulong>();
			foreach (var pair in directories)
			{
				if (IsUnder(GetParentPath(pair.Value), excluded)) removed.Add(pair.Key);
			}
			var removedFiles = new List<ulong>();
			foreach (var pair in files)
			{
				if (IsUnder(GetParentPath(pair.Value), excluded)) removedFiles.Add(pair.Key);
			}
			foreach (ulong id in removed) directories.Remove(id);
			foreach (ulong id in removedFiles) files.Remove(id);
		}

		/// <summary>
		/// The folder path of a record, from the drive's root, ending in a separator.
		/// </summary>
		public string GetParentPath(FileRecord record)
		{
			var sb = new StringBuilder();
			ulong id = record.ParentId;
			FileRecord parent;
			while (directories.TryGetValue(id, out parent))
			{
				sb.Insert(0, Path.DirectorySeparatorChar).Insert(0, parent.Name);
				id = parent.ParentId;
			}
			return sb.Insert(0, RootPath).ToString();
		}

		/// <summary>
		/// Writes the drive's records to an index file.
		/// </summary>
		public void SaveToFile(string path)
		{
			using (var writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
			{
				writer.Write(IndexFileMagic);
				writer.Write(fsType ?? "");
				writer.Write(name);
				WriteRecords(writer, directories);
				WriteRecords(writer, files);
			}
		}

		/// <summary>
		/// Reads a drive written by SaveToFile; a file that can't be read raises IndexFileException.
		/// </summary>
		public static Drive LoadFromFile(string path)
		{
			try
			{
				using (var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
				{
					if (reader.ReadString() != IndexFileMagic)
						throw new IndexFileException("Not an index file: " + path);
					var drive = new Drive(reader.ReadString(), reader.ReadChar());
					ReadRecords(reader, drive.directories);
					ReadRecords(reader, drive.files);
					return drive;
				}
			}
			catch (IndexFileException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new IndexFileException("Cannot read the index file " + path, e);
			}
		}

		private static void WriteRecords(BinaryWriter writer, Dictionary<ulong, FileRecord> records)
		{
			writer.Write(records.Count);
			foreach (var pair in records)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value.ParentId);
				writer.Write(pair.Value.Name);
			}
		}

		private static void ReadRecords(BinaryReader reader, Dictionary<ulong, FileRecord> records)
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				ulong id = reader.ReadUInt64();
				ulong parentId = reader.ReadUInt64();
				records.Add(id, new FileRecord(reader.ReadString(), parentId));
			}
		}

		private static List<string> ExpandExcluded(List<string> excludeDirs)
		{
			var result = new List<string>();
			if (excludeDirs == null) return result;
			foreach (string dir in excludeDirs)
			{
				if (String.IsNullOrEmpty(dir)) continue;
				string expanded = Environment.ExpandEnvironmentVariables(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				if (expanded.Length > 0) result.Add(expanded);
			}
			return result;
		}

		private static bool IsExcluded(string path, List<string> excluded)
		{
			path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			foreach (string dir in excluded)
			{
				if (String.Equals(path, dir, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		/// <summary>
		/// Whether a folder path (ending in a separator) is an excluded folder or lies in one.
		/// </summary>
		private static bool IsUnder(string folderPath, List<string> excluded)
		{
			foreach (string dir in excluded)
			{
				if (folderPath.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		public IEnumerator<FileRecord> GetEnumerator()
		{
			foreach (FileRecord record in directories.Values) yield return record;
			foreach (FileRecord record in files.Values) yield return record;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
