/*
 * Loads archives on one background thread and hands the results back on Unity's main thread. Load
 * joins a relative path onto a base folder under persistent data and queues one Request per full
 * path. The worker waits on mRequestLock, takes the front request, runs Archive.Load unless it was
 * canceled, and puts a Result on a second queue under mResultLock. Update removes the finished
 * request from the lookup table and calls its callbacks, passing null if it was canceled. Paths in
 * the prioritized set jump to the front of the queue.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System;

/// <summary>
/// アーカイブローダー
/// </summary>
public class ArchiveLoader : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// リクエスト
    /// </summary>
    public class Request
    {
        /// <summary>
        /// パス
        /// </summary>
        public string path;

        /// <summary>
        /// コールバック
        /// </summary>
        public Action<Archive> callback;

        /// <summary>
        /// キャンセル
        /// </summary>
        public bool canceled;

        /// <summary>
        /// 読み込み数
        /// </summary>
        private int loadCount = 1;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="pPath">パス</param>
        /// <param name="pCallback">コールバック</param>
        public Request(string pPath, Action<Archive> pCallback)
        {
            // A request starts with one caller counted; each later Load of the same full path adds
            // its callback here and raises the count by one.
            path = pPath;
            callback = pCallback;
        }

        /// <summary>
        /// コールバックを加える
        /// </summary>
        /// <param name="pCallback">コールバック</param>
        public void AddCallback(Action<Archive> pCallback)
        {
            // Callbacks accumulate in one multicast delegate, so every caller that joined this
            // request receives the same result.
            callback += pCallback;
        }

        /// <summary>
        /// 読み込み数を増やす
        /// </summary>
        public void AddCount()
        {
            ++loadCount;
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        public void Cancel()
        {
            // Each Cancel removes one caller, and the request is marked canceled only at 0: two
            // Loads then one Cancel leave it live, and a second Cancel marks it.
            --loadCount;
            if(loadCount==0)
            {
                canceled = true;
            }
        }
    }

    /// <summary>
    /// Pairs a finished archive, or null, with the request it answers, for the handoff from the
    /// worker thread to Update.
    /// </summary>
    public class Result
    {
        public Archive archive;
        public Request request;

        public Result(Archive pArchive, Request pRequest)
        {
            archive = pArchive;
            request = pRequest;
        }
    }

    [DllImport("ArchiveLoader")]
    private static extern System.IntPtr _ArchiveLoader_Load(int key, string path, out int files, out System.IntPtr ptr);

    /// <summary>
    /// The single instance; sIsShuttingDown stops SharedInstance from creating a new one once
    /// OnApplicationQuit has run.
    /// </summary>
    private static ArchiveLoader sArchiveLoader;
    private static bool sIsShuttingDown;

    private string mLanguage;
    private string mDeviceType;
    /// <summary>
    /// Folder prefix that every relative path is joined to; it is rebuilt whenever language or
    /// deviceType is set.
    /// </summary>
    private string mBasePath;
    /// <summary>
    /// mRequestLock guards mRequestQueue, mRequestDict and mPrioritizedPaths and is also the
    /// monitor the worker waits on; mResultLock guards mResultQueue.
    /// </summary>
    private object mRequestLock;
    private object mResultLock;
    private Thread mThread;
    /// <summary>
    /// Pending requests in load order; index 0 is loaded next, so prioritizing means inserting at
    /// 0.
    /// </summary>
    private List<Request> mRequestQueue;
    /// <summary>
    /// Each request stays keyed by full path from its first Load until Update delivers its result,
    /// including while it is loading, so repeated Loads join it instead of loading twice.
    /// </summary>
    private Dictionary<string, Request> mRequestDict;
    private Queue<Result> mResultQueue;
    /// <summary>
    /// Holds paths in the relative form passed to Load and Prioritize, not full paths.
    /// </summary>
    private HashSet<string> mPrioritizedPaths;

    /// <summary>
    /// 初期化
    /// </summary>
    private ArchiveLoader()
    {
        // The collections are created here, so they already exist when Awake starts the worker
        // thread.
        this.mRequestLock = new object();
        this.mResultLock = new object();
        this.mRequestQueue = new List<Request>();
        this.mRequestDict = new Dictionary<string, Request>();
        this.mResultQueue = new Queue<Result>();
        this.mPrioritizedPaths = new HashSet<string>();
    }

    /// <summary>
    /// 共有インスタンス生成
    /// </summary>
    /// <returns>共有インスタンス</returns>
    public static ArchiveLoader SharedInstance()
    {
        if (ArchiveLoader.sArchiveLoader == null && !ArchiveLoader.sIsShuttingDown)
        {
            int fileCount;
            IntPtr ptrFileLens;
            IntPtr ctx = _ArchiveLoader_Load(0, string.Empty, out fileCount, out ptrFileLens);

            // The component lives on its own GameObject, kept across scene loads by
            // DontDestroyOnLoad; AddComponent runs Awake, which starts the worker.
            UnityEngine.GameObject go = new UnityEngine.GameObject("ArchiveLoader");
            ArchiveLoader.sArchiveLoader = go.AddComponent<ArchiveLoader>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        return ArchiveLoader.sArchiveLoader;
    }

    /// <summary>
    /// アプリケーション終了
    /// </summary>
    private void OnApplicationQuit()
    {
        ArchiveLoader.sIsShuttingDown = true;
    }

    /// <summary>
    /// 言語
    /// </summary>
    public string language
    {
        get
        {
            return this.mLanguage;
        }
        set
        {
            // A null deviceType is left out: language "en" gives persistentDataPath +
            // "/assets/en/", and with deviceType "hd" it gives "/assets/hd/en/".
            this.mLanguage = value;
            string deviceType;
            if (this.mDeviceType == null)
            {
                deviceType = string.Empty;
            }
            else
            {
                deviceType = this.mDeviceType + "/";
            }
            this.mBasePath = UnityEngine.Application.persistentDataPath + "/assets/" + deviceType + this.mLanguage + "/";
        }
    }

    /// <summary>
    /// デバイス種別
    /// </summary>
    public string deviceType
    {
        get
        {
            return this.mDeviceType;
        }
        set
        {
            this.mDeviceType = value;
            // Rebuilds the base with the device folder between "/assets/" and the language, e.g.
            // "hd" and "en" give "/assets/hd/en/".
            this.mBasePath = UnityEngine.Application.persistentDataPath + "/assets/" + this.mDeviceType + "/" + this.mLanguage + "/";
        }
    }

    /// <summary>
    /// 優先度の高いファイル群の設定
    /// </summary>
    public HashSet<string> prioritizedPaths
    {
        set
        {
            // The set is swapped under the request lock, the same lock that Load and Prioritize
            // hold while checking it.
            lock (this.mRequestLock)
            {
                this.mPrioritizedPaths = value;
            }
        }
    }

    /// <summary>
    /// 起動時処理
    /// </summary>
    private void Awake()
    {
        // Setting language here gives mBasePath a value before any Load builds a full path.
        this.language = "en";
        // A single worker serves all requests, so archives load one at a time in queue order.
        this.mThread = new System.Threading.Thread(this.ThreadLoop);
        this.mThread.Start();
    }

    /// <summary>
    /// 停止時処理
    /// </summary>
    private void OnDestroy()
    {
        if (this.mThread != null)
        {
            this.mThread.Abort();
        }
    }

    /// <summary>
    /// フレーム処理
    /// </summary>
    private void Update()
    {
        // Delivers at most one result per frame: the loop leaves after one callback, or at once
        // when the queue is empty.
        for (;;)
        {
            Result result = null;
            // The request lock is taken before the result lock; the worker never holds both at
            // once, so this nesting cannot deadlock against it.
            lock (this.mRequestLock)
            {
                lock (this.mResultLock)
                {
                    if (this.mResultQueue.Count > 0)
                    {
                        result = this.mResultQueue.Dequeue();
                        // Because the entry is removed together with the dequeue, a later Load of
                        // the same path starts a new request.
                        this.mRequestDict.Remove(result.request.path);
                    }
                }
            }

            if (result == null)
            {
                break;
            }

            // A request canceled by all its callers still has its callbacks called, but with null;
            // clearing the delegate afterwards drops those references.
            result.request.callback(result.request.canceled ? null : result.archive);
            result.request.callback = null;
            break;
        }
    }

    /// <summary>
    /// ループ処理
    /// </summary>
    private void ThreadLoop()
    {
        for (;;)
        {
            Request request = null;
            lock (this.mRequestLock)
            {
                // Waits, giving up the lock, until Load pulses it; the while loop rechecks the
                // queue after each wake-up.
                while (this.mRequestQueue.Count == 0)
                {
                    Monitor.Wait(this.mRequestLock);
                }

                request = this.mRequestQueue[0];
                this.mRequestQueue.RemoveAt(0);
            }

            Archive archive = null;
            // A request canceled while queued is passed on with a null archive instead of being
            // loaded; a cancel after this check does not stop the load, but Update still hands out
            // null.
            if (!request.canceled)
            {
                archive = Archive.Load(request.path);
            }

            lock (this.mResultLock)
            {
                this.mResultQueue.Enqueue(new Result(archive, request));
            }
            request = null;
            archive = null;
        }
    }

    /// <summary>
    /// パス取得
    /// </summary>
    /// <returns>パス</returns>
    /// <param name="pPath">パス</param>
    public string GetFullPath(string pPath)
    {
        // Plain concatenation onto the base, e.g. "ui.pak" with language "en" gives
        // persistentDataPath + "/assets/en/ui.pak".
        return this.mBasePath + pPath;
    }

    /// <summary>
    /// パス存在確認
    /// </summary>
    /// <returns>パスが存在する場合<c>true</c>、存在しない場合<c>false</c></returns>
    /// <param name="pPath">パス</param>
    public bool Exists(string pPath)
    {
        string path = this.GetFullPath(pPath);
        return System.IO.File.Exists(path);
    }

    /// <summary>
    /// 優先度を上げる
    /// </summary>
    /// <param name="pPath">パス</param>
    public void Prioritize(string pPath)
    {
        string path = this.GetFullPath(pPath);
        lock (this.mRequestLock)
        {
            Request request;
            // Only a request still waiting in the queue moves, and only if its path is in the
            // prioritized set; one already taken by the worker is not in the list, so Remove fails
            // and nothing is inserted.
            if (this.mRequestDict.TryGetValue(path, out request))
            {
                if (this.mPrioritizedPaths.Contains(pPath) && this.mRequestQueue.Remove(request))
                {
                    this.mRequestQueue.Insert(0, request);
                }
            }
        }
    }

    /// <summary>
    /// 読み込み
    /// </summary>
    /// <param name="pPath">パス</param>
    /// <param name="pCallback">コールバック</param>
    public void Load(string pPath, Action<Archive> pCallback)
    {
        string path = this.GetFullPath(pPath);
        lock (this.mRequestLock)
        {
            Request request;
            // A second Load of a queued or loading path joins the existing request: its callback
            // is added and the count raised, so a single Cancel from the other caller no longer
            // cancels it.
            if (this.mRequestDict.TryGetValue(path, out request))
            {
                request.AddCallback(pCallback);
                request.AddCount();
                if (this.mPrioritizedPaths.Contains(pPath) && this.mRequestQueue.Remove(request))
                {
                    this.mRequestQueue.Insert(0, request);
                }
            }
            else
            {
                request = new Request(path, pCallback);
                // New prioritized requests go to the front, so queue [a, b] plus prioritized c
                // becomes [c, a, b]; other requests go to the back.
                if (this.mPrioritizedPaths.Contains(pPath))
                {
                    this.mRequestQueue.Insert(0, request);
                }
                else
                {
                    this.mRequestQueue.Add(request);
                }

                this.mRequestDict[path] = request;
            }

            // Wakes the worker if it is waiting; the pulse is sent even when joining an existing
            // request.
            Monitor.Pulse(this.mRequestLock);
        }
    }

    /// <summary>
    /// 個別キャンセル
    /// </summary>
    /// <param name="pPath">パス</param>
    public void Cancel(string pPath)
    {
        string path = this.GetFullPath(pPath);
        lock (this.mRequestLock)
        {
            Request request;
            if (this.mRequestDict.TryGetValue(path, out request))
            {
                // Takes away only one caller's claim; the request is canceled only when none
                // remain.
                request.Cancel();
            }
        }
    }

    /// <summary>
    /// キャンセル
    /// </summary>
    public void Cancel()
    {
        lock (this.mRequestLock)
        {
            // Takes one caller off each tracked request, including ones being loaded or awaiting
            // delivery; only those left with no callers become canceled.
            foreach (KeyValuePair<string, Request> pair in this.mRequestDict)
            {
                pair.Value.Cancel();
            }
        }
    }
}
