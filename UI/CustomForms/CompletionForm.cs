/*
 * Builds a borderless window, kept out of the taskbar, that holds one CompletionBox filling its
 * whole client area. A double-click on the box is passed on to
 * CommandLineForm.CompletionItemSelected, and the property hands the box to callers that fill it.
 */
using System.Drawing;
using System.Windows.Forms;
using UI.Controls;

namespace UI.CustomForms
{
    /// <summary>
    /// The borderless window under the caret that lists the commands and filters.
    /// </summary>
    public class CompletionForm : Form
    {
        private readonly CompletionBox completionBox;

        public CompletionForm(CommandLineForm commandLineForm)
        {
            completionBox = new CompletionBox();
            completionBox.Dock = DockStyle.Fill;
            completionBox.IntegralHeight = false;
            completionBox.DoubleClick += delegate { commandLineForm.CompletionItemSelected(); };

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // With IntegralHeight off, the box fills this height exactly: eight rows plus 4
            // pixels, so an ItemHeight of 13 gives 108.
            ClientSize = new Size(200, completionBox.ItemHeight * 8 + 4);
            Text = "Completion - Obbevel";
            Controls.Add(completionBox);
        }

        public CompletionBox CompletionBox
        {
            get { return completionBox; }
        }
    }
}
