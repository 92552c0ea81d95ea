/*
 * Runs the battle view of the map. It builds battle variants of the field objects from the
 * plugin's map object array, mirrors the plugin's projectiles with pooled Projectile objects, and
 * owns the territory overlay, the battle pointer and the standby units. The constructor builds
 * everything once. Update is then called with fresh plugin arrays: it refreshes objects, then
 * projectiles, then drops projectiles the plugin no longer reports as valid. UpdateState may run
 * between Updates to OR status trigger bits into statusTriggerList, which SetFieldObjectHistory
 * reads by object index and Update clears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Jalsato.Service.Susanoo.Map
{
    public class MapEngineBattle : MapEngine
    {
		private const string TERRITORY_OBJECT_NAME = "TERRITORY";
		
        /// <summary>
        /// Live projectiles keyed by the plugin's projectile id. UpdateProjectile adds entries, and
        /// CleanInactiveProjectile removes them once SusanooPlugin.IsValidProjectile rejects the
        /// id.
        /// </summary>
        private Dictionary<int, Projectile> projectiles;
        private BattlePointerPlayer battlePointerPlayer;
        /// <summary>
        /// Standby units keyed by the sequentialId given to PutStandbyUnit. trashStandbyCharacters
        /// holds the units hidden by DeleteStandbyUnit, and both are destroyed only in Destroy.
        /// </summary>
        private Dictionary<uint, MeshStandbyUnit> standbyCharacters;
        private List<MeshStandbyUnit> trashStandbyCharacters;
		private MeshAllTerritory territories;
        /// <summary>
        /// Non-soldier objects passed to Trash, kept after Disappear and destroyed in Destroy.
        /// </summary>
        private List<FieldObject> trashBox;
        /// <summary>
        /// Status trigger bits per map object index, OR-ed by UpdateState and emptied by Update.
        /// </summary>
        private List<ulong> statusTriggerList;

		public bool IsReplayOfDefense
		{
			get; private set;
		}

        public MapEngineBattle(int maxNumObjects, uint worldFieldId, bool isReplayOfDefense, SusanooPlugin.MapObject[] mapObject, int mapObjectSize
            , SusanooPlugin.ProjectileObject[] projectileObject, int projectileObjectSize) : base(maxNumObjects, worldFieldId)
        {
            MapRootObject.Instance.IsBattle = true;
            MapRootObject.Instance.IsReplayOfDefense = isReplayOfDefense;
			
			IsReplayOfDefense = isReplayOfDefense;
			SetMapGround(ref mapObject, mapObjectSize);
			
			SetAllTerritory();

            // statusTriggerList must exist before UpdateObjects, because SetFieldObjectHistory
            // reads it with no null check. trashBox is only created at the end, so until then
            // Trash destroys non-soldier objects outright.
            statusTriggerList = new List<ulong>();
            
			UpdateObjects(ref mapObject, mapObjectSize);
			
            projectiles = new Dictionary<int, Projectile>();
            UpdateProjectile(ref projectileObject, projectileObjectSize);

            battlePointerPlayer = new BattlePointerPlayer(MapRootObject.Instance.gameObject);
            standbyCharacters = new Dictionary<uint, MeshStandbyUnit>();
            trashStandbyCharacters = new List<MeshStandbyUnit>();
            trashBox = new List<FieldObject>();
        }

        private void SetAllTerritory()
        {
            GameObject obj = new GameObject(TERRITORY_OBJECT_NAME);
            obj.transform.parent = MapRootObject.Instance.transform;

            // 邦のデフォルトカメラが回転しているので、それに合わせる
            obj.transform.localRotation = Camera.main.gameObject.transform.rotation;

            // Init only registers the mesh source. The combined mesh is built later, in
            // MeshAllTerritory.OnLoad.
            territories = obj.AddComponent<MeshAllTerritory>();
            territories.Init();
        }

        public void Update(SusanooPlugin.MapObject[] mapObject, int mapObjectSize
            , SusanooPlugin.ProjectileObject[] projectileObject, int projectileObjectSize)
        {
            // Objects are refreshed first so that new projectiles can find both of their field
            // objects in FieldObjects. Then projectiles are applied, and ids no longer valid are
            // dropped.
            UpdateObjects(ref mapObject, mapObjectSize);
            
			UpdateProjectile(ref projectileObject, projectileObjectSize);
            CleanInactiveProjectile();

            // Discards the trigger bits UpdateState gathered since the previous Update. The next
            // UpdateState call regrows the list with zeros.
            statusTriggerList.Clear();
        }

        public override void Destroy()
        {
			// Each member is checked for null and then nulled. Afterwards HideTerritory and
			// EmergeTerritory do nothing, and Trash destroys objects directly because trashBox is
			// null.
			if (territories != null)
			{
				territories.Destroy();
			}
			territories = null;

            if (projectiles != null)
            {
                foreach (KeyValuePair<int, Projectile> projectile in projectiles)
                {
                    projectile.Value.Refresh();
                    ProjectilePool.SharedInstance().Retain(projectile.Value);
                }
                projectiles = null;
            }
            ProjectilePool.SharedInstance().Refresh();

            if (battlePointerPlayer != null)
            {
                OrnamentPlayer.PlayerDestory(battlePointerPlayer);
            }
            battlePointerPlayer = null;

            if (standbyCharacters != null)
            {
                foreach (MeshStandbyUnit standby in standbyCharacters.Values)
                {
                    FieldObject.GameObjectDestroy(standby);
                }
                standbyCharacters = null;
            }
            if (trashStandbyCharacters != null)
            {
				foreach (MeshStandbyUnit standby in trashStandbyCharacters)
                {
                    FieldObject.GameObjectDestroy(standby);
                }
                trashStandbyCharacters = null;
            }

            if (trashBox != null)
            {
                foreach (FieldObject fieldObject in trashBox)
                {
                    fieldObject.Destroy();
                }
                trashBox = null;
            }

            if (statusTriggerList != null)
            {
                statusTriggerList.Clear();
                statusTriggerList = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// A known id updates its projectile in place. An unknown id takes a projectile from the
        /// pool only when both FieldObjects[mapObjectId] and FieldObjects[targetId] exist.
        /// Otherwise each missing id is logged and nothing is stored, so creation is tried again
        /// the next time the same id arrives.
        /// </summary>
        private void UpdateProjectile(ref SusanooPlugin.ProjectileObject[] objects, int objectSize)
        {
            for (int i = 0; i < objectSize; i++)
            {
                if (objects[i].id < 0)
                {
                    // not active Object
                    continue;
                }

                Projectile projectile;

                if (projectiles.TryGetValue(objects[i].id, out projectile))
                {
                    projectile.Update(ref objects[i]);
                }
                else
                {
                    // new!
                    if (FieldObjects[objects[i].mapObjectId] != null
                            && FieldObjects[objects[i].targetId] != null)
                    {
                        projectile = ProjectilePool.SharedInstance().Release();
                        projectile.Init(FieldObjects[objects[i].mapObjectId], FieldObjects[objects[i].targetId], ref objects[i]);
                        projectiles.Add(objects[i].id, projectile);
                    }
                    else
                    {
                        if (FieldObjects[objects[i].mapObjectId] == null)
                        {
                            Jalsato.Ville.ErrorEngine.LogError("Not found field object. ID : " + objects[i].mapObjectId);
                        }
                        if (FieldObjects[objects[i].targetId] == null)
                        {
                            Jalsato.Ville.ErrorEngine.LogError("Not found field object. ID : " + objects[i].targetId);
                        }
                    }
                }
            }
        }

        private void CleanInactiveProjectile()
        {
            // Keys are copied first because removing entries while enumerating projectiles.Keys
            // would throw InvalidOperationException.
            List<int> keys = projectiles.Keys.ToList<int>();

            foreach (int key in keys)
            {
                if (!SusanooPlugin.IsValidProjectile(key))
                {
                    projectiles[key].Delete();
					ProjectilePool.SharedInstance().Retain(projectiles[key]);
                    projectiles.Remove(key);
                }
            }
        }

		/// <summary>
		/// Maps the master type to the battle class. Soldiers and lords come from pools, the other
		/// types are newly constructed, and an unrecognised type returns null.
		/// </summary>
		protected override FieldObject GetFieldObject(MasterFieldObject.ObjectType type, MasterFieldObject.Attribute attribute, ref SusanooPlugin.MapObject obj)
		{
			FieldObject  fieldObject;
			uint         fieldObjectId = obj.fieldObjectId;
			
			switch (type)
			{
			case MasterFieldObject.ObjectType.TOMB_OBJECT:
				fieldObject = new Tomb();
				break;
			case MasterFieldObject.ObjectType.TREASURE_OBJECT:
				fieldObject = new BattleTreasureBox();
				break;
			case MasterFieldObject.ObjectType.FENCE_FACILITY:
				fieldObject = new BattleFence();
				break;
			case MasterFieldObject.ObjectType.GENERAL_FACILITY:
			case MasterFieldObject.ObjectType.UNION_FLAG:
				// Either the MateriaFacility or the OrbFacility attribute bit turns a general
				// facility or union flag into a BattleResourceFacility. With neither bit set it
				// becomes a BattleGeneralFacility.
				if (((attribute & MasterFieldObject.Attribute.MateriaFacility) != 0) || ((attribute & MasterFieldObject.Attribute.OrbFacility) != 0))
				{
					fieldObject = new BattleResourceFacility();
				}
				else
				{
					fieldObject = new BattleGeneralFacility();
				}
				break;
			case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
				// Only this single fieldObjectId becomes a BattleResourceFacility; every other
				// resource facility id becomes a BattleResourceStorage.
				if (fieldObjectId == 103000)
				{
					fieldObject = new BattleResourceFacility();
				}
				else
				{
					fieldObject = new BattleResourceStorage();
				}
				break;
			case MasterFieldObject.ObjectType.TRAP:
				fieldObject = new BattleTrap();
				break;
			case MasterFieldObject.ObjectType.NATURE_OBJECT:
			case MasterFieldObject.ObjectType.DECORATION_OBJECT:
			case MasterFieldObject.ObjectType.UNION_GATE:
				fieldObject = new BattleNatureObject();
				break;
			case MasterFieldObject.ObjectType.ARTILLERY:
				fieldObject = new BattleArtillery();
				break;
			case MasterFieldObject.ObjectType.SOLDIER:
				fieldObject = ReleaseSoldierPool(type, ref obj);
				((Soldier)fieldObject).isBattle = true;
				break;
			case MasterFieldObject.ObjectType.LORD:
				// The fieldObjectId only picks the cast applied to the pooled lord. Ids that match
				// no branch fall back to BattleLordKyzer, and each cast throws
				// InvalidCastException if the pooled object is not that subtype.
				if (fieldObjectId == 605000 || fieldObjectId == 605000)
				{
					fieldObject = (BattleLordKyzer)ReleaseBattleLordPool(type, ref obj);
				} 
				else if (fieldObjectId == 610000 || fieldObjectId == 660000)
				{
					fieldObject = (BattleLordRyzac)ReleaseBattleLordPool(type, ref obj);
				}
				else if (fieldObjectId == 609000 || fieldObjectId == 659000)
				{
					fieldObject = (BattleLordFord)ReleaseBattleLordPool(type, ref obj);
				}
				else if (fieldObjectId == 602000 || fieldObjectId == 652000)
				{
					fieldObject = (BattleLordFraga)ReleaseBattleLordPool(type, ref obj);
				}
				else if (fieldObjectId == 603000 || fieldObjectId == 653000)
				{
					fieldObject = (BattleLordNelfy)ReleaseBattleLordPool(type, ref obj);
				}
				else if (fieldObjectId == 604000 || fieldObjectId == 654000)
				{
					fieldObject = (BattleLordLuko)ReleaseBattleLordPool(type, ref obj);
				}
				else if (fieldObjectId == 607000 || fieldObjectId == 657000)
				{
					fieldObject = (BattleLordDavin)ReleaseBattleLordPool(type, ref obj);
				}
				else if (fieldObjectId == 614000 || fieldObjectId == 664000)
				{
					fieldObject = (BattleLordTsubaki)ReleaseBattleLordPool(type, ref obj);
				}
				else
				{
					fieldObject = (BattleLordKyzer)ReleaseBattleLordPool(type, ref obj);
				}
				break;
			case MasterFieldObject.ObjectType.WORKER:
			case MasterFieldObject.ObjectType.ALCHEMIST:
				fieldObject = new Villager();
				break;
			default:
				fieldObject = null;
				break;
			}
			
			return fieldObject;
		}

        /// <summary>
        /// Grows statusTriggerList with zeros up to objectSize. It zeroes the slots of inactive
        /// objects (negative id) and ORs each active object's statusTrigger into its slot, so bits
        /// accumulate across calls until Update clears the list. Example: two calls giving 0x1 and
        /// then 0x4 for index 3 leave 0x5 in that slot.
        /// </summary>
        public void UpdateState(ref SusanooPlugin.MapObject[] objects, int objectSize)
        {
            for (int i = 0; i < objectSize; i++)
            {
                if (statusTriggerList.Count <= i)
                {
                    statusTriggerList.Add(0);
                }

                if (objects[i].id < 0)
                {
                    // not active Object
                    statusTriggerList[i] = 0;
                    continue;
                }

                statusTriggerList[i] |= objects[i].statusTrigger;
            }
        }
        protected override void SetFieldObjectHistory(FieldObject fieldObject, int index)
        {
            // An index past the end of the list, as after Update has cleared it and before
            // UpdateState runs again, leaves the object's history untouched.
            if (statusTriggerList.Count > index)
            {
                fieldObject.SetStatusTriggerHistory(statusTriggerList[index]);
            }
        }

        protected override void Trash(FieldObject garbage)
        {
            // Soldiers are reset and returned to SoldierPool for reuse. Other objects disappear
            // and are parked in trashBox until Destroy, or are destroyed at once while trashBox
            // does not exist (before construction ends or after Destroy).
            if (garbage.GetFieldObjectType() == MasterFieldObject.ObjectType.SOLDIER)
            {
                ((Character)garbage).Refresh();
				SoldierPool.SharedInstance().Retain((Soldier)garbage);
            }
            else
            {
                if (trashBox != null)
                {
                    garbage.Disappear();
                    trashBox.Add(garbage);
                }
                else
                {
                    garbage.Destroy();
                }
            }
        }

        public void PutBattlePointer(BattleEngine.BattlePlayerColor color, Vector3 gridPos)
        {
            battlePointerPlayer.Play(color, ref gridPos);
        }

        public void PutStandbyUnit(uint sequentialId, uint fieldObjectId, int level, float gridX, float gridY)
        {
			// The unit is created and placed before Add, so a sequentialId already in
			// standbyCharacters makes Add throw ArgumentException while the unit is already on the
			// map.
			MeshStandbyUnit standby = Factory<MeshStandbyUnit>.Create("STANDBY_" + sequentialId.ToString(), MapRootObject.Instance.gameObject);
			standby.Init(fieldObjectId, level);
			standby.Move(new Vector3(gridX, gridY, 0));
			standby.Put();
            standbyCharacters.Add(sequentialId, standby);
        }

        public void DeleteStandbyUnit(uint sequentialId)
        {
            // An unknown id is ignored. A known unit is only hidden here, and it is destroyed
            // together with the others in Destroy.
            if (standbyCharacters.ContainsKey(sequentialId))
            {
                trashStandbyCharacters.Add(standbyCharacters[sequentialId]);
                standbyCharacters[sequentialId].Hide();
            }

        }

		/// <summary>
		/// Both territory calls do nothing once Destroy has cleared territories.
		/// </summary>
		public void HideTerritory()
		{
			if (territories != null)
			{
				territories.Hide();
			}
		}
		public void EmergeTerritory()
		{
			if (territories != null)
			{
				territories.Emerge();
			}
		}

    }
}
