/*
 * Checks that SMBFile.FromFileInfo builds the same kind of record from SMBLibrary's
 * FileAllInformation and FileDirectoryInformation, and a default record from null.
 */
using System;
using SMBLibrary;
using Xunit;

namespace CYMEVEL.IO.FileSystem.Tests
{
    public class SMBFileTests
    {
        /// <summary>
        /// The time is given in UTC so the tests can check that the record holds it converted to
        /// local time.
        /// </summary>
        private static readonly DateTime WriteTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        [Fact]
        public void FromFileInfo_FileAllInformation()
        {
            // FileAllInformation nests its data: time and attributes in BasicInformation, size in
            // StandardInformation, and name in NameInformation.
            var info = new FileAllInformation();
            info.BasicInformation.LastWriteTime = new SetFileTime(WriteTime);
            info.BasicInformation.FileAttributes = SMBLibrary.FileAttributes.Directory;
            info.StandardInformation.EndOfFile = 1234;
            info.NameInformation.FileName = "report.txt";

            // A second argument is passed here, yet the expected name is the one from
            // NameInformation.
            SMBFile file = SMBFile.FromFileInfo(info, "ignored");

            Assert.Equal("report.txt", file.Name);
            Assert.Equal(1234, file.Length);
            // The time set through SetFileTime is expected back as local time.
            Assert.Equal(WriteTime.ToLocalTime(), file.LastWriteTime);
            Assert.True(file.IsDirectory);
        }

        [Fact]
        public void FromFileInfo_FileDirectoryInformation()
        {
            // No attributes are set, so the directory flag is clear and IsDirectory must be false.
            var info = new FileDirectoryInformation { FileName = "data.bin", LastWriteTime = WriteTime, EndOfFile = 42 };

            SMBFile file = SMBFile.FromFileInfo(info);

            Assert.Equal("data.bin", file.Name);
            Assert.Equal(WriteTime.ToLocalTime(), file.LastWriteTime);
            // The Kind is checked as well, because equal values alone would not show that the
            // record holds local time.
            Assert.Equal(DateTimeKind.Local, file.LastWriteTime.Kind);
            Assert.Equal(42, file.Length);
            Assert.False(file.IsDirectory);
        }

        [Fact]
        public void FromFileInfo_Null_GivesTheDefaultRecord()
        {
            // null is expected to give a record with every field at its default instead of
            // throwing: no name, size 0 and DateTime.MinValue.
            SMBFile file = SMBFile.FromFileInfo(null);

            Assert.Null(file.Name);
            Assert.Equal(0, file.Length);
            Assert.Equal(DateTime.MinValue, file.LastWriteTime);
        }
    }
}
