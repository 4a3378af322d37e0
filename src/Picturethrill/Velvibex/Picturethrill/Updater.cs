/*
 * Checks a published XML feed for a newer build, and can download and launch an updater.
 * NewVersionAvailable has PublishedUpdate fetch the feed, then compares that version with the
 * running program's product version. Any failure along the way is logged and read as no update.
 * Update downloads a file into the temp folder and starts it with the current program's path and
 * arguments.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace Velvibex.Picturethrill
{
    public class Updater
    {
        public static bool NewVersionAvailable()
        {
            try
            {
                PublishedUpdate u = new PublishedUpdate();
                u.Init();

                FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

                if (u.Version > Version.Parse(ver.ProductVersion))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Comment(e.ToString());
            }

            return false;
        }

        private static bool Update(string url)
        {
            try
            {
                WebClient c = new WebClient();

                string filePath = Path.Combine(Settings.TempPath, Path.GetFileName(url));

                c.DownloadFile(url, filePath);

                string commandLine = ExtensionMethods.GetCommandLine(Process.GetCurrentProcess());

                // The first quoted token is the program path, and group 1 takes everything after
                // it. For "C:\p.exe" -q it captures " -q", giving extraArgs of  -nor -ra " -q".
                Match m = Regex.Match(commandLine, @"""[^""]+""(.*)");

                string extraArgs = String.Empty;

                if (m.Success)
                {
                    extraArgs = @" -nor -ra """ + m.Groups[1].Value + @"""";
                }

                Process.Start(filePath, "-r \"" + Assembly.GetEntryAssembly().Location + "\"" + extraArgs);

                return true;
            }
            catch (Exception e)
            {
                Log.Comment(e.ToString());
            }

            return false;
        }
    }
    public class PublishedUpdate
    {
        private const string HomeSite = "http://photoapp.example";
        private const string LatestVersionPath = "http://photoapp.example/Update/PhotoAppUpdate.xml";

        public void Init()
        {
            WebClient c = new WebClient();

            string filePath = Path.Combine(Settings.TempPath, Path.GetFileName(LatestVersionPath));

            c.DownloadFile(LatestVersionPath, filePath);

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            doc.XmlResolver = null;

            doc.Load(filePath);

            // A missing node gives null, so reading InnerText then throws, as Version.Parse does
            // on bad text. NewVersionAvailable catches both.
            XmlNode versionNode = doc.SelectSingleNode("Application/Latest/Version");

            string version = versionNode.InnerText;

            Version = Version.Parse(version);

            XmlNode urlNode = doc.SelectSingleNode("Application/Latest/Url");

            Url = urlNode.InnerText;
        }

        public Version Version { get; set; }


        public string Url { get; set; }
    }
}
