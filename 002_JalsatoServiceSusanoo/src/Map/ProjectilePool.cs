//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// プロジェクタイルオブジェクトラッパークラスについてのファイル
//

using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// プロジェクタイルの事前確保、取得、解放するクラス
	/// </summary>
	public class ProjectilePool : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Number of projectiles PoolExe creates; at 5 per frame that is 24 frames of work.
		/// </summary>
		public const int MAX = 120;
		private LinkedList<Projectile> pool = null;

		private bool isFinish = false;
		private bool isPreload = false;
		private bool isPreloadStart = false;

		/// <summary>
		/// Set by SharedInstance and cleared by Destory.
		/// </summary>
		private static ProjectilePool instance = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ProjectilePool()
		{
		}

		/// <summary>
		/// Awake()メソッド
		/// 初期化
		/// </summary>
		void Awake()
		{
			Init();
		}

		private void Init()
		{
			isFinish = true;
			isPreload = false;
			isPreloadStart = false;
		}

		/// <summary>
		/// ProjectilePoolのsharedインスタンスを取得します
		/// </summary>
		/// <returns>
		/// ProjectilePool
		/// </returns>
		public static ProjectilePool SharedInstance()
		{
			if(instance == null)
			{
				UnityEngine.GameObject gameObject = new UnityEngine.GameObject("ProjectilePool");
				instance = gameObject.AddComponent<ProjectilePool>();
			}
			return instance;
		}

		/// <summary>
		/// Start()メソッド
		/// </summary>
		void Start()
		{
		}

		/// <summary>
		/// Update()メソッド
		/// </summary>
		void Update()
		{
			// PoolExe clears isPreloadStart on its first step, so it is started once per Pool
			// request.
			if(isPreloadStart)
			{
				StartCoroutine("PoolExe");
			}
		}


		/// <summary>
		/// Acts only on the first call: a non-null pool means preloading was already requested, so
		/// later calls do nothing until Destory sets pool back to null.
		/// </summary>
		public void Pool()
		{
			if(pool == null)
			{
				pool = new LinkedList<Projectile>();

				isPreload = true;
				isPreloadStart = true;
				isFinish = false;
			}
		}

		/// <summary>
		/// Fills pool with MAX objects over several frames, yielding after every 5.
		/// </summary>
		public System.Collections.IEnumerator PoolExe()
		{
			isPreloadStart = false;

			int count = 0;
			for(int i=0; i<MAX; i++)
			{
				// プロジェクタイルオブジェクトに関しては、全てのオブジェクトで共通のメッシュを使用するため、
				// デフォルトのメッシュを参照させる処理を行う
				Projectile obj = new Projectile();
				obj.Standby();

				pool.AddLast(obj);

				count++;
				if(count >= 5)
				{
					yield return 0;
					count = 0;
				}
			}

			isFinish = true;

			yield return 0;
		}

		/// <summary>
		/// True before any Pool call; after PoolExe has ended, true only when every pooled
		/// projectile reports StandbyOK.
		/// </summary>
		public bool IsFinishedPool()
		{
			if(!isFinish)
			{
				return false;
			}

			if(pool == null || pool.Count == 0)
			{
				return true;
			}

			foreach(Projectile p in pool)
			{
				if(!p.StandbyOK())
				{
					return false;
				}
			}

			isPreload = false;
			return true;
		}

		/// <summary>
		/// プロジェクタイルオブジェクトをプールします
		/// </summary>
		/// <param name="obj"></param>
		public void Retain(Projectile obj)
		{
			// Returned projectiles go to the back, so Release hands out the oldest one first.
			pool.AddLast(obj);
		}

		/// <summary>
		/// プロジェクタイルオブジェクトを取得します
		/// </summary>
		/// <returns></returns>
		public Projectile Release()
		{
			Projectile obj;

			// An empty pool does not fail: a warning is logged and a new projectile is built and
			// scrambled on the spot.
			if(pool.Count <= 0)
			{
				ErrorEngine.LogWarning("overflow !! projectile pool.");

				// 動的に生成する
				obj = new Projectile();
				obj.Scramble();
			}
			else
			{
				// キューから中身を取り出す
				obj = pool.First.Value;
				pool.RemoveFirst();
			}

			return obj;
		}

		/// <summary>
		/// Applies Refresh only to projectiles still in the pool; ones already handed out are not
		/// touched.
		/// </summary>
		public void Refresh()
		{
			if(pool != null)
			{
				foreach(Projectile p in pool)
				{
					p.Refresh();
				}
			}
		}

		/// <summary>
		/// Stops preloading, destroys the pooled projectiles and the GameObject, and clears
		/// instance so SharedInstance creates a new pool.
		/// </summary>
		public void Destory()
		{
			StopCoroutine("PoolExe");

			if(pool != null)
			{
				foreach(Projectile p in pool)
				{
					p.Destroy();
				}
				pool.Clear();
				pool = null;
			}

			instance = null;
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}
}
