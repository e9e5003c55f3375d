/*
 * Appends timestamped lines to log.log beside the executing assembly. The shared lock keeps
 * threads from writing at the same time, and any write failure is swallowed, so Log never reports
 * an error.
 */
using System;
using System.IO;
using System.Reflection;

namespace EmailChecker
{
    public class Logger
    {
        public static string logfile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\log.log";
        private static Object lockObj = new Object();

        public static void Log(string str)
        {
            lock (lockObj)
            {
                try
                {
                    File.AppendAllText(logfile, DateTime.Now.ToString("yyyy. MM. dd. HH:mm:ss") + " " + str + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
