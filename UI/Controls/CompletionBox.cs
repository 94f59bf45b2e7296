#region File Description
//-----------------------------------------------------------------------------
// CompletionBox.cs
// Obbevel
// 
// A derive of the Windows Forms ListBox class that is dawn custom to show
// image & text items in the list items
//-----------------------------------------------------------------------------
#endregion

#region Using Directives
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using UI.Utilities;
#endregion

namespace UI.Controls
{
    /// <summary>
    /// Summary description for CompletionBox.
    /// </summary>
    public class CompletionBox : ListBox
    {
        #region Class Members
		/// <summary>
		/// The components collection
		/// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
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
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }
		#endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public CompletionBox()
        {
            // Required designer variable.
            InitializeComponent();

            // Fixed drawing mode.
            ItemHeight = Font.Height;
        }
        #endregion

        /// <summary>
        /// OnDraw ListBox event.
        /// </summary>
        /// <param name="eventArgs">Event parameters.</param>
        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs eventArgs)
        {
            // The designer has no real items, so drawing is skipped there.
            if (DesignMode)
            {
                return;
            }

            // We want images in the list box - great additional metadata.
            base.OnDrawItem(eventArgs);
            
            // Draw the background.
            eventArgs.DrawBackground();

            // An empty list still gets one draw call with index -1; only the background is painted
            // then.
            if (eventArgs.Index < 0)
            {
                return;
            }

            // Every item must implement ICompletionListItem; any other item type throws while
            // painting.
            if (Items[eventArgs.Index] is ICompletionListItem)
            {
                ICompletionListItem itemInfo = (ICompletionListItem) Items[eventArgs.Index];
                
                Bitmap icon = itemInfo.Icon;

                // Centered vertically.
                int x0 = 0;
                // Unlike ResultBox, the icon is centred on the whole row height, which comes from
                // Font.Height.
                int y0 = eventArgs.Bounds.Y + (eventArgs.Bounds.Height - icon.Height) / 2;

                // Draw the icon.
                eventArgs.Graphics.DrawImage(itemInfo.Icon, x0, y0);

                // 3 pixel gap to the left of the string.
                int x1 = icon.Width + 3;
                int y1 = eventArgs.Bounds.Y;

                // Draw the inventory name.
                using (Brush labelBrush = new SolidBrush(eventArgs.ForeColor))
                {
                    eventArgs.Graphics.DrawString(
                            itemInfo.Label,
                            Font,
                            labelBrush,
                            x1, y1);
                }
            }
            else
            {
                // Notify developer of coding use.
                throw new NotSupportedException("List items must implement the ICompletionListItem interface!");
            }

            // Ends the paint job.
            eventArgs.DrawFocusRectangle();
        }
    }
}
