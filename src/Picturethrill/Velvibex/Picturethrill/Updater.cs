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

                string FilePath = Path.Combine(Settings.TempPath, Path.GetFileName(url));

                c.DownloadFile(url, FilePath);

                string commandLine = ExtensionMethods.GetCommandLine(Process.GetCurrentProcess());

                Match m = Regex.Match(commandLine, @"""[^""]+""(.*)");

                string extraArgs = String.Empty;

                if (m.Success)
                {
                    extraArgs = @" -nor -ra """ + m.Groups[1].Value + @"""";
                }

                Process.Start(FilePath, "-r \"" + Assembly.GetEntryAssembly().Location + "\"" + extraArgs);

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

            string FilePath = Path.Combine(Settings.TempPath, Path.GetFileName(LatestVersionPath));

            c.DownloadFile(LatestVersionPath, FilePath);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.Load(FilePath);

            XmlNode node = doc.SelectSingleNode("Application/Latest/Version");

            string version = node.InnerText;

            Version = Version.Parse(version);

            XmlNode Node2 = doc.SelectSingleNode("Application/Latest/Url");

            Url = Node2.InnerText;
        }

        public Version Version { get; set; }


        public string Url { get; set; }
    }
}
