/*
 * Keeps the machine's fixed drives and searches them by walking each drive's records directly. The
 * drive list is built from DriveInfo on first use, skipping drives whose creation fails with an
 * access or not-found error. LoadFromSystem rescans each drive into a fresh object and passes it
 * to the given callbacks, and SetDrive swaps in a drive by letter. Find tests every record's name
 * and sorts the matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using log4net;
using PluginCore;

namespace LocalSearch.Computer
{
	internal class MyComputer : InMemoryIndex
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MyComputer));

		private List<Drive> drives;

		public ReadOnlyCollection<Drive> Drives
		{
			get
			{
				if (drives == null) LoadDrivesList();
				return drives.AsReadOnly();
			}
		}
				
		private void LoadDrivesList()
		{
			drives = new List<Drive>();
			DriveInfo[] dinfoList = DriveInfo.GetDrives();

			foreach (DriveInfo dinfo in dinfoList)
			{
				if (dinfo.DriveType == DriveType.Fixed)
				{
					try
					{
						// Any exception other than the two caught below propagates out of the
						// Drives getter.
						drives.Add(Drive.CreateByType(dinfo.DriveFormat, dinfo.Name[0]));
					}
					catch (UnauthorizedAccessException)
					{
						log.InfoFormat("Ignoring disk {0} because of authorization error", dinfo.Name[0]);
					}
					catch (DriveNotFoundException)
					{
						log.InfoFormat("Ignoring disk {0} because it was not found", dinfo.Name[0]);
					}
				}
			}
		}

		/// <summary>
		/// Full read from file system to self
		/// </summary>
		public void LoadFromSystem(List<string> excludeDirs, DriveOperation memoryOper, DriveOperation fileOper)
		{
			foreach (Drive dr in Drives)
			{
				if (dr != null)
				{
					// A new drive of the same type and letter is scanned and then filtered by the
					// exclude list; the reference is dropped and a collection forced before the
					// next drive.
					Drive scanned = Drive.CreateByType(dr.FsType, dr.Name);
					scanned.LoadFromSystem(excludeDirs);
					scanned.Exclude(excludeDirs);
					
					if (memoryOper != null)
					{
						memoryOper(scanned);
					}

					if (fileOper != null)
					{
						fileOper(scanned);
					}

					scanned = null;
					GC.Collect();
				}
			}
		}

		public void AppendDrive(Drive dr)
		{
			this.SetDrive(dr.Name, dr);
		}

		public void Create()
		{

		}

		public void Prepare()
		{

		}

		internal void SetDrive(char driveName, Drive newDrive)
		{
			if (drives == null) LoadDrivesList();
			// FindIndex returns -1 when no listed drive has that letter, and indexing with -1
			// throws ArgumentOutOfRangeException.
			int index = drives.FindIndex(delegate(Drive dr) { return dr.Name == driveName; });
			drives[index] = newDrive;
		}

		public List<IFilterableObject> Find(string pattern)
		{
			List<IFilterableObject> matches = new List<IFilterableObject>();

			// A whitespace-only pattern gives an empty result here, unlike the collection-based
			// index, which only checks for null or empty.
			if (pattern == null || pattern.Trim().Length == 0)
			{
				return matches;
			}

			NameMatcher matcher = new NameMatcher(pattern);
			
			DateTime now = DateTime.Now;
			foreach (Drive dr in Drives)
			{
				foreach (FileRecord fileInfo in dr)
				{
					if (matcher.Match(fileInfo.Name)) matches.Add(new FileObject(fileInfo.Name, dr.GetParentPath(fileInfo)));
				}
			}

			double spent = (DateTime.Now - now).TotalSeconds;
			log.DebugFormat("Search took {0} s", spent);

			now = DateTime.Now;
			matches.Sort();

			spent = (DateTime.Now - now).TotalSeconds;
			log.DebugFormat("Sort took {0} s", spent);

			return matches;
		}
	}
}
