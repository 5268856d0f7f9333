/*
 * Declares the shell folder COM interface so managed code can call a folder object through an
 * interface pointer; because it derives from IUnknown, the order of the members here fixes the
 * vtable slots, so they must not be reordered. PreserveSig is set on every method, so a failure
 * comes back as an HRESULT integer that the caller must check rather than as a thrown exception.
 */
namespace LormeMex.Configuration.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// See MSDN.
    /// </summary>
    [ComImport]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder
    {
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref NativeMethods.SFGAO pdwAttributes);

        [PreserveSig]
        int EnumObjects(IntPtr hwnd, NativeMethods.SHCONTF grfFlags, out IntPtr enumIDList);

        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

        /// <summary>
        /// riid is passed by reference, as the native method takes a pointer to the interface id,
        /// like the ref Guid used in BindToObject and GetUIObjectOf.
        /// </summary>
        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// cidl is the number of item ids in apidl. rgfInOut carries the requested attribute bits
        /// in and returns the bits that hold for all of those items.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref NativeMethods.SFGAO rgfInOut);

        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, NativeMethods.SHGNO uFlags, out NativeMethods.STRRET lpName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, NativeMethods.SHGNO uFlags, out IntPtr ppidlOut);
    }
}
