/*
 * Exercises the Picturethrill assembly from outside: image providers, settings, the wallpaper
 * cache, the scheduled task, the desktop background, logging, update checks and network detection.
 * Tests that touch the web open a Web, which starts a local proxy serving files written with Put
 * under a per-test folder keyed by host and path, and collects reported errors in one file that
 * Errors reads. Internal types are built and invoked only through the New, Provider and Call
 * helpers. Each test writes the pages or files it needs before the code under test reads them, so
 * the order of Put calls relative to reads matters.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;
using Velvibex.Picturethrill;
using Xunit;

namespace Picturethrill.Tests
{
    public class PicturethrillTests
    {
        const string NationalGeographicUrl = "http://photography.nationalgeographic.com/photography/photo-of-the-day/index.html";

        // Picturethrill's internal classes are reached through reflection: Mono aborts when it reads
        // the exe's friend assemblies, since its ThemeInfo attribute needs WPF.
        static object New(string name)
        {
            // A name containing a dot is taken as fully qualified, as with the Ralvalin types; any
            // other name gets the Velvibex.Picturethrill prefix, so "BingImageProvider" resolves
            // to "Velvibex.Picturethrill.BingImageProvider". Passing true lets Activator use a
            // non-public parameterless constructor.
            return Activator.CreateInstance(typeof(Settings).Assembly.GetType(name.Contains(".") ? name : "Velvibex.Picturethrill." + name), true);
        }

        static IImageProvider Provider(string name)
        {
            return (IImageProvider)New(name);
        }

        static object Call(object target, string method, params object[] args)
        {
            // The method is looked up by name alone, public or not, so the name must not be
            // overloaded on the target type or the lookup cannot pick one.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        [Fact]
        public void ProvidersTakeTheAddressEachPageNamesAndReportASiteThatFails()
        {
            using (var web = new Web())
            {
                // Each Put writes the page a provider fetches; the expected results show relative,
                // root-relative and protocol-relative links resolved against the page address.
                web.Put("http://www.bing.com/index.html", "var g_img={url:'/az/a.jpg'};");
                web.Put("http://apod.nasa.gov/apod/index.html", "<a href=\"image/c.jpg\">");
                web.Put("http://epod.usra.edu/index.html", "<a class=\"photo\" href=\"http://epod.usra.edu/.a/d.jpg\">");
                web.Put(NationalGeographicUrl, "<div class=\"download_link\"><a href=\"http://images.example/e-large.jpg\">");
                // This provider takes two hops: the picture-of-the-day page links to a file page,
                // whose protocol-relative full-media link comes back with http: in front.
                web.Put("http://en.wikipedia.org/wiki/Wikipedia:Picture_of_the_day", "<a href=\"/wiki/File:Sample.jpg\">");
                web.Put("http://en.wikipedia.org/wiki/File:Sample.jpg", "<div class=\"fullMedia\"><a href=\"//upload.example/Sample.jpg\">");

                Assert.Equal("http://www.bing.com/az/a.jpg", Provider("BingImageProvider").ImageUrls.Single());
                Assert.Equal("http://apod.nasa.gov/apod/image/c.jpg", Provider("NasaImageProvider").ImageUrls.Single());
                Assert.Equal("http://epod.usra.edu/.a/d.jpg", Provider("EarthScienceImageProvider").ImageUrls.Single());
                Assert.Equal("http://images.example/e-large.jpg", new NationalGeographicImageProvider().ImageUrls.Single());
                Assert.Equal("http://upload.example/Sample.jpg", Provider("WikipediaImageProvider").ImageUrls.Single());
                var nature = Provider("NatureImageProvider");
                // No page was put for this site, so its fetch gets a 404; the provider yields one
                // empty string instead of throwing, and the failure reaches the error log that
                // Errors reads.
                Assert.Equal(string.Empty, nature.ImageUrls.Single());
                Assert.Contains("(404) Not Found", web.Errors());
                // Created while the working page is still in place; the empty result after the
                // page changes shows the address is fetched when ImageUrls is read.
                var olderEarthScience = (Ralvalin.Picturethrill.IImageProvider)New("Ralvalin.Picturethrill.EarthScienceImageProvider");
                web.Put("http://epod.usra.edu/index.html", "no picture today");
                Assert.Equal(string.Empty, olderEarthScience.ImageUrls.Single());

                // A lookup that found no address is made again on the next read.
                web.Put("http://www.naturepicoftheday.com/index.html", "<a href=/pictures/f.jpg>(full)</a>");
                Assert.Equal("http://www.naturepicoftheday.com/pictures/f.jpg", nature.ImageUrls.Single());
                web.Put("http://epod.usra.edu/index.html", "<a class=\"photo\" href=\"http://epod.usra.edu/.a/d.jpg\">");
                Assert.Equal("http://epod.usra.edu/.a/d.jpg", olderEarthScience.ImageUrls.Single());

                // Without a download link, the address comes from the img inside the primary photo
                // block, skipping the plain anchor before it.
                web.Put(NationalGeographicUrl, "<div class=\"primary_photo\">\n<a href=\"/next\">\n<img src=\"http://images.example/e.jpg\">");
                Assert.Equal("http://images.example/e.jpg", new NationalGeographicImageProvider().ImageUrls.Single());
            }
        }

        [Fact]
        public void SettingsReadBackEverySavedValueAndKeepTheDefaultsWithoutAFile()
        {
            // Removes any settings file left by an earlier run, so Load finds none, reports Loaded
            // as false and leaves the defaults checked below.
            File.Delete(Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "Ralvalin", "Picturethrill", "Settings.xml"));
            var settings = new Settings();
            settings.Load();
            Assert.False(settings.Loaded);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Picturethrill"), settings.ImageDirectory);
            Assert.True(settings.UpdateDesktopBackground);
            Assert.False(settings.SaveNewPictures);
            Assert.True(settings.AutomaticUpdate);

            settings.ImageDirectory = "/home/me/Wallpapers";
            settings.UpdateDesktopBackground = false;
            settings.SaveNewPictures = true;
            settings.AutomaticUpdate = false;
            settings.SelectedUrls.Add("http://apod.nasa.gov/apod");
            settings.Save();

            // A fresh instance reads only the file Save wrote, so every value, including the
            // selected address list, must round-trip through it.
            var loaded = new Settings();
            loaded.Load();
            Assert.True(loaded.Loaded);
            Assert.Equal("/home/me/Wallpapers", loaded.ImageDirectory);
            Assert.False(loaded.UpdateDesktopBackground);
            Assert.True(loaded.SaveNewPictures);
            Assert.False(loaded.AutomaticUpdate);
            Assert.Equal(new[] { "http://apod.nasa.gov/apod" }, loaded.SelectedUrls);
        }

        [Fact]
        public void CacheKeepsAPreviewAcrossRunsAndDropsWhatNoProviderPointsTo()
        {
            // The preview is written into the previews folder; after Cache and Save, a new
            // wrapper's GetCached returns a path in the cache folder with the same file name and
            // content.
            var preview = Path.Combine(Settings.WallpaperPreviewsPath, "Nature_lake.jpg");
            File.WriteAllText(preview, "lake");
            var cache = New("CacheServiceWrapper");
            Call(cache, "Load");
            Call(cache, "Cache", "Nature", preview);
            Call(cache, "Save");
            // Written after Save, so no provider entry points to it and RemoveNonCached must
            // delete it while keeping the recorded file.
            var stray = Path.Combine(Settings.WallpaperCachePath, "Bing_old.jpg");
            File.WriteAllText(stray, "old");

            var nextRun = New("CacheServiceWrapper");
            Call(nextRun, "Load");
            var cached = (string)Call(nextRun, "GetCached", "Nature");
            Assert.Equal(Path.Combine(Settings.WallpaperCachePath, "Nature_lake.jpg"), cached);
            Assert.Equal("lake", File.ReadAllText(cached));
            Call(nextRun, "RemoveNonCached");
            Assert.False(File.Exists(stray));
            Assert.True(File.Exists(cached));

            // Once the cached file is gone, GetCached answers an empty string rather than the
            // stale path.
            File.Delete(cached);
            Assert.Equal(string.Empty, Call(nextRun, "GetCached", "Nature"));
        }

        class BuiltPicturethrillTask : ScheduledTask
        {
            /// <summary>
            /// Points the task at Picturethrill.exe in the test's bin directory, passing the task
            /// name and template file name the base constructor takes.
            /// </summary>
            public BuiltPicturethrillTask()
                : base("Picturethrill", "PicturethrillTask.xml", Path.Combine(Web.BinDirectory, "Picturethrill.exe"))
            {
            }
        }

        [Fact]
        public void ScheduledTaskRegistersTheShippedTemplateForTheExecutable()
        {
            var task = new BuiltPicturethrillTask();
            task.CreateTask();
            Assert.True(task.TaskExists);
            XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            // The registered definition is read back as task scheduler XML from the folder named
            // by SCHTASKS_DIR; its single Exec element must carry the quoted executable path and
            // the -q -n arguments.
            var exec = XDocument.Load(Path.Combine(Environment.GetEnvironmentVariable("SCHTASKS_DIR"), "Picturethrill.xml")).Descendants(ns + "Exec").Single();
            Assert.Equal("\"" + Path.Combine(Web.BinDirectory, "Picturethrill.exe") + "\"", exec.Element(ns + "Command").Value);
            Assert.Equal("-q -n", exec.Element(ns + "Arguments").Value);

            task.DeleteTask();
            Assert.False(task.TaskExists);
        }

        [Fact]
        public void DesktopBackgroundSetsTheBmpAndItsStyle()
        {
            // NewPicture writes a 4x3 PNG and clears WallpaperStyle, so the style read below can
            // only come from SetWallpaper.
            var picture = Web.NewPicture("lake.png");

            DesktopBackground.SetWallpaper(picture);

            // The wallpaper is converted to BMP in the bmps folder, named by appending .bmp to the
            // whole original file name.
            var bmp = Path.Combine(Settings.WallpaperBmpsPath, "lake.png.bmp");
            using (var image = Image.FromFile(bmp))
            {
                Assert.Equal(ImageFormat.Bmp, image.RawFormat);
            }

            // Style "10" is expected at or above the Windows7Version threshold and "2" below it;
            // tiling is off either way, and the recorded wallpaper is the converted BMP.
            Assert.Equal(Environment.OSVersion.Version >= Settings.Windows7Version ? "10" : "2", Registry.GetValue(Web.DesktopKey, "WallpaperStyle", null));
            Assert.Equal("0", Registry.GetValue(Web.DesktopKey, "TileWallpaper", null));
            Assert.Equal(bmp, File.ReadAllText(Web.WallpaperRecord));
        }

        [Fact]
        public void LogWritesBesideTheExecutableAndReportsErrors()
        {
            using (var web = new Web())
            {
                var comment = "Comment " + Guid.NewGuid();
                Log.Comment(comment);
                var processName = Process.GetCurrentProcess().ProcessName;
                // The log file sits in the process directory and is named after the process
                // followed by Log.txt.
                Assert.Contains(comment, File.ReadAllText(Path.Combine(Settings.CurrentProcessDirectoryPath, processName + "Log.txt")));

                Log.Error("Wallpaper not set");
                // An error is reported as one line: process name, version, "Error:" and the
                // message.
                Assert.Equal(processName + " 2.8.19: Error: Wallpaper not set\n", web.Errors());
            }
        }

        [Fact]
        public void PublishedUpdateReadsTheUpdateFile()
        {
            using (var web = new Web())
            {
                // Before any update file is put, the check finds no newer version.
                Assert.False(Updater.NewVersionAvailable());

                web.Put("http://photoapp.example/Update/PhotoAppUpdate.xml",
                    "<Application><Latest><Version>3.1.2</Version><Url>http://photoapp.example/Setup/PhotoAppSetup.exe</Url></Latest></Application>");
                // Init reads Version and Url from the Latest element of the update file.
                var update = new PublishedUpdate();
                update.Init();
                Assert.Equal(new Version(3, 1, 2), update.Version);
                Assert.Equal("http://photoapp.example/Setup/PhotoAppSetup.exe", update.Url);
            }
        }

        [Fact]
        public void NetworkIsAvailableWhileTheWebAnswers()
        {
            using (new Web())
            {
                Assert.True(NetworkUtilities.InternetConnectionAvailable());
            }

            // Connectivity follows the proxy: once the Web is disposed its server is killed, so
            // the same check now fails.
            Assert.False(NetworkUtilities.InternetConnectionAvailable());
        }
    }
}
