/*
 * Loads an LWF from "<path>.arc" for an LWFPlayer, much as LWFExObject does, but always builds a
 * CombinedMeshRenderer factory and takes a rendered-mesh store of mCachingFrames frames from
 * ResourceCache. Init gives each instance an id from a static counter wrapped at 25. That id,
 * followed by ":", is passed to the factory, and the texture loader splits the name on ':' to find
 * the archive entry. Start reuses cached data or requests the archive, both routes ending in
 * loadComplete, and OnDestroy cancels a pending request.
 */
using UnityEngine;
using System.IO;
using LWF;
using LWF.Format;
using LWF.UnityRenderer;

public class LWFExPlayer : LWFPlayer
{
    /// <summary>
    /// Counts Init calls across all players; it is static and shared.
    /// </summary>
    private static int sInstanceId = 0;
    private int mInstanceId;

    public string mArchivePath;
    public string mPath;
    public float  mZOffset;
    public float  mZRate;
    public int    mRenderQueueOffset;
    public int    mCachingFrames;
    public Camera mCamera;
    public bool   mAutoPlay;
    public System.Func<Data, bool> mLWFDataCallback;

    private int mArchiveRequestId = -1;

    public void Init(string path, float zOffset = 0, float zRate = 1,
                     int renderQueueOffset = 0, int cachingFrames = 0,
                     Camera camera = null, bool autoPlay = true,
                     System.Func<Data, bool> lwfDataCallback = null,
                     System.Action<LWFPlayer> lwfLoadCallback = null)
    {
        int textureNum = 25;
        Debug.Log("[texture num]" + textureNum);

        // Example: the counter at 26 gives 26 % 25 = 1. Ids repeat after 25, so two live players
        // can hold the same id.
        this.mInstanceId    = sInstanceId % textureNum;
        sInstanceId++;
        this.mArchivePath   = path + ".arc";
        this.mPath          = path;
        this.mZOffset       = zOffset;
        this.mZRate         = zRate;
        this.mRenderQueueOffset = renderQueueOffset;
        this.mCachingFrames = cachingFrames;
        this.mCamera        = camera;
        this.mAutoPlay      = autoPlay;
        this.mLWFDataCallback = lwfDataCallback;
        if(lwfLoadCallback != null) { AddLoadCallback(lwfLoadCallback); }
        this.lwfName        = Path.GetFileName(path) + ".lwf";
    }

    void Start()
    {
        if(this.mCamera == null)
        {
            this.mCamera = Camera.main;
        }

        System.Action<int, Archive> loadComplete = delegate(int id, Archive arc)
        {
            // The player may be destroyed while the archive loads; then nothing is built.
            if(!isAlive) { return; }

            Data lwfData = ResourceCache.SharedInstance().LoadLWFData(lwfName, (filename) =>
            {
                if(arc == null)
                {
                    Debug.LogError("[LWFExPlayer] Load Error: " + mArchivePath);
                    return null;
                }
                return arc.Get(filename);
            });
            if( lwfData == null ) { return; }
            if(! lwfData.Check() )
            {
                Debug.LogError("[LWFExPlayer] Data Error: " + mArchivePath);
                return;
            }

            if(mLWFDataCallback != null)
            {
                mLWFDataCallback(lwfData);
            }

            System.Collections.Generic.Dictionary<string, LWF.Format.Texture> textures = new System.Collections.Generic.Dictionary<string, LWF.Format.Texture>();
            foreach(LWF.Format.Texture texture in lwfData.textures)
            {
                textures[texture.filename] = texture;
            }

            System.Func<string, Texture2D> textureLoader = delegate (string basename)
            {
                // Texture names arrive as "<instanceId>:<filename>" because of the factory
                // argument below, so Split(':')[1] takes the part after the first colon, e.g.
                // "3:atlas" reads entry "atlas.gl".
                var arcName = basename.Split(':')[1] + ".gl";
                byte[] bytes = arc.Get(arcName);
                if(bytes == null)
                {
                    Debug.LogError("[LWFExPlayer] Texture Error: " + arcName);
                    return null;
                }

                NativeTexture.Container container;
                NativeTexture.Loader.Load(bytes, isLinear: false, container: out container);
                LWF.Format.Texture texture = textures[basename.Split(':')[1]];
                return container.texture2D;
            };

            System.Action<Texture2D> textureUnloader = delegate (Texture2D texture)
            {
                UnityEngine.Object.Destroy(texture);
            };

            // mInstanceId + ":" is the argument that gives texture names the colon-separated form
            // the loader splits.
            factory = new LWF.CombinedMeshRenderer.Factory(lwfData, gameObject, mZOffset, mZRate, mRenderQueueOffset, mCamera, mInstanceId + ":", string.Empty, textureLoader, textureUnloader);
            lwf = new LWF.LWF(lwfData, factory);
            // When mCachingFrames is 0, it becomes the largest frame count of any movie, e.g.
            // movies of 12 and 30 frames give 30. If that is still 0 it becomes 1, so at least one
            // frame is cached.
            if(mCachingFrames == 0)
            {
                foreach(LWF.Format.Movie movie in lwfData.movies)
                {
                    if(mCachingFrames < movie.frames)
                    {
                        mCachingFrames = movie.frames;
                    }
                }
                if(mCachingFrames == 0)
                {
                    mCachingFrames = 1;
                }
            }

            // The mesh store is taken from ResourceCache under lwfName, and playback starts again
            // from frame 0.
            meshes = ResourceCache.SharedInstance().AddRenderedMesh(lwfName, mCachingFrames);
            frameNo = 0;

            // id is -1 on the cached-data route, where there is no archive to unload.
            if(id != -1)
            {
                ArchiveCache.SharedInstance().Unload(id);
            }
            this.mArchiveRequestId = -1;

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
