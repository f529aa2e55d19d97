/*
 * Checks that LongFileNameHelper turns on long path support, both in the machine setting and for
 * the running process.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace CYMEVEL.IO.FileSystem.Tests
{
    public class LongFileNameHelperTests : TempFolderTest
    {
        /// <summary>
        /// Mono keeps LocalMachine in files under MONO_REGISTRY_PATH, here the test's own folder.
        /// </summary>
        [Fact]
        public void EnableSystemSupport_SetsLongPathsEnabled()
        {
            // On Mono this places LocalMachine in the test's own folder, so the machine's registry
            // is left alone.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Dir);
            // The key is created empty, so the first check expects to find support turned off.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem").Dispose();

            Assert.False(LongFileNameHelper.IsSystemSupportEnabled());
            LongFileNameHelper.EnableSystemSupport();
            Assert.True(LongFileNameHelper.IsSystemSupportEnabled());
        }

        [Fact]
        public void SetIsLongPathAwareProcess_SetsTheProcessFlag()
        {
            // The first assert expects the flag to be unset. Any earlier call in the same test
            // process that left it set would make this assert fail.
            Assert.False(LongFileNameHelper.IsLongPathAwareProcess());
            LongFileNameHelper.SetIsLongPathAwareProcess();
            Assert.True(LongFileNameHelper.IsLongPathAwareProcess());
        }
    }
}
