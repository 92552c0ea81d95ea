/*
 * Shares archive loads between callers and downloads archive files to disk. ArchiveCache gives
 * each Load call a positive integer id, but all ids for the same path share one reference-counted
 * ArchiveContext, so the path is loaded through ArchiveLoader only once and every waiting callback
 * is run when that load completes. ArchiveDownloader keeps at most one Request per path and moves
 * it through STATE. Background worker threads check an existing file against its ".meta" hash and
 * later write downloaded bytes. The main-thread Update starts and polls WWW downloads, computes
 * overall progress, and runs callbacks for finished requests. All request state is guarded by
 * mRequestLock; Monitor.Wait and PulseAll hand work between the main thread and the workers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// One context per loaded path. mRefCount counts the ids currently mapped to it and starts at 1 for
/// the id that created it; mCallbacks keeps, by id, the callers still waiting for mArchive.
/// </summary>
public class ArchiveContext {
    public Archive mArchive;
    public Dictionary<int, Action<int, Archive>> mCallbacks;
    public string mPath;
    public int mRefCount;

    public ArchiveContext(string path) {
        mPath = path;
        mRefCount = 1;
        mCallbacks = new Dictionary<int, Action<int, Archive>>();
    }

    public int Ref() {
        return ++mRefCount;
    }

    /// <summary>
    /// Returns the new count. Callers treat zero or less as "last reference gone".
    /// </summary>
    public int Unref() {
        return --mRefCount;
    }
}

public class ArchiveCache {
    private static ArchiveCache sArchiveCache;

    /// <summary>
    /// Last id issued. It is incremented before use and reset to 1 when it wraps, so ids are always
    /// positive; for example, ++ on int.MaxValue gives int.MinValue, which becomes 1.
    /// </summary>
    private int mArchiveContextId;
    /// <summary>
    /// Several ids can map to the same context, one per Load call on that path.
    /// </summary>
    private Dictionary<int, ArchiveContext> mArchiveIdMap;
    /// <summary>
    /// Later Load calls for a path join the context stored here instead of starting a second load.
    /// </summary>
    private Dictionary<string, ArchiveContext> mArchivePathMap;
    /// <summary>
    /// Contexts loaded with pLock. Cancel and Unload return early for their ids, and Clear keeps
    /// them.
    /// </summary>
    private Dictionary<string, ArchiveContext> mLocked;

    private ArchiveCache() {
        mArchiveIdMap = new Dictionary<int, ArchiveContext>();
        mArchivePathMap = new Dictionary<string, ArchiveContext>();
        mLocked = new Dictionary<string, ArchiveContext>();
    }

    public static ArchiveCache SharedInstance() {
        if (sArchiveCache == null) {
            sArchiveCache = new ArchiveCache();
        }
        return sArchiveCache;
    }

    public string language {
        get { return ArchiveLoader.SharedInstance().language; }
        set { ArchiveLoader.SharedInstance().language = value; }
    }

    public bool Exists(string pPath) {
        return ArchiveLoader.SharedInstance().Exists(pPath);
    }

    /// <summary>
    /// Always returns a new id. If the path already has a context, the call joins it: pCallback
    /// runs before Load returns when the archive is already loaded, otherwise it waits in
    /// mCallbacks. pLock only takes effect when a new context is created.
    /// </summary>
    public int Load(string pPath, Action<int, Archive> pCallback, bool pLock = false) {
        if (++mArchiveContextId <= 0) {
            mArchiveContextId = 1;
        }
        int id = mArchiveContextId;

        ArchiveContext c;

        if (mArchivePathMap.TryGetValue(pPath, out c)) {
            mArchiveIdMap[id] = c;
            c.Ref();

            // mArchive stays null until the ArchiveLoader completion below has run.
            if (c.mArchive != null) {
                pCallback(id, c.mArchive);
            } else {
                // HACK: If |id| was cancelled before, calling Prioritize is
                // futile because |pPath| is removed from ArchiveLoader queue.
                // and adding a new callback will bail it out when it's
                // finished.
                c.mCallbacks[id] = pCallback;
                ArchiveLoader.SharedInstance().Prioritize(pPath);
            }

            return id;
        }

        // The new context's initial count of 1 stands for this id, so no Ref call is needed here.
        c = new ArchiveContext(pPath);
        c.mCallbacks[id] = pCallback;

        mArchiveIdMap[id] = c;
        mArchivePathMap[pPath] = c;

        if (pLock) {
            mLocked[pPath] = c;
        }

        ArchiveLoader.SharedInstance().Load(pPath, a => {
            c.mArchive = a;
            // Callbacks are copied first because a callback may call Cancel or Unload, which
            // remove entries from c.mCallbacks; changing a Dictionary while enumerating it throws.
            var callbacks = new Dictionary<int, Action<int, Archive>>();
            foreach (var item in c.mCallbacks) {
                callbacks[item.Key] = item.Value;
            }
            foreach (var item in callbacks) {
                item.Value(item.Key, a);
            }
            // Callbacks added while these ran are cleared as well. A Load on this path from inside
            // a callback does not add one, because mArchive is already set and that caller is
            // called directly.
            c.mCallbacks.Clear();
        });

        return id;
    }

    /// <summary>
    /// Drops the id's waiting callback so it is never called. For a locked path it stops there,
    /// keeping the id mapped and the count unchanged. Otherwise the id is forgotten, and when the
    /// last reference goes the loader is told to cancel the path.
    /// </summary>
    public void Cancel(int id) {
        ArchiveContext c;
        if (mArchiveIdMap.TryGetValue(id, out c)) {
            c.mCallbacks.Remove(id);

            ArchiveContext l;
            if (mLocked.TryGetValue(c.mPath, out l)) {
                return;
            }

            mArchiveIdMap.Remove(id);
            if (c.Unref() <= 0) {
                // The identity check matters because Clear replaces mArchivePathMap with a copy of
                // mLocked, so an older context may no longer be the entry for its path.
                if (mArchivePathMap.TryGetValue(c.mPath, out l) && l == c) {
                    ArchiveLoader.SharedInstance().Cancel(c.mPath);
                    mArchivePathMap.Remove(c.mPath);
                }
            }
        }
    }

    /// <summary>
    /// Same bookkeeping as Cancel, but on the last reference it releases the loaded archive instead
    /// of cancelling the load.
    /// </summary>
    public void Unload(int id) {
        ArchiveContext c;
        if (mArchiveIdMap.TryGetValue(id, out c)) {
            c.mCallbacks.Remove(id);

            ArchiveContext l;
            if (mLocked.TryGetValue(c.mPath, out l)) {
                return;
            }

            mArchiveIdMap.Remove(id);
            if (c.Unref() <= 0) {
                if (mArchivePathMap.TryGetValue(c.mPath, out l) && l == c) {
                    mArchivePathMap.Remove(c.mPath);
                }

                c.mArchive.Release();
            }
        }
    }

    /// <summary>
    /// Cancels all loader work and keeps only locked contexts. Each kept context gets one freshly
    /// issued id, so ids handed out before Clear no longer resolve, and Cancel or Unload on them
    /// does nothing. Reference counts are left as they were.
    /// </summary>
    public void Clear() {
        ArchiveLoader.SharedInstance().Cancel();
        mArchivePathMap = new Dictionary<string, ArchiveContext>(mLocked);
        mArchiveIdMap.Clear();
        foreach (var item in mArchivePathMap.Values) {
            if (++mArchiveContextId <= 0) {
                mArchiveContextId = 1;
            }
            mArchiveIdMap[mArchiveContextId] = item;
        }
    }

    /// <summary>
    /// Cancels loader work and forgets every context, locked ones included; Release is not called
    /// on their archives.
    /// </summary>
    public void Clobber() {
        ArchiveLoader.SharedInstance().Cancel();
        mArchiveIdMap.Clear();
        mArchivePathMap.Clear();
        mLocked.Clear();
    }

    public void Dump() {
        Debug.Log("ArchiveCache-----");
        foreach (var item in mArchivePathMap.Values) {
            // One line per path, with its reference count.
            Debug.Log(string.Format("{0}: {1}", item.mRefCount, item.mPath));
        }
        Debug.Log("-----------------");
    }
}

/// <summary>
/// Unity component that owns the worker threads and the request queue; create it through
/// SharedInstance.
/// </summary>
public class ArchiveDownloader : MonoBehaviour {
    /// <summary>
    /// Path of a request: TO_CHECK, then CHECKING on a worker. From there it goes to DONE when the
    /// file is valid or there is no url, or else to TO_DOWNLOAD, DOWNLOADING on the main thread,
    /// TO_WRITE, WRITING on a worker, and DONE. CANCELED is set only by Request.Cancel.
    /// </summary>
    public enum STATE {
        TO_CHECK_ON_BACKGROUND = 0,
        CHECKING_ON_BACKGROUND,
        TO_DOWNLOAD_ON_MAINTHREAD,
        DOWNLOADING_ON_MAINTHREAD,
        TO_WRITE_ON_BACKGROUND,
        WRITING_ON_BACKGROUND,
        CANCELED,
        DONE
    }

    public enum STATUS {
        NO_ERROR = 0,
        CANCELED,
        ERROR_FILE,
        ERROR_NETWORK,
        ERROR_ARGUMENT,
    }

    /// <summary>
    /// One request per path, shared by every Download call for it. callback is a multicast delegate
    /// holding each caller's callback, and loadCount counts those calls.
    /// </summary>
    public class Request {
        public STATUS status;
        public STATE state;

        public string path;
        public string fullPath;
        public string url;
        public string hash;
        public Action<string, STATUS> callback;

        public bool canceled;

        public WWW www;
        public string error;

        public byte[] bytes;
        public bool overwrite;

        public int loadCount = 1;

        public Request(string pPath, string pFullPath, string pURL, string pHash, Action<string, STATUS> pCallback, bool pOverWrite) {
            status = STATUS.NO_ERROR;
            state = STATE.TO_CHECK_ON_BACKGROUND;
            path = pPath;
            fullPath = pFullPath;
            url = pURL;
            hash = pHash;
            callback = pCallback;
            overwrite = pOverWrite;
        }

        public void AddCallback(Action<string, STATUS> pCallback) {
            callback += pCallback;
        }

        public void AddCount() {
            loadCount++;
        }

        /// <summary>
        /// Only the last outstanding caller really cancels. For example, two Download calls and one
        /// Cancel leave loadCount at 1, and the request keeps running.
        /// </summary>
        public void Cancel() {
            loadCount--;
            if (loadCount == 0) {
                canceled = true;
                status = STATUS.CANCELED;
                state = STATE.CANCELED;
                if (www != null) {
                    www.Dispose();
                    www = null;
                }
            }
        }
    }

    public class DownloadArgument {
        public string path;
        public string url;
        public string hash;
        public DownloadArgument(string p, string u, string h) {
            path = p;
            url = u;
            hash = h;
        }
    }

    /// <summary>
    /// Number of worker threads, and the highest value mConcurrentLimit can take.
    /// </summary>
    private const int CONCURRENTS = 4;

    /// <summary>
    /// Set on quit so SharedInstance does not create a new GameObject during shutdown.
    /// </summary>
    private static bool sIsShuttingDown;

    private static ArchiveDownloader sArchiveDownloader;

    private object mRequestLock;
    private Thread[] mThreads;
    private Dictionary<string, Request> mRequestQueue;
    private float mProgress;
    /// <summary>
    /// Caps both the number of WWW downloads Update runs at once and which workers take work (only
    /// ids below it).
    /// </summary>
    private int mConcurrentLimit = CONCURRENTS;

    private ArchiveDownloader() {
        mRequestLock = new object();
        mRequestQueue = new Dictionary<string, Request>();
    }

    /// <summary>
    /// Writes the whole buffer from the start of the stream, then truncates any longer old content.
    /// For example, 60 bytes over a 100-byte file gives length 60. Returns the byte count, or -1 on
    /// IOException.
    /// </summary>
    static private long WriteFromBytesToFile(FileStream pDestinationFileStream, byte[] pSourceBuffer) {
        long n;
        try {
            n = pSourceBuffer.Length;
            long m = pDestinationFileStream.Length;
            pDestinationFileStream.Seek(0, SeekOrigin.Begin);

            if (n < 0) {
                return n;
            }

            pDestinationFileStream.Write(pSourceBuffer, 0, (int) n);
            if (m > n) {
                pDestinationFileStream.SetLength(n);
            }
        } catch (IOException) {
            return -1;
        }
        return n;
    }

    /// <summary>
    /// Creates the directory when it is missing and passes it to NativeMisc.AddSkipBackupAttribute.
    /// Returns the bytes written, or -1 on any exception; the stream is always closed.
    /// </summary>
    static private int _ArchiveDownloader_Write(string path, byte[] data, int dataLen) {
        int writeLen = 0;

        var directPath = Path.GetDirectoryName(path);
        if (!Directory.Exists(directPath)) {
            Directory.CreateDirectory(directPath);
            NativeMisc.AddSkipBackupAttribute(directPath);
        }

        FileStream filestream = null;

        try {
            filestream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
            writeLen = (int)WriteFromBytesToFile(filestream, data);
        } catch (Exception) {
            writeLen = -1;
        } finally {
            if (filestream != null) {
                filestream.Close();
            }
        }

        return writeLen;
    }

    /// <summary>
    /// Returns null when the directory is missing or reading fails, so Check treats both as a hash
    /// mismatch.
    /// </summary>
    static private string _ArchiveDownloader_ReadString(string path) {
        string content = null;

        var directPath = Path.GetDirectoryName(path);
        if (!Directory.Exists(directPath)) {
            return null;
        }

        try {
            using (var sr = new StreamReader(path, Encoding.ASCII)) {
                content = sr.ReadToEnd();
            }
        } catch (Exception) {
            return null;
        }

        return content;
    }

    /// <summary>
    /// The first call creates a GameObject carrying this component and keeps it across scene loads
    /// with DontDestroyOnLoad. After quit has begun it creates nothing, and returns null if no
    /// instance exists.
    /// </summary>
    public static ArchiveDownloader SharedInstance() {
        if (sArchiveDownloader == null && !sIsShuttingDown) {
            var gameObject = new GameObject("ArchiveDownloader");
            sArchiveDownloader = gameObject.AddComponent<ArchiveDownloader>();
            DontDestroyOnLoad(gameObject);
        }
        return sArchiveDownloader;
    }

    void OnApplicationQuit() {
        sIsShuttingDown = true;
    }

    void Awake() {
        mThreads = new Thread[CONCURRENTS];
        for (int i = 0; i < CONCURRENTS; ++i) {
            // Copied to a local so each lambda captures its own index, not the loop variable.
            int id = i;
            mThreads[i] = new Thread(_ => ThreadLoop(id));
            mThreads[i].Start();
        }
    }

    void OnDestroy() {
        for (int i = 0; i < CONCURRENTS; ++i) {
            mThreads[i].Abort();
        }
    }

    /// <summary>
    /// Main-thread step, run entirely under mRequestLock. The first pass polls running downloads:
    /// an error leads to DONE with ERROR_NETWORK, a finished download hands its bytes to the
    /// workers, and the rest are counted as active. The second pass sums progress, starts queued
    /// downloads while active downloads are below the limit, and collects finished requests.
    /// </summary>
    void Update() {
        int loads = 0;

        lock (mRequestLock) {
            foreach (var item in mRequestQueue) {
                var r = item.Value;
                if (r.state == STATE.DOWNLOADING_ON_MAINTHREAD) {
                    if (r.www.error != null) {
                        r.status = STATUS.ERROR_NETWORK;
                        r.error = r.www.error;
                        r.www.Dispose();
                        r.www = null;
                        r.state = STATE.DONE;
                    } else if (r.www.isDone) {
                        r.bytes = r.www.bytes;
                        r.www.Dispose();
                        r.www = null;
                        r.state = STATE.TO_WRITE_ON_BACKGROUND;
                        // Wakes the workers waiting in ThreadLoop so one of them takes the
                        // TO_WRITE request.
                        Monitor.PulseAll(mRequestLock);
                    } else {
                        ++loads;
                    }
                }
            }

            List<string> keys = null;
            // Each request adds 0 to 1: downloading counts as 95% of WWW progress, the write stage
            // counts 0.95, and DONE or CANCELED count 1. Example: one request at 50% (0.475) plus
            // one DONE (1) gives 1.475 / 2 = 0.7375.
            float p = 0f;
            foreach (var item in mRequestQueue) {
                var r = item.Value;
                switch (r.state) {
                case STATE.DOWNLOADING_ON_MAINTHREAD:
                    if (r.www != null) {
                        p += r.www.progress * 0.95f;
                    }
                    break;
                case STATE.WRITING_ON_BACKGROUND:
                case STATE.TO_WRITE_ON_BACKGROUND:
                    p += 0.95f;
                    break;
                case STATE.DONE:
                case STATE.CANCELED:
                    p += 1;
                    break;
                }
                // loads includes downloads started earlier in this loop, so no more than
                // mConcurrentLimit run at once.
                if (loads < mConcurrentLimit && r.state == STATE.TO_DOWNLOAD_ON_MAINTHREAD) {
                    r.state = STATE.DOWNLOADING_ON_MAINTHREAD;
                    ++loads;
                    r.www = new WWW(r.url);
                    r.www.threadPriority = UnityEngine.ThreadPriority.Low;
                }
                if (r.state == STATE.CANCELED || r.state == STATE.DONE) {
                    if (keys == null) {
                        keys = new List<string>();
                    }
                    keys.Add(item.Key);
                }
            }

            if (mRequestQueue.Count > 0) {
                // With an empty queue, mProgress keeps its last value.
                mProgress = p / mRequestQueue.Count;
            }

            if (keys != null) {
                // Requests are removed before any callback runs, so a callback can call Download
                // for the same path and get a new request. Callbacks run while the lock is held;
                // C# locks are reentrant on the same thread.
                var done = new List<Request>();
                foreach (var key in keys) {
                    done.Add(mRequestQueue[key]);
                    mRequestQueue.Remove(key);
                }
                foreach (var d in done) {
                    if (d.callback != null) {
                        d.callback(d.path, d.status);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaves status NO_ERROR only when the file exists, is non-empty, overwrite is false and the
    /// ".meta" text equals r.hash. Anything else sets ERROR_FILE, which ThreadLoop turns into a
    /// download when a url is given.
    /// </summary>
    private void Check(Request r) {
        var info = new FileInfo(r.fullPath);
        if (!info.Exists || info.Length == 0 || r.overwrite) {
            r.status = STATUS.ERROR_FILE;
        } else {
            var metadata = r.fullPath + ".meta";
            var hash = _ArchiveDownloader_ReadString(metadata);
            if (hash == null || hash != r.hash) {
                r.status = STATUS.ERROR_FILE;
            }
        }
    }

    /// <summary>
    /// Each worker sleeps in Monitor.Wait, which releases the lock, until Download or Update
    /// pulses. It claims a request by changing its state under the lock, so no two workers take the
    /// same one, and then does the file work outside the lock. Workers whose id is not below
    /// mConcurrentLimit never take work.
    /// </summary>
    private void ThreadLoop(int id) {
        for (;;) {
            Request request = null;

            lock (mRequestLock) {
                for (;;) {
                    if (id < mConcurrentLimit) {
                        foreach (var item in mRequestQueue) {
                            var r = item.Value;
                            if (r.state == STATE.TO_CHECK_ON_BACKGROUND) {
                                r.state = STATE.CHECKING_ON_BACKGROUND;
                                request = r;
                                break;
                            } else if (r.state == STATE.TO_WRITE_ON_BACKGROUND) {
                                r.state = STATE.WRITING_ON_BACKGROUND;
                                request = r;
                                break;
                            }
                        }
                        if (request != null) {
                            break;
                        }
                    }
                    Monitor.Wait(mRequestLock);
                }
            }

            if (request.state == STATE.CHECKING_ON_BACKGROUND) {
                Check(request);
                lock (mRequestLock) {
                    // A request without a url (from Check(string,...)) always ends DONE, and its
                    // status reports whether the file was valid.
                    if (request.url == null || request.status == STATUS.NO_ERROR) {
                        request.state = STATE.DONE;
                    } else {
                        request.state = STATE.TO_DOWNLOAD_ON_MAINTHREAD;
                    }
                }
            }

            if (request.state == STATE.WRITING_ON_BACKGROUND) {
                // Writes the file then writes its hash. The hash file
                // marks existance of the asset bundle.

                int n;
                var metadata = request.fullPath + ".meta";
                // The one-byte placeholder replaces any old hash first. If writing the archive
                // fails or stops partway, the ".meta" no longer matches and a later Check reports
                // ERROR_FILE.
                var content = new byte[] { 0 };
                n = _ArchiveDownloader_Write(metadata, content, 1);
                if (n < 0) {
                    request.status = STATUS.ERROR_FILE;
                } else {
                    n = _ArchiveDownloader_Write(request.fullPath, request.bytes, request.bytes.Length);
                    if (n < 0) {
                        request.status = STATUS.ERROR_FILE;
                    } else {
                        if (request.hash != null) {
                            var bytes = Encoding.ASCII.GetBytes(request.hash);
                            n = _ArchiveDownloader_Write(metadata, bytes, bytes.Length);
                            if (n < 0) {
                                request.status = STATUS.ERROR_FILE;
                            } else {
                                request.status = STATUS.NO_ERROR;
                            }
                        } else {
                            request.status = STATUS.NO_ERROR;
                        }
                    }
                }
                lock (mRequestLock) {
                    request.state = STATE.DONE;
                }
            }
        }
    }

    /// <summary>
    /// Values above CONCURRENTS are capped; for example, 10 becomes 4. With 2, only workers 0 and 1
    /// take work and at most two downloads run at once.
    /// </summary>
    public void LimitConcurrentConnections(int n) {
        mConcurrentLimit = (n > CONCURRENTS) ? CONCURRENTS : n;
    }

    /// <summary>
    /// Runs only the file check: with no url, the request ends DONE and the callback's status tells
    /// whether the file is valid.
    /// </summary>
    public void Check(string pPath, string pHash, Action<string, STATUS> pCallback) {
        Download(pPath, null, pHash, pCallback);
    }

    /// <summary>
    /// A second call for a queued path only adds its callback and count; its url, hash and
    /// overwrite are ignored. A new request gets the loader's full path with ".arc" appended if
    /// missing.
    /// </summary>
    public void Download(string pPath, string pURL, string pHash, Action<string, STATUS> pCallback, bool overwrite = false) {
        lock (mRequestLock) {
            Request r;
            if (mRequestQueue.TryGetValue(pPath, out r)) {
                r.AddCallback(pCallback);
                r.AddCount();
            } else {
                var fullPath = ArchiveLoader.SharedInstance().GetFullPath(pPath);
                if (!fullPath.EndsWith(".arc")) {
                    fullPath += ".arc";
                }

                r = new Request(pPath, fullPath, pURL, pHash, pCallback, overwrite);
                mRequestQueue[pPath] = r;

                // Restarts progress when a new request arrives after a batch had fully finished.
                if (mProgress == 1f) {
                    mProgress = 0f;
                }
            }
            Monitor.PulseAll(mRequestLock);
        }
    }

    /// <summary>
    /// All downloads share one counter. status ends as the last non-NO_ERROR result. With 3 args,
    /// callbackPerFile gets (1,3) and (2,3), then pCallback runs once; an empty list calls neither.
    /// A repeated path adds z to the same request twice, so the count still reaches pArgs.Count.
    /// </summary>
    public void Downloads(List<DownloadArgument> pArgs, Action<STATUS> pCallback, Action<int, int> callbackPerFile) {
        var status = STATUS.NO_ERROR;
        var n = 0;

        Action<string, ArchiveDownloader.STATUS> z = (p, s) => {
            if (s != STATUS.NO_ERROR) {
                status = s;
            }
            if (++n == pArgs.Count) {
                if (pCallback != null) {
                    pCallback(status);
                }
            } else if (callbackPerFile != null) {
                callbackPerFile(n, pArgs.Count);
            }
        };

        foreach (var pArg in pArgs) {
            this.Download(pArg.path, pArg.url, pArg.hash, z);
        }
    }

    public void Cancel(string pPath) {
        lock (mRequestLock) {
            Request r;
            if (mRequestQueue.TryGetValue(pPath, out r)) {
                r.Cancel();
            }
        }
    }

    public void Cancel() {
        lock (mRequestLock) {
            foreach (var item in mRequestQueue) {
                item.Value.Cancel();
            }
            // Cleared requests never reach Update, so their callbacks are not called.
            mRequestQueue.Clear();
        }
    }

    public bool IsIdle() {
        bool idle = true;
        lock (mRequestLock) {
            if (mRequestQueue.Count > 0) {
                idle = false;
            }
        }
        return idle;
    }

    public float Progress() {
        return mProgress;
    }
}
