using System;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;

namespace UI.ObbevelForms
{
	partial class AboutForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox logoImage;
		private System.Windows.Forms.LinkLabel officialSiteLink;
		private System.Windows.Forms.Label copyrightLabel;
		private System.Windows.Forms.Label taglineLabel;
		private System.Windows.Forms.Label appLabel;
		
		/// <summary>
		/// Disposes resources used by the control.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.appLabel = new System.Windows.Forms.Label();
			this.taglineLabel = new System.Windows.Forms.Label();
			this.copyrightLabel = new System.Windows.Forms.Label();
			this.officialSiteLink = new System.Windows.Forms.LinkLabel();
			this.logoImage = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.logoImage)).BeginInit();
			this.SuspendLayout();
			// 
			// appLabel
			// 
			this.appLabel.Location = new System.Drawing.Point(12, 320);
			this.appLabel.Name = "appLabel";
			this.appLabel.Size = new System.Drawing.Size(294, 18);
			this.appLabel.TabIndex = 0;
			this.appLabel.Text = "Program Version (Build)";
			// 
			// taglineLabel
			// 
			this.taglineLabel.Location = new System.Drawing.Point(12, 338);
			this.taglineLabel.Name = "taglineLabel";
			this.taglineLabel.Size = new System.Drawing.Size(294, 18);
			this.taglineLabel.TabIndex = 0;
			this.taglineLabel.Text = "Ultimate multi-purpose productivity tool";
			// 
			// copyrightLabel
			// 
			this.copyrightLabel.Location = new System.Drawing.Point(12, 356);
			this.copyrightLabel.Name = "copyrightLabel";
			this.copyrightLabel.Size = new System.Drawing.Size(294, 18);
			this.copyrightLabel.TabIndex = 0;
			this.copyrightLabel.Text = "Copyright statement";
			// 
			// officialSiteLink
			// 
			this.officialSiteLink.AutoSize = true;
			this.officialSiteLink.Location = new System.Drawing.Point(13, 374);
			this.officialSiteLink.Name = "officialSiteLink";
			this.officialSiteLink.Size = new System.Drawing.Size(71, 13);
			this.officialSiteLink.TabIndex = 1;
			this.officialSiteLink.TabStop = true;
			this.officialSiteLink.Text = "Website URL";
			this.officialSiteLink.VisitedLinkColor = System.Drawing.Color.Blue;
			this.officialSiteLink.Click += new System.EventHandler(this.OfficialSiteLinkClick);
			// 
			// logoImage
			// 
			this.logoImage.Image = ((System.Drawing.Image)(resources.GetObject("logoImage.Image")));
			this.logoImage.Location = new System.Drawing.Point(13, 12);
			this.logoImage.Name = "logoImage";
			this.logoImage.Size = new System.Drawing.Size(293, 293);
			this.logoImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.logoImage.TabIndex = 2;
			this.logoImage.TabStop = false;
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(318, 402);
			this.Controls.Add(this.logoImage);
			this.Controls.Add(this.officialSiteLink);
			this.Controls.Add(this.copyrightLabel);
			this.Controls.Add(this.taglineLabel);
			this.Controls.Add(this.appLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.Deactivate += new System.EventHandler(this.AboutFormDeactivate);
			((System.ComponentModel.ISupportInitialize)(this.logoImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
