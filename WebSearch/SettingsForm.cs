/*
 * A WinForms panel edits a WebSearchSettings object. The constructor copies the command alias into
 * a text box and the engine list into a two-column grid. GetPanel hands out the docked panel so it
 * can be hosted elsewhere, and UpdateSettingsObject writes the edited values back. Edits reach the
 * settings object only when UpdateSettingsObject is called.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WebSearch
{
    public class SettingsForm : Form
    {
        readonly WebSearchSettings settings;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        void InitializeComponent()
        {
            this.customSettingsPanel = new System.Windows.Forms.Panel();
            this.searchEngines = new System.Windows.Forms.DataGridView();
            this.commandAliasBox = new System.Windows.Forms.TextBox();
            this.commandAliasLabel = new System.Windows.Forms.Label();
            this.searchEngine = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.searchUrl = new System.Windows.Forms.DataGridViewTextBoxColumn();
            var searchEnginesLabel = new System.Windows.Forms.Label();
            this.customSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchEngines)).BeginInit();
            this.SuspendLayout();
            // 
            // searchEnginesLabel
            // 
            searchEnginesLabel.AutoSize = true;
            searchEnginesLabel.Location = new System.Drawing.Point(12, 48);
            searchEnginesLabel.Name = "searchEnginesLabel";
            searchEnginesLabel.Size = new System.Drawing.Size(81, 13);
            searchEnginesLabel.TabIndex = 3;
            searchEnginesLabel.Text = "Search engines";
            // 
            // customSettingsPanel
            // 
            this.customSettingsPanel.Controls.Add(searchEnginesLabel);
            this.customSettingsPanel.Controls.Add(this.searchEngines);
            this.customSettingsPanel.Controls.Add(this.commandAliasBox);
            this.customSettingsPanel.Controls.Add(this.commandAliasLabel);
            this.customSettingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customSettingsPanel.Location = new System.Drawing.Point(0, 0);
            this.customSettingsPanel.Name = "customSettingsPanel";
            this.customSettingsPanel.Size = new System.Drawing.Size(401, 269);
            this.customSettingsPanel.TabIndex = 0;
            // 
            // searchEngines
            // 
            this.searchEngines.AllowUserToAddRows = false;
            this.searchEngines.AllowUserToDeleteRows = false;
            this.searchEngines.AllowUserToResizeRows = false;
            this.searchEngines.Anchor = ((System.Windows.Forms.AnchorStyles.Top
                        | System.Windows.Forms.AnchorStyles.Bottom
                        | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right));
            this.searchEngines.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.searchEngines.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.searchEngines.BackgroundColor = System.Drawing.SystemColors.Control;
            this.searchEngines.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.searchEngines.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.searchEngines.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.searchEngines.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.searchEngine,
            this.searchUrl});
            this.searchEngines.Location = new System.Drawing.Point(13, 64);
            this.searchEngines.MultiSelect = false;
            this.searchEngines.Name = "searchEngines";
            this.searchEngines.RowHeadersVisible = false;
            this.searchEngines.Size = new System.Drawing.Size(376, 193);
            this.searchEngines.TabIndex = 2;
            // 
            // commandAliasBox
            // 
            this.commandAliasBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.commandAliasBox.Location = new System.Drawing.Point(147, 12);
            this.commandAliasBox.Name = "commandAliasBox";
            this.commandAliasBox.Size = new System.Drawing.Size(251, 20);
            this.commandAliasBox.TabIndex = 1;
            // 
            // commandAliasLabel
            // 
            this.commandAliasLabel.Location = new System.Drawing.Point(10, 15);
            this.commandAliasLabel.Name = "commandAliasLabel";
            this.commandAliasLabel.Size = new System.Drawing.Size(122, 19);
            this.commandAliasLabel.TabIndex = 0;
            this.commandAliasLabel.Text = "Command Alias";
            // 
            // searchEngine
            // 
            this.searchEngine.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.searchEngine.FillWeight = 50F;
            this.searchEngine.HeaderText = "Search engine";
            this.searchEngine.MaxInputLength = 40;
            this.searchEngine.MinimumWidth = 30;
            this.searchEngine.Name = "searchEngine";
            this.searchEngine.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // searchUrl
            // 
            this.searchUrl.FillWeight = 98.47716F;
            this.searchUrl.HeaderText = "Search URL";
            this.searchUrl.MaxInputLength = 512;
            this.searchUrl.Name = "searchUrl";
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 269);
            this.Controls.Add(this.customSettingsPanel);
            this.Name = "SettingsForm";
            this.Text = "CustomSettingsForm";
            this.customSettingsPanel.ResumeLayout(false);
            this.customSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchEngines)).EndInit();
            this.ResumeLayout(false);

        }
        private IContainer components;
        private Label commandAliasLabel;
        private TextBox commandAliasBox;
        private Panel customSettingsPanel;
        private DataGridView searchEngines;
        private DataGridViewTextBoxColumn searchEngine;
        private DataGridViewTextBoxColumn searchUrl;

        /// <summary>
        /// The given object is kept so that UpdateSettingsObject writes into the same instance the
        /// caller passed in.
        /// </summary>
        public SettingsForm(WebSearchSettings s)
        {
            InitializeComponent();
            this.settings = s;

            commandAliasBox.Text = settings.CommandAlias;

            searchEngines.Rows.Clear();
            
            foreach (var engine in settings.SearchEngines)
                searchEngines.Rows.Add(engine.Name, engine.URL);
            // Users cannot add rows, so blank rows are appended until the grid holds at least as
            // many rows as there are default engines; these blank rows are the only free slots for
            // new entries.
            while (WebSearchSettings.DefaultSearchEngines.Count > searchEngines.RowCount)
            {
                searchEngines.Rows.Add();
            }
        }

        public Panel GetPanel()
        {
            return customSettingsPanel;
        }

        public void UpdateSettingsObject()
        {
            settings.CommandAlias = commandAliasBox.Text;
            // The engine list is replaced outright, so every grid row becomes an Engine, including
            // the blank padding rows. For those rows the cell values are null, so Name and URL are
            // null.
            settings.SearchEngines = new List<WebSearchSettings.Engine>();
            foreach (DataGridViewRow row in searchEngines.Rows)
            {
                settings.SearchEngines.Add(new WebSearchSettings.Engine(
                    (string) row.Cells[0].Value,
                    (string) row.Cells[1].Value)
                );
            }
        }

    }
}
