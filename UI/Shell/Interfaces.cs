/*
 * Declares COM interfaces through which the shell's folder and context-menu objects are called
 * directly. Every method is marked PreserveSig, so it returns the raw HRESULT as an int instead of
 * throwing, and callers compare it with ShellAPI.S_OK. The GUIDs match the IID fields in ShellAPI,
 * which are passed as riid when such an object is requested. Objects reach these interfaces as
 * IntPtr values from the out parameters and are cast there.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UI.Shell.Interfaces
{
    /// <summary>
    /// The runtime builds the vtable from declaration order, so the methods must stay in exactly
    /// this order; inserting or reordering one would call the wrong native slot.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E6-0000-0000-C000-000000000046")]
    internal interface IShellFolder
    {
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
            ref uint pchEaten, out IntPtr ppidl, ref ShellAPI.SFGAO pdwAttributes);

        [PreserveSig]
        int EnumObjects(IntPtr hwnd, uint grfFlags, out IntPtr enumIDList);

        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// SizeParamIndex = 0 makes the marshaller take the array's length from cidl, so cidl must
        /// equal apidl.Length.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref ShellAPI.SFGAO rgfInOut);

        /// <summary>
        /// Here the count is the second parameter (index 1), so cidl must match apidl.Length.
        /// </summary>
        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
            ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

        /// <summary>
        /// pName is a raw pointer to memory the caller allocates and later reads; no string is
        /// marshalled.
        /// </summary>
        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, uint uFlags, IntPtr pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E4-0000-0000-C000-000000000046")]
    internal interface IContextMenu
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, ShellAPI.CMF uFlags);

        [PreserveSig]
        int InvokeCommand(ref ShellAPI.CMINVOKECOMMANDINFOEX info);

        /// <summary>
        /// The caller owns the byte buffer, and cch counts characters, not bytes. ContextMenuHelper
        /// passes a MAX_PATH * 2 byte buffer with cch MAX_PATH, which is enough for MAX_PATH UTF-16
        /// characters.
        /// </summary>
        [PreserveSig]
        int GetCommandString(uint idcmd, ShellAPI.GCS uflags, uint reserved,
            [MarshalAs(UnmanagedType.LPArray)] byte[] commandstring, int cch);
    }

    /// <summary>
    /// COM interop does not inherit vtable slots from a base interface, so the IContextMenu methods
    /// are declared again, in the same order, ahead of the added ones.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F4-0000-0000-C000-000000000046")]
    internal interface IContextMenu2
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, ShellAPI.CMF uFlags);

        [PreserveSig]
        int InvokeCommand(ref ShellAPI.CMINVOKECOMMANDINFOEX info);

        [PreserveSig]
        int GetCommandString(uint idcmd, ShellAPI.GCS uflags, uint reserved,
            [MarshalAs(UnmanagedType.LPArray)] byte[] commandstring, int cch);

        [PreserveSig]
        int HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719")]
    internal interface IContextMenu3
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, ShellAPI.CMF uFlags);

        [PreserveSig]
        int InvokeCommand(ref ShellAPI.CMINVOKECOMMANDINFOEX info);

        [PreserveSig]
        int GetCommandString(uint idcmd, ShellAPI.GCS uflags, uint reserved,
            [MarshalAs(UnmanagedType.LPArray)] byte[] commandstring, int cch);

        [PreserveSig]
        int HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);

        [PreserveSig]
        int HandleMenuMsg2(uint uMsg, IntPtr wParam, IntPtr lParam, IntPtr plResult);
    }
}
