/*
 * Renders one chat message row: text, user name, league icon, self or other ribbon and remaining
 * time, plus a button block chosen by unitType (1 or less: none, 2: gauge with submit button, 3:
 * invite button). initialize fills the row from ChatData and asks for the text height
 * asynchronously. That callback lays out the button block and time, sets the row height, and then
 * runs the caller's callback. A parent that hit-tests touches reads getBtnSize and drives press
 * and release. update refreshes the time from data, and finalize detaches the league icon.
 */
using System;
using System.Linq;
using Jalsato;
using TweenLWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionChatUnit : ViewBase
	{
		// atr
		//
		private string _id;
		private string _userName;
		private RestTimeView _time;
		private int _textType;
		private string _text;
		private bool _isSelf;
		private LWF.Movie _ribbonSelf;
		private LWF.Movie _ribbonOther;
		private LWF.Movie _targetLeagueIcon;
		private string _leagueIconName;
		private GaugeBarNoTexture _gaugeBar;
		private NumDigit3 _maxNum;
		private ListEx<int> _xArr;
		private NumDigit3 _nowNum;
		private LWF.Movie _submitArmsBtn;
		private LWF.Movie _inviteBtn;
		private LWF.Movie _btnMcSubmit;
		private LWF.Movie _btnMcInvite;
		private LWF.Button _btnAreaSubmit;
		private LWF.Button _btnAreaInvite;
		private int _unitType;
		private LWF.Movie _resizeBg;
		private LWF.Movie _unitTime;
		private LWF.Movie _unitBtn;
		private float _height;
		private bool _isDisabled;

		public UnionChat.ChatData data;

		//--------------------------------------------------
		// ctr/dtr
		//-------------------------------------------------- 
		public UnionChatUnit (LWF.Movie mc) : base(mc)
		{
			// atr
			_xArr = new ListEx<int> () { 0, 16, 32, 47 };

			// mc
			_resizeBg = this.mc.SearchMovieInstance ("resizeBg");
			_unitTime = this.mc.SearchMovieInstance ("unitTime");
			_unitBtn = this.mc.SearchMovieInstance ("unitBtn");

			// atr
			_time = new RestTimeView (_unitTime.SearchMovieInstance ("timeView"));
			_ribbonSelf = this.mc.SearchMovieInstance ("ribbon_other");
			_ribbonOther = this.mc.SearchMovieInstance ("ribbon_self");
			_targetLeagueIcon = this.mc.SearchMovieInstance ("targetLeagueIcon");
			_gaugeBar = new GaugeBarNoTexture (_unitBtn.SearchMovieInstance ("gauge"));
			_maxNum = new NumDigit3 (_unitBtn.SearchMovieInstance ("maxNum"));
			_nowNum = new NumDigit3 (_unitBtn.SearchMovieInstance ("currentNum"));
			_submitArmsBtn = _unitBtn.SearchMovieInstance ("btnArmsSubmit");
			_inviteBtn = _unitBtn.SearchMovieInstance ("btnInvite");
			_btnMcSubmit = _unitBtn.SearchMovieInstance ("btnMcSubmit");
			_btnMcInvite = _unitBtn.SearchMovieInstance ("btnMcInvite");
			_btnAreaSubmit = ButtonSearcher.search (_btnMcSubmit, "btn");
			_btnAreaInvite = ButtonSearcher.search (_btnMcInvite, "btn");

		}


		//--------------------------------------------------
		// method
		//-------------------------------------------------- 
		public void initialize (UnionChat.ChatData data, Action callback = null)
		{
			// Text fields are cleared first so only the one chosen by textType shows text. setId
			// must run before setLeagueIcon, which names the icon by id.
			this.data = data;

			// def
			setTxt ("txtNormal", string.Empty);
			setTxt ("txtGreen", string.Empty);
			setTxt ("txtRed", string.Empty);

			// clear
			setId (data.id);
			setTextType (data.textType);
			string text = data.text;
			// A gauge row with blank text shows a master text instead.
			if (text.Trim () == string.Empty && data.unitType == 2) {
				text = MasterText.GetText (18702001u);
			}
			SetText (text);
			setTime ((int)data.time);
			setIsSelf (data.isSelf);
			setUserName (data.userName);
			setLeagueIcon (data.leagueIconName);

			_unitType = data.unitType;
			if (data.unitType <= 1) {
				_unitBtn.Visible = false;
				_gaugeBar.setVisible (false);
				_nowNum.setVisible (false);
				_maxNum.setVisible (false);
				_submitArmsBtn.Visible = false;
				_inviteBtn.Visible = false;
			} else if (data.unitType == 2) {
				setGauge (data.gaugeCurrent, data.gaugeMax, data.isValid, data.isSelf);
			} else if (data.unitType == 3) {
				_unitBtn.Visible = true;
				_gaugeBar.setVisible (false);
				_nowNum.setVisible (false);
				_maxNum.setVisible (false);
				_submitArmsBtn.Visible = false;
				// Own invite rows hide the button and mark it disabled, so getBtnSize returns null
				// and press does nothing.
				if (data.isSelf) {
					_inviteBtn.Visible = false;
					_inviteBtn.GotoAndStop ("disable");
					_isDisabled = true;
				} else {
					_inviteBtn.Visible = true;
					_inviteBtn.GotoAndStop ("def");
					_isDisabled = false;
				}
			}

			// resize
			string txtName = string.Empty;
			// Picks the same text field as SetText, for measuring.
			if (_textType == 1) {
				txtName = "txtNormal";
			} else if (_textType == 0 || _textType == 2) {
				txtName = "txtGreen";
			} else if (_textType == 3) {
				txtName = "txtRed";
			}

			UnionChatUnit self = this;
			// Row height grows with the text, and the bg scale is h / 21. For h = 42 the scale is
			// 2, the time sits at 41 + 42 = 83 and the height is 117 without buttons. With buttons
			// the block is at 84, the time at 147 and the height 181.
			mc.RequestTextDimensions (txtName, (LWF.Movie m, string name, float w, float h) => {
				self._resizeBg.scaleY = h / 21f;
				if (self._unitType <= 1) {
					self._unitTime.y = 41f + 21f * self._resizeBg.scaleY;
				} else {
					self._unitBtn.y = 42f + 21f * self._resizeBg.scaleY;
					self._unitTime.y = self._unitBtn.y + 63f;
				}
				self._height = self._unitTime.y + 34f;
				// getHeight is valid only from here on.
				if (callback != null) {
					callback ();
				}
			});

		}



		/// <summary>
		/// Needs initialize first, since data is set there.
		/// </summary>
		public void update ()
		{
			setTime ((int)data.time);
		}



		//
		// SET-GET
		//--------------------------------------------------
		public void setId (string id)
		{
			_id = id;
		}

		public string getId ()
		{
			return _id;
		}

		public void setTextType (int textType)
		{
			this._textType = textType;
		}

		public float getTextType ()
		{
			return _textType;
		}

		/// <summary>
		/// Keeps the full text for GetText but shows at most 16 lines. With 16 or more lines, "..."
		/// follows the 16th line: on a new line if more lines follow, and directly after it
		/// otherwise.
		/// </summary>
		public void SetText (string text)
		{
			_text = text;

			string name = string.Empty;
			// textType 0 and 2 both use the green field, and other values leave name empty.
			if (_textType == 0) {
				name = "txtGreen";
			} else if (_textType == 1) {
				name = "txtNormal";
			} else if (_textType == 2) {
				name = "txtGreen";
			} else if (_textType == 3) {
				name = "txtRed";
			}

			string[] arr = text.Split ('\n');
			int maxNum = arr.Length - 1;
			text = string.Empty;
			for (int i = 0; i < arr.Length; i ++) {
				text += arr [i];
				if (i < arr.Length - 1) {
					text += "\n";
				}
				if (i == 15) {
					text += "...";
					break;
				}
			}

			setTxt (name, text);
		}

		public string GetText ()
		{
			return _text;
		}

		public void setTime (int time)
		{
			_time.timeCount (time, true);
		}

		public void setIsSelf (bool value)
		{
			this._isSelf = value;
			if (value) {
				_ribbonSelf.Visible = false;
				_ribbonOther.Visible = true;
			} else {
				_ribbonSelf.Visible = true;
				_ribbonOther.Visible = false;
			}

		}

		public bool getIsSelf ()
		{
			return this._isSelf;
		}

		public void setUserName (string userName)
		{
			_userName = userName;
			setTxt ("txtUserName", userName);
		}

		public string getUserName ()
		{
			return _userName;
		}

		public void setLeagueIcon (string leagueIconName)
		{
			// Removes the icon attached under the current id before attaching the new one under
			// the same name.
			if (_id != null) {
				_targetLeagueIcon.DetachLWFObject ("iconLeague" + _id);
			}
			_leagueIconName = leagueIconName;
			_attachLWF (_targetLeagueIcon, "iconLeague_s." + leagueIconName, "iconLeague" + _id);
		}

		public void setGauge (uint current, uint max, bool isValid, bool isSelf)
		{
			// Current is clamped, so 12 of 10 shows 10 of 10, which counts as full and disables
			// the submit button.
			current = Math.Min (current, max);

			_unitBtn.Visible = true;
			_gaugeBar.setVisible (true);
			_nowNum.setVisible (true);
			_maxNum.setVisible (true);
			_nowNum.setNum ((int)current);
			int len1 = ("" + current).Length;
			// Places max after current, offset by _xArr for the digit count of current: 25 has 2
			// digits, so max sits 32 to the right of the current number.
			_maxNum.setX (_nowNum.getX () + _xArr [len1]);
			_maxNum.setNum ((int)max);
			_gaugeBar.setParam (current, max);
			_inviteBtn.Visible = false;
			if (isSelf) {
				_submitArmsBtn.Visible = false;
				_submitArmsBtn.GotoAndStop ("disable");
				_isDisabled = true;
			} else {
				// On others' rows the button is shown but disabled when the gauge is invalid or
				// full. Own rows hide it.
				if (!isValid || current == max) {
					_submitArmsBtn.Visible = true;
					_submitArmsBtn.GotoAndStop ("disable");
					_isDisabled = true;
				} else {
					_submitArmsBtn.Visible = true;
					_submitArmsBtn.GotoAndStop ("def");
					_isDisabled = false;
				}
			}
		}

		public int getUnitType ()
		{
			return _unitType;
		}

		public float getHeight ()
		{
			return _height;
		}

		/// <summary>
		/// Returns the active button's rectangle in the parent's coordinates: the row position plus
		/// the button block's y and the button's offset, sized by its hit area times its clip's
		/// scale. Disabled buttons and text-only rows give null.
		/// </summary>
		public SizeData getBtnSize ()
		{
			float minX;
			float maxX;
			float minY;
			float maxY;
			if (_unitType == 2) {
				if (_isDisabled) {
					return null;
				}
				minX = mc.x + _submitArmsBtn.x;
				maxX = mc.x + _submitArmsBtn.x + (_btnAreaSubmit.width * _btnMcSubmit.scaleX);
				minY = mc.y + _unitBtn.y + _submitArmsBtn.y;
				maxY = mc.y + _unitBtn.y + _submitArmsBtn.y + (_btnAreaSubmit.height * _btnMcSubmit.scaleY);
			} else if (_unitType == 3) {
				if (_isDisabled) {
					return null;
				}
				minX = mc.x + _inviteBtn.x;
				maxX = mc.x + _inviteBtn.x + (_btnAreaInvite.width * _btnMcInvite.scaleX);
				minY = mc.y + _unitBtn.y + _inviteBtn.y;
				maxY = mc.y + _unitBtn.y + _inviteBtn.y + (_btnAreaInvite.height * _btnMcInvite.scaleY);
			} else {
				return null;
			}
			SizeData result = new SizeData (minX, maxX, minY, maxY);
			return result;
		}

		/// <summary>
		/// Plays the press frame of the visible button for the row type. Disabled rows are skipped,
		/// as in release.
		/// </summary>
		public void press ()
		{
			if (_isDisabled) {
				return;
			}
			if (_unitType == 2) {
				if (_submitArmsBtn.Visible) {
					_submitArmsBtn.GotoAndPlay ("press");
				}
			} else if (_unitType == 3) {
				if (_inviteBtn.Visible) {
					_inviteBtn.GotoAndPlay ("press");
				}
			}
		}

		public void release ()
		{
			if (_isDisabled) {
				return;
			}
			if (_unitType == 2) {
				if (_submitArmsBtn.Visible) {
					_submitArmsBtn.GotoAndPlay ("release");
				}
			} else if (_unitType == 3) {
				if (_inviteBtn.Visible) {
					_inviteBtn.GotoAndPlay ("release");
				}
			}
		}



		public override void finalize ()
		{
			// Uses the same name as setLeagueIcon to detach the icon.
			_targetLeagueIcon.DetachLWFObject ("iconLeague" + _id);

			_resizeBg = null;
			_unitTime = null;
			_unitBtn = null;

			_time.finalize ();
			_time = null;

			_ribbonSelf = null;
			_ribbonOther = null;
			_targetLeagueIcon = null;
			_gaugeBar.finalize ();
			_gaugeBar = null;
			_maxNum.finalize ();
			_maxNum = null;
			_nowNum.finalize ();
			_nowNum = null;
			_submitArmsBtn = null;
			_inviteBtn = null;
			_btnMcSubmit = null;
			_btnMcInvite = null;
			_btnAreaSubmit = null;
			_btnAreaInvite = null;
			base.finalize ();
		}


	}
}
