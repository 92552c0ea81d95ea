/*
 * Shows a vertically scrolling list of notice rows, each of which can carry yes and no buttons.
 * Touches on one background button become scrolling, inertial flicks or button taps. init builds
 * one UnitUnionNotice per data entry inside the _target movie and works out how far the list may
 * scroll. A press on _btnBase then starts a swipe whose per-frame handler moves _target, and a
 * release or roll-out ends it. The press, release, roll-out and enter-frame handlers are
 * re-registered as the gesture moves through its phases, so each phase clears the handlers of the
 * one before. A decided tap dispatches a UnionNoticeEvent with the row's notice id and type.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionNotice : ViewBase
	{
		private Button _btnBase;
		private Movie _scrollMaskSet;
		private Movie _target;
		private ListEx<UnitUnionNotice> _btnArr;
		private UnitUnionNotice _nowBtn;
		private PaperEdgeRow _paperEdge;
		private ScrollBarRow _scrollBar;
		/// <summary>
		/// Library linkage names: one row per notice, and the movie attached under "no" when the
		/// list is empty.
		/// </summary>
		private readonly string LINKAGE_UNIT = "_unionNotice_unit";
		private readonly string LINKAGE_NONOTICE = "_unionNotice_noNotice";
		/// <summary>
		/// Row height; rows sit at multiples of BTN_H + DISTANCE inside _target.
		/// </summary>
		private readonly float BTN_H = 161.00f;
		private readonly float DISTANCE;
		/// <summary>
		/// TARGET_Y is _target's resting top position and the upper scroll limit; SHOW_AREA_H is
		/// the height the rows must overflow before scrolling is enabled.
		/// </summary>
		private readonly float TARGET_Y = 37.00f;
		private readonly float SHOW_AREA_H = 528.00f;
		/// <summary>
		/// Scroll depth: target.y is kept within [-_btnsH, TARGET_Y]; set only when the rows
		/// overflow.
		/// </summary>
		private float _btnsH;
		/// <summary>
		/// A row is hidden once its top, offset by target.y, is greater than VISIBLE_MIN or its
		/// bottom is less than VISIBLE_MAX.
		/// </summary>
		private readonly float VISIBLE_MAX = -132.00f;
		private readonly float VISIBLE_MIN = 578.00f;
		/// <summary>
		/// _firstX/_firstY hold the touch where the press began; _beforeY and _beforeTargetY hold
		/// the previous step's touch y and list y for incremental moves.
		/// </summary>
		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		/// <summary>
		/// Per-frame flick velocity handed from _endSwipe to _lastMoveSwipe.
		/// </summary>
		private float _movePower;
		/// <summary>
		/// _isPressYes/_isPressNo mark which button of _nowBtn is held; _anyPressed freezes
		/// scrolling once a button was hit during the current gesture.
		/// </summary>
		private bool _isPressYes;
		private bool _isPressNo;
		/// <summary>
		/// True when the rows overflow the visible area; without it no enter-frame tracking or
		/// scrolling happens.
		/// </summary>
		private bool _isMustSwipe;
		private bool _anyPressed;
		private bool _isTablet;
		private float _width;
		private float _height;
		/// <summary>
		/// Added, together with _target's position, to a row's button rectangle to compare it with
		/// touch coordinates: the movie's position plus half the width or height, computed in init.
		/// </summary>
		private float _pointPlusX;
		private float _pointPlusY;
		/// <summary>
		/// _t0 is the press time and becomes 0 once the gesture is resolved as a drag or a hold;
		/// _t1, _pX0/_pY0 and _pX1/_pY1 are the two latest pointer samples and the time of the
		/// newest.
		/// </summary>
		private float _t0;
		private float _t1;
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;

		/// <summary>
		/// Finds the child movies by instance name and places the view at getMcPoint; init must
		/// still be called before the list shows rows or responds to presses.
		/// </summary>
		public UnionNotice(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._btnBase = ButtonSearcher.search(this.mc, "btnBase");
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
			this._target = this._scrollMaskSet.SearchMovieInstance("target");
			this._paperEdge = new PaperEdgeRow(this._scrollMaskSet.SearchMovieInstance("paperEdge"), new ListEx<float>{177.35f, 155.35f, 177.35f, 155.35f}, new ListEx<float>{177.35f, 155.35f, 177.35f, 155.35f}, 665.40f);
			this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar"), 519.00f, 10.00f);
			this._width = width;
			this._height = height;
			this._isTablet = isTablet;
			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}

		public Point getMcPoint()
		{
			return new Point(-435.00f, -265.00f);
		}

		/// <summary>
		/// Rebuilds the list from noticeDataArr. Example with a row pitch (BTN_H + DISTANCE) of 161
		/// and five entries: 805 + 15 exceeds 528, so _btnsH = 805 - 528 - 37 + 15 = 255 and
		/// target.y may range from -255 to 37. With three entries, 483 + 15 fits, so swiping is
		/// off.
		/// </summary>
		public void init(ListEx<UnionNoticeData> noticeDataArr, bool shouldWaitForResponse)
		{
			// A repeated call first tears down the previous rows and the empty-list movie and
			// returns the list to its top.
			if (this._btnArr != null)
			{
				this._removeCurrentNotices();
				this.mc.DetachMovie("no");
				this._target.y = this.TARGET_Y;
			}
			this._btnArr = new ListEx<UnitUnionNotice>();
			int len = noticeDataArr.Length;
			for (int i = 0; i < len; i = i + 1)
			{
				UnionNoticeData pData = noticeDataArr[i];
				// Each row is named "unit" + i and gets i as its id, which _removeCurrentNotices
				// relies on; it is placed i pitches down.
				this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + i, -1, false, null, delegate(Movie a) {
					UnitUnionNotice notice = new UnitUnionNotice(a);
					notice.init(i, pData.UnionNoticeId, pData.Type, pData.Title, pData.LeagueName, pData.Comment, pData.IsNew, pData.IsShowBtn, pData.NumYear, pData.NumMonth, pData.NumDay);
					notice.setY((this.BTN_H + this.DISTANCE) * i);
					this._btnArr.Add(notice);
				}, null, null, null, null);
			}
			// An empty list hides the scroll bar; the empty-list movie is attached only when
			// shouldWaitForResponse is false.
			if (len == 0)
			{
				this._scrollBar.setVisible(false);
				if (!shouldWaitForResponse)
				{
					this.mc.AttachMovie(this.LINKAGE_NONOTICE, "no", -1, false, null, null, null, null, null, null);
				}
			}
			else
			{
				// The scroll bar starts with the list at its top, so TARGET_Y is passed as the
				// current position.
				this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * len, this.TARGET_Y, this.TARGET_Y);
			}
			this._pointPlusX = this.mc.x + MathEx.Floor(this._width / 2);
			this._pointPlusY = this.mc.y + MathEx.Floor(this._height / 2);
			// The same 15 is added in the overflow test and in _btnsH, so the scroll depth grows
			// by 15 beyond the content that exceeds the visible height.
			if ((this.DISTANCE + this.BTN_H) * len + 15 > this.SHOW_AREA_H)
			{
				this._btnsH = (this.BTN_H + this.DISTANCE) * len - this.SHOW_AREA_H - this.TARGET_Y + 15;
				this._isMustSwipe = true;
			}
			else
			{
				this._isMustSwipe = false;
			}
			this._setSwipe(false);
		}

		/// <summary>
		/// Returns to the idle state by clearing every gesture flag and handler. It then either
		/// begins a new swipe at once, which is used when a press interrupts an inertial flick, or
		/// arms the press handler.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			this._anyPressed = false;
			this._isPressYes = false;
			this._isPressNo = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if (shouldStartSwipeImmeidately)
			{
				this._startSwipe();
			}
			else
			{
				this._btnBase.AddEH(LwfButtonEvent.PRESS, delegate() {
					this._startSwipe();
				});
			}
		}

		/// <summary>
		/// Hides rows that have scrolled fully out of range. Example: a row at local y 644 with
		/// target.y -50 has its top at 594, above VISIBLE_MIN 578, so it hides; with target.y -100
		/// its top is 544 and its bottom 705, so it shows.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			int len = this._btnArr.Length;
			for (int i = 0; i < len; i = i + 1)
			{
				UnitUnionNotice notice = this._btnArr[i];
				if (notice != null)
				{
					float unitY = notice.getY() + this._target.y;
					float unitAndMargin = notice.getY() + this.BTN_H + this._target.y;
					if (unitY > this.VISIBLE_MIN || unitAndMargin < this.VISIBLE_MAX)
					{
						notice.setVisible(false);
					}
					else
					{
						notice.setVisible(true);
					}
				}
			}
		}

		/// <summary>
		/// Starts a gesture from the current touch. Both samples and the press time are seeded with
		/// the first touch so later deltas start from zero, and a release or roll-out ends the
		/// gesture. Frame tracking is added only when the list can scroll; otherwise only the
		/// release decides a tap.
		/// </summary>
		private void _startSwipe()
		{
			this.initTouchScale();
			// Clearing PRESS stops a second press from restarting the gesture while it runs.
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._nowBtn = null;
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			this._t0 = this._t1 = UnityEngine.Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;
			this._beforeY = this._firstY;
			this._beforeTargetY = this._target.y;
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, delegate() {
				this._endSwipe();
			});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, delegate() {
				this._endSwipe();
			});
			if (this._isMustSwipe)
			{
				this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate() {
					float pX = this.touchX;
					float pY = this.touchY;
					float time = UnityEngine.Time.time;
					// While _t0 is set the gesture is still undecided, and the samples are not
					// updated.
					if (this._t0 != 0)
					{
						// wait for Threshold
						this._checkSwipe();
					}
					else
					{
						// An unchanged pointer is resampled only after 0.3 seconds, so a brief
						// pause does not zero the flick velocity taken from the last two samples.
						if (this._pX1 == pX && this._pY1 == pY && time - this._t1 <= 0.3f)
						{
							return ;
						}
						this._t1 = time;
						this._pX0 = this._pX1;
						this._pX1 = pX;
						this._pY0 = this._pY1;
						this._pY1 = pY;
						this._checkSwipe();
					}
				});
			}
		}

		/// <summary>
		/// Hit-tests the first touch against the yes rectangle and then the no rectangle of each
		/// row with buttons, shifting the row rectangles by _target's position and
		/// _pointPlusX/_pointPlusY. The first hit is marked pressed, plays its press animation and
		/// calls OnTap, and the loop stops.
		/// </summary>
		private void _checkBtnPush()
		{
			int count = this._btnArr.Length;
			for (int i = 0; i < count; i = i + 1)
			{
				UnitUnionNotice notice = this._btnArr[i];
				if (notice.getIsShowBtn())
				{
					SizeData s1 = notice.getBtnYesSize();
					float x1 = s1.getMinX() + this._target.x + this._pointPlusX;
					float x2 = s1.getMaxX() + this._target.x + this._pointPlusX;
					float y1 = s1.getMinY() + this._target.y + this._pointPlusY;
					float y2 = s1.getMaxY() + this._target.y + this._pointPlusY;
					if (this._firstX >= x1 && this._firstX <= x2 && this._firstY >= y1 && this._firstY <= y2)
					{
						this._nowBtn = notice;
						this._nowBtn.pressYes();
						this._isPressYes = true;
						this._anyPressed = true;
						this.OnTap();
						break;
					}
					SizeData s2 = notice.getBtnNoSize();
					float nx1 = s2.getMinX() + this._target.x + this._pointPlusX;
					float nx2 = s2.getMaxX() + this._target.x + this._pointPlusX;
					float ny1 = s2.getMinY() + this._target.y + this._pointPlusY;
					float ny2 = s2.getMaxY() + this._target.y + this._pointPlusY;
					if (this._firstX >= nx1 && this._firstX <= nx2 && this._firstY >= ny1 && this._firstY <= ny2)
					{
						this._nowBtn = notice;
						this._nowBtn.pressNo();
						this._isPressNo = true;
						this._anyPressed = true;
						this.OnTap();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Per-frame step. While the gesture is undecided, a touch still within DragStartThreshold
		/// of its start either waits or, after 0.3 seconds, is treated as a hold and hit-tested;
		/// moving past the threshold makes it a drag. Then _target follows the finger's vertical
		/// movement since the last step, clamped to [-_btnsH, TARGET_Y], and the edge effect,
		/// scroll bar, row visibility and held button are updated.
		/// </summary>
		private void _checkSwipe()
		{
			float pX = this.touchX;
			float pY = this.touchY;
			if (this._t0 != 0)
			{
				UnityEngine.Vector2 diff = new UnityEngine.Vector2(pX - this._firstX, pY - this._firstY);
				float dist = diff.magnitude;
				if (dist < ScreenParameters.DragStartThreshold)
				{
					if (UnityEngine.Time.time - this._t0 > 0.3f)
					{
						this._t0 = 0;
						this._checkBtnPush();
					}
					else
					{
						return ;
					}
				}
				else
				{
					this._t0 = 0;
				}
			}
			// Once a button is held the list stays put, because using the previous y makes the
			// delta zero.
			if (this._anyPressed)
			{
				pY = this._beforeY;
			}
			// Example: the finger moves from y 300 to 280, so target.y drops by 20 and the rows
			// move up with it.
			this._target.y -= ((this._isMustSwipe) ? this._beforeY - pY : 0f);
			if (this._target.y < -this._btnsH)
			{
				this._target.y = -this._btnsH;
			}
			else if (this._target.y > this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
			}
			float move = this._target.y - this._beforeTargetY;
			this._paperEdge.setMove(move);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * this._btnArr.Length, this.TARGET_Y, this._target.y);
			// Stored after clamping, so the next step's edge movement only counts what the list
			// actually moved.
			this._beforeY = pY;
			this._beforeTargetY = this._target.y;
			this._checkShowcaseVisible();
			this._checkBtnPushing();
		}

		/// <summary>
		/// Cancels a held button once the latest pointer sample leaves its rectangle, playing its
		/// release animation and dropping _nowBtn.
		/// </summary>
		private void _checkBtnPushing()
		{
			if (this._nowBtn == null)
			{
				return ;
			}
			if (this._isPressYes == true)
			{
				SizeData s1 = this._nowBtn.getBtnYesSize();
				float x1 = s1.getMinX() + this._target.x + this._pointPlusX;
				float x2 = s1.getMaxX() + this._target.x + this._pointPlusX;
				float y1 = s1.getMinY() + this._target.y + this._pointPlusY;
				float y2 = s1.getMaxY() + this._target.y + this._pointPlusY;
				if (this._pX1 < x1 || this._pX1 > x2 || this._pY1 < y1 || this._pY1 > y2)
				{
					this._isPressYes = false;
					this._nowBtn.releaseYes();
					this._nowBtn = null;
				}
			}
			else if (this._isPressNo == true)
			{
				SizeData s2 = this._nowBtn.getBtnNoSize();
				float nx1 = s2.getMinX() + this._target.x + this._pointPlusX;
				float nx2 = s2.getMaxX() + this._target.x + this._pointPlusX;
				float ny1 = s2.getMinY() + this._target.y + this._pointPlusY;
				float ny2 = s2.getMaxY() + this._target.y + this._pointPlusY;
				if (this._pX1 < nx1 || this._pX1 > nx2 || this._pY1 < ny1 || this._pY1 > ny2)
				{
					this._isPressNo = false;
					this._nowBtn.releaseNo();
					this._nowBtn = null;
				}
			}
		}

		/// <summary>
		/// Ends the gesture, and a short tap that is still undecided is hit-tested here. A held
		/// button fires only if the finger ended within one unit vertically of where it began;
		/// otherwise it is released. Without a decision, the last sample delta becomes the flick
		/// velocity: at least one unit starts the inertial scroll, and less returns to idle.
		/// </summary>
		private void _endSwipe()
		{
			float pX = this.touchX;
			float pY = this.touchY;
			if (this._t0 != 0)
			{
				UnityEngine.Vector2 diff = new UnityEngine.Vector2(pX - this._firstX, pY - this._firstY);
				float dist = diff.magnitude;
				if (dist < ScreenParameters.DragStartThreshold)
				{
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				this._t0 = 0;
			}
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			float diff2 = this._firstY - pY;
			bool isDecide = false;
			if (this._isPressYes == true)
			{
				if (diff2 < 1 && diff2 > -1)
				{
					isDecide = true;
					this._onPressYes();
				}
				else
				{
					this._nowBtn.releaseYes();
				}
			}
			else if (this._isPressNo == true)
			{
				if (diff2 < 1 && diff2 > -1)
				{
					isDecide = true;
					this._onPressNo();
				}
				else
				{
					this._nowBtn.releaseNo();
				}
			}
			if (!isDecide)
			{
				// Velocity is the y change between the last two frame samples; for example, 312
				// then 300 gives -12.
				this._movePower = ((this._isMustSwipe) ? this._pY1 - this._pY0 : 0f);
				if ((this._movePower >= 1 || this._movePower <= -1) && this._btnsH > 0 && this._isMustSwipe)
				{
					// A press during the flick stops the inertia and starts a new swipe
					// immediately.
					this._btnBase.AddEH(LwfButtonEvent.PRESS, delegate() {
						this._setSwipe(true);
					});
					this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate() {
						this._lastMoveSwipe();
					});
				}
				else
				{
					this._setSwipe(false);
				}
			}
		}

		/// <summary>
		/// Inertial scroll per frame: the velocity decays by 0.8 and is added to target.y. Starting
		/// from 10, the steps run 8, 6.4, 5.12 and so on, and stop after the eleventh, about 0.86,
		/// having moved about 36.6 in all. If a bound is reached first, the list is clamped there
		/// and the flick ends.
		/// </summary>
		private void _lastMoveSwipe()
		{
			this._movePower *= 0.8f;
			float beforeY = this._target.y;
			this._target.y += this._movePower;
			if (this._movePower < 1 && this._movePower > -1)
			{
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			if (this._target.y < -this._btnsH)
			{
				this._target.y = -this._btnsH;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			else if (this._target.y > this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			this._paperEdge.setMove(this._target.y - beforeY);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * this._btnArr.Length, this.TARGET_Y, this._target.y);
			this._checkShowcaseVisible();
		}

		/// <summary>
		/// Plays the yes release animation and dispatches YES with the row's notice id and type;
		/// _nowBtn must be set.
		/// </summary>
		private void _onPressYes()
		{
			this._nowBtn.releaseYes();
			this.DispatchEventE(new object[] {UnionNoticeEvent.YES, this._nowBtn.getUnionNoticeId(), this._nowBtn.getType()});
		}

		/// <summary>
		/// Same as _onPressYes, for the no button.
		/// </summary>
		private void _onPressNo()
		{
			this._nowBtn.releaseNo();
			this.DispatchEventE(new object[] {UnionNoticeEvent.NO, this._nowBtn.getUnionNoticeId(), this._nowBtn.getType()});
		}

		/// <summary>
		/// Finalizes each row and detaches it by the "unit" + id name given in init.
		/// </summary>
		private void _removeCurrentNotices()
		{
			int len = this._btnArr.Length;
			for (int i = 0; i < len; i = i + 1)
			{
				UnitUnionNotice notice = this._btnArr[i];
				notice.finalize();
				this._target.DetachMovie("unit" + notice.getID());
				notice = null;
			}
		}

		/// <summary>
		/// Handlers are cleared before the rows are removed, so no pending frame or button callback
		/// reaches a finalized row.
		/// </summary>
		public override void finalize()
		{
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			this._removeCurrentNotices();
			this._btnArr = null;
			this._target = null;
			this._nowBtn = null;
			this._btnBase = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._scrollMaskSet = null;
			this._scrollBar.finalize();
			this._scrollBar = null;
			base.finalize();
		}
	}
}
