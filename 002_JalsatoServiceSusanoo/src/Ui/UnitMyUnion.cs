/*
 * Displays one member row of the union list: name, rank, trophies, league icon, role icon and a
 * background chosen by whether the row is the current player, and keeps the PlayerInfo for the
 * getters. init must run before getBtnSize, since the button movie it measures is looked up there.
 * A flash overlay can be attached and removed by name.
 */
using LWF;
using UnityEngine;


namespace Jalsato.Service.Susanoo.Ui
{
	public class UnitMyUnion : ViewBase
	{
		private NumDigit8 _numRank;

		private NumDigit8 _numTrophy;

		private Movie _targetLeague;

		private Movie _icon;

		private DifferenceViewMyUnion _difference;

		private string LINKAGE_FLASH = "_myUnion__down__unit_flash";

		private Movie _bg;

		private Movie _btnMc;

		private Button _btn;

		private float _btnWidth;

		private float _btnHeight;

		private MyUnion.PlayerInfo _playerInfo;

		public UnitMyUnion(LWF.Movie mc) : base(mc)
		{
			this._numRank = new NumDigit8(this.mc.SearchMovieInstance("numRank", true));
			this._numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));
			this._difference = new DifferenceViewMyUnion(this.mc.SearchMovieInstance("difference", true));
			// The difference view is created but hidden; nothing here shows it.
			this._difference.mc.Visible = false;
			this._targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
			this._icon = this.mc.SearchMovieInstance("icon", true);
			this._bg = this.mc.SearchMovieInstance("bg", true);
		}

		public void init(MyUnion.PlayerInfo playerInfo, float btnHeight)
		{
			this._attachLWF(this._targetLeague, "iconLeague_m." + playerInfo.leagueName, "icon", null, false);
			this._btnMc = this.mc.SearchMovieInstance("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "scroll_pane_btn");
			this.setTxt("txtPlayerName", playerInfo.name);
			this._playerInfo = playerInfo;
			this._numRank.setNum(playerInfo.rank);
			this._numTrophy.setNum(playerInfo.trophy);
			this._icon.GotoAndStop(this._getIconName(playerInfo.memberType));
			this._btnHeight = btnHeight;
			// The hit width is fixed at 790, while the height comes from the caller.
			this._btnWidth = 790f;
			if (!playerInfo.isMe)
			{
				this._bg.GotoAndStop("other");
			}
			else
			{
				this._bg.GotoAndStop("self");
			}
		}

		/// <summary>
		/// 0 gives default, 1 elder, and every other value leader.
		/// </summary>
		private string _getIconName(int memberType)
		{
			switch (memberType)
			{
			case 0:
				return "default";
			case 1:
				return "elder";
			default:
				return "leader";
			}
		}

		public MyUnion.PlayerInfo getPlayerInfo()
		{
			return this._playerInfo;
		}

		public ulong getId()
		{
			return this._playerInfo.id;
		}

		public string getName()
		{
			return this._playerInfo.name;
		}

		public bool getIsMe()
		{
			return this._playerInfo.isMe;
		}

		public int getMemberType()
		{
			return this._playerInfo.memberType;
		}

		public void showFlash()
		{
			this.mc.AttachMovie(this.LINKAGE_FLASH, "flash", -1, false, null, null, null, null, null, null);
		}

		public void hideFlash()
		{
			// Checking first lets hideFlash be called when no flash is attached, as finalize does.
			if (this.mc["flash"] != null)
			{
				this.mc.DetachMovie("flash");
			}
		}

		/// <summary>
		/// Returns the row's button rectangle in the parent's coordinates. Example: a row at y 160
		/// with the button at its origin and height 80 spans y 160 to 240, and x from the row's x
		/// to 790 past it.
		/// </summary>
		public SizeData getBtnSize()
		{
			float left = this.mc.x + this._btnMc.x;
			float right = this.mc.x + this._btnMc.x + this._btnWidth;
			float top = this.mc.y + this._btnMc.y;
			float bottom = this.mc.y + this._btnMc.y + this._btnHeight;
			SizeData sizeData = new SizeData(left, right, top, bottom);
			return sizeData;
		}

		public override void finalize()
		{
			this.hideFlash();
			this._numRank.finalize();
			this._numRank = null;
			this._numTrophy.finalize();
			this._numTrophy = null;
			this._targetLeague = null;
			this._icon = null;
			this._difference.finalize();
			this._difference = null;
			this._btnMc = null;
			this._btn = null;
			this._bg.Stop();
			this._bg = null;
			base.finalize();
		}
	}
}
