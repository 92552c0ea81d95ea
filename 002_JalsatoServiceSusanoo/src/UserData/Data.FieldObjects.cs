namespace Jalsato.Service.Susanoo.UserData
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Jalsato.Ville;
    using Jalsato.Service.Susanoo.ServerAPI;
    using Jalsato.Service.Susanoo.Ui;
    using MapObject = Map.MapObject;

    public partial class Data
    {
        /** 施設を建設開始（建築中）に設定する */
        private Error AddFieldObjectInternal(int mapObjectId, uint masterFieldObjectId, Grid grid, ulong presentId)
        {
            // A present id of 0 means an ordinary placement. Any other value is passed both to
            // ConstructInternal as a present flag and to the server in the request.
            bool isPresent = 0 != presentId;
            
            // obtain information of master
            uint mstFieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(masterFieldObjectId, 1);
            // Construction always starts at level 1, so the level-1 upgrade row gives the build
            // time. The response handler later uses that time to choose between scheduling a push
            // and sending a completion event.
            MasterFieldObjectLevelUpgrade.Element masterUpgrade = MasterFieldObjectLevelUpgrade.Get(mstFieldObjectLevelId);
            if (null == masterUpgrade)
            {
                // A type with no level-1 upgrade row throws instead of returning an Error, and
                // this happens before the clock is read or any object is built.
                throw new System.ArgumentException("no master upgrade for masterFieldObjectLevelId " + mstFieldObjectLevelId);
            }
            
            // clock
            long now = GetServerTime();
            
            // 施設を建設開始（建築中）に設定する
            PlayerFieldObjectLayoutAdd command = new PlayerFieldObjectLayoutAdd();
            
            // build MapObject
            uint unitCost;
            uint usedCapacity;
            MasterFieldObjectLevelUpgrade.Type resourceType;
            MapObject mapObject;
            Map.AlchemistHouse alchemistHouse;
            // ConstructInternal builds the local MapObject and fills the out values. Only
            // mapObject and alchemistHouse are used after this call, captured by the callbacks
            // below.
            Error error = ConstructInternal(masterFieldObjectId, mapObjectId, grid, false, isPresent, now, out unitCost, out usedCapacity, out resourceType, out mapObject, out alchemistHouse);
            if (Error.NoError != error)
            {
                // On any construction error the method returns before a command is created and
                // queued, so nothing about this placement reaches the server.
                return error;
            }
            
            // create command
            PlayerFieldObjectLayoutAdd.Request request = command.request;
            request.master_field_object_id = masterFieldObjectId;
            // Grid coordinates are sent as single bytes, so the request carries only the low 8
            // bits of each coordinate.
            request.x = (byte)grid.x;
            request.y = (byte)grid.y;
            // event_time is the same server time that ConstructInternal received, so the request
            // describes the moment the local object was built.
            request.event_time = now;
            request.player_present_id = presentId;
  
            // 送信後、プレイヤーデータを更新する
            command.UpdateAfter();
            
            // 送信直前の処理
            command.onSend = () => {
                // The alchemist house id is read inside onSend rather than here, so the request
                // gets whatever field_layout_id the house holds at send time. When no house was
                // assigned, the field is left unset.
                if (alchemistHouse != null)
                {
                    command.request.alchemist_house_id = alchemistHouse.field_layout_id;
                }
            };
            
            // レスポンス受信時の処理
            command.onReceive = (string payload) =>
            {
                PlayerFieldObjectLayoutAdd.Response body = command.ToObject(payload);
                // A zero field_layout_id in the response throws, because the local object would
                // stay without the id that every later command reads at send time.
                if (0 == body.field_layout_id)
                {
                    throw new System.ApplicationException("field layout id may not be assigned. " + payload);
                }
                mapObject.SetFieldLayoutId(body.field_layout_id);
                
                // 建築完了プッシュを予約
                if (0 < masterUpgrade.TimeToComplete) {
                    // A positive build time schedules a local push at end_time, keyed by the new
                    // field layout id, which Cancel and FinishNow use to cancel it. A build time
                    // of zero means the building is already done, so a completion event with the
                    // construction time is sent instead.
                    LocalPushNotification.Schedule(mapObject.end_time, MasterText.GetText(70000000u), body.field_layout_id, false);
                } else {
                    // 建設報酬が次回起動時に支払われるように記録する
                    SendCompleteEvent(PlayerFieldComplete.EventType.BuildingConstructionComplete, body.field_layout_id, now);
                }
            };
            
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
            
            // The alchemist list is refreshed after the command is queued. The method returns
            // NoError without waiting for the response, so the field layout id arrives later
            // through onReceive.
            UpdateAlchemistList();

            return Error.NoError;
        }


        /** 現在の建築物の建築状態を取得する
         * @param state 状態
         * @param timeToComplete @a state の状態が終わるまでの残り時間
         * @param achievementPercent @a state の状態を何パーセント完了したか
         */
        public void GetBuildingState(int mapObjectId, out MapObject.State state, out int timeToComplete, out int achievementPercent)
        {
            // All outputs start as Idle, 0 and 0, and that is what a caller gets for an id the map
            // does not know.
            state = MapObject.State.Idle;
            timeToComplete = 0;
            achievementPercent = 0;
            MapObject mapObject = map.FindById(mapObjectId);
            
            if (null == mapObject)
            {
                return;
            }
            
            // 処理中であれば残り時間を取得
            long now = GetServerTime();
            // A percentage is computed only while end_time has not passed and the object is in one
            // of the six timed states. Otherwise achievementPercent stays 0.
            if (now <= mapObject.end_time) {
                if (MapObject.State.Building == mapObject.state ||
                    MapObject.State.Upgrading == mapObject.state ||
                    MapObject.State.Removing == mapObject.state ||
                    MapObject.State.Repairing == mapObject.state ||
                    MapObject.State.UnitUpgrading == mapObject.state ||
                    MapObject.State.SoldierProducing == mapObject.state) {
                    long start_time = 0;
                    MasterFieldObjectLevelUpgrade.Element masterUpgrade = null;
                    long total_time = 0;
                    // Each branch works out the total duration and start time of the current job.
                    // Where no start time is stored, it is derived backwards as end_time minus the
                    // duration from the master data.
                    switch (mapObject.state) {
                    case MapObject.State.Building:
                    case MapObject.State.Removing:
                        // Building and Removing read the duration from the upgrade row of the
                        // object's current level.
                        masterUpgrade = MasterFieldObjectLevelUpgrade.Get(mapObject.masterFieldObjectLevel.Id);
                        if (null == masterUpgrade)
                        {
                            throw new System.ArgumentException("invalid id " + mapObject.masterFieldObjectLevel.Id);
                        }
                        total_time = masterUpgrade.TimeToComplete;
                        start_time = mapObject.end_time - total_time;
                        break;
                    case MapObject.State.Upgrading:
                        // An upgrade in progress is timed by the next level's row. For example, an
                        // object at level 4 looks up level 5's TimeToComplete.
                        ushort level = (ushort)(mapObject.field_object_level + 1);
                        uint masterFieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, level);
                        masterUpgrade = MasterFieldObjectLevelUpgrade.Get(masterFieldObjectLevelId);
                        if (null == masterUpgrade)
                        {
                            throw new System.ArgumentException("invalid id " + masterFieldObjectLevelId);
                        }
                        total_time = masterUpgrade.TimeToComplete;
                        start_time = mapObject.end_time - total_time;
                        break;
                    case MapObject.State.Repairing:
                        {
                            // Repair timing comes from the blacksmith itself, or from the lord's
                            // full-recovery time for a lord square. Any other repairing object
                            // keeps total_time and start_time at 0.
                            Map.Blacksmith b = mapObject as Map.Blacksmith;
                            if (null != b) {
                                total_time = b.GetTimeToComplete();
                                start_time = b.GetStartTime();
                            } else if (mapObject.IsLordSquare()) {
                                Player.Lord lord = player.GetLord(mapObject.lord_master_field_object_id);
                                if (null != lord) {
                                    total_time = lord.master.TimeToFullRecover;
                                    start_time = mapObject.end_time - total_time;
                                } else {
                                    throw new System.ArgumentException("No lord found " + mapObject.lord_master_field_object_id);
                                }
                            }
                        }
                        break;
                    case MapObject.State.UnitUpgrading:
                        // A training center uses the player's unit upgrade info. When there is
                        // none, it uses a total of 0 with the start at end_time, which gives 100
                        // percent. The lord-square check runs afterwards and, if it also matches,
                        // overwrites these values with the lord's upgrade time.
                        if (mapObject.IsTrainingCenter()) {
                            if (null != player.unit_upgrade_info) {
                                total_time = player.unit_upgrade_info.GetTimeToComplete();
                                start_time = player.unit_upgrade_info.GetStartTime();
                            } else {
                                total_time = 0;
                                start_time = mapObject.end_time;
                            }
                        }
                        if (mapObject.IsLordSquare()) {
                            Player.Lord lord = player.GetLord(mapObject.lord_master_field_object_id);
                            if (null != lord) {
                                total_time = lord.masterUpgrade.TimeToComplete;
                                start_time = mapObject.end_time - total_time;
                            } else {
                                throw new System.ArgumentException("No lord found " + mapObject.lord_master_field_object_id);
                            }
                        }
                        break;
                    case MapObject.State.SoldierProducing:
                        {
                            Map.Barrack barrack = mapObject as Map.Barrack;
                            if (null != barrack) {
                                // For a barrack, start_time is the first finish time minus one
                                // production duration, so the percentage follows only the unit
                                // that finishes first.
                                total_time = barrack.GetDuration();
                                start_time = barrack.GetFirstFinishTime() - total_time;
                            } else {
                                throw new System.ArgumentException("Not a barrack");
                            }
                        }
                        break;
                    default:
                        throw new System.ArgumentException("invalid operation");
                    }
                    
                    // Worked example: total 600, end_time 400 away, so start is 200 ago. Elapsed
                    // 200 gives 200*100/600, which is 33 after the float is truncated. A negative
                    // elapsed gives 0, and a total of zero gives 100.
                    long elapsed = now - start_time;
                    if (0 > elapsed) {
                        achievementPercent = 0;
                    } else if (0 < total_time) {
                        achievementPercent = (int)((elapsed * 100.0f) / total_time);
                    } else {
                        achievementPercent = 100;
                    }
                }
            }
            // The remaining time is set for every known object, even when no timed state matched.
            // The object's own state is reported only while time remains, otherwise it stays Idle.
            // A devastated object is reported as Restoring whatever the timing.
            timeToComplete = (int)(mapObject.end_time - now);
            if (0 < timeToComplete)
            {
                state = mapObject.state;
            }
            else
            {
                timeToComplete = 0;
            }
            state = (mapObject.devastated) ? MapObject.State.Restoring : state;
        
        }


        /** マップ上で建築が割り当てられているマス番号を渡して、それに対応したマップオブジェクトを取得する */
        public Map.MapObject FindById(int mapObjectId)
        {
            return map.FindById(mapObjectId);
        }


        /** 指定されらた座標のマップオブジェクトを取得する */
        public Map.MapObject FindByPosition(Vector3 position)
        {
            return map.FindByPosition(position);
        }


        /** マップ上で建築が割り当てられている区画から現在の砦Hpを取得する */
        public void GetHpInfo(int mapObjectId, out ushort hp, out ushort maxHp)
        {
            // Both outputs stay 0 when the id is unknown, and that case only logs a warning.
            hp = 0;
            maxHp = 0;
            
            // find mapObject
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject)
            {
                ErrorEngine.LogWarning("mapObject does not exist: id=" + mapObjectId);
                return;
            }
            
            // get maxHp
            ushort tmpHp;
            // A failed HP lookup only logs a warning. The value that TryGet wrote to tmpHp is
            // still used for both outputs below.
            if (!MasterFieldObjectLevel.TryGetHpByFieldObjectIdAndLevel(
                mapObject.master_field_object_id, 
                mapObject.field_object_level, 
                out tmpHp)) 
            {
                ErrorEngine.LogWarning("cannot get field_object_level_id: field_object_id =  "
                    + mapObject.master_field_object_id.ToString() + ",level = "
                    + mapObject.field_object_level.ToString());
            }
            // A devastated object reports 0 current HP but keeps its level's HP as the maximum.
            if (mapObject.devastated) {
                hp = 0;
            } else {
                hp = tmpHp;
            }
            maxHp = tmpHp;
        }


        /** マップ上で建築が割り当てられているマスから砦HP情報3種類を取得する */
        public void GetHpInfo(int mapObjectId, out ushort currentMax, out ushort nextMax, out ushort lvMax)
        {
            currentMax = 0;
            nextMax = 0;
            lvMax = 0;

            //マップからmapObjectを取得
            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                ErrorEngine.LogWarning("mapObject does not exist: id=" + mapObjectId);
                return;
            }

            int next, max;
            // GetNextAndMaxLevel gives the next and maximum level for the object's type. The three
            // outputs are the maximum HP at the current, next and top level, not the object's
            // current HP.
            GetNextAndMaxLevel(mapObject.master_field_object_id, mapObject.field_object_level, out next, out max);

            // The TryGet results are not checked, so each output keeps whatever the lookup wrote,
            // even when it fails.
            MasterFieldObjectLevel.TryGetHpByFieldObjectIdAndLevel(mapObject.master_field_object_id, mapObject.field_object_level, out currentMax);
            MasterFieldObjectLevel.TryGetHpByFieldObjectIdAndLevel(mapObject.master_field_object_id, (ushort)next, out nextMax);
            MasterFieldObjectLevel.TryGetHpByFieldObjectIdAndLevel(mapObject.master_field_object_id, (ushort)max, out lvMax);
        }


        /** マップ上で建築が割り当てられているマスから施設攻撃力を取得する */
        public void GetDamageInfo(int mapObjectId, out uint currentDamage, out uint maxLevelDamage)
        {
            uint tmpDamage = 0;
            currentDamage = 0;
            maxLevelDamage = 0;
            // Delegates to the four-output overload and discards the next-level value, so both
            // overloads share the same lookup and the same warning.
            GetDamageInfo(mapObjectId, out currentDamage, out tmpDamage, out maxLevelDamage);
        }


        /** マップ上で建築が割り当てられているマスから攻撃力情報3種類を取得する */
        public void GetDamageInfo(int mapObjectId, out uint currentMax, out uint nextMax, out uint lvMax)
        {
            currentMax = 0;
            nextMax = 0;
            lvMax = 0;

            //マップからmapObjectを取得
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject) {
                ErrorEngine.LogWarning("mapObject does not exist: id = " + mapObjectId);
                return;
            }

            int next, max;
            GetNextAndMaxLevel(mapObject.master_field_object_id, mapObject.field_object_level, out next, out max);

            // GetAttackPoint is called once for each of the current, next and top level. The int
            // levels from GetNextAndMaxLevel are narrowed to ushort for it.
            currentMax = GetAttackPoint(mapObject, mapObject.field_object_level);
            nextMax = GetAttackPoint(mapObject, (ushort)next);
            lvMax = GetAttackPoint(mapObject, (ushort)max);
        }


        /** マップ上で建築が割り当てられているマスから施設生産量を取得する */
        public void GetProductionRateInfo(int mapObjectId, out uint currentProductionRate, out uint maxLevelProductionRate)
        {
            uint tmpProductionRate = 0;
            currentProductionRate = 0;
            maxLevelProductionRate = 0;
            // Delegates to the four-output overload and drops the next-level rate.
            GetProductionRateInfo(mapObjectId, out currentProductionRate, out tmpProductionRate, out maxLevelProductionRate);
        }


        /** マップ上で狩猟小屋が割り当てられているマスから生産量情報3種類を取得する */
        public void GetProductionRateInfo(int mapObjectId, out uint currentProductionRate, out uint nextLevelProductionRate, out uint maxLevelProductionRate)
        {
            currentProductionRate = 0;
            nextLevelProductionRate = 0;
            maxLevelProductionRate = 0;

            //マップからmapObjectを取得
            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null) {
                ErrorEngine.LogWarning("mapObject does not exist: field_layout_id = " + mapObjectId);
                return;
            }

            int next, max;
            GetNextAndMaxLevel(mapObject.master_field_object_id, mapObject.field_object_level, out next, out max);

            // The rate comes from GetProductionRate at each of the three levels, the same pattern
            // as the damage and HP overloads.
            currentProductionRate = GetProductionRate(mapObject, (ushort)mapObject.field_object_level);
            nextLevelProductionRate = GetProductionRate(mapObject, (ushort)next);
            maxLevelProductionRate = GetProductionRate(mapObject, (ushort)max);
        }


        /** マップ上で生産施設が割り当てられているマスから弾数を取得する */
        public void GetAmmoInfo(int mapObjectId, out uint remainingAmmo, out uint maxAmmo)
        {
            uint tmpCurrentLvMax = 0;
            uint tmpNextLvMax = 0;

            remainingAmmo = 0;
            maxAmmo = 0;
            // Both ammo overloads delegate to a five-output GetAmmoInfo. This one keeps the
            // remaining ammo and the top level's capacity, and drops the current- and next-level
            // capacities.
            GetAmmoInfo(mapObjectId, out remainingAmmo, out tmpCurrentLvMax, out tmpNextLvMax, out maxAmmo);
        }


        /** マップ上で生産施設が割り当てられているマスから弾数情報3種類を取得する */
        public void GetAmmoInfo(int mapObjectId, out uint currentLvMax, out uint nextLvMax, out uint maxLvMax)
        {
            uint tmpRemainingAmmo = 0;
            currentLvMax = 0;
            nextLvMax = 0;
            maxLvMax = 0;
            // This overload keeps the three per-level capacities and drops the remaining ammo.
            GetAmmoInfo(mapObjectId, out tmpRemainingAmmo, out currentLvMax, out nextLvMax, out maxLvMax);
        }


        /** 指定されたmapObjectが売却時にもらえる素材の数を取得する(装飾は実装していない) */
        public int GetSellingPrice(MapObject mapObject)
        {
            // Decorations throw NotImplementedException, and every other type logs a warning and
            // returns 0. As shown, this method never returns a nonzero price.
            if (MasterFieldObject.IsDeco(mapObject.master_field_object_id)) {
                throw new System.NotImplementedException();
            }
            ErrorEngine.LogWarning("asking price though cannot sell " + mapObject.master_field_object_id);
            return 0;
        }


        /* マップ上で破壊されているトラップをすべて復旧する。
         * 引数[isCrystalPayment]がtrueの時は、クリスタルによる復旧を行うことができます。
         */
        public Error RestoreAllTraps(bool isCrystalPayment = false)
        {
            // An empty devastated list returns NoDevastatedTrapFound without calling the internal
            // restore routine.
            List<MapObject> traps = map.GetDevastatedTrapList();

            if (traps.Count == 0) {
                return Error.NoDevastatedTrapFound;
            }

            uint ignored1;
            uint ignored2;
            MasterFieldObjectLevelUpgrade.Type ignored3;
            // isCheckOnly is false, so RestoreTrapInternal really restores the traps. Its
            // shortage, total and type outputs are dropped here.
            return RestoreTrapInternal(false, traps, isCrystalPayment, out ignored1, out ignored2, out ignored3);
        }


        /* 指定したトラップを復旧する。
         * 引数[isCrystalPayment]がtrueの時は、クリスタルによる復旧を行うことができます。
         */
        public Error RestoreTrap(int mapObjectId, bool isCrystalPayment = false)
        {
            MapObject mapObject = map.FindById(mapObjectId);
            // Unlike RestoreAllTraps, an unknown id, a non-trap or an intact trap throws instead
            // of returning an Error.
            if (null == mapObject || !MasterFieldObject.IsTrap(mapObject.master_field_object_id)) {
                throw new System.ArgumentException("no trap found for id " + mapObjectId);
            }
            if (!mapObject.devastated) {
                throw new System.ArgumentException("not devastated " + mapObject);
            }

            bool isCheckOnly = false;
            List<MapObject> list = new List<MapObject>();
            // The single trap is wrapped in a list so that the routine used for all traps handles
            // it the same way.
            list.Add(mapObject);
            uint ignored1;
            uint ignored2;
            MasterFieldObjectLevelUpgrade.Type ignored3;
            return RestoreTrapInternal(isCheckOnly, list, isCrystalPayment, out ignored1, out ignored2, out ignored3);
        }


        public void RemoveDevastatedTrap(MapObject trap)
        {
            // Only a devastated trap may be deleted here. Both checks throw before any command is
            // created.
            if (!MasterFieldObject.IsTrap(trap.master_field_object_id)) {
                throw new System.ArgumentException("not a trap: " + trap);
            }
            if (!trap.devastated) {
                throw new System.ApplicationException("wrong state: " + trap);
            }

            // サーバにリクエスト
            PlayerFieldObjectTrapDelete command = new PlayerFieldObjectTrapDelete();
            // The lambda keeps a reference to the trap, so its field_layout_id can still be read
            // at send time after the trap has been removed from the map below.
            command.onSend = () =>
            {
                // request
                command.request.field_layout_id = trap.field_layout_id;
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);

            RemoveFieldObject(trap);
        }


        /** 施設からオブジェクトを除去する（UI上の表示も削除される） */
        private void RemoveFieldObject(MapObject mapObject)
        {
            // Removal goes to both the building engine's displayed object and the map, both keyed
            // by the map object id. Neither queues a server command; callers do that themselves.
            buildingEngine.RemoveObject(mapObject.id);
            map.Remove(mapObject.id);
        }


        /** 自然物を除去する。 */
        public Error RemoveNatureObject(MapObject mapObject)
        {
            uint ignored1;
            uint ignored2;
            MasterFieldObjectLevelUpgrade.Type ignored3;
            bool isCheckOnly = false;
            // The second argument is false here and true in UpgradeObject, which is what separates
            // the two actions. CanRemoveNatureObject makes the same call with isCheckOnly true.
            return UpgradeObjectInternal(mapObject, false, isCheckOnly, out ignored1, out ignored2, out ignored3);
        }


        public void RemoveDecoration(MapObject mapObject)
        {
            // Follows the trap pattern: queue the delete with the id read at send time, then drop
            // the object locally without waiting for the server.
            PlayerFieldObjectDecorationDelete command = new PlayerFieldObjectDecorationDelete();
            command.onSend = () =>
            {
                command.request.field_layout_id = mapObject.field_layout_id;
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);

            RemoveFieldObject(mapObject);
        }


        /** 施設をアップグレード（レベルアップ）する。 */
        public Error UpgradeObject(MapObject mapObject)
        {
            uint ignored1;
            uint ignored2;
            MasterFieldObjectLevelUpgrade.Type ignored3;
            bool isCheckOnly = false;
            // Same routine as CanUpgradeBuilding, but with isCheckOnly false it performs the
            // upgrade and discards the cost outputs.
            return UpgradeObjectInternal(mapObject, true, isCheckOnly, out ignored1, out ignored2, out ignored3);
        }


        /** 建物がアップグレードできるかを取得する */
        public Error CanUpgradeBuilding(MapObject mapObject, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType)
        {
            // With isCheckOnly true, the routine reports the shortage, the total cost and the
            // resource type instead of upgrading.
            return UpgradeObjectInternal(mapObject, true, true, out shortageAmount, out totalAmount, out amountType);
        }


        /** 組合の旗が修復できるかを問い合わせる */
        public Error CanRepairUnionFlag(MapObject mapObject, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType)
        {
            // RepairUnionFlag's first argument is the check-only flag: true here to query, false
            // in the overload below to repair.
            return RepairUnionFlag(true, mapObject, out shortageAmount, out totalAmount, out amountType);
        }


        /** 組合の旗を修復する */
        public void RepairUnionFlag(MapObject mapObject)
        {
            uint ignored1;
            uint ignored2;
            MasterFieldObjectLevelUpgrade.Type ignored3;
            RepairUnionFlag(false, mapObject, out ignored1, out ignored2, out ignored3);
        }


        /** 指定されたマップオブジェクトが破壊された罠かを確認する */
        public bool IsBrokenTrap(int mapObjectId)
        {
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject){
                // An unknown id is treated as not a broken trap and returns false rather than
                // throwing.
                return false;
            }

            if( MasterFieldObject.IsTrap( mapObject.master_field_object_id ) && mapObject.devastated ){
                return true;
            }

            return false;
        }


        /** 指定された建築物のキャンセルで返却されるマテリアがプレイヤーの所持制限を超えないかを確認する */
        public bool IsResourceCapacityEnough(int mapObjectId, out uint discardAmount)
        {
            MasterFieldObjectLevelUpgrade.Type ignored1;
            long returnValue;

            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject) {
                throw new ArgumentException("invalid map object id " + mapObjectId);
            }
            // returnValue is the amount a cancel would refund, from the same routine Refund uses.
            // Its type is ignored and compared with materia only.
            GetResourceCancelReturnAmountAndType( mapObject, out ignored1, out returnValue );

            long currentAmount = GetPlayerMateria();
            long maxLimit = GetPlayerMaxMateria();
            
            // Worked example: cap 1000, held 900, refund 150. The free space of 100 is less than
            // 150, so discardAmount is 150 - 100 = 50 and the result is false. A refund of 100 or
            // less returns true with discardAmount 0.
            if( maxLimit - currentAmount >= returnValue ){
                discardAmount = 0;
                return true;
            }

            discardAmount = (uint)( returnValue - (maxLimit - currentAmount) );
            return false;
        }


        /// <summary>
        /// Cancels the timed work on an object. It stops the push notification, frees the object's
        /// alchemist, refunds the cost and queues the matching cancel command. It then either
        /// removes a building still under construction or returns the object to Idle. A null
        /// object, work already past end_time or an Idle state returns with no effect.
        /// </summary>
        public void Cancel(MapObject obj)
        {
            if (null == obj) {
                return;
            }

            // 領主の強化中の場合
            if (107000 == obj.master_field_object_id && !obj.IsBuilding())
            {
                // Type 107000 outside Building goes to CancelLordUpgrade and skips the normal
                // path, including its end_time check and refund.
                CancelLordUpgrade(obj);
                return;
            }

            // 通常のマップオブジェクトの場合 
            long now = GetServerTime();
            // Work whose end_time has passed counts as finished, so there is nothing to cancel or
            // refund.
            if (now >= obj.end_time) {
                return;
            }
            PlayerFieldObjectLayoutCancel command = null;
            // The state picks the command subtype. All three are assignable to
            // PlayerFieldObjectLayoutCancel, so the shared request setup below serves each of
            // them.
            switch (obj.state) {
            case MapObject.State.Idle:
                return;
            case MapObject.State.Building:
                LocalPushNotification.Cancel(obj.field_layout_id, false);
                command = new PlayerFieldObjectLayoutCancel();
                break;
            case MapObject.State.Upgrading:
                LocalPushNotification.Cancel(obj.field_layout_id, false);
                // For a gate, the soldier-ready notification is also set again.
                if (obj.IsGate()) {
                    SetSoldierReadyNotification();
                }
                command = new PlayerFieldObjectLayoutUpgradeCancel();
                break;
            case MapObject.State.Removing:
                LocalPushNotification.Cancel(obj.field_layout_id, false);
                command = new PlayerFieldObjectObstacleDeleteCancel();
                break;
            default:
                // Any other state, such as Repairing or SoldierProducing, throws before any refund
                // or command.
                throw new System.InvalidOperationException("unknown state " + obj.state);
            }

            // 最終更新時刻を現在時刻にする
            if (obj.master_field_object_id == 103000) {
                // Type 103000 records the cancel time as its last update time.
                obj.SetLastUpdateTime(now);
            }

            command.request.event_time = now;
            command.onSend = () => {
                command.request.field_layout_id = obj.field_layout_id;
            };
            //アルケミストの解放
            ReleaseAlchemist(obj);
            //資材を返却
            Refund(obj);
            
            // The alchemist release and the refund above happen locally before the command is
            // queued, so resources come back at once.
            command.UpdateAfter();
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
            // The state is still the old one here. A building under construction leaves the map
            // entirely, while any other job resets end_time to 0 and state to Idle.
            if (obj.state == MapObject.State.Building) {
                // 建築中のキャンセルはマップから除去する
                RemoveFieldObject(obj);
            } else {
                obj.SetEndTime(0);
                obj.SetState(MapObject.State.Idle);
            }
        }


        /** キャンセル時の資材をプレイヤーに返却する */
        private void Refund(MapObject obj)
        {
            MasterFieldObjectLevelUpgrade.Type type;
            long cost;
            // GetResourceCancelReturnAmountAndType picks both the currency and the amount. Materia
            // and Orb are added to the player, and any other type throws.
            GetResourceCancelReturnAmountAndType(obj, out type, out cost);
           
            switch (type) {
            case MasterFieldObjectLevelUpgrade.Type.Materia:
                AddPlayerMateria(cost);
                break;
            case MasterFieldObjectLevelUpgrade.Type.Orb:
                AddPlayerOrb(cost);
                break;
            default:
                throw new System.ArgumentException("unsupported type: " + type);
            }
        }


        /** 破壊されたトラップをすべて修復するために資材が足りるかを問い合わせる */
        public Error CanRestoreAllTraps(out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType)
        {
            // 初期化
            shortageAmount = 0;
            // The outputs default to 0, 0 and Materia, which is what the caller sees when no trap
            // is devastated.
            totalAmount = 0;
            amountType = MasterFieldObjectLevelUpgrade.Type.Materia;

            List<MapObject> traps = map.GetDevastatedTrapList();

            if (traps.Count == 0) {
                return Error.NoDevastatedTrapFound;
            }

            bool isCheckOnly = true;
            bool isCrystalPayment = false;
            // Check-only with crystal payment off, so the result reports the shortage of the
            // trap's resource rather than a crystal cost.
            return RestoreTrapInternal(isCheckOnly, traps, isCrystalPayment, out shortageAmount, out totalAmount, out amountType);
        }


        public Error CanRestoreTrap(int mapObjectId, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType)
        {
            // Unlike RestoreTrap, this check throws for a missing id or a non-trap but does not
            // require the trap to be devastated.
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject || !MasterFieldObject.IsTrap(mapObject.master_field_object_id)) {
                throw new System.ArgumentException("no trap found for id " + mapObjectId);
            }

            bool isCheckOnly = true;
            bool isCrystalPayment = false;
            List<MapObject> list = new List<MapObject>();
            list.Add(mapObject);
            return RestoreTrapInternal(isCheckOnly, list, isCrystalPayment, out shortageAmount, out totalAmount, out amountType);
        }


        /** 自然物を撤去するために資材が必要かを問い合わせる */
        public Error CanRemoveNatureObject(MapObject mapObject, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType)
        {
            // Check-only form of RemoveNatureObject, filling the shortage, total and type instead
            // of removing the object.
            return UpgradeObjectInternal(mapObject, false, true, out shortageAmount, out totalAmount, out amountType);
        }


        /** マップ上で兵舎や防衛線が割り当てられているマスから、現在のユニット数や兵士キャパシティを取得する */
        public void GetUnitsCapacityInfo(int mapObjectId, out uint currentUnitsNum, out uint currentCapacity)
        {
            currentUnitsNum = 0;
            currentCapacity = 0;

            // find mapObject
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject) {
                ErrorEngine.LogWarning("mapObject does not exist: map_object_id = " + mapObjectId.ToString());
                return;
            }

            // The source of the numbers depends on the type. 105000 and 110000 pass the type id to
            // map.CountSumSoliderCapacity and count unit cost from player_unit and union_unit
            // respectively. 104000 reads capacity and the current count from the object as a
            // Barrack.
            switch (mapObject.master_field_object_id) {
            // 兵士キャパシティ情報、マスから直接取得
            case 105000:
                currentCapacity = map.CountSumSoliderCapacity(mapObject.master_field_object_id);
                currentUnitsNum = (uint)player.CountUnitsCostSum(player.player_unit);
                break;
            // 兵士キャパシティ、マスから直接取得
            case 110000:
                currentCapacity = map.CountSumSoliderCapacity(mapObject.master_field_object_id);
                currentUnitsNum = (uint)player.CountUnitsCostSum(player.union_unit);
                break;
            // 兵舎情報、マスから直接取得
            case 104000:
                Map.Barrack barrack = mapObject as Map.Barrack;
                currentCapacity = (uint)barrack.Capacity;
                currentUnitsNum = (uint)barrack.CurrentValue;
                break;
            default:
                // Any other type logs a warning and leaves both outputs at 0.
                ErrorEngine.LogWarning("mapObject does not have capacity for units");
                break;
            }
        }


        /** マップ上で兵舎や防衛線が割り当てられているマスから現在のユニットキャパシティを取得する */
        public void GetUnitsCapacityInfo(int mapObjectId, out uint currentLvCapacity, out uint nextLvCapacity, out uint maxLvCapacity)
        {
            currentLvCapacity = 0;
            nextLvCapacity = 0;
            maxLvCapacity = 0;


            //マップからmapObjectを取得
            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                // This overload throws on an unknown id, unlike the two-output overload, which
                // only warns.
                throw new System.InvalidOperationException("Invalid id " + mapObjectId);
            }

            int nextLv, maxLv;
            GetNextAndMaxLevel(mapObject.master_field_object_id, mapObject.field_object_level, out nextLv, out maxLv);
            // GetCapacity is called for the current, next and top level, always with the same
            // third argument.
            currentLvCapacity = GetCapacity(mapObject, (ushort)mapObject.field_object_level, 2);
            nextLvCapacity = GetCapacity(mapObject, (ushort)nextLv, 2);
            maxLvCapacity = GetCapacity(mapObject, (ushort)maxLv, 2);
        }


        /** 組合の旗を取得する */
        public MapObject GetUnionFlag()
        {
            return map.GetUnionFlag();
        }


        /** 門に関連しているユニット情報のリストを取得する */
        public ListEx<BuildingDetailUnitData> GetGateUnitsInfo()
        {
            //ユニット一覧を作成
            return player.GetUnitInfo();
        }


        public bool IsMaximumLevel(int mapObjectId)
        {
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject) {
                throw new ArgumentException("Invalid id " + mapObjectId);
            }
            // A max level of 0 is rejected as an invalid id. Otherwise the object counts as at
            // maximum when its level reaches or exceeds that value.
            ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(mapObject.master_field_object_id);
            if (0 == maxLevel) {
                throw new ArgumentException("Invalid id " + mapObjectId + ". No max level found");
            }
            return mapObject.field_object_level >= maxLevel;
        }


        /** マップ上の門番の墓をすべて取り除き、リソースを得る。
         * 引数は、UI上の喜びの演出用にマテリア総得量と最後の門番の墓が与えるマテリアの量を渡す。
         * 門番の墓を取り除いた結果、リソースが一杯になり、1つしかリソースが得られなかったときは、lastOneMateriaValueとして参照。*/
        public void RemoveTombs(out List<MapObject> removedTombs, out int resourceGetTombsCount, out uint materiaValue, out uint lastOneMateriaValue)
        {
            // The outputs start as an empty list and zeros, which is what the caller gets when the
            // map holds no object of type 163000.
            removedTombs = new List<MapObject>();

            uint tombsMstFieldObjectLevelId = 0;
            resourceGetTombsCount = 0;
            materiaValue = 0;
            lastOneMateriaValue = 0;

            // Matching objects are gathered first and removed in a second loop, so the map's list
            // is not changed while it is being enumerated. The level id of the last object seen is
            // used for the reward of every one.
            foreach(var obje in map.GetListByFieldObjectId(163000)){
                removedTombs.Add(obje);
                tombsMstFieldObjectLevelId = obje.masterFieldObjectLevel.Id;
            }

            foreach (var obj in removedTombs) {
                map.Remove(obj);
                buildingEngine.RemoveObject(obj.id);
            }

            if (0 < removedTombs.Count) {
                // 墓の削除リクエスト
                PlayerFieldObjectTombDelete command = new PlayerFieldObjectTombDelete();
                MasterFieldObjectLevelUpgrade.Element masterUpgrade = MasterFieldObjectLevelUpgrade.Get(tombsMstFieldObjectLevelId);
                // Only a Materia reward is supported, and any other type throws.
                if (MasterFieldObjectLevelUpgrade.Type.Materia != masterUpgrade.ResourceType) {
                    throw new System.InvalidOperationException("unsupported type " + masterUpgrade.ResourceType);
                }
                materiaValue = masterUpgrade.ResourceQuantity;
                // Worked example: reward 100 each, 3 objects, held 850, cap 1000. A total of 300
                // would reach 1150, so excess is 150 and decressCount is 1. resourceGetTombsCount
                // becomes 2, lastOneMateriaValue is 100 - 150 % 100 = 50, and 150 is added,
                // filling the store to the cap.
                long totalMateria = materiaValue * removedTombs.Count;
                if (GetPlayerMaxMateria() > GetPlayerMateria() + totalMateria) {
                    resourceGetTombsCount = removedTombs.Count;
                    lastOneMateriaValue = materiaValue;
                    Materia.Add(totalMateria);
                } else {
                    // When the total lands exactly on the cap, this branch runs with excess 0, so
                    // every object counts, the last one gives the full reward, and the whole total
                    // is added.
                    long excess = GetPlayerMateria() + totalMateria - GetPlayerMaxMateria() ;
                    long decressCount = excess / materiaValue;
                    resourceGetTombsCount  = removedTombs.Count - (int)decressCount;             // 計算後の有効数
                    lastOneMateriaValue = materiaValue - ((uint)excess%materiaValue);   // 余りから削って受け取っている最後の個数
                    Materia.Add(totalMateria - excess);
                }
                // No object ids are set on the request; only event_time is filled in before the
                // command is queued.
                command.UpdateAfter();
                
                // リクエスト
                command.request.event_time = GetServerTime();
                SusanooCommunicationEngine.GetInstance().AddCommand(command);
            }
        }

        /* 宝箱を開ける
         * マップから除去した宝箱のリストを返す */
        public List<MapObject> TapTreasureBox(Action onTreasureQueueReady)
        {
            // 宝箱キュー取得通信
            PlayerFieldObjectTreasureLayoutCollect command = new PlayerFieldObjectTreasureLayoutCollect();
            // The collect command is queued first. Its response replaces player.treasureQueue and
            // then calls the optional callback, so the caller learns later when the queue is
            // usable, while the boxes leave the map right away.
            command.onReceive = (json) => {
                player.treasureQueue = TreasureQueue.Load(json);
                if (null != onTreasureQueueReady) {
                    onTreasureQueueReady();
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);

            // マップから宝箱削除
            List<MapObject> treasureBoxeObjs = new List<MapObject>();
            // Type 162000 objects are collected while map.objects is scanned, and their displayed
            // objects are removed during the scan. RemoveFieldObject then removes each one from
            // the building engine and the map in a second loop, outside the enumeration.
            foreach (var mapObj in map.objects) {
                if (162000 == mapObj.master_field_object_id) {
                    treasureBoxeObjs.Add(mapObj);
                    buildingEngine.RemoveObject(mapObj.id);
                }
            }

            foreach (var obj in treasureBoxeObjs) {
                RemoveFieldObject(obj);
            }

            return treasureBoxeObjs;
        }


        /* 施設の工事を即時完了する（クリスタル払い）のに必要なクリスタル総量を取得する */
        public uint GetFinishNowCrystalAmount(int mapObjectId)
        {
            MapObject mapObject = map.FindById(mapObjectId);
            if (null == mapObject) {
                throw new System.ArgumentException("no map object for " + mapObjectId);
            }
            // Only building, upgrading or removing objects have a price here, and any other state
            // throws.
            if (!mapObject.IsBuilding() && !mapObject.IsUpgrading() && !mapObject.IsRemoving())
            {
                throw new System.InvalidOperationException("illegal state " + mapObject.state);
            }

            long now = GetServerTime();
            // Work already past end_time costs 0.
            if (mapObject.end_time <= now)
            {
                return 0;
            }

            // Otherwise the remaining time goes through Converter.TimeToCrystal. Convert.ToUInt32
            // throws OverflowException if the result is outside uint range.
            return Convert.ToUInt32(Converter.TimeToCrystal(mapObject.end_time - now));
        }


        /** 建築・強化・撤去を即時完了できるか問い合わせる */
        public bool CanFinishNow(MapObject mapObject, out uint shortageAmount)
        {
            uint ignored;
            return CanFinishNow(mapObject , out shortageAmount, out ignored);
        }
        /// <summary>
        /// Unlike GetFinishNowCrystalAmount, Repairing is allowed here, and work already past
        /// end_time throws instead of returning 0.
        /// </summary>
        public bool CanFinishNow(MapObject mapObject, out uint shortageAmount , out uint requiredAmount)
        {
            if (mapObject.state != MapObject.State.Upgrading && mapObject.state != MapObject.State.Removing && 
                mapObject.state != MapObject.State.Building && mapObject.state != MapObject.State.Repairing)
            {
                // 来ると思ってないので
                throw new System.InvalidOperationException("Attempting to finish an already finished object: " + mapObject.id);
            }

            long now = GetServerTime();
            if (mapObject.end_time <= now) {
                throw new System.InvalidOperationException(
                        "Corrupted object. Id: " + mapObject.id +
                        " state:" + mapObject.state + " end_time:" + mapObject.end_time
                    );
            }

            // requiredAmount is set before the comparison, so it is filled on both outcomes.
            // Example: a cost of 30 with 12 held gives a shortage of 18 and false.
            long finishCrystal = Converter.TimeToCrystal(mapObject.end_time - now);
            long playerCrystal = GetPlayerCrystal();
            requiredAmount = (uint)finishCrystal;
            if (playerCrystal < finishCrystal) {
                shortageAmount = (uint)(finishCrystal - playerCrystal);
                return false;
            }

            shortageAmount = 0;
            return true;
        }


        /** 建築・強化・撤去を即時完了する */
        public void FinishNow(MapObject mapObject)
        {
            // Work already past end_time returns quietly, whereas CanFinishNow throws in that
            // case.
            long now = GetServerTime();
            if (mapObject.end_time <= now) {
                return;
            }
            
            // Lord-square work other than Building goes to the lord-specific finishers and never
            // reaches the layout shorten command. Any other lord-square state throws.
            if (mapObject.IsLordSquare() && MapObject.State.Building != mapObject.state) {
               switch (mapObject.state) {
               case MapObject.State.Repairing:
                   FinishLordRecoveryNow(mapObject);
                   return;
               case MapObject.State.UnitUpgrading:
                   FinishLordUpgradeNow(mapObject);
                   return;
               default:
                   throw new System.ArgumentException("Lord Square object unexpected state: " + mapObject.state);
               }
            }
            
            PlayerFieldObjectLayoutShorten command = null;
            // Building uses the base shorten command and every other state uses the upgrade
            // variant. The variant shares the Request type, so one request setup serves both.
            if (mapObject.state == MapObject.State.Building) {
                command = new PlayerFieldObjectLayoutShorten();
            } else {
                command = new PlayerFieldObjectLayoutUpgradeShorten();
            }

            // Crystals are charged locally at the same TimeToCrystal price CanFinishNow checks.
            // This method does not itself compare the player's balance.
            long finishCrystal = Converter.TimeToCrystal(mapObject.end_time - now);
            player.crystal.Subtract(finishCrystal);

            // request
            PlayerFieldObjectLayoutShorten.Request request = command.request;
            request.event_time = now;
            
            // 送信後、プレイヤーデータを更新する
            command.UpdateAfter();
            // The request is captured, and field_layout_id is read from the object only when the
            // command is sent.
            command.onSend = () =>
            {
                // 送信直前にフィールドレイアウトIDを設定する
                request.field_layout_id = mapObject.field_layout_id;
            };
            
            // 通信送信
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
            
            //アルケミストの解放
            ReleaseAlchemist(mapObject);

            // end_time is cleared first, and the checks below still read the old state.
            mapObject.SetEndTime(0);

            // 最終更新時刻を現在時刻にする
            if (mapObject.master_field_object_id == 103000) {
                mapObject.SetLastUpdateTime(now);
            }

            // Only an upgrade changes the level. Type 100000 passes its level before Upgrade to
            // SetNewByPalaceLevelUp, then the object levels up and the display gets the new level
            // and the Idle state.
            if (mapObject.state == MapObject.State.Upgrading) {
                
                if (100000 == mapObject.master_field_object_id) {
                    SetNewByPalaceLevelUp(mapObject.field_object_level);
                }
                
                mapObject.Upgrade();
                
                // When the Palace reaches level 3, one of two tip dialogs opens, depending on
                // which dialogs have already been shown.
                if ( mapObject == Palace && mapObject.field_object_level == 3){
                    if( Tutorial.HasOpenedTipDialog(Tutorial.Dialog.EndTrainSupportByPalaceLevel) ||
                        Tutorial.HasOpenedTipDialog(Tutorial.Dialog.EndTrainSupportByNpc)
                        ){
                        Tutorial.OpenTipDialog(Tutorial.Dialog.TrainSoldier);
                    }
                    else if( !Tutorial.HasOpenedTipDialog(Tutorial.Dialog.EndTrainSupportByNpc) ){
                        Tutorial.OpenTipDialog(Tutorial.Dialog.EndTrainSupportByPalaceLevel);
                    }
                }
                
                buildingEngine.SetLevel(mapObject.id, mapObject.field_object_level);
                buildingEngine.SetState(mapObject.id, SusanooPlugin.State.Idle);
            }
            
            // Every finished job ends Idle. The Materia and Orb limits are then recomputed from
            // the whole map, so an upgraded storage building takes effect at once.
            mapObject.SetState(MapObject.State.Idle);
            Materia.SetLimit(map.CountSumMateria());
            Orb.SetLimit(map.CountSumOrb());

            
            // 門の場合は生産キューと兵舎情報を更新する
            if (mapObject is Map.Gate) {
                // A gate refreshes the production queue and all barrack info at the finish time.
                UpdateProduceQueue(now);
                SendAllBarrackInfo(now);
            }
            // プッシュ通知を取り消す
            LocalPushNotification.Cancel(mapObject.field_layout_id, false);

            // The gate's push is cancelled above by field layout id, then the soldier-ready
            // notification is set again.
            if (mapObject.IsGate())
            {
                SetSoldierReadyNotification();
            }
        }

        /** 素材の量を、それに相当するクリスタル量に換算する */
        public uint RequiredCrystalForResource(MasterFieldObjectLevelUpgrade.Type type, uint amount)
        {
            // Materia and Orb each have their own converter, and the result is cast to uint. Any
            // other resource type throws.
            switch (type) 
            {
            case MasterFieldObjectLevelUpgrade.Type.Materia:
                return (uint)Converter.MateriaToCrystal (amount);
            case MasterFieldObjectLevelUpgrade.Type.Orb:
                return (uint)Converter.OrbToCrystal(amount);
            default:
                throw new ArgumentException("Attempting to convert type: " + type + " to crystal?");
            }
        }
    }
}
