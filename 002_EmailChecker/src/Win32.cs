/*
 * Static helpers that call into Windows directly. MinimizeRelease trims the process working set
 * and forces garbage collection, and GetBIOSSerial reads the BIOS serial number through a WMI
 * query.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace EmailChecker {
    public class Win32 {
        [DllImport("KERNEL32.DLL", EntryPoint="SetProcessWorkingSetSize", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);
        [DllImport("KERNEL32.DLL", EntryPoint="GetCurrentProcess", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();
        [DllImport("USER32.DLL", EntryPoint="DestroyIcon", SetLastError=true)]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        public static void MinimizeRelease()
        {
            IntPtr handle = GetCurrentProcess();
            // Passing -1 for both sizes asks Windows to remove as many pages as possible from the
            // process working set.
            SetProcessWorkingSetSize(handle, (IntPtr)(-1), (IntPtr)(-1));
            GC.Collect();
            // Waiting for finalizers and collecting again reclaims objects that became unreachable
            // only after their finalizers ran.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public static string GetBIOSSerial()
        {
            string serial = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                // If the query returns several objects, the last one's serial is returned. With no
                // objects, or on any exception, the initial empty string is returned.
                foreach (ManagementObject bios in searcher.Get())
                {
                    serial = bios["SerialNumber"].ToString();
                }
                return serial;
            }
            catch(Exception)
            {
                return serial;
            }
        }
    }
}
