/*
 * Maps store products to master rows by ProductId and picks one product to show per GroupId.
 * GetProcutListToShow walks a ProductList and looks up each product through GetByProductId. It
 * returns pairs of the product's index in that ProductList and its NameLwf.
 */
namespace Jalsato.Service.Susanoo
{
	using System.Collections.Generic;
	using System;
	using QuaviNex;

	public class MasterPurchaseProduct : MasterBase<uint, MasterPurchaseProduct, MasterPurchaseProduct.Element>
	{
		public MasterPurchaseProduct()
		{
		}

		/// <summary>
		/// Linear search. A ProductId with no master row throws ArgumentException, which aborts the
		/// whole GetProcutListToShow call.
		/// </summary>
		private static MasterPurchaseProduct.Element GetByProductId(string productId)
		{
			foreach (var all in All)
			{
				if (productId == all.ProductId)
				{
					return all;
				}
			}
			throw new ArgumentException("invalid product name " + productId);
		}

		public class Element
		{
			public Element()
			{
			}

			public uint Id { get; protected set; }

			public string NameLwf { get; protected set; }

			public string ProductId { get; protected set; }

			public uint DisplayPriority { get; protected set; }

			public uint GroupId { get; protected set; }
		}

		//商品数の予約枚数＝予約Index+1
		//予約Indexを超え来る場合は例外
		private static readonly int RESERVED_PRODUCT_ID_MAX = 10000;

		/// <summary>
		/// 商品の予約Indexと表示名を返す
		/// </summary>
		/// <returns></returns>
		public static List<Tuple<int, string>> GetProcutListToShow(ProductList productList)
		{
			// Keeps, for each GroupId, the row with the lowest DisplayPriority together with its
			// index i. The comparison is strict, so on a tie the earlier index stays. For example,
			// if group 2 has i=0 with priority 5 and i=1 with priority 3, the entry (row, 1) is
			// kept.
			Dictionary<uint, Tuple<MasterPurchaseProduct.Element, int>> groupIdElements = new Dictionary<uint, Tuple<MasterPurchaseProduct.Element, int>>();
			for (int i = 0; i < productList.getProductCount(); ++i)
			{
				Product p = productList.getProduct(i);
				MasterPurchaseProduct.Element element = GetByProductId(p.getProductId());
				MasterPurchaseProduct.Element old = groupIdElements.ContainsKey(element.GroupId) ? groupIdElements[element.GroupId].Item1 : null;
				if (old == null || old.DisplayPriority > element.DisplayPriority)
				{
					//現状のリストでIDかぶりがなかったものに上書きする
					groupIdElements[element.GroupId] = new Tuple<MasterPurchaseProduct.Element, int>(element, i);
				}
				// The check runs after the entry is stored and fires only once i reaches 10001,
				// that is, at the 10002nd product.
				if (i > RESERVED_PRODUCT_ID_MAX)
				{
					throw new ArgumentException("number of product registered is over reservation");
				}
			}
			var ret = new List<Tuple<int, string>>();
			// The output follows Dictionary key enumeration, not DisplayPriority. Item2 is the
			// index into productList.
			foreach (var key in groupIdElements.Keys)
			{
				var e = groupIdElements[key];
				//Portalとのインターフェース上Index情報はProductListの商品番号に合わせる必要がある=Productのリストを渡していいかわからなかったので
				ret.Add(new Tuple<int, string>(e.Item2, e.Item1.NameLwf));
			}
			return ret;
		}
	}
}
