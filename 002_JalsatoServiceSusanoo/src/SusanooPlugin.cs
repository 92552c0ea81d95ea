/*
 * Exposes a native simulation library, loaded by the name "SusanooPlugin", to Unity code through
 * P/Invoke. It declares the structs and enums the native side reads and writes, and most members
 * are one-line wrappers over SU_ externs. LoadMaster is the only caller of SU_SetCallbacks, so
 * native code can report errors, warnings, sounds and key/value events into the static callbacks
 * only once LoadMaster has run. Error text is kept in DyingMessage, key/value events go through
 * the static per-Key handler map, and ReleaseUnionUnits records success in the per-instance
 * UnionUnitsCommitted flag.
 */
using System;

using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jalsato.Ville;
using UnityEngine;
using AOT;

namespace Jalsato.Service.Susanoo
{
    /// <summary>
    /// Abstract without abstract members, and only Update is virtual. Instance and static wrappers
    /// call the same static externs, so an instance carries no native handle of its own in this
    /// code; its only per-instance state is UnionUnitsCommitted.
    /// </summary>
    public abstract class SusanooPlugin
    {
        /// <summary>
        /// CheckVersion compares the plugin's reported current version against this value and only
        /// warns when the plugin is newer.
        /// </summary>
        public const int EXPECTED_VERSION = 32;
        /// <summary>
        /// The plugin's reported minimum version is compared against this; a plugin whose minimum
        /// exceeds it causes an error log, not an exception.
        /// </summary>
        public const int EXPECTED_MIN_VERSION = 32;

        /// <summary>
        /// Team values occupy only the low byte of MapObject.team; bits 8 to 15 of that same int
        /// carry a Color.
        /// </summary>
        public enum Team : int
        {
            Neutral = 0,
            Offense = 1,
            Defense = 2,
        }

        /// <summary>
        /// The sequential layout with Pack=1 makes the declared field order, not the constructor
        /// order, the byte layout native code sees. With int-backed enums and Unity's three-float
        /// Vector3, each entry is 9 ints (36 bytes), then two Vector3 (24 bytes), then 3 ints (12
        /// bytes) and 3 ulongs (24 bytes), giving 96 bytes. Adding, removing or reordering fields
        /// shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct MapObject
        {
            public const int ALCHEMIST_IN_HOUSE = 0;

            /// <summary>
            /// All fields are readonly, so apart from native writes into a marshalled buffer, this
            /// constructor is the only way to set them, including the private fieldLayoutId.
            /// </summary>
            public MapObject(
                int id,
                int team,
                State state,
                int stateTimer,
                Animation animation,
                int hp,
                int maxHp,
                uint fieldObjectId,
                int level,
                Vector3 position,
                Vector3 target,
                int targetId,
                int typeSpecific,
                int reserved,
                ulong fieldLayoutId,
                ulong statusFlag,
                ulong statusTrigger
            ) {
                this.id = id;
                this.team = team;
                this.state = state;
                this.stateTimer = stateTimer;
                this.animation = animation;
                this.hp = hp;
                this.maxHp = maxHp;
                this.fieldObjectId = fieldObjectId;
                this.level = level;
                this.position = position;
                this.target = target;
                this.targetId = targetId;
                this.typeSpecific = typeSpecific;
                this.reserved = reserved;
                this.fieldLayoutId = fieldLayoutId;
                this.statusFlag = statusFlag;
                this.statusTrigger = statusTrigger;
            }

            /// <summary>
            /// Masking with 0xff00 keeps bits 8 to 15, which line up with Color's multiples of 256.
            /// For team = 513 (0x0201), 513 &amp; 0xff00 = 512, which gives Yellow. A team with no
            /// bits set there reads as Green, and bit patterns such as 0x0400 yield an unnamed
            /// Color value.
            /// </summary>
            public Color GetColor()
            {
                return (Color)(team & 0xff00);
            }

            /// <summary>
            /// Only the low byte is compared, so a team of 0x0201 counts as Offense regardless of
            /// its color bits.
            /// </summary>
            public bool IsOffense()
            {
                return (team & 0x00ff) == (int)Team.Offense;
            }

            public bool IsDefense()
            {
                // Neutral (0) matches neither this nor IsOffense.
                return (team & 0x00ff) == (int)Team.Defense;
            }

            /// <summary>
            /// Lists every field except targetId and reserved. It is the only place in this code
            /// that reads the private fieldLayoutId.
            /// </summary>
            public override string ToString()
            {
                var s = new StringBuilder();
                s.Append("id=" + id);
                s.Append(", state=" + state);
                s.Append(", team=" + team);
                s.Append(", stateTimer=" + stateTimer);
                s.Append(", animation=" + animation);
                s.Append(", hp=" + hp);
                s.Append(", maxHp=" + maxHp);
                s.Append(", fieldObjectId=" + fieldObjectId);
                s.Append(", level=" + level);
                s.Append(", position=" + position);
                s.Append(", target=" + target);
                s.Append(", typeSpecific=" + typeSpecific);
                s.Append(", fieldLayoutId=" + fieldLayoutId);
                s.Append(", statusFlag=" + statusFlag);
                s.Append(", statusTrigger=" + statusTrigger);
                return s.ToString();
            }

            /// <summary>
            /// Declaration order from here down is the marshalled layout; keep it in step with the
            /// native definition.
            /// </summary>
            public readonly int id;
            public readonly int team;
            public readonly State state;
            public readonly int stateTimer;
            public readonly Animation animation;
            public readonly int hp;
            public readonly int maxHp;
            public readonly uint fieldObjectId;
            public readonly int level;
            public readonly Vector3 position;
            public readonly Vector3 target;
            public readonly int targetId;
            public readonly int typeSpecific;
            public readonly int reserved;
            /// <summary>
            /// Private, so outside code can observe it only through ToString.
            /// </summary>
            private readonly ulong fieldLayoutId;
            public readonly ulong statusFlag;
            public readonly ulong statusTrigger;
        }

        /// <summary>
        /// Passed by value as an int to SU_SetViewState, so each name must keep its number.
        /// </summary>
        public enum ViewState : int
        {
            Normal = 0,
            Selected = 1,
            Cursor = 2,
            CursorWithButton = 3,
        }

        /// <summary>
        /// The native side exchanges these as plain ints, so the numbers are the contract; 6 and 8
        /// have no name here.
        /// </summary>
        public enum Animation : int
        {
            Idle = 0,
            Dead = 1,
            Walk = 2,
            Prepare = 3,
            Attack1 = 4,
            Attack2 = 5,
            Jump = 7,
            Emotion = 9,
            SkillPrologue = 10,
            SkillAction = 11,
            SkillEpilogue = 12,
            Rest = 13,
            Alchemy1 = 14,
            Alchemy2 = 15,
            Action = 16,
            Hide = 17,
            AfterAttack = 18,
        }

        /// <summary>
        /// Stored in MapObject.state and passed to SU_SetState. Its numbering differs from
        /// Animation (Jump is 10 here but 7 there), so casting one enum to the other gives a wrong
        /// name.
        /// </summary>
        public enum State : int
        {
            Idle = 0,
            Dead = 1,
            Move = 2,
            Prepare = 3,
            Attack1 = 4,
            Attack2 = 5,
            Busy = 6,
            SkillPrologue = 7,
            SkillAction = 8,
            SkillEpilogue = 9,
            Jump = 10,
            Action = 11,
            Home = 12,
            Emotion = 13,
            Frozen = 14,
            Selected = 15,
            FloatingCanPlace = 16,
            FloatingCannotPlace = 17,
            FloatingButtonCanPlace = 18,
            FloatingButtonCannotPlace = 19,
            DeadByExplosionUp = 20,
            DeadByExplosionDown = 21,
            Building = 22,
            Upgrading = 23,
            Removing = 24,
            Repairing = 25,
            FrozenByFlaga = 26,
            FrozenByFord = 27,
            kStateBlown = 28,
            Restoring = 29,
        }

        /// <summary>
        /// Produced only by casting the int result of SU_GetLordCharge, so a native value outside 0
        /// to 3 becomes an unnamed LordStatus.
        /// </summary>
        public enum LordStatus : int
        {
            Healthy = 0,
            Dead = 1,
            Freeze = 2,
            NotInitialized = 3,
        };

        /// <summary>
        /// Filled in place by SU_GetStatus. Its 25 four-byte fields make a 100-byte block whose
        /// order must match the native side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Status
        {
            /// <summary>
            /// Inside Status this nested State hides the outer State enum, which is why the field
            /// below names Status.State explicitly. Every value except InBattle means the battle
            /// has ended.
            /// </summary>
            public enum State : int
            {
                InBattle = 0,
                FinishedTimerExpired = 1,
                FinishedNoUnitAvailableNorAlive = 2,
                FinishedDestroyedAll = 3,
                FinishedUserQuitted = 4,
            }

            /// <summary>
            /// Shows only four fields; destructionRate is printed with a trailing percent sign, so
            /// it reads as a percentage value rather than a fraction.
            /// </summary>
            public override string ToString()
            {
                return string.Format(
                    "frame={0}, numObjects={1}, state={2}, destructionRate={3}%",
                    frame, numObjects, state, destructionRate);
            }

            public readonly int frame;
            public readonly int battleEndFrame;
            public readonly int cutinFrames;
            public readonly int numObjects;
            public readonly Status.State state;
            public readonly int destructionRate;
            public readonly int numStaticObjects;
            public readonly int numMaterias;
            public readonly int numOrbs;
            public readonly int numTrophiesToGainOnWin;
            public readonly int numTrophiesToGainOnLose;
            public readonly int numOffenseUnitsCommitted;
            public readonly int numOffenseUnitsKilled;
            public readonly int numDefenseUnitsCommitted;
            public readonly int numDefenseUnitsKilled;
            public readonly int numDarkLords;
            public readonly int resourceMonsterHp;
            public readonly int numLevel1Runes;
            public readonly int numLevel2Runes;
            public readonly int numLevel3Runes;
            public readonly int numAlchemists;
            public readonly int numIdleAlchemists;
            public readonly int offenseUnitCostLimit;
            public readonly int currentOffenseUnitCost;
            public readonly int numTreasureBoxes;
        };

        /// <summary>
        /// Filled by SU_GetActiveSkillStatus for a given id. The bool has no MarshalAs attribute
        /// and uses the runtime's default marshalling, so its handling and the field order decide
        /// where radius, position and repeat land.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ActiveSkillStatus
        {
            public readonly bool active;
            public readonly float radius;
            public readonly Vector3 position;
            public readonly int repeat;
        };

        /// <summary>
        /// Handed to the native side as a buffer through SetStockUnitBuffer, with bufferSize giving
        /// how many consecutive entries the pointer covers. ToString leaves out initialQuantity.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StockUnit
        {
            public readonly uint fieldObjectId;
            public readonly int level;
            public readonly int quantity;
            public readonly int initialQuantity;

            public override string ToString()
            {
                var s = new StringBuilder();
                s.Append("fieldObjectId=" + fieldObjectId);
                s.Append(", level=" + level);
                s.Append(", quantity=" + quantity);
                return s.ToString();
            }
        }

        /// <summary>
        /// Filled per map object by GetResourceStatus; two ints, 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ResourceStatus
        {
            public readonly int materia;
            public readonly int orb;
        };

        /// <summary>
        /// Elements of the buffer given to SetProjectileBuffer: three ints, five Vector3, two ints,
        /// two floats and three ints, for 100 bytes each with Pack=1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ProjectileObject
        {
            public readonly int id;
            public readonly int mapObjectId;
            public readonly int militaryLevelId;
            public readonly Vector3 position;
            public readonly Vector3 previousPosition;
            public readonly Vector3 from;
            public readonly Vector3 to;
            public readonly Vector3 actualTargetPosition;
            public readonly int fireFrame;
            public readonly int reachFrame;
            public readonly float distance;
            public readonly float verticalForce;
            public readonly int numDamagedObjects;
            public readonly int orbitType;
            public readonly int targetId;

            public override string ToString()
            {
                var s = new StringBuilder();
                s.Append("id=" + id);
                s.Append(", mapObjectId=" + mapObjectId);
                s.Append(", militaryLevelId=" + militaryLevelId);
                s.Append(", position=" + position);
                s.Append(", previousPosition=" + previousPosition);
                s.Append(", from=" + from);
                s.Append(", to=" + to);
                s.Append(", actualTargetPosition=" + actualTargetPosition);
                s.Append(", fireFrame=" + fireFrame);
                s.Append(", reachFrame=" + reachFrame);
                s.Append(", distance=" + distance);
                s.Append(", verticalForce=" + verticalForce);
                s.Append(", numDamagedObjects=" + numDamagedObjects);
                s.Append(", orbitType=" + orbitType);
                s.Append(", targetId=" + targetId);
                return s.ToString();
            }
        };

        /// <summary>
        /// Bit values rather than a sequence, and GetGridState casts the raw int. A cell reported
        /// as 5 is Fence plus Territory, so test bits with &amp;. Without a Flags attribute, such a
        /// combined value prints as the number.
        /// </summary>
        public enum GridState : int {
            Fence = 0x1,
            FloatingFence = 0x2,
            Territory = 0x4,
        }

        /// <summary>
        /// Keys the native side reports through KeyValueCallback; each can be routed to a handler
        /// with RegisterKeyValueDelegate.
        /// </summary>
        public enum Key : int
        {
            BattleResult = 1,
            ObjectFinishedRestoration = 2,
            StopSound = 3,
        };

        /// <summary>
        /// Multiples of 256 so that a value fits bits 8 to 15 of MapObject.team and can be read
        /// back by GetColor's mask.
        /// </summary>
        public enum Color : int
        {
            Green = 0,
            Blue = 256,
            Yellow = 512,
            Pink = 768,
        }

        /// <summary>
        /// Read in bulk by GetDecorationStatus after GetDecorationStatusSize; with Pack=1 each
        /// entry is 8 + 4 + 4 + 12 + 4 = 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DecorationObject
        {
            public readonly UInt64 player_id;
            public readonly int reserved;
            public readonly int type;
            public readonly Vector3 position;
            public readonly UInt32 comment_id;
        };

        /// <summary>
        /// Every DllImport below resolves against this single library name.
        /// </summary>
        private const string libname = "SusanooPlugin";

        /// <summary>
        /// MonoPInvokeCallback marks this static method so it can be called from native code under
        /// AOT compilation. The message is stored before throwing, so DyingMessage still holds it
        /// whatever happens to the exception raised inside the native call.
        /// </summary>
        [MonoPInvokeCallback(typeof(StringParameterDelegate))]
        public static void ErrorCallback(string message)
        {
            DyingMessage = message;
            throw new ApplicationException("Plugin: " + message);
        }

        [MonoPInvokeCallback(typeof(StringParameterDelegate))]
        public static void WarningCallback(string message)
        {
            ErrorEngine.LogWarning("Plugin: " + message);
        }

        /// <summary>
        /// A handler runs only when one is registered for the key and is not null; otherwise the
        /// pair is logged. For example, after RegisterKeyValueDelegate(Key.BattleResult, h), a
        /// BattleResult report calls h and is not logged, while registering null for that key
        /// brings back the logging.
        /// </summary>
        [MonoPInvokeCallback(typeof(KeyValueDelegate))]
        public static void KeyValueCallback(Key key, string message)
        {
            if( keyValueDelegateMap.ContainsKey(key) && keyValueDelegateMap[key] != null )
            {
                keyValueDelegateMap[key](key, message);
                return;
            }
            ErrorEngine.Log("Plugin: " + key + "=" + message);
        }

        /// <summary>
        /// Every native sound code goes to the sound engine singleton unchanged.
        /// </summary>
        [MonoPInvokeCallback(typeof(UIntParameterDelegate))]
        public static void SoundCallback(uint soundCode)
        {
            SusanooSoundEngine.GetInstance().Play(soundCode);
        }

        /// <summary>
        /// These delegate types define the function-pointer signatures the native side calls.
        /// KeyValueDelegate is public because callers register handlers of that type.
        /// </summary>
        private delegate void StringParameterDelegate(string param);

        private delegate void UIntParameterDelegate(uint param);

        public delegate void KeyValueDelegate(Key key, string message);

        /// <summary>
        /// Static, so handlers are shared by all instances and last until overwritten.
        /// </summary>
        private static Dictionary<Key, KeyValueDelegate> keyValueDelegateMap = new Dictionary<Key, KeyValueDelegate>();

        // Held for the lifetime of the process so the native side keeps valid callback pointers.
        private static readonly StringParameterDelegate errorCallbackDelegate = ErrorCallback;
        private static readonly StringParameterDelegate warningCallbackDelegate = WarningCallback;
        private static readonly UIntParameterDelegate soundCallbackDelegate = SoundCallback;
        private static readonly KeyValueDelegate keyValueCallbackDelegate = KeyValueCallback;

        /// <summary>
        /// Null until the first native error, then the most recent error message; only
        /// ErrorCallback sets it.
        /// </summary>
        public static string DyingMessage { get; private set; }

        /// <summary>
        /// Replaces any handler already stored for the key; there is no removal, but storing null
        /// makes the key fall back to logging.
        /// </summary>
        public static void RegisterKeyValueDelegate(Key key, KeyValueDelegate keyValueDelegate)
        {
            keyValueDelegateMap[key] = keyValueDelegate;
        }

        /// <summary>
        /// Only logs and never throws. For example, if the plugin reports version 33 and minimum
        /// 32, only the warning fires; if it reports minimum 33, the error is logged as well.
        /// GetVersion and GetMinimumVersion are called again inside each message.
        /// </summary>
        public void CheckVersion()
        {
            if( GetVersion() > EXPECTED_VERSION )
            {
                ErrorEngine.LogWarning(
                    "SusanooPlugin version " + GetVersion() +
                    " (expected=" + EXPECTED_VERSION + ")");
            }

            if( GetMinimumVersion() > EXPECTED_MIN_VERSION )
            {
                ErrorEngine.LogError(
                    "SusanooPlugin minimum version " + GetMinimumVersion() +
                    " is higher than expected. (expected=" + EXPECTED_MIN_VERSION + ")");
            }
        }

        [DllImport(libname)]
        private static extern int SU_GetVersion();

        /// <summary>
        /// Receives the four static readonly delegates from LoadMaster, which the marshaller turns
        /// into native function pointers.
        /// </summary>
        [DllImport(libname)]
        private static extern void SU_SetCallbacks(
            StringParameterDelegate errorCallback,
            StringParameterDelegate warningCallback,
            UIntParameterDelegate soundCallback,
            KeyValueDelegate keyValueCallback);

        [DllImport(libname)]
        private static extern int SU_GetMinimumVersion();

        /// <summary>
        /// Writes into a caller-owned byte array whose size is passed alongside it.
        /// </summary>
        [DllImport(libname)]
        private static extern void SU_GetHash(byte[] buffer, int bufferSize);

        [DllImport(libname)]
        private static extern int SU_GetFrameRate();

        [DllImport(libname)]
        private static extern int SU_LoadMaster(string master);

        /// <summary>
        /// The buffer is passed as a pointer to one MapObject. bufferSize tells the native side how
        /// many entries it may use, so the memory behind that reference must hold that many 96-byte
        /// entries.
        /// </summary>
        [DllImport(libname)]
        private static extern int SU_Init(string json, int bufferSize,
                                          ref MapObject buffer, UInt64 playerId);

        [DllImport(libname)]
        private static extern void SU_Destroy();

        [DllImport(libname)]
        private static extern void SU_Update();

        [DllImport(libname)]
        private static extern void SU_GetStatus(ref Status status);

        [DllImport(libname)]
        private static extern int SU_AddObject(
            UInt64 playerId, Team team, uint fieldObjectId,
            int level, ref Vector3 position);

        [DllImport(libname)]
        private static extern bool SU_IsFence(int x, int y);

        [DllImport(libname)]
        private static extern int SU_GetGridState(int x, int y);

        /// <summary>
        /// As with SU_Init, a ref to a single element plus a count; the caller owns the
        /// ProjectileObject storage.
        /// </summary>
        [DllImport(libname)]
        private static extern void SU_SetProjectileBuffer(
            int bufferSize, ref ProjectileObject buffer);

        [DllImport(libname)]
        private static extern int SU_SetStockUnitBuffer(
            UInt64 playerId, int bufferSize, ref StockUnit buffer);

        [DllImport(libname)]
        private static extern void SU_QuitBattle();

        /// <summary>
        /// Bound by its exact export name; the managed wrapper ActivateLordSkill forwards here.
        /// </summary>
        [DllImport(libname)]
        private static extern int SU_ActivateLordSkill2(UInt64 playerId, UInt32 fieldObjectId);

        [DllImport(libname)]
        private static extern int SU_GetLordCharge(
            UInt64 playerId, UInt32 fieldObjectId, int level,
            ref int charge, ref int used);

        [DllImport(libname)]
        private static extern int SU_GetActiveSkillStatus(int id, ref ActiveSkillStatus status);

        [DllImport(libname)]
        private static extern int SU_GetPassiveSkillRadius(int id, ref float radius);

        [DllImport(libname)]
        private static extern bool SU_CanPlaceOffenseUnit(ref Vector3 position);

        [DllImport(libname)]
        private static extern bool SU_IsValidProjectile(int id);

        [DllImport(libname)]
        private static extern void SU_Evacuate();

        [DllImport(libname)]
        private static extern bool SU_HasUnionUnits(UInt64 playerId);

        [DllImport(libname)]
        private static extern int SU_ReleaseUnionUnits(UInt64 playerId, ref Vector3 position);

        [DllImport( libname )]
        private static extern int SU_GetResourceStatus( int mapObjectId, ref ResourceStatus status );

        [DllImport( libname )]
        private static extern bool SU_IsPaused();

        [DllImport( libname )]
        private static extern int SU_GetDrainPositionsSize( int target_id );

        [DllImport( libname )]
        private static extern int SU_GetDrainPosition( int target_id, ref Vector3 positions );

        [DllImport( libname )]
        private static extern int SU_GetObjectSpeed( int target_id, ref float attack_speed, ref float move_speed);

        [DllImport( libname )]
        private static extern int SU_Comment( UInt64 player_id, ref Vector3 position, UInt32 comment_id );

        [DllImport( libname )]
        private static extern int SU_AddPointer( UInt64 player_id, ref Vector3 position );

        [DllImport( libname )]
        private static extern int SU_GetDecorationStatusSize();

        [DllImport( libname )]
        private static extern int SU_GetDecorationStatus( ref DecorationObject decorations );

        [DllImport( libname )]
        private static extern int SU_GetIdByPosition( ref Vector3 position );

        [DllImport(libname)]
        private static extern int SU_SetState(int mapObjectId, State state);

        [DllImport(libname)]
        private static extern int SU_SetLevel(int mapObjectId, int level);

        [DllImport(libname)]
        private static extern int SU_SetViewState(int mapObjectId, ViewState state);

        [DllImport(libname)]
        private static extern int SU_MoveObject(int id, ref Vector3 position);

        [DllImport(libname)]
        private static extern int SU_RemoveObject(int id);

        [DllImport(libname)]
        private static extern bool SU_FindClosestAvailablePosition(
            int size, ref Vector3 position);

        [DllImport(libname)]
        private static extern int SU_AllocateAlchemist(int targetId);

        [DllImport(libname)]
        private static extern int SU_FreeAlchemist(int alchemistId);

        [DllImport(libname)]
        private static extern void SU_AddWorker(bool random);

        [DllImport(libname)]
        private static extern int SU_SetLord(
            int lordSquareId, uint fieldObjectId, int level);

        [DllImport(libname)]
        private static extern int SU_UnsetLord(int lordSquareId);

        [DllImport(libname)]
        private static extern int SU_AddBuildingSoldier(
            uint fieldObjectId, int level,
            ref Vector3 position, int gateId);

        [DllImport(libname)]
        private static extern int SU_SendBuildingSoldier(uint fieldObjectId);


        //-------------------------
        // Wrapper functions
        //-------------------------

        public static int GetVersion()
        {
            return SU_GetVersion();
        }

        public static int GetMinimumVersion()
        {
            return SU_GetMinimumVersion();
        }

        /// <summary>
        /// The array starts zeroed, so any bytes the native side leaves unwritten are NULs. After
        /// ASCII decoding, Trim('\0') strips NULs from both ends but keeps any in the middle. For
        /// example, 40 written characters followed by zeros give a 40-character string; 50 bytes
        /// without a NUL give all 50 characters.
        /// </summary>
        public static string GetHash()
        {
            var hash = new byte[50];
            SU_GetHash(hash, 50);
            return System.Text.Encoding.ASCII.GetString(hash).Trim('\0');
        }

        public static int GetFrameRate()
        {
            return SU_GetFrameRate();
        }

        /// <summary>
        /// Installs the callbacks before every master load. Since nothing else calls
        /// SU_SetCallbacks, native errors, warnings, sounds and key/value reports cannot reach
        /// managed code before this runs.
        /// </summary>
        public static int LoadMaster(string json)
        {
            SU_SetCallbacks(errorCallbackDelegate, warningCallbackDelegate, soundCallbackDelegate, keyValueCallbackDelegate);
            return SU_LoadMaster(json);
        }

        /// <summary>
        /// Forwards the JSON, the MapObject buffer with its entry count, and the player id, and
        /// returns the native result unchanged.
        /// </summary>
        public int Init(string json, int bufferSize, ref MapObject buffer, UInt64 playerId)
        {
            return SU_Init(json, bufferSize, ref buffer, playerId);
        }

        public void Destroy()
        {
            SU_Destroy();
        }

        /// <summary>
        /// Virtual so subclasses can add work around each simulation step; the base only calls
        /// SU_Update.
        /// </summary>
        public virtual void Update()
        {
            SU_Update();
        }

        /// <summary>
        /// Overwrites the caller's Status in place; a struct kept across frames reflects the most
        /// recent call.
        /// </summary>
        public void GetStatus(ref Status status)
        {
            SU_GetStatus(ref status);
        }

        public int AddObject(UInt64 playerId, Team team, uint fieldObjectId, int level, ref Vector3 position)
        {
            return SU_AddObject(playerId, team, fieldObjectId, level, ref position);
        }

        public static bool IsFence(int x, int y)
        {
            return SU_IsFence(x, y);
        }

        /// <summary>
        /// The cast keeps all bits, so a result may be a combination of GridState flags rather than
        /// a single named value.
        /// </summary>
        public static GridState GetGridState(int x, int y)
        {
            return (GridState)SU_GetGridState(x, y);
        }

        public void SetProjectileBuffer(int bufferSize, ref ProjectileObject buffer)
        {
            SU_SetProjectileBuffer(bufferSize, ref buffer);
        }

        public int SetStockUnitBuffer(UInt64 playerId, int bufferSize, ref StockUnit buffer)
        {
            return SU_SetStockUnitBuffer(playerId, bufferSize, ref buffer);
        }

        public void QuitBattle()
        {
            SU_QuitBattle();
        }

        public int ActivateLordSkill(UInt64 playerId, uint fieldObjectId)
        {
            return SU_ActivateLordSkill2(playerId, fieldObjectId);
        }

        /// <summary>
        /// charge and used are written through their refs, and the int result is cast to
        /// LordStatus.
        /// </summary>
        public LordStatus GetLordCharge(UInt64 playerId, uint fieldObjectId, int level, ref int charge, ref int used)
        {
            return (LordStatus)SU_GetLordCharge(playerId, fieldObjectId, level, ref charge, ref used);
        }

        public static int GetActiveSkillStatus(int id, ref ActiveSkillStatus status)
        {
            return SU_GetActiveSkillStatus(id, ref status);
        }

        public static int GetPassiveSkillRadius(int id, ref float radius)
        {
            return SU_GetPassiveSkillRadius(id, ref radius);
        }

        /// <summary>
        /// The position goes by reference to match the native signature; the bool is the native
        /// verdict for that spot.
        /// </summary>
        public bool CanPlaceOffenseUnit(ref Vector3 position)
        {
            return SU_CanPlaceOffenseUnit(ref position);
        }

        public static bool IsValidProjectile(int id)
        {
            return SU_IsValidProjectile(id);
        }

        public void Evacuate()
        {
            SU_Evacuate();
        }

        public bool HasUnionUnits(UInt64 playerId)
        {
            return SU_HasUnionUnits(playerId);
        }

        /// <summary>
        /// Per instance, and set only when ReleaseUnionUnits gets 0 from the native side; nothing
        /// in this code clears it again.
        /// </summary>
        public bool UnionUnitsCommitted { get; private set; }

        public int ReleaseUnionUnits(UInt64 playerId, ref Vector3 position)
        {
            // For example, a first call returning a nonzero value leaves the flag false, and a
            // later call returning 0 sets it true for good.
            var result = SU_ReleaseUnionUnits(playerId, ref position);
            if (result == 0)
            {
                UnionUnitsCommitted = true;
            }
            return result;
        }

        public static int GetResourceStatus( int mapObjectId, ref ResourceStatus status )
        {
            return SU_GetResourceStatus( mapObjectId, ref status );
        }

        public static bool IsPaused()
        {
            return SU_IsPaused();
        }

        /// <summary>
        /// Reports a count from the native side for a target_id; a caller passing ref array[0] to
        /// GetDorainPosition for the same target_id needs an array at least that long.
        /// </summary>
        public static int GetDorainPositionSize( int target_id )
        {
            return SU_GetDrainPositionsSize( target_id );
        }

        /// <summary>
        /// Only a single ref Vector3 crosses the boundary, so positions is a pointer into
        /// caller-owned storage.
        /// </summary>
        public static int GetDorainPosition( int target_id, ref Vector3 positions )
        {
            return SU_GetDrainPosition( target_id, ref positions );
        }

        /// <summary>
        /// Both ratios are written through their refs; the int result is returned unchanged.
        /// </summary>
        public static int GetObjectSpeed( int target_id, ref float attack_speed_ratio, ref float move_speed_ratio )
        {
            return SU_GetObjectSpeed( target_id, ref attack_speed_ratio, ref move_speed_ratio );
        }

        public int Comment( UInt64 player_id, ref Vector3 position, UInt32 comment_id )
        {
            return SU_Comment(player_id, ref position, comment_id);
        }

        public int AddPointer( UInt64 player_id, ref Vector3 position )
        {
            return SU_AddPointer(player_id, ref position);
        }

        /// <summary>
        /// Pair this with GetDecorationStatus: the count sizes the DecorationObject storage whose
        /// first element is passed by ref.
        /// </summary>
        public static int GetDecorationStatusSize()
        {
            return SU_GetDecorationStatusSize();
        }

        /// <summary>
        /// The native side writes 32-byte entries starting at the referenced element.
        /// </summary>
        public static int GetDecorationStatus( ref DecorationObject decorations )
        {
            return SU_GetDecorationStatus( ref decorations );
        }

        /// <summary>
        /// Looks up a map object id for a position; the position is passed by reference to match
        /// the native signature.
        /// </summary>
        public int GetIdByPosition( ref Vector3 position )
        {
            return SU_GetIdByPosition(ref position);
        }

        /// <summary>
        /// State is int-backed, so it crosses as a plain int that must match the native numbering.
        /// </summary>
        public int SetState(int mapObjectId, State state)
        {
            return SU_SetState(mapObjectId, state);
        }

        public int SetLevel(int mapObjectId, int level)
        {
            return SU_SetLevel(mapObjectId, level);
        }

        public int SetViewState(int mapObjectId, ViewState state)
        {
            return SU_SetViewState(mapObjectId, state);
        }

        public int MoveObject(int id, ref Vector3 position)
        {
            return SU_MoveObject(id, ref position);
        }

        public int RemoveObject(int id)
        {
            return SU_RemoveObject(id);
        }

        /// <summary>
        /// Passed by ref so the native side can write into position; the bool result is the native
        /// verdict.
        /// </summary>
        public bool FindClosestAvailablePosition(int size, ref Vector3 position)
        {
            return SU_FindClosestAvailablePosition(size, ref position);
        }

        /// <summary>
        /// Takes a target id and returns the native int result; FreeAlchemist takes an alchemist id
        /// instead, so the two calls do not share an argument type of meaning.
        /// </summary>
        public int AllocateAlchemist(int targetId)
        {
            return SU_AllocateAlchemist(targetId);
        }

        public int FreeAlchemist(int alchemistId)
        {
            return SU_FreeAlchemist(alchemistId);
        }

        public void AddWorker(bool random)
        {
            SU_AddWorker(random);
        }

        /// <summary>
        /// SetLord and UnsetLord both address a lord square by lordSquareId and return the native
        /// int result.
        /// </summary>
        public int SetLord(int lordSquareId, uint fieldObjectId, int level)
        {
            return SU_SetLord(lordSquareId, fieldObjectId, level);
        }

        public int UnsetLord(int lordSquareId)
        {
            return SU_UnsetLord(lordSquareId);
        }

        /// <summary>
        /// Forwards the soldier type, level, position by reference and gate id, and returns the
        /// native int result.
        /// </summary>
        public int AddBuildingSoldier(
            uint fieldObjectId, int level,
            ref Vector3 position, int gateId)
        {
            return SU_AddBuildingSoldier(fieldObjectId, level, ref position, gateId);
        }

        public int SendBuildingSoldier(uint fieldObjectId)
        {
            return SU_SendBuildingSoldier(fieldObjectId);
        }

        public const int MAX_OBJECTS_MULTIBATTLE = 3278;
        public const int MAX_OBJECTS_BUILDING = 2174;
    }
}
