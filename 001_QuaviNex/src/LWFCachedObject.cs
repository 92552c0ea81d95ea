/*
 * Keeps a process-wide, size-bounded cache of loaded LWF data and textures, ordered from least to
 * most recently registered. Each object registers its lwfName in OnLoad, which creates the shared
 * container on first use. The container builds an LwfContext that loads the data and textures
 * through ResourceCache and estimates their byte size. An entry over the per-part limit is
 * released at once. When the total would pass the overall limit, the oldest entries are destroyed
 * until the new one fits, and registering a name already cached only moves it to the end.
 */
using UnityEngine;
using System.Collections.Generic;
using LWF;
using LWF.Format;
using LWF.UnityRenderer;


public class LWFCachedObject : LWFExObject
{
    /// <summary>
    /// Holds one LWF's ResourceCache loads and their estimated byte size; Destroy releases the same
    /// textures and data that the constructor loaded.
    /// </summary>
    public class LwfContext
    {
        private string mLwfName;
        private string mLwfDataName;
        private int    mLwfDataSize;

        private Dictionary<string, int> mTextureSizes;

        public LwfContext(string lwfName)
        {
            mLwfName = lwfName;

            // If ResourceCache asks this loader for bytes, it only logs and returns null, so no
            // archive is read from here.
            Data lwfData = ResourceCache.SharedInstance().LoadLWFData(lwfName, (filename) =>
            {
                Debug.LogError("[LWFExObject] Load Error: " + filename);
                return null;
            });
            if(lwfData == null)
            {
                return;
            }

            mLwfDataName = lwfData.name;
            mLwfDataSize = lwfData.header.lwfLength;

            mTextureSizes = new Dictionary<string, int>();
            foreach(LWF.Format.Texture texture in lwfData.textures)
            {
                // Textures are loaded under the data's name, the same key Destroy passes to
                // UnloadTexture, so each load has a matching unload.
                ResourceCache.SharedInstance().LoadTexture(mLwfDataName, texture.filename, texture.format);

                // The estimate uses 2 bytes per pixel whatever texture.format says, e.g. 512x512
                // gives 524,288 bytes.
                int BPP = 2; // 16 bit texture
                mTextureSizes[texture.filename] = texture.width * texture.height * BPP;
            }
        }

        public string LwfName
        {
            get { return mLwfName; }
        }

        public void Destroy()
        {
            foreach(string textureName in mTextureSizes.Keys)
            {
                ResourceCache.SharedInstance().UnloadTexture(mLwfDataName, textureName);
            }
            ResourceCache.SharedInstance().UnloadLWFData(mLwfName);
        }

        public int GetSize()
        {
            // Estimated footprint is the header's lwfLength plus the sum of the texture estimates.
            return GetDataSize() + GetTextureSize();
        }

        public int GetDataSize()
        {
            return mLwfDataSize;
        }

        public int GetTextureSize()
        {
            int size = 0;
            foreach(int textureSize in mTextureSizes.Values)
            {
                size += textureSize;
            }
            return size;
        }
    }

    /// <summary>
    /// List order is recency: index 0 is the least recently registered entry and the end is the
    /// most recent, which is what shrink evicts by.
    /// </summary>
    private class CachedContainer
    {
        private List<LwfContext> mLwfContextList;

        public CachedContainer()
        {
            mLwfContextList = new List<LwfContext>();
        }

        public void Add(string lwfName)
        {
            if(!IsContain(lwfName))
            {
                LwfContext context = new LwfContext(lwfName);
                // An entry larger than MaxPartCacheSizeInBytes (1 MiB) is never kept; its
                // resources are released at once and the list is unchanged.
                if(context.GetSize() > MaxPartCacheSizeInBytes)
                {
                    context.Destroy();
                    return;
                }

                // Example with the 30 MiB limit: 29 MiB cached plus a 0.5 MiB newcomer is 29.5
                // MiB, so nothing is evicted; 29.8 MiB cached makes 30.3 MiB, so shrink frees
                // space from the front first.
                if((GetTotalSize() + context.GetSize()) > MaxTotalCacheSizeInBytes)
                {
                    shrink(context.GetSize()); // remove from first and add to last
                }

                mLwfContextList.Add(context);
            }
            else
            {
                moveToLast(lwfName);
            }
        }

        // index change
        private void moveToLast(string lwfName)
        {
            // Expects the name to be present; Add calls this only after IsContain found it.
            int index = getLwfContextIndex(lwfName);
            LwfContext tempContext = mLwfContextList[index];
            mLwfContextList.RemoveAt(index);
            mLwfContextList.Add(tempContext);
        }

        private void shrink(int needSpace)
        {
            // Victims are gathered first and removed in a second loop, because removing from
            // mLwfContextList while enumerating it would throw.
            List<LwfContext> contextList = new List<LwfContext>();
            int autoClearedSize = 0;

            // totalSize is what the cache would hold with the newcomer. Example: 30.3 MiB with
            // oldest entries of 0.2 and 0.4 MiB leaves 30.1 MiB after the first, still over, then
            // 29.7 MiB after the second, so both go. If even removing everything cannot fit, every
            // entry is evicted.
            int totalSize = GetTotalSize() + needSpace; // available space or needSize

            foreach(var context in mLwfContextList)
            {
                contextList.Add(context);
                autoClearedSize += context.GetSize();
                if((totalSize - autoClearedSize) <= MaxTotalCacheSizeInBytes)
                {
                    break;
                }   
            }

            // exception index change
            foreach(var context in contextList)
            {
                mLwfContextList.Remove(context);
                context.Destroy();   
            }
            contextList.Clear();
        }

        public bool IsContain(string lwfName)
        {
            // Lookup is a linear scan by name, so each Add costs one pass over the list.
            return (getLwfContextIndex(lwfName) >= 0) ? true : false;
        }

        private int getLwfContextIndex(string lwfName)
        {
            int i = 0;
            foreach(var context in mLwfContextList)
            {
                if(lwfName == context.LwfName)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        public void Clear()
        {
            foreach(var context in mLwfContextList)
            {
                context.Destroy();
            }
            mLwfContextList.Clear();
        }

        public int GetTotalSize()
        {
            return GetTotalDataSize() + GetTotalTextureSize();
        }

        public int GetTotalDataSize()
        {
            int size = 0;
            foreach(var context in mLwfContextList)
            {
                size += context.GetDataSize();
            }
            return size;
        }

        public int GetTotalTextureSize()
        {
            int size = 0;
            foreach(var context in mLwfContextList)
            {
                size += context.GetTextureSize();
            }
            return size;
        }
    }

    /// <summary>
    /// Shared by every LWFCachedObject and created lazily in OnLoad, so the size getters return 0
    /// and ClearCache does nothing before the first load.
    /// </summary>
    private static CachedContainer mCachedContainer = null;
    /// <summary>
    /// These static limits are read by CachedContainer.Add and shrink: 30 MiB in total and 1 MiB
    /// per entry.
    /// </summary>
    private static int MaxTotalCacheSizeInBytes = 30 * 1024 * 1024; // Client::Max Total Cache Size
    private static int MaxPartCacheSizeInBytes  = 1 * 1024 * 1024; // Client::Max Part Cache Size

    public static int GetTotalCacheSize()
    {
        return (mCachedContainer != null) ? mCachedContainer.GetTotalSize() : 0;
    }

    public static int GetTextureCacheSize()
    {
        return (mCachedContainer != null) ? mCachedContainer.GetTotalTextureSize() : 0;
    }

    public static int GetDataCacheSize()
    {
        return (mCachedContainer != null) ? mCachedContainer.GetTotalDataSize() : 0;
    }

    public static void ClearCache()
    {
        if(mCachedContainer != null)
        {
            // Destroys every context and empties the list but keeps the container for later
            // registrations.
            mCachedContainer.Clear();
        }
    }

    public override void OnLoad()
    {
        base.OnLoad();

        if(mCachedContainer == null)
        {
            mCachedContainer = new CachedContainer();
        }
        // Runs on every load, so each load refreshes this name's recency and may evict other
        // cached LWFs.
        mCachedContainer.Add(this.lwfName);
    }
}
