/*
 * Runs a set of nested information screens (rune detail, rune equipping, lord detail and skill
 * detail) as a state machine advanced once per Update call. A caller constructs the object, calls
 * SetStartViewing with the first screen and its arguments, then calls Update each frame until
 * IsDone turns true. Each Show method opens a window and wires its close and back callbacks: close
 * runs funcClose and raises windowBaseClose; back pops and runs the top of funcBackHistory and
 * raises windowBaseBack; the state methods poll those flags and the window events. Opening a
 * nested screen pushes the current state onto stateHistory and a reopen action onto
 * funcBackHistory, so one back press undoes both. Selling a rune goes through one or two yes/no
 * popups whose delegates set flags that the waiting states poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Jalsato;
using Jalsato.Ville;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;

using Jalsato.Service.Susanoo.Ui;

using Error = Jalsato.Service.Susanoo.UserData.Data.Error;
using PlayerRune = Jalsato.Service.Susanoo.UserData.Player.Rune;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;

namespace Jalsato.Service.Susanoo
{
    public class Information
    {
		/// <summary>
		/// Selects which screen SetStartViewing opens and which state StateWait enters; it also
		/// fixes how SetStartViewing reads its arg array.
		/// </summary>
		public enum StartViewing{
			RuneInformation,
			RuneEquip,
			LordInformation,		// Lord Detail
			SkillInformation,		// Rune Skill
		}
		/// <summary>
		/// Set only by StateDone; the owner polls it to know the flow has ended.
		/// </summary>
		public bool IsDone;
		/// <summary>
		/// True only when the flow ended through Close, not through a back press from the first
		/// screen or a finished sale.
		/// </summary>
		public bool TappedClose;

		private StartViewing startViewing;
		private bool setStartViewing = false;
		/// <summary>
		/// States to return to on Back; StateWait pushes StateDone first, so backing out of the
		/// first screen ends the flow.
		/// </summary>
		Stack<Action> stateHistory = null;
		/// <summary>
		/// Actions that reopen the previous screen, kept in step with stateHistory; the bottom
		/// entry is the caller's onBack from SetStartViewing.
		/// </summary>
		Stack<Action> funcBackHistory = null;
		Action funcClose = null;

		/// <summary>
		/// Raised by window callbacks and polled by the state methods; each Show method lowers both
		/// before opening its window.
		/// </summary>
		bool windowBaseClose = false;
		bool windowBaseBack = false;

		PlayerRune selectedPlayerRune = null;
		/// <summary>
		/// Stays null unless SetStartViewing receives a second argument for the rune screen;
		/// StartRuneRepair passes it on as is.
		/// </summary>
		MapObject blacksmith = null;

		StateMachine mStateMachine;
		uint selectLordId;
		RuneDetail runeDetail = null;
		RuneData runeForSaleData = null;
		bool isSellRuneConfirmationDone = false;
		bool shouldSellRune = false;
		/// <summary>
		/// Non-null only while a crystal purchase dialog for a repair is open; StateRuneDetail
		/// updates it each frame.
		/// </summary>
		CrystalConsumptionAndPurchase runeRepairCrystalConsumptionAndPurchase = null;

		const string RUNE_DETAIL_UI_NAME = "runeDetail";
		const string RUNE_EQUIP_UI_NAME = "runeEquipMain";
		const string LORD_DETAIL_UI_NAME = "lordDetail";
		const string SKILL_DETAIL_UI_NAME = "skillDetail";

		/// <summary>
		/// Lord chosen on the equip screen, reused by PushBackToRuneEquip to reopen the same lord's
		/// equip view.
		/// </summary>
		uint runeEquipSelectLordFieldObjectID = 0;

		/// <summary>
		/// Answer and completion flag of the second sale popup, read by StateWaitRuneSellOverFlow.
		/// </summary>
		bool shouldContinueToSellRune = false;
		bool isConfirmationContinueToSellRune = false;

		public Information()
		{
			initState();
		} // END FUNCTION

		public void Update()
		{
			execState();
		} // END FUNCTION

		private void 
		initState()
		{
			IsDone = false;
			TappedClose = false;
			windowBaseBack = false;
			windowBaseClose = false;
			setStartViewing = false;
			stateHistory = new Stack<Action>();
			funcBackHistory = new Stack<Action>();
			funcClose = null;

			// Spawning StateStart means the first Update only moves to StateWait; no screen state
			// runs until SetStartViewing has been called.
			mStateMachine = new StateMachine("Information");
			mStateMachine.Spawn( StateStart );
		} // END FUNCTION

		private void
		execState()
		{
			mStateMachine.Exec();
		} // END FUNCTION

		private void
		Back()
		{
			// Switches to whichever state the last navigation pushed; the reopen action for that
			// screen has already run from the window's back callback.
			mStateMachine.SwitchTo( stateHistory.Pop() );
		} // END FUNCTION

		private void
		Close()
		{
			TappedClose = true;
			mStateMachine.SwitchTo( StateDone );
		} // END FUNCTION

		private void
		StateDone()
		{
			// Clearing the history here keeps stale states from being resumed once the flow is
			// over.
			IsDone = true;
			stateHistory.Clear();
			
			mStateMachine.Exit();
		} // END FUNCTION

		#region StateLordDetail
		private void
		StateLordDetail()
		{
			EventInfo windowBaseEvent;
			// Drains this frame's window events; a return leaves the loop and skips the back/close
			// check for this frame.
			while ( ViewEngine.GetInstance().TryPopEvent( "windowBase", out windowBaseEvent ) ) {
				object[] window = null;
				switch (windowBaseEvent.Name)
				{
				// ボタン押下の判定
				case "PRESS_SKILL_INFO_LordDetailEvent":
					{
						window = windowBaseEvent.AttachedData;
						// The event carries the lord id in slot 1; it is kept so the lord screen
						// can be rebuilt when coming back from skills.
						selectLordId = (uint)windowBaseEvent.AttachedData[1];
						ShowSkillDetailFromLordDetail();
					}
					return;
				case "EXEC_BACK_LordDetailEvent":
				// Paging to another lord only retitles the shared window with the name in slot 1;
				// no state change happens.
				case "EXEC_NEXT_LordDetailEvent":
					window = windowBaseEvent.AttachedData;
					string name = (string)windowBaseEvent.AttachedData[1];

					WindowBase windowBaseUI = ViewEngine.GetInstance().GetUIController<WindowBase>( "windowBase" );
					
					if ( windowBaseUI == null ) return;
					
					windowBaseUI.setTitle( name );
					return;
				}
			}

			// Back takes priority over close if both flags are up in the same frame.
			if ( windowBaseBack ) {
				Back();
			}else if ( windowBaseClose ) {
				Close();
			}
		} // END FUNCTION

		private void ShowSkillDetailFromLordDetail()
		{
			// The lord window is removed rather than kept underneath; PushBackToLordDetail
			// rebuilds it from selectLordId.
			ViewEngine.GetInstance().RemoveWindowUI("windowBase");
			funcBackHistory.Push(PushBackToLordDetail);
			stateHistory.Push(StateLordDetail);
			ShowSkillDetail(selectLordId);
			mStateMachine.SwitchTo(StateSkillDetail);
		}

		private void PushBackToLordDetail()
		{
			ShowLordDetail(selectLordId);
		}
		#endregion

		#region StateRuneDetail
		private void
		StateRuneDetail()
		{
			// Runs before event handling so a purchase dialog keeps animating and responding while
			// the rune screen is active.
			if (runeRepairCrystalConsumptionAndPurchase != null)
			{
				runeRepairCrystalConsumptionAndPurchase.Update();
			} // END IF
			
			if(runeDetail != null)
			{
				runeDetail.update();
			}

			EventInfo windowBaseUIEvent;
			while ( ViewEngine.GetInstance().TryPopEvent( "windowBase", out windowBaseUIEvent ) ) {
				switch (windowBaseUIEvent.Name)
				{
				case "EQUIP_RuneDetailEvent":
					{
						// Equips the rune currently shown, which may differ from the one the
						// screen was opened with if the user paged through the list.
						selectedPlayerRune = runeDetail.getNowRuneData().PlayerRune;
						ShowRuneEquipFromRuneDetail(selectedPlayerRune.player_rune_id);
					}
					return;
				case "SELL_RuneDetailEvent":
				{
					object[] attachedData = windowBaseUIEvent.AttachedData;
					// Slot 0 must repeat the event name and slot 1 holds the RuneData; any other
					// payload is ignored.
					if (attachedData != null && 
						attachedData.Length > 0 &&
						((string) attachedData[0]).Equals("SELL_RuneDetailEvent"))
					{
						RuneData runeData = (RuneData) attachedData[1];
						runeForSaleData = runeData;
						int sellPrice = runeData.getRune().SellPrice;
						// The sell price replaces the #{Amount} placeholder, e.g. a SellPrice of
						// 300 yields the text with 300 in its place.
						string message = MasterText.GetText(11000011u).Replace("#{Amount}", sellPrice.ToString());
						ShowSellRuneConfirmation(message);
						mStateMachine.SwitchTo(StateWaitRuneSell);
					} // END IF
				}
				// break leaves only the switch, so the loop keeps draining events in the same
				// frame even after switching to StateWaitRuneSell.
				break;
				case "REPAIR_RuneDetailEvent":
				{
					object[] attachedData = windowBaseUIEvent.AttachedData;
					if (attachedData != null && 
						attachedData.Length > 0 &&
						((string) attachedData[0]).Equals("REPAIR_RuneDetailEvent"))
					{
						RuneData runeData = (RuneData) attachedData[1];
						StartRuneRepair(runeData);
					} // END IF
				}
				break;
				case "SET_FAVORITE_RuneDetailEvent":
				{
					object[] attachedData = windowBaseUIEvent.AttachedData;
					if (attachedData != null && 
						attachedData.Length > 0 &&
						((string) attachedData[0]).Equals("SET_FAVORITE_RuneDetailEvent"))
					{
						RuneData runeData = (RuneData) attachedData[1];
						// Marks the rune as favorite and confirms with a white toast; removing the
						// favorite below shows no toast.
						AnimalMain.Instance.UserData.SetFavoriteRune(runeData, true);
						string message = MasterText.GetText(11000016u);
						Toast.SharedInstance().PopupMessage(message, Color.white);
					} // END IF
                }
                break;
                case "REMOVE_FAVORITE_RuneDetailEvent":
				{
					object[] attachedData = windowBaseUIEvent.AttachedData;
					if (attachedData != null &&
						attachedData.Length > 0 &&
						((string) attachedData[0]).Equals("REMOVE_FAVORITE_RuneDetailEvent"))
					{
						RuneData runeData = (RuneData) attachedData[1];
						AnimalMain.Instance.UserData.SetFavoriteRune(runeData, false);
					} // END IF
				}
				break;
				}
			}

			if ( windowBaseBack ) {
				Back();
			}else if ( windowBaseClose ) {
				Close();
			}
		} // END FUNCTION

		private void ShowRuneEquipFromRuneDetail(ulong playerRuneID)
		{
			ViewEngine.GetInstance().RemoveWindowUI("windowBase");
			funcBackHistory.Push(PushBackToRuneDetail);
			stateHistory.Push(StateRuneDetail);
			// Lord id 0 with a rune id opens equipping for that rune rather than for a given lord.
			ShowRuneEquip(0, playerRuneID);
			mStateMachine.SwitchTo(StateRuneEquip);
		}

		private void PushBackToRuneDetail()
		{
			ShowRuneDetail(selectedPlayerRune);
		}

		private void ShowSellRuneConfirmation(string msg)
		{
			// Reset before showing so StateWaitRuneSell waits for this popup's own close callback;
			// yes or no only set shouldSellRune.
			isSellRuneConfirmationDone = false;
			ViewEngine viewEngine = ViewEngine.GetInstance();
			LwfPopupWindow.ButtonDelegator yesButtonDelegate = new LwfPopupWindow.ButtonDelegator(delegate() {
				shouldSellRune = true;
			});
			LwfPopupWindow.ButtonDelegator noButtonDelegate = new LwfPopupWindow.ButtonDelegator(delegate() {
				shouldSellRune = false;
			});
			LwfPopupWindow.PostPopupDelegator delegatorOnClose = new LwfPopupWindow.PostPopupDelegator(delegate() {
				isSellRuneConfirmationDone = true;
			});
			ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL,
                                               msg, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, delegatorOnClose, yesButtonDelegate, noButtonDelegate,null);
		}
		
		private void StartRuneRepair(RuneData runeData)
		{
			int scheduleTimestamp;
			int necessaryOrb;
			// CanStartRuneRepair decides the path; NotEnoughOrb offers to cover the cost with
			// crystals instead of failing.
			Error error = AnimalMain.Instance.UserData.CanStartRuneRepair(blacksmith, runeData, out scheduleTimestamp, out necessaryOrb);
			if (error == Error.NotEnoughOrb)
			{
				long playerCrystal = AnimalMain.Instance.UserData.GetPlayerCrystal();
				uint necessaryCrystal = (uint) Converter.OrbToCrystal(necessaryOrb);
				// Shortfall is clamped at zero, e.g. needing 50 crystals with 30 held gives 20,
				// with 80 held gives 0.
				long notEnoughCrystal = ((long) necessaryCrystal) > playerCrystal ? ((long) necessaryCrystal) - playerCrystal : 0;
				runeRepairCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
				// The confirm delegate starts the repair and clears the dialog field; the cancel
				// delegate below only clears it, ending the per-frame updates.
				runeRepairCrystalConsumptionAndPurchase.Init(necessaryCrystal, (uint) notEnoughCrystal, delegate(object _) {
					AnimalMain.Instance.UserData.StartRuneRepair(blacksmith, runeData);
					int scheduleTimestamp_;
					int necessaryOrb_;
					Error error_ = AnimalMain.Instance.UserData.CanFinishRuneRepairNow(runeData, out scheduleTimestamp_, out necessaryOrb_);
					runeRepairCrystalConsumptionAndPurchase = null;
				}, MasterText.GetText(22000001u), MasterText.GetText(22000002u), null, delegate(object _) {
					runeRepairCrystalConsumptionAndPurchase = null;
				});
			} // END IF
			else if (error == Error.NoError)
			{
				AnimalMain.Instance.UserData.StartRuneRepair(blacksmith, runeData);
				int scheduleTimestamp_;
				int necessaryOrb_;
				Error error_ = AnimalMain.Instance.UserData.CanFinishRuneRepairNow(runeData, out scheduleTimestamp_, out necessaryOrb_);
			} // END ELSE-IF
			else if (error == Error.NoBlacksmithAvailable)
			{
				string message = MasterText.GetText(11000031u);
				Toast.SharedInstance().PopupMessage(message, Color.red);
			} // END ELSE-IF
			else
			{
				// Any error other than the three handled ones is treated as a broken state and
				// thrown.
				throw new InvalidOperationException("unknown CanStartRuneRepair error: " + error);
			} // END ELSE
		} // END FUNCTION
		#endregion

		#region StateRuneEquip
		private void
		StateRuneEquip()
		{
			EventInfo eventInfo;
			// Events come from the equip UI itself, not from windowBase, since this screen is
			// added through AddRuneEquipMainUI.
			while ( ViewEngine.GetInstance().TryPopEvent( RUNE_EQUIP_UI_NAME, out eventInfo ) ) {
				switch (eventInfo.Name)
				{
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_alon":
					// Each lord event stores a fixed field object id, then opens that lord's
					// detail through the same helper.
					runeEquipSelectLordFieldObjectID = 608000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_davin":
					runeEquipSelectLordFieldObjectID = 607000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_didi":
					runeEquipSelectLordFieldObjectID = 606000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_fennel":
					runeEquipSelectLordFieldObjectID = 600000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_ford":
					runeEquipSelectLordFieldObjectID = 609000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_fraga":
					runeEquipSelectLordFieldObjectID = 602000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_kyzer":
					runeEquipSelectLordFieldObjectID = 605000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_lemlus":
					runeEquipSelectLordFieldObjectID = 601000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_luko":
					runeEquipSelectLordFieldObjectID = 604000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_merrill":
					runeEquipSelectLordFieldObjectID = 612000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_mighorn":
					runeEquipSelectLordFieldObjectID = 613000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_nelfy":
					runeEquipSelectLordFieldObjectID = 603000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_ryuki":
					runeEquipSelectLordFieldObjectID = 611000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_ryzac":
					runeEquipSelectLordFieldObjectID = 610000;
					ShowLordDetailFromRuneEquip();
					return;
				case "SHOW_LORD_INFO_RuneEquipMainEvent_lord_tsubaki":
					runeEquipSelectLordFieldObjectID = 614000;
					ShowLordDetailFromRuneEquip();
					return;
				case "BACK_RuneEquipMainEvent":
					// The equip UI is removed explicitly before leaving, because Back and Close
					// only change state.
					ViewEngine.GetInstance().RemoveUI(RUNE_EQUIP_UI_NAME);
					Back();
					return;
				case "CLOSE_RuneEquipMainEvent":
					ViewEngine.GetInstance().RemoveUI(RUNE_EQUIP_UI_NAME);
					Close();
					return;
				}
			}
		} // END FUNCTION

		private void ShowLordDetailFromRuneEquip()
		{
				// Order matters: the equip UI goes first, then the reopen action and return state
				// are pushed before the lord window opens.
				ViewEngine.GetInstance().RemoveUI(RUNE_EQUIP_UI_NAME);
				funcBackHistory.Push(PushBackToRuneEquip);
				stateHistory.Push(StateRuneEquip);
				ShowLordDetail(runeEquipSelectLordFieldObjectID);
				mStateMachine.SwitchTo(StateLordDetail);
		}

		private void PushBackToRuneEquip()
		{
			// Reopens equipping for the lord that was selected; playerRuneID defaults to 0.
			ShowRuneEquip(runeEquipSelectLordFieldObjectID);
		}
		#endregion

		#region StateSkillDetail
		private void
		StateSkillDetail()
		{
			// Reached after the skill window's back callback has already reopened the previous
			// screen.
			if ( windowBaseBack ) {
				Back();
				// Lowering the flag after Back keeps the restored state from acting on the same
				// press on its next run.
				windowBaseBack = false;
			}else if ( windowBaseClose ) {
				Close();
				windowBaseClose = false;
			}
		} // END FUNCTION
		#endregion

		private void
		StateStart()
		{
			mStateMachine.SwitchTo( StateWait );
		} // END FUNCTION

		private void
		StateWait()
		{
			if (setStartViewing)
			{
				// StateDone sits at the bottom of the history so backing out of the first screen
				// ends the flow.
				stateHistory.Push(StateDone);
				// Each value enters the matching screen state; the window was already opened by
				// SetStartViewing.
				switch (startViewing)
				{
				case StartViewing.RuneInformation:
						mStateMachine.SwitchTo( StateRuneDetail );
						return;
				case StartViewing.RuneEquip:
						mStateMachine.SwitchTo( StateRuneEquip );
						return;
				case StartViewing.LordInformation:
						mStateMachine.SwitchTo( StateLordDetail );
						return;
				case StartViewing.SkillInformation:
						mStateMachine.SwitchTo( StateSkillDetail );
						return;
				}
			}
		} // END FUNCTION
		
		public void
		SetStartViewing(StartViewing start, Action onClose, Action onBack, object[] arg)
		{
			// Calling this before the next Update is what lets StateWait leave its idle loop.
			setStartViewing = true;
			startViewing = start;
			funcClose = onClose;
			// The caller's onBack becomes the bottom reopen action, run when the first screen's
			// back button is pressed.
			funcBackHistory.Push(onBack);
			
			switch (startViewing)
			{
				case StartViewing.RuneInformation:
					blacksmith = null;
					// A second argument supplies the blacksmith for repairs; with one argument it
					// stays null.
					if (arg.Length >= 2) {
						blacksmith = (MapObject) arg[1];
					}
					// arg[0] must be a PlayerRune here and a uint for the other three cases; a
					// wrong type throws on the cast.
					ShowRuneDetail((PlayerRune)arg[0]);
					break;

				case StartViewing.RuneEquip:
					ShowRuneEquip((uint)arg[0]);
					break;

				case StartViewing.LordInformation:
					ShowLordDetail((uint)arg[0]);
					break;

				case StartViewing.SkillInformation:
					ShowSkillDetail((uint)arg[0]);
					break;
				
				default:
					break;
			}
		}
		
		
		/*
		 * WindowのClose、Backの入力を監視して
		 * Actionを実行する
		 */
		public void
		ShowRuneEquip(uint fieldObjectLordID, ulong playerRuneID = 0)
		{
				ViewEngine.GetInstance().AddRuneEquipMainUI( ()=>{
					if (funcClose != null) {funcClose();};
				}, ()=> {
					// Back runs the top reopen action; the state change itself comes from the BACK
					// event in StateRuneEquip.
					if (funcBackHistory.Peek() != null) {
						funcBackHistory.Pop()();
					};
				}, fieldObjectLordID, playerRuneID, RUNE_EQUIP_UI_NAME );
		} // END FUNCTION
		
		
		/*
		 * Windowのinstance生成後に初期化を行います
		 */
		public void
		ShowRuneDetail(PlayerRune playerRune)
		{
			windowBaseBack = false;
			windowBaseClose = false;
			
			ListEx<RuneData> runeList;
			RuneData runeData;
			// Loads both the rune to show and the list it belongs to, which the detail screen uses
			// for paging.
			AnimalMain.Instance.UserData.GetPlayerRune(playerRune.player_rune_id, out runeList, out runeData);
			
			ViewEngine.GetInstance().AddWindowUI( RUNE_DETAIL_UI_NAME, (object c) =>
			{
				// The created window is kept in runeDetail so StateRuneDetail can update it and
				// read the rune now on screen.
				runeDetail = c as RuneDetail;
				runeDetail.init(runeData, runeList, false);
			}, ()=> {
				if (funcClose != null) {funcClose();};
				windowBaseClose = true;
			}, ()=>{
				// The reopen action runs before the flag is raised because it calls another Show
				// method that lowers both flags.
				if (funcBackHistory.Peek() != null) {
					funcBackHistory.Pop()();
				};
				windowBaseBack = true;
			} );
		} // END FUNCTION

		private void
		ShowLordDetail(uint lordID)
		{
			windowBaseBack = false;
			windowBaseClose = false;
			
			LordDetailData lordDetailData;
			ListEx<LordDetailData> lordDetailList;
			AnimalMain.Instance.UserData.GetLordDetailData(lordID, out lordDetailData, out lordDetailList);
			
			ViewEngine.GetInstance().AddWindowUI( LORD_DETAIL_UI_NAME, (object c) =>
			{
				LordDetail c_ = c as LordDetail;
				c_.init(lordDetailData, lordDetailList);
			},()=> {
				if (funcClose != null) {funcClose();};
				windowBaseClose = true;
			},()=>{
				if (funcBackHistory.Peek() != null) {
					funcBackHistory.Pop()();
				};
				windowBaseBack = true;
			}, true, lordDetailData.LordName);
		} // END FUNCTION

		private void
		ShowSkillDetail(uint lordID)
		{
			windowBaseBack = false;
			windowBaseClose = false;
			
			SkillDetailData aSkill;
			SkillDetailData pSkill;
			AnimalMain.Instance.UserData.GetSkillDetailData(lordID, out aSkill, out pSkill);
			
			ViewEngine.GetInstance().AddWindowUI( SKILL_DETAIL_UI_NAME, (object c) =>
			{
				SkillDetail c_ = c as SkillDetail;
				// The skill window title source is looked up from the master field object data by
				// the same id used for the skills.
				MasterFieldObject.Element fieldObject = MasterFieldObject.Get(lordID);
				c_.init(fieldObject.NameLwf, aSkill, pSkill);
			},()=> {
				if (funcClose != null) {funcClose();};
				windowBaseClose = true;
			},()=>{
				if (funcBackHistory.Peek() != null) {
					funcBackHistory.Pop()();
				};
				windowBaseBack = true;
			});
		} // END FUNCTION
		
		private void StateWaitRuneSell()
		{
			// Waits for the sale popup to close; the flags are cleared on use so the next popup
			// starts from false.
			if (isSellRuneConfirmationDone)
			{
				isSellRuneConfirmationDone = false;
				if (shouldSellRune)
				{
					shouldSellRune = false;
					int scheduleTimestamp;
					int sellingCapacity;
					// Checks the sale for a one-rune list; sellingCapacity above zero triggers a
					// second confirmation with that amount.
					Error error = AnimalMain.Instance.UserData.CanSellRune(new ListEx<RuneData>{runeForSaleData}, out scheduleTimestamp, out sellingCapacity);
					switch (error)
					{
						case Error.NoError:
						if (sellingCapacity > 0)
						{
							string message = MasterText.GetText(23000002u).Replace("#{Amount}", sellingCapacity.ToString());
							ShowConfirmWhetherToContinue(message);
							mStateMachine.SwitchTo(StateWaitRuneSellOverFlow);
						} // END IF
						else
						{
						AnimalMain.Instance.UserData.SellRune(new ListEx<RuneData>{runeForSaleData});
						// A completed sale ends the whole flow without running funcClose, so
						// TappedClose stays false.
						mStateMachine.SwitchTo(StateDone);
						} // END ELSE
						break;
						case Error.IllegalState:
						// Each refusal reason shows its own red toast and returns to the rune
						// screen, which is still open.
						Toast.SharedInstance().PopupMessage(MasterText.GetText(11000012u), Color.red);
							mStateMachine.SwitchTo(StateRuneDetail);
						break;
						case Error.FavoriteRune:
						Toast.SharedInstance().PopupMessage(MasterText.GetText(11000013u), Color.red);
							mStateMachine.SwitchTo(StateRuneDetail);
						break;
						case Error.RuneAttached:
						Toast.SharedInstance().PopupMessage(MasterText.GetText(11000014u), Color.red);
							mStateMachine.SwitchTo(StateRuneDetail);
						break;
						default:
							mStateMachine.SwitchTo(StateRuneDetail);
						break;
					} // END SWITCH
				} // END IF
				else
				{
					mStateMachine.SwitchTo(StateRuneDetail);
				} // END ELSE
			} // END IF
		} // END FUNCTION

		private void ShowNotEnoughStorage(string msg)
		{
			// Shows a one-button popup with msg and no callbacks.
			ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK,
                                               msg, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, null, null, null, null);
		}

		private void ShowConfirmWhetherToContinue(string msg)
		{
			ViewEngine viewEngine = ViewEngine.GetInstance();
			LwfPopupWindow.ButtonDelegator yesButtonDelegate = new LwfPopupWindow.ButtonDelegator(delegate() {
				shouldContinueToSellRune = true;
			});
			LwfPopupWindow.ButtonDelegator noButtonDelegate = new LwfPopupWindow.ButtonDelegator(delegate() {
				shouldContinueToSellRune = false;
			});
			LwfPopupWindow.PostPopupDelegator delegatorOnClose = new LwfPopupWindow.PostPopupDelegator(delegate() {
				isConfirmationContinueToSellRune = true;
			});
			// Same pattern as the first sale popup: yes/no set the answer, the close callback
			// signals completion.
			ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL,
                                               msg, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, delegatorOnClose, yesButtonDelegate, noButtonDelegate, null);
		}

		private void StateWaitRuneSellOverFlow()
		{
			// Polls until the second popup closes; yes sells the rune and ends the flow, no
			// returns to the rune screen.
			if (isConfirmationContinueToSellRune)
			{
				isConfirmationContinueToSellRune = false;
				if (shouldContinueToSellRune)
				{
					shouldContinueToSellRune = false;
					AnimalMain.Instance.UserData.SellRune(new ListEx<RuneData>{runeForSaleData});
					mStateMachine.SwitchTo(StateDone);
				}
				else
				{
					mStateMachine.SwitchTo(StateRuneDetail);
				} // END IF
			} // END IF
		} // END FUNCTION
    } // END CLASS
} // END NAMESPACE
