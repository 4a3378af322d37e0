/*
 * Manages one Windows scheduled task by running the schtasks command-line tool as a hidden child
 * process. CreateTask takes a task XML template stored beside the executable, points its Exec
 * Command at the quoted executable path, writes the result to Settings.TempPath and registers it
 * under taskName, replacing any task of that name. TaskExists asks schtasks for the task's XML and
 * reports true only when its command equals that same quoted path. Subclasses supply the task
 * name, template file name and executable path through the constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Ralvalin.Picturethrill
{
    public abstract class ScheduledTask
    {
        private const string SchedulerProcessName = "schtasks";

        private string taskFileName;
        private string processName;

        private string taskInputProcessName;
        private string taskOutputProcessName;

        // Name in the scheduled tasks list
        // Don't put \ at front
        private string taskName;

        public ScheduledTask(string taskName, string taskFileName, string processName)
        {
            // taskName goes unquoted into every schtasks argument string, so it must not contain
            // spaces.
            this.taskName = taskName;
            this.taskFileName = taskFileName;
            this.processName = processName;

            taskInputProcessName = string.Format(@"\""{0}\""", this.processName);
            // Wraps the path in double quotes, the form the task's Command element holds:
            // C:\App\p.exe becomes "C:\App\p.exe", and TaskExists compares against exactly this
            // form.
            taskOutputProcessName = string.Format(@"""{0}""", this.processName);
        }

        public void CreateTask()
        {
            // Deleting first lets /create succeed when a task with this name already exists.
            DeleteTask();

            var xmlDocument = new XmlDocument();
            xmlDocument.Load(Path.Combine(Path.GetDirectoryName(processName), taskFileName));

            var xmlNameSpace = new XmlNamespaceManager(xmlDocument.NameTable);
            // The template's elements live in the task schema namespace, so XPath needs a bound
            // prefix to find them.
            xmlNameSpace.AddNamespace("ab", @"http://schemas.microsoft.com/windows/2004/02/mit/task");

            var commandNode = xmlDocument.SelectSingleNode(@"ab:Task/ab:Actions/ab:Exec/ab:Command", xmlNameSpace);
            commandNode.InnerText = taskOutputProcessName;

            var taskNewFileName = Path.Combine(Settings.TempPath, taskFileName);
            xmlDocument.Save(taskNewFileName);
            var quotedTaskNewFileName = "\"" + taskNewFileName + "\"";

            var taskCreationCommand = @"/create /TN " + taskName + " /XML " + quotedTaskNewFileName;
            using (var process = new Process())
            {
                process.StartInfo.FileName = SchedulerProcessName;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.Arguments = taskCreationCommand;
                process.StartInfo.CreateNoWindow = true;

                process.Start();
                // The exit code is not read, so this returns the same way whether or not
                // registration succeeded.
                process.WaitForExit();
            }
        }

        public void DeleteTask()
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = SchedulerProcessName;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                // /F skips the confirmation prompt; a missing task only makes schtasks report an
                // error, and nothing here throws.
                process.StartInfo.Arguments = "/delete /F /TN " + taskName;
                process.StartInfo.CreateNoWindow = true;

                process.Start();
                process.WaitForExit();
            }
        }

        public bool TaskExists
        {
            get
            {
                string standardOutput = string.Empty;

                using (var process = new Process())
                {
                    string standardError = string.Empty;
                    process.StartInfo.FileName = SchedulerProcessName;

                    process.StartInfo.Arguments = "/Query /TN " + this.taskName + " /XML ONE";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;

                    Log.Comment("Run: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                    process.Start();

                    standardOutput = process.StandardOutput.ReadToEnd();
                    standardError = process.StandardError.ReadToEnd();

                    process.WaitForExit();

                    Log.Comment("Exit Code: " + process.ExitCode);
                    Log.Comment("Error Output: " + standardError);

                    // Exit code 1 is taken to mean the task is absent; other codes fall through to
                    // parsing whatever was printed.
                    if (process.ExitCode == 1)
                    {
                        return false;
                    }
                }

                var xmlDocument = new XmlDocument();
                try
                {
                    xmlDocument.LoadXml(standardOutput);

                    var xmlNameSpace = new XmlNamespaceManager(xmlDocument.NameTable);
                    xmlNameSpace.AddNamespace("ab", @"http://schemas.microsoft.com/windows/2004/02/mit/task");

                    var exeNode = (XmlElement)xmlDocument.SelectSingleNode(@"ab:Task/ab:Actions/ab:Exec/ab:Command", xmlNameSpace);

                    // A task with this name whose command points at another path counts as absent;
                    // case is ignored in the comparison.
                    if (string.Equals(exeNode.InnerText, taskOutputProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch (XmlException)
                {
                }

                // Output that is not valid XML also ends here as false.
                return false;
            }
        }
    }
}
