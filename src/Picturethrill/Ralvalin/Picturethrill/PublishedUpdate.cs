/*
 * Downloads an update descriptor XML into Settings.TempPath and reads the latest version and
 * download URL from it; Version and Url stay null until Init runs.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;

namespace Ralvalin.Picturethrill
{
    public class PublishedUpdate
    {
        private const string HomeSite = "http://wallpaper-updates.example";
        private const string LatestVersionPath = "http://wallpaper-updates.example/Update/PicturethrillUpdate.xml";

        public void Init()
        {
            var webClient = new WebClient();
            var fileName = Path.Combine(Settings.TempPath, Path.GetFileName(LatestVersionPath));
            webClient.DownloadFile(LatestVersionPath, fileName);

            var xmlDocument = new XmlDocument();
            // A null resolver keeps Load from fetching any external resources the file references.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(fileName);

            // A missing node yields null and reading InnerText then throws; Version.Parse throws
            // on text such as "1.x".
            var versionNode = xmlDocument.SelectSingleNode("Application/Latest/Version");
            var version = versionNode.InnerText;
            this.Version = Version.Parse(version);

            var urlNode = xmlDocument.SelectSingleNode("Application/Latest/Url");
            Url = urlNode.InnerText;
        }

        public Version Version { get; set; }
        public string Url { get; set; }
    }
}
