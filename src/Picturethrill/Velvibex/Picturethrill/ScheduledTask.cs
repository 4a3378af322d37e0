/*
 * Base for Windows scheduled tasks that drives the schtasks command-line tool in hidden child
 * processes. CreateTask deletes any task of the same name, then loads a task XML template from
 * beside the target executable and points its command at that executable. It writes the result to
 * the temp folder and registers it from there. TaskExists queries the task as XML and reports true
 * only when its command is this executable, so a same-named task that runs something else counts
 * as absent. Subclasses only supply the task name, template file name and executable path.
 */
namespace Velvibex.Picturethrill
{
	using System;
	using System.Diagnostics;
	using System.Xml;
	using System.IO;

	public abstract class ScheduledTask
	{
		private  const string SchedulerProcessName = "schtasks";

		private string taskFileName;
		private string processName;
		private string taskInputProcessName;
		private string taskOutputProcessName;
		private string taskName;

		public ScheduledTask (string taskName, string taskFileName, string processName)
		{
			this.taskName = taskName;
			this.taskFileName = taskFileName;
			this.processName = processName;

			this.taskInputProcessName = string.Format ("\\\"{0}\\\"", this.processName);
			// The plain-quoted form, for example "C:\App\P.exe", is both written into the template
			// and compared against the queried task.
			this.taskOutputProcessName = string.Format ("\"{0}\"", this.processName);
		}

		#region Methods

		public void CreateTask()
		{
			using (Log.Group ())
			{
				// Deleting first lets the create succeed when a task of this name already exists.
				// The delete's result is not checked, so a missing task does not stop creation.
				DeleteTask ();

				XmlDocument xmldoc = new XmlDocument ();
				// The template is looked up in the executable's own folder, so it has to ship
				// alongside it.
				xmldoc.Load (Path.Combine(Path.GetDirectoryName (this.processName), this.taskFileName));
				XmlNamespaceManager manager = new XmlNamespaceManager (xmldoc.NameTable);
				manager.AddNamespace ("ab", "http://schemas.microsoft.com/windows/2004/02/mit/task");
				// The template must contain a Task/Actions/Exec/Command element in the task
				// scheduler namespace. The ab prefix is only a local alias for that namespace.
				XmlNode node = xmldoc.SelectSingleNode ("ab:Task/ab:Actions/ab:Exec/ab:Command", manager);
				node.InnerText = this.taskOutputProcessName;

				// The edited copy goes to the temp folder, leaving the installed template
				// untouched. Its path is quoted because it may contain spaces.
				string updateTaskFilename = Path.Combine (Settings.TempPath, this.taskFileName);
				xmldoc.Save (updateTaskFilename);

				string fixedTaskFilename = "\"" + updateTaskFilename + "\"";

				// The task name is passed unquoted, so it must not contain spaces; the subclasses'
				// fixed names meet this.
				string arguments = "/create /TN " + this.taskName + " /XML " + fixedTaskFilename;

				// Start command line window
				using (Process p = new Process ())
				{
					p.StartInfo.FileName = SchedulerProcessName;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.Arguments = arguments;
					p.StartInfo.CreateNoWindow = true;
					p.Start ();
					// WaitForExit blocks until schtasks has finished, so registration has
					// completed or failed before CreateTask returns.
					p.WaitForExit ();
				}
			}
		}

		public void DeleteTask()
		{
			using (Log.Group ())
			{
				// Start command line window
				using (Process p = new Process ())
				{
					p.StartInfo.FileName = SchedulerProcessName;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.UseShellExecute = false;
					// /F suppresses the confirmation prompt, which a hidden process could not
					// answer.
					p.StartInfo.Arguments = "/delete /F /TN " + this.taskName;
					p.StartInfo.CreateNoWindow = true;
					p.Start();
					p.WaitForExit();
				}
			}
		}

		public void RunTask()
		{
			using (Log.Group ())
			{
				using (Process p = new Process())
				{
					p.StartInfo.FileName = SchedulerProcessName;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.UseShellExecute = false;
					// /run starts the registered task now instead of waiting for its trigger.
					p.StartInfo.Arguments = "/run /TN " + this.taskName;
					p.StartInfo.CreateNoWindow = true;
					p.Start();
					p.WaitForExit();
				}
			}
		}

		public bool TaskExists
		{
			get
			{
				string taskQuery = string.Empty;

				// Query the task
				using (Process p = new Process ())
				{
					string taskError = string.Empty;

					p.StartInfo.FileName = SchedulerProcessName;
					p.StartInfo.Arguments = "/Query /TN " + this.taskName + " /XML ONE";
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.RedirectStandardOutput = true;
					p.StartInfo.RedirectStandardError = true;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.StartInfo.CreateNoWindow = true;
					Log.Comment ("Run: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
					p.Start ();
					// Standard output carries the task definition as XML, and standard error
					// carries the message on failure. Both are read before waiting for exit.
					taskQuery = p.StandardOutput.ReadToEnd ();
					taskError = p.StandardError.ReadToEnd ();
					p.WaitForExit ();
					Log.Comment ("Exit Code: " + p.ExitCode);

					Log.Comment ("Error Output: " + taskError);

					// If the error code was task not found, then it doesn't exist
					if (p.ExitCode == 1)
					{
						return false;
					}
				}
				
				// Any exit code other than 1 falls through to parsing. Output that is not valid
				// XML, such as an empty string, is caught and reported as absent.
				XmlDocument doc = new XmlDocument ();
				try
				{
					doc.LoadXml (taskQuery);
					XmlNamespaceManager manager = new XmlNamespaceManager (doc.NameTable);
					manager.AddNamespace ("ab", "http://schemas.microsoft.com/windows/2004/02/mit/task");
					XmlElement node = (XmlElement)doc.SelectSingleNode ("ab:Task/ab:Actions/ab:Exec/ab:Command", manager);

					// The comparison ignores case but includes the quotes, so it matches only a
					// command written by CreateTask for this same path.
					if (string.Equals (node.InnerText, this.taskOutputProcessName, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				catch (XmlException)
				{
				}

				return false;
			}
		}
		#endregion
	}
}
