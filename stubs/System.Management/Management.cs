// Stand-in for the framework's System.Management (WMI) where it is not available (Mono on
// Linux). It holds only what RunningApplicationCloser calls and answers its one query,
// "Select * From Win32_Process Where ProcessID = N", from this machine's process table:
// GetOwner gives the user name of the process's real uid, read from /proc and /etc/passwd.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            Match m = Regex.Match(query, @"^\s*select\s+\*\s+from\s+Win32_Process\s+where\s+ProcessID\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new NotSupportedException("Query not supported by this stand-in: " + query);
            if (Directory.Exists("/proc/" + m.Groups[1].Value))
                objects.Add(new ManagementObject(int.Parse(m.Groups[1].Value)));
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly int processId;

        internal ManagementObject(int processId)
        {
            this.processId = processId;
        }

        /// <summary>
        /// Only GetOwner is known: it puts the owner's user name into args[0] and returns 0, or
        /// returns 2 (access denied) when the process is gone or its user can't be named.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "GetOwner")
                throw new NotSupportedException("Method not supported by this stand-in: " + methodName);
            string uid = null;
            try
            {
                foreach (string line in File.ReadAllLines("/proc/" + processId + "/status"))
                    if (line.StartsWith("Uid:"))
                        uid = line.Substring(4).Trim().Split('\t', ' ')[0];
                foreach (string line in File.ReadAllLines("/etc/passwd"))
                {
                    string[] fields = line.Split(':');
                    if (uid != null && fields.Length > 2 && fields[2] == uid)
                    {
                        args[0] = fields[0];
                        return 0u;
                    }
                }
            }
            catch (IOException)
            {
            }
            return 2u;
        }
    }
}
