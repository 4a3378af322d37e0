/*
 * Defines the two scheduled tasks by passing the ScheduledTask base a task name, an XML file name
 * and the program to run: the current executable itself, or PicturethrillUpdate.exe in the same
 * folder.
 */
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.IO;

namespace Ralvalin.Picturethrill
{
    public class PicturethrillTask : ScheduledTask
    {
        const string PicturethrillTaskFileName = "PicturethrillTask.xml";

        public PicturethrillTask()
            : base("Picturethrill", PicturethrillTaskFileName, Process.GetCurrentProcess().MainModule.FileName)
        {

        }
    }

    public class PicturethrillUpdateTask : ScheduledTask
    {
        const string PicturethrillUpdateTaskFileName = "PicturethrillUpdateTask.xml";

        public PicturethrillUpdateTask()
            : base("PicturethrillUpdate", PicturethrillUpdateTaskFileName, Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "PicturethrillUpdate.exe"))
        {

        }
    }
}
