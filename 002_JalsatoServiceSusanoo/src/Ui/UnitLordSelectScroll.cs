/*
 * Represents one lord entry in a selection list: an icon, a name, level digits, rune state, an
 * info button, a "new" marker, and overlays that show whether the entry is selected or belongs to
 * the other side. init fills the display and derives the selected and disabled flags. setIsSelect
 * changes the selection later and keeps the overlay in step. The entry registers no touch handlers
 * itself; instead it returns button rectangles and plays press and release frames on the info
 * button when told to.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	// ******************************************************************************************************************
	// class
	// ******************************************************************************************************************
	internal class UnitLordSelectScroll : ViewBase
	{
		// ------------------------------------------------------------------------------------------------------------------
		// variables private
		// ------------------------------------------------------------------------------------------------------------------
		private LWF.Movie _btnMc;
		private LWF.Button _btn;
		private LWF.Movie _btnMcInfo;
		private LWF.Button _btnI;
		private LWF.Movie _btnInfo;
		private LWF.Movie _newMc;
		private NumDigit3 _numLv;
		private LWF.Movie _iconTarget;
		private RuneStateLordSelectScroll _runeState;
		private LWF.Movie _disableSheetOther;
		private bool _isSelect;
		/// <summary>
		/// True when the entry cannot be chosen: it is on the other side, already selected, or
		/// unknown.
		/// </summary>
		private bool _isDisable;
		private bool _isUnknown;
		private string _name;
		// ------------------------------------------------------------------------------------------------------------------
		// variables easyAccess
		private string LINKAGE_DSO = "_lordSelect__unit_disableSheetOther";
		private string LINKAGE_DSS = "_lordSelect__unit_disableSheetSelected";
		// ******************************************************************************************************************
		// methods public
		// ******************************************************************************************************************
		// ------------------------------------------------------------------------------------------------------------------
		// constructor
		// ------------------------------------------------------------------------------------------------------------------
		public UnitLordSelectScroll(LWF.Movie mc) : base(mc)
		{
			_btnMc = this.mc.SearchMovieInstance("btnMc", true);
			_btn = ButtonSearcher.search(_btnMc, "btn");
			_btnMcInfo = this.mc.SearchMovieInstance("btnMcInfo", true);
			_newMc = this.mc.SearchMovieInstance("newMc", true);
			_btnI = ButtonSearcher.search(_btnMcInfo, "btn");
			_btnInfo = this.mc.SearchMovieInstance("btnInfo", true);
			_disableSheetOther = this.mc.SearchMovieInstance("disableSheetOther", true);
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
			_iconTarget = this.mc.SearchMovieInstance("iconTarget", true);
			_runeState = new RuneStateLordSelectScroll(this.mc.SearchMovieInstance("runeState", true));
		}
		// ------------------------------------------------------------------------------------------------------------------
		// public
		// ------------------------------------------------------------------------------------------------------------------
		public void init(string name, string nameJ, int numLv, bool isSelect, bool isOtherLordSquare, bool isUnknown, bool isNew, ListEx<string> runeStateArr)
		{
			this._isUnknown = isUnknown;
			this.setNew(isNew);

			if (!isUnknown)
			{
				_attachLWF(_iconTarget, "icon_big." + name, "icon");
				setTxt("txtName", nameJ);
			}
			else
			{
				_attachLWF(_iconTarget, "icon_big_shade." + name, "icon");
				_runeState.setVisible(false);
				_btnInfo.SetVisible(false);
				_numLv.setVisible(false);
				setTxt("txtName", "???");
			}
			_runeState.init(runeStateArr[0], runeStateArr[1], runeStateArr[2]);
			this._btnInfo.GotoAndStop("def");
			this._numLv.setNum(numLv);
			this._name = name;
			this._isSelect = isSelect;
			//相手の国行のとき以外
			if(!isOtherLordSquare)
			{
				this._disableSheetOther.Visible = false;
				if (isSelect)
				{
					this.mc.AttachMovie(this.LINKAGE_DSS, "dss", -1);
				}
			}
			//相手の国行のとき、または国主選択である、または国主不明な場合disable
			if (!isOtherLordSquare && !isSelect && !isUnknown)
			{
				this._isDisable = false;
			}
			else
			{
				this._isDisable = true;
			}
		}
		public void setNew(bool isNew)
		{
			this._newMc.SetVisible(isNew);
		}
		/// <summary>
		/// An entry that is disabled while not selected stays disabled; otherwise the disabled flag
		/// follows the new selection. Example: a free entry becomes disabled when selected and
		/// enabled again when deselected, while an unselected other-side entry stays disabled. The
		/// "dss" overlay is attached or detached to match.
		/// </summary>
		public void setIsSelect(bool isSelect)
		{
			if (this._isDisable && !this._isSelect)
			{
				this._isDisable = true;
			}
			else
			{
				this._isDisable = isSelect;
			}
			this._isSelect = isSelect;
			if (!_isSelect)
			{
				if (mc["dss"] != null) this.mc.DetachMovie("dss");
			}
			else
			{
				this.mc.AttachMovie(this.LINKAGE_DSS, "dss", -1);
			}
		}
		public bool getIsSelect()
		{
			return _isSelect;
		}
		public bool getIsDisable()
		{
			return _isDisable;
		}
		
		public bool getIsUnknown()
		{
			return _isUnknown;
		}
		/// <summary>
		/// Gives the main button's rectangle in the coordinates of this entry's parent: the entry
		/// position plus the button movie position, with the size scaled by the button movie's
		/// scale only. Example: entry x 100, button movie x 10, button width 50 and scaleX 2 give
		/// left 110 and right 210.
		/// </summary>
		public SizeData getSizeBtn()
		{
			float left = (this.mc.x + this._btnMc.x);
			float right = (this.mc.x + this._btnMc.x + this._btn.width * this._btnMc.scaleX);
			float top = (this.mc.y + this._btnMc.y);
			float bottom = (this.mc.y + this._btnMc.y + this._btn.height * this._btnMc.scaleY);
			SizeData size = new SizeData(left, right, top, bottom);
			return size;
		}
		/// <summary>
		/// Same calculation as getSizeBtn, applied to the info button.
		/// </summary>
		public SizeData getSizeBtnInfo()
		{
			float left = (this.mc.x + this._btnMcInfo.x);
			float right = (this.mc.x + this._btnMcInfo.x + this._btnI.width * this._btnMcInfo.scaleX);
			float top = (this.mc.y + this._btnMcInfo.y);
			float bottom = (this.mc.y + this._btnMcInfo.y + this._btnI.height * this._btnMcInfo.scaleY);
			SizeData size = new SizeData(left, right, top, bottom);
			return size;
		}
		/// <summary>
		/// Only plays the frame; the caller decides when a press or release happened.
		/// </summary>
		public void onPressInfo()
		{
			this._btnInfo.GotoAndPlay("press");
		}
		public void onReleaseInfo()
		{
			this._btnInfo.GotoAndPlay("release");
		}
		// ------------------------------------------------------------------------------------------------------------------
		// override
		// ------------------------------------------------------------------------------------------------------------------
		public override void finalize()
		{
			this._btnI = null;
			this._btnInfo.Stop();
			this._btnInfo = null;
			this._btnMcInfo = null;
			this._btn = null;
			this._btnMc = null;
			this._iconTarget.DetachLWFObject("icon");
			this._iconTarget = null;
			this._numLv.finalize();
			this._numLv = null;
			if (mc["dso"] != null) this.mc.DetachMovie("dso");
			if (mc["dss"] != null) this.mc.DetachMovie("dss");
			this._runeState.finalize();
			this._runeState = null;

			base.finalize();
		}
		// ------------------------------------------------------------------------------------------------------------------
		// getter / setter
		// ------------------------------------------------------------------------------------------------------------------
		public string getName()
		{
			return this._name;
		}
	}
}
