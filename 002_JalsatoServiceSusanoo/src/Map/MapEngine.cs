/*
 * Runs the map scene. Each engine instance owns a background, a ground mesh, a fixed array of
 * field objects and a list of effects, while static members hold JSON lookup tables and object
 * pools shared by all instances. The static InitCommonInfo must run first to create the pools,
 * parse the tables and start common preloads, and Reset undoes that. A subclass supplies
 * GetFieldObject and feeds object arrays through UpdateObjects, which creates, updates or trashes
 * the object in each slot. Preload and ClearPreloadTexureAndMesh switch the loaded mesh groups
 * between modes, and Destroy tears down one instance and returns its soldiers to their pool.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalsato.Service.Eden;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
/// <summary>
/// Abstract: subclasses decide which FieldObject each map entry becomes and may override the Trash,
/// CheckChildren and SetFieldObjectHistory hooks.
/// </summary>
public abstract class MapEngine
{
	private const string ROOT_PARENT_NAME = "MapRoot";
	/// <summary>
	/// Name of the single ground GameObject created by SetMapGround.
	/// </summary>
	private const string GROUND_OBJECT_NAME = "GROUND";

	// MapRoot以下にGameObjectを生成するためのアクセサ
	protected GameObject mRootParent;

	private MeshBG bg;
	private MeshGround ground;
	/// <summary>
	/// Indexed by slot, not by object id: slot i mirrors entry i of the array passed to
	/// UpdateObjects, and an empty slot holds null. Its length is fixed at maxNumObjects by the
	/// constructor.
	/// </summary>
	public FieldObject[] FieldObjects;
	/// <summary>
	/// Effects registered through AddManageEffect. Each one is destroyed when the engine is
	/// destroyed.
	/// </summary>
	public List<Effect> effects;

	private TutorialOrnamentPlayer tutorialOrnamentPlayer;

	/// <summary>
	/// Static JSON tables shared by every engine instance. InitCommonInfo fills all nine, and Reset
	/// clears and nulls them, so indexing any of them after Reset and before the next
	/// InitCommonInfo throws a NullReferenceException.
	/// </summary>
	public static JsonData projectileEffectTable;
	public static JsonData battleEffectTable;
	public static JsonData buildingEffectTable;
	public static JsonData meshSourcesPathTable;
	public static JsonData effectMeshSourcesPathTable;
	public static JsonData effectParamTable;
	public static JsonData effectScaleRatioTable;
	public static JsonData preloadTable;
	public static JsonData soldierListTable;
	/// <summary>
	/// These nested structs only group string constants used as keys into the matching JSON tables
	/// above.
	/// </summary>
	public struct ProjectileEffect {
		public const string OTHER = "other";
		public const string BULLET = "bullet";
		public const string MUZZLE = "muzzle";
		public const string HIT = "hit";
	}
	public struct BattleCharacterEffect {
		public const string OTHER = "other";
		public const string SOLDIER = "soldier";
		public const string SUMMON = "summon";
		public const string DEATH = "death";
		public const string HIT1 = "hit1";
		public const string HIT2 = "hit2";
		public const string MOTION1 = "motion1";
		public const string MOTION2 = "motion2";
	}
	public struct BuildingEffect {
		public const string OTHER = "other";
		public const string BREAK = "break";
	}
	public struct MeshSourcesInfo {
		public const string ARC = "arc";
		public const string TEXTURE = "texture";
		public const string MESH = "mesh";
	}
	/// <summary>
	/// Effect entries carry a second arc/texture/mesh triple under the add_ keys, so effect loads
	/// produce two MeshSource objects per id.
	/// </summary>
	public struct EffectMeshSourcesInfo {
		public const string ARC = "arc";
		public const string TEXTURE = "texture";
		public const string MESH = "mesh";
		public const string ADD_ARC = "add_arc";
		public const string ADD_TEXTURE = "add_texture";
		public const string ADD_MESH = "add_mesh";
	}
	public struct EffectParam {
		public const string ATTACK1 = "ATTACK1";
		public const string ATTACK2 = "ATTACK2";
		public const string SKILL_DEMO = "SKILL_DEMO";
		public const string SKILL_END = "SKILL_END";
		public const string SKILL_ACTION = "SKILL_ACTION";
		public const string DELAY = "delay";
	}
	public struct EffectScaleRatio {
		public const string OTHER = "other";
		public const string CONDITION = "condition";
	}
	/// <summary>
	/// Top-level keys of preloadTable. Each key maps to an array of mesh ids that are looked up in
	/// the mesh path tables.
	/// </summary>
	public struct PreloadCategory {
		public const string COMMON = "common";
		public const string BUIDING = "building";
		public const string BUIDING_AND_PVP = "buildingAndPvp";
		public const string NPC = "npc";
		public const string EF_COMMON = "effect_common";
		public const string UNIT = "unit";
	}
	public struct SoldierList {
		public const string SOLDIER = "soldier";
	}
	/// <summary>
	/// Last mode passed to Preload. ClearPreloadTexureAndMesh compares the new mode against it to
	/// choose what to release. It is static, so it is shared across instances.
	/// </summary>
	private static PreloadMode prevPreloadMode = PreloadMode.None;
	public enum PreloadMode {
		None,
		Building,
		PvpBattle,
		NpcBattle
	}

	/// <summary>
	/// Factory that each subclass implements. It returns a FieldObject that is not yet initialized
	/// for the resolved type and attribute, or null, which UpdateObjects logs and skips.
	/// </summary>
	protected abstract FieldObject GetFieldObject( MasterFieldObject.ObjectType type, MasterFieldObject.Attribute attribute, ref SusanooPlugin.MapObject obj );

	/// <summary>
	/// The camera effect is reset and the background is built before the object array exists. SetBG
	/// parents to MapRootObject directly, so it does not need mRootParent, which is set afterwards.
	/// worldFieldId defaults to 0 and is passed to MeshBG.Init.
	/// </summary>
	public MapEngine(int maxNumObjects, uint worldFieldId=0)
	{
		MapCamera.Instance.InitCameraEffect();

		SetBG(worldFieldId);	
		
		// The objectSize passed to UpdateObjects must not exceed this length, because slots are
		// indexed directly.
		FieldObjects = new FieldObject[maxNumObjects];
		effects = new List<Effect>();
				
		mRootParent = MapRootObject.Instance.gameObject;

		tutorialOrnamentPlayer = new TutorialOrnamentPlayer();
	}

	/// <summary>
	/// Tears down everything this instance owns. Afterwards FieldObjects and effects are null, so
	/// the instance cannot be updated or given effects again.
	/// </summary>
	public virtual void Destroy()
	{
		#region FieldObjects
		foreach (FieldObject fieldObject in FieldObjects) {
			if (fieldObject != null) {
				// Soldiers are reset and handed back to the shared pool for reuse instead of being
				// destroyed. Every other type is destroyed outright.
				if (fieldObject.GetFieldObjectType() == MasterFieldObject.ObjectType.SOLDIER) {
					( (Soldier)fieldObject ).Refresh();
					SoldierPool.SharedInstance().Retain( (Soldier)fieldObject );
				}
				else {
					fieldObject.Destroy();
				}
			}
		}		
		FieldObjects = null;
		// Runs only after every soldier from this map has been retained by the pool.
		SoldierPool.SharedInstance().Refresh();
		#endregion

		#region Ground
		if (ground != null) {
			ground.Destroy();
		}
		ground = null;
		#endregion

		#region Effects
		foreach (Effect effect in effects) {
			effect.Destroy();
		}
			
		effects = null;
		#endregion

		#region BG
		if (bg != null) {
			bg.Destroy();
		}
		bg = null;
		#endregion

		// Resets the camera effect again, as the constructor does, so the next engine starts from
		// the same camera state.
		MapCamera.Instance.InitCameraEffect();

		#region Tutorial
		if (tutorialOrnamentPlayer != null) {
			OrnamentPlayer.PlayerDestory(tutorialOrnamentPlayer);
		}
		tutorialOrnamentPlayer = null;
		#endregion

		mRootParent = null;
		// Restores the shared MapRootObject flags: active, soldiers placeable, not in battle.
		MapRootObject.Instance.Active = true;
		MapRootObject.Instance.CannotPutSoldier = false;
		MapRootObject.Instance.IsBattle = false;
		
		// Stops sounds in the ME and SE categories through StopOther.
		SusanooSoundEngine.GetInstance().StopOther(92u, MasterSound.SoundCategory.ME | MasterSound.SoundCategory.SE);
	}
	
	/// <summary>
	/// Creates the background under MapRootObject at local origin, with the main camera's rotation
	/// copied as its local rotation.
	/// </summary>
	private void SetBG(uint worldFieldId){
		GameObject bgobj = new GameObject("BG");
		bg = bgobj.AddComponent<MeshBG>();
		bg.Init(worldFieldId);

		bgobj.transform.parent = MapRootObject.Instance.transform;
		bgobj.transform.localRotation = Camera.main.gameObject.transform.rotation;
		bgobj.transform.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// Collects the known non-excluded entries of mapObject into two index-aligned lists, LWF name
	/// and world position, and builds the ground mesh from them. Only the first mapObjectSize
	/// entries are read. Only the first call builds the mesh: once ground exists, later calls scan
	/// the array but change nothing.
	/// </summary>
	protected void SetMapGround( ref SusanooPlugin.MapObject[] mapObject, int mapObjectSize ){
		List<string> groundList = new List<string>();
		List<Vector3> posArr = new List<Vector3>();

		for (int i = 0; i < mapObjectSize; ++i) {
			SusanooPlugin.MapObject obj = mapObject[i];
			var element = MasterFieldObject.Get(obj.fieldObjectId);
			// Unknown ids are logged and left out of the ground. They do not stop the loop.
			if (element == null) {
				ErrorEngine.LogWarning("Not found fieldObjectId. fieldObjectId is " + obj.fieldObjectId + ". id is " + obj.id);
			}
			else {
				MasterFieldObject.ObjectType type = element.Type;

				// These seven types are excluded from the ground mesh. Every other known type
				// contributes exactly one entry.
				if ( type == MasterFieldObject.ObjectType.SOLDIER || 
				    	type == MasterFieldObject.ObjectType.LORD ||
					    	type == MasterFieldObject.ObjectType.WORKER ||
					    	type == MasterFieldObject.ObjectType.ALCHEMIST ||
					    	type == MasterFieldObject.ObjectType.TREASURE_OBJECT ||
					    	type == MasterFieldObject.ObjectType.TRAP ||
							type == MasterFieldObject.ObjectType.TOMB_OBJECT) {
					continue;
				}
				
				groundList.Add(element.NameLwf);
				// Grid coordinates become world positions here. Entry k of posArr belongs to entry
				// k of groundList.
				posArr.Add(GridPosition.GridCordinateToPosition(obj.position.x, obj.position.y));
			}
		}
		
		if (ground == null) {
			GameObject groundobj = new GameObject(GROUND_OBJECT_NAME);
			ground = groundobj.AddComponent<MeshGround>();

			// Needs mRootParent, so this must run after the constructor and before Destroy.
			groundobj.transform.parent = mRootParent.transform;
			groundobj.transform.localRotation = Camera.main.gameObject.transform.rotation;
			ground.Init(groundList, posArr); 
		}
	}
	
	/// <summary>
	/// Syncs FieldObjects[i] with objects[i] for each i below objectSize. Example: objects[3].id =
	/// -1 with a live FieldObjects[3] trashes that object and nulls the slot. id 7 with an empty
	/// slot creates, initializes and stores a new object. id 7 with a live slot just updates it.
	/// Slots at or beyond objectSize are left untouched.
	/// </summary>
	protected void UpdateObjects( ref SusanooPlugin.MapObject[] objects, int objectSize ){
		for (int i = 0; i < objectSize; ++i) {
			// A negative id marks the slot as empty for this call.
			if (objects[i].id < 0) {
				if (FieldObjects[i] != null) {
					// CheckChildren runs before Trash, so overrides can inspect the object while
					// it is still intact.
					CheckChildren(FieldObjects[i]);
					
					Trash(FieldObjects[i]);
					FieldObjects[i] = null;
				}
				
				continue;
			}
			
			// For an existing object, the history hook runs before Update, the same order used for
			// new objects.
			if (FieldObjects[i] != null) {
				SetFieldObjectHistory(FieldObjects[i], i);
				FieldObjects[i].Update( ref objects[i] );
				continue;
			}

			MasterFieldObject.ObjectType fieldObjectType = MasterFieldObject.GetObjectTypeById(objects[i].fieldObjectId);
			// Ids missing from the master data are logged and skipped, and the slot stays empty.
			if (fieldObjectType == MasterFieldObject.ObjectType.NON_FIELD_OBJECT) {
				ErrorEngine.LogWarning("Not found fieldObjectId. fieldObjectId is " + objects[i].fieldObjectId + ". id is " + objects[i].id);
				continue;
			}
			
			MasterFieldObject.Attribute attribute = MasterFieldObject.GetAttributeById(objects[i].fieldObjectId); 
			FieldObject fieldObj = GetFieldObject(fieldObjectType, attribute, ref objects[i]);
			// A null result leaves the slot empty, so the same entry is tried again on the next
			// call.
			if (fieldObj == null) {
				ErrorEngine.LogError("No ObjectType. ID = " + objects[i].id);
				continue;
			}

			// History is recorded before Init and before the object is stored in its slot.
			SetFieldObjectHistory(fieldObj, i);
			// Init receives this engine along with the map entry by ref.
			fieldObj.Init( this, ref objects[i] );
			FieldObjects[i] = fieldObj;
		}
	}

	/// <summary>
	/// Hook called before a slot's object is trashed. It does nothing here.
	/// </summary>
	protected virtual void CheckChildren(FieldObject garbage) {
	}
	
	/// <summary>
	/// Default disposal destroys the object. Subclasses may override it.
	/// </summary>
	protected virtual void Trash( FieldObject garbage ) {
		garbage.Destroy();
	}

	/// <summary>
	/// Hook called with the slot index each time an object is created or updated. It is empty here.
	/// </summary>
	protected virtual void SetFieldObjectHistory(FieldObject fieldObject, int index) {
	}

	public void AddManageEffect(Effect effect)
	{
		effects.Add( effect );
	}
	
	public void RemoveManageEffect(Effect effect)
	{
		// List.Remove drops only the first matching reference and does nothing if the effect is
		// absent.
		effects.Remove( effect );
	}

	// チュートリアルの矢印を付ける、消す
	public void PutTutorialArrow(int mapObjectId, float offsetX = 0f, float offsetY = 0f, bool isLongPress = false) {
		// mapObjectId is a FieldObjects slot index, not a map object id. A slot past the end or an
		// empty slot only logs a warning, and no arrow is placed.
		if (FieldObjects != null &&
		    FieldObjects.Length > mapObjectId &&
		    FieldObjects[mapObjectId] != null)
		{
			tutorialOrnamentPlayer.PlayArrow(FieldObjects[mapObjectId].GetGameObject(), offsetX, offsetY, isLongPress);
		}
		else
		{
			ErrorEngine.LogWarning("FieldObject not found. mapObjectId is " + mapObjectId);
		}
	}
	
	/// <summary>
	/// Grid-coordinate variant: no slot lookup is done, and the position goes straight to the
	/// tutorial player.
	/// </summary>
	public void PutTutorialArrow(float gridX, float gridY, bool isLongPress = false) {
		tutorialOrnamentPlayer.PlayArrow(gridX, gridY, isLongPress);
	}
	
	/// <summary>
	/// Same as PutTutorialArrow with isLongPress forced to true.
	/// </summary>
	public void PutTutorialArrowAndLongPress(int mapObjectId, float offsetX = 0f, float offsetY = 0f) {
		PutTutorialArrow(mapObjectId, offsetX, offsetY, true);
	}
	
	public void PutTutorialArrowAndLongPress(float gridX, float gridY) {
		PutTutorialArrow(gridX, gridY, true);
	}
	
	public void DeleteTutorialArrow() {
		tutorialOrnamentPlayer.StopArrow();
	}
	
	// チュートリアルのポインターを付ける、消す
	public void PutTutorialPointer(float gridX, float gridY, float scale = 1f) {
		tutorialOrnamentPlayer.PlayPointer(gridX, gridY, scale);
	}
	
	/// <summary>
	/// This overload also passes the field object size to the pointer along with the grid position.
	/// </summary>
	public void PutTutorialPointer(byte fieldObjectSize, float gridX, float gridY, float scale = 1f) {
		tutorialOrnamentPlayer.PlayPointer(fieldObjectSize, gridX, gridY, scale);
	}
	
	public void DeleteTutorialPointer() {
		tutorialOrnamentPlayer.StopPointer();
	}


	/// <summary>
	/// Returns false as soon as a non-null object whose mesh GameObject exists reports
	/// Initialized() as false. Null objects and objects without a mesh are skipped, so an array of
	/// only empty slots returns true. FieldObjects must not be null, which means this cannot be
	/// called after Destroy.
	/// </summary>
	public bool WasInitializedAllFieldObjects() 
	{
		bool wasInitialized = true;
		foreach (FieldObject fieldObject in FieldObjects) 
		{
			// nullのものは飛ばす
			if (fieldObject == null) 
			{
				continue;
			}
			// meshがnullならば飛ばす
			if (fieldObject.GetMeshGameObject() == null) 
			{
				continue;
			}

			// 一つでも初期化前のものがあったら終了
			if (fieldObject == null || fieldObject.GetMeshGameObject() == null || !fieldObject.GetMeshGameObject().Initialized()) 
			{
				wasInitialized = false;
				break;
			}

			wasInitialized = true;
		}

		return wasInitialized;
	}

	// 共有で使うもの
	public static void InitCommonInfo() {
		// Must run before any engine or MapGameObject is built. It creates the three pools, builds
		// the direction table, parses every JSON table and starts the common preload.
		BattleLordPool.SharedInstance();	// 作成
		SoldierPool.SharedInstance();
		ProjectilePool.SharedInstance();

		MeshCharacter.MakeDirectionTable();

		#region Load JSON to MapEngine
		// Each asset is loaded, parsed with LitJson and unloaded at once, so only the parsed
		// JsonData is kept. A missing asset makes "as TextAsset" yield null, and the ToString call
		// then throws.
		TextAsset meshSourcesPathText = Resources.Load("MapEngine/mesh_sources_info") as TextAsset;
		meshSourcesPathTable = LitJson.JsonMapper.ToObject(meshSourcesPathText.ToString());
		Resources.UnloadAsset(meshSourcesPathText);
		
		TextAsset effectMeshSourcesPathText = Resources.Load("MapEngine/effect_mesh_sources_info") as TextAsset;
		effectMeshSourcesPathTable = LitJson.JsonMapper.ToObject(effectMeshSourcesPathText.ToString());
		Resources.UnloadAsset(effectMeshSourcesPathText);

		TextAsset projectileEffectTableText = Resources.Load("MapEngine/projectile_effect") as TextAsset;
		projectileEffectTable = LitJson.JsonMapper.ToObject(projectileEffectTableText.ToString());
		Resources.UnloadAsset(projectileEffectTableText);

		TextAsset battleEffectTableText = Resources.Load("MapEngine/battle_effect") as TextAsset;
		battleEffectTable = LitJson.JsonMapper.ToObject(battleEffectTableText.ToString());
		Resources.UnloadAsset(battleEffectTableText);
		
		TextAsset buildingEffectTableText = Resources.Load("MapEngine/building_effect") as TextAsset;
		buildingEffectTable = LitJson.JsonMapper.ToObject(buildingEffectTableText.ToString());
		Resources.UnloadAsset(buildingEffectTableText);

		TextAsset effectParamText = Resources.Load("MapEngine/effect_param") as TextAsset;
		effectParamTable = LitJson.JsonMapper.ToObject(effectParamText.ToString());
		Resources.UnloadAsset(effectParamText);

		TextAsset effectScaleRatioText = Resources.Load("MapEngine/effect_scale_ratio") as TextAsset;
		effectScaleRatioTable = LitJson.JsonMapper.ToObject(effectScaleRatioText.ToString());
		Resources.UnloadAsset(effectScaleRatioText);

		TextAsset preloadText = Resources.Load("MapEngine/preload") as TextAsset;
		preloadTable = LitJson.JsonMapper.ToObject(preloadText.ToString());
		Resources.UnloadAsset(preloadText);
		
		TextAsset soldierListText = Resources.Load("MapEngine/soldier_list") as TextAsset;
		soldierListTable = LitJson.JsonMapper.ToObject(soldierListText.ToString());
		Resources.UnloadAsset(soldierListText);

		meshSourcesPathText = null;
		effectMeshSourcesPathText = null;
		projectileEffectTableText = null;
		battleEffectTableText = null;
		buildingEffectTableText = null;
		effectParamText = null;
		effectScaleRatioText = null;
		preloadText = null;
		soldierListText = null;
		#endregion

		// Pooling starts only after the direction table and all tables exist.
		SoldierPool.SharedInstance().Pool();
		ProjectilePool.SharedInstance().Pool();

		// Runs last because it reads preloadTable and both mesh path tables loaded above.
		PreloadCommon();
	}

	/// <summary>
	/// Static counterpart of InitCommonInfo. It destroys the register engine and all pools, clears
	/// the direction table, empties and nulls every JSON table, then clears all LWF meshes and
	/// destroys the map root. InitCommonInfo must run again before any preload or engine use.
	/// </summary>
	public static void Reset()
	{
		RegisterMapEngine.SharedInstance().Destroy();
		BattleLordPool.SharedInstance().Destroy();
		SoldierPool.SharedInstance().Destory();
		ProjectilePool.SharedInstance().Destory();
		
		MeshCharacter.ClearDirectionTable();
		
		// The null checks let this clearing step run when a table was never loaded.
		if (projectileEffectTable != null) {
			projectileEffectTable.Clear();
		}
		if (battleEffectTable != null) {
			battleEffectTable.Clear();
		}
		if (buildingEffectTable != null) {
			buildingEffectTable.Clear();
		}
		if (meshSourcesPathTable != null) {
			meshSourcesPathTable.Clear();
		}
		if (effectMeshSourcesPathTable != null) {
			effectMeshSourcesPathTable.Clear();
		}
		if (effectParamTable != null) {
			effectParamTable.Clear();
		}
		if (effectScaleRatioTable != null) {
			effectScaleRatioTable.Clear();
		}
		if (preloadTable != null) {
			preloadTable.Clear();
		}
		if (soldierListTable != null) {
			soldierListTable.Clear();
		}

		projectileEffectTable = null;
		battleEffectTable = null;
		buildingEffectTable = null;
		meshSourcesPathTable = null;
		effectMeshSourcesPathTable = null;
		effectParamTable = null;
		effectScaleRatioTable = null;
		preloadTable = null;
		soldierListTable = null;

		LwfMesh.ClearAll();
		MapRootObject.Instance.Destroy();
	}

	/// <summary>
	/// True only when LWF preloading is done and both the soldier and projectile pools have
	/// finished pooling.
	/// </summary>
	public static bool IsFinishPreloadCommon() {
		return IsFinishPreload() && SoldierPool.SharedInstance().IsFinishedPool() && ProjectilePool.SharedInstance().IsFinishedPool();
	}

	public static bool IsFinishPreload() {
		return LwfMesh.FinishPreload;
	}

	/// <summary>
	/// Builds one request from two keys and hands it to LwfMesh.Preload. "common" yields one
	/// MeshSource per id from meshSourcesPathTable, and "effect_common" yields two per id (base and
	/// add_) from effectMeshSourcesPathTable. Other keys are ignored. There is no duplicate check
	/// here, so an id listed twice across these keys makes Dictionary.Add throw.
	/// </summary>
	private static void PreloadCommon() {
		Dictionary<string, List<MeshSource>> meshTables = new Dictionary<string, List<MeshSource>>();
		foreach(string key in preloadTable.Keys) {
			if (key == PreloadCategory.COMMON) {
				for(int i = 0; i < preloadTable[key].Count; ++i) {
					string id = preloadTable[key][i].ToString();
					string arc = meshSourcesPathTable[id][MeshSourcesInfo.ARC].ToString();
					string texture = meshSourcesPathTable[id][MeshSourcesInfo.TEXTURE].ToString();
					string mesh = meshSourcesPathTable[id][MeshSourcesInfo.MESH].ToString();
					meshTables.Add(id, new List<MeshSource>(){ new MeshSource(arc, texture, mesh) });
				}
			}
			else if (key == PreloadCategory.EF_COMMON) {
				for(int i = 0; i < preloadTable[key].Count; ++i) {
					string id = preloadTable[key][i].ToString();
					string arc = effectMeshSourcesPathTable[id][EffectMeshSourcesInfo.ARC].ToString();
					string texture = effectMeshSourcesPathTable[id][EffectMeshSourcesInfo.TEXTURE].ToString();
					string mesh = effectMeshSourcesPathTable[id][EffectMeshSourcesInfo.MESH].ToString();
					string addArc = effectMeshSourcesPathTable[id][EffectMeshSourcesInfo.ADD_ARC].ToString();
					string addTexture = effectMeshSourcesPathTable[id][EffectMeshSourcesInfo.ADD_TEXTURE].ToString();
					string addMesh = effectMeshSourcesPathTable[id][EffectMeshSourcesInfo.ADD_MESH].ToString();
					meshTables.Add(id, new List<MeshSource>(){
						new MeshSource(arc, texture, mesh),
						new MeshSource(addArc, addTexture, addMesh)});
				}
			}
		}
		
		LwfMesh.Preload(meshTables);
	}

	public static void ThroughPreload()
	{
		LwfMesh.ThroughPreload();
	}
	
	/// <summary>
	/// Records mode in prevPreloadMode first, even for None, which then loads nothing and makes a
	/// later ClearPreloadTexureAndMesh return early.
	/// </summary>
	public static void Preload(PreloadMode mode)
	{
		prevPreloadMode = mode;
		
		Dictionary<string, List<MeshSource>> meshTables = new Dictionary<string, List<MeshSource>>();
		foreach(string key in preloadTable.Keys) {
			// && binds tighter than ||, so Building takes "building" and "buildingAndPvp",
			// NpcBattle takes "npc", and PvpBattle takes "buildingAndPvp".
			if (mode == PreloadMode.Building 
			    && (key == PreloadCategory.BUIDING 
			        || key == PreloadCategory.BUIDING_AND_PVP)
			    || (mode == PreloadMode.NpcBattle 
			        && key == PreloadCategory.NPC || mode == PreloadMode.PvpBattle 
			        && key == PreloadCategory.BUIDING_AND_PVP)) {
				PreloadAddTableByPreloadTable(key, ref meshTables);
			}
		}
		LwfMesh.Preload(meshTables);
	}
	
	/// <summary>
	/// Builds the list of mesh groups to release when moving from prevPreloadMode to mode and
	/// passes it to LwfMesh.ClearTextureAndMesh. It does not update prevPreloadMode, so it must be
	/// called before Preload(mode): after Preload the modes match and only "unit" entries are
	/// released. It returns without releasing anything if no Preload has happened or the last one
	/// was None.
	/// </summary>
	public static void ClearPreloadTexureAndMesh(PreloadMode mode)
	{
		if (prevPreloadMode == PreloadMode.None) {
			return;
		}
		
		Dictionary<string, List<MeshSource>> meshTables = new Dictionary<string, List<MeshSource>>();
		foreach(string key in preloadTable.Keys) {
			// "unit" entries are released on every call, even when the mode is unchanged.
			if (key == PreloadCategory.UNIT) {
				PreloadAddTableByPreloadTable(key, ref meshTables);
				continue;
			}
			
			// When the mode is unchanged, every other group stays loaded.
			if (mode == prevPreloadMode) {
				continue;
			}
			
			// Only groups the new mode does not use are released. NpcBattle to Building releases
			// "npc". Building or PvpBattle to NpcBattle releases "building" and "buildingAndPvp".
			// Building to PvpBattle releases only "building", because "buildingAndPvp" is shared.
			// NpcBattle to PvpBattle releases "npc". PvpBattle to Building releases nothing beyond
			// "unit".
			if (mode == PreloadMode.Building) {
				if (prevPreloadMode == PreloadMode.NpcBattle) {
					if (key == PreloadCategory.NPC) {
						PreloadAddTableByPreloadTable(key, ref meshTables);
					}
				}
			}
			else if (mode == PreloadMode.NpcBattle) {
				if (prevPreloadMode == PreloadMode.Building
				    || prevPreloadMode == PreloadMode.PvpBattle) {
					if (key == PreloadCategory.BUIDING_AND_PVP
					    || key == PreloadCategory.BUIDING) {
						PreloadAddTableByPreloadTable(key, ref meshTables);
					}
				}
			}
			else if (mode == PreloadMode.PvpBattle) {
				if (prevPreloadMode == PreloadMode.Building) {
					if (key == PreloadCategory.BUIDING) {
						PreloadAddTableByPreloadTable(key, ref meshTables);
					}
				}
				else if (prevPreloadMode == PreloadMode.NpcBattle) {
					if (key == PreloadCategory.NPC) {
						PreloadAddTableByPreloadTable(key, ref meshTables);
					}
				}
			}
		}
		LwfMesh.ClearTextureAndMesh(meshTables);
	}
	
	/// <summary>
	/// Adds one MeshSource per id listed under key, looked up in meshSourcesPathTable. Ids already
	/// present are skipped, so an id listed under two selected keys is loaded or cleared only once.
	/// </summary>
	private static void PreloadAddTableByPreloadTable(string key, ref Dictionary<string, List<MeshSource>> meshTables)
	{
		for(int i = 0; i < preloadTable[key].Count; ++i) {
			string id = preloadTable[key][i].ToString();
			if (meshTables.ContainsKey(id)) {
				continue;
			}
			else {
				string arc = meshSourcesPathTable[id][MeshSourcesInfo.ARC].ToString();
				string texture = meshSourcesPathTable[id][MeshSourcesInfo.TEXTURE].ToString();
				string mesh = meshSourcesPathTable[id][MeshSourcesInfo.MESH].ToString();
				meshTables.Add(id, new List<MeshSource>(){ new MeshSource(arc, texture, mesh) });
			}
		}
	}

	#region バトルロードパラメータのプリロード
	public static bool IsFinishPreloadBattleLord() {
		return BattleLordPool.SharedInstance().IsFinishPreloadBattleLord();
	}
	
	/// <summary>
	/// The json is handed to the battle lord pool. IsFinishPreloadBattleLord reports when that
	/// pooling is done, and UnloadBattleLord clears it.
	/// </summary>
	public static void PreloadBattleLord(string json) {
		BattleLordPool.SharedInstance().Pool(json);
	}
	
	public static void UnloadBattleLord() {
		BattleLordPool.SharedInstance().Clear();
	}

	public static Character ReleaseBattleLordPool( MasterFieldObject.ObjectType fieldObjectType, ref SusanooPlugin.MapObject obj ){
		return BattleLordPool.SharedInstance().Release( fieldObjectType, ref obj );
	}

	public static Character ReleaseSoldierPool( MasterFieldObject.ObjectType fieldObjectType, ref SusanooPlugin.MapObject obj ){
		// Takes a Character from the shared soldier pool for obj. Destroy hands soldiers back
		// through Retain.
		return SoldierPool.SharedInstance().Release( ref obj );
	}
	#endregion

	/// <summary>
	/// Forces a full, blocking garbage collection count times in a row.
	/// </summary>
	public static void GCBeforeBattle() {
		int count = 7;
		for (int i=0; i<count; ++i) {
			System.GC.Collect();
		}
	}
}
}
