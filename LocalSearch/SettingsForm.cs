/*
 * Holds a settings panel filled from a LocalSearchSettings object at construction: the command
 * alias, the update interval and the excluded directories. GetPanel hands out the panel, and
 * UpdateSettingsObject writes the edited values back to that same settings object. It then resets
 * the text boxes to what was stored. The Add and Remove buttons edit only the list view until
 * UpdateSettingsObject runs. The Rescan button sends the list view's current directories to the
 * plugin's UpdateIndex and stays disabled until the plugin's callback enables it again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;

namespace LocalSearch {
	internal class SettingsForm : Form {
		private static readonly ILog log = LogManager.GetLogger(typeof(LocalSearch));
		private readonly LocalSearchSettings settingsObject;
		private readonly LocalSearch myPlugin;

		public SettingsForm(LocalSearchSettings settings, LocalSearch plugin) {
			InitializeComponent();
			settingsObject = settings;
			myPlugin = plugin;
			commandAliasBox.Text = settingsObject.CommandAlias;
			updateIntervalBox.Text = settingsObject.UpdateInterval.ToString();
			dirList.Items.Clear();
			foreach (string dir in settingsObject.ExcludeDirectories) {
				dirList.Items.Add(dir);
			}
		}

		public Panel GetPanel() {
			return settingsPanel;
		}

		public void UpdateSettingsObject() {
			settingsObject.CommandAlias = commandAliasBox.Text.Trim();
			commandAliasBox.Text = settingsObject.CommandAlias;
			int interval;
			bool parsed = int.TryParse(updateIntervalBox.Text.Trim(), out interval);
			// A value that fails to parse keeps the old interval, so typing "abc" over 30 leaves
			// 30, and the next line puts 30 back in the box.
			settingsObject.UpdateInterval = parsed ? interval : settingsObject.UpdateInterval;
			updateIntervalBox.Text = settingsObject.UpdateInterval.ToString();
			// The list is rebuilt from the list view, and blank labels are dropped, because
			// LabelEdit lets users clear an entry's text.
			settingsObject.ExcludeDirectories.Clear();
			foreach (ListViewItem i in dirList.Items) {
				if (!String.IsNullOrEmpty(i.Text)) {
					settingsObject.ExcludeDirectories.Add(i.Text);
				}
			}
		}

		private void addDirButtonClick(object sender, EventArgs e) {
			DialogResult result = dirDialog.ShowDialog(this);
			if (result != DialogResult.OK) return;
			bool exists = false;
			foreach (ListViewItem i in dirList.Items) {
				// Paths compare case-insensitively, so "C:\Temp" and "c:\temp" count as one entry
				// and the second is not added.
				if (String.Equals(i.Text, dirDialog.SelectedPath, StringComparison.OrdinalIgnoreCase)) {
					exists = true;
					break;
				}
			}
			if (!exists) {
				var item = dirList.Items.Add(dirDialog.SelectedPath);
				dirList.SelectedItems.Clear();
				item.Selected = true;
			}
		}

		private void rmDirButtonClick(object sender, EventArgs e) {
			foreach (ListViewItem i in dirList.SelectedItems) {
				dirList.Items.Remove(i);
			}
		}

		private void updateIndexButtonClick(object sender, EventArgs e) {
			// The snapshot comes from the list view, not the settings object, so a rescan uses
			// edits that have not been saved yet.
			List<string> newList = new List<string>(dirList.Items.Count);
			foreach (ListViewItem dir in dirList.Items) {
				if (!String.IsNullOrEmpty(dir.Text)) {
					newList.Add(dir.Text);
				}
			}
			updateIndexButton.Enabled = false;
			myPlugin.UpdateIndex(newList, delegate {
				// Invoke moves the re-enable onto the button's UI thread, and the handle and
				// disposal checks skip it if the form has already gone.
				if (updateIndexButton.IsHandleCreated && !updateIndexButton.IsDisposed)
					updateIndexButton.Invoke((LocalSearch.Operation)(() => { updateIndexButton.Enabled = true; }));
			});
		}

		
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds and lays out the controls. The two labels are locals because no other code refers
		/// to them.
		/// </summary>
		private void InitializeComponent() {
			this.settingsPanel = new System.Windows.Forms.Panel();
			this.updateIndexButton = new System.Windows.Forms.Button();
			this.updateIntervalBox = new System.Windows.Forms.TextBox();
			this.dirGroup = new System.Windows.Forms.GroupBox();
			this.rmDirButton = new System.Windows.Forms.Button();
			this.addDirButton = new System.Windows.Forms.Button();
			this.dirList = new System.Windows.Forms.ListView();
			this.commandAliasBox = new System.Windows.Forms.TextBox();
			this.dirDialog = new System.Windows.Forms.FolderBrowserDialog();
			System.Windows.Forms.Label commandAliasLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label updateIntervalLabel = new System.Windows.Forms.Label();
			this.settingsPanel.SuspendLayout();
			this.dirGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// commandAliasLabel
			// 
			commandAliasLabel.Location = new System.Drawing.Point(3, 15);
			commandAliasLabel.Name = "commandAliasLabel";
			commandAliasLabel.Size = new System.Drawing.Size(101, 19);
			commandAliasLabel.TabIndex = 2;
			commandAliasLabel.Text = "Command Alias";
			// 
			// updateIntervalLabel
			// 
			updateIntervalLabel.Location = new System.Drawing.Point(3, 41);
			updateIntervalLabel.Name = "updateIntervalLabel";
			updateIntervalLabel.Size = new System.Drawing.Size(101, 19);
			updateIntervalLabel.TabIndex = 6;
			updateIntervalLabel.Text = "Update Interval";
			// 
			// settingsPanel
			// 
			this.settingsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.settingsPanel.Controls.Add(this.updateIndexButton);
			this.settingsPanel.Controls.Add(this.updateIntervalBox);
			this.settingsPanel.Controls.Add(updateIntervalLabel);
			this.settingsPanel.Controls.Add(this.dirGroup);
			this.settingsPanel.Controls.Add(this.commandAliasBox);
			this.settingsPanel.Controls.Add(commandAliasLabel);
			this.settingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.settingsPanel.Location = new System.Drawing.Point(0, 0);
			this.settingsPanel.Name = "settingsPanel";
			this.settingsPanel.Size = new System.Drawing.Size(392, 296);
			this.settingsPanel.TabIndex = 0;
			// 
			// updateIndexButton
			// 
			this.updateIndexButton.Location = new System.Drawing.Point(147, 64);
			this.updateIndexButton.Name = "updateIndexButton";
			this.updateIndexButton.Size = new System.Drawing.Size(106, 23);
			this.updateIndexButton.TabIndex = 8;
			this.updateIndexButton.Text = "Rescan files";
			this.updateIndexButton.UseVisualStyleBackColor = true;
			this.updateIndexButton.Click += new System.EventHandler(this.updateIndexButtonClick);
			// 
			// updateIntervalBox
			// 
			this.updateIntervalBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left|System.Windows.Forms.AnchorStyles.Right)));
			this.updateIntervalBox.Location = new System.Drawing.Point(147, 38);
			this.updateIntervalBox.Name = "updateIntervalBox";
			this.updateIntervalBox.Size = new System.Drawing.Size(242, 20);
			this.updateIntervalBox.TabIndex = 7;
			// 
			// dirGroup
			// 
			this.dirGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.dirGroup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.dirGroup.Controls.Add(this.rmDirButton);
			this.dirGroup.Controls.Add(this.addDirButton);
			this.dirGroup.Controls.Add(this.dirList);
			this.dirGroup.Location = new System.Drawing.Point(3, 93);
			this.dirGroup.MinimumSize = new System.Drawing.Size(200, 100);
			this.dirGroup.Name = "dirGroup";
			this.dirGroup.Size = new System.Drawing.Size(386, 203);
			this.dirGroup.TabIndex = 9;
			this.dirGroup.TabStop = false;
			this.dirGroup.Text = "Exclude directories";
			// 
			// rmDirButton
			// 
			this.rmDirButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.rmDirButton.Location = new System.Drawing.Point(87, 174);
			this.rmDirButton.Name = "rmDirButton";
			this.rmDirButton.Size = new System.Drawing.Size(77, 23);
			this.rmDirButton.TabIndex = 12;
			this.rmDirButton.Text = "Remove";
			this.rmDirButton.UseVisualStyleBackColor = true;
			this.rmDirButton.Click += new System.EventHandler(this.rmDirButtonClick);
			// 
			// addDirButton
			// 
			this.addDirButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.addDirButton.Location = new System.Drawing.Point(6, 174);
			this.addDirButton.Name = "addDirButton";
			this.addDirButton.Size = new System.Drawing.Size(75, 23);
			this.addDirButton.TabIndex = 11;
			this.addDirButton.Text = "Add";
			this.addDirButton.UseVisualStyleBackColor = true;
			this.addDirButton.Click += new System.EventHandler(this.addDirButtonClick);
			// 
			// dirList
			// 
			this.dirList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.dirList.HideSelection = false;
			this.dirList.LabelEdit = true;
			this.dirList.Location = new System.Drawing.Point(6, 19);
			this.dirList.Name = "dirList";
			this.dirList.ShowGroups = false;
			this.dirList.Size = new System.Drawing.Size(374, 149);
			this.dirList.TabIndex = 10;
			this.dirList.UseCompatibleStateImageBehavior = false;
			this.dirList.View = System.Windows.Forms.View.List;
			// 
			// commandAliasBox
			// 
			this.commandAliasBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left|System.Windows.Forms.AnchorStyles.Right)));
			this.commandAliasBox.Location = new System.Drawing.Point(147, 12);
			this.commandAliasBox.Name = "commandAliasBox";
			this.commandAliasBox.Size = new System.Drawing.Size(242, 20);
			this.commandAliasBox.TabIndex = 6;
			// 
			// dirDialog
			// 
			this.dirDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
			this.dirDialog.ShowNewFolderButton = false;
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(392, 296);
			this.Controls.Add(this.settingsPanel);
			this.Name = "SettingsForm";
			this.Text = "SettingsForm";
			this.settingsPanel.ResumeLayout(false);
			this.settingsPanel.PerformLayout();
			this.dirGroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.Panel settingsPanel;
		private System.Windows.Forms.TextBox commandAliasBox;
		
		private System.Windows.Forms.GroupBox dirGroup;
		private System.Windows.Forms.Button rmDirButton;
		private System.Windows.Forms.Button addDirButton;
		private System.Windows.Forms.ListView dirList;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox updateIntervalBox;
		private System.Windows.Forms.FolderBrowserDialog dirDialog;
		private System.Windows.Forms.Button updateIndexButton;
	}
}
