//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// ソルジャーオブジェクトラッパークラスについてのファイル
//

using System.Collections.Generic;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// ソルジャーの事前確保、取得、解放するクラス
	/// </summary>
	public class SoldierPool : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Number of soldiers PoolExe creates; at 5 per frame that is 70 frames of work.
		/// </summary>
		public const int MAX = 350;
		private LinkedList<Soldier> pool = null;

		private bool isFinish = false;
		private bool isPreload = false;
		private bool isPreloadStart = false;

		private static SoldierPool instance = null;
		/// <summary>
		/// Placeholder map state passed by reference to the Standby of every preloaded soldier.
		/// </summary>
		private MapObject dummy;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SoldierPool()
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
		/// SoldierPoolのsharedインスタンスを取得します
		/// </summary>
		/// <returns>
		/// SoldierPool
		/// </returns>
		public static SoldierPool SharedInstance()
		{
			if(instance == null)
			{
				UnityEngine.GameObject gameObject = new UnityEngine.GameObject("SoldierPool");
				instance = gameObject.AddComponent<SoldierPool>();
			}
			return instance;
		}

		/// <summary>
		/// Start()メソッド
		/// </summary>
		void Start()
		{
			// Built in Start, which Unity runs before the component's first Update, so dummy is
			// set before Update can start PoolExe.
			dummy = new MapObject(0, 0, SusanooPlugin.State.Idle, 0, SusanooPlugin.Animation.Idle, 100, 100, 1u, 1, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, 1, 0, 0, 0ul, 0ul, 0ul);
		}

		/// <summary>
		/// Update()メソッド
		/// </summary>
		void Update()
		{
			if(isPreloadStart)
			{
				// PoolExe clears isPreloadStart on its first step, so it is started once per Pool
				// request.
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
				pool = new LinkedList<Soldier>();

				isPreload = true;
				isPreloadStart = true;
				isFinish = false;
			}
		}

		/// <summary>
		/// Fills pool with MAX soldiers over several frames, yielding after every 5; all of them
		/// get Standby with the same dummy state.
		/// </summary>
		public System.Collections.IEnumerator PoolExe()
		{
			isPreloadStart = false;

			int count = 0;
			for(int i=0; i<MAX; i++)
			{
				// ソルジャーオブジェクトに関しては、全てのオブジェクトで共通のメッシュを使用するため、
				// デフォルトのメッシュを参照させる処理を行う
				Soldier obj = new Soldier();
				obj.Standby(ref dummy);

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
		/// True before any Pool call; after PoolExe has ended, true only when every pooled soldier
		/// reports StandbyOK.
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

			foreach(Soldier s in pool)
			{
				if(!s.StandbyOK())
				{
					return false;
				}
			}

			isPreload = false;
			return true;
		}

		/// <summary>
		/// ソルジャーオブジェクトをプールします
		/// </summary>
		/// <param name="obj"></param>
		public void Retain(Soldier obj)
		{
			// Returned soldiers go to the back, so Release hands out the oldest one first.
			pool.AddLast(obj);
		}

		/// <summary>
		/// ソルジャーオブジェクトを取得します
		/// </summary>
		/// <returns></returns>
		public Soldier Release(ref MapObject mObj)
		{
			Soldier obj;

			// An empty pool logs a warning and builds a soldier scrambled with mObj; a pooled
			// soldier is returned without mObj applied.
			if(pool.Count <= 0)
			{
				ErrorEngine.LogWarning("overflow !! soldier pool");

				// 動的に生成する
				obj = new Soldier();
				obj.Scramble(ref mObj);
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
		/// Applies Refresh only to soldiers still in the pool; ones already handed out are not
		/// touched.
		/// </summary>
		public void Refresh()
		{
			if(pool != null)
			{
				foreach(Soldier s in pool)
				{
					s.Refresh();
				}
			}
		}

		/// <summary>
		/// Stops preloading, destroys the pooled soldiers and the GameObject, and clears instance
		/// so SharedInstance creates a new pool.
		/// </summary>
		public void Destory()
		{
			StopCoroutine("PoolExe");

			if(pool != null)
			{
				foreach(Soldier s in pool)
				{
					s.Destroy();
				}
				pool.Clear();
				pool = null;
			}

			instance = null;
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}
}
