/*
 * Keeps the UI-triggered map effects, keyed by a manage ID. An effect ID is looked up in a name
 * table, and Play builds a MapGameObject, starts it and stores it under an ID the caller chooses
 * or the class issues. Stop and Release act on that ID. PlayGetResource creates resource-number
 * meshes, which are tracked in a separate list and freed only by Destroy. Destroy tears down both
 * collections.
 */
using Jalsato.Ville;
using Jalsato.Service.Eden;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	public class MapEffectForUI
	{
		/// <summary>UIエフェクトの再生モードリスト</summary>
		public enum Mode
		{
			EndDestroy = 0,			// 終了で破棄
			Loop,					// ループする
		};

		/// <summary>UIエフェクトのIDリスト</summary>
		public struct EffectID
		{
			public const int MATERIA_GET_S					= 0x0000;	// マテリア取得 S
			public const int MATERIA_GET_M					= 0x0001;	// マテリア取得 M
			public const int MATERIA_GET_L					= 0x0002;	// マテリア取得 L
			public const int ORB_GET_S						= 0x0003;	// オーブ取得 S
			public const int ORB_GET_M						= 0x0004;	// オーブ取得 M
			public const int ORB_GET_L						= 0x0005;	// オーブ取得 L
			public const int TREE_SELECT					= 0x0006;	// 木選択
			public const int BUILDING_SELECT				= 0x0007;	// 建物選択
			public const int BUILDING_MOVED					= 0x0008;	// 建物確定
			public const int BUILDING_UPGRADE_DICEDE		= 0x0009;	// 建物確定
			public const int COMPLETE						= 0x000A;	// 魔工柱，剣等完成
		};

		/// <summary>エフェクト名テーブル</summary>
		private Dictionary<int, string>					effectNameTable;
		/// <summary>可変エフェクトの情報テーブル</summary>
		private Dictionary<int, MapGameObject>			table;
		/// <summary>可変エフェクトのID管理用カウンタ</summary>
		private int										IDCounter;
		/// <summary>MeshOrnamentのDestroy対象テーブル</summary>
		private List<MeshOrnament>						destoryTable;

		/// <summary>
		/// IDCounter starts at 0 and is the next candidate for an auto-issued manage ID; it only
		/// moves upward.
		/// </summary>
		public MapEffectForUI()
		{
			this.table = new Dictionary<int, MapGameObject>();
			this.destoryTable = new List<MeshOrnament>();
			this.IDCounter = 0;

			// Only the IDs listed here can be played; Play returns false for any other effect ID.
			this.effectNameTable = new Dictionary<int, string>()
			{
				{ EffectID.MATERIA_GET_S, "EF_materiaStorage_get_00_CM" },
				{ EffectID.MATERIA_GET_M, "EF_materiaStorage_get_01_CM" },
				{ EffectID.MATERIA_GET_L, "EF_materiaStorage_get_02_CM" },
				{ EffectID.ORB_GET_S, "EF_orbStorage_get_00_CM" },
				{ EffectID.ORB_GET_M, "EF_orbStorage_get_01_CM" },
				{ EffectID.ORB_GET_L, "EF_orbStorage_get_02_CM" },
				{ EffectID.TREE_SELECT, "EF_tree_select_NB" },
				{ EffectID.BUILDING_SELECT, "EF_building_select_NB" },
				{ EffectID.BUILDING_MOVED, "EF_building_move_NB" },
				{ EffectID.BUILDING_UPGRADE_DICEDE, "EF_building_fixing_NB" },
				{ EffectID.COMPLETE, "EF_building_completion_NB" },
			};
		}

		/// <summary>終了処理.</summary>
		public void Destroy()
		{
			// Destroys every tracked effect and resource mesh and empties both collections.
			// Resource meshes go through FieldObject.GameObjectDestroy, which skips null entries.
			foreach (MapGameObject obj in this.table.Values)
			{
				obj.Destroy();
			}
			this.table.Clear();

			foreach(MeshOrnament destroyObj in this.destoryTable)
			{
				FieldObject.GameObjectDestroy(destroyObj);
			}
			this.destoryTable.Clear();
		}

		/// <summary>UIエフェクトの作成を指示する.</summary>
		/// <param name="effectID">作成したいエフェクトのID.</param>
		/// <param name="mode">エフェクト再生モード.</param>
		/// <param name="objInfo">作成したい位置を指定するMapObject.</param>
		/// <param name="manageID">UIエフェクト管理用IDを指定したい場合はここで.</param>
		/// <returns></returns>
		public bool Play(int effectID, MapEffectForUI.Mode mode, MapObject obj, int manageID = -1)
		{
			// Forwards the map object's master id and its x and y to the main overload.
			return this.Play(effectID, mode, obj.master_field_object_id, obj.x, obj.y, manageID);
		}

		/// <summary>UIエフェクトの作成を指示する.</summary>
		/// <param name="effectID">作成したいエフェクトのID.</param>
		/// <param name="mode">エフェクト再生モード.</param>
		/// <param name="fieldObjectId">作成したいエフェクトを重ねたいフィールドオブジェクトマスタID.</param>
		/// <param name="X">描画座標X.</param>
		/// <param name="X">描画座標Y.</param>
		/// <param name="manageID">UIエフェクト管理用IDを指定したい場合はここで.</param>
		/// <returns></returns>
		public bool Play(int effectID, MapEffectForUI.Mode mode, uint fieldObjectId, float x, float y, int manageID = -1)
		{
			// An unknown effect ID returns false before any manage ID is reserved.
			if (!this.effectNameTable.ContainsKey(effectID))
			{	// エフェクトIDが不正
				return false;
			}
			string effectName = this.effectNameTable[effectID];

			// 管理IDの決定
			int createID = -1;
			// A caller-chosen ID must be free. If it is already taken, Play returns false rather
			// than replacing the running effect.
			if (manageID >= 0)
			{
				if (this.table.ContainsKey(manageID))
				{	// 指定IDが登録済み
					return false;
				}
				createID = manageID;
			}
			else
			{	// 管理IDは自動で再発番
				// Scans upward from the counter for the first free key. The counter stays on the
				// issued ID, and the next call skips it once it is in the table. For example, with
				// 0 and 1 taken and the counter at 0, ID 2 is issued. Freed IDs below the counter
				// are never issued again automatically.
				while (this.IDCounter < int.MaxValue)
				{
					if (!this.table.ContainsKey(this.IDCounter))
					{	// 空いてるIDを見つけた
						createID = this.IDCounter;
						break;
					}

					this.IDCounter++;
				}
			}

			// Reached when the scan runs the counter up to int.MaxValue without finding a free
			// key.
			if (createID < 0)
			{
				return false;
			}

			mode = MapEffectForUI.Mode.EndDestroy;
			MapGameObject obj = new MapGameObject(fieldObjectId, x, y, effectName);

			obj.Init(mode, effectName);
			obj.Play();
			// From here the table owns the effect, and only Release or Destroy frees it.
			this.table.Add(createID, obj);
			return true;
		}


		/// <summary>素材の獲得を演出する（エフェクトと数字が出る）.</summary>
		/// <param name="isCrystal">素材はクリスタルか否か.</param>
		/// <param name="resourceNumber">素材の量.</param>
		/// <param name="obj">演出をしたいmapObjectのデータ.</param>
		public void PlayGetResource(bool isCrystal, uint resourceNumber, MapObject obj)
		{
			this.PlayGetResource(isCrystal, resourceNumber, obj.master_field_object_id, obj.x, obj.y);
		}

		/// <summary>素材の獲得を演出する（エフェクトと数字が出る）.</summary>
		/// <param name="isCrystal">素材はクリスタルか否か.</param>
		/// <param name="resourceNumber">素材の量.</param>
		/// <param name="fieldObjectId">演出をしたいフィールドオブジェクトマスタのID.</param>
		/// <param name="X">演出をしたいフィールドオブジェクトのX.</param>
		/// <param name="Y">演出をしたいフィールドオブジェクトのY.</param>
		public void PlayGetResource(bool isCrystal, uint resourceNumber, uint fieldObjectId, float x, float y)
		{
			// A crystal gets one number mesh. Anything else gets two meshes, MateriaHigh and
			// MateriaLow, built with the same amount and position and played together.
			if (isCrystal)
			{
				// 素材作成
				MeshGetResourceNumber mesh = this.CreateResourceObject(MeshGetResourceNumber.ResourceType.Crystal, resourceNumber, fieldObjectId, x, y);
				mesh.Play();
			}
			else
			{
				// 素材作成
				MeshGetResourceNumber meshHigh = this.CreateResourceObject(MeshGetResourceNumber.ResourceType.MateriaHigh, resourceNumber, fieldObjectId, x, y);
				MeshGetResourceNumber meshLow = this.CreateResourceObject(MeshGetResourceNumber.ResourceType.MateriaLow, resourceNumber, fieldObjectId, x, y);
				meshHigh.Play();
				meshLow.Play();
			}

		}

		/// <summary>素材を演出するオブジェクトを生成.</summary>
		/// <param name="type">生成したい素材の種類.</param>
		/// <param name="resourceNumber">素材の量.</param>
		/// <param name="fieldObjectId">演出をしたいフィールドオブジェクトマスタのID.</param>
		/// <param name="X">演出をしたいフィールドオブジェクトのX.</param>
		/// <param name="Y">演出をしたいフィールドオブジェクトのY.</param>
		/// <returns>素材を演出するオブジェクト.</returns>
		private MeshGetResourceNumber CreateResourceObject(MeshGetResourceNumber.ResourceType type, uint resourceNumber, uint fieldObjectId, float x, float y)
		{
			// Created through the factory under the name RESOURCE_NUM with the map root's
			// GameObject.
			MeshGetResourceNumber obj = Factory<MeshGetResourceNumber>.Create("RESOURCE_NUM", MapRootObject.Instance.gameObject);
			byte size = MasterFieldObject.GetSizeById(fieldObjectId);
			// A master size of 0 is treated as 1, as in FieldObject.GetCenterGridPosition.
			if(size == 0)
			{
				size = 1;
			}
			obj.Init(size, resourceNumber, type, x, y);
			// These meshes stay listed until Destroy, which is the only place they are released.
			this.destoryTable.Add(obj);		// Destory対象.

			return obj;
		}

		/// <summary>指定のUIエフェクトを停止させる.</summary>
		/// <param name="manageID">停止させたいエフェクトのID.</param>
		/// <returns></returns>
		public bool Stop(int manageID)
		{
			// Stopping keeps the entry in the table, so the ID stays taken until Release or
			// Destroy.
			if (this.table.ContainsKey(manageID))
			{
				this.table[manageID].Stop();
				return true;
			}

			return false;
		}

		/// <summary>指定のUIエフェクトを解放する.</summary>
		/// <param name="manageID">停止させたいエフェクトのID.</param>
		/// <returns></returns>
		public bool Release(int manageID)
		{
			if (this.table.ContainsKey(manageID))
			{
				// Destroys the effect and removes its entry, which frees the ID for an explicit
				// manageID in a later Play call.
				this.table[manageID].Destroy();
				this.table.Remove(manageID);
				return true;
			}

			return false;
		}
	}
}
