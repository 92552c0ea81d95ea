/*
 * Builds a Unity texture from a byte blob whose last 24 bytes are a Header, with a native plugin
 * filling the GPU storage. Load calls GetHeader to read that trailer and the payload length, and
 * picks a Unity format. It then creates a placeholder texture and passes its native handle and the
 * payload to _NativeTexture_Load.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace NativeTexture
{
    public class Loader
    {
        [DllImport("NativeTexture")]
        private static extern string _NativeTexture_GetExtensions();

        [DllImport("NativeTexture")]
        private static extern void _NativeTexture_Load(int textureId, int format, int width, int height, byte[] data, int size, int mipmap);

        /// <summary>
        /// Splits the space-separated extension string and returns true if either ATC extension
        /// name appears as an exact token.
        /// </summary>
        public static bool IsSupportedATITC()
        {
            var ext = _NativeTexture_GetExtensions();
            foreach (var val in ext.Split(' '))
            {
                if (val.Equals("GL_ATI_texture_compression_atitc"))
                    return true;
                else if (val.Equals("GL_AMD_compressed_ATC_texture"))
                    return true;
            }
            return false;
        }

        public static Header GetHeader(byte[] data, out int size)
        {
            Stream stream = new MemoryStream(data);
            // The trailer is fixed at 24 bytes, so size is both the trailer's offset and the
            // payload length; data shorter than 24 bytes gives a negative position, which
            // MemoryStream rejects with an exception.
            size = (int)stream.Length - 24;
            stream.Position = size;
            var reader = new BinaryReader(stream);
            var header = new Header(reader);
            stream.Dispose();
            return header;
        }

        public static bool Load(byte[] data, bool isLinear, out Container container)
        {
            bool mipmap = false;

            int pos;
            var header = GetHeader(data, out pos);

            TextureFormat textureFormat;
            // Both ATC RGBA8 variants share one Unity format, JPEG maps to ARGB32, and any
            // unlisted code falls back to ARGB4444.
            switch ((Header.Format)header.format) {
            case Header.Format.RGB565:
                textureFormat = TextureFormat.RGB565;
                break;
            case Header.Format.RGBA8888:
                textureFormat = TextureFormat.ARGB32;
                break;
            case Header.Format.A8:
                textureFormat = TextureFormat.Alpha8;
                break;
            case Header.Format.ATCRGB4:
                textureFormat = TextureFormat.ATC_RGB4;
                break;
            case Header.Format.ATCRGBA8E:
            case Header.Format.ATCRGBA8I:
                textureFormat = TextureFormat.ATC_RGBA8;
                break;
            case Header.Format.JPEG:
                textureFormat = TextureFormat.ARGB32;
                break;
            case Header.Format.PVRTCRGBA2:
                textureFormat = TextureFormat.PVRTC_RGBA2;
                break;
            case Header.Format.PVRTCRGBA4:
                textureFormat = TextureFormat.PVRTC_RGBA4;
                break;
            default:
                textureFormat = TextureFormat.ARGB4444;
                break;
            }
            // The 8x8 size is only a placeholder, because the native call is given the header's
            // width and height; Apply(false, true) uploads it and marks it non-readable.
            var texture = new Texture2D(8, 8, textureFormat, mipmap);
            texture.Apply(false, true);
            texture.filterMode = FilterMode.Bilinear;
            texture.anisoLevel = 1;
            texture.wrapMode = TextureWrapMode.Clamp;

            // Only the first pos bytes are passed as the size, so the 24-byte trailer is excluded
            // from the upload; mipmap is always false here, so 0 is sent.
            _NativeTexture_Load(texture.GetNativeTexturePtr().ToInt32(),
                header.format,
                header.width,
                header.height,
                data,
                pos,
                mipmap ? 1 : 0);
            container = new Container(header, texture);
            return true;
        }
    }
}
