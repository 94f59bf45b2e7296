/*
 * Edits a LauncherSettings object through the controls of a panel. The constructor copies the
 * alias, directories and extensions into the controls, and the add and remove buttons change only
 * the lists shown. UpdateSettingsObject writes everything back into that same object. GetPanel
 * gives out the panel holding the controls, so nothing reaches the settings until
 * UpdateSettingsObject runs.
 */
using System;
using System.Windows.Forms;

namespace Launcher {
	internal class CustomSettingsForm : Form {
		/// <summary>
		/// Kept by reference and changed in place, so whoever holds the same LauncherSettings sees
		/// the saved values.
		/// </summary>
		private readonly LauncherSettings settingsObject;

		public CustomSettingsForm(LauncherSettings settings) {
			InitializeComponent();
			settingsObject = settings;
			commandAliasBox.Text = settingsObject.CommandAlias;
			dirList.Items.Clear();
			foreach (string dir in settingsObject.Directories) {
				dirList.Items.Add(dir);
			}
			extList.Items.Clear();
			foreach (string ext in settingsObject.Extensions) {
				extList.Items.Add(ext);
			}
		}

		public Panel GetPanel() {
			return settingsPanel;
		}

		public void UpdateSettingsObject() {
			// The box is refilled from the object after the trimmed text is stored, so it shows
			// the value the CommandAlias setter actually kept.
			settingsObject.CommandAlias = commandAliasBox.Text.Trim();
			commandAliasBox.Text = settingsObject.CommandAlias;
			// Both lists are rebuilt from the list views, keeping their order and dropping items
			// with empty text.
			settingsObject.Directories.Clear();
			foreach (ListViewItem i in dirList.Items) {
				if (!String.IsNullOrEmpty(i.Text)) {
					settingsObject.Directories.Add(i.Text);
				}
			}
			settingsObject.Extensions.Clear();
			foreach (ListViewItem i in extList.Items) {
				if (!String.IsNullOrEmpty(i.Text)) {
					settingsObject.Extensions.Add(i.Text);
				}
			}
		}

		private void addDirButtonClick(object sender, EventArgs e) {
			if (dirDialog.ShowDialog(this) != DialogResult.OK) return;
			// Folder paths are compared ignoring case, so C:\Tools and c:\tools count as one
			// entry.
			AddUnique(dirList, dirDialog.SelectedPath, StringComparison.OrdinalIgnoreCase);
		}

		private void addExtButtonClick(object sender, EventArgs e) {
			string ext = extBox.Text.Trim();
			if (ext.Length == 0) return;
			// Entries keep the dot, as the index compares them with Path.GetExtension.
			if (!ext.StartsWith(".")) ext = "." + ext;
			// Ordinal comparison keeps .LNK and .lnk as two separate entries.
			AddUnique(extList, ext, StringComparison.Ordinal);
			extBox.Text = "";
		}

		/// <summary>
		/// Does nothing when the text is already listed; otherwise adds it and makes the new item
		/// the only selected one.
		/// </summary>
		private static void AddUnique(ListView list, string text, StringComparison comparison) {
			foreach (ListViewItem i in list.Items) {
				if (String.Equals(i.Text, text, comparison)) return;
			}
			var item = list.Items.Add(text);
			list.SelectedItems.Clear();
			item.Selected = true;
		}

		private void rmDirButtonClick(object sender, EventArgs e) {
			foreach (ListViewItem i in dirList.SelectedItems) {
				dirList.Items.Remove(i);
			}
		}

		private void rmExtButtonClick(object sender, EventArgs e) {
			foreach (ListViewItem i in extList.SelectedItems) {
				extList.Items.Remove(i);
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.settingsPanel = new System.Windows.Forms.Panel();
			this.commandAliasBox = new System.Windows.Forms.TextBox();
			this.dirGroup = new System.Windows.Forms.GroupBox();
			this.dirList = new System.Windows.Forms.ListView();
			this.addDirButton = new System.Windows.Forms.Button();
			this.rmDirButton = new System.Windows.Forms.Button();
			this.extGroup = new System.Windows.Forms.GroupBox();
			this.extList = new System.Windows.Forms.ListView();
			this.extBox = new System.Windows.Forms.TextBox();
			this.addExtButton = new System.Windows.Forms.Button();
			this.rmExtButton = new System.Windows.Forms.Button();
			this.dirDialog = new System.Windows.Forms.FolderBrowserDialog();
			System.Windows.Forms.Label commandAliasLabel = new System.Windows.Forms.Label();
			this.settingsPanel.SuspendLayout();
			this.dirGroup.SuspendLayout();
			this.extGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// commandAliasLabel
			// 
			commandAliasLabel.Location = new System.Drawing.Point(3, 15);
			commandAliasLabel.Name = "commandAliasLabel";
			commandAliasLabel.Size = new System.Drawing.Size(101, 19);
			commandAliasLabel.TabIndex = 0;
			commandAliasLabel.Text = "Command Alias";
			// 
			// commandAliasBox
			// 
			this.commandAliasBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.commandAliasBox.Location = new System.Drawing.Point(147, 12);
			this.commandAliasBox.Name = "commandAliasBox";
			this.commandAliasBox.Size = new System.Drawing.Size(242, 20);
			this.commandAliasBox.TabIndex = 1;
			// 
			// settingsPanel
			// 
			this.settingsPanel.Controls.Add(this.extGroup);
			this.settingsPanel.Controls.Add(this.dirGroup);
			this.settingsPanel.Controls.Add(this.commandAliasBox);
			this.settingsPanel.Controls.Add(commandAliasLabel);
			this.settingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.settingsPanel.Location = new System.Drawing.Point(0, 0);
			this.settingsPanel.Name = "settingsPanel";
			this.settingsPanel.Size = new System.Drawing.Size(392, 296);
			this.settingsPanel.TabIndex = 0;
			// 
			// dirGroup
			// 
			this.dirGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.dirGroup.Controls.Add(this.rmDirButton);
			this.dirGroup.Controls.Add(this.addDirButton);
			this.dirGroup.Controls.Add(this.dirList);
			this.dirGroup.Location = new System.Drawing.Point(3, 41);
			this.dirGroup.Name = "dirGroup";
			this.dirGroup.Size = new System.Drawing.Size(386, 140);
			this.dirGroup.TabIndex = 2;
			this.dirGroup.TabStop = false;
			this.dirGroup.Text = "Directories";
			// 
			// dirList
			// 
			this.dirList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.dirList.HideSelection = false;
			this.dirList.Location = new System.Drawing.Point(6, 19);
			this.dirList.Name = "dirList";
			this.dirList.Size = new System.Drawing.Size(374, 86);
			this.dirList.TabIndex = 3;
			this.dirList.UseCompatibleStateImageBehavior = false;
			this.dirList.View = System.Windows.Forms.View.List;
			// 
			// addDirButton
			// 
			this.addDirButton.Location = new System.Drawing.Point(6, 111);
			this.addDirButton.Name = "addDirButton";
			this.addDirButton.Size = new System.Drawing.Size(75, 23);
			this.addDirButton.TabIndex = 4;
			this.addDirButton.Text = "Add";
			this.addDirButton.UseVisualStyleBackColor = true;
			this.addDirButton.Click += new System.EventHandler(this.addDirButtonClick);
			// 
			// rmDirButton
			// 
			this.rmDirButton.Location = new System.Drawing.Point(87, 111);
			this.rmDirButton.Name = "rmDirButton";
			this.rmDirButton.Size = new System.Drawing.Size(77, 23);
			this.rmDirButton.TabIndex = 5;
			this.rmDirButton.Text = "Remove";
			this.rmDirButton.UseVisualStyleBackColor = true;
			this.rmDirButton.Click += new System.EventHandler(this.rmDirButtonClick);
			// 
			// extGroup
			// 
			this.extGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.extGroup.Controls.Add(this.rmExtButton);
			this.extGroup.Controls.Add(this.addExtButton);
			this.extGroup.Controls.Add(this.extBox);
			this.extGroup.Controls.Add(this.extList);
			this.extGroup.Location = new System.Drawing.Point(3, 187);
			this.extGroup.Name = "extGroup";
			this.extGroup.Size = new System.Drawing.Size(386, 106);
			this.extGroup.TabIndex = 6;
			this.extGroup.TabStop = false;
			this.extGroup.Text = "Extensions";
			// 
			// extList
			// 
			this.extList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.extList.HideSelection = false;
			this.extList.Location = new System.Drawing.Point(6, 19);
			this.extList.Name = "extList";
			this.extList.Size = new System.Drawing.Size(374, 52);
			this.extList.TabIndex = 7;
			this.extList.UseCompatibleStateImageBehavior = false;
			this.extList.View = System.Windows.Forms.View.List;
			// 
			// extBox
			// 
			this.extBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.extBox.Location = new System.Drawing.Point(6, 79);
			this.extBox.Name = "extBox";
			this.extBox.Size = new System.Drawing.Size(75, 20);
			this.extBox.TabIndex = 8;
			// 
			// addExtButton
			// 
			this.addExtButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.addExtButton.Location = new System.Drawing.Point(87, 77);
			this.addExtButton.Name = "addExtButton";
			this.addExtButton.Size = new System.Drawing.Size(75, 23);
			this.addExtButton.TabIndex = 9;
			this.addExtButton.Text = "Add";
			this.addExtButton.UseVisualStyleBackColor = true;
			this.addExtButton.Click += new System.EventHandler(this.addExtButtonClick);
			// 
			// rmExtButton
			// 
			this.rmExtButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.rmExtButton.Location = new System.Drawing.Point(168, 77);
			this.rmExtButton.Name = "rmExtButton";
			this.rmExtButton.Size = new System.Drawing.Size(77, 23);
			this.rmExtButton.TabIndex = 10;
			this.rmExtButton.Text = "Remove";
			this.rmExtButton.UseVisualStyleBackColor = true;
			this.rmExtButton.Click += new System.EventHandler(this.rmExtButtonClick);
			// 
			// dirDialog
			// 
			this.dirDialog.ShowNewFolderButton = false;
			// 
			// CustomSettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(392, 296);
			this.Controls.Add(this.settingsPanel);
			this.Name = "CustomSettingsForm";
			this.Text = "CustomSettingsForm";
			this.settingsPanel.ResumeLayout(false);
			this.settingsPanel.PerformLayout();
			this.dirGroup.ResumeLayout(false);
			this.extGroup.ResumeLayout(false);
			this.extGroup.PerformLayout();
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.Panel settingsPanel;
		private System.Windows.Forms.TextBox commandAliasBox;
		private System.Windows.Forms.GroupBox dirGroup;
		private System.Windows.Forms.ListView dirList;
		private System.Windows.Forms.Button addDirButton;
		private System.Windows.Forms.Button rmDirButton;
		private System.Windows.Forms.GroupBox extGroup;
		private System.Windows.Forms.ListView extList;
		private System.Windows.Forms.TextBox extBox;
		private System.Windows.Forms.Button addExtButton;
		private System.Windows.Forms.Button rmExtButton;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FolderBrowserDialog dirDialog;
	}
}
