/*
 * One row in MainWindow's provider list, showing a provider's name and site, a radio button and a
 * small preview of its downloaded image. Setting ImagePath loads the file into the preview and
 * raises PreviewImageUpdated. Checking the radio button re-raises Checked with this control as
 * sender, and a double-click asks MainWindow to set the wallpaper from the checked providers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

namespace Ralvalin.Picturethrill
{
    /// <summary>
    /// Interaction logic for ImagePreviewControl.xaml
    /// </summary>
    public partial class ImagePreviewControl : UserControl
    {
        private MainWindow mainWindow;
        private IImageProvider imageProvider;

        private string imagePath = string.Empty;

        public ImagePreviewControl(MainWindow mainWindow, IImageProvider imageProvider)
        {
            this.mainWindow = mainWindow;
            this.imageProvider = imageProvider;

            InitializeComponent();

            // These are set after InitializeComponent because both values live in label controls
            // created there. Url also serves as MainWindow's key back to the provider.
            ProviderName = imageProvider.Name;
            Url = imageProvider.SiteName;
        }

        /// <summary>
        /// Occurs when image radio button is checked
        /// </summary>
        public event RoutedEventHandler Checked;

        public event Action<ImagePreviewControl> PreviewImageUpdated;

        #region Properties

        public string ImagePath
        {
            get
            {
                return imagePath;
            }

            set
            {
                imagePath = value;

                // Free memory
                if (string.IsNullOrEmpty(imagePath))
                {
                    // Only a MemoryStream source, as created below, is disposed before the image
                    // is detached.
                    var image = this.previewImage.Source as BitmapImage;
                    if (image != null)
                    {
                        var stream = image.StreamSource as MemoryStream;
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                        
                        image.StreamSource = null;
                    }
                    this.previewImage.Source = null;
                }

                // A path to a missing file changes nothing, and any old preview stays.
                if (string.IsNullOrEmpty(imagePath) == false && File.Exists(imagePath) == true)
                {
                    try
                    {
                        var imageStream = new MemoryStream();
                        // The file is decoded with System.Drawing, re-encoded as PNG into memory,
                        // and the Bitmap is disposed at once, so the preview does not hold the
                        // file open.
                        using (var originalImage = new System.Drawing.Bitmap(imagePath))
                        {
                            originalImage.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                        }

                        // Rewinds after writing. Left at the end, the stream would give
                        // BitmapImage no data to decode.
                        imageStream.Position = 0;

                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // Decoding at 64 pixels high keeps only a thumbnail in memory, and the
                        // width scales to keep the aspect ratio.
                        bitmapImage.DecodePixelHeight = 64;
                        bitmapImage.StreamSource = imageStream;
                        bitmapImage.EndInit();
                        this.previewImage.Source = bitmapImage;

                        // The event is raised only after a successful load. A failure is logged
                        // and the event is not raised.
                        if (this.PreviewImageUpdated != null)
                        {
                            this.PreviewImageUpdated(this);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Comment(e.ToString());
                    }
                }
            }
        }

        public string Url
        {
            get { return (string)urlLabel.Content; }
            internal set { this.urlLabel.Content = value; }
        }

        public IImageProvider ImageProvider
        {
            get { return imageProvider; }
        }

        public string ProviderName
        {
            get { return (string)nameLabel.Content; }
            internal set { this.nameLabel.Content = value; }
        }

        public bool IsChecked
        {
            get { return this.previewRadioButton.IsChecked.Value; }
            set { this.previewRadioButton.IsChecked = value; }
        }
        #endregion Properties

        #region Events Handlers
        private void OnUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mainWindow.SetWallpaper(imageProvider);
        }

        private void OnPreviewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Checked != null)
            {
                this.Checked(this, e);
            }
        }

        #endregion
    }
}
