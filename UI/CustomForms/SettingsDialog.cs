/*
 * Edits the program settings and each plugin's settings panel in one dialog that is hidden rather
 * than closed, so the same instance is reused. Every time it becomes visible, LoadValues rebuilds
 * all controls from ProgramSettings and the plugin service. OK writes the controls back, saves,
 * and has each loaded plugin store its own settings. It then rebinds the hotkey, applies the skin,
 * and either reloads the plugins or refreshes the completion box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PluginCore;
using UI.ObbevelForms;
using UI.Utilities;

namespace UI.CustomForms {
    /// <summary>
    /// The settings window: the program's settings and every plugin's own panel. OK saves and applies
    /// them; Cancel and closing keep them as they were. The bar shows the same window again.
    /// </summary>
    public partial class SettingsDialog : Form {
        private readonly CommandLineForm commandLineForm;

        public SettingsDialog(CommandLineForm commandLineForm) {
            InitializeComponent();
            this.commandLineForm = commandLineForm;
            // The instance registers itself so that other code reaches this one dialog through the
            // form registry.
            GlobalServices.Instance.FormRegistry.SettingsDialog = this;
            // The empty modifier is index 0, which LoadValues falls back to when the stored
            // modifier matches no entry.
            modifierBox.Items.AddRange(new object[] {
                KeySettings.EMPTY_MODIFIER, KeySettings.ALT_MODIFIER, KeySettings.SHIFT_MODIFIER,
                KeySettings.CTRL_MODIFIER, KeySettings.WIN_MODIFIER });
            foreach (string name in Enum.GetNames(typeof(Keys))) {
                if (!keyBox.Items.Contains(name)) {
                    keyBox.Items.Add(name);
                }
            }
        }

        /// <summary>
        /// Reloading on every show discards edits that were left behind by Cancel or by closing the
        /// window.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            if (Visible) {
                LoadValues();
            }
        }

        private void LoadValues() {
            ProgramSettings settings = GlobalServices.Instance.ProgramSettings;
            // A null modifier maps to the empty one. An unknown string leaves SelectedIndex at -1,
            // and the next check then picks index 0.
            modifierBox.SelectedItem = settings.KeySettings.Modifier ?? KeySettings.EMPTY_MODIFIER;
            if (modifierBox.SelectedIndex < 0) {
                modifierBox.SelectedIndex = 0;
            }
            try {
                // Case-insensitive parsing followed by ToString turns a stored "f12" into the
                // listed name "F12". A null or unknown key throws, and Escape is selected instead.
                keyBox.SelectedItem = Enum.Parse(typeof(Keys), settings.KeySettings.Key, true).ToString();
            } catch (Exception) {
                keyBox.SelectedItem = Keys.Escape.ToString();
            }

            // Lists the default skin first, then each .skin file name without its extension. It
            // then adds a non-empty current skin name even if its file is gone, so the saved
            // choice can still be selected.
            skinBox.Items.Clear();
            skinBox.Items.Add(GlobalConstants.DEFAULT_SKIN_NAME);
            if (Directory.Exists(PathHelper.SkinsDir)) {
                foreach (string skin in Directory.GetFiles(PathHelper.SkinsDir, "*.skin")) {
                    AddOnce(skinBox, Path.GetFileNameWithoutExtension(skin));
                }
            }
            AddOnce(skinBox, settings.SkinName);
            skinBox.SelectedItem = settings.SkinName;

            highlightColorPanel.BackColor = settings.HighlightColor;
            boldBox.Checked = settings.CommandFontStyleBold;
            italicBox.Checked = settings.CommandFontStyleItalic;

            defaultCommandBox.Items.Clear();
            // The choices are the aliases of the enabled plugins, plus the saved default command
            // so that it stays selectable.
            foreach (PluginWrapper pw in GlobalServices.Instance.PluginService.EnabledPlugins) {
                AddOnce(defaultCommandBox, PluginService.Alias(pw.Instance));
            }
            AddOnce(defaultCommandBox, settings.DefaultCommand);
            defaultCommandBox.SelectedItem = settings.DefaultCommand;

            // The host is cleared because the list is rebuilt with no selection. A row is checked
            // unless its plugin's name is in DisabledPlugins, and its Tag keeps the plugin
            // instance for the selection handler and for OK.
            pluginPanelHost.Controls.Clear();
            pluginList.Items.Clear();
            foreach (PluginWrapper pw in GlobalServices.Instance.PluginService.LoadedPlugins) {
                ListViewItem item = new ListViewItem(new string[] { pw.Instance.Name, pw.Instance.Description, pw.Instance.Author });
                item.Checked = !settings.DisabledPlugins.Contains(pw.Instance.Name);
                item.Tag = pw.Instance;
                pluginList.Items.Add(item);
            }
        }

        /// <summary>
        /// Skips null or empty values and values already in the box.
        /// </summary>
        private static void AddOnce(ComboBox box, string value) {
            if (!String.IsNullOrEmpty(value) && !box.Items.Contains(value)) {
                box.Items.Add(value);
            }
        }

        /// <summary>
        /// With MultiSelect off, at most one row is selected. Its plugin's panel fills the host
        /// only if the instance implements ICustomSettingsPanelProvider; otherwise the host stays
        /// empty.
        /// </summary>
        private void PluginListSelectedIndexChanged(object sender, EventArgs e) {
            pluginPanelHost.Controls.Clear();
            if (pluginList.SelectedItems.Count == 0) {
                return;
            }
            ICustomSettingsPanelProvider provider = pluginList.SelectedItems[0].Tag as ICustomSettingsPanelProvider;
            if (provider != null) {
                Panel panel = provider.GetCustomSettingsPanel();
                panel.Dock = DockStyle.Fill;
                pluginPanelHost.Controls.Add(panel);
            }
        }

        private void HighlightColorButtonClick(object sender, EventArgs e) {
            // The panel holds the pending colour. It is copied into the settings only when OK is
            // clicked.
            colorDialog.Color = highlightColorPanel.BackColor;
            if (colorDialog.ShowDialog(this) == DialogResult.OK) {
                highlightColorPanel.BackColor = colorDialog.Color;
            }
        }

        private void AboutButtonClick(object sender, EventArgs e) {
            using (AboutForm about = new AboutForm()) {
                about.ShowDialog(this);
            }
        }

        private void OkButtonClick(object sender, EventArgs e) {
            ProgramSettings settings = GlobalServices.Instance.ProgramSettings;
            PluginService pluginService = GlobalServices.Instance.PluginService;

            settings.KeySettings = new KeySettings(modifierBox.SelectedItem, keyBox.SelectedItem);
            settings.SkinName = (string)skinBox.SelectedItem;
            settings.HighlightColor = highlightColorPanel.BackColor;
            settings.CommandFontStyleBold = boldBox.Checked;
            settings.CommandFontStyleItalic = italicBox.Checked;
            // With nothing selected, the saved default command is kept.
            if (defaultCommandBox.SelectedItem != null) {
                settings.DefaultCommand = (string)defaultCommandBox.SelectedItem;
            }

            // Plugins that are not loaded keep their place in the list.
            List<string> disabled = settings.DisabledPlugins.FindAll(delegate(string name) {
                // Keeps only the names that match no loaded plugin. The unchecked loaded plugins
                // are then appended below.
                return pluginService.LoadedPlugins.Find(delegate(PluginWrapper pw) { return pw.Instance.Name == name; }) == null;
            });
            foreach (ListViewItem item in pluginList.Items) {
                if (!item.Checked) {
                    disabled.Add(((IPlugin)item.Tag).Name);
                }
            }
            // Compares the new list with the old one as sets. Old [A,B] and new [A,C] have equal
            // counts, but C is missing from the old list, so the result is true. A change in order
            // alone gives false.
            bool pluginsChanged = disabled.Count != settings.DisabledPlugins.Count ||
                !disabled.TrueForAll(delegate(string name) { return settings.DisabledPlugins.Contains(name); });
            settings.DisabledPlugins = disabled;
            settings.SaveSettings();

            // Each plugin that has a panel first copies the panel's values into its own settings.
            // Then every loaded plugin stores its settings in DataDir.
            foreach (PluginWrapper pw in pluginService.LoadedPlugins) {
                if (pw.Instance is ICustomSettingsPanelProvider) {
                    ((ICustomSettingsPanelProvider)pw.Instance).UpdateSettingsFromPanel();
                }
                pw.Instance.StoreSettings(PathHelper.DataDir);
            }

            Program.BindHotKey(settings.KeySettings.ToHotkey());
            new Skinner(commandLineForm).Apply(settings.SkinName);
            // Changing which plugins are disabled needs a full reload. Otherwise refreshing the
            // completion box is enough.
            if (pluginsChanged) {
                pluginService.ReloadPlugins();
            } else {
                GlobalServices.Instance.CompletionService.UpdateCompletionBox();
            }
            Hide();
            commandLineForm.CommandTextBox.Focus();
        }

        private void CancelButtonClick(object sender, EventArgs e) {
            Hide();
            commandLineForm.CommandTextBox.Focus();
        }

        /// <summary>
        /// A user close is cancelled and turned into Hide. Other close reasons let the form close.
        /// </summary>
        private void SettingsDialogFormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                Hide();
                commandLineForm.CommandTextBox.Focus();
            }
        }
    }
}
