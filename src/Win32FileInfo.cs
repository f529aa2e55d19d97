/*
 * Holds the full name, the bare name and the size of one entry. The size is set only when the
 * entry comes from a find record; a name alone gives length 0.
 */
using System;

namespace CYMEVEL.IO.FileSystem {
  /// <summary>
  /// A file found by the Win32 find functions, or named by its full name.
  /// </summary>
  public class Win32FileInfo {
    protected string m_fullName;
    private string m_name;
    private long m_length;

    public Win32FileInfo(string fullName) {
      m_fullName = fullName;
      // Trailing separators are trimmed first so that "C:\dir\" gives "dir" and not an empty name.
      // With no separator, LastIndexOfAny gives -1, so the whole string is kept.
      string trimmed = fullName.TrimEnd('\\', '/');
      m_name = trimmed.Substring(trimmed.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
    }

    public Win32FileInfo(Win32FileAPI.WIN32_FIND_DATA findData, string fullName) {
      m_fullName = fullName;
      m_name = findData.cFileName;
      // Casting to long before the shift keeps the high half. For example, high 1 and low 5 give
      // 4294967301.
      m_length = ((long)findData.nFileSizeHigh << 32) | findData.nFileSizeLow;
    }

    public string FullName {
      get { return m_fullName; }
    }

    public string Name {
      get { return m_name; }
    }

    public long Length {
      get { return m_length; }
    }
  }
};
