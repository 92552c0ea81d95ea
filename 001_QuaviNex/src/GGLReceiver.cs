/*
 * Routes JSON replies to C# delegates registered per request type. A caller first registers
 * success, failure and cancel delegates under a type string with InitPaymentCallback. Later, the
 * public handler whose name equals that type string passes its JSON to ProcessCallback.
 * ProcessCallback decodes the reply's RESULT and DATA fields, picks the delegate slot from RESULT,
 * and calls that delegate with DATA re-encoded as JSON. The callback table is static, and the
 * Receiver property creates the hosting GameObject on first use and keeps it across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0414
#pragma warning disable 0219
//UNITY only
public class GGLReceiver : MonoBehaviour
{
    /// <summary>
    /// Read once when the class is initialised; every debug log below is gated on it, so release
    /// builds skip them.
    /// </summary>
    static bool IS_DEBUG = Debug.isDebugBuild;
    /// <summary>
    /// Backing field for Receiver; only that property assigns it.
    /// </summary>
    static GGLReceiver _instance = null;

    const string keyPayment = "payment";
	const string keyPaymentInitialized = "payment_initialized";

	/// <summary>
	/// Each key equals the name of the handler method below that passes it to ProcessCallback. It
	/// is also the type a caller must register with InitPaymentCallback for that reply to reach a
	/// delegate.
	/// </summary>
	const string keyRegisterXUserID = "registerXUserID";
    const string keyRegisterAge = "registerAge";
    const string keyVerifyAge = "verifyAge";
	const string keyQueryForLiftLimit = "queryForLiftLimit";
    const string keyQueryXUserId = "queryXUserId";
    const string keyRequestMigrationCode = "requestMigrationCode";
    const string keyRegisterMigrationPassword = "registerMigrationPassword";
    const string keyVerifyMigrationCode = "verifyMigrationCode";
    const string keyRequestMigration = "requestMigration";
	const string keyQueryForProductList = "queryForProductList";
	const string keyQueryForOrder = "queryForOrder";
	const string keyQueryForProduct = "queryForProduct";
	const string keyPurchase = "purchase";
    const string keyConfirmPurchaseTransaction = "confirmPurchaseTransaction";
	const string keyRestoreOrder = "restoreOrder";
	const string keyForceCommit = "forceCommit";
	const string keyQueryFault = "queryFault";
	const string keyQueryUnfinishedOrder = "queryUnfinishedOrder";
	const string keyQueryBalance = "queryBalance";
	const string keyQueryBalanceUntilExpireDate = "queryBalanceUntilExpireDate";
	const string keyQueryTransactionHistory = "queryTransactionHistory";

	/// <summary>
	/// Field names read from the decoded reply: RESULT selects the callback slot and DATA becomes
	/// the string handed to it.
	/// </summary>
	const string keyResult = "RESULT";

	/// <summary>
	/// Compared with ==, so the match is exact and case-sensitive; any other RESULT value leads to
	/// no callback at all.
	/// </summary>
	const string resultSuccess = "SUCCESS";
	const string resultFail = "FAILED";

    const string keyMessage = "DATA";
    const string keyDescription = "description";

    /// <summary>
    /// Holds a copy of the incoming reply while a handler passes it to ProcessCallback.
    /// </summary>
    string response = string.Empty;

    /// <summary>
    /// Static, so registrations are shared by every GGLReceiver instance. Maps a type key to a
    /// three-slot array indexed by Result: 0 success, 1 failure, 2 cancel.
    /// </summary>
    static Dictionary<string, System.Action<string>[]> _cbTable = new Dictionary<string, System.Action<string>[]>();

    void Start()
    {
    }

    /// <summary>
    /// Registers the delegates for one type and replaces any earlier registration for it. The array
    /// order must match the Result enum, because ExecCallback indexes the array with the numeric
    /// result. Failure and cancel may be left null; a matching reply is then only logged as an
    /// error.
    /// </summary>
    public void InitPaymentCallback(string type, System.Action<string> onSuccess, System.Action<string> onFailure = null, System.Action<string> onCancel = null)
    {
        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] InitPaymentCallback type[" + type + "]");
        }
        System.Action<string>[] callbacks = new System.Action<string>[] {
            onSuccess, onFailure, onCancel
        };
        // Removed first because Dictionary.Add throws on an existing key.
        if (_cbTable.ContainsKey(type))
        {
            _cbTable.Remove(type);
        }

        _cbTable.Add(type, callbacks);
    }

    /// <summary>
    /// Decodes a reply and reports whether RESULT was recognised. Result starts at Max as a
    /// not-found marker, and only SUCCESS or FAILED change it. So the method returns true for those
    /// two and false for a missing or other RESULT or undecodable JSON. Message stays null unless
    /// DATA is present. Example: a reply with RESULT FAILED and a DATA object gives Failure and
    /// that object re-encoded as the message.
    /// </summary>
    private bool GetResultAndMessage(string type, string json, out Result result, out string message)
    {
        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] GetResultAndMessage json: " + json);
        }
        
        result = Result.Max;
        message = null;
        // A reply whose top level is not a JSON object is not a Hashtable, so it is handled like a
        // decode error.
        var data = GGLVendor.MiniJSON.JsonDecode(json) as Hashtable;
        if (data != null)
        {
			if (data.Contains(keyResult))
			{
				string res = data[keyResult] as string;
				if (IS_DEBUG)
				{
					Debug.Log(">>>> [C# layer] GetResultAndMessage res: " + res);
				}

            if (res == resultSuccess)
				{
					result = Result.Success;
				}
				else if (res == resultFail)
				{
					result = Result.Failure;
				}
				else
				{
					GGLLog.d(string.Format("Unexpected result.", res));
				}
			}
			else
			{
				GGLLog.e("no result found.");
			}

            if (data.Contains(keyMessage))
            {
                // DATA is read as an object; a DATA value of another kind becomes null before
                // encoding.
                var messageJsonData = data[keyMessage] as Hashtable;
                message = GGLVendor.MiniJSON.JsonEncode(messageJsonData);
                if (IS_DEBUG)
                {
                    Debug.Log(">>>> [C# layer] GetResultAndMessage message: " + message);
                }
                GGLLog.d(string.Format("message={0}", message));
            }
            else
            {
                GGLLog.d("message is none.");
            }
        }
        else
        {
            GGLLog.e("JsonDecode error");
        }
        return (result != Result.Max);
    }

    /// <summary>
    /// Calls the delegate stored at the slot numbered by result for the given type, and returns
    /// true only when one ran. An unregistered type or an empty slot logs an error and returns
    /// false. Since GetResultAndMessage yields only Success or Failure, calls from this class reach
    /// slot 0 or 1.
    /// </summary>
    private bool ExecCallback(string type, string message, Result result)
    {
        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] ExecCallback type[" + type + "], message[" + message + "]");
        }

        Action<string>[] callbacks = null;
        if (_cbTable.TryGetValue(type, out callbacks))
        {
            if (callbacks[(int)result] != null)
            {
                // Nothing here catches exceptions, so an exception thrown by the delegate
                // propagates out through ProcessCallback to the handler.
                callbacks[(int)result](message);
                return true;
            }
            else
            {
                GGLLog.e("Callback is not saved for event type: " + type.ToString());
            }
        }
        else
        {
            GGLLog.e("Callback Not Found.");
        }
        return false;
    }

    /// <summary>
    /// Shared path of every handler: decode, then dispatch. Both kinds of failure are only logged,
    /// so the registered delegates hear nothing about a malformed reply or a missing registration.
    /// </summary>
    void ProcessCallback(string json, string type)
    {
        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] GGLReceiver#ProcessCallback [" + type + "]");
        }
        Result result;
        string message;
        if (GetResultAndMessage(type, json, out result, out message))
        {
            var res = ExecCallback(type, message, result);
            if (!res)
            {
                GGLLog.e("failed to call callback.");
            }
        }
        else
        {
            GGLLog.e("failed to call callback due to no result. json[" + json + "]");
        }
    }
    /// <summary>
    /// Each handler below has this shape with its own type key: copy the reply, log it in debug
    /// builds, then dispatch it through ProcessCallback.
    /// </summary>
    public void payment_initialized(string json)
    {
        response = string.Copy(json);
        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] GGLReceiver#payment_initialized json : " + json);
        }
        ProcessCallback(response, keyPaymentInitialized);            
        response = string.Empty;
    }

	public void registerXUserID(string json)
    {
        response = string.Copy(json);

        if (IS_DEBUG)
        {
			Debug.Log(">>>> [C# layer] GGLReceiver#registerXUserID json : " + json);
        }
		ProcessCallback(response, keyRegisterXUserID);			
		response = string.Empty;
    }
    public void registerAge(string json)
    {
        response = string.Copy(json);

        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] GGLReceiver#registerAge json : " + json);
        }
        ProcessCallback(response, keyRegisterAge);            
        response = string.Empty;
    }
    public void verifyAge(string json)
    {
        response = string.Copy(json);

        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] GGLReceiver#verifyAge [" + json + "]");
        }
        ProcessCallback(response, keyVerifyAge);            
        response = string.Empty;
    }
    public void queryForLiftLimit(string json)
	{
	    response = string.Copy(json);

	    if (IS_DEBUG)
	    {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryForLiftLimit json : " + json);
	    }
	    ProcessCallback(response, keyQueryForLiftLimit);
    }
 	public void queryXUserId(string json)
	{
	    response = string.Copy(json);

	    if (IS_DEBUG)
	    {
            Debug.Log(">>>> [C# layer] GGLReceiver#queryXUserId json : " + json);
	    }
	    ProcessCallback(response, keyQueryXUserId);            
	    response = string.Empty;
	}
	public void requestMigrationCode(string json)
	{
	    response = string.Copy(json);

	    if (IS_DEBUG)
	    {
	        Debug.Log(">>>> [C# layer] GGLReceiver#requestMigrationCode json : " + json);
	    }
	    ProcessCallback(response, keyRequestMigrationCode);            
	    response = string.Empty;
	}
	public void registerMigrationPassword(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
	    {
	        Debug.Log(">>>> [C# layer] GGLReceiver#registerMigrationPassword json : " + json);
	    }
	    ProcessCallback(response, keyRegisterMigrationPassword);            
	    response = string.Empty;
 	}
	public void verifyMigrationCode(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#verifyMigrationCode json : " + json);
	    }
        ProcessCallback(response, keyVerifyMigrationCode);            
	    response = string.Empty;
	}
	public void requestMigration(string json)
	{
	    response = string.Copy(json);

	    if (IS_DEBUG)
	    {
	        Debug.Log(">>>> [C# layer] GGLReceiver#requestMigration json : " + json);
	    }
        ProcessCallback(response, keyRequestMigration);            
	    response = string.Empty;
	}
	public void queryForProductList(string json)
	{
        response = string.Copy(json);

		if (IS_DEBUG)
        {
            // Debug builds log the reply length first, then the full reply.
            Debug.Log(">>>> [C# layer] GGLReceiver#queryForProductList [" + json.Length + "]");
        }
        if (IS_DEBUG)
        {
			Debug.Log (">>>> [C# layer] GGLReceiver#queryForProductList [" + json + "]");
		}
		ProcessCallback (response, keyQueryForProductList);        
		response = string.Empty;
	}
	public void queryForOrder(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        // From this handler on, the debug logs name the handler but omit the reply body.
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryForOrder");
	    }
        ProcessCallback(response, keyQueryForOrder);            
        response = string.Empty;
	}
	public void queryForProduct(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryForProduct");
	    }
        ProcessCallback(response, keyQueryForProduct);            
        response = string.Empty;
	}
	public void purchase(string json)
	{
        response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#purchase");
	    }
	    ProcessCallback(response, keyPurchase);            
	    response = string.Empty;
	}

    public void confirmPurchaseTransaction(string json)
    {
        response = string.Copy(json);

        if (IS_DEBUG)
        {
            Debug.Log(">>>> [C# layer] GGLReceiver#confirmPurchaseTransaction");
        }
        ProcessCallback(response, keyConfirmPurchaseTransaction);            
        response = string.Empty;
    }
	public void restoreOrder(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#restoreOrder");
	    }
        ProcessCallback(response, keyRestoreOrder);            
        response = string.Empty;
	}
	public void forceCommit(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#forceCommit");
	    }
        ProcessCallback(response, keyForceCommit);            
        response = string.Empty;
	}
	public void queryFault(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryFault");
	    }
        ProcessCallback(response, keyQueryFault);            
        response = string.Empty;
	}
	public void queryUnfinishedOrder(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryUnfinishedOrder");
	    }
        ProcessCallback(response, keyQueryUnfinishedOrder);            
        response = string.Empty;
	}

	public void queryBalance(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryBalance");
	    }
        ProcessCallback(response, keyQueryBalance);            
        response = string.Empty;
	}
	public void queryBalanceUntilExpireDate(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryBalanceUntilExpireDate");
	    }
	    ProcessCallback(response, keyQueryBalanceUntilExpireDate);            
	    response = string.Empty;
	}
	public void queryTransactionHistory(string json)
	{
	    response = string.Copy(json);

        if (IS_DEBUG)
        {
	        Debug.Log(">>>> [C# layer] GGLReceiver#queryTransactionHistory");
	    }
	    ProcessCallback(response, keyQueryTransactionHistory);            
	    response = string.Empty;
	}

    /// <summary>
    /// On first read, creates a GameObject named GGLReceiver, keeps it across scene loads and adds
    /// this component to it; later reads return the same component. Unity's overloaded == makes a
    /// destroyed component compare equal to null, so a destroyed instance is replaced on the next
    /// read.
    /// </summary>
    public static GGLReceiver Receiver
    {
        get
        {
            if (_instance == null)
            {
                GGLLog.d("Create GGLReceiver");
                GameObject gameObject = new GameObject("GGLReceiver");
                GameObject.DontDestroyOnLoad(gameObject);
                _instance = gameObject.AddComponent<GGLReceiver>();                
                return _instance;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Applies to every instance of the component, including ones not created through Receiver.
    /// </summary>
    void Awake()
    {
        GameObject.DontDestroyOnLoad(this.gameObject);        
    }

    /// <summary>
    /// The numeric values double as indexes into the callback arrays. Max is not a slot; it is the
    /// not-recognised marker that GetResultAndMessage starts from.
    /// </summary>
    enum Result
    {
        Success = 0,
        Failure,
        Cancel,
        Max
    }    
}
