/*
 * Turns the "products" array of the parsed JSON into Product objects in array order. A missing or
 * non-array value leaves the list empty, and getProduct indexes the list directly, so index must
 * be below getProductCount.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuaviNex
{
	/// <summary>
	/// The products on sale.
	/// </summary>
	public class ProductList : PluginObjectBase
	{
		private const string KEY_PRODUCTS = "products";

		private List<Product> mProducts = new List<Product>();

		/// <summary>
		/// An empty list.
		/// </summary>
		public ProductList()
		{
		}

		public ProductList(string json) : base(json)
		{
			ArrayList products = mJsonData[KEY_PRODUCTS] as ArrayList;
			if (products != null)
			{
				foreach (object product in products)
				{
					mProducts.Add(new Product(product as Hashtable));
				}
			}
		}

		public int getProductCount()
		{
			return mProducts.Count;
		}

		public Product getProduct(int index)
		{
			return mProducts[index];
		}
	}
}
