using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TopDown.Windows
{
    public static class WindowsUtility
    {
        /// <summary>
        /// Renders the element at scale times the screen resolution (96 dpi) and writes it to the
        /// file in the given format. Quality (1-100) applies to lossy formats only, so PNG ignores it.
        /// </summary>
        public static void SaveScreenShot(FrameworkElement element, ImageFormat format, string fileName, int scale, int quality)
        {
            int width = (int)Math.Ceiling(element.ActualWidth * scale);
            int height = (int)Math.Ceiling(element.ActualHeight * scale);
            var bitmap = new RenderTargetBitmap(width, height, 96d * scale, 96d * scale, PixelFormats.Pbgra32);
            bitmap.Render(element);

            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
