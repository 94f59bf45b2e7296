/*
 * Tests the launcher plugin on real folders. It writes minimal shortcut files, points the plugin's
 * settings at the folders, and checks search results, ordering by last launch, the call history in
 * the plugin's SQLite database, settings round trips, and how a later start notices removed
 * shortcuts. Every start goes through Start, which loads settings, stores new folders when they
 * are given, and then initializes. A later start over the same data folder therefore sees what the
 * earlier ones stored.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Launcher;
using Xunit;

namespace Obbevel.Tests
{
    public class LauncherTests
    {
        /// <summary>A Shell Link file: the 76-byte header and, when given, the description string.</summary>
        internal static void WriteShortcut(string path, string description)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // 0x4C is 76, the header size field that opens the file.
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(description == null ? 0x80 : 0x84); // IsUnicode, HasName
                // The size field (4 bytes), class identifier (16) and flags (4) take 24 bytes, so
                // 52 zero bytes fill the header out to 76.
                w.Write(new byte[76 - 24]);
                if (description != null)
                {
                    // The name is a character count as a 16-bit number followed by UTF-16 text;
                    // for example, "Text editor" is 11 followed by 22 bytes.
                    w.Write((ushort)description.Length);
                    w.Write(Encoding.Unicode.GetBytes(description));
                }
            }
        }

        static LauncherPlugin Start(TempDir data, params string[] folders)
        {
            // The plugin's data folder must exist before its settings are loaded or stored.
            data.Sub("Launcher");
            var plugin = new LauncherPlugin();
            plugin.LoadSettings(data.Path);
            // Folders are stored only when they are given, so a later Start(data) keeps the folder
            // list and data from the earlier start.
            if (folders.Length > 0)
            {
                ((LauncherSettings)plugin.Settings).Directories = folders.ToList();
                plugin.StoreSettings(data.Path);
            }
            plugin.Initialize(data.Path);
            return plugin;
        }

        static string[] Names(LauncherPlugin plugin, string text)
        {
            return plugin.Process(new List<PluginCore.IFilterableObject>(), text).Select(r => r.Name).ToArray();
        }

        [Fact]
        public void IndexesShortcutsAndListsTheLastLaunchedFirst()
        {
            using (var data = new TempDir())
            using (var tree = new TempDir())
            {
                WriteShortcut(Path.Combine(tree.Path, "Notepad.lnk"), "Text editor");
                WriteShortcut(Path.Combine(tree.Sub("Accessories"), "Notepad Plus.lnk"), null);
                WriteShortcut(Path.Combine(tree.Path, "Paint.lnk"), null);
                File.WriteAllText(Path.Combine(tree.Path, "Notepad.txt"), "");
                // Notepad.txt lacks the configured extension and Notes.LNK is an empty file;
                // neither shows up in the results below.
                File.WriteAllText(Path.Combine(tree.Path, "Notes.LNK"), "");

                var plugin = Start(data, tree.Path);
                // A null source list is accepted, and the text is matched without regard to case.
                var results = plugin.Process(null, "PAD");
                Assert.Equal(new[] { "Notepad", "Notepad Plus" }, results.Select(r => r.Name));
                Assert.Equal("Text editor", results[0].Description);
                // A shortcut written without a description gives an empty string, not null.
                Assert.Equal("", results[1].Description);
                Assert.Equal(Path.Combine(tree.Path, "Accessories", "Notepad Plus.lnk"), ((LaunchObject)results[1]).Path);
                Assert.Equal(LauncherPlugin.PLUGIN_NAME, results[0].PluginName);
                // Empty text yields no results.
                Assert.Empty(Names(plugin, ""));

                plugin.PerformDefaultAction(results[1], false);

                var again = Start(data);
                // After a single launch, "Notepad Plus" comes before "Notepad" even though it
                // sorts after it by name.
                Assert.Equal(new[] { "Notepad Plus", "Notepad" }, Names(again, "pad"));
                // Used once: it also leads for another text.
                Assert.Equal(new[] { "Notepad Plus", "Notepad" }, Names(again, "note"));

                // Chosen again under another text: the program keeps only the newer one.
                again.PerformDefaultAction(again.Process(null, "note")[0], false);
                Start(data);
                using (var db = new SQLiteConnection("Data Source=" + Path.Combine(data.Path, "Launcher", "launcher.db3")))
                {
                    db.Open();
                    var calls = new List<string>();
                    using (var reader = new SQLiteCommand("SELECT contracted_input, program_name FROM [calls];", db).ExecuteReader())
                        while (reader.Read()) calls.Add(reader.GetString(0) + "|" + reader.GetString(1));
                    // The second launch under "note" leaves one row, pairing that text with the
                    // program.
                    Assert.Equal(new[] { "note|Notepad Plus" }, calls);
                }
            }
        }

        [Fact]
        public void StoredSettingsComeBack()
        {
            using (var data = new TempDir())
            {
                var plugin = Start(data);
                var settings = (LauncherSettings)plugin.Settings;
                Assert.Equal("launch", settings.CommandAlias);
                // The default extension list holds only ".lnk".
                Assert.Equal(new[] { ".lnk" }, settings.Extensions);
                settings.CommandAlias = "go";
                settings.Directories = new List<string> { "/opt/a", "/opt/b" };
                settings.Extensions = new List<string> { ".lnk", ".desktop" };
                plugin.StoreSettings(data.Path);

                var again = new LauncherPlugin();
                again.LoadSettings(data.Path);
                settings = (LauncherSettings)again.Settings;
                Assert.Equal("go", settings.CommandAlias);
                Assert.Equal(new[] { "/opt/a", "/opt/b" }, settings.Directories);
                // Both lists are sorted before comparing because the order of the stored
                // extensions is not checked.
                Assert.Equal(new[] { ".desktop", ".lnk" }, settings.Extensions.OrderBy(e => e));

                settings.CommandAlias = " ";
                // A blank alias falls back to the default "launch".
                Assert.Equal("launch", settings.CommandAlias);
            }
        }

        [Fact]
        public void ShortcutRemovedFromAChangedFolderIsGoneAfterTheNextUpdate()
        {
            using (var data = new TempDir())
            using (var tree = new TempDir())
            {
                string folder = tree.Sub("Games");
                WriteShortcut(Path.Combine(folder, "Chess.lnk"), null);
                WriteShortcut(Path.Combine(folder, "Checkers.lnk"), null);
                WriteShortcut(Path.Combine(tree.Sub("Games", "Old"), "Chessmaster.lnk"), null);
                // Backdating the folder's write time means that the deletion below leaves the
                // folder with a newer time than the first index saw.
                Directory.SetLastWriteTimeUtc(folder, DateTime.UtcNow.AddHours(-1));
                // A configured folder that is not there stops none of the others.
                Assert.Equal(new[] { "Checkers", "Chess", "Chessmaster" },
                    Names(Start(data, tree.Path, Path.Combine(tree.Path, "Missing")), "che"));

                // A deleted folder takes its shortcuts along.
                File.Delete(Path.Combine(folder, "Chess.lnk"));
                Directory.Delete(Path.Combine(folder, "Old"), true);
                // Starting without folders reuses the stored list, and both Chess.lnk and
                // everything in the deleted Old subfolder drop out.
                Assert.Equal(new[] { "Checkers" }, Names(Start(data), "che"));
            }
        }
    }
}
