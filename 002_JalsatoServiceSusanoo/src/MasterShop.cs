/*
 * Defines the shop table, keyed by field object, with byte categories from 0 to 8. Category checks
 * go through Get. The list methods copy rows from All and sort them ascending by DisplayOrder, and
 * GetOrder finds a field object's position within its category list.
 */
namespace Jalsato.Service.Susanoo
{
	using System.Collections.Generic;
	using System;

	public class MasterShop : MasterBase<uint, MasterShop, MasterShop.Element>
	{
		public const byte CATEGORY_TREASURE = 0;
		public const byte CATEGORY_LORD = 1;
		public const byte CATEGORY_ARMY = 2;
		public const byte CATEGORY_RESOURCE = 3;
		public const byte CATEGORY_DEFENSE = 4;
		public const byte CATEGORY_OTHERS = 5;
		public const byte CATEGORY_ALCHEMIST = 6;
		public const byte CATEGORY_SHIELD = 7;
		public const byte CATEGORY_RUNECASE = 8;

		public class Element
		{
			public uint MasterFieldObjectId { get; protected set; }
			public byte Category { get; protected set; }
			public ushort DisplayOrder { get; protected set; }
			public string Icon { get; protected set; }
			public string ProductId { get; protected set; }
		}

		/// <summary>
		/// When Get returns null, this logs an error and returns false, so an unknown ID cannot be
		/// told apart from a non-shield by the return value alone.
		/// </summary>
		public static bool IsShield(uint id)
		{
			Element el = Get(id);

			// IDが存在しない
			if (el == null)
			{
				global::Jalsato.Ville.ErrorEngine.LogError("MasterShop: Data Not Found with Id = " + id);
				return false;
			}

			//　盾だったら
			if(el.Category == CATEGORY_SHIELD)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Follows the same null handling as IsShield, but tests for CATEGORY_RUNECASE.
		/// </summary>
		public static bool IsRuneCase(uint id)
		{
			Element el = Get(id);

			// IDが存在しない
			if (el == null)
			{
				global::Jalsato.Ville.ErrorEngine.LogError("MasterShop: Data Not Found with Id = " + id);
				return false;
			}

			//　ルーンケースだったら
			if (el.Category == CATEGORY_RUNECASE)
			{
				return true;
			}

			return false;
		}

		// カテゴリで包まれているelementのリストを返す
		public static List<Element> GetList(byte category)
		{
			// Filters by the exact category byte. An unused category gives an empty list.
			List<Element> ret = new List<Element>();

			foreach (var data in All)
			{
				if (data.Category == category)
				{
					ret.Add(data);
				}
			}

			// 表示順にソートして返す
			ret.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));
			return ret;
		}

		// カテゴリの配列の中にある fieldObjectId が表示の何番目にいるか調べる
		public static int GetOrder(byte category, uint fieldObjectId)
		{
			// Rebuilds and sorts the category list on every call, then returns a zero-based
			// position. For example, with DisplayOrders 3, 5 and 9, the row at 9 returns 2. If the
			// ID is not in that category, the method throws ArgumentException.
			List<Element> list = GetList(category);
			int order = 0;
			foreach (var ele in list)
			{
				if (ele.MasterFieldObjectId == fieldObjectId)
				{
					return order;
				}
				order++;
			}

			throw new ArgumentException(string.Format("no shop data for category {0} and field object id {1}", category, fieldObjectId));
		}

		// 盾で指定したカテゴリのリストを返す
		public static List<Element> GetShieldList()
		{
			return GetList(CATEGORY_SHIELD);
		}

		// すべて返してお店リストを表示する用
		public static List<Element> GetShopList()
		{
			// Includes every row regardless of category, so rows of different categories that
			// share a DisplayOrder have no fixed order among themselves.
			List<Element> ret = new List<Element>();

			foreach (var data in All)
			{
				ret.Add(data);
			}

			// 表示順にソートして返す
			ret.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));
			return ret;
		}
	}
}
