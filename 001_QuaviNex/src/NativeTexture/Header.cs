using System.IO;

namespace NativeTexture
{
    /// <summary>
    /// The 24-byte trailer of a .gl texture, little-endian: int32 format, int32 width, int32 height,
    /// then 12 reserved bytes (zero).
    /// </summary>
    public class Header
    {
        public enum Format
        {
            RGBA8888 = 1,
            RGB565 = 2,
            RGBA4444 = 3,
            A8 = 4,
            ATCRGB4 = 5,
            ATCRGBA8E = 6,
            JPEG = 7,
            ATCRGBA8I = 8,
            PVRTCRGBA2 = 9,
            PVRTCRGBA4 = 10,
        }

        public int format;
        public int width;
        public int height;

        public Header(BinaryReader reader)
        {
            format = reader.ReadInt32();
            width = reader.ReadInt32();
            height = reader.ReadInt32();
        }
    }
}
