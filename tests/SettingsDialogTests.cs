/*
 * Drives the real settings window through the harness's command bar. Open types "settings",
 * chooses the single result and checks that the dialog is shown. Each test changes controls found
 * by name, confirms with OK or Cancel, and checks both the stored settings and the live bar. It
 * then reopens the dialog to undo its changes, because the bar, its plugins and the settings file
 * are shared between tests.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PluginCore;
using UI;
using UI.CustomForms;
using Xunit;

namespace Obbevel.Tests
{
    public class SettingsDialogTests
    {
        public SettingsDialogTests()
        {
            // Runs the harness's static setup before the bar is first used.
            Ui.Prepare();
        }

        /// <summary>Opens the settings window as the bar does for the "settings" result.</summary>
        static SettingsDialog Open()
        {
            CommandLineForm bar = Ui.Bar;
            // Lets the query of the text left by the last step deliver its results first.
            Ui.Pump(() => false, 500);
            // Waits up to 20 seconds until the only result is the Settings entry.
            Ui.Type("settings", () => Ui.Results.Results.Count == 1 && Ui.Results.Results[0].Name == "Settings");
            Ui.Results.SelectedIndex = 0;
            // Acts as if the selected result were chosen, which opens the dialog.
            bar.ResultItemSelected(false);
            Assert.True(bar.SettingsDialog.Visible);
            return bar.SettingsDialog;
        }

        static ListViewItem PluginItem(SettingsDialog dialog, string name)
        {
            // The plugin list is on the second tab, which is selected before its items are read.
            Ui.Find<TabControl>(dialog, "tabs").SelectedIndex = 1;
            return Ui.Find<ListView>(dialog, "pluginList").Items.Cast<ListViewItem>().Single(i => i.Text == name);
        }

        static void Ok(SettingsDialog dialog)
        {
            Ui.Find<Button>(dialog, "okButton").PerformClick();
            Assert.False(dialog.Visible);
            // Closing with OK also gives focus back to the bar's text box.
            Assert.True(Ui.Bar.CommandTextBox.Focused);
        }

        [Fact]
        public void ProgramSettingsAreSavedAndApplied()
        {
            SettingsDialog dialog = Open();
            Ui.Find<ComboBox>(dialog, "modifierBox").SelectedItem = KeySettings.CTRL_MODIFIER;
            Ui.Find<ComboBox>(dialog, "keyBox").SelectedItem = "F2";
            Ui.Find<Panel>(dialog, "highlightColorPanel").BackColor = Color.Red;
            Ui.Find<CheckBox>(dialog, "boldBox").Checked = false;
            Ui.Find<CheckBox>(dialog, "italicBox").Checked = true;
            Ui.Find<ComboBox>(dialog, "defaultCommandBox").SelectedItem = "websearch";
            // OK saves to the settings database and applies the changes to the running bar.
            Ok(dialog);

            var saved = new ProgramSettings();
            saved.LoadSettings();
            Assert.Equal("Control", saved.KeySettings.Modifier);
            Assert.Equal("F2", saved.KeySettings.Key);
            Assert.Equal(Color.Red.ToArgb(), saved.HighlightColor.ToArgb());
            Assert.False(saved.CommandFontStyleBold);
            Assert.True(saved.CommandFontStyleItalic);
            Assert.Equal("websearch", saved.DefaultCommand);

            CommandLineForm bar = Ui.Bar;
            // The first context menu item shows the new hotkey.
            Assert.Equal("(Control+F2)", ((ToolStripMenuItem)bar.ContextMenuStrip.Items[0]).ShortcutKeyDisplayString);
            // With websearch as the default, the whole of "grep x" goes to it and gives five
            // search results.
            Ui.Type("grep x", () => Ui.Results.Results.Count == 5 && Ui.Results.Results[0].Name == "Search Google for “grep x”");
            bar.CommandTextBox.Select(0, 4);
            // The first four characters, "grep", take the chosen highlight colour and font styles.
            Assert.Equal(Color.Red.ToArgb(), bar.CommandTextBox.SelectionColor.ToArgb());
            Assert.True(bar.CommandTextBox.SelectionFont.Italic);
            Assert.False(bar.CommandTextBox.SelectionFont.Bold);

            // Cancel keeps the settings as they were.
            dialog = Open();
            Ui.Find<ComboBox>(dialog, "keyBox").SelectedItem = "F3";
            Ui.Find<Button>(dialog, "cancelButton").PerformClick();
            // Cancel also returns focus to the bar.
            Assert.True(bar.CommandTextBox.Focused);
            // The live settings still hold F2.
            Assert.Equal("F2", GlobalServices.Instance.ProgramSettings.KeySettings.Key);
            dialog = Open();
            Assert.Equal("F2", Ui.Find<ComboBox>(dialog, "keyBox").SelectedItem);
            // Restores launch as the default command for the other tests.
            Ui.Find<ComboBox>(dialog, "defaultCommandBox").SelectedItem = "launch";
            Ok(dialog);
        }

        [Fact]
        public void UncheckedPluginLeavesThePipeAndCompletion()
        {
            SettingsDialog dialog = Open();
            // Unchecked because the harness disables LocalSearch.
            Assert.False(PluginItem(dialog, "LocalSearch").Checked);
            PluginItem(dialog, "WebSearch").Checked = false;
            Ok(dialog);
            // Unchecking removes the plugin from the enabled list and its alias from completion,
            // while filters such as grep stay.
            Assert.DoesNotContain("WebSearch", GlobalServices.Instance.PluginService.EnabledPlugins.Select(p => p.Instance.Name));
            Assert.DoesNotContain("websearch", GlobalServices.Instance.CompletionService.CommandCompletions.Select(c => c.Label));
            Assert.Contains("grep", GlobalServices.Instance.CompletionService.CommandCompletions.Select(c => c.Label));

            dialog = Open();
            PluginItem(dialog, "WebSearch").Checked = true;
            Ok(dialog);
            // Checking it again brings the alias back into completion.
            Assert.Contains("websearch", GlobalServices.Instance.CompletionService.CommandCompletions.Select(c => c.Label));
        }

        [Fact]
        public void PluginPanelChangesReachThePlugin()
        {
            SettingsDialog dialog = Open();
            PluginItem(dialog, "Launcher").Selected = true;
            Panel host = Ui.Find<Panel>(dialog, "pluginPanelHost");
            // Selecting the plugin shows its own panel inside the host panel, where its alias box
            // is found.
            Ui.Find<TextBox>(host, "commandAliasBox").Text = "run";
            Ok(dialog);

            IPlugin launcher = GlobalServices.Instance.PluginService.LookupPluginByName("Launcher");
            // The new alias reaches both the plugin's settings and the completion list.
            Assert.Equal("run", launcher.Settings.CommandAlias);
            Assert.Contains("run", GlobalServices.Instance.CompletionService.CommandCompletions.Select(c => c.Label));

            dialog = Open();
            PluginItem(dialog, "Launcher").Selected = true;
            // Sets the alias back to launch for the other tests.
            Ui.Find<TextBox>(Ui.Find<Panel>(dialog, "pluginPanelHost"), "commandAliasBox").Text = "launch";
            Ok(dialog);
        }
    }
}
