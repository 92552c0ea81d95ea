// Stand-in for the payment plug-in's Java side (net.jalsato.gamelib.ggllibraryunity.UnityPluginPayment): an app store that answers unpaid, replying to GGLReceiver.
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using GGLVendor;
using UnityEngine.Host;

namespace Sdk.Java
{
	public class UnityPluginPayment
	{
		const string RECEIVER = "GGLReceiver";
		// The account's user id: the player id of the server stand-in's starter player.
		const string XUID = "1001";
		const string CODE_NOT_AUTHORIZED = "14";
		const string CODE_CANCELLED = "1";
		const string CODE_NO_UNFINISHED_ORDER = "17000";
		const string CODE_UNSUPPORTED = "2";
		const int AGE_GROUP_ADULT = 3;
		// The store's products: one for each of the game's purchase products (master_purchase_product).
		static readonly string[] PRODUCT_IDS = { "crystal_100" };

		static UnityPluginPayment sInstance;
		static bool sPaid;
		static string sAuthorizeFailure;

		string mApplicationId;
		string mApplicationSecret;
		string mUuid;
		bool mAuthorized;
		string mBirthday = string.Empty;
		// The registered age group: 0 until the user registers his age.
		int mAgeGroup;
		Hashtable mSubmittedOrder;

		public static UnityPluginPayment instance()
		{
			if (sInstance == null) sInstance = new UnityPluginPayment();
			return sInstance;
		}

		/// <summary>
		/// Tests only: lets the store take orders (paid). Nothing in the program or the player calls it.
		/// </summary>
		public static void SetPaid(bool paid)
		{
			sPaid = paid;
		}

		/// <summary>
		/// Tests only: authorize answers FAILED with this code (null: it succeeds again).
		/// </summary>
		public static void SetAuthorizeFailure(string code)
		{
			sAuthorizeFailure = code;
		}

		public void initializePayment(object activity, string applicationId, string applicationSecret, IDictionary config)
		{
			mApplicationId = applicationId;
			mApplicationSecret = applicationSecret;
			if (mUuid == null) mUuid = Guid.NewGuid().ToString();
		}

		public void authorize(string payload)
		{
			if (mUuid == null)
			{
				Fail("payment_initialized", CODE_NOT_AUTHORIZED, "payment is not initialized");
				return;
			}
			if (sAuthorizeFailure != null)
			{
				Fail("payment_initialized", sAuthorizeFailure, "authorization refused");
				return;
			}
			mAuthorized = true;
			Succeed("payment_initialized", new Hashtable());
		}

		public string getUuid() { return mUuid; }
		public bool isAuthorized() { return mAuthorized; }
		public void resetAuthorization() { mAuthorized = false; }

		public string sign(string data)
		{
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(mApplicationSecret ?? string.Empty)))
			{
				return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", string.Empty).ToLowerInvariant();
			}
		}

		public void queryXuid() { queryXuid(0); }

		public void queryXuid(int retryCount)
		{
			Hashtable data = new Hashtable();
			data["x_uid"] = XUID;
			data["x_app_id"] = mApplicationId;
			Answer("queryXUserId", data);
		}

		public void registerXuid(string xuid, string xAppId) { Answer("registerXUserID", new Hashtable()); }
		public void liftLimit() { Answer("queryForLiftLimit", new Hashtable()); }

		public void registerAge(bool isMinor, string birthday)
		{
			if (mAuthorized)
			{
				mBirthday = birthday;
				mAgeGroup = isMinor ? MinorAgeGroup(birthday) : AGE_GROUP_ADULT;
			}
			Answer("registerAge", new Hashtable());
		}

		// A minor's group by his age today (birthday yyyy-MM-dd): up to 15 is 1, older 2.
		static int MinorAgeGroup(string birthday)
		{
			DateTime born = DateTime.ParseExact(birthday, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			DateTime today = DateTime.Today;
			int age = today.Year - born.Year;
			if (today < born.AddYears(age)) age--;
			return age <= 15 ? 1 : 2;
		}

		public void verifyAge()
		{
			Hashtable data = new Hashtable();
			data["group"] = mAgeGroup;
			data["birthday"] = mBirthday;
			Answer("verifyAge", data);
		}

		public void queryBalance(int days)
		{
			Hashtable data = new Hashtable();
			data["charge"] = 0;
			data["free"] = 0;
			data["total"] = 0;
			Answer("queryBalance", data);
		}

		public void queryBalanceList(int offset, int limit, int days)
		{
			Hashtable data = new Hashtable();
			data["balances"] = new ArrayList();
			Answer("queryBalanceUntilExpireDate", data);
		}

		public void queryHistory(int offset, int limit)
		{
			Hashtable data = new Hashtable();
			data["transactions"] = new ArrayList();
			Answer("queryTransactionHistory", data);
		}

		public void queryProductList()
		{
			Hashtable data = new Hashtable();
			ArrayList products = new ArrayList();
			foreach (string id in PRODUCT_IDS)
			{
				Hashtable product = new Hashtable();
				product["product_id"] = id;
				products.Add(product);
			}
			data["products"] = products;
			Answer("queryForProductList", data);
		}

		public void queryOrder(string productId)
		{
			if (!sPaid)
			{
				Fail("queryForOrder", CODE_CANCELLED, "purchase cancelled");
				return;
			}
			Hashtable order = new Hashtable();
			order["purchase_id"] = Guid.NewGuid().ToString();
			order["product_id"] = productId;
			order["need_caution"] = false;
			order["receipt"] = string.Empty;
			order["signature"] = string.Empty;
			Answer("queryForOrder", order);
		}

		public void submit(string orderJson)
		{
			if (!sPaid)
			{
				Fail("purchase", CODE_CANCELLED, "purchase cancelled");
				return;
			}
			mSubmittedOrder = MiniJSON.JsonDecode(orderJson) as Hashtable;
			Answer("purchase", new Hashtable());
		}

		// "true" only for a submitted order, which is then finished.
		public void confirmPurchaseTransaction()
		{
			Hashtable data = new Hashtable();
			data["status"] = mSubmittedOrder != null ? "true" : "false";
			mSubmittedOrder = null;
			Answer("confirmPurchaseTransaction", data);
		}

		public void restorePurchaseTransaction() { Answer("restoreOrder", new Hashtable()); }

		public void queryUnfinishedOrder()
		{
			if (mSubmittedOrder == null)
			{
				Fail("queryUnfinishedOrder", CODE_NO_UNFINISHED_ORDER, "no unfinished order");
				return;
			}
			Answer("queryUnfinishedOrder", mSubmittedOrder);
		}

		public void queryFaultReport() { Answer("queryFault", new Hashtable()); }

		public void requestMigrationCode(int renew) { Fail("requestMigrationCode", CODE_UNSUPPORTED, "migration is not supported"); }
		public void registerMigrationPassword(string password) { Fail("registerMigrationPassword", CODE_UNSUPPORTED, "migration is not supported"); }
		public void verifyMigrationCode(string code, string password) { Fail("verifyMigrationCode", CODE_UNSUPPORTED, "migration is not supported"); }
		public void requestMigration(string result) { Fail("requestMigration", CODE_UNSUPPORTED, "migration is not supported"); }

		// Every call but authorize needs an authorized session.
		void Answer(string key, Hashtable data)
		{
			if (mAuthorized)
			{
				Succeed(key, data);
			}
			else
			{
				Fail(key, CODE_NOT_AUTHORIZED, "not authorized");
			}
		}

		static void Succeed(string key, Hashtable data)
		{
			Send(key, "SUCCESS", data);
		}

		static void Fail(string key, string code, string description)
		{
			Hashtable data = new Hashtable();
			data["code"] = code;
			data["description"] = description;
			Send(key, "FAILED", data);
		}

		static void Send(string key, string result, Hashtable data)
		{
			Hashtable message = new Hashtable();
			message["RESULT"] = result;
			message["DATA"] = data;
			Player.SendMessage(RECEIVER, key, MiniJSON.JsonEncode(message));
		}
	}
}
