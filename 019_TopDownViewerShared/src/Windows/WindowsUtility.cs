using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TopDown.Windows
{
    public static class WindowsUtility
    {
        /// <summary>
        /// Renders the element at scale times the screen resolution and writes it in the given
        /// image format; quality (1-100) applies to JPEG only. Formats other than PNG, JPEG, BMP,
        /// GIF and TIFF are written as PNG.
        /// </summary>
        public static void SaveScreenShot(FrameworkElement element, ImageFormat format, string fileName, int scale, int quality)
        {
            var width = (int)System.Math.Ceiling(element.ActualWidth * scale);
            var height = (int)System.Math.Ceiling(element.ActualHeight * scale);
            var bitmap = new RenderTargetBitmap(width, height, 96d * scale, 96d * scale, PixelFormats.Pbgra32);
            bitmap.Render(element);

            BitmapEncoder encoder;
            if (format.Equals(ImageFormat.Jpeg))
                encoder = new JpegBitmapEncoder { QualityLevel = quality };
            else if (format.Equals(ImageFormat.Bmp))
                encoder = new BmpBitmapEncoder();
            else if (format.Equals(ImageFormat.Gif))
                encoder = new GifBitmapEncoder();
            else if (format.Equals(ImageFormat.Tiff))
                encoder = new TiffBitmapEncoder();
            else
                encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
