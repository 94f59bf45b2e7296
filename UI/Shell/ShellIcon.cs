/*
 * Gets a file's small shell icon handle from SHGetFileInfo, either with overlays added or without
 * them. Both public methods share one private call that differs only in its flags.
 */
using System;
using System.Runtime.InteropServices;

namespace UI.Shell
{
    /// <summary>
    /// The small shell icon of a file, with or without its overlay.
    /// </summary>
    internal static class ShellIcon
    {
        public static bool GetIcon(string path, ref IntPtr hIcon)
        {
            return GetIcon(path, ShellAPI.SHGFI.ICON | ShellAPI.SHGFI.SMALLICON | ShellAPI.SHGFI.ADDOVERLAYS, ref hIcon);
        }

        public static bool GetIconWithoutOverlay(string path, ref IntPtr hIcon)
        {
            return GetIcon(path, ShellAPI.SHGFI.ICON | ShellAPI.SHGFI.SMALLICON, ref hIcon);
        }

        private static bool GetIcon(string path, ShellAPI.SHGFI flags, ref IntPtr hIcon)
        {
            var info = new ShellAPI.SHFILEINFO();
            IntPtr result = ShellAPI.SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags);
            // Both the return value and the icon handle are checked. On failure hIcon keeps
            // whatever value the caller passed in.
            if (result == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                return false;
            // The handle now belongs to the caller, who must release it.
            hIcon = info.hIcon;
            return true;
        }
    }
}
