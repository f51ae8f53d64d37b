/*
 * Shows a picture decoded from the Base64 text in data when the window loads; null or empty data
 * leaves the image empty.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for ImagePopupForm.xaml
    /// </summary>
    public partial class ImagePopupForm : Window
    {
        public string data;
        public ImagePopupForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Text that is not valid Base64 makes Convert.FromBase64String throw
                // FormatException.
                byte[] picture = Convert.FromBase64String(data);
                BitmapImage image = new BitmapImage();
                using (MemoryStream mem = new MemoryStream(picture, 0, picture.Length))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad decodes the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream; Freeze then makes it read-only.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                image.Freeze();
                pictureBox1.Source = image;
            }
        }
    }
}
