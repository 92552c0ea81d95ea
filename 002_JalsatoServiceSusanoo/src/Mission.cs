/*
 * Runs the mission screens as a StateMachine that the owner advances by calling Update each frame
 * until IsDone turns true. Each StateStart step blocks interaction, opens a window and asks
 * UserData for its contents; the Init or Update callback then fills the window and lifts the
 * block. A StateWait step polls that window's events and picks the next state. Screens hand off
 * through fields holding the selected mission id, the reward data and the back-button target, and
 * closing a main screen removes the windows, ends the machine and flushes the mission cache.
 */
using System;

using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
	public class Mission
	{
		/// <summary>
		/// Records which screen opened the reward dialog, so StateStartMissionReward can choose
		/// where OK and close lead.
		/// </summary>
		public enum PrevMissionState
		{
			Category = 0,
			List,
		}
		
		private StateMachine					mStateMachine;
		private Service.Susanoo.Ui.MissionCategory 		missionCategory;
		private uint selectMissionId;
		private Service.Susanoo.Ui.MissionDetail 	missionDetail;
		private Service.Susanoo.Ui.MissionList 			missionList;
		private PrevMissionState 		prevMissionState;
		private Service.Susanoo.Ui.MissionRewardInfo	reward;
		/// <summary>
		/// These three are set together in StateStartMissionReward and are read only by
		/// StateWaitMissionReward.
		/// </summary>
		private Action 		changeStateByMissionRewardOkButton;
		private Action 		changeStateByMissionRewardCloseButton;
		private Action 		missionRewardOkButtonFunc;
		private const string 	REWARD_GET_DIALOG_NAME = "rewardGetDialog";
		private UserData.Data.MissionCategory 	getRewardMissionType;
		private uint			getRewardMissionId;
		/// <summary>
		/// Target of the detail screen's back button. ShowMissionCategory and ShowMissionList each
		/// point it at their own start state, and while it is null the back button ends the flow.
		/// </summary>
		private Action                          ChangeStateByMissionDetailBackButton = null;
		public bool IsDone { get; private set; }
		
		/// <summary>
		/// Tag shared by BlockInteraction and UnlockInteraction, so the unlock releases the same
		/// block.
		/// </summary>
		public const string BLOCK_MISSION_TAG = "Mission.Response.Waiting";

		public Mission()
		{
			IsDone = false;
			initState();
		}

		public void Update ()
		{
			execState();
		}

		// 各状態の初期化
		private void initState()
		{
			mStateMachine = new StateMachine("Mission");
			mStateMachine.Spawn(StateStart);
		}

		// 各状態の更新
		private void execState()
		{
			mStateMachine.Exec();
		}

		/// <summary>
		/// Sets IsDone before exiting, so a caller checking after Update sees that the flow has
		/// finished.
		/// </summary>
		private void StateDone()
		{
			IsDone = true;
			mStateMachine.Exit();

			AnimalMain.Instance.UserData.FlushMissionCache();
		}

		/// <summary>
		/// Both close events of the rune window go to StateStartMissionDetail, which reopens the
		/// detail window and refetches it for selectMissionId.
		/// </summary>
		private void StateRuneDetail()
		{
			EventInfo ev;
			while(ViewEngine.GetInstance().TryPopEvent(ViewEngine.GetInstance().GetUseWindowBaseName(), out ev))
			{
				switch(ev.Name)
				{
				case "CLOSE_WINDOWBASE":
				case "CLOSE_WindowBase2Event":
					mStateMachine.SwitchTo(StateStartMissionDetail);
					break;
				}
			}
		}
		
		private void StateStart()
		{
			mStateMachine.SwitchTo (StateStartMissionCategory);
		}

		private void BlockInteraction()
		{
			ViewEngine.GetInstance().BlockInteraction(BLOCK_MISSION_TAG, true, 0);
		}

		private void UnlockInteraction()
		{
			ViewEngine.GetInstance().UnlockInteraction(BLOCK_MISSION_TAG, true);
		}
		
		private void StateStartMissionCategory()
		{
			ShowMissionCategory();
			mStateMachine.SwitchTo (StateWaitMissionCategory);
		}

		/// <summary>
		/// The block set here is lifted in InitMissionCategory, after UserData has supplied the
		/// three category panels to the loaded window.
		/// </summary>
		public void ShowMissionCategory()
		{
			BlockInteraction();
			ViewEngine.GetInstance().AddWindowBasesUI("missionCategory", 
			                                          ((object c) => {
				missionCategory = c as Service.Susanoo.Ui.MissionCategory;
				AnimalMain.Instance.UserData.ShowMissionCategory(InitMissionCategory);
			}));
			ChangeStateByMissionDetailBackButton = StateStartMissionCategory;
		}

		public void InitMissionCategory(Service.Susanoo.Ui.MissionUnitDetail building, Service.Susanoo.Ui.MissionUnitDetail battle, Service.Susanoo.Ui.MissionUnitDetail soldier)
		{
			missionCategory.initialize(building, battle, soldier);
			UnlockInteraction();
		}

		private void StateStartMissionDetail()
		{
			ShowMissionDetail();
			mStateMachine.SwitchTo (StateWaitMissionDetail);
		}

		/// <summary>
		/// Uses selectMissionId, so the INFO event handlers must store it before switching here;
		/// the block is lifted in InitMissionDetail.
		/// </summary>
		public void ShowMissionDetail()
		{
			BlockInteraction();
			ViewEngine.GetInstance().AddWindowBasesUI("missionDetail", 
			                                          ((object c) => {
				missionDetail = c as Service.Susanoo.Ui.MissionDetail;
				AnimalMain.Instance.UserData.ShowMissionDetail(InitMissionDetail, selectMissionId);
			}), null, null, true);
		}

		public void InitMissionDetail(Service.Susanoo.Ui.MissionDetailInfo detail)
		{
			missionDetail.initialize(detail);
			UnlockInteraction();
		}

		private void StateStartMissionList()
		{
			ShowMissionList();
			mStateMachine.SwitchTo (StateWaitMissionList);
		}

		public void ShowMissionList()
		{
			BlockInteraction();
			ViewEngine.GetInstance().AddWindowBasesUI("missionList", 
			                                          ((object c) => {
				missionList = c as Service.Susanoo.Ui.MissionList;
				AnimalMain.Instance.UserData.ShowMissionList(InitMissionList);
			}));
			ChangeStateByMissionDetailBackButton = StateStartMissionList;
		}

		public void InitMissionList(ListEx<Service.Susanoo.Ui.MissionListInfo> dataList)
		{
			missionList.initialize(dataList);
			UnlockInteraction();
		}

		/// <summary>
		/// From the category screen, both buttons return to waiting on the same window, and OK
		/// refreshes the claimed category's panel. From the list, OK rebuilds the list through
		/// StateStartMissionList, while close just resumes waiting.
		/// </summary>
		private void StateStartMissionReward()
		{
			// 前画面からRewardを受け取ったときの次の画面遷移を設定
			switch(prevMissionState)
			{
			case PrevMissionState.Category:
				changeStateByMissionRewardCloseButton = StateWaitMissionCategory;
				changeStateByMissionRewardOkButton = StateWaitMissionCategory;
				missionRewardOkButtonFunc = OkFuncByMissionCategory;
				break;

			case PrevMissionState.List:
				changeStateByMissionRewardCloseButton = StateWaitMissionList;
				changeStateByMissionRewardOkButton = StateStartMissionList;
				missionRewardOkButtonFunc = OkFuncByMissionList;
				break;
			}

			ShowMissionReward(reward);
			mStateMachine.SwitchTo (StateWaitMissionReward);
		}

		// Reward獲得ダイアログを表示
		private void ShowMissionReward(Service.Susanoo.Ui.MissionRewardInfo reward)
		{
			ViewEngine.GetInstance().AddUI(
				REWARD_GET_DIALOG_NAME,
				(object g) => {
				Ui.RewardGetDialog rewardInfo	= g as Ui.RewardGetDialog;
				rewardInfo.initialize(reward);
				}, null);
		}

		// Reward獲得ダイアログを非表示
		private void HideMissionReward()
		{
			ViewEngine.GetInstance().RemoveUI(REWARD_GET_DIALOG_NAME);
		}

		// MissionReward受け取りOK時の処理
		private void OkFuncByMissionCategory()
		{
			BlockInteraction();

			if(getRewardMissionType == UserData.Data.MissionCategory.Building)	// 建物
			{
				AnimalMain.Instance.UserData.UpdateMissionCategory(UpdateMissionBuilding, getRewardMissionType);
			}
			else if(getRewardMissionType == UserData.Data.MissionCategory.Battle)	// 戦闘
			{
				AnimalMain.Instance.UserData.UpdateMissionCategory(UpdateMissionBattle, getRewardMissionType);
			}
			else if(getRewardMissionType == UserData.Data.MissionCategory.Soldier)	// 兵
			{
				AnimalMain.Instance.UserData.UpdateMissionCategory(UpdateMissionSoldier, getRewardMissionType);
			}
		}

		public void UpdateMissionBuilding(Service.Susanoo.Ui.MissionUnitDetail detail)
		{
			missionCategory.UpdateBuilding(detail);
			UnlockInteraction();
		}

		public void UpdateMissionBattle(Service.Susanoo.Ui.MissionUnitDetail detail)
		{
			missionCategory.UpdateBattle(detail);
			UnlockInteraction();
		}

		public void UpdateMissionSoldier(Service.Susanoo.Ui.MissionUnitDetail detail)
		{
			missionCategory.UpdateSoldier(detail);
			UnlockInteraction();
		}

		private void OkFuncByMissionList()
		{

		}

		/// <summary>
		/// Each loop pops events until one is handled, then returns so the new state runs on the
		/// next Exec. Events not named here are popped and dropped.
		/// </summary>
		private void StateWaitMissionCategory()
		{
			EventInfo ev;

			while(ViewEngine.GetInstance().TryPopEvent(ViewEngine.GetInstance().GetUseWindowBaseName(), out ev))
			{
				switch(ev.Name)
				{
				case "PRESS_LIST_MissionCategoryEvent":
					mStateMachine.SwitchTo(StateStartMissionList);
					return;

				// AttachedData[1] carries the mission id; if it is missing, the previous
				// selectMissionId is kept and the detail still opens.
				case "PRESS_INFO_MissionCategoryEvent":
					object[] argsINFO = ev.AttachedData;
					if (argsINFO != null && argsINFO.Length >= 2)
					{
						selectMissionId = (uint)argsINFO[1];
					}
					mStateMachine.SwitchTo(StateStartMissionDetail);
					return;
				
				// Needs at least four items: reward info at 1, mission id at 2 and the category as
				// an int at 3. With fewer, the event is consumed and the state stays put.
				case "PRESS_REWARD_GET_MissionCategoryEvent":
					object[] argsREWARD = ev.AttachedData;
					if(argsREWARD != null && argsREWARD.Length >= 4)
					{
						reward				= (Ui.MissionRewardInfo)argsREWARD[1];
						getRewardMissionId		= (uint)argsREWARD[2];
						getRewardMissionType	= (UserData.Data.MissionCategory)((int)argsREWARD[3]);
						prevMissionState		= PrevMissionState.Category;
						mStateMachine.SwitchTo(StateStartMissionReward);
					}
					return;

				case "CLOSE_WINDOWBASE":	
				case "CLOSE_WindowBase2Event":	
					ViewEngine.GetInstance().RemoveWindowBasesUI();
					mStateMachine.SwitchTo(StateDone);
					return;
				}
			}
		}

		/// <summary>
		/// The rune window takes a list, so the single rune data for the selected mission is
		/// wrapped in a one-item list; isRune1 is passed through to choose that data.
		/// </summary>
		public void ShowRuneDetail(bool isRune1)
		{
			ViewEngine.GetInstance().AddWindowBasesUI("runeDetail", ((object c) => {

				var detail = c as Ui.RuneDetail;
				ListEx<Ui.RuneData> list = new ListEx<Ui.RuneData>();
				var data = AnimalMain.Instance.UserData.GetRuneDataForMissionDetail(selectMissionId, isRune1);
				list.Add(data);
				detail.init(data, list, true);
			}));
		}

		private void StateWaitMissionDetail()
		{
			EventInfo ev;
			
			while(ViewEngine.GetInstance().TryPopEvent(ViewEngine.GetInstance().GetUseWindowBaseName(), out ev))
			{
				switch(ev.Name)
				{
				case "PRESS_RUNE_INFO_MissionDetailEvent" :
					{
						// Defaults to true when the event carries no flag at index 1.
						var isRune1 = true;
						object[] args = ev.AttachedData;
						if (args != null && args.Length >= 2)
						{
							isRune1 = (bool)args[1];
						}

						ShowRuneDetail(isRune1);
						mStateMachine.SwitchTo(StateRuneDetail);
					}
					return;
				case "CLOSE_WINDOWBASE":
				case "CLOSE_WindowBase2Event":
					ViewEngine.GetInstance().RemoveWindowBasesUI();
					mStateMachine.SwitchTo(StateDone);
					return;
				case "ON_PRESS_BACK_BUTTON":
				case "ON_PRESS_BACK_BUTTON_WindowBase2Event":
					if (ChangeStateByMissionDetailBackButton != null)
					{
						mStateMachine.SwitchTo(ChangeStateByMissionDetailBackButton);
					}
					else
					{
						mStateMachine.SwitchTo(StateDone);
					}
					return;
				}
			}
		}

		private void StateWaitMissionList()
		{
			EventInfo ev;

			while(ViewEngine.GetInstance().TryPopEvent(ViewEngine.GetInstance().GetUseWindowBaseName(), out ev))
			{
				switch(ev.Name)
				{
				case "PRESS_CATEGORY_MissionListEvent":
					mStateMachine.SwitchTo(StateStartMissionCategory);
					return;

				// The list event needs only three items and carries no category, so
				// getRewardMissionType keeps its previous value; OkFuncByMissionList does not read
				// it.
				case "PRESS_REWARD_GET_MissionListEvent":
					object[] argsREWARD = ev.AttachedData;
					if(argsREWARD != null && argsREWARD.Length >= 3)
					{
						reward				= (Ui.MissionRewardInfo)argsREWARD[1];
						getRewardMissionId	= (uint)argsREWARD[2];
						prevMissionState	= PrevMissionState.List;
						mStateMachine.SwitchTo(StateStartMissionReward);
					}
					return;
				
				case "PRESS_INFO_MissionListEvent":
					object[] argsINFO = ev.AttachedData;
					if (argsINFO != null && argsINFO.Length >= 2)
					{
						selectMissionId = (uint)argsINFO[1];
					}
					mStateMachine.SwitchTo(StateStartMissionDetail);
					return;

				case "CLOSE_WINDOWBASE":	
				case "CLOSE_WindowBase2Event":	
					ViewEngine.GetInstance().RemoveWindowBasesUI();
					mStateMachine.SwitchTo(StateDone);
					return;
				}
			}
		}

		/// <summary>
		/// Events are popped from the dialog rather than the window base. Both buttons first clear
		/// queued window-base events, so taps made behind the dialog are not handled once it
		/// closes. OK claims the reward for getRewardMissionId before running the screen-specific
		/// OK callback and removing the dialog.
		/// </summary>
		private void StateWaitMissionReward()
		{
			EventInfo ev;

			while(ViewEngine.GetInstance().TryPopEvent(REWARD_GET_DIALOG_NAME, out ev))
			{
				switch(ev.Name)
				{
				case "OK_RewardGetDialogEvent":
					ViewEngine.GetInstance().ClearEvent(ViewEngine.GetInstance().GetUseWindowBaseName());
					AnimalMain.Instance.UserData.GetMissionReward(getRewardMissionId);	// Reward獲得
					missionRewardOkButtonFunc();
					HideMissionReward();
					mStateMachine.SwitchTo(changeStateByMissionRewardOkButton);
					return;

				case "CLOSE_RewardGetDialogEvent":
					ViewEngine.GetInstance().ClearEvent(ViewEngine.GetInstance().GetUseWindowBaseName());
					HideMissionReward();
					mStateMachine.SwitchTo(changeStateByMissionRewardCloseButton);
					return;
				}
			}
		}
	}
}
