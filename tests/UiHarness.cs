using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UI;
using UI.Controls;
using UI.CustomForms;

namespace Obbevel.Tests
{
    /// <summary>
    /// The program as Program.Main joins it, on a data folder of its own: plugins loaded from the
    /// plugin folder (LocalSearch disabled, so that no drive is scanned), and one command bar.
    /// </summary>
    static class Ui
    {
        public static readonly string ConfigHome;
        static CommandLineForm bar;

        static Ui()
        {
            ConfigHome = Path.Combine(Path.GetTempPath(), "obbevel-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            // As Program's static constructor does before anything else.
            UI.Utilities.PathHelper.PrepareDataDir();
        }

        /// <summary>Points the program's data folder at this harness's folder.</summary>
        public static void Prepare()
        {
        }

        public static void Plugins()
        {
            ProgramSettings settings = GlobalServices.Instance.ProgramSettings;
            settings.DisabledPlugins = new List<string> { "LocalSearch" };
            settings.DefaultCommand = "launch";
            GlobalServices.Instance.PluginService.ReloadPlugins();
        }

        public static CommandLineForm Bar
        {
            get
            {
                if (bar == null)
                {
                    Plugins();
                    bar = new CommandLineForm();
                    typeof(Program).GetField("cmdLineForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, bar);
                    bar.Show();
                    Pump(() => false, 200);
                }
                return bar;
            }
        }

        public static ResultBox Results
        {
            get { return Bar.OwnedForms.OfType<ResultForm>().Single().ResultBox; }
        }

        /// <summary>Types the text into the bar, then runs the message loop until the condition holds.</summary>
        public static void Type(string text, Func<bool> until)
        {
            Bar.CommandTextBox.Text = text;
            if (!Pump(until, 20000)) throw new TimeoutException("The bar did not answer \"" + text + "\": " + Bar.CommandText + " / " + string.Join(",", Results.Results.Select(r => r.Name)));
        }

        public static bool Pump(Func<bool> until, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (until()) return true;
                Thread.Sleep(10);
            }
            return until();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
