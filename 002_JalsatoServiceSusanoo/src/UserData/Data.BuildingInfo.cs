/*
 * Answers questions about buildings on the player's map and runs the social features of the
 * partial Data class, reading master tables together with the shared map, player and server-time
 * state. Building queries look up map objects by id and branch on their subclass (Barrack,
 * Blacksmith, AlchemistHouse); unlock checks walk per-level unlock rows. The Facebook methods move
 * the shared facebookState field through Initializing, Initialized, LoggingIn and LoggedIn, so
 * FacebookInit must run before FacebookLogin. Friend lookups fill the cachedFriends field
 * asynchronously, and the two cache getters read it later. RepairUnionFlag either only validates
 * (dry run) or charges the player, queues a server command and replaces the map object.
 */
using UnityEngine;
using System;

using Jalsato.Ville;

using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;
using Facebook;
using System.Collections.Generic;
using Jalsato.Ville.LitJson;

using Jalsato.Service.Susanoo.Map;


namespace Jalsato.Service.Susanoo.UserData
{
    using MapObject = Map.MapObject;
    using Barrack = Map.Barrack;
    using Blacksmith = Map.Blacksmith;
    using AlchemistHouse = Map.AlchemistHouse;

    public partial class Data
    {
        // This method calculates how many buildings (by master field object id)
        // where passed in "max" is the maximum allowed according to the palace level
        // and "current" is the number of those buildings the player currently has.
        public void CountMaxAndCurrentNumberOfBuildings(uint fieldObjectId, out int max, out int current)
        {
            // Both outputs start at zero so that object types outside the supported list come back
            // as 0 and 0, which makes CanAddBuilding answer false for them.
            max = 0;
            current = 0;

            // An unknown master id is an error rather than a zero result, so callers can tell a
            // bad id apart from an unsupported type.
            var master = MasterFieldObject.Get(fieldObjectId);

            if (master == null)
            {
                throw new ArgumentException("Invalid id " + fieldObjectId +
                    ". item is not registered in master shop");
            }
            // we support these types for now
            if (
                master.Type == MasterFieldObject.ObjectType.FENCE_FACILITY ||
                master.Type == MasterFieldObject.ObjectType.GENERAL_FACILITY ||
                master.Type == MasterFieldObject.ObjectType.RESOURCE_FACILITY ||
                master.Type == MasterFieldObject.ObjectType.ARTILLERY ||
                master.Type == MasterFieldObject.ObjectType.TRAP ||
                master.Type == MasterFieldObject.ObjectType.DECORATION_OBJECT)
            {

                // The allowed count depends on the current palace level; the current count is
                // taken from the live map by master id.
                max = MasterFieldObjectNumAvailable.
                    GetNumberByFieldObjectIdAndPalaceLevel(fieldObjectId, map.GetPalaceLevel());
                current = map.CountByMasterFieldObjectId(fieldObjectId);
            }
        }

        public bool CanAddBuilding(uint fieldObjectId)
        {
            int max, current;
            this.CountMaxAndCurrentNumberOfBuildings(fieldObjectId, out max, out current);
            // Strict less-than: with max 3 and current 3 no more can be added, and with both at 0
            // (unsupported type) the answer is false.
            return (current < max);
        }

        public ListEx<BuildingDetailUnitData> GetPalaceUnlockBuildingsInfo(MapObject mapObject)
        {
            // The level of the map object passed in is treated as the palace level, and the result
            // lists what one more level would unlock.
            var current = mapObject.field_object_level;
            var next = (ushort)(current + 1);

            ListEx<BuildingDetailUnitData> ret = new ListEx<BuildingDetailUnitData>();
            foreach (var elem in MasterShop.All)
            {
                var fieldObjectId = elem.MasterFieldObjectId;
                // Shop entries whose allowed count does not rise between these two levels are
                // skipped, so the list holds only buildings that gain slots.
                if (!MasterFieldObjectNumAvailable.IsNumberIncreasedByLevelUp(fieldObjectId, next, current))
                {
                    continue;
                }
                var f = MasterFieldObject.Get(fieldObjectId);
                var currentNum = MasterFieldObjectNumAvailable.GetNumberByFieldObjectIdAndPalaceLevel(
                    elem.MasterFieldObjectId, current);
                var nextNum = MasterFieldObjectNumAvailable.GetNumberByFieldObjectIdAndPalaceLevel(
                    elem.MasterFieldObjectId, next);

                // The second argument is the level step, always 1 here, and the third is the slot
                // gain: for example 2 allowed at the current level and 3 at the next gives a gain
                // of 1.
                var data = new BuildingDetailUnitData(f.NameLwf, next - current, nextNum - currentNum,
                    fieldObjectId, true);
                ret.Add(data);
            }
            return ret;
        }

        // after cancelling a lot of the materia currently deployed might be lost.
        // This function tell you how much materia you will lose if you
        // cancel the palace
        public long GetCancelMateriaOverflow(MapObject mapObject)
        {
            MasterFieldObjectLevelUpgrade.Type type;
            long quantity;
            // Only materia refunds are expected here; any other resource type throws instead of
            // returning a misleading count.
            GetResourceCancelReturnAmountAndType(mapObject, out type, out quantity);
            if (type != MasterFieldObjectLevelUpgrade.Type.Materia)
            {
                throw new InvalidOperationException("unexpected type " + type);
            }

            // Free room is the player's materia cap minus current materia. With cap 1000, current
            // 800 and a refund of 350, the room is 200 and 150 would be lost; a refund of 150
            // would return 0.
            var overWrittenMateria = GetPlayerMaxMateria() - GetPlayerMateria();
            if (quantity > overWrittenMateria)
            {
                return (quantity - overWrittenMateria);
            }
            else
            {
                return 0;
            }
        }


        public Error HasFreeAlchemist(out uint crystalToFree, out MapObject mapObject)
        {
            // Wraps the internal check as an Error code; the crystal cost and map object outputs
            // are passed through unchanged for the caller to use.
            if (HasFreeAlchemistInternal(out crystalToFree, out mapObject))
            {
                return Error.NoError;
            }
            else
            {
                return Error.NoAlchemistAvailable;
            }
        }

        // give an alchemist, either by canceling or immediately
        public void FreeAlchemist()
        {
            // The crystal cost from the check is not needed here.
            uint dummy;
            MapObject mapObject;
            // If an alchemist is already free there is nothing to do.
            if (HasFreeAlchemistInternal(out dummy, out mapObject))
            {
                return;
            }

            // Otherwise the map object reported by the check is freed: nature objects have their
            // work cancelled, while any other object is finished at once.
            if (mapObject.IsNatureObject())
            {
                // try to cancel nature object
                Cancel(mapObject);
            }
            else
            {
                // finish immediately
                FinishNow(mapObject);  
            }
        }

        public bool IsAlchemistHouseIdle(int mapObjectId)
        {
            // A missing map object counts as idle.
            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                return true;
            }
            else
            {
                // A target layout id of 0 means the alchemist house is not assigned to any
                // building.
                return (mapObject.target_field_layout_id == 0);
            }
        }

        public void GetTrapInfo(uint masterObjId, out int damage, out int repairCost, out int currentHp, out int maxHp,
            out BuildingDetailDefenseData defenseData)
        {
            // All figures come from the level 1 master rows of the given master id, not from a
            // placed object, which is why current and max HP are equal.
            var fieldMilitary = MasterFieldMilitary.Get(masterObjId);
            var firstLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(masterObjId, 1);
            var fieldMilitaryLevel = MasterFieldMilitaryLevel.Get(firstLevel.Id);
            var upgrade = MasterFieldObjectLevelUpgrade.Get(firstLevel.Id);

            if (fieldMilitary == null || firstLevel == null || fieldMilitaryLevel == null || upgrade == null)
            {
                throw new ArgumentException("Invalid id " + masterObjId);
            }

            damage = fieldMilitaryLevel.AttackPoint;
            repairCost = (int)upgrade.ResourceQuantity;

            currentHp = firstLevel.Hp;
            maxHp = firstLevel.Hp;

            // Integer division by 10 before turning it into text, so an AttackRange of 45 is shown
            // as "4".
            var rangeText = (fieldMilitaryLevel.AttackRange / 10).ToString(); // in unit.
            // AttackArea 0 picks one text entry and any other value picks the second; the priority
            // and attack target texts are found by adding the enum value to a base reference
            // number.
            var areaTypeText = fieldMilitaryLevel.AttackArea == 0 ? MasterText.GetText(MasterText.DAMAGE_TYPE_REF_NUM) : MasterText.GetText(10000201);
            var priorityTargetText = MasterText.GetText((uint)(MasterText.PRIORITY_TARGET_REF_NUM + fieldMilitary.PriorityTarget));
            var attackTargetText = MasterText.GetText((uint)(MasterText.ATTACK_TARGET_REF_NUM + fieldMilitary.AttackTarget));

            defenseData = new BuildingDetailDefenseData(rangeText, areaTypeText, attackTargetText, priorityTargetText, true);
        }

        public bool IsGateFull()
        {
            // The gate counts as full when no gate has room for even one more.
            var gate = map.FindAvailableGate(1/*minimum capacity available*/);
            return gate == null;
        }

        public bool IsBarrackReadyButNoGate(int mapObjectId)
        {
            // Passes the looked-up object on without a null check, so a missing id reaches the
            // overload below as null and fails the Barrack cast there.
            return IsBarrackReadyButNoGate(map.FindById(mapObjectId));
        }

        public bool IsBarrackReadyButNoGate(MapObject mapObject)
        {
            Barrack barrack = mapObject as Barrack;
            if (barrack == null)
            {
                throw new ArgumentException("not a barrack " + mapObject);
            }

            // The capacity the barrack needs is measured at the current server time.
            var reqCap = barrack.GetValueRequired(GetServerTime());

            // A barrack that needs no capacity is not considered blocked, whatever the gate state.
            if (reqCap <= 0)
            {
                return false;
            }

            // Blocked means no gate can take the full required amount.
            var gate = map.FindAvailableGate(reqCap /*minimum capacity available*/);
            return gate == null;
        }

        public bool IsBarrackIdle(int mapObjectId)
        {
            // Unlike the overload that takes a MapObject, an unknown id is reported as idle
            // instead of throwing.
            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                return true;
            }
            return IsBarrackIdle(mapObject);
        }

        public bool IsBarrackIdle(MapObject mapObject)
        {
            // Non-barrack objects, including null, throw because idleness is only defined on the
            // Barrack subclass.
            Barrack barrack = mapObject as Barrack;
            if (barrack == null)
            {
                throw new ArgumentException("not a barrack " + mapObject);
            }
            return barrack.Idle;
        }

        public bool IsBlackSmithIdle(int mapObjectId)
        {
            // Same pattern as the barrack check: a missing id counts as idle, and a present object
            // must be a Blacksmith.
            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                return true;
            }
            return IsBlackSmithIdle(mapObject);
        }

        public bool IsBlackSmithIdle(MapObject mapObject)
        {
            Blacksmith blacksmith = mapObject as Blacksmith;
            if (blacksmith == null)
            {
                throw new ArgumentException("not a black smith " + mapObject);
            }
            return blacksmith.Idle;
        }

        public bool HasBlacksmith()
        {
            // True when the map holds at least one blacksmith.
            return (map.CountBlacksmith() > 0);
        }

        public uint GetLordIdForLordSquare(int mapObjectId)
        {
            var mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                // 0 is returned when no map object has the given id.
                return 0;
            }
            else
            {
                return mapObject.lord_master_field_object_id;
            }
        }

        public bool IsMapObjectIdle(int mapObjectId) 
        {
            var mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                // Missing objects count as idle here, while the devastation check below reports
                // missing objects as not devastated.
                return true;
            }
            else 
            {
                return (mapObject.state == MapObject.State.Idle);
            }
        }

        public bool IsMapObjectDevastated(int mapObjectId) 
        {
            var mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                return false;
            }
            else 
            {
                return mapObject.devastated;
            }
        }

        public FacebookState GetFacebookState()
        {
            // Returns the shared state that the Facebook methods below read and update.
            return facebookState;
        }

        public bool IsFacebookLoggedIn()
        {
            // True only in the LoggedIn state, not while a login is still running.
            return (facebookState == FacebookState.LoggedIn);
        }

        public void FacebookInit(Action onComplete = null)
        {
            // The default state means Init has never been started; in any other state, including
            // one still initializing, onComplete is called right away and no second Init is made.
            if (facebookState != default(FacebookState))
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }

            // Marked as initializing before the SDK call so a repeated call during the wait takes
            // the early return above.
            facebookState = FacebookState.Initializing;
            FB.Init(() =>
            {
                // A session the SDK still holds from before counts as logged in, and the id is
                // reported to the server; otherwise any stored sent-flag is cleared.
                if (FB.IsLoggedIn)
                {
                    facebookState = FacebookState.LoggedIn;
                    SaveFacebookPreference();
                }
                else
                {
                    facebookState = FacebookState.Initialized;
                    RemoveFacebookPreference();
                }
                // onComplete runs after the state is set above, so inside it a login can start.
                if (onComplete != null)
                {
                    onComplete();
                }
            }, isGameShown => { });
        }

        public void FacebookLogin(Action<bool, string> onComplete)
        {
            // An existing session reports success at once without calling the SDK.
            if (GetFacebookState() == FacebookState.LoggedIn)
            {
                onComplete(true, null);
                return;
            }
            // Login needs Init to have finished; called too early, or while another login is
            // running, it throws.
            if (GetFacebookState() != FacebookState.Initialized)
            {
                throw new InvalidOperationException("Invalid facebook state " + facebookState);
            }

            // Set before FB.Login so the state check above rejects overlapping logins.
            facebookState = FacebookState.LoggingIn;
            FB.Login(LOGIN_PERMISSIONS, result =>
            {
                // A result with no error can still be a cancelled login, which leaves
                // FB.IsLoggedIn false and is reported as a failure with its own text.
                if (result.Error == null)
                {
                    // In both branches onComplete runs after the state changes, so inside it the
                    // state no longer reads LoggingIn.
                    if (FB.IsLoggedIn)
                    {
                        facebookState = FacebookState.LoggedIn;
                        SaveFacebookPreference();
                        onComplete(true, null);
                    }
                    else
                    {
                        facebookState = FacebookState.Initialized;
                        RemoveFacebookPreference();
                        onComplete(false, MasterText.GetText(130000001));
                    }
                }
                else
                {
                    // On an SDK error the returned message is a master text followed by the error
                    // in parentheses, and the state goes back to Initialized so a new login can be
                    // tried.
                    var message = MasterText.GetText(130000000) + "  (" + result.Error + ")";
                    facebookState = FacebookState.Initialized;
                    onComplete(false, message);
                }
            });
        }

        private void SaveFacebookPreference()
        {
            // The stored key marks that the id was already sent, so the request is queued at most
            // once while the key is present.
            if (PlayerPrefs.HasKey("FacebookIdSent"))
            {
                return;
            }

            var command = new PlayerProfileSocialFacebookSet();
            // The SDK user id is parsed as a number; a non-numeric id makes ulong.Parse throw.
            command.request.facebook_uid = ulong.Parse(FB.UserId);
            command.onReceive = json =>
            {
                // The key is written only after the server replies, so a send that gets no reply
                // is tried again on the next login.
                PlayerPrefs.SetInt("FacebookIdSent", 1);
                PlayerPrefs.Save();
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        private void RemoveFacebookPreference()
        {
            // Clearing the key makes the next successful login send the id again.
            if (PlayerPrefs.HasKey("FacebookIdSent"))
            {
                PlayerPrefs.DeleteKey("FacebookIdSent");
                PlayerPrefs.Save();
            }
        }

        public void FacebookLogout()
        {
            // The sent-flag and the state are reset before the SDK logout, and FB.Logout is only
            // called when the SDK still has a session.
            RemoveFacebookPreference();
            facebookState = FacebookState.Initialized;
            if (FB.IsLoggedIn)
            {
                FB.Logout();
            }
        }

        private bool HasPostingPermissions(string json)
        {
            // Expects a body whose "data" array has a first entry with a "publish_actions" field;
            // posting is allowed only when that field is the integer 1.
            var root = JsonMapper.ToObject(json);
            var data = root["data"];
            return data != null && data[0] != null && data[0]["publish_actions"] != null &&
                (int)data[0]["publish_actions"] == 1;
        }

        public void FacebookFeed(string message)
        {
            // When not logged in, a toast is shown instead of an error being returned.
            if (GetFacebookState() != FacebookState.LoggedIn)
            {
                Toast.SharedInstance().PopupMessage(MasterText.GetText(130000002), Color.white);
                return;
            }

            // The permission list is fetched first, and any error in that call is treated the same
            // as missing permission.
            FB.API(GET_PERMISSIONS_ENDPOINT, HttpMethod.GET, fbResult =>
            {
                bool canPost = false;
                if (fbResult.Error == null)
                {
                    canPost = HasPostingPermissions(fbResult.Text);
                }

                if (canPost)
                {
                    // Only the message argument is filled; all the other feed fields are passed as
                    // empty strings or null.
                    FB.Feed(string.Empty, string.Empty, string.Empty, message, string.Empty, string.Empty,
                        string.Empty, string.Empty, string.Empty, string.Empty, null, null);
                }
                else
                {
                    Toast.SharedInstance().PopupMessage(MasterText.GetText(130000003), Color.white);
                }
            }, null);
        }

        public void FacebookGetFriends(bool isLobby, Action<bool, string> onComplete)
        {
            // The not-logged-in text is passed to onComplete, not shown as a toast.
            if (GetFacebookState() != FacebookState.LoggedIn)
            {
                onComplete(false, MasterText.GetText(130000002));
                return;
            }

            FB.API(GET_FRIENDS_ENDPOINT, HttpMethod.GET, fbResult =>
            {
                if (fbResult.Error == null)
                {
                    var root = JsonMapper.ToObject(fbResult.Text);
                    var data = root["data"];
                    var facebookIdMap = new Dictionary<ulong, string>();
                    if (data != null)
                    {
                        for (int i = 0; i < data.Count; i++)
                        {
                            var entry = data[i];
                            // Only friends who have the game installed are kept; entries without
                            // an id or an installed field are skipped.
                            if (entry["id"] != null && entry["installed"] != null && (bool)entry["installed"])
                            {
                                // The id may come as a JSON string or a number, so both forms are
                                // turned into a ulong.
                                ulong facebookId = entry["id"].IsString ? ulong.Parse((string)entry["id"]) : (ulong)entry["id"];
                                string pictureUrl = (entry["picture"] != null && entry["picture"]["data"] != null) ?
                                    (string)entry["picture"]["data"]["url"] : null;
                                // Friends with no picture are stored with an empty string, and a
                                // repeated id replaces the earlier entry.
                                facebookIdMap[facebookId] = pictureUrl ?? string.Empty;
                            }
                        }
                    }
                    // The map of ids to picture URLs is handed on so the server reply can be
                    // matched back to pictures.
                    RequestPlayerIds(isLobby, facebookIdMap, onComplete);
                }
                else
                {
                    var message = MasterText.GetText(130000000) + "  (" + fbResult.Error + ")";
                    onComplete(false, message);
                }
            }, null);
        }

        private void RequestPlayerIds(bool isLobby, Dictionary<ulong, string> facebookIdMap, Action<bool, string> onComplete)
        {
            // With no installed friends, success is reported at once, no request is sent and
            // cachedFriends keeps its earlier value.
            if (facebookIdMap.Count <= 0)
            {
                onComplete(true, null);
                return;
            }

            var facebookIds = new List<ulong>(facebookIdMap.Keys);
            PlayerProfileSocialFacebookList command;
            // The lobby request is typed as the plain list request so one reply handler serves
            // both; it also carries the lobby's field id.
            if (isLobby)
            {
                var lobbyCommand = new LobbyPlayerList();
                lobbyCommand.request.master_world_field_id = lobbyInfo.fieldId;
                command = lobbyCommand;
            }
            else
            {
                command = new PlayerProfileSocialFacebookList();
            }
            command.request.facebook_uids = facebookIds.ToArray();
            command.onReceive = json =>
            {
                // The reply is decoded into the same command object that the handler closes over.
                command.response = command.ToObject(json);
                // The cache is rebuilt from scratch on every reply, dropping earlier friends.
                cachedFriends = new ListEx<FriendListUserData>();
                for (int i = 0; i < command.response.friends.Length; i++)
                {
                    var friendInfo = command.response.friends[i];
                    var league = MasterPersonalLeague.Get(friendInfo.master_personal_league_id);
                    if (league == null)
                    {
                        // A friend whose league id has no master row stops the whole list with an
                        // exception.
                        throw new InvalidOperationException("No MasterPersonalLeague for id " + friendInfo.master_personal_league_id);
                    }

                    string unionFlagName = null;
                    // A union flag name is only looked up for a nonzero id; otherwise it stays
                    // null.
                    if (friendInfo.master_field_object_id > 0)
                    {
                        unionFlagName = MasterUnionFlag.GetNameLwfById(friendInfo.master_field_object_id);
                    }

                    // The loop index is passed as the friend's position, and the picture is read
                    // from the map by the uid the server returns, which throws if that uid was not
                    // in the request. The enabled flag comes from the reply only in the lobby;
                    // otherwise it is true.
                    var userData = new FriendListUserData(friendInfo.player_id, i, facebookIdMap[friendInfo.facebook_uid],
                        league.NameLwf, unionFlagName, friendInfo.name, friendInfo.union_name, friendInfo.union_id,
                        friendInfo.trophy, isLobby ? friendInfo.enabled : true, true);
                    cachedFriends.Add(userData);
                }
                onComplete(true, null);
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        private void FacebookShare(string message)
        {
            // Posts without the permission check that FacebookFeed makes first.
            FB.Feed(string.Empty, string.Empty, string.Empty, message, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, null, null);
        }

        public void GetFriendListFromCache(out ListEx<FriendListUserData> friendList, out string bannerName)
        {
            // Gives an empty list when nothing is cached yet and leaves the cache in place; the
            // banner name comes from the player's invite campaign.
            friendList = (cachedFriends == null) ? new ListEx<FriendListUserData>() : cachedFriends;
            bannerName = player.campaign.invite.banner_1;
        }

        public void GetMultiplayFriendListFromCache(out ListEx<FriendListUserData> friendList)
        {
            // Hands over the cached list and clears the cache, so a second call returns null until
            // another friend request fills it again.
            friendList = cachedFriends;
            cachedFriends = null;
        }

        private uint GetCapacity(MapObject mapObject, ushort level, byte type)
        {
            // A level id of 0 means no master row for this object and level; this method throws
            // where the Try and Get helpers below only log.
            var id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, level);
            if (id == 0)
            {
                throw new ArgumentException("Invalid id " + mapObject.master_field_object_id +
                    " and level " + level);
            }

            var resourceId = MasterFieldResourceLevel.GetIdByFieldObjectLevelIdAndType(id, type);
            var master = MasterFieldResourceLevel.Get(resourceId);
            if (master == null)
            {
                throw new ArgumentException("Invalid field object level id " + id +
                    " and type " + type);
            }
            return master.Capacity;
        }

        /// <summary>
        /// The next level is clamped to the maximum: at level 5 of 5 both outputs are 5, so
        /// next-level values equal current ones.
        /// </summary>
        private void GetNextAndMaxLevel(uint fieldObjectId, int currentLevel, out int nextLevel, out int maxLevel)
        {
            maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(fieldObjectId);
            nextLevel = currentLevel + 1;
            if (nextLevel > maxLevel)
            {
                nextLevel = maxLevel;
            }
        }

        private bool TryGetResourceInfo(MapObject mapObject, ushort level, byte type, out uint resource, out uint maxResource)
        {
            var now = GetServerTime();
            return TryGetResourceInfo(mapObject, level, type, now, out resource, out maxResource);
        }

        private bool TryGetResourceInfo(MapObject mapObject, ushort level, byte type, long now, out uint resource, out uint maxResource)
        {
            // The type byte selects the materia field; any other value reads the orb field.
            if (type == (byte)MasterFieldObjectLevelUpgrade.Type.Materia)
            {
                resource = mapObject.materia;
            }
            else
            { // type = ORB
                resource = mapObject.orb;
            }
            // maxResource is set to 0 first so a false return still leaves both outputs defined.
            maxResource = 0;

            var id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, level);
            if (id == 0)
            {
                ErrorEngine.LogWarning("cannot get field_object_level_id: field_object_id =  " + mapObject.master_field_object_id + ",level = " + level);
                return false;
            }

            // Capacity and time to fill come from the master row for this level and resource type.
            var capacity = MasterFieldResourceLevel.GetCapacityByFieldObjectLevelIdAndType(id, type);
            var time = MasterFieldResourceLevel.GetTimeToFulfillByFieldObjectLevelIdAndType(id, type);

            if (mapObject.master_field_object_id == 103000) // Lumberjack
            {
                // Stored amount plus output since the last update: with capacity 1000, time 3600
                // and 600 elapsed, floor(600 * 1000 / 3600) = 166 is added.
                var elapsedServerTime = now - mapObject.last_update_time;
                // lumber jack is the only building which adds up resource which are ready to collect
                if (elapsedServerTime > 0)
                {
                    resource += (uint)System.Math.Floor(elapsedServerTime * ((float)capacity / time));
                }
            }

            // not allowed to display higher value than capacity
            if (resource > capacity)
            {
                resource = capacity;
            }
            // The capacity is always the reported maximum, even when the shown amount was clamped
            // to it.
            maxResource = capacity;

            return true;
        }

        private uint GetAttackPoint(MapObject mapObject, ushort level)
        {
            var id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, level);
            if (id == 0)
            {
                ErrorEngine.LogWarning("cannot get field_object_level_id: field_object_id =  " + mapObject.master_field_object_id + ",level = " + level);
                return 0;
            }
            // Returns 0 with a warning when the level id is missing.
            return MasterFieldMilitaryLevel.GetAttackPointByFieldObjectLevelId(id);
        }

        private uint GetProductionRate(MapObject mapObject, ushort level)
        {
            var id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, level);
            if (id == 0)
            {
                ErrorEngine.LogWarning("cannot get field_object_level_id: field_object_id =  " + mapObject.master_field_object_id + ",level = " + level);
                return 0;
            }
            // Type 0 is used for materia, matching the materia branch in TryGetResourceInfo.
            var time = MasterFieldResourceLevel.GetTimeToFulfillByFieldObjectLevelIdAndType(id, 0/*materia*/);
            // A time of 0 returns early, which also keeps the division below from dividing by
            // zero.
            if (time == 0)
            {
                ErrorEngine.LogWarning("cannot get time_to_fulfill: field_object_id =  " + mapObject.master_field_object_id + ",level = " + level);
                return 0;
            }

            var capacity = MasterFieldResourceLevel.GetCapacityByFieldObjectLevelIdAndType(id, 0/*materia*/);
            // The multiplication by 3600 comes before the integer division so small rates are
            // kept: capacity 500 and time 7200 gives 3600 * 500 / 7200 = 250.
            return (60 * 60 * capacity / time);
        }

        private uint GetAmmo(MapObject mapObject, ushort level)
        {
            var id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, level);
            if (id == 0)
            {
                ErrorEngine.LogWarning("cannot get field_object_level_id: field_object_id =  " + mapObject.master_field_object_id + ",level = " + level);
                return 0;
            }
            return MasterFieldMilitaryLevel.GetAmmoByFieldObjectLevelId(id);
        }

        private void GetAmmoInfo(int mapObjectId, out uint currentAmount, out uint currentLvMax,
                out uint nextLvMax, out uint maxLvMax)
        {
            // All four outputs are zeroed first so an unknown map object id yields zeros after the
            // warning.
            currentAmount = 0;
            currentLvMax = 0;
            nextLvMax = 0;
            maxLvMax = 0;

            MapObject mapObject = map.FindById(mapObjectId);
            if (mapObject == null)
            {
                ErrorEngine.LogWarning("mapObject does not exist: field_layout_id = " + mapObjectId);
                return;
            }
            int maxLevel, nextLevel;
            // Uses the clamped next level, so at max level the next and max values equal the
            // current maximum.
            GetNextAndMaxLevel(mapObject.master_field_object_id, mapObject.field_object_level, out nextLevel, out maxLevel);
            currentAmount = mapObject.ammo;
            currentLvMax = GetAmmo(mapObject, mapObject.field_object_level);
            nextLvMax = GetAmmo(mapObject, (ushort)nextLevel);
            maxLvMax = GetAmmo(mapObject, (ushort)maxLevel);
        }

        private Error IsUnlocked(uint fieldObjectId)
        {
            uint dummy;
            // Checks the level 1 conditions, which decide whether the object can be had at all;
            // the shortage value is dropped.
            return IsUnlocked(fieldObjectId, (ushort)1, out dummy);
        }

        private Error IsUnlocked(uint fieldObjectId, MasterFieldObjectLevelUnlock.Element unlock, out uint shortage)
        {
            shortage = 0;
            var type = unlock.Type;
            var required = unlock.Required;
            switch (type)
            {
                case MasterFieldObjectLevelUnlock.RequiredType.Palace:
                    // The shortage is the palace level gap: required 4 with a palace at level 2
                    // gives 2.
                    if (map.GetPalaceLevel() < required)
                    {
                        shortage = required - map.GetPalaceLevel();
                        return Error.NotEnoughPalaceLevel;
                    }
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.TrainingCenter:
                    if (map.GetTrainingCenterLevel() < required)
                    {
                        // Here the shortage is the required training center level itself rather
                        // than a difference.
                        shortage = required;
                        return Error.NotEnoughTrainingCenterLevel;
                    }
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.Recipe:
                    Player.Lord lord = player.GetLord(fieldObjectId);
                    if (lord == null)
                    {
                        throw new InvalidOperationException("Unlock condition of Recipe should only be used for lord");
                    }
                    // A required value of 0 means no recipe is needed.
                    if (required != 0 && !lord.IsCompleteRecipe(required))
                    {
                        return Error.NotCompleteRecipe;
                    }
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.Rune:
                    // unused for now
                    throw new InvalidOperationException("unsupported type " + type);
                case MasterFieldObjectLevelUnlock.RequiredType.LordId:
                    if (!player.IsLordUnlocked(required))
                    {
                        shortage = required;
                        return Error.LordNotReleased;
                    }
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.LordLevel:
                    // The required value is a field-object-level id naming a lord and a level; a
                    // lord the player does not own gives the full target level as the shortage.
                    var masterFieldObjectLevel = MasterFieldObjectLevel.Get(required);
                    if (masterFieldObjectLevel == null)
                    {
                        throw new ArgumentException("invalid id " + required);
                    }
                    var p = player.GetLord(masterFieldObjectLevel.MasterFieldObjectId);
                    if (p == null)
                    {
                        shortage = masterFieldObjectLevel.FieldObjectLevel;
                        return Error.LordNotReleased;
                    }
                    if (p.field_object_level < masterFieldObjectLevel.FieldObjectLevel)
                    {
                        // Shortage is the level gap, for example 3 when the target is 7 and the
                        // lord is at 4.
                        shortage = (uint)masterFieldObjectLevel.FieldObjectLevel - (uint)p.field_object_level;
                        return Error.NotEnoughLordLevel;
                    }
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.Shield:
                    var now = GetServerTime();
                    var timePurchased = player.shield.GetTimePurchased(fieldObjectId);
                    // A purchase time later than now blocks the unlock, and the shortage is the
                    // number of seconds left; Convert throws if that is outside the uint range.
                    if (timePurchased > now)
                    {
                        shortage = Convert.ToUInt32(timePurchased - now);
                        return Error.NotEnoughTimePassedSinceLastPurchase;
                    }
                    break;
                case MasterFieldObjectLevelUnlock.RequiredType.PlayerLevel:
                    var playerLevel = GetPlayerLevel();
                    if (playerLevel < required)
                    {
                        shortage = required - playerLevel;
                        return Error.NotEnoughPlayerLevel;
                    }
                    break;
                default:
                    // Unknown requirement types pass.
                    shortage = 0;
                    break;
            }
            return Error.NoError;
        }

        private Error IsUnlocked(uint masterFieldObjectId, ushort fieldObjectLevel, out uint shortageAmount)
        {
            shortageAmount = 0;

            var fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(masterFieldObjectId, fieldObjectLevel);

            // A level with no unlock rows is reported as InvalidId, not as unlocked.
            var lst = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(fieldObjectLevelId);
            if (lst == null)
            {
                // 0 means no condition in our DB
                shortageAmount = 0;
                return Error.InvalidId;
            }

            // Rows are checked in order and the first failure is returned with its own shortage; a
            // later row is never reached after a failure.
            foreach (var e in lst)
            {
                var err = IsUnlocked(masterFieldObjectId, e, out shortageAmount);
                if (err != Error.NoError)
                {
                    return err;
                }
            }

            return Error.NoError;
        }

        private Error RepairUnionFlag(bool dryrun, MapObject mapObject,
            out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType)
        {
            // The unlock and cost both come from level 1 of master id 110000, which must have
            // exactly one palace condition and a materia cost or the method throws.
            var fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(110000, 1);
            var lst = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(fieldObjectLevelId);
            if (lst.Count != 1)
            {
                throw new InvalidOperationException("unexpected # of unlocks " + lst.Count);
            }
            var unlock = lst[0];
            if (unlock.Type != MasterFieldObjectLevelUnlock.RequiredType.Palace)
            {
                throw new InvalidOperationException("unsupported type " + unlock.Type);
            }
            var unlockLevel = (int)unlock.Required;

            var upgrade = MasterFieldObjectLevelUpgrade.Get(fieldObjectLevelId);
            if (upgrade == null)
            {
                throw new InvalidOperationException("no master upgrade for ID:" + fieldObjectLevelId);
            }
            if (upgrade.ResourceType != MasterFieldObjectLevelUpgrade.Type.Materia)
            {
                throw new InvalidOperationException("unsupported type " + upgrade.ResourceType);
            }
            amountType = upgrade.ResourceType;
            totalAmount = upgrade.ResourceQuantity;
            // Shortage is the cost minus the player's materia when the cost is higher: cost 300
            // with 120 held gives 180. The checked cast throws if the difference does not fit in a
            // uint.
            shortageAmount = ((long)totalAmount > GetPlayerMateria()) ? checked((uint)((long)totalAmount - GetPlayerMateria())) : (uint)0;
            Error err;
            uint tmp;
            MapObject alchemistHouse;
            // Conditions are checked in a fixed order, so a busy alchemist is reported before a
            // low palace level, and both before missing materia.
            if (!HasFreeAlchemistInternal(out tmp, out alchemistHouse))
            {
                err = Error.NoAlchemistAvailable;
            }
            else if (map.GetPalaceLevel() < unlockLevel)
            {
                err = Error.NotEnoughPalaceLevel;
            }
            else if (shortageAmount > 0)
            {
                err = Error.NotEnoughMateria;
            }
            else
            {
                err = Error.NoError;
            }

            // A dry run returns the error before any alchemist, materia or map change happens.
            if (dryrun)
            {
                return err;
            }

            AlchemistHouse allocated = null;

            // An alchemist is reserved only when the flag is not repaired at once.
            if (!mapObject.ShouldRepairUnionFlagImmediately())
            {
                allocated = AllocateAlchemist(mapObject);
            }

            var command = new PlayerFieldUnionflagRepair();
            command.request.event_time = GetServerTime();

            // finish the instruction
            if (shortageAmount > 0)
            {
                // A shortage is bought with crystal and all materia is spent; otherwise the cost
                // is subtracted from the player's materia.
                PayCrystalForShortage(this.Materia, (int)shortageAmount);
                SetPlayerMateria(0);
            }
            else
            {
                SetPlayerMateria(GetPlayerMateria() - totalAmount);
            }
            command.UpdateAfter();

            // The alchemist house id is written into the request when the command is sent, and the
            // house gets this flag's layout id as its target at that time.
            command.onSend = delegate ()
            {
                if (allocated != null)
                {
                    command.request.alchemist_house_id = allocated.field_layout_id;
                    allocated.SetTargetFieldLayoutId(mapObject.field_layout_id);
                }
            };

            SusanooCommunicationEngine.GetInstance().AddCommand(command);
            buildingEngine.mapEffectPlayer.Play(
                10,
                Susanoo.Map.MapEffectForUI.Mode.EndDestroy,
                mapObject,
                -1);
            // The old object is removed and a new static object with master id 110000 is placed at
            // the same x and y; the map object takes the new id.
            buildingEngine.RemoveObject(mapObject.id);

            int newId = buildingEngine.AddStaticObject(110000, mapObject.x, mapObject.y);
            mapObject.RepairUnionFlag(newId);
            // The id lookup is rebuilt so later searches by id find the object under its new id.
            map.UpdateIdLookup();

            // The completion event uses the field layout id, which does not change when the object
            // id does.
            SendCompleteEvent(PlayerFieldComplete.EventType.BuildingConstructionComplete,
                mapObject.field_layout_id);

            return err;
        }

        public uint MateriaToRemoveNatureObject(MapObject obj, MasterFieldObject.Element e)
        {
            // nature object
            if (!e.IsNatureObject())
            {
                return 0;
            }

            // The cost is the upgrade quantity of the object's current level, so the same nature
            // object at different levels can cost different amounts.
            var masterLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(
                obj.master_field_object_id, obj.field_object_level);
            var upgrade = MasterFieldObjectLevelUpgrade.Get(masterLevel.Id);
            if (upgrade == null)
            {
                throw new InvalidOperationException("No MasterFieldObjectLevelUpgrade for" + masterLevel.Id);
            }
            return upgrade.ResourceQuantity;
        }
    }
}
