/*
 * Scheduled task named PicturethrillUpdate that runs PicturethrillUpdate.exe from the running
 * process's own folder, registered from the PicturethrillUpdateTask.xml template kept there.
 */
namespace Velvibex.Picturethrill
{
	using System.Diagnostics;
	using System.IO;

	public class PicturethrillUpdateTask : ScheduledTask
	{
		private const string PicturethrillUpdateTaskFileName = "PicturethrillUpdateTask.xml";

		public PicturethrillUpdateTask ()
			: base ("PicturethrillUpdate", PicturethrillUpdateTaskFileName, Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "PicturethrillUpdate.exe"))
		{
		}
	}
}
