/*
 * Plain data holder for the advanced options: background updating, saving new pictures to a
 * folder, and automatic updates.
 */
namespace Velvibex.Picturethrill
{
	public class AdvancedSettings
	{
		/// <summary>Serves to mimic the checkbox that appears on the advanced window that disables the setting of the background.</summary>
		public bool UpdateDesktopBackground {get;set;}

		public bool SaveNewPictures {get;set;}
		public string SavedImagesDirectory {get;set;}

		public bool AutomaticUpdate {get;set;}
	}
}
