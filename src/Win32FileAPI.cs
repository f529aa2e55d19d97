/*
 * Declares the Unicode find calls in kernel32 and the record they fill. A search starts with
 * FindFirstFile, reads one WIN32_FIND_DATA per further entry with FindNextFile until it returns
 * false, and has to end with FindClose on the same handle.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace CYMEVEL.IO.FileSystem {
  /// <summary>
  /// kernel32 find functions, in their Unicode form.
  /// </summary>
  public static class Win32FileAPI {
    /// <summary>
    /// Field order and sizes must match the native record, because it is filled by its layout.
    /// CharSet.Unicode makes both name buffers UTF-16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA {
      public uint dwFileAttributes;
      public FILETIME ftCreationTime;
      public FILETIME ftLastAccessTime;
      public FILETIME ftLastWriteTime;
      /// <summary>
      /// The size comes in two 32-bit halves, and Win32FileInfo joins them into one long.
      /// </summary>
      public uint nFileSizeHigh;
      public uint nFileSizeLow;
      public uint dwReserved0;
      public uint dwReserved1;
      /// <summary>
      /// This is a fixed buffer of 260 characters, and the marshaler stops reading at the first
      /// null.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string cFileName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
      public string cAlternateFileName;
    }

    /// <summary>
    /// A failed search returns INVALID_HANDLE_VALUE (-1), not zero, so the handle has to be
    /// compared with that value.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern bool FindClose(IntPtr hFindFile);
  }

  public static class Win32FileConstants {
    /// <summary>
    /// This bit is tested in dwFileAttributes to tell a directory from a file.
    /// </summary>
    public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
  }
};
