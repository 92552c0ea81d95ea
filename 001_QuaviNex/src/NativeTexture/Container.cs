using UnityEngine;

namespace NativeTexture
{
    /// <summary>
    /// A loaded .gl texture: the Texture2D its pixels went into.
    /// </summary>
    public class Container
    {
        public Texture2D texture2D;

        public Container(Header header, Texture2D texture2D)
        {
            this.texture2D = texture2D;
        }
    }
}
