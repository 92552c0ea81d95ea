/*
 * Shows the player's crystal balance and transaction log, and can open a support inquiry form,
 * through a StateMachine advanced by Update until Done. The normal path queries the balance twice
 * and then the transaction history, then builds the purchase-log window. From that window the
 * player can close it, reload it (StateUpdateHistory refreshes the same dialog) or start an
 * inquiry. An inquiry opens a blank web view and queries an Xuid and any unfinished order. It then
 * injects JavaScript that posts them as a hidden form. _statePhase and _stateNext are shared by
 * all states as a sub-step counter and a pending destination, and the hand-off branches reset
 * them.
 */
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Ui;
using System.Collections;
using System;
using System.Collections.Generic;
using QuaviNex;

namespace Jalsato.Service.Susanoo
{
	public class CrystalHistory
	{
		/// <summary>
		/// With inquiryOnly (the shop's inquiry button) only the inquiry form opens, and Done
		/// follows its close.
		/// </summary>
		public CrystalHistory(bool inquiryOnly = false)
		{
			this.inquiryOnly = inquiryOnly;
			initState();
		}
		
		public void Update()
		{
			execState();
		}
		
		public bool Done
		{
			get{ return done; }
		}
		
		void BlockInteraction()
		{
			// Input is blocked under the "CrystalShop" key and unblocked under the same key once
			// the related query finishes.
			ViewEngine.GetInstance().BlockInteraction("CrystalShop", true, 0.0f);
		}
		
		void UnlockInteraction()
		{
			ViewEngine.GetInstance().UnlockInteraction("CrystalShop");
		}
		
		void initState()
		{
			mStateMachine = new StateMachine("CrystalHistory");
			mStateMachine.Spawn(StateStart);
		}

		private void execState()
		{
			mStateMachine.Exec();
			return;
		}
		
		void StateDone()
		{
			done = true;
			// Done becomes true here and the machine is exited, ending the flow.
			mStateMachine.Exit();
		}
		
		void StateError()
		{
			// Phase 0 handles only the first queued code, because the loop breaks after one pass,
			// and then clears the rest. Phase 1 waits for the popup's OK callback, which moves to
			// phase 2.
			if (_statePhase == 0)
			{
				while (_errorCodes.Count > 0)
				{
					int code = _errorCodes.Dequeue();
					// This code needs no popup and goes straight to the hand-off.
					if (code == ALREADY_PROCESSED)
					{
						_statePhase = 2;
						_stateNext = CRYSTALHISTORY_UPDATE;
					}
					else
					{
					    ErrorEngine.LogError("CrystalShop Error. CODE = " + code);
						// A text id is formed by addition; for example, code 12 gives 60000012.
						// When the Japanese text master has no such entry, the fallback id is used
						// instead.
						uint textCode = (uint)(CRYSTAL_SHOP_ERROR_TEXT_BASE + code);
						uint NO_MASTER = 60000001u;
						if (MasterBase<uint, MasterTextJapanese, MasterTextJapanese.Element>.Get(textCode) == null)
						{
							textCode = NO_MASTER;
						}
						string message = MasterText.GetText(textCode);
						ViewEngine.GetInstance().ShowPopup
						(
							LwfPopupWindow.WindowType.S,
							LwfPopupWindow.BackgroundType.NORMAL,
							LwfPopupWindow.Label.SHOW_OK,
							message,
							string.Empty,
							string.Empty,
							string.Empty,
							0,
							0,
							0,
							0,
							0,
							0,
							null,
							null,
							delegate() { _statePhase = 2; _stateNext = CRYSTALHISTORY_UPDATE; },
							null,
							null
						);
						_statePhase = 1;
					}
					break;
				}
				_errorCodes.Clear();
			}
			else
			{
				// Any non-null pending value ends the flow in StateDone, whether it came from the
				// popup or from ALREADY_PROCESSED.
				if (_stateNext != null)
				{
					mStateMachine.SwitchTo(StateDone);
					_statePhase = 0;
					_stateNext = null;
				}
			}
		}
		
		void StateInquiry()
		{
			EventInfo eInfo;
			// Update WebView
			while (ViewEngine.GetInstance().TryPopEvent("Common.Information", out eInfo))
			{
				switch (eInfo.Name)
				{
				// Closing the web view returns to StateWaitHistory with _statePhase unchanged, so
				// an inquiry started from the log window (phase 2) resumes event polling there.
				case "ClosePress":
				case "EscapePress":
					ViewEngine.GetInstance().RemoveView("Common.Information");
					mStateMachine.SwitchTo(StateWaitHistory);
					break;
				}
			}
		}
		
		void StateStart()
		{
			_statePhase = 0;
			_stateNext = null;
			if (inquiryOnly)
			{
				// The inquiry returns to StateWaitHistory, whose hand-off then ends in StateDone.
				_statePhase = 3;
				_stateNext = CRYSTALHISTORY_DONE;
				StartInquiry();
				return;
			}
			mStateMachine.SwitchTo(StateStartHistory);
		}
		
		void StateStartHistory()
		{
			// Phase 0 starts the first balance query, and phases 1 and 2 poll until the query
			// phase returns to 0, the second query passing 30. Phase 3 starts the history query
			// and phase 4 polls it. A nonzero status queues its code and jumps to phase 5, which
			// falls through to the last branch to unlock input and dispatch.
			if (_statePhase == 0)
			{
				_errorCodes = new Queue<int>();
				BlockInteraction();
				AnimalMain.Instance.UserData.GGLQueryBalance();
				_statePhase = 1;
			}
			else if (_statePhase == 1)
			{
				if (AnimalMain.Instance.UserData.GetGGLQueryBalancePhase() == 0)
				{
					int status;
					string errorMessage;
					AnimalMain.Instance.UserData.GetGGLQueryBalanceStatus(out status, out errorMessage);
					if (status == 0)
					{
						AnimalMain.Instance.UserData.GGLQueryBalance(30);
						_statePhase = 2;
					}
					else
					{
						_errorCodes.Enqueue(status);
						_stateNext = CRYSTALHISTORY_ERROR;
						_statePhase = 5;
					}
				}
			}
			else if (_statePhase == 2)
			{
				if (AnimalMain.Instance.UserData.GetGGLQueryBalancePhase() == 0)
				{
					int status;
					string errorMessage;
					AnimalMain.Instance.UserData.GetGGLQueryBalanceStatus(out status, out errorMessage);
					if (status == 0)
					{
						_statePhase = 3;
					}
					else
					{
						_errorCodes.Enqueue(status);
						_stateNext = CRYSTALHISTORY_ERROR;
						_statePhase = 5;
					}
				}
			}
			else if (_statePhase == 3)
			{
				AnimalMain.Instance.UserData.GGLQueryTransactionHistory();
				_statePhase = 4;
			}
			else if (_statePhase == 4)
			{
				if (AnimalMain.Instance.UserData.GetGGLQueryTransactionHistoryPhase() == 0)
				{
					int status;
					string errorMessage;
					AnimalMain.Instance.UserData.GetGGLQueryTransactionHistoryStatus(out status, out errorMessage);
					if (status == 0)
					{
						_stateNext = CRYSTALHISTORY_UPDATE;
						_statePhase = 5;
					}
					else
					{
						_errorCodes.Enqueue(status);
						_stateNext = CRYSTALHISTORY_ERROR;
						_statePhase = 5;
					}
				}
			}
			else if (_stateNext != null)
			{
				UnlockInteraction();
				// Only UPDATE opens the log window; ERROR, the only other value this state sets,
				// goes to StateError.
				switch ((int)_stateNext)
				{
				case CRYSTALHISTORY_UPDATE:
					mStateMachine.SwitchTo(StateWaitHistory);
					break;
				default:
					mStateMachine.SwitchTo(StateError);
					break;
				}
				_statePhase = 0;
				_stateNext = null;
			}
		}

		void StateStartInquiry()
		{
			// The state stays here until both Payment callbacks have fired, and wait is reset to
			// 30 on every such frame. So, when at least one frame was spent waiting, the web view
			// is kept visible and enabled for 30 more frames before the form is injected.
			if (gglQueryXuidDone == false || gglQueryUnfinishedOrderDone == false)
			{
				wait = 30;
				return;
			}
			
			UnlockInteraction();

			if (wait > 0)
			{
				WebViewEngine.Instance.SetVisibility(true);
				WebViewEngine.Instance.SetEnabled(true);
				wait--;
				return;
			}

			if (gglErrorMessage == null)
			{
				LwfCommonInformation commonInformation = ViewEngine.GetInstance().GetCommonInformation();
				// If the information view is not available yet, the state stays here and tries
				// again on the next frame.
				if (commonInformation != null)
				{

					string javascript = GetFormJavascript(APP_ID, gglXuid, gglUnfinishedOrder);
					commonInformation.EvaluateJs(javascript);

					mStateMachine.SwitchTo(StateInquiry);
				}
			}
			else
			{
				// Instead of the form, a fixed text popup is shown and the flow returns to the log
				// window.
				ViewEngine.GetInstance().ShowPopup
				(
					LwfPopupWindow.WindowType.S,
					LwfPopupWindow.BackgroundType.NORMAL,
					LwfPopupWindow.Label.SHOW_OK,
					MasterText.GetText(60000001),
					string.Empty,
					string.Empty,
					string.Empty,
					0,
					0,
					0,
					0,
					0,
					0,
					null,
					null,
					null,
					null,
					null
				);
				
				mStateMachine.SwitchTo(StateWaitHistory);
			}
		}
		
		void StartInquiry()
		{
			Hashtable param = new Hashtable();
			// A blank page is loaded first; the real page comes from the form post injected in
			// StateStartInquiry.
			param["open_url"] = "about:blank";
			ViewEngine.GetInstance().AddView("Common.Information", param);
			BlockInteraction();
			QueryDataForInquiryForm();
			// Input stays blocked until both queries finish, and StateStartInquiry then unlocks
			// it.
			mStateMachine.SwitchTo(() => StateStartInquiry());
		}

		void QueryDataForInquiryForm()
		{
			gglQueryXuidDone = false;
			gglQueryUnfinishedOrderDone = false;
			
			Action<Xuid> success1 = (Xuid xuid) =>
			{
				gglXuid = xuid;
				gglQueryXuidDone = true;
			};
			
			Action<int, string> failure1 = (code, message) =>
			{
				ErrorEngine.LogError
				(
					    "GGL : QueryXuid Failure ("
							+ code + " "
							+ message + ")"
				);
				// A failed Xuid query still yields an Xuid built from the user id and
				// PRACTICE_APP_ID, so the form can still be posted.
				gglXuid = new Xuid(AnimalMain.Instance.UserId.ToString(), PRACTICE_APP_ID);
				gglQueryXuidDone = true;
			};
			
			Payment.queryXuid(success1, failure1);
			
			Action<Order> success2 = (Order order) =>
			{
				gglUnfinishedOrder = order;
				gglQueryUnfinishedOrderDone = true;
			};
			
			Action<int, string> failure2 = (code, message) =>
			{
				// Code 17000 clears the order without logging, and other failures are logged.
				// Either way the form is sent with empty order fields, and the done flag is set.
				if(code == 17000)
				{
					gglUnfinishedOrder = null;
				}
				else
				{
				    ErrorEngine.LogError
				    (
				        "GGL : QueryUnfinishedOrder : ("
				        + code + " "
				        + message + ")"
				    );
					gglUnfinishedOrder = null;
				}
				gglQueryUnfinishedOrderDone = true;
			};
			
			Payment.queryUnfinishedOrder(success2, failure2);
		}
		
		string GetFormJavascript(string applicationId, Xuid xuid, Order order)
		{
			// Every value is escaped before it goes inside a single-quoted JavaScript literal. A
			// null order gives an empty receipt, signature and purchase id.
			string xAppId = EscapeJs(xuid.getXAppId());
			string xuidString = EscapeJs(xuid.getXuid());
			string receipt = order == null? string.Empty : EscapeJs(order.getReceipt());
			string signature = order == null? string.Empty : EscapeJs(order.getSignature());
			string purchaseId = order == null? string.Empty : EscapeJs(order.getPurchaseId());
			applicationId = EscapeJs(applicationId);
			
			// The script builds a POST form with six hidden inputs, submits it to INQUIRY_FORM_URL
			// and removes it, so the web view navigates to the inquiry page carrying these fields.
			string javascript = 
				"function inquiry_form() {" + 
				"var form = document.createElement('form');" +
				"form.method = 'post';" +
				"form.action = '" + INQUIRY_FORM_URL + "';" +
				// application_id
				"parameter = document.createElement('input');" +
				"parameter.type = 'hidden';" +
				"parameter.name = 'app_id';" +
				"parameter.value  = '" + applicationId + "';" +
				"form.appendChild(parameter);" +
				// x_app_id
				"parameter = document.createElement('input');" +
				"parameter.type = 'hidden';" +
				"parameter.name = 'x_app_id';" +
				"parameter.value = '" + xAppId + "';" +
				"form.appendChild(parameter);" +
				// x_uid
				"parameter = document.createElement('input');" +
				"parameter.type = 'hidden';" +
				"parameter.name = 'x_uid';" +
				"parameter.value = '" + xuidString + "';" +
				"form.appendChild(parameter);" +
				// receipt
				"parameter = document.createElement('input');" +
				"parameter.type = 'hidden';" +
				"parameter.name = 'receipt';" +
				"parameter.value = '" + receipt + "';" +
				"form.appendChild(parameter);" +
				// signature
				"parameter = document.createElement('input');" +
				"parameter.type = 'hidden';" +
				"parameter.name = 'signature';" +
				"parameter.value = '" + signature + "';" +
				"form.appendChild(parameter);" +
				// purchase_id
				"parameter = document.createElement('input');" +
				"parameter.type = 'hidden';" +
				"parameter.name = 'purchase_id';" +
				"parameter.value = '" + purchaseId + "';" +
				"form.appendChild(parameter);" +
				
				"document.body.appendChild(form);" +
				"form.submit();" +
				"document.body.removeChild(form);" +
				"}" +
				"inquiry_form();";
			return javascript;
		}

		static string EscapeJs(string value)
		{
			if (value == null)
				return string.Empty;
			// Backslashes are doubled first so the backslashes added by later replacements are not
			// doubled again. For example, a'b becomes a\'b, and a line break becomes the two
			// characters \n.
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		void StateUpdateHistory()
		{
			// Re-queries only the history, not the balance. Phase 1 records UPDATE, or ERROR with
			// its code on a nonzero status, and phase 2 dispatches.
			if (_statePhase == 0)
			{
				BlockInteraction();
				AnimalMain.Instance.UserData.GGLQueryTransactionHistory();
				_statePhase = 1;
			}
			else if (_statePhase == 1)
			{
				if (AnimalMain.Instance.UserData.GetGGLQueryTransactionHistoryPhase() == 0)
				{
					_stateNext = CRYSTALHISTORY_UPDATE;
					int status;
					string errorMessage;
					AnimalMain.Instance.UserData.GetGGLQueryTransactionHistoryStatus(out status, out errorMessage);
					if (status != 0)
					{
						_errorCodes.Enqueue(status);
						_stateNext = CRYSTALHISTORY_ERROR;
					}
					_statePhase = 2;
				}
			}
			else if (_stateNext != null)
			{
				UnlockInteraction();
				switch ((int)_stateNext)
				{
				case CRYSTALHISTORY_UPDATE:
					// The existing log dialog is re-initialised in place with the current balance
					// and transactions, so the window is not rebuilt.
					CrystalPurchaseLog.CrystalNum crystalNum = new CrystalPurchaseLog.CrystalNum();
					int limit;
					int buy;
					int isMutiple;
					int buyLimit;
					int freeLimit;
					AnimalMain.Instance.UserData.GetBalance(
						out limit,
						out buy,
						out isMutiple,
						out buyLimit,
						out freeLimit);
					crystalNum.purchase = buy;
					crystalNum.purchaseLimit = buyLimit;
					crystalNum.present = isMutiple;
					crystalNum.presentLimit = freeLimit;
					ListEx<CrystalPurchaseLog.Log> crystalLogItem 
						= new ListEx<CrystalPurchaseLog.Log>();	
					QuaviNex.TransactionHistory	transactionHistory;
					AnimalMain.Instance.UserData.GetTransactionHistory(out transactionHistory);
					foreach ( QuaviNex.Transaction t in transactionHistory.getTransactions())
					{
						CrystalPurchaseLog.Log item = new CrystalPurchaseLog.Log();
						System.DateTime date = GetDateTime(t.getDate());
						item.year = date.Year;
						item.month = date.Month;
						item.day = date.Day;
						item.purpose = t.getReason();
						item.purchase = t.getCharge();
						item.present = t.getFree();
						crystalLogItem.Add(item);
					}
					_dialogCrystalPurchaseLog.init(crystalNum,
												   crystalLogItem);
					break;
				default:
					// On error the log window is removed before StateError, which then ends in
					// StateDone.
					ViewEngine.GetInstance().RemoveWindowUI("windowBase");
					mStateMachine.SwitchTo(StateError);
					_statePhase = 0;
					_stateNext = null;
					return;
				}
				mStateMachine.SwitchTo(StateWaitHistory);
				// Phase 2 makes StateWaitHistory resume polling events instead of adding the
				// window again.
				_statePhase = 2;
				_stateNext = null;
			}
		}

		void StateWaitHistory()
		{
			// Phase 0 builds the window once. Phase 1 waits for the AddWindowUI callback, which
			// sets phase 2, and phase 2 polls the window's events. Phase 3 dispatches the pending
			// destination.
			if (_statePhase == 0)
			{
				CrystalPurchaseLog.CrystalNum crystalNum = new CrystalPurchaseLog.CrystalNum();
				int limit;
				int buy;
				int isMutiple;
				int buyLimit;
				int freeLimit;
				AnimalMain.Instance.UserData.GetBalance(
					out limit, 
					out buy,
					out isMutiple,
					out buyLimit,
					out freeLimit);
				crystalNum.purchase = buy;
				crystalNum.purchaseLimit = buyLimit;
				crystalNum.present = isMutiple;
				crystalNum.presentLimit = freeLimit;
				ListEx<CrystalPurchaseLog.Log> crystalLogItem 
					= new ListEx<CrystalPurchaseLog.Log>();	
				QuaviNex.TransactionHistory	transactionHistory;
				AnimalMain.Instance.UserData.GetTransactionHistory(out transactionHistory);
				foreach ( QuaviNex.Transaction t in transactionHistory.getTransactions())
				{
					CrystalPurchaseLog.Log item = new CrystalPurchaseLog.Log();
					System.DateTime date = GetDateTime(t.getDate());
					item.year = date.Year;
					item.month = date.Month;
					item.day = date.Day;
					item.purpose = t.getReason();
					item.purchase = t.getCharge();
					item.present = t.getFree();
					crystalLogItem.Add(item);
				}
				ViewEngine.GetInstance().AddWindowUI
				(
					"crystalPurchaseLog",
					(c) => 
					{
						// The dialog reference is kept so StateUpdateHistory can refresh it later.
						_dialogCrystalPurchaseLog = c as CrystalPurchaseLog;
						_dialogCrystalPurchaseLog.init(crystalNum,
													   crystalLogItem);
						_statePhase = 2;
					},
					null
				);
				_statePhase = 1;
			}
			else if (_statePhase == 2)
			{
				EventInfo eInfo;
				while (ViewEngine.GetInstance().TryPopEvent("Common.Information", out eInfo))
				{
					switch (eInfo.Name)
					{
					case "ClosePress":
					case "EscapePress":
						ViewEngine.GetInstance().RemoveView("Common.Information");
						break;
					}
				}
				
				while (ViewEngine.GetInstance().TryPopEvent("windowBase", out eInfo))
				{
					switch (eInfo.Name)
					{
					case "CLOSE_WINDOWBASE":
						_statePhase = 3;
						_stateNext = CRYSTALHISTORY_DONE;
						ViewEngine.GetInstance().RemoveWindowUI("windowBase");
						break;
					case "START_INFO_CRYSTAL_PURCHASE_LOG":
						// StartInquiry switches state at once but leaves _statePhase at 2, so
						// returning from StateInquiry resumes this polling.
						StartInquiry();
						break;
					case "START_RELOAD_CRYSTAL_PURCHASE_LOG":
						_statePhase = 3;
						_stateNext = CRYSTALHISTORY_UPDATE;
						break;
					}
				}	
			}
			else if (_stateNext != null)
			{
				// Only DONE and UPDATE are dispatched, and the phase and pending value are reset
				// either way.
				switch ((int)_stateNext)
				{
					case CRYSTALHISTORY_DONE:
						mStateMachine.SwitchTo(() => StateDone());
						break;
					case CRYSTALHISTORY_UPDATE:
						mStateMachine.SwitchTo(() => StateUpdateHistory());
						break;
				}
				_statePhase = 0;
				_stateNext = null;
			}
		}

		DateTime GetDateTime(String date)
		{
			int year = 0;
			int month = 0;
			int day = 0;
			try
			{
				// Reads fixed positions: 0-3 for the year, 5-6 for the month and 8-9 for the day,
				// so characters 4 and 7 are skipped whatever they are. A null or short string, or
				// a non-numeric field, falls back to year 1, month 1, day 1.
				year = Int32.Parse(date.Substring(0,4));
				month = Int32.Parse(date.Substring(5,2));
				day = Int32.Parse(date.Substring(8,2));				
			}
			catch(Exception)
			{
				year = month = day = 1;
			}
		        return new DateTime(year, month, day);
		}

		StateMachine			mStateMachine;
		bool					done;
		bool					inquiryOnly;
		
		/// <summary>
		/// A sub-step counter whose meaning depends on the current state; hand-offs reset it to 0.
		/// </summary>
		int						_statePhase;
		/// <summary>
		/// When non-null, holds one of the constants below as the destination for the next
		/// hand-off.
		/// </summary>
		int?					_stateNext;
		Queue<int>				_errorCodes;
		const int				CRYSTALHISTORY_UPDATE = 111001;
		const int				CRYSTALHISTORY_DONE = 111002;
		const int				CRYSTALHISTORY_ERROR = 999999;
		const int				ALREADY_PROCESSED = 17100;
		const int				CRYSTAL_SHOP_ERROR_TEXT_BASE = 60000000;

		const string			APP_ID = "YOUR_APP_ID";
		const string			PRACTICE_APP_ID = "YOUR_X_APP_ID";
		const string			INQUIRY_FORM_URL = "https://help.publisher.example/?action=inquiry_form";

		// Dialog
		CrystalPurchaseLog  	_dialogCrystalPurchaseLog;
		
		/// <summary>
		/// Set by the Payment callbacks in QueryDataForInquiryForm; StateStartInquiry waits for
		/// both.
		/// </summary>
		bool gglQueryXuidDone;
		bool gglQueryUnfinishedOrderDone;
		Xuid gglXuid;
		Order gglUnfinishedOrder;
		string gglErrorMessage;
		/// <summary>
		/// A frame countdown used by StateStartInquiry before the form is injected.
		/// </summary>
		int wait;
	}
}
