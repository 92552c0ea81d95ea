/*
 * Shows the action menu for one union member and dispatches one of five event names when an action
 * button is pressed. init stores the viewer's and the target's member types, and
 * _isAvailableButton decides from that pair which of the five buttons are created and wired; the
 * others stay unset in _btnArr. finalize repeats the same test to find the created buttons, so the
 * member types must not change in between.
 */
using System;

using LWF;


namespace Jalsato.Service.Susanoo.Ui
{
	internal class PlayerMenuMyUnion : ViewBase
	{
		public static string VISIT = "visit_PlayerMenuMyUnion";

		public static string APPOINT_TO_LEADER = "appointToLeader_PlayerMenuMyUnion";

		public static string APPOINT_TO_ELDER = "appointToElder_PlayerMenuMyUnion";

		public static string DEMOTION = "demotion_PlayerMenuMyUnion";

		public static string EXCLUDE = "exclude_PlayerMenuMyUnion";

		private Movie _scrollMaskSet;

		private ListEx<SubButton> _btnArr;

		private Movie _bg;

		private int _playerMemberType;

		private int _targetPlayerMemberType;

		public PlayerMenuMyUnion(LWF.Movie mc) : base(mc)
		{
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			this._btnArr = new ListEx<SubButton>();
			this._bg = this._scrollMaskSet.SearchMovieInstance("bg", true);
		}

		public void init(string playerName, int playerMemberType, int targetPlayerMemberType)
		{
			this._bg.SetText("txtName", playerName);
			this._playerMemberType = playerMemberType;
			this._targetPlayerMemberType = targetPlayerMemberType;
			for (int i = 0; i < 5; i++)
			{
				if (this._isAvailableButton(i))
				{
					this._btnArr[i] = new SubButton(this._scrollMaskSet.SearchMovieInstance(this._getInstanceName(i), true));
					this._btnArr[i].AddEH(SubButton.PRESS, this._getBtnPressedFunction(i));
					this._btnArr[i].init();
				}
			}
			this.mc.GotoAndPlay("show");
			this._scrollMaskSet.GotoAndPlay("show");
		}

		/// <summary>
		/// Must run after _btnArr[btnType] is assigned, because each handler captures that button
		/// to call enable on it after dispatching.
		/// </summary>
		private System.Action _getBtnPressedFunction(int btnType)
		{
			PlayerMenuMyUnion self = this;
			SubButton btn = this._btnArr[btnType];
			switch (btnType)
			{
			case BtnType.Visit:
			{
				return delegate
				{
					self.DispatchE(VISIT);
					btn.enable();
				};
			}
			case BtnType.AppointToLeader:
			{
				return delegate
				{
					self.DispatchE(APPOINT_TO_LEADER);
					btn.enable();
				};
			}
			case BtnType.AppointToElder:
			{
				return delegate
				{
					self.DispatchE(APPOINT_TO_ELDER);
					btn.enable();
				};
			}
			case BtnType.Demotion:
			{
				return delegate
				{
					self.DispatchE(DEMOTION);
					btn.enable();
				};
			}
			case BtnType.Exclude:
			{
				return delegate
				{
					self.DispatchE(EXCLUDE);
					btn.enable();
				};
			}
			}
			// Indices outside 0 to 4 get a handler that does nothing.
			return delegate
			{
			};
		}

		private string _getInstanceName(int btnType)
		{
			switch (btnType)
			{
			case BtnType.Visit:
				return "btnVisit";
			case BtnType.AppointToLeader:
				return "btnAppoint";
			case BtnType.AppointToElder:
				return "btnPromotionToElder";
			case BtnType.Demotion:
				return "btnDemotionToMember";
			case BtnType.Exclude:
				return "btnExclude";
			default:
				return "btnAppoint";
			}
		}

		/// <summary>
		/// With the viewer at 2, target 1 gets every action but AppointToElder and target 0 every
		/// action but Demotion. Viewer 1 with target 0 gets Visit, AppointToElder and Exclude.
		/// Every other pair, including equal types, gets Visit only.
		/// </summary>
		private bool _isAvailableButton(int btnType)
		{
			int playerType = this._playerMemberType;
			int target = this._targetPlayerMemberType;
			if (playerType == 2 && target == 1)
			{
				return btnType == BtnType.Visit || btnType == BtnType.AppointToLeader || btnType == BtnType.Demotion || btnType == BtnType.Exclude;
			}
			if (playerType == 2 && target == 0)
			{
				return btnType == BtnType.Visit || btnType == BtnType.AppointToLeader || btnType == BtnType.AppointToElder || btnType == BtnType.Exclude;
			}
			if (playerType == 1 && target == 0)
			{
				return btnType == BtnType.Visit || btnType == BtnType.AppointToElder || btnType == BtnType.Exclude;
			}
			return btnType == BtnType.Visit;
		}

		public override void finalize()
		{
			this._bg = null;
			for (int i = 0; i < 5; i++)
			{
				if (this._isAvailableButton(i))
				{
					this._btnArr[i].finalize();
				}
				// Slots that were never created are set to null as well.
				this._btnArr[i] = null;
			}
			this._scrollMaskSet.Stop();
			this._scrollMaskSet = null;
			base.finalize();
		}

		/// <summary>
		/// Values double as indices into _btnArr; BtnKindCount matches the loop bound of 5.
		/// </summary>
		public class BtnType
		{
			public const int Visit = 0;

			public const int AppointToLeader = 1;

			public const int AppointToElder = 2;

			public const int Demotion = 3;

			public const int Exclude = 4;

			public const int BtnKindCount = 5;
		}
	}
}
