using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using UI.Shell.Interfaces;

namespace UI.Shell
{
    /// <summary>
    /// Reads and runs the verbs of a shell context menu.
    /// </summary>
    internal static class ContextMenuHelper
    {
        /// <summary>
        /// The verb (or, when executeString is false, the help text) of a menu command.
        /// </summary>
        public static string GetCommandString(IContextMenu iContextMenu, uint idcmd, bool executeString)
        {
            byte[] buffer = new byte[ShellAPI.MAX_PATH * 2];
            ShellAPI.GCS flags = executeString ? ShellAPI.GCS.VERBW : ShellAPI.GCS.HELPTEXTW;
            if (iContextMenu.GetCommandString(idcmd, flags, 0, buffer, ShellAPI.MAX_PATH) != ShellAPI.S_OK)
                return null;
            string text = Encoding.Unicode.GetString(buffer);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// Runs the menu command idcmd in the folder parentFolder, as chosen at point pt.
        /// </summary>
        public static void InvokeCommand(IContextMenu iContextMenu, uint idcmd, string parentFolder, Point pt)
        {
            var invoke = new ShellAPI.CMINVOKECOMMANDINFOEX();
            invoke.cbSize = Marshal.SizeOf(typeof(ShellAPI.CMINVOKECOMMANDINFOEX));
            invoke.lpVerb = (IntPtr)idcmd;
            invoke.lpDirectory = parentFolder;
            invoke.lpVerbW = (IntPtr)idcmd;
            invoke.lpDirectoryW = parentFolder;
            invoke.fMask = ShellAPI.CMIC.UNICODE | ShellAPI.CMIC.PTINVOKE |
                ((Control.ModifierKeys & Keys.Control) != 0 ? ShellAPI.CMIC.CONTROL_DOWN : 0) |
                ((Control.ModifierKeys & Keys.Shift) != 0 ? ShellAPI.CMIC.SHIFT_DOWN : 0);
            invoke.ptInvoke = new ShellAPI.POINT(pt.X, pt.Y);
            invoke.nShow = ShellAPI.SW.SHOWNORMAL;
            iContextMenu.InvokeCommand(ref invoke);
        }
    }
}
