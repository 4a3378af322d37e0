/*
 * Appends timestamped lines from any thread to a log beside the executable, named after the
 * process, for example PicturethrillLog.txt. The log is deleted once per run, moved aside to the
 * Previous file past 204800 bytes, and write errors are swallowed, so logging never throws to
 * callers. Group writes a start line and a Done line for use in a using block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ralvalin.Picturethrill
{
    public class Log
    {
        private static string filePath = Path.Combine(Settings.CurrentProcessDirectoryPath, Process.GetCurrentProcess().ProcessName + "Log.txt");
        private static string filePathPrevious = Path.Combine(Settings.CurrentProcessDirectoryPath, Process.GetCurrentProcess().ProcessName + "LogPrevious.txt");
        private static long MaxFileSize = 200 * 1024;
        private static object logLock = new object();

        /// <summary>
        /// Runs once, before the first Comment, so each run starts with a fresh log.
        /// </summary>
        static Log()
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Comment(string message)
        {
            // Lets only one thread at a time write, check the size and rotate, so lines do not
            // interleave.
            lock (logLock)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(filePath);

                    if (fileInfo.Exists && fileInfo.Length > MaxFileSize)
                    {
                        File.Copy(filePath, filePathPrevious, true);
                        File.Delete(filePath);
                    }

                    using (StreamWriter writer = new StreamWriter(filePath, true))
                    {
                        // Each line holds local time, the managed thread id, then the message.
                        writer.WriteLine(DateTime.Now + " " + Thread.CurrentThread.ManagedThreadId + " " + message);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static IDisposable Group(string groupName)
        {
            return new CloseGroup(groupName);
        }

        private class CloseGroup : IDisposable
        {
            private string groupName;

            public CloseGroup(string groupName)
            {
                this.groupName = groupName;
                Log.Comment(this.groupName);
            }

            /// <summary>
            /// Writes a line on every call, so disposing twice logs Done twice.
            /// </summary>
            public void Dispose()
            {
                Log.Comment(groupName + " Done");
            }
        }
    }
}
