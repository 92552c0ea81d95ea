/*
 * Loads a packed archive through the native ArchiveLoader library and serves its entries by name.
 * LoadInternal opens the archive, copies each entry's bytes and UTF-8 name into managed memory,
 * and releases the native context. It then rewrites .gl entries in two passes: first through the
 * native JPEG decoder, then by combining "_rgb_" entries with their paired texture. Both passes
 * look entries up through Get, so the name table must be filled before they start.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Text;

/// <summary>
/// アーカイブローダー
/// </summary>
public class Archive
{
    [DllImport("ArchiveLoader")]
    private static extern System.IntPtr _ArchiveLoader_Load(int key, string path, out int files, out System.IntPtr ptr);

    [DllImport("ArchiveLoader")]
    private static extern int _ArchiveLoader_LoadFile(System.IntPtr ctx, byte[] data, int dataLen);

    [DllImport("ArchiveLoader")]
    private static extern int _ArchiveLoader_LoadFilenames(System.IntPtr ctx, out System.IntPtr ptr, out System.IntPtr lenPtr);

    [DllImport("ArchiveLoader")]
    private static extern void _ArchiveLoader_Release(System.IntPtr ctx);

    [DllImport("ArchiveLoader")]
    private static extern int _ArchiveLoader_DecodeJPEG(byte[] jpg, int size, byte[] alpha, byte[] data);

    [DllImport("ArchiveLoader")]
    private static extern void _ArchiveLoader_GenerateRGB(byte[] org, int size, byte[] rgb, byte[] data);

    /// <summary>
    /// One archive entry: its name as read from the archive and its bytes, which the .gl passes in
    /// LoadInternal may replace with converted pixel data.
    /// </summary>
    public class File
    {
        public string name;
        public byte[] data;
    }

    private string mPath;
    /// <summary>
    /// Entries keyed by name, filled by LoadInternal and cleared by Release; if two entries share a
    /// name, the later one replaces the earlier one.
    /// </summary>
    private Dictionary<string, File> mFiles;

    /// <summary>
    /// アーカイブパス取得
    /// </summary>
    public string Path
    {
        get
        {
            return this.mPath;
        }
    }

    /// <summary>
    /// 物理パス取得
    /// </summary>
    /// <returns>物理ファイル名</returns>
    /// <param name="pPath">アーカイブファイル名</param>
    private string GetPhysicalPath(string pPath)
    {
        // Strips a numeric ":N" part placed just before the extension, so "maps/town:2.gl" becomes
        // "maps/town.gl"; the match ignores letter case.
        Match match = Regex.Match(pPath, @"^(.*):(\d+)(\.[a-z]+)$", RegexOptions.IgnoreCase);
        if (match == Match.Empty)
        {
            // Paths without that form are used as they are.
            return pPath;
        }

        return match.Groups[1].Value + match.Groups[3].Value;
    }

    /// <summary>
    /// アーカイブ読み込み
    /// </summary>
    /// <returns>アーカイブ</returns>
    /// <param name="pPath">パス</param>
    private bool LoadInternal(string pPath)
    {
        // The requested path, suffix included, is kept for Path, while the native loader is given
        // the stripped physical path.
        this.mPath = pPath;
        pPath = this.GetPhysicalPath(pPath);
        int fileCount;
        System.IntPtr filesPtr;
        // The native call returns a context and a pointer to fileCount entry lengths; either one
        // being zero counts as a failed load.
        System.IntPtr ctx = _ArchiveLoader_Load(13, pPath, out fileCount, out filesPtr);
        if (ctx == System.IntPtr.Zero || filesPtr == System.IntPtr.Zero)
        {
            Debug.LogError("[ArchiveLoader] Load Error: " + pPath);
            return false;
        }

        int[] fileLens = new int[fileCount];
        // The lengths are copied into managed memory so each entry's buffer can be sized before it
        // is read.
        Marshal.Copy(filesPtr, fileLens, 0, fileCount);

        File[] files = new File[fileCount];
        for(int i=0; i<fileCount; ++i)
        {
            File f = new File();
            f.data = new byte[fileLens[i]];
            // Each call fills a buffer of exactly that entry's length; a zero return aborts the
            // whole load.
            if (_ArchiveLoader_LoadFile(ctx, f.data, f.data.Length) == 0)
            {
                Debug.LogError("[ArchiveLoader] LoadFile Error: " + pPath);
                return false;
            }
            files[i] = f;
        }

        System.IntPtr nameLensPtr;
        // filesPtr is reused here to receive an array of name pointers, with nameLensPtr giving
        // each name's byte length.
        if (_ArchiveLoader_LoadFilenames(ctx, out filesPtr, out nameLensPtr) == 0)
        {
            Debug.LogError("[ArchiveLoader] LoadFilenames Error: " + pPath);
            return false;
        }

        this.mFiles = new Dictionary<string, File>();
        int[] nameLens = new int[fileCount];
        Marshal.Copy(nameLensPtr, nameLens, 0, fileCount);

        System.IntPtr[] ptrNames = new System.IntPtr[fileCount];
        Marshal.Copy(filesPtr, ptrNames, 0, fileCount);
        for (int i=0; i<fileCount; ++i)
        {
            byte[] names = new byte[nameLens[i]];
            // Names are copied by byte length and decoded as UTF-8, so they need no terminator.
            Marshal.Copy(ptrNames[i], names, 0, names.Length);
            files[i].name = Encoding.UTF8.GetString(names);
            this.mFiles[files[i].name] = files[i];
        }

        // The context is released only after every entry's data and name has been copied into
        // managed arrays.
        _ArchiveLoader_Release(ctx);
        for (int i=0; i<fileCount; ++i)
        {
            File f = files[i];
            Match match = Regex.Match(f.name, @"\.gl$");
            if (!match.Success)
            {
                continue;
            }

            int size;
            NativeTexture.Header h = NativeTexture.Loader.GetHeader(f.data, out size);
            if (h.format == 7)
            {
                byte[] withAlpha = null;
                // A "_withalpha" texture takes its alpha from the entry named with "_alpha" in its
                // place, e.g. "btn_withalpha.gl" uses "btn_alpha.gl"; if that entry is absent, Get
                // returns null and null is passed on.
                match = Regex.Match(f.name, @"_withalpha");
                if (match.Success)
                {
                    string alphaName = Regex.Replace(f.name, @"_withalpha", @"_alpha");
                    withAlpha = this.Get(alphaName);
                }

                // Four bytes per pixel plus 24 more, so a 256×256 texture gives 256*256*4+24 =
                // 262168 bytes.
                byte[] converted = new byte[h.width * h.height * 4 + 24];
                // The entry's data is replaced only when the decoder returns 0; otherwise the
                // original bytes stay.
                if (_ArchiveLoader_DecodeJPEG(f.data, size, withAlpha, converted) == 0)
                {
                    f.data = converted;
                }
            }
        }

        // This pass starts only after the first pass has finished over all entries, so a pair
        // found through Get already holds whatever the first pass put there.
        for (int i=0; i<fileCount; ++i)
        {
            File f = files[i];
            Match match = Regex.Match(f.name, @"\.gl$");
            if (!match.Success)
            {
                continue;
            }

            // An entry carrying "_rgb_" and six lowercase hex digits is paired with the name that
            // has that part removed, e.g. "bg_rgb_ff8800.gl" pairs with "bg.gl".
            match = Regex.Match(f.name, @"_rgb_([0-9a-f]{6})");
            if (match.Success)
            {
                string pairName = Regex.Replace(f.name, @"_rgb_([0-9a-f]{6})", string.Empty);
                byte[] pairData = this.Get(pairName);
                NativeTexture.Header h = null;
                int size = 0;
                int bpp = 0;
                if (pairData != null)
                {
                    h = NativeTexture.Loader.GetHeader(pairData, out size);
                    // Bytes per pixel follow the pair's header format; any other format, or a
                    // missing pair, leaves bpp at 0 and the entry untouched.
                    switch ((NativeTexture.Header.Format)h.format)
                    {
                        case NativeTexture.Header.Format.RGB565:
                        case NativeTexture.Header.Format.RGBA4444:
                            bpp = 2;
                            break;
                        case NativeTexture.Header.Format.RGBA8888:
                        case NativeTexture.Header.Format.JPEG:
                            bpp = 4;
                            break;
                        default:
                            break;
                    }
                }

                if (bpp != 0)
                {
                    // No extra bytes here: width*height*bpp, so a 128×64 RGB565 pair gives 16384
                    // bytes, and the result replaces this entry's data.
                    byte[] converted = new byte[h.width * h.height * bpp];
                    _ArchiveLoader_GenerateRGB(pairData, size, f.data, converted);
                    f.data = converted;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// バイナリ取得
    /// </summary>
    /// <returns>バイナリ</returns>
    /// <param name="pFilename">ファイル名</param>
    public byte[] Get(string pFilename)
    {
        // Entry names get the same ":N" stripping as archive paths, so "icon:3.png" finds
        // "icon.png"; a missing name gives null.
        pFilename = this.GetPhysicalPath(pFilename);
        File f;
        if (this.mFiles.TryGetValue(pFilename, out f))
        {
            return f.data;
        }

        return null;
    }

    /// <summary>
    /// 解放
    /// </summary>
    public void Release()
    {
        // Only managed references are dropped; the native context was already released at the end
        // of loading.
        this.mPath = null;
        this.mFiles = null;
    }

    /// <summary>
    /// アーカイブ読み込み
    /// </summary>
    /// <returns>アーカイブ</returns>
    /// <param name="pPath">パス</param>
    public static Archive Load(string pPath)
    {
        Archive loader = new Archive();
        // Returns null when any native step fails, so callers need only check for null.
        if (loader.LoadInternal(pPath))
        {
            return loader;
        }

        return null;
    }
}
