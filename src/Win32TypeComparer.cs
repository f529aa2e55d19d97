using System;
using System.Collections.Generic;

namespace CYMEVEL.IO.FileSystem {
  /// <summary>
  /// Sorts directories before files, then by name without regard to case.
  /// </summary>
  public class Win32TypeComparer:IComparer<Win32FileInfo> {
    public int Compare(Win32FileInfo x, Win32FileInfo y) {
      int byType = (y is Win32DirInfo).CompareTo(x is Win32DirInfo);
      if(byType != 0) return byType;
      return String.Compare(x.Name, y.Name, true);
    }
  }
};
