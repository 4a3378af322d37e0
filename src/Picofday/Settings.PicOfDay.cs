/*
 * Keeps the last used directory and the selected image URLs, storing them as XML under the user's
 * local application data folder. Load reads the same element paths that Save writes, replaces the
 * URL list, and sets Loaded only after both values are read. Save creates the folder when needed
 * and overwrites the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Ralvalin.PicOfDay
{
	public class Settings
	{
		private String lastDirectory = String.Empty;
		private List<String> selectedUrls = new List<String>();
		private bool loaded;
		
		private String SettingsPath = Environment.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Ralvalin\PicOfDay\Settings.xml");

		public bool Loaded { get { return loaded; } }
		/// <summary>
		/// Returns the live list, so callers change the selection by editing it before calling
		/// Save.
		/// </summary>
		public IList<String> SelectedUrls { get { return selectedUrls; } }
		
		public String LastDirectory
		{
			get
			{
				return lastDirectory;
			}
			set
			{
				// Null is stored as an empty string, so Save always writes text.
				if (String.IsNullOrEmpty(value))
				{
					lastDirectory = String.Empty;
				}
				else
				{
					lastDirectory = value;
				}
			}
		}
		public void Load()
		{
			if (!File.Exists(SettingsPath))
			{
				// With no file, Loaded stays false and the current values are kept.
				return;
			}
			
			var document = new XmlDocument();
			document.Load(SettingsPath);
			
			var directoryElement = (XmlElement)document.SelectSingleNode(@"Settings/Directory");
			
			selectedUrls.Clear();
			var selectedUrlElements = document.SelectNodes(@"Settings/SelectedUrls/SelectedUrl");
			foreach (XmlElement urlElem in selectedUrlElements)
			{
				selectedUrls.Add(urlElem.InnerText);
			}			
			
			LastDirectory = directoryElement.InnerText;
			// A parse or read error throws before this line, leaving Loaded unchanged.
			loaded = true;
		}
		
		public void Save()
		{
			var directoryname = Path.GetDirectoryName(SettingsPath);
			
			if (!Directory.Exists(directoryname))
			{
				Directory.CreateDirectory(directoryname);
			}
			var document = new XmlDocument();
			var settingsElement = document.CreateElement(@"Settings");
			document.AppendChild(settingsElement);
			
			var directoryElement = document.CreateElement(@"Directory");
			directoryElement.InnerText = LastDirectory;
			settingsElement.AppendChild(directoryElement);
						
			var selectedUrlsElement = document.CreateElement(@"SelectedUrls");
			settingsElement.AppendChild(selectedUrlsElement);
			foreach (var selectedUrl in selectedUrls)
			{
				var selectedUrlElement = document.CreateElement(@"SelectedUrl");
				selectedUrlElement.InnerText = selectedUrl;
				selectedUrlsElement.AppendChild(selectedUrlElement);
			}
			
			document.Save(SettingsPath);
		}
	}
}
