/*
 * Shows an about window with version text taken from the executing assembly, and closes it on
 * losing focus or on a click anywhere but the link; the link opens its own text, then closes the
 * window.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace UI.ObbevelForms
{
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
            string versionString = "Obbevel {0}.{1}.{2} ({3})";
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            appLabel.Text = string.Format(versionString, ver.Major, ver.Minor, ver.Build, ver.Revision);
            copyrightLabel.Text = "© 2012 Contoso Studio";
            officialSiteLink.Text = "http://www.product-site.example/";
            
            // Reusing the deactivate handler makes these clicks close the window too.
            this.Click += new EventHandler(AboutFormDeactivate);
            this.logoImage.Click += new EventHandler(AboutFormDeactivate);
            this.appLabel.Click += new EventHandler(AboutFormDeactivate);
            this.taglineLabel.Click += new EventHandler(AboutFormDeactivate);
            this.copyrightLabel.Click += new EventHandler(AboutFormDeactivate);
        }
        
        void AboutFormDeactivate(object sender, EventArgs e)
        {
            this.Close();
        }
        
        void OfficialSiteLinkClick(object sender, EventArgs e)
        {
            // The link's displayed text is what gets started, so changing that text changes the
            // target.
            Process.Start(officialSiteLink.Text);
            this.Close();
        }
    }
}
