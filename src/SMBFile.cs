/*
 * Turns one SMBLibrary FileInformation result into a flat SMBFile holding a name, local last-write
 * time, length and directory flag. FromFileInfo sorts the input by type: FileDirectoryInformation
 * fills the record at once, while FileAllInformation is split into its basic, standard and name
 * parts so they go through the same steps as those single-part types.
 */
using SMBLibrary; // for FileInformation types
using System; // for DateTime, Enum
using System.IO;

namespace CYMEVEL.IO.FileSystem
{
	public class SMBFile
	{
		public DateTime LastWriteTime { get; set; }
		public long Length { get; set; }
		public string Name { get; set; }
		public bool IsDirectory { get; set; }

		/// <summary>
		/// Any other type, or a null finfo, gives an SMBFile with only Name set, and only if
		/// fileName is given. LastWriteTime stays DateTime.MinValue, Length stays 0 and IsDirectory
		/// stays false.
		/// </summary>
		public static SMBFile FromFileInfo(FileInformation finfo, string fileName = null)
		{
            FileBasicInformation basicInfo          = null;
            FileStandardInformation standardInfo    = null;
            FileAllInformation allInfo              = null;
            FileNameInformation nameInfo            = null;
            SMBFile simpleFileInfo                  = new SMBFile();

            if (finfo is FileBasicInformation)
            {
                basicInfo = (FileBasicInformation)finfo;
            }
            else if (finfo is FileStandardInformation)
            {
                standardInfo = (FileStandardInformation)finfo;
            }
            else if (finfo is FileNameInformation)
            {
                nameInfo = (FileNameInformation)finfo;
            }
            else if (finfo is FileDirectoryInformation)
            {
                var info = (FileDirectoryInformation)finfo;
                if (!string.IsNullOrEmpty(info.FileName))
					simpleFileInfo.Name = info.FileName;
                simpleFileInfo.LastWriteTime = info.LastWriteTime.ToLocalTime();
                simpleFileInfo.Length = info.EndOfFile;
                if (info.FileAttributes.HasFlag(SMBLibrary.FileAttributes.Directory))
                    simpleFileInfo.IsDirectory = true;
            }
            else if (finfo is FileAllInformation)
            {
                // Any of these parts may be null; the null checks below skip a missing part
                // instead of failing.
                allInfo     = (FileAllInformation)finfo;
                basicInfo   = allInfo.BasicInformation;
                standardInfo= allInfo.StandardInformation;
                nameInfo    = allInfo.NameInformation;
            }

			// An explicit name replaces the one from FileDirectoryInformation, but a non-empty
			// FileNameInformation name below replaces it again.
			if (!string.IsNullOrEmpty(fileName)) simpleFileInfo.Name = fileName;

            if (basicInfo != null)
            {
                // Without a stored time, LastWriteTime keeps its default of DateTime.MinValue on
                // this path.
                if (basicInfo.LastWriteTime.Time.HasValue)  simpleFileInfo.LastWriteTime    = basicInfo.LastWriteTime.Time.Value.ToLocalTime();
                if (basicInfo.FileAttributes.HasFlag(SMBLibrary.FileAttributes.Directory)) simpleFileInfo.IsDirectory = true;
            }

            if (standardInfo != null)
                simpleFileInfo.Length = standardInfo.EndOfFile;

            if (nameInfo != null)
            {
                // Drops the folder, e.g. "\docs\report.txt" becomes "report.txt".
                if (!string.IsNullOrEmpty(nameInfo.FileName))
                    simpleFileInfo.Name = Path.GetFileName(nameInfo.FileName);
            }

			return simpleFileInfo;
		}
		public override string ToString()
		{
			// in debugger, simpleFileInfo.ToString() now tooltips its Name
			return Name;
		}
	}
}
