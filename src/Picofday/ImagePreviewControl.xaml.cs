/*
 * A list row that shows a small preview of a picture beside a check box and two labels. Setting
 * ImagePath loads the picture and then raises NotifyUpdated, which the main window uses to learn
 * that the selected row's preview has arrived.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Ralvalin.Picofday
{
    /// <summary>
    /// Interaction logic for ImagePreviewControl.xaml
    /// </summary>
    public partial class ImagePreviewControl : UserControl
    {
        /// <summary>
        /// Raised on the thread that set ImagePath, after the preview source has been replaced.
        /// </summary>
        public event Action<ImagePreviewControl> NotifyUpdated;
        string imagePath = string.Empty;
        public ImagePreviewControl()
        {
            InitializeComponent();
        }
        public string ImagePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                imagePath = value;

                // The path must be absolute for new Uri to accept it. The bitmap is decoded at a
                // height of 64 pixels, and its width is scaled in proportion.
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.DecodePixelHeight = 64;
                image.UriSource = new Uri(imagePath);
                image.EndInit();

                previewImage.Source = image;

                if (NotifyUpdated != null)
                {
                    NotifyUpdated(this);
                }
            }
        }
        public string Url
        {
            get
            {
                return (string)urlLabel.Content;
            }
            set
            {
                urlLabel.Content = value;
            }
        }
        /// <summary>
        /// This hides the inherited FrameworkElement.Name, so only code that holds an
        /// ImagePreviewControl reference reaches the label.
        /// </summary>
        public string Name
        {
            get
            {
                return (string)nameLabel.Content;
            }
            set
            {
                nameLabel.Content = value;
            }
        }
        public bool IsChecked
        {
            get
            {
                return previewImageCheckBox.IsChecked.Value;
            }
            set
            {
                this.previewImageCheckBox.IsChecked = value;
            }
        }
    }
}
