#region Using Directives
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Generic;
using PluginCore;
using UI.CustomForms;
using UI.Shell;
#endregion

namespace UI.Controls
{
    /// <summary>
    /// Summary description for ResultBox.
    /// </summary>
    public class ResultBox : ListView
    {
        #region Class Members
        
        /// <summary>
        /// Owned by the control and disposed in Dispose; nothing is added to it, so it stays null.
        /// </summary>
        private IContainer components;
        private ColumnHeader columnHeader;
        private const int VISIBLE_ITEMS_COUNT = 5;
		
		/// <summary>
		/// A list containing filterable objects.
		/// </summary>
		private List<IFilterableObject> results = new List<IFilterableObject>();

        /// <summary>
        /// Declared with room for ten entries but never read or written.
        /// </summary>
        private Dictionary<int,Bitmap> backBuffer = new Dictionary<int,Bitmap>(10);
        private Font littleFont;
        private int itemHeight;

        #endregion

        #region Constructors/Destructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public ResultBox()
		{
			// This call is required by the Windows Forms Designer.
			InitializeComponent();
			
			//
			// We need a dummy list for the IITemHeight to work
			//
            SmallImageList = new ImageList();

            // Double buffering lets the owner-drawn rows repaint without flicker while the list
            // scrolls or the selection moves.
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
            // Managed members are released only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            // The base ListView must always be disposed so its window handle is freed, whichever
            // way Dispose was reached.
            base.Dispose(disposing);
		}

		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.columnHeader = new System.Windows.Forms.ColumnHeader();

            this.SuspendLayout();
            // 
            // columnHeader
            // 
            this.columnHeader.Width = -2;
            // 
            // ResultBox
            // 
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeader});
            this.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.FullRowSelect = true;
            this.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.HideSelection = false;
            this.MultiSelect = false;
            this.OwnerDraw = true;
            this.View = System.Windows.Forms.View.Details;
            this.VirtualMode = true;
            this.SizeChanged += new System.EventHandler(this.ResultBox_SizeChanged);
            this.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.ResultBox_RetrieveVirtualItem);
            this.ResumeLayout(false);

        }
		#endregion

		#region Properties

        /// <summary>
        /// Gets or sets the item height for the control.
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                itemHeight = value;
                // In Details view a ListView takes its row height from the SmallImageList image
                // height, so a 1-pixel-wide image of this height sets every row's height;
                // ItemHeight = 40 gives 40-pixel rows.
                SmallImageList.ImageSize = new Size(1, itemHeight);
            }
        }

        /// <summary>
        /// Gets or sets the font used to display the second line of the results.
        /// </summary>
        public Font LittleFont
        {
            get
            {
                return littleFont;
            }
            set
            {
                littleFont = value;
            }
        }

        /// <summary>
        /// Gets the index of the selected item. Returns -1 if no item is selected.
        /// </summary>
        public int SelectedIndex
		{
			get
			{
				// With MultiSelect off, at most one index is ever selected.
				if (SelectedIndices.Count != 0)
				{
					return SelectedIndices[0];
				}
				return -1;
			}
			set
			{
				// Any old selection is cleared first, so a negative value leaves nothing selected.
				SelectedIndices.Clear();
				// Ensure the range is valid
				if (value >= 0)
				{
					// No upper bound is checked here; the value must be below VirtualListSize or
					// the ListView throws.
					SelectedIndices.Add(value);
					this.EnsureVisible(value);
				}
			}
		}

        /// <summary>
        /// Gets or sets the source for this control.
        /// </summary>
        public List<IFilterableObject> Results
		{
			get
			{
				return results;
			}
			set
			{
                if (value != null)
                {
                    // VirtualListSize sets how many rows the ListView will ask for through
                    // RetrieveVirtualItem.
                    VirtualListSize = value.Count;
                    results = value;
                    if (results.Count > 0)
                    {
                        // Above VISIBLE_ITEMS_COUNT rows a vertical scrollbar shows, so the column
                        // is made narrower by its width to avoid a horizontal scrollbar.
                        ResizeItem(results.Count > VISIBLE_ITEMS_COUNT);
                    }
                }
                else
                {
                    // A null value is stored as an empty list, so results is never null and
                    // callers can read Count without a check.
                    VirtualListSize = 0;
                    results = new List<IFilterableObject>();
                }
			}
		}

        /// <summary>
        /// Gets the currently selected item, or null if none is selected.
        /// </summary>
        public IFilterableObject SelectedItem
		{
			get
			{
                int index = SelectedIndex;
                // The index is range-checked against results because the selection can outlive a
                // shorter list.
                if (results.Count == 0 || index < 0 || index >= results.Count)
                {
                    return null;
                }
                return results[index];
			}
		}

        #endregion

        #region Protected

        /// <summary>
        /// Override for the key down event.
        /// Filters the enter key being pressed.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
			// The Apps (context menu) key opens the item menu, placed at the right edge of the
			// parent and the top of the selected row.
			if (e.KeyCode == Keys.Apps)
			{
				if (SelectedIndex > -1)
				{
					// Get reference to parent CommandLineForm and request custom
					//   ResultItem popup menu to be shown
					ResultForm parent = this.Parent as ResultForm;
					// This control must sit directly inside a ResultForm; any other parent throws.
					if (parent == null) {
						throw new SystemException("My parent is not ResultForm, do something!");
					} else {
						parent.CommandLineForm.ResultItemRightClick(this, 
							SelectedItem, new MouseEventArgs(Control.MouseButtons, 
							1, parent.Width, GetItemRect(SelectedIndex).Top, 0));
					}
				}
			}
			else if (e.Control && e.KeyCode == Keys.Return)
			{
				// Ctrl+Enter asks the form for the secondary open action; a plain Enter goes to
				// the base class.
				if (SelectedIndex > -1)
				{
					// Get reference to parent CommandLineForm and request ResultItem Selection
					//   to be performed with Ctrl state - means secondary OpenAction.
					ResultForm parent = this.Parent as ResultForm;
					if (parent == null) {
						throw new SystemException("My parent is not ResultForm, do something!");
					} else {
						parent.CommandLineForm.ResultItemSelected(true);
					}
				}
			}

	        // The base handler always runs too, so arrow keys still move the selection after the
	        // special keys.
	        base.OnKeyDown(e);
        }

        protected override void WndProc(ref Message m)
        {
            // Every WM_PAINT (0xF) is routed through HandlePaint so OnDrawItem can tell a real
            // paint from other draw requests.
            if (m.Msg == 0xF /*WM_PAINT*/)
            {
                HandlePaint(ref m);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private bool isInWmPaintEvent;

        /// <summary>
        /// Mono paints the rows from a child control of the list, never inside the list's WM_PAINT.
        /// </summary>
        private static readonly bool paintsRowsOutsideWmPaint = Type.GetType("Mono.Runtime") != null;

        private void HandlePaint(ref Message m)
        {
            // The flag is true only while the base class handles WM_PAINT; OnDrawItem skips
            // drawing at any other time.
            isInWmPaintEvent = true;
            base.WndProc(ref m);
            isInWmPaintEvent = false;
        }

        /// <summary>
        /// Handles drawing the items.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Draw requests outside WM_PAINT are skipped; without this the rows can be painted
            // twice or at the wrong time.
            if (isInWmPaintEvent == false && !paintsRowsOutsideWmPaint)
                return;
            if (DesignMode)
            {
                return;
            }

            // A negative index has no entry in results, so nothing is drawn.
            if (e.ItemIndex < 0)
            {
                return;
            }
            DrawObbevelItem(e, e.Graphics);
            base.OnDrawItem(e);
        }

        private void DrawObbevelItem(DrawListViewItemEventArgs e, Graphics g)
        {
            // The background is always cleared first so stale text from the row's last use does
            // not show through.
            e.DrawBackground();

            // paint the selection box
            if (e.Item.Selected)
            {
                using (Brush bgBrush = new SolidBrush(SystemColors.Highlight))
                {
                    g.FillRectangle(bgBrush, e.Bounds);
                }
            }

            // Only non-null results take this path; Convert.ToString gives an empty string for
            // null in the other branch.
            if (Results[e.ItemIndex] != null)
            {
                IFilterableObject ifo = Results[e.ItemIndex];
                int topMargin = 1;
                int x1 = 0;
                int y1 = e.Bounds.Y + topMargin;
                int iconWidth = 0;
                // File-backed results try the shell icon first and fall back to the plugin or
                // sprite icon when no icon is found.
                if (ifo is IFilterableFileObject)
                {
                    IFilterableFileObject fileObject = (IFilterableFileObject)ifo;
                    
                    string path = fileObject.Path;

                    IntPtr hIcon = IntPtr.Zero;
                    
                    bool iconFound = false;

                    if (fileObject.PaintOverlay)
                    {
                        iconFound = ShellIcon.GetIcon(path, ref hIcon);
                    }
                    else
                    {
                        iconFound = ShellIcon.GetIconWithoutOverlay(path, ref hIcon);
                    }

                    if (iconFound)
                    {
                        Icon fileIcon = Icon.FromHandle(hIcon);

                        Rectangle bounds = e.Bounds;
                        // The icon is centred on the first text line, not the whole row: with
                        // Font.Height 22 and a 16-pixel icon, y1 = Y + 1 + 3.
                        y1 = bounds.Y + topMargin + (Font.Height - fileIcon.Height) / 2;
                        g.DrawIcon(fileIcon, 0, y1);
                        iconWidth = fileIcon.Width;
                    }
                    else
                    {
                        DrawCustomIcon(ifo, g, 0, e.Bounds.Y, out iconWidth);
                    }
                }
                else
                {
                    DrawCustomIcon(ifo, g, 0, e.Bounds.Y, out iconWidth);
                }

                // The name starts 3 pixels to the right of the icon.
                x1 = iconWidth + 3;
                y1 = e.Bounds.Y + topMargin;
                Color fgColor = e.Item.Selected ? SystemColors.HighlightText : ForeColor;
                
                using (Brush textBrush = new SolidBrush(fgColor))
                {
                    g.DrawString(ifo.Name, Font, textBrush, x1, y1);
                }

                // The description is indented 7 pixels past the icon and starts 3 pixels above the
                // name's bottom, so two lines fit in one row.
                x1 = iconWidth + 7;
                y1 = y1 + Font.Height - 3;
                using (Brush descBrush = new SolidBrush(Color.DarkGray))
                {
                    g.DrawString(ifo.Description, LittleFont, descBrush, x1, y1);
                }
            }
            else
            {
                string itemStr = Convert.ToString(Results[e.ItemIndex]);
                using (Brush itemBrush = new SolidBrush(ForeColor))
                {
                    g.DrawString(itemStr, Font, itemBrush, e.Bounds);
                }
            }
        }

        private void DrawCustomIcon(IFilterableObject item, Graphics g, int x0, int y0, out int iconWidth)
        {
            // Provider icons are always taken as 16 pixels wide, so text lines up even if Icon is
            // null and nothing is drawn.
            if (item is ICustomIconProvider)
            {
                ICustomIconProvider cip = (ICustomIconProvider)item;
                if (cip.Icon != null)
                {
                    int y1 = y0 + (Font.Height - 16) / 2;
                    g.DrawIcon(cip.Icon, new Rectangle(x0, y1, 16, 16));
                }

                iconWidth = 16;
            }
            else
            {
                // An empty or null Type uses sprite cell "6"; the value must be digits, because
                // the resolver calls int.Parse on it.
                string type = String.IsNullOrEmpty(item.Type) ? "6" : item.Type;
                System.Drawing.Bitmap icon = GlobalServices.Instance.ImageResolverService.GetComposedBitmap(type);
                // The bitmap is centred on the first text line, as the file icons are.
                int y1 = y0 + (Font.Height - icon.Height) / 2;
                g.DrawImage(icon, x0, y1);
                iconWidth = icon.Width;
            }
        }

        #endregion

        #region Internal
        /// <summary>
        /// Remove items from the virtual list. As I understand this is as
        /// close to clearing items out of your list as you will get. This
        /// allows you to add new items.
        /// </summary>
        internal void ClearItems()
        {
            // A virtual ListView holds no items of its own, so setting the count to zero and
            // replacing the list is what clears it.
            VirtualListSize = 0;
            results = new List<IFilterableObject>();
        }
        #endregion
        #region ResultList Virtual Mode Method

        /// <summary>
        /// Accesses a virtual item within the virtual list.
        /// </summary>
        private void ResultBox_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // With no results the event is left unanswered; that is only safe while
            // VirtualListSize is also 0.
            if (results.Count == 0)
            {
                return;
            }
            e.Item = new ListViewItem(results[e.ItemIndex].Name);
        }
        #endregion

        #region Private Method

        private void ResizeItem(bool scrollbar)
        {
            // The 4 pixels leave room for the control's border on both sides; with a width of 300
            // and no scrollbar the column is 296 wide.
            Columns[0].Width = this.Width - 4 - (scrollbar ? SystemInformation.VerticalScrollBarWidth : 0);
        }
        #endregion
        #region Event Handler
        /// <summary>
        /// Redraws the items in the ListView on a resize event.
        /// </summary>
        private void ResultBox_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the single column matched to the width after a resize, using the same
            // scrollbar rule as the Results setter.
            if (results.Count > 0)
            {
                ResizeItem(results.Count > VISIBLE_ITEMS_COUNT);
            }
        }
        #endregion
    }
}
