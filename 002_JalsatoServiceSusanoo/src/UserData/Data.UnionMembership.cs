/*
 * Handles union membership and related player upkeep on the shared Data object: approving join
 * requests and invitations, joining, creating and leaving a union, buying union flags, and
 * requesting, sending and listing reinforcements. Most of these build a server command, sometimes
 * change local player state first, and queue it on SusanooCommunicationEngine with a callback that
 * updates player and reports a success flag plus display text. Update is the per-tick routine that
 * finishes expired building timers, recomputes resource limits and, every 60 server seconds, calls
 * UpdateAll, which refreshes notification badges, server time, union data and toast messages. The
 * remaining methods assemble world map and area view data from master tables and player.world.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Jalsato.Service.Susanoo.Map;
    using Jalsato.Service.Susanoo.ServerAPI;
    using Jalsato.Service.Susanoo.Ui;
    using Jalsato.Ville.LitJson;
    using Member = Jalsato.Service.Susanoo.ServerAPI.Union.Member;
    using Role = Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role;
    using QualifyType = Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType;
    using StyleType = Jalsato.Service.Susanoo.ServerAPI.Union.StyleType;
    using TalkType = Jalsato.Service.Susanoo.ServerAPI.Union.TalkType;
    using RequiredTrophy = Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy;


    public partial class Data
    {
        /// <summary>
        /// Shared by ApproveJoinRequest and ApproveJoinInvitation; type only changes the text
        /// chosen for the post. The answer arrives asynchronously, and onReceive gets the result's
        /// success flag with the text to post, or false with an error text.
        /// </summary>
        private void ApproveRequest(Player.UnionNotificationResult.Type type, ulong unionNotificationId, bool approved, Action<bool, string> onReceive)
        {
            Member.ApprovalType approval = approved ? Member.ApprovalType.Approved : Member.ApprovalType.Rejected;
            UnionMemberApproval cmd = new UnionMemberApproval();
            cmd.request.player_notification_union_id = unionNotificationId;
            cmd.request.approval = approval;
            // The JSON is parsed twice: once into the typed response for status and union, and
            // once as raw JsonData so UnionNotificationResult.Load can read fields the typed
            // response lacks.
            cmd.onReceive = (string json) => {
                cmd.response = cmd.ToObject(json);
                if (cmd.response.status == 1)
                {
                    JsonData data = JsonMapper.ToObject(json);
                    Player.UnionNotificationResult result = Player.UnionNotificationResult.Load(data);
                    // The notification must still be in the local cache when the reply arrives; if
                    // it was removed meanwhile, the callback throws instead of reporting.
                    Player.UnionNotification notification = player.GetUnionNotification(unionNotificationId);
                    if (notification == null)
                    {
                        throw new ArgumentException("Invalid union notification id " + unionNotificationId);
                    }
                    Union responseUnion = cmd.response.union;
                    if (responseUnion != null)
                    {
                        // When the reply carries union data, player.union is rebuilt from it but
                        // keeps the local reinforcement cooldown and role; a player with no union
                        // yet gets Role.Member and a cooldown of 0.
                        long nextReinforcementAvailableTime = player.union == null ? 0 : player.union.nextReinforcementAvailableTime;
                        Role role = player.union != null ? player.union.role : Role.Member;
                        player.union = new Player.Union(responseUnion.union_id, role,
                                                            responseUnion.union_name, responseUnion.message,
                                                            responseUnion.master_field_object_id, responseUnion.master_union_league_id, 1,
                                                            responseUnion.union_trophy, responseUnion.union_members,
                                                            responseUnion.required_trophy, responseUnion.talk, responseUnion.style, responseUnion.qualify,
                                                            nextReinforcementAvailableTime);
                    }
                    // Both names are copied before the notification is removed from the cache,
                    // because the text for the post is built from them afterwards.
                    string unionName = notification.unionName;
                    string playerName = notification.playerName;
                    RemoveUnionNoticeDataFromCache(notification);
                    string text = result.GetTextToPost(type, unionName, playerName, approval);
                    onReceive(result.success, text);
                }
                else
                {
                    // Failure texts are master text ids offset by 100000000, so response code 12
                    // looks up text 100000012; the same offset is used by JoinUnion, CreateUnion
                    // and RequestReinforcements.
                    string text = MasterText.GetText (100000000u + cmd.response.code);
                    onReceive(false, text);
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
        }

        public void ApproveJoinRequest(ulong unionNotificationId, bool approve, Action<bool, string> onReceive)
        {
            ApproveRequest(Player.UnionNotificationResult.Type.JoinApproval, unionNotificationId, approve, onReceive);
        }

        /// <summary>
        /// Only accepting is blocked when the player already belongs to a union; rejecting an
        /// invitation is always sent. The notification lookup here throws synchronously, before any
        /// command is queued.
        /// </summary>
        public void ApproveJoinInvitation(ulong unionNotificationId, bool approve, Action<bool, string> onReceive)
        {
            if (approve)
            {
                if (PlayerHasJoinedUnion())
                {
                    onReceive(false, MasterText.GetText(18000303u));
                    return;
                }
            }

            Player.UnionNotification notification = player.GetUnionNotification(unionNotificationId);
            if (notification == null)
            {
                throw new System.ArgumentException("union notification is not found");
            }

            ApproveRequest(Player.UnionNotificationResult.Type.InviteApproval, unionNotificationId, approve, onReceive);
        }

        /// <summary>
        /// The union is built locally from the caller's listing data before the request is sent,
        /// and is only assigned to player.union when the server accepts a union with open entry.
        /// Null name or message, or an unknown flag id, throw; over-long text is reported through
        /// onCompletion instead.
        /// </summary>
        public void JoinUnion(ulong unionId,
                                string unionName,
                                string unionMessage,
                                uint unionFlagId,
                                int trophyNum,
                                int currentUnionMember,
                                QualifyType unionQualify,
                                StyleType unionStyle,
                                TalkType unionTalk,
                                RequiredTrophy unionRequiredTrophy,
                                Action<bool, string> onCompletion)
        {
            if (unionName == null || unionMessage == null)
            {
                throw new System.ArgumentException("Null arguments are not allowed");
            }
            string unionFlag = MasterUnionFlag.GetNameLwfById(unionFlagId);
            if (unionFlag == null)
            {
                throw new System.ArgumentException("No master for union flag id " + unionFlagId);
            }
            string errorMessage;
            // ValidateLength takes both strings by ref, so it may change them before they are
            // stored in the cached union.
            bool validated = ValidateLength(ref unionName, ref unionMessage, out errorMessage);
            if (!validated)
            {
                onCompletion(false, errorMessage);
                return;
            }
            long nextReinforcementAvailableTime = player.union == null ? 0 : player.union.nextReinforcementAvailableTime;
            // Trophies and member count are predicted as they will be after joining: with
            // trophyNum 1200, player.trophy 300 and 9 current members, the cached union gets 1500
            // trophies and 10 members. Both are cast to ushort, so sums above 65535 wrap.
            Player.Union cachedUnion = new Player.Union(unionId,
                                                        Member.Role.Member,
                                                        unionName, unionMessage,
                                                        unionFlagId, 1, 1,
                                                        (ushort)(trophyNum + player.trophy),
                                                        (ushort)(currentUnionMember + 1),
                                                        unionRequiredTrophy,
                                                        unionTalk,
                                                        unionStyle,
                                                        unionQualify,
                                                        nextReinforcementAvailableTime);
            if (SusanooConstants.USE_RTS_CONNECTION)
            {
                RtsUnionJoin join = new RtsUnionJoin();
                join.request.union_id = unionId;
                join.onReceiveUnionJoin = (RtsClient.UnionJoinResponse response) => {
                    if (response.code == 0)
                    {
                        // Only QualifyType.Anyone makes the player a member at once, taking the
                        // league id from the response. For InviteOnly the call still succeeds but
                        // player.union stays unchanged and the text is returned for display. Any
                        // other qualify type throws inside the callback.
                        switch (cachedUnion.qualify)
                        {
                        case QualifyType.Anyone:
                            Union responseUnion = response.union;
                            cachedUnion.masterUnionLeagueId = responseUnion.master_union_league_id;
                            player.union = cachedUnion;
                            SendFoxLtvFirstUnion();
                            onCompletion(true, null);
                            break;

                        case QualifyType.InviteOnly:
                            onCompletion(true, MasterText.GetText(100801008u));
                            break;

                        default:
                            throw new ArgumentException("Invalid qualify type for union id = " + cachedUnion.id);
                        }
                    }
                    else
                    {
                        onCompletion(false, MasterText.GetText(100000000u + response.code));
                    }
                };
                SusanooCommunicationEngine.GetInstance().AddCommand(join);
            }
            else
            {
                // Without the RTS connection no request is sent and the caller gets false with a
                // fixed message.
                onCompletion(false, "Need RTS");
            }
        }

        /// <summary>
        /// Runs local length checks, then an asynchronous word moderation check, and only after
        /// both pass charges the creation cost and sends the request. On a server error the charge
        /// is refunded, so a rejected creation leaves orb and crystal as they were.
        /// </summary>
        public void CreateUnion(string unionName,
                                uint unionFlagId,
                                string unionMessage,
                                QualifyType unionQualify,
                                StyleType unionStyle,
                                TalkType unionTalk,
                                RequiredTrophy unionRequiredTrophy,
                                Action<bool, string> onCompletion)
        {
            if (unionName == null || unionMessage == null)
            {
                throw new System.ArgumentException("Null arguments are not allowed");
            }
            string unionFlag = MasterUnionFlag.GetNameLwfById(unionFlagId);
            if (unionFlag == null)
            {
                throw new System.ArgumentException("No master for union flag id " + unionFlagId);
            }
            string errorMessage;
            bool validated = ValidateLength(ref unionName, ref unionMessage, out errorMessage);
            if (!validated)
            {
                onCompletion(false, errorMessage);
                return;
            }

            // Everything after this point runs in the moderation callback, so onCompletion can be
            // called later than CreateUnion returns.
            Moderation.Instance.ValidateWords(unionName, unionMessage, (bool success, string errorMessage2) =>
            {
                if (!success)
                {
                    onCompletion(false, errorMessage2);
                    return;
                }

                long nextReinforcementAvailableTime = player.union == null ? 0 : player.union.nextReinforcementAvailableTime;

                // The player becomes Leader of a one-member union whose trophy total is the
                // player's own. The id starts as UNION_JOIN_WAITING_ID and is replaced with the
                // server's union_id on success.
                Player.Union cachedUnion = new Player.Union(UNION_JOIN_WAITING_ID,
                                                        Member.Role.Leader,
                                                        unionName, unionMessage,
                                                        unionFlagId, 1, 1,
                                                        player.trophy,
                                                        1,
                                                        unionRequiredTrophy,
                                                        unionTalk,
                                                        unionStyle,
                                                        unionQualify,
                                                        nextReinforcementAvailableTime);

                if (SusanooConstants.USE_RTS_CONNECTION)
                {
                    RtsUnionAdd cmd = new RtsUnionAdd();
                    cmd.request.union_name = unionName;
                    cmd.request.master_field_object_id = unionFlagId;
                    cmd.request.message = unionMessage;
                    cmd.request.qualify = unionQualify;
                    cmd.request.required_trophy = unionRequiredTrophy;
                    cmd.request.talk = unionTalk;
                    cmd.request.style = unionStyle;
                    // The cost is taken locally before the command is queued, and UpdateAfter is
                    // called after that deduction; the request's orb and crystal before and after
                    // fields are what the rollback reads on failure. CreateUnionInternal throws
                    // when crystal cannot cover the cost, in which case nothing is queued.
                    CreateUnionInternal();
                    cmd.UpdateAfter();
                    cmd.onReceiveUnionAdd = (RtsClient.UnionCreateResponse response) => {
                        if (response.code == 0)
                        {
                            player.union = cachedUnion;
                            player.union.id = response.union_id;
                            SendFoxLtvFirstUnion();
                            onCompletion(true, null);
                        }
                        else
                        {
                            RollbackCreateUnionInternal(cmd.request.orb_before, cmd.request.orb_after, cmd.request.crystal_before, cmd.request.crystal_after);
                            onCompletion(false, MasterText.GetText(100000000u + response.code));
                        }
                    };
                    SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
                }
                else
                {
                    onCompletion(false, "Need RTS");
                }
            });
        }

        /// <summary>
        /// Charges the creation cost in orb, paying any shortfall in crystal. With 1000 orb
        /// required and 600 held, the shortage of 400 is converted with Converter.OrbToCrystal, orb
        /// drops to 0 and that crystal amount is subtracted; if crystal is short, it throws before
        /// changing either balance.
        /// </summary>
        private void CreateUnionInternal()
        {
            uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(950000u, 1);
            int orbRequired = (int)MasterFieldObjectLevelUpgrade.GetResourceQuantityByFieldObjectLevelId(fieldObjectLevelId);
            if (orbRequired <= player.orb.Value)
            {
                player.orb.Subtract(orbRequired);
            }
            else
            {
                int orbShortage = orbRequired - (int)player.orb.Value;
                long crystalRequired = Converter.OrbToCrystal(orbShortage);
                if (crystalRequired > player.crystal.Value)
                {
                    throw new System.ArgumentException("not enough crystal. required " + crystalRequired);
                }
                player.orb.Subtract(player.orb.Value);
                player.crystal.Subtract(crystalRequired);
            }
        }

        /// <summary>
        /// Refunds whatever was spent, as the difference between before and after values. With orb
        /// 600 before and 0 after, and crystal 100 before and 80 after, it adds back 600 orb and 20
        /// crystal; a resource that did not drop is left alone.
        /// </summary>
        private void RollbackCreateUnionInternal(long orbBefore, long orbAfter, long crystalBefore, long crystalAfter)
        {
            long orb = orbBefore - orbAfter;
            long crystal = crystalBefore - crystalAfter;
            if (orb > 0)
            {
                AddPlayerOrb(orb);
            }
            if (crystal > 0)
            {
                AddPlayerCrystal(crystal);
            }
        }

        /// <summary>
        /// Does nothing when the player is in no union. player.union is cleared locally as soon as
        /// the command is queued, without waiting for a reply.
        /// </summary>
        public void LeaveUnion()
        {
            if (!PlayerHasJoinedUnion())
            {
                return;
            }
            if (SusanooConstants.USE_RTS_CONNECTION)
            {
                var com = new RtsUnionLeave();
                // The id must be read before player.union is set to null on the next line.
                com.request.union_id = player.union.id;
                player.union = null;
                SusanooCommunicationEngine.GetInstance().AddCommand(com);
            }
            else
            {
                Toast.SharedInstance().PopupMessage("Need RTS");
            }
        }

        /// <summary>
        /// Checks only orb against the creation cost. With 1000 required and 600 orb it returns
        /// NotEnoughOrb with shortage 400, although CreateUnionInternal can still cover that
        /// shortage with crystal; the caller decides whether to offer that.
        /// </summary>
        public Error CanCreateUnion(out int required, out int shortage)
        {
            uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(950000u, 1);
            required = (int)MasterFieldObjectLevelUpgrade.GetResourceQuantityByFieldObjectLevelId(fieldObjectLevelId);
            if (required > player.orb.Value)
            {
                shortage = required - (int)player.orb.Value;
                return Data.Error.NotEnoughOrb;
            }
            shortage = 0;
            return Data.Error.NoError;
        }

        /// <summary>
        /// Only flags priced in crystal are accepted; any other resource type throws. The master
        /// entry is used without a null check, so callers such as PurchaseUnionFlag check the id
        /// first.
        /// </summary>
        public void GetUnionFlagCost(uint masterFieldObjectId, out uint crystalRequired)
        {
            var element = MasterUnionFlag.Get(masterFieldObjectId);
            if (element.ResourceType != MasterUnionFlag.ResourceType.Crystal)
            {
                throw new System.ArgumentException("set invalid resource type. master_union_flag_id :  " + masterFieldObjectId);
            }
            crystalRequired = (uint)element.ResourceQuantity;
        }

        /// <summary>
        /// Charges crystal locally, calls UpdateAfter, and marks the flag as purchased before
        /// queueing the command; no reply handler is set, so the local purchase stands whatever the
        /// server answers.
        /// </summary>
        public void PurchaseUnionFlag(uint unionFlagId)
        {
            // Sending a wrong master id could inadvertently charge the user, so client also checks the master to make sure the id is correct
            if (MasterUnionFlag.Get(unionFlagId) == null)
            {
                throw new System.ArgumentException("No master for union flag id " + unionFlagId);
            }
            UnionFlagAdd cmd = new UnionFlagAdd();
            cmd.request.master_field_object_id = unionFlagId;
            cmd.request.event_time = GetServerTime();
            PurchaseUnionFlagInternal(unionFlagId);
            cmd.UpdateAfter();

            player.union_flags_purchased.Add(unionFlagId);

            SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
        }

        /// <summary>
        /// Throws without charging when crystal is below the cost; otherwise subtracts the full
        /// cost.
        /// </summary>
        private void PurchaseUnionFlagInternal(uint unionFlagId)
        {
            uint crystalRequired;
            GetUnionFlagCost(unionFlagId, out crystalRequired);
            if ((long)crystalRequired > player.crystal.Value)
            {
                throw new System.ArgumentException("not enough crystal. required " + crystalRequired);
            }
            player.crystal.Subtract(crystalRequired);
        }

        /// <summary>
        /// The PlayerPrefs key makes this a once-per-device event: it is set and saved before the
        /// plugin call, so later joins or creations skip it.
        /// </summary>
        private void SendFoxLtvFirstUnion()
        {
            if (!PlayerPrefs.HasKey("FoxFirstUnion"))
            {
                PlayerPrefs.SetInt("FoxFirstUnion", 1);
                PlayerPrefs.Save();
                FoxPlugin.sendLtv(2608);
            }
        }

        /// <summary>
        /// Requires player.union to be set. True once the stored next-available time is at or
        /// before the current server time.
        /// </summary>
        public bool CanRequestReinforcements()
        {
            return player.union.nextReinforcementAvailableTime <= GetServerTime();
        }

        /// <summary>
        /// A blank or whitespace-only message is replaced with the last message saved in
        /// PlayerPrefs, or a default master text if none was saved. The message is saved as soon as
        /// moderation passes, before the server answers; the cooldown only starts when the server
        /// replies with code 0.
        /// </summary>
        public void RequestReinforcements(string message, System.Action<bool, string> onCompleteValidation)
        {
            if (message.Trim() == string.Empty)
            {
                message = PlayerPrefs.GetString("LastReinforcementRequestMessage", MasterText.GetText(18702001u));
            }
            Moderation.Instance.ValidateWord(message, (bool success, string error) =>
            {
                if (success)
                {
                    PlayerPrefs.SetString("LastReinforcementRequestMessage", message);
                    UnionSoldierRequest cmd = new UnionSoldierRequest();
                    cmd.request.message = message;
                    cmd.onReceive = (string json) =>
                    {
                        cmd.response = cmd.ToObject(json);
                        if (cmd.response.code == 0)
                        {
                            // The cooldown is measured from the client's server-time clock when
                            // the reply arrives, not from when the request was sent.
                            player.union.nextReinforcementAvailableTime = REINFORCEMENT_ELAPSE + GetServerTime();
                            onCompleteValidation(true, null);
                        }
                        else
                        {
                            onCompleteValidation(false, MasterText.GetText(100000000u + cmd.response.code));
                        }
                    };
                    SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
                }
                else
                {
                    onCompleteValidation(false, error);
                }
            });
        }

        /// <summary>
        /// Validates that there is at least one unit and that every unit is non-null with a
        /// positive quantity, throwing otherwise. Sending is then two chained commands: a reserve
        /// that returns a serial, and a send that uses it.
        /// </summary>
        public void SendReinforcements(Union.Unit[] units, ulong targetPlayerId, Action<bool, string> onComplete)
        {
            if (units == null)
            {
                throw new System.ArgumentException("Cannot send null reinforcements");
            }
            if (units.Length <= 0)
            {
                throw new ArgumentException("Cannot send 0 reinforcements");
            }
            foreach (Union.Unit unit in units)
            {
                if (unit == null)
                {
                    throw new System.ArgumentException("Cannot send a null reinforcement");
                }
                if (unit.quantity <= 0)
                {
                    throw new System.ArgumentException("Cannot send 0 reinforcements of type " + unit.master_field_object_id);
                }
            }
            UnionSoldierDonateReserve cmdReserve = new UnionSoldierDonateReserve();
            cmdReserve.request.union_units = units;
            cmdReserve.request.target_player_id = targetPlayerId;
            cmdReserve.request.event_time = GetServerTime();
            cmdReserve.onReceive = (string json) =>
            {
                cmdReserve.response = cmdReserve.ToObject(json);
                // Here only a positive code means failure, and error texts use the 18000000 offset
                // rather than 100000000, so code 4 looks up text 18000004.
                if (cmdReserve.response.code > 0)
                {
                    uint masterTextId = 18000000u + cmdReserve.response.code;
                    onComplete(false, MasterText.GetText(masterTextId));
                }
                else
                {
                    UnionSoldierDonateSend cmdDonate = new UnionSoldierDonateSend();
                    cmdDonate.request.serial = cmdReserve.response.serial;
                    cmdDonate.request.target_player_id = targetPlayerId;
                    cmdDonate.request.event_time = GetServerTime();
                    cmdDonate.onReceive = (string json2) =>
                    {
                        cmdDonate.response = cmdDonate.ToObject(json2);
                        if (cmdDonate.response.code > 0)
                        {
                            uint masterTextId = 18000000u + cmdDonate.response.code;
                            onComplete(false, MasterText.GetText(masterTextId));
                        }
                        else
                        {
                            // The donations map is rebuilt entirely from the reply, keyed by
                            // target player, so entries absent from the response are dropped.
                            donations.Clear();
                            for (int i = 0; i < cmdDonate.response.donations.Length; i++)
                            {
                                Union.Donation donation = cmdDonate.response.donations[i];
                                donations[donation.target_player_id] = donation.quantity;
                            }
                            // The caller is told of success before the local soldier counts are
                            // reduced by SendSoldier.
                            onComplete(true, MasterText.GetText(18703000u));

                            SendSoldier(units);
                        }
                    };
                    SusanooCommunicationEngine.GetInstance().AddCommand(cmdDonate);
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(cmdReserve);
        }

        /// <summary>
        /// Removes each sent soldier from the map and from the player's unit counts one at a time:
        /// a unit with quantity 3 runs the inner loop three times. Throws if the building engine
        /// returns a layout id that is not a Gate, or if the player has no unit entry for that
        /// type.
        /// </summary>
        private void SendSoldier(Union.Unit[] units)
        {
            for (int i = 0; i < units.Length; i++)
            {
                Union.Unit unit = units[i];
                for (int j = 0; j < unit.quantity; j++)
                {
                    int field_layout_id = buildingEngine.SendBuildingSoldier(unit.master_field_object_id);
                    Map.Gate gate = map.FindById(field_layout_id) as Map.Gate;
                    if (gate == null)
                    {
                        throw new System.InvalidOperationException("not a gate " + field_layout_id);
                    }
                    gate.RemoveSoldier(unit.master_field_object_id);

                    Player.Unit playerSoldier = player.FindPlayerSoldier(unit.master_field_object_id);
                    if (playerSoldier == null)
                    {
                        throw new System.InvalidOperationException("no soldier " + unit.master_field_object_id);
                    }
                    playerSoldier.Decrement();
                    SetSoldierReadyNotification();
                }
            }
        }

        /// <summary>
        /// The reply's unit array is passed on as received, without checking the response code.
        /// </summary>
        public void GetListOfReinforcements(Action<Union.Unit[]> onComplete)
        {
            UnionSoldierList cmd = new UnionSoldierList();
            cmd.onReceive = (string json) =>
            {
                cmd.response = cmd.ToObject(json);
                onComplete(cmd.response.union_units);
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
        }

        public long GetServerTime()
        {
            return conf.GetServerTime();
        }

        public bool IsMapNull()
        {
            return map == null;
        }

        /// <summary>
        /// When eventTime is omitted the current server time is sent; Update passes the target's
        /// end time so the event is stamped with when the timer actually expired.
        /// </summary>
        public void SendCompleteEvent(PlayerFieldComplete.EventType t, ulong id, long? eventTime = null)
        {
            var com = new PlayerFieldComplete();
            com.request.field_layout_id = id;
            com.request.event_type = t;
            com.request.event_time = eventTime != null ? (long) eventTime : GetServerTime();

            com.onReceive = jdata => {
                JsonData obj = JsonMapper.ToObject(jdata);
                // soldier_progress is optional in the reply; soldier mission parameters are only
                // reloaded when it is present.
                if (obj["soldier_progress"] != null)
                {
                    player.LoadSoldierMissionParameters(obj["soldier_progress"]);
                }
            };

            SusanooCommunicationEngine.GetInstance().AddCommand(com);
        }

        /// <summary>
        /// Runs at most once per server second, and not at all before the building engine exists.
        /// Each alchemist house target whose timer has expired is finished according to its state,
        /// reset to idle, and then resource limits are recomputed; afterwards the production, unit
        /// upgrade, lord and rune timers are advanced.
        /// </summary>
        public void Update()
        {
            if (buildingEngine == null)
            {
                return;
            }

            long serverTime = GetServerTime();
            if (lastUpdate == serverTime)
            {
                return;
            }

            lastUpdate = serverTime;

            bool gateChanged = false;

            foreach (Map.AlchemistHouse house in alchemistHouseList)
            {
                Map.MapObject target = house.Target;
                if (target != null 
                    && target.state != Map.MapObject.State.Idle
                    && target.end_time <= serverTime)
                {
                    if (target.state == Map.MapObject.State.Building)
                    {
                        // Construction only needs the server event here; the target's level and
                        // state are changed after the branch below.
                        SendCompleteEvent(PlayerFieldComplete.EventType.BuildingConstructionComplete, target.field_layout_id, target.end_time);

                    }
                    else if (target.state == Map.MapObject.State.Upgrading)
                    {
                        // The level passed here is the one before Upgrade runs on the next line.
                        if(target.master_field_object_id == 100000u)
                            SetNewByPalaceLevelUp(target.field_object_level);

                        target.Upgrade();
                        buildingEngine.SetLevel(target.id, target.field_object_level);
                        SendCompleteEvent(PlayerFieldComplete.EventType.BuildingUpgradeComplete, target.field_layout_id, target.end_time);

                        if (target.master_field_object_id == 100000u)
                            UpdateAchievementsPalaceLevel();
                    }
                    else if (target.state == Map.MapObject.State.Removing)
                    {
                        // SendDeleteCompleted reads the target's end time, so it has to run before
                        // SetEndTime(0) further down; the target is removed from the map only
                        // after that.
                        target.SetState(Map.MapObject.State.Removed);
                        buildingEngine.RemoveObject(target.id);
                        buildingEngine.mapEffectPlayer.Play(10, MapEffectForUI.Mode.EndDestroy, target);
                        SendDeleteCompleted(target);
                        map.Remove(target.id);
                    }
                    
                    // This check reads the state after the branch above, so a target being
                    // removed, already set to Removed, is excluded, while Building and Upgrading
                    // targets have their last update time set to the moment the timer ended.
                    if (target.master_field_object_id == 103000u)
                    {
                        if (target.state == Map.MapObject.State.Building || target.state == Map.MapObject.State.Upgrading)
                        {
                            target.SetLastUpdateTime(target.end_time);
                        }

                    }

                    // End time is cleared before the building engine is told the target is idle,
                    // the order CompleteUpdateNow also requires.
                    target.SetEndTime(0);
                    ReleaseAlchemist(target);
                    target.SetState(Map.MapObject.State.Idle);
                    buildingEngine.SetState(target.id, SusanooPlugin.State.Idle);

                    // Limits are recomputed after each finished target, since completed or removed
                    // buildings change the totals.
                    Materia.SetLimit(map.CountSumMateria());
                    Orb.SetLimit(map.CountSumOrb());
                    RedistributeResources(MasterFieldObjectLevelUpgrade.Type.Materia);

                    // Barrack info is sent once after the loop, however many gates finished in
                    // this tick.
                    if (target is Map.Gate)
                    {
                        gateChanged = true; 


                    }
                    // When the palace reaches level 3, the soldier training tip opens if either
                    // end-of-support tip was already seen; otherwise the palace-level
                    // end-of-support tip opens.
                    if (target == Palace && target.field_object_level == 3)
                    {
                        if (Tutorial.HasOpenedTipDialog(Tutorial.Dialog.EndTrainSupportByPalaceLevel)
                            || Tutorial.HasOpenedTipDialog(Tutorial.Dialog.EndTrainSupportByNpc))
                            Tutorial.OpenTipDialog(Tutorial.Dialog.TrainSoldier, null);
                        else if (!Tutorial.HasOpenedTipDialog(Tutorial.Dialog.EndTrainSupportByNpc))
                            Tutorial.OpenTipDialog(Tutorial.Dialog.EndTrainSupportByPalaceLevel, null);
                    }
                }                
            }


            UpdateProduceQueue(serverTime);

            if (player.unit_upgrade_info != null)
            {
                UpdateUnitLevelupStatus();
            }
            UpdateLord(serverTime);
            UpdateRune(serverTime);

            // Because repeated seconds return early, this full sync runs at most once for each
            // server time that is a multiple of 60, and is missed if no Update call lands on that
            // second.
            if (serverTime % 60 == 0)
            {
                UpdateAll();
            }

            if (gateChanged)
            {
                SendAllBarrackInfo(serverTime);
            }
            lobbyChat.UpdateLobbyChat();
        }

        /// <summary>
        /// The reply drives several refreshes in order: badges and their counts, then the server
        /// clock, then union data, then toast messages.
        /// </summary>
        public void UpdateAll()
        {
            PlayerUpdateAll cmd = new PlayerUpdateAll();
            cmd.onReceive = (string payload) => 
            {
                    JsonData data = JsonMapper.ToObject(payload);
                    player.notification_badge = Player.NotificationBadge.Load(data);
                    UpdateNumberOfNotification();
                    conf.SynchronizeServerTime((long)data["server_time"]);
                    UpdatePlayerUnion(data["union_update"]);
                    UpdateMessage(data);
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
        }
        
        /// <summary>
        /// Shows each server message as a red toast at most once, remembering shown ids in
        /// toastedMsgId; a reply without a message field does nothing.
        /// </summary>
        private void UpdateMessage(JsonData data)
        {
            if(data["message"] == null)
                return;
            
            JsonData messages = data["message"];
            for(int i = 0 ; i < messages.Count ; i ++)
            {
                JsonData msg = messages[i];
                ulong id = (ulong) msg["id"];
                ulong existingId = toastedMsgId.Find(t => t == id);
                if(existingId != 0)
                    continue;
                
                string text = (string) msg["text"];
                Toast.SharedInstance().PopupMessage(text, Color.red);
                toastedMsgId.Add(id);
            }
        }

        /// <summary>
        /// Does nothing unless a badge listener is registered. The total is the sum of all five
        /// counts, the post count combines likes and post notifications, and the remaining listener
        /// slots are always passed 0.
        /// </summary>
        public void UpdateNumberOfNotification()
        {
            var notice = budgeNumberChange;
            if (notice == null)
            {
                return;
            }
            int postLikeCountUI, postNotificationCountUI, unionNoticationCountUI;
            int presentCountUI, postReportBanCountUI;
            GetNewBadgeNum(out postLikeCountUI,
                out postNotificationCountUI,
                out unionNoticationCountUI,
                out presentCountUI,
                out postReportBanCountUI);

            var totalCount = postLikeCountUI + postNotificationCountUI + unionNoticationCountUI
                + presentCountUI + postReportBanCountUI;
            var postCountUI = postLikeCountUI + postNotificationCountUI;
            notice(totalCount, postCountUI, 0, 0, unionNoticationCountUI, presentCountUI, 0, postReportBanCountUI);
        }

        /// <summary>
        /// This and the two methods after it do nothing until a notification badge has been loaded
        /// by UpdateAll.
        /// </summary>
        public void OpenedNotification()
        {
            if (player.notification_badge == null)
            {
                return;
            }
            player.notification_badge.OpenedNotification();
        }

        public void OpenedUnionNotification()
        {
            if (player.notification_badge == null)
            {
                return;
            }
            player.notification_badge.OpenedUnionNotification();
        }

        public void OpenedPresent()
        {
            if (player.notification_badge == null)
            {
                return;
            }
            player.notification_badge.OpenedPresent();
        }

        public void OpenedBattleLog()
        {
            battleLog.Check();
        }

        /// <summary>
        /// The price is returned through the out parameter even when the player cannot afford it.
        /// </summary>
        public bool CanPurchaseWithCrystal(uint fieldObjectId, out uint price)
        {
            price = GetValueInCrystal(fieldObjectId);
            return player.crystal.Value >= price;
        }

        /// <summary>
        /// Reports a finished obstacle removal, stamped with the object's end time. Only crystal
        /// rewards are handled: a positive quantity is added, shown as a white toast with #{Count}
        /// replaced by the amount, and played as a map effect; other reward types are only logged.
        /// </summary>
        private void SendDeleteCompleted(Map.MapObject obj)
        {
            PlayerFieldObjectObstacleDeleteComplete command = new PlayerFieldObjectObstacleDeleteComplete();
            command.request.field_layout_id = obj.field_layout_id;
            command.request.event_time = obj.end_time;

            command.onReceive = (string payload) =>
            {
                command.response = command.ToObject(payload);
                if(command.response.type == Const.Common.RESOURCE_TYPE_CRYSTAL)
                {
                    if(command.response.quantity > 0)
                    {
                        AnimalMain.Instance.UserData.Crystal.Add(command.response.quantity);
                        string messageTemplate = MasterText.GetText(16000000);
                        string message = messageTemplate.Replace("#{Count}", command.response.quantity.ToString());
                        Toast.SharedInstance().PopupMessage(message, Color.white);
                        buildingEngine.mapEffectPlayer.PlayGetResource(true, command.response.quantity, obj);
                    }
                }
                else
                {
                    Jalsato.Ville.ErrorEngine.LogWarning("unsupported type " + payload);
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        /// <summary>
        /// Returns gate capacity minus the capacity used by all player units. With gate capacity
        /// 50, 10 units costing 2 each and 5 costing 4 each use 40, leaving 10; the result goes
        /// negative when units use more than the gates hold.
        /// </summary>
        public int CalcAvailableCapacityOfGate()
        {
            uint gateFieldObject = 105000u;
            uint sumCapacity = map.CountSumSoliderCapacity(gateFieldObject);

            int suppliedSoldierCapacity = 0;
            foreach (Player.Unit playerUnit in player.player_unit)
            {
                int capacity = MasterFieldObject.GetValueById(playerUnit.master_field_object_id);
                suppliedSoldierCapacity += (capacity * playerUnit.quantity);
            }

            int availableCapacity = (int)sumCapacity - suppliedSoldierCapacity;

            return availableCapacity;
        }

        /// <summary>
        /// Looks up the construction time of the id one greater than the given master field object
        /// id.
        /// </summary>
        private int GetNextTimeToCompleteOfSoldier(uint masterFieldObjectId)
        {
            uint nextLevel = 1;
            uint targetMasterFieldObjectId = masterFieldObjectId + nextLevel;

            int nextCompleteTime = MasterFieldSoldierConstructionLevel.GetTimeToComplete(targetMasterFieldObjectId);
            return nextCompleteTime;
        }

        /// <summary>
        /// Finishes an upgrade at once with the same steps as Update's upgrading branch, but sends
        /// no completion event to the server.
        /// </summary>
        private void CompleteUpdateNow(Map.MapObject target)
        {
            target.Upgrade();
            buildingEngine.SetLevel(target.id, target.field_object_level);
            target.SetEndTime(0);
            target.SetState(Map.MapObject.State.Idle);
            buildingEngine.SetState(target.id, SusanooPlugin.State.Idle); // it must be called after SetEndTime

        }

        /// <summary>
        /// mapNum is the number of maps the player has, or the first map number from the master
        /// when the player has none. Every master map is listed, with areas of both multi kinds;
        /// any area lacking a connection entry throws.
        /// </summary>
        public ShowMapData GetWorldMapInfo()
        {
            var masterData = MasterWorldMap.All;
            if (masterData == null)
            {
                throw new System.ArgumentException("No Master Data (MasterWorldMap)");
            }
            var mapDataList = new ListEx<MapData>();

            int mapNum = player.world.map.Count > 0 ? player.world.map.Count : MasterWorldMap.GetFirstMapNum();

            foreach (var data in masterData)
            {
                var mapId = data.Id;
                var areaDataList = new ListEx<AreaData>();
                var masterWorldAreaList = MasterWorldArea.GetAreasByMapIdAndMulti(mapId, MasterWorldArea.AreaMulti.Both);
                foreach (var area in masterWorldAreaList)
                {
                    var masterNextArea = MasterWorldAreaConnection.GetByToAreaId(area.Id);
                    if (masterNextArea == null)
                    {
                        throw new System.ArgumentException("No Master Data (MasterWorldAreaConnection)");
                    }

                    var areaId = area.Id;
                    // The locked flag is the negation of whether the area can be tapped.
                    var areaData = new AreaData(area.Id, area.Position, !player.world.CanAreaBeTapped(areaId),
                        player.world.IsAreaNew(areaId), player.world.IsAreaCleared(areaId), area.HasDarkLord(), area.GetDarkLordName());
                    areaDataList.Add(areaData);
                }

                var mapData = new MapData(mapId, areaDataList, player.world.IsMapCleared(mapId));
                mapDataList.Add(mapData);
            }
            int pvpMulti;
            bool canPurchasePvp;
            // PvP purchase availability is added so the map view can show it alongside the maps.
            CanPurchasePvp(out pvpMulti, out canPurchasePvp);
            return new ShowMapData(mapDataList, mapNum, pvpMulti, canPurchasePvp);
        }

        /// <summary>
        /// Throws if the area id has no stage list, no area entry, or an area whose map is missing.
        /// The map number is derived from the map's previous id and the area number from the area's
        /// position; each stage then gathers its lock, clear, dark lord, damage, resource and rune
        /// details from player.world.
        /// </summary>
        public ShowAreaData GetWorldAreaInfo(uint areaId)
        {
            var masterStage = MasterWorldField.GetListByMasterWorldAreaId(areaId);
            if (masterStage == null)
            {
                throw new System.ArgumentException("invalid id " + areaId);
            }
            var masterArea = MasterWorldArea.Get(areaId);
            if (masterArea == null)
            {
                throw new System.ArgumentException("invalid id " + areaId);
            }
            var masterMap = MasterWorldMap.Get(masterArea.MasterWorldMapId);
            if (masterMap == null)
            {
                throw new System.ArgumentException("invalid id " + areaId);
            }
            var stageDataList = new ListEx<StageData>();

            int mapNum = MasterWorldMap.GetMapNum(masterMap.PreviousId, MasterWorldMap.GetFirstMapNum());
            int areaNum = masterArea.Position;

            foreach (var stage in masterStage)
            {
                uint fieldId = stage.Id;
                bool darkLordRage;
                string darkLordImageName;
                player.world.GetDarklordInfo(fieldId, out darkLordRage, out darkLordImageName);
                uint munitionNumber;
                uint materiaNumberTotal;
                player.world.GetFieldResource(fieldId, out munitionNumber, out materiaNumberTotal);
                int runeNum;
                int fieldNum;
                player.world.GetRuneInformation(fieldId, out fieldNum, out runeNum);

                var stageData = new StageData(fieldId,
                                            stage.Position,
                                            MasterText.GetText(stage.Name),
                                            !player.world.IsFieldUnlocked(fieldId),
                                            player.world.IsFieldNew(fieldId),
                                            player.world.IsFieldCleared(fieldId),
                                            darkLordRage,
                                            player.world.IsFieldLast(areaId, fieldId),
                                            player.world.GetFieldDamage(fieldId),
                                            player.world.GetFieldDamageLevel(fieldId),
                                            munitionNumber, materiaNumberTotal,
                                            runeNum,
                                            fieldNum,
                                            darkLordImageName);

                stageDataList.Add(stageData);
            }


            return new ShowAreaData(areaId, stageDataList, mapNum, areaNum);
        }


    }
}
