/*
 * Declares the COM classes and interfaces that Shortcut uses to make and read link files. Creating
 * ShellLink or InternetShortcut gives a COM object, and casting that object to one of the
 * interfaces declared here reaches its methods. Because calls go through the interface's method
 * table, each declaration has to match the native layout exactly.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CYMEVEL.IO.FileSystem
{
    /// <summary>
    /// The shell's COM link objects and the interfaces that Shortcut calls on them.
    /// </summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    internal class ShellLink
    {
    }

    /// <summary>
    /// This is the class behind the shell's internet shortcut object; its URL is set through
    /// IUniformResourceLocator.
    /// </summary>
    [ComImport, Guid("FBF23B40-E3F0-101B-8488-00AA003E56F8")]
    internal class InternetShortcut
    {
    }

    /// <summary>
    /// IShellLinkW, in vtable order up to SetPath.
    /// </summary>
    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLink
    {
        /// <summary>
        /// COM calls go by slot position, so every method up to SetPath must be declared in this
        /// order, even if it is never called. Removing or moving one shifts every later slot. Each
        /// cch is the capacity of the StringBuilder in characters.
        /// </summary>
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, out IntPtr pfd, int fFlags);
        void GetIDList(out IntPtr ppidl);
        void SetIDList(IntPtr pidl);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
        void GetHotkey(out short pwHotkey);
        void SetHotkey(short wHotkey);
        void GetShowCmd(out int piShowCmd);
        void SetShowCmd(int iShowCmd);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
        void Resolve(IntPtr hwnd, int fFlags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }

    /// <summary>
    /// This interface is also declared in method-table order. GetClassID comes first because
    /// IPersistFile extends IPersist.
    /// </summary>
    [ComImport, Guid("0000010b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersistFile
    {
        void GetClassID(out Guid pClassID);
        /// <summary>
        /// With PreserveSig the HRESULT comes back as the int result instead of being thrown.
        /// IsDirty answers S_FALSE (1) for an unchanged object, and that is not an error.
        /// </summary>
        [PreserveSig]
        int IsDirty();
        /// <summary>
        /// A failing Load returns its HRESULT and does not throw, so the caller must test the
        /// result itself.
        /// </summary>
        [PreserveSig]
        int Load([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, uint dwMode);
        /// <summary>
        /// Without PreserveSig, a failing HRESULT becomes an exception. fRemember is marshaled as a
        /// 4-byte Win32 BOOL.
        /// </summary>
        void Save([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [MarshalAs(UnmanagedType.Bool)] bool fRemember);
        void SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] string pszFileName);
    }

    /// <summary>
    /// IUniformResourceLocatorW.
    /// </summary>
    [ComImport, Guid("CABB0DA0-DA57-11CF-9974-0020AFD79762"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IUniformResourceLocator
    {
        /// <summary>
        /// The caller has to check the returned HRESULT, since a failure does not throw.
        /// </summary>
        [PreserveSig]
        int SetURL([MarshalAs(UnmanagedType.LPWStr)] string pcszURL, uint dwInFlags);
    }

    internal enum StgmConstants : uint
    {
        /// <summary>
        /// This is the read-only access mode that is passed to Load as dwMode.
        /// </summary>
        STGM_READ = 0,
    }
}
