/* Stand-in for libArchiveLoader.so (archive reader of Q/Archive.cs and Q/ArchiveLoader.cs) reading the plain ARC0 container. */
/*
 * ARC0 container (.arc, also StreamingAssets .bytes), little-endian, no compression or encryption:
 *   "ARC0"            4 bytes ASCII
 *   uint32 count
 *   count times:      uint32 nameLen, name (UTF-8, nameLen bytes, no terminator),
 *                     uint32 dataLen, data (dataLen bytes)
 * The key argument of _ArchiveLoader_Load names no encryption here and is ignored.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int count;
    int next;        /* entry handed out by the next _ArchiveLoader_LoadFile */
    char **names;
    int32_t *nameLens;
    int32_t *dataLens;
    uint8_t **data;
} Context;

static int read_u32(FILE *f, uint32_t *v)
{
    uint8_t b[4];
    if (fread(b, 1, 4, f) != 4) return 0;
    *v = (uint32_t)b[0] | (uint32_t)b[1] << 8 | (uint32_t)b[2] << 16 | (uint32_t)b[3] << 24;
    return 1;
}

/* len bytes from f in a new buffer (one spare byte so an empty entry still has one). */
static void *read_block(FILE *f, uint32_t len)
{
    uint8_t *p = malloc((size_t)len + 1);
    if (p && fread(p, 1, len, f) != len) {
        free(p);
        return NULL;
    }
    if (p) p[len] = 0;
    return p;
}

void _ArchiveLoader_Release(Context *ctx)
{
    int i;
    if (!ctx) return;
    for (i = 0; i < ctx->count; i++) {
        free(ctx->names[i]);
        free(ctx->data[i]);
    }
    free(ctx->names);
    free(ctx->nameLens);
    free(ctx->dataLens);
    free(ctx->data);
    free(ctx);
}

/* Opens an archive; files gets the entry count and lens the entry data lengths. NULL on failure.
   The start-up call (key 0, empty path) only sees the library load: it answers NULL and no files. */
Context *_ArchiveLoader_Load(int key, const char *path, int *files, int32_t **lens)
{
    FILE *f;
    Context *ctx;
    char magic[4];
    uint32_t count, i;
    (void)key;
    *files = 0;
    *lens = NULL;
    if (!path || !*path) return NULL;
    f = fopen(path, "rb");
    if (!f) return NULL;
    if (fread(magic, 1, 4, f) != 4 || memcmp(magic, "ARC0", 4) != 0 || !read_u32(f, &count) || count > 1000000) {
        fclose(f);
        return NULL;
    }
    ctx = calloc(1, sizeof(Context));
    if (ctx) {
        ctx->names = calloc(count + 1, sizeof(char *));
        ctx->nameLens = calloc(count + 1, sizeof(int32_t));
        ctx->dataLens = calloc(count + 1, sizeof(int32_t));
        ctx->data = calloc(count + 1, sizeof(uint8_t *));
    }
    if (!ctx || !ctx->names || !ctx->nameLens || !ctx->dataLens || !ctx->data) {
        fclose(f);
        _ArchiveLoader_Release(ctx);
        return NULL;
    }
    for (i = 0; i < count; i++) {
        uint32_t n, d;
        ctx->count = (int)i + 1;
        if (!read_u32(f, &n) || !(ctx->names[i] = read_block(f, n)) ||
            !read_u32(f, &d) || !(ctx->data[i] = read_block(f, d))) {
            fclose(f);
            _ArchiveLoader_Release(ctx);
            return NULL;
        }
        ctx->nameLens[i] = (int32_t)n;
        ctx->dataLens[i] = (int32_t)d;
    }
    ctx->count = (int)count;
    fclose(f);
    *files = ctx->count;
    *lens = ctx->dataLens;
    return ctx;
}

/* Copies the next entry's data, in archive order. 1 on success, 0 when none is left or it does not fit. */
int _ArchiveLoader_LoadFile(Context *ctx, uint8_t *data, int dataLen)
{
    if (!ctx || ctx->next >= ctx->count || dataLen < ctx->dataLens[ctx->next]) return 0;
    if (ctx->dataLens[ctx->next] > 0) memcpy(data, ctx->data[ctx->next], (size_t)ctx->dataLens[ctx->next]);
    ctx->next++;
    return 1;
}

/* Hands out the entry names (UTF-8, not terminated for the caller) and their byte lengths. */
int _ArchiveLoader_LoadFilenames(Context *ctx, char ***names, int32_t **nameLens)
{
    if (!ctx) return 0;
    *names = ctx->names;
    *nameLens = ctx->nameLens;
    return 1;
}

/* No JPEG codec here: the .gl payload is passed through into the w*h*4 buffer (zeros where it is
   shorter) with the 24-byte trailer copied to the end. 0 = converted. alpha is not used. */
int _ArchiveLoader_DecodeJPEG(const uint8_t *jpg, int size, const uint8_t *alpha, uint8_t *data)
{
    int32_t width, height;
    size_t pixels;
    (void)alpha;
    if (!jpg || !data || size < 0) return -1;
    memcpy(&width, jpg + size + 4, 4);
    memcpy(&height, jpg + size + 8, 4);
    if (width < 0 || height < 0) return -1;
    pixels = (size_t)width * (size_t)height * 4;
    memset(data, 0, pixels);
    memcpy(data, jpg, (size_t)size < pixels ? (size_t)size : pixels);
    memcpy(data + pixels, jpg + size, 24);
    return 0;
}

/* No recolouring here: the original's pixels are copied into the w*h*bpp buffer unchanged. */
void _ArchiveLoader_GenerateRGB(const uint8_t *org, int size, const uint8_t *rgb, uint8_t *data)
{
    int32_t format, width, height, bpp;
    size_t n;
    (void)rgb;
    if (!org || !data || size < 0) return;
    memcpy(&format, org + size, 4);
    memcpy(&width, org + size + 4, 4);
    memcpy(&height, org + size + 8, 4);
    bpp = (format == 2 || format == 3) ? 2 : 4; /* Header.Format RGB565, RGBA4444 */
    n = (size_t)width * (size_t)height * (size_t)bpp;
    memset(data, 0, n);
    memcpy(data, org, (size_t)size < n ? (size_t)size : n);
}
