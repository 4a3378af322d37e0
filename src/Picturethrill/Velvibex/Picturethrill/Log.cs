/*
 * Appends timestamped, thread-tagged lines to a text file beside the running program and reports
 * errors to a remote error-reporting client. Each line carries the thread's current group depth as
 * indentation: BeginGroup writes its message and then deepens that thread's indent, and EndGroup
 * shrinks the indent and then writes. Group wraps that pair in a disposable, so a using block
 * brackets a piece of work in the log. The file path, the size limit, the per-thread indent table
 * and the single lock are all static and shared by every caller. Every method that touches the
 * file or the indent table does so while holding that lock.
 */
namespace Velvibex.Picturethrill
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Mail;
    using System.Threading;

    ///<summary>
    ///Log
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Disposable returned by Group: the constructor opens the group and Dispose closes it, so
        /// a using block always brings the indent back even when the block exits early.
        /// </summary>
        private class CloseGroup : IDisposable
        {
            private string groupName;

            public CloseGroup(string groupName)
            {
                this.groupName = groupName;
                Log.BeginGroup(this.groupName);
            }

            public void Dispose()
            {
                // The end line repeats the group name with " Done" after it, so the start and end
                // of each group can be matched when reading the file.
                Log.EndGroup(groupName + " Done");
            }
        }

        /// <summary>
        /// The current log file and the file it is rolled into once it passes MaxFileSize; both are
        /// named after the process and sit in its directory.
        /// </summary>
        private static string filePath;
        private static string filePathPrevious;
        private static long MaxFileSize;
        private static object logLock;
        /// <summary>
        /// Maps a managed thread id to that thread's group depth, so interleaved threads each keep
        /// their own indentation.
        /// </summary>
        private static Dictionary<int, int> threadIndentHash;

        // Cleanup on start
        static Log()
        {
            // Both names are built from the process name, so a process called Foo writes
            // FooLog.txt and rolls over into FooLogPrevious.txt.
            filePath = Path.Combine(Settings.CurrentProcessDirectoryPath, Process.GetCurrentProcess().ProcessName + @"Log.txt");
            filePathPrevious = Path.Combine(Settings.CurrentProcessDirectoryPath, Process.GetCurrentProcess().ProcessName + @"LogPrevious.txt");
            MaxFileSize = 204800; // 200 KB
            logLock = new object();
            threadIndentHash = new Dictionary<int, int>();

            // Each start begins with an empty log; the previous file is left alone. If the delete
            // fails, the exception is dropped and new lines are appended to the old file.
            try { if (File.Exists(filePath)) { File.Delete(filePath); } }
            catch (Exception) {; }
        }

        ///<summary>
        ///BeginGroup
        /// </summary>
        public static void BeginGroup(string message)
        {
            // The lock is re-entrant for the same thread, so the Comment call below can take it
            // again without blocking.
            lock (logLock)
            {
                int currentThreadId = Thread.CurrentThread.ManagedThreadId;

                if (!threadIndentHash.ContainsKey(currentThreadId))
                {
                    threadIndentHash.Add(currentThreadId, 0);
                }

                // The message is written before the depth goes up, so a group's header sits at the
                // outer level and its contents appear one step further in.
                Comment(message);
                threadIndentHash[currentThreadId] = threadIndentHash[currentThreadId] + 1;
            }
        }

        ///<summary>
        ///EndGroup
        /// </summary>
        public static void EndGroup(string message)
        {
            lock (logLock)
            {
                int currentThreadId = Thread.CurrentThread.ManagedThreadId;

                if (!threadIndentHash.ContainsKey(currentThreadId))
                {
                    threadIndentHash.Add(currentThreadId, 0);
                }

                // Depth is reduced before writing, so the closing line lines up with its header.
                // It is clamped at zero, so an EndGroup with no matching BeginGroup cannot make
                // the depth negative.
                threadIndentHash[currentThreadId] = threadIndentHash[currentThreadId] - 1;
                if (threadIndentHash[currentThreadId] < 0) { threadIndentHash[currentThreadId] = 0; }
                Comment(message);
            }
        }

        ///<summary>
        ///Error
        /// </summary>
        public static void Error(Exception exception)
        {
            string parentMethodName;
            // Frame 0 is this method, so frame 1 names the method that called Error; that name
            // becomes the error message.
            StackTrace callStack = new StackTrace();

            if (callStack.FrameCount > 1)
            {
                parentMethodName = callStack.GetFrame(1).GetMethod().Name;
            }
            else
            {
                parentMethodName = callStack.GetFrame(0).GetMethod().Name;
            }

            Error(parentMethodName, exception);
        }

        ///<summary>
        ///Error
        /// </summary>
        public static void Error(string errorMessage, Exception exception)
        {
            string fullErrorMessage = @"Error: ";
            // The text always starts with "Error: "; a null or empty message and a null exception
            // are each skipped, so Error(null, null) writes just that prefix.
            if (!string.IsNullOrEmpty(errorMessage)) { fullErrorMessage += errorMessage; }
            if (exception != null) { fullErrorMessage += " \n" + exception.ToString(); }

            //Print to console
            Comment(fullErrorMessage);

            //Send online
            try
            {
                // Reporting happens after the local write, so the error is in the file even when
                // sending fails; any failure here is logged as a plain line and not thrown.
                SendErrorReport(fullErrorMessage);
            }
            catch (Exception e)
            {
                Comment(e.ToString());
            }
        }

        // Sends the error report to the server
        private static void SendErrorReport(string errorMessage)
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // A product version that Version cannot parse throws here, before the client exists;
            // the exception reaches the catch in Error and is written to the log.
            Version appVersion = new Version(fileVersion.ProductVersion);

            using (ErrorReportingServiceClient client = new ErrorReportingServiceClient())
            {
                try
                {
                    client.ReportError(errorMessage, Process.GetCurrentProcess().ProcessName, appVersion);
                }
                catch (Exception exception)
                {
                    Comment("Exception while using WebService: " + exception.ToString());
                }
            }
        }

        ///<summary>
        ///Comment
        /// </summary>
        public static void Comment(string message)
        {
            lock (logLock)
            {
                try
                {
                    // Copy if too big
                    FileInfo file = new FileInfo(filePath);
                    // Rollover: once the file passes 200 KB it is copied over the previous file
                    // and deleted, so the next write starts a new file and at most one older file
                    // is kept.
                    if (file.Exists && file.Length > MaxFileSize)
                    {
                        File.Copy(filePath, filePathPrevious, true);
                        File.Delete(filePath);
                    }

                    // Initialize writer
                    using (StreamWriter writer = new StreamWriter(filePath, true))
                    {
                        int currentThreadId = Thread.CurrentThread.ManagedThreadId;

                        if (!threadIndentHash.ContainsKey(currentThreadId))
                        {
                            threadIndentHash.Add(currentThreadId, 0);
                        }

                        // Four spaces per level: a thread two groups deep gets eight spaces
                        // between the thread id and the message.
                        string indent = new string(' ', threadIndentHash[currentThreadId] * 4);
                        writer.WriteLine(DateTime.Now + " " + currentThreadId + " " + indent + message);
                    }
                }
                catch (Exception) {; }
            }
        }

        ///<summary>
        ///Group
        /// </summary>
        public static IDisposable Group(string groupName)
        {
            // Opening happens in the CloseGroup constructor, so the header is written as soon as
            // Group returns and not when the using block is left.
            return new CloseGroup(groupName);
        }

        ///<summary>
        ///Group
        /// </summary>
        public static IDisposable Group()
        {
            string parentMethodName;
            StackTrace callStack = new StackTrace();

            // Frame 0 is Group itself, so frame 1 is its caller, and using (Log.Group()) labels
            // the group with the enclosing method's name.
            if (callStack.FrameCount > 1)
            {
                parentMethodName = callStack.GetFrame(1).GetMethod().Name;
            }
            else
            {
                parentMethodName = callStack.GetFrame(0).GetMethod().Name;
            }

            return Group(parentMethodName);
        }

        ///<summary>
        ///Error
        /// </summary>
        public static void Error(string errorMessage)
        {
            Error(errorMessage, null);
        }
    }
}
