using System.Windows.Forms;
using UI.Utilities;
using System;

namespace UI.CustomForms {
    public partial class CommandLineForm : Form {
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
            System.Windows.Forms.ToolStripMenuItem settingsMenuItem;
            System.Windows.Forms.ToolStripMenuItem exitMenuItem;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UI.CustomForms.CommandLineForm));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.iconMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.hideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commandText = new System.Windows.Forms.RichTextBox();
            settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iconMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // settingsMenuItem
            // 
            settingsMenuItem.Name = "settingsMenuItem";
            settingsMenuItem.Size = new System.Drawing.Size(152, 22);
            settingsMenuItem.Text = "&Settings";
            settingsMenuItem.Click += new System.EventHandler(this.SettingsMenuOnClick);
            // 
            // exitMenuItem
            // 
            exitMenuItem.Name = "exitMenuItem";
            exitMenuItem.Size = new System.Drawing.Size(152, 22);
            exitMenuItem.Text = "E&xit";
            exitMenuItem.Click += new System.EventHandler(this.ExitMenuOnClick);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.iconMenu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIconMouseClick);
            // 
            // iconMenu
            // 
            this.iconMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hideMenuItem,
            settingsMenuItem,
            this.helpToolStripMenuItem,
            exitMenuItem});
            this.iconMenu.Name = "iconMenu";
            this.iconMenu.Size = new System.Drawing.Size(153, 114);
            // 
            // hideMenuItem
            // 
            this.hideMenuItem.Name = "hideMenuItem";
            this.hideMenuItem.ShortcutKeyDisplayString = "Win+Esc";
            this.hideMenuItem.Size = new System.Drawing.Size(152, 22);
            this.hideMenuItem.Text = "H&ide";
            this.hideMenuItem.Click += new System.EventHandler(this.hideMenuItemClicked);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.helpToolStripMenuItem.Text = "&Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.HelpToolStripMenuItemClick);
            // 
            // commandText
            // 
            this.commandText.AcceptsTab = true;
            this.commandText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.commandText.DetectUrls = false;
            this.commandText.EnableAutoDragDrop = true;
            this.commandText.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.commandText.Location = new System.Drawing.Point(12, 43);
            this.commandText.Multiline = false;
            this.commandText.Name = "commandText";
            this.commandText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.commandText.Size = new System.Drawing.Size(621, 20);
            this.commandText.TabIndex = 8;
            this.commandText.Text = "";
            this.commandText.Click += new System.EventHandler(this.ClickOutOfCompletion);
            this.commandText.TextChanged += new System.EventHandler(this.CommandLineTextChanged);
            this.commandText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CommandLineKeyDown);
            // 
            // CommandLineForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(645, 80);
            this.ContextMenuStrip = this.iconMenu;
            this.ControlBox = false;
            this.Controls.Add(this.commandText);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1000, 100);
            this.MinimizeBox = false;
            this.Name = "CommandLineForm";
            this.ShowInTaskbar = false;
            this.Text = "Command Line - Obbevel";
            this.TransparencyKey = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(56)))), ((int)(((byte)(182)))));
            this.Deactivate += new System.EventHandler(this.CommandLineFormDeactivated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CommandLineFormFormClosing);
            this.Load += new System.EventHandler(this.CommandLineForm_Load);
            this.Click += new System.EventHandler(this.ClickOutOfCompletion);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommandLineFormMouseDown);
            this.Move += new System.EventHandler(this.MainFormMoved);
            this.Resize += new System.EventHandler(this.MainFormMoved);
            this.iconMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip iconMenu;
        private NotifyIcon notifyIcon;
        private RichTextBox commandText;
        private ToolStripMenuItem hideMenuItem;
    }
}
