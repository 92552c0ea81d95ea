/*
 * Runs the game's top-level screen flow as a state machine that is polled each frame, starting at
 * StateStartGame, which asks the server for player data and then waits for it. Once the data
 * arrives, control moves to the base (building) screen or to a tutorial battle, and the building
 * screen's result picks a replay, a visit, a tutorial battle or a normal battle. Each
 * SwitchToStateStart helper calls Preload and moves to a start state, which waits for
 * IsFinishPreload before creating its screen object. Battles return to the building screen or to
 * StateStartGame, while replays and visits return to StateStartGame.
 */
using UnityEngine;

using Jalsato.Ville;

using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.UserData;

namespace Jalsato.Service.Susanoo{
	public class Game
	{
		public Game()
		{
			initState();
		}
		
		public void Update()
		{
			execState();
		}
		
		public bool TitleClosed{ set; get;}
		
		/// <summary>
		/// Set by the server callback in RenewUserData and by a finished battle, and read by
		/// StateStartBuilding to create the Building.
		/// </summary>
		private string playerJson;//beingBuiltになる前のjson	

		#region ステート管理
		
		//State Machine
		private StateMachine mStateMachine;
		
		//Current Objects
		private Battle.Info battleInfo;
		private Battle battle;
		/// <summary>
		/// Stays set after the building screen ends, because StateStartReplay and StateStartVisit
		/// read the replay and visit ids from it.
		/// </summary>
		private Building mBuilding;
		private Replay replay;
		private Visit visit;
		
		
		void initState()
		{
			mStateMachine = new StateMachine ("Game");
			mStateMachine.Spawn (StateStartGame);
		}
		
		void execState()
		{
			mStateMachine.Exec();
		}
		#endregion
		
		#region batteleState  (戦闘画面)
		void StateBattle()
		{
			battle.Update ();
			
			if(battle.Done){
				if (null == battle.PlayerJson) {
					// リプレイ
					mStateMachine.SwitchTo(StateStartGame);
				}else{
					SwitchToStateStartBuilding();
					// The battle's PlayerJson replaces the stored json, so the next Building is
					// created from the data returned after the battle.
					playerJson = battle.PlayerJson;
				}
			}
		}
		#endregion batteleState
		
		#region buildingState  (拠点画面)
		void StateBuilding()
		{	
			mBuilding.Update ();
			if (!mBuilding.Done) {
				return;
			}
			
			switch (mBuilding.nextState) {
			case Building.NextStateID.REPLAY:
				SwitchToStateStartReplay();
				break;

			case Building.NextStateID.VISIT:
				SwitchToStateStartVisit();
				break;
			
			case Building.NextStateID.TUTORIAL_BATTLE:
				LoadTutorialBattle();
				mStateMachine.SwitchTo(StateWaitTutorialBattleData);
				break;
				
			// Any next state other than the three named ones counts as a normal battle, using the
			// BattleInfo chosen on the building screen.
			default:
				battleInfo = mBuilding.BattleInfo;
				SwitchToStateStartBattle(battleInfo);
				break;
			}
		}
		
		#endregion buildingState
		
		private void RenewUserData()
		{
			
			// Clearing this makes StateWaitPlayerData keep waiting until the callback below stores
			// newly loaded data.
			AnimalMain.Instance.UserData = null;
			ServerAPI.PlayerFieldAll playerFieldAll = new ServerAPI.PlayerFieldAll();
			playerFieldAll.onReceive = delegate (string json) {
				
				playerJson = json;
				
				AnimalMain.Instance.UserData = UserData.Data.Load(playerJson);
				AnimalMain.Instance.UserData.UpdateAll();
			};
			// The command is only queued, so onReceive runs later and the player data arrives
			// asynchronously.
			SusanooCommunicationEngine.GetInstance().AddCommand(playerFieldAll);
		}
		
		void StateReplay ()
		{
			replay.Update();
			if(replay.Done){
				mStateMachine.SwitchTo(StateStartGame);
			}
		}
		#region StartBattle
		void StateStartBattle()
		{
			if(IsFinishPreload()){
				battle = new Battle (battleInfo);
				mStateMachine.SwitchTo(StateBattle);
			}
		}
		#endregion StartBattle
		
		#region StartBuilding
		void StateStartBuilding()
		{
			if(IsFinishPreload()){
				mBuilding = new Building (playerJson);
				mStateMachine.SwitchTo(StateBuilding);
			}
		}
		#endregion StartBuilding
		
		#region

		void StateStartGame ()
		{
			RenewUserData();
			mStateMachine.SwitchTo(StateWaitPlayerData);
		}



		#endregion
		
		private void SwitchToStateStartBuilding()
		{
			Preload(MapEngine.PreloadMode.Building);
			mStateMachine.SwitchTo(StateStartBuilding);
		}
		
		private void SwitchToStateStartBattle(Battle.Info info)
		{
			if (info.IsPvpBattle()) {
				Preload(MapEngine.PreloadMode.PvpBattle);
			}
			else {
				Preload(MapEngine.PreloadMode.NpcBattle);
			}

			mStateMachine.SwitchTo(StateStartBattle);
		}
		
		private void SwitchToStateStartReplay()
		{
			Preload(MapEngine.PreloadMode.PvpBattle);
			mStateMachine.SwitchTo(StateStartReplay);


		}
		
		private void SwitchToStateStartVisit()
		{
			Preload(MapEngine.PreloadMode.Building);
			mStateMachine.SwitchTo(StateStartVisit);
		}
		
		private void Preload(MapEngine.PreloadMode mode)
		{
			MapEngine.ThroughPreload();
		}
		
		/// <summary>
		/// Start states call this on every Exec and stay in their state until it returns true.
		/// </summary>
		private bool IsFinishPreload()
		{
			return MapEngine.IsFinishPreload();
		}
		
		void StateStartReplay()
		{
			if(IsFinishPreload()){
				replay = new Replay(mBuilding.ReplayBattleId);
				mStateMachine.SwitchTo(StateReplay);
			}
			
		}
		
		void StateStartVisit()
		{
			if(IsFinishPreload()){
				visit = new Visit();
				visit.SetVisitPlayerId(mBuilding.VisitPlayerId);
				mStateMachine.SwitchTo(StateVisit);
			}
		}
		
		void StateVisit ()
		{
			visit.Update();
			if(visit.Done){
				mStateMachine.SwitchTo(StateStartGame);
			}
		}
		
		void StateWaitPlayerData()
		{
			

			UserData.Data userData = AnimalMain.Instance.UserData;

			// Both checks hold the state in place, frame after frame, until the title is closed
			// and the RenewUserData callback has stored data.
			if (TitleClosed && userData != null)
			{
				if (userData.GetFacebookState() == UserData.Data.FacebookState.NotInitialized) {
					userData.FacebookInit(delegate() {});
				}
				
				if(!userData.Tutorial.Cleared){
					TutorialEngine.Instance.Load();
				}
				
				if (userData.Tutorial.ShouldGoBattle){
					// In effect this waits for an idle transition only if the opening has not been
					// watched. For example, if the opening was not watched and a transition is
					// running, the state waits; if the opening was watched, it goes on at once.
					if ((Ui.Transition.GetInstance().IsIdle() && !userData.Tutorial.HasWatchedOpening) || userData.Tutorial.HasWatchedOpening) {

						LoadTutorialBattle();
						mStateMachine.SwitchTo(StateWaitTutorialBattleData);
					}
				} else {
					SwitchToStateStartBuilding();
				}
			}
		}
		
		
		void LoadTutorialBattle()
		{
			UserData.Tutorial tutorial = AnimalMain.Instance.UserData.Tutorial;
			
			battleInfo = new Battle.Info();
			
			// initData is filled by the callback, and StateWaitTutorialBattleData polls until it
			// is non-null; a mode of 1 selects tutorial battle 1.
			int battleMode = tutorial.GetTutorialBattle(delegate(string json) {
				battleInfo.initData = json;
			});			
			
			// Only a mode of 1 selects tutorial battle 1, and any other value, such as 2 or 0,
			// selects tutorial battle 2.
			battleInfo.SetModes ( (battleMode == 1) ?
				Battle.Info.BattleMode.TUTORIAL_BATTLE_1 :
				Battle.Info.BattleMode.TUTORIAL_BATTLE_2,
				Battle.Info.PlayMode.NORMAL,Battle.Info.AttackMode.OFFENSE,Battle.Info.RevengeMode.NOT_REVENGE
			);
		}
		
		void StateWaitTutorialBattleData()
		{
			// While the tutorial engine asks to skip this event, the state does nothing and is
			// polled again on the next Exec.
			if ( TutorialEngine.Instance.ShouldSkip(Tutorial.Event.LoadTutorialBattle, null) )
			{
				return;
			}
			
			if (battleInfo.initData != null)
			{
				TutorialEngine.Instance.Event(Tutorial.Event.TutorialBattleLoaded, null);	
				// The transition starts before the battle preload begins, and StateStartBattle
				// then waits for that preload.
				Ui.Transition.GetInstance().Start(null, true);
				SwitchToStateStartBattle( battleInfo );
			}
		}
	}	
}
