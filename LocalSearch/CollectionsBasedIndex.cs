/*
 * Builds a name-sorted, in-memory index over the entries of every appended drive and searches it
 * in parallel. Create flattens each drive's directories and files into one array and records, per
 * drive, each entry's parent id and its position before sorting. It then sorts the array by name
 * and keeps a map from pre-sort position to sorted position. Find splits the array into one range
 * per processor, searches the ranges asynchronously and joins the parts in range order. Each
 * match's folder is rebuilt from parent ids.
 */
using PluginCore;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using PluginCore.Utilities;
using LocalSearch.Computer;
using log4net;
using System.Text;

namespace LocalSearch
{
	internal class CollectionsBasedIndex : InMemoryIndex
	{
		/// <summary>
		/// Identifies an entry by its drive number plus the key it had in that drive's Directories
		/// or Files map.
		/// </summary>
		private struct DriveId
		{
			public byte number;
			public ulong id;

			public DriveId(byte number, ulong id)
			{
				this.number = number;
				this.id = id;
			}
		}

		/// <summary>
		/// DriveId.number is the drive's 1-based position in the drive list; it keys both roots and
		/// globalParents.
		/// </summary>
		private struct NameDriveIdPair
		{
			public string name;

			public DriveId driveId;

			public NameDriveIdPair(string name, DriveId driveId)
			{
				this.name = name;
				this.driveId = driveId;
			}
		}

		/// <summary>
		/// Value stored per entry in globalParents: parentId is looked up again in the same drive's
		/// map to climb one folder, and nameNumber is the entry's position in globalFilenames
		/// before sorting, which sortedIndexes translates.
		/// </summary>
		private struct IdNamePair
		{
			public ulong parentId;

			public int nameNumber;

			public IdNamePair(ulong parentId, int nameNumber)
			{
				this.parentId = parentId;
				this.nameNumber = nameNumber;
			}
		}

		/// <summary>
		/// Orders by name alone with culture-sensitive String.Compare, so entries with equal names
		/// end up in no defined order relative to each other.
		/// </summary>
		private class NameIdPairComparer : IComparer<NameDriveIdPair>
		{
			public int Compare(NameDriveIdPair nip1, NameDriveIdPair nip2)
			{
				return String.Compare(nip1.name, nip2.name);
			}
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(CollectionsBasedIndex));

		//contains all names arrays
		//indexes from "sortedIndexes" map from this array
		private NameDriveIdPair[] globalFilenames = new NameDriveIdPair[1];

		//disks and their roots map
		private Dictionary<short, string> roots = new Dictionary<short, string>();

		//maps a drive number to the parent id and name index of each entry
		private Dictionary<short, Dictionary<UInt64, IdNamePair>> globalParents = new Dictionary<short, Dictionary<ulong, IdNamePair>>();

		//sorted index of filenames. Keys are not sorted
		private Dictionary<int, int> sortedIndexes = new Dictionary<int, int>();

		private IList<Drive> drives = new List<Drive>(26);

		private delegate List<IFilterableObject> PartialSearchDelegate(NameMatcher matcher, int start, int end);

		private PartialSearchDelegate partialSearchOperation;

		/// <summary>
		/// Shared by Find, PartialSearchCallback and JoinSearchResults; each multi-processor Find
		/// replaces it.
		/// </summary>
		private CountDownLatch countDownLatch;

		public void AppendDrive(Drive dr)
		{
			drives.Add(dr);
		}

		public void Create()
		{
			DateTime now = DateTime.Now;

			try
			{
				globalParents.Clear();
				roots.Clear();

				byte diskCount = 0;
				int filenamesCount = 0;
				int totalFiles = 0;

				foreach (Drive dr in drives)
				{
					totalFiles += dr.Directories.Count + dr.Files.Count;
				}

				globalFilenames = new NameDriveIdPair[totalFiles];

				Dictionary<UInt64, FileRecord> driveDirs, driveFiles;

				Dictionary<UInt64, IdNamePair> map;

				int[] sortedIndexesArray = new int[globalFilenames.Length];

				//assembling array of partial collections (one or several per hard drive)
				foreach (Drive dr in drives)
				{
					diskCount++;

					driveDirs = dr.Directories;
					driveFiles = dr.Files;
					// Directories and files of one drive share this map, so a file id equal to a
					// directory id makes Add throw, which ends up in the catch below.
					map = new Dictionary<ulong, IdNamePair>(driveDirs.Count + driveFiles.Count);

					roots.Add(diskCount, dr.RootPath);

					foreach (var pair in driveDirs)
					{
						globalFilenames[filenamesCount] = new NameDriveIdPair(pair.Value.Name, new DriveId(diskCount, pair.Key));
						map.Add(pair.Key, new IdNamePair(pair.Value.ParentId, filenamesCount));
						
						// Each slot starts as its own position, so after the paired sort it
						// records where that entry came from.
						sortedIndexesArray[filenamesCount] = filenamesCount;
						filenamesCount++;
					}

					foreach (var pair in driveFiles)
					{
						globalFilenames[filenamesCount] = new NameDriveIdPair(pair.Value.Name, new DriveId(diskCount, pair.Key));
						map.Add(pair.Key, new IdNamePair(pair.Value.ParentId, filenamesCount));
						
						sortedIndexesArray[filenamesCount] = filenamesCount;
						filenamesCount++;
					}

					globalParents.Add(diskCount, map);
				}

				log.DebugFormat("Collection-based index has been created in {0} ms. Objects: {1}", (DateTime.Now - now).TotalMilliseconds, globalFilenames.Length);
				now = DateTime.Now;

				//sorting array of names
				Array.Sort(globalFilenames, sortedIndexesArray, new NameIdPairComparer());

				// The sort moved sortedIndexesArray in step with the names, and inverting it maps
				// original to sorted position. Example: names b,a,c sort to a,b,c with items
				// 1,0,2, giving {1:0, 0:1, 2:2}, so nameNumber 0 ("b") resolves to slot 1.
				sortedIndexes = new Dictionary<int, int>(sortedIndexesArray.Length);
				for (int i = 0; i < sortedIndexesArray.Length; i++)
				{
					sortedIndexes.Add(sortedIndexesArray[i], i);
				}
				               
				log.DebugFormat("Collection-based index has been sorted in {0} ms", (DateTime.Now - now).TotalMilliseconds);
				GC.Collect();
			}
			catch (Exception x)
			{
				// Errors are logged, not rethrown; roots, globalParents and globalFilenames stay
				// filled only up to the failure, and sortedIndexes may keep its previous contents.
				log.Error("Error occured while creating an collection-based index", x);
			}
		}

		public List<IFilterableObject> Find(string pattern)
		{
			List<IFilterableObject> matches = new List<IFilterableObject>();

			if (string.IsNullOrEmpty(pattern)) return matches;

			DateTime now = DateTime.Now;
			NameMatcher matcher = new NameMatcher(pattern);

			int cpuCount = Environment.ProcessorCount;

			if (cpuCount > 1)
			{
				countDownLatch = new CountDownLatch(cpuCount);

				// Example: 10 entries on 4 processors give partLen 2 and ranges [0,2), [2,4),
				// [4,6), [6,10); the last range runs to the end to take the remainder.
				int partLen = globalFilenames.Length / cpuCount;

				partialSearchOperation = PartialSearch;

				List<IAsyncResult> partialResults = new List<IAsyncResult>();

				for (int i = 0; i < cpuCount; i++)
				{
					int start = i * partLen;
					int end = start + partLen;

					if ((i == cpuCount - 1) || (end >= globalFilenames.Length) || (globalFilenames.Length - end < partLen)) end = globalFilenames.Length;

					IAsyncResult r = partialSearchOperation.BeginInvoke(matcher, start, end, new AsyncCallback(PartialSearchCallback), null);

					partialResults.Add(r);
				}

				matches = JoinSearchResults(partialResults);
			}
			else
			{
				matches = PartialSearch(matcher, 0, globalFilenames.Length);
			}

			log.DebugFormat("{0} object(s) have been found in {1} ms", matches.Count, (DateTime.Now - now).TotalMilliseconds);
			return matches;
		}

		private List<IFilterableObject> JoinSearchResults(List<IAsyncResult> partialResults)
		{
			// Waits on the latch the callbacks signal, then calls EndInvoke part by part in
			// submission order, so results keep sorted name order; an exception thrown inside a
			// part is rethrown here.
			countDownLatch.Wait();

			List<IFilterableObject> matches = new List<IFilterableObject>();
			AsyncResult result;
			PartialSearchDelegate operation;
			List<IFilterableObject> partialMatch;
						
			foreach (IAsyncResult r in partialResults)
			{
				result = (AsyncResult)r;
				operation = (PartialSearchDelegate)result.AsyncDelegate;

				partialMatch = operation.EndInvoke(r);
				matches.AddRange(partialMatch);
			}

			return matches;
		}
		
		private List<IFilterableObject> PartialSearch(NameMatcher matcher, int start, int end)
		{
			if (end > globalFilenames.Length) throw new System.IO.InvalidDataException();
			
			List<IFilterableObject> matches = new List<IFilterableObject>();

			UInt64 id = 0;
			UInt64 parentId = 0;
			string filename = "";
			Int16 driveNumber = 0;

			for (int i = start; i < end; i++)
			{
				if (matcher.Match(globalFilenames[i].name))
				{
					id = globalFilenames[i].driveId.id;
					driveNumber = globalFilenames[i].driveId.number;
					// Going through sortedIndexes from the pre-sort position lands back on slot i,
					// so filename equals the matched name.
					filename = globalFilenames[sortedIndexes[globalParents[driveNumber][id].nameNumber]].name;

					parentId = globalParents[driveNumber][id].parentId;

					StringBuilder path = new StringBuilder(255);
					path.Append(roots[driveNumber]).Append(GetParentPath(parentId, globalParents[driveNumber]));

					matches.Add(new FileObject(filename, path.ToString()));
				}
			}

			return matches;
		}

		private void PartialSearchCallback(IAsyncResult result)
		{
			countDownLatch.Signal();
		}

		private string GetParentPath(UInt64 id, Dictionary<UInt64, IdNamePair> driveParents)
		{
			StringBuilder sb = new StringBuilder(255);
			// Climbs until an id is not a key of the drive's map, prepending each folder name and
			// a separator. Example: parent "b" under "a", whose parent id is absent, yields "a\b\"
			// on Windows.
			while (driveParents.ContainsKey(id))
			{
				IdNamePair idn = driveParents[id];
				sb.Insert(0, Path.DirectorySeparatorChar).Insert(0, globalFilenames[sortedIndexes[idn.nameNumber]].name);
				id = idn.parentId;
			}

			return sb.ToString();
		}
				
		public void Prepare() { }
	}
}
