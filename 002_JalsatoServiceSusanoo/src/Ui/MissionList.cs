/*
 * Shows a vertically scrolling list of mission rows that reuses row views as the user drags. Each
 * MissionListInfo row gets a y position from its index and prev/next links to its neighbours. Only
 * rows inside a window around the scroll offset get a MissionListUnit; units that scroll out are
 * hidden and pooled for reuse. A press on btnBase starts a gesture: a still touch is treated as a
 * tap on a row button, movement scrolls _target, and a release with speed continues as a decaying
 * fling. initialize must run before pushBack, remove or any gesture, since it creates the lists.
 */
using UnityEngine;
using LWFProxy = LWF.LWF;
namespace Jalsato.Service.Susanoo.Ui
{
	using System;
	
	public class MissionList:ViewBase
	{
		private SubButton _btnCategory;
		
		private LWF.Button _btnBase;
		
		private LWF.Movie _scrollMaskSet;
		
		private LWF.Movie _target;
		
		/// <summary>
		/// Row whose button was hit at touch-down; null when no row button is held.
		/// </summary>
		private MissionListUnit _nowBtn;
		
		private PaperEdgeRow _paperEdge;
		
		private ScrollBarRow _scrollBar;
		
		private float DISTANCE;
		
		/// <summary>
		/// Scroll extent: _target.y is clamped to the range -_btnsH to TARGET_Y. Only _update sets
		/// it, and only when the rows overflow the view.
		/// </summary>
		private float _btnsH;
		
		private float _firstX;
		
		private float _firstY;
		
		private float _beforeY;
		
		private float _beforeTargetY;
		
		/// <summary>
		/// Y change applied to _target in the last step; after release it holds the fling speed
		/// that _lastMoveSwipe decays.
		/// </summary>
		private float _movePower;
		
		private bool _isPressBtn;
		
		/// <summary>
		/// True when the rows do not fit SHOW_AREA_H; while false, drags add no scroll and no fling
		/// starts.
		/// </summary>
		private bool _isMustSwipe;
		
		/// <summary>
		/// Set once a row button is hit in a gesture; from then on drag steps add no scroll.
		/// </summary>
		private bool _anyPressed;
		
		/// <summary>
		/// Offset from the row-button rectangles to touch coordinates, set at the end of initialize
		/// from the mc position and the view size.
		/// </summary>
		private float _pointPlusX;
		
		private float _pointPlusY;
		
		private string LINKAGE_UNIT = "_missionList_unit";
		
		/// <summary>
		/// Top resting value of _target.y, also subtracted when testing a row against the visible
		/// window.
		/// </summary>
		private float TARGET_Y = 75f;
		
		private float SHOW_AREA_H = 530f;
		
		private float UNIT_H = 100f;
		
		/// <summary>
		/// A row keeps its unit while y + _target.y - TARGET_Y lies strictly between VISIBLE_MAX
		/// and VISIBLE_MIN.
		/// </summary>
		private float VISIBLE_MAX = - 200f;
		
		private float VISIBLE_MIN = 800f;
		
		private bool _isTablet;
		
		private float _width;
		
		private float _height;
		
		private ListEx<MissionListInfo> _dataList;
		
		/// <summary>
		/// Units showing rows, in the same order as their rows in _dataList; _checkShowcaseVisible
		/// grows the window from the first and last entries.
		/// </summary>
		private ListEx<MissionListUnit> _visibleUnitList;
		
		/// <summary>
		/// Hidden units waiting for reuse, always taken from the end.
		/// </summary>
		private ListEx<MissionListUnit> _restUnitList;
		
		/// <summary>
		/// Touch-down time; nonzero while the gesture is still undecided between tap and drag.
		/// </summary>
		private float _t0;
		
		private float _t1;
		
		/// <summary>
		/// Last two sampled pointer positions; on release the Y difference between them becomes the
		/// fling speed.
		/// </summary>
		private float _pX0;
		
		private float _pY0;
		
		private float _pX1;
		
		private float _pY1;
		
		public MissionList(LWF.Movie mc, float width, float height, bool isTablet):base(mc)
		{
			// Child movies are looked up by instance name. Rows are attached under _target inside
			// scrollMaskSet, so changing _target.y scrolls every row together.
			this._btnCategory = new SubButton(this.mc.SearchMovieInstance("btnCategory", true));
			this._btnBase = ButtonSearcher.search(this.mc, "btnBase");
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			this._target = this._scrollMaskSet.SearchMovieInstance("target", true);
			this._paperEdge = new PaperEdgeRow(this._scrollMaskSet.SearchMovieInstance("paperEdge", true), new ListEx<float>
			{
				177.35f,
				155.35f,
				177.35f,
				155.35f,
				177.35f
			}, new ListEx<float>
			{
				177.35f,
				155.35f,
				177.35f,
				155.35f,
				177.35f
			}, 842.75f);
			this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar", true), 472f, 10f);
			this._isTablet = isTablet;
			this._width = width;
			this._height = height;
		}
		
		public void initialize(ListEx<MissionListInfo> dataList)
		{
			MissionList missionList = this;
			_dataList = dataList;
			_visibleUnitList = new ListEx<MissionListUnit>();
			_restUnitList = new ListEx<MissionListUnit>();
			_btnCategory.init();
			// The category button is wired before the empty check, so it still dispatches
			// PRESS_CATEGORY when there are no rows.
			_btnCategory.AddEH(SubButton.PRESS, new Action(() =>
			{
				missionList.DispatchE("PRESS_CATEGORY_MissionListEvent");
				return ;
			}
			));
			// On a null or empty list nothing else is set up: no swipe handler is added and
			// _pointPlusX and _pointPlusY stay 0.
			if (dataList == default(ListEx<MissionListInfo>) || dataList.Length == 0)
			{
				return ;
			}
			var dataLength = _dataList.Length;
			for (int i = 0; i < dataLength; i++)
			{
				// data is declared inside the loop, so each AttachMovie callback captures its own
				// row.
				MissionListInfo data = _dataList[i];
				if (i - 1 >= 0)
				{
					data.prev = _dataList[i - 1];
				}
				else
				{
					_dataList[i].prev = null;
				}
				if (i + 1 < _dataList.Length)
				{
					_dataList[i].next = _dataList[i + 1];
				}
				else
				{
					_dataList[i].next = null;
				}
				// DISTANCE is not assigned in this class, so it stays 0 and rows are 100 apart:
				// row 3 gets y 300.
				data.y = (this.UNIT_H + this.DISTANCE) * (float) i;
				// At start only rows with y between -200 and 800 get a unit, which with 100-high
				// rows means indexes 0 to 7. This test uses data.y alone, not the scroll offset.
				if (this.VISIBLE_MAX < data.y && data.y < this.VISIBLE_MIN)
				{
					// Units are named unit0, unit1 and so on, the same names finalize detaches.
					this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + this._visibleUnitList.Length, - 1, false, null, new Action<LWF.Movie>(a =>
					{
						MissionListUnit item = new MissionListUnit(a);
						item.initialize(data);
						item.setY(data.y);
						missionList._visibleUnitList.Add(item);
						return ;
					}
					)
					, null, null, null, null);
				}
			}
			this._update();
			this._setSwipe(false);
			// Example: mc.x 0 and width 1136 give 0 + 568 - 420 = 148.
			this._pointPlusX = this.mc.x + MathEx.Floor(this._width / 2) - 420f;
			this._pointPlusY = this.mc.y + MathEx.Floor(this._height / 2) - 294f;
			return ;
		}
		
		/// <summary>
		/// Appends a row after the current last one, links it, and places it one row height lower,
		/// so a last row at y 300 puts the new one at 400. _checkShowcaseVisible then gives it a
		/// unit if it falls in the window and refreshes the scroll extent.
		/// </summary>
		public void pushBack(MissionListInfo data)
		{
			if (this._dataList.Length > 0)
			{
				MissionListInfo missionListInfo = this._dataList[this._dataList.Length - 1];
				missionListInfo.next = data;
				data.prev = missionListInfo;
				data.y = missionListInfo.y + this.UNIT_H + this.DISTANCE;
			}
			else
			{
				data.y = 0f;
				data.prev = null;
			}
			data.next = null;
			this._dataList.Add(data);
			this._checkShowcaseVisible();
			return ;
		}
		
		/// <summary>
		/// Drops the first row whose detail id matches and pools its unit if one is showing. It
		/// then renumbers every remaining row's y and links so the list closes up, and moves the
		/// remaining units to their rows' new y. An id that matches no row removes nothing but
		/// still renumbers.
		/// </summary>
		public void remove(int id)
		{
			var length = this._dataList.Length;
			for (int i = 0; i < length; i++)
			{
				MissionListInfo missionListInfo = this._dataList[i];
				if (missionListInfo.detail.id == id)
				{
					this._dataList.RemoveAt(i);
					break;
				}
			}
			length = this._visibleUnitList.Length;
			for (int j = 0; j < length; j++)
			{
				MissionListUnit missionListUnit = this._visibleUnitList[j];
				if (missionListUnit.data.detail.id == id)
				{
					missionListUnit.setVisible(false);
					this._visibleUnitList.RemoveAt(j);
					this._restUnitList.Add(missionListUnit);
					break;
				}
			}
			// Positions and links are rebuilt from scratch, because removing from the middle
			// leaves a gap in y and stale prev/next pointers.
			length = this._dataList.Length;
			for (int k = 0; k < length; k++)
			{
				MissionListInfo missionListInfo = this._dataList[k];
				missionListInfo.y = (this.UNIT_H + this.DISTANCE) * (float) k;
				if (k - 1 >= 0)
				{
					missionListInfo.prev = this._dataList[k - 1];
				}
				else
				{
					this._dataList[k].prev = null;
				}
				if (k + 1 < this._dataList.Length)
				{
					this._dataList[k].next = this._dataList[k + 1];
					continue;
				}
				this._dataList[k].next = null;
			}
			length = this._visibleUnitList.Length;
			for (int l = 0; l < length; l++)
			{
				this._visibleUnitList[l].setY(this._visibleUnitList[l].data.y);
			}
			this._update();
			return ;
		}
		
		/// <summary>
		/// Matches the visible units to the current scroll offset in three steps. Units outside the
		/// window are hidden and pooled. If none remain, one unit is seeded by binary search. The
		/// list then grows upward through prev links and downward through next links while rows
		/// stay inside the window, and _update runs at the end.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			MissionListUnit missionListUnit;
			int index = this._visibleUnitList.Length;
			// Walks backwards so that RemoveAt does not skip the entry after a removed one.
			while (index > 0)
			{
				index--;
				missionListUnit = this._visibleUnitList[index];
				// Window test: a row at y 400 with _target.y -300 gives 400 - 300 - 75 = 25,
				// inside -200..800, so it stays. A row at y 0 gives -375 and is pooled.
				float offset = missionListUnit.getY() + this._target.y - this.TARGET_Y;
				if (offset < this.VISIBLE_MAX || offset > this.VISIBLE_MIN)
				{
					missionListUnit.setVisible(false);
					this._visibleUnitList.RemoveAt(index);
					this._restUnitList.Add(missionListUnit);
				}
			}
			// After a long fling every unit can fall outside. Rows are sorted by y, so a binary
			// search finds one row inside the window to restart from.
			if (this._visibleUnitList.Length == 0)
			{
				int i = 0;
				int high = this._dataList.Length - 1;
				while (i <= high)
				{
					index = MathEx.Floor((float) ((i + high) / 2));
					float offset = this._dataList[index].y + this._target.y - this.TARGET_Y;
					if (offset > this.VISIBLE_MAX && offset < this.VISIBLE_MIN)
					{
						break;
					}
					// The row is above the window, so later rows are searched; otherwise earlier
					// ones are.
					if (offset <= this.VISIBLE_MAX)
					{
						i = index + 1;
						continue;
					}
					high = index - 1;
				}
				// No row lies in the window; the method returns before _update.
				if (i > high)
				{
					return ;
				}
				missionListUnit = null;
				// Pooled units are reused before any new movie is attached.
				if (this._restUnitList.Length > 0)
				{
					int restIndex = this._restUnitList.Length - 1;
					missionListUnit = this._restUnitList[restIndex];
					this._restUnitList.RemoveAt(restIndex);
				}
				else
				{
					// New units are named from the total unit count, so names stay unique and run
					// upward from unit0 for finalize.
					int unitCount = this._visibleUnitList.Length + this._restUnitList.Length;
					this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + unitCount, - 1, false, null, new Action<LWF.Movie>(a =>
					{
						missionListUnit = new MissionListUnit(a);
						return ;
					}
					)
					, null, null, null, null);
				}
				// The lines below use missionListUnit, so the AttachMovie callback must have set
				// it by the time the call returns.
				missionListUnit.initialize(this._dataList[index]);
				missionListUnit.setY(this._dataList[index].y);
				missionListUnit.setVisible(true);
				// Inserted at the front; the prev and next walks below start from the first and
				// last entries.
				this._visibleUnitList.Insert(0, missionListUnit);
			}
			missionListUnit = null;
			MissionListInfo missionListInfo = this._visibleUnitList[0].data.prev;
			// Adds rows above the first visible one until a row's offset is at or below
			// VISIBLE_MAX.
			while (missionListInfo != null)
			{
				float offset = missionListInfo.y + this._target.y - this.TARGET_Y;
				if (!(offset > this.VISIBLE_MAX))
				{
					break;
				}
				int restIndex;
				if (this._restUnitList.Length > 0)
				{
					restIndex = this._restUnitList.Length - 1;
					missionListUnit = this._restUnitList[restIndex];
					this._restUnitList.RemoveAt(restIndex);
				}
				else
				{
					int unitCount = this._visibleUnitList.Length + this._restUnitList.Length;
					this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + unitCount, - 1, false, null, new Action<LWF.Movie>(a =>
					{
						missionListUnit = new MissionListUnit(a);
						return ;
					}
					)
					, null, null, null, null);
				}
				missionListUnit.initialize(missionListInfo);
				missionListUnit.setY(missionListInfo.y);
				missionListUnit.setVisible(true);
				this._visibleUnitList.Insert(0, missionListUnit);
				missionListInfo = missionListInfo.prev;
			}
			missionListUnit = null;
			missionListInfo = this._visibleUnitList[this._visibleUnitList.Length - 1].data.next;
			// Adds rows below the last visible one until a row's offset reaches VISIBLE_MIN.
			while (missionListInfo != null)
			{
				float offset = missionListInfo.y + this._target.y - this.TARGET_Y;
				if (!(offset < this.VISIBLE_MIN))
				{
					break;
				}
				int restIndex;
				if (this._restUnitList.Length > 0)
				{
					restIndex = this._restUnitList.Length - 1;
					missionListUnit = this._restUnitList[restIndex];
					this._restUnitList.RemoveAt(restIndex);
				}
				else
				{
					int unitCount = this._visibleUnitList.Length + this._restUnitList.Length;
					this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + unitCount, - 1, false, null, new Action<LWF.Movie>(a =>
					{
						missionListUnit = new MissionListUnit(a);
						return ;
					}
					)
					, null, null, null, null);
				}
				missionListUnit.initialize(missionListInfo);
				missionListUnit.setY(missionListInfo.y);
				missionListUnit.setVisible(true);
				this._visibleUnitList.Add(missionListUnit);
				missionListInfo = missionListInfo.next;
			}
			this._update();
			return ;
		}
		
		/// <summary>
		/// Decides whether scrolling is needed, sets the scroll extent and redraws the scroll bar.
		/// With 10 rows, 1000 + 15 &gt; 530, so _btnsH = 1000 - 530 - 75 + 15 = 410 and _target.y
		/// ranges from -410 to 75. With 5 rows, 515 fits, so _isMustSwipe becomes false and _btnsH
		/// is left as it was.
		/// </summary>
		private void _update()
		{
			if ((this.UNIT_H + this.DISTANCE) * this._dataList.Length + 15f > this.SHOW_AREA_H)
			{
				this._btnsH = (this.UNIT_H + this.DISTANCE) * this._dataList.Length - this.SHOW_AREA_H - this.TARGET_Y + 15f;
				this._isMustSwipe = true;
			}
			else
			{
				this._isMustSwipe = false;
			}
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.UNIT_H + this.DISTANCE) * this._dataList.Length, this.TARGET_Y, this._target.y);
			return ;
		}
		
		/// <summary>
		/// Returns the list to idle by clearing the press state, the frame handler and all btnBase
		/// handlers. With true the new gesture starts at once, so a press during a fling stops it
		/// and begins a drag; otherwise the next PRESS starts one.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			MissionList missionList = this;
			this._anyPressed = false;
			this._isPressBtn = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if (shouldStartSwipeImmeidately)
			{
				missionList._startSwipe();
			}
			else
			{
				this._btnBase.AddEH(LwfButtonEvent.PRESS, new Action(() =>
				{
					missionList._startSwipe();
					return ;
				}
				));
			}
			return ;
		}
		
		/// <summary>
		/// Begins a gesture at the current touch point. Setting _t0 and the first pointer samples
		/// marks the tap-or-drag decision as pending, and RELEASE or ROLL_OUT ends the gesture. The
		/// per-frame handler is added only when the list must scroll, so short lists detect taps in
		/// _endSwipe alone.
		/// </summary>
		private void _startSwipe()
		{
			this.initTouchScale();
			// PRESS is removed so a second press cannot restart the gesture while this one runs.
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._nowBtn = null;
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			float startTime = UnityEngine.Time.time;
			this._t1 = startTime;
			this._t0 = startTime;
			float startX = this._firstX;
			this._pX1 = startX;
			this._pX0 = startX;
			float startY = this._firstY;
			this._pY1 = startY;
			this._pY0 = startY;
			this._beforeY = this._firstY;
			this._beforeTargetY = this._target.y;
			this._movePower = 0f;
			MissionList missionList = this;
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, new Action(() =>
			{
				missionList._endSwipe();
				return ;
			}
			));
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, new Action(() =>
			{
				missionList._endSwipe();
				return ;
			}
			));
			if (this._isMustSwipe)
			{
				this.mc.AddEH(LwfEvent.ENTER_FRAME, new Action(() =>
				{
					float x = missionList.touchX;
					float y = missionList.touchY;
					float now = UnityEngine.Time.time;
					// While the decision is pending, every frame runs _checkSwipe. After that, a
					// new sample is taken only when the pointer moved or 0.3 s passed, so _pY1 -
					// _pY0 is the last real movement and a finger held still reads as zero speed
					// after 0.3 s.
					if (missionList._t0 != 0f)
					{
						missionList._checkSwipe();
					}
					else if (missionList._pX1 != x || missionList._pY1 != y || now - missionList._t1 > 0.3f)
					{
						missionList._t1 = now;
						missionList._pX0 = missionList._pX1;
						missionList._pX1 = x;
						missionList._pY0 = missionList._pY1;
						missionList._pY1 = y;
						missionList._checkSwipe();
					}
					return ;
				}
				));
			}
			return ;
		}
		
		/// <summary>
		/// Hit-tests the touch-down point against each visible unit's button rectangle, shifted by
		/// the scroll offset and _pointPlusX/_pointPlusY. Units with no size are skipped. The first
		/// hit becomes _nowBtn, plays its press animation, sets both press flags and calls OnTap.
		/// </summary>
		private void _checkBtnPush()
		{
			var visibleUnitListLength = this._visibleUnitList.Length;
			for (int i = 0; i < visibleUnitListLength; i++)
			{
				MissionListUnit missionListUnit = this._visibleUnitList[i];
				SizeData btnSize = missionListUnit.getBtnSize();
				if (btnSize == null)
				{
					continue;
				}
				float minX = btnSize.getMinX() + this._target.x + this._pointPlusX;
				float maxX = btnSize.getMaxX() + this._target.x + this._pointPlusX;
				float minY = btnSize.getMinY() + this._target.y + this._pointPlusY;
				float maxY = btnSize.getMaxY() + this._target.y + this._pointPlusY;
				if (this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY)
				{
					this._nowBtn = missionListUnit;
					this._nowBtn.press();
					this._isPressBtn = true;
					this._anyPressed = true;
					this.OnTap();
					break;
				}
			}
			return ;
		}
		
		/// <summary>
		/// Runs one drag step. While the decision is pending, a pointer still within
		/// DragStartThreshold of the start either waits or, after a 0.3 s hold, ends the wait and
		/// tests for a row button. Moving past the threshold ends the wait as a drag. The step then
		/// scrolls _target by the finger's Y change, clamps it to -_btnsH..TARGET_Y, and updates
		/// the paper edge, scroll bar, visible units and held button.
		/// </summary>
		private void _checkSwipe()
		{
			float currentX = this.touchX;
			float currentY = this.touchY;
			if (this._t0 != 0f)
			{
				float magnitude = new UnityEngine.Vector2(currentX - this._firstX, currentY - this._firstY).magnitude;
				if (magnitude < ScreenParameters.DragStartThreshold)
				{
					if (UnityEngine.Time.time - this._t0 > 0.3f)
					{
						this._t0 = 0f;
						this._checkBtnPush();
					}
					else
					{
						return ;
					}
				}
				else
				{
					this._t0 = 0f;
				}
			}
			if (this._anyPressed)
			{
				// Once a button was pressed in this gesture the Y change is forced to zero, so the
				// list stays put while the finger is on a button.
				currentY = this._beforeY;
			}
			this._target.y -= ((!this._isMustSwipe) ? (0f) : (this._beforeY - currentY));
			if (this._target.y < - this._btnsH)
			{
				this._target.y = - this._btnsH;
			}
			else if (this._target.y > this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
			}
			// Measured after clamping, so at an edge the paper edge receives the real, smaller
			// movement.
			this._movePower = this._target.y - this._beforeTargetY;
			this._paperEdge.setMove(this._movePower);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.UNIT_H + this.DISTANCE) * this._dataList.Length, this.TARGET_Y, this._target.y);
			this._beforeY = currentY;
			this._beforeTargetY = this._target.y;
			this._checkShowcaseVisible();
			this._checkBtnPushing();
			return ;
		}
		
		/// <summary>
		/// Releases the held button once the latest pointer sample leaves its rectangle, so sliding
		/// off a button cancels the tap.
		/// </summary>
		private void _checkBtnPushing()
		{
			if (!(this._nowBtn != null))
			{
				return ;
			}
			if (this._isPressBtn)
			{
				SizeData btnSize = this._nowBtn.getBtnSize();
				float minX = btnSize.getMinX() + this._target.x + this._pointPlusX;
				float maxX = btnSize.getMaxX() + this._target.x + this._pointPlusX;
				float minY = btnSize.getMinY() + this._target.y + this._pointPlusY;
				float maxY = btnSize.getMaxY() + this._target.y + this._pointPlusY;
				if (this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY)
				{
					this._isPressBtn = false;
					this._nowBtn.release();
					this._nowBtn = null;
				}
			}
			return ;
		}
		
		/// <summary>
		/// Finishes a gesture. If the decision was still pending and the pointer is within the
		/// threshold, it counts as a quick tap and the button tests run at once. A held button is
		/// released, and _onPress fires only if the release Y is less than 1 away from the
		/// touch-down Y. If the last sampled speed is at least 1 and the list can scroll, a fling
		/// starts, and a press during it restarts a swipe; otherwise the list goes idle.
		/// </summary>
		private void _endSwipe()
		{
			MissionList missionList = this;
			float currentX = this.touchX;
			float currentY = this.touchY;
			if (this._t0 != 0f)
			{
				float magnitude = new UnityEngine.Vector2(currentX - this._firstX, currentY - this._firstY).magnitude;
				if (magnitude < ScreenParameters.DragStartThreshold)
				{
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				this._t0 = 0f;
			}
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			float dragY = this._firstY - currentY;
			if (this._isPressBtn)
			{
				this._nowBtn.release();
				if (dragY < 1f && dragY > -1f)
				{
					this._onPress();
				}
			}
			// Example: samples at Y 300 and then 312 give a fling speed of 12.
			this._movePower = ((!this._isMustSwipe) ? (0f) : (this._pY1 - this._pY0));
			if (((this._movePower < 1f && this._movePower > -1f) || this._btnsH <= 0f) || !this._isMustSwipe)
			{
				this._setSwipe(false);
			}
			else
			{
				this._btnBase.AddEH(LwfButtonEvent.PRESS, new Action(() =>
				{
					missionList._setSwipe(true);
					return ;
				}
				));
				this.mc.AddEH(LwfEvent.ENTER_FRAME, new Action(() =>
				{
					missionList._lastMoveSwipe();
					return ;
				}
				));
			}
			return ;
		}
		
		/// <summary>
		/// Runs one fling frame: the speed shrinks by 0.8, then _target moves by it and is clamped.
		/// A speed of 12 falls to 9.6, 7.68 and so on, and drops below 1 on the 12th frame, which
		/// still moves before the fling stops. Reaching either end stops it at once.
		/// </summary>
		private void _lastMoveSwipe()
		{
			this._movePower = this._movePower * 0.8f;
			float prevY = this._target.y;
			this._target.y = this._target.y + this._movePower;
			if (this._target.y < - this._btnsH)
			{
				this._target.y = - this._btnsH;
			}
			else if (this._target.y > this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
			}
			if (this._movePower < 1f && this._movePower > -1f)
			{
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			if (this._target.y <= - this._btnsH)
			{
				this._target.y = - this._btnsH;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			else if (this._target.y >= this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			this._paperEdge.setMove(this._target.y - prevY);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.UNIT_H + this.DISTANCE) * this._dataList.Length, this.TARGET_Y, this._target.y);
			this._beforeTargetY = this._target.y;
			this._checkShowcaseVisible();
			return ;
		}
		
		/// <summary>
		/// A cleared row dispatches PRESS_REWARD_GET with its reward and mission id; any other row
		/// dispatches PRESS_INFO with the mission id. Reached only from _endSwipe while _isPressBtn
		/// holds _nowBtn.
		/// </summary>
		private void _onPress()
		{
			if (this._nowBtn.getClear())
			{
				this.DispatchEventE(new object[]
				{
					"PRESS_REWARD_GET_MissionListEvent",
					this._nowBtn.data.detail.reward,
					this._nowBtn.data.detail.missionId
				}
				);
				return ;
			}
			this.DispatchEventE(new object[]
			{
				"PRESS_INFO_MissionListEvent",
				this._nowBtn.data.detail.missionId
			}
			);
			return ;
		}
		
		/// <summary>
		/// Redraws the scroll bar from the view height, total row height, top offset and current
		/// _target.y.
		/// </summary>
		private void _setScrollBar()
		{
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.UNIT_H + this.DISTANCE) * this._dataList.Length, this.TARGET_Y, this._target.y);
			return ;
		}
		
		/// <summary>
		/// Detaches unit0 up to one less than the visible plus pooled count, matching how units
		/// were named when attached. It then clears each data entry, removes every handler and
		/// finalizes the child views before ViewBase.
		/// </summary>
		public override void finalize()
		{
			float count = this._visibleUnitList.Length + this._restUnitList.Length;
			for (int i = 0; i < count; i++)
			{
				this._target.DetachMovie("unit" + i);
			}
			count = (this._dataList != null) ? this._dataList.Length : 0;
			for (int j = 0; j < count; j++)
			{
				this._dataList[j] = null;
			}
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnCategory.ClearEH(SubButton.PRESS);
			this._btnCategory.finalize();
			this._btnCategory = null;
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			this._btnBase = null;
			this._scrollMaskSet = null;
			this._target = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._scrollBar.finalize();
			this._scrollBar = null;
			base.finalize();
			return ;
		}
	}
}
