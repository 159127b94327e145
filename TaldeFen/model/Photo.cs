/*
 * A file chosen for upload, with its CRC32, status and uploaded flag; DirectoryType tells a folder
 * target from an album.
 */
using System.IO;
using MidatorApi.Net.Model;

namespace TaldeFen.model
{
    public enum DirectoryType
    {
        FOLDER,
        ALBUM
    }

    public class Photo : IPhoto
    {
        public bool IsUploaded { get; set; }
        public FileInfo PhotoFile { get; set; }
        public string Crc32 { get; set; }
        public StatusType Status { get; set; }

        public Photo(FileInfo file)
        {
            PhotoFile = file;
        }
    }
}
