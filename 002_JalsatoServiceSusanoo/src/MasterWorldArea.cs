using System;
namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - ワールドマップ エリアの情報
	/// </summary>
	/// <param name="id">細分されたフィールドパーツのマスタID</param>
	/// <param name="name">エリアの名称</param>
	/// <param name="master_id_world_map">マップのマスタID</param>
	/// <param name="position">マップ上でのエリアの位置</param>
	/// <param name="tier">ランク？</param>
	/// <param name="type">エリアの種別</param>
	/// <param name="multi">エリアのシングル/マルチフラグ</param>
	/// <param name="master_id_field_object_level_dark_lord_field">ダークロード出現先LvオブジェクトのマスタID</param>
	/// <param name="area_unlock_type">エリア開放時の条件の種別</param>
	/// <param name="area_unlock_required">エリア開放条件の値</param>
	public class MasterWorldArea : MasterBase<uint, MasterWorldArea, MasterWorldArea.Element> {

		/// <summary>
		/// エリアTYPE
		/// </summary>
		public enum AreaType {
			/// <summary>
			/// Normal
			/// </summary>
			Normal = 0,
			/// <summary>
			///ダークロード
			/// </summary>
			DarkLord = 1
		}

		/// <summary>
		/// エリアシングルマルチTYPE
		/// </summary>
		public enum AreaMulti {
			/// <summary>
			/// シングル
			/// </summary>
			SinglePlay = 0,
			/// <summary>
			/// マルチ
			/// </summary>
			MultiPlay  = 1,
			/// <summary>
			/// シングル/マルチ
			/// </summary>
			Both       = 2
		}

		/// <summary>
		/// エリア開放条件種別
		/// </summary>
		public enum AreaUnlockType {
			/// <summary>
			/// 城LV
			/// </summary>
			PalaceLevel = 0,
			/// <summary>
			/// レシピ
			/// </summary>
			Recipe      = 2,
			/// <summary>
			/// ロードLV
			/// </summary>
			LordLevel   = 5,
			/// <summary>
			/// オーブ
			/// </summary>
			Orb         = 10,
			/// <summary>
			/// チケット
			/// </summary>
			Ticket      = 11,
			/// <summary>
			/// 条件なし
			/// </summary>
			NoCondition = 99
		}

		/// <summary>
		/// エリア情報
		/// </summary>
		public class Element {
			/// <summary>
			/// エリアID
			/// </summary>
			public uint Id                              { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリア名ID
			/// </summary>
			public uint Name                            { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリアが属するマップID
			/// </summary>
			public uint MasterWorldMapId                { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリアの表示位置
			/// </summary>
			public int Position                         { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリアの順番(未使用)
			/// </summary>
			public int Tier                             { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリアの種別
			/// </summary>
			public AreaType Type            { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリアのシングル/マルチ
			/// </summary>
			public AreaMulti Multi          { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリアに出現するダークロードのレベルID
			/// </summary>
			public uint MasterFieldObjectLevelId        { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリア解放条件のタイプ
			/// </summary>
			public AreaUnlockType UnlockType   { 
				get; 
				protected set; 
			}
			/// <summary>
			/// エリア解放条件の値
			/// </summary>
			public uint UnlockRequired                  { 
				get; 
				protected set; 
			}
			
			/// <summary>
			/// ダークロードが存在するエリアか
			/// </summary>
			/// <returns><c>true</c>ダークロードが存在する, <c>false</c>ダークロードは存在しない.</returns>
			public bool HasDarkLord ()
			{
				// Decided by Type alone, whatever the dark lord squares of the area's fields say.
				return Type == AreaType.DarkLord;
			}
			
			/// <summary>
			/// エリアのダークロードの名前を取得
			/// </summary>
			/// <returns>ダークロードの名前</returns>
			public string GetDarkLordName ()
			{
				// Takes the name from the first field of this area, in MasterWorldField order,
				// that has a dark lord square. Returns null when no field has one. It throws if a
				// square points at a level or field object missing from its master.
				string darkLordName = null;
				foreach (MasterWorldField.Element field in MasterWorldField.GetListByMasterWorldAreaId(Id)) {
					darkLordName = field.GetDarkLordName();
					if(darkLordName != null) {
						break;
					}
				}
				return darkLordName;
			}
			
			/// <summary>
			/// True only for MultiPlay, so an area flagged Both answers false.
			/// </summary>
			public bool IsMultiPlayArea()
			{
				return Multi == AreaMulti.MultiPlay;
			}
		}

		public MasterWorldArea ()
		{
		}
		
		/// <summary>
		/// マップIDとマルチエリア取得種別からエリア一覧を取得する
		/// </summary>
		/// <returns>エリアの定義</returns>
		public static ListEx<Element> GetAreasByMapIdAndMulti(uint masterWorldMapId, AreaMulti multi)
		{
			// A request for Both returns every area of the map. A request for SinglePlay or
			// MultiPlay matches only that exact flag, so areas flagged Both are left out of
			// either.
			ListEx<Element> ret = new ListEx<Element>();
			foreach(Element element in All)
			{
				if(element.MasterWorldMapId == masterWorldMapId)
				{
					if (multi == AreaMulti.Both || element.Multi == multi)
					{
						ret.Add(element);
					}
				}
			}
			return ret;
		}
	}
}
