/*
 * Collects a handwritten signature and sends it as a PNG attachment. The Save button rejects an
 * empty ink canvas. Otherwise it renders the canvas at its current pixel size into a bitmap and
 * encodes it as PNG in memory. The PNG is passed as base64, together with the name field, to
 * NETKeyListener.sendAttachment, and then the window closes. Cancel closes without sending.
 */
using FlexiDesktop.Event;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace FlexiDesktop
{
    public partial class SignatureForm : Window
    {
        public string name;
        public SignatureForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Searches the installed GDI+ encoders linearly for an exact MIME-type match and returns
        /// null when none matches.
        /// </summary>
        private ImageCodecInfo getEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType)
                {
                    return encoders[i];
                }
            }
            return null;
        }
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by their XAML Name, and any other name falls through without
            // action.
            switch (((Button)e.Source).Name)
            {
                case "tbtnSave":
                    // With no strokes the user is warned and the method returns early, so the
                    // window stays open for signing.
                    if (signCanvas.Strokes.Count > 0)
                    {
                        double width = signCanvas.ActualWidth;
                        double height = signCanvas.ActualHeight;
                        // The size is rounded to whole pixels, so a 300.6 × 120.4 canvas gives a
                        // 301 × 120 bitmap. At 96 DPI each device-independent unit maps to one
                        // pixel.
                        var renderTargetBitmap = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 96d, 96d, PixelFormats.Default);

                        var drawingVisual = new DrawingVisual();
                        using (var drawingContext = drawingVisual.RenderOpen())
                        {
                            // Painting the canvas through a VisualBrush onto a rectangle at the
                            // origin captures it from the bitmap's top-left, wherever the canvas
                            // sits in its parent.
                            var visualBrush = new VisualBrush(signCanvas);
                            drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), new Size(width, height)));
                        }
                        renderTargetBitmap.Render(drawingVisual);

                        using (var stream = new MemoryStream())
                        {
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                            encoder.Save(stream);
                            NETKeyListener.sendAttachment("D:\\sign.png", ".png", "sign.png", Convert.ToBase64String(stream.ToArray()),name);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please sign", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // The window closes only after the attachment has been handed off.
                    Close();
                    break;
                case "tbtnCancel":
                    Close();
                    break;
            }
        }
    }
}
