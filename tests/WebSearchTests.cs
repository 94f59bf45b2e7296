/*
 * Runs the WebSearch plugin end to end against a temporary data folder. Start prepares the plugin.
 * The first test checks the database file, the default engine results and the empty query case.
 * The second stores an alias and engines, reloads them into a fresh plugin, checks that a relative
 * URL gives no result, and opens the settings panel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WebSearch;
using Xunit;

namespace Obbevel.Tests
{
    public class WebSearchTests
    {
        /// <summary>
        /// Prepares the WebSearch subfolder, then loads settings before Initialize, the same order
        /// the reload in the second test follows.
        /// </summary>
        static WebSearchPlugin Start(TempDir data)
        {
            data.Sub("WebSearch");
            var plugin = new WebSearchPlugin();
            plugin.LoadSettings(data.Path);
            plugin.Initialize(data.Path);
            return plugin;
        }

        [Fact]
        public void ListsOneSearchPerDefaultEngine()
        {
            using (var data = new TempDir())
            {
                var plugin = Start(data);
                Assert.True(File.Exists(Path.Combine(data.Path, "WebSearch", "websearch.db3")));

                var results = plugin.Process(null, "a b");
                var engines = WebSearchSettings.DefaultSearchEngines;
                Assert.Equal(engines.Count, results.Count);
                Assert.Equal("Search Google for “a b”", results[0].Name);
                // The query "a b" is appended to the engine URL with its space encoded, giving
                // GOOGLE_URL + "a%20b".
                Assert.Equal(WebSearchSettings.GOOGLE_URL + "a%20b", results[0].Description);
                Assert.Equal("Search " + engines[1].Name + " for “a b”", results[1].Name);
                Assert.All(results, r => Assert.Equal(WebSearchPlugin.PLUGIN_NAME, r.PluginName));

                // An empty query gives an "Open" entry whose description is the bare engine URL.
                results = plugin.Process(null, "");
                Assert.Equal("Open Google", results[0].Name);
                Assert.Equal(WebSearchSettings.GOOGLE_URL, results[0].Description);
            }
        }

        [Fact]
        public void StoredAliasAndEnginesComeBackAndRelativeUrlsGiveNoResult()
        {
            using (var data = new TempDir())
            {
                var plugin = Start(data);
                // The live settings object is changed in place, so StoreSettings writes these
                // values.
                var settings = (WebSearchSettings)plugin.Settings;
                settings.CommandAlias = "ws";
                settings.SearchEngines = new List<WebSearchSettings.Engine>
                {
                    new WebSearchSettings.Engine("Local", "not/absolute?q="),
                    new WebSearchSettings.Engine("Example", "http://search.example/?q="),
                };
                plugin.StoreSettings(data.Path);

                var again = new WebSearchPlugin();
                again.LoadSettings(data.Path);
                again.Initialize(data.Path);
                Assert.Equal("ws", again.Settings.CommandAlias);
                var engines = ((WebSearchSettings)again.Settings).SearchEngines;
                Assert.Equal(new[] { "Local", "Example" }, engines.Select(e => e.Name));

                // The "not/absolute?q=" engine yields nothing, leaving only Example.
                var results = again.Process(null, "x");
                Assert.Equal("Search Example for “x”", Assert.Single(results).Name);

                // More engines than the defaults: the panel opens with a row each.
                settings = (WebSearchSettings)again.Settings;
                settings.SearchEngines = WebSearchSettings.DefaultSearchEngines.Concat(engines).ToList();
                Panel panel = null;
                // The panel is built on a background thread joined with a ten second timeout, so a
                // hang fails the test instead of blocking it.
                var open = new Thread(() => panel = again.GetCustomSettingsPanel()) { IsBackground = true };
                open.Start();
                Assert.True(open.Join(10000));
                // Seven rows means the five defaults plus the two stored engines.
                Assert.Equal(7, panel.Controls.OfType<DataGridView>().Single().RowCount);
            }
        }
    }
}
