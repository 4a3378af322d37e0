/*
 * Runs the Picofday pieces against a Web fixture in which Put gives each address a page or bytes.
 * The tests check the console's saved files, each provider's image addresses, that settings
 * survive a save and load, the scheduled task and the desktop wallpaper. The settings, task and
 * wallpaper tests touch the user profile, the temp folder and the registry, not the fixture.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Ralvalin.Picofday;
using Xunit;

namespace Picturethrill.Tests
{
    public class PicofdayTests
    {
        [Fact]
        public void ConsoleSavesEachBingAndNasaPictureOfTheDay()
        {
            using (var web = new Web())
            {
                web.Put("http://www.bing.com/index.html", "var g_img={url:'/az/a.jpg'};");
                web.Put("http://www.bing.co.jp/index.html", "var g_img={url:'/az/b.jpg?w=1920'};");
                web.Put("http://apod.nasa.gov/apod/index.html", "<a href=\"image/c.jpg\">");
                web.Put("http://www.bing.com/az/a.jpg", new byte[] { 1 });
                web.Put("http://www.bing.co.jp/az/b.jpg", new byte[] { 2 });
                web.Put("http://apod.nasa.gov/apod/image/c.jpg", new byte[] { 3 });
                var directory = Path.Combine(web.Root, "new", "pictures");

                // The console runs under mono, and -d names the output folder, which sits two
                // levels under the fixture's root.
                using (var console = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Web.BinDirectory, "PicofdayConsole.exe") + "\" -d \"" + directory + "\"") { UseShellExecute = false }))
                {
                    // Not its exit code: Mono 6.8 at times aborts at shutdown (mono-threads.c:2005) after Main has returned.
                    console.WaitForExit();
                }

                // The extension is the address's, without its query.
                var saved = Directory.GetFiles(directory).Select(f => Path.GetFileName(f).Split('_')[0] + File.ReadAllBytes(f).Single() + Path.GetExtension(f));
                // Each name is rebuilt from the part before the first underscore, the file's
                // single byte and its extension, so a Bing_ file holding 1 becomes Bing1.jpg.
                // Sorting removes any dependence on file order.
                Assert.Equal(new[] { "Bing1.jpg", "Bing2.jpg", "Nasa3.jpg" }, saved.OrderBy(s => s));
            }
        }

        [Fact]
        public void ProvidersTakeTheAddressEachPageNamesAndNothingFromASiteThatFails()
        {
            using (var web = new Web())
            {
                web.Put("http://www.bing.com/index.html", "var g_img={url:'/az/a.jpg'};");
                web.Put("http://www.bing.co.jp/index.html", "var g_img={url:'http://cdn.example/b.jpg'};");
                web.Put("http://apod.nasa.gov/apod/index.html", "<a href=\"image/c.jpg\">");
                web.Put("http://epod.usra.edu/index.html", "<a href=\"http://epod.usra.edu/.a/d.jpg\">");
                web.Put("http://photography.nationalgeographic.com/photography/photo-of-the-day/index.html",
                    "<div class=\"primary_photo\">\n<a href=\"/next\">\n<img src=\"http://images.example/e.jpg\">");
                web.Put("http://www.naturepicoftheday.com/index.html", "<a href=/pictures/f.jpg>(full)</a>");

                // The first Bing page gives a path that is joined to its host, and the second
                // gives a full address that is kept as it is. The third entry is empty because
                // nothing was put for that site.
                Assert.Equal(new[] { "http://www.bing.com/az/a.jpg", "http://cdn.example/b.jpg", "" }, new BingImageProvider().ImageUrls);
                // The page's relative image/c.jpg is resolved against the apod folder.
                Assert.Equal("http://apod.nasa.gov/apod/image/c.jpg", new NasaImageProvider().ImageUrls.Single());
                Assert.Equal("http://epod.usra.edu/.a/d.jpg", new EarthScienceImageProvider().ImageUrls.Single());
                // The page has no download_link div, so the primary_photo fallback is used. It
                // allows the one a tag between the div and the img.
                Assert.Equal("http://images.example/e.jpg", new NationalGeographicImageProvider().ImageUrls.Single());
                // The href here is unquoted, and /pictures/f.jpg is joined to the site's host.
                Assert.Equal("http://www.naturepicoftheday.com/pictures/f.jpg", new NatureImageProvider().ImageUrls.Single());
            }
        }

        [Fact]
        public void SettingsReadBackEverySavedValueAndKeepTheDefaultsWithoutAFile()
        {
            // With the file removed, Load finds nothing, so Loaded stays false and the defaults
            // show.
            File.Delete(Environment.ExpandEnvironmentVariables(@"%LOCALAPPDATA%\Ralvalin\Picofday\Settings.xml"));
            var settings = new Settings();
            settings.Load();
            Assert.False(settings.Loaded);
            Assert.Equal(string.Empty, settings.LastDirectory);
            Assert.True(settings.DownloadDaily);
            Assert.True(settings.UpdateDesktopBackground);

            settings.LastDirectory = "/home/me/Pictures";
            settings.DownloadDaily = false;
            settings.UpdateDesktopBackground = false;
            settings.SelectedUrls.Add("http://apod.nasa.gov/apod");
            settings.Save();

            // A fresh instance shows that the values came from the file Save wrote, not from
            // memory.
            var loaded = new Settings();
            loaded.Load();
            Assert.True(loaded.Loaded);
            Assert.Equal("/home/me/Pictures", loaded.LastDirectory);
            Assert.False(loaded.DownloadDaily);
            Assert.False(loaded.UpdateDesktopBackground);
            Assert.Equal(new[] { "http://apod.nasa.gov/apod" }, loaded.SelectedUrls);
        }

        [Fact]
        public void ScheduledTaskIsCreatedAndDeleted()
        {
            var task = new ScheduledTask("Picofday");
            task.CreateTask();
            Assert.True(task.TaskExists);
            // TaskExists must follow both the create and the delete.
            task.DeleteTask();
            Assert.False(task.TaskExists);
        }

        [Fact]
        public void DesktopBackgroundSetsTheStretchedBmpAndRefusesAnEmptyName()
        {
            var picture = Web.NewPicture("sunset.png");

            DesktopBackground.Update(picture);

            // The wallpaper is a BMP copy in the temp folder, named by appending .bmp to the
            // source name.
            var bmp = Path.Combine(Path.GetTempPath(), "Picofday", "Wallpapers", "sunset.png.bmp");
            using (var image = Image.FromFile(bmp))
            {
                Assert.Equal(ImageFormat.Bmp, image.RawFormat);
            }

            // WallpaperStyle 2 with TileWallpaper 0 gives the stretched, untiled layout.
            Assert.Equal("2", Registry.GetValue(Web.DesktopKey, "WallpaperStyle", null));
            Assert.Equal("0", Registry.GetValue(Web.DesktopKey, "TileWallpaper", null));
            Assert.Equal(bmp, File.ReadAllText(Web.WallpaperRecord));
            Assert.Throws<ArgumentException>(() => DesktopBackground.Update(string.Empty));
        }
    }
}
