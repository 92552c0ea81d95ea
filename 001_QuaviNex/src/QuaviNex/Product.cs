/*
 * Wraps one parsed product entry; product_id is null when the key is missing or not a string.
 */
using System.Collections;

namespace QuaviNex
{
	/// <summary>
	/// A product on sale.
	/// </summary>
	public class Product : PluginObjectBase
	{
		private const string KEY_PRODUCT_ID = "product_id";

		private string mProductId;

		public Product(Hashtable data)
		{
			mJsonData = data;
			mProductId = mJsonData[KEY_PRODUCT_ID] as string;
		}

		public string getProductId()
		{
			return mProductId;
		}
	}
}
