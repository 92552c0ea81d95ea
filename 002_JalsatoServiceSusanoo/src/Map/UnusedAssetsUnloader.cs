/*
 * Runs Resources.UnloadUnusedAssets on a shared, lazily created GameObject, with optional
 * callbacks before and after. Unload only records the callbacks and raises a start flag. The next
 * Update starts the Exe coroutine, which clears the flag, calls the pre callback, waits for the
 * unload, calls the post callback and sets IsFinish, which callers can poll.
 */
using UnityEngine;
using System.Collections;


namespace Jalsato.Service.Susanoo.Map
{
    public class UnusedAssetsUnloader : MonoBehaviour
    {
        private static UnusedAssetsUnloader instance = null;

        // コルーチンを動作を制御するフラグ
        private bool isStart = false;

        // 前後処理の委譲メソッド
        private System.Action preFunc = null;
        private System.Action postFunc = null;

        /// <summary>コンストラクタ</summary>
        public UnusedAssetsUnloader() { }

        // Use this for initialization
        void Awake()
        {
            IsFinish = false;
            isStart = false;
        }

        void Start()
        {
        }

        void Update()
        {
            // コルーチンを開始する
            if (isStart)
            {
                // Started by name so Destroy can stop it with StopCoroutine("Exe"). The coroutine
                // runs up to its first yield inside this call and clears isStart there, so it
                // starts once per Unload.
                StartCoroutine("Exe");
            }
        }

        /// <summary>インスタンスを返します</summary>
        public static UnusedAssetsUnloader SharedInstance()
        {
            if (instance == null)
            {
                GameObject gameObject = new GameObject("UnusedAssetsUnloader");
                instance = gameObject.AddComponent<UnusedAssetsUnloader>();
            }

            return instance;
        }

        /// <summary>終了フラグ</summary>
        public bool IsFinish { get; private set; }

        /// <summary>呼び出し側から呼び出すメソッド</summary>
        public void Unload(System.Action pre = null, System.Action post = null)
        {
            // 今回の処理を捕捉する
            preFunc = pre;
            // A second Unload before the coroutine starts replaces these callbacks.
            postFunc = post;

            // 終了でない
            IsFinish = false;

            // コルーチン再生開始
            isStart = true;
        }

        /// <summary>コルーチン動作処理</summary>
        public IEnumerator Exe()
        {
            // コルーチン再生終了
            isStart = false;

            // 前処理
            if (preFunc != null)
            {
                preFunc();
            }

            // 非アクティブになっている全てのアセットを解放する
            yield return Resources.UnloadUnusedAssets();

            // 後処理
            if (postFunc != null)
            {
                postFunc();
            }

            // Set after the post callback runs; the delegates are then dropped so they are not
            // called again.
            IsFinish = true;

            preFunc = null;
            postFunc = null;

            yield return 0;
        }

        /// <summary>削除</summary>
        public void Destroy()
        {
            StopCoroutine("Exe");

            // Clearing the static reference lets SharedInstance create a fresh object afterward.
            instance = null;

            Destroy(gameObject);
        }
    }
}
