/*
 * Defines the fixed set of build menus as named values, each holding up to three ordered lists of
 * BuildButtonType: a normal list that every instance has, plus an optional updating list and an
 * optional extra list. The static constructor creates every instance once and then gathers them
 * all into TYPE_ARR, the table that getTypeByName scans. A lookup compares the given name with
 * each entry's name. It returns a new BuildMenuType built by the copy constructor rather than the
 * shared static object, or null when nothing matches. Callers read the lists through the getters
 * and must allow for getUpdating and getExtra returning null.
 */
using UnityEngine;
using Jalsato.Util;

namespace Jalsato.Service.Susanoo.Ui {
	/// <summary>
	/// ビルドメニュー定義
	/// </summary>
	internal class BuildMenuType {

		/// <summary>
		/// Each public static field below is assigned once in the static constructor. C# runs that
		/// constructor before the first access to any static member, so code outside the class
		/// never sees these fields unassigned. The fields are not readonly, so reassigning one
		/// later would not change TYPE_ARR, which keeps the references it captured when the table
		/// was built.
		/// </summary>
		public static BuildMenuType PALACE;
		public static BuildMenuType FENCE;
		public static BuildMenuType MATERIA_STORAGE;
		public static BuildMenuType ORB_STORAGE;
		public static BuildMenuType MATERIA_MINE;
		public static BuildMenuType FROZ;
		public static BuildMenuType LAVA;
		public static BuildMenuType SPARK;
		public static BuildMenuType HOMING;
		public static BuildMenuType BLITZ;
		public static BuildMenuType RAPIDRAY;
		public static BuildMenuType BARRACK;
		public static BuildMenuType GATE;
		public static BuildMenuType TRAINING_CENTER;
		/// <summary>
		/// The numbered lord square entries differ only in their normal lists. 0 offers INFO alone,
		/// 1 adds LORD_CHANGE, and 2 offers level-up, skill and rune buttons. The unnumbered
		/// LORD_SQUARE combines the buttons of 2 with LORD_CHANGE.
		/// </summary>
		public static BuildMenuType LORD_SQUARE_0;
		public static BuildMenuType LORD_SQUARE_1;
		public static BuildMenuType LORD_SQUARE_2;
		public static BuildMenuType LORD_SQUARE;
		public static BuildMenuType BLACKSMITH;
		/// <summary>
		/// Thicket, tree and rock entries all share one shape: REMOVE as the normal list and CANCEL
		/// alone as the updating list, with no INFO button and no extra list.
		/// </summary>
		public static BuildMenuType THICKET_A;
		public static BuildMenuType THICKET_B;
		public static BuildMenuType THICKET_C;
		public static BuildMenuType TREE;
		public static BuildMenuType TREE_BIG_A;
		public static BuildMenuType TREE_BIG_B;
		public static BuildMenuType TREE_DEAD;
		public static BuildMenuType TREE_DEAD_BIG;
		public static BuildMenuType TREE_BREAK;
		public static BuildMenuType ROCK_SMALL_A;
		public static BuildMenuType ROCK_SMALL_B;
		public static BuildMenuType ROCK;
		public static BuildMenuType ROCK_BIG_A;
		public static BuildMenuType ROCK_BIG_B;
		public static BuildMenuType ALCHEMIST_HOUSE;
		public static BuildMenuType UNION_FLAG;
		public static BuildMenuType DESTROYED_UNION_FLAG;
		/// <summary>
		/// Lord, dark lord and soldier statue entries have only a normal list holding
		/// REMOVE_NO_RESOURCE, so getUpdating and getExtra return null for all of them.
		/// </summary>
		public static BuildMenuType STATUE_LORD_FENNEL;
		public static BuildMenuType STATUE_LORD_LEMLUS;
		public static BuildMenuType STATUE_LORD_FRAGA;
		public static BuildMenuType STATUE_LORD_NELFY;
		public static BuildMenuType STATUE_LORD_LUKO;
		public static BuildMenuType STATUE_LORD_KYZER;
		public static BuildMenuType STATUE_LORD_DIDI;
		public static BuildMenuType STATUE_LORD_DAVIN;
		public static BuildMenuType STATUE_LORD_ALON;
		public static BuildMenuType STATUE_LORD_FORD;
		public static BuildMenuType STATUE_LORD_RYZAC;
		public static BuildMenuType STATUE_LORD_RYUKI;
		public static BuildMenuType STATUE_LORD_MERRILL;
		public static BuildMenuType STATUE_LORD_MIGHORN;
		public static BuildMenuType STATUE_LORD_TSUBAKI;
		public static BuildMenuType STATUE_DARKLORD_FENNEL;
		public static BuildMenuType STATUE_DARKLORD_LEMLUS;
		public static BuildMenuType STATUE_DARKLORD_FRAGA;
		public static BuildMenuType STATUE_DARKLORD_NELFY;
		public static BuildMenuType STATUE_DARKLORD_LUKO;
		public static BuildMenuType STATUE_DARKLORD_KYZER;
		public static BuildMenuType STATUE_DARKLORD_DIDI;
		public static BuildMenuType STATUE_DARKLORD_DAVIN;
		public static BuildMenuType STATUE_DARKLORD_ALON;
		public static BuildMenuType STATUE_DARKLORD_FORD;
		public static BuildMenuType STATUE_DARKLORD_RYZAC;
		public static BuildMenuType STATUE_DARKLORD_RYUKI;
		public static BuildMenuType STATUE_DARKLORD_MERRILL;
		public static BuildMenuType STATUE_DARKLORD_MIGHORN;
		public static BuildMenuType STATUE_DARKLORD_TSUBAKI;
		public static BuildMenuType STATUE_SOLDIER_FIGHTER;
		public static BuildMenuType STATUE_SOLDIER_ELF;
		public static BuildMenuType STATUE_SOLDIER_CAT_VICTORY;
		public static BuildMenuType STATUE_SOLDIER_CAT_SLIDE;
		public static BuildMenuType STATUE_SOLDIER_CAT_CONFIDENCE;
		public static BuildMenuType STATUE_SOLDIER_CAT_LOSE;
		public static BuildMenuType STATUE_SOLDIER_CAT_HAPPY;
		public static BuildMenuType STATUE_SOLDIER_OGRE;
		public static BuildMenuType STATUE_SOLDIER_ELEMENT;
		public static BuildMenuType STATUE_SOLDIER_HARPY;
		public static BuildMenuType STATUE_SOLDIER_KNIGHT;
		public static BuildMenuType STATUE_SOLDIER_DRAGON;
		/// <summary>
		/// Every trap entry uses INFO and TRAP_ALL_RELOCATE as its normal list. Its updating list
		/// is not the INFO, CANCEL, USE_GEM list the buildings use; it is the same two buttons
		/// followed by TRAP_RELOCATE.
		/// </summary>
		public static BuildMenuType TRAP_BOMB;
		public static BuildMenuType TRAP_BOMB_BIG;
		public static BuildMenuType TRAP_STAN;
		public static BuildMenuType TRAP_FIRE;
		public static BuildMenuType TRAP_ICE;
		public static BuildMenuType TRAP_BLOW;
		public static BuildMenuType TRAP_CONFUSE;
		public static BuildMenuType TRAP_PRISON;
		public static BuildMenuType TRAP_TESRA;
		public static BuildMenuType TRAP_MARKING;
		public static BuildMenuType TRAP_DECOY;
		public static BuildMenuType TRAP_DEF_CIRCLE;
		public static BuildMenuType TRAP_SLOW_CIRCLE;
		public static BuildMenuType TRAP_POWER_CIRCLE;
		public static BuildMenuType TRAP_WARP;
		public static BuildMenuType TRAP_DUMMY_FENCE;
		public static BuildMenuType TRAP_CALL_UP;

		/// <summary>
		/// Lookup table filled at the end of the static constructor with every instance declared
		/// above, in an order that differs from the field order. Each name in it is distinct, so
		/// the order does not change which entry getTypeByName finds, only how many comparisons it
		/// makes before finding it.
		/// </summary>
		public static ListEx<BuildMenuType> TYPE_ARR;
		/// <summary>
		/// The key that getTypeByName compares against. The comparison is case-sensitive, so a name
		/// must be passed exactly as it is written in the static constructor.
		/// </summary>
		private string _name;
		/// <summary>
		/// The only list every instance is given; the static constructor passes a non-null list for
		/// each entry.
		/// </summary>
		private ListEx<BuildButtonType> _normal;
		/// <summary>
		/// Null when the constructor was not given a second list. For most buildings here it is
		/// INFO, CANCEL, USE_GEM; for obstacles it is CANCEL alone, and for traps it adds
		/// TRAP_RELOCATE.
		/// </summary>
		private ListEx<BuildButtonType> _updating;
		/// <summary>
		/// Set only for LORD_SQUARE_2, LORD_SQUARE and UNION_FLAG among the instances created here,
		/// and null for all others.
		/// </summary>
		private ListEx<BuildButtonType> _extra;

		/// <summary>
		/// メニュー
		/// </summary>
		public BuildMenuType(string name, ListEx<BuildButtonType> normal, ListEx<BuildButtonType> updating = null, ListEx<BuildButtonType> extra = null) {
			// Stores references to the given lists as they are; nothing is copied here, so a list
			// passed in is shared with whoever created it.
			_name = name;
			_normal = normal;
			// The null checks leave _updating and _extra at their default null when an argument is
			// omitted. That is the same result as assigning the argument directly, so either way a
			// missing list reads back as null.
			if (updating != null) {
				_updating = updating;
			}
			if (extra != null) {
				_extra = extra;
			}
		}
		/// <summary>
		/// Copy constructor used by getTypeByName. Each list of rhs that is present is passed to a
		/// new ListEx, so the copy holds different list objects from the static instance. rhs must
		/// not be null, or the first getter call throws a NullReferenceException.
		/// </summary>
		public BuildMenuType(BuildMenuType rhs) {
			_name = rhs.getName();
			// The normal list is wrapped without a null check. This relies on every instance
			// having a normal list, which holds for all those the static constructor creates.
			_normal = new ListEx<BuildButtonType>(rhs.getNormal());
			// Each optional list is read once into a local and wrapped only when present, so a
			// null updating or extra list stays null in the copy instead of becoming an empty
			// list.
			ListEx<BuildButtonType> updating = rhs.getUpdating();
			if (updating != null) {
				_updating = new ListEx<BuildButtonType>(updating);
			}
			ListEx<BuildButtonType> extra = rhs.getExtra();
			if (extra != null) {
				_extra = new ListEx<BuildButtonType>(extra);
			}
		}

		/// <summary>
		/// Runs once, before the first use of any static member or the first instance creation. All
		/// instances must be created before TYPE_ARR at the end, because the collection initializer
		/// reads the fields at that moment. Moving the table above any assignment would put a null
		/// entry into it, and getTypeByName would then throw when it calls getName on that entry.
		/// </summary>
		static BuildMenuType() {
			// The standard building shape, which most building entries below repeat: INFO and
			// UPGRADE as the normal list, and INFO, CANCEL and USE_GEM as the updating list.
			PALACE = new BuildMenuType("palace", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});

			// Unlike the other upgradeable buildings, fence gets no updating list, so getUpdating
			// returns null for it.
			FENCE = new BuildMenuType("fence", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			});
			MATERIA_STORAGE = new BuildMenuType("materiaStorage", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			ORB_STORAGE = new BuildMenuType("orbStorage", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// The mine extends the standard shape with GET_MATERIA as a third normal button after
			// INFO and UPGRADE.
			MATERIA_MINE = new BuildMenuType("materiaMine", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE,
				BuildButtonType.GET_MATERIA
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// The defense entries froz, lava, spark, homing and blitz use the standard building
			// shape unchanged; rapidRay below extends it.
			FROZ = new BuildMenuType("froz", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			LAVA = new BuildMenuType("lava", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			SPARK = new BuildMenuType("spark", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			HOMING = new BuildMenuType("homing", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			BLITZ = new BuildMenuType("blitz", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// RapidRay is the only entry with RELOAD and CHANGE_RANGE in its normal list; its
			// updating list is the standard one.
			RAPIDRAY = new BuildMenuType("rapidRay", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE,
				BuildButtonType.RELOAD,
				BuildButtonType.CHANGE_RANGE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// Barrack and training center below follow the standard shape with one extra normal
			// button each, SOLDIER_MAKE and TRAINING respectively.
			BARRACK = new BuildMenuType("barrack", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE,
				BuildButtonType.SOLDIER_MAKE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			GATE = new BuildMenuType("gate", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			TRAINING_CENTER = new BuildMenuType("trainingCenter", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE,
				BuildButtonType.TRAINING
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// LORD_SQUARE_0 has no UPGRADE and only INFO in its normal list, yet it still carries
			// the full INFO, CANCEL, USE_GEM updating list.
			LORD_SQUARE_0 = new BuildMenuType("lordSquare0", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			LORD_SQUARE_1 = new BuildMenuType("lordSquare1", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.LORD_CHANGE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// The third argument makes this the first entry with an extra list. That list drops
			// LORD_LEVELUP, keeps the skill and rune buttons, and adds LORD_RECOVER.
			LORD_SQUARE_2 = new BuildMenuType("lordSquare2", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.LORD_LEVELUP,
				BuildButtonType.LORD_SKILL,
				BuildButtonType.RUNE_EQUIP
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.LORD_SKILL,
				BuildButtonType.RUNE_EQUIP,
				BuildButtonType.LORD_RECOVER
			});
			// The updating and extra lists hold the same buttons as LORD_SQUARE_2's but are
			// separate list objects. The normal list is the only difference: it adds LORD_CHANGE
			// at the end.
			LORD_SQUARE = new BuildMenuType("lordSquare", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.LORD_LEVELUP,
				BuildButtonType.LORD_SKILL,
				BuildButtonType.RUNE_EQUIP,
				BuildButtonType.LORD_CHANGE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.LORD_SKILL,
				BuildButtonType.RUNE_EQUIP,
				BuildButtonType.LORD_RECOVER
			});
			// The trailing comma after RUNE_REPAIR is allowed in a C# collection initializer and
			// adds no element, so this normal list has three buttons.
			BLACKSMITH = new BuildMenuType("blacksmith", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.RUNE_EQUIP,
				BuildButtonType.RUNE_REPAIR,
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			});
			// Each obstacle entry gets its own pair of list objects even where the contents match,
			// so no list object is shared between two instances.
			THICKET_A = new BuildMenuType("thicket_a", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			THICKET_B = new BuildMenuType("thicket_b", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			THICKET_C = new BuildMenuType("thicket_c", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			TREE = new BuildMenuType("tree", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			TREE_BIG_A = new BuildMenuType("tree_big_a", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			TREE_BIG_B = new BuildMenuType("tree_big_b", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			TREE_DEAD = new BuildMenuType("tree_dead", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			TREE_DEAD_BIG = new BuildMenuType("tree_dead_big", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			TREE_BREAK = new BuildMenuType("tree_break", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			ROCK_SMALL_A = new BuildMenuType("rock_small_a", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			ROCK_SMALL_B = new BuildMenuType("rock_small_b", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			ROCK = new BuildMenuType("rock", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			ROCK_BIG_A = new BuildMenuType("rock_big_a", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			ROCK_BIG_B = new BuildMenuType("rock_big_b", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.CANCEL
			});
			// ALCHEMIST_HOUSE offers only INFO and has neither an updating nor an extra list.
			ALCHEMIST_HOUSE = new BuildMenuType("alchemistHouse", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO
			});
			// UNION_FLAG has all three lists. Its extra list keeps INFO and UPGRADE but replaces
			// UNION_SEARCH with SOLDIER_REQUEST and UNION_DETAIL.
			UNION_FLAG = new BuildMenuType("unionFlag", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE,
				BuildButtonType.UNION_SEARCH
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.CANCEL,
				BuildButtonType.USE_GEM
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.UPGRADE,
				BuildButtonType.SOLDIER_REQUEST,
				BuildButtonType.UNION_DETAIL
			});
			// The destroyed flag is its own entry, looked up as "unionFlagDestroy". The word order
			// differs from the field name DESTROYED_UNION_FLAG. It has a dedicated info button and
			// a repair button and no other lists.
			DESTROYED_UNION_FLAG = new BuildMenuType("unionFlagDestroy", new ListEx<BuildButtonType>() {
				BuildButtonType.INFO_DESTROYED_UNION_FLAG,
				BuildButtonType.DESTROYED_UNION_FLAG_REPAIR
			});
			STATUE_LORD_FENNEL = new BuildMenuType("statue_lord_fennel", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_LEMLUS = new BuildMenuType("statue_lord_lemlus", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_FRAGA = new BuildMenuType("statue_lord_fraga", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_NELFY = new BuildMenuType("statue_lord_nelfy", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_LUKO = new BuildMenuType("statue_lord_luko", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_KYZER = new BuildMenuType("statue_lord_kyzer", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_DIDI = new BuildMenuType("statue_lord_didi", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_DAVIN = new BuildMenuType("statue_lord_davin", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_ALON = new BuildMenuType("statue_lord_alon", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_FORD = new BuildMenuType("statue_lord_ford", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_RYZAC = new BuildMenuType("statue_lord_ryzac", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_RYUKI = new BuildMenuType("statue_lord_ryuki", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_MERRILL = new BuildMenuType("statue_lord_merrill", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_MIGHORN = new BuildMenuType("statue_lord_mighorn", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_LORD_TSUBAKI = new BuildMenuType("statue_lord_tsubaki", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			// Dark lord names contain a capital L, as in "statue_darkLord_fennel", so a lookup
			// written in all lower case returns null.
			STATUE_DARKLORD_FENNEL = new BuildMenuType("statue_darkLord_fennel", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_LEMLUS = new BuildMenuType("statue_darkLord_lemlus", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_FRAGA = new BuildMenuType("statue_darkLord_fraga", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_NELFY = new BuildMenuType("statue_darkLord_nelfy", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_LUKO = new BuildMenuType("statue_darkLord_luko", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_KYZER = new BuildMenuType("statue_darkLord_kyzer", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_DIDI = new BuildMenuType("statue_darkLord_didi", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_DAVIN = new BuildMenuType("statue_darkLord_davin", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_ALON = new BuildMenuType("statue_darkLord_alon", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_FORD = new BuildMenuType("statue_darkLord_ford", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_RYZAC = new BuildMenuType("statue_darkLord_ryzac", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_RYUKI = new BuildMenuType("statue_darkLord_ryuki", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_MERRILL = new BuildMenuType("statue_darkLord_merrill", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_MIGHORN = new BuildMenuType("statue_darkLord_mighorn", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_DARKLORD_TSUBAKI = new BuildMenuType("statue_darkLord_tsubaki", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			// Soldier statues follow the same single-button pattern as the lord statues.
			STATUE_SOLDIER_FIGHTER = new BuildMenuType("statue_soldier_fighter", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_ELF = new BuildMenuType("statue_soldier_elf", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_CAT_VICTORY = new BuildMenuType("statue_soldier_cat_victory", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_CAT_SLIDE = new BuildMenuType("statue_soldier_cat_slide", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_CAT_CONFIDENCE = new BuildMenuType("statue_soldier_cat_confidence", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_CAT_LOSE = new BuildMenuType("statue_soldier_cat_lose", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_CAT_HAPPY = new BuildMenuType("statue_soldier_cat_happy", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_OGRE = new BuildMenuType("statue_soldier_ogre", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_ELEMENT = new BuildMenuType("statue_soldier_element", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_HARPY = new BuildMenuType("statue_soldier_harpy", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_KNIGHT = new BuildMenuType("statue_soldier_knight", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			STATUE_SOLDIER_DRAGON = new BuildMenuType("statue_soldier_dragon", new ListEx<BuildButtonType> () {
				BuildButtonType.REMOVE_NO_RESOURCE
			});
			// Every trap entry from here on repeats this pair of lists, and only the name changes.
			TRAP_BOMB = new BuildMenuType("trap_bomb", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_BOMB_BIG = new BuildMenuType("trap_bomb_big", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_STAN = new BuildMenuType("trap_stan", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_FIRE = new BuildMenuType("trap_fire", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_ICE = new BuildMenuType("trap_ice", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_BLOW = new BuildMenuType("trap_blow", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_CONFUSE = new BuildMenuType("trap_confuse", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_PRISON = new BuildMenuType("trap_prison", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_TESRA = new BuildMenuType("trap_tesra", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_MARKING = new BuildMenuType("trap_marking", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_DECOY = new BuildMenuType("trap_decoy", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_DEF_CIRCLE = new BuildMenuType("trap_def_circle", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_SLOW_CIRCLE = new BuildMenuType("trap_slow_circle", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_POWER_CIRCLE = new BuildMenuType("trap_power_circle", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_WARP = new BuildMenuType("trap_warp", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			TRAP_DUMMY_FENCE = new BuildMenuType("trap_dummy_fence", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});
			// Last instance created; TYPE_ARR is built only after this point, so every field it
			// reads is already set.
			TRAP_CALL_UP = new BuildMenuType("trap_call_up", new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE
			}, new ListEx<BuildButtonType> () {
				BuildButtonType.INFO,
				BuildButtonType.TRAP_ALL_RELOCATE,
				BuildButtonType.TRAP_RELOCATE
			});

			// The table captures references to the instances just created, grouped differently
			// from the fields. Defense buildings come after the dark lord statues, and soldier
			// statues come after the traps. DESTROYED_UNION_FLAG is the final entry, so the scan
			// in getTypeByName reaches it last.
			TYPE_ARR = new ListEx<BuildMenuType>() {
				PALACE, MATERIA_STORAGE, ORB_STORAGE, MATERIA_MINE,
				BARRACK, GATE, TRAINING_CENTER,
				LORD_SQUARE_0, LORD_SQUARE_1, LORD_SQUARE_2,
				LORD_SQUARE, BLACKSMITH,
				ALCHEMIST_HOUSE, UNION_FLAG,
				FENCE,
				THICKET_A, THICKET_B, THICKET_C, TREE, TREE_BIG_A, TREE_BIG_B, TREE_DEAD,
				TREE_DEAD_BIG, TREE_BREAK,
				ROCK_SMALL_A, ROCK_SMALL_B, ROCK, ROCK_BIG_A, ROCK_BIG_B,
				STATUE_LORD_FENNEL, STATUE_LORD_LEMLUS, STATUE_LORD_FRAGA, STATUE_LORD_NELFY, STATUE_LORD_LUKO, STATUE_LORD_KYZER, STATUE_LORD_DIDI,
				STATUE_LORD_DAVIN, STATUE_LORD_ALON, STATUE_LORD_FORD, STATUE_LORD_RYZAC, STATUE_LORD_RYUKI, STATUE_LORD_MERRILL, STATUE_LORD_MIGHORN, 
				STATUE_LORD_TSUBAKI,
				STATUE_DARKLORD_FENNEL, STATUE_DARKLORD_LEMLUS, STATUE_DARKLORD_FRAGA, STATUE_DARKLORD_NELFY, STATUE_DARKLORD_LUKO, STATUE_DARKLORD_KYZER, 
				STATUE_DARKLORD_DIDI,
				STATUE_DARKLORD_DAVIN, STATUE_DARKLORD_ALON, STATUE_DARKLORD_FORD, STATUE_DARKLORD_RYZAC, STATUE_DARKLORD_RYUKI, STATUE_DARKLORD_MERRILL, STATUE_DARKLORD_MIGHORN, 
				STATUE_DARKLORD_TSUBAKI,
				FROZ, LAVA,  SPARK,
				HOMING, BLITZ, RAPIDRAY,
				TRAP_BOMB, TRAP_BOMB_BIG, TRAP_STAN, TRAP_FIRE, TRAP_ICE, TRAP_BLOW, TRAP_CONFUSE, 
				TRAP_PRISON, TRAP_TESRA, TRAP_MARKING, TRAP_DECOY, TRAP_DEF_CIRCLE, TRAP_SLOW_CIRCLE, 
				TRAP_POWER_CIRCLE, TRAP_WARP, TRAP_DUMMY_FENCE, TRAP_CALL_UP,
				STATUE_SOLDIER_FIGHTER, STATUE_SOLDIER_ELF, STATUE_SOLDIER_CAT_VICTORY, STATUE_SOLDIER_CAT_SLIDE, STATUE_SOLDIER_CAT_CONFIDENCE, STATUE_SOLDIER_CAT_LOSE, 
				STATUE_SOLDIER_CAT_HAPPY, STATUE_SOLDIER_OGRE, STATUE_SOLDIER_ELEMENT, STATUE_SOLDIER_HARPY, STATUE_SOLDIER_KNIGHT, STATUE_SOLDIER_DRAGON,
				DESTROYED_UNION_FLAG
			};
		}

		/// <summary>
		/// The getters return the stored list objects themselves. Changing a list obtained from a
		/// static field such as PALACE therefore changes that menu for every later reader of the
		/// field, and for any copies getTypeByName builds from it afterwards.
		/// </summary>
		public string getName() {
			return _name;
		}
		public ListEx<BuildButtonType> getNormal() {
			return _normal;
		}
		/// <summary>
		/// Returns null for entries created without an updating list, such as FENCE,
		/// ALCHEMIST_HOUSE, DESTROYED_UNION_FLAG and every statue.
		/// </summary>
		public ListEx<BuildButtonType> getUpdating() {
			return _updating;
		}
		/// <summary>
		/// Returns null except on LORD_SQUARE_2, LORD_SQUARE and UNION_FLAG and on copies made from
		/// them.
		/// </summary>
		public ListEx<BuildButtonType> getExtra() {
			return _extra;
		}
		/// <summary>
		/// Linear search over TYPE_ARR using string ==, an ordinal, case-sensitive comparison. For
		/// example, getTypeByName("gate") passes PALACE through BARRACK, matches at GATE, and
		/// returns a new BuildMenuType copied from it. A second call returns another new object, so
		/// two results are never the same reference.
		/// </summary>
		public static BuildMenuType getTypeByName (string name) {
			// ret stays null when no name matches. That covers unknown names, an empty string and
			// a null argument, since no stored name is null.
			BuildMenuType ret = null;
			// The length is read once into il; nothing in the loop changes TYPE_ARR, so the bound
			// stays valid.
			for (int i = 0, il = TYPE_ARR.Length; i < il; i++) {
				BuildMenuType type = TYPE_ARR[i];
				if (name == type.getName()) {
					// The match is copied so the caller gets its own instance rather than the
					// static one. break stops at the first match, which is also the only one
					// because the names are distinct.
					ret = new BuildMenuType(type);
					break;
				}
			}
			
			// Callers must check for null before calling any getter on the result.
			return ret;
		}
	}
}
