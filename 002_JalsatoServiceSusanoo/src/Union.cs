/*
 * Drives the union screens as a polled state machine: searching and joining unions, creating one,
 * viewing and editing the player's own union, and managing its members. Init picks a DisplayType
 * and an optional union id. The owner then calls Update repeatedly, which runs the current state
 * through mStateMachine until StateDone sets Done. StateInit opens the windows for the chosen
 * mode, and the browsing states drain UI events from the named windows "windowBase", "windowBase2"
 * and "messageInputDialog". The create, info update, join, kick and role requests go through
 * AnimalMain.Instance.UserData with callbacks that only record their result in fields, which a
 * matching StateWait* method polls before returning to a browsing state or finishing.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo {

	/// <summary>
	/// One instance covers one pass through the union screens. The constructor starts the state
	/// machine, and nothing in the class sets done back to false after StateDone. The owner reads
	/// Done, then hasTargetPlayerId and targetPlayerId, to learn whether the player chose a member
	/// to visit.
	/// </summary>
	public class Union
	{
		/// <summary>
		/// Key for the input block taken around every server request here. The matching
		/// UnlockInteraction calls in the refresh callbacks and StateWait* methods use this same
		/// key.
		/// </summary>
		const string kUnionLoading = "MapTap.Response.Waiting";

		/// <summary>
		/// Holds the current state method. States, popup callbacks and purchase callbacks move it
		/// with SwitchTo.
		/// </summary>
		private Jalsato.Ville.StateMachine mStateMachine;

		/// <summary>
		/// Keyboard opened from the create tab. isUnionNameInput records whether its text goes into
		/// the name field or the description field once it reports done.
		/// </summary>
		private UnityEngine.TouchScreenKeyboard keyboardUnionCreate;
		private bool isUnionNameInput;
		/// <summary>
		/// Purchase dialog flow used when creating a union lacks orbs. StateWaitCreateShortage
		/// builds it lazily and clears it when it finishes or is answered.
		/// </summary>
		private CrystalConsumptionAndPurchase unionCreateCrystalConsumptionAndPurchase;
		/// <summary>
		/// These create parameters are captured on COMPLETE_UNION_CREATE in StateCreate. They are
		/// kept in fields so the shortage dialog's YES path, which runs in a later state, can send
		/// the same CreateUnion request.
		/// </summary>
		private string createUnionName;
		private uint createUnionFlagId;
		private string createUnionMessage;
		private Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType createUnionQualify;
		private Jalsato.Service.Susanoo.ServerAPI.Union.StyleType createUnionStyle;
		private Jalsato.Service.Susanoo.ServerAPI.Union.TalkType createUnionTalk;
		private Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy createUnionRequiredTrophy;
		/// <summary>
		/// Keyboard for the description field of the edit view shown inside my union, in either the
		/// tabbed or the single window.
		/// </summary>
		private UnityEngine.TouchScreenKeyboard keyboardUnionDetail;
		/// <summary>
		/// Keyboard and dialog used to type the reason for excluding a member. The dialog is
		/// assigned in the AddUI callback for "messageInputDialog", and YES on it starts the kick.
		/// </summary>
		private UnityEngine.TouchScreenKeyboard keyboardUnionMemberExclude;
		private MessageInputDialog dialogUnionMemberExclude;
		/// <summary>
		/// Set by the popup callbacks in ShowResignUnionConfirmation and consumed by
		/// StateWaitResign.
		/// </summary>
		private bool isResignUnionConfirmationDone;
		private bool shouldResignUnion;
		/// <summary>
		/// Last detail view seen by StateDetailOtherUnion. The leave-and-join popup uses it to
		/// press join again in single mode.
		/// </summary>
		private UnionJoinDetail unionJoinDetailObjInternal;
		/// <summary>
		/// Id of the member the player chose to visit. It is set just before switching to
		/// StateDone, and 0 means no choice (see hasTargetPlayerId).
		/// </summary>
		public ulong targetPlayerId;
		/// <summary>
		/// Set by the union info callbacks when the server returns no union. StateSearch and
		/// StateDetailOtherUnion turn it into a red toast and leave the current view.
		/// </summary>
		private bool targetUnionWasNotFound;
		private UnityEngine.TouchScreenKeyboard keyboardUnionSearch;
		/// <summary>
		/// Remembers whether search was entered from the my-union tab set. When the other tab is
		/// pressed in StateSearch, this flag sends control back to StateDetail instead of
		/// StateCreate.
		/// </summary>
		private bool fromUnionDetail;
		/// <summary>
		/// Last list view seen by StateSearch. The leave-and-join popup uses it to press join again
		/// in tab mode.
		/// </summary>
		private UnionJoin unionJoinObjInternal;
		/// <summary>
		/// Each request has a finished flag plus result fields that its callback writes. The
		/// StateWait* method for that request polls the flag each pass and reads the results once
		/// it is set.
		/// </summary>
		private bool unionCreateFinished;
		private string unionCreateFinishedError;
		private bool unionInfoUpdateFinished;
		private string unionInfoUpdateFinishedError;
		private bool unionJoinFinished;
		private bool unionJoinFinishedSuccess;
		private string unionJoinFinishedMessage;
		private bool unionMemberKickFinished;
		private string unionMemberKickFinishedError;
		private MyUnion.PlayerInfo[] unionPlayerInfoArrayRefreshed;
		private bool unionMemberRoleUpdateFinished;
		private string unionMemberRoleUpdateFinishedError;
		private MyUnion.PlayerInfo[] unionMembersUpdated;
		/// <summary>
		/// Copied from the role update callback's shouldDemotionToElder. When it is true,
		/// StateWaitMemberRoleUpdate lowers the player's own role in the my-union view to elder.
		/// </summary>
		private bool isUnionLeaderChenged;
		/// <summary>
		/// Purchase dialog for an unpurchased flag. StateWaitUnionFlagPurchase and
		/// StateWaitUnionFlagPurchase2 share it, and only one of them is active at a time.
		/// </summary>
		private CrystalConsumptionAndPurchase unionFlagCrystalConsumptionAndPurchase;
		/// <summary>
		/// Tells StateWaitUnionFlagPurchase where the flag picker came from. When true, it finds
		/// the views through the create tab's UnionCreate and returns to StateCreate. When false,
		/// it finds them through MyUnion and returns to StateDetail.
		/// </summary>
		private bool fromUnionCreate;
		private bool done;
		private DisplayType displayType;
		private ulong targetUnionId;

		/// <summary>
		/// Only builds the state machine. Init must be called before StateInit runs, because
		/// StateInit reads displayType and targetUnionId.
		/// </summary>
		public Union () {
			initState ();
		}

		private void initState ()
		{
			this.mStateMachine = new Jalsato.Ville.StateMachine("Union");
			// StateStart does nothing but switch to StateInit, so window setup happens in
			// StateInit.
			this.mStateMachine.Spawn(this.StateStart);
		}

		private void execState ()
		{
			this.mStateMachine.Exec();
		}

		// 外部でユニオンが更新されていたらメッセージを表示する
		private bool UnionHasBeenUpdatedExternally ()
		{
			// A non-null message means the union changed outside this screen. It is reset before
			// the toast so the toast appears once. The true result makes every caller remove its
			// windows and switch to StateDone.
			string message = AnimalMain.Instance.UserData.GetUnionUpdateMessage();
			if (message != null) {
				AnimalMain.Instance.UserData.ResetUnionUpdateMessage();
				Toast.SharedInstance().PopupMessage(message, UnityEngine.Color.yellow);
				return true;
			}
			return false;
		}

		/// <summary>
		/// targetUnionId defaults to 0 and is only read by the two Single* display types.
		/// </summary>
		public void Init(DisplayType displayType, ulong targetUnionId = 0)
		{
			this.displayType = displayType;
			this.targetUnionId = targetUnionId;
		}

		public bool Done {
			get {
				return this.done;
			}
		}

		public void Update()
		{
			// Each call runs one pass of whichever state is current.
			execState();
		}

		/// <summary>
		/// Trims both strings in place through ref, so callers keep and send the trimmed values. It
		/// then checks in order: empty name, name over 13 characters, description over 66
		/// characters. Only the first failing rule is shown as a red toast. For example, "  Guild
		/// " becomes "Guild" (5 characters) and passes. A 14-character name fails on the name rule
		/// even if the description is also too long. Calling Trim means a null argument throws.
		/// </summary>
		public bool CheckUnionNameAndDescription(ref string name, ref string description)
		{
			string message = null;
			
			name = name.Trim();

			description = description.Trim();

			if (name.Length == 0) {
				message = MasterText.GetText(100000007u);
			}
			else if(name.Length > 13) {
				message = MasterText.GetText(100000004u);
			}
			else if (description.Length > 66) {
				message = MasterText.GetText(100000005u);
			}

			if (message != null) {
				Toast.SharedInstance().PopupMessage(message, UnityEngine.Color.red);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs while the search-tab window shows the create view. Each pass applies a finished
		/// keyboard, then drains windowBase2 events (the separate flag picker window), then
		/// windowBase events. A SwitchTo inside a loop only ends the switch case, not the loop, so
		/// later events queued in the same pass are still handled by this state.
		/// </summary>
		private void StateCreate ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				mStateMachine.SwitchTo(StateDone);
				return;
			}

			// With no window yet there is nothing to do; the state tries again on the next pass.
			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}

			var view = wBase.View<UnionCreate>();
			UnionCreateFlagSelect unionCreateFlagSelectObj = null;

			// The keyboard is dropped after its text is copied, so the same text is not applied
			// again on the next pass.
			if (this.keyboardUnionCreate != null && this.keyboardUnionCreate.done) {
				if (view == null) {
				  return;
				}

				if (this.isUnionNameInput) {
					view.setUnionNameTxt (this.keyboardUnionCreate.text);
				} else {
					view.setDescriptionTxt (this.keyboardUnionCreate.text);
				}

				this.keyboardUnionCreate = null;
			}

			// window2
			Jalsato.Ville.EventInfo ui;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase2", out ui)) {
				switch (ui.Name) {
					case ("FLAG_SELECT_UNION_CREATE_FLAG_SELECT"):
						if (view == null) {
							return;
						}

						// In the create tab the picker is registered on the UnionCreate view, so
						// it is fetched through the overload that takes a UnionCreate.
						this.GetUnionCreateFlagSelectObj(view, ref unionCreateFlagSelectObj);

						var selectedData = unionCreateFlagSelectObj.getSelectedUnit().getData();

						// The selected data is read before finalize and before the window is
						// removed, because the picker is gone afterwards.
						unionCreateFlagSelectObj.finalize();

						ViewEngine.GetInstance().RemoveUI("windowBase2");

						unionCreateFlagSelectObj = null;
						
						view.resetSelectBtn();
						view.setSelectedFlag(selectedData);

						break;
						
					case ("UNPURCHASED_FLAG_SELECT_UNION_CREATE_FLAG_SELECT"): // 未購入のアイコンを選択しました.
						// Marks the picker as coming from the create tab, so the purchase state
						// looks it up through UnionCreate and returns here.
						this.fromUnionCreate = true;
						this.mStateMachine.SwitchTo(this.StateWaitUnionFlagPurchase);
						break;

					case ("CLOSE_WINDOWBASE"):
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						break;
				}
			}

			// window1
			Jalsato.Ville.EventInfo ev;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase", out ev)) {
				object[] param = ev.AttachedData;

				switch (ev.Name) {
					// Switching to the search tab detaches any leftover join detail view.
					// fromUnionDetail is false, so pressing the other tab in search brings the
					// player back to StateCreate.
					case ("TAB_PRESS_WindowBaseEvent"): // 検索タブを押した時.
					if (wBase.contains ("unionJoinDetail")) {
						wBase.getTarget ().DetachLWF ("unionJoinDetail");
					}
					this.fromUnionDetail = false;
					mStateMachine.SwitchTo(StateSearch);
					break;

					case ("PUSH_TXT_UNION_NAME_UNION_CREATE"):
						if (view == null) {
							return;
						}

						this.isUnionNameInput = true;

						// The keyboard starts from the field's current text. The two false
						// arguments turn off autocorrection and multiline.
						this.keyboardUnionCreate = UnityEngine.TouchScreenKeyboard.Open(view.getUnionNameTxt(),
                                                                  UnityEngine.TouchScreenKeyboardType.Default,
                                                                  false,
                                                                  false);

						break;
						
					case ("PUSH_TXT_DESCRIPTION_UNION_CREATE"):
						if (view == null) {
							return;
						}

						this.isUnionNameInput = false;

						this.keyboardUnionCreate = UnityEngine.TouchScreenKeyboard.Open(view.getDescriptionTxt(),
                                                                  UnityEngine.TouchScreenKeyboardType.Default,
                                                                  false,
                                                                  false);

						break;

					case ("COMPLETE_UNION_CREATE"):
						// The event must carry exactly six values. They are the event name again,
						// four integer settings cast to qualify, style, talk and required trophy
						// in that order, and the flag id as a uint. Unboxing needs these boxed
						// values to be exactly int and uint. Events of any other shape are
						// ignored.
						if (param != null && param.Length == 6) {
						   if (((string)param[0]).Equals("COMPLETE_UNION_CREATE")) {
								if (view == null) {
									return;
								}

								this.createUnionName = view.getUnionNameTxt();
								this.createUnionFlagId = (uint)param[5];
								
								this.createUnionMessage = view.getDescriptionTxt();

								this.createUnionQualify = (Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType)((int)param[1]);
								this.createUnionStyle = (Jalsato.Service.Susanoo.ServerAPI.Union.StyleType)((int)param[2]);
								this.createUnionTalk = (Jalsato.Service.Susanoo.ServerAPI.Union.TalkType)((int)param[3]);
								this.createUnionRequiredTrophy = (Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy)((int)param[4]);

								// A failed check has already shown its toast. The state stays here
								// so the player can correct the input.
								if (this.CheckUnionNameAndDescription(ref this.createUnionName, ref this.createUnionMessage) == false) {
									break;
								}

								int remainingCount, needOrb;
								// Only NotEnoughOrb diverts to the purchase flow. Any other
								// result, including other error values, sends CreateUnion directly
								// and leaves the answer to the server.
								Jalsato.Service.Susanoo.UserData.Data.Error hasEnough = AnimalMain.Instance.UserData.CanCreateUnion (out remainingCount, out needOrb);
	
								if (hasEnough == Jalsato.Service.Susanoo.UserData.Data.Error.NotEnoughOrb) {
									this.mStateMachine.SwitchTo (this.StateWaitCreateShortage);
								} else {
									// Cleared before the request so an earlier result cannot end
									// the wait at once. The callback sets it, and it keeps an
									// error only on failure.
									this.unionCreateFinished = false;
									AnimalMain.Instance.UserData.CreateUnion(
		 								this.createUnionName,
										this.createUnionFlagId,
										this.createUnionMessage,
										this.createUnionQualify,
										this.createUnionStyle,
										this.createUnionTalk,
										this.createUnionRequiredTrophy,
										(bool success, string errorMessage) =>
										{
											this.unionCreateFinished = true;
											this.unionCreateFinishedError = success ? null : errorMessage;
										});
		
									// StateWaitCreate releases this block once the callback has
									// reported.
									ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
									this.mStateMachine.SwitchTo(this.StateWaitCreate);
								}
							}
						}

						break;
						
					case ("CLOSE_WINDOWBASE"):
						ViewEngine.GetInstance().RemoveUI("windowBase");
						// Closing the create window ends the whole flow without a visit target.
						this.mStateMachine.SwitchTo(this.StateDone);
						break;
				}
			}

		}

		/// <summary>
		/// Fetches the edit view registered on MyUnion. The result is null when the parent is null
		/// or has none registered.
		/// </summary>
		private void GetUnionCreateObj(MyUnion myUnionObj, ref UnionCreate unionCreateObj)
		{
			unionCreateObj = (myUnionObj != null) ? myUnionObj.getUnionCreateObj() : null;
			if (unionCreateObj == null) {
			  return;
			}
		}


		/// <summary>
		/// Fetches the flag picker registered on MyUnion, where the edit flows from my union store
		/// it.
		/// </summary>
		private void GetUnionCreateFlagSelectObj(MyUnion myUnionObj, ref UnionCreateFlagSelect unionCreateFlagSelectObj)
		{
			unionCreateFlagSelectObj = (myUnionObj != null) ? myUnionObj.getUnionCreateFlagSelectObj() : null;
			if (unionCreateFlagSelectObj == null) {
			  return;
			}
		}


		/// <summary>
		/// Fetches the flag picker registered on a UnionCreate, where the create tab stores it.
		/// </summary>
		private void GetUnionCreateFlagSelectObj(UnionCreate unionCreateObj, ref UnionCreateFlagSelect unionCreateFlagSelectObj)
		{
			unionCreateFlagSelectObj = (unionCreateObj != null) ? unionCreateObj.getUnionCreateFlagSelectObj() : null;
			if (unionCreateFlagSelectObj == null) {
			  return;
			}
		}


		/// <summary>
		/// Fetches the join detail view registered on the search list.
		/// </summary>
		private void GetUnionJoinDetailObj(UnionJoin unionJoinObj, ref UnionJoinDetail unionJoinDetailObj)
		{
			unionJoinDetailObj = (unionJoinObj != null) ? unionJoinObj.getUnionJoinDetailObj() : null;
			if (unionJoinDetailObj == null) {
			  return;
			}
		}

		/// <summary>
		/// Runs while the tabbed window shows my union (TabDetail mode, or after returning from
		/// search). It serves three event sources in order: the exclude-reason dialog, windowBase2
		/// (the flag picker window opened from the edit view), and windowBase (tabs, back button,
		/// edit form and member actions).
		/// </summary>
		private void StateDetail ()
		{
			if (UnionHasBeenUpdatedExternally())
			{
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				ViewEngine.GetInstance().RemoveUI("messageInputDialog");
				this.mStateMachine.SwitchTo(this.StateDone);

				return;
			}

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}

			var view = wBase.View<MyUnion>();
			UnionCreate unionCreateObj = null;
			UnionCreateFlagSelect unionCreateFlagSelectObj = null;

			// Description text from the keyboard is written back to the edit view. The view is
			// only looked up when both myUnion and unionCreate are attached.
			if (this.keyboardUnionDetail != null && this.keyboardUnionDetail.done) {
				if (wBase.contains("myUnion") && wBase.contains("unionCreate")) {
					this.GetUnionCreateObj(view, ref unionCreateObj);
				}

				unionCreateObj.setDescriptionTxt (this.keyboardUnionDetail.text);

				this.keyboardUnionDetail = null;
			}

			if (this.keyboardUnionMemberExclude != null && this.keyboardUnionMemberExclude.done) {
				// Copies the typed exclusion reason into the dialog, where YES later reads it
				// back.
				this.dialogUnionMemberExclude.setMessage(this.keyboardUnionMemberExclude.text);

				this.keyboardUnionMemberExclude = null;
			}

			// message
			Jalsato.Ville.EventInfo wBase_m1;
			while (ViewEngine.GetInstance().TryPopEvent ("messageInputDialog", out wBase_m1)) {
				switch (wBase_m1.Name) {
					case ("CLOSE_MessageInputDialogEvent"):
						ViewEngine.GetInstance().RemoveUI("messageInputDialog");

						break;

					case ("YES_MessageInputDialogEvent"):
						if (view == null) {
							return;
						}
						// The member to exclude is whichever row is currently selected in the
						// my-union list (_nowUnit); the dialog event carries no player.
						var playerInfo = view._nowUnit.getPlayerInfo();

						string reason = this.dialogUnionMemberExclude.getMessage();
		
						// Clears the previous result first. On success the callback stores the
						// refreshed member list, and StateWaitMemberKick draws it.
						this.unionMemberKickFinished = false;
		
						this.unionPlayerInfoArrayRefreshed = null;
		
						AnimalMain.Instance.UserData.KickUnionMember(
							playerInfo.id,
							reason,
							(bool success, string errorMessage, MyUnion.PlayerInfo[] unionPlayerInfoArray) =>
							{
								this.unionMemberKickFinished = true;
								this.unionMemberKickFinishedError = success ? null : errorMessage;
								this.unionPlayerInfoArrayRefreshed = success ? unionPlayerInfoArray : null;
							});
		
						// The dialog is closed before the wait starts, so the reason cannot be
						// edited while the request runs.
						ViewEngine.GetInstance().RemoveUI("messageInputDialog");

						ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
						this.mStateMachine.SwitchTo(this.StateWaitMemberKick);

						break;

					case ("NO_MessageInputDialogEvent"):
						ViewEngine.GetInstance().RemoveUI("messageInputDialog");

						break;

					case ("INPUT_START_MessageInputDialogEvent"):
						// Opens the keyboard with the reason typed so far.
						this.keyboardUnionMemberExclude =
						    UnityEngine.TouchScreenKeyboard.Open(this.dialogUnionMemberExclude.getMessage(),
						                                      UnityEngine.TouchScreenKeyboardType.Default,
						                                      false,
						                                      false);
						break;
				}
			}

			// 選択リスト系画面
			Jalsato.Ville.EventInfo wBase_m2;
			while (ViewEngine.GetInstance().TryPopEvent ("windowBase2", out wBase_m2)) {
				switch (wBase_m2.Name) {
					case ("FLAG_SELECT_UNION_CREATE_FLAG_SELECT"):
						if (view == null) {
							return;
						}

						// Here both the edit view and the picker are registered on MyUnion, unlike
						// in the create tab.
						this.GetUnionCreateObj(view, ref unionCreateObj);
						this.GetUnionCreateFlagSelectObj(view, ref unionCreateFlagSelectObj);

						var selectedData = unionCreateFlagSelectObj.getSelectedUnit().getData();

						unionCreateFlagSelectObj.finalize();
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						
						unionCreateFlagSelectObj = null;

						unionCreateObj.resetSelectBtn();

						unionCreateObj.setSelectedFlag(selectedData);

						break;
						
					case ("UNPURCHASED_FLAG_SELECT_UNION_CREATE_FLAG_SELECT"): // 未購入のアイコンを選択しました.
						// False makes StateWaitUnionFlagPurchase look up the views through MyUnion
						// in windowBase and return to StateDetail.
						this.fromUnionCreate = false;
						this.mStateMachine.SwitchTo(this.StateWaitUnionFlagPurchase);
						break;

					case ("CLOSE_WINDOWBASE"):
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						break;
				}
			}

			Jalsato.Ville.EventInfo wBase_1;
			while (ViewEngine.GetInstance().TryPopEvent ("windowBase", out wBase_1)) {
				object[] param = wBase_1.AttachedData;

				switch (wBase_1.Name) {

					// Leaving for the search tab detaches both child views of my union.
					// fromUnionDetail is set so search can bring the player back here.
					case ("TAB_PRESS_WindowBaseEvent"): // 検索タブを押した時.
					if (wBase.contains ("unionCreate")) {
						wBase.getTarget ().DetachLWF ("unionCreate");
					}
					if (wBase.contains ("unionJoinDetail")) {
						wBase.getTarget ().DetachLWF ("unionJoinDetail");
					}
					this.fromUnionDetail = true;
					mStateMachine.SwitchTo(StateSearch);
					break;

					case ("ON_PRESS_BACK_BUTTON"):
						// Back closes the edit view and shows my union again, redrawn from the
						// union info currently stored in UserData.
						if (wBase.contains("myUnion") && wBase.contains("unionCreate")) {
							this.GetUnionCreateObj(view, ref unionCreateObj);

							unionCreateObj.finalize();

							wBase.getTarget().DetachLWF("unionCreate");
							unionCreateObj = null;
							
							wBase.disableBtnBack();
							view.setVisible(true);
							view.refreshUnionInfo(AnimalMain.Instance.UserData.GetUnionInfo());
						}

						break;

					case ("PUSH_TXT_UNION_NAME_UNION_CREATE"):
						// The union name cannot be edited from my union, so this press is ignored.
						break;

					case ("PUSH_TXT_DESCRIPTION_UNION_CREATE"):
						if (wBase.contains("myUnion") && wBase.contains("unionCreate")) {
							this.GetUnionCreateObj(view, ref unionCreateObj);

							this.keyboardUnionDetail = UnityEngine.TouchScreenKeyboard.Open(unionCreateObj.getDescriptionTxt(),
                                                                      UnityEngine.TouchScreenKeyboardType.Default,
                                                                      false,
                                                                      false);
						}

						break;
						
					case ("COMPLETE_UNION_CREATE"):
						// The edit form is read from the view with getUnionStatus rather than from
						// event values. It is checked the same way as creation and sent as
						// UpdateUnionInfo, and StateWaitInfoUpdate handles the answer.
						if (wBase.contains("myUnion") && wBase.contains("unionCreate")) {
							this.GetUnionCreateObj(view, ref unionCreateObj);

							string unionCreateName = String.Empty;
							uint selectedFlagId = 0;
							string unionCreateDescription = String.Empty;
							int unionCreateQualify = 0;
							int unionCreateStyle = 0;
							int unionCreateTalk = 0;
							int unionCreateRequiredTrophy = 0;
							
							unionCreateObj.getUnionStatus(out unionCreateName, out selectedFlagId, out unionCreateDescription, out unionCreateQualify, out unionCreateStyle, out unionCreateTalk, out unionCreateRequiredTrophy);

							if (this.CheckUnionNameAndDescription(ref unionCreateName, ref unionCreateDescription) == false) {
								break;
							}

							ViewEngine.GetInstance().BlockInteraction (kUnionLoading, true, 0f);

							this.unionInfoUpdateFinished = false;
							AnimalMain.Instance.UserData.UpdateUnionInfo (unionCreateName,
		                                                  				 selectedFlagId,
		                                                  				 unionCreateDescription,
		                                                  				 (Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType)unionCreateQualify,
		                                                  				 (Jalsato.Service.Susanoo.ServerAPI.Union.StyleType)unionCreateStyle,
		                                                 				 (Jalsato.Service.Susanoo.ServerAPI.Union.TalkType)unionCreateTalk,
								                                          (Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy)unionCreateRequiredTrophy,
								                                          (bool success, string errorMessage)=> {
								                                         	this.unionInfoUpdateFinished = true;
								                                         	this.unionInfoUpdateFinishedError = success ? null : errorMessage;
								                                          });
							this.mStateMachine.SwitchTo(this.StateWaitInfoUpdate);
						}

						break;
						
					case ("RESIGN_FROM_UNION"):
						// The popup answers asynchronously, so StateWaitResign waits for it.
						this.ShowResignUnionConfirmation();
						this.mStateMachine.SwitchTo(this.StateWaitResign);
						break;

					case ("PLAYER_VISIT"):
						// The event carries its name and the chosen PlayerInfo. windowBase is left
						// in place here, whereas the single-window version removes its window
						// before finishing.
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_VISIT")) {
								MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];
								this.targetPlayerId = playerInfo.id;
								this.mStateMachine.SwitchTo(this.StateDone);
							}
						}
						break;
						
					case ("PLAYER_APPOINT_TO_LEADER"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_APPOINT_TO_LEADER")) {
								MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];
								// The three role events differ only in the role sent: Leader,
								// Elder or Member.
								this.UpdateUnionMemberRole(playerInfo, Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Leader);
							}
						}
						break;
						
					case ("PLAYER_APPOINT_TO_ELDER"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_APPOINT_TO_ELDER")) {
								MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];
								this.UpdateUnionMemberRole(playerInfo, Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Elder);
							}
						}
						break;
						
					case ("PLAYER_DEMOTION"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_DEMOTION")) {
								MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];
								this.UpdateUnionMemberRole(playerInfo, Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Member);
							}
						}
						break;
			
					case ("PLAYER_EXCLUDE"):
						// Only opens the reason dialog. The kick itself starts when YES arrives
						// from "messageInputDialog".
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_EXCLUDE")) {
								ViewEngine.GetInstance().AddUI(
								"messageInputDialog",
								(object c) =>
								{
									this.dialogUnionMemberExclude = c as MessageInputDialog;
									this.dialogUnionMemberExclude.init(MasterText.GetText(100801009u), true);
								},
								null,
								-1);
							}
						}
						break;

					case ("CLOSE_WINDOWBASE"):
						ViewEngine.GetInstance().RemoveUI("windowBase");
						this.mStateMachine.SwitchTo(this.StateDone);
						break;
				}
			}
		}

		/// <summary>
		/// StateDetail uses this for its role events, and StateDetailMyUnion repeats the same steps
		/// inline. The callback stores the member list and shouldDemotionToElder even on failure.
		/// StateWaitMemberRoleUpdate only draws the list when there is no error.
		/// </summary>
		private void UpdateUnionMemberRole(MyUnion.PlayerInfo playerInfo, Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role role)
		{
			ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
			this.unionMemberRoleUpdateFinished = false;
			AnimalMain.Instance.UserData.UpdateUnionMemberRole(
				playerInfo.id,
				role,
				(bool success, string errorMessage, MyUnion.PlayerInfo[] members, bool shouldDemotionToElder) =>
				{
					this.unionMemberRoleUpdateFinished = true;
					this.unionMemberRoleUpdateFinishedError = success ? null : errorMessage;
					this.unionMembersUpdated = members;
					this.isUnionLeaderChenged = shouldDemotionToElder;
				});
			this.mStateMachine.SwitchTo(this.StateWaitMemberRoleUpdate);
		}

		/// <summary>
		/// OK or cancel sets shouldResignUnion, and postPopup sets isResignUnionConfirmationDone.
		/// StateWaitResign acts only after that flag is set, and reads shouldResignUnion at that
		/// point.
		/// </summary>
		private void ShowResignUnionConfirmation()
		{
			this.isResignUnionConfirmationDone = false;

			ViewEngine.GetInstance().ShowPopup(
				LwfPopupWindow.WindowType.S,
				LwfPopupWindow.BackgroundType.NORMAL,
				LwfPopupWindow.Label.SHOW_OK_CANCEL,
				MasterText.GetText(100801002u),
				string.Empty,
				string.Empty,
				string.Empty,
				okPopup: () =>
				{
					this.shouldResignUnion = true;
				},
				cancelPopup: () =>
				{
					this.shouldResignUnion = false;
				},
				postPopup: () =>
				{
					this.isResignUnionConfirmationDone = true;
				});
		}

		/// <summary>
		/// Single-window counterpart of StateDetail for SingleDetailMyUnion. All views live in
		/// windowBase2, the flag picker is attached as a child of that window rather than opened as
		/// its own window, and visiting or closing removes windowBase2.
		/// </summary>
		private void StateDetailMyUnion ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				ViewEngine.GetInstance().RemoveUI("messageInputDialog");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");

			if (wBase2 == null) {
				return;
			}

			var view = wBase2.View<MyUnion>();
			UnionCreate unionCreateObj = null;
			UnionCreateFlagSelect unionCreateFlagSelectObj = null;

			// Same write-back as in StateDetail, but the views are looked up in windowBase2.
			if (this.keyboardUnionDetail != null && this.keyboardUnionDetail.done) {
				if (wBase2.contains("myUnion") && wBase2.contains("unionCreate")) {
					this.GetUnionCreateObj(view, ref unionCreateObj);
				}

				unionCreateObj.setDescriptionTxt (this.keyboardUnionDetail.text);

				this.keyboardUnionDetail = null;
			}

			if (this.keyboardUnionMemberExclude != null && this.keyboardUnionMemberExclude.done) {
				this.dialogUnionMemberExclude.setMessage(this.keyboardUnionMemberExclude.text);

				this.keyboardUnionMemberExclude = null;
			}

			// message
			Jalsato.Ville.EventInfo ui;
			while (ViewEngine.GetInstance().TryPopEvent ("messageInputDialog", out ui)) {
				switch (ui.Name) {
					case ("CLOSE_MessageInputDialogEvent"):
						ViewEngine.GetInstance().RemoveUI("messageInputDialog");

						break;

					case ("YES_MessageInputDialogEvent"):
						if (view == null) {
							return;
						}
						var playerInfo = view._nowUnit.getPlayerInfo();

						string reason = this.dialogUnionMemberExclude.getMessage();
		
						this.unionMemberKickFinished = false;
		
						this.unionPlayerInfoArrayRefreshed = null;
		
						AnimalMain.Instance.UserData.KickUnionMember(
							playerInfo.id,
							reason,
							(bool success, string errorMessage, MyUnion.PlayerInfo[] unionPlayerInfoArray) =>
							{
								this.unionMemberKickFinished = true;
								this.unionMemberKickFinishedError = success ? null : errorMessage;
								this.unionPlayerInfoArrayRefreshed = success ? unionPlayerInfoArray : null;
							});
		
						ViewEngine.GetInstance().RemoveUI("messageInputDialog");

						ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
						this.mStateMachine.SwitchTo(this.StateWaitMemberKick);

						break;

					case ("NO_MessageInputDialogEvent"):
						ViewEngine.GetInstance().RemoveUI("messageInputDialog");

						break;

					case ("INPUT_START_MessageInputDialogEvent"):
						this.keyboardUnionMemberExclude =
						    UnityEngine.TouchScreenKeyboard.Open(this.dialogUnionMemberExclude.getMessage(),
						                                      UnityEngine.TouchScreenKeyboardType.Default,
						                                      false,
						                                      false);
						break;
				}
			}

			Jalsato.Ville.EventInfo wBase_2;
			while (ViewEngine.GetInstance().TryPopEvent ("windowBase2", out wBase_2)) {
				object[] param = wBase_2.AttachedData;

				switch (wBase_2.Name) {
					// back_button
					case ("ON_PRESS_BACK_BUTTON_WindowBase2Event"):
						// Back unwinds one level. If the picker is attached, it is finalized and
						// detached, and the hidden edit view is shown again. Otherwise the edit
						// view itself is closed and my union is redrawn. The picker test comes
						// first because all three views are attached while picking.
						if (wBase2.contains("myUnion") && wBase2.contains("unionCreate") && wBase2.contains("unionCreateFlagSelect")) {
						  this.GetUnionCreateObj(view, ref unionCreateObj);
						  this.GetUnionCreateFlagSelectObj(view, ref unionCreateFlagSelectObj);

						  unionCreateFlagSelectObj.finalize();
						  wBase2.getTarget().DetachLWF("unionCreateFlagSelect");
						  unionCreateFlagSelectObj = null;

						  unionCreateObj.setVisible(true);
						} else if (wBase2.contains("myUnion") && wBase2.contains("unionCreate")) {

							this.GetUnionCreateObj(view, ref unionCreateObj);

							unionCreateObj.finalize();

							wBase2.getTarget().DetachLWF("unionCreate");
							unionCreateObj = null;
							
							wBase2.disableBtnBack();
							view.setVisible(true);
							view.refreshUnionInfo(AnimalMain.Instance.UserData.GetUnionInfo());
						}

						break;

					case ("PUSH_TXT_UNION_NAME_UNION_CREATE"):
						break;

					case ("PUSH_TXT_DESCRIPTION_UNION_CREATE"):
						if (wBase2.contains("myUnion") && wBase2.contains("unionCreate")) {
							this.GetUnionCreateObj(view, ref unionCreateObj);

							this.keyboardUnionDetail = UnityEngine.TouchScreenKeyboard.Open(unionCreateObj.getDescriptionTxt(),
                                                                      UnityEngine.TouchScreenKeyboardType.Default,
                                                                      false,
                                                                      false);
						}

						break;
					// flag_select
					case ("FLAG_SELECT_UNION_CREATE_FLAG_SELECT"):
						if (view == null) {
							return;
						}

						// The picker is detached from windowBase2 rather than removing the window,
						// which also holds my union. The edit view is made visible again because
						// attaching the picker hid it.
						this.GetUnionCreateObj(view, ref unionCreateObj);
						this.GetUnionCreateFlagSelectObj(view, ref unionCreateFlagSelectObj);

						var selectedData = unionCreateFlagSelectObj.getSelectedUnit().getData();

						unionCreateFlagSelectObj.finalize();
						wBase2.getTarget().DetachLWF("unionCreateFlagSelect");
						unionCreateFlagSelectObj = null;

						unionCreateObj.resetSelectBtn();

						unionCreateObj.setSelectedFlag(selectedData);
						
						unionCreateObj.setVisible(true);

						break;
						
					case ("UNPURCHASED_FLAG_SELECT_UNION_CREATE_FLAG_SELECT"): // 未購入のアイコンを選択しました.
						// The single-window purchase state always returns to StateDetailMyUnion.
						this.mStateMachine.SwitchTo(this.StateWaitUnionFlagPurchase2);
						break;

					case ("COMPLETE_UNION_CREATE"):
						if (wBase2.contains("myUnion") && wBase2.contains("unionCreate")) {
							this.GetUnionCreateObj(view, ref unionCreateObj);

							string unionCreateName = String.Empty;
							uint selectedFlagId = 0;
							string unionCreateDescription = String.Empty;
							int unionCreateQualify = 0;
							int unionCreateStyle = 0;
							int unionCreateTalk = 0;
							int unionCreateRequiredTrophy = 0;
							
							unionCreateObj.getUnionStatus(out unionCreateName, out selectedFlagId, out unionCreateDescription, out unionCreateQualify, out unionCreateStyle, out unionCreateTalk, out unionCreateRequiredTrophy);

							if (this.CheckUnionNameAndDescription(ref unionCreateName, ref unionCreateDescription) == false) {
								break;
							}

							ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);

							this.unionInfoUpdateFinished = false;
							AnimalMain.Instance.UserData.UpdateUnionInfo (unionCreateName,
		                                                  				 selectedFlagId,
		                                                  				 unionCreateDescription,
		                                                  				 (Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType)unionCreateQualify,
		                                                  				 (Jalsato.Service.Susanoo.ServerAPI.Union.StyleType)unionCreateStyle,
		                                                 				 (Jalsato.Service.Susanoo.ServerAPI.Union.TalkType)unionCreateTalk,
								                                          (Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy)unionCreateRequiredTrophy,
								                                          (bool success, string errorMessage)=> {
								                                         	this.unionInfoUpdateFinished = true;
								                                         	this.unionInfoUpdateFinishedError = success ? null : errorMessage;
								                                          });
							this.mStateMachine.SwitchTo(this.StateWaitInfoUpdate);
						}

						break;
						
					case ("RESIGN_FROM_UNION"):
						this.ShowResignUnionConfirmation();
						this.mStateMachine.SwitchTo(this.StateWaitResign);
						break;

					case ("PLAYER_VISIT"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_VISIT")) {
								MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];
								this.targetPlayerId = playerInfo.id;
								// Removes the single window before finishing, so the owner can go
								// on to the member visit.
								ViewEngine.GetInstance().RemoveUI("windowBase2");
								this.mStateMachine.SwitchTo(this.StateDone);
							}
						}
						break;
						
					case ("PLAYER_APPOINT_TO_LEADER"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_APPOINT_TO_LEADER")) {
								MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];

								// Inline copy of UpdateUnionMemberRole with the Leader role.
								ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
								this.unionMemberRoleUpdateFinished = false;
								AnimalMain.Instance.UserData.UpdateUnionMemberRole(
									playerInfo.id,
									Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Leader,
									(bool success, string errorMessage, MyUnion.PlayerInfo[] members, bool shouldDemotionToElder) =>
									{
										this.unionMemberRoleUpdateFinished = true;
										this.unionMemberRoleUpdateFinishedError = success ? null : errorMessage;
										this.unionMembersUpdated = members;
										this.isUnionLeaderChenged = shouldDemotionToElder;
									});
								this.mStateMachine.SwitchTo(this.StateWaitMemberRoleUpdate);
							}
						}
						break;
						
					case ("PLAYER_APPOINT_TO_ELDER"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_APPOINT_TO_ELDER")) {
							  MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];

							  // Inline copy of UpdateUnionMemberRole with the Elder role.
							  ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
							  this.unionMemberRoleUpdateFinished = false;
							  AnimalMain.Instance.UserData.UpdateUnionMemberRole(
									playerInfo.id,
									Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Elder,
									(bool success, string errorMessage, MyUnion.PlayerInfo[] members, bool shouldDemotionToElder) =>
									{
										this.unionMemberRoleUpdateFinished = true;
										this.unionMemberRoleUpdateFinishedError = success ? null : errorMessage;
										this.unionMembersUpdated = members;
										this.isUnionLeaderChenged = shouldDemotionToElder;
									});
							  this.mStateMachine.SwitchTo(this.StateWaitMemberRoleUpdate);
							}
						}
						break;
						
					case ("PLAYER_DEMOTION"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_DEMOTION")) {
							  MyUnion.PlayerInfo playerInfo = (MyUnion.PlayerInfo)param[1];

							  // Inline copy of UpdateUnionMemberRole with the Member role.
							  ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
							  this.unionMemberRoleUpdateFinished = false;
							  AnimalMain.Instance.UserData.UpdateUnionMemberRole(
									playerInfo.id,
									Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Member,
									(bool success, string errorMessage, MyUnion.PlayerInfo[] members, bool shouldDemotionToElder) =>
									{
										this.unionMemberRoleUpdateFinished = true;
										this.unionMemberRoleUpdateFinishedError = success ? null : errorMessage;
										this.unionMembersUpdated = members;
										this.isUnionLeaderChenged = shouldDemotionToElder;
									});
							  this.mStateMachine.SwitchTo(this.StateWaitMemberRoleUpdate);
							}
						}
						break;
			
					case ("PLAYER_EXCLUDE"):
						if (param != null && param.Length == 2) {
							if (((string)param[0]).Equals("PLAYER_EXCLUDE")) {
								ViewEngine.GetInstance().AddUI(
								"messageInputDialog",
								(object c) =>
								{
									this.dialogUnionMemberExclude = c as MessageInputDialog;
									this.dialogUnionMemberExclude.init(MasterText.GetText(100801009u), true);
								},
								null,
								-1);
							}
						}
						break;

					case ("CLOSE_WindowBase2Event"):
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						this.mStateMachine.SwitchTo(this.StateDone);
						break;
				}
			}
		}

		/// <summary>
		/// Drives SingleDetailOtherUnion, which shows another union in windowBase2 and lets the
		/// player visit a listed member or join. A not-found flag set by
		/// RefreshTargetUnionInfoForSingle shows a red toast, removes windowBase2 and switches to
		/// StateDone.
		/// </summary>
		private void StateDetailOtherUnion ()
		{
			if (this.targetUnionWasNotFound) {
				this.targetUnionWasNotFound = false;

				Toast.SharedInstance().PopupMessage(MasterText.GetText(100801011u), UnityEngine.Color.red);
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
			}

			if (UnionHasBeenUpdatedExternally()) {
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");
			if (wBase2 == null) {
				return;
			}
			var unionJoinDetailObj = wBase2.View<UnionJoinDetail>();

			if (unionJoinDetailObj == null) {
				return;
			}
			// Kept so the leave-and-join popup can press join on this view later.
			this.unionJoinDetailObjInternal = unionJoinDetailObj;

			Jalsato.Ville.EventInfo ui;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase2", out ui)) {
				object[] param = ui.AttachedData;

				switch (ui.Name) {
					case ("visit_PlayerMenuUnionJoinDetail"):
						// The member to visit is the row currently selected in the detail list.
						MyUnion.PlayerInfo playerInfo = unionJoinDetailObj._nowUnit.getPlayerInfo();
						targetPlayerId = playerInfo.id;
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						this.mStateMachine.SwitchTo(this.StateDone);

						break;
						
					case ("JOIN_IN_UNION"):
						// If the player already belongs to a union, only the leave-and-join popup
						// is shown and the state stays. Otherwise the join is sent using the info,
						// status list and member count the detail view holds.
						if (AnimalMain.Instance.UserData.PlayerHasJoinedUnion() == true) {
							this.ShowLeaveAndJoinUnionConfirmation();
						} else {
							MyUnion.UnionInfo unionInfo = unionJoinDetailObj.getUnionInfo();
							ListEx<int> unionStatusList = unionJoinDetailObj.unionStatusList;
						 	int unionMembers = unionJoinDetailObj.unionMembers;
							this.unionJoinFinished = false;
							JoinUnion (unionInfo, unionStatusList, unionMembers);
							ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
							this.mStateMachine.SwitchTo(this.StateWaitJoin);
						}
						break;

					case ("CLOSE_WindowBase2Event"):
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						this.mStateMachine.SwitchTo(this.StateDone);

						break;
				}
			}
		}

		public bool hasTargetPlayerId()
		{
			// 0 stands for no choice. Only the visit events set a nonzero id.
			return this.targetPlayerId != 0;
		}

		private void StateDone ()
		{
			// Terminal state: it only raises Done, and no state switches away from it.
			this.done = true;
		}

		// state が開始の時
		private void StateInit ()
		{
			// TabSearch opens the tabs unionJoin and unionCreate. TabDetail opens myUnion and the
			// search tab. The two Single* modes open one windowBase2 view for targetUnionId. Any
			// other value ends at once without opening a window.
			switch (this.displayType) {
				case DisplayType.TabSearch:
					this.DisplayUnionSearch("unionJoin");

					mStateMachine.SwitchTo(StateSearch);
					break;

				case DisplayType.TabDetail:
					this.DisplayUnionDetail("myUnion");

					mStateMachine.SwitchTo(StateDetail);
					break;

				case DisplayType.SingleDetailMyUnion:
					DisplayMyUnionDetail(this.targetUnionId);

					mStateMachine.SwitchTo(StateDetailMyUnion);
					break;

				case DisplayType.SingleDetailOtherUnion:
				  DisplayOtherUnionDetail(this.targetUnionId);

				  mStateMachine.SwitchTo(StateDetailOtherUnion);
				  break;

				default:
					mStateMachine.SwitchTo(StateDone);
					break;
			}
		}

		/// <summary>
		/// The Tab* modes use the tabbed windowBase. The Single* modes use windowBase2 and
		/// targetUnionId.
		/// </summary>
		public enum DisplayType {
			TabSearch = 0,
			TabDetail = 1,
			SingleDetailMyUnion = 2,
			SingleDetailOtherUnion = 3,
		}

		/// <summary>
		/// Adds myUnion into windowBase2 and wires its EDIT_UNION event. The edit view, and on
		/// demand the flag picker, are attached inside windowBase2 itself, and picker selections
		/// are forwarded through MyUnion so StateDetailMyUnion receives them as windowBase2 events.
		/// The union info comes from the player's stored data, while the member list starts empty
		/// and is filled from unionId.
		/// </summary>
		private void DisplayMyUnionDetail (UInt64 unionId)
		{
			ViewEngine.GetInstance().AddWindowUI2(
				"myUnion",
				(object c) =>
				{
					UnionCreate.UnionFlag[] flagDataList;
					var unionInfo = AnimalMain.Instance.UserData.GetUnionInfo();
					MyUnion.PlayerInfo[] playerInfoList = new MyUnion.PlayerInfo[0];
					int playerRoleType = AnimalMain.Instance.UserData.GetPlayerRole();

					var myUnionObj = c as MyUnion;
					myUnionObj.init(unionInfo, playerInfoList, playerRoleType);

					UnionCreate unionCreateObj = null;
					UnionCreateFlagSelect unionCreateFlagSelectObj = null;

					var wBase2 = ViewEngine.GetInstance().GetUI("windowBase2").GetController<WindowBase2>();

					myUnionObj.AddEH ("EDIT_UNION", () =>
					{
						wBase2.enableBtnBack();
						wBase2._attachLWF (wBase2.getTarget (), "unionCreate", "unionCreate", () =>
						{
							myUnionObj.setVisible (false);
							// The edit view is created only after attaching has finished, and my
							// union is hidden while it shows.
							unionCreateObj = new UnionCreate (wBase2.getTarget () ["unionCreate"], wBase2.getWidth (), wBase2.getHeight (), wBase2.getIsTablet ());

							unionCreateObj.AddEH ("FLAG_SELECT_UNION_CREATE", () =>
							{
								wBase2._attachLWF (wBase2.getTarget (), "unionCreateFlagSelect", "unionCreateFlagSelect", () =>
								{
									unionCreateObj.setVisible (false);
									unionCreateFlagSelectObj = new UnionCreateFlagSelect (wBase2.getTarget () ["unionCreateFlagSelect"], wBase2.getWidth (), wBase2.getHeight (), wBase2.getIsTablet ());
									unionCreateFlagSelectObj.init (unionCreateObj.getFlagData ());
									// Registered on MyUnion, which is where StateDetailMyUnion and
									// StateWaitUnionFlagPurchase2 look for the picker.
									myUnionObj.setUnionCreateFlagSelectObj (ref unionCreateFlagSelectObj);

									// MyUnion re-raises the picker's selections, so they arrive
									// through windowBase2's event queue rather than being handled
									// here.
									unionCreateFlagSelectObj.AddEH ("FLAG_SELECT_UNION_CREATE_FLAG_SELECT", () =>
									{
										myUnionObj.call_FLAG_SELECT();
									});

									unionCreateFlagSelectObj.AddEH ("UNPURCHASED_FLAG_SELECT_UNION_CREATE_FLAG_SELECT", () => // 未購入のアイコンを選択しました.
									{
										myUnionObj.call_UNPURCHASED_FLAG_SELECT();
									});
								}, false);
							});

							var data = AnimalMain.Instance.UserData.ConvertMyUnionDataToUnionCreateData (unionInfo);
							// Edit mode: the form is filled from the current union info.
							unionCreateObj.init (data, true, false, 0, true);

						    // The four pull-downs take entries 0 to 3 of the status list in the
						    // order join, style, talk, trophy.
						    ListEx<int> unionStatusList = AnimalMain.Instance.UserData.GetUnionStatusList(unionId);
						    unionCreateObj._joinPullDown.setStatus(unionStatusList[0]);
						    unionCreateObj._stylePullDown.setStatus(unionStatusList[1]);
						    unionCreateObj._talkPullDown.setStatus(unionStatusList[2]);
						    unionCreateObj._trophyPullDown.setStatus(unionStatusList[3]);

							myUnionObj.setUnionCreateObj(ref unionCreateObj);

							// 現在のフラグIDに対応するフラグを選択状態にする
							flagDataList = unionCreateObj.getFlagData();
							// If no flag matches the current flag id, the loop selects nothing.
							for (int i = 0; i < flagDataList.Length; i++) {
							    if (flagDataList[i].id == unionInfo.flagId) {
							        unionCreateObj.setSelectedFlag(flagDataList[i]);
							        break;
							    }
							}
						}, false);
					});
					        
					// RefreshUnionMemberListItemsForSingle releases this block when the member
					// list arrives.
					ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
					AnimalMain.Instance.UserData.GetUnionMembersByUnionId(
						unionId,
				                    this.RefreshUnionMemberListItemsForSingle);
				},
				null,
				null,
				false,
				null);
		}

		/// <summary>
		/// Starts two requests under one BlockInteraction, for union info and for members. Both
		/// callbacks unlock with the same key. A null union info instead sets
		/// targetUnionWasNotFound and returns before unlocking.
		/// </summary>
		private void DisplayOtherUnionDetail (UInt64 unionId)
		{
			ViewEngine.GetInstance().AddWindowUI2(
				"unionJoinDetail",
                (object c) =>
                {
					ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);

					var unionJoinDetail = c as UnionJoinDetail;
					// Puts the detail view in its default state before either answer arrives.
					unionJoinDetail.initDefaultStatus();

					AnimalMain.Instance.UserData.GetUnionInfoByUnionId(
						unionId,
						this.RefreshTargetUnionInfoForSingle);
					AnimalMain.Instance.UserData.GetUnionMembersByUnionId(
						unionId,
						this.RefreshTargetUnionMemberListForSingle);
                },
				null,
				null,
				false,
				null);
  		}

		/// <summary>
		/// ユニオンのメンバーのリスト用配列を更新する.
		/// </summary>
		/// <param name="unionPlayerInfoList">ユニオンのメンバーのリスト用配列.</param>
		public void RefreshUnionMemberListItemsForSingle(MyUnion.PlayerInfo[] unionPlayerInfoList)
		{
			// Unlocks first, so the block is released even when the window or list is missing. A
			// null list leaves the shown members unchanged. The kick and role wait states also
			// call this with their refreshed lists in single mode.
			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");
			if (wBase2 == null) {
				return;
			}
			var myUnionObj = wBase2.View<MyUnion>();

			if (myUnionObj == null || unionPlayerInfoList == null) {
				return;
			}

			myUnionObj.refreshMemberList (unionPlayerInfoList);
		}

		// 対象ユニオンの情報を更新する
		public void RefreshTargetUnionInfoForSingle(MyUnion.UnionInfo unionInfo, ListEx<int> statusList, int unionMembers, bool ableToJoin)
		{
			// No union info means the id was not found. The flag is left for
			// StateDetailOtherUnion, and this path returns without unlocking.
			if (unionInfo == null) {
				this.targetUnionWasNotFound = true;
				return;
			}

			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");
			if (wBase2 == null) {
				return;
			}
			var unionJoinDetailObj = wBase2.View<UnionJoinDetail>();

			if (unionJoinDetailObj == null) {
				return;
			}

			unionJoinDetailObj.refreshUnionInfo(unionInfo, statusList, unionMembers, ableToJoin);
		}

		// 対象ユニオンのメンバー一覧を更新する
		public void RefreshTargetUnionMemberListForSingle(MyUnion.PlayerInfo[] unionPlayerInfoList)
		{
			// Draws the other union's members in the single-window detail view.
			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");
			if (wBase2 == null) {
				return;
			}
			var unionJoinDetailObj = wBase2.View<UnionJoinDetail>();

			if (unionJoinDetailObj == null) {
				return;
			}

			unionJoinDetailObj.refreshUnionMemberList(unionPlayerInfoList);
		}

		/// <summary>
		/// Builds two tabs keyed myUnion and unionSearch. activeTabName selects which one opens
		/// first.
		/// </summary>
		public void DisplayUnionDetail (string activeTabName = "myUnion")
		{
			var tabs = new Dictionary<string, ViewEngine.TabParams> ();
			var param = new ViewEngine.TabParams();

			CreateMyUnion (ref param);
			tabs.Add("myUnion", param);

			CreateUnionJoin (ref param);
			tabs.Add("unionSearch", param);

			ViewEngine.GetInstance ().AddWindowUITabs(tabs, activeTabName, null, null, false, true);
		}
		
		/// <summary>
		/// Builds two tabs keyed unionJoin and unionCreate. activeTabName selects which one opens
		/// first.
		/// </summary>
		public void DisplayUnionSearch (string activeTabName = "unionJoin") {
			var tabs = new Dictionary<string, ViewEngine.TabParams> ();
			var param = new ViewEngine.TabParams();

			CreateUnionJoin (ref param);
			tabs.Add("unionJoin", param);

			CreateUnionCreate (ref param);
			tabs.Add("unionCreate", param);
			
			ViewEngine.GetInstance ().AddWindowUITabs(tabs, activeTabName, null, null, false, true);
		}

		/// <summary>
		/// ユニオンを探す views を追加する.
		/// </summary>
		/// <param name="param">ユニオンを探す views のタブ設定.</param>
		private void CreateUnionJoin (ref ViewEngine.TabParams param)
		{
			param.LwfFileName = "unionJoin";
			param.Func = (object c) => {
				var initialUnionArray = new UnionJoin.Union[0];

				var dataUp = AnimalMain.Instance.UserData.GetUnionJoinInitData(initialUnionArray);

				var unionJoin = c as UnionJoin;
				unionJoin.init (dataUp);			
				
				// ユニオン詳細ビュー
				UnionJoinDetail unionJoinDetail = null;
				
				var wBase = ViewEngine.GetInstance ().GetUI ("windowBase").GetController<WindowBase>();
				unionJoin.AddEH ("PUSH_UNION_UNIT_UNION_JOIN", () => {
					wBase.enableBtnBack ();
					
					wBase._attachLWF (wBase.getTarget (), "unionJoinDetail", "unionJoinDetail", () => {
						unionJoin.setVisible (false);

						unionJoinDetail = new UnionJoinDetail (wBase.getTarget () ["unionJoinDetail"], wBase.getWidth (), wBase.getHeight (), wBase.getIsTablet ());
						// Registered on the list view, where StateSearch and the
						// RefreshTargetUnion* callbacks look for it.
						unionJoin.setUnionJoinDetailObj (ref unionJoinDetail);

						// The union to show is the one currently selected in the scroll list.
						var unionId = unionJoin._scroll._nowUnionUnit.getId();

						ViewEngine.GetInstance ().BlockInteraction (kUnionLoading, true, 0f);
						
						unionJoinDetail.initDefaultStatus();
						AnimalMain.Instance.UserData.GetUnionInfoByUnionId(
							unionId,
							this.RefreshTargetUnionInfo);
								
						// Both answers unlock with the same key. A null union info sets
						// targetUnionWasNotFound instead.
						AnimalMain.Instance.UserData.GetUnionMembersByUnionId(
							unionId,
								        this.RefreshTargetUnionMemberList);
						
					}, false);
				});
				
				ViewEngine.GetInstance ().BlockInteraction (kUnionLoading, true, 0f);
				AnimalMain.Instance.UserData.GetRecommendedUnionList(
					AnimalMain.Instance.UserData.GetUnionStatusList<Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType>(),
					AnimalMain.Instance.UserData.GetUnionStatusList<Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy>(),
					AnimalMain.Instance.UserData.GetUnionStatusList<Jalsato.Service.Susanoo.ServerAPI.Union.TalkType>(),
					AnimalMain.Instance.UserData.GetUnionStatusList<Jalsato.Service.Susanoo.ServerAPI.Union.StyleType>(),
					                                        this.RefreshUnionListItems);
			};
		}
		
		/// <summary>
		/// Fills the create form with the remaining creation count, plus whether creation needs no
		/// orbs (needOrb &lt;= 0). It preselects the first flag, which requires at least one flag.
		/// Its picker opens as a separate window, windowBase2, which is why StateCreate reads
		/// picker events from windowBase2 and removes that whole window.
		/// </summary>
		private void CreateUnionCreate (ref ViewEngine.TabParams param)
		{
		    param.LwfFileName = "unionCreate";
		    param.Func = (object c) => {
				var unionCreateData = AnimalMain.Instance.UserData.GetUnionCreateInitData();
		
				var unionCreate = c as UnionCreate;
				UnionCreateFlagSelect unionCreateFlagSelect = null;
				
				int remainingCount, needOrb;
				// Only remainingCount and needOrb are used here; the error result is not checked.
				Jalsato.Service.Susanoo.UserData.Data.Error hasEnough = AnimalMain.Instance.UserData.CanCreateUnion (out remainingCount, out needOrb);

				unionCreate.init(unionCreateData, false, true, remainingCount, needOrb <= 0);

				// 最初のフラグを選択状態にする
				var unionFlag = unionCreate.getFlagData();
				unionCreate.setSelectedFlag(unionFlag[0]);
				
				var wBase = ViewEngine.GetInstance ().GetUI ("windowBase").GetController<WindowBase>();
				unionCreate.AddEH ("FLAG_SELECT_UNION_CREATE", () => {
					ViewEngine.GetInstance().AddWindowUI2(
						"unionCreateFlagSelect",
		                (object c_) =>
		                {
							unionCreateFlagSelect = c_ as UnionCreateFlagSelect;
							
							unionCreateFlagSelect.init(unionCreate.getFlagData());
							// Registered on the UnionCreate, where StateCreate and
							// StateWaitUnionFlagPurchase (fromUnionCreate) look for it.
							unionCreate.setUnionCreateFlagSelectObj(ref unionCreateFlagSelect);
						}, () => {
						},
						null,
						false,
						null);
		        });
		    };
		}

		/// <summary>
		/// 自分のユニオンの情報を表示する views を追加する.
		/// </summary>
		/// <param name="param">自分のユニオンの情報を表示する views のタブ設定.</param>
		private void CreateMyUnion(ref ViewEngine.TabParams param)
		{
		    param.LwfFileName = "myUnion";
		    param.Func = (object c) => {
				UnionCreate.UnionFlag[] flagDataList;
			    UInt64 unionId = AnimalMain.Instance.UserData.GetPlayerUnionId();
			    var unionInfo = AnimalMain.Instance.UserData.GetUnionInfo();
			    var playerInfoList = new MyUnion.PlayerInfo[0];
			    int playerRoleType = AnimalMain.Instance.UserData.GetPlayerRole();

				var myUnion = c as MyUnion;

				myUnion.init(unionInfo, playerInfoList, playerRoleType);

				// ユニオン作成ビュー
				UnionCreate unionCreate = null;

				UnionCreateFlagSelect unionCreateFlagSelect = null;

				var wBase = ViewEngine.GetInstance ().GetUI ("windowBase").GetController<WindowBase>();
				myUnion.AddEH ("EDIT_UNION", () => {
					wBase.enableBtnBack ();
					wBase._attachLWF (wBase.getTarget (), "unionCreate", "unionCreate", () => {
						myUnion.setVisible (false);						
						
						unionCreate = new UnionCreate (wBase.getTarget () ["unionCreate"], wBase.getWidth (), wBase.getHeight (), wBase.getIsTablet ());					

						unionCreate.AddEH ("FLAG_SELECT_UNION_CREATE", () => {
						    ViewEngine.GetInstance().AddWindowUI2(
						        "unionCreateFlagSelect",
			                    (object cc) =>
			                    {
									unionCreateFlagSelect = cc as UnionCreateFlagSelect;
									
									unionCreateFlagSelect.init(unionCreate.getFlagData());
									myUnion.setUnionCreateFlagSelectObj(ref unionCreateFlagSelect);
			                    }, () => {
								},
								null,
								false,
								null);
						});

						// Re-read when the edit view opens, so the form and flag selection use the
						// union info stored at that moment rather than the value captured when the
						// tab was built.
						unionInfo = AnimalMain.Instance.UserData.GetUnionInfo ();							

						var data = AnimalMain.Instance.UserData.ConvertMyUnionDataToUnionCreateData (unionInfo);
						unionCreate.init (data, true, false, 0, true);

					    ListEx<int> unionStatusList = AnimalMain.Instance.UserData.GetUnionStatusList(unionId);
					    // Pull-downs take entries 0 to 3 in the order join, style, talk, trophy.
					    unionCreate._joinPullDown.setStatus(unionStatusList[0]);
					    unionCreate._stylePullDown.setStatus(unionStatusList[1]);
					    unionCreate._talkPullDown.setStatus(unionStatusList[2]);
					    unionCreate._trophyPullDown.setStatus(unionStatusList[3]);
						
						myUnion.setUnionCreateObj(ref unionCreate);

						// 現在のフラグIDに対応するフラグを選択状態にする
						flagDataList = unionCreate.getFlagData();
						for (int i = 0; i < flagDataList.Length; i++) {
						    if (flagDataList[i].id == unionInfo.flagId) {
						        unionCreate.setSelectedFlag(flagDataList[i]);
						        break;
						    }
						}
					}, false);
				});
				        
				// RefreshUnionMemberListItems releases this block when the members arrive.
				ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
				AnimalMain.Instance.UserData.GetUnionMembersByUnionId(
					unionId,
				                    this.RefreshUnionMemberListItems);
			};
		}
		
		/// <summary>
		/// ユニオンリスト配列を更新する.
		/// </summary>
		/// <param name="unionList">ユニオンリスト配列.</param>
		public void RefreshUnionListItems (UnionJoin.Union[] unionList)
		{
			// Serves both the recommended list and the search results. The array is converted with
			// GetUnionJoinInitData, as for the empty initial list.
			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			
			if (wBase == null) {
				return;
			}
			var unionJoin = wBase.View<UnionJoin>();
			if (unionJoin == null) {
				return;
			}
			
			var data = AnimalMain.Instance.UserData.GetUnionJoinInitData(unionList);
			unionJoin.refreshUnionJoinData(data);
		}
		
		// ユニオンのメンバーのリスト用配列を更新する.
		public void RefreshUnionMemberListItems (MyUnion.PlayerInfo[] unionPlayerInfoList)
		{
			// Tab-mode counterpart of RefreshUnionMemberListItemsForSingle. The kick and role wait
			// states also call it with their refreshed lists.
			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}
			var myUnionObj = wBase.View<MyUnion> ();

			if (myUnionObj == null || unionPlayerInfoList == null) {
				return;
			}

			// The player's role is re-read before redrawing, so the list reflects any change of
			// the player's own role.
			myUnionObj.PlayerMemberType = AnimalMain.Instance.UserData.GetPlayerRole();

			myUnionObj.refreshMemberList (unionPlayerInfoList);
		}
		
		/// <summary>
		/// Unlocks, then lowers the player's own role in the my-union view to elder. It looks in
		/// windowBase only.
		/// </summary>
		public void RefreshPlayerMemberRoleToElder() {
			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}
			var myUnionObj = wBase.View<MyUnion> ();

			if (myUnionObj == null) {
				return;
			}

			myUnionObj.refreshPlayerMemberRoleToElder ();
		}
		
		// ユニオンの最新情報を更新する.
		public void RefreshTargetUnionInfo (MyUnion.UnionInfo unionInfo, ListEx<int> statusList, int unionMembers, bool ableToJoin)
		{
		    // A null union info means not found. The flag is left for StateSearch, and this path
		    // returns without unlocking.
		    if (unionInfo == null) {
				this.targetUnionWasNotFound = true;
				return;
		    }

			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}
			var unionJoinObj = wBase.View<UnionJoin>();
		
			if (unionJoinObj == null) {
				return;
			}

			// The detail view is reached through the list view it was registered on.
			var unionJoinDetailObj = unionJoinObj.getUnionJoinDetailObj();

			if (unionJoinDetailObj == null) {
				return;
			}

			unionJoinDetailObj.refreshUnionInfo(unionInfo, statusList, unionMembers, ableToJoin);
		}
		
		// ユニオンのメンバーのリスト用配列を更新する.
		public void RefreshTargetUnionMemberList (MyUnion.PlayerInfo[] unionPlayerInfoList)
		{
			// Draws the selected union's members in the tab-mode detail view.
			ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}
			var unionJoinObj = wBase.View<UnionJoin>();
		
			if (unionJoinObj == null) {
				return;
			}

			var unionJoinDetailObj = unionJoinObj.getUnionJoinDetailObj();
			if (unionJoinDetailObj == null) {
				return;
			}

			unionJoinDetailObj.refreshUnionMemberList(unionPlayerInfoList);
		}

		/// <summary>
		/// ユニオン検索時.
		/// </summary>
		private void StateSearch ()
		{
			// Not found: the toast is shown, windowBase is removed, and StateInit reopens the
			// windows for the current displayType.
			if (targetUnionWasNotFound) {
				this.targetUnionWasNotFound = false;

				Toast.SharedInstance().PopupMessage(MasterText.GetText(100801011u), UnityEngine.Color.red);
				ViewEngine.GetInstance().RemoveUI("windowBase");
				this.mStateMachine.SwitchTo(this.StateInit);
			}

			if (UnionHasBeenUpdatedExternally()) {
				ViewEngine.GetInstance().RemoveUI("windowBase");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
			if (wBase == null) {
				return;
			}

			var unionJoinObj = wBase.View<UnionJoin>();
			// Kept so the leave-and-join popup can press join on the list view later.
			this.unionJoinObjInternal = unionJoinObj;

			UnionJoinDetail unionJoinDetailObj = null;
			
			if (this.keyboardUnionSearch != null && this.keyboardUnionSearch.done) {
				if (unionJoinObj == null) {
				  return;
				}

				unionJoinObj.setSearchId (this.keyboardUnionSearch.text);

				this.keyboardUnionSearch = null;
			}

			Jalsato.Ville.EventInfo ui;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase", out ui)) {
				object[] param = ui.AttachedData;

				switch (ui.Name) {
					// Returning from search detaches the picker and join detail views.
					// fromUnionDetail picks which tab set to return to.
					case ("TAB_PRESS_WindowBaseEvent"): // ユニオン作成タブを押した時.
						if (wBase.contains ("unionCreateFlagSelect")) {
							wBase.getTarget ().DetachLWF ("unionCreateFlagSelect");
						}
						if (wBase.contains ("unionJoinDetail")) {
							wBase.getTarget ().DetachLWF ("unionJoinDetail");
						}
						if (this.fromUnionDetail) {
							mStateMachine.SwitchTo(StateDetail);
						} else {
							mStateMachine.SwitchTo(StateCreate);
						}
						break;

					case ("ON_PRESS_BACK_BUTTON"):
						// Back closes the join detail view and shows the union list again.
						GetUnionJoinDetailObj(unionJoinObj, ref unionJoinDetailObj);

						unionJoinDetailObj.finalize();

						wBase.getTarget().DetachLWF("unionJoinDetail");
						unionJoinDetailObj = null;

						wBase.disableBtnBack();

						unionJoinObj.setVisible(true);

						break;

					case ("PUSH_TXT_INPUT_UNION_JOIN"): // ユニオン ID 
						if (unionJoinObj == null) {
							return;
						}

						// The search id keyboard starts from the text already entered. StateSearch
						// copies the result back once it is done.
						this.keyboardUnionSearch =
						    UnityEngine.TouchScreenKeyboard.Open(unionJoinObj.getSearchId(),
						                                      UnityEngine.TouchScreenKeyboardType.Default,
						                                      false,
						                                      false);

						break;

					case ("SEARCH_UNION_JOIN"):
						// The event carries six values: the name, the id text, then qualify,
						// style, talk and trophy as ints. For example, "12345" looks up that id
						// alone. "" gives 0 and a recommended search using one value per filter.
						// "abc" or "-1" fails ulong.Parse, shows a toast and sends nothing.
						if (param != null && param.Length == 6) {
						   if (((string)param[0]).Equals("SEARCH_UNION_JOIN")) {
								ulong unionId = 0;
								try {
									unionId = (string)param[1] == String.Empty ? (ulong)0 : ulong.Parse((string)param[1]);
								}
								catch (Exception) {
									Toast.SharedInstance().PopupMessage(MasterText.GetText(100000006u), UnityEngine.Color.red);
									break;
								}

								var qualityType = (Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType)((int)param[2]);
								var styleType = (Jalsato.Service.Susanoo.ServerAPI.Union.StyleType)((int)param[3]);
								var talkType = (Jalsato.Service.Susanoo.ServerAPI.Union.TalkType)((int)param[4]);
								var requiredTrophy = (Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy)((int)param[5]);

								// 検索...
								ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
								if (unionId != 0) {
									AnimalMain.Instance.UserData.GetUnionListByUnionId(
										unionId,
										this.RefreshUnionListItems);
								} else {
									AnimalMain.Instance.UserData.GetRecommendedUnionList(
										new Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType[] { qualityType },
										new Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy[] { requiredTrophy },
										new Jalsato.Service.Susanoo.ServerAPI.Union.TalkType[] { talkType },
										new Jalsato.Service.Susanoo.ServerAPI.Union.StyleType[] { styleType },
										                                          this.RefreshUnionListItems);
								}
							}
						}

						break;

					case ("visit_PlayerMenuUnionJoinDetail"):
						// The member to visit is the row selected in the join detail view.
						// windowBase is not removed before finishing.
						unionJoinDetailObj = unionJoinObj != null
						    ? unionJoinObj.getUnionJoinDetailObj()
						    : null;

						if (unionJoinDetailObj == null) {
							return;
						}

						var playerInfo = unionJoinDetailObj._nowUnit.getPlayerInfo();
						targetPlayerId = playerInfo.id;

						mStateMachine.SwitchTo(StateDone);
						break;

					case ("JOIN_IN_UNION"):
						unionJoinDetailObj = unionJoinObj != null
	                                             ? unionJoinObj.getUnionJoinDetailObj()
	                                             : null;
						
						if (unionJoinDetailObj == null) {
							return;
						}

						// Same rule as in StateDetailOtherUnion: an existing membership shows the
						// leave-and-join popup instead of joining.
						if (AnimalMain.Instance.UserData.PlayerHasJoinedUnion() == true) {
							this.ShowLeaveAndJoinUnionConfirmation();
						} else {
							MyUnion.UnionInfo unionInfo = unionJoinDetailObj.getUnionInfo();
							ListEx<int> unionStatusList = unionJoinDetailObj.unionStatusList;
						 	int unionMembers = unionJoinDetailObj.unionMembers;
							this.unionJoinFinished = false;
							JoinUnion (unionInfo, unionStatusList, unionMembers);
							ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
							this.mStateMachine.SwitchTo(this.StateWaitJoin);
						}
						break;

					case ("CLOSE_WINDOWBASE"):
						ViewEngine.GetInstance().RemoveUI("windowBase");
						this.mStateMachine.SwitchTo(this.StateDone);
						break;
				}
			}
		}

		/// <summary>
		/// ユニオンに加入する.
		/// </summary>
		/// <param name="unionInfo">UnionInfo.</param>
		/// <param name="unionStatusList">Union status list.</param>
		/// <param name="unionMembers">Union members.</param>
		private void JoinUnion (MyUnion.UnionInfo unionInfo, ListEx<int> unionStatusList, int unionMembers)
		{
			AnimalMain.Instance.UserData.JoinUnion(
				unionInfo.id,
				unionInfo.name,
				unionInfo.explanation,
				unionInfo.flagId,
				unionInfo.trophy,
				unionMembers,
				(Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType)unionStatusList[0],
				(Jalsato.Service.Susanoo.ServerAPI.Union.StyleType)unionStatusList[1],
				(Jalsato.Service.Susanoo.ServerAPI.Union.TalkType)unionStatusList[2],
				(Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy)unionStatusList[3],
				(bool success, string errorMessage) =>
				{
					this.unionJoinFinished = true;
					this.unionJoinFinishedSuccess = success;
					this.unionJoinFinishedMessage = errorMessage;
				});
		}

		// 現在のユニオンから離脱して加入する
		private void ShowLeaveAndJoinUnionConfirmation()
		{
			ViewEngine.GetInstance().ShowPopup(
				LwfPopupWindow.WindowType.S,
				LwfPopupWindow.BackgroundType.NORMAL,
				LwfPopupWindow.Label.SHOW_OK_CANCEL,
				MasterText.GetText(100801007u),
				string.Empty,
				string.Empty,
				string.Empty,
				okPopup: () =>
				{
					// OK leaves the current union, then calls the join-press method again on the
					// stored detail view (single mode) or list view (tab mode). Cancel does
					// nothing.
					AnimalMain.Instance.UserData.LeaveUnion();

					if (this.displayType == DisplayType.SingleDetailOtherUnion) {
						unionJoinDetailObjInternal.callUnionJoinDetailEvent_PUSH_JOIN();
					} else {
						unionJoinObjInternal.callUnionJoinEvent_PUSH_JOIN();
					}
				},
				cancelPopup: () =>
				{
				},
				postPopup: () =>
				{
				});
		}
		
		/// <summary>
		/// state の初期化.
		/// </summary>
		private void StateStart ()
		{
			this.mStateMachine.SwitchTo(this.StateInit);
		}

		/// <summary>
		/// ユニオン作成の通信処理中.
		/// </summary>
		private void StateWaitCreate ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				// Results are cleared so no stale values remain once the flow has ended.
				this.unionCreateFinished = false;
				this.unionCreateFinishedError = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			if (this.unionCreateFinished) {
				ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

				if (this.unionCreateFinishedError == null) {
					ViewEngine.GetInstance().RemoveUI("windowBase");
					this.mStateMachine.SwitchTo(this.StateDone);
				} else {
					Toast.SharedInstance().PopupMessage(this.unionCreateFinishedError, UnityEngine.Color.red);
					this.unionCreateFinishedError = null;
					this.mStateMachine.SwitchTo(this.StateCreate);
				}
			}
		}

		/// <summary>
		/// Recomputes the orb need on every pass and converts it to crystals. It builds the
		/// purchase dialog once, then updates it each pass until it is done. YES resends
		/// CreateUnion with the stored create fields and waits in StateWaitCreate. NO, or the
		/// dialog finishing, returns to StateCreate.
		/// </summary>
		private void StateWaitCreateShortage ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionCreateCrystalConsumptionAndPurchase = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			int remainingCount, needOrb;

			Jalsato.Service.Susanoo.UserData.Data.Error hasEnough = AnimalMain.Instance.UserData.CanCreateUnion (out remainingCount, out needOrb);
            uint needCrystal = (uint)Jalsato.Service.Susanoo.UserData.Converter.OrbToCrystal(needOrb);
            // The shortfall is the crystals needed beyond the player's balance. For example,
            // needing 120 with 100 held gives 20, and needing 120 with 150 held gives 0.
            uint remainCrystal = needCrystal > AnimalMain.Instance.UserData.GetPlayerCrystal()
                                        ? (uint)(needCrystal - AnimalMain.Instance.UserData.GetPlayerCrystal())
                                        : 0u;
			if (this.unionCreateCrystalConsumptionAndPurchase == null) {
				this.unionCreateCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();

				this.unionCreateCrystalConsumptionAndPurchase.Init(
				    needCrystal,
					remainCrystal,
					(_) =>
					{
						// YES のとき.
						AnimalMain.Instance.UserData.CreateUnion(
							this.createUnionName,
							this.createUnionFlagId,
							this.createUnionMessage,
							this.createUnionQualify,
							this.createUnionStyle,
							this.createUnionTalk,
							this.createUnionRequiredTrophy,
							(bool success, string errorMessage) =>
							{
								this.unionCreateFinished = true;
								this.unionCreateFinishedError = success ? null : errorMessage;
							});
	
						this.unionCreateFinished = false;
						ViewEngine.GetInstance().BlockInteraction(kUnionLoading, true, 0f);
						this.mStateMachine.SwitchTo(this.StateWaitCreate);
						this.unionCreateCrystalConsumptionAndPurchase = null;
					},
                    MasterText.GetText(100801003u),
                    MasterText.GetText(100801004u),
                    null,
					(_) =>
					{
						// NO のとき
						this.mStateMachine.SwitchTo(this.StateCreate);
						this.unionCreateCrystalConsumptionAndPurchase = null;
					},
					null,
					null);
			}
			
			// Once the dialog reports Done, control returns to StateCreate and the dialog is
			// dropped.
			if (this.unionCreateCrystalConsumptionAndPurchase.Done == false) {
				this.unionCreateCrystalConsumptionAndPurchase.Update();
			} else {
				this.mStateMachine.SwitchTo(this.StateCreate);
				this.unionCreateCrystalConsumptionAndPurchase = null;
			}
			
		}

		/// <summary>
		/// ユニオン情報更新の通信処理中.
		/// </summary>
		private void StateWaitInfoUpdate ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionInfoUpdateFinished = false;
				this.unionInfoUpdateFinishedError = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			if (this.unionInfoUpdateFinished) {
				// Cleared here because the edit form stays reachable and can send another update.
				this.unionInfoUpdateFinished = false;
				ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

				if (this.unionInfoUpdateFinishedError == null) {
					if (this.displayType == DisplayType.SingleDetailMyUnion) {
						var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");
				        if (wBase2 == null) {
				          return;
				        }
				        var myUnionObj = wBase2.View<MyUnion> ();

						if (myUnionObj == null) {
							return;
						}

        				UnionCreate unionCreateObj = null;

						this.GetUnionCreateObj(myUnionObj, ref unionCreateObj);

						unionCreateObj.finalize();

						wBase2.getTarget().DetachLWF("unionCreate");
						unionCreateObj = null;

						wBase2.disableBtnBack();
						myUnionObj.setVisible(true);
						myUnionObj.refreshUnionInfo(AnimalMain.Instance.UserData.GetUnionInfo());
					} else {
						var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
				        if (wBase == null) {
				          return;
				        }
				        var myUnionObj = wBase.View<MyUnion> ();

						if (myUnionObj == null) {
							return;
						}

						UnionCreate unionCreateObj = null;

						this.GetUnionCreateObj(myUnionObj, ref unionCreateObj);

						unionCreateObj.finalize();

						wBase.getTarget().DetachLWF("unionCreate");
						unionCreateObj = null;

						wBase.disableBtnBack();
						myUnionObj.setVisible(true);
						myUnionObj.refreshUnionInfo(AnimalMain.Instance.UserData.GetUnionInfo());
					}
				} else {
					Toast.SharedInstance().PopupMessage(this.unionInfoUpdateFinishedError, UnityEngine.Color.red);
					this.unionInfoUpdateFinishedError = null;
				}

				if (this.displayType == DisplayType.SingleDetailMyUnion) {
					this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
				} else {
					this.mStateMachine.SwitchTo(this.StateDetail);
				}
			}
		}

		/// <summary>
		/// On success, shows any message in white, removes the window for the current mode and
		/// ends. On failure, shows the message in red and returns to the detail or search state for
		/// the mode.
		/// </summary>
		private void StateWaitJoin ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionJoinFinished = false;
				this.unionJoinFinishedSuccess = false;
				this.unionJoinFinishedMessage = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			if (this.unionJoinFinished) {
				ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

				if (this.unionJoinFinishedSuccess) {
					if (this.unionJoinFinishedMessage != null) {
						Toast.SharedInstance().PopupMessage(this.unionJoinFinishedMessage, UnityEngine.Color.white);
					}
					if (this.displayType == DisplayType.SingleDetailOtherUnion) {
						ViewEngine.GetInstance().RemoveUI("windowBase2");
					} else {
						ViewEngine.GetInstance().RemoveUI("windowBase");
					}
					this.mStateMachine.SwitchTo(this.StateDone);
				} else {
					Toast.SharedInstance().PopupMessage(this.unionJoinFinishedMessage, UnityEngine.Color.red);
					this.unionJoinFinishedMessage = null;

					if (this.displayType == DisplayType.SingleDetailOtherUnion) {
						this.mStateMachine.SwitchTo(this.StateDetailOtherUnion);
					} else {
						this.mStateMachine.SwitchTo(this.StateSearch);
					}
				}
			}
		}

		/// <summary>
		/// On success, draws the refreshed member list in the window for the mode. On failure,
		/// shows the error. Either way it returns to the matching detail state.
		/// </summary>
		private void StateWaitMemberKick ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionMemberKickFinished = false;
				this.unionMemberKickFinishedError = null;
				this.unionPlayerInfoArrayRefreshed = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			if (this.unionMemberKickFinished) {
				this.unionMemberKickFinished = false;

				ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

				if (this.unionMemberKickFinishedError == null) {
					if (this.displayType == DisplayType.SingleDetailMyUnion) {
						this.RefreshUnionMemberListItemsForSingle(this.unionPlayerInfoArrayRefreshed);
					} else {
						this.RefreshUnionMemberListItems(this.unionPlayerInfoArrayRefreshed);
					}
					this.unionPlayerInfoArrayRefreshed = null;
				} else {
					Toast.SharedInstance().PopupMessage(this.unionMemberKickFinishedError, UnityEngine.Color.red);
					this.unionMemberKickFinishedError = null;
				}

				if (this.displayType == DisplayType.SingleDetailMyUnion) {
					this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
				} else {
					this.mStateMachine.SwitchTo(this.StateDetail);
				}
			}
		}

		/// <summary>
		/// An error shows a red toast. Otherwise the updated members are drawn for the current
		/// mode. isUnionLeaderChenged is checked in both cases, and the stored results are cleared
		/// before returning to the detail state.
		/// </summary>
		private void StateWaitMemberRoleUpdate ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionMemberRoleUpdateFinished = false;
				this.unionMemberRoleUpdateFinishedError = null;
				this.unionMembersUpdated = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			if (this.unionMemberRoleUpdateFinished) {
				this.unionMemberRoleUpdateFinished = false;
				ViewEngine.GetInstance().UnlockInteraction(kUnionLoading, true);

				if (this.unionMemberRoleUpdateFinishedError != null) {
					Toast.SharedInstance().PopupMessage(this.unionMemberRoleUpdateFinishedError, UnityEngine.Color.red);
					this.unionMemberRoleUpdateFinishedError = null;
				} else if (this.displayType == DisplayType.SingleDetailMyUnion) {
					this.RefreshUnionMemberListItemsForSingle(this.unionMembersUpdated);
				} else {
					this.RefreshUnionMemberListItems(this.unionMembersUpdated);
				}

				if (this.isUnionLeaderChenged) {
					this.RefreshPlayerMemberRoleToElder();
				}
				this.unionMembersUpdated = null;
				this.isUnionLeaderChenged = false;

				if (this.displayType == DisplayType.SingleDetailMyUnion) {
					this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
				} else {
					this.mStateMachine.SwitchTo(this.StateDetail);
				}
			}
		}

		/// <summary>
		/// Acts once the popup has answered. OK calls LeaveUnion without waiting for a result,
		/// removes both windows and ends. Cancel returns to the detail state for the mode.
		/// </summary>
		private void StateWaitResign ()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.isResignUnionConfirmationDone = false;
				this.shouldResignUnion = false;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			if (this.isResignUnionConfirmationDone) {
				this.isResignUnionConfirmationDone = false;

				if (this.shouldResignUnion) {
					AnimalMain.Instance.UserData.LeaveUnion();
					ViewEngine.GetInstance().RemoveUI("windowBase");
					ViewEngine.GetInstance().RemoveUI("windowBase2");
					this.mStateMachine.SwitchTo(this.StateDone);
				} else {
					if (this.displayType == DisplayType.SingleDetailMyUnion) {
						this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
					} else {
						this.mStateMachine.SwitchTo(this.StateDetail);
					}
				}
			}
		}

		/// <summary>
		/// Handles an unpurchased flag chosen in the tabbed window. It finds the picker through
		/// UnionCreate or MyUnion depending on fromUnionCreate, prices the flag under the cursor
		/// and runs the purchase dialog. YES buys the flag, closes the picker window and selects
		/// and marks the flag on the edit view.
		/// </summary>
		private void StateWaitUnionFlagPurchase()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionFlagCrystalConsumptionAndPurchase = null;
				this.fromUnionCreate = false;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			var wBase = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
	        if (wBase == null) {
	          return;
	        }
	        MyUnion view = null;
        	UnionCreate unionCreateObj = null;
        	UnionCreateFlagSelect unionCreateFlagSelectObj = null;

			if (this.fromUnionCreate) {
				unionCreateObj = wBase.View<UnionCreate>();
				if (unionCreateObj == null) {
					return;
				}
				this.GetUnionCreateFlagSelectObj(unionCreateObj, ref unionCreateFlagSelectObj);
			} else {
				view = wBase.View<MyUnion>();
				if (view == null) {
					return;
				}
				this.GetUnionCreateObj(view, ref unionCreateObj);
				this.GetUnionCreateFlagSelectObj(view, ref unionCreateFlagSelectObj);
			}

			// Recomputed every pass, but the YES callback captures the flag id and views from the
			// pass that built the dialog.
			uint unionFlagId = unionCreateFlagSelectObj._nowFlagUnit.GetFlagId();
			uint needCrystal;
			AnimalMain.Instance.UserData.GetUnionFlagCost(unionFlagId, out needCrystal);
			// Same shortfall rule as creation: 80 needed with 50 held gives 30, and any balance at
			// or above the need gives 0.
			uint remainCrystal = needCrystal > AnimalMain.Instance.UserData.GetPlayerCrystal()
			                       ? (uint)(needCrystal - AnimalMain.Instance.UserData.GetPlayerCrystal())
			                       : 0u;

			if (this.unionFlagCrystalConsumptionAndPurchase == null) {
				this.unionFlagCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
				this.unionFlagCrystalConsumptionAndPurchase.Init(
					needCrystal,
					remainCrystal,
					(_) =>
					{
						// YES のとき.
						AnimalMain.Instance.UserData.PurchaseUnionFlag(unionFlagId);
						this.unionFlagCrystalConsumptionAndPurchase = null;

				        var selectedData = unionCreateFlagSelectObj.getPurchasedFlagData(unionFlagId);

				        if (selectedData == null) {
							// The purchased flag must be found in the picker; otherwise an
							// ArgumentException naming the id is thrown.
							throw new ArgumentException ("invalid flag id " + unionFlagId);
						}

				        unionCreateFlagSelectObj.finalize();
				        // In the tabbed window the picker is its own window, so the whole of
				        // windowBase2 is removed.
				        ViewEngine.GetInstance().RemoveUI("windowBase2");

				        unionCreateFlagSelectObj = null;

				        unionCreateObj.resetSelectBtn();

				        unionCreateObj.setSelectedFlag(selectedData);
				        unionCreateObj.purchaseFlag(selectedData);

						if (this.fromUnionCreate) {
							this.mStateMachine.SwitchTo(this.StateCreate);
						} else {
							this.mStateMachine.SwitchTo(this.StateDetail);
						}
					},
                    MasterText.GetText(100801005u),
                    MasterText.GetText(100801006u),
                    null,
					(_) =>
					{
						// NO のとき
						this.unionFlagCrystalConsumptionAndPurchase = null;
						if (this.fromUnionCreate) {
							this.mStateMachine.SwitchTo(this.StateCreate);
						} else {
							this.mStateMachine.SwitchTo(this.StateDetail);
						}
					},
					null,
					null);
			}
			
			// Once the dialog reports Done, the dialog is dropped and control returns to the state
			// that opened the picker.
			if (this.unionFlagCrystalConsumptionAndPurchase.Done == false) {
				this.unionFlagCrystalConsumptionAndPurchase.Update();
			} else {
				this.unionFlagCrystalConsumptionAndPurchase = null;
				if (this.fromUnionCreate) {
					this.mStateMachine.SwitchTo(this.StateCreate);
				} else {
					this.mStateMachine.SwitchTo(this.StateDetail);
				}
			}
		}

		/// <summary>
		/// Single-window version for SingleDetailMyUnion. The picker is a child of windowBase2, so
		/// after a purchase it is detached rather than closing the window, and the edit view is
		/// shown again. Every path returns to StateDetailMyUnion.
		/// </summary>
		private void StateWaitUnionFlagPurchase2()
		{
			if (UnionHasBeenUpdatedExternally()) {
				this.unionFlagCrystalConsumptionAndPurchase = null;
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			var wBase2 = ViewEngine.GetInstance().GetUIController<WindowBase2>("windowBase2");
	        if (wBase2 == null) {
	          return;
	        }
	        MyUnion view = null;
	        UnionCreate unionCreateObj = null;
        	UnionCreateFlagSelect unionCreateFlagSelectObj = null;
	        view = wBase2.View<MyUnion>();
	        if (view == null) {
	          return;
	        }
	        this.GetUnionCreateObj(view, ref unionCreateObj);
	        this.GetUnionCreateFlagSelectObj(view, ref unionCreateFlagSelectObj);

			// Recomputed every pass, but the YES callback captures the flag id and views from the
			// pass that built the dialog.
			uint unionFlagId = unionCreateFlagSelectObj._nowFlagUnit.GetFlagId();
			uint needCrystal;
			AnimalMain.Instance.UserData.GetUnionFlagCost(unionFlagId, out needCrystal);
			uint remainCrystal = needCrystal > AnimalMain.Instance.UserData.GetPlayerCrystal()
			                       ? (uint)(needCrystal - AnimalMain.Instance.UserData.GetPlayerCrystal())
			                       : 0u;

			if (this.unionFlagCrystalConsumptionAndPurchase == null) {
				this.unionFlagCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
				this.unionFlagCrystalConsumptionAndPurchase.Init(
					needCrystal,
					remainCrystal,
					(_) =>
					{
						// YES のとき.
						AnimalMain.Instance.UserData.PurchaseUnionFlag(unionFlagId);
						this.unionFlagCrystalConsumptionAndPurchase = null;

				        var selectedData = unionCreateFlagSelectObj.getPurchasedFlagData(unionFlagId);

				        if (selectedData == null) {
							throw new ArgumentException ("invalid flag id " + unionFlagId);
						}

				        unionCreateFlagSelectObj.finalize();
				        // Only the picker is detached, because windowBase2 also holds my union and
				        // the edit view.
				        wBase2.getTarget().DetachLWF("unionCreateFlagSelect");

				        unionCreateFlagSelectObj = null;

				        unionCreateObj.resetSelectBtn();

				        unionCreateObj.setSelectedFlag(selectedData);
				        unionCreateObj.purchaseFlag(selectedData);

				        unionCreateObj.setVisible(true);

						this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
					},
                    MasterText.GetText(100801005u),
                    MasterText.GetText(100801006u),
                    null,
					(_) =>
					{
						// NO のとき
						this.unionFlagCrystalConsumptionAndPurchase = null;
						this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
					},
					null,
					null);
			}
			
			if (this.unionFlagCrystalConsumptionAndPurchase.Done == false) {
				this.unionFlagCrystalConsumptionAndPurchase.Update();
			} else {
				this.unionFlagCrystalConsumptionAndPurchase = null;
				this.mStateMachine.SwitchTo(this.StateDetailMyUnion);
			}
		}
	}
}
