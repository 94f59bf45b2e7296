/*
 * Runs a borderless single-line command box as a launcher. Each change to the text is parsed into
 * a query and run on a worker thread. The results appear in an owned ResultForm placed under the
 * box, and Tab opens an owned CompletionForm of command names at the caret. The shared State flags
 * completionActive and resultsActive decide where Up, Down, PageUp, PageDown and Return go: to the
 * completion list if it is open, else to the results, else Return runs the query. A user close
 * becomes a hide, and the box comes back through the tray icon, the registered WM_SHOWME message
 * or ToggleVisibility.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PluginCore;
using PluginCore.Utilities;
using UI.CustomForms;
using UI.Shell;
using UI.Special;
using UI.Utilities;
using System.Collections.Generic;
using UI.QueryUtilities;
using System.IO;
using System.Text.RegularExpressions;
using log4net;
using System.Reflection;
using System.Net.Cache;
using System.Net;

namespace UI.CustomForms {
    public partial class CommandLineForm : Form {
        private static readonly ILog log = 
            LogManager.GetLogger(typeof(CommandLineForm));

        /// <summary>
        /// The message id is registered by name with the system, so any process registering the
        /// same string gets the same number; WndProc treats it as a request to show the box.
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");

        public static readonly Keys META_KEY = Keys.Control;

        private SettingsDialog settingsDialog;
        private ResultForm resultForm;
        private CompletionForm completionForm;
        /// <summary>
        /// Shared by every GetFileContent call; NoCacheNoStore makes each update check go to the
        /// server instead of a local cache.
        /// </summary>
        static RequestCachePolicy noCachePolicy =
            new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

        /// <summary>
        /// CommandLineFormMouseDown sends these to fake a left-button press on the caption, so the
        /// window manager drags the borderless form.
        /// </summary>
        public const int
            WM_NCLBUTTONDOWN = 0xA1,

            HT_CAPTION = 0x2;        // caption

        /// <summary>
        /// Returns the caret position in client coordinates; MainFormMoved converts it with
        /// commandText.PointToScreen.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetCaretPos(out Point lpPoint);

        private UpdateCompletionItemsDelegate updateCompletionItemsMethod;

        /// <summary>
        /// The text as of the last handled TextChanged; a change event that leaves the text equal
        /// to it, such as one raised by restyling, runs no new query.
        /// </summary>
        private string lastText;

        /// <summary>
        /// The worker for the newest query; each ExecutePipeBody compares itself with this field so
        /// only the newest worker updates controls.
        /// </summary>
        private Thread executePipeThread;

        /// <summary>
        /// Holds resultsActive and completionActive, which key handling, MainFormMoved and the hide
        /// methods read and set.
        /// </summary>
        private State state = new State();
        
        private ShellMenu shellMenu = new ShellMenu();

        /// <summary>
        /// Gap in pixels between this form's bottom and the result form's top; with Bottom at 300
        /// and the default 10, the result form goes to Y 310.
        /// </summary>
        private int resultsWindowOffset = 10;

        /// <summary>
        /// Color.Empty turns off the no-results background in ExecutePipeBody.
        /// </summary>
        private Color noResultsColor = Color.Empty;

        /// <summary>
        /// Time of the last Deactivate; DateTime.MinValue means none is pending for a tray click to
        /// consume.
        /// </summary>
        private DateTime justDeactivated;

        /// <summary>
        /// Reentrancy guard: ApplyTextStyle changes selection and formatting inside the TextChanged
        /// handler, which can raise TextChanged again.
        /// </summary>
        private bool tbChanged = false;

        /// <summary>
        /// The skin is applied before Load, and the update check runs synchronously on the UI
        /// thread during construction.
        /// </summary>
        public CommandLineForm() {
            InitializeComponent();
            Skinner skinner = new Skinner(this);
            skinner.Apply(GlobalServices.Instance.ProgramSettings.SkinName);
            updateCompletionItemsMethod = new UpdateCompletionItemsDelegate(UpdateCompletionItems);
            CheckForUpdates();
        }



        /// <summary>
        /// LastUpdateCheck is stamped with today before the request, so a failed request is not
        /// retried until the next day.
        /// </summary>
        private void CheckForUpdates() {
            ProgramSettings settings = GlobalServices.Instance.ProgramSettings;
            string updateInfo = null;
            if (settings.LastUpdateCheck < DateTime.Today) {
                settings.LastUpdateCheck = DateTime.Today;
                try {
                    Uri url = new Uri(GlobalConstants.UPDATE_FILE);
                    updateInfo = GetFileContent(url);
                } catch (Exception ex) {
                    log.ErrorFormat("Cannot check for updates", ex);
                    return;
                }
            }
            if (updateInfo != null) {
                log.DebugFormat("Latest version available: {0}", updateInfo);
                Version latestVersion = null;
                try {
                    // Text that does not parse becomes 0.0.0. That is never above the assembly
                    // version, so no balloon is shown.
                    latestVersion = new Version(updateInfo);
                } catch (Exception) {
                    latestVersion = new Version(0, 0, 0);
                }
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // Both checks are needed for a balloon. For example, with current 1.2.0, fetched
                // "1.3.0" and stored 1.2.5, it shows and stores 1.3.0; the same file on a later
                // day shows nothing.
                if (currentVersion < latestVersion && settings.LatestVersion < latestVersion) {
                    notifyIcon.ShowBalloonTip(0, null, String.Format("New version is available: {0}", updateInfo), ToolTipIcon.None);
                    notifyIcon.BalloonTipClicked += new EventHandler(BalloonTipClicked);
                    settings.LatestVersion = latestVersion;
                }

            }
        }

        private void BalloonTipClicked(object sender, EventArgs e) {
            Process.Start("http://www.downloads.example/download/");
        }

        public int ResultsWindowOffset {
            get { return resultsWindowOffset; }
            set { resultsWindowOffset = value; }
        }

        public Color NoResultsColor {
            set { noResultsColor = value; }
        }

		public SettingsDialog SettingsDialog {
			get { return settingsDialog; }
		}

        /// <summary>
        /// The completion form must exist before UpdateCompletionItems, which fills its list. The
        /// two owned forms stay above this form and follow it when it is hidden or minimized.
        /// </summary>
        private void CommandLineForm_Load(object sender, EventArgs e) {
            // completion form
            completionForm = new CompletionForm(this);
            GlobalServices.Instance.CompletionService.MainForm = this;
            UpdateCompletionItems();

            // result form
            resultForm = new ResultForm(this);

            AddOwnedForm(resultForm);
            AddOwnedForm(completionForm);

            if (GlobalServices.Instance.ProgramSettings.ObbevelPosition != Point.Empty) {
                Location = GlobalServices.Instance.ProgramSettings.ObbevelPosition;
            } else {
                // With no saved position, the form is centered horizontally and placed above the
                // vertical center. For example, a 1080-pixel screen and an 80-pixel form give
                // 1080/2.6 - 40 ≈ 375. That position is saved so later starts reuse it.
                Left = Screen.PrimaryScreen.Bounds.Width / 2 - Width / 2;
                Top = (int)(Screen.PrimaryScreen.Bounds.Height / 2.6 - Height / 2);
                GlobalServices.Instance.ProgramSettings.ObbevelPosition = Location;
            }
            ShowCommandLine();
        }

        /// <summary>
        /// The flag is set before MainFormMoved so the result form is placed under the box. Focus
        /// goes briefly to the result form and then back, so typing continues in commandText.
        /// </summary>
        private void ShowResultsBox(object sender, EventArgs e) {
            state.resultsActive = true;
            MainFormMoved(null, null);
            resultForm.Show();
            resultForm.Focus();
            if (resultForm.ResultBox.Results.Count > 0) {
                resultForm.ResultBox.SelectedIndex = 0;
            }
            Focus();
        }

        /// <summary>
        /// Rebuilds the completion list from the service's current command completions each time,
        /// in the service's order.
        /// </summary>
        public void UpdateCompletionItems() {
            List<ICompletionListItem> commandCompletions =
                GlobalServices.Instance.CompletionService.CommandCompletions;
            completionForm.CompletionBox.Items.Clear();
            foreach (ICompletionListItem completion in commandCompletions) {
                completionForm.CompletionBox.Items.Add(completion);
            }
        }

        /*---------------------------------------------
         * Command line manipulation
         *---------------------------------------------*/
        #region CommandLine

        private void HideResultBox(object sender, EventArgs e) {
            state.resultsActive = false;
            resultForm.ResultBox.SelectedIndex = -1;
            resultForm.Hide();
        }

        /// <summary>
        /// Tab opens completion instead of moving focus. Results are dimmed to half opacity while
        /// it is open, and HideCompletion restores them. The first item matching the word before
        /// the cursor is preselected; an empty word matches the first item, since every string
        /// starts with "".
        /// </summary>
        protected override bool ProcessTabKey(bool forward) {
            if (!state.completionActive) {
                state.completionActive = true;
                if (state.resultsActive) {
                    resultForm.Opacity = 0.5;
                }
                // select completion item
                string lastWord = GetLastWordBeforeCursor();
                SelectWordInCompletionBox(lastWord);

                MainFormMoved(null, null);
                Focus();
            }
            return false;
        }

        /// <summary>
        /// Wired to Move and Resize and also called directly. The completion popup is placed just
        /// under the caret: the caret's client point is converted to screen coordinates, then
        /// shifted down by the textbox height.
        /// </summary>
        private void MainFormMoved(object sender, EventArgs e) {
            if (state.resultsActive) {
                Point location = new Point(Left, Bottom + resultsWindowOffset);
                resultForm.Location = location;
                resultForm.Width = this.Width;
            }
            if (state.completionActive) {
                Point offset;
                GetCaretPos(out offset);
                Point caretPos = commandText.PointToScreen(offset);
                completionForm.Location = new Point(caretPos.X, caretPos.Y + commandText.Height);
                completionForm.BringToFront();
                completionForm.Show();
            }
        }

        /// <summary>
        /// Picks the first label that starts with the word, case-sensitively; with no match the
        /// selection stays at -1.
        /// </summary>
        private void SelectWordInCompletionBox(string word) {
            completionForm.CompletionBox.SelectedIndex = -1;
            for (int i = 0; i < completionForm.CompletionBox.Items.Count; i++) {
                ICompletionListItem completion =
                    (ICompletionListItem)completionForm.CompletionBox.Items[i];
                if (completion.Label.StartsWith(word)) {
                    completionForm.CompletionBox.SelectedIndex = i;
                    break;
                }
            }
        }

        private string GetLastWordBeforeCursor() {
            string content = commandText.Text;
            if (!String.IsNullOrEmpty(content)) {
                int position = commandText.SelectionStart;
                string beforeCursor = content.Substring(0, position);
                // RightToLeft makes group 2 take the whole run of letters, digits and hyphens
                // ending at the cursor. For example, "open my-file" gives "my-file". Text ending
                // in a space does not match, and the method returns "".
                Match match = Regex.Match(beforeCursor,
                    @"(.*)([A-Za-z0-9\-]+)$", RegexOptions.RightToLeft);
                if (match.Success && match.Groups.Count >= 3) {
                    return match.Groups[2].Value;
                }
            }
            return "";
        }
        #endregion CommandLine
        #region EventListeners
        /// <summary>
        /// Up and Down are left to the textbox when no list is open. Down stops at the last item.
        /// Up stops at 0 in completion but may reach -1 in results, which clears the selection.
        /// </summary>
        private void CommandLineKeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Down) {
                if (state.completionActive) {
                    int nextIndex = completionForm.CompletionBox.SelectedIndex + 1;
                    if (completionForm.CompletionBox.Items.Count > nextIndex) {
                        completionForm.CompletionBox.SelectedIndex = nextIndex;
                    }
                } else if (state.resultsActive) {
                    int nextIndex = resultForm.ResultBox.SelectedIndex + 1;
                    if (resultForm.ResultBox.Items.Count > nextIndex) {
                        resultForm.ResultBox.SelectedIndex = nextIndex;
                        resultForm.ResultBox.EnsureVisible(nextIndex);
                    }
                } else {
                    return;
                }
                e.Handled = true;
            } else if (e.KeyCode == Keys.Up) {
                if (state.completionActive) {
                    int nextIndex = completionForm.CompletionBox.SelectedIndex - 1;
                    if (completionForm.CompletionBox.Items.Count > nextIndex && nextIndex >= 0) {
                        completionForm.CompletionBox.SelectedIndex = nextIndex;
                    }
                } else if (state.resultsActive) {
                    int nextIndex = resultForm.ResultBox.SelectedIndex - 1;
                    if (resultForm.ResultBox.Items.Count > nextIndex && nextIndex >= -1) {
                        resultForm.ResultBox.SelectedIndex = nextIndex;
                    }
                } else {
                    return;
                }
                e.Handled = true;
            } else if (e.KeyCode == Keys.Return) {
                if (state.completionActive) {
                    CompletionItemSelected();
                } else if (state.resultsActive) {
                    if (resultForm.ResultBox.SelectedIndex != -1) {
                        // Ctrl held with Return is passed on as the special flag for the plugin's
                        // default action.
                        ResultItemSelected(e.Control);
                    }
                } else {
                    ExecutePipe();
                }
                e.Handled = true;
            } else if (e.KeyCode == Keys.Tab) {
                // Tab is only swallowed here so no tab character is inserted despite AcceptsTab;
                // ProcessTabKey does the opening.
                e.Handled = true;
                e.SuppressKeyPress = true;
            } else if (e.KeyCode == Keys.Escape) {
                if (state.completionActive) {
                    HideCompletion();
                } else {
                    // Close by the user is turned into a hide by CommandLineFormFormClosing.
                    Close();
                }
            } else if (e.KeyCode == Keys.Apps) {
                if (state.resultsActive && resultForm.ResultBox.SelectedIndex > -1) {
                    // Builds fake mouse args at the result form's right edge and the selected
                    // item's top. ResultItemRightClick converts them to screen coordinates for the
                    // shell menu.
                    ResultItemRightClick(this, resultForm.ResultBox.SelectedItem,
                        new MouseEventArgs(MouseButtons, 1, resultForm.Width,
                            resultForm.ResultBox.Items[resultForm.ResultBox.SelectedIndices[0]].Bounds.Top, 0));
                }
            } else if (e.KeyCode == Keys.PageDown) {
                if (state.completionActive) {
                    // The list control gets focus so SendWait's key press scrolls it; focus then
                    // returns to the command box.
                    completionForm.Focus();
                    SendKeys.SendWait("{PGDN}");
                    Focus();
                    e.Handled = true;
                } else if (state.resultsActive) {
                    resultForm.Focus();
                    SendKeys.SendWait("{PGDN}");
                    Focus();
                    e.Handled = true;
                }
            } else if (e.KeyCode == Keys.PageUp) {
                if (state.completionActive) {
                    completionForm.Focus();
                    SendKeys.SendWait("{PGUP}");
                    Focus();
                    e.Handled = true;
                } else if (state.resultsActive) {
                    resultForm.Focus();
                    SendKeys.SendWait("{PGUP}");
                    Focus();
                    e.Handled = true;
                }
            } else if (e.KeyCode == Keys.F1) {
                showHelpInBrowser();
            }
        }

        /// <summary>
        /// When the typed prefix matches, only the rest of the label is inserted at the cursor. For
        /// example, "op" with label "open" inserts "en ". Otherwise the whole label is inserted; a
        /// space follows in both cases.
        /// </summary>
        public void CompletionItemSelected() {
            if (completionForm.CompletionBox.SelectedIndex >= 0) {
                ICompletionListItem completion =
                    (ICompletionListItem)completionForm.CompletionBox.Items[completionForm.CompletionBox.SelectedIndex];
                string lastWord = GetLastWordBeforeCursor();
                if (lastWord.Length > 0 && completion.Label.StartsWith(lastWord)) {
                    commandText.SelectedText = completion.Label.Substring(lastWord.Length) + " ";
                } else {
                    commandText.SelectedText = completion.Label + " ";
                }
                HideCompletion();
            }
        }

        /// <summary>
        /// Built-in commands are handled in this form. Other items go to the plugin named by the
        /// item. A plugin exception is logged and the box still hides, while an unknown plugin name
        /// leaves everything as it is.
        /// </summary>
        public void ResultItemSelected(bool special) {
            if (resultForm.ResultBox.SelectedIndex >= 0) {
                object obj = resultForm.ResultBox.Results[resultForm.ResultBox.SelectedIndex];
                if (obj is IFilterableObject) {
                    if (obj is HideSpecial) {
                        commandText.Text = "";
                        HideCommandLine();
                    } else if (obj is ExitSpecial) {
                        ExitMenuOnClick(this, EventArgs.Empty);
                    } else if (obj is SettingsSpecial) {
                        commandText.Text = "";
                        SettingsMenuOnClick(this, EventArgs.Empty);
                    } else if (obj is HelpSpecial) {
                        commandText.Text = "";
                        showHelpInBrowser();
                    } else {
                        IFilterableObject item = (IFilterableObject)obj;
                        string targetPluginName = item.PluginName;
                        if (!String.IsNullOrEmpty(targetPluginName) &&
                            GlobalServices.Instance.PluginService.LookupPluginByName(targetPluginName) != null) {
                            IPlugin targetPlugin = GlobalServices.Instance.PluginService.LookupPluginByName(targetPluginName);
                            try {
                                targetPlugin.PerformDefaultAction(item, special);
                            } catch (Exception e) {
                                log.ErrorFormat("Error occured while executing default action on the plugin {0}: {1}",
                                    targetPluginName, e);
                            }
                            resultForm.Hide();
                            state.resultsActive = false;
                            HideCommandLine();
                        }
                    }
                }
            }
        }

        private void showHelpInBrowser()
        {
            // The help file is opened with the shell's default handler, and only if it exists next
            // to the executable.
            string helpFile = Path.Combine(Application.StartupPath, GlobalConstants.HELP_PATH);
            if(File.Exists(helpFile)) {
                Process.Start(helpFile);
            }
        }

        public void ResultItemRightClick(object sender, IFilterableObject item, MouseEventArgs e) {
            // The shell menu is offered only for file results whose path exists on disk as a file
            // or a directory.
            if (item is IFilterableFileObject) {
                IFilterableFileObject fileObject = item as IFilterableFileObject;
                string path = fileObject.Path;
                if (File.Exists(path) || Directory.Exists(path)) {
                    Point clientPosition = resultForm.PointToScreen(e.Location);
                    shellMenu.Show(path, Handle, clientPosition);
                }
            }
        }

        private void SettingsMenuOnClick(object sender, EventArgs e) {
			// One dialog is created lazily and reused. It is shown owned by this form, or just
			// activated if already visible.
			if (settingsDialog == null) {
				settingsDialog = new SettingsDialog(this);
			}
			if (!settingsDialog.Visible) {
				settingsDialog.Show(this);
			} else {
				settingsDialog.Activate();
			}
        }

        private void ExitMenuOnClick(object sender, EventArgs e) {
            // The tray icon is hidden and disposed first. Close alone only hides; Application.Exit
            // closes with ApplicationExitCall, which the closing handler lets through and uses to
            // save the position.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            Close();
            Application.Exit();
        }

        private void HelpToolStripMenuItemClick(object sender, EventArgs e)
        {
            showHelpInBrowser();
        }

        private void CommandLineFormFormClosing(object sender, FormClosingEventArgs e) {
            // Only shutdown, Application.Exit and Task Manager really close the form, saving the
            // position and settings. Every other close is cancelled and turned into a hide.
            if (e.CloseReason != CloseReason.WindowsShutDown && 
                e.CloseReason != CloseReason.ApplicationExitCall &&
                e.CloseReason != CloseReason.TaskManagerClosing) {
                HideCommandLine();
                e.Cancel = true;
            } else {
				GlobalServices.Instance.ProgramSettings.ObbevelPosition = Location;
                GlobalServices.Instance.ProgramSettings.SaveSettings();
            }
        }

        private void HideCompletion() {
            // Calling it while completion is closed does nothing.
            if (state.completionActive) {
                completionForm.Hide();
                state.completionActive = false;
                if (state.resultsActive) {
                    resultForm.Opacity = 1;
                }
            }
        }

        private void ClickOutOfCompletion(object sender, EventArgs e) {
            HideCompletion();
        }
        #endregion EventListeners
        #region Accessors
        public string CommandText {
            get { return commandText.Text; }
        }

        public RichTextBox CommandTextBox {
            get { return commandText; }
        }

        public UpdateCompletionItemsDelegate UpdateCompletionItemsMethod {
            get { return updateCompletionItemsMethod; }
        }
        #endregion Accessors

        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x00000080;
                return cp;
            }
        }

        protected override void WndProc(ref Message m) {
            
            // Minimizing first makes ShowCommandLine restore the form and select all text. Setting
            // TopMost on and back brings the window to the front without leaving it topmost.
            if (m.Msg == WM_SHOWME) {
                WindowState = FormWindowState.Minimized;
                ShowCommandLine();
                bool topmost = TopMost;
                TopMost = true;
                TopMost = topmost;
            }
            // Menu messages are forwarded to the shell's context menu interfaces so its
            // owner-drawn items and submenus work. A zero return means the message is handled, and
            // the base WndProc is skipped.
            if (shellMenu.iContextMenu2 != null) {
                const int WM_INITMENUPOPUP = 0x117, WM_MEASUREITEM = 0x2C, WM_DRAWITEM = 0x2B;

                if (m.Msg == WM_INITMENUPOPUP || 
                    m.Msg == WM_MEASUREITEM || m.Msg == WM_DRAWITEM) {
                    if (shellMenu.iContextMenu2.HandleMenuMsg((uint)m.Msg, m.WParam, m.LParam) == 0) {
                        return;
                    }
                }
            }

            if (shellMenu.iContextMenu3 != null) {
                const int WM_MENUCHAR = 0x120;
                if (m.Msg == WM_MENUCHAR && shellMenu.iContextMenu3.HandleMenuMsg2((uint)m.Msg, m.WParam, 
                        m.LParam, IntPtr.Zero) == 0) {
                    return;
                }
            }
            base.WndProc(ref m);
        }

        private void ShowCommandLine() {
            // The text is selected only when restoring from a non-normal state, so an old query is
            // ready to be typed over.
            if (WindowState != FormWindowState.Normal) {
                WindowState = FormWindowState.Normal;
                commandText.SelectAll();
            }
            Show();
            Activate();
        }

        private void HideCommandLine() {
            Hide();
            HideCompletion();
            HideResultBox(null, null);
            // Minimizing here makes the next ShowCommandLine select all text.
            WindowState = FormWindowState.Minimized;
        }

        public void ToggleVisibility() {
            if (ActiveForm != this) {
                ShowCommandLine();
            } else {
                HideCommandLine();
            }
        }

        private void NotifyIconMouseClick(object sender, MouseEventArgs e) {
            if (MouseButtons.Left == e.Button) {
                // Clicking the tray icon deactivates the active box before the click arrives. A
                // Deactivate within 0.1 s therefore means the box was in front, and the click
                // hides it; any other click shows it.
                bool visibilityCheck = justDeactivated == DateTime.MinValue || DateTime.Now.Subtract(justDeactivated).TotalSeconds > 0.1;
                if (visibilityCheck) {
                    ShowCommandLine();
                }
                else {
                    HideCommandLine();
                }

                justDeactivated = DateTime.MinValue;
            }
        }

        private void CommandLineTextChanged(object sender, EventArgs e) {
            // The results selection is cleared, the text is restyled and the query rerun. The
            // finally block records the text and releases the guard even if one of them throws.
            if (!tbChanged && !commandText.Text.Equals(lastText)) {
                try {
                    tbChanged = true;
                    resultForm.ResultBox.SelectedIndex = -1;
                    ApplyTextStyle();
                    ExecutePipe();
                } finally {
                    lastText = commandText.Text;
                    tbChanged = false;
                }
            }
        }

        private void ExecutePipe() {
            // The previous worker is stopped and dropped so a slower older query cannot overwrite
            // newer results.
            if (executePipeThread != null) {
                executePipeThread.Abort();
                executePipeThread = null;
            }
            string command = CommandText;
            // Built-in words are checked on the trimmed, lowercased text, but the worker gets the
            // raw text.
            bool specialHandled = ExecuteSpecial(command.Trim().ToLower());
            if (!specialHandled) {
                executePipeThread = new Thread(ExecutePipeBody);
                executePipeThread.Start(command);
            }
        }

        /// <summary>
        /// Only exact whole-text matches count: " Exit " becomes "exit" and matches, while "exit
        /// now" does not. A match shows a one-item result list at once, with no worker thread.
        /// </summary>
        private bool ExecuteSpecial(string command) {
            List<IFilterableObject> extraResults = null;
            if ("exit".Equals(command)) {
                extraResults = new List<IFilterableObject>(1);
                extraResults.Add(ExitSpecial.GetOne());
            }
            if ("hide".Equals(command)) {
                extraResults = new List<IFilterableObject>(1);
                extraResults.Add(HideSpecial.GetOne());
            }
            if ("settings".Equals(command)) {
                extraResults = new List<IFilterableObject>(1);
                extraResults.Add(SettingsSpecial.GetOne());
            }
            if ("help".Equals(command)) {
                extraResults = new List<IFilterableObject>(1);
                extraResults.Add(HelpSpecial.GetOne());
            }

            if (null != extraResults) {
                resultForm.ResultBox.Results = extraResults;
                ShowResultsBox(this, EventArgs.Empty);

                return true;
            }
            return false;
        }

        private void ExecutePipeBody(object command) {
            // This runs on a worker thread. Every change to a control goes through Invoke onto the
            // UI thread. An Invoke still queued when a newer query aborted this thread changes
            // nothing.
            Thread self = Thread.CurrentThread;
            Query query = QueryParser.ParseQueryString(command.ToString());

            List<IFilterableObject> results;
            // The query is re-executed as long as the only result is a WaitObject; meanwhile the
            // result box is hidden and the background reset.
            do {
                results = RequestExecutor.ExecuteQuery(query);
                if (results.Count == 1 && results[0] is WaitObject) {
                    Invoke((MethodInvoker)delegate {
                        if (executePipeThread != self) return;
                        resultForm.ResultBox.Invalidate();
                        HideResultBox(this, EventArgs.Empty);
                        commandText.BackColor = Color.FromKnownColor(KnownColor.Window);
                    });
                }
            } while (results.Count == 1 && results[0] is WaitObject);

            if (results.Count > 0) {
                Invoke((MethodInvoker)delegate {
                    if (executePipeThread != self) return;
                    resultForm.ResultBox.Results = results;
                    resultForm.ResultBox.Invalidate();
                    ShowResultsBox(this, EventArgs.Empty);
                    commandText.BackColor = Color.FromKnownColor(KnownColor.Window);
                });
            } else {
                Invoke((MethodInvoker)delegate {
                    if (executePipeThread != self) return;
                    HideResultBox(this, EventArgs.Empty);
                    if (!noResultsColor.IsEmpty) {
                        // Without results, the no-results color is used only when the last request
                        // has non-blank arguments, so a bare command keeps the normal background.
                        // If noResultsColor is empty, the color is left unchanged.
                        if (query.Requests.Count > 0 && query.Requests[query.Requests.Count - 1].Arguments.Trim().Length != 0) {
                            commandText.BackColor = noResultsColor;
                        } else {
                            commandText.BackColor = Color.FromKnownColor(KnownColor.Window);
                        }
                    }
                });
            }
        }

        // Highlighting commands
        public void ApplyTextStyle() {
            // Bold and italic for highlighted commands come from the settings and are combined
            // over the textbox's base font.
            FontStyle commandFontStyle = FontStyle.Regular;
            if (GlobalServices.Instance.ProgramSettings.CommandFontStyleBold) {
                commandFontStyle |= FontStyle.Bold;
            }
            if (GlobalServices.Instance.ProgramSettings.CommandFontStyleItalic) {
                commandFontStyle |= FontStyle.Italic;
            }
            Font commandFont = new Font(commandText.Font, commandFontStyle);
            string content = CommandText;
            if (!String.IsNullOrEmpty(content)) {
                int caretPosition = commandText.SelectionStart;
                // All text is reset to black in the base font first, so words that stopped being
                // commands lose their highlight.
                commandText.SelectAll();
                commandText.SelectionColor = Color.Black;
                commandText.SelectionFont = commandText.Font;

                List<string> commandCompletions = new List<string>();
                foreach (ICompletionListItem completion in
                    GlobalServices.Instance.CompletionService.CommandCompletions) {
                    commandCompletions.Add(completion.Label);
                }
                Query query = QueryParser.ParseQueryString(content);
                // Each keyword is highlighted at its start offset if its text is a completion
                // label. For example, a keyword "open" at offset 0 colors characters 0 to 3.
                foreach (KeyValuePair<string, int> entry in query.CommandKeywords) {
                    if (commandCompletions.Contains(entry.Key)) {
                        commandText.SelectionStart = entry.Value;
                        commandText.SelectionLength = entry.Key.Length;
                        commandText.SelectionColor = GlobalServices.Instance.ProgramSettings.HighlightColor;
                        commandText.SelectionFont = commandFont;
                    }
                }
                // The caret is restored and the empty selection reset to plain style, so newly
                // typed characters are not highlighted.
                commandText.SelectionStart = caretPosition;
                commandText.SelectionLength = 0;
                commandText.SelectionColor = Color.Black;
                commandText.SelectionFont = commandText.Font;
            }
        }

        private void CommandLineFormMouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // Releasing the mouse capture first lets the window manager take over the caption
                // drag started by SendMessage.
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }

        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        private void CommandLineFormDeactivated(object sender, EventArgs e)
        {
            // Read and cleared by NotifyIconMouseClick.
            justDeactivated = DateTime.Now;
        }

        private void hideMenuItemClicked(object sender, EventArgs e)
        {
            // Toggles by window state and swaps the item's label to match the next action.
            if (WindowState == FormWindowState.Normal)
            {
                HideCommandLine();
                hideMenuItem.Text = "&Show";
            } else {
                ShowCommandLine();
                hideMenuItem.Text = "H&ide";
            }
        }

        public void UpdateHotkeyInfo(Hotkey hk) {
            // Shows the hotkey's text in parentheses next to the Hide item.
            hideMenuItem.ShortcutKeyDisplayString = "(" + hk.ToString() + ")";
        }

        private static string GetFileContent(Uri url) {
            // The User-Agent carries the first three parts of the assembly version.
            string userAgent = String.Format("Obbevel/{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
            string content = string.Empty;
            using (WebClient webClient = new WebClient()) {
                webClient.CachePolicy = noCachePolicy;
                webClient.Headers.Add("User-Agent", userAgent);
                webClient.Headers.Add("Cache-Control", "no-cache");
                Stream dataStream = null;
                StreamReader reader = null;
                try {
                    dataStream = webClient.OpenRead(url);
                    reader = new StreamReader(dataStream);
                    content = reader.ReadToEnd();
                } catch (WebException) {
                    return content;
                } finally {
                    if (dataStream != null) {
                        dataStream.Close();
                    }
                    if (reader != null) {
                        reader.Close();
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// Type of the delegate created in the constructor and exposed through
        /// UpdateCompletionItemsMethod.
        /// </summary>
        public delegate void UpdateCompletionItemsDelegate();
    }
}
