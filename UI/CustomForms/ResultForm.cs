/*
 * Builds the borderless results window that hosts one ResultBox and sends its mouse actions back
 * to CommandLineForm. A left double-click runs ResultItemSelected(false). A right click first
 * selects the row under the pointer and then reports it through ResultItemRightClick. The window
 * is as wide as the bar at construction time and tall enough for five rows.
 */
using System.Drawing;
using System.Windows.Forms;
using UI.Controls;

namespace UI.CustomForms
{
    /// <summary>
    /// The borderless window under the bar that lists the results.
    /// </summary>
    public class ResultForm : Form
    {
        private const int VISIBLE_ITEMS = 5;

        private readonly CommandLineForm commandLineForm;
        private readonly ResultBox resultBox;

        public ResultForm(CommandLineForm commandLineForm)
        {
            this.commandLineForm = commandLineForm;

            resultBox = new ResultBox();
            resultBox.Dock = DockStyle.Fill;
            resultBox.LittleFont = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            // Each row holds one line of the box's own font and one line of the smaller font, plus
            // 2 pixels.
            resultBox.ItemHeight = resultBox.Font.Height + resultBox.LittleFont.Height + 2;
            resultBox.MouseDoubleClick += delegate(object sender, MouseEventArgs e) {
                if (e.Button == MouseButtons.Left)
                    commandLineForm.ResultItemSelected(false);
            };
            resultBox.MouseUp += delegate(object sender, MouseEventArgs e) {
                if (e.Button != MouseButtons.Right)
                    return;
                // A right click on empty space finds no item and does nothing. On a row, it
                // selects that row first, so SelectedItem is the clicked row when it is handed on.
                ListViewItem item = resultBox.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    resultBox.SelectedIndex = item.Index;
                    commandLineForm.ResultItemRightClick(this, resultBox.SelectedItem, e);
                }
            };

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // The width is read only here, so a later change to the bar's width does not resize
            // this window. An ItemHeight of 30 gives 30 * 5 + 4 = 154 pixels.
            ClientSize = new Size(commandLineForm.Width, resultBox.ItemHeight * VISIBLE_ITEMS + 4);
            Text = "Results - Obbevel";
            Controls.Add(resultBox);
        }

        public ResultBox ResultBox
        {
            get { return resultBox; }
        }

        public CommandLineForm CommandLineForm
        {
            get { return commandLineForm; }
        }
    }
}
