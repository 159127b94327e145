using System.IO;
using System.Linq;

namespace TaldeFen.utils
{
    /// <summary>
    /// Tells an image file from its first bytes.
    /// </summary>
    public class ImageInfo
    {
        private static readonly byte[][] Signatures =
        {
            new byte[] { 0xFF, 0xD8, 0xFF },                               // JPEG
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, // PNG
            new byte[] { 0x47, 0x49, 0x46, 0x38 },                         // GIF8
            new byte[] { 0x42, 0x4D },                                     // BMP
            new byte[] { 0x49, 0x49, 0x2A, 0x00 },                         // TIFF, little-endian
            new byte[] { 0x4D, 0x4D, 0x00, 0x2A }                          // TIFF, big-endian
        };

        public Stream ImageSource { get; set; }

        /// <summary>
        /// True when the stream starts with a JPEG, PNG, GIF, BMP or TIFF signature. The stream is
        /// closed.
        /// </summary>
        public bool Check()
        {
            using (ImageSource)
            {
                var header = new byte[8];
                int read = ImageSource.Read(header, 0, header.Length);
                return Signatures.Any(s => s.Length <= read && s.SequenceEqual(header.Take(s.Length)));
            }
        }
    }
}
