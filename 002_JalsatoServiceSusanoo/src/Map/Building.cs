/*
 * Mirrors one building's native SusanooPlugin.MapObject snapshot onto Unity mesh objects and
 * effect players. A subclass calls the Init* helpers once. It starts with InitCommon, which caches
 * master data, and InitMeshBuilding, which creates the mesh every later child is created against.
 * After that the subclass calls the Update* helpers with a fresh MapObject on each update. Most
 * Update* helpers compare the incoming value with a cached prev* field and touch the mesh, gauges
 * or ornaments only when it differs. The state they share makes call order matter: isFloating, the
 * rug request flags, prevImprovementState and prevLevel are each written by one helper and read by
 * another.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
    public abstract class Building : FieldObject
    {
        //-  Property  -//
        protected uint fieldObjectId{get; private set;}
        /// <summary>
        /// Lwf name looked up from master data by fieldObjectId. It is the asset key handed to the
        /// shadow, the sheet, every effect player, the name plate and the grid tile.
        /// </summary>
        protected string fieldObjectName{get; private set;}
        /// <summary>
        /// Chooses the name prefix in InitMeshBuilding. It also decides whether move arrows and
        /// attack range rings are shown.
        /// </summary>
        protected MasterFieldObject.ObjectType fieldObjectType{get; private set;}
        /// <summary>
        /// Footprint size from master data. It feeds the draw priority coefficient and every effect
        /// player, time display and move arrow this class creates.
        /// </summary>
        protected byte fieldObjectSize{get; private set;}
        /// <summary>
        /// Bit flags tested in the resource helpers to choose between orb and materia figures.
        /// </summary>
        protected MasterFieldObject.Attribute fieldObjectAttribute{get; private set;}

        /// <summary>
        /// Last hp sent to the gauge. UpdateHp writes it only after ChangeHp runs, so an override
        /// still sees the old value here.
        /// </summary>
        protected int prevHp{get; private set;}
        /// <summary>
        /// Rotation index given to the mesh. InitRotation picks it at random; SetPrevRotation can
        /// overwrite it, but that does not turn the mesh.
        /// </summary>
        protected int prevRotation{get; private set;}
        protected int prevVolume{get; private set;}
        protected int prevRemainResource{get; private set;}
        /// <summary>
        /// Resource left in the facility. CalculateVolume uses it as the numerator, so it must be
        /// filled before InitVolume or UpdateVolume.
        /// </summary>
        protected int remainResource{get; private set;}
        /// <summary>
        /// Resource capacity, used as the volume divisor. A value of 0 makes the fill rate 0 rather
        /// than dividing by zero.
        /// </summary>
        protected int resourceCapacity{get; private set;}
        /// <summary>
        /// True when the facility's remainResource tracks materia and false when it tracks orb. It
        /// is fixed in InitResourceInfoForBattle and read back by the capacity lookup and
        /// SetRemainResourceForBattle.
        /// </summary>
        protected bool isMateriaResourceFacility{get; private set;}
        
        /// <summary>
        /// The mesh every child object is created against. It is null until InitMeshBuilding runs,
        /// so the rug, hp, effect player, position and animation helpers all require that call
        /// first.
        /// </summary>
        protected MeshBuilding building{get; private set;}
        /// <summary>
        /// Null unless the subclass calls InitBattleCommonEffectPlayer.
        /// </summary>
        protected BattleCommonEffectPlayer battleCommonEffectPlayer{get; private set;}
        /// <summary>
        /// Used by UpdateBalloon, UpdateIdleEffect, the improvement and selection helpers and
        /// InitImprovementStateForBattle, so any subclass that calls those helpers must run
        /// InitBuildingOrnamentPlayer first.
        /// </summary>
        protected BuildingOrnamentPlayer buildingOrnamentPlayer{get; private set;}
        /// <summary>
        /// Null unless InitTrapEffectPlayer is called. Destroy passes it to
        /// OrnamentPlayer.PlayerDestory either way.
        /// </summary>
        protected TrapEffectPlayer trapEffectPlayer{get; private set;}
        /// <summary>
        /// Shadow and sheet both stay null unless InitRugs runs; UpdateRugs checks each one for
        /// null before use.
        /// </summary>
        protected MeshShadow shadow{get; private set;}
        protected MeshSheet sheet{get; private set;}

        //-  Member  -//
        private SusanooPlugin.Animation prevAnimation;
        /// <summary>
        /// Alpha percent in the range 0 to 100. InitVisibility seeds it with 100, the same value
        /// UpdateVisibility falls back to when input is out of range.
        /// </summary>
        private int prevAlpha;
        /// <summary>
        /// Position last sent to building.Move.
        /// </summary>
        private Vector3 prevPosition = Vector3.zero;
        /// <summary>
        /// Fence flags for the two neighbouring cells last sent to ChangeFenceType.
        /// </summary>
        private bool prevExistLeftFence = false;
        private bool prevExistRightFence = false;
        /// <summary>
        /// Level last shown. UpdateLevel and UpdateSelectedOrFloatingStateForBuilding both compare
        /// obj.level with it. If UpdateLevel runs first in an update, the selection helper no
        /// longer sees the level change.
        /// </summary>
        private int prevLevel = 0;
        private int prevSight;
        /// <summary>
        /// Created in InitHp under the collider object. Destroy removes it on its own before the
        /// other children.
        /// </summary>
        private MeshHpGauge hpGauge = null;
        private ColliderProgramObject collider = null;
        /// <summary>
        /// True while building.Action is playing. PlayAction uses it so the mesh is told only about
        /// transitions.
        /// </summary>
        private bool isPlayAction = false;
        /// <summary>
        /// Id of the union flag currently applied. Init resets it to 0 so the next update always
        /// applies a flag. UpdateUnionFlag stores uint.MaxValue to mark that the plain "normal"
        /// flag was applied for a player outside a union.
        /// </summary>
        private uint unionFlagId = 0;
        /// <summary>
        /// True while the mesh is drawn with the floating priority offset. It lets UpdatePosition
        /// apply the offset once and undo it once.
        /// </summary>
        private bool setFloatingPosition = false;
        /// <summary>
        /// These four flags are one-update requests. UpdateTrapRugs and the improvement helpers set
        /// them, UpdateRugs acts on them and clears all four, so a request set after UpdateRugs
        /// waits for the next call.
        /// </summary>
        private bool isHideSheet = false;
        private bool isHideShadow = false;
        private bool isShowSheet = false;
        private bool isShowShadow = false;
        /// <summary>
        /// Soldier whose icon is shown during production or unit upgrade. While the state stays the
        /// same, an icon is swapped only when this differs from the current soldier.
        /// </summary>
        private uint prevSoldierFieldObjectId = 0;
        /// <summary>
        /// Countdown and gauge meshes. They are created lazily by CreateTimeDisplay, refreshed by
        /// UpdateTimeDisplay and destroyed and nulled by DeleteTimeDisplay.
        /// </summary>
        private MeshTime timeDisplay = null;
        private MeshTimeGauge timeGaugeDisplay = null;
        /// <summary>
        /// Selection or floating state last used to set up ornaments. Only a change in this value
        /// or in level rebuilds the arrows, name plate, ranges and grid tile.
        /// </summary>
        private SusanooPlugin.State prevObjectState;
        /// <summary>
        /// Set by UpdateSelectedOrFloatingStateForBuilding and read by UpdatePosition, so the
        /// selection helper must run first for the lift to happen in the same update.
        /// </summary>
        private bool isFloating = false;
        /// <summary>
        /// One arrow per diagonal direction. Each stays null until CreateMoveArrow makes it and
        /// returns to null in DeleteMoveArrow.
        /// </summary>
        private MeshMoveArrow moveArrowBL = null;
        private MeshMoveArrow moveArrowFL = null;
        private MeshMoveArrow moveArrowBR = null;
        private MeshMoveArrow moveArrowFR = null;

        //-  Protected Dependant  -//
        protected Jalsato.Service.Susanoo.UserData.Map.MapObject.State prevImprovementState{get; private set;}

        //-  Protected Method  -//
        protected void InitCommon(MapEngine mapEngine, ref SusanooPlugin.MapObject obj)
        {
            base.Init(mapEngine, ref obj);
            
            // Caches master data for this id. Every later Init* helper reads these properties, so
            // InitCommon must come before them.
            fieldObjectId = obj.fieldObjectId;
            fieldObjectName = MasterFieldObject.GetLwfNameById(obj.fieldObjectId);
            fieldObjectType = MasterFieldObject.GetObjectTypeById(obj.fieldObjectId);
            fieldObjectSize = MasterFieldObject.GetSizeById(obj.fieldObjectId);
            fieldObjectAttribute = MasterFieldObject.GetAttributeById(obj.fieldObjectId);
        }

        /// <summary>
        /// Builds the mesh name from a type prefix plus the numeric id. For example, a
        /// GENERAL_FACILITY with id 104000 becomes "GENERAL_104000". Any type not listed falls back
        /// to "OTHER_".
        /// </summary>
        protected void InitMeshBuilding(ref SusanooPlugin.MapObject obj)
        {
            string type;
            switch(fieldObjectType)
            {
            case MasterFieldObject.ObjectType.FENCE_FACILITY:
                type = "FENCE_";
                break;
            case MasterFieldObject.ObjectType.GENERAL_FACILITY:
                type = "GENERAL_";
                break;
            case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
                type = "RESOURCE_";
                break;
            case MasterFieldObject.ObjectType.ARTILLERY:
                type = "ARTILLEY_";
                break;
            case MasterFieldObject.ObjectType.NATURE_OBJECT:
                type = "NATURE_";
                break;
            case MasterFieldObject.ObjectType.DECORATION_OBJECT:
                type = "DECO_";
                break;
			case MasterFieldObject.ObjectType.TOMB_OBJECT:
				type = "TOMB_";
				break;
			case MasterFieldObject.ObjectType.TREASURE_OBJECT:
				type = "TREASURE_";
				break;
            default:
                type = "OTHER_";
                break;
            }

            // The mesh itself is created against the map root, not against another field object.
            // It is initialised from the same snapshot before any other helper moves or animates
            // it.
            building = Factory<MeshBuilding>.Create(type + obj.fieldObjectId, MapRootObject.Instance.gameObject);
            building.Init(ref obj);
        }

        /// <summary>
        /// Creates a shadow and a sheet keyed by the lwf name, then clears the pending show/hide
        /// requests so no stale request fires on the first UpdateRugs.
        /// </summary>
        protected void InitRugs(ref SusanooPlugin.MapObject obj)
        {
            // Depends on building, so InitMeshBuilding must already have run.
            shadow = Factory<MeshShadow>.Create("SHADOW", building.gameObject);
            shadow.Init(fieldObjectName);
            sheet = Factory<MeshSheet>.Create("SHEET", building.gameObject);
            sheet.Init(fieldObjectName);

            isHideSheet = false;
            isHideShadow = false;
            isShowSheet = false;
            isShowShadow = false;
        }

        /// <summary>
        /// The break effect is prepared here at creation so it is ready when the building is
        /// destroyed in battle.
        /// </summary>
        protected void InitBattleCommonEffectPlayer()
        {
            battleCommonEffectPlayer = new BattleCommonEffectPlayer(building.gameObject, fieldObjectName, fieldObjectSize);
            battleCommonEffectPlayer.InitBreak();
        }

        protected void InitBuildingOrnamentPlayer()
        {
            buildingOrnamentPlayer = new BuildingOrnamentPlayer(building.gameObject, fieldObjectName, fieldObjectSize);
        }

        protected void InitTrapEffectPlayer()
        {
            trapEffectPlayer = new TrapEffectPlayer(building.gameObject, fieldObjectName, fieldObjectSize);
        }

        /// <summary>
        /// Creates a collider bound to the mesh, then creates the hp gauge under the collider's
        /// object. Seeding prevHp with the current hp means UpdateHp reacts only to later changes.
        /// </summary>
        protected void InitHp(bool isDispable, ref SusanooPlugin.MapObject obj)
        {
            // The collider is what GetColliderGameObject returns, and Destroy removes it with
            // UnityEngine.Object.Destroy rather than FieldObject.GameObjectDestroy.
            collider = Factory<ColliderProgramObject>.Create("COLLIDER", building.gameObject);
            collider.Init(building, true);
            hpGauge = Factory<MeshHpGauge>.Create("HP_GAUGE", collider.gameObject);
            hpGauge.Init(isDispable, ref obj);

            prevHp = obj.hp;
        }

        protected void InitHit(MeshFieldObject parentObject, ref SusanooPlugin.MapObject obj)
        {
            // Fills the base class's hit field. Unlike the other children, it is created against
            // the caller's object rather than building.
            hit = Factory<HitProgramObject>.Create("HIT", parentObject.gameObject);
            hit.Init(parentObject, true);
        }

        /// <summary>
        /// Sets the draw priority coefficient from the footprint size and then places the mesh.
        /// Clearing setFloatingPosition makes the first UpdatePosition treat the building as
        /// resting on the ground.
        /// </summary>
        protected void InitPosition(ref SusanooPlugin.MapObject obj)
        {
            SetCoefficientOfPriority(fieldObjectSize);
            building.Move(obj.position, coefficientOfPriority);

            prevPosition = obj.position;
            setFloatingPosition = false;
        }

        protected void InitRotation(ref SusanooPlugin.MapObject obj)
        {
            // Unity's integer Random.Range excludes its upper bound, so the rotation is 1 to 48
            // inclusive. The snapshot does not affect it.
            prevRotation = UnityEngine.Random.Range(1, 49);
            building.ChangeRotation(prevRotation);
        }

        protected void InitSight(ref SusanooPlugin.MapObject obj)
        {
        }

        /// <summary>
        /// Reads remainResource and resourceCapacity, so it belongs after the resource init. If it
        /// runs before, both are 0, giving rate 0 and volume 1.
        /// </summary>
        protected void InitVolume(ref SusanooPlugin.MapObject obj)
        {
            prevVolume = CalculateVolume(ref obj);
            building.ChangeVolume(prevVolume);
        }
        
        /// <summary>
        /// Queries the plugin for the battle resource figures and decides whether this facility
        /// tracks materia or orb, then loads the matching capacity.
        /// </summary>
        protected void InitResourceInfoForBattle(ref SusanooPlugin.MapObject obj)
        {
            SusanooPlugin.ResourceStatus resourceStatus = new SusanooPlugin.ResourceStatus();
            // A negative return is logged and the code carries on with whatever resourceStatus
            // holds.
            if(SusanooPlugin.GetResourceStatus(obj.id, ref resourceStatus) < 0)
            {
                Jalsato.Ville.ErrorEngine.LogError("Failure SusanooPlugin.GetResourceStatus. ID = " + obj.id);
            }

            // A facility flagged for both resources is decided by the live status. With orb 0 it
            // tracks materia; with any nonzero orb it tracks orb. For example, orb 0 and materia
            // 500 gives remainResource 500 and materia. An orb-only facility always tracks orb,
            // and everything else tracks materia.
            MasterFieldObject.Attribute materiaOrbFacility = MasterFieldObject.Attribute.MateriaFacility | MasterFieldObject.Attribute.OrbFacility;
            if((fieldObjectAttribute & materiaOrbFacility) == materiaOrbFacility)
            {
                if(resourceStatus.orb == 0)
                {
                    remainResource = resourceStatus.materia;
                    isMateriaResourceFacility = true;
                }
                else
                {
                    remainResource = resourceStatus.orb;
                    isMateriaResourceFacility = false;
                }
            }
            else if((fieldObjectAttribute & MasterFieldObject.Attribute.OrbFacility) != 0)
            {
                remainResource = resourceStatus.orb;
                isMateriaResourceFacility = false;
            }
            else
            {
                remainResource = resourceStatus.materia;
                isMateriaResourceFacility = true;
            }

            // Must follow the branch above because the capacity lookup reads
            // isMateriaResourceFacility.
            InitResourceCapacityForBattle(ref obj);
        }
        
        private void InitResourceCapacityForBattle(ref SusanooPlugin.MapObject obj)
        {
            // The level is narrowed to ushort before the level master id is looked up.
            uint fieldObjectLevelMasterId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.fieldObjectId, (ushort)obj.level);

            // Resource type 0 is used for materia and 1 for orb in the capacity lookup.
            if(isMateriaResourceFacility)
            {
                resourceCapacity = (int)MasterFieldResourceLevel.GetCapacityByFieldObjectLevelIdAndType(fieldObjectLevelMasterId, 0);
            }
            else
            {
                resourceCapacity = (int)MasterFieldResourceLevel.GetCapacityByFieldObjectLevelIdAndType(fieldObjectLevelMasterId, 1);
            }  

            // A missing or nonpositive capacity is logged as a warning and replaced by 1000. With
            // that fallback, 460 remaining gives a rate of 46 in CalculateVolume.
            if(resourceCapacity <= 0)
            {
                Jalsato.Ville.ErrorEngine.LogWarning(string.Format("no master resource for fieldObjectId={0}, level={1}, setting 1000 for now.", obj.fieldObjectId, obj.level));                
                resourceCapacity = 1000;
            }
        }

        /// <summary>
        /// Stores the level before applying it, so UpdateLevel reacts only to later changes.
        /// </summary>
        protected void InitLevel(ref SusanooPlugin.MapObject obj)
        {
            prevLevel = obj.level;
            building.ChangeLevel(prevLevel);
        }

        /// <summary>
        /// Looks for fences on two neighbouring cells. Position components are truncated to int
        /// first, so (10.7, 5.2) checks cells (9, 5) and (10, 4).
        /// </summary>
        protected void InitFenceType(ref SusanooPlugin.MapObject obj)
        {
            prevExistLeftFence = SusanooPlugin.IsFence((int)obj.position.x - 1, (int)obj.position.y);
            prevExistRightFence = SusanooPlugin.IsFence((int)obj.position.x, (int)obj.position.y - 1);
            building.ChangeFenceType(prevExistLeftFence, prevExistRightFence);
        }

        /// <summary>
        /// Seeds prevAnimation with Idle, so a first UpdateAnimation that also reports Idle does
        /// not call Idle again.
        /// </summary>
        protected void InitAnimation()
        {
            building.Idle();
            prevAnimation = SusanooPlugin.Animation.Idle;
        }

        /// <summary>
        /// A trap already devastated in user data starts broken with prevAnimation Dead, and
        /// UpdateTrapAnimation then leaves it alone. Otherwise it starts idle.
        /// </summary>
        protected void InitTrapAnimation(ref SusanooPlugin.MapObject obj)
        {
            if(AnimalMain.Instance.UserData.IsMapObjectDevastated(obj.id))
            {
                building.BreakTrap();
                prevAnimation = SusanooPlugin.Animation.Dead;
            }
            else
            {
                InitAnimation();
            }
        }

        /// <summary>
        /// Clears the action flag so the first PlayAction(true) starts the action.
        /// </summary>
        protected void InitBuildingModeAnimation()
        {
            isPlayAction = false;
        }

        /// <summary>
        /// Only resets the cached alpha; the mesh is not touched here.
        /// </summary>
        protected void InitVisibility()
        {
            prevAlpha = 100;
		}

        /// <summary>
        /// In battle, a building caught mid-construction or mid-upgrade shows the upgrade effect
        /// once at load. No improvement state is recorded.
        /// </summary>
        protected void InitImprovementStateForBattle(ref SusanooPlugin.MapObject obj)
        {
            if(obj.state == SusanooPlugin.State.Building || obj.state == SusanooPlugin.State.Upgrading)
            {
				buildingOrnamentPlayer.PlayUpgrade(fieldObjectSize);
            }
        }

        /// <summary>
        /// Seeding Idle means the first UpdateImprovementStateForBuilding that reads a non-Idle
        /// state runs its full setup. An initial Idle triggers neither setup nor the completion
        /// effect.
        /// </summary>
        protected void InitImprovementStateForBuilding(ref SusanooPlugin.MapObject obj)
        {
            prevImprovementState = Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle;
            prevSoldierFieldObjectId = 0;
        }

        // いくつかの状態に関して、モデルやエフェクトの変化に利用される前提
        protected void InitSelectedOrFloatingStateForBuilding(ref SusanooPlugin.MapObject obj)
        {
            // With Idle seeded, a building that also starts Idle at an unchanged level gets no
            // ornament setup until its state or level changes.
            prevObjectState = SusanooPlugin.State.Idle;
            isFloating = false;
        }

        protected void InitUnionFlag(ref SusanooPlugin.MapObject obj)
        {
            // Clearing the id forces UpdateUnionFlag to apply a flag. A player outside a union
            // hits the uint.MaxValue branch and gets "normal"; a union member with a nonzero flag
            // id hits the union branch.
            unionFlagId = 0;
            UpdateUnionFlag(ref obj);
        }

        protected void InitUnionFlagForBattle(ref SusanooPlugin.MapObject obj)
        {
            // For battle the flag id comes from obj.typeSpecific. If that is also 0, the compare
            // in UpdateUnionFlagForBattle finds no change and no flag is applied.
            unionFlagId = 0;
            UpdateUnionFlagForBattle(ref obj);
        }

        /// <summary>
        /// Applies the player's own union flag to the mesh, calling ChangeUnionFlag only when the
        /// applied flag has to change.
        /// </summary>
        protected void UpdateUnionFlag(ref SusanooPlugin.MapObject obj)
        {
            // Lwfで処理するので細かくチェックします

            string lwfName;
            // For a union member the flag is reapplied only when the flag field object id differs
            // from the one already applied.
            if(AnimalMain.Instance.UserData.PlayerHasJoinedUnion())
            {
                uint flagId = AnimalMain.Instance.UserData.GetPlayerUnionFlagFieldObjectId();
                if(unionFlagId != flagId)
                {
                    // Lwfで処理するので細かくチェックします
                    unionFlagId = flagId;
                    lwfName = AnimalMain.Instance.UserData.GetPlayerUnionFlagNameLwf();
                    // A missing lwf name is logged and replaced with "normal", so the mesh still
                    // gets a flag.
                    if(lwfName == null)
                    {   // 許容できます
                        Jalsato.Ville.ErrorEngine.LogError("Union flag lwf name not found. field object id = " + unionFlagId);
                        lwfName = "normal";
                    }

                    building.ChangeUnionFlag(lwfName);
                }
            }
            else if(unionFlagId != uint.MaxValue)
            {
                // uint.MaxValue marks that "normal" is shown, so later updates outside a union
                // skip this branch.
                unionFlagId = uint.MaxValue;
                lwfName = "normal";
                building.ChangeUnionFlag(lwfName);
            }
        }

        /// <summary>
        /// In battle, obj.typeSpecific carries the flag id. The cached uint is compared as int so
        /// the signed field can be matched directly.
        /// </summary>
        protected void UpdateUnionFlagForBattle(ref SusanooPlugin.MapObject obj)
        {
            if((int)unionFlagId != obj.typeSpecific)
            {
                // Lwfで処理するので細かくチェックします
                unionFlagId = (uint)obj.typeSpecific;
                string lwfName = "normal";
                // A zero id keeps "normal". A nonzero id is looked up in the union flag master,
                // and an empty name there also falls back to "normal".
                if(obj.typeSpecific != 0)
                {
                    lwfName = MasterUnionFlag.GetNameLwfById(unionFlagId);
                    if(lwfName == string.Empty)
                    {   // 許容できます
                        lwfName = "normal";
                    }
                }
                building.ChangeUnionFlag(lwfName);
            }
        }

        /// <summary>
        /// On an hp change the gauge is updated first, then the virtual ChangeHp hook runs, and
        /// only then is prevHp overwritten.
        /// </summary>
        protected void UpdateHp(ref SusanooPlugin.MapObject obj)
        {
            if(obj.hp != prevHp)
            {
                hpGauge.ChangeHp(obj.hp);
                ChangeHp(ref obj);
                
                prevHp = obj.hp;
            }
        }

        /// <summary>
        /// Moves the mesh when the snapshot position changes, or lifts it once when floating
        /// starts. Floating subtracts 500 from the priority coefficient.
        /// </summary>
        protected void UpdatePosition(ref SusanooPlugin.MapObject obj)
        {
            // The floating test lets a building that just started floating be lifted even if its
            // position has not changed.
            if((isFloating && !setFloatingPosition) || obj.position != prevPosition)
            {
                // 座標を浮いた座標にずらす場合
                float coefficientOfPriorityValue = coefficientOfPriority;
                if(isFloating)
                {
                    // setFloatingPosition blocks this lift from firing again each update while the
                    // building keeps floating.
                    coefficientOfPriorityValue -= 500;
                    setFloatingPosition = true;
                }

                building.Move(obj.position, coefficientOfPriorityValue);
                
                prevPosition = obj.position;
            }
            else if(!isFloating && setFloatingPosition)
            {
                // When floating ends at an unchanged position, this branch puts the mesh back at
                // the normal coefficient and clears the lift flag.
                building.Move(obj.position, coefficientOfPriority);
                
                prevPosition = obj.position;
                setFloatingPosition = false;
            }
        }

        /// <summary>
        /// obj.typeSpecific is read as an alpha percent here. For example, 40 sets the mesh to 40,
        /// while 150 or -5 is logged and replaced with 100.
        /// </summary>
        protected void UpdateVisibility(ref SusanooPlugin.MapObject obj)
        {
            if(obj.typeSpecific != prevAlpha)
            {
                prevAlpha = obj.typeSpecific;
                if(prevAlpha < 0 || 100 < prevAlpha)
                {
                    Jalsato.Ville.ErrorEngine.LogError("Alpha is less 0 or over 100. ID = " + obj.id);
                    prevAlpha = 100;
                }
                
                building.ChangeAlpha(prevAlpha);
            }
        }

        protected void UpdateSight(ref SusanooPlugin.MapObject obj)
        {
        }

        /// <summary>
        /// Volume is skipped once the building is Dead so the broken model keeps its last volume.
        /// </summary>
        protected void UpdateVolume(ref SusanooPlugin.MapObject obj)
        {
            // をガード
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            // Uses the cached remainResource and resourceCapacity. They must be refreshed first by
            // UpdateResourceInfoForBuilding or SetRemainResourceForBattle, or the volume never
            // changes.
            int volume = CalculateVolume(ref obj);
            
            if(volume != prevVolume)
            {
                building.ChangeVolume(volume);

                prevVolume = volume;
            }
        }

        /// <summary>
        /// Outside battle, both figures are re-read from user data on every call with no change
        /// check. It skips Dead buildings like the other updates.
        /// </summary>
        protected void UpdateResourceInfoForBuilding(ref SusanooPlugin.MapObject obj)
        {
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            uint resource;
            uint capacity;

            // Any facility with the orb flag reads orb info here, including one also flagged for
            // materia. isMateriaResourceFacility is not consulted.
            if((fieldObjectAttribute & MasterFieldObject.Attribute.OrbFacility) != 0)
            {
                AnimalMain.Instance.UserData.GetOrbInfo(obj.id, out resource, out capacity);
            }
            else
            {
                AnimalMain.Instance.UserData.GetMateriaInfo(obj.id, out resource, out capacity);
            }
            // The unsigned user-data values are cast to int before being stored.
            remainResource = (int)resource;
            resourceCapacity = (int)capacity;
        }

        /// <summary>
        /// A Dead building keeps its last level model.
        /// </summary>
        protected void UpdateLevel(ref SusanooPlugin.MapObject obj)
        {
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            if(obj.level != prevLevel)
            {
                building.ChangeLevel(obj.level);

                prevLevel = obj.level;
            }
        }

        protected void UpdateFenceType(ref SusanooPlugin.MapObject obj)
        {
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            bool existLeftFence, existRightFence;

            // ビルド中はflaseで固定したい
            if(obj.state == SusanooPlugin.State.FloatingButtonCanPlace ||
               obj.state == SusanooPlugin.State.FloatingButtonCannotPlace ||
               obj.state == SusanooPlugin.State.FloatingCannotPlace ||
               obj.state == SusanooPlugin.State.FloatingCanPlace)
            {

                // While the building is being dragged, both fence flags are forced to false
                // regardless of neighbours.
                existLeftFence = false;
                existRightFence = false;
            }
            else
            {
                // Same cell offsets as InitFenceType: x-1 on the left, y-1 on the right.
                existLeftFence = SusanooPlugin.IsFence((int)obj.position.x - 1, (int)obj.position.y);
                existRightFence = SusanooPlugin.IsFence((int)obj.position.x, (int)obj.position.y - 1);
            }

            // ChangeFenceType is called only when either side differs from the last state sent.
            if(existLeftFence != prevExistLeftFence ||
               existRightFence != prevExistRightFence)
            {
                building.ChangeFenceType(existLeftFence, existRightFence);

                prevExistLeftFence = existLeftFence;
                prevExistRightFence = existRightFence;
            }
        }

        /// <summary>
        /// Carries out the pending shadow and sheet requests. A hide request wins when hide and
        /// show are both set in the same update.
        /// </summary>
        protected void UpdateRugs(ref SusanooPlugin.MapObject obj)
        {
            // モデルと同じタイミングで出さないと
            if(sheet != null)
            {
                if(isHideSheet)
                {
                    sheet.Disappear();
                }
                else if(isShowSheet)
                {
                    sheet.Appear();
                }
            }
            if(shadow != null)
            {
                if(isHideShadow)
                {
                    shadow.Disappear();
                }
                else if(isShowShadow)
                {
                    shadow.Appear();
                }
            }

            // All requests are cleared even when the rug they target is null, so each request
            // lasts exactly one call.
            isHideSheet = false;
            isHideShadow = false;
            isShowSheet = false;
            isShowShadow = false;
        }

        /// <summary>
        /// Only records requests; the change shows when UpdateRugs next runs.
        /// </summary>
        protected void UpdateTrapRugs(ref SusanooPlugin.MapObject obj)
        {
            if(obj.animation == SusanooPlugin.Animation.Hide)
            {
                isHideSheet = true;
                isHideShadow = true;
            }
            else
            {
                isShowSheet = true;
                isShowShadow = true;
            }
        }

        /// <summary>
        /// Shows or hides the status balloon for a few specific facility ids. Each branch plays one
        /// balloon and stops its paired alternative, so at most one of a pair is left playing. Ids
        /// not listed are ignored.
        /// </summary>
        protected void UpdateBalloon(ref SusanooPlugin.MapObject obj)
        {
            // をガード
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            switch(obj.fieldObjectId)
            {
                case 103000: // 資源採掘場
                    // The materia balloon needs three things: balloons allowed, user data saying a
                    // balloon appears, and the full mine not already tapped. Otherwise both the
                    // normal and max variants are stopped.
                    if(CanAppearBalloon(ref obj) && AnimalMain.Instance.UserData.AppearBalloon(obj.id) && !AnimalMain.Instance.UserData.IsTappedFullMateriaMine(obj.id))
                    {
                        // A full storage or a full mine switches to the max variant of the
                        // balloon.
                        if(AnimalMain.Instance.UserData.IsMateriaStorageFull() || AnimalMain.Instance.UserData.IsMateriaMineFull(obj.id))
                        {
                            buildingOrnamentPlayer.PlayBalloonMateriaMax(obj.id);
                            buildingOrnamentPlayer.StopBalloonMateria();
                        }
                        else
                        {
                            buildingOrnamentPlayer.PlayBalloonMateria(obj.id);
                            buildingOrnamentPlayer.StopBalloonMateriaMax();
                        }
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopBalloonMateria();
                        buildingOrnamentPlayer.StopBalloonMateriaMax();
                    }

                break;
                case 104000: // 兵舎
                    if(CanAppearBalloon(ref obj))
                    {
                        // The idle check comes first, so a barrack that is idle shows the make
                        // balloon even if the ready-but-no-gate test would also hold.
                        if(AnimalMain.Instance.UserData.IsBarrackIdle(obj.id))
                        {
                            buildingOrnamentPlayer.PlayBalloonMake();
                            buildingOrnamentPlayer.StopBalloonMax();
                        }
                        else if(AnimalMain.Instance.UserData.IsBarrackReadyButNoGate(obj.id))
                        {
                            buildingOrnamentPlayer.PlayBalloonMax();
                            buildingOrnamentPlayer.StopBalloonMake();
                        }
                        else
                        {
                            buildingOrnamentPlayer.StopBalloonMax();
                            buildingOrnamentPlayer.StopBalloonMake();
                        }
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopBalloonMax();
                        buildingOrnamentPlayer.StopBalloonMake();
                    }
                break;
                case 106000: // 訓練場
                    // The training balloon needs balloons allowed and the training center idle;
                    // otherwise it is stopped.
                    if(CanAppearBalloon(ref obj) && AnimalMain.Instance.UserData.IsTrainingCenterIdle())
                    {
                        buildingOrnamentPlayer.PlayBalloonTraining();
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopBalloonTraining();
                    }
                break;
                case 105000: // 城門
                    // The gate's max balloon shows only when balloons are allowed and the gate
                    // reports full.
                    if(CanAppearBalloon(ref obj) && AnimalMain.Instance.UserData.IsGateFull())
                    {
                        buildingOrnamentPlayer.PlayBalloonMax();
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopBalloonMax();
                    }
                break;
                case 108000: // 鍛冶屋
                    if(CanAppearBalloon(ref obj))
                    {
                        if(AnimalMain.Instance.UserData.IsBlackSmithIdle(obj.id))
                        {
                            // An idle blacksmith shows the rune balloon when a broken rune is
                            // equipped and the repair balloon otherwise. A busy blacksmith shows
                            // neither.
                            if(AnimalMain.Instance.UserData.IsEquipBrokenRune())
                            {
                                buildingOrnamentPlayer.PlayBalloonRune(obj.id);
                                buildingOrnamentPlayer.StopBalloonRepair();
                            }
                            else
                            {
                                buildingOrnamentPlayer.PlayBalloonRepair();
                                buildingOrnamentPlayer.StopBalloonRune();
                            }
                        }
                        else
                        {
                            buildingOrnamentPlayer.StopBalloonRepair();
                            buildingOrnamentPlayer.StopBalloonRune();
                        }
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopBalloonRepair();
                        buildingOrnamentPlayer.StopBalloonRune();
                    }
                break;
            }
        }
        
        /// <summary>
        /// Blocks balloons while the building is selected or floating, or while an improvement such
        /// as an upgrade is in progress.
        /// </summary>
        private bool CanAppearBalloon(ref SusanooPlugin.MapObject obj)
        {
            bool result = true;
            // prevImprovementState is whatever UpdateImprovementStateForBuilding last stored, so
            // calling this before that helper in the same update uses the previous update's state.
            if(obj.state == SusanooPlugin.State.Selected ||
               obj.state == SusanooPlugin.State.FloatingButtonCanPlace ||
               obj.state == SusanooPlugin.State.FloatingButtonCannotPlace ||
               obj.state == SusanooPlugin.State.FloatingCannotPlace ||
               obj.state == SusanooPlugin.State.FloatingCanPlace ||
               prevImprovementState != Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Plays looping idle ornaments for a few facility ids while user data reports the object
        /// idle, and stops them otherwise. Dead buildings are skipped.
        /// </summary>
        protected void UpdateIdleEffect(ref SusanooPlugin.MapObject obj)
        {
            // をガード
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            switch(obj.fieldObjectId)
            {
                case 107000: // 君主邸
                    // 君主UIが出て無いとき
                    if(AnimalMain.Instance.UserData.IsMapObjectIdle(obj.id))
                    {   // 君主UIが出ていないとき
                        // A lord id of 0 stops the ornament. Otherwise the lord's master
                        // typeSpecific byte selects the idle variant, and a zero byte is logged
                        // and stops it.
                        uint lordFieldObjectId = AnimalMain.Instance.UserData.GetLordIdForLordSquare(obj.id);
                        if(lordFieldObjectId != 0)
                        {
                            byte typeSpecific = MasterFieldObject.GetTypeSpecificById(lordFieldObjectId);
                            if(typeSpecific != 0)
                            {
                                buildingOrnamentPlayer.PlayLordSquareIdle(typeSpecific);
                            }
                            else
                            {
                                Jalsato.Ville.ErrorEngine.LogError("No TypeSpecific data. ID = " + lordFieldObjectId);
                                buildingOrnamentPlayer.StopLordSquareIdle();
                            }
                        }
                        else
                        {
                            buildingOrnamentPlayer.StopLordSquareIdle();
                        }
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopLordSquareIdle();
                    }
                break;
                case 102000: // オーブ貯蔵庫
                    if(AnimalMain.Instance.UserData.IsMapObjectIdle(obj.id))
                    {// 画面上に建物が表示されていないとき
                        // A volume of 2 or more means CalculateVolume saw some resource left or a
                        // rate of at least 46. The storage idle ornament only plays then.
                        if(prevVolume >= 2)
                        {
                            buildingOrnamentPlayer.PlayOrbStorageIdle();
                        }
                        else
                        {
                            buildingOrnamentPlayer.StopOrbStorageIdle();
                        }
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopOrbStorageIdle();
                    }
                break;
                case 103000: // 資源採掘場
                    if(AnimalMain.Instance.UserData.IsMapObjectIdle(obj.id))
                    {
                        buildingOrnamentPlayer.PlayMateriaMineIdle();
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopMateriaMineIdle();
                    }
                break;
                case 105000: // 城門
                    if(AnimalMain.Instance.UserData.IsMapObjectIdle(obj.id))
                    {
                        buildingOrnamentPlayer.PlayGateIdle();
                    }
                    else
                    {
                        buildingOrnamentPlayer.StopGateIdle();
                    }
                break;
            }
        }

        /// <summary>
        /// While user data marks the trap devastated, BreakTrap is called only on the first update
        /// that sees it. Otherwise normal animation handling applies.
        /// </summary>
        protected void UpdateTrapAnimation(ref SusanooPlugin.MapObject obj)
        {
            if(AnimalMain.Instance.UserData.IsMapObjectDevastated(obj.id))
            {
                if(prevAnimation != SusanooPlugin.Animation.Dead)
                {
                    building.BreakTrap();
                    prevAnimation = SusanooPlugin.Animation.Dead;
                }
            }
            else
            {
                UpdateAnimation(ref obj);
            }
        }

        protected void UpdateAnimation(ref SusanooPlugin.MapObject obj)
        {
            // Only a change of animation reaches the switch, so each clip starts once per
            // transition rather than on every update.
            if(obj.animation != prevAnimation)
            {
                // SE再生処理は別の場所で行います
                switch(obj.animation)
                {
                case SusanooPlugin.Animation.Dead:
                    Break(ref obj);
                    break;
                case SusanooPlugin.Animation.Prepare:
                    Prepare();
                    break;
                // Both attack variants go to the same virtual Attack hook. Any animation not
                // listed is treated as Idle.
                case SusanooPlugin.Animation.Attack1:
                case SusanooPlugin.Animation.Attack2:
                    Attack(ref obj);
                    break;
                case SusanooPlugin.Animation.Hide:
                    building.Hide();
                    break;
                case SusanooPlugin.Animation.Idle:
                default:
                    Idle();
                    break;
                }

                prevAnimation = obj.animation;
            }
        }

        /// <summary>
        /// Runs the building's working animation while the facility is busy. For 109000 busy means
        /// typeSpecific is 0; for the other listed ids it means the facility is not idle.
        /// </summary>
        protected void UpdateBuildingModeAnimation(ref SusanooPlugin.MapObject obj)
        {
            // をガード
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            switch(obj.fieldObjectId)
            {
                case 109000: // キャッスル
                    PlayAction(obj.typeSpecific == 0);
                break;
                case 104000: // 兵舎
                    PlayAction(AnimalMain.Instance.UserData.IsBarrackIdle(obj.id) == false);
                break;
                case 106000: // 訓練場
                    PlayAction(AnimalMain.Instance.UserData.IsTrainingCenterIdle() == false);
                break;
                case 108000: // 鍛冶屋
                    PlayAction(AnimalMain.Instance.UserData.IsBlackSmithIdle(obj.id) == false);
                break;
            }
        }

        /// <summary>
        /// Switches the mesh between Action and Idle only on a transition, then records the
        /// requested state either way.
        /// </summary>
        private void PlayAction(bool isAction)
        {
            if(isAction != isPlayAction)
            {
                if(isAction)
                {
                    building.Action();
                }
                else
                {
                    building.Idle();
                }
            }
            // 結果の書き込み
            isPlayAction = isAction;
        }

        //-  Protected Virtual Method  -//
        protected virtual void ChangeHp(ref SusanooPlugin.MapObject obj)
        {
        }

        /// <summary>
        /// Default break animation; subclasses can add effects by overriding.
        /// </summary>
        protected virtual void Break(ref SusanooPlugin.MapObject obj)
        {
            building.Break();
        }

        /// <summary>
        /// Empty by default. A subclass that needs rotation updates supplies its own logic,
        /// possibly using SetPrevRotation.
        /// </summary>
        protected virtual void UpdateRotation(ref SusanooPlugin.MapObject obj)
        {
        }

        /// <summary>
        /// Hook for the Prepare animation; it does nothing by default.
        /// </summary>
        protected virtual void Prepare()
        {
        }

        /// <summary>
        /// Plays Attack1 for both Attack1 and Attack2 unless a subclass overrides it.
        /// </summary>
        protected virtual void Attack(ref SusanooPlugin.MapObject obj)
        {
            building.Attack1();
        }

        /// <summary>
        /// Also reached by any animation value UpdateAnimation does not list.
        /// </summary>
        protected virtual void Idle()
        {
            building.Idle();
        }

        //-  Private Method  -//
        private int CalculateVolume(ref SusanooPlugin.MapObject obj)
        {
            // ボリュームをセット
            int resourceRate = resourceCapacity == 0 ? 0 : (int)remainResource * 100 / (int)resourceCapacity;

            // The fill rate is an integer percent with truncation. At 91 or more the volume is 4;
            // at 46 to 90 it is 3; below that it is 2 if anything remains and 1 if nothing does.
            // With capacity 1000: 950 gives 4, 460 gives 3, 450 gives 2, and 0 gives 1.
            int volume = 1;
            if(resourceRate >= 91)
            {
                volume = 4;
            }
            else if(resourceRate >= 46)
            {
                volume = 3;
            }
            else if(remainResource > 0)
            {
                volume = 2;
            }

            return volume;
        }
        /// <summary>
        /// Refreshes only the remaining amount from the plugin during battle, using the resource
        /// type chosen in InitResourceInfoForBattle, so that init must have run. Failure is logged
        /// and whatever resourceStatus holds is used.
        /// </summary>
        protected void SetRemainResourceForBattle(ref SusanooPlugin.MapObject obj)
        {
            SusanooPlugin.ResourceStatus resourceStatus = new SusanooPlugin.ResourceStatus();
            if(SusanooPlugin.GetResourceStatus(obj.id, ref resourceStatus) < 0)
            {
                Jalsato.Ville.ErrorEngine.LogError("Failure SusanooPlugin.GetResourceStatus. ID = " + obj.id);
            }

            if(isMateriaResourceFacility)
            {
                remainResource = resourceStatus.materia;
            }
            else
            {
                remainResource = resourceStatus.orb;
            }
        }

        // ボリューム演算用の値
        protected void SetPrevRemainResource(int remain)
        {
            // Only stores the value; nothing in the volume path here recomputes from it.
            prevRemainResource = remain;
        }

        /// <summary>
        /// Stores the rotation without calling ChangeRotation on the mesh.
        /// </summary>
        protected void SetPrevRotation(int rotation)
        {
            prevRotation = rotation;
        }

        // バトルUIが表示されたとき呼び出す
        protected void SetNonAnimationUpdateMode()
        {
            // Passes the non-animation update mode straight to the mesh.
            building.SetNonAnimationUpdateMode();
        }

        //-  Public Method  -//
        public override bool IsBuilding()
        {
            return true;
        }

        /// <summary>
        /// Returns the map root instead of null when the mesh does not exist yet, so callers always
        /// get a GameObject.
        /// </summary>
        public override GameObject GetGameObject()
        {
            if(building != null)
            {
                return building.gameObject;
            }
            else
            {   // 例外. deactivateはできないので、ルートを返しています
                return MapRootObject.Instance.gameObject;
            }
        }

        /// <summary>
        /// Same fallback for the collider before InitHp has run.
        /// </summary>
        public override GameObject GetColliderGameObject()
        {
            if(collider != null)
            {
                return collider.gameObject;
            }
            else
            {   // 例外. deactivateはできないので、ルートを返しています
                return MapRootObject.Instance.gameObject;
            }
        }

        public override uint GetFieldObjectId()
        {
            return fieldObjectId;
        }

        public override string GetFieldObjectName()
        {
            return fieldObjectName;
        }

        public override MasterFieldObject.ObjectType GetFieldObjectType()
        {
            return fieldObjectType;
        }

        public override byte GetFieldObjectSize()
        {
            return fieldObjectSize;
        }

        /// <summary>
        /// Returns null before InitMeshBuilding.
        /// </summary>
        public override MeshGameObject GetMeshGameObject()
        {
            return building;
        }

        /// <summary>
        /// Safe to call before the mesh exists; it does nothing then.
        /// </summary>
        public override void Disappear()
        {
            if(building != null)
            {
                building.Disappear();
            }
        }

        /// <summary>
        /// Tears down the children this class created, then the effect players, then the base
        /// object.
        /// </summary>
        public override void Destroy()
        {
            FieldObject.GameObjectDestroy(hpGauge);
            // The collider is removed with UnityEngine.Object.Destroy, which destroys only the
            // given component rather than its GameObject. The hp gauge under it was already
            // removed one step earlier.
            UnityEngine.Object.Destroy(collider);
            FieldObject.GameObjectDestroy(shadow);
            FieldObject.GameObjectDestroy(sheet);
            FieldObject.GameObjectDestroy(building);
            OrnamentPlayer.PlayerDestory(battleCommonEffectPlayer);
            OrnamentPlayer.PlayerDestory(buildingOrnamentPlayer);
            OrnamentPlayer.PlayerDestory(trapEffectPlayer);
            // base.Destroy runs last, after every child created here is gone.
            base.Destroy();
        }

#region level ups/ repairs/ recruiting
        //-  Protected Method  -//
        protected void UpdateImprovementStateForBuilding(ref SusanooPlugin.MapObject obj)
        {
            // Death is buildings that have been bashed down (isVisit)
            if(obj.animation == SusanooPlugin.Animation.Dead)
            {
                return;
            }

            Jalsato.Service.Susanoo.UserData.Map.MapObject.State improvement;
            int completeTime;
            int achievementPercent;
            // Reads the current improvement state together with the remaining time and percent
            // complete. Both are used for the timer displays in either branch below.
            AnimalMain.Instance.UserData.GetBuildingState(obj.id, out improvement, out completeTime, out achievementPercent);

            uint soldierFieldObjectId = 0;
            string lwfName = string.Empty;
            // A state change runs the one-time setup for the new state. An unchanged non-Idle
            // state only refreshes the soldier icon and the timers.
            if(prevImprovementState != improvement)
            {
                switch(improvement)
                {
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle:
                    // Returning to Idle shows the mesh, stops all improvement ornaments and
                    // deletes the timers.
                    ImprovementStateIsNotBuilding();

                    buildingOrnamentPlayer.StopLordLevelUp();
                    buildingOrnamentPlayer.StopUpgrade();
                    buildingOrnamentPlayer.StopSoldierIcon();

                    DeleteTimeDisplay();

                    // The completion effect plays only when leaving a real improvement. Upgrading
                    // to Idle plays it, but Removing to Idle does not.
                    if(prevImprovementState != Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle &&
                       prevImprovementState != Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Removing)
                    {
                        buildingOrnamentPlayer.PlayComplete(obj.id);
                    }

                    prevSoldierFieldObjectId = 0;

                break;
                // New construction hides the finished model and its shadow while the upgrade
                // effect and timers show.
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Building:
                    ImprovementStateIsBuilding();

                    buildingOrnamentPlayer.PlayUpgrade(fieldObjectSize);

                    CreateTimeDisplay(completeTime, achievementPercent, improvement);
                break;
                // An upgrade keeps the model visible and drops any soldier icon left from
                // production.
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Upgrading:
                    ImprovementStateIsNotBuilding();

                    buildingOrnamentPlayer.PlayUpgrade(fieldObjectSize);

                    buildingOrnamentPlayer.StopSoldierIcon();

                    CreateTimeDisplay(completeTime, achievementPercent, improvement);
                break;
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Removing:
                    ImprovementStateIsNotBuilding();

                    buildingOrnamentPlayer.PlayUpgrade(fieldObjectSize);
                    CreateTimeDisplay(completeTime, achievementPercent, improvement);
                break;
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Repairing:
                    ImprovementStateIsNotBuilding();
                    CreateTimeDisplay(completeTime, achievementPercent, improvement);
                break;
                // Looks up the soldier being produced and shows its icon by lwf name. An unknown
                // soldier is logged and shows no icon, but its id is still recorded so the log
                // does not repeat each update.
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.SoldierProducing:
                    ImprovementStateIsNotBuilding();
                    soldierFieldObjectId = AnimalMain.Instance.UserData.GetSoldierProducing(obj.id);
                    lwfName = MasterFieldObject.GetLwfNameById(soldierFieldObjectId);
                    if(lwfName != string.Empty)
                    {
                        buildingOrnamentPlayer.PlaySoldierIcon(lwfName);
                    }
                    else
                    {
                        Jalsato.Ville.ErrorEngine.LogError("Not found : producing soldier. ID = " + soldierFieldObjectId);
                    }

                    prevSoldierFieldObjectId = soldierFieldObjectId;

                    CreateTimeDisplay(completeTime, achievementPercent, improvement);
                break;
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.UnitUpgrading:
                    ImprovementStateIsNotBuilding();
                    // Unit upgrades at 107000 show the lord level-up effect. Other facilities show
                    // the icon of the soldier being upgraded.
                    if(obj.fieldObjectId == 107000)
                    {   // Player use lord square
                        buildingOrnamentPlayer.PlayLordLevelUp(fieldObjectSize);
                    }
                    else
                    {   // Player use soldier facility
                        soldierFieldObjectId = AnimalMain.Instance.UserData.GetSoldierUpgrading();
                        lwfName = MasterFieldObject.GetLwfNameById(soldierFieldObjectId);
                        if(lwfName != string.Empty)
                        {
                            buildingOrnamentPlayer.PlaySoldierIcon(lwfName);
                        }
                        else
                        {
                            Jalsato.Ville.ErrorEngine.LogError("Not found : producing soldier. ID = " + soldierFieldObjectId);
                        }

                        prevSoldierFieldObjectId = soldierFieldObjectId;
                    }

                    CreateTimeDisplay(completeTime, achievementPercent, improvement);
                break;
                // Restoring clears ornaments and timers like Idle but never plays the completion
                // effect.
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Restoring:
                    ImprovementStateIsNotBuilding();

                    buildingOrnamentPlayer.StopLordLevelUp();
                    buildingOrnamentPlayer.StopUpgrade();
                    buildingOrnamentPlayer.StopSoldierIcon();

                    DeleteTimeDisplay();

                    prevSoldierFieldObjectId = 0;
                break;
                }

                // Recorded after the switch, so the Idle case above could still see the state
                // being left.
                prevImprovementState = improvement;
            }
            else if(improvement != Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle)
            {
                // During production the icon is swapped only when the soldier in production
                // changes. It uses ChangeSoldierIcon rather than playing the icon again.
                if(improvement == Jalsato.Service.Susanoo.UserData.Map.MapObject.State.SoldierProducing)
                {
                    soldierFieldObjectId = AnimalMain.Instance.UserData.GetSoldierProducing(obj.id);
                    if(prevSoldierFieldObjectId != soldierFieldObjectId)
                    {
                        lwfName = MasterFieldObject.GetLwfNameById(soldierFieldObjectId);
                        if(lwfName != string.Empty)
                        {
                            buildingOrnamentPlayer.ChangeSoldierIcon(lwfName);
                        }
                        else
                        {
                            Jalsato.Ville.ErrorEngine.LogError("Not found : producing soldier. ID = " + soldierFieldObjectId);
                        }

                        prevSoldierFieldObjectId = soldierFieldObjectId;
                    }
                }

                // Keeps the countdown and gauge in step with user data while the state stays the
                // same.
                UpdateTimeDisplay(completeTime, achievementPercent);
            }
        }

        //-  Private Method  -//
        private void ImprovementStateIsBuilding()
        {
            // The shadow request takes effect at the next UpdateRugs, so the model and the shadow
            // can vanish in different updates if UpdateRugs already ran.
            building.InVisible();
            isHideShadow = true;
        }

        private void ImprovementStateIsNotBuilding()
        {
            // Requests the shadow back; a hide request set in the same update would still win in
            // UpdateRugs.
            building.Visible();
            isShowShadow = true;
        }

        private void CreateTimeDisplay(int completeTime, int achievementPercent, Jalsato.Service.Susanoo.UserData.Map.MapObject.State state)
        {
            // No timers are created in visit mode. UpdateTimeDisplay and DeleteTimeDisplay then
            // find null and do nothing.
            if(AnimalMain.Instance.UserData.IsVisitMode())
            {   // 訪問時は作らない
                return;
            }

            // Existing displays are reused, so moving straight from one timed state to another
            // keeps the gauge label chosen at creation.
            if(timeDisplay == null)
            {
                timeDisplay = Factory<MeshTime>.Create("TIME", building.gameObject);
                timeDisplay.Init(fieldObjectSize);
                timeDisplay.ChangeSecond(completeTime);
            }

            if(timeGaugeDisplay == null)
            {
                // The gauge label defaults to level-up. Repairing uses the hit point label and
                // SoldierProducing uses the training label.
                string lable = "levelUpGauge";
                switch(state)
                {
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Repairing:
                    lable = "hitPointGauge";
                    break;
                case Jalsato.Service.Susanoo.UserData.Map.MapObject.State.SoldierProducing:
                    lable = "trainingGauge";
                    break;
                }

                timeGaugeDisplay = Factory<MeshTimeGauge>.Create("TIME_GAUGE", building.gameObject);
                timeGaugeDisplay.Init(fieldObjectSize, lable);
                timeGaugeDisplay.UpdateGauge(achievementPercent);
            }
        }


        /// <summary>
        /// Only refreshes displays that exist; it never creates them.
        /// </summary>
        private void UpdateTimeDisplay(int completeTime, int achievementPercent)
        {
            if(timeDisplay != null)
            {
                timeDisplay.ChangeSecond(completeTime);

            }

            if(timeGaugeDisplay != null)
            {
                timeGaugeDisplay.UpdateGauge(achievementPercent);
            }
        }

        /// <summary>
        /// Destroys and nulls both displays, so the next timed state builds fresh ones with the
        /// right label.
        /// </summary>
        private void DeleteTimeDisplay()
        {
            if(timeDisplay != null)
            {
                timeDisplay.Destroy();
                timeDisplay = null;
            }

            if(timeGaugeDisplay != null)
            {
                timeGaugeDisplay.Destroy();
                timeGaugeDisplay = null;
            }
        }
#endregion

#region selected/ floatibg states
        /// <summary>
        /// The mesh gets its selected, floating or plain state on every call. The arrows, name
        /// plate, ranges and grid tile are rebuilt only when the state or the level changes.
        /// </summary>
        protected void UpdateSelectedOrFloatingStateForBuilding(ref SusanooPlugin.MapObject obj)
        {
            if(obj.state == SusanooPlugin.State.Selected)
            {
                Selected();
            }
            else if(obj.state == SusanooPlugin.State.FloatingButtonCanPlace ||
                    obj.state == SusanooPlugin.State.FloatingButtonCannotPlace ||
                    obj.state == SusanooPlugin.State.FloatingCannotPlace ||
                    obj.state == SusanooPlugin.State.FloatingCanPlace)
            {
                Floating();
            }
            else
            {
                NoSelectedOrFloating();
            }

            // A level change alone also triggers a rebuild, so the name plate shows the new level
            // while the building stays selected.
            if(prevObjectState != obj.state ||
               prevLevel != obj.level)
            {
                // isFloating is cleared first and set again only in the floating branch, so
                // UpdatePosition drops the lift once the building leaves a floating state.
                isFloating = false;
                if(obj.state == SusanooPlugin.State.Selected)
                {
                    // The create helpers check for existing objects, so reaching this again from
                    // another state or level makes no duplicate arrows.
                    CreateMoveArrow();
                    buildingOrnamentPlayer.PlayNamePlate(fieldObjectName, obj.level);
                    CreateAttackRange(ref obj);
                    CreateAttackRangeOut(ref obj);
                    buildingOrnamentPlayer.StopGridTile();
                }
                else if(obj.state == SusanooPlugin.State.FloatingButtonCanPlace ||
                        obj.state == SusanooPlugin.State.FloatingButtonCannotPlace ||
                        obj.state == SusanooPlugin.State.FloatingCannotPlace ||
                        obj.state == SusanooPlugin.State.FloatingCanPlace)
                {
                    CreateMoveArrow();
                    buildingOrnamentPlayer.PlayNamePlate(fieldObjectName, obj.level);
                    CreateAttackRange(ref obj);
                    CreateAttackRangeOut(ref obj);

                    // The can-place states pass true to the grid tile and the cannot-place states
                    // pass false.
                    if(obj.state == SusanooPlugin.State.FloatingButtonCanPlace ||
                       obj.state == SusanooPlugin.State.FloatingCanPlace)
                    {
                        buildingOrnamentPlayer.PlayGridTile(fieldObjectName, true);
                    }
                    else
                    {
                        buildingOrnamentPlayer.PlayGridTile(fieldObjectName, false);
                    }
                    isFloating = true;
                }
                else
                {
                    // Any other state removes everything the two branches above may have shown.
                    DeleteMoveArrow();
                    buildingOrnamentPlayer.StopNamePlate();
                    DeleteAttackRange();
                    DeleteAttackRangeOut();
                    buildingOrnamentPlayer.StopGridTile();
                }
                prevObjectState = obj.state;
            }
        }

        private void CreateMoveArrow()
        {
            // Nature objects and id 164000 never get move arrows.
            if(fieldObjectType == MasterFieldObject.ObjectType.NATURE_OBJECT ||
               fieldObjectId == 164000)
            {
                return;
            }

            // Each arrow is created and started only if missing, so repeat calls create nothing
            // new.
            if(moveArrowBL == null)
            {
                moveArrowBL = Factory<MeshMoveArrow>.Create("ARROW_BL", building.gameObject);
                moveArrowBL.Init(MeshMoveArrow.MoveArrowDirection.BL, fieldObjectSize);
                moveArrowBL.Play();
            }
            if(moveArrowFL == null)
            {
                moveArrowFL = Factory<MeshMoveArrow>.Create("ARROW_FL", building.gameObject);
                moveArrowFL.Init(MeshMoveArrow.MoveArrowDirection.FL, fieldObjectSize);
                moveArrowFL.Play();
            }
            if(moveArrowBR == null)
            {
                moveArrowBR = Factory<MeshMoveArrow>.Create("ARROW_BR", building.gameObject);
                moveArrowBR.Init(MeshMoveArrow.MoveArrowDirection.BR, fieldObjectSize);
                moveArrowBR.Play();
            }
            if(moveArrowFR == null)
            {
                moveArrowFR = Factory<MeshMoveArrow>.Create("ARROW_FR", building.gameObject);
                moveArrowFR.Init(MeshMoveArrow.MoveArrowDirection.FR, fieldObjectSize);
                moveArrowFR.Play();
            }
        }

        /// <summary>
        /// Destroys and nulls each arrow so a later CreateMoveArrow builds a new set.
        /// </summary>
        private void DeleteMoveArrow()
        {
            if(moveArrowBL != null)
            {
                moveArrowBL.Destroy();
                moveArrowBL = null;
            }
            if(moveArrowFL != null)
            {
                moveArrowFL.Destroy();
                moveArrowFL = null;
            }
            if(moveArrowBR != null)
            {
                moveArrowBR.Destroy();
                moveArrowBR = null;
            }
            if(moveArrowFR != null)
            {
                moveArrowFR.Destroy();
                moveArrowFR = null;
            }
        }

        /// <summary>
        /// Only artillery and traps show a range ring. The master value is divided by 10, so 75
        /// becomes 7.5. A level id of 0 or a range of 0 shows nothing.
        /// </summary>
        private void CreateAttackRange(ref SusanooPlugin.MapObject obj)
        {
            if(fieldObjectType == MasterFieldObject.ObjectType.ARTILLERY ||
               fieldObjectType == MasterFieldObject.ObjectType.TRAP)
            {
                float attackRange = 0f;
                uint id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.fieldObjectId, (ushort)obj.level);
                if(id > 0)
                {
                    attackRange = (float)MasterFieldMilitaryLevel.GetAttackRangeByFieldObjectLevelId(id) / 10f;
                }

                if(attackRange > 0)
                {
                    buildingOrnamentPlayer.PlayAttackRange(attackRange);
                }
            }
        }

        /// <summary>
        /// Stops the ring unconditionally, even for types that never started one.
        /// </summary>
        private void DeleteAttackRange()
        {
            buildingOrnamentPlayer.StopAttackRange();
        }

        /// <summary>
        /// Same lookup and scaling as CreateAttackRange, but for the minimum range. For example, a
        /// master value of 20 gives 2.0.
        /// </summary>
        private void CreateAttackRangeOut(ref SusanooPlugin.MapObject obj)
        {
            if(fieldObjectType == MasterFieldObject.ObjectType.ARTILLERY ||
               fieldObjectType == MasterFieldObject.ObjectType.TRAP)
            {
                float attackRange = 0f;
                uint id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.fieldObjectId, (ushort)obj.level);
                if(id > 0)
                {
                    attackRange = (float)MasterFieldMilitaryLevel.GetMinimumAttackRangeByFieldObjectLevelId(id) / 10f;
                }

                if(attackRange > 0)
                {
                    buildingOrnamentPlayer.PlayAttackRangeOut(attackRange);
                }
            }
        }

        private void DeleteAttackRangeOut()
        {
            buildingOrnamentPlayer.StopAttackRangeOut();
        }

        /// <summary>
        /// These three wrappers run on every call of UpdateSelectedOrFloatingStateForBuilding, not
        /// just on state changes.
        /// </summary>
        private void Selected()
        {
            building.Selected();
        }

        private void Floating()
        {
            building.Floating();
        }

        private void NoSelectedOrFloating()
        {
            building.NoSelectedOrFloating();
        }
#endregion
    }
}
