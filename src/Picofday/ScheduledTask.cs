/*
 * Creates, deletes and checks a Windows scheduled task by running the schtasks tool hidden and
 * waiting for it to finish. The task is keyed by the name given to the constructor and runs the
 * current executable daily at 03:30. TaskExists reports true only when the task's command path
 * equals this process's executable.
 */
using System;
using System.Xml;

namespace Ralvalin.Picofday
{
    public class ScheduledTask
    {
        string taskName;
        public ScheduledTask(string taskName)
        {
            this.taskName = taskName;
        }

        private enum TimePeriod { MINUTE, HOURLY, DAILY, WEEKLY, MONTHLY }

        private string QuotedTaskName
        {
            // Strips embedded double quotes and wraps the rest in quotes, so a name with spaces
            // stays one argument. A null name becomes "".
            get { return "\"" + (taskName ?? string.Empty).Replace("\"", string.Empty) + "\""; }
        }

        public void CreateTask()
        {
            string timePeriod = TimePeriod.DAILY.ToString();
            string executableName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            // /F replaces an existing task of the same name instead of failing, and /SC takes the
            // enum text "DAILY".
            string arguments = "/create /F /ST 03:30 /SC " +
                                timePeriod + " /TN " + QuotedTaskName
                                + " /TR \"\\\"" + executableName + "\\\"" + " -q\"";
            using (var p = new System.Diagnostics.Process())
            {
                p.StartInfo.FileName = "schtasks";
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.WaitForExit();
            }
        }

        public void DeleteTask()
        {
            using (var p = new System.Diagnostics.Process())
            {
                p.StartInfo.FileName = "schtasks";
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                // /F skips the confirmation prompt, which a hidden process could not answer.
                p.StartInfo.Arguments = "/delete /F /TN " + QuotedTaskName;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.WaitForExit();
            }
        }

        public bool TaskExists
        {
            get
            {
                string taskInfo = string.Empty;
                using (var p = new System.Diagnostics.Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.FileName = "schtasks";
                    p.StartInfo.Arguments = "/Query /TN " + QuotedTaskName + " /XML ONE";
                    p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    // The output is read to the end before WaitForExit, so the child process can't
                    // block on a full output pipe.
                    taskInfo = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }

                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                try
                {
                    xDoc.LoadXml(taskInfo);

                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xDoc.NameTable);
                    // Task XML uses this default namespace, so XPath needs a prefix bound to it
                    // for the Command element to match.
                    nsManager.AddNamespace("ab", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                    var cmd = xDoc.SelectSingleNode("ab:Task/ab:Actions/ab:Exec/ab:Command", nsManager) as XmlElement;
                    if (string.Equals(cmd.InnerText, System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch (XmlException)
                {
                    // do nothing
                }

                // When the query prints text that isn't XML, such as an error for a missing task,
                // LoadXml throws XmlException and the result is false.
                return false;
            }
        }
    }
}
