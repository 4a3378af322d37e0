/*
 * Window code-behind that only loads its markup, which holds one progress bar.
 */
using System.Windows;

namespace Velvibex.Picturethrill
{
  /// <summary>
  /// Interaction logic for DownloadWindow.xaml
  /// </summary>
  public partial class DownloadWindow : Window
  {
    public DownloadWindow()
    {
      // Builds downloadProgressBar from the markup, so it must run before that field is used.
      InitializeComponent();
    }
  }
}
