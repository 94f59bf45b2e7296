/*
 * Tests the program's query pipeline and helpers on the harness's own data folder. It covers the
 * parser that splits a command line on pipes, the executor that runs a plugin and then the
 * filters, the hotkey's message handling, and saving program settings to the settings database.
 * The tests share the global services and the settings file, so each test that changes settings
 * sets them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PluginCore;
using UI;
using UI.QueryUtilities;
using UI.Utilities;
using Xunit;

namespace Obbevel.Tests
{
    public class ProgramTests
    {
        public ProgramTests()
        {
            // Prepare does nothing itself, but calling it runs the harness's static constructor,
            // which sets the config folder before any program code reads it.
            Ui.Prepare();
        }

        [Fact]
        public void ParserSplitsRequestsAndFindsEveryCommandWord()
        {
            Query query = QueryParser.ParseQueryString("launch no | grep pad |reverse");
            Assert.Equal(new[] { "launch", "grep", "reverse" }, query.Requests.Select(r => r.Command));
            // Arguments are the trimmed text after the command, and a bare command gets "".
            Assert.Equal(new[] { "no", "pad", "" }, query.Requests.Select(r => r.Arguments));
            Assert.Equal("launch no", query.Requests[0].Text);
            // Keyword offsets are character positions. "grep" starts at 12, after "launch no | ",
            // and "reverse" starts at 22, right after the second pipe with no space before it.
            Assert.Equal(new[] { 0, 12, 22 }, query.CommandKeywords.Select(k => k.Value));

            query = QueryParser.ParseQueryString("calc 2+2 | calc");
            // A repeated command gives two entries, each with its own offset.
            Assert.Equal(new[] { new KeyValuePair<string, int>("calc", 0), new KeyValuePair<string, int>("calc", 11) }, query.CommandKeywords);
        }

        static string[] Execute(string text)
        {
            return RequestExecutor.ExecuteQuery(QueryParser.ParseQueryString(text)).Select(r => r.Name).ToArray();
        }

        [Fact]
        public void PipeRunsThePluginsAndFiltersOfThePluginFolder()
        {
            // Loads the plugins with LocalSearch disabled, leaving only Launcher and WebSearch
            // enabled.
            Ui.Plugins();
            Assert.Equal(new[] { "Launcher", "WebSearch" }, GlobalServices.Instance.PluginService.EnabledPlugins.Select(p => p.Instance.Name).OrderBy(n => n));
            // The disabled plugin still has its data folder.
            Assert.True(Directory.Exists(Path.Combine(PathHelper.DataDir, "LocalSearch")));

            Assert.Equal(new[] { "Search Wikipedia for “x”" }, Execute("websearch x | grep wiki"));
            string[] all = Execute("websearch x");
            Assert.Equal(5, all.Length);
            // reverse returns the same five results in opposite order.
            Assert.Equal(all.Reverse(), Execute("websearch x | reverse"));
            // An unknown word leaves the results as they are.
            Assert.Equal(all, Execute("websearch x | nosuch y"));

            // A first word that is no alias: the whole request goes to the default command.
            GlobalServices.Instance.ProgramSettings.DefaultCommand = "websearch";
            try
            {
                Assert.Equal("Search Google for “hello world”", Execute("hello world | grep google").Single());
            }
            finally
            {
                // Restored in finally because the other tests read the same global settings.
                GlobalServices.Instance.ProgramSettings.DefaultCommand = "launch";
            }
            // Under launch as the default, the whole text matches no shortcut.
            Assert.Empty(Execute("hello world"));
        }

        [Fact]
        public void HotkeyRaisesPressedForItsMessageOnly()
        {
            Hotkey hotkey = new KeySettings("Win", Keys.Escape).ToHotkey();
            Assert.Equal("Win+Escape", hotkey.ToString());
            // A lowercase key name comes back normalized as "F2".
            Assert.Equal("Control+F2", new KeySettings("Control", "f2").ToHotkey().ToString());

            int pressed = 0;
            hotkey.Pressed += delegate { pressed++; };
            using (var window = new Form())
            {
                Assert.True(hotkey.CanBeRegistered(window));
                Assert.False(hotkey.Registered);
                Assert.True(hotkey.Register(window));
                // 0x312 is the Windows hotkey message (WM_HOTKEY). This one carries a different id
                // and must not raise Pressed.
                Message other = Message.Create(window.Handle, 0x312, (IntPtr)(hotkey.Id + 1), IntPtr.Zero);
                Message mine = Message.Create(window.Handle, 0x312, (IntPtr)hotkey.Id, IntPtr.Zero);
                ((IMessageFilter)hotkey).PreFilterMessage(ref other);
                ((IMessageFilter)hotkey).PreFilterMessage(ref mine);
                Assert.Equal(1, pressed);

                hotkey.Unregister();
                ((IMessageFilter)hotkey).PreFilterMessage(ref mine);
                // After Unregister, the same message no longer raises Pressed.
                Assert.Equal(1, pressed);
            }
        }

        [Fact]
        public void ProgramSettingsComeBackFromTheDatabase()
        {
            var settings = new ProgramSettings();
            settings.LoadSettings();
            // Loading creates the settings database file when it is missing.
            Assert.True(File.Exists(Path.Combine(PathHelper.DataDir, GlobalConstants.SETTING_FILENAME)));
            try
            {
                settings.KeySettings = new KeySettings("Alt", "F12");
                settings.HighlightColor = Color.FromArgb(0x12, 0x34, 0x56);
                settings.CommandFontStyleBold = false;
                settings.CommandFontStyleItalic = true;
                settings.DisabledPlugins = new List<string> { "A", "B" };
                settings.ObbevelPosition = new Point(120, 45);
                settings.LastUpdateCheck = new DateTime(2026, 3, 5);
                settings.SaveSettings();

                var loaded = new ProgramSettings();
                loaded.LoadSettings();
                Assert.Equal("Alt", loaded.KeySettings.Modifier);
                Assert.Equal("F12", loaded.KeySettings.Key);
                Assert.Equal(settings.HighlightColor.ToArgb(), loaded.HighlightColor.ToArgb());
                Assert.False(loaded.CommandFontStyleBold);
                Assert.True(loaded.CommandFontStyleItalic);
                Assert.Equal(new[] { "A", "B" }, loaded.DisabledPlugins);
                Assert.Equal(new Point(120, 45), loaded.ObbevelPosition);
                Assert.Equal(new DateTime(2026, 3, 5), loaded.LastUpdateCheck);
                // Because it was never set, the default command stays at its built-in value.
                Assert.Equal(GlobalConstants.DEFAULT_COMMAND, loaded.DefaultCommand);
            }
            finally
            {
                // Saving a fresh object returns the shared settings file to its defaults.
                new ProgramSettings().SaveSettings();
            }
        }
    }
}
