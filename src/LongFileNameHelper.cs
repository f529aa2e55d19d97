/*
 * Checks and enables Windows long-path support at two levels: the machine-wide LongPathsEnabled
 * registry value and the long-path-aware flag in the current process's PEB. EnableSystemSupport
 * writes 1 to the registry only when IsSystemSupportEnabled does not already read it as 1. The two
 * process methods share one sequence: NtQueryInformationProcess with class 0 fills a
 * PROCESS_BASIC_INFORMATION buffer, its PebBaseAddress is marshalled as the first four PEB bytes,
 * and bit 0x80 of the fourth byte is tested or set.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace CYMEVEL.IO.FileSystem
{
    /// <summary>
    /// Selection criteria for enumerating paths
    /// Support for long path names is non trivial 
    /// https://learn.microsoft.com/en-us/windows/win32/fileio/maximum-file-path-limitation?tabs=registry
    /// 
    /// https://stackoverflow.com/questions/41878503/windows-api-longpathsenabled-value-reverts-to-0-after-reboot?rq=3
    /// </summary>
    public class LongFileNameHelper
    {     
        private const string REGPATH = @"SYSTEM\CurrentControlSet\Control\FileSystem";

        public static void EnableSystemSupport()
        {
            if(!IsSystemSupportEnabled())
            {
                try
                {
                    // Opening with writable true needs write access to HKEY_LOCAL_MACHINE; without
                    // it OpenSubKey or SetValue throws, and the catch rethrows the exception
                    // unchanged.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGPATH, true))
                    {
                        // The value is passed as an int, so the registry gets a DWORD of 1, the
                        // same type and value that IsSystemSupportEnabled checks for.
                        key.SetValue("LongPathsEnabled", 1);
                    }
                }catch (Exception) { throw; }
            }
        }

        /// <summary>
        /// Returns true if long path names are enabled at system level
        /// </summary>
        /// <returns></returns>
        public static bool IsSystemSupportEnabled()
        {
            bool isEnabled = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGPATH))
            {
                Object o = key.GetValue("LongPathsEnabled");
                // A DWORD comes back boxed as int and passes this test; a missing value (null) or
                // any other type fails it. Only exactly 1 reads as enabled, so 0 or 2 both read as
                // disabled.
                if (o is Int32?)
                {
                    Int32? res = (Int32?)o;
                    if(res.HasValue)
                        if (res == 1) isEnabled = true;
                }
            }
            return isEnabled;
        }

        /// <summary>
        /// Part of the required process to set an application to be 'Long Path Aware' is to also set a state in the PEB
        /// This is private data to Windows, but in .NET we can invoke NtQueryInformationProcess to get its contents.
        /// https://learn.microsoft.com/en-us/windows/win32/fileio/maximum-file-path-limitation?tabs=registry#enable-long-paths-in-windows-10-version-1607-and-later
        /// To use, we must have the IsPackedWithMSIX MANIFEST attribute set 
        /// </summary>
        public static bool IsLongPathAwareProcess()
        {

            bool enabled = false;
            Process currentProcess = Process.GetCurrentProcess();
            var currentProcessHandle = currentProcess.Handle;
            // The unmanaged buffer is sized to the marshalled PROCESS_BASIC_INFORMATION. With Pack
            // = 1 and six pointer-sized fields, that is 48 bytes in a 64-bit process or 24 in a
            // 32-bit one.
            IntPtr PBI = Marshal.AllocHGlobal(Marshal.SizeOf(
                typeof(Native.PROCESS_BASIC_INFORMATION)));
            IntPtr pReturnLength = Marshal.AllocHGlobal(8);

            // now call the DLL
            var result = Native.NtQueryInformationProcess(currentProcessHandle, 0,
                PBI, (uint)Marshal.SizeOf(typeof(Native.PROCESS_BASIC_INFORMATION)), pReturnLength);

            Marshal.FreeHGlobal(pReturnLength);
            // A zero NTSTATUS means success; on any other result the method only frees the buffer
            // and reports false.
            if (result == 0)
            {
                var pbi = Marshal.PtrToStructure<Native.PROCESS_BASIC_INFORMATION>(PBI);

                IntPtr PEBeginning = pbi.PebBaseAddress;
                // Marshalling PEB_Beginning copies just the first four bytes at PebBaseAddress
                // into a managed struct, which is enough to reach BitField1.
                var peb = Marshal.PtrToStructure<Native.PEB_Beginning>(PEBeginning);

                Native.PEBBitField1 bits = peb.BitField1;
                // Masking with the single flag ignores the other seven bits; for example, 0x84 &
                // 0x80 gives 0x80.
                if ((bits & Native.PEBBitField1.IsLongPathAwareProcess) == Native.PEBBitField1.IsLongPathAwareProcess)
                {
                    // flag is enabled
                    enabled = true;
                }
            }
            Marshal.FreeHGlobal(PBI);

            return enabled;  
        }


        /// <summary>
        /// Runs the same query as IsLongPathAwareProcess, but ORs the flag in instead of reporting
        /// it. Nothing is returned, and a failed query changes nothing.
        /// </summary>
        public static void SetIsLongPathAwareProcess()
        {
            // Run in context of dotnet framework 4.6 or later
            // Must be run as an administrator
            // https://www.oipapio.com/question-7516468

            Process currentProcess = Process.GetCurrentProcess();
            var currentProcessHandle = currentProcess.Handle;
            IntPtr PBI = Marshal.AllocHGlobal(Marshal.SizeOf(
                typeof(Native.PROCESS_BASIC_INFORMATION)));
            IntPtr pReturnLength = Marshal.AllocHGlobal(8);

            // now call the DLL
            var result = Native.NtQueryInformationProcess(currentProcessHandle, 0,
                PBI, (uint)Marshal.SizeOf(typeof(Native.PROCESS_BASIC_INFORMATION)), pReturnLength);

            Marshal.FreeHGlobal(pReturnLength);
            if (result == 0)
            {
                var pbi = Marshal.PtrToStructure<Native.PROCESS_BASIC_INFORMATION>(PBI);

                IntPtr PEBeginning = pbi.PebBaseAddress;
                var peb = Marshal.PtrToStructure<Native.PEB_Beginning>(PEBeginning);

                Native.PEBBitField1 bits = peb.BitField1;
                // The OR is applied to a managed copy, so StructureToPtr must write it back to
                // PebBaseAddress; for example, 0x04 becomes 0x84, and an already set bit stays
                // set.
                peb.BitField1 = bits | Native.PEBBitField1.IsLongPathAwareProcess;
                Marshal.StructureToPtr(peb, PEBeginning, false);                
            }
            Marshal.FreeHGlobal(PBI);
        }


        private static class Native
        {
            /// <summary>
            /// Both callers pass information class 0 with a PROCESS_BASIC_INFORMATION buffer; the
            /// int result is an NTSTATUS, with 0 for success.
            /// </summary>
            [DllImport("ntdll.dll", SetLastError = true)]
            internal static extern int NtQueryInformationProcess(
                    IntPtr processHandle, int processInformationClass,
                    IntPtr processInformation, uint processInformationLength,
                    IntPtr returnLength);

            // https://www.pinvoke.net/default.aspx/kernel32.createdirectory
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, BestFitMapping = false)]
            internal static extern bool CreateDirectory(String path, SECURITY_ATTRIBUTES lpSecurityAttributes);

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct PROCESS_BASIC_INFORMATION
            {
                public IntPtr ExitStatus;
                public IntPtr PebBaseAddress;
                public IntPtr AffinityMask;
                public IntPtr BasePriority;
                public UIntPtr UniqueProcessId;
                public IntPtr InheritedFromUniqueProcessId;
                // member function
                public int Size { get => Marshal.SizeOf(typeof(PROCESS_BASIC_INFORMATION));}                
            }

            /// <summary>
            /// Bits of the fourth PEB byte; this class tests or sets only IsLongPathAwareProcess
            /// (0x80).
            /// </summary>
            [Flags]
            internal enum PEBBitField1 : byte
            {
                None = 0,
                ImageUsesLargePages = 0x01,
                IsProtectedProcess = 0x02,
                IsImageDynamicallyRelocated = 0x04,
                SkipPatchingUser32Forwarders = 0x08,
                IsPackagedProcess = 0x10,
                IsAppContainer = 0x20,
                IsProtectedProcessLight = 0x40,
                IsLongPathAwareProcess = 0x80,
            }

            /// <summary>
            /// Pack = 1 keeps the four bytes contiguous, so BitField1 lands at offset 3 from the
            /// PEB base.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct PEB_Beginning
            {
                byte InheritedAddressSpace;             
                byte ReadImageFileExecOptions;          
                byte BeingDebugged;                     
                public PEBBitField1 BitField1;
            }

            // https://www.pinvoke.net/default.aspx/kernel32.createdirectory
            [StructLayout(LayoutKind.Sequential)]
            internal class SECURITY_ATTRIBUTES
            {
                internal int nLength = 0;
                internal IntPtr pSecurityDescriptor = IntPtr.Zero;
                internal int bInheritHandle = 0;
            }
            
        }


        
      
    }
}
