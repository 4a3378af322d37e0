/*
 * Scheduled task named Picturethrill that runs the currently executing program itself, built from
 * the PicturethrillTask.xml template in its folder.
 */
namespace Velvibex.Picturethrill
{
	using System.Diagnostics;

	public class PicturethrillTask : ScheduledTask
	{
		private const string PicturethrillTaskFileName = "PicturethrillTask.xml";

		public PicturethrillTask ()
			: base ("Picturethrill", PicturethrillTaskFileName, Process.GetCurrentProcess().MainModule.FileName)
		{
		}
	}
}
