/*
 * Shows the native Windows shell context menu for a path at a screen point, and runs the command
 * the user picks. Show turns the path into an item ID list, binds to its parent folder, and asks
 * that folder for the item's IContextMenu. It then fills a popup menu, tracks it so the chosen ID
 * is returned, and hands that ID minus one to ContextMenuHelper. Show2 takes the same menu steps
 * through the desktop folder, and only does so when the path binds as an IShellFolder. Both
 * methods release their COM objects, pointers and item ID lists in finally blocks.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing;
using log4net;

namespace UI.Shell
{
    /// <summary>
    /// Displays a native Windows shell context menu for the specifed file or folder.
    /// </summary>
    internal class ShellMenu
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ShellMenu));

        /// <summary>
        /// These fields are only set while Show runs; its finally block sets them back to null.
        /// </summary>
        private UI.Shell.Interfaces.IContextMenu iContextMenu = null;
        public UI.Shell.Interfaces.IContextMenu2 iContextMenu2 = null;
        public UI.Shell.Interfaces.IContextMenu3 iContextMenu3 = null;

        #region Show

        public void Show(string filePath, IntPtr hwnd, Point pt)
        {
            // Translate the given path into a Pointer to an Item ID List (pidl)
            IntPtr pidlMain;
            UInt32 pchEaten;
            // On success the item ID list is allocated with the COM allocator, so every exit path
            // below must free it with FreeCoTaskMem.
            int hr = ShellAPI.SHParseDisplayName(filePath, IntPtr.Zero, out pidlMain, 0, out pchEaten);

            // If this operation failed then the file possibly does not exist
            if (hr != 0)
            {
                logger.DebugFormat("SHParseDisplayName failed with result {0:x4}", hr);
                return;
            }

            // Convert the fully quallified pidl to a relative pidl and an IShellFolder
            // COM object where the pidl is relative to that COM object.
            IntPtr ptrShellFolderRelative;
            IntPtr ptrFullPidlRelative = IntPtr.Zero;

            // The child item ID points into pidlMain rather than being a separate allocation, so
            // only pidlMain is freed later.
            hr = ShellAPI.SHBindToParent(pidlMain, ref ShellAPI.IID_IShellFolder, out ptrShellFolderRelative, out ptrFullPidlRelative);
            if (hr != 0)
            {
                logger.DebugFormat("ShellAPI.SHBindToParent failed with result {0:x4}", hr);
                Marshal.FreeCoTaskMem(pidlMain);
                return;
            }

            // Get the shell folder object
            UI.Shell.Interfaces.IShellFolder shellFolder = null;

            IntPtr ptrMenu = IntPtr.Zero;
            IntPtr ptrIContextMenu = IntPtr.Zero;
            IntPtr ptrIContextMenu2 = IntPtr.Zero;
            IntPtr ptrIContextMenu3 = IntPtr.Zero;

            try
            {
                // Wrapping the raw pointer makes a runtime callable wrapper. The raw pointer still
                // needs its own Release at the end.
                shellFolder = (UI.Shell.Interfaces.IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrShellFolderRelative, typeof(UI.Shell.Interfaces.IShellFolder));

                // Get the folder's IContextMenu
                shellFolder.GetUIObjectOf(hwnd, 1, new IntPtr[] { ptrFullPidlRelative }, ref ShellAPI.IID_IContextMenu, IntPtr.Zero, out ptrIContextMenu);
                iContextMenu = (UI.Shell.Interfaces.IContextMenu)Marshal.GetTypedObjectForIUnknown(ptrIContextMenu, typeof(UI.Shell.Interfaces.IContextMenu));

                // Create a popup menu on the target computer
                ptrMenu = ShellAPI.CreatePopupMenu();

                // Have the IContextMenu Query/Fill the menu
                iContextMenu.QueryContextMenu(ptrMenu, 
                    0, 
                    1, 
                    30000,
                    ShellAPI.CMF.EXPLORE | ShellAPI.CMF.CANRENAME | 
                        ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift ? ShellAPI.CMF.EXTENDEDVERBS : 0));

                // A failed QueryInterface leaves its pointer at zero. The inner catch lets the
                // menu still be shown without the IContextMenu2 or IContextMenu3 wrappers.
                Marshal.QueryInterface(ptrIContextMenu, ref ShellAPI.IID_IContextMenu2, out ptrIContextMenu2);
                Marshal.QueryInterface(ptrIContextMenu, ref ShellAPI.IID_IContextMenu3, out ptrIContextMenu3);

                try
                {
                    iContextMenu2 = (UI.Shell.Interfaces.IContextMenu2)Marshal.GetTypedObjectForIUnknown(ptrIContextMenu2, typeof(UI.Shell.Interfaces.IContextMenu2));
                    iContextMenu3 = (UI.Shell.Interfaces.IContextMenu3)Marshal.GetTypedObjectForIUnknown(ptrIContextMenu3, typeof(UI.Shell.Interfaces.IContextMenu3));
                }
                catch (Exception)
                {
                }

                // Show the menu
                UInt32 iSelected = ShellAPI.TrackPopupMenuEx(ptrMenu,
                    ShellAPI.TPM.RETURNCMD,
                    pt.X,
                    pt.Y,
                    hwnd,
                    IntPtr.Zero);

                // IDs began at 1, so the handler's command offset is the ID minus one; for
                // example, a chosen ID of 5 is invoked as offset 4.
                if (iSelected >= 1)
                {
                    var verbA = ContextMenuHelper.GetCommandString(iContextMenu, iSelected - 1, true);

                    ContextMenuHelper.InvokeCommand(iContextMenu,
                        iSelected - 1,
                        "::{450d8fba-ad25-11d0-98a8-0800361b1103}",
                        pt);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Exception occured, while showing Context Menu", ex);
                return;
            }
            finally
            {
                // Wrappers are released first, then the menu, then the raw interface pointers, and
                // the folder and item ID list last.
                if (null != shellFolder)
                {
                    Marshal.ReleaseComObject(shellFolder); 
                    shellFolder = null;
                }

                if (null != iContextMenu)
                {
                    Marshal.ReleaseComObject(iContextMenu);
                    iContextMenu = null;
                }

                if (null != iContextMenu2)
                {
                    Marshal.ReleaseComObject(iContextMenu2);
                    iContextMenu2 = null;
                }

                if (null != iContextMenu3)
                {
                    Marshal.ReleaseComObject(iContextMenu3);
                    iContextMenu3 = null;
                }

                ShellAPI.DestroyMenu(ptrMenu);

                if (ptrIContextMenu != IntPtr.Zero)
                    Marshal.Release(ptrIContextMenu);

                if (ptrIContextMenu2 != IntPtr.Zero)
                    Marshal.Release(ptrIContextMenu2);

                if (ptrIContextMenu3 != IntPtr.Zero)
                    Marshal.Release(ptrIContextMenu3);

                // The folder's own pointer and the pidl it is relative to go last.
                Marshal.Release(ptrShellFolderRelative);
                Marshal.FreeCoTaskMem(pidlMain);
            }
        }

        #endregion

        /// <summary>
        /// Parses the path through the desktop folder and binds it as an IShellFolder. It builds
        /// the menu only when that bind returns S_OK; otherwise it just frees the item ID list and
        /// the desktop folder.
        /// </summary>
        public void Show2(string filePath, IntPtr hwnd, Point pt)
        {
            IntPtr ptrDesktopFolder;
            ShellAPI.SHGetDesktopFolder(out ptrDesktopFolder);
            UI.Shell.Interfaces.IShellFolder desktopFolder = (UI.Shell.Interfaces.IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrDesktopFolder, typeof(UI.Shell.Interfaces.IShellFolder));

            IntPtr pidlMain = IntPtr.Zero;
            ShellAPI.SFGAO sfgao = 0;
            uint eaten = 0;
            int hr = desktopFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, filePath, ref eaten, out pidlMain, ref sfgao);

            IntPtr retPtr;
            hr = desktopFolder.BindToObject(pidlMain, IntPtr.Zero, ref ShellAPI.IID_IShellFolder, out retPtr);
            if (hr == 0)
            {
                UI.Shell.Interfaces.IContextMenu contextMenu = null;
                IntPtr ptrMenu = IntPtr.Zero;
                IntPtr ptrIContextMenu = IntPtr.Zero; // keeps the contextmenu's IUnknown, needs to be freed on menu's destruction
                IntPtr ptrIContextMenu2 = IntPtr.Zero;
                IntPtr ptrIContextMenu3 = IntPtr.Zero;
                try
                {
                    IntPtr[] apidl = { pidlMain };
                    // The full item ID list is passed relative to the desktop. No owner window is
                    // given here, unlike Show.
                    hr = desktopFolder.GetUIObjectOf(IntPtr.Zero, (UInt32)apidl.Length, apidl, ref ShellAPI.IID_IContextMenu, IntPtr.Zero, out ptrIContextMenu);
                    if (hr == 0)
                    {
                        contextMenu = (UI.Shell.Interfaces.IContextMenu)Marshal.GetTypedObjectForIUnknown(ptrIContextMenu, typeof(UI.Shell.Interfaces.IContextMenu));

                        ptrMenu = ShellAPI.CreatePopupMenu();
                        contextMenu.QueryContextMenu(ptrMenu,
                            0,
                            1,
                            30000,
                            ShellAPI.CMF.EXPLORE | ShellAPI.CMF.CANRENAME |
                                ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift ? ShellAPI.CMF.EXTENDEDVERBS : 0));

                        // Show the menu
                        UInt32 iSelected = ShellAPI.TrackPopupMenuEx(ptrMenu,
                            ShellAPI.TPM.RETURNCMD,
                            pt.X,
                            pt.Y,
                            hwnd,
                            IntPtr.Zero);
                        // The same ID-minus-one offset is used as in Show.
                        if (iSelected >= 1)
                        {
                            var verbA = ContextMenuHelper.GetCommandString(contextMenu, iSelected - 1, true);
                            ContextMenuHelper.InvokeCommand(contextMenu, iSelected - 1, "::{450d8fba-ad25-11d0-98a8-0800361b1103}", pt);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cleanup mirrors Show. retPtr is only released on this path, because it is
                    // only set when the bind succeeded.
                    if (contextMenu != null) Marshal.ReleaseComObject(contextMenu);
                    ShellAPI.DestroyMenu(ptrMenu);
                    if (ptrIContextMenu != IntPtr.Zero) Marshal.Release(ptrIContextMenu);
                    if (ptrIContextMenu2 != IntPtr.Zero) Marshal.Release(ptrIContextMenu2);
                    if (ptrIContextMenu3 != IntPtr.Zero) Marshal.Release(ptrIContextMenu3);
                    Marshal.Release(retPtr);
                }
            }

            // The item ID list and desktop folder are freed whether or not the bind succeeded.
            if (pidlMain != IntPtr.Zero) Marshal.FreeCoTaskMem(pidlMain);
            Marshal.ReleaseComObject(desktopFolder);
            Marshal.Release(ptrDesktopFolder);
        }
    }
}
