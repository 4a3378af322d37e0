namespace Velvibex.Picturethrill
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Drawing;
    using System.Drawing.Imaging;
    using ThreadStart = System.Threading.ThreadStart;//Required for both these namespaces

    /// <summary>
    /// Interaction logic for ImagePreviewControl.xaml
    /// </summary>
    public partial class ImagePreviewControl : UserControl
    {
        ///<summary>
        ///Event that is fired when the user changes the selected wallpaper
        /// </summary>
        public event RoutedEventHandler Checked;
        ///<summary>
        ///Event that is fired when the preview image is updated
        /// </summary>
        public event Action<ImagePreviewControl> PreviewImageUpdated;

        private string imagePath = string.Empty;
        private MainWindow mainWindow;
        private IImageProvider imageProvider;

        ///<summary>
        ///ImagePath
        /// </summary>
        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                imagePath = value;
                if (!string.IsNullOrEmpty(imagePath))
                {
                    if (File.Exists(imagePath))
                    {
                        Bitmap bitmap;
                        int squareSide;
                        Bitmap croppedBitmap;

                        try
                        {
                            MemoryStream stream = new MemoryStream();
                            bitmap = new Bitmap(imagePath);

                            // calculate squareSide
                            squareSide = Math.Min(bitmap.Size.Width, bitmap.Size.Height);

                            // crop the image by getting the center square
                            croppedBitmap = CropBitmap(bitmap, (bitmap.Size.Width - squareSide) / 2,
                                (bitmap.Size.Height - squareSide) / 2, squareSide, squareSide);

                            // Save the image to a stream, then load and freeze the image in BitmapImage, this is to fix cross
                            // thread issue
                            
                            croppedBitmap.Save(stream, ImageFormat.Png);
                            stream.Position = 0;
                            croppedBitmap.Dispose();
                            bitmap.Dispose();
                            this.Dispatcher.Invoke((ThreadStart)delegate
                            {
                                // Create BitmapImage and set image to previewImage.Source
                                BitmapImage bitmapImage = new BitmapImage();

                                // Begin init
                                bitmapImage.BeginInit();
                                bitmapImage.DecodePixelHeight = 64;

                                // Set the source stream and end init
                                bitmapImage.StreamSource = stream;
                                bitmapImage.EndInit();

                                // Set the source to the preview image
                                previewImage.Source = bitmapImage;
                            });

                            //Update the preview
                            if (PreviewImageUpdated != null) { PreviewImageUpdated(this); }
                        }
                        catch (Exception error) { Log.Error(error); }
                    }
                }
            }
        }

        ///<summary>
        ///CropBitmap
        /// </summary>
        private static Bitmap CropBitmap(Bitmap bitmap, int cropX, int cropY, int cropWidth, int cropHeight)
        {
            Rectangle rectangle = new Rectangle(cropX, cropY, cropWidth, cropHeight);
            Bitmap croppedBitmap = bitmap.Clone(rectangle, bitmap.PixelFormat);
            return croppedBitmap;
        }

        ///<summary>
        ///Url
        /// </summary>
        public string Url
        {
            get { return (string)urlLabel.Content; }
            internal set { urlLabel.Content = value; }
        }

        ///<summary>
        ///ImageProvider
        /// </summary>
        public IImageProvider ImageProvider
        {
            get { return imageProvider; }
        }

        ///<summary>
        ///ProviderName
        /// </summary>
        public string ProviderName
        {
            get { return (string)nameLabel.Content; }
            internal set { nameLabel.Content = value; }
        }

        ///<summary>
        ///IsChecked
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)previewRadioButton.IsChecked; }
            set { previewRadioButton.IsChecked = value; }
        }

        public ImagePreviewControl(MainWindow mainWindow, IImageProvider imageProvider)
        {
            this.mainWindow = mainWindow;
            this.imageProvider = imageProvider;

            this.InitializeComponent();

            //Fill properties
            ProviderName = imageProvider.Name;
            Url = imageProvider.SiteName;
        }

        //When the user double clicks, set the image
        private void OnUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            using (Log.Group())
            {
                mainWindow.SetWallpaperAndSave(imageProvider);
            }
        }

        //Called when the user changes the selected image source
        private void OnPreviewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            using (Log.Group())
            {
                if (Checked != null)
                {
                    Checked(this, e);
                }
            }
        }
    }
}
