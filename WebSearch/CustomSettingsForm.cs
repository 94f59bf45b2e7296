/*
 * Edits the SearchQuery and CommandAlias of a WebSearchSettings object: the constructor copies
 * both into text boxes, GetPanel hands out the docked panel holding those controls, and
 * UpdateSettingsObject copies the edited text back.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace WebSearch
{
	public class CustomSettingsForm : Form
	{
		#region Fields

		private readonly WebSearchSettings webSearchSettingsObject;
		private IContainer components;
		private Label commandAliasLabel;
		private TextBox searchEngineQueryText;
		private TextBox commandAliasBox;
		private Label searchEngineQueryLabel;
		private Panel customSettingsPanel;

		#endregion

		#region Constructor

		public CustomSettingsForm(WebSearchSettings settings)
		{
			// Must run before the text assignments below, since it creates the text boxes they
			// write to.
			InitializeComponent();
			// Save a reference to the settings object:
			this.webSearchSettingsObject = settings;
			this.searchEngineQueryText.Text = this.webSearchSettingsObject.SearchQuery;
			this.commandAliasBox.Text = this.webSearchSettingsObject.CommandAlias;
		}

		#endregion

		#region Methods

		public Panel GetPanel()
		{
			return this.customSettingsPanel;
		}

		/// <summary>
		/// Edits reach the settings object only when this is called; typing in the boxes alone
		/// changes nothing.
		/// </summary>
		public void UpdateSettingsObject()
		{
			this.webSearchSettingsObject.SearchQuery = this.searchEngineQueryText.Text;
			this.webSearchSettingsObject.CommandAlias = this.commandAliasBox.Text;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.customSettingsPanel = new Panel();
			this.commandAliasBox = new TextBox();
			this.searchEngineQueryText = new TextBox();
			this.commandAliasLabel = new Label();
			this.searchEngineQueryLabel = new Label();
			this.customSettingsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// customSettingsPanel
			// 
			this.customSettingsPanel.Controls.Add(this.commandAliasBox);
			this.customSettingsPanel.Controls.Add(this.searchEngineQueryText);
			this.customSettingsPanel.Controls.Add(this.commandAliasLabel);
			this.customSettingsPanel.Controls.Add(this.searchEngineQueryLabel);
			this.customSettingsPanel.Dock = DockStyle.Fill;
			this.customSettingsPanel.Location = new Point(0, 0);
			this.customSettingsPanel.Name = "customSettingsPanel";
			this.customSettingsPanel.Size = new Size(401, 298);
			this.customSettingsPanel.TabIndex = 0;
			// 
			// commandAliasBox
			// 
			this.commandAliasBox.Anchor = ((((AnchorStyles.Top | AnchorStyles.Left)
									| AnchorStyles.Right)));
			this.commandAliasBox.Location = new Point(147, 12);
			this.commandAliasBox.Name = "commandAliasBox";
			this.commandAliasBox.Size = new Size(251, 20);
			this.commandAliasBox.TabIndex = 1;
			// 
			// searchEngineQueryText
			// 
			this.searchEngineQueryText.Anchor = ((((AnchorStyles.Top | AnchorStyles.Left)
									| AnchorStyles.Right)));
			this.searchEngineQueryText.Location = new Point(147, 38);
			this.searchEngineQueryText.Name = "searchEngineQueryText";
			this.searchEngineQueryText.Size = new Size(251, 20);
			this.searchEngineQueryText.TabIndex = 1;
			// 
			// commandAliasLabel
			// 
			this.commandAliasLabel.Location = new Point(3, 15);
			this.commandAliasLabel.Name = "commandAliasLabel";
			this.commandAliasLabel.Size = new Size(122, 19);
			this.commandAliasLabel.TabIndex = 0;
			this.commandAliasLabel.Text = "Command Alias";
			// 
			// searchEngineQueryLabel
			// 
			this.searchEngineQueryLabel.Location = new Point(3, 41);
			this.searchEngineQueryLabel.Name = "searchEngineQueryLabel";
			this.searchEngineQueryLabel.Size = new Size(122, 19);
			this.searchEngineQueryLabel.TabIndex = 0;
			this.searchEngineQueryLabel.Text = "Search Engine Query";
			// 
			// CustomSettingsForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(401, 298);
			this.Controls.Add(this.customSettingsPanel);
			this.Name = "CustomSettingsForm";
			this.Text = "CustomSettingsForm";
			this.customSettingsPanel.ResumeLayout(false);
			this.customSettingsPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
