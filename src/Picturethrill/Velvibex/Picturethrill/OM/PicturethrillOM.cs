/*
 * Service object that exposes the main window to other processes through WCF. The single-instance
 * behaviour makes every call share this one object and its window reference. Calls select a
 * provider's preview by name, set the wallpaper from the currently selected preview, or list
 * provider names, each by reaching directly into the window's members.
 */
namespace Velvibex.Picturethrill.OM
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using System.Windows;

	[ServiceBehavior (InstanceContextMode = InstanceContextMode.Single)]
	public class PicturethrillOM : IPicturethrillOM
	{
		MainWindow mainWindow;

		public PicturethrillOM(MainWindow mainWindow)
		{
			using (Log.Group ())
			{
				this.mainWindow = mainWindow;
			}
		}

		#region IPicturethrillOM Members

		public void DoWork()
		{
			using (Log.Group ())
			{
				MessageBox.Show("DoWork Reached");
			}
		}

		public void SelectProvider(string providerName)
		{
			using (Log.Group ())
			{
				foreach(ImagePreviewControl imagePreviewControl in this.mainWindow.supportedWebsitesListBox.Items)
				{
					// Names match without regard to case, and every matching preview is checked.
					// An unknown name changes nothing.
					if (string.Equals(providerName, imagePreviewControl.ProviderName, StringComparison.OrdinalIgnoreCase))
					{
						imagePreviewControl.IsChecked = true;
					}
				}
			}
		}

		public void SetWallpaper()
		{
			using (Log.Group ())
			{
				// Uses whichever preview is selected when the call arrives, so a caller picks the
				// source with SelectProvider first.
				this.mainWindow.SetWallpaperAndSave(this.mainWindow.sourceImagePreviewControlSelected.ImageProvider);
			}
		}

		public IList<string> GetAvailableProviderNames()
		{
			using (Log.Group ())
			{
				List<string> names = new List<string>();
				foreach (var imageProvider in mainWindow.imageProviders)
				{
					names.Add(imageProvider.Name);
				}

				return names;
			}
		}
		#endregion
	}
}
