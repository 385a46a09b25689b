// Replacement for the SimpleZip asset package's Zip class: hands on to DotNetZip's Ionic.Zlib.
using Ionic.Zlib;

namespace Assets.SimpleZip
{
    public static class Zip
    {
        public static byte[] CompressBytes(byte[] bytes)
        {
            return ZlibStream.CompressBuffer(bytes);
        }

        public static byte[] DecompressBytes(byte[] bytes)
        {
            return ZlibStream.UncompressBuffer(bytes);
        }
    }
}
