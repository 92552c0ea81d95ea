/*
 * Shows three mission units, for building, battle and soldier missions, plus a list button, and
 * turns their presses into MissionCategoryEvent dispatches. The constructor finds the units and
 * hides them. initialize shows them, gives each its data and wires its info and reward buttons,
 * and the Update methods later pass new data to a single unit. Every press handler does nothing
 * while TutorialEngine.Instance.IsBusy is true.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	// ******************************************************************************************************************
	// class
	// ******************************************************************************************************************
	internal class MissionCategory : ViewBase
	{
		private bool _isTablet;
		private float _width;
		private float _height;
		private SubButton _btnList;
		private MissionCategoryUnit _buildingUnit;
		private MissionCategoryUnit _soldierUnit;
		private MissionCategoryUnit _battleUnit;
		// ******************************************************************************************************************
		// methods public
		// ******************************************************************************************************************
		// ------------------------------------------------------------------------------------------------------------------
		// constructor
		// ------------------------------------------------------------------------------------------------------------------
		public MissionCategory(LWF.Movie mc
			, float width
			, float height
			, bool isTablet
			)
			: base(mc)
		{
			this._isTablet = isTablet;
			this._width = width;
			this._height = height;
			this._btnList = new SubButton(this.mc.SearchMovieInstance("btnList", true));
			this._buildingUnit = new MissionCategoryUnit(this.mc.SearchMovieInstance("building", true));
			this._buildingUnit.setVisible(false);
			this._soldierUnit = new MissionCategoryUnit(this.mc.SearchMovieInstance("soldier", true));
			this._soldierUnit.setVisible(false);
			this._battleUnit = new MissionCategoryUnit(this.mc.SearchMovieInstance("battle", true));
			this._battleUnit.setVisible(false);
		}
		// ------------------------------------------------------------------------------------------------------------------
		// public
		// ------------------------------------------------------------------------------------------------------------------
		public void initialize(MissionUnitDetail building, MissionUnitDetail battle, MissionUnitDetail soldier)
		{
			MissionCategory self = this;

			this._buildingUnit.setVisible(true);
			this._soldierUnit.setVisible(true);
			this._battleUnit.setVisible(true);

			// 建築
			this._buildingUnit.initialize(building);
			this._buildingUnit.btnInfo.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				// The mission id is read from the unit when the button is pressed, not captured
				// when initialize runs.
				this.DispatchEventE(MissionCategoryEvent.PRESS_INFO, this._buildingUnit.data.missionId);
			});
			this._buildingUnit.btnReward.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				// The arguments go in the order reward, missionId, missionType, and listeners of
				// PRESS_REWARD_GET depend on that order.
				this.DispatchEventE(MissionCategoryEvent.PRESS_REWARD_GET
					, this._buildingUnit.data.reward
					, this._buildingUnit.data.missionId
					, this._buildingUnit.data.missionType
					);
			});
			// 軍事
			this._battleUnit.initialize(battle);
			this._battleUnit.btnInfo.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				this.DispatchEventE(MissionCategoryEvent.PRESS_INFO, this._battleUnit.data.missionId);
			});
			this._battleUnit.btnReward.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				this.DispatchEventE(MissionCategoryEvent.PRESS_REWARD_GET
					, this._battleUnit.data.reward
					, this._battleUnit.data.missionId
					, this._battleUnit.data.missionType
					);
			});
			this._soldierUnit.initialize(soldier);
			this._soldierUnit.btnInfo.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				this.DispatchEventE(MissionCategoryEvent.PRESS_INFO, this._soldierUnit.data.missionId);
			});
			this._soldierUnit.btnReward.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				this.DispatchEventE(MissionCategoryEvent.PRESS_REWARD_GET
					, this._soldierUnit.data.reward
					, this._soldierUnit.data.missionId
					, this._soldierUnit.data.missionType
					);
			});
			this._btnList.init();
			this._btnList.AddEH(SubButton.PRESS, () =>
			{
				// チュートリアル中は無反応にする
				if (TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				// The list press carries no payload; only the event name is sent.
				this.DispatchE(MissionCategoryEvent.PRESS_LIST);
			});
		}
		/// <summary>
		/// Forwards new data to the building unit only. No handlers are added here, so the ones
		/// from initialize stay in place.
		/// </summary>
		public void UpdateBuilding(MissionUnitDetail building)
		{
			this._buildingUnit.Update(building);
		}
		public void UpdateBattle(MissionUnitDetail battle)
		{
			this._battleUnit.Update(battle);
		}
		public void UpdateSoldier(MissionUnitDetail soldier)
		{
			this._soldierUnit.Update(soldier);
		}
		// ------------------------------------------------------------------------------------------------------------------
		// override
		// ------------------------------------------------------------------------------------------------------------------
		public override void finalize()
		{
			this._btnList.finalize();
			this._btnList = null;
			this._buildingUnit.finalize();
			this._buildingUnit = null;
			this._battleUnit.finalize();
			this._battleUnit = null;
			this._soldierUnit.finalize();
			this._soldierUnit = null;
			base.finalize();
		}
	}
	// ******************************************************************************************************************
	// class event
	// ******************************************************************************************************************
	internal class MissionCategoryEvent
	{
		public const string PRESS_LIST = "PRESS_LIST_MissionCategoryEvent";
		public const string PRESS_REWARD_GET = "PRESS_REWARD_GET_MissionCategoryEvent";
		public const string PRESS_INFO = "PRESS_INFO_MissionCategoryEvent";
	}
}
