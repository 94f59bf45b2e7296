/*
 * Tests the command bar as a user drives it. One test types each special word, checks that its
 * single result is named after it, runs the last one and checks that the bar minimizes and then
 * restores. The other runs a piped query, then applies a generated skin under a German culture. It
 * checks the sizes, positions, font and colours the skin sets, then checks that invalid values
 * fall back to the defaults. It finally restores the default skin.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using UI.CustomForms;
using UI.Utilities;
using Xunit;

namespace Obbevel.Tests
{
    public class BarTests
    {
        public BarTests()
        {
            Ui.Prepare();
        }

        [Fact]
        public void SpecialWordsShowTheirResult()
        {
            CommandLineForm bar = Ui.Bar;
            // The results of a query still waiting for the bar do not replace a special word's.
            bar.CommandTextBox.Text = "websearch x";
            Thread.Sleep(500);
            foreach (string word in new[] { "exit", "settings", "help", " HIDE " })
            {
                // The expected name is the word trimmed, lowercased and capitalised: " HIDE "
                // becomes "hide", then "Hide", and "exit" becomes "Exit".
                Ui.Type(word, () => Ui.Results.Results.Count == 1 && Ui.Results.Results[0].Name == word.Trim().ToLower().Substring(0, 1).ToUpper() + word.Trim().ToLower().Substring(1));
            }
            // The remaining result belongs to the last word typed, " HIDE ", and selecting it
            // minimizes the bar and clears its text.
            Ui.Results.SelectedIndex = 0;
            bar.ResultItemSelected(false);
            Assert.Equal(FormWindowState.Minimized, bar.WindowState);
            Assert.Equal("", bar.CommandText);
            bar.ToggleVisibility();
            Assert.Equal(FormWindowState.Normal, bar.WindowState);
        }

        [Fact]
        public void QueryShowsResultsAndColoursNone()
        {
            CommandLineForm bar = Ui.Bar;
            Ui.Type("websearch x | grep wiki", () => Ui.Results.Results.Count == 1 && Ui.Results.Visible);
            // The asserted text uses typographic quotation marks, so plain quotes would not match.
            Assert.Equal("Search Wikipedia for “x”", Ui.Results.Results[0].Name);

            var skinner = new Skinner(bar);
            Directory.CreateDirectory(PathHelper.SkinsDir);
            try
            {
                // The bar's size follows this 500 by 60 image, as the assert on bar.Size checks
                // later.
                using (var image = new Bitmap(500, 60))
                    image.Save(Path.Combine(PathHelper.SkinsDir, "test.skin"), System.Drawing.Imaging.ImageFormat.Png);
                // Spaces around "=" are allowed. editbox.width appears twice, and the later value,
                // 300, is the one that takes effect.
                File.WriteAllLines(Path.Combine(PathHelper.SkinsDir, "test.ini"), new[] {
                    "editbox.width=250", "editbox.x = 50", "editbox.font.size=12.5", "results.window.offset=20", "no.results.color=Red", "editbox.width=300" });
                Assert.True(skinner.SkinFileExists("test"));
                // The ini's numbers are read alike in every culture.
                var culture = Thread.CurrentThread.CurrentCulture;
                // German formatting uses a comma as the decimal separator, so reading "12.5" as
                // 12.5 here shows the parse does not depend on culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    skinner.Apply("test");
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.Equal(new Size(500, 60), bar.Size);
                Assert.Equal(300, bar.CommandTextBox.Width);
                Assert.Equal(50, bar.CommandTextBox.Left);
                Assert.Equal(12.5f, bar.CommandTextBox.Font.Size);
                Assert.Equal(20, bar.ResultsWindowOffset);
                // A query with no results turns the text box red, the no.results.color, and the
                // next query with results restores the Window colour.
                Ui.Type("launch zzzz", () => bar.CommandTextBox.BackColor.ToArgb() == Color.Red.ToArgb());
                Ui.Type("launch", () => bar.CommandTextBox.BackColor.ToArgb() == SystemColors.Window.ToArgb());

                // Bad values fall back to the defaults.
                File.WriteAllLines(Path.Combine(PathHelper.SkinsDir, "test.ini"), new[] {
                    "editbox.width=wide", "editbox.x=", "editbox.font.size=big", "results.window.offset=500", "no.results.color=#xyz" });
                skinner.Apply("test");
                // Every value is invalid or rejected: a width of 460, a left of 20, a font size of
                // 10.5 and an offset of 10 are used instead, and the offset of 500 is not
                // accepted.
                Assert.Equal(460, bar.CommandTextBox.Width);
                Assert.Equal(20, bar.CommandTextBox.Left);
                Assert.Equal(10.5f, bar.CommandTextBox.Font.Size);
                Assert.Equal(10, bar.ResultsWindowOffset);
                Ui.Type("launch zzzzz", () => !Ui.Results.Visible);
                // "#xyz" is not a colour, so with no results the box is expected to keep the
                // Window colour for the whole 500 milliseconds.
                Assert.False(Ui.Pump(() => bar.CommandTextBox.BackColor.ToArgb() != SystemColors.Window.ToArgb(), 500));
            }
            finally
            {
                // The skins folder is removed before the default skin is applied, so the test
                // leaves no files behind.
                Directory.Delete(PathHelper.SkinsDir, true);
                skinner.Apply(UI.GlobalConstants.DEFAULT_SKIN_NAME);
            }
            // With the default skin back, the bar is expected to measure 645 by 80 and the text
            // box 433 wide.
            Assert.Equal(new Size(645, 80), bar.Size);
            Assert.Equal(433, bar.CommandTextBox.Width);
        }
    }
}
