/*
 * Wraps one order record. The string constructor decodes the JSON into mJsonData and copies the
 * purchase id, product id, caution flag, receipt and signature into fields, which the getters
 * return unchanged.
 */
using System.Collections;

namespace QuaviNex
{
	/// <summary>
	/// GG Lコア通信からの注文情報
	/// </summary>
	public class Order : PluginObjectBase
	{
		private const string KEY_PURCHSE_ID = "purchase_id";
		private const string KEY_PRODUCT_ID = "product_id";
		private const string KEY_NEED_CAUTION = "need_caution";
		private const string KEY_RECEIPT = "receipt";
		private const string KEY_SIGNATURE = "signature";
		
		private string mPurchaseId;
		private string mProductId;
        private bool mNeedCaution;
		private string mReceipt;
		private string mSignature;

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public Order() 
		{
			
		}
		/// <summary>
		/// Takes the JSON text of a single order object; a top-level value that is not an object
		/// leaves mJsonData null, so the first lookup throws.
		/// </summary>
		public Order(string json)
		{
			mJsonData = GGLVendor.MiniJSON.JsonDecode(json) as Hashtable;
			
			mPurchaseId = mJsonData[KEY_PURCHSE_ID] as string;
			mProductId = mJsonData[KEY_PRODUCT_ID] as string;
			// The string fields become null when missing, but this cast needs need_caution present
			// as a boolean. A missing key or a value of another type makes the constructor throw.
			mNeedCaution = (bool)mJsonData[KEY_NEED_CAUTION];

            mReceipt = mJsonData[KEY_RECEIPT] as string;
            mSignature = mJsonData[KEY_SIGNATURE] as string;
		}

		/// <summary>
		/// 決済IDを取得
		/// </summary>
		/// <returns>決済ID</returns>
		public string getPurchaseId()
		{
			return mPurchaseId;
		}
		
		/// <summary>
		/// 購入商品IDを取得
		/// </summary>
		/// <returns>購入商品ID</returns>
		public string getProductId()
		{
			return mProductId;
		}

		/// <summary>
		/// 注意フラグを取得
		/// </summary>
		/// <returns>注意フラグ</returns>
		public bool getNeedCaution()
		{
			return mNeedCaution;
		}
		
		/// <summary>
		/// 受信したレシートを取得
		/// </summary>
		/// <returns>受信したレシート</returns>
		public string getReceipt()
		{
			return mReceipt;
		}
		
		/// <summary>
		/// 電子署名を取得
		/// </summary>
		/// <returns>電子署名または空文字列また null</returns>
		public string getSignature()
		{
			return mSignature;
		}
	}
}
