/*
 * Handles the mission, multiplayer lobby, notice, badge and player-profile parts of the Data
 * class. Most server work follows one pattern: build a command object, fill its request, attach an
 * onReceive callback that parses the JSON reply and updates player fields or local caches, then
 * queue it on SusanooCommunicationEngine. Lobby work goes through RtsClient instead.
 * SetPlayerInfoDelegate stores the UI callbacks first, RequestLobby or JoinLobby connect through
 * ConnectToLobby, and a successful connection creates the lobbyInfo object that lobbyChat also
 * uses. Most other lobby methods throw while lobbyInfo is null, and ExitLobbyInternal tears it all
 * down again. missionCache, lobbyInfo and the player's notification lists are the state these
 * methods share.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Jalsato.Ville.LitJson;

using Jalsato.Ville;

using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.UserData {
    using Mission = Jalsato.Service.Susanoo.ServerAPI.Mission;

    public partial class Data {
		
		#region MissionFunctions

        /// <summary>
        /// Builds one MissionConditions per parameter, in input order. The master row supplies the
        /// text id for the name, progress and requirement are cast to int, and
        /// Mission.IsStatusClear reduces the status to a cleared flag. An empty array gives an
        /// empty list.
        /// </summary>
        private ListEx<MissionConditions> GetMissionConditions(Mission.Parameter[] parameters)
        {
            ListEx<MissionConditions> conditions = new ListEx<MissionConditions>();

            foreach (Mission.Parameter param in parameters)
            {
                MasterMissionParameter.Element master = MasterMissionParameter.Get(param.master_mission_parameter_id);
                string name = MasterText.GetText(master.Name);
                bool status = Mission.IsStatusClear(param.status);
                MissionConditions cond = new MissionConditions(name, (int)param.progress, (int)param.requirement, status);
                conditions.Add(cond);
            }
        
            return conditions;
        }
        
        /// <summary>
        /// Lazy iterator that numbers units from 1 in array order, so the third mission gets unit
        /// number 3. Nothing is built until the sequence is enumerated, and each new enumeration
        /// starts again at 1.
        /// </summary>
        private IEnumerable<MissionUnitDetail> GetMissionUnitDetails(Mission[] missions) {
            int unitNo = 1;
            foreach(Mission mission in missions) {
                yield return GetMissionUnitDetail(mission, unitNo++);
            } 
        }
        
        /// <summary>
        /// Turns the lazy sequence into a list, wrapping each unit detail in a MissionListInfo and
        /// keeping the array order.
        /// </summary>
        private ListEx<MissionListInfo> GetMissionListInfos(Mission[] missions)
        {
            ListEx<MissionListInfo> missionListInfos = new ListEx<MissionListInfo>();

            foreach (MissionUnitDetail missionUnitDetail in GetMissionUnitDetails(missions)) {
                missionListInfos.Add(new MissionListInfo(missionUnitDetail));
            }

            return missionListInfos;
        }

        /// <summary>
        /// Asks the server for the status of one mission and reports the result through func when
        /// the reply arrives, not before returning. The reply may hold several missions. Only the
        /// first one whose id matches is used. If none matches, func receives null and missionCache
        /// is left unchanged.
        /// </summary>
        public void ShowMissionDetail(Action<MissionDetailInfo> func, uint missionId)
        {
            var getMission = new PlayerMissionStatus();
            getMission.request.master_mission_ids = new uint[] { missionId };
            getMission.request.event_time = GetServerTime();
            
            getMission.onReceive = (json) =>
            {
                getMission.response = getMission.ToObject(json);
            
                MissionDetailInfo detail = null;
                foreach (Mission mission in getMission.response.mission) {
                    if(mission.master_mission_id != missionId) {
                        continue;
                    }
                    
                    // Adds or replaces the cache entry with the fresh server status before the
                    // detail is built.
                    missionCache[missionId] = mission.status;
                    
                    detail = GetMissionDetailInfo(mission);
                    break;
                }
                
                func(detail);
            };
            
            SusanooCommunicationEngine.GetInstance().AddCommand(getMission);
        }

        /// <summary>
        /// Takes only the reward rows of type Rune for this mission. isRune1 selects index 0,
        /// otherwise index 1. For example, a mission with a single rune reward has Count 1, so
        /// asking for rune 2 fails the Count &gt;= 2 test and throws ArgumentException.
        /// </summary>
        public RuneData GetRuneDataForMissionDetail(uint masterMissionId, bool isRune1)
        {
            ListEx<MasterMissionReward.Element> masterRewards = MasterMissionReward.GetRewardsForMasterMissionId(masterMissionId, (master) => master.Type == MasterMissionReward.RewardType.Rune);
            
            int runeNo = (isRune1) ? 0 : 1;
            if (masterRewards.Count < (runeNo + 1))
            {
                throw new System.ArgumentException("Not found rune " + (runeNo + 1) + " for mission id " + masterMissionId + " in MasterMissionReward");
            }
            
            uint masterRuneId = masterRewards[runeNo].MasterItemId;
            
            return MakeRuneData(masterRuneId, null);
        }

        /// <summary>
        /// The cache is marked CompletedAndRewarded as soon as the request is queued, without waiting for the
        /// server reply. The reply only updates the mission-complete badge count.
        /// </summary>
        public void GetMissionReward(uint missionId)
        {
            var getMissionReward = new PlayerMissionGet();
            getMissionReward.request.master_mission_id = missionId;
            SusanooCommunicationEngine.GetInstance().AddCommand(getMissionReward);
            
            // The reply replaces the mission-complete badge total with the server's count instead
            // of lowering it locally, then refreshes the notification number.
            getMissionReward.onReceive = (json) =>
            {
                getMissionReward.response = getMissionReward.ToObject(json);
                player.notification_badge.mission_complete_total = getMissionReward.response.count;
                UpdateNumberOfNotification();
            };
            
            missionCache[missionId] = Mission.Status.CompletedAndRewarded;
        }
        
        /// <summary>
        /// Rebuilds the cache from scratch, so missions missing from the array lose their entries.
        /// When an id appears twice, the status of the later entry wins.
        /// </summary>
        private void CacheAllMissionStatus(Mission[] missions)
        {
            missionCache = null;
            missionCache = new Dictionary<uint, Mission.Status>();
            
            foreach(Mission mission in missions) {
                missionCache[mission.master_mission_id] = mission.status;
            }
        }
        
        /// <summary>
        /// Drops the whole status cache. CacheAllMissionStatus is what creates a new dictionary.
        /// </summary>
        public void FlushMissionCache()
        {
            missionCache = null;
        }
        
        /// <summary>
        /// Only adds to the badge counter. Unlike the reply handler in GetMissionReward, it does
        /// not call UpdateNumberOfNotification.
        /// </summary>
        public void CompleteButUnseenMissionsHandler(int increment)
        {
            player.notification_badge.AddMissionComplete(increment);
        }
		
		#endregion
		
		#region LobbyFunctions

        /// <summary>
        /// Stores seven UI callbacks. The first five are handed to lobbyInfo inside the success
        /// callbacks of RequestLobby and JoinLobby, so they must be set before a connection
        /// succeeds. goToBattle and dismissLobby stay on this object and are called from
        /// UpdateLobbyStatus.
        /// </summary>
        public void SetPlayerInfoDelegate(LobbyInfo.AddUser addUser, LobbyInfo.UpdateUser updateUser, LobbyInfo.RemoveUser removeUser, LobbyInfo.SetReady setReady, LobbyInfo.UnsetReady unsetReady, GoToBattle goToBattle, DismissLobby dismissLobby)
        {
            this.addUser = addUser;
            this.updateUser = updateUser;
            this.removeUser = removeUser;
            this.setReady = setReady;
            this.unsetReady = unsetReady;
            this.goToBattle = goToBattle;
            this.dismissLobby = dismissLobby;
        }

        public void RequestLobby(RtsClient rts, bool isPrivate, uint masterWorldFieldId, Action<bool, ulong> onReceive)
        {
            // A private request always creates a new lobby. A public request joins one chosen on
            // the server side through JoinPublicLobby.
            LobbyInfo.Type type = (isPrivate) ? LobbyInfo.Type.PrivateCreate : LobbyInfo.Type.PublicJoin;
            
            // For PrivateCreate and PublicJoin, ConnectToLobby uses this id only in its log line.
            // The id reported to onReceive comes from the RTS reply.
            ulong requestLobbyId = 0UL;
            
            ConnectToLobby(
                rts,
                type,
                requestLobbyId,
                masterWorldFieldId,
                
                (success, lobbyId) => {
                    // The delegates are attached only on success. A failed attempt leaves
                    // lobbyInfo null and still reports failure to the caller.
                    if (success)
                    {
                        lobbyInfo.SetDelegate(addUser, updateUser, removeUser, setReady, unsetReady);
                    }
                    
                    onReceive(success, lobbyId);
                }
            );
        }

        public void JoinLobby(RtsClient rts, ulong lobbyId, Action<bool, ulong> onReceive)
        {
            // For PrivateJoin, ConnectToLobby only logs this field id. The real field id comes
            // from the JoinPrivateLobby reply.
            uint masterWorldFieldId = 0;
            
            ConnectToLobby(
                rts,
                LobbyInfo.Type.PrivateJoin,
                lobbyId,
                masterWorldFieldId,

                (success, lobbyIdReceived) => {
                    if (success)
                    {
                        lobbyInfo.SetDelegate(addUser, updateUser, removeUser, setReady, unsetReady);
                    }

                    onReceive(success, lobbyIdReceived);
                }
            );
        }

        /// <summary>
        /// Needs an active lobby. It gathers stage data from player.world for lobbyInfo.fieldId and
        /// throws when that field has no master row. userDataArr holds only the local player, found
        /// by GetPlayerId. chatDataArr is always returned empty.
        /// </summary>
        public void GetLobbyData(out ListEx<LobbyUserData> userDataArr, out LobbyStage stageData, out bool isNewStage, out bool isPrivate, out ListEx<LobbyChatData> chatDataArr)
        {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("Not in lobby");
            }


            uint fieldId = lobbyInfo.fieldId;
            MasterWorldField.Element masterWorldField = MasterWorldField.Get(fieldId);
            if (masterWorldField == null) 
            {
                throw new ArgumentException("invalid id " + fieldId);
            }
            
            bool isDl;
            string dlNameLwf;
            player.world.GetDarklordInfo(fieldId, out isDl, out dlNameLwf);

            int dlHp = 0;
            int dlMaxHp = 0;
            ListEx<StageDarkLordData> stageDarkLordDataArr = player.world.GetDarklordDetail(fieldId, GetServerTime());
            // Only the first darklord entry supplies HP. With no entries, both dlHp and dlMaxHp
            // stay 0.
            if (stageDarkLordDataArr.Count > 0) 
            {
                dlHp = stageDarkLordDataArr[0].Hp;
                dlMaxHp = stageDarkLordDataArr[0].MaxHp;
            }

            uint resourceRewardAmount, resourceLootAmount;
            player.world.GetFieldResource(fieldId, out resourceRewardAmount, out resourceLootAmount);

            int runeId1, runeId2;
            player.world.GetRuneInformation(fieldId, out runeId1, out runeId2);

            // Only the PrivateCreate and PrivateJoin types count as private here.
            isPrivate = ((lobbyInfo.type == LobbyInfo.Type.PrivateCreate) || (lobbyInfo.type == LobbyInfo.Type.PrivateJoin));
                
            stageData = new LobbyStage(
                    MasterText.GetText(masterWorldField.Name),
                    isDl,
                    player.world.GetFieldDamage(fieldId),
                    player.world.GetFieldDamageLevel(fieldId),
                    (int)resourceRewardAmount,
                    (int)resourceLootAmount,
                    runeId2,
                    runeId1,
                    player.world.IsFieldCleared(fieldId),
                    dlNameLwf,
                    dlHp,
                    dlMaxHp
            );
            
            // Read separately from stageData and returned through its own out parameter.
            isNewStage = player.world.IsFieldNew(fieldId);
            
            userDataArr = new ListEx<LobbyUserData>();

            // Looks up the local player's entry in the lobby's player list by the local player id.
            LobbyInfo.PlayerStatus playerStatus = lobbyInfo.playerStatus.Find(p2 => (p2.playerId == GetPlayerId()));

            LobbyUserData _userData = new LobbyUserData(playerStatus.playerId, playerStatus.playerName, true, false, playerStatus.GetPersonalLeagueNameLwf(), playerStatus.GetLordNum(), playerStatus.GetSoldierNum(), playerStatus.GetTrophyNum());
            
            userDataArr.Add(_userData);
            
            chatDataArr = new ListEx<LobbyChatData>();
        }

        /// <summary>
        /// The three lists are created first, so a player id that is not in the lobby returns three
        /// empty lists rather than throwing.
        /// </summary>
        public void GetUserSoldierDetail(ulong playerId, out ListEx<LobbySoldierData> lordDataArr, out ListEx<LobbySoldierData> soldierDataArr, out ListEx<LobbySoldierData> unionDataArr)
        {
            lordDataArr = new ListEx<LobbySoldierData>();
            soldierDataArr = new ListEx<LobbySoldierData>();
            unionDataArr = new ListEx<LobbySoldierData>();
            
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }
            
            LobbyInfo.PlayerStatus playerStatus = lobbyInfo.GetPlayerStatus(playerId);
            if (playerStatus == null)
            {
                return;
            }

            // Lord units are always listed. Other units are listed only when their quantity is not
            // zero. For example, a soldier entry with quantity 0 is skipped.
            foreach(var unit in playerStatus.unit) {
                LobbySoldierData soldierData = new LobbySoldierData(unit.GetName(), unit.fieldObjectLevel, unit.quantity);
                if (unit.IsLord())
                {
                    lordDataArr.Add(soldierData);
                }
                else if (unit.quantity != 0)
                {
                    soldierDataArr.Add(soldierData);
                }
            }
            
            // Union units are all listed, whatever their quantity.
            foreach(var union in playerStatus.unionUnit) {
                LobbySoldierData unionData = new LobbySoldierData(union.GetName(), union.fieldObjectLevel, union.quantity);
                unionDataArr.Add(unionData);
            }
        }
        
        /// <summary>
        /// Toggles readiness by sending the opposite of the current state read from lobbyInfo. Only
        /// the RTS request is made here; nothing local is changed.
        /// </summary>
        public void ReadyLobby(RtsClient rts)
        {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }
            
            if (IsMyselfReady())
            {
                SetPlayerReady(rts, false);
            }
            else
            {
                SetPlayerReady(rts, true);
            }
        }
        
        /// <summary>
        /// Throws ArgumentException when the local player id is not among the lobby's players.
        /// </summary>
        public bool IsMyselfReady()
        {
            bool isReady;
            if (!lobbyInfo.TryGetPlayerReady(GetPlayerId(), out isReady))
            {
                throw new System.ArgumentException("I am not in lobby");
            }
            
            return isReady;
        }

        /// <summary>
        /// Safe to call repeatedly: it does nothing when no lobby is active, while
        /// ExitLobbyInternal would throw. Passing true skips the exit request to the server.
        /// </summary>
        public void ExitLobby(RtsClient rts, bool isLobbyDismissed)
        {
            if (lobbyInfo == null)
            {
                return;
            }
            
            ExitLobbyInternal(rts, isLobbyDismissed);
        }

        /// <summary>
        /// Passes the UI-loaded signal on to lobbyInfo.
        /// </summary>
        public void LobbyUiLoaded()
        {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }
            
            lobbyInfo.LoadedLobbyUi();
        }
        
        public void InviteUnionToMultiLobby(RtsClient rts)
        {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }

            // With no client given, the shared main RTS client's Host is put into the invite.
            if (rts == null) {
                rts = Rts.SharedInstance().RtsMain ;
            }

            var lobbyId = lobbyInfo.lobbyId;
            var fieldId = lobbyInfo.fieldId;
            // The invite carries the lobby id, host and field id. No onReceive is attached, so the
            // reply is not processed.
            var unionInvite = new LobbyUnionInvite();

            unionInvite.request.lobby_id = lobbyInfo.lobbyId;
            unionInvite.request.host = rts.Host;
            unionInvite.request.master_world_field_id = lobbyInfo.fieldId;
            
            SusanooCommunicationEngine.GetInstance().AddCommand(unionInvite);
        }
        
        public void InviteFriendsToMultiplay(RtsClient rts, ListEx<ulong> playerIds) {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }
            
            // Same fallback to the shared main RTS client as the union invite.
            if (rts == null) {
                rts = Rts.SharedInstance().RtsMain ;
            }

            var invite = new LobbyPlayerInvite();

            invite.request.player_ids = playerIds.ToArray();
            invite.request.lobby_id = lobbyInfo.lobbyId;
            invite.request.host = rts.Host;
            invite.request.master_world_field_id = lobbyInfo.fieldId;
            
            // Shows one red toast for each entry in not_found_player_ids, all with the same master
            // text. For example, two unknown ids produce two identical toasts.
            invite.onReceive = (json) => {
                JsonData jsonData = JsonMapper.ToObject(json);
                
                for(int i = 0; i < jsonData["not_found_player_ids"].Count; i++) {
                    ulong notFoundPlayerId = (ulong)jsonData["not_found_player_ids"][i];
                    
                    string errMsg = MasterText.GetText(11100002);
                    Toast.SharedInstance().PopupMessage(errMsg, Color.red);
                }
            };
            
            SusanooCommunicationEngine.GetInstance().AddCommand(invite);
        }
        
        /// <summary>
        /// Throws when no lobby is active. Returns false, with a null name and isMyself false, when
        /// the id is not a lobby member. Otherwise it returns true with the name and whether the id
        /// is the local player's.
        /// </summary>
        public bool TryGetPlayerNameAndCheckMyself(ulong playerId, out string playerName, out bool isMyself)
        {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }
            
            playerName = null;
            isMyself = false;
            
            LobbyInfo.PlayerStatus playerStatus = lobbyInfo.GetPlayerStatus(playerId);
            if (playerStatus == null)
            {
                return false;
            }
            
            playerName = playerStatus.playerName;
            
            if (playerStatus.playerId == GetPlayerId())
            {
                isMyself = true;
            }
            
            return true;
        }
        
        /// <summary>
        /// Requests social ids for the given players. onComplete receives false and null when the
        /// reply has no "result" field.
        /// </summary>
        public void GetPlayersFbIds(List<ulong> playerIds, Action<bool, Dictionary<ulong, ulong>> onComplete) {
            var fbIds = new PlayerProfileSocialList ();
            fbIds.SetParameter(playerIds, PlayerProfileSocialList.Type.FACEBOOK);
            fbIds.onReceive = delegate(string json) {
                var result = JsonMapper.ToObject(json);
                if (result ["result"] == null) {
                    onComplete(false, null);
                    return;
                }

                var userIds = new Dictionary<ulong,ulong>();
                var resultUserIds = result["result"];
                for (var i = 0; i < resultUserIds.Count; ++i) {
                    var playerId = (ulong) resultUserIds [i] ["player_id"];
                    var socialIds = resultUserIds [i] ["social_ids"];
                    // Stays 0 when no entry qualifies, so every player in the reply still gets a
                    // key. If several entries qualify, the last one wins.
                    var fbId = (ulong)0;
                    for (var j = 0; j < socialIds.Count; ++j) {
                        JsonData socialId = socialIds [j];
                        int type = (int) socialId ["type"];

                        // 友達リストには FaceBook のみ入れているの
                        if (type == 1 && socialId["id"] != null) {
                            fbId = (ulong) socialId ["id"] ;
                        }
                    }
                   userIds [playerId] = fbId;
                }
                onComplete(true, userIds);
            };

            SusanooCommunicationEngine.GetInstance().AddCommand(fbIds);         
        }
        
        /// <summary>
        /// Only one lobby can be active at a time: a second connect throws until ExitLobby has run.
        /// Old RTS lobby callbacks are cleared, and debug logging starts with three strings
        /// registered as NG words. Each branch calls ConnectLobbyOperation only on success and
        /// calls onRecieve in every case.
        /// </summary>
        private void ConnectToLobby(RtsClient rts, LobbyInfo.Type type, ulong lobbyId, uint masterWorldFieldId, Action<bool, ulong> onRecieve)
        {
            if (lobbyInfo != null)
            {
                throw new System.InvalidOperationException("already in lobby");
            }

            rts.ClearLobbyCallbacks();
            
            SusanooDebugLog.Instance.StartLogging();
            SusanooDebugLog.Instance.AddNgWord("lobby/chat/range/get");
            SusanooDebugLog.Instance.AddNgWord("lobby/chat/new/get");
            SusanooDebugLog.Instance.AddNgWord("Response: {\"lobby_id\"");

            switch (type)
            {
                case LobbyInfo.Type.PrivateCreate:
                    ErrorEngine.Log("create private lobby id = " + lobbyId + " world id: " + masterWorldFieldId);
                
                    rts.CreatePrivateLobby(
                            masterWorldFieldId,
                            (success, id, fieldId) => {
                                if (success)
                                {
                                    ConnectLobbyOperation(rts, id, fieldId, LobbyInfo.Type.PrivateCreate);
                                }
                                
                                onRecieve(success, id);
                            }
                    );
                    break;
                    
                case LobbyInfo.Type.PrivateJoin:
                    ErrorEngine.Log("join private lobby id = " + lobbyId  + " world id: " + masterWorldFieldId);
                
                    rts.JoinPrivateLobby(
                            lobbyId, 
                            (success, fieldId) => {
                                if (success)
                                {
                                    // The join reply carries no lobby id, so the id passed in is
                                    // used both for lobbyInfo and for the callback.
                                    ConnectLobbyOperation(rts, lobbyId, fieldId, LobbyInfo.Type.PrivateJoin);
                                }
                                
                                onRecieve(success, lobbyId);
                            }
                    );
                    break;
                    
                case LobbyInfo.Type.PublicJoin:
                    ErrorEngine.Log("join public lobby id = " + lobbyId  + " world id: " + masterWorldFieldId);
                
                    rts.JoinPublicLobby(
                            masterWorldFieldId,
                            (success, id, fieldId) => {
                                if (success)
                                {
                                    ConnectLobbyOperation(rts, id, fieldId, LobbyInfo.Type.PublicJoin);
                                }
                                
                                onRecieve(success, id);
                            }
                    );
                    break;
            }
        }
        
        /// <summary>
        /// Creates the lobby state. RTS status changes are routed to UpdateLobbyStatus and player
        /// changes to lobbyInfo.UpdatePlayerStatus; the third delegate is null. lobbyChat is given
        /// the same lobbyInfo instance and the local player id.
        /// </summary>
        private void ConnectLobbyOperation(RtsClient rts, ulong lobbyId, uint fieldId, LobbyInfo.Type type)
        {
            lobbyInfo = new LobbyInfo(lobbyId, fieldId, GetPlayerId(), type, player, map);
            rts.SetLobbyDelegates(UpdateLobbyStatus, lobbyInfo.UpdatePlayerStatus, null);
            
            lobbyChat.lobbyInfo = lobbyInfo;
            lobbyChat.playerId  = GetPlayerId();
        }
        
        /// <summary>
        /// The order of steps matters. The exit request is sent only when the server has not
        /// already dismissed the lobby. Callbacks are cleared next. The UI delegates are then
        /// detached so no later event reaches the screens, and the lobbyInfo references are
        /// dropped. Debug logging stops last, pairing with the StartLogging call in ConnectToLobby.
        /// </summary>
        private void ExitLobbyInternal(RtsClient rts, bool isLobbyDismissed)
        {
            if (lobbyInfo == null)
            {
                throw new System.InvalidOperationException("not in lobby");
            }
            
            if (!isLobbyDismissed)
            {
                rts.ExitLobby();
            }
            // A lobby message still queued (the ready reply, handled after the battle set-up) no longer reaches the old LobbyInfo.
            rts.ClearLobbyCallbacks();
            
            goToBattle     = null;
            dismissLobby   = null;
            
            lobbyInfo.addUser = null;
            lobbyInfo.updateUser = null;
            lobbyInfo.removeUser = null;
            lobbyInfo.setReady = null;
            lobbyInfo.unsetReady = null;
            
            lobbyInfo = null;
            
            lobbyChat.lobbyInfo = null;
            
            SusanooDebugLog.Instance.StopLogging();
        }

        private void SetPlayerReady(RtsClient rts, bool isReady)
        {
            rts.SetPlayerReady(isReady);
        }
        
        /// <summary>
        /// Wait is ignored. For Dismiss, the UI callback must run before ExitLobby, because
        /// ExitLobbyInternal sets dismissLobby to null. ExitLobby is passed true so that no exit
        /// request is sent for a lobby the server has already ended.
        /// </summary>
        private void UpdateLobbyStatus(RtsClient rts, LobbyStatus status)
        {
            switch (status)
            {
                case LobbyStatus.Wait:
                    break;
                    
                case LobbyStatus.GoToBattle:
                    goToBattle();
                    break;
                    
                case LobbyStatus.Dismiss:
                    dismissLobby();
                    ExitLobby(rts, true);
                    break;
            }
        }

		#endregion

		#region notification
		/// <summary>
		/// Replaces the whole cached notice list with the parsed "notifications" array, then calls
		/// onReceive with no arguments.
		/// </summary>
		public void GetNoticeList(Action onReceive)
        {
            NotificationAnnounceList noticeList = new NotificationAnnounceList();
            noticeList.onReceive = (payload) =>
            {
                JsonData jsonData = JsonMapper.ToObject(payload);
                player.notification = Player.Notification.Load(jsonData["notifications"]);
                onReceive();
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(noticeList);
        }

        /// <summary>
        /// Meant to run after HasNoticeDataCache returns true, since the loop reads
        /// player.notification directly. The unread flag passed to NoticeData is the inverse of
        /// isChecked.
        /// </summary>
        public ListEx<NoticeData> GetNoticeListFromCache()
        {
            ListEx<NoticeData> noticeDataList = new ListEx<NoticeData>();

            foreach (Player.Notification noticeCache in player.notification)
            {
                Player.Notification.Height noticeHeight = noticeCache.height;

                NoticeData noticeData = new NoticeData (
                    noticeCache.playerNotificationAnnounceId,
                    noticeCache.GetTypeString(),
                    noticeCache.GetSize(),
                    noticeCache.title,
                    noticeCache.message,
                    !noticeCache.isChecked,
                    noticeCache.year,
                    noticeCache.month,
                    noticeCache.day,
                    noticeCache.nameLwf,
                    noticeCache.GetImageUrl(),
                    noticeCache.HasDetail(),
                    noticeHeight,
                    noticeCache.webviewUrl,
                    noticeCache.lobbyId,
                    noticeCache.masterWorldFieldId,
                    noticeCache.host
                );

                noticeDataList.Add(noticeData);
            }

            return noticeDataList;
        }
		
		/// <summary>
		/// Null means the list was never loaded or was cleared. A loaded empty list still counts as
		/// cached, unlike HasUnionNoticeDataCache.
		/// </summary>
		public bool HasNoticeDataCache()
        {
            return (player.notification != null);
        }
        
        public void ClearNoticeDataCache()
        {
            player.notification = null;
        }
		
		/// <summary>
		/// Removes the notice locally first, then queues the delete request. The cache does not
		/// wait for the server reply.
		/// </summary>
		public void RemoveNoticeDataFromCache(ulong noticeId)
        {
            Player.Notification noticeData = player.notification.Find(n => (n.playerNotificationAnnounceId == noticeId));

            player.notification.Remove(noticeData);
            
            NotificationAnnounceDelete notificationAnnounceDelete = new NotificationAnnounceDelete();
            notificationAnnounceDelete.request.player_notification_announce_id = noticeId;
            SusanooCommunicationEngine.GetInstance().AddCommand(notificationAnnounceDelete);
        }
		
		 #endregion notification

        #region union notification
        /// <summary>
        /// Replaces the union notice cache with the parsed "notifications" array before calling
        /// onReceive.
        /// </summary>
        public void GetUnionNoticeList(Action onReceive)
        {
            NotificationUnionList noticeList = new NotificationUnionList();
            noticeList.onReceive = (payload) =>
            {
                JsonData jsonData = JsonMapper.ToObject(payload);
                player.union_notification = Player.UnionNotification.Load(jsonData["notifications"]);

                onReceive();
            };

            SusanooCommunicationEngine.GetInstance().AddCommand(noticeList);
        }

        /// <summary>
        /// Returns null when nothing has been loaded, and an empty list when a loaded cache has no
        /// entries.
        /// </summary>
        public ListEx<UnionNoticeData> GetUnionNoticeListFromCache()
        {
            if (player.union_notification == null)
            {
                return null;
            }

            ListEx<UnionNoticeData> noticeDataList = new ListEx<UnionNoticeData>();

            foreach (Player.UnionNotification noticeCache in player.union_notification)
            {
                UnionNoticeData noticeData = new UnionNoticeData (
                    noticeCache.playerNotificationUnionId,
                    noticeCache.type,
                    noticeCache.titleText,
                    noticeCache.leagueNameText,
                    noticeCache.comment,
                    !noticeCache.isChecked,
                    noticeCache.isQuestion,
                    noticeCache.year,
                    noticeCache.month,
                    noticeCache.day
                );

                noticeDataList.Add(noticeData);
            }

            return noticeDataList;
        }

        /// <summary>
        /// Needs at least one cached entry. A loaded but empty list returns false.
        /// </summary>
        public bool HasUnionNoticeDataCache()
        {
            return player.union_notification != null && player.union_notification.Count > 0;
        }

        public void ClearUnionNoticeDataCache()
        {
             player.union_notification = null;
        }

        public Player.UnionNotification GetUnionNotification(ulong unionNotificationId)
        {
            return player.union_notification.Find(u => (u.playerNotificationUnionId == unionNotificationId));
        }

        /// <summary>
        /// Changes only the local cache. No server request is made, unlike
        /// RemoveNoticeDataFromCache.
        /// </summary>
        public void RemoveUnionNoticeDataFromCache(Player.UnionNotification unionNotification)
        {
            player.union_notification.Remove(unionNotification);
        }

        #endregion union notification

        /// <summary>
        /// info and mission are 0 when there is no badge object. info is the badge Sum, and mission
        /// is the complete total cast to int.
        /// </summary>
        public void GetNewBadgeNum(out int lord, out int rune, out int mission, out int info, out int battleLogNum)
        {
            lord = GetNumberOfNewLord();
            rune = GetNumberOfNewRune();

            info = 0;
            mission = 0;
            
            if (player.notification_badge != null) {
                info = player.notification_badge.Sum();
                mission = (int) player.notification_badge.mission_complete_total;
            }

            battleLogNum = GetBattleLogNewNum();
        }
        
        public void GetNewBadgeNumForItemsTab(out int rune, out int lord)
        {
            rune = GetNumberOfNewRune();
            lord = GetNumberOfNewLord();
        }

        /// <summary>
        /// New runes are marked by player_rune_id, while new lords are marked by
        /// master_field_object_id.
        /// </summary>
        public void MarkAllRuneAsRead()
        {
            foreach(var r in player.rune) {
                if (r.new_rune) {
                    MarkRuneAsRead(r.player_rune_id);
                }
            }
        }
        
        public void MarkAllLordAsRead()
        {
            foreach(var r in player.lord) {
                if (r.new_lord) {
                    MarkLordAsRead(r.master_field_object_id);
                }
            }
        }
        
        /// <summary>
        /// All three counts are 0 without a badge object. Convert.ToInt32 throws OverflowException
        /// if a count exceeds the int range.
        /// </summary>
        public void GetNewBadgeNumForTab(out int notice, out int present, out int union)
        {
            if( player.notification_badge == null ) {
                notice = 0;
                present = 0;
                union = 0;
            } else {
                notice  = System.Convert.ToInt32(player.notification_badge.announce_notification_count);
                present = System.Convert.ToInt32(player.notification_badge.present_count);
                union   = System.Convert.ToInt32(player.notification_badge.union_notification_count);
            }
        }
        
        /// <summary>
        /// New battle logs are counted against the last login time stored in conf.
        /// </summary>
        public int GetBattleLogNewNum()
        {
            return battleLog.GetBattleLogNewNum(conf.lastLoginTime);
        }
        
        /// <summary>
        /// Hands out popup URLs one per call, in list order. Once the list is empty, the static
        /// CheckedPopup flag is set, and later calls return false even if URLs are added
        /// afterwards. With two URLs, four calls return true, true, false (setting the flag),
        /// false.
        /// </summary>
        public bool TryPopAnnouncement(out string url)
        {
            url = null;
            
            if (Player.CheckedPopup)
            {
                return false;
            }
            
            if (conf.popupUrl.Count == 0)
            {
                Player.CheckedPopup = true;
                return false;
            }
            
            url = conf.popupUrl[0];
            conf.popupUrl.Remove(conf.popupUrl[0]);
            
            return true;
        }
        #region PLAYER_INFO_FUNCTION
        public ulong GetPlayerId()
        {
            return player.player_id;
        }
        
        /// <summary>
        /// 0 means the player has no union.
        /// </summary>
        public ulong GetPlayerUnionId()
        {
            if (player.union == null)
            {
                return 0UL;
            }
            
            return player.union.id;
        }

        /// <summary>
        /// Throws for an unknown league id, while GetPlayerPersonalLeagueNameLwf returns null in
        /// the same case.
        /// </summary>
        public string GetPlayerLeagueName()
        {
            MasterPersonalLeague.Element masterPersonalLeagueGet = MasterPersonalLeague.Get(player.personal_league_id);
            if (masterPersonalLeagueGet == null) 
            {
                throw new System.ArgumentException("invaldi id " + player.personal_league_id);
            }
            
            return MasterText.GetText(masterPersonalLeagueGet.Name);
        }
        
        public string GetPlayerUnionName()
        {
            if (player.union == null)
            {
                return null;
            }
            
            return player.union.name;
        }
        
        /// <summary>
        /// 0 means the player has no union.
        /// </summary>
        public uint GetPlayerUnionFlagFieldObjectId()
        {
            if (player.union == null)
            {
                return 0;
            }
            
            return player.union.masterUnionFlagId;
        }
        
        public string GetPlayerUnionFlagNameLwf()
        {
            if (player.union == null)
            {
                return null;
            }
            
            return MasterUnionFlag.GetNameLwfById(player.union.masterUnionFlagId);
        }
        
        /// <summary>
        /// Unclassified is returned when the player has no union.
        /// </summary>
        public ServerAPI.Union.Member.Role GetPlayerUnionRole()
        {
            if (player.union == null)
            {
                return ServerAPI.Union.Member.Role.Unclassified;
            }
            
            return player.union.role;
        }
        
        public string GetPlayerPersonalLeagueNameLwf()
        {
            MasterPersonalLeague.Element master = MasterPersonalLeague.Get(player.personal_league_id);
            if (master == null) 
            {
                return null;
            }
            
            return master.NameLwf;
        }
        
        public string GetPlayerName()
        {
            return player.player_name;
        }
        
        /// <summary>
        /// The name is trimmed before any check, so "  ab  " is tested as "ab". A name that is
        /// empty after trimming gives NullOrEmpty, and more than 12 characters gives TooLong.
        /// Otherwise the result arrives later, from the moderation callback.
        /// </summary>
        public void SetPlayerName(string playerName, Action<PlayerNameSetError> onReceive)
        {
            playerName = playerName.Trim();

            if (string.IsNullOrEmpty(playerName))
            {
                onReceive(PlayerNameSetError.NullOrEmpty);
                return;
            }
            
            if (playerName.Length > 12)
            {
                onReceive(PlayerNameSetError.TooLong);
                return;
            }

            Moderation.Instance.ValidateWord(
                playerName,
                (success, errorMessage) =>
                {
                    // The name is applied locally and sent to the server only when moderation
                    // accepts it. Otherwise the caller receives the moderation error code.
                    if (!success) {
                        onReceive(PlayerNameSetError.ModerationError);
                        return;
                    }
                    // The local name changes before the server command is even queued. The reply
                    // to the name change is not awaited.
                    player.SetPlayerName(playerName);

                    PlayerProfileNameSet cmd = new PlayerProfileNameSet();
                    cmd.request.name = playerName;
                    SusanooCommunicationEngine.GetInstance().AddCommand(cmd);

                    if (success) {
                        onReceive(PlayerNameSetError.NoError);
                    } else {
                        onReceive(PlayerNameSetError.ModerationError);
                    }
                }
            );
        }
        
        /// <summary>
        /// Returns the PLAYER_LEVEL constant, not a value stored on the player.
        /// </summary>
        public uint GetPlayerLevel()
        {
            return PLAYER_LEVEL;
        }
        
        public ushort GetPlayerTrophy()
        {
            return player.trophy;
        }
        #endregion PLAYER_INFO_FUNCTION

        /// <summary>
        /// Packs home-screen values into a dictionary for GameData. exp is always 0 and nextLVExp
        /// always 400. builderRest counts idle alchemists, and builderTotal counts alchemist
        /// houses. The method throws when stored orb or materia exceeds the capacity summed from
        /// the map. Convert.ToInt32 throws if a value does not fit in an int.
        /// </summary>
        public GameData GetHomeData()
        {
            long sum_materia = map.CountSumMateria();
            long sum_orb = map.CountSumOrb();
            // Negative values are clamped to 0. For example, expiry 1000 and server time 1300 give
            // -300, which becomes 0.
            int shieldRemaining = System.Convert.ToInt32(player.shield.ExpireTime - GetServerTime());
            if (shieldRemaining < 0 ) shieldRemaining = 0;


            var result = new Dictionary<string, object>();
            result["lv"]        = (int)PLAYER_LEVEL;
            result["exp"]       = System.Convert.ToInt32(0);
            result["nextLVExp"] = 400;
            result["orb"]       = System.Convert.ToInt32(player.orb.Value);
            if (sum_orb < player.orb.Value)
            {
                throw new System.InvalidOperationException(String.Format("too many orb {0}", player.orb));
            }
            result["maxOrb"]    = System.Convert.ToInt32(sum_orb);
            result["materia"]   = System.Convert.ToInt32(player.materia.Value);
            if (sum_materia < player.materia.Value)
            {
                throw new System.InvalidOperationException(String.Format("too many materia {0}", player.materia));
            }
            result["maxMateria"]  = System.Convert.ToInt32(sum_materia);
            result["crystal"]     = System.Convert.ToInt32(player.crystal.Value);
            result["trophy"]      = System.Convert.ToInt32(player.trophy);
            result["builderRest"] = CountIdleAlchemist();
            result["builderTotal"] = alchemistHouseList.Count;
            result["shieldRemainingTime"] = shieldRemaining;

            return new GameData(result);
        }
        /// <summary>
        /// Uses a strict comparison, so an expiry equal to the current time counts as unshielded,
        /// matching the 0 that GetShieldRemainingTime returns then.
        /// </summary>
        public Boolean IsShielded() {
            return player.shield.ExpireTime > GetServerTime();
        }
        /// <summary>
        /// Seconds left, taken as expiry minus server time. For example, expiry 1300 and now 1000
        /// give 300, and any expiry at or before now gives 0.
        /// </summary>
        public int GetShieldRemainingTime() {
            long expire = player.shield.ExpireTime;
            long now = GetServerTime();
            if (expire <= now) {
                return 0;
            }

            return (int)(expire - now);
        }
    }
}
