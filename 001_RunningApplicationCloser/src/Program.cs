/*
 * Closes or kills running processes whose executable file name equals the second argument,
 * optionally only those owned by the user named in the third. Main reads the arguments, walks
 * every process and, when an owner is given, asks WMI for it through GetProcessOwner.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace RunningApplicationCloser
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
                return;

            // Only the exact string "1" selects a hard kill; any other value asks the process to
            // close its main window.
            var kill = args[0] == "1";
            var process = args[1];
            // An empty owner turns the owner filter off.
            var owner = args.Length > 2 ? args[2] : "";

            Process[] runningProcesses = Process.GetProcesses();

            for(var i = runningProcesses.Length - 1; i >= 0; i--)
            {
                // Processes whose main module can't be read, or which exit or refuse the request,
                // throw and are skipped silently.
                try
                {
                    if(Path.GetFileName(runningProcesses[i].MainModule.FileName) == process)
                    {
                        if(owner == "" || (owner != "" && GetProcessOwner(runningProcesses[i].Id) == owner))
                        { 
                            if (kill)
                                runningProcesses[i].Kill();
                            else
                                runningProcesses[i].CloseMainWindow();
                        }
                    }
                }
                catch
                {

                }
            }
        }

        public static string GetProcessOwner(int processId)
        {
            try
            {
                string query = "Select * From Win32_Process Where ProcessID = " + processId;
                var searcher = new ManagementObjectSearcher(query);
                var processList = searcher.Get();
                foreach (ManagementObject obj in processList)
                {
                    string[] argList = new string[] { string.Empty };
                    // GetOwner writes the user name, without domain, into argList[0]; a return of
                    // 0 means success.
                    int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
                    if (returnVal == 0)
                        return argList[0];
                }

            }
            catch
            {

            }
            // On failure or no match the empty result never equals a given owner, so that process
            // is left alone.
            return "";
        }
    }
}
