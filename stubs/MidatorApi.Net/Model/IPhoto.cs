// Stand-in for the photo service's client library: the model of a photo to upload.
using System.IO;

namespace MidatorApi.Net.Model
{
    public enum StatusType
    {
        OK,
        FAILED
    }

    public interface IPhoto
    {
        bool IsUploaded { get; set; }
        FileInfo PhotoFile { get; set; }
        string Crc32 { get; set; }
        StatusType Status { get; set; }
    }
}
