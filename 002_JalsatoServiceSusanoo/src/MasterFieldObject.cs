/*
 * Defines the master table of field objects keyed by a uint id, the enums and constants that
 * classify them, and static helpers that answer questions about one id or build lists from the
 * whole table. Single-id helpers fetch the row with Get. When it is null they either log through
 * ErrorEngine, as an error or a warning, or stay silent, then return a fallback such as false, 0,
 * an empty string or NON_FIELD_OBJECT. OnLoad fills the shared idByNameLwf dictionary from All,
 * and GetIdByName reads only that dictionary, so it depends on OnLoad having run. The list helpers
 * scan All through GetListByType with a predicate that removes rows.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldObject : MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>
{
    /// <summary>
    /// A row of the field object table. Its Type, Id and NameLwf are what the predicates below and
    /// the static helpers of the outer class read.
    /// </summary>
    public class Element
    {
        /// <summary>
        /// フィールドオブジェクトID
        /// </summary>
        public uint Id
        {
            get;
            protected set;
        }

        /// <summary>
        /// フィールドオブジェクトLwf名
        /// </summary>
        public string NameLwf
        {
            // NameLwf is the key of idByNameLwf and is split on '_' by GetSoldierIconName. Its
            // "dark" prefix is what separates dark lords and soldiers from the others in the list
            // helpers.
            get;
            protected set;
        }

        /// <summary>
        /// 名前
        /// </summary>
        public uint Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// 説明文
        /// </summary>
        public uint Description
        {
            get;
            protected set;
        }

        /// <summary>
        /// フィールドオブジェクトタイプ
        /// </summary>
        public ObjectType Type
        {
            // Type drives IsLord, IsSoldier, IsMobile and the other type checks, and it is the
            // value GetListByType matches exactly.
            get;
            protected set;
        }

        /// <summary>
        /// 兵士固有情報
        /// </summary>
        public byte TypeSpecific
        {
            // The meaning of this byte depends on Type. The class defines soldier values 1–2 and
            // lord values 1–3, so the same number names a different kind under each type.
            get;
            protected set;
        }

        /// <summary>
        /// サイズ
        /// </summary>
        public byte Size
        {
            get;
            protected set;
        }

        /// <summary>
        /// 価値
        /// </summary>
        public ushort Value
        {
            get;
            protected set;
        }

        /// <summary>
        /// 配置レイヤー
        /// </summary>
        public byte Layer
        {
            // Stored as a raw byte rather than the Layer enum. Its values line up with
            // LAYER_GROUND (0) and LAYER_SKY (1).
            get;
            protected set;
        }

        /// <summary>
        /// 属性
        /// </summary>
        public Attribute Attribute
        {
            // A combination of Attribute flags. For example, MateriaFacility | OrbFacility is 3
            // and marks both properties, while 0 means no flag is set.
            get;
            protected set;
        }

        public bool IsLord()
        {
            return Type == ObjectType.LORD;
        }

        public bool IsSoldier()
        {
            return Type == ObjectType.SOLDIER;
        }

        public bool IsNatureObject()
        {
            return Type == ObjectType.NATURE_OBJECT;
        }

        public bool IsDecorationObject()
        {
            return Type == ObjectType.DECORATION_OBJECT;
        }

        public bool IsTrap()
        {
            return Type == ObjectType.TRAP;
        }

        /// <summary>
        /// Compares only against ID_PALACE, so a row with ID_ENEMY_PALACE, which has its own id,
        /// returns false here.
        /// </summary>
        public bool IsPalace()
        {
            return Id == ID_PALACE;
        }

        /// <summary>
        /// Checked by id rather than by Type, unlike the type predicates above.
        /// </summary>
        public bool IsMateriaMine()
        {
            return Id == ID_MATERIA_MINE;
        }

        /// <summary>
        /// Only four types count as mobile: SOLDIER, LORD, WORKER and ALCHEMIST. Every other type,
        /// including traps and facilities, returns false.
        /// </summary>
        public bool IsMobile()
        {
            return (Type == ObjectType.SOLDIER ||
                    Type == ObjectType.LORD ||
                    Type == ObjectType.WORKER ||
                    Type == ObjectType.ALCHEMIST);
        }
    }

    /// <summary>
    /// 属性
    /// </summary>
    [Flags]
    public enum Attribute : ulong
    {
        /// <summary>
        /// マテリアを保管できるか
        /// </summary>
        MateriaFacility = 1ul << 0,
        /// <summary>
        /// オーブを保管できるか
        /// </summary>
        OrbFacility = 1ul << 1,
        /// <summary>
        ///  闇属性軍団地
        /// </summary>
        DarkUnit = 1ul << 2,
        /// <summary>
        /// 自爆かどうか
        /// </summary>
        SuiCide = 1ul << 3,
        /// <summary>
        /// 一時的な設置物
        /// </summary>
        TemporaryStaticObject = 1ul << 4,
        /// <summary>
        ///　生産設備
        /// </summary>
        UnitFacility = 1ul << 5,
        /// <summary>
        ///　植物タイプ
        /// </summary>
        Plant = 1ul << 6,
        /// <summary>
        /// 回転できるか
        /// </summary>
        CanRotateArtillery = 1ul << 7,
        /// <summary>
        ///　藪タイプ
        /// </summary>
        Bush = 1ul << 8,
    }

    /// <summary>
    /// フィールドオブジェクトタイプ
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// Numbering starts at 1, so a stored type of 0 matches no member.
        /// </summary>
        FENCE_FACILITY            = 1, // 柵施設
        GENERAL_FACILITY          = 2, // 一般施設
        RESOURCE_FACILITY         = 3, // 生産施設
        ARTILLERY                 = 4, // 砲台
        TRAP                      = 5, // 罠
        SOLDIER                   = 6, // 兵士
        LORD                      = 7, // ロード
        NATURE_OBJECT             = 8, // 自然物
        WORKER                    = 9, // ワーカー
        ALCHEMIST                 = 10,// アルケミスト
        NON_FIELD_OBJECT          = 11,// 仮設置物
        DECORATION_OBJECT         = 12,// 装飾物
        GENERAL_RESOURCE_FACILITY = 13,// 生産施設#2
        TREASURE_OBJECT           = 14,// 宝箱
        TOMB_OBJECT               = 15,// 墓石

        /// <summary>
        /// The union types have no TYPE_ alias constant among the constants below.
        /// </summary>
        UNION_FLAG                = 16,// 天幕
        UNION_GATE                = 17,// ユニオン門
    }

    /// <summary>
    /// Mirrors LAYER_GROUND and LAYER_SKY. Element.Layer keeps the raw byte, so comparing it needs
    /// either a cast to this enum or those byte constants.
    /// </summary>
    public enum Layer : byte
    {
        Ground = 0,
        Sky = 1,
    }

    // FieldObjectType.FENCE_FACILITY
    public const ObjectType TYPE_FENCE_FACILITY             = ObjectType.FENCE_FACILITY;

    // FieldObjectType.GENERAL_FACILITY
    public const ObjectType TYPE_GENERAL_FACILITY           = ObjectType.GENERAL_FACILITY;

    // FieldObjectType.RESOURCE_FACILITY
    public const ObjectType TYPE_RESOURCE_FACILITY          = ObjectType.RESOURCE_FACILITY;

    // FieldObjectType.ARTILLERY
    public const ObjectType TYPE_ARTILLERY                  = ObjectType.ARTILLERY;

    // FieldObjectType.TRAP
    public const ObjectType TYPE_TRAP                       = ObjectType.TRAP;

    // FieldObjectType.SOLDIER
    public const ObjectType TYPE_SOLDIER                    = ObjectType.SOLDIER;

    // FieldObjectType.LORD
    public const ObjectType TYPE_LORD                       = ObjectType.LORD;

    // FieldObjectType.NATURE_OBJECT
    public const ObjectType TYPE_NATURE_OBJECT              = ObjectType.NATURE_OBJECT;
    
    // FieldObjectType.WORKER
    public const ObjectType TYPE_WORKER                     = ObjectType.WORKER;
    
    // FieldObjectType.ALCHEMIST
    public const ObjectType TYPE_ALCHEMIST                  = ObjectType.ALCHEMIST;
    
    // FieldObjectType.NON_FIELD_OBJECT
    public const ObjectType TYPE_NON_FIELD_OBJECT           = ObjectType.NON_FIELD_OBJECT;
    
    // FieldObjectType.DECORATION_OBJECT
    public const ObjectType TYPE_DECORATION_OBJECT          = ObjectType.DECORATION_OBJECT;

    // FieldObjectType.GENERAL_RESOURCE_FACILITY
    public const ObjectType TYPE_GENERAL_RESOURCE_FACILITY  = ObjectType.GENERAL_RESOURCE_FACILITY;
    
    // FieldObjectType.ObjectType.TREASURE_OBJECT
    public const ObjectType TYPE_TREASURE_OBJECT            = ObjectType.TREASURE_OBJECT; 

    // FieldObjectType.ObjectType.TOMB_OBJECT
    public const ObjectType TYPE_TOMB_OBJECT                = ObjectType.TOMB_OBJECT; 

    // layer
    public const byte LAYER_GROUND                          = 0;
    public const byte LAYER_SKY                             = 1;

    // soldier
    public const byte TYPE_SPECIFIC_SOLDIER_KNIGHT          = 1;
    public const byte TYPE_SPECIFIC_SOLDIER_WYVERN          = 2;

    // lord
    public const byte TYPE_SPECIFIC_LORD_WIZARD             = 1;
    public const byte TYPE_SPECIFIC_LORD_WARRIOR            = 2;
    public const byte TYPE_SPECIFIC_LORD_GUARDIAN           = 3;

    // target
    public const byte TARGET_ANY       = 0;
    /// <summary>
    /// Target codes run from 0 to 13 as plain bytes rather than an enum. Nothing in this class
    /// reads them, so no range check here rejects other values.
    /// </summary>
    public const byte TARGET_SOLDIER   = 1;
    public const byte TARGET_KNIGHT    = 2;
    public const byte TARGET_WYVERN    = 3;
    public const byte TARGET_LORD      = 4;
    public const byte TARGET_LORD_WARRIOR = 5;
    public const byte TARGET_LORD_GUARDIAN = 6;
    public const byte TARGET_LORD_WIZARD = 7;
    public const byte TARGET_FENCE     = 8;
    public const byte TARGET_ARTILLERY = 9;
    public const byte TARGET_RESOURCE  = 10;
    public const byte TARGET_GENERAL_FACILITY = 11;
    public const byte TARGET_TRAP      = 12;
    public const byte TARGET_ANY_UNITS = 13;

    ///////////////////// 施設 /////////////////////
    public const uint ID_PALACE        = 100000u;       // 宮殿
    public const uint ID_MATERIA_STORAGE = 101000u;     // マテリア収納庫
    public const uint ID_ORB_STORAGE   = 102000u;       // オーブ収納庫
    public const uint ID_MATERIA_MINE  = 103000u;       // マテリア鉱山
    public const uint ID_BARRACK        = 104000u;      // 兵舎
    public const uint ID_GATE          = 105000u;       // 城門
    public const uint ID_TRAINING_CENTER = 106000u;     // 訓練場
    public const uint ID_LORD_SQUARE    = 107000u;      // ロード施設
    public const uint ID_BLACKSMITH     = 108000u;      // 鍜冶屋
    public const uint ID_ALCHEMISTHOUSE = 109000u;      // 錬剤屋
    public const uint ID_UNION_FLAG    = 110000u;       // ユニオン拠点
    public const uint ID_UNION_GATE    = 111000u;       // ユニオン神殿
    public const uint ID_ENEMY_PALACE  = 113000u;       // 敵側宮殿
    public const uint ID_DESTROYED_UNION_FLAG  = 164000u; // 壊されたユニオン塔
    public const uint ID_DARK_LORD_SQUARE = 116000u;    // 闇ロード施設

    /// <summary>
    /// ID_RAPID_RAY is the field object id that
    /// MasterFieldMilitaryLevel.GetAmmoByFieldObjectLevelId requires before it reads a level row.
    /// </summary>
    public const uint ID_RAPID_RAY     = 304000u;       // 速射砲
    public const uint ID_SPARK         = 305000u;       // スパーク

    public const uint ID_TREASURE_BOX  = 162000u;       // 宝箱
    public const uint ID_TREASURE_BOX_ORB  = 910000u;   // オーブ宝箱
    public const uint ID_TOMB          = 163000u;      // 第4キャンペーンの墓石

    ///////////////////// 兵士、黒兵士 /////////////////////
    public const uint ID_SOLDIER_FIGHTER       = 500000u;
    public const uint ID_SOLDIER_ELF           = 501000u;
    public const uint ID_SOLDIER_CAT           = 502000u;
    public const uint ID_SOLDIER_OGRE          = 503000u;
    public const uint ID_SOLDIER_ELEMENT       = 504000u;
    public const uint ID_SOLDIER_HARPY         = 505000u;
    public const uint ID_SOLDIER_KNIGHT        = 506000u;
    public const uint ID_SOLDIER_DRAGON        = 507000u;
    public const uint ID_DARK_SOLDIER_FIGHTER      = 508000u;
    public const uint ID_DARK_SOLDIER_ARCHER       = 509000u;
    public const uint ID_DARK_SOLDIER_GHOUL        = 510000u;
    public const uint ID_DARK_SOLDIER_BAT          = 511000u;
    public const uint ID_DARK_SOLDIER_MAGE         = 512000u;
    public const uint ID_DARK_SOLDIER_DRAGON       = 513000u;

    ///////////////////// ロード /////////////////////
    public const uint ID_LORD_FENNEL          = 600000u;
    public const uint ID_LORD_LEMLUS          = 601000u;
    public const uint ID_LORD_FRAGA           = 602000u;
    public const uint ID_LORD_NELFY           = 603000u;
    public const uint ID_LORD_LUKO            = 604000u;
    public const uint ID_LORD_KYZER           = 605000u;
    public const uint ID_LORD_DIDI            = 606000u;
    public const uint ID_LORD_DAVIN           = 607000u;
    public const uint ID_LORD_ALON            = 608000u;
    public const uint ID_LORD_FORD            = 609000u;
    public const uint ID_LORD_RYZAC           = 610000u;
    public const uint ID_LORD_RYUKI           = 611000u;
    public const uint ID_LORD_MERRILL         = 612000u;
    public const uint ID_LORD_MIGHORN         = 613000u;
    public const uint ID_LORD_TSUBAKI         = 614000u;

    ///////////////////// 闇ロード /////////////////////
    public const uint ID_DARK_LORD_FENNEL          = 650000u;
    /// <summary>
    /// Each dark lord id is the matching player lord id plus 50000. For example, Lemlus 601000
    /// becomes 651000.
    /// </summary>
    public const uint ID_DARK_LORD_LEMLUS          = 651000u;
    public const uint ID_DARK_LORD_FRAGA           = 652000u;
    public const uint ID_DARK_LORD_NELFY           = 653000u;
    public const uint ID_DARK_LORD_LUKO            = 654000u;
    public const uint ID_DARK_LORD_KYZER           = 655000u;
    public const uint ID_DARK_LORD_DIDI            = 656000u;
    public const uint ID_DARK_LORD_DAVIN           = 657000u;
    public const uint ID_DARK_LORD_ALON            = 658000u;
    public const uint ID_DARK_LORD_FORD            = 659000u;
    public const uint ID_DARK_LORD_RYZAC           = 660000u;
    public const uint ID_DARK_LORD_RYUKI           = 661000u;
    public const uint ID_DARK_LORD_MERRILL         = 662000u; 
    public const uint ID_DARK_LORD_MIGHORN         = 663000u; 
    public const uint ID_DARK_LORD_TSUBAKI         = 664000u; 

    ///////////////////// トラップ /////////////////////
    public const uint ID_TRAP_BOMB                 = 400000u;       // バンバム
    public const uint ID_TRAP_BOMB_BIG             = 401000u;       // バンバムビッグ
    public const uint ID_TRAP_STAN                 = 402000u;       // マヒ
    public const uint ID_TRAP_FIRE                 = 403000u;       // 炎
    public const uint ID_TRAP_ICE                  = 404000u;       // 凍結
    public const uint ID_TRAP_BLOW                 = 405000u;       // 爆風
    public const uint ID_TRAP_CONFUSE              = 406000u;       // 幻惑
    public const uint ID_TRAP_PRISON               = 407000u;       // 監獄
    public const uint ID_TRAP_TESRA                = 408000u;       // テスラ
    public const uint ID_TRAP_MARKING              = 409000u;       // 穴熊チン
    public const uint ID_TRAP_DECOY                = 410000u;       // 囮
    public const uint ID_TRAP_DEF_CIRCLE           = 411000u;       // デフサークル
    public const uint ID_TRAP_SLOW_CIRCLE          = 412000u;       // スロウサークル
    public const uint ID_TRAP_POWER_CIRCLE         = 413000u;       // パワーサークル
    public const uint ID_TRAP_WARP                 = 414000u;       // ワープ
    public const uint ID_TRAP_DUMMY_FENCE          = 415000u;       // 柵影
    public const uint ID_TRAP_CALL_UP              = 416000u;       // 人集め

    ///////////////////// 宝箱景品 /////////////////////
    public const uint ID_PRESENT_MATERIA       = 920000u;       // マテリア
    public const uint ID_PRESENT_ORB           = 920100u;       // オーブ
    public const uint ID_PRESENT_CRYSTAL       = 920200u;       // クリスタル

    ///////////////////// 決済用アイテム /////////////////////
    public const uint ID_SHOP_RUNECASE         = 900800u;       // クリスタル

    ///////////////////// ユニオン創建費用 /////////////////////
    public const uint ID_UNION_CREATION_COST = 950000u;

    /// <summary>
    /// Name-to-id map shared by all callers. It stays null until OnLoad runs, and until then
    /// GetIdByName throws a NullReferenceException.
    /// </summary>
    public static Dictionary<string, uint> idByNameLwf;
    /// <summary>
    /// Builds a new dictionary on every call, so rows no longer in All also disappear from the map.
    /// </summary>
    public override void OnLoad()
    {
        idByNameLwf = new Dictionary<string, uint>();
        foreach(Element master in All)
        {
            // Uses indexer assignment rather than Add, so a duplicate NameLwf keeps the id of the
            // last row enumerated instead of throwing.
            idByNameLwf[master.NameLwf] = master.Id;
        }
    }

    /// <summary>
    /// Returns the second '_'-separated segment. For example, "player_Fighter" gives "Fighter",
    /// "a_b_c" gives "b", and a name with no underscore gives null.
    /// </summary>
    public static string GetSoldierIconName(string nameLwf)
    {
        string[] splited = nameLwf.Split('_');  // nameLwf: player_Fighter
        if (splited.Length >1 )
        {
            return splited[1];
        }
        return null;
    }

    /// <summary>
    /// True for any existing row whose Type is not NON_FIELD_OBJECT. A missing id logs an error and
    /// also returns false.
    /// </summary>
    public static bool IsFieldObject(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return false;
        }

        return !(fieldObjectData.Type == ObjectType.NON_FIELD_OBJECT);
    }

    /// <summary>
    /// The palace counts as a resource facility alongside RESOURCE_FACILITY rows.
    /// GENERAL_RESOURCE_FACILITY rows are not included.
    /// </summary>
    public static bool IsResourceFacility(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return false;
        }

        // 宮殿は精密には資源施設ではない。
        if (fieldObjectData.Type == ObjectType.RESOURCE_FACILITY ||
            fieldObjectData.Id == ID_PALACE)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Delegates to Element.IsTrap after the lookup, so only the TRAP type qualifies.
    /// </summary>
    public static bool IsTrap(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return false;
        }

        return fieldObjectData.IsTrap();
    }

    /// <summary>
    /// Unlike IsTrap, a missing id returns false here without logging, and IsTypeFence behaves the
    /// same way.
    /// </summary>
    public static bool IsLord(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            return false;
        }

        return fieldObjectData.IsLord();
    }

    /// <summary>
    /// Gives the same result as Element.IsDecorationObject, and also logs an error when the id is
    /// missing.
    /// </summary>
    public static bool IsDeco(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with filedObjectId = " + fieldObjectId);
            return false;
        }

        if (fieldObjectData.Type == ObjectType.DECORATION_OBJECT)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A missing id gives string.Empty, not null. Passing that result to GetSoldierIconName splits
    /// it into one empty segment and returns null rather than throwing.
    /// </summary>
    public static string GetLwfNameById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return string.Empty;
        }

        return fieldObjectData.NameLwf;
    }

    /// <summary>
    /// GetNameById, GetDescriptionById, GetValueById and GetLayerById log only a warning for a
    /// missing id, and each returns 0.
    /// </summary>
    public static uint GetNameById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogWarning("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return 0u;
        }

        return fieldObjectData.Name;
    }

    public static uint GetDescriptionById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogWarning("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return 0u;
        }

        return fieldObjectData.Description;
    }

    /// <summary>
    /// A missing id returns NON_FIELD_OBJECT, the same type that IsFieldObject rejects, so an
    /// unknown id fails any check for a real field type.
    /// </summary>
    public static ObjectType GetObjectTypeById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return ObjectType.NON_FIELD_OBJECT;
        }

        return fieldObjectData.Type;
    }

    public static byte GetTypeSpecificById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return 0;
        }

        return fieldObjectData.TypeSpecific;
    }

    public static byte GetSizeById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return 0;
        }

        return fieldObjectData.Size;
    }

    public static ushort GetValueById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogWarning("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return 0;
        }

        return fieldObjectData.Value;
    }

    public static byte GetLayerById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogWarning("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return 0;
        }

        return fieldObjectData.Layer;
    }

    /// <summary>
    /// (Attribute)0ul has no bit set, so a mask test for any single flag on a missing id is false.
    /// </summary>
    public static Attribute GetAttributeById(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            ErrorEngine.LogError("MasterFieldObject: Data Not Found with fieldObjectId = " + fieldObjectId);
            return (Attribute)0ul;
        }

        return fieldObjectData.Attribute;
    }

    /// <summary>
    /// Matches only FENCE_FACILITY. A missing id returns false silently, with nothing logged.
    /// </summary>
    public static bool IsTypeFence(uint fieldObjectId)
    {
        Element fieldObjectData = Get(fieldObjectId);
        if (fieldObjectData == null)
        {
            return false;
        }

        return fieldObjectData.Type == ObjectType.FENCE_FACILITY;
    }

    /// <summary>
    /// Builds a new list of the rows whose Type equals type, in All's order. The filter works by
    /// exclusion: a row for which it returns true is skipped, and a null filter keeps every row of
    /// that type.
    /// </summary>
    private static List<Element> GetListByType(
        ObjectType type,
        Func<Element, bool> filter = null)
    {
        List<Element> ret = new List<Element>();

        foreach (Element master in All)
        {
            // The filter runs before the type test, so it is called on rows of every type, not
            // only the requested one.
            if (filter != null && filter(master))
            {
                continue;
            }

            if (master.Type == type)
            {
                ret.Add(master);
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns every SOLDIER row, dark ones included, because no filter is passed.
    /// </summary>
    public static List<Element> GetSoldierList()
    {
        return GetListByType(ObjectType.SOLDIER);
    }

    /// <summary>
    /// An exact, case-sensitive lookup in idByNameLwf. An unknown name throws ArgumentException
    /// instead of returning 0.
    /// </summary>
    public static uint GetIdByName(string nameLwf)
    {
        uint id = 0;

        if (!idByNameLwf.TryGetValue(nameLwf, out id))
        {
            throw new ArgumentException("Invalid name " + nameLwf);
        }

        return id;
    }

    /// <summary>
    /// Returns every LORD row, player and dark alike.
    /// </summary>
    public static List<Element> GetLordList()
    {
        return GetListByType(ObjectType.LORD);
    }

    /// <summary>
    /// Keeps only dark lords: the filter drops each lord whose NameLwf does not start with "dark".
    /// </summary>
    public static List<Element> GetDarkLordList()
    {
        return GetListByType(
            ObjectType.LORD,
            master => {
                return !master.NameLwf.StartsWith("dark");
            });
    }

    /// <summary>
    /// The reverse of GetDarkLordList: lords whose NameLwf starts with "dark" are dropped, and all
    /// other lords remain.
    /// </summary>
    public static List<Element> GetPlayerLordList()
    {
        return GetListByType(
            ObjectType.LORD,
            master => {
                return master.NameLwf.StartsWith("dark")==true;
            }
        );
    }

    /// <summary>
    /// Drops soldiers whose NameLwf starts with "dark", leaving the rest of the rows that
    /// GetSoldierList would return.
    /// </summary>
    public static List<Element> GetPlayerSoldierList()
    {
        return GetListByType(
            ObjectType.SOLDIER,
            master => {
                return master.NameLwf.StartsWith("dark");
            }
        );
    }
}
}
