using System.Windows.Forms;

namespace UI.CustomForms {
    public partial class SettingsDialog : Form {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Generated Code

        void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label hotkeyLabel;
            System.Windows.Forms.Label skinLabel;
            System.Windows.Forms.Label highlightColorLabel;
            System.Windows.Forms.Label defaultCommandLabel;
            System.Windows.Forms.ColumnHeader nameColumn;
            System.Windows.Forms.ColumnHeader descriptionColumn;
            System.Windows.Forms.ColumnHeader authorColumn;
            this.tabs = new System.Windows.Forms.TabControl();
            this.generalPage = new System.Windows.Forms.TabPage();
            this.pluginsPage = new System.Windows.Forms.TabPage();
            this.modifierBox = new System.Windows.Forms.ComboBox();
            this.keyBox = new System.Windows.Forms.ComboBox();
            this.skinBox = new System.Windows.Forms.ComboBox();
            this.highlightColorPanel = new System.Windows.Forms.Panel();
            this.highlightColorButton = new System.Windows.Forms.Button();
            this.boldBox = new System.Windows.Forms.CheckBox();
            this.italicBox = new System.Windows.Forms.CheckBox();
            this.defaultCommandBox = new System.Windows.Forms.ComboBox();
            this.pluginList = new System.Windows.Forms.ListView();
            this.pluginPanelHost = new System.Windows.Forms.Panel();
            this.aboutButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.colorDialog = new System.Windows.Forms.ColorDialog();
            hotkeyLabel = new System.Windows.Forms.Label();
            skinLabel = new System.Windows.Forms.Label();
            highlightColorLabel = new System.Windows.Forms.Label();
            defaultCommandLabel = new System.Windows.Forms.Label();
            nameColumn = new System.Windows.Forms.ColumnHeader();
            descriptionColumn = new System.Windows.Forms.ColumnHeader();
            authorColumn = new System.Windows.Forms.ColumnHeader();
            this.tabs.SuspendLayout();
            this.generalPage.SuspendLayout();
            this.pluginsPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabs.Controls.Add(this.generalPage);
            this.tabs.Controls.Add(this.pluginsPage);
            this.tabs.Location = new System.Drawing.Point(12, 12);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(420, 400);
            this.tabs.TabIndex = 0;
            // 
            // generalPage
            // 
            this.generalPage.Controls.Add(hotkeyLabel);
            this.generalPage.Controls.Add(this.modifierBox);
            this.generalPage.Controls.Add(this.keyBox);
            this.generalPage.Controls.Add(skinLabel);
            this.generalPage.Controls.Add(this.skinBox);
            this.generalPage.Controls.Add(highlightColorLabel);
            this.generalPage.Controls.Add(this.highlightColorPanel);
            this.generalPage.Controls.Add(this.highlightColorButton);
            this.generalPage.Controls.Add(this.boldBox);
            this.generalPage.Controls.Add(this.italicBox);
            this.generalPage.Controls.Add(defaultCommandLabel);
            this.generalPage.Controls.Add(this.defaultCommandBox);
            this.generalPage.Location = new System.Drawing.Point(4, 22);
            this.generalPage.Name = "generalPage";
            this.generalPage.Padding = new System.Windows.Forms.Padding(3);
            this.generalPage.Size = new System.Drawing.Size(412, 374);
            this.generalPage.TabIndex = 0;
            this.generalPage.Text = "General";
            // 
            // hotkeyLabel
            // 
            hotkeyLabel.Location = new System.Drawing.Point(6, 15);
            hotkeyLabel.Name = "hotkeyLabel";
            hotkeyLabel.Size = new System.Drawing.Size(120, 19);
            hotkeyLabel.Text = "Hotkey";
            // 
            // modifierBox
            // 
            this.modifierBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modifierBox.Location = new System.Drawing.Point(140, 12);
            this.modifierBox.Name = "modifierBox";
            this.modifierBox.Size = new System.Drawing.Size(100, 21);
            this.modifierBox.TabIndex = 1;
            // 
            // keyBox
            // 
            this.keyBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.keyBox.Location = new System.Drawing.Point(250, 12);
            this.keyBox.Name = "keyBox";
            this.keyBox.Size = new System.Drawing.Size(150, 21);
            this.keyBox.TabIndex = 2;
            // 
            // skinLabel
            // 
            skinLabel.Location = new System.Drawing.Point(6, 48);
            skinLabel.Name = "skinLabel";
            skinLabel.Size = new System.Drawing.Size(120, 19);
            skinLabel.Text = "Skin";
            // 
            // skinBox
            // 
            this.skinBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.skinBox.Location = new System.Drawing.Point(140, 45);
            this.skinBox.Name = "skinBox";
            this.skinBox.Size = new System.Drawing.Size(260, 21);
            this.skinBox.TabIndex = 3;
            // 
            // highlightColorLabel
            // 
            highlightColorLabel.Location = new System.Drawing.Point(6, 81);
            highlightColorLabel.Name = "highlightColorLabel";
            highlightColorLabel.Size = new System.Drawing.Size(120, 19);
            highlightColorLabel.Text = "Highlight colour";
            // 
            // highlightColorPanel
            // 
            this.highlightColorPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.highlightColorPanel.Location = new System.Drawing.Point(140, 78);
            this.highlightColorPanel.Name = "highlightColorPanel";
            this.highlightColorPanel.Size = new System.Drawing.Size(40, 21);
            this.highlightColorPanel.TabIndex = 4;
            // 
            // highlightColorButton
            // 
            this.highlightColorButton.Location = new System.Drawing.Point(190, 77);
            this.highlightColorButton.Name = "highlightColorButton";
            this.highlightColorButton.Size = new System.Drawing.Size(75, 23);
            this.highlightColorButton.TabIndex = 5;
            this.highlightColorButton.Text = "Change...";
            this.highlightColorButton.UseVisualStyleBackColor = true;
            this.highlightColorButton.Click += new System.EventHandler(this.HighlightColorButtonClick);
            // 
            // boldBox
            // 
            this.boldBox.Location = new System.Drawing.Point(140, 110);
            this.boldBox.Name = "boldBox";
            this.boldBox.Size = new System.Drawing.Size(120, 19);
            this.boldBox.TabIndex = 6;
            this.boldBox.Text = "Bold commands";
            // 
            // italicBox
            // 
            this.italicBox.Location = new System.Drawing.Point(270, 110);
            this.italicBox.Name = "italicBox";
            this.italicBox.Size = new System.Drawing.Size(130, 19);
            this.italicBox.TabIndex = 7;
            this.italicBox.Text = "Italic commands";
            // 
            // defaultCommandLabel
            // 
            defaultCommandLabel.Location = new System.Drawing.Point(6, 143);
            defaultCommandLabel.Name = "defaultCommandLabel";
            defaultCommandLabel.Size = new System.Drawing.Size(120, 19);
            defaultCommandLabel.Text = "Default command";
            // 
            // defaultCommandBox
            // 
            this.defaultCommandBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.defaultCommandBox.Location = new System.Drawing.Point(140, 140);
            this.defaultCommandBox.Name = "defaultCommandBox";
            this.defaultCommandBox.Size = new System.Drawing.Size(260, 21);
            this.defaultCommandBox.TabIndex = 8;
            // 
            // pluginsPage
            // 
            this.pluginsPage.Controls.Add(this.pluginPanelHost);
            this.pluginsPage.Controls.Add(this.pluginList);
            this.pluginsPage.Location = new System.Drawing.Point(4, 22);
            this.pluginsPage.Name = "pluginsPage";
            this.pluginsPage.Padding = new System.Windows.Forms.Padding(3);
            this.pluginsPage.Size = new System.Drawing.Size(412, 374);
            this.pluginsPage.TabIndex = 1;
            this.pluginsPage.Text = "Plugins";
            // 
            // pluginList
            // 
            this.pluginList.CheckBoxes = true;
            this.pluginList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            nameColumn,
            descriptionColumn,
            authorColumn});
            this.pluginList.Dock = System.Windows.Forms.DockStyle.Top;
            this.pluginList.FullRowSelect = true;
            this.pluginList.HideSelection = false;
            this.pluginList.MultiSelect = false;
            this.pluginList.Name = "pluginList";
            this.pluginList.Size = new System.Drawing.Size(406, 90);
            this.pluginList.TabIndex = 0;
            this.pluginList.UseCompatibleStateImageBehavior = false;
            this.pluginList.View = System.Windows.Forms.View.Details;
            this.pluginList.SelectedIndexChanged += new System.EventHandler(this.PluginListSelectedIndexChanged);
            // 
            // nameColumn
            // 
            nameColumn.Text = "Name";
            nameColumn.Width = 90;
            // 
            // descriptionColumn
            // 
            descriptionColumn.Text = "Description";
            descriptionColumn.Width = 210;
            // 
            // authorColumn
            // 
            authorColumn.Text = "Author";
            authorColumn.Width = 100;
            // 
            // pluginPanelHost
            // 
            this.pluginPanelHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pluginPanelHost.Name = "pluginPanelHost";
            this.pluginPanelHost.TabIndex = 1;
            // 
            // aboutButton
            // 
            this.aboutButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.aboutButton.Location = new System.Drawing.Point(12, 420);
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Size = new System.Drawing.Size(75, 23);
            this.aboutButton.TabIndex = 1;
            this.aboutButton.Text = "&About";
            this.aboutButton.UseVisualStyleBackColor = true;
            this.aboutButton.Click += new System.EventHandler(this.AboutButtonClick);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(276, 420);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(357, 420);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            // 
            // SettingsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(444, 455);
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.aboutButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Settings - Obbevel";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingsDialogFormClosing);
            this.tabs.ResumeLayout(false);
            this.generalPage.ResumeLayout(false);
            this.pluginsPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private TabControl tabs;
        private TabPage generalPage;
        private TabPage pluginsPage;
        private ComboBox modifierBox;
        private ComboBox keyBox;
        private ComboBox skinBox;
        private Panel highlightColorPanel;
        private Button highlightColorButton;
        private CheckBox boldBox;
        private CheckBox italicBox;
        private ComboBox defaultCommandBox;
        private ListView pluginList;
        private Panel pluginPanelHost;
        private Button aboutButton;
        private Button okButton;
        private Button cancelButton;
        private ColorDialog colorDialog;
    }
}
