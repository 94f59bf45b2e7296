/*
 * Declares the constants, flag enums, structs and P/Invoke signatures that the shell context menu
 * and icon code pass to shell32 and user32. The enums hold only the values this code uses. The
 * structs are laid out sequentially so they match the native layouts field by field, and
 * Marshal.SizeOf on them supplies the size fields the API requires.
 */
using System;
using System.Runtime.InteropServices;

namespace UI.Shell
{
    /// <summary>
    /// The shell32 and user32 calls, flags and interface ids that the shell menu and icons use.
    /// </summary>
    internal static class ShellAPI
    {
        public const int S_OK = 0;
        public const int MAX_PATH = 260;

        /// <summary>
        /// These are static fields, not readonly, because C# cannot pass a readonly field as a ref
        /// argument, and methods such as SHBindToParent take ref Guid riid. Assigning to one would
        /// change the id that every caller passes.
        /// </summary>
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        public static Guid IID_IContextMenu = new Guid("000214E4-0000-0000-C000-000000000046");
        public static Guid IID_IContextMenu2 = new Guid("000214F4-0000-0000-C000-000000000046");
        public static Guid IID_IContextMenu3 = new Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719");

        [Flags]
        public enum CMF : uint
        {
            EXPLORE = 0x00000004,
            CANRENAME = 0x00000010,
            EXTENDEDVERBS = 0x00000100
        }

        [Flags]
        public enum TPM : uint
        {
            RETURNCMD = 0x0100
        }

        /// <summary>
        /// Each value is passed on its own to GetCommandString; ContextMenuHelper chooses one of
        /// the two and never ORs them together.
        /// </summary>
        [Flags]
        public enum GCS : uint
        {
            VERBW = 4,
            HELPTEXTW = 5
        }

        [Flags]
        public enum CMIC : uint
        {
            UNICODE = 0x00004000,
            SHIFT_DOWN = 0x10000000,
            CONTROL_DOWN = 0x40000000,
            PTINVOKE = 0x20000000
        }

        [Flags]
        public enum SFGAO : uint
        {
            FOLDER = 0x20000000,
        }

        [Flags]
        public enum SHGFI : uint
        {
            ICON = 0x000000100,
            SMALLICON = 0x000000001,
            ADDOVERLAYS = 0x000000020,
        }

        public enum SW
        {
            SHOWNORMAL = 1,
        }

        /// <summary>
        /// The field order must match the native structure exactly. cbSize must be set from
        /// Marshal.SizeOf of this type. The ANSI fields are marshalled as LPStr and the wide ones
        /// as LPWStr, and with CMIC.UNICODE set the handler reads the W fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CMINVOKECOMMANDINFOEX
        {
            public int cbSize;
            public CMIC fMask;
            public IntPtr hwnd;
            /// <summary>
            /// This holds a command offset cast to a pointer rather than a string pointer;
            /// ContextMenuHelper stores idcmd here and in lpVerbW.
            /// </summary>
            public IntPtr lpVerb;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpDirectory;
            public SW nShow;
            public int dwHotKey;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpTitle;
            public IntPtr lpVerbW;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpParametersW;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDirectoryW;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpTitleW;
            /// <summary>
            /// This is read only when fMask includes CMIC.PTINVOKE.
            /// </summary>
            public POINT ptInvoke;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// The two strings are inline character arrays of MAX_PATH and 80 wide characters.
        /// Marshal.SizeOf therefore counts them, and that size is what SHGetFileInfo is given as
        /// cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32", EntryPoint = "SHParseDisplayName", CharSet = CharSet.Unicode)]
        public static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, UInt32 sfgaoIn, out UInt32 psfgaoOut);

        [DllImport("shell32", EntryPoint = "SHBindToParent")]
        public static extern int SHBindToParent(IntPtr pidl, ref Guid riid, out IntPtr ppv, out IntPtr ppidlLast);

        [DllImport("shell32", EntryPoint = "SHGetDesktopFolder")]
        public static extern int SHGetDesktopFolder(out IntPtr ppshf);

        /// <summary>
        /// With SHGFI.ICON in the flags, a zero return means failure; ShellIcon checks for that.
        /// </summary>
        [DllImport("shell32", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// The caller owns the returned menu handle and must pair it with DestroyMenu.
        /// </summary>
        [DllImport("user32", EntryPoint = "CreatePopupMenu")]
        public static extern IntPtr CreatePopupMenu();

        [DllImport("user32", EntryPoint = "DestroyMenu")]
        public static extern bool DestroyMenu(IntPtr hMenu);

        /// <summary>
        /// With TPM.RETURNCMD the function returns the id of the chosen item instead of posting it,
        /// and 0 when the menu is dismissed.
        /// </summary>
        [DllImport("user32", EntryPoint = "TrackPopupMenuEx")]
        public static extern UInt32 TrackPopupMenuEx(IntPtr hmenu, TPM flags, int x, int y, IntPtr hwnd, IntPtr lptpm);
    }
}
