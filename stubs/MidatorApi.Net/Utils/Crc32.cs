// Stand-in for the photo service's client library: CRC-32 (IEEE) of a photo's bytes.
namespace MidatorApi.Net.Utils
{
    public class Crc32
    {
        public uint ComputeChecksum(byte[] bytes)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(bytes);
        }
    }
}
