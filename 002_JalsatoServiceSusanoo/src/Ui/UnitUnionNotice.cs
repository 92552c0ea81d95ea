/*
 * Draws one notice row and reports where its yes and no buttons are, so the parent list can
 * hit-test touches itself. The constructor looks up the child movies, and init fills in the text,
 * date, new marker and one of two comment layouts. The size methods return button rectangles in
 * the coordinates of the row's parent movie. pressYes, releaseYes, pressNo and releaseNo only play
 * animation labels; the parent decides when to call them.
 */
using System;
using LWF;
using UnionNotification = Jalsato.Service.Susanoo.UserData.Player.UnionNotification;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnitUnionNotice : ViewBase
	{
		private DateView _dateView;
		private readonly string TXT_title = "txtTitle";
		private readonly string LINKAGE_COMMENT = "_unionNotice__unit_commentView";
		private readonly string LINKAGE_USER = "_unionNotice__unit_userView";
		private Movie _commentView;
		private Movie _userView;
		private Movie _targetLeague;
		private Movie _targetComment;
		private readonly string TXT_comment = "txtComment";
		private Movie _newMc;
		/// <summary>
		/// _btnYes/_btnNo are the animated visuals; _btnMcYes/_btnMcNo and their inner buttons give
		/// the hit area.
		/// </summary>
		private Movie _btnYes;
		private Movie _btnNo;
		private Movie _btnMcYes;
		private Button _innerBtnYes;
		private Movie _btnMcNo;
		private Button _innerBtnNo;
		private ulong _unionNoticeId;
		/// <summary>
		/// Row index from the parent, also part of the row's instance name there.
		/// </summary>
		private int _id;
		private bool _isShowBtn;
		private UnionNotification.Type _type;

		public UnitUnionNotice(Movie mc) : base(mc)
		{
			this._dateView = new DateView(this.mc.SearchMovieInstance("dateView"));
			this._targetComment = this.mc.SearchMovieInstance("targetComment");
			this._newMc = this.mc.SearchMovieInstance("newMc");
			this._btnYes = this.mc.SearchMovieInstance("btnYes");
			this._btnMcYes = this.mc.SearchMovieInstance("btnMcYes");
			this._innerBtnYes = ButtonSearcher.search(this._btnMcYes, "btn");
			this._btnNo = this.mc.SearchMovieInstance("btnNo");
			this._btnMcNo = this.mc.SearchMovieInstance("btnMcNo");
			this._innerBtnNo = ButtonSearcher.search(this._btnMcNo, "btn");
		}

		/// <summary>
		/// Both layouts are attached under the instance name "comment" inside _targetComment. The
		/// league layout also attaches an icon named from leagueName under "league", which finalize
		/// detaches. Buttons are reset to their "def" frame and hidden when isShowBtn is false.
		/// </summary>
		public void init(int id, ulong unionNoticeId, UnionNotification.Type type, string title, string leagueName, string comment, bool isNew, bool isShowBtn, int numYear, int numMonth, int numDay)
		{
			this._id = id;
			this._unionNoticeId = unionNoticeId;
			this._isShowBtn = isShowBtn;
			this._type = type;
			this.setTxt(this.TXT_title, title);
			if (leagueName != null)
			{
				this._targetComment.AttachMovie(this.LINKAGE_USER, "comment", -1, false, null, delegate(Movie a) {
					this._userView = a;
					this._targetLeague = this._userView.SearchMovieInstance("targetLeague");
					this._attachLWF(this._targetLeague, "iconLeague_s." + leagueName, "league", null, false);
					this._userView.SetText(this.TXT_comment, comment);
				}, null, null, null, null);
			}
			else
			{
				this._targetComment.AttachMovie(this.LINKAGE_COMMENT, "comment", -1, false, null, delegate(Movie a) {
					this._commentView = a;
					this._commentView.SetText(this.TXT_comment, comment);
				}, null, null, null, null);
			}
			this._newMc.Visible = isNew;
			this._dateView.setDate(numYear, numMonth, numDay);
			this._btnNo.GotoAndStop("def");
			this._btnYes.GotoAndStop("def");
			if (!this._isShowBtn)
			{
				this._btnNo.Visible = false;
				this._btnYes.Visible = false;
			}
		}

		public int getID()
		{
			return this._id;
		}

		public ulong getUnionNoticeId()
		{
			return this._unionNoticeId;
		}

		public bool getIsShowBtn()
		{
			return this._isShowBtn;
		}

		public UnionNotification.Type getType()
		{
			return this._type;
		}

		/// <summary>
		/// Rectangle of the yes hit area in the parent's coordinates: the row's and the button
		/// movie's offsets, extended by the inner button's size times the movie's scale. Example:
		/// row x 0, movie x 400, width 100 and scaleX 1.2 give x from 400 to 520.
		/// </summary>
		public SizeData getBtnYesSize()
		{
			float x1 = this.mc.x + this._btnMcYes.x;
			float x2 = this.mc.x + this._btnMcYes.x + this._innerBtnYes.width * this._btnMcYes.scaleX;
			float y1 = this.mc.y + this._btnMcYes.y;
			float y2 = this.mc.y + this._btnMcYes.y + this._innerBtnYes.height * this._btnMcYes.scaleY;
			SizeData s1 = new SizeData(x1, x2, y1, y2);
			return s1;
		}

		/// <summary>
		/// Same calculation, for the no button.
		/// </summary>
		public SizeData getBtnNoSize()
		{
			float x1 = this.mc.x + this._btnMcNo.x;
			float x2 = this.mc.x + this._btnMcNo.x + this._innerBtnNo.width * this._btnMcNo.scaleX;
			float y1 = this.mc.y + this._btnMcNo.y;
			float y2 = this.mc.y + this._btnMcNo.y + this._innerBtnNo.height * this._btnMcNo.scaleY;
			SizeData s1 = new SizeData(x1, x2, y1, y2);
			return s1;
		}

		public void pressYes()
		{
			this._btnYes.GotoAndPlay("press");
		}

		public void releaseYes()
		{
			this._btnYes.GotoAndPlay("release");
		}

		public void pressNo()
		{
			this._btnNo.GotoAndPlay("press");
		}

		public void releaseNo()
		{
			this._btnNo.GotoAndPlay("release");
		}

		/// <summary>
		/// Detaches whichever comment layout init attached, chosen by which view reference was set.
		/// </summary>
		public override void finalize()
		{
			this._innerBtnNo = null;
			this._innerBtnYes = null;
			this._btnMcNo = null;
			this._btnMcYes = null;
			this._btnYes.Stop();
			this._btnYes = null;
			this._btnNo.Stop();
			this._btnNo = null;
			if (this._commentView != null)
			{
				this._targetComment.DetachMovie("comment");
				this._commentView = null;
			}
			if (this._userView != null)
			{
				this._targetLeague.DetachLWFObject("league");
				this._targetLeague = null;
				this._targetComment.DetachMovie("comment");
				this._userView = null;
			}
			this._targetComment = null;
			this._dateView.finalize();
			this._dateView = null;
			this._newMc = null;
			base.finalize();
		}
	}
}
