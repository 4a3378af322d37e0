/*
 * The web stand-in (stubs/web.py) for one test, serving the pages and files the test puts in a new
 * folder, reached as the proxy through WebRequest.DefaultWebProxy and http_proxy.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Xunit;

// The tests share the proxy, the registry and the desktop stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Picturethrill.Tests
{
    sealed class Web : IDisposable
    {
        public const string DesktopKey = @"HKEY_CURRENT_USER\Control Panel\Desktop";
        public static readonly string BinDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string WallpaperRecord = Path.Combine(Path.GetTempPath(), "desktop-wallpaper");

        static Web()
        {
            // Mono's WCF finds a contract named in the config by scanning the loaded assemblies, and
            // stops at the WPF types that can't load here: name the assemblies that hold them.
            var contractAssemblies = new[] { typeof(ErrorReportingServiceClient).Assembly, typeof(UpdateServiceClient).Assembly };
            AppDomain.CurrentDomain.TypeResolve += (sender, e) => contractAssemblies.FirstOrDefault(a => a.GetType(e.Name) != null);
        }

        // A new picture to set as the wallpaper, with the style an earlier test wrote cleared.
        public static string NewPicture(string fileName)
        {
            Registry.SetValue(DesktopKey, "WallpaperStyle", string.Empty);
            var picture = Path.Combine(Path.GetTempPath(), fileName);
            using (var bitmap = new Bitmap(4, 3))
            {
                bitmap.Save(picture, ImageFormat.Png);
            }

            return picture;
        }

        readonly Process server;
        public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "web", Guid.NewGuid().ToString())).FullName;

        public Web()
        {
            var stubs = BinDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            }

            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(stubs, "stubs", "web.py") + "\" \"" + Root + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            var proxy = "http://127.0.0.1:" + server.StandardOutput.ReadLine();
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Environment.SetEnvironmentVariable("http_proxy", proxy);
        }

        public string PathOf(string url)
        {
            var uri = new Uri(url);
            return Path.Combine(Root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
        }

        public void Put(string url, string text)
        {
            Put(url, Encoding.UTF8.GetBytes(text));
        }

        public void Put(string url, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(url)));
            File.WriteAllBytes(PathOf(url), bytes);
        }

        public string Errors()
        {
            return File.ReadAllText(PathOf("http://updates.example/ErrorReportingService.svc/errors.txt"));
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
