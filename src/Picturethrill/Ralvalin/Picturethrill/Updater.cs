/*
 * Checks for and launches updates. NewVersionAvailable compares the published update's version
 * with the running program's product version and returns false on any logged error. Update
 * downloads a file to the temp folder and starts it with this program's path and original
 * arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ralvalin.Picturethrill
{
    public class Updater
    {
        public static bool NewVersionAvailable()
        {
            try
            {
                var publishedUpdate = new PublishedUpdate();
                publishedUpdate.Init();

                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                // Version.Parse throws on a product version that isn't a dotted number, which
                // lands in the catch and returns false.
                if (publishedUpdate.Version > Version.Parse(fileVersionInfo.ProductVersion))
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
                var webClient = new WebClient();
                var fileName = Path.Combine(Settings.TempPath, Path.GetFileName(url));
                webClient.DownloadFile(url, fileName);

                var commandLine = Process.GetCurrentProcess().GetCommandLine();
                // Captures everything after the first quoted segment. For the command line
                // "app.exe" -x, the group is " -x", which is passed behind -nor -ra. An unquoted
                // command line adds no extra arguments.
                var match = Regex.Match(commandLine, @"\""[^\""]+\""(.*)");

                var recreateArgs = string.Empty;
                if (match.Success)
                {
                    recreateArgs = " -nor -ra \"" + match.Groups[1].Value + "\"";
                }

                Process.Start(fileName, "-r \"" + Assembly.GetEntryAssembly().Location + "\"" + recreateArgs);
                return true;
            }
            catch (Exception e)
            {
                Log.Comment(e.ToString());
            }

            return false;
        }
    }
}
