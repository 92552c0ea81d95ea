/*
 * Loads an LWF animation from "<path>.arc" and builds its renderer on this game object. Init
 * stores the settings and derives the archive path and lwfName. Start reuses data ResourceCache
 * already holds or asks ArchiveCache for the archive, and both routes end in the same loadComplete
 * callback. That callback checks and renames the data, picks a combined or per-draw mesh factory
 * whose texture loader reads "<name>.gl" archive entries, creates the LWF, releases the archive
 * and calls OnLoad. mArchiveRequestId tracks a pending request so OnDestroy can cancel it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using LWF;
using LWF.Format;
using LWF.UnityRenderer;

public class LWFExObject : LWFObject
{
    public string
        mArchivePath;
    public string
        mPath;
    public float
        mZOffset;
    public float
        mZRate;
    public int
        mRenderQueueOffset;
    public Camera
        mCamera;
    public bool
        mAutoUpdate;
    public System.Func<Data, bool>
        mLWFDataCallback;

    /// <summary>
    /// -1 means no archive request is pending; it is set from ArchiveCache.Load and reset to -1
    /// once loadComplete runs.
    /// </summary>
    private int
        mArchiveRequestId = -1;

    /// <summary>
    /// Must run before Start, which reads these fields. Example: path "ui/title" gives mArchivePath
    /// "ui/title.arc" and lwfName "title.lwf".
    /// </summary>
    public void Init(string path, float zOffset = 0, float zRate = 1,
                     int renderQueueOffset = 0, Camera camera = null,
                     bool autoUpdate = true,
                     System.Func<Data, bool> lwfDataCallback = null,
                     System.Action<LWFObject> lwfLoadCallback = null)
    {
        mArchivePath        = path + ".arc";
        mPath               = path;
        mZOffset            = zOffset;
        mZRate              = zRate;
        mRenderQueueOffset  = renderQueueOffset;
        mCamera             = camera;
        mAutoUpdate         = autoUpdate;
        mLWFDataCallback    = lwfDataCallback;
        if(lwfLoadCallback != null) { AddLoadCallback(lwfLoadCallback); }
        lwfName             = Path.GetFileName(path) + ".lwf";
    }

    public virtual void Start()
    {
        callUpdate = mAutoUpdate;

        if(mCamera == null)
        {
            mCamera = Camera.main;
        }

        System.Action<int, Archive> loadComplete = delegate(int id, Archive arc)
        {
            // The object may be destroyed while the archive loads; in that case nothing is built.
            if(!isAlive) { return; }

            Data lwfData = ResourceCache.SharedInstance().LoadLWFData(lwfName, (filename) =>
            {
                // arc is null on the cached-data route and when the archive failed to load; then
                // no bytes are returned and an error is logged.
                if(arc == null)
                {
                    Debug.LogError("[LWFExObject] Load Error: " + mArchivePath);
                    return null;
                }
                return arc.Get(filename);
            });
            if( lwfData == null ) { return; }

            if(!lwfData.Check())
            {
                Debug.LogError("[LWFExObject] Data Error: " + mArchivePath);
                return;
            }

            // Replaces the data's name string with lwfName minus ".lwf", e.g. "title.lwf" becomes
            // "title".
            lwfData.strings[lwfData.header.nameStringId] = Regex.Replace(lwfName, "\\.lwf$", string.Empty);

            if(mLWFDataCallback != null)
            {
                mLWFDataCallback(lwfData);
            }

            Dictionary<string, LWF.Format.Texture> textures = new Dictionary<string, LWF.Format.Texture>();
            foreach(LWF.Format.Texture texture in lwfData.textures)
            {
                textures[texture.filename] = texture;
            }

            System.Func<string, Texture2D> textureLoader = delegate (string basename)
            {
                // Texture bytes come from the archive entry basename + ".gl" and are decoded by
                // NativeTexture into a Texture2D.
                var arcName = basename + ".gl";
                byte[] bytes = arc.Get(arcName);
                if(bytes == null)
                {
                    Debug.LogError("[LWFExObject] Texture Error: " + arcName);
                    return null;
                }

                NativeTexture.Container container;
                NativeTexture.Loader.Load(bytes, isLinear: false, container: out container);
                LWF.Format.Texture texture = textures[basename];
                return container.texture2D;
            };

            System.Action<Texture2D> textureUnloader = delegate (Texture2D texture)
            {
                // Destroys the Texture2D that the loader created when the renderer releases it.
                UnityEngine.Object.Destroy(texture);
            };

            // The combined mesh renderer is used only when it is enabled and the data has exactly
            // one texture; otherwise DrawMeshRenderer is used.
            if(useCombinedMeshRenderer && lwfData.textures.Length == 1)
            {
                factory = new LWF.CombinedMeshRenderer.Factory(lwfData, base.gameObject, mZOffset, mZRate, mRenderQueueOffset, mCamera, string.Empty, string.Empty, textureLoader, textureUnloader);
            }
            else
            {
                factory = new LWF.DrawMeshRenderer.Factory(lwfData, base.gameObject, mZOffset, mZRate, mRenderQueueOffset, mCamera, string.Empty, string.Empty, textureLoader, textureUnloader);
            }

            lwf = new LWF.LWF(lwfData, factory);
            // Registers this object in lwfObjects under the newly created LWF.
            lwfObjects[lwf] = (LWFObject)this;

            // id is -1 on the cached-data route, where no archive was loaded, so only a real
            // request's archive is unloaded.
            if(id != -1)
            {
                ArchiveCache.SharedInstance().Unload(id);
            }
            mArchiveRequestId = -1;

            OnLoad();
        };

        // When ResourceCache already holds this lwfName, loadComplete runs immediately with id -1
        // and no archive.
        if(ResourceCache.SharedInstance().IsLWFDataLoaded(lwfName))
        {
            loadComplete(-1, null);
            return;
        }

        // **********************************
        // Thread call
        // **********************************
        mArchiveRequestId = ArchiveCache.SharedInstance().Load(mArchivePath, loadComplete);
    }

    public override void OnDestroy()
    {
        // A request still pending at destruction is cancelled before the base teardown runs.
        if(mArchiveRequestId != -1)
        {
            ArchiveCache.SharedInstance().Cancel(mArchiveRequestId);
        }
        
        base.OnDestroy();
    }
}
