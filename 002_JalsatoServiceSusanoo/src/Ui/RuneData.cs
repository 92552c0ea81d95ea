/*
 * Holds the data the UI shows for runes, shop items and building-menu buttons, and orders runes
 * for lists. RuneData, RuneSortData, TreasureRuneData and ItemData are built from a
 * Dictionary<string, object> and read its values with explicit casts, so a missing required key
 * throws KeyNotFoundException and a value boxed as another type throws InvalidCastException.
 * RuneData implements IComparable: CompareTo takes the condition stored on the instance being
 * compared and passes it to GetSortOffset. GetSortOffset puts favorites first, then orders by the
 * chosen key, then breaks ties by player rune id. Set the condition on the runes with
 * setRuneSortCondition before any sort that relies on IComparable. BuildButtonType is a fixed set
 * of shared button descriptors plus string constants equal to their names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalsato.Service.Susanoo.UserData;
using Rune = Jalsato.Service.Susanoo.UserData.Player.Rune;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// One rune as shown in lists, wrapping the player's Rune and the display values around it. Its
	/// sort position comes from the condition set on the instance through setRuneSortCondition.
	/// Runes sorted together should share one condition, or the result depends on which element
	/// happens to be the left operand.
	/// </summary>
	public class RuneData : IComparable
	{

		/// <summary>
		/// The player rune this data wraps; its player_rune_id is the identity used by isSameRune
		/// and the final tie-break in every sort condition.
		/// </summary>
		private Rune _rune;
		private int _id;
		private string _name;
		private string _jName;
		/// <summary>
		/// No sort condition reads this; it is only stored and returned.
		/// </summary>
		private int _date;
		private int _strength;
		private int _rare;
		private string _rareName;
		private int _numUsable;
		private int _numMaxUsable;
		private ListEx<RuneEffectData> _effects;
		private int _numSell;
		private string _numSellType;
		private int _numRepair;
		private string _numRepairType;
		private bool _isEnoughRepair;
		private string _equipLordName;
		private bool _isEquip;
		private bool _isNew;
		private bool _isRepair;
		private int _repairTime;
		private string _exp;
		private bool _isFavorite;

		/// <summary>
		/// Arguments are matched by position, and repairTime comes before numRepairType here,
		/// unlike the field order above.
		/// </summary>
		public RuneData(Rune rune, int id, string equipLordName, string name, string jName, int strength, int rare, string rareName, int numUsable, int numMaxUsable, int numSell, string numSellType, int numRepair, int repairTime, string numRepairType, bool isEnoughRepair, bool isEquip, bool isNew, bool isRepair, bool isFavorite, string exp, ListEx<RuneEffectData> effects)
		{
			this._rune = rune;
			this._id = id;
			this._name = name;
			this._jName = jName;
			// This constructor has no date argument, so getDate reports 0 until setDate runs.
			this._date = 0;
			this._strength = strength;
			this._rare = rare;
			this._rareName = rareName;
			this._numUsable = numUsable;
			this._numMaxUsable = numMaxUsable;
			this._effects = effects;
			this._numSell = numSell;
			this._numRepair = numRepair;
			this._equipLordName = equipLordName;
			this._isEquip = isEquip;
			this._exp = exp;
			this._isNew = isNew;
			this._isRepair = isRepair;
			this._repairTime = repairTime;
			this._isFavorite = isFavorite;
			this._numSellType = numSellType;
			this._numRepairType = numRepairType;
			this._isEnoughRepair = isEnoughRepair;
		}

		/// <summary>
		/// Reads every field from a dictionary keyed by the field name without its underscore. All
		/// 23 keys, including "date", must be present.
		/// </summary>
		public RuneData(object obj)
		{
			// If obj is not a Dictionary<string, object>, this cast throws InvalidCastException.
			// If obj is null the cast passes and the first lookup throws NullReferenceException.
			Dictionary<string, object> dictionary = (Dictionary<string, object>)obj;
			this._rune = (Rune)dictionary["rune"];
			this._id = (int)dictionary["id"];
			this._name = (string)dictionary["name"];
			this._jName = (string)dictionary["jName"];
			// Numbers are unboxed with (int), so a value boxed as long or double throws
			// InvalidCastException even when it would fit. The (bool) entries below need a boxed
			// bool in the same way.
			this._date = (int)dictionary["date"];
			this._strength = (int)dictionary["strength"];
			this._rare = (int)dictionary["rare"];
			this._rareName = (string)dictionary["rareName"];
			this._numUsable = (int)dictionary["numUsable"];
			this._numMaxUsable = (int)dictionary["numMaxUsable"];
			this._effects = (ListEx<RuneEffectData>)dictionary["effects"];
			this._numSell = (int)dictionary["numSell"];
			this._numRepair = (int)dictionary["numRepair"];
			this._equipLordName = (string)dictionary["equipLordName"];
			this._isEquip = (bool)dictionary["isEquip"];
			this._exp = (string)dictionary["exp"];
			this._isNew = (bool)dictionary["isNew"];
			this._isRepair = (bool)dictionary["isRepair"];
			this._repairTime = (int)dictionary["repairTime"];
			this._isFavorite = (bool)dictionary["isFavorite"];
			this._numSellType = (string)dictionary["numSellType"];
			this._numRepairType = (string)dictionary["numRepairType"];
			this._isEnoughRepair = (bool)dictionary["isEnoughRepair"];
		}

		public Rune PlayerRune
		{
			get { return this._rune; }
		}

		/// <summary>
		/// Identity is judged by player_rune_id alone, so two RuneData with different display
		/// values still match if their runes share an id.
		/// </summary>
		public bool isSameRune(ulong player_rune_id)
		{
			return _rune.player_rune_id == player_rune_id;
		}
		
		public bool isSameRune(RuneData rune)
		{
			// A null argument simply does not match; otherwise the other rune's id is compared
			// through the overload above.
			if (rune == null) return false;

			return isSameRune(rune.getPlayerRuneId());
		}
		
		/// <summary>
		/// Returns the same id isSameRune compares; the sort tie-breaks read it through getRune
		/// instead.
		/// </summary>
		public ulong getPlayerRuneId()
		{
			return _rune.player_rune_id;
		}

		/// <summary>
		/// Uses this instance's _sortCondition, not the argument's. obj must be a RuneData or the
		/// cast throws InvalidCastException, and a null obj fails inside SortFavorite with
		/// NullReferenceException. A negative result places this before obj.
		/// </summary>
		public int CompareTo(object obj)
		{
			return GetSortOffset(this, (RuneData)obj, _sortCondition);
		}

	/**
	 * リストの並び替え条件を指定
	 * @param condition
	 */

		private RuneSortCondition.Condition _sortCondition;

		/// <summary>
		/// Stores the condition CompareTo will use. Until this is called the field holds 0, which
		/// matches no Condition member, so GetSortOffset takes its default branch and sorts by
		/// player rune id descending.
		/// </summary>
		public void setRuneSortCondition(RuneSortCondition.Condition condition)
		{
			_sortCondition = condition;
		}

	/**
	 * 並び替える時の差の値を取得
	 * 
	 * @param rune
	 * @param compRune
	 * @param type
	 * @return
	 */

		public int GetSortOffset(RuneData rune, RuneData compRune, RuneSortCondition.Condition condition)
		{
			// Returns a negative number when rune sorts before compRune, a positive one when
			// after, and 0 when tied. It reads only its parameters, so any instance can compare
			// any two runes.
			int offset = 0;

			// Favorites are split out first under every condition, so a favorite always precedes a
			// non-favorite whatever the chosen key. The condition is consulted only when both
			// runes or neither are favorites.
			offset = SortFavorite(rune, compRune);

			if(offset == 0) {
				switch (condition)
				{
					case RuneSortCondition.Condition.RARE_U:        // レアリティ(昇順)
						// Plain difference of rarities: rarity 3 against rarity 5 gives -2, so the
						// rarity-3 rune comes first. Equal rarities fall through to the ascending
						// id tie-break, so the order stays fixed.
						offset = rune.getRare() - compRune.getRare();
						
						if(offset == 0) {
							offset = SortPlayerRuneID_U(rune, compRune);
						}
						
						break;
					// Operands are swapped for descending order: rarity 3 against rarity 5 gives
					// 2, so the rarity-5 rune comes first. Ties use descending id, matching the
					// direction of the main key.
					case RuneSortCondition.Condition.RARE_D:        // レアリティ(降順)
						offset = compRune.getRare() - rune.getRare();
						
						if(offset == 0) {
							offset = SortPlayerRuneID_D(rune, compRune);
						}
						
						break;
					// Same pattern as rarity, keyed on getNumUsable: 4 usable against 1 usable
					// gives 3, so the rune with 1 comes first.
					case RuneSortCondition.Condition.QUANTITY_U:    // 保持数(昇順)
						offset = rune.getNumUsable() - compRune.getNumUsable();
						
						if(offset == 0) {
							offset = SortPlayerRuneID_U(rune, compRune);
						}
						
						break;
					case RuneSortCondition.Condition.QUANTITY_D:    // 保持数(降順)
						offset = compRune.getNumUsable() - rune.getNumUsable();
						
						if(offset == 0) {
							offset = SortPlayerRuneID_D(rune, compRune);
						}
						
						break;
					// ID_U uses the id alone, with no further tie-break; a 0 here means both runes
					// carry the same id.
					case RuneSortCondition.Condition.ID_U:          // 入手順(昇順)
						offset = SortPlayerRuneID_U(rune, compRune);
						break;
					// ID_D lands here, as does any value not listed, including the 0 an unset
					// condition holds.
					default:                                        // 入手順(降順)
						offset = SortPlayerRuneID_D(rune, compRune);
						break;
				}

			}

			return offset;
		}

		public int getId()
		{
			return _id;
		}

		public void setId(int value)
		{
			_id = value;
		}

		/**
		 * プレイヤールーンIDの(昇順)
		 * @param rune
		 * @param compRune
		 * @return
		 */
		private int SortPlayerRuneID_U(RuneData rune, RuneData compRune)
		{
			int offset;
			
			// The ulong ids are compared rather than subtracted, because their difference cannot
			// be returned as an int sign. Ids 7 and 9 give -1, so id 7 comes first.
			if(rune.getRune().player_rune_id == compRune.getRune().player_rune_id) {
				offset = 0;
			}
			else if(rune.getRune().player_rune_id > compRune.getRune().player_rune_id) {
				offset = 1;
			}
			else {
				offset = -1;
			}
			
			return offset;
		}
		
		/**
		 * プレイヤールーンIDの(降順)
		 * @param rune
		 * @param compRune
		 * @return
		 */
		private int SortPlayerRuneID_D(RuneData rune, RuneData compRune)
		{
			int offset;
			
			// Signs are reversed from the ascending version: ids 7 and 9 give 1, so id 9 comes
			// first.
			if(rune.getRune().player_rune_id == compRune.getRune().player_rune_id) {
				offset = 0;
			}
			else if(rune.getRune().player_rune_id > compRune.getRune().player_rune_id) {
				offset = -1;
			}
			else {
				offset = 1;
			}
			
			return offset;
		}

		private int SortFavorite(RuneData rune, RuneData compRune)
		{
			int offset;

			// Returns -1 when only rune is a favorite, 1 when only compRune is, and 0 when both or
			// neither are. Favorites therefore sort ahead under ascending and descending
			// conditions alike.
			if (rune.getIsFavorite())
			{
				if (compRune.getIsFavorite())
				{
					offset = 0;
				}
				else
				{
					offset = -1;
				}
			}
			else
			{
				if (compRune.getIsFavorite())
				{
					offset = 1;
				}
				else
				{
					offset = 0;
				}
			}

			return offset;
		}

		public Rune getRune()
		{
			return _rune;
		}

		public string getName()
		{
			 return _name;
		}

		public void setName(string value)
		{
			_name = value;
		}

		public string getJName()
		{
			return _jName;
		}

		public void setJName(string value)
		{
			_jName = value;
		}

		/// <summary>
		/// Returns 0 for an object built by the positional constructor unless setDate has been
		/// called since.
		/// </summary>
		public int getDate()
		{
			return _date;
		}

		public void setDate(int value)
		{
			_date = value;
		}

		public int getStrength()
		{
			return _strength;
		}

		public void setStrength(int value)
		{
			_strength = value;
		}

		public int getRare()
		{
			return _rare;
		}

		public void setRare(int value)
		{
			_rare = value;
		}

		/// <summary>
		/// There is no setter for the rarity name, so changing the rarity through setRare leaves
		/// this text as it was.
		/// </summary>
		public string getRareName()
		{
			return _rareName;
		}

		public int getNumUsable()
		{
			return _numUsable;
		}

		public void setNumUsable(int value)
		{
			_numUsable = value;
		}

		public int getNumMaxUsable()
		{
			return _numMaxUsable;
		}

		public void setNumMaxUsable(int value)
		{
			_numMaxUsable = value;
		}

		public ListEx<RuneEffectData> getEffects()
		{
			return _effects;
		}

		public void setEffects(ListEx<RuneEffectData> value)
		{
			_effects = value;
		}

		public int getNumSell()
		{
			return _numSell;
		}

		public void setNumSell(int value)
		{
			_numSell = value;
		}

		public string getNumSellType()
		{
			return _numSellType;
		}

		public void setNumSellType(string value)
		{
			_numSellType = value;
		}

		public int getNumRepair()
		{
			return _numRepair;
		}

		public void setNumRepair(int value)
		{
			_numRepair = value;
		}

		public string getEquipLordName()
		{
			return _equipLordName;
		}

		public void setEquipLordName(string value)
		{
			_equipLordName = value;
		}

		public string getNumRepairType()
		{
			return _numRepairType;
		}

		public void setNumRepairType(string value)
		{
			_numRepairType = value;
		}

		public bool getIsEnoughRepair()
		{
			return _isEnoughRepair;
		}

		public void setIsEnoughRepair(bool value)
		{
			_isEnoughRepair = value;
		}

		public bool getIsEquip()
		{
			return _isEquip;
		}

		public void setIsEquip(bool value)
		{
			_isEquip = value;
		}

		public bool getIsNew()
		{
			return _isNew;
		}

		public void setIsNew(bool value)
		{
			_isNew = value;
		}

		public bool getIsRepair()
		{
			return _isRepair;
		}

		public void setIsRepair(bool value)
		{
			_isRepair = value;
		}

		public int getRepairTime()
		{
			return _repairTime;
		}

		public void setRepairTime(int value)
		{
			_repairTime = value;
		}

		public string getExp()
		{
			return _exp;
		}

		public void setExp(string value)
		{
			_exp = value;
		}

		/// <summary>
		/// This flag outranks every sort condition in GetSortOffset. Changing it moves the rune in
		/// a list only once the list is sorted again.
		/// </summary>
		public bool getIsFavorite()
		{
			return _isFavorite;
		}

		public void setIsFavorite(bool value)
		{
			_isFavorite = value;
		}
	}

/// <summary>
/// Sort keys for rune lists: each pair gives an ascending (_U) and a descending (_D) order over
/// player rune id, rarity or usable count, as handled in RuneData.GetSortOffset.
/// </summary>
public class RuneSortCondition {

		/**
		 * 並び替えの対象
		 * @param condition
		 */
		public enum Condition : uint
		{
			ID_U		= 20000000,
			ID_D		= 20000001,
			RARE_U		= 20000002,
			RARE_D		= 20000003,
			QUANTITY_U	= 20000004,
			QUANTITY_D	= 20000005
		};

		/// <summary>
		/// Looks up the display label by passing the numeric value of the condition to
		/// MasterText.GetText.
		/// </summary>
		public static string GetTextRuneSortCondition(Condition condition, int lang = 0)
		{
			return MasterText.GetText((uint) condition);
		}
				
	}

/// <summary>
/// One sort option read from a dictionary; its choice and order values can be compared with the
/// CHOICE_ and ORDER_ strings below.
/// </summary>
internal class RuneSortData
	{
		private int _id;
		private string _title;
		private string _choice;
		private string _order;

		/// <summary>
		/// Requires the keys "id", "title", "choice" and "order". "id" must hold a boxed int and
		/// the others strings or null, or the casts throw InvalidCastException.
		/// </summary>
		public RuneSortData(object obj)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>)obj;
			this._id = (int)dictionary["id"];
			this._title = (string)dictionary["title"];
			this._choice = (string)dictionary["choice"];
			this._order = (string)dictionary["order"];
		}

		public static string CHOICE_DATE = "date";
		public static string CHOICE_STRENGTH = "strength";
		public static string CHOICE_RARE = "rare";
		public static string CHOICE_NUMUSABLE = "numUsable";
		public static string CHOICE_NUMSELL = "numSell";
		public static string ORDER_ASCENDING = "ascending";
		public static string ORDER_DESCENDING = "descending";
/// <summary>
/// _id is stored as an int and widened to float on return, while setId still takes an int.
/// </summary>
public float getId()
		{
			return _id;
		}

		public void setId(int value)
		{
			_id = value;
		}

		public string getTitle()
		{
			return _title;
		}

		public void setTitle(string value)
		{
			_title = value;
		}

		public string getChoice()
		{
			return _choice;
		}

		public void setChoice(string value)
		{
			_choice = value;
		}

		public string getOrder()
		{
			return _order;
		}

		public void setOrder(string value)
		{
			_order = value;
		}
	}
	

	/// <summary>
	/// A rune offered as a treasure prize, with its odds and two flags, all filled from a
	/// dictionary.
	/// </summary>
	public class TreasureRuneData
	{
		public float numOdds;
		public bool isSettled;
		public bool isPrize;
		private RuneData runeData;

		/// <summary>
		/// The "runeData" entry must already be a RuneData object; it is cast and kept, not built
		/// from a nested dictionary.
		/// </summary>
		public TreasureRuneData(object obj)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>)obj;
			this.runeData = (RuneData)dictionary["runeData"];
			// The unboxing (float) cast needs a boxed float; a boxed double or int throws
			// InvalidCastException.
			this.numOdds = (float)dictionary["numOdds"];
			this.isSettled = (bool)dictionary["isSettled"];
			this.isPrize = (bool)dictionary["isPrize"];
		}

	/**
	 *  ルーンデータを取得
	 *  @return RuneData
	 *  
	 */

		public RuneData GetRuneData()
		{
			// Returns the RuneData taken at construction; there is no setter.
			return this.runeData;
		}
	}
	/// <summary>
	/// A shop or build item read from a dictionary, with a numeric category that the Is...
	/// predicates below test.
	/// </summary>
	public class ItemData
	{

		private uint _id;
		
		private string _type;
		
		private string _label;
		
		private string _name;
			
		private int _time;
		
		private int _buildNum;
		
		private int _maxBuildNum;
		
		private int _price;
		
		private string _info;

		private int _category;

		private int _gemNum;

		private int _gemBuyNum;

		private int _gemPresentNum;

		private int _unlockType;

		private int _unlockValue;

		/// <summary>
		/// Only "id", "type", "label" and "name" are required. Each other key is read only if
		/// present, so a missing one leaves its field at 0, or null for info.
		/// </summary>
		public ItemData(object obj)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>) obj;
			
			// The id is unboxed as uint, so the dictionary must hold a boxed uint; a boxed int,
			// even a positive one, throws InvalidCastException.
			_id		= (uint)	dictionary["id"];
			_type	= (string)	dictionary["type"];
			_label	= (string)	dictionary["label"];
			_name	= (string)	dictionary["name"];
			
			// ContainsKey guards only against a missing key; a present key holding null or a
			// non-int value still throws when unboxed.
			if(dictionary.ContainsKey("time")) {
				_time		= (int)dictionary["time"];
			}
			if(dictionary.ContainsKey("buildNum")) {
				_buildNum	= (int)dictionary["buildNum"];
			}
			if(dictionary.ContainsKey("maxBuildNum")) {
				_maxBuildNum	= (int)dictionary["maxBuildNum"];
			}
			if(dictionary.ContainsKey("price")) {
				_price	= (int)dictionary["price"];
			}
			if(dictionary.ContainsKey("info")) {
				_info = (string)dictionary["info"];
			}
			if(dictionary.ContainsKey("category")) {
				_category = (int)dictionary["category"];
			}
			if(dictionary.ContainsKey("gemNum")) {
				_gemNum = (int)dictionary["gemNum"];
			}
			if(dictionary.ContainsKey("gemBuyNum")) {
				_gemBuyNum = (int)dictionary["gemBuyNum"];
			}
			if(dictionary.ContainsKey("gemPresentNum")) {
				_gemPresentNum = (int)dictionary["gemPresentNum"];
			}
			// These two keys are spelled in snake_case, unlike the camelCase keys above. A
			// camelCase "unlockType" would be skipped without error and leave the field at 0.
			if(dictionary.ContainsKey("unlock_type")) {
				_unlockType = (int)dictionary["unlock_type"];
			}
			if(dictionary.ContainsKey("unlock_value")) {
				_unlockValue = (int)dictionary["unlock_value"];
			}			
		}


		public uint getId()
		{
			return _id;
		}

		public string getType()
		{
			return _type;
		}

		public string getLabel()
		{
			return _label;
		}

		public string getName()
		{
			return _name;
		}

		public int getTime()
		{
			return _time;
		}

		public int getBuildNum()
		{
			return _buildNum;
		}

		public int getMaxBuildNum()
		{
			return _maxBuildNum;
		}

		public int getPrice()
		{
			return _price;
		}

		public void setPrice(int price)
		{
			_price = price;
		}

		public string getInfo()
		{
			return _info;
		}

		public void setInfo(string info)
		{
			_info = info;
		}

		public int getCategory()
		{
			return _category;
		}

		public int getGemNum()
		{
			return _gemNum;
		}

		public int getUnlockType()
		{
			return _unlockType;
		}

		public int getUnlockValue()
		{
			return _unlockValue;
		}

		public int getGemBuyNum()
		{
			return _gemBuyNum;
		}

		public int getGemPresentNum()
		{
			return _gemPresentNum;
		}

		/**
		 * カテゴリが「宝」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsTreasure()
		{
			// Category 0 is also the value left when "category" is absent, so an item read without
			// that key reports true here.
			return _category == 0;
		}

		/**
		 * カテゴリが「ロード」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsLord()
		{
			return _category == 1;
		}

		/**
		 * カテゴリが「部隊」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsArmy()
		{
			return _category == 2;
		}

		/**
		 * カテゴリが「資源」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsResource()
		{
			return _category == 3;
		}

		/**
		 * カテゴリが「防衛」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsDefense()
		{
			return _category == 4;
		}

		/**
		 * カテゴリが「施設」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsOthers()
		{
			return _category == 5;
		}

		/**
		 * カテゴリが「錬金」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsAlchemist()
		{
			return _category == 6;
		}

		/**
		 * カテゴリが「シールド」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsShield()
		{
			return _category == 7;
		}

		/**
		 * カテゴリが「ルーンケース」である事を判定する
		 * @return Boolean
		 * 
		 */
		public Boolean IsRuneCase()
		{
			// The predicates cover categories 0 through 8, one each; any other category value
			// makes all of them return false.
			return _category == 8;
		}
	}

/// <summary>
/// Building-menu button descriptors: each shared static instance carries a linkage, a name and a
/// text label. Labels repeat across instances (INFO and INFO_DESTROYED_UNION_FLAG, REMOVE and
/// REMOVE_NO_RESOURCE, SELL_MATERIA and SELL_ORB), so buttons should be told apart by name or
/// linkage.
/// </summary>
internal class BuildButtonType
    {
        /**
         * 情報
         * @return 
         * 
         */
        public static BuildButtonType INFO =
            new BuildButtonType("_buildingMenu__btn_btnInfo",
                "btnBuildingMenuInfo", "情報");

        /**
         * アップグレード
         * @return 
         * 
         */
        public static BuildButtonType UPGRADE =
            new BuildButtonType("_buildingMenu__btn_btnUpdate",
                "btnBuildingMenuUpdate", "アップグレード");

        /**
         * キャンセル
         * @return 
         * 
         */
        public static BuildButtonType CANCEL =
            new BuildButtonType("_buildingMenu__btn_btnCancelUpdate",
                "btnBuildingMenuCancelUpdate", "キャンセル");

        /**
         * 今すぐ完成
         * @return 
         * 
         */
        public static BuildButtonType USE_GEM =
            new BuildButtonType("_buildingMenu__btn_btnUseGem",
                "btnBuildingMenuUseGem", "今すぐ完成");

        /**
         * 素材回収
         * @return 
         * 
         */
        public static BuildButtonType GET_MATERIA =
            new BuildButtonType("_buildingMenu__btn_btnGetMateria",
                "btnBuildingMenuGetMateria", "回収");

        /**
         * 素材売却
         * @return 
         * 
         */
        public static BuildButtonType SELL_MATERIA =
            new BuildButtonType("_buildingMenu__btn_btnSellMateria",
                "btnBuildingMenuSellMateria", "売却");
                
        /**
         * 兵士生成
         * @return 
         * 
         */
        public static BuildButtonType SOLDIER_MAKE =
            new BuildButtonType("_buildingMenu__btn_btnSoldierMake",
                "btnBuildingMenuSoldierMake", "兵士生成");
                
        /**
         * 訓練
         * @return 
         * 
         */
        public static BuildButtonType TRAINING =
            new BuildButtonType("_buildingMenu__btn_btnTraining",
                "btnBuildingMenuTraining", "訓練");

        /**
         * ロードレベルアップ
         * @return 
         * 
         */
        public static BuildButtonType LORD_LEVELUP =
            new BuildButtonType("_buildingMenu__btn_btnLordLevelUp",
                "btnBuildingMenuLordLevelUp", "レベルアップ");

        /**
         * ロードスキル
         * @return 
         * 
         */
        public static BuildButtonType LORD_SKILL =
            new BuildButtonType("_buildingMenu__btn_btnLordSkill",
                "btnBuildingMenuLordSkill", "スキル選択");

        /**
         * ロード変更
         * @return 
         * 
         */
        public static BuildButtonType LORD_CHANGE =
            new BuildButtonType("_buildingMenu__btn_btnLordChange",
                "btnBuildingMenuLordChange", "ロード変更");

        /**
         * ルーン修理
         * @return 
         * 
         */
        public static BuildButtonType RUNE_REPAIR =
            new BuildButtonType("_buildingMenu__btn_btnRuneRepair",
                "btnBuildingMenuRuneRepair", "ルーン修理");

        /**
         * 撤去
         * @return 
         * 
         */
        public static BuildButtonType REMOVE =
            new BuildButtonType("_buildingMenu__btn_btnRemove",
                "btnBuildingMenuRemove", "撤去");

        /**
         * 一列
         * @return 
         * 
         */
        public static BuildButtonType FENCE_SELECT =
            new BuildButtonType("_buildingMenu__btn_btnFenceSelect",
                "btnBuildingMenuFenceSelect", "一列選択");

        /**
         * 回転
         * @return 
         * 
         */
        public static BuildButtonType FENCE_ROTATE =
            new BuildButtonType("_buildingMenu__btn_btnFenceRotate",
                "btnBuildingMenuFenceRotate", "回転");

        /**
         * 設計図使用
         * @return 
         * 
         */
        public static BuildButtonType PLAN_USE =
            new BuildButtonType("_buildingMenu__btn_btnPlanUse",
                "btnBuildingMenuPlanUse", "設計図使用");
                
        /**
         * 設計図保存
         * @return 
         * 
         */
        public static BuildButtonType PLAN_SAVE =
            new BuildButtonType("_buildingMenu__btn_btnPlanSave",
                "btnBuildingMenuPlanSave", "設計図保存");

        /**
         * ユニオン検索ボタン
         * @return 
         * 
         */
        public static BuildButtonType UNION_SEARCH =
            new BuildButtonType("_buildingMenu__btn_btnUnionSearch",
                "btnBuildingMenuUnionSearch", "ユニオン検索");

        /**
         * 兵士要請
         * @return 
         * 
         */
        public static BuildButtonType SOLDIER_REQUEST =
            new BuildButtonType("_buildingMenu__btn_btnSoldierRequest",
                "btnBuildingMenuSoldierRequest", "兵士要請");

        /**
         * ユニオン詳細表示
         * @return 
         * 
         */
        public static BuildButtonType UNION_DETAIL =
            new BuildButtonType("_buildingMenu__btn_btnUnionDetail",
                "btnBuildingMenuUnionDetail", "ユニオン詳細");
        
        /**
         * ユニオンフラッグ修理
         * @return 
         * 
         */
        public static BuildButtonType DESTROYED_UNION_FLAG_REPAIR =
            new BuildButtonType("_buildingMenu__btn_btnRepair",
                "btnBuildingMenuRepair", "ユニオンフラッグ修理");

        /**
         * 装填
         * @return 
         * 
         */
        public static BuildButtonType RELOAD =
            new BuildButtonType("_buildingMenu__btn_btnReload",
                "btnBuildingMenuReload", "装填");
        
        /**
         * レンジ変更
         * @return 
         * 
         */
        public static BuildButtonType CHANGE_RANGE =
            new BuildButtonType("_buildingMenu__btn_btnChangeRange",
                "btnBuildingMenuChangeRange", "レンジ変更");
        
        /**
         * ルーン装備
         * @return 
         * 
         */
        public static BuildButtonType RUNE_EQUIP =
            new BuildButtonType("_buildingMenu__btn_btnRuneEquip",
                "btnBuildingMenuRuneEquip", "ルーン装備");
        
        /**
         * 全再配置
         * @return 
         * 
         */
        public static BuildButtonType TRAP_ALL_RELOCATE =
            new BuildButtonType("_buildingMenu__btn_btnTrapAllSelect",
                "btnBuildingMenuTrapAllSelect", "全再配置");
        
        /**
         * 再配置
         * @return 
         * 
         */
        public static BuildButtonType TRAP_RELOCATE =
            new BuildButtonType("_buildingMenu__btn_btnTrapRelocate",
                "btnBuildingMenuTrapRelocate", "再配置");
        
        /**
         * ロード回復
         * @return 
         * 
         */
        public static BuildButtonType LORD_RECOVER =
            new BuildButtonType("_buildingMenu__btn_btnLordRecover",
                "btnBuildingMenuLordRecover", "ロード回復");
        
        /**
         * 破壊されたユニオンフラッグの情報
         * @return 
         * 
         */
        public static BuildButtonType INFO_DESTROYED_UNION_FLAG =
            new BuildButtonType("_buildingMenu__btn_btnInfoUnionFlagDestroy",
                "btnBuildingMenuInfoUnionFlagDestroy", "情報");

        /**
         * オーブ売却
         * @return 
         * 
         */
        public static BuildButtonType SELL_ORB =
            new BuildButtonType("_buildingMenu__btn_btnSellOrb",
                "btnBuildingMenuSellOrb", "売却");

        /**
         * 資源不足での撤去
         * @return 
         * 
         */
        public static BuildButtonType REMOVE_NO_RESOURCE =
            new BuildButtonType("_buildingMenu__btn_btnRemoveNoMoney",
                "btnBuildingMenuRemoveNoMoney", "撤去");


        /// <summary>
        /// Compile-time copies of the names of the 30 instances above, one each, usable where a
        /// constant is required, such as a switch case label. Nothing in code ties a constant to
        /// its instance, so renaming one means changing the other by hand.
        /// </summary>
        public const string TYPE_INFO = "btnBuildingMenuInfo";
        public const string TYPE_UPGRADE ="btnBuildingMenuUpdate";
        public const string TYPE_CANCEL = "btnBuildingMenuCancelUpdate";
        public const string TYPE_USE_GEM = "btnBuildingMenuUseGem";
        public const string TYPE_GET_MATERIA = "btnBuildingMenuGetMateria";
        public const string TYPE_SELL_MATERIA = "btnBuildingMenuSellMateria";
        public const string TYPE_SOLDIER_MAKE = "btnBuildingMenuSoldierMake";
        public const string TYPE_TRAINING = "btnBuildingMenuTraining";
        public const string TYPE_LORD_LEVELUP = "btnBuildingMenuLordLevelUp";
        public const string TYPE_LORD_SKILL = "btnBuildingMenuLordSkill";
        public const string TYPE_LORD_CHANGE = "btnBuildingMenuLordChange";
        public const string TYPE_RUNE_REPAIR = "btnBuildingMenuRuneRepair";
        public const string TYPE_REMOVE = "btnBuildingMenuRemove";
        public const string TYPE_FENCE_SELECT = "btnBuildingMenuFenceSelect";
        public const string TYPE_FENCE_ROTATE = "btnBuildingMenuFenceRotate";
        public const string TYPE_PLAN_USE = "btnBuildingMenuPlanUse";
        public const string TYPE_PLAN_SAVE = "btnBuildingMenuPlanSave";
        public const string TYPE_UNION_SEARCH = "btnBuildingMenuUnionSearch";
        public const string TYPE_SOLDIER_REQUEST = "btnBuildingMenuSoldierRequest";
        public const string TYPE_UNION_DETAIL = "btnBuildingMenuUnionDetail";
        public const string TYPE_RELOAD = "btnBuildingMenuReload";
        public const string TYPE_CHANGE_RANGE = "btnBuildingMenuChangeRange";
        public const string TYPE_RUNE_EQUIP = "btnBuildingMenuRuneEquip";
        public const string TYPE_TRAP_ALLRELOCATE = "btnBuildingMenuTrapAllSelect";
        public const string TYPE_TRAP_RELOCATE = "btnBuildingMenuTrapRelocate";
        public const string TYPE_LORD_RECOVER = "btnBuildingMenuLordRecover";
        public const string TYPE_DESTROYED_UNION_FLAG_REPAIR= "btnBuildingMenuRepair";
        public const string TYPE_INFO_DESTROYED_UNION_FLAG = "btnBuildingMenuInfoUnionFlagDestroy";
        public const string TYPE_SELL_ORB = "btnBuildingMenuSellOrb";
        public const string TYPE_REMOVE_NO_RESOURCE = "btnBuildingMenuRemoveNoMoney";

        /// <summary>
        /// In every instance above, the linkage is "_buildingMenu__btn_btn" followed by the part of
        /// the name after "btnBuildingMenu". For example, the name "btnBuildingMenuRepair" pairs
        /// with the linkage "_buildingMenu__btn_btnRepair".
        /// </summary>
        private string _linkage;
        private string _name;
        /// <summary>
        /// Holds the third constructor argument, the button text given in each instance above.
        /// </summary>
        private string _exp;

        /// <summary>
        /// Stores the three strings as given, with no check on their form or on any matching TYPE_
        /// constant.
        /// </summary>
        public BuildButtonType(string linkage, string name, string exp)
        {
            _linkage = linkage;
            _name = name;
            _exp = exp;
        }

        public string getLinkage()
        {
            return _linkage;
        }

        /// <summary>
        /// Returns the value the TYPE_ constants repeat, so comparing it against one of them
        /// identifies the button.
        /// </summary>
        public string getName()
        {
            return _name;
        }

        public string getExp()
        {
            return _exp;
        }
	}
}
