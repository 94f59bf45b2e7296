/*
 * Tests plugin core helpers: creating and checking a versioned SQLite settings database, a
 * countdown latch, blank-string defaults, sentence casing and URL splitting.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using log4net;
using PluginCore.Utilities;
using Xunit;

namespace Obbevel.Tests
{
    public class PluginCoreTests
    {
        static readonly ILog log = LogManager.GetLogger(typeof(PluginCoreTests));
        /// <summary>
        /// The schema holds the settings table and the version_info table that the version row is
        /// written into.
        /// </summary>
        const string Ddl = @"CREATE TABLE [settings] ([name] VARCHAR(40) UNIQUE NOT NULL, [value] VARCHAR(260) NULL);
            CREATE TABLE [version_info] ([version_number] INTEGER UNIQUE NOT NULL, [ddl_query] TEXT NOT NULL);";

        [Fact]
        public void DatabaseSchemaCheckPassesOnlyForItsVersionAndAnExistingFile()
        {
            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "s.db3");
                DatabaseUtils.CreateSettingsDatabase(file, Ddl, 3, log);

                Assert.True(File.Exists(file));
                Assert.True(DatabaseUtils.IsDatabaseSchemaOk(file, 3));
                // A database made for version 3 fails the check for version 4, and a missing file
                // gives false.
                Assert.False(DatabaseUtils.IsDatabaseSchemaOk(file, 4));
                Assert.False(DatabaseUtils.IsDatabaseSchemaOk(Path.Combine(dir.Path, "missing.db3"), 3));
            }
        }

        [Fact]
        public void DatabaseWhoseDdlFailsIsRemoved()
        {
            using (var dir = new TempDir())
            {
                string file = Path.Combine(dir.Path, "bad.db3");
                // No version_info table: the version row cannot be written.
                DatabaseUtils.CreateSettingsDatabase(file, "CREATE TABLE [x] ([a] INTEGER);", 1, log);
                // When the version row cannot be written, the partly created file is deleted.
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void LatchOpensWhenItsCountIsDone()
        {
            var latch = new CountDownLatch(2);
            latch.Signal();
            // One signal is still owed, so Wait is still blocked after 200 ms.
            Assert.False(Task.Run(() => latch.Wait()).Wait(200));
            latch.Signal();
            Assert.True(Task.Run(() => latch.Wait()).Wait(5000));
            // With nothing to count, Wait returns at once.
            Assert.True(Task.Run(() => new CountDownLatch(0).Wait()).Wait(5000));
        }

        [Fact]
        public void StringUtilFallsBackOnBlankAndSplitsSentences()
        {
            Assert.Equal("def", StringUtil.GetOrDefault(null, "def"));
            // Whitespace-only text counts as blank, but text with spaces around it comes back
            // untrimmed.
            Assert.Equal("def", StringUtil.GetOrDefault("   ", "def"));
            Assert.Equal(" x ", StringUtil.GetOrDefault(" x ", "def"));
            // Words are split before each capital and before the run of digits.
            Assert.Equal("Max Items 2", StringUtil.ToSentenceCase("MaxItems2"));
        }

        [Fact]
        public void WebSplitsUrls()
        {
            Assert.Equal("http://en.wikipedia.org", Web.Url2Domain("http://en.wikipedia.org/w/index.php?search="));
            // The host drops the scheme and port; the domain on the line above keeps the scheme
            // but drops the path and query.
            Assert.Equal("en.wikipedia.org", Web.Url2Host("http://en.wikipedia.org:8080/w/index.php"));
            Assert.Throws<UriFormatException>(() => Web.Url2Domain("no url"));
        }
    }
}
