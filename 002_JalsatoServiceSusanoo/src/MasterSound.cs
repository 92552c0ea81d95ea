/*
 * Defines the sound table and a set of named sound constants. Each row carries a SoundId, a Flags
 * category, a file name, a volume, a delay and a priority. Element.OpeningBGM builds the opening
 * music row in code using ID_BGM_OPENING as its SoundId, without reading table data. IsInitialized
 * reports whether the inherited instance has been set, so callers can check it before reading
 * rows. The other constants are plain uint values that this file does not compare against the
 * table.
 */
namespace Jalsato.Service.Susanoo
{
	using System;

	using Jalsato.Ville;

	public class MasterSound : MasterBase<uint, MasterSound, MasterSound.Element>
	{
		/// <summary>
		/// Kind bits (BGM, ME, SE) combine with behaviour bits (Cached, Loopable, Exclusive) in a
		/// single ushort. All works out to 0x77, which leaves out Unused1 (0x08) and Unused2
		/// (0x80), so a value holding either unused bit does not equal All.
		/// </summary>
		[Flags]
		public enum SoundCategory : ushort
		{
			/// <summary>
			/// Because Unknown is zero, HasFlag(Unknown) returns true for any value, so Unknown can
			/// only be tested by equality.
			/// </summary>
			Unknown		= 0x0000,
			BGM			= 0x0001,
			ME			= 0x0002,
			SE			= 0x0004,
			Unused1		= 0x0008,
			Cached		= 0x0010,
			Loopable	= 0x0020,
			Exclusive	= 0x0040,
			Unused2		= 0x0080,
			All			= 0x0001 | 0x0002 | 0x0004 | 0x0010 | 0x0020 | 0x0040,
		};

		/// <summary>
		/// The setters are protected, so rows are filled either through the base table loading or
		/// from inside this class, as OpeningBGM does with an object initializer.
		/// </summary>
		public class Element
		{
			public uint SoundId { get; protected set; }
			public SoundCategory Category { get; protected set; }
			public string Filename { get; protected set; }
			public ushort Volume { get; protected set; }
			public ushort Delay { get; protected set; }
			public ushort Priority { get; protected set; }
			/// <summary>
			/// Returns a new object on every call. Its Category is BGM | Loopable, which is 0x21.
			/// Because it reads no table rows, it can be called before the table is loaded.
			/// </summary>
			public static Element OpeningBGM()
			{
				return new Element()
				{
					SoundId = ID_BGM_OPENING,
					Category = SoundCategory.BGM | SoundCategory.Loopable,
					Filename = "bgm_op",
					Volume = 80,
					Delay = 0,
					Priority = 0,
				};
			}
		}

		public const uint MASTER_FIELD_OBJECT_CONSTANT = 100;
		public const uint PREFFIX_VOICE = 4;
		public const uint PREFFIX_SE = 2;
		public const uint EV_LORD_SQUARE_SEL = 21000;


		// BGM
		public const uint ID_BGM_BATTLE						=  1;	// SOUND_BTL_NORMAL
		public const uint ID_BGM_BATTLE_DARK_LORD			=  2;	// SOUND_BTL_NORMAL
		public const uint ID_BGM_BATTLE_RESOURCE_MONSTER	=  3;	// SOUND_BTL_NORMAL
		public const uint ID_BGM_HOME						=  5;	// SOUND_HOME
		public const uint ID_BGM_MAIN_THEME					=  6;	// SOUND_HOME
		public const uint ID_BGM_BATTLE_NPC_STAGE_SELECTION =  7;	// SOUND_BTL_NORMAL
		public const uint ID_BGM_OPENING					=  8;	// SOUND_NO_CATEGORY;

		// ME
		public const uint ID_BATTLE_RESULT_LOSE				= 10;	// SOUND_NO_CATEGORY;
		public const uint ID_BATTLE_RESULT_WIN1				= 11;	// SOUND_NO_CATEGORY;
		public const uint ID_BATTLE_RESULT_WIN2				= 12;	// SOUND_NO_CATEGORY;
		public const uint ID_BATTLE_RESULT_WIN3				= 13;	// SOUND_NO_CATEGORY;

		// SE
		public const uint ID_SE_GAME_START					= 14;	// SOUND_BTL_NORMAL
		public const uint ID_SE_BATTLE_START				= 15;	// SOUND_BTL_NORMAL
		public const uint ID_SE_UNITPRODUCTION_COMPLETE		= 16;	// SOUND_NO_CATEGORY;
		public const uint ID_SE_BATTLE_DESTRUCTION_RATE		= 17;	// SOUND_NO_CATEGORY;
		public const uint ID_SE_LEAGUE_DOWN					= 20;
		public const uint ID_SE_LEAGUE_STAY					= 21;
		public const uint ID_SE_LEAGUE_UP					= 22;

		// SYSTEM SE
		public const uint ID_SYS_TAP						= 91;
		public const uint ID_SYS_TRANSITION_IN				= 92;	// Transition of the foreground scene
		public const uint ID_SYS_TRANSITION_OUT				= 93;	// Transition to the foreground scene
		public const uint ID_SYS_BLACK_TRANSITION			= 94;	// Transition with blackout (Also use between battle and lobby)
		
		// VOICE
		public const uint ID_VOICE_NAV01					= 31;	// 攻めて攻めて攻めまくれ！
		public const uint ID_VOICE_NAV02					= 32;	// この調子で攻めまくれ！
		public const uint ID_VOICE_NAV03					= 33;	// リセットするドン！
		public const uint ID_VOICE_NAV04					= 34;	// 一緒に戦うドン！
		public const uint ID_VOICE_NAV05					= 35;	// 地形を利用するドン！
		public const uint ID_VOICE_NAV06					= 36;	// 最後まで気を抜くなドン！
		public const uint ID_VOICE_NAV07					= 37;	// 状態異常には注意ドン！
		public const uint ID_VOICE_NAV08					= 38;	// 攻撃力を計算に入れて攻めるドン！
		
		// EVENT SE
		public const uint ID_SE_TREASURE_BOX_APPEAR			= 16218002;	// 宝箱出現
		public const uint ID_SE_TREASURE_BOX_OPEN			= 16236002;	// 宝箱オープン

		// 障害物設置
		public const uint ID_SE_OBSTACLE_SMALL				= 1135002;	// 障害物設置（小）
		public const uint ID_SE_OBSTACLE_REGULAR			= 1235002;	// 障害物設置（中）
		public const uint ID_SE_OBSTACLE_BIG				= 1335002;	// 障害物設置（大）
		public const uint ID_SE_OBSTACLE_VERY_BIG			= 1035002;	// 障害物設置（特大）

		// 設置物選択
		public const uint ID_SE_SELECT_TRAP					= 635002;	// 選択（罠）
		public const uint ID_SE_SELECT_TREE					= 735002;	// 選択（木）
		public const uint ID_SE_SELECT_ROCK					= 835002;	// 選択（岩）
		public const uint ID_SE_SELECT_BUSH					= 935002;	// 選択（茂み）
		public const uint ID_SE_SELECT_PALACE				= 10035002;	// 選択（城）
		public const uint ID_SE_SELECT_ARTILLERY			= 1635002;	// 選択（砲台）
		public const uint ID_SE_SELECT_FENCE_FACILITY		= 1835002;	// 選択（柵建造物）
		public const uint ID_SE_SELECT_RESOURCE_FACILITY	= 1535002;	// 選択（資源建造物）
		public const uint ID_SE_SELECT_OTHER_FACILITY		= 2135002;	// 選択（その他建造物）
		public const uint ID_SE_SELECT_LORD_SQUARE			= 10716002;	// 選択（情け）

		// 設置物移動
		public const uint ID_SE_MOVED_TRAP					= 630002;	// 移動（罠）
		public const uint ID_SE_MOVED_LORD_SQUARE			= 10715002;	// 移動（情け）
		public const uint ID_SE_MOVED_ARTILLERY				= 1630002;	// 移動（砲台）
		public const uint ID_SE_MOVED_FENCE_FACILITY		= 1830002;	// 移動（柵建造物）
		public const uint ID_SE_MOVED_RESOURCE_FACILITY		= 1530002;	// 移動（資源建造物）
		public const uint ID_SE_MOVED_OTHER_FACILITY		= 2130002;	// 移動（その他建造物）

		// 移動選択 
		public const uint ID_SE_MOVE_GRID					= 1429002;	// 移動選択（通常）
		public const uint ID_SE_MOVE_UNFINISHED				= 1437002;	// 移動選択（配置できない）
		
		// ゲーム内取得
		public const uint ID_SE_MATERIA_COLLECT				= 2013002;	// マテリア回収
		public const uint ID_SE_MATERIA_FETCH				= 2012002;	// マテリア取得
		public const uint ID_SE_ORB_FETCH					= 1903002;	// オーブ取得

		// マーリン関連
		public const uint ID_ME_LEVELUP_PALACE				= 10001003;	// 城アップグレード成功
		public const uint ID_ME_LEVELUP_OTHER_FACILITY		= 1701003;	// アップグレード成功（柵、資源、その他）
		public const uint ID_SE_CUTIN_LORD					= 405002;	// ロードカットイン
		public const uint ID_SE_CUTIN_DARKLORD				= 505002;	// ダークロードカットイン
		public const uint ID_SE_LORD_UNLOCKED				= 438002;	// ロード出現

		/// <summary>
		/// This is true once the instance field inherited from MasterBase is not null. It does not
		/// check whether any rows are present.
		/// </summary>
		public static bool IsInitialized
		{
			get
			{
				return instance != null;
			}
		}
	}
}
