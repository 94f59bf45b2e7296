/*
 * Tests the local search plugin, which builds a file name index of the drives in the background
 * and answers queries from it. Scans are kept inside a temporary tree by excluding every sibling
 * folder along the path to that tree. Find polls the plugin until its placeholder wait result
 * gives way to real results. The tests also cover index files reused on restart, a rescan after
 * those files are corrupted, settings round trips, the word and phrase name matcher, and the
 * in-memory index built over hand-made drives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LocalSearch;
using LocalSearch.Computer;
using PluginCore;
using PluginCore.Utilities;
using Xunit;
using Plugin = LocalSearch.LocalSearch;

namespace Obbevel.Tests
{
    public class LocalSearchTests
    {
        /// <summary>Every folder beside the way from the root down to the tree, so that a scan sees only the tree.</summary>
        static List<string> EverythingBut(string tree)
        {
            var excluded = new List<string>();
            string keep = tree;
            // Walks upward from the tree, and at each parent excludes every child except the one
            // on the way down. For /tmp/t it excludes the other entries of /tmp, then the entries
            // of the root other than /tmp. The loop stops when GetDirectoryName returns null at
            // the root.
            for (string parent = Path.GetDirectoryName(keep); parent != null; keep = parent, parent = Path.GetDirectoryName(parent))
            {
                excluded.AddRange(Directory.GetDirectories(parent).Where(d => d != keep));
            }
            return excluded;
        }

        static Plugin Start(TempDir data, List<string> excluded = null)
        {
            // The plugin's data folder must exist before its settings are loaded.
            data.Sub(Plugin.PLUGIN_NAME);
            var plugin = new Plugin();
            plugin.LoadSettings(data.Path);
            // Exclusions are stored before Initialize so that the first scan already honours them;
            // when none are given, the stored settings are kept.
            if (excluded != null)
            {
                ((LocalSearchSettings)plugin.Settings).ExcludeDirectories = excluded;
                plugin.StoreSettings(data.Path);
            }
            plugin.Initialize(data.Path);
            return plugin;
        }

        static List<IFilterableObject> Find(Plugin plugin, string text)
        {
            DateTime end = DateTime.Now.AddMinutes(2);
            List<IFilterableObject> results;
            // While the index is being built, the plugin answers with a single WaitObject. This
            // loop polls without sleeping and fails the test once two minutes have passed.
            while ((results = plugin.Process(null, text)).Count == 1 && results[0] is WaitObject)
            {
                Assert.True(DateTime.Now < end, "the index was not built");
            }
            return results;
        }

        static string[] Found(Plugin plugin, string text)
        {
            // Description holds the folder and Name holds the file name; sorting makes the
            // comparison independent of result order.
            return Find(plugin, text).Select(r => r.Description + "|" + r.Name).OrderBy(s => s).ToArray();
        }

        /// <summary>The folder the index gives a file: its path with a separator at the end.</summary>
        static string Folder(string path)
        {
            return path + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void IndexesTheDrivesKeepsIndexFilesAndRescans()
        {
            using (var data = new TempDir())
            using (var tree = new TempDir())
            {
                string docs = tree.Sub("docs");
                tree.Sub("docs", "Alpha Folder");
                File.WriteAllText(Path.Combine(tree.Path, "Alpha Report.txt"), "");
                File.WriteAllText(Path.Combine(docs, "alpha notes.md"), "");
                File.WriteAllText(Path.Combine(docs, "beta.txt"), "");
                var excluded = EverythingBut(tree.Path);

                var plugin = Start(data, excluded);
                // Right after the start the index is not ready, so the first query gets only the
                // wait placeholder.
                Assert.IsType<WaitObject>(Assert.Single(plugin.Process(null, "alpha")));
                var expected = new[]
                {
                    Folder(tree.Path) + "|Alpha Report.txt",
                    Folder(docs) + "|Alpha Folder",
                    Folder(docs) + "|alpha notes.md",
                }.OrderBy(s => s).ToArray();
                // The folder "Alpha Folder" is found just like the files, while beta.txt stays
                // out.
                Assert.Equal(expected, Found(plugin, "alpha"));
                var report = Find(plugin, "report").Single();
                Assert.Equal(Plugin.PLUGIN_NAME, report.PluginName);
                // Description joined with Name gives the real path of the file.
                Assert.True(File.Exists(Path.Combine(report.Description, report.Name)));
                plugin.Dispose();

                // A second start reads the index files, so a file made since is not there.
                File.WriteAllText(Path.Combine(tree.Path, "alpha late.txt"), "");
                plugin = Start(data);
                // The late file is absent, which shows that the index was read from the stored
                // files rather than built by a new scan.
                Assert.Equal(expected, Found(plugin, "alpha"));
                plugin.Dispose();

                // Index files that can't be read lead to a scan.
                foreach (string file in Directory.GetFiles(Path.Combine(data.Path, Plugin.PLUGIN_NAME), "*.index"))
                    File.WriteAllText(file, "garbage");
                plugin = Start(data);
                Assert.Contains(Folder(tree.Path) + "|alpha late.txt", Found(plugin, "alpha"));

                // Rescan files, with the docs folder excluded.
                var done = new ManualResetEvent(false);
                // The callback runs when the rescan ends, and the event lets the test wait for it
                // for up to two minutes.
                plugin.UpdateIndex(excluded.Concat(new[] { docs }).ToList(), delegate { done.Set(); });
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)));
                // With docs excluded, only the two files at the top of the tree remain.
                Assert.Equal(new[] { Folder(tree.Path) + "|Alpha Report.txt", Folder(tree.Path) + "|alpha late.txt" }.OrderBy(s => s), Found(plugin, "alpha"));
                plugin.Dispose();
            }
        }

        [Fact]
        public void StoredSettingsComeBack()
        {
            using (var data = new TempDir())
            {
                data.Sub(Plugin.PLUGIN_NAME);
                var plugin = new Plugin();
                plugin.LoadSettings(data.Path);
                var settings = (LocalSearchSettings)plugin.Settings;
                Assert.Equal("search", settings.CommandAlias);
                settings.CommandAlias = "find";
                settings.UpdateInterval = 45;
                settings.ExcludeDirectories = new List<string> { "%TEMP%", "/var" };
                plugin.StoreSettings(data.Path);

                var again = new Plugin();
                again.LoadSettings(data.Path);
                settings = (LocalSearchSettings)again.Settings;
                Assert.Equal("find", settings.CommandAlias);
                Assert.Equal(45, settings.UpdateInterval);
                // The %TEMP% entry comes back exactly as written, not expanded.
                Assert.Equal(new[] { "%TEMP%", "/var" }, settings.ExcludeDirectories);
            }
        }

        [Fact]
        public void NameMatcherTakesWordsInAnyOrderAndPhrasesWhole()
        {
            var words = new NameMatcher("REPORT quarterly");
            Assert.True(words.Match("Quarterly Report.doc"));
            Assert.True(words.Match("report-quarterly"));
            // Every word must appear in the name, without regard to case or order; "Quarterly.doc"
            // lacks "report".
            Assert.False(words.Match("Quarterly.doc"));

            var phrase = new NameMatcher("2012 \"quarterly report\"");
            Assert.True(phrase.Match("2012 Quarterly Report.doc"));
            // A quoted phrase must appear whole and in order.
            Assert.False(phrase.Match("Report Quarterly 2012.doc"));
        }

        [Fact]
        public void IndexFindsEveryMatchOnceOverSeveralDrives()
        {
            var index = new CollectionsBasedIndex();
            // Each drive gets 3n+1 files; with 8 processors that is 25 files, and the 13 with even
            // numbers match.
            int perDrive = Environment.ProcessorCount * 3 + 1;
            var expected = new List<string>();
            char sep = Path.DirectorySeparatorChar;
            string root = Path.GetPathRoot(Path.GetTempPath());
            foreach (string top in new[] { "Data", "More" })
            {
                // Both drives take the first character of the temporary folder's root.
                Drive drive = Drive.CreateByType("ext", root[0]);
                // Each record maps an id to a name and a parent id. The top folder's parent is 0
                // and the files hang under folder 2, giving paths such as root, "Data", separator,
                // "Match Folder".
                drive.Directories.Add(1, new FileRecord(top, 0));
                drive.Directories.Add(2, new FileRecord("Match Folder", 1));
                expected.Add(root + top + sep + "|Match Folder");
                for (int i = 0; i < perDrive; i++)
                {
                    string name = (i % 2 == 0 ? "match " : "other ") + i;
                    drive.Files.Add((ulong)(10 + i), new FileRecord(name, 2));
                    // Only even-numbered files are named "match ..."; the odd ones must stay out
                    // of the results.
                    if (i % 2 == 0) expected.Add(root + top + sep + "Match Folder" + sep + "|" + name);
                }
                index.AppendDrive(drive);
            }
            // Create runs after every drive has been appended and before Find is called.
            index.Create();
            var found = index.Find("match").Select(r => r.Description + "|" + r.Name).OrderBy(s => s);
            // Every match, the folder included, appears exactly once across both drives.
            Assert.Equal(expected.OrderBy(s => s), found);
        }
    }
}
