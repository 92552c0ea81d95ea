/*
 * Defines client-side data models for a battle lobby and for ranking rows, plus shared enums and
 * delegates. LobbyInfo starts with the local player, built from a Player and a Map.
 * UpdatePlayerStatus merges server snapshots into it as adds, status changes and removals. Each
 * change becomes a LobbyAction in a locked queue, and TryDequeAction passes queued actions to the
 * UI callbacks stored by SetDelegate only after LoadedLobbyUi has marked the screen loaded. A
 * newly added player first gets a placeholder row, which is filled in when a LobbyPlayerGet
 * response arrives. DataRanking, DataUnionRanking and Borders are built from JSON by their static
 * Load methods.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Jalsato.Ville.LitJson;
using UnityEngine;

namespace Jalsato.Service.Susanoo.UserData
{
    public partial class Data
    {
        public partial class LobbyInfo
        {
            /// <summary>
            /// Lobby members in the order they were added. The list starts with the local player
            /// from the constructor. It is searched by playerId in TryDequeAction,
            /// UpdatePlayerStatus and the response callback in AddPlayer, so each id is expected to
            /// appear once.
            /// </summary>
            public List<PlayerStatus> playerStatus = new List<PlayerStatus>();
            /// <summary>
            /// Pending LobbyAction objects in arrival order. Queue is non-generic, so
            /// TryDequeAction casts each item back. Every access is wrapped in a lock on this same
            /// object.
            /// </summary>
            private Queue lobbyActionQueue = new Queue();

            public enum Type
            {
                PrivateCreate,
                PrivateJoin,
                PublicJoin,
            }

            public enum UiStatus
            {
                WaitLoad,
                Loaded,
            }

            /// <summary>
            /// Builds the local player's entry from full Player data, so unlike players added later
            /// it starts with detail already present. No action is queued for it here. The UI
            /// status starts at WaitLoad, so every later change is held in the queue until
            /// LoadedLobbyUi runs.
            /// </summary>
            public LobbyInfo(ulong lobbyId, uint fieldId, ulong ownPlayerId, Type type, Player p, Map m)
            {
                this.lobbyId = lobbyId;
                this.fieldId = fieldId;
                this.ownPlayerId = ownPlayerId;
                this.type = type;

                // create & add player data
                uint flagId = 0;
                // flagId stays 0 when the player has no union.
                if (p.union != null)
                {
                    flagId = p.union.masterUnionFlagId;
                }

                // A new list is built so that the lords appended below do not change
                // p.player_unit.
                List<Player.Unit> playerUnitList = new List<Player.Unit>();
                playerUnitList.AddRange(p.player_unit);

                // Each lord square on the map adds its lord as one extra unit. A square is skipped
                // when the player does not own that lord or the square does not allow bringing the
                // lord to battle.
                List<Map.MapObject> lordFields = m.GetLordSquareList();
                foreach (Map.MapObject mapObj in lordFields)
                {
                    Player.Lord lord = p.GetLord(mapObj.lord_master_field_object_id);
                    if (lord == null || !mapObj.CanBringLordToBattle())
                    {
                        continue;
                    }
                    Player.Unit unit = new Player.Unit(lord.master_field_object_id, lord.field_object_level, 1, 0, true);
                    playerUnitList.Add(unit);
                }

                // The PlayerStatus constructor copies every Player.Unit into its own Unit. That
                // Unit throws ArgumentException for a master id MasterFieldObject does not know,
                // so one bad unit aborts construction of the lobby.
                playerStatus.Add(new PlayerStatus(p.player_id, PlayerStatus.Status.NotReady, p.player_name, p.trophy, p.personal_league_id, p.union_id, flagId, playerUnitList, p.union_unit));

                // ui status
                this.status = UiStatus.WaitLoad;
            }
            /// <summary>
            /// delegateの登録。
            /// </summary>
            public void SetDelegate(AddUser addUser, UpdateUser updateUser, RemoveUser removeUser, SetReady setReady, UnsetReady unsetReady)
            {
                // The five callbacks are called only from TryDequeAction. They must be set before
                // LoadedLobbyUi or any later change flushes the queue.
                this.addUser = addUser;
                this.updateUser = updateUser;
                this.removeUser = removeUser;
                this.setReady = setReady;
                this.unsetReady = unsetReady;
            }
            /// <summary>
            /// Add builds a placeholder row: the name comes from master text 93000000, the league
            /// name is empty and all counts are zero, because detail has not arrived. Update reads
            /// every field from p, and the league and unit lookups there throw ArgumentException
            /// for ids missing from master data. In both cases the row is marked as own when
            /// p.playerId equals ownPlayerId and as ready from p.status.
            /// </summary>
            private Ui.LobbyUserData CreateLobbyUserData(LobbyUserDataType type, PlayerStatus p)
            {
                string name;
                string personalLeagueName = string.Empty;
                int lordNum = 0;
                int soldierNum = 0;
                int trophyNum = 0;

                switch (type)
                {
                case LobbyUserDataType.Add:
                    name = MasterText.GetText(93000000);
                    break;
                case LobbyUserDataType.Update:
                    name = p.playerName;
                    personalLeagueName = p.GetPersonalLeagueNameLwf();
                    lordNum = p.GetLordNum();
                    soldierNum = p.GetSoldierNum();
                    trophyNum = p.GetTrophyNum();
                    break;
                // Only Add and Update are defined. Any other value is a caller error.
                default:
                    throw new ArgumentException("type not specified");
                }

                return new Ui.LobbyUserData(p.playerId, name, p.playerId == this.ownPlayerId, p.status == PlayerStatus.Status.Ready, personalLeagueName, lordNum, soldierNum, trophyNum);
            }
            /// <summary>
            /// Turns a DelegateType into a LobbyAction and then tries to flush at once. index is
            /// the player's position in playerStatus, or -1 when FindIndex finds nothing. AddPlayer
            /// inserts before queuing Add, and DeletePlayer queues Remove before removing, so the
            /// player is normally present.
            /// </summary>
            public void EnqueAction(DelegateType type, PlayerStatus p)
            {
                int index = playerStatus.FindIndex(l => l.playerId == p.playerId);
                switch (type)
                {
                case DelegateType.Add:
                    Ui.LobbyUserData newUserData = CreateLobbyUserData(LobbyUserDataType.Add, p);
                    EnqueAction(p.playerId, LobbyAction.Type.AddUser, index, newUserData, p.status);
                    break;
                case DelegateType.Remove:
                    EnqueAction(p.playerId, LobbyAction.Type.RemoveUser, index, null, p.status);
                    break;
                case DelegateType.Ready:
                    EnqueAction(p.playerId, LobbyAction.Type.SetReady, index, null, p.status);
                    break;
                case DelegateType.Unready:
                    EnqueAction(p.playerId, LobbyAction.Type.SetUnready, index, null, p.status);
                    break;
                case DelegateType.Update:
                    Ui.LobbyUserData updateUserData = CreateLobbyUserData(LobbyUserDataType.Update, p);
                    EnqueAction(p.playerId, LobbyAction.Type.UpdateUser, index, updateUserData, p.status);
                    break;
                }
                // Runs after every enqueue so a loaded screen shows each change immediately.
                // Before loading, TryDequeAction returns at once and the action waits in the
                // queue.
                TryDequeAction();
            }
            /// <summary>
            /// True only when every player reports Ready. An empty list yields true because the
            /// loop body never runs.
            /// </summary>
            public bool IsReadyForBattle()
            {
                bool isReadyForBattle = true;
                foreach (PlayerStatus p in playerStatus)
                {
                    if (!p.IsReady())
                    {
                        return false;
                    }
                }

                return isReadyForBattle;
            }
            /// <summary>
            /// Reconciles the cache with a full server snapshot keyed by playerId: unknown ids are
            /// added, known ids go through a status comparison, and cached ids missing from the
            /// snapshot are deleted. Example: cache [A,B,C] and snapshot [B,D]. B is compared, D is
            /// appended to give [A,B,C,D], and the backward pass then keeps D, removes C at index
            /// 2, keeps B and removes A at index 0.
            /// </summary>
            public void UpdatePlayerStatus(List<PlayerStatus> newPlayerStatus)
            {
                foreach (PlayerStatus p in newPlayerStatus)
                {
                    PlayerStatus newPlayerData = p;
                    PlayerStatus playerDataCache = this.playerStatus.Find(p1 => p1.playerId == newPlayerData.playerId);
                    // For a known player only the status is merged in PlayerStatusChange. Other
                    // fields of the snapshot entry are not copied into the cache.
                    if (playerDataCache == null)
                    {
                        // new
                        AddPlayer(newPlayerData);
                    }
                    else
                    {
                        // update
                        PlayerStatusChange(playerDataCache, newPlayerData);
                    }
                }
                // Walks backwards so that RemoveAt inside DeletePlayer shifts only entries already
                // checked. This keeps i pointing at the right entry for the rest of the loop.
                for (int i = this.playerStatus.Count - 1; i >= 0; --i)
                {
                    if (newPlayerStatus.Find(p => p.playerId == this.playerStatus[i].playerId) == null)
                    {
                        DeletePlayer(this.playerStatus[i], i);
                    }
                }
            }
            /// <summary>
            /// Appends the player, queues a placeholder Add row, then requests the player's detail
            /// from the server. The callback fills this same object, so the Update row built
            /// afterwards reflects the loaded data.
            /// </summary>
            public void AddPlayer(PlayerStatus newPlayerData)
            {
                this.playerStatus.Add(newPlayerData);
                EnqueAction(DelegateType.Add, newPlayerData);

                ServerAPI.LobbyPlayerGet lobbyPlayer = new ServerAPI.LobbyPlayerGet();
                {
                    lobbyPlayer.request.target_player_id = newPlayerData.playerId;
                    // By the time this runs, a later UpdatePlayerStatus may already have removed
                    // the player. PlayerStatus defines no Equals, so Contains compares references.
                    // A response for a removed or replaced entry is therefore ignored.
                    lobbyPlayer.onReceive = (json) =>
                    {
                        JsonData completeData = JsonMapper.ToObject(json);
                        // update if yet added
                        if (this.playerStatus.Contains(newPlayerData))
                        {
                            // Load overwrites the name, trophy, ids and both unit lists and sets
                            // hasReceivedDetail. It runs before the Update row is built from those
                            // fields.
                            newPlayerData.Load(completeData);
                            EnqueAction(DelegateType.Update, newPlayerData);
                        }
                    };
                }

                // The request is only handed to the engine here. The list entry and its Add action
                // already exist before any response can arrive.
                SusanooCommunicationEngine.GetInstance().AddCommand(lobbyPlayer);
            }
            /// <summary>
            /// 対象のプレイヤーのステータスが変更された時に呼ばれるイベント。
            /// </summary>
            public void PlayerStatusChange(PlayerStatus playerDataCache, PlayerStatus newPlayerData)
            {
                // Ready or Unready is enqueued only when the status changes. TryDequeAction
                // skips an action whose status is no longer the cached one.
                PlayerStatus.Status previousStatus = playerDataCache.status;
                // This must stay before the enqueue, so that a dispatch, immediate or later,
                // compares the action's status with the latest cached value.
                playerDataCache.status = newPlayerData.status;
                if (previousStatus == newPlayerData.status)
                {
                    return;
                }
                // Example: cached NotReady and snapshot Ready. The cache becomes Ready and a Ready
                // action carrying status Ready is queued. Receiving the same snapshot again
                // returns early at the equality check.
                if (newPlayerData.status == PlayerStatus.Status.Ready)
                {
                    EnqueAction(DelegateType.Ready, newPlayerData);
                }
                else if (newPlayerData.status == PlayerStatus.Status.NotReady)
                {
                    EnqueAction(DelegateType.Unready, newPlayerData);
                }
            }
            public void DeletePlayer(PlayerStatus playerDataCache, int index)
            {
                EnqueAction(DelegateType.Remove, playerDataCache);
                this.playerStatus.RemoveAt(index);
            }
            public string GetLobbyChatId()
            {
                // The chat room id is the lobby id written as a decimal string.
                return this.lobbyId.ToString();
            }
            public PlayerStatus GetPlayerStatus(ulong playerId)
            {
                // Returns null when no player has that id.
                return this.playerStatus.Find(p => p.playerId == playerId);
            }
            /// <summary>
            /// Returns false, with isReady false, for an unknown player. This lets callers tell a
            /// missing player apart from one who is NotReady.
            /// </summary>
            public bool TryGetPlayerReady(ulong playerId, out bool isReady)
            {
                PlayerStatus playerStatus = GetPlayerStatus(playerId);
                if (playerStatus == null)
                {
                    isReady = false;
                    return false;
                }

                isReady = playerStatus.status == PlayerStatus.Status.Ready;
                return true;
            }
            /// <summary>
            /// Marks the screen loaded and flushes every action queued while it was loading, in
            /// arrival order.
            /// </summary>
            public void LoadedLobbyUi()
            {
                this.status = UiStatus.Loaded;
                TryDequeAction();
            }
            /// <summary>
            /// ロビーメンバーに変更があり画面に反映させる必要がある時に保存する。
            /// 画面がまだ読み込まれていない場合はTryDequeActionで裏側で持っておく。
            /// </summary>
            private void EnqueAction(ulong playerId, LobbyAction.Type type, int index, Ui.LobbyUserData userData, PlayerStatus.Status status)
            {
                // The status passed in is a snapshot taken at enqueue time. TryDequeAction
                // compares it with the cached status to drop outdated Ready and Unready actions.
                LobbyAction lobbyAction = new LobbyAction(playerId, type, index, userData, status);
                // The same lock is taken by TryDequeAction, so enqueueing and flushing do not
                // touch the queue at the same time.
                lock (lobbyActionQueue)
                {
                    lobbyActionQueue.Enqueue(lobbyAction);
                }
            }
            /// <summary>
            /// Dispatches queued actions in FIFO order to the registered callbacks, but only while
            /// the screen is loaded. Each action is peeked, handled, then dequeued, so an exception
            /// thrown by a callback leaves that action at the head of the queue.
            /// </summary>
            public void TryDequeAction()
            {
                if (this.status != UiStatus.Loaded)
                {
                    return;
                }

                lock (lobbyActionQueue)
                {
                    while (lobbyActionQueue.Count > 0)
                    {
                        // Items come out of the non-generic Queue as object and are cast back to
                        // LobbyAction.
                        LobbyAction action = lobbyActionQueue.Peek() as LobbyAction;

                        // NOTE: 念の為チェック
                        PlayerStatus playerData = playerStatus.Find(p => p.playerId == action.playerId);
                        if (playerData == null)
                        {
                            // ありえないはず
                            lobbyActionQueue.Dequeue();
                            // This branch has already dequeued, so continue skips both the switch
                            // and the Dequeue at the bottom of the loop.
                            continue;
                        }

                        switch (action.type)
                        {
                        case LobbyAction.Type.AddUser:
                            addUser(action.userData);
                            break;
                        case LobbyAction.Type.UpdateUser:
                            updateUser(action.userData);
                            break;
                        case LobbyAction.Type.RemoveUser:
                            removeUser(action.playerId);
                            break;
                        // Example: a player turns Ready and then NotReady before the screen loads.
                        // The queue holds SetReady(Ready) and SetUnready(NotReady), and the cache
                        // reads NotReady. On flush the SetReady is skipped and only unsetReady
                        // runs.
                        case LobbyAction.Type.SetReady:
                            // 古かったら表示しない
                            if (playerData.status == action.status)
                            {
                                setReady(action.playerId);
                            }
                            break;
                        case LobbyAction.Type.SetUnready:
                            // 古かったら表示しない
                            if (playerData.status == action.status)
                            {
                                unsetReady(action.playerId);
                            }
                            break;
                        default:
                            // 害無し
                            break;
                        }
                        lobbyActionQueue.Dequeue();
                    }
                }
            }
            /// <summary>
            /// Change kinds accepted by the public EnqueAction. Each one maps to a single
            /// LobbyAction.Type.
            /// </summary>
            public enum DelegateType
            {
                Add,
                Remove,
                Ready,
                Unready,
                Update,
            }
            /// <summary>
            /// One lobby member's cached state. hasReceivedDetail tells whether the name, trophy,
            /// league and units have been filled, either from full Player data or by Load.
            /// </summary>
            public class PlayerStatus
            {
                public ulong playerId;
                public Status status;
                public string playerName;
                public ushort trophy;
                public uint personalLeagueId;
                public uint unionId;
                public uint masterFieldObjectId;
                public bool hasReceivedDetail;
                public List<Unit> unit = new List<Unit>();
                public List<Unit> unionUnit = new List<Unit>();

                public enum Status
                {
                    NotReady,
                    Ready,
                }

                /// <summary>
                /// Minimal entry holding only an id and a status, with hasReceivedDetail false by
                /// default. The name, league and units keep their defaults until Load runs.
                /// </summary>
                public PlayerStatus(ulong playerId, Status status, bool hasReceivedDetail = false)
                {
                    this.playerId = playerId;
                    this.status = status;
                    this.hasReceivedDetail = hasReceivedDetail;
                }
                /// <summary>
                /// Full entry, used for the local player, with hasReceivedDetail true by default.
                /// Each Player.Unit becomes a new Unit that resolves its master record.
                /// </summary>
                public PlayerStatus(ulong playerId, Status status, string playerName, ushort trophy, uint personalLeagueId, uint unionId, uint masterFieldObjectId, List<Player.Unit> player_unit, List<Player.Unit> union_unit, bool hasReceivedDetail = true)
                {
                    this.playerId = playerId;
                    this.status = status;
                    this.playerName = playerName;
                    this.trophy = trophy;
                    this.personalLeagueId = personalLeagueId;
                    this.unionId = unionId;
                    this.masterFieldObjectId = masterFieldObjectId;

                    foreach (Player.Unit u in player_unit)
                    {
                        this.unit.Add(new Unit(u.master_field_object_id, u.quantity, u.field_object_level));
                    }
                    foreach (Player.Unit u in union_unit)
                    {
                        this.unionUnit.Add(new Unit(u.master_field_object_id, u.quantity, u.field_object_level));
                    }
                    this.hasReceivedDetail = hasReceivedDetail;
                }

                /// <summary>
                /// ロビーページからゲストの情報を受け取る
                /// </summary>
                public void Load(JsonData responseData)
                {
                    JsonData playerData = responseData["player"];
                    playerName = (string)playerData["player_name"];
                    trophy = (ushort)playerData["trophy"];
                    personalLeagueId = (uint)playerData["personal_league_id"];
                    unionId = (uint)playerData["union_id"];
                    masterFieldObjectId = (uint)playerData["master_field_object_id"];

                    this.unit = new List<Unit>();
                    if (playerData["unit"] != null)
                    {
                        for (int i = 0; i < playerData["unit"].Count; i++)
                        {
                            JsonData unitData = playerData["unit"][i];

                            // Unit throws ArgumentException for an unknown master id. That stops
                            // Load after the name and ids are already assigned, with
                            // hasReceivedDetail left unchanged.
                            Unit unit = new Unit((uint)unitData["master_field_object_id"], (ushort)unitData["quantity"], (ushort)unitData["field_object_level"]);
                            this.unit.Add(unit);
                        }
                    }

                    this.unionUnit = new List<Unit>();
                    if (playerData["union_unit"] != null)
                    {
                        for (int i = 0; i < playerData["union_unit"].Count; i++)
                        {
                            JsonData unionUnitData = playerData["union_unit"][i];
                            Unit unit = new Unit((uint)unionUnitData["master_field_object_id"], (ushort)unionUnitData["quantity"], (ushort)unionUnitData["field_object_level"]);
                            this.unionUnit.Add(unit);
                        }
                    }

                    hasReceivedDetail = true;
                }

                /// <summary>
                /// Throws ArgumentException when personalLeagueId has no MasterPersonalLeague
                /// record.
                /// </summary>
                public string GetPersonalLeagueNameLwf()
                {
                    MasterPersonalLeague.Element personalLeague = MasterPersonalLeague.Get(personalLeagueId);
                    if (personalLeague == null)
                    {
                        throw new ArgumentException("invalid id " + personalLeagueId);
                    }
                    return personalLeague.NameLwf;
                }
                /// <summary>
                /// Counts own unit entries whose master record is a lord, one per entry regardless
                /// of quantity. Union units are not counted, and an unknown id throws
                /// ArgumentException.
                /// </summary>
                public int GetLordNum()
                {
                    int lordNum = 0;
                    foreach (Unit u in this.unit)
                    {
                        MasterFieldObject.Element fieldObject = MasterFieldObject.Get(u.masterFieldObjectId);
                        if (fieldObject == null)
                        {
                            throw new ArgumentException("invalid id " + u.masterFieldObjectId);
                        }
                        if (fieldObject.IsLord())
                        {
                            lordNum++;
                        }
                    }
                    return lordNum;
                }
                /// <summary>
                /// Sums quantity over own and union units, then subtracts GetLordNum to leave lords
                /// out. Example: a lord entry of quantity 1, soldiers of quantity 10 and union
                /// units of quantity 5 give 16 - 1 = 15.
                /// </summary>
                public int GetSoldierNum()
                {
                    int soldierNum = 0;
                    foreach (Unit u in this.unit)
                    {
                        soldierNum += u.quantity;
                    }
                    foreach (Unit u in this.unionUnit)
                    {
                        soldierNum += u.quantity;
                    }

                    return soldierNum - GetLordNum();
                }
                public int GetTrophyNum()
                {
                    return this.trophy;
                }
                public bool IsReady()
                {
                    return (this.status == PlayerStatus.Status.Ready) ? true : false;
                }

                /// <summary>
                /// A unit entry tied to its MasterFieldObject record. The constructor resolves the
                /// record once and throws ArgumentException when the id is unknown, so a Unit that
                /// finishes construction starts with master set, and IsLord and GetName read from
                /// it.
                /// </summary>
                public class Unit
                {
                    public uint masterFieldObjectId;
                    public int quantity;
                    public int fieldObjectLevel;
                    public MasterFieldObject.Element master;

                    public Unit(uint masterFieldObjectId, int quantity, int fieldObjectLevel)
                    {
                        this.masterFieldObjectId = masterFieldObjectId;
                        this.quantity = quantity;
                        this.fieldObjectLevel = fieldObjectLevel;

                        this.master = MasterFieldObject.Get(masterFieldObjectId);
                        if (this.master == null)
                        {
                            throw new ArgumentException("invalid id " + masterFieldObjectId);
                        }
                    }

                    public bool IsLord()
                    {
                        return this.master.IsLord();
                    }
                    public string GetName()
                    {
                        return this.master.NameLwf;
                    }
                }
            }

            /// <summary>
            /// Chooses between the placeholder row and the full row in CreateLobbyUserData.
            /// </summary>
            private enum LobbyUserDataType
            {
                Add,
                Update,
            }

            /// <summary>
            /// A queued UI change. status is the player's status at the time the action was
            /// created, and TryDequeAction reads it only for SetReady and SetUnready.
            /// </summary>
            private class LobbyAction
            {
                public ulong playerId;
                public Type type;
                public int index;
                public Ui.LobbyUserData userData;
                public PlayerStatus.Status status;

                public enum Type
                {
                    AddUser,
                    RemoveUser,
                    SetReady,
                    SetUnready,
                    UpdateUser,
                }

                public LobbyAction(ulong playerId, Type type, int index, Ui.LobbyUserData userData, PlayerStatus.Status status)
                {
                    this.playerId = playerId;
                    this.type = type;
                    this.index = index;
                    this.userData = userData;
                    this.status = status;
                }
            }

            /// <summary>
            /// Callback types stored by SetDelegate and invoked by TryDequeAction. The add and
            /// update callbacks receive a row; the other three receive the player id.
            /// </summary>
            public delegate void AddUser(Ui.LobbyUserData newPlayerData);
            public delegate void RemoveUser(ulong playerId);
            public delegate void SetReady(ulong playerId);
            public delegate void UnsetReady(ulong playerId);
            public delegate void UpdateUser(Ui.LobbyUserData newPlayerData);
        }

        /// <summary>
        /// Fields shared by player and union ranking rows. Subclasses fill them in their static
        /// Load methods and call SetFlagName once flagId is set.
        /// </summary>
        public abstract class RankingBase
        {
            /// <summary>
            /// Rank movement, cast from the integer mark in the JSON. By declaration order None is
            /// 0, New 1, Up 2 and Down 3.
            /// </summary>
            public enum Mark
            {
                None,
                New,
                Up,
                Down
            }

            public int rank;
            public ulong playerId;
            public string playerName;
            /// <summary>
            /// Signed rank change: the Load methods keep diff positive for None and Up and negate
            /// it for New and Down.
            /// </summary>
            public int differenceNum;
            public bool isNewRankIn;
            public string flagName;
            public ulong unionId;
            public string unionName;
            public int trophy;
            protected uint flagId;

            protected RankingBase()
            {
            }

            /// <summary>
            /// A flagId of 0 leaves flagName unchanged. Any other id must exist in MasterUnionFlag,
            /// otherwise ArgumentException is thrown.
            /// </summary>
            protected void SetFlagName()
            {
                if(this.flagId != 0)
                {
                    MasterUnionFlag.Element mFlag = MasterUnionFlag.Get(this.flagId);
                    if (mFlag == null)
                    {
                        throw new System.ArgumentException("invalid id " + this.flagId);
                    }
                    this.flagName = mFlag.NameLwf;
                }
            }
        }

        public class DataRanking : Data.RankingBase
        {
            /// <summary>
            /// プレイヤーの攻撃回数。
            /// </summary>
            public int attackNum;
            /// <summary>
            /// プレイヤーの防御回数。
            /// </summary>
            public int defenceNum;

            public DataRanking()
            {
            }

            /// <summary>
            /// Builds a player ranking row from one JSON entry. The union fields are read without a
            /// null check, so the entry must carry a union object. DoesBelongToUnion then decides
            /// membership from that object's id.
            /// </summary>
            public static DataRanking Load(JsonData rankingData)
            {
                DataRanking newRankingData = new DataRanking();

                Mark mark = (Mark)(int)rankingData["mark"];
                newRankingData.rank = (int)rankingData["rank"];
                newRankingData.playerId = (ulong)rankingData["player_id"];
                newRankingData.playerName = (string)rankingData["player"]["name"];
                // Example: mark Up with diff 3 gives 3, and mark Down with diff 3 gives -3. New
                // also takes the negated branch and is flagged separately by isNewRankIn.
                newRankingData.differenceNum = mark == Mark.None || mark == Mark.Up ? (int)rankingData["diff"] : (-1) * (int)rankingData["diff"];
                newRankingData.isNewRankIn = mark == Mark.New;

                // The flag id is read from the union's master_field_object_id key and resolved to
                // a name by SetFlagName below.
                newRankingData.flagId = (uint)rankingData["union"]["master_field_object_id"];
                newRankingData.unionId = (ulong)rankingData["union"]["id"];
                newRankingData.unionName = (string)rankingData["union"]["name"];

                newRankingData.attackNum = (int)rankingData["player"]["offense_win_count"];
                newRankingData.defenceNum = (int)rankingData["player"]["defense_win_count"];
                newRankingData.trophy = (int)rankingData["player"]["trophy"];

                newRankingData.SetFlagName();
                return newRankingData;
            }

            /// <summary>
            /// 選手が連合に所属しているかチェックする。
            /// </summary>
            /// <returns><c>true</c>、連合に所属している<c>false</c>連合に所属していない。</returns>
            public bool DoesBelongToUnion()
            {
                // Membership is decided only by a nonzero unionId.
                return !(this.unionId == 0);
            }
        }

        /// <summary>
        /// Union ranking row. leagueId and the up and down line flags do not come from the JSON;
        /// SetAdditionalInformation fills them afterwards.
        /// </summary>
        public class DataUnionRanking : RankingBase
        {
            public uint leagueId;
            public string leaderName;
            public int memberNum;
            public int memberMax;
            public bool isDismissed;
            public bool isUpLine;
            public bool isDownLine;

            public DataUnionRanking()
            {
            }

            /// <summary>
            /// JSONデータを読み込む。
            /// </summary>
            /// <param name="rankingData">Ranking data.</param>
            public static DataUnionRanking Load(JsonData rankingData)
            {
                DataUnionRanking newRankingData = new DataUnionRanking();

                Mark mark = (Mark)(int)rankingData["mark"];
                newRankingData.rank = (int)rankingData["rank"];
                // Same sign rule as in DataRanking: positive for None and Up, negated for New and
                // Down.
                newRankingData.differenceNum = mark == Mark.None || mark == Mark.Up ? (int)rankingData["diff"] : (-1) * (int)rankingData["diff"];
                newRankingData.isNewRankIn = mark == Mark.New;

                // unionがnullの時は解散した連合。解散した時以外にも起こる。
                if (rankingData["union"] != null)
                {
                    newRankingData.unionId = (uint)rankingData["union"]["id"];
                    newRankingData.flagId = (uint)rankingData["union"]["master_field_object_id"];
                    newRankingData.isDismissed = false;
                    newRankingData.unionName = (string)rankingData["union"]["name"];
                    newRankingData.leaderName = (string)rankingData["union"]["leader_name"];
                    newRankingData.memberNum = (int)rankingData["union"]["union_members"];
                    // Member capacity is fixed at 50 here rather than read from the response.
                    newRankingData.memberMax = 50;
                    newRankingData.trophy = (int)rankingData["union"]["union_trophy"];
                    newRankingData.SetFlagName();
                }
                else
                {
                    // 所属率ランキングはunionがnullの場合がある。表示上は「解散」とする。
                    newRankingData.isDismissed = true;
                    // Dismissed rows take their display name from master text 100801011. Their
                    // ids, counts and trophy keep default values and no flag lookup runs.
                    newRankingData.unionName = MasterText.GetText(100801011);
                }

                return newRankingData;
            }

            /// <summary>
            /// 連合ランキングに必要な情報をセットする。
            /// </summary>
            /// <param name="leagueId">League identifier.</param>
            /// <param name="isUpLine">If set to <c>true</c> is up line.</param>
            /// <param name="isDownLine">If set to <c>true</c> is down line.</param>
            public void SetAdditionalInformation(uint leagueId, bool isUpLine, bool isDownLine)
            {
                this.leagueId = leagueId;
                this.isUpLine = isUpLine;
                this.isDownLine = isDownLine;
            }
        }

        /// <summary>
        /// 連合ランキングで使用する。
        /// 連合キャンペーンの終了日・開始日を使用するため、少し独立している
        /// </summary>
        public class Borders
        {
            public uint seasonId;
            public uint masterUnionLeagueId;

            public int borderUpgradeUnionRank;
            public int borderDowngradeUnionRank;

            public Borders()
            {
            }
            /// <summary>
            /// Reads the four border fields from one JSON object. Each key is read and cast
            /// directly, with no check.
            /// </summary>
            public static Borders Load(JsonData borderData)
            {
                return new Borders()
                {
                    seasonId = (uint)borderData["season_id"],
                    masterUnionLeagueId = (uint)borderData["master_union_league_id"],
                    borderUpgradeUnionRank = (int)borderData["border_upgrade_union_rank"],
                    borderDowngradeUnionRank = (int)borderData["border_downgrade_union_rank"]
                };
            }
        }

        /// <summary>
        /// Explicit values keep each member's number fixed even if members are reordered.
        /// </summary>
        public enum CampaignType
        {
            /// <summary>
            /// 未分類
            /// </summary>
            NotClassified = 0,

            /// <summary>
            /// シリアルコードキャンペーン
            /// </summary>
            SerialCode = 1,

            /// <summary>
            /// 招待キャンペーン
            /// </summary>
            Invite = 2,
        }

        /// <summary>
        /// The two chat callbacks differ in how a batch is addressed. One uses an offset and a
        /// limit; the other uses a timestamp, a player id and a limit, and also carries
        /// reinforcement data.
        /// </summary>
        public delegate void OnUnionChatDataReceiveByRange(UnionChatData unionChatData,List<ChatData> chatDataList,uint offset,uint limit);
        public delegate void OnUnionChatDataReceiveByTime (UnionChatData unionChatData,List<ChatData> chatDataList,List<ReinforcementData> reinforcementDataList,ulong timeStamp,ulong playerId,uint limit);


        public enum LobbyStatus
        {
            Wait,
            GoToBattle,
            Dismiss,
        }

        /// <summary>
        /// バトルへの出発を知らせる
        /// </summary>
        public delegate void GoToBattle();
        /// <summary>
        /// ロビー解散を知らせる
        /// </summary>
        public delegate void DismissLobby();

        public enum MissionCategory
        {
            /// <summary>
            /// 施設
            /// </summary>
            Building,
            /// <summary>
            /// バトル
            /// </summary>
            Battle,
            /// <summary>
            /// ユニット
            /// </summary>
            Soldier,
        }

        /// <summary>
        /// ここら辺本来Presentation部の情報だけどUserDataに入れるしか無い
        /// </summary>
        public enum FacebookState
        {
            NotInitialized,
            Initializing,
            Initialized,
            LoggingIn,
            LoggedIn
        }

        public enum EnemyState
        {
            /// <summary>
            /// 待機中
            /// </summary>
            Wait,
            /// <summary>
            /// 準備OK
            /// </summary>
            Ready,
            /// <summary>
            /// オンライン中
            /// </summary>
            Online,
            /// <summary>
            /// シールド中
            /// </summary>
            HaveShield,
            /// <summary>
            /// 連合員
            /// </summary>
            UnionMember,
            /// <summary>
            /// 不明
            /// </summary>
            Unknown,
        }

        /// <summary>
        /// エラー
        /// </summary>
        public enum Error
        {
            /// <summary>
            /// 成功
            /// </summary>
            NoError = 0,

            /// <summary>
            /// パレスレベルが足りない
            /// </summary>
            NotEnoughPalaceLevel,
            /// <summary>
            /// 指導所レベルが足りない
            /// </summary>
            NotEnoughTrainingCenterLevel,
            /// <summary>
            /// 領主レベルが足りない
            /// </summary>
            NotEnoughLordLevel,
            /// <summary>
            /// プレイヤーレベルが足りない
            /// </summary>
            NotEnoughPlayerLevel,
            /// <summary>
            /// ユニットの配置スペースが足りない
            /// </summary>
            NotEnoughSpaceToTrainSoldier,
            /// <summary>
            /// 施設の所有数が上限に達した
            /// </summary>
            TooManyBuildings,
            /// <summary>
            /// 購入間隔が足りない
            /// </summary>
            NotEnoughTimePassedSinceLastPurchase,
            /// <summary>
            /// マテリアが足りない
            /// </summary>
            NotEnoughMateria,
            /// <summary>
            /// オーブが足りない
            /// </summary>
            NotEnoughOrb,
            /// <summary>
            /// クリスタルが足りない
            /// </summary>
            NotEnoughCrystal,
            /// <summary>
            /// 錬金術師が空いていない
            /// </summary>
            NoAlchemistAvailable,
            /// <summary>
            /// 最大レベルに達している
            /// </summary>
            MaximumLevelReached,
            /// <summary>
            /// 解放されていない領主
            /// </summary>
            LordNotReleased,
            /// <summary>
            /// すでに所有済み
            /// </summary>
            LordAlreadyOwned,
            /// <summary>
            /// 建物に領主が配置されていない
            /// </summary>
            LordNotAttached,
            /// <summary>
            /// 出撃できないレストの状態の領主を出撃させようとした
            /// </summary>
            LordIsResting,
            /// <summary>
            /// 領主スキルが強化されていない
            /// </summary>
            LordIsNotEnhancedSkill,

            /// <summary>
            /// ルーンの並びが不正
            /// </summary>
            RuneIsEmpty,
            /// <summary>
            /// アタッチ済みのルーンにアタッチしようとした
            /// </summary>
            RuneAttached,
            /// <summary>
            /// お気に入り状態のルーンを指定した
            /// </summary>
            FavoriteRune,
            /// <summary>
            /// 存在しないルーンIDが指定された
            /// </summary>
            NotFoundRune,

            /// <summary>
            /// 荒廃した罠が無い
            /// </summary>
            NoDevastatedTrapFound,

            /// <summary>
            /// ID不正
            /// </summary>
            InvalidId,

            /// <summary>
            /// 不明なエラー
            /// </summary>
            UnknownError,
            /// <summary>
            /// Members after NoError take consecutive values in declaration order. New members
            /// belong at the end so that existing numbers stay unchanged.
            /// </summary>
            IllegalState,
            NoBlacksmithAvailable,
            NotRequired,
            NotEnoughStorage,
            NotCompleteRecipe,
        }

        /// <summary>
        /// Private to Data, with values counting up from 0 in declaration order.
        /// </summary>
        private enum ReceiveError
        {
            NoError = 0,
            OverCapacity,
            AlreadyOwned,
            Expired,
            TypeMismatch,
            CrystalTransactionLimit,
        }

        /// <summary>
        /// ランダム戦リプレイモード
        /// </summary>
        public enum ReplayMode
        {
            /// <summary>
            /// 攻撃リプレイ
            /// </summary>
            OFFENSE = 0,
            /// <summary>
            /// 防衛リプレイ
            /// </summary>
            DEFENSE,
        }

        public enum RewardType
        {
            None,
            /// <summary>
            /// マテリア
            /// </summary>
            Materia,
            /// <summary>
            /// オーブ
            /// </summary>
            Orb,
            /// <summary>
            /// クリスタル
            /// </summary>
            Crystal,
            /// <summary>
            /// エンブレムzz
            /// </summary>
            UnionFlagDesign,
            /// <summary>
            /// ルーン
            /// </summary>
            Rune,
            /// <summary>
            /// チケット
            /// </summary>
            Ticket,
            /// <summary>
            /// 装飾
            /// </summary>
            Decoration,
        }


        /// <summary>
        /// Explicit values 0 to 5 fix each rarity's number regardless of member order.
        /// </summary>
        public enum RuneRarity
        {
            Low = 0,
            LowPlus = 1,
            High = 2,
            HighPlus = 3,
            Master = 4,
            MasterPlus = 5,
        }

        public enum PlayerNameSetError
        {
            NoError,
            ModerationError,
            NullOrEmpty,
            TooLong,
        }
        public delegate void ChangeAlchemistHandler(int idle, int total);

        private enum VirtualQueueOperation
        {
            CanGoFurther,
            ShouldRegisterLocalPush,
            ShouldCancelLocalPush,
        }
    }
}
