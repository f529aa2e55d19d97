using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

namespace CYMEVEL.IO.FileSystem {
  /// <summary>
  /// Win32FileInfo derived class for Win32 directories.
  /// </summary>
  public class Win32DirInfo:Win32FileInfo {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private const int TypeDir = 0;
    private const int TypeFile = 1;
    private const int TypeAll = -1;

    public Win32DirInfo(string fullName):base(fullName) {
    }

    public Win32DirInfo(Win32FileAPI.WIN32_FIND_DATA findData, string fullName):base(findData, fullName) {
    }

    public static Win32DirInfo[] GetArray(string[] dirNames) {
      Win32DirInfo[] result = new Win32DirInfo[dirNames.Length];
      for(int i = 0; i < dirNames.Length; i++) result[i] = new Win32DirInfo(dirNames[i]);
      return result;
    }

    private static Win32FileInfo[] InternalGetDirItems(string fullName, string pattern, int type) {
      List<Win32FileInfo> items = new List<Win32FileInfo>();

      //Normalize the input string for the system calls 
      string inputDir = fullName;
      // Long paths need the \\?\ prefix: "\\server\share" becomes "\\?\UNC\server\share" and
      // "C:\data" becomes "\\?\C:\data". The unprefixed path is kept in inputDir to build the
      // returned names.
      if(fullName.StartsWith(@"\\")) fullName = @"\\?\UNC\" + fullName.Substring(2, fullName.Length - 2);
      else fullName = @"\\?\" + fullName;

      string fileName = fullName;
      // For example, "C:\data" with "*.*" gives the search string "\\?\C:\data\*.*".
      if(!fileName.EndsWith(@"\")) fileName += @"\";
      fileName += pattern;

      Win32FileAPI.WIN32_FIND_DATA findData = new Win32FileAPI.WIN32_FIND_DATA();
      IntPtr hnd = IntPtr.Zero;
      bool end = false;

      //Pathes longer than 255 chars require UNC Pathes
      hnd = Win32FileAPI.FindFirstFile(fileName, out findData);
      // -1 is the invalid handle value. If nothing matches or the directory cannot be opened, the
      // method returns an empty array instead of throwing.
      if(hnd != new IntPtr(-1)) {
        bool fail;

        do {
          bool isDir = (findData.dwFileAttributes & Win32FileConstants.FILE_ATTRIBUTE_DIRECTORY) == Win32FileConstants.FILE_ATTRIBUTE_DIRECTORY;
          bool isFile = !isDir;
          // TypeAll (-1) accepts both kinds. TypeDir keeps only directories and TypeFile keeps
          // only non-directories.
          bool skip = (isDir && type != TypeDir && type != TypeAll) || (isFile && type != TypeFile && type != TypeAll);
          //Don't return the current or the parent directory
          if(!skip && (findData.cFileName.CompareTo(".") == 0 || findData.cFileName.CompareTo("..") == 0)) skip = true;

          if(!skip) {
            // Built from the unprefixed inputDir, so returned names carry no \\?\ prefix.
            // Overwriting fullName is harmless because the search string was already built.
            fullName = inputDir + (inputDir.EndsWith(@"\") ? "" : @"\") + findData.cFileName;

            Win32FileInfo currItem = null;
            // If one entry's info cannot be built, it is logged and left out, and the listing goes
            // on.
            try {
              if(isDir)
                currItem = new Win32DirInfo(findData, fullName);
              else {
                currItem = new Win32FileInfo(findData, fullName);
              };
              items.Add(currItem);
            }
            catch(Exception exc) {
              log.Warn("Error getting file info for " + fullName + ": ", exc);
            };
          };

          // The first entry came from FindFirstFile, so FindNextFile is called only after that
          // entry has been handled. A false result ends the loop.
          fail = !Win32FileAPI.FindNextFile(hnd, out findData);
          if(fail) {
            end = true;
          };
        } while(!end);

        // Closes the search handle, which is open only on this branch.
        Win32FileAPI.FindClose(hnd);
      }
      else hnd = IntPtr.Zero;
      // Results come back ordered by Win32TypeComparer, not in the order the system returned them.
      items.Sort(new Win32TypeComparer());
      return items.ToArray();
    }

    public static Win32FileInfo[] GetDirectories(string inputDir) {
      return GetDirectories(inputDir, "*.*");
    }

    public static Win32FileInfo[] GetDirectories(string inputDir, string pattern) {
      return InternalGetDirItems(inputDir, pattern, TypeDir);
    }

    public static Win32FileInfo[] GetFiles(string inputDir) {
      return GetFiles(inputDir, "*.*");
    }

    public static Win32FileInfo[] GetFiles(string inputDir, string pattern) {
      return InternalGetDirItems(inputDir, pattern, TypeFile);
    }

    public Win32FileInfo[] GetItems() {
      return GetItems("*.*");
    }

    public Win32FileInfo[] GetItems(string pattern) {
      // Lists both files and directories under this instance's own path.
      return InternalGetDirItems(m_fullName, pattern, TypeAll);
    }
  }
};
