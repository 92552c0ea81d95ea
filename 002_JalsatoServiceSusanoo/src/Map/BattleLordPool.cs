//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// バトルロードオブジェクトラッパークラスについてのファイル
//

using System;
using System.Collections.Generic;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// バトルロードオブジェクトの事前確保、取得、解放するクラス
	/// </summary>
	public class BattleLordPool : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Single shared component, created lazily by SharedInstance and set back to null by
		/// Destroy, so the next SharedInstance call builds a new GameObject.
		/// </summary>
		private static BattleLordPool instance = null;

		/// <summary>
		/// 確保するオブジェクトが記述されたJSON(field_object)
		/// </summary>
		private string json = null;

		/// <summary>
		/// True when no preload is pending or PoolExe has walked through the whole JSON; Pool sets
		/// it false, and ObjectPoolStandbyOK reports nothing ready while it is false.
		/// </summary>
		private bool isFinish = false;
		/// <summary>
		/// Raised by Pool and lowered when ObjectPoolStandbyOK finds every pooled object ready.
		/// </summary>
		private bool isPreload = false;
		/// <summary>
		/// One-shot request flag: Update starts PoolExe while it is true, and PoolExe clears it on
		/// its first step, so one Pool call starts the coroutine once.
		/// </summary>
		private bool isPreloadStart = false;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: カイザー
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordKyzer>> battleLordKyzerPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: ライザック
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordRyzac>> battleLordRyzacPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: フォード
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordFord>> battleLordFordPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: フラガ
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordFraga>> battleLordFragaPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: ネルフィ
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordNelfy>> battleLordNelfyPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: ルコー
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordLuko>> battleLordLukoPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: ダビン
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordDavin>> battleLordDavinPool = null;

		/// <summary>
		/// バトルロードオブジェクトの事前確保用コンテナ: ツバキ
		/// </summary>
		private Dictionary<Tuple<uint, int>, LinkedList<BattleLordTsubaki>> battleLordTsubakiPool = null;

		/// <summary>
		/// Pool()で確保した各オブジェクトのStandByが終了したかどうかを調べるためのコンテナ
		/// </summary>
		private List<Character> standbyCheckPool = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BattleLordPool()
		{
		}

		/// <summary>
		/// Awake()メソッド
		/// 初期化
		/// </summary>
		void Awake()
		{
			// Puts the pool in the idle, finished state, so IsFinishPreloadBattleLord returns true
			// before any Pool call.
			Init();
		}

		/// <summary>
		/// Idle-state flags shared by Awake and Clear; the pool dictionaries are not touched here.
		/// </summary>
		private void Init()
		{
			isFinish = true;
			isPreload = false;
			isPreloadStart = false;
		}

		/// <summary>
		/// BattleLordPoolのsharedインスタンスを取得します
		/// </summary>
		/// <returns>
		/// BattleLordPool
		/// </returns>
		public static BattleLordPool SharedInstance()
		{
			// On the first call this makes a dedicated GameObject named BattleLordPool and
			// attaches this component, whose Awake then runs Init.
			if(instance == null)
			{
				UnityEngine.GameObject gameObject = new UnityEngine.GameObject("BattleLordPool");
				instance = gameObject.AddComponent<BattleLordPool>();
			}
			return instance;
		}

		/// <summary>
		/// Pooled objects are destroyed through Clear, and the static reference is dropped before
		/// the GameObject goes, so a later SharedInstance call creates a fresh pool instead of
		/// returning the destroyed component.
		/// </summary>
		public void Destroy()
		{
			Clear();
			instance = null;
			UnityEngine.Object.Destroy(this.gameObject);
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
			// Checked every frame; PoolExe resets isPreloadStart as soon as it starts, so the
			// coroutine is launched on the first frame after Pool and not again.
			if(isPreloadStart)
			{
				StartCoroutine("PoolExe");
			}
		}

		/// <summary>
		/// Only records the request; the allocation itself runs later as the PoolExe coroutine
		/// started from Update. A null json is ignored and leaves every flag as it was.
		/// </summary>
		public void Pool(string json)
		{
			if(json == null)
			{
				return;
			}

			this.json = json;
			isPreload = true;
			isPreloadStart = true;
			isFinish = false;
		}

		/// <summary>
		/// Parses the stored JSON, builds empty pool dictionaries, then fills them through Retain,
		/// defense units first and then each offense player's units. Each Retain is awaited, so
		/// objects are created in JSON order across several frames.
		/// </summary>
		public System.Collections.IEnumerator PoolExe()
		{
			// Cleared first so that Update does not start a second PoolExe on the next frame.
			isPreloadStart = false;

			bool isUseDarkLoad = false;

			JsonData data = JsonMapper.ToObject(this.json);

			// Must come before the Retain calls, which index into these dictionaries and the
			// standby list without null checks.
			InitBattleLordPool();

			// 防衛側
			JsonData defenseObjects = data["map"]["static_field_object"];
			// Each static field object entry may carry a unit array; entries whose unit is null
			// are skipped. Defense units go to Retain with isOffense false, which gives them team
			// 2 there.
			for(int i=0; i<defenseObjects.Count; i++)
			{
				JsonData defenseUnit = defenseObjects[i]["unit"];
				if(defenseUnit == null)
				{
					continue;
				}

				yield return StartCoroutine(Retain(defenseUnit, false));
			}

			// 攻撃側
			JsonData offensePlayers = data["players"]["offense"];
			for(int i=0; i<offensePlayers.Count; i++)
			{
				// 攻撃部隊
				JsonData offenseUnit = offensePlayers[i]["unit"];
				if(offenseUnit != null)
				{
					yield return StartCoroutine(Retain(offenseUnit, true));
				}

				// ユニオン攻撃部隊
				uint offenseUnionFlag = (uint)offensePlayers[i]["union_master_field_object_id"];
				if(offenseUnionFlag != 0)
				{
					JsonData offenseUnionUnit = offensePlayers[i]["union_unit"];
					if(offenseUnionUnit != null)
					{
						yield return StartCoroutine(Retain(offenseUnionUnit, true));
					}
				}
			}

			// Set only after every Retain has finished; the created objects may still be loading,
			// and ObjectPoolStandbyOK checks that separately.
			isFinish = true;

			yield return 0;
		}

		/// <summary>
		/// Polling point for callers: true only once PoolExe has finished and every created object
		/// reports StandbyOK.
		/// </summary>
		public bool IsFinishPreloadBattleLord()
		{
			return ObjectPoolStandbyOK();
		}

		/// <summary>
		/// 各ゲームオブジェクトのメッシュ、アニメーションなど、
		/// プール済みのModelが全てスタンバイ済みであるかさせどうかを返します
		/// </summary>
		/// <returns>bool</returns>
		private bool ObjectPoolStandbyOK()
		{
			// While PoolExe is still running the answer is false, whatever is already in
			// standbyCheckPool.
			if(!isFinish)
			{
				return false;
			}

			// Never pooled, or the JSON held no lord units, so there is nothing to wait for.
			if(standbyCheckPool == null || standbyCheckPool.Count == 0)
			{
				return true;
			}

			// One object that is not ready makes the whole pool not ready; the full check is
			// repeated on every call.
			foreach(Character obj in standbyCheckPool)
			{
				if(!obj.StandbyOK())
				{
					return false;
				}
			}

			isPreload = false;
			return true;
		}

		/// <summary>
		/// Collects the LWF names of lord-type objects in json without duplicates; lords whose
		/// attribute includes DarkUnit are not added and instead set isUseDarkLoad to true.
		/// </summary>
		private void AddPreloadCutinList(JsonData json, ref List<string> cutinList, ref bool isUseDarkLoad)
		{
			for(int i=0; i<json.Count; i++)
			{
				uint objectId = (uint)json[i]["master_field_object_id"];
				if(MasterFieldObject.GetObjectTypeById(objectId) == MasterFieldObject.ObjectType.LORD)
				{
					if((MasterFieldObject.GetAttributeById(objectId) & MasterFieldObject.Attribute.DarkUnit) == 0)
					{
						string cutinName = MasterFieldObject.GetLwfNameById(objectId);
						if(!cutinList.Contains(cutinName))
						{
							cutinList.Add(cutinName);
						}
					}
					else
					{
						isUseDarkLoad = true;
					}
				}
			}
		}

		/// <summary>
		/// Builds one mesh-source entry per unit, keyed by the arc key name made from the master id
		/// and level.
		/// </summary>
		private void AddedPreloadMeshTable(JsonData json, ref Dictionary<string, List<MeshSource>> meshTables)
		{
			for(int i=0; i<json.Count; i++)
			{
				string key = MeshCharacter.GetUnitArcKeyName((uint)json[i]["master_field_object_id"], (ushort)json[i]["field_object_level"]);
				AddedPreloadMeshTable(key, ref meshTables);
			}
		}

		private void AddedPreloadMeshTable(string key, ref Dictionary<string, List<MeshSource>> meshTables)
		{
			// A key already present is left as it is, so units that share a key produce a single
			// MeshSource list.
			if(!meshTables.ContainsKey(key))
			{
				string MeshName, LwfPath, AnimationName;
				MeshFieldObject.GetMeshSourcesNecessaryInfo(key, out MeshName, out LwfPath, out AnimationName);
				meshTables.Add(key, new List<MeshSource>() { new MeshSource(MeshName, LwfPath, AnimationName) } );
			}
		}

		/// <summary>
		/// Stops any running PoolExe, destroys every object still held in the dictionaries and
		/// returns the flags to idle; the dictionaries stay allocated but empty.
		/// </summary>
		public void Clear()
		{
			StopCoroutine("PoolExe");
			StopAllCoroutines();

			ClearBattleLordPool();

			// After this isFinish is true and standbyCheckPool is empty, so
			// IsFinishPreloadBattleLord returns true.
			Init();
		}

		/// <summary>
		/// Gives all eight lord kinds and the standby list new, empty containers for this PoolExe
		/// run.
		/// </summary>
		private void InitBattleLordPool()
		{
			// バトルロードオブジェクトの全種類分の確保領域を作る
			// key: (MasterFieldObject ID, レベル) Value: LinkedList
			battleLordKyzerPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordKyzer>>();
			battleLordRyzacPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordRyzac>>();
			battleLordFordPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordFord>>();
			battleLordFragaPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordFraga>>();
			battleLordNelfyPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordNelfy>>();
			battleLordLukoPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordLuko>>();
			battleLordDavinPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordDavin>>();
			battleLordTsubakiPool = new Dictionary<Tuple<uint, int>, LinkedList<BattleLordTsubaki>>();

			standbyCheckPool = new List<Character>();
		}

		private void ClearBattleLordPool()
		{
			// standbyCheckPool is null only before InitBattleLordPool has run, when the
			// dictionaries are null as well and there is nothing to destroy.
			if(standbyCheckPool == null)
			{
				return;
			}

			// Only drops references; destruction happens below through the dictionaries, so
			// objects already handed out by Release are not destroyed here.
			standbyCheckPool.Clear();

			// The same pattern repeats for each of the eight kinds: every object still in a list
			// is destroyed and removed front to back, then the dictionary is emptied. Iterating
			// Keys is allowed because only the list contents change inside the loop.
			foreach(var key in battleLordKyzerPool.Keys)
			{
				// キー単位
				if(battleLordKyzerPool[key] != null)
				{
					while(battleLordKyzerPool[key].Count > 0)
					{
						battleLordKyzerPool[key].First.Value.Destroy();
						battleLordKyzerPool[key].RemoveFirst();
					}
					battleLordKyzerPool[key].Clear();
				}
			}
			// Emptied only after the loop, because clearing a dictionary while enumerating its
			// Keys throws.
			battleLordKyzerPool.Clear();

			foreach(var key in battleLordRyzacPool.Keys)
			{
				// キー単位
				if(battleLordRyzacPool[key] != null)
				{
					while(battleLordRyzacPool[key].Count > 0)
					{
						battleLordRyzacPool[key].First.Value.Destroy();
						battleLordRyzacPool[key].RemoveFirst();
					}
					battleLordRyzacPool[key].Clear();
				}
			}
			battleLordRyzacPool.Clear();

			foreach(var key in battleLordFordPool.Keys)
			{
				// キー単位
				if(battleLordFordPool[key] != null)
				{
					while(battleLordFordPool[key].Count > 0)
					{
						battleLordFordPool[key].First.Value.Destroy();
						battleLordFordPool[key].RemoveFirst();
					}
					battleLordFordPool[key].Clear();
				}
			}
			battleLordFordPool.Clear();

			foreach(var key in battleLordFragaPool.Keys)
			{
				// キー単位
				if(battleLordFragaPool[key] != null)
				{
					while(battleLordFragaPool[key].Count > 0)
					{
						battleLordFragaPool[key].First.Value.Destroy();
						battleLordFragaPool[key].RemoveFirst();
					}
					battleLordFragaPool[key].Clear();
				}
			}
			battleLordFragaPool.Clear();

			foreach(var key in battleLordNelfyPool.Keys)
			{
				// キー単位
				if(battleLordNelfyPool[key] != null)
				{
					while(battleLordNelfyPool[key].Count > 0)
					{
						battleLordNelfyPool[key].First.Value.Destroy();
						battleLordNelfyPool[key].RemoveFirst();
					}
					battleLordNelfyPool[key].Clear();
				}
			}
			battleLordNelfyPool.Clear();

			foreach(var key in battleLordLukoPool.Keys)
			{
				// キー単位
				if(battleLordLukoPool[key] != null)
				{
					while(battleLordLukoPool[key].Count > 0)
					{
						battleLordLukoPool[key].First.Value.Destroy();
						battleLordLukoPool[key].RemoveFirst();
					}
					battleLordLukoPool[key].Clear();
				}
			}
			battleLordLukoPool.Clear();

			foreach(var key in battleLordDavinPool.Keys)
			{
				// キー単位
				if(battleLordDavinPool[key] != null)
				{
					while(battleLordDavinPool[key].Count > 0)
					{
						battleLordDavinPool[key].First.Value.Destroy();
						battleLordDavinPool[key].RemoveFirst();
					}
					battleLordDavinPool[key].Clear();
				}
			}
			battleLordDavinPool.Clear();

			foreach(var key in battleLordTsubakiPool.Keys)
			{
				// キー単位
				if(battleLordTsubakiPool[key] != null)
				{
					while(battleLordTsubakiPool[key].Count > 0)
					{
						battleLordTsubakiPool[key].First.Value.Destroy();
						battleLordTsubakiPool[key].RemoveFirst();
					}
					battleLordTsubakiPool[key].Clear();
				}
			}
			battleLordTsubakiPool.Clear();
		}

		/// <summary>
		/// Creates the lord objects listed in one unit array and files each under its kind's
		/// dictionary, keyed by (master id, level), also adding it to standbyCheckPool. Entries
		/// whose master object type is not LORD are skipped.
		/// </summary>
		private System.Collections.IEnumerator Retain(JsonData json, bool isOffense)
		{
			// Counts objects made since the last yield; the coroutine pauses a frame after every
			// 5.
			int count = 0;
			for(int i=0; i<json.Count; i++)
			{
				// JSONに記述された数量分のオブジェクトを格納する
				// 必要な分だけGameObjectを作り、IDとレベルに応じた場所に入れる
				uint fieldObjectId = (uint)json[i]["master_field_object_id"];
				int fieldObjectLevel = (int)json[i]["field_object_level"];

				MasterFieldObject.ObjectType fieldObjectType = MasterFieldObject.GetObjectTypeById(fieldObjectId);
				if(fieldObjectType != MasterFieldObject.ObjectType.LORD)
				{
					continue;
				}

				// A quantity of 0 still produces one object; a negative quantity produces none
				// because the while loop is never entered.
				int quantity = (int)json[i]["quantity"];
				if(quantity == 0)
				{
					quantity = 1;
				}

				while(quantity > 0)
				{
					Character obj;

					// The master id picks the object class and its dictionary; pairs of ids share
					// a class, and any id not listed falls to the Kyzer class in the last branch.
					// Release uses the same id mapping, so the two must be changed together.
					if(fieldObjectId == 605000)
					{
						obj = new BattleLordKyzer();

						// Tuple equality compares both items, so the (id, level) key that Release
						// builds finds this same list.
						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordKyzer> pool;
						if(battleLordKyzerPool.ContainsKey(key))
						{
							pool = battleLordKyzerPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordKyzer>();
						}
						pool.AddLast(obj as BattleLordKyzer);
						// The write-back is needed when the list was just created; for an existing
						// list it stores the same reference again.
						battleLordKyzerPool[key] = pool;
						// Every created object stays tracked here until Clear, so
						// ObjectPoolStandbyOK can wait for it.
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 610000 ||
					        fieldObjectId == 660000)
					{
						obj = new BattleLordRyzac();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordRyzac> pool;
						if(battleLordRyzacPool.ContainsKey(key))
						{
							pool = battleLordRyzacPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordRyzac>();
						}
						pool.AddLast(obj as BattleLordRyzac);
						battleLordRyzacPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 609000 ||
					        fieldObjectId == 659000)
					{
						obj = new BattleLordFord();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordFord> pool;
						if(battleLordFordPool.ContainsKey(key))
						{
							pool = battleLordFordPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordFord>();
						}
						pool.AddLast(obj as BattleLordFord);
						battleLordFordPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 602000 ||
					        fieldObjectId == 652000)
					{
						obj = new BattleLordFraga();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordFraga> pool;
						if(battleLordFragaPool.ContainsKey(key))
						{
							pool = battleLordFragaPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordFraga>();
						}
						pool.AddLast(obj as BattleLordFraga);
						battleLordFragaPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 603000 ||
					        fieldObjectId == 653000)
					{
						obj = new BattleLordNelfy();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordNelfy> pool;
						if(battleLordNelfyPool.ContainsKey(key))
						{
							pool = battleLordNelfyPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordNelfy>();
						}
						pool.AddLast(obj as BattleLordNelfy);
						battleLordNelfyPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 604000 ||
					        fieldObjectId == 654000)
					{
						obj = new BattleLordLuko();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordLuko> pool;
						if(battleLordLukoPool.ContainsKey(key))
						{
							pool = battleLordLukoPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordLuko>();
						}
						pool.AddLast(obj as BattleLordLuko);
						battleLordLukoPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 607000 ||
					        fieldObjectId == 657000)
					{
						obj = new BattleLordDavin();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordDavin> pool;
						if(battleLordDavinPool.ContainsKey(key))
						{
							pool = battleLordDavinPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordDavin>();
						}
						pool.AddLast(obj as BattleLordDavin);
						battleLordDavinPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else if(fieldObjectId == 614000 ||
					        fieldObjectId == 664000)
					{
						obj = new BattleLordTsubaki();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordTsubaki> pool;
						if(battleLordTsubakiPool.ContainsKey(key))
						{
							pool = battleLordTsubakiPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordTsubaki>();
						}
						pool.AddLast(obj as BattleLordTsubaki);
						battleLordTsubakiPool[key] = pool;
						standbyCheckPool.Add(obj);
					}
					else
					{
						// Unlisted ids still go to the Kyzer dictionary, but under their own id
						// key, which the last branch of Release looks up.
						obj = new BattleLordKyzer();

						Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, fieldObjectLevel);

						LinkedList<BattleLordKyzer> pool;
						if(battleLordKyzerPool.ContainsKey(key))
						{
							pool = battleLordKyzerPool[key];
						}
						else
						{
							pool = new LinkedList<BattleLordKyzer>();
						}
						pool.AddLast(obj as BattleLordKyzer);
						battleLordKyzerPool[key] = pool;
						standbyCheckPool.Add(obj);
					}

					// Offense units are prepared as team 1 and defense units as team 2.
					int team = isOffense ? 1 : 2;
					// Placeholder map state built from the team, the master id and the level; the
					// other fields are fixed values and both vectors are zero.
					MapObject dummy = new MapObject(0, team, SusanooPlugin.State.Idle, 0, SusanooPlugin.Animation.Idle, 100, 100, fieldObjectId, fieldObjectLevel, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, 1, 0, 0, 0ul, 0ul, 0ul);

					obj.Standby(ref dummy);

					count++;
					// With 12 objects the coroutine yields after the 5th and the 10th, and once
					// more at the end of the method.
					if(count >= 5)
					{
						yield return 0;
						count = 0;
					}

					quantity--;
				}
			}
			yield return 0;
		}

		/// <summary>
		/// バトルロードオブジェクトを取得します
		/// </summary>
		/// <param name="fieldObjectType"/>
		/// <param name="obj"/>
		/// <returns>
		/// Character
		/// </returns>
		public Character Release(MasterFieldObject.ObjectType fieldObjectType, ref MapObject obj)
		{
			Character unit;

			uint fieldObjectId = obj.fieldObjectId;
			int level = obj.level;

			// The key must match the (master id, level) pairs used in Retain; a level that was not
			// preloaded always misses the pool.
			Tuple<uint, int> key = new Tuple<uint, int>(fieldObjectId, level);

			if(fieldObjectId == 605000)
			{
				// The dictionaries are null until PoolExe has run, so a call before pooling falls
				// through to creating a new object.
				if(battleLordKyzerPool != null && battleLordKyzerPool.ContainsKey(key) && battleLordKyzerPool[key].Count > 0)
				{
					// Objects are taken from the front while Retain appends at the back, so the
					// oldest preloaded object is handed out first. A pooled object is returned
					// without Scramble; only newly built objects get obj applied.
					unit = battleLordKyzerPool[key].First.Value;
					battleLordKyzerPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordKyzer();
					// Fallback when the list for this key is missing or empty; obj is passed by
					// reference to Scramble.
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 610000 ||
			        fieldObjectId == 660000)
			{
				if(battleLordRyzacPool != null && battleLordRyzacPool.ContainsKey(key) && battleLordRyzacPool[key].Count > 0)
				{
					unit = battleLordRyzacPool[key].First.Value;
					battleLordRyzacPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordRyzac();
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 609000 ||
			        fieldObjectId == 659000)
			{
				if(battleLordFordPool != null && battleLordFordPool.ContainsKey(key) && battleLordFordPool[key].Count > 0)
				{
					unit = battleLordFordPool[key].First.Value;
					battleLordFordPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordFord();
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 602000 ||
			        fieldObjectId == 652000)
			{
				if(battleLordFragaPool != null && battleLordFragaPool.ContainsKey(key) && battleLordFragaPool[key].Count > 0)
				{
					unit = battleLordFragaPool[key].First.Value;
					battleLordFragaPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordFraga();
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 603000 ||
			        fieldObjectId == 653000)
			{
				if(battleLordNelfyPool != null && battleLordNelfyPool.ContainsKey(key) && battleLordNelfyPool[key].Count > 0)
				{
					unit = battleLordNelfyPool[key].First.Value;
					battleLordNelfyPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordNelfy();
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 604000 ||
			        fieldObjectId == 654000)
			{
				if(battleLordLukoPool != null && battleLordLukoPool.ContainsKey(key) && battleLordLukoPool[key].Count > 0)
				{
					unit = battleLordLukoPool[key].First.Value;
					battleLordLukoPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordLuko();
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 607000 ||
			        fieldObjectId == 657000)
			{
				if(battleLordDavinPool != null && battleLordDavinPool.ContainsKey(key) && battleLordDavinPool[key].Count > 0)
				{
					unit = battleLordDavinPool[key].First.Value;
					battleLordDavinPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordDavin();
					unit.Scramble(ref obj);
				}
			}
			else if(fieldObjectId == 614000 ||
			        fieldObjectId == 664000)
			{
				if(battleLordTsubakiPool != null && battleLordTsubakiPool.ContainsKey(key) && battleLordTsubakiPool[key].Count > 0)
				{
					unit = battleLordTsubakiPool[key].First.Value;
					battleLordTsubakiPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordTsubaki();
					unit.Scramble(ref obj);
				}
			}
			else
			{
				// Unlisted ids are served from the Kyzer dictionary, matching the last branch of
				// Retain.
				if(battleLordKyzerPool != null && battleLordKyzerPool.ContainsKey(key) && battleLordKyzerPool[key].Count > 0)
				{
					unit = battleLordKyzerPool[key].First.Value;
					battleLordKyzerPool[key].RemoveFirst();
				}
				else
				{
					// プールがなければ動的に生成する
					unit = new BattleLordKyzer();
					unit.Scramble(ref obj);
				}
			}

			// Never null: every branch either takes a pooled object or creates one.
			return unit;
		}
	}
}
