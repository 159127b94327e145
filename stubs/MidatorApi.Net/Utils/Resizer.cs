// Stand-in for the photo service's client library: scales a photo down and keeps its EXIF data.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace MidatorApi.Net.Utils
{
    public static class Resizer
    {
        /// <summary>
        /// Scales the image to fit within maxWidth x maxHeight, keeping its aspect ratio.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap image, int maxWidth, int maxHeight)
        {
            double scale = Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height);
            var result = new Bitmap((int)Math.Round(image.Width * scale), (int)Math.Round(image.Height * scale));
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, result.Width, result.Height);
            }
            return result;
        }

        /// <summary>
        /// Copies the EXIF property items of the source image into the target JPEG file.
        /// </summary>
        public static void CopyMetadata(string from, string to)
        {
            using (var source = Image.FromFile(from))
            using (var target = Image.FromStream(new MemoryStream(File.ReadAllBytes(to))))
            {
                foreach (PropertyItem item in source.PropertyItems)
                {
                    target.SetPropertyItem(item);
                }
                target.Save(to, ImageFormat.Jpeg);
            }
        }
    }
}
