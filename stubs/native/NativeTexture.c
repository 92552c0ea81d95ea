/* Stand-in for libNativeTexture.so (GL texture upload of Q/NativeTexture/Loader.cs): there is no GL context, nothing is uploaded. */
#include <stdlib.h>
#include <string.h>

/* The runtime frees a returned string with free, so the list is handed out in malloc'd memory. */
char *_NativeTexture_GetExtensions(void)
{
    static const char extensions[] = "GL_OES_rgb8_rgba8";
    char *s = malloc(sizeof(extensions));
    if (s) memcpy(s, extensions, sizeof(extensions));
    return s;
}

void _NativeTexture_Load(int textureId, int format, int width, int height, const unsigned char *data, int size, int mipmap)
{
    (void)textureId; (void)format; (void)width; (void)height; (void)data; (void)size; (void)mipmap;
}
