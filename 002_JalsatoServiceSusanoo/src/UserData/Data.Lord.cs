/*
 * Implements the lord features of the partial Data class against the shared player, map and
 * buildingEngine state: it builds the lord selection list, checks and shows level-up data, changes
 * the lord on a square, and lets skill points be spent or reset. Actions that change lords queue a
 * command on SusanooCommunicationEngine and then update the local player, square and plugin state
 * at once, without waiting for a reply. SetPluginLord pushes every attached lord into the building
 * plugin and stores the returned map object id on the lord. UpdateLord later uses that id when a
 * timed upgrade finishes, so it depends on SetPluginLord or ChangeActiveLord having run first.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.ServerAPI;

namespace Jalsato.Service.Susanoo.UserData
{
    public partial class Data 
    {
        /// <summary>
        /// Returns one LordSelectData per master lord, in show-position order, whether or not the
        /// player owns it. Owned lords are unlocked and take their level, runes and new flag from
        /// Player.Lord. A lord counts as activated and setable when any lord square on the map
        /// holds it. activeSquare only clears the setable flag of the lord it already holds.
        /// </summary>
        public ListEx<LordSelectData> GetLordsInfo(Map.MapObject activeSquare = null)
        {
            var lordMasterList = MasterFieldLord.GetLordListOrderByShowPosition();

            var squareList = map.GetLordSquareList();

            var result = new ListEx<LordSelectData>();

            foreach(var lordMaster in lordMasterList)
            {
                // A null result means the player does not own this lord, so the defaults below
                // describe it.
                var lord = player.GetLord(lordMaster.MasterFieldObjectId);

                // Defaults for an unowned lord: three "no" rune slots, locked, level 1, not
                // activated and not setable.
                ListEx<string> runeList = new ListEx<string>() { "no", "no", "no" };
                bool isActivated = false;
                bool isSetable = false;
                bool isLocked = true;
                bool isNew = false;
                int level = 1;

                if (lord != null)
                {
                    isLocked = false;
                    isNew = lord.IsNew();
                    runeList = lord.GetRunesState();
                    level = lord.field_object_level;

                    // Each pass tests the square first and then activeSquare, so for
                    // activeSquare's lord the later false wins once the list has any square. With
                    // an empty square list both flags stay false.
                    foreach(var square in squareList)
                    {
                        if(square.lord_master_field_object_id == lordMaster.MasterFieldObjectId)
                        {
                            isActivated = true;
                            isSetable = true;
                        }
                        if(activeSquare != null && activeSquare.lord_master_field_object_id == lordMaster.MasterFieldObjectId)
                        {
                            isSetable = false;
                        }
                    }
                }

                // The master object read here gives the id, the LWF name and the localized name
                // that are passed to LordSelectData.
                var masterFieldObject = MasterFieldObject.Get(lordMaster.MasterFieldObjectId);

                var lordInfo = new LordSelectData(masterFieldObject.Id, masterFieldObject.NameLwf, MasterText.GetText(masterFieldObject.Name), level, isActivated, isSetable, isLocked, isNew, runeList);

                result.Add(lordInfo);
            }

            return result;
        }

        /// <summary>
        /// Checks in a fixed order whether the lord on a square can level up. Wrong input and
        /// inconsistent data throw, while rules the player can meet return an Error code.
        /// shortageAmount comes from the unlock check or from the resource check, whichever decided
        /// the result. master stays null unless the method reaches the resource check.
        /// </summary>
        private UserData.Data.Error CanUpgradeLord(Map.MapObject square, out uint shortageAmount, out MasterFieldObjectLevelUpgrade.Element master)
        {
            shortageAmount = 0;
            master = null;

            if (square == null) throw new ArgumentException("lordSqure object must not be null");

            // Any square whose master_field_object_id is not 107000u is rejected with an
            // exception, not an error code.
            if (square.master_field_object_id != 107000u)
            {
                throw new ArgumentException("object must be a lord square");
            }
            // A lord id of 0 on the square means no lord is attached.
            if (square.lord_master_field_object_id == 0u)
            {
                return UserData.Data.Error.LordNotAttached;
            }

            // Only Idle can proceed. Repairing gives LordIsResting, and every other state,
            // including one that is already upgrading, throws.
            if (square.state != Map.MapObject.State.Idle)
            {
                if (square.state == Map.MapObject.State.Repairing)
                    return UserData.Data.Error.LordIsResting;
                else
                {
                    throw new InvalidOperationException("Square object unexpected state: " + square.state);
                }
            }

            uint masterID;
            // A maximum level of 0 means the level table has no rows for this lord, and it is
            // treated as broken master data.
            ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(square.lord_master_field_object_id);
            if (maxLevel == 0)
            {
                throw new InvalidOperationException("Couldn't get maximum level. Id " + square.lord_master_field_object_id);
            }

            Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("No lord in player lord list " + square.lord_master_field_object_id);
            }

            // Example: a lord at level 10 with a maximum of 10 returns MaximumLevelReached before
            // any unlock or cost lookup.
            if (lord.field_object_level >= maxLevel)
            {
                return UserData.Data.Error.MaximumLevelReached;
            }

            // The unlock conditions for the next level are checked before the cost, so a locked
            // level reports its unlock shortage rather than a resource shortage.
            var isUnlockedResult = IsUnlocked(lord.master_field_object_id, (ushort)(lord.field_object_level + 1), out shortageAmount);
            if (isUnlockedResult != UserData.Data.Error.NoError)
            {
                return isUnlockedResult;
            }

            // The upgrade row is keyed by the level-table id of level + 1, the level being bought.
            masterID = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(lord.master_field_object_id, (ushort)(lord.field_object_level + 1));
            master = MasterFieldObjectLevelUpgrade.Get(masterID);
            if (master == null)
            {
                throw new InvalidOperationException("Couldn't get master. Id " + masterID);
            }

            // The final result and shortage come from the resource check against the upgrade row
            // for the next level.
            return HasEnoughResourcesToUpgrade(master, out shortageAmount);
        }

        /// <summary>
        /// Puts lordId on the square. It queues PlayerFieldLordSet, updates the square, then places
        /// the lord in the building plugin at its current level and stores the plugin's map object
        /// id on the lord.
        /// </summary>
        public void ChangeActiveLord(Map.MapObject square, uint lordId)
        {
            var playerFieldLordSetCommand = new PlayerFieldLordSet();
            // The server time is taken once and sent as event_time, so the server records when the
            // change was made.
            var onlineNow = GetServerTime();

            playerFieldLordSetCommand.request.master_field_object_id = lordId;
            playerFieldLordSetCommand.request.event_time = onlineNow;
            // field_layout_id is read inside onSend, so the request carries the square's layout id
            // as it is when the command is sent, not when it is queued.
            playerFieldLordSetCommand.onSend = (() =>
            {
                playerFieldLordSetCommand.request.field_layout_id = square.field_layout_id;
            });
            // The command is queued before the local square update and the lord lookup below, so
            // it is already queued if that lookup throws.
            SusanooCommunicationEngine.GetInstance().AddCommand(playerFieldLordSetCommand);

            // Must stay before the lord lookup below, which reads the lord id from the square
            // after this call. The plugin gets the lord's real level, as in SetPluginLord.
            square.SetLord(lordId);

            // The id is read back from the square, which by now holds lordId.
            var lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("No lord in player lord list " + square.lord_master_field_object_id);
            }

            // set lord to SP plugin
            int mapObjectId = buildingEngine.SetLord(square.id, lordId, lord.field_object_level);

            // save map object id to Player.lord
            lord.SetMapObjectId(mapObjectId);
        }

        /// <summary>
        /// Syncs the building plugin with every lord square that has a lord attached. Each lord is
        /// placed at its stored level, the returned map object id is kept on the lord, and a
        /// Repairing square is mirrored as Repairing in the plugin. Squares with lord id 0 are
        /// skipped.
        /// </summary>
        private void SetPluginLord()
        {
            foreach (var lordSquare in map.GetLordSquareList())
            {
                // An id of 0 means the square is empty, so there is nothing to place.
                if (lordSquare.lord_master_field_object_id != 0u)
                {
                    var lord = player.GetLord(lordSquare.lord_master_field_object_id);
                    if (lord == null)
                    {
                        // An attached lord that the player does not own is treated as inconsistent
                        // data.
                        throw new InvalidOperationException("no lord in player lord list " + lordSquare.lord_master_field_object_id);
                    }
                    // set lord to SP plugin
                    int mapObjectId = buildingEngine.SetLord(lordSquare.id, lord.master_field_object_id, lord.field_object_level);
                    // save map object id to Player.lord
                    lord.SetMapObjectId(mapObjectId);

                    //set state plugin lord squre
                    if (lordSquare.state == Map.MapObject.State.Repairing)
                    {
                        // Only the Repairing state is copied. Other non-idle states are not passed
                        // to the plugin here.
                        buildingEngine.SetState(lordSquare.id, SusanooPlugin.State.Repairing);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes lord-square timers that have expired by now. A finished upgrade raises the
        /// lord's level, updates the plugin level and sends LordUpgradeComplete. Any expired
        /// non-idle square, including a Repairing one, then returns to Idle through RecoverLord.
        /// </summary>
        private void UpdateLord(long now)
        {
            foreach (var lordSquare in map.GetLordSquareList())
            {
                if (lordSquare.state != Map.MapObject.State.Idle)
                {
                    // The comparison is inclusive. Example: end_time 1000 and now 1000 finishes
                    // the timer on this call.
                    if (now >= lordSquare.end_time)
                    {
                        // A finished rest needs no extra step beyond the RecoverLord call below.
                        if (lordSquare.state == Map.MapObject.State.Repairing)
                        {
                        }
                        else if (lordSquare.state == Map.MapObject.State.UnitUpgrading)
                        {
                            // This lookup has no null check, so an upgrading square must hold a
                            // lord the player owns.
                            Player.Lord lord = player.GetLord(lordSquare.lord_master_field_object_id);
                            lord.UpgradeLevel();
                            //set plugin lord level
                            buildingEngine.SetLevel(lord.map_object_id, lord.field_object_level);
                            SendCompleteEvent(PlayerFieldComplete.EventType.LordUpgradeComplete, lordSquare.field_layout_id);
                        }

                        // Runs for every expired non-idle state, so the square cannot stay in its
                        // timed state after end_time.
                        RecoverLord(lordSquare);
                    }
                }
            }
        }

        /// <summary>
        /// Sets both the plugin and the square back to Idle, so the two records of the state stay
        /// in step.
        /// </summary>
        private void RecoverLord(Map.MapObject square)
        {
            buildingEngine.SetState(square.id, SusanooPlugin.State.Idle);
            square.SetState(Map.MapObject.State.Idle);
        }

        /// <summary>
        /// Ends a lord's rest early by paying crystal for the time still left. It deducts crystal
        /// locally, queues PlayerFieldLordRecoverShorten and returns the square to Idle at once.
        /// </summary>
        private void FinishLordRecoveryNow(Jalsato.Service.Susanoo.UserData.Map.MapObject mapObject)
        {
            long onlineNow = GetServerTime();

            var playerFieldLordRecoverShortenCommand = new PlayerFieldLordRecoverShorten();
            playerFieldLordRecoverShortenCommand.request.master_field_object_id = mapObject.lord_master_field_object_id;
            playerFieldLordRecoverShortenCommand.request.event_time = onlineNow;
            // The cost comes from end_time minus the current server time, so the later this is
            // called, the fewer crystals it costs.
            long orbToSubtract = Converter.TimeToCrystal(mapObject.end_time - onlineNow);

            player.crystal.Subtract(orbToSubtract);
            // UpdateAfter is called after the local crystal deduction and before the command is
            // queued.
            playerFieldLordRecoverShortenCommand.UpdateAfter();
            SusanooCommunicationEngine.GetInstance().AddCommand(playerFieldLordRecoverShortenCommand);

            RecoverLord(mapObject);
        }

        /// <summary>
        /// Fills lordLvUpData for the level-up screen and returns whether the square is upgrading
        /// right now. canUpgrade turns false only when the lord is already at maximum level. Stats
        /// are read for the current, next and maximum levels, and any missing master row throws.
        /// </summary>
        public bool GetLordLevelUpData(Map.MapObject square, out LordLevelUpData lordLvUpData, out bool canUpgrade)
        {
            canUpgrade = true;
            long onlinenow = GetServerTime();
            // This flag decides below whether the shown cost is the orb price of a new upgrade or
            // the crystal price of finishing the current one.
            bool isLevelUping = square.IsUnitUpgrading();

            Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("Not found lord");
            }

            int lordLevel = lord.field_object_level;
            int lordLevelAfter = lord.field_object_level + 1;
            int lordLevelMax = GetLordLevelMax(lord.master_field_object_id);

            //check
            if (lordLevel <= 0)
            {
                throw new InvalidOperationException("invalid lord level");
            }
            // Example: level 30 with a maximum of 30 gives 31, which is clamped to 30. canUpgrade
            // becomes false, and the "after" lookups then read the same rows as "max".
            if (lordLevelAfter > lordLevelMax)
            {
                canUpgrade = false;
                lordLevelAfter = lordLevelMax;
            }

            // The master object supplies only the LWF name passed to LordLevelUpData.
            MasterFieldObject.Element lordData = MasterFieldObject.Get(lord.master_field_object_id);

            //get field object
            MasterFieldObjectLevel.Element fieldObjectLevelnBefore = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(
                lord.master_field_object_id, (ushort)lordLevel);
            // The three level-table rows are fetched first because their Id keys every table read
            // after them.
            MasterFieldObjectLevel.Element fieldObjectLevelnAfter = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(
                lord.master_field_object_id, (ushort)lordLevelAfter);
            MasterFieldObjectLevel.Element fieldObjectLevelnMax = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(
                lord.master_field_object_id, (ushort)lordLevelMax);

            //check
            if (fieldObjectLevelnBefore == null || fieldObjectLevelnAfter == null || fieldObjectLevelnMax == null)
            {
                throw new InvalidOperationException("not found field object level");
            }

            //get field lord level
            MasterFieldLordLevel.Element fieldLordLevelnBefore = MasterFieldLordLevel.Get(fieldObjectLevelnBefore.Id);
            // The lord-level rows are fetched and null-checked here, but their values are not
            // passed to LordLevelUpData.
            MasterFieldLordLevel.Element fieldLordLevelnAfter = MasterFieldLordLevel.Get(fieldObjectLevelnAfter.Id);
            MasterFieldLordLevel.Element fieldLordLevelnMax = MasterFieldLordLevel.Get(fieldObjectLevelnMax.Id);

            //check
            if (fieldLordLevelnBefore == null || fieldLordLevelnAfter == null || fieldLordLevelnMax == null)
            {
                throw new InvalidOperationException("not found field lord level");
            }

            //get skill level
            MasterFieldLordSkillLevel.Element skillLevelBefore = MasterFieldLordSkillLevel.Get(fieldObjectLevelnBefore.Id);
            // The skill-level rows give the before and after values of Parameter1 to Parameter7
            // that feed the skill deltas further down.
            MasterFieldLordSkillLevel.Element skillLevelAfter = MasterFieldLordSkillLevel.Get(fieldObjectLevelnAfter.Id);
            MasterFieldLordSkillLevel.Element skillLevelMax = MasterFieldLordSkillLevel.Get(fieldObjectLevelnMax.Id);

            //check
            if (skillLevelBefore == null || skillLevelAfter == null || skillLevelMax == null)
            {
                throw new InvalidOperationException("not found field lord skill level");
            }

            //get military level
            MasterFieldMilitaryLevel.Element militaryLevelBefore = MasterFieldMilitaryLevel.Get(fieldObjectLevelnBefore.Id);
            // The military-level rows give AttackPoint and AttackSpeed for the three damage-rate
            // figures.
            MasterFieldMilitaryLevel.Element militaryLevelAfter = MasterFieldMilitaryLevel.Get(fieldObjectLevelnAfter.Id);
            MasterFieldMilitaryLevel.Element militaryLevelMax = MasterFieldMilitaryLevel.Get(fieldObjectLevelnMax.Id);

            //check
            if (militaryLevelBefore == null || militaryLevelAfter == null || militaryLevelMax == null)
            {
                throw new InvalidOperationException("not found field military level");
            }

            //get field lord 
            MasterFieldObjectLevelUpgrade.Element levelUpgradeData = MasterFieldObjectLevelUpgrade.Get(fieldObjectLevelnAfter.Id);
            if (levelUpgradeData == null)
            {
                throw new InvalidOperationException("not found field object level upgrade " + fieldObjectLevelnAfter.Id);
            }
            List<MasterFieldObjectLevelUnlock.Element> levelUnlockData = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(fieldObjectLevelnAfter.Id);
            // A level can list several unlock rows, but only the first is used for the lock state
            // and its description.
            if (levelUnlockData.Count == 0)
            {
                throw new InvalidOperationException("not found field object level upgrade " + fieldObjectLevelnAfter.Id);
            }
            MasterFieldObjectLevelUnlock.Element levelUnlockitem = levelUnlockData[0];
            if(levelUnlockitem == null)
            {
                throw new InvalidOperationException("not found field object level upgrade " + fieldObjectLevelnAfter.Id);
            }

            // By default the screen shows the full upgrade time and its orb price.
            int timeToComplete = (int)levelUpgradeData.TimeToComplete;
            int orb = (int)levelUpgradeData.ResourceQuantity;
            string resourceType = "orb";
            bool enoughResource = true;

            // Example: during an upgrade with 120 time units left, the screen shows 120 and the
            // cost TimeToCrystal(120) in crystal, checked against the player's crystal balance
            // instead of orb.
            if (isLevelUping)
            {
                timeToComplete = (int)(square.end_time - onlinenow);
                resourceType = "crystal";
                orb = (int)Converter.TimeToCrystal((uint)timeToComplete);
                if (orb > player.crystal.Value)
                {
                        enoughResource = false;
                }
            }
            else
            {
                if (orb > player.orb.Value)
                {
                    enoughResource = false;
                }
            }

            // isUnLocked reflects only the first unlock row's condition, and the shortage amount
            // is not used here.
            bool isUnLocked = false;
            uint shortageAmount;
            var isUnlockedResult = IsUnlocked(lord.master_field_object_id, levelUnlockitem, out shortageAmount);
            if (isUnlockedResult == Error.NoError) isUnLocked = true;

            string lockDescription = String.Empty;
            // Builds the lock label from the condition type. Rune, LordId and LordLevel use
            // localized names looked up by the Required id. Shield and BarrackLevel throw, and any
            // other value leaves the label empty.
            switch (levelUnlockitem.Type)
            {
                case MasterFieldObjectLevelUnlock.RequiredType.Palace:
                    lockDescription = "Palace";
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.TrainingCenter:
                    lockDescription = "Training Center";
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.Recipe:
                    lockDescription = "Recipe";
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.Rune:
                    var fieldLordRuneMaster = MasterFieldLordRune.Get(levelUnlockitem.Required);
                    if (fieldLordRuneMaster == null)
                    {
                        throw new ArgumentException("invalid id " + levelUnlockitem.Required);
                    }
                    lockDescription = MasterText.GetText(fieldLordRuneMaster.Name);
                    break;

                case MasterFieldObjectLevelUnlock.RequiredType.LordId:
                    var fieldLordMaster = MasterFieldObject.Get(levelUnlockitem.Required);
                    if (fieldLordMaster == null)
                    {
                        throw new ArgumentException("invalid id " + levelUnlockitem.Required);
                    }
                    lockDescription = MasterText.GetText(fieldLordMaster.Name);
                    break;
                // LordLevel is labeled with the name of the lord that Required points to, the same
                // way as LordId.
                case MasterFieldObjectLevelUnlock.RequiredType.LordLevel:
                    var fieldLordLvMaster = MasterFieldObject.Get(levelUnlockitem.Required);
                    if (fieldLordLvMaster == null)
                    {
                        throw new ArgumentException("invalid id " + levelUnlockitem.Required);
                    }
                    lockDescription = MasterText.GetText(fieldLordLvMaster.Name);
                    break;

                case MasterFieldObjectLevelUnlock.RequiredType.PlayerLevel:
                    lockDescription = "Player Level";
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.None:
                    lockDescription = "None";
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.Shield:
                case MasterFieldObjectLevelUnlock.RequiredType.BarrackLevel:
                    throw new InvalidOperationException("Master may be fraud");
            }

            var lordMaster = MasterFieldLord.Get(lord.master_field_object_id);
            ListEx<LordLevelUpDetailData> levelUpDetail = new ListEx<LordLevelUpDetailData>();

            // Active and passive entries read the same Parameter1 to Parameter7 values from the
            // skill-level rows. They differ only in the text id and in the unit conversion chosen
            // by the isActive flag.
            var paramActiveSkill1 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter1, lordMaster, skillLevelAfter.Parameter1, skillLevelBefore.Parameter1, "ActiveSkillParameter1");
            var paramActiveSkill2 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter2, lordMaster, skillLevelAfter.Parameter2, skillLevelBefore.Parameter2, "ActiveSkillParameter2");
            var paramActiveSkill3 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter3, lordMaster, skillLevelAfter.Parameter3, skillLevelBefore.Parameter3, "ActiveSkillParameter3");
            var paramActiveSkill4 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter4, lordMaster, skillLevelAfter.Parameter4, skillLevelBefore.Parameter4, "ActiveSkillParameter4");
            var paramActiveSkill5 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter5, lordMaster, skillLevelAfter.Parameter5, skillLevelBefore.Parameter5, "ActiveSkillParameter5");
            var paramActiveSkill6 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter6, lordMaster, skillLevelAfter.Parameter6, skillLevelBefore.Parameter6, "ActiveSkillParameter6");
            var paramActiveSkill7 = GetSkillLevelUpDetail(true, lordMaster.ActiveSkillParameter7, lordMaster, skillLevelAfter.Parameter7, skillLevelBefore.Parameter7, "ActiveSkillParameter7");

            var paramPassiveSkill1 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter1, lordMaster, skillLevelAfter.Parameter1, skillLevelBefore.Parameter1, "PassiveSkillParameter1");
            var paramPassiveSkill2 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter2, lordMaster, skillLevelAfter.Parameter2, skillLevelBefore.Parameter2, "PassiveSkillParameter2");
            var paramPassiveSkill3 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter3, lordMaster, skillLevelAfter.Parameter3, skillLevelBefore.Parameter3, "PassiveSkillParameter3");
            var paramPassiveSkill4 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter4, lordMaster, skillLevelAfter.Parameter4, skillLevelBefore.Parameter4, "PassiveSkillParameter4");
            var paramPassiveSkill5 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter5, lordMaster, skillLevelAfter.Parameter5, skillLevelBefore.Parameter5, "PassiveSkillParameter5");
            var paramPassiveSkill6 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter6, lordMaster, skillLevelAfter.Parameter6, skillLevelBefore.Parameter6, "PassiveSkillParameter6");
            var paramPassiveSkill7 = GetSkillLevelUpDetail(false, lordMaster.PassiveSkillParameter7, lordMaster, skillLevelAfter.Parameter7, skillLevelBefore.Parameter7, "PassiveSkillParameter7");

            // Passive changes are listed before active ones, and parameters that do not change are
            // left out because GetSkillLevelUpDetail returned null for them.
            if(paramPassiveSkill1 != null) levelUpDetail.Add(paramPassiveSkill1);
            if(paramPassiveSkill2 != null) levelUpDetail.Add(paramPassiveSkill2);
            if(paramPassiveSkill3 != null) levelUpDetail.Add(paramPassiveSkill3);
            if(paramPassiveSkill4 != null) levelUpDetail.Add(paramPassiveSkill4);
            if(paramPassiveSkill5 != null) levelUpDetail.Add(paramPassiveSkill5);
            if(paramPassiveSkill6 != null) levelUpDetail.Add(paramPassiveSkill6);
            if(paramPassiveSkill7 != null) levelUpDetail.Add(paramPassiveSkill7);
            if(paramActiveSkill1 != null) levelUpDetail.Add(paramActiveSkill1);
            if(paramActiveSkill2 != null) levelUpDetail.Add(paramActiveSkill2);
            if(paramActiveSkill3 != null) levelUpDetail.Add(paramActiveSkill3);
            if(paramActiveSkill4 != null) levelUpDetail.Add(paramActiveSkill4);
            if(paramActiveSkill5 != null) levelUpDetail.Add(paramActiveSkill5);
            if(paramActiveSkill6 != null) levelUpDetail.Add(paramActiveSkill6);
            if(paramActiveSkill7 != null) levelUpDetail.Add(paramActiveSkill7);

            // AttackSpeed is divided by the frame rate before it divides AttackPoint. Example:
            // AttackPoint 60, AttackSpeed 30 and frame rate 30 give 60 / 1 = 60, rounded up to an
            // int.
            float frameRate = SusanooPlugin.GetFrameRate();

            // The isMax flag passed here is lordLevel >= lordLevelMax, and the last argument is
            // the first unlock row's Required value cast to int.
            lordLvUpData = new LordLevelUpData(
                lordData.NameLwf,
                lordLevel,
                lordLevelAfter,
                lordLevelMax,
                lordLevel >= lordLevelMax,
                timeToComplete,
                (int)Math.Ceiling((double)(militaryLevelBefore.AttackPoint / (militaryLevelBefore.AttackSpeed / frameRate))), //Dps But unit is frame
                fieldObjectLevelnBefore.Hp,
                (int)Math.Ceiling((double)(militaryLevelAfter.AttackPoint / (militaryLevelAfter.AttackSpeed / frameRate))), //Dps But unit is frame
                fieldObjectLevelnAfter.Hp,
                (int)Math.Ceiling((double)(militaryLevelMax.AttackPoint / (militaryLevelMax.AttackSpeed / frameRate))), //Dps But unit is frame
                fieldObjectLevelnMax.Hp,
                levelUpDetail,
                orb,
                resourceType,
                enoughResource,
                isUnLocked,
                lockDescription,
                (int)levelUnlockitem.Required
                );

            return isLevelUping;
        }

        /// <summary>
        /// Returns a change row for one skill parameter, or null when it should not be shown. Both
        /// values go through the active or passive unit conversion before they are subtracted.
        /// Example: 10 before and 15 after give an effect value of 5.
        /// </summary>
        private LordLevelUpDetailData GetSkillLevelUpDetail(bool isActive, uint targetParameterTextId, MasterFieldLord.Element master, float afterParameter, float beforeParameter, string skillParameterName)
        {
            float before;
            float after;

            if (isActive)
            {
                before = ActiveSkillUnitConversion(master.MasterFieldObjectId, beforeParameter, skillParameterName);
                after = ActiveSkillUnitConversion(master.MasterFieldObjectId, afterParameter, skillParameterName);
            }
            else
            {
                before = PassiveSkillUnitConversion(master.MasterFieldObjectId, beforeParameter, skillParameterName);
                after = PassiveSkillUnitConversion(master.MasterFieldObjectId, afterParameter, skillParameterName);
            }
            var effectValue = after - before;

            // A change of 0 is hidden, and so is a parameter whose Japanese text is the
            // "__EMPTY__" marker, even when the value changes.
            if (effectValue != 0 && MasterTextJapanese.GetText(targetParameterTextId) != "__EMPTY__")
            {
                // The row's type label and skill name follow isActive, and the percent flag comes
                // from the master for this parameter's text id.
                LordLevelUpDetailData detailValue = new LordLevelUpDetailData(isActive ? "activeSkill" : "passiveSkill", 
                    isActive ? MasterText.GetText(master.ActiveSkillName) : MasterText.GetText(master.PassiveSkillName),
                    MasterText.GetText(targetParameterTextId),
                    effectValue,
                    master.IsPercent(targetParameterTextId)
                    );

                return detailValue;
            }
            return null;
        }

        /// <summary>
        /// Gives the time left on a running level-up, its crystal price and whether the player can
        /// pay it. Example: end_time 500 and server time 380 give 120 time units,
        /// TimeToCrystal(120) crystals, and true if crystal is at least that much.
        /// </summary>
        public void GetLordLvUpRefreshData(Map.MapObject square, out int timeToComplete, out uint requiredCrystal, out bool hasEnoughResource)
        {
            long onlineNow = GetServerTime();

            // Once the end time has passed, the method logs a warning and returns zero time, zero
            // cost and true, instead of a negative time.
            if (onlineNow >= square.end_time)
            {
                ErrorEngine.LogWarning("called although level up has been completed already");
                timeToComplete = 0;
                requiredCrystal =  0;
                hasEnoughResource = true;
                return;
            }

            timeToComplete = (int)(square.end_time - onlineNow);
            requiredCrystal = (uint)Converter.TimeToCrystal((uint)timeToComplete);
            hasEnoughResource = (requiredCrystal <= player.crystal.Value);
        }

        /// <summary>
        /// Builds the skill screen for the lord on a square. It lists every skill tier up to the
        /// tier of the maximum level, with each tier's effects, the level that opens it, and
        /// whether it is open or newly opened. Afterwards it records the current tier as seen, both
        /// on the server and on the lord.
        /// </summary>
        public void GetLordSkillEdit(Map.MapObject square, out SkillData skillData)
        {
            Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("Not found lord");
            }

            ushort minLevel = 1;
            ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(lord.master_field_object_id);

            int maxSkillPoint;
            int useSkillPoint;
            int freeSkillPoint;
            // freeSkillPoint is passed into each EffectData, so every effect can be compared with
            // the points still available.
            GetSkillPoint(lord, out maxSkillPoint, out useSkillPoint, out freeSkillPoint);

            var lordMaster = MasterFieldObject.Get(lord.master_field_object_id);

            MasterFieldObjectLevel.Element fieldObjectLevel;
            MasterFieldLordLevel.Element fieldlordLevel;
            GetMasterFieldLordLevel(lord.master_field_object_id, lord.field_object_level,
                                    out fieldObjectLevel, out fieldlordLevel);

            MasterFieldObjectLevel.Element fieldObjectLevelMax;
            MasterFieldLordLevel.Element fieldlordLevelMax;
            GetMasterFieldLordLevel(lord.master_field_object_id, maxLevel,
                                    out fieldObjectLevelMax, out fieldlordLevelMax);

            //get skill effect
            ListEx<SkillEffectData> listSkillEffectData = new ListEx<SkillEffectData>();
            // The loop covers the tiers of the maximum level, so tiers the lord has not reached
            // yet are shown too, flagged as not opened.
            int maxSkillTire = fieldlordLevelMax.SkillTier;
            for (int loopIndex = 1; loopIndex <= maxSkillTire; loopIndex++)
            {
                //get skill effect data
                List<MasterFieldLordSkillEffect.Element> datas = MasterFieldLordSkillEffect.GetSkillList(
                         lord.master_field_object_id, loopIndex);

                ListEx<EffectData> effectDataList = new ListEx<EffectData>();
                int requiredLevel = 0;

                //view state
                bool isNotOpenedTier = (loopIndex > fieldlordLevel.SkillTier);
                // Example: opened_skill_tier 1 and current tier 3 mark tiers 2 and 3 as new, while
                // tier 4 is not opened and not new.
                bool newSkillTier = ((loopIndex > lord.opened_skill_tier) && !(loopIndex > fieldlordLevel.SkillTier));
                
                foreach (var skilldata in datas)
                {
                    bool isPercent = (skilldata.EffectType == MasterFieldLordSkillEffect.EffectTypes.Percent);
                    bool isEnhanced = lord.CheckEnhancedSkill(skilldata.Id);
                    EffectData effectData = new EffectData(skilldata.Id, MasterText.GetText(skilldata.Name),
                                                           skilldata.GetEffectNumberToShow(), isPercent, skilldata.Cost,
                                                           freeSkillPoint, isEnhanced);

                    // The required level is searched only once per tier, when the first effect is
                    // processed. A tier with no effects keeps 0.
                    if (requiredLevel == 0)
                    {
                        //get required lord level
                        MasterFieldObjectLevel.Element _fieldObjectLevel;
                        MasterFieldLordLevel.Element _fieldlordLevel;
                        // The scan runs from level 1 up and takes the first level whose SkillTier
                        // equals this tier exactly. If none matches, requiredLevel stays 0 and the
                        // scan runs again for the next effect.
                        for (ushort loopLevel = minLevel; loopLevel <= maxLevel; loopLevel++)
                        {
                            GetMasterFieldLordLevel(lord.master_field_object_id, loopLevel,
                                                    out _fieldObjectLevel, out _fieldlordLevel);
                            if (_fieldlordLevel.SkillTier == loopIndex)
                            {
                                requiredLevel = loopLevel;
                                break;
                            }
                        }
                    }

                    effectDataList.Add(effectData);
                }

                var skillEffectdata = new SkillEffectData(requiredLevel, isNotOpenedTier, newSkillTier, effectDataList);
                listSkillEffectData.Add(skillEffectdata);
            }

            var lordData = MasterFieldLord.Get(lord.master_field_object_id);
            uint orb;
            uint shortage;
            // Only the crystal cost is used here, and the returned error is ignored. With no
            // points spent the cost is 0, so the affordability flag is true.
            CanResetLordSkills(square, out shortage, out orb);
            skillData = new SkillData(lordMaster.NameLwf, MasterText.GetText(lordData.ActiveSkillName),
                                           lord.field_object_level, freeSkillPoint, maxSkillPoint,
                                           (int)orb, "crystal", player.crystal.Value >= orb,
                                           listSkillEffectData, fieldlordLevel.SkillTier);

            //mark newly opened skill tiers as read
            if (lord.opened_skill_tier < fieldlordLevel.SkillTier)
            {
                // The skill data is built before opened_skill_tier is raised, so the new-tier
                // flags show on this call and are cleared for later ones.
                var playerFieldLordSkillReadCommand = new PlayerFieldLordSkillRead();
                playerFieldLordSkillReadCommand.request.master_field_object_id = lord.master_field_object_id;
                playerFieldLordSkillReadCommand.request.opened_skill_tier = fieldlordLevel.SkillTier;
                SusanooCommunicationEngine.GetInstance().AddCommand(playerFieldLordSkillReadCommand);

                lord.SetOpenedSkillTier(fieldlordLevel.SkillTier);
            }
        }

        /// <summary>
        /// Fetches the level-table row and the lord-level row for one lord level, throwing if
        /// either is missing, so callers can use both outputs without null checks.
        /// </summary>
        public void GetMasterFieldLordLevel(uint masterFieldObjectId, ushort level, 
            out MasterFieldObjectLevel.Element masterFieldObjectLevel, out MasterFieldLordLevel.Element masterFieldLordLevel)
        {
            masterFieldObjectLevel =
                MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(masterFieldObjectId, level);
            if (masterFieldObjectLevel == null)
            {
                throw new InvalidOperationException("not found field object level");
            }

            masterFieldLordLevel =
               MasterFieldLordLevel.Get(masterFieldObjectLevel.Id);
            if (masterFieldLordLevel == null)
            {
                throw new InvalidOperationException("not found field lord level");
            }
        }

        /// <summary>
        /// Checks whether the lord's spent skill points can be refunded. It returns
        /// LordIsNotEnhancedSkill when nothing is spent and NotEnoughCrystal when the balance is
        /// short. requiredAmount is set before the balance check, so callers get the price even on
        /// failure.
        /// </summary>
        public Data.Error CanResetLordSkills(Map.MapObject square, out uint shortageAmount, out uint requiredAmount)
        {
            shortageAmount = 0;
            requiredAmount = 0;

            Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("Not found lord");
            }

            int maxSkillPoint;
            int useSkillPoint;
            int freeSkillPoint;
            GetSkillPoint(lord, out maxSkillPoint, out useSkillPoint, out freeSkillPoint);

            if (useSkillPoint == 0)
            {
                return UserData.Data.Error.LordIsNotEnhancedSkill;
            }

            // The price scales with the points spent, through SkillPointToCrystal.
            requiredAmount = (uint)Converter.SkillPointToCrystal((uint)useSkillPoint);

            if (requiredAmount > player.crystal.Value)
            {
                // Example: a price of 50 with 30 crystal gives a shortage of 20.
                shortageAmount = requiredAmount - (uint)player.crystal.Value;
                return UserData.Data.Error.NotEnoughCrystal;
            }

            return UserData.Data.Error.NoError;
        }

        /// <summary>
        /// Works out the skill points for the lord's current level. The maximum comes from the
        /// lord-level row, the used amount is the sum of the costs of all enhanced skills, and free
        /// is the difference. Example: a maximum of 10 with skills costing 3 and 4 gives 7 used and
        /// 3 free.
        /// </summary>
        public void GetSkillPoint(Player.Lord lord, out int maxSkillPoint, out int useSkillPoint, out int freeSkillPoint)
        {
            //get master field object level
            MasterFieldObjectLevel.Element fieldObjectLevel =
                MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(lord.master_field_object_id, lord.field_object_level);
            if (fieldObjectLevel == null)
            {
                throw new InvalidOperationException("not found field object level");
            }

            MasterFieldLordLevel.Element fieldlordLevel =
               MasterFieldLordLevel.Get(fieldObjectLevel.Id);
            if (fieldlordLevel == null)
            {
                throw new InvalidOperationException("not found field lord level");
            }

            maxSkillPoint = fieldlordLevel.SkillPoint;
            useSkillPoint = 0;
            freeSkillPoint = 0;

            //get enhanced skill
            if (lord.skill_enhanced != null)
            {
                foreach (var skillId in lord.skill_enhanced)
                {
                    MasterFieldLordSkillEffect.Element skillEffect = MasterFieldLordSkillEffect.Get(skillId);
                    if (skillEffect == null)
                    {
                        throw new InvalidOperationException("not found field lord skill effect");
                    }

                    useSkillPoint += (int)skillEffect.Cost;
                }
            }

            // Spending more than the maximum is treated as corrupt data and throws, so free is
            // never negative.
            if (useSkillPoint > maxSkillPoint)
            {
                throw new InvalidOperationException("Invalid number of skill point");
            }

            freeSkillPoint = maxSkillPoint - useSkillPoint;
        }

        /// <summary>
        /// Refunds every enhanced skill on the lord for crystal. It queues
        /// PlayerFieldLordSkillReset with the free points before and after the reset, deducts
        /// crystal locally and clears the lord's enhanced skills.
        /// </summary>
        public void ResetLordSkills(Map.MapObject square)
        {
            Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("Not found lord");
            }

            //check
            uint orb;
            uint shortageAmount;
            // Any result other than NoError throws, including NotEnoughCrystal, even though the
            // message names only the not-enhanced case.
            if (CanResetLordSkills(square, out shortageAmount, out orb) != UserData.Data.Error.NoError)
            {
                throw new InvalidOperationException("Lord is not enhanced skills.");
            }

            int maxSkillPoint;
            int useSkillPoint;
            int freeSkillPoint;
            GetSkillPoint(lord, out maxSkillPoint, out useSkillPoint, out freeSkillPoint);

            long onlineNow = GetServerTime();

            var playerFieldLordSkillResetCommand = new PlayerFieldLordSkillReset();
            playerFieldLordSkillResetCommand.request.master_field_object_id = lord.master_field_object_id;
            // The request reports free points going from their current value to the full maximum,
            // since the reset frees every point.
            playerFieldLordSkillResetCommand.request.skill_point_before = (ushort)freeSkillPoint;
            playerFieldLordSkillResetCommand.request.skill_point_after = (ushort)maxSkillPoint;
            playerFieldLordSkillResetCommand.request.event_time = onlineNow;

            // The crystal deduction and UpdateAfter come before the command is queued, and the
            // local skill list is cleared last.
            player.crystal.Subtract(orb);
            playerFieldLordSkillResetCommand.UpdateAfter();
            SusanooCommunicationEngine.GetInstance().AddCommand(playerFieldLordSkillResetCommand);

            lord.ClearEnhancedSkill();
        }

        /// <summary>
        /// Spends skill points on one effect. Invalid requests throw, while a lack of points is
        /// reported through error, which stays null on success. On success it queues
        /// PlayerFieldLordSkillAcquire and records the skill on the lord locally.
        /// </summary>
        public void AddSkillEffect(Map.MapObject square, uint skillEffectId, out string error)
        {
            error = null;

            Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
            if (lord == null)
            {
                throw new InvalidOperationException("Not found lord");
            }

            MasterFieldLordSkillEffect.Element skillEffect = MasterFieldLordSkillEffect.Get(skillEffectId);
            if (skillEffect == null)
            {
                throw new InvalidOperationException("Unknown skill : " + skillEffectId);
            }

            // The effect must belong to this lord's master object.
            if(lord.master_field_object_id != skillEffect.MasterFieldObjectId)
            {
                throw new InvalidOperationException("Can not enhanced skill : " + skillEffectId);
            }

            MasterFieldObjectLevel.Element fieldObjectLevel;
            MasterFieldLordLevel.Element fieldlordLevel;
            GetMasterFieldLordLevel(lord.master_field_object_id, lord.field_object_level,
                                    out fieldObjectLevel, out fieldlordLevel);

            // The effect's tier must be open at the lord's current level.
            if (fieldlordLevel.SkillTier < skillEffect.SkillTier)
            {
                throw new InvalidOperationException("Can not enhanced skill : " + skillEffectId);
            }
            if (lord.CheckEnhancedSkill(skillEffect.Id))
            {
                throw new InvalidOperationException("Already enhanced skill");
            }

            int maxSkillPoint;
            int useSkillPoint;
            int freeSkillPoint;
            GetSkillPoint(lord, out maxSkillPoint, out useSkillPoint, out freeSkillPoint);

            // Example: 3 free points against a cost of 4 sets error to the text with id 6700000u
            // and sends nothing.
            if (freeSkillPoint < skillEffect.Cost)
            {
                error = MasterText.GetText(6700000u);
                return;
            }

            long onlineNow = GetServerTime();

            var playerFieldLordSkillAcquireCommand = new PlayerFieldLordSkillAcquire();
            playerFieldLordSkillAcquireCommand.request.master_field_object_id = lord.master_field_object_id;
            playerFieldLordSkillAcquireCommand.request.master_field_lord_skill_effect_id = skillEffect.Id;
            playerFieldLordSkillAcquireCommand.request.skill_point_before = (ushort)freeSkillPoint;
            // Points after are the free points minus the cost. Example: 5 free and a cost of 2
            // send 5 and 3.
            playerFieldLordSkillAcquireCommand.request.skill_point_after = (ushort)(freeSkillPoint - skillEffect.Cost);
            playerFieldLordSkillAcquireCommand.request.event_time = onlineNow;

            SusanooCommunicationEngine.GetInstance().AddCommand(playerFieldLordSkillAcquireCommand);

            // The skill is recorded locally after the command is queued, so later GetSkillPoint
            // calls count its cost at once.
            lord.AddEnhancedSkill(skillEffect.Id);
        }
    }
}
