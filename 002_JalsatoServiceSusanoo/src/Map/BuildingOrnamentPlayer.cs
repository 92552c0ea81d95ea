/*
 * Shows, updates and removes the visual ornaments attached to one building on the map: looping
 * effects for upgrade, lord level-up and idle states, a one-shot completion effect with a sound,
 * status balloons, attack-range tiles, a soldier icon, a placement grid tile and a name plate.
 * Each kind follows one pattern. A Play method builds the ornament through Factory under the
 * inherited parent, calls Init and then Play, and adds it to the inherited createOrnaments list. A
 * Stop method destroys it and clears its field. Most Play methods create only while the field is
 * null, and several reuse the existing ornament and only update its scale or sequence. Destory
 * first lets the base class destroy everything in createOrnaments and then clears every field; no
 * Play method may run after that, because the base sets the list to null and each Play method adds
 * to it.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
    public class BuildingOrnamentPlayer : OrnamentPlayer
    {
        /// <summary>
        /// These constants are divisors for Scaling, so a size or range equal to the constant gives
        /// scale 1; for example, a fieldObjectSize of 6 gives 6 / 3.0 = 2.0.
        /// </summary>
        private const float DEFAULT_UPGRADE_SIZE = 3.0f;
        private const float DEFAULT_LVUP_SIZE = 3.0f;
        private const float DEFAULT_ATTACK_RANGE = 1.0f;
        /// <summary>
        /// Each field below refers to the ornament of one kind that is currently shown, or is null
        /// when none is shown; the Stop methods test it and then clear it.
        /// </summary>
        private MeshEffect upgrade = null;
        private MeshEffect lordLevelUp = null;
        private MeshBalloon balloonMateria = null;
        private MeshBalloon balloonMateriaMax = null;
        private MeshBalloon balloonRune = null;
        private MeshSimpleOrnament balloonMax = null;
        private MeshSimpleOrnament balloonNotice = null;
        private MeshSimpleOrnament balloonMake = null;
        private MeshSimpleOrnament balloonRepair = null;
        private MeshSimpleOrnament balloonTraining = null;
        private MeshSimpleOrnament attackRange = null;
        private MeshSimpleOrnament attackRangeOut = null;
        private MeshEffect gateIdle = null;
        private MeshEffect lordSquareIdle = null;
        /// <summary>
        /// This holds the last lord type passed to PlayLordSquareIdle. StopLordSquareIdle and
        /// Destory reset it to 0. It starts at 0, so a first call with type 0 creates nothing.
        /// </summary>
        private byte currentLordType = 0;
        private MeshEffect materiaMineIdle = null;
        private MeshEffect orbStorageIdle = null;
        private MeshSimpleOrnament soldierIcon = null;
        private MeshSimpleOrnament gridTile = null;
        private MeshSimpleOrnament namePlate = null;
        
        public BuildingOrnamentPlayer(GameObject parent, string fieldObjectName, float parentSize) : base(parent, fieldObjectName, parentSize)
        {
        }

        /// <summary>
        /// The base call runs first and destroys every ornament ever added to createOrnaments,
        /// including ones whose fields were later overwritten. Clearing the fields afterwards makes
        /// any later Stop call do nothing.
        /// </summary>
        public override void Destory()
        {
            base.Destory();
            upgrade = null;
            lordLevelUp = null;
            balloonMateria = null;
            balloonMateriaMax = null;
            balloonMake = null;
            balloonMax = null;
            balloonNotice = null;
            balloonRepair = null;
            balloonRepair = null;
            balloonRune = null;
            balloonTraining = null;
            attackRange = null;
            attackRangeOut = null;
            gateIdle = null;
            lordSquareIdle = null;
            currentLordType = 0;
            materiaMineIdle = null;
            orbStorageIdle = null;
            soldierIcon = null;
            gridTile = null;
            namePlate = null;
        }
        
        /// <summary>
        /// This method has no null guard. Each call creates and registers another looping effect,
        /// and the field keeps only the newest one, so StopUpgrade removes just that one while
        /// earlier ones stay in createOrnaments until Destory. The scale is fieldObjectSize / 3.0:
        /// a size of 3 gives 1.0 and a size of 1 gives about 0.33.
        /// </summary>
        public void PlayUpgrade(byte fieldObjectSize)
        {
            string prefabName = "EF_building_improvement_CM";
            upgrade = Factory<MeshEffect>.Create("EF_UPGRADE", parent);
            // Init runs before Scaling and Play, the same order every method in this class uses.
            upgrade.Init(prefabName, MeshEffect.PlayMode.Loop, MeshEffect.PlayPositionMode.Center, -14.9f, parentFieldObjectSize);
            upgrade.Scaling((float)fieldObjectSize / DEFAULT_UPGRADE_SIZE);
            upgrade.Play();
            createOrnaments.Add(upgrade);
        }
        
        /// <summary>
        /// Destroys only the effect the field points to; its entry stays in createOrnaments.
        /// </summary>
        public void StopUpgrade()
        {
            if (upgrade != null)
            {
                upgrade.Destroy();
                upgrade = null;
            }
        }
        
        /// <summary>
        /// The completion effect plays once and is not kept in a field, so only Destory removes it
        /// from here. After it starts, the map object is looked up by id in the user data, and its
        /// master entry decides whether a sound plays.
        /// </summary>
        public void PlayComplete(int mapObjectId)
        {
            string prefabName = "EF_building_completion_NB";
            MeshEffect completion = Factory<MeshEffect>.Create("EF_COMPLETE", parent);
            completion.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, -19.9f, parentFieldObjectSize);
            completion.Play();
            createOrnaments.Add(completion);
            
            UserData.Map.MapObject obj = AnimalMain.Instance.UserData.FindById(mapObjectId);
            MasterFieldObject.Element masterObject = MasterFieldObject.Get(obj.master_field_object_id);
            // Only objects whose master entry is not mobile get a sound. Master id 100000 selects
            // one sound id, and every other id selects the second one.
            if (!masterObject.IsMobile())
            {
                uint soundId = (uint)((obj.master_field_object_id == 100000u) ? 10001003 : 1701003);
                SusanooSoundEngine.GetInstance().Play(soundId);
            }
        }
        
        /// <summary>
        /// Same pattern and scaling as PlayUpgrade, with its own divisor. A repeat call also
        /// replaces the field without removing the previous effect.
        /// </summary>
        public void PlayLordLevelUp(byte fieldObjectSize)
        {
            string prefabName = "EF_lordSquare_improvement_CM";
            lordLevelUp = Factory<MeshEffect>.Create("EF_LORD_LVUP", parent);
            lordLevelUp.Init(prefabName, MeshEffect.PlayMode.Loop, MeshEffect.PlayPositionMode.Center, -10.3f, parentFieldObjectSize);
            lordLevelUp.Scaling((float)fieldObjectSize / DEFAULT_LVUP_SIZE);
            lordLevelUp.Play();
            createOrnaments.Add(lordLevelUp);
        }
        
        public void StopLordLevelUp()
        {
            if (lordLevelUp != null)
            {
                lordLevelUp.Destroy();
                lordLevelUp = null;
            }
        }
        
        /// <summary>
        /// Because of the null check, repeat calls keep the first balloon and ignore a new
        /// mapObjectId until StopBalloonMateria clears the field.
        /// </summary>
        public void PlayBalloonMateria(int mapObjectId)
        {
            if (balloonMateria == null)
            {
                string balloonName = "balloonMateria";
                balloonMateria = Factory<MeshBalloon>.Create("ON_BALLOON_MATERIA", parent);
                balloonMateria.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                // The map object id is stored on the balloon and a BoxCollider is added, since
                // Unity raycasts only hit objects that have a collider. The plain balloons further
                // down get neither.
                balloonMateria.SetMapObjectId(mapObjectId);
                
                balloonMateria.gameObject.AddComponent<BoxCollider>();
                balloonMateria.Play();
                createOrnaments.Add(balloonMateria);
            }
        }
        
        /// <summary>
        /// Clearing the field is what lets the next PlayBalloonMateria call create a fresh balloon
        /// with a new id.
        /// </summary>
        public void StopBalloonMateria()
        {
            if (balloonMateria != null)
            {
                balloonMateria.Destroy();
                balloonMateria = null;
            }
        }
        
        /// <summary>
        /// Same as PlayBalloonMateria but with its own prefab name and field, so both balloons can
        /// be shown at once.
        /// </summary>
        public void PlayBalloonMateriaMax(int mapObjectId)
        {
            if (balloonMateriaMax == null)
            {
                string balloonName = "balloonMateriaMax";
                balloonMateriaMax = Factory<MeshBalloon>.Create("ON_BALLOON_MATERIA_MAX", parent);
                balloonMateriaMax.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                balloonMateriaMax.SetMapObjectId(mapObjectId);
                
                balloonMateriaMax.gameObject.AddComponent<BoxCollider>();
                balloonMateriaMax.Play();
                createOrnaments.Add(balloonMateriaMax);
            }
        }
        
        public void StopBalloonMateriaMax()
        {
            if (balloonMateriaMax != null)
            {
                balloonMateriaMax.Destroy();
                balloonMateriaMax = null;
            }
        }

        /// <summary>
        /// A third balloon with an id and a collider, built exactly like the materia balloons.
        /// </summary>
        public void PlayBalloonRune(int mapObjectId)
        {
             if (balloonRune == null)
            {
                string balloonName = "balloonRune";
                balloonRune = Factory<MeshBalloon>.Create("ON_BALLOON_RUNE", parent);
                balloonRune.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                balloonRune.SetMapObjectId(mapObjectId);
                
                balloonRune.gameObject.AddComponent<BoxCollider>();
                balloonRune.Play();
                createOrnaments.Add(balloonRune);
            }
        }
        
        public void StopBalloonRune()
        {
            if (balloonRune != null)
            {
                balloonRune.Destroy();
                balloonRune = null;
            }
        }
        
        /// <summary>
        /// The MeshSimpleOrnament balloons from here on carry no map object id and no collider.
        /// Each is created once and stays until its Stop method or Destory runs.
        /// </summary>
        public void PlayBalloonMax()
        {
            if (balloonMax == null)
            {
                string balloonName = "balloonMax";
                balloonMax = Factory<MeshSimpleOrnament>.Create("ON_BALLOON_MAX", parent);
                balloonMax.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                
                balloonMax.Play();
                createOrnaments.Add(balloonMax);
            }
        }
        
        public void StopBalloonMax()
        {
            if (balloonMax != null)
            {
                balloonMax.Destroy();
                balloonMax = null;
            }
        }
        
        public void PlayBalloonNotice()
        {
            if (balloonNotice == null)
            {
                string balloonName = "balloonNotice";
                balloonNotice = Factory<MeshSimpleOrnament>.Create("ON_BALLOON_NOTICE", parent);
                balloonNotice.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                
                balloonNotice.Play();
                createOrnaments.Add(balloonNotice);
            }
        }
        
        public void StopBalloonNotice()
        {
            if (balloonNotice != null)
            {
                balloonNotice.Destroy();
                balloonNotice = null;
            }
        }
        
        public void PlayBalloonMake()
        {
            if (balloonMake == null)
            {
                string balloonName = "balloonMake";
                balloonMake = Factory<MeshSimpleOrnament>.Create("ON_BALLOON_MAKE", parent);
                balloonMake.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                
                balloonMake.Play();
                createOrnaments.Add(balloonMake);
            }
        }
        
        public void StopBalloonMake()
        {
            if (balloonMake != null)
            {
                balloonMake.Destroy();
                balloonMake = null;
            }
        }
        
        public void PlayBalloonRepair()
        {
            if (balloonRepair == null)
            {
                string balloonName = "balloonRepair";
                balloonRepair = Factory<MeshSimpleOrnament>.Create("ON_BALLOON_REPAIR", parent);
                balloonRepair.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                
                balloonRepair.Play();
                createOrnaments.Add(balloonRepair);
            }
        }
        
        public void StopBalloonRepair()
        {
            if (balloonRepair != null)
            {
                balloonRepair.Destroy();
                balloonRepair = null;
            }
        }
        
        public void PlayBalloonTraining()
        {
            if (balloonTraining == null)
            {
                string balloonName = "balloonTraining";
                balloonTraining = Factory<MeshSimpleOrnament>.Create("ON_BALLOON_TRAINING", parent);
                balloonTraining.Init(balloonName, MeshSimpleOrnament.PlayPositionMode.Top, -40.0f, parentFieldObjectSize, 0.5f, 0.5f);
                
                balloonTraining.Play();
                createOrnaments.Add(balloonTraining);
            }
        }
        
        public void StopBalloonTraining()
        {
            if (balloonTraining != null)
            {
                balloonTraining.Destroy();
                balloonTraining = null;
            }
        }
        
        /// <summary>
        /// The tile is created once, but it is rescaled and replayed on every call, so calling
        /// again with a new range resizes it in place. A range of 2.5 gives a scale of 2.5 / 1.0 =
        /// 2.5.
        /// </summary>
        public void PlayAttackRange(float range)
        {
            if (attackRange == null)
            {
                string tileName = "defenseRange";
                attackRange = Factory<MeshSimpleOrnament>.Create("ON_ATTACK_RANGE", parent);
                attackRange.Init(tileName, MeshSimpleOrnament.PlayPositionMode.Center, -45.0f, parentFieldObjectSize);

                // The tile is registered only when it is created, so repeated calls add no
                // duplicates to createOrnaments.
                createOrnaments.Add(attackRange);
            }
            
            attackRange.Scaling(range / DEFAULT_ATTACK_RANGE);
            
            attackRange.Play();
        }
        
        /// <summary>
        /// After this runs, the next PlayAttackRange call creates and registers a new tile.
        /// </summary>
        public void StopAttackRange()
        {
            if (attackRange != null)
            {
                attackRange.Destroy();
                attackRange = null;
            }
        }
        
        /// <summary>
        /// Mirrors PlayAttackRange with a separate tile and field, so both tiles can be shown and
        /// sized independently.
        /// </summary>
        public void PlayAttackRangeOut(float range)
        {
            if (attackRangeOut == null)
            {
                string tileName = "defenseRangeOut";
                attackRangeOut = Factory<MeshSimpleOrnament>.Create("ON_ATTACK_RANGE_OUT", parent);
                attackRangeOut.Init(tileName, MeshSimpleOrnament.PlayPositionMode.Center, -45.0f, parentFieldObjectSize);

                createOrnaments.Add(attackRangeOut);
            }
            
            attackRangeOut.Scaling(range / DEFAULT_ATTACK_RANGE);
            
            attackRangeOut.Play();
        }
        
        public void StopAttackRangeOut()
        {
            if (attackRangeOut != null)
            {
                attackRangeOut.Destroy();
                attackRangeOut = null;
            }
        }
        
        /// <summary>
        /// Created once; further calls do nothing while it exists.
        /// </summary>
        public void PlayGateIdle()
        {
            if (gateIdle == null)
            {
                string prefabName = "EF_gate_idle_CM";
                gateIdle = Factory<MeshEffect>.Create("EF_GATE_IDLE", parent);
                gateIdle.Init(prefabName, MeshEffect.PlayMode.Loop, MeshEffect.PlayPositionMode.Center, -14.0f, parentFieldObjectSize);
                gateIdle.Play();
                createOrnaments.Add(gateIdle);
            }
        }

        public void StopGateIdle()
        {
            if (gateIdle != null)
            {
                gateIdle.Destroy();
                gateIdle = null;
            }
        }

        /// <summary>
        /// The effect is rebuilt only when the type differs from the last one, so repeated calls
        /// with the same type do nothing. StopLordSquareIdle resets currentLordType to 0.
        /// </summary>
        public void PlayLordSquareIdle(byte lordType)
        {
            if (lordType != currentLordType)
            {
                // Stop runs before the new type is stored because Stop resets currentLordType to
                // 0. In the opposite order the stored type would be lost, and the next call with
                // the same type would rebuild the effect instead of doing nothing.
                StopLordSquareIdle();
                currentLordType = lordType;
                string prefabName = "";
                
                // Type 1 picks the wizard prefab, 2 the warrior and 3 the guardian, and any other
                // value also gets the guardian. For example, type 7 stores 7 and shows the
                // guardian effect.
                if (lordType == 2)
                {
                    prefabName = "EF_lordSquare_reserved_warrior_CM";
                }
                else if (lordType == 1)
                {
                    prefabName = "EF_lordSquare_reserved_wizard_CM";
                }
                else if (lordType == 3)
                {
                    prefabName = "EF_lordSquare_reserved_guardian_CM";
                }
                else{
                    prefabName = "EF_lordSquare_reserved_guardian_CM"; // Default
                }
                lordSquareIdle = Factory<MeshEffect>.Create("EF_LORD_SQUARE_IDLE", parent);
                lordSquareIdle.Init(prefabName, MeshEffect.PlayMode.Loop, MeshEffect.PlayPositionMode.Center, -10.3f, parentFieldObjectSize);
                lordSquareIdle.Play();
                createOrnaments.Add(lordSquareIdle);
            }
        }

        /// <summary>
        /// currentLordType is reset only when an effect existed, so after Stop a call with the old
        /// type builds the effect again.
        /// </summary>
        public void StopLordSquareIdle()
        {
            if (lordSquareIdle != null)
            {
                lordSquareIdle.Destroy();
                lordSquareIdle = null;
                currentLordType = 0;
            }
        }
        
        /// <summary>
        /// Created once, like PlayGateIdle. PlayOrbStorageIdle below uses the same pattern and
        /// offset.
        /// </summary>
        public void PlayMateriaMineIdle()
        {
            if (materiaMineIdle == null)
            {
                string prefabName = "EF_materiaStorage_mining_CM";
                materiaMineIdle = Factory<MeshEffect>.Create("EF_MMINE_IDLE", parent);
                materiaMineIdle.Init(prefabName, MeshEffect.PlayMode.Loop, MeshEffect.PlayPositionMode.Center, -12.9f, parentFieldObjectSize);
                materiaMineIdle.Play();
                createOrnaments.Add(materiaMineIdle);
            }
        }
        
        public void StopMateriaMineIdle()
        {
            if (materiaMineIdle != null)
            {
                materiaMineIdle.Destroy();
                materiaMineIdle = null;
            }
        }
        
        public void PlayOrbStorageIdle()
        {
            if (orbStorageIdle == null)
            {
                string prefabName = "EF_orbStorage_idle_CM";
                orbStorageIdle = Factory<MeshEffect>.Create("EF_ORB_IDLE", parent);
                orbStorageIdle.Init(prefabName, MeshEffect.PlayMode.Loop, MeshEffect.PlayPositionMode.Center, -12.9f, parentFieldObjectSize);
                orbStorageIdle.Play();
                createOrnaments.Add(orbStorageIdle);
            }
        }
        
        public void StopOrbStorageIdle()
        {
            if (orbStorageIdle != null)
            {
                orbStorageIdle.Destroy();
                orbStorageIdle = null;
            }
        }
        
        /// <summary>
        /// This method has no null guard: each call builds a new icon and overwrites the field. Its
        /// two extra Init numbers differ from the balloons' 0.5 pair, and fieldObjectName goes to
        /// SetSequenceName before Play.
        /// </summary>
        public void PlaySoldierIcon(string fieldObjectName)
        {
            string soldierIconName = "soldierIcon";
            soldierIcon = Factory<MeshSimpleOrnament>.Create("ON_SOLDIRE_ICON", parent);
            soldierIcon.Init(soldierIconName, MeshSimpleOrnament.PlayPositionMode.Top, -60.0f, parentFieldObjectSize, 1.43f, -1.05f);
            soldierIcon.SetSequenceName(fieldObjectName);
            
            soldierIcon.Play();
            createOrnaments.Add(soldierIcon);
        }
        
        /// <summary>
        /// Only updates an icon that already exists and does nothing otherwise, so PlaySoldierIcon
        /// must run first for a change to appear.
        /// </summary>
        public void ChangeSoldierIcon(string fieldObjectName)
        {
            if(soldierIcon != null)
            {
                soldierIcon.SetSequenceName(fieldObjectName);
                soldierIcon.Play();
            }
        }
        
        public void StopSoldierIcon()
        {
            if (soldierIcon != null)
            {
                soldierIcon.Destroy();
                soldierIcon = null;
            }
        }
        
        /// <summary>
        /// The tile is built once at the bottom with offset 0. Every call then updates its sequence
        /// from fieldObjectName and isPlacable and replays it, so callers can call this repeatedly
        /// to switch the placeable state.
        /// </summary>
        public void PlayGridTile(string fieldObjectName, bool isPlacable)
        {
            if (gridTile == null)
            {
                string tileName = "moveGrid";
                gridTile = Factory<MeshSimpleOrnament>.Create("ON_GRID_TILE", parent);
                gridTile.Init(tileName, MeshSimpleOrnament.PlayPositionMode.Bottom, 0.0f, parentFieldObjectSize);

                createOrnaments.Add(gridTile);
            }

            gridTile.SetSequenceNameGridTile(fieldObjectName, isPlacable);
            gridTile.Play();            
        }
        
        /// <summary>
        /// Clearing the field lets the next PlayGridTile call build and register a new tile.
        /// </summary>
        public void StopGridTile()
        {
            if (gridTile != null)
            {
                gridTile.Destroy();
                gridTile = null;
            }
        }
        
        /// <summary>
        /// The plate is built once with a size one larger than the parent's, so a size of 3 gives
        /// 4. Every call then sets the name and level and replays it, so a level change needs only
        /// another call.
        /// </summary>
        public void PlayNamePlate(string fieldObjectName, int level)
        {
            if (namePlate == null)
            {
                string plateName = "buildingName";
                namePlate = Factory<MeshSimpleOrnament>.Create("ON_NAME_PLATE", parent);
                namePlate.Init(plateName, MeshSimpleOrnament.PlayPositionMode.Top, -60.0f, parentFieldObjectSize + 1.0f);

                createOrnaments.Add(namePlate);
            }
            
            namePlate.SetSequenceNamePlate(fieldObjectName, level);
            
            namePlate.Play();            
        }
        
        public void StopNamePlate()
        {
            if (namePlate != null)
            {
                namePlate.Destroy();
                namePlate = null;
            }
        }
    }
}
