/*
 * Bridges game code to a native payment library. Each public static method logs when debug builds
 * are on, then registers success and failure handlers with GGLReceiver.Receiver under a string key
 * on Android and iPhone. On Android alone it then gets the Java singleton from the class named in
 * GGL_LIBRARY_IF_CLASS and calls the matching Java method. Replies arrive as strings: success
 * handlers turn JSON into result types such as Order, ProductList or Balance, and failure handlers
 * split a JSON error into a numeric code and a description through getErrorCode and
 * getErrorDescription. The synchronous calls getUUID, isAuthorized and sign return the Java value
 * directly, and fall back to an empty string or false on other platforms.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using QuaviNex;
using GGLVendor;

namespace QuaviNex
{
	/// <summary>
	/// All members are static, so callers use the type itself and no instance of this component has
	/// to exist in a scene.
	/// </summary>
	public class Payment : MonoBehaviour
	{
		//
		//	API Version @ GG Library
		//
		private const string GGL_LIBRARY_VERSION = "1.1.0";
		/// <summary>
		/// Fully qualified Java class name given to AndroidJavaClass. Its static instance() method
		/// supplies the object that every Android call in this class goes through, so renaming the
		/// Java class means changing this string.
		/// </summary>
		public static readonly string GGL_LIBRARY_IF_CLASS = "net.jalsato.gamelib.ggllibraryunity.UnityPluginPayment";

		
		///
		/// Returns the API Version of GG Library
		/// 
		public static string SDKVersion()	{
			// Returns the constant above unchanged; it does not ask the native library for its
			// version.
			return GGL_LIBRARY_VERSION;
		}
		
		
		/// <summary>
		/// Read once when the class is initialised. Every log line in this class is gated on it, so
		/// release builds print none of them.
		/// </summary>
		private static bool IS_DEBUG = Debug.isDebugBuild;	
		
		/// <summary>
		/// Reassigned by the using statement in every Android path and disposed when that block
		/// ends. No Java reference carries over from one method to the next, and each call fetches
		/// the singleton again.
		/// </summary>
		private static AndroidJavaClass gameLibIf;
		private static AndroidJavaObject _gameLibObj;

		/// <summary>
		/// On Android, config must be non-null because it is enumerated. On other platforms the
		/// arguments are ignored and only the debug logs run.
		/// </summary>
		public static void initialize(string applicationId, string applicationSecret, Dictionary<string, string> config)
		{
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] initialize"); }
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
						if (IS_DEBUG) { Debug.Log("#### [C# layer] Payment is null"); }
						//
						//	Activity
						//
						using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
							// Unity's player class exposes the running Android activity; the Java
							// initializePayment receives it as its first argument.
							using (AndroidJavaObject _objectActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
								//
								//	Config map
								//
								using (AndroidJavaObject map = new AndroidJavaObject("java.util.HashMap")) {
									// Looks up HashMap.put(Object,Object) by its JNI signature
									// once, so the loop below can call it through raw JNI for
									// every entry without resolving it again.
									IntPtr putMethod = AndroidJNIHelper.GetMethodID(map.GetRawClass(),"put","(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
									// One argument array serves every entry; both slots are
									// overwritten before each put, so values from the previous
									// pair never reach Java.
									object[] args = new object[2];
									
									// Example: config {"a":"1","b":"2"} yields a HashMap with two
									// java.lang.String keys and two java.lang.String values.
									// Duplicate keys cannot arise because the source is a
									// Dictionary.
									foreach (KeyValuePair<string, string> entry in config) {
										// Each key and value is wrapped as a java.lang.String and
										// disposed right after put. The Java map keeps its own
										// reference to the string, so the map entry outlives the
										// C# wrapper.
										using (AndroidJavaObject _key = new AndroidJavaObject("java.lang.String", entry.Key)) {
											using (AndroidJavaObject _val = new AndroidJavaObject("java.lang.String", entry.Value)) {
												args[0] = _key;
												args[1] = _val;
												AndroidJNI.CallObjectMethod(map.GetRawObject(), putMethod, AndroidJNIHelper.CreateJNIArgArray(args));
											}
										}
									}
									
									// Sends the activity, the id, the secret and the filled map in
									// that order, while the activity and map wrappers are still
									// undisposed.
									_gameLibObj.Call("initializePayment", _objectActivity, applicationId, applicationSecret, map);
								}
							}
						}
					}
				}
			}
			
			if (IS_DEBUG) { Debug.Log("<<<< [C# layer] initialize"); }
		}
		
		
		/// <summary>
		/// Handlers go under the key "payment_initialized", which differs from the method name. The
		/// Java authorize receives payload, and the text of the success reply is ignored.
		/// </summary>
		public static void authorize(string payload, Action onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] authorize"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				// The handlers are registered before the Android call below, so they are already
				// in place when the native side replies. On iPhone only this registration happens;
				// this class makes no native call there.
				GGLReceiver.Receiver.InitPaymentCallback("payment_initialized", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] authorize#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] authorize#onFailure"); }
					if (onFailure != null) { 
						// The error string is decoded twice, once by each helper; getErrorCode
						// describes the JSON shape it expects.
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				// A fresh AndroidJavaClass and singleton object are created for this call, and
				// both are disposed when these blocks end.
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] authorize is going to call-----"); }												
								_gameLibObj.Call("authorize", payload);	
								
					}
				}
			} 
		}
		
		/// <summary>
		/// Forwards both ids to the Java registerXuid. The handler key "registerXUserID" is spelled
		/// differently from both this method and the Java method.
		/// </summary>
		public static void registerXuId( string xUserId, string xAppId, Action onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerXUserId"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("registerXUserID", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerXUserId#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerXUserId#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] registerXUserId is going to call-----"); }												
								_gameLibObj.Call("registerXuid", xUserId, xAppId);	
								
					}
				}
			} 
		}
		
		/// <summary>
		/// isMinor goes to Java as a boolean and birthDay as a string; this method does not check
		/// the birthday's format.
		/// </summary>
		public static void registerAge(bool isMinor, string birthDay, Action onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log ("-----[C# layer] registerAge start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("registerAge", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerAge#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerAge#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] registerAge is going to call-----"); }												
								_gameLibObj.Call("registerAge", isMinor, birthDay);	
								
					}
				}
			} 
		}

		/// <summary>
		/// The Java verifyAge takes no arguments. The reply JSON is parsed into AgeVerification
		/// before onSuccess is checked, so parsing happens even when onSuccess is null.
		/// </summary>
		public static void verifyAge(Action<AgeVerification> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log ("-----[C# layer] verifyAge start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("verifyAge", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] verifyAge#onSuccess : [" + json + "]"); }
					AgeVerification obj = new AgeVerification(json); 
					if (onSuccess != null) { onSuccess(obj); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] verifyAge#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] verifyAge is going to call-----"); }												
								_gameLibObj.Call("verifyAge");	
								
					}
				}
			} 
		}

		/// <summary>
		/// Handlers are registered under "queryForLiftLimit" while the Java method called is
		/// liftLimit. The success reply text is discarded.
		/// </summary>
		public static void liftLimit(Action onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log ("-----[C# layer] liftLimit start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("queryForLiftLimit", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] liftLimit#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] liftLimit#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] liftLimit is going to call-----"); }												
								_gameLibObj.Call("liftLimit");	
								
					}
				}
			} 
		}
		
		/// <summary>
		/// Returns the string from the Java getUuid on Android and String.Empty on every other
		/// platform, so an empty result does not tell callers which case occurred.
		/// </summary>
		public static string getUUID() {
			String retUUIDtr = String.Empty;
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] getUUID"); }
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
						if (IS_DEBUG) { Debug.Log("-----[C# layer] getUuid is going to call-----"); }												
						retUUIDtr = _gameLibObj.Call<String>("getUuid");
					}
				}
			}
			if (IS_DEBUG) { Debug.Log("<<<< [C# layer] getUUID"); }
			return retUUIDtr;
		}

		/// <summary>
		/// Returns the Java isAuthorized result on Android and false on every other platform.
		/// </summary>
		public static bool isAuthorized() {
			bool ret = false;
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] isAuthorized"); }
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
						if (IS_DEBUG) { Debug.Log("-----[C# layer] isAuthorized is going to call-----"); }												
						ret = _gameLibObj.Call<bool>("isAuthorized");
					}
				}
			}
			if (IS_DEBUG) { Debug.Log("<<<< [C# layer] isAuthorized"); }
			return ret;
		}
		
		/// <summary>
		/// The reply JSON becomes an Xuid. Handlers use the key "queryXUserId", the same key
		/// queryXUserIdWithRetry registers, and both methods call the Java queryXuid; this one
		/// passes no retry count.
		/// </summary>
		public static void queryXuid(Action<Xuid> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("-----[C# layer] queryXuid start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("queryXUserId", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryXuid#onSuccess"); }
					Xuid obj = new Xuid(json); 
					if (onSuccess != null) { onSuccess(obj); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryXuid#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
						if (IS_DEBUG) { Debug.Log("-----[C# layer] queryXUserId is going to call-----"); }												
						_gameLibObj.Call("queryXuid");	
								
					}
				}
			} 
		}

	    /// <summary>
	    /// Synchronous Android call with no callback and no return value. Other platforms only log.
	    /// </summary>
	    public static void resetAuthorization() {
	        if (IS_DEBUG) { Debug.Log(">>>> [C# layer] resetAuthorization"); }
	        if (Application.platform == RuntimePlatform.Android) {
	            using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
	                using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
	                    if (IS_DEBUG) { Debug.Log("-----[C# layer] resetAuthorization is going to call-----"); }
	                    _gameLibObj.Call("resetAuthorization");
	                }
	            }
	        }
	        if (IS_DEBUG) { Debug.Log("<<<< [C# layer] resetAuthorization"); }
	    }
	    
	    		
		/// <summary>
		/// Returns what the Java sign produces for data, or string.Empty off Android. The closing
		/// log line says signingRequest rather than sign, which matters when searching logs.
		/// </summary>
		public static string sign(string data) {
			string ret = string.Empty;
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] sign"); }
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
						if (IS_DEBUG) { Debug.Log("-----[C# layer] sign is going to call-----"); }												
						ret = _gameLibObj.Call<string>("sign", data);
					}
				}
			}
			if (IS_DEBUG) { Debug.Log("<<<< [C# layer] signingRequest"); }
			return ret;
		}

    /// <summary>
    /// retryCount is passed to the Java queryXuid overload that takes an int. Example: calling with
    /// no count sends 4.
    /// </summary>
    public static void queryXUserIdWithRetry(Action<Xuid> onSuccess, Action<int, string> onFailure, int retryCount=4)
    {
      if (IS_DEBUG) { Debug.Log("-----[C# layer] queryXUserIdWithRetry start-----"); }

      if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
        GGLReceiver.Receiver.InitPaymentCallback("queryXUserId", (json) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryXUserIdWithRetry#onSuccess"); }
          Xuid obj = new Xuid(json); 
          if (onSuccess != null) { onSuccess(obj); }
        }, (error) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryXUserIdWithRetry#onFailure"); }
          if (onFailure != null) { 
            onFailure(getErrorCode(error), getErrorDescription(error)); 
          }
        });
      }
      
      if (Application.platform == RuntimePlatform.Android) {
        using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
          using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
            if (IS_DEBUG) { Debug.Log("-----[C# layer] queryXUserIdWithRetry is going to call-----"); }                       
            // The retry count is the only difference from queryXuid; the reply handling is
            // identical.
            _gameLibObj.Call("queryXuid", retryCount);  
                
          }
        }
      } 
    }

		/// <summary>
		/// renew is forwarded unchanged as a Java int. This class gives no meaning to its values.
		/// </summary>
		public static void requestMigrationCode(int renew, Action<string> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("---[C# layer] reqeustMigrationCode start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("requestMigrationCode", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] requestMigrationCode#onSuccess"); }
					// Only the migration_code field is read. If it is absent or not a string,
					// onSuccess receives null: the Hashtable indexer returns null for a missing
					// key, and the as cast yields null for other types.
					Hashtable hash = MiniJSON.JsonDecode(json) as Hashtable;
					string result = hash["migration_code"] as string;
					if (onSuccess != null) { onSuccess(result); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] requestMigrationCode#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] requestMigrationCode is going to call----"); }												
								_gameLibObj.Call("requestMigrationCode", renew);
					}
				}
			} 
		}

		/// <summary>
		/// Sends the password string to Java registerMigrationPassword. Success carries no data.
		/// </summary>
		public static void registerMigrationPassword(string password, Action onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("---[C# layer] registerMigrationPassword start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("registerMigrationPassword", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerMigrationPassword#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] registerMigrationPassword#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] registerMigrationPassword is going to call----"); }												
								_gameLibObj.Call("registerMigrationPassword", password);
					}
				}
			} 
		}

		/// <summary>
		/// The reply becomes a MigrationCodeVerifyResult, the same type that requestMigration later
		/// takes and serialises back to JSON.
		/// </summary>
		public static void verifyMigrationCode(string code, string password, Action<MigrationCodeVerifyResult> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("---[C# layer] verifyMigrationCode start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("verifyMigrationCode", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] verifyMigrationCode#onSuccess"); }
					MigrationCodeVerifyResult result = new MigrationCodeVerifyResult(json);
					if (onSuccess != null) { onSuccess(result); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] verifyMigrationCode#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] verifyMigrationCode is going to call----"); }												
								_gameLibObj.Call("verifyMigrationCode", code, password);
					}
				}
			} 
		}

		/// <summary>
		/// On Android, result must be non-null because its toJsonString is called. On iPhone it is
		/// not used here.
		/// </summary>
		public static void requestMigration(MigrationCodeVerifyResult result, Action onSuccess, Action<int, string> onFailure) 
		{
			if (IS_DEBUG) { Debug.Log("---[C# layer] requestMigration start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("requestMigration", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] requestMigration#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] requestMigration#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] requestMigration is going to call----"); }												
								// The result object is passed to Java as a JSON string, not as a
								// Java object.
								_gameLibObj.Call("requestMigration", result.toJsonString());
					}
				}
			} 
		}

		/// <summary>
		/// Handlers use the key "queryForProductList", and the reply JSON is parsed into a
		/// ProductList.
		/// </summary>
		public static void queryProductList(Action<ProductList> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("-----[C# layer] queryProductList start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("queryForProductList", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryProductList#onSuccess"); }
					ProductList obj = new ProductList(json); 
					if (onSuccess != null) { onSuccess(obj); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryProductList#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] queryProductList is going to call-----"); }												
								_gameLibObj.Call("queryProductList");	
								
					}
				}
			} 
		}

		/// <summary>
		/// Handlers use the key "queryForOrder". The productid string is forwarded to the Java
		/// queryOrder.
		/// </summary>
		public static void queryOrder(String productid, Action<Order> onSuccess, Action<int, string> onFailure, Action<Order> onSuccessNeedCaution)
		{
			if (IS_DEBUG) { Debug.Log("-----[C# layer] queryOrder start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("queryForOrder", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryOrder#onSuccess"); }
					Order obj = new Order(json);
					// The Order's caution flag picks the callback: true goes only to
					// onSuccessNeedCaution, false only to onSuccess. If the flag is true and
					// onSuccessNeedCaution is null, no success callback runs at all.
					bool caution = obj.getNeedCaution();
					if (caution) {
						if (onSuccessNeedCaution != null) { 
							if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryOrder#onSuccessNeedCaution"); }
							onSuccessNeedCaution(obj); 
						}
					}
					else {
						if (onSuccess != null) { onSuccess(obj); }
					}
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryOrder#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] queryOrder is going to call-----"); }												
								_gameLibObj.Call("queryOrder", productid);	
								
					}
				}
			} 
		}

		/// <summary>
		/// The Java method takes no product id. The reply is parsed into the same Order type that
		/// queryOrder returns, but without the caution routing.
		/// </summary>
		public static void queryUnfinishedOrder(Action<Order> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("-----[C# layer] queryUnfinishedOrder start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("queryUnfinishedOrder", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryUnfinishedOrder#onSuccess"); }
					Order obj = new Order(json); 
					if (onSuccess != null) { onSuccess(obj); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryUnfinishedOrder#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] queryUnfinishedOrder is going to call-----"); }												
								_gameLibObj.Call("queryUnfinishedOrder");	
								
					}
				}
			} 
		}

		/// <summary>
		/// Handlers are registered under "purchase". On Android, order must be non-null because it
		/// is serialised with toJsonString before being passed to the Java submit.
		/// </summary>
		public static void submit(Order order, Action onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("-----[C# layer] submit start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("purchase", (dummy) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] submit#onSuccess"); }
					if (onSuccess != null) { onSuccess(); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] submit#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] submit is going to call-----"); }												
								_gameLibObj.Call("submit", order.toJsonString());
					}
				}
			} 
		}

		public static void confirmPurchaseTransaction(Action<bool> onSuccess, Action<int, string> onFailure)
		{
			// Declared but never read.
			bool ret = false;
			if (IS_DEBUG) { Debug.Log(">>>> [C# layer] confirmPurchaseTransaction"); }
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				// Handlers use the key "confirmPurchaseTransaction", the same name as the Java
				// method called below.
				GGLReceiver.Receiver.InitPaymentCallback("confirmPurchaseTransaction", (result) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] confirmPurchaseTransaction#onSuccess"); }
					if (onSuccess != null)
					{
						// The reply is decoded only when onSuccess is set. Only the exact string
						// value "true" for status gives true; a missing key, any other text or a
						// non-string value gives false.
						Hashtable hash = MiniJSON.JsonDecode(result) as Hashtable;
						string status = hash["status"] as string;
						if (status == "true") {
							onSuccess(true);
						}
						else {
							onSuccess(false);
						}
					}
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] confirmPurchaseTransaction#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
						if (IS_DEBUG) { Debug.Log("-----[C# layer] confirmPurchaseTransaction is going to call-----"); }												
						_gameLibObj.Call("confirmPurchaseTransaction");	
					}
				}
			}
		}

	    /// <summary>
	    /// Handlers are registered under "restoreOrder", but the Java method called is
	    /// restorePurchaseTransaction. Success carries no data.
	    /// </summary>
	    public static void restoreOrder(Action onSuccess, Action<int, string> onFailure)
	    {
	        if (IS_DEBUG) { Debug.Log ("-----[C# layer] restoreOrder start-----"); }

	        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
	            GGLReceiver.Receiver.InitPaymentCallback("restoreOrder", (dummy) => {
	                if (IS_DEBUG) { Debug.Log(">>>> [C# layer] restoreOrder#onSuccess"); }
	                if (onSuccess != null) { onSuccess(); }
	            }, (error) => {
	                if (IS_DEBUG) { Debug.Log(">>>> [C# layer] restoreOrder#onFailure"); }
	                if (onFailure != null) { 
	                    onFailure(getErrorCode(error), getErrorDescription(error)); 
	                }
	            });
	        }
	        
	        if (Application.platform == RuntimePlatform.Android) {
	            using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
	                using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
	                    if (IS_DEBUG) { Debug.Log("-----[C# layer] restorePurchaseTransaction is going to call-----"); }                       
	                    _gameLibObj.Call("restorePurchaseTransaction");   
                    }
                }
            } 
	    }
	    
		/// <summary>
		/// Handlers use the key "queryFault", and the reply JSON is parsed into a FaultReport.
		/// </summary>
		public static void queryFaultReport(Action<FaultReport> onSuccess, Action<int, string> onFailure)
		{
			if (IS_DEBUG) { Debug.Log("-----[C# layer] queryFaultReport start-----"); }

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				GGLReceiver.Receiver.InitPaymentCallback("queryFault", (json) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryFaultReport#onSuccess"); }
					FaultReport obj = new FaultReport(json); 
					if (onSuccess != null) { onSuccess(obj); }
				}, (error) => {
					if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryFaultReport#onFailure"); }
					if (onFailure != null) { 
						onFailure(getErrorCode(error), getErrorDescription(error)); 
					}
				});
			}
			
			if (Application.platform == RuntimePlatform.Android) {
				using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
					using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
								if (IS_DEBUG) { Debug.Log("-----[C# layer] queryFaultReport is going to call-----"); }												
								_gameLibObj.Call("queryFaultReport");	
								
					}
				}
			} 
		}

    /// <summary>
    /// days is forwarded to Java unchanged. Example: calling without it sends -1.
    /// </summary>
    public static void queryBalance(Action<Balance> onSuccess, Action<int, string> onFailure, int days = -1)
    {
      if (IS_DEBUG) { Debug.Log("-----[C# layer] queryBalance start-----"); }

      if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
        GGLReceiver.Receiver.InitPaymentCallback("queryBalance", (json) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryBalance#onSuccess"); }
          Balance obj = new Balance(json); 
          if (onSuccess != null) { onSuccess(obj); }
        }, (error) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryBalance#onFailure"); }
          if (onFailure != null) { 
            onFailure(getErrorCode(error), getErrorDescription(error)); 
          }
        });
      }
      
      if (Application.platform == RuntimePlatform.Android) {
        using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
          using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
                if (IS_DEBUG) { Debug.Log("-----[C# layer] queryBalance is going to call-----"); }                       
                _gameLibObj.Call("queryBalance", days); 
                
          }
        }
      } 
    }

    /// <summary>
    /// Handlers are registered under "queryBalanceUntilExpireDate" while the Java method is
    /// queryBalanceList. offset, limit and days are sent in that order, and the opening log line
    /// reads queryBalance.
    /// </summary>
    public static void queryBalanceList(Action<BalanceList> onSuccess, Action<int, string> onFailure, int offset, int limit, int days = -1)
    {
      if (IS_DEBUG) { Debug.Log("-----[C# layer] queryBalance start-----"); }

      if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
        GGLReceiver.Receiver.InitPaymentCallback("queryBalanceUntilExpireDate", (json) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryBalanceList#onSuccess"); }
          BalanceList obj = new BalanceList(json); 
          if (onSuccess != null) { onSuccess(obj); }
        }, (error) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryBalanceList#onFailure"); }
          if (onFailure != null) { 
            onFailure(getErrorCode(error), getErrorDescription(error)); 
          }
        });
      }
      
      if (Application.platform == RuntimePlatform.Android) {
        using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
          using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
                if (IS_DEBUG) { Debug.Log("-----[C# layer] queryBalanceList is going to call-----"); }                       
                _gameLibObj.Call("queryBalanceList", offset, limit, days);  
                
          }
        }
      } 
    }

    /// <summary>
    /// Handlers use the key "queryTransactionHistory", but the Java method called is queryHistory.
    /// offset and limit are sent in that order.
    /// </summary>
    public static void queryTransactionHistory(Action<TransactionHistory> onSuccess, Action<int, string> onFailure, int offset, int limit)
    {
      if (IS_DEBUG) { Debug.Log("-----[C# layer] queryTransactionHistory start-----"); }

      if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
        GGLReceiver.Receiver.InitPaymentCallback("queryTransactionHistory", (json) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryTransactionHistory#onSuccess"); }
          TransactionHistory obj = new TransactionHistory(json); 
          if (onSuccess != null) { onSuccess(obj); }
        }, (error) => {
          if (IS_DEBUG) { Debug.Log(">>>> [C# layer] queryTransactionHistory#onFailure"); }
          if (onFailure != null) { 
            onFailure(getErrorCode(error), getErrorDescription(error)); 
          }
        });
      }
      
      if (Application.platform == RuntimePlatform.Android) {
        using (gameLibIf = new AndroidJavaClass(GGL_LIBRARY_IF_CLASS)) {
          using (_gameLibObj = gameLibIf.CallStatic<AndroidJavaObject>("instance")) {
                if (IS_DEBUG) { Debug.Log("-----[C# layer] queryHistory is going to call-----"); }                       
                _gameLibObj.Call("queryHistory", offset, limit);  
                
          }
        }
      } 
    }
        
		/// <summary>
		/// Expects the error to be a JSON object whose "code" is a string of digits. Example:
		/// {"code":"1001","description":"x"} gives 1001. If code is absent or not a string, the as
		/// cast yields null and Convert.ToInt32 of a null string returns 0. Non-numeric text throws
		/// a FormatException.
		/// </summary>
		private static int getErrorCode(string error) {
			Hashtable hash = MiniJSON.JsonDecode(error) as Hashtable;
			string _code = hash["code"] as string;
			int result = System.Convert.ToInt32(_code);
			return result;
		}

		/// <summary>
		/// Decodes the same JSON as getErrorCode but returns the description field. It is null when
		/// that field is absent or not a string.
		/// </summary>
		private static string getErrorDescription(string error) {
			Hashtable hash = MiniJSON.JsonDecode(error) as Hashtable;
			return hash["description"] as string;
		}
	}
}
