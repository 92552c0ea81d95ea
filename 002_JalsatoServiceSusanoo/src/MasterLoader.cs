using System;
using System.Threading;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	public class MasterLoader
	{
		/// <summary>
		/// マスタ読み込み最終ステップ
		/// </summary>
		public static int MaxLoadAllStep = 45;

		/// <summary>
		/// マスター読み込み完了ステップ(経過を調べるため)
		/// </summary>
		public static int CurrentLoadAllStep = 0;

		/// <summary>
		/// Master categories as the server numbers them.
		/// </summary>
		public static class Categories
		{
			public const int Fields = 2;
			public const int Shop = 3;
			public const int Assets = SusanooConstants.MASTER_CATEGORY_ASSET;
		}
		
		/// <summary>
		/// バックグラウンドスレッドで発生した例外.
		/// </summary>
		public static Exception ExceptionInBackGround {
			get {
				return exception;
			}
			private set {
				exception = value;
			}
		}
		
		/// <summary>
		/// マスターデータロード用スレッド.
		/// </summary>
		private static Thread thread;
		
		/// <summary>
		/// マスターデータロード用スレッドで発生した例外.
		/// </summary>
		private static volatile Exception exception;


		/// <summary>
		/// マスターデータを非同期に読み込む
		/// </summary>
		public static void MasterLoadAllAsync()
		{
			try {
				if( thread != null ) {
					thread.Abort();
				}
				ExceptionInBackGround = null;
				thread = new Thread( () => {
					try {
						LoadAll();
					} catch( ThreadAbortException ) {
					} catch( Exception e ) {
						ExceptionInBackGround = e;
					}
				} );
				thread.Start();	
			} catch( Exception e ) {
#if UNITY_EDITOR	
				UnityEngine.Debug.LogError("### MasterLoader.MasterLoadAllAsync Exception [" + e.Message + "]");
#endif
				ExceptionInBackGround = e; 	
			}
		}
		
		/// <summary>
		/// マスター読み込みスレッドを終了させる
		/// </summary>
		public static void Destroy()
		{
			if( thread != null ) {
				thread.Abort();
				thread = null;
			}
		}
		
		/// <summary>
		/// マスターデータを読み込んでいる最中かどうか
		/// </summary>
		public static bool IsLoading {
			get {
				return thread != null && thread.IsAlive;
			}
		}
		
		/// <summary>
		/// すべてのマスターデータを読み込む
		/// </summary>
		public static void LoadAll()
		{
			CurrentLoadAllStep = 0;

			// 汎用データベース
			string mydbMasterJsonString = Load(2);
			
			JsonData myDbData = JsonMapper.ToObject(mydbMasterJsonString);
			Load<MasterFieldObject>			(myDbData["master_field_object"]);
			Load<MasterFieldObjectLevel>	(myDbData["master_field_object_level"]);
			Load<MasterFieldMilitary>		(myDbData["master_field_military"]);
			Load<MasterFieldMilitaryProjectile>(myDbData["master_field_military_projectile"]);
			Load<MasterFieldMilitaryLevel>(myDbData["master_field_military_level"]);
			Load<MasterFieldMilitaryLevelBonus>(myDbData["master_field_military_level_bonus"]);
			Load<MasterFieldLordSkillEffect>(myDbData["master_field_lord_skill_effect"]);
			Load<MasterFieldLordSkillLevel>	(myDbData["master_field_lord_skill_level"]);
			Load<MasterFieldLordRune>		(myDbData["master_field_lord_rune"]);
			Load<MasterFieldLordRuneEffect>	(myDbData["master_field_lord_rune_effect"]);
			Load<MasterFieldLordRuneEffectTarget>(myDbData["master_field_lord_rune_effect_target"]);
			Load<MasterFieldTrapLevel>(myDbData["master_field_trap_level"]);
			Load<MasterWorldFieldTreasure>(myDbData["master_world_field_treasure"]);
			Load<MasterExchange>(myDbData["master_exchange"]);
            
			// ショップ
			string mydbShopJsonString = Load(3);
			
			JsonData myDbShopData = JsonMapper.ToObject(mydbShopJsonString);
			Load<MasterShop>(myDbShopData["master_shop"]);
			Load<MasterPurchaseProduct>(myDbShopData["master_purchase_product"]);

			Load<MasterFieldLordRecipe>(myDbShopData["master_field_lord_recipe"]);
			Load<MasterShield>(myDbShopData["master_shield"]);
			Load<MasterFieldObjectLevelUnlock>(myDbShopData["master_field_object_level_unlock"]);
			Load<MasterFieldObjectLevelUpgrade>(myDbShopData["master_field_object_level_upgrade"]);
			Load<MasterFieldObjectNumAvailable>(myDbShopData["master_field_object_num_available"]);
			Load<MasterFieldResourceLevel>(myDbShopData["master_field_resource_level"]);
			Load<MasterFieldSoldierConstructionLevel>(myDbShopData["master_field_soldier_construction_level"]);
			Load<MasterFieldLord>(myDbShopData["master_field_lord"]);
			Load<MasterFieldLordLevel>(myDbShopData["master_field_lord_level"]);
			Load<MasterSound> (myDbShopData ["master_sound"]);

			// 世界地図
			Load<MasterWorldMap>(myDbShopData["master_world_map"]);
			Load<MasterWorldArea>(myDbShopData["master_world_area"]);
			Load<MasterWorldAreaConnection>(myDbShopData["master_world_area_connection"]);
			Load<MasterWorldField>(myDbShopData["master_world_field"]);
			Load<MasterWorldFieldResource>(myDbShopData["master_world_field_resource"]);
			Load<MasterWorldFieldDarklordsquare>(myDbShopData["master_world_field_darklordsquare"]);
			
			// トレジャー
			Load <MasterTreasurePrize> (myDbShopData ["master_treasure_prize"]);
			Load <MasterTreasureGroup> (myDbShopData ["master_treasure_group"]);
			Load <MasterTreasureBoxRarity> (myDbShopData ["master_treasure_box_rarity"]);

			// 戦績
			Load<MasterPersonalLeague>(myDbShopData["master_personal_league"]);
			Load<MasterUnionFlag>(myDbShopData["master_union_flag"]);
			Load<MasterUnionLeague>(myDbShopData["master_union_league"]);
			Load<MasterUnionLeagueReward>(myDbShopData["master_union_league_reward"]);
			
			// マルチバトルコメント
			Load<MasterMultiBattleComment>(myDbShopData["master_multi_battle_comment"]);

			// ミッション
			Load<MasterMission>(myDbShopData["master_mission"]);
			Load<MasterMissionParameter>(myDbShopData["master_mission_parameter"]);
			Load<MasterMissionReward>(myDbShopData["master_mission_reward"]);

			Load<MasterTextJapanese>( myDbShopData["master_text"] );
			
			// その他情報
			string masterAssetJsonString = Load(4);
			if (masterAssetJsonString == null) {
				ErrorEngine.LogWarning("no master category 4");
			} else {
				JsonData masterAssetJsonData = JsonMapper.ToObject(masterAssetJsonString);
				Load<MasterAsset>(masterAssetJsonData["master_asset"]);
			}
			
			if( SusanooPlugin.LoadMaster( mydbMasterJsonString ) != 0 ) {
				ErrorEngine.LogError("failed to load master data to plugin");
			}
		}
		
		protected static string GetPath<V>() 
		{
			return Directory + typeof(V).Name.Replace("Master", string.Empty).ToLower();
		}
		
		private static string GetPath(int category) 
		{
			return Directory + "category_" + category;
		}
		
		protected static string Directory {
			get {
				return "ext://master/susanoo/";
			}
		}
		
		public static void Save(int category, string json, string version)
		{	
			EnsureDirectory();

			TripleDESUtility.WriteEncryptedString(GetPath(category) + ".raw", json);
			TripleDESUtility.WriteEncryptedString(GetPath(category) + ".version", version);
		}
		
		private static string Load(int category)
		{
			return TripleDESUtility.ReadEncryptedString(GetPath(category) + ".raw");
		}
		
		public static string GetVersion(int category)
		{
			return TripleDESUtility.ReadEncryptedString(GetPath(category) + ".version");
		}
		
		protected static void EnsureDirectory()
		{
			if (FileUtility.DirectoryExists(Directory)) {
				return;
			}
			
			FileUtility.CreateDirectory(Directory);
			NativeMisc.AddSkipBackupAttribute(FileUtility.GetTrueFilePath(Directory));
		}
		
		public static bool ShouldLoad(int category, string version)
		{
			string v = MasterLoader.GetVersion(category);
			return (v == null) || (v != version);
		}

		protected static void Load<V>(JsonData data) where V: IMaster, new()
		{
            CurrentLoadAllStep++;
			ErrorEngine.Log("loading " + typeof(V).FullName);
			
			V v = Activator.CreateInstance<V>();
			if (data == null) {
				ErrorEngine.LogError("no master for " + typeof(V).Name);
				return;
			}
			
			v.Load(data);
		}
	}
}
