/*
 * Drives the rune repair panel: a horizontally swipeable two-row grid of rune buttons, plus either
 * a before view or an after view that shows the rune this blacksmith is repairing. init picks the
 * view from user data, _setRune builds the buttons inside _target, and update keeps remaining
 * repair times and the chosen view in step with user data. Touch input on btnBase is a small state
 * machine: a press starts a swipe, each frame either waits to tell a tap from a drag or scrolls
 * _target, and release either fires the pressed button or starts an inertial scroll. Starting,
 * cancelling or finishing a repair is checked through UserData, may go through a popup or the
 * crystal purchase flow held in MapTap statics, and then switches views. finalize clears the frame
 * and button handlers before it nulls the fields those handlers read.
 */
using System;

using UnityEngine;
using Jalsato;
using Jalsato.Service.Susanoo.UserData;
using Error = Jalsato.Service.Susanoo.UserData.Data.Error;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;

namespace Jalsato.Service.Susanoo.Ui
{
	public class RuneRepair : ViewBase
	{
		
		/// <summary>
		/// Linkage names of the movies attached for the after view, the before view and each rune
		/// button; finalize detaches the buttons by the instance names "unit" + index that _setRune
		/// gives them.
		/// </summary>
		private string LINKAGE_AFTER = "_runeRepair_afterView";
		private string LINKAGE_BEFORE = "_runeRepair_beforeView";
		private string LINKAGE_UNIT = "_runeRepair_runeUnit";
		
		/// <summary>
		/// Gaps between buttons, added to BTN_W and BTN_H to get the column and row pitch of the
		/// grid (289 by 196).
		/// </summary>
		private int DISTANCE_X = 2;
		private int DISTANCE_Y = 3;
		
		private int BTN_W = 287;
		private int BTN_H = 193;
		/// <summary>
		/// Resting x of _target, and the right limit that every scroll clamps it to.
		/// </summary>
		private float TARGET_X = 34f;
		
		/// <summary>
		/// Width of the visible strip; a swipe is enabled only when the button columns plus margins
		/// are wider than this.
		/// </summary>
		private float SHOW_AREA_W = 806f;
		/// <summary>
		/// Horizontal bounds, in _target's parent space, used by _checkShowcaseVisible: a button is
		/// hidden once its left edge is past VISIBLE_MIN or its right edge is before VISIBLE_MAX.
		/// </summary>
		private float VISIBLE_MAX = -270f;
		private float VISIBLE_MIN = 832f;
		
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		
		private MapObject _blacksmith;
		private ListEx<RuneData> _runes;
		
		private ListEx<UnitRuneRepair> _btnArr;
		private UnitRuneRepair _nowBtn;
		
		private PaperEdgeCol _paperEdge;
		private ScrollBarCol _scrollBar;
		
		private AfterViewRuneRepair _afterView;
		private LWF.Movie _beforeView;
		
		private LWF.Button _btnBase;
		
		private ListEx<RuneData> _runeDataArr;
		private RuneData _runeDataInRepair;
		
		/// <summary>
		/// How far _target may scroll left past zero; _target.x is kept within [-_btnsW, TARGET_X].
		/// </summary>
		private float _btnsW;		
		private float _firstX;
		private float _firstY;
		private float _beforeX;
		private float _beforeTargetX;
		/// <summary>
		/// Last per-frame finger step at release, decayed by _lastMoveSwipe for the inertial
		/// scroll.
		/// </summary>
		private float _movePower;
		/// <summary>
		/// Press state: _isPressBtn or _isPressInfo records which area of _nowBtn was hit, and
		/// _isPressing says whether the finger is still inside it.
		/// </summary>
		private bool _isPressBtn;
		private bool _isPressInfo;
		private bool _isPressing;
		private bool _isMustSwipe;
		private bool _anyPressed;		
		private bool _isTablet;
		private float _width;
		private float _height;
		/// <summary>
		/// Offsets that turn button-local sizes into touch coordinates: the movie position plus
		/// half the width and height given to the constructor.
		/// </summary>
		private float _pointPlusX;
		private float _pointPlusY;
		/// <summary>
		/// _t0 is the swipe start time and stays non-zero only while the gesture is still undecided
		/// between tap and drag; _t1 is the time of the last position sample.
		/// </summary>
		private float _t0;
		private float _t1;
		/// <summary>
		/// Previous and latest sampled touch points; the x step between them sets the inertial
		/// scroll speed and the latest point drives the in-area checks.
		/// </summary>
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;
		
		/// <summary>
		/// Looks up the fixed children of the panel movie and moves the panel to getMcPoint; no
		/// buttons exist until init runs.
		/// </summary>
		public RuneRepair(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnBase = ButtonSearcher.search(mc, "btnBase");
			_scrollMaskSet = mc.SearchMovieInstance("scrollMaskSet", true);
			_target = _scrollMaskSet.SearchMovieInstance("target", true);
			_paperEdge = new PaperEdgeCol(_scrollMaskSet.SearchMovieInstance("paperEdge", true),
				new ListEx<float>(){265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f}, 
				new ListEx<float>(){265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f}, 1592.1f);
			_scrollBar = new ScrollBarCol(mc.SearchMovieInstance("scrollBar", true), 790.05f, 10f);
			_isTablet = isTablet;
			_width = width;
			_height = height;
			setX(getMcPoint().x);
			setY(getMcPoint().y);
		}
				
		public LWF.Point getMcPoint()
		{
			// A fixed position, applied to the panel by the constructor.
			return new LWF.Point(-423, -256);
		}
		
		/// <summary>
		/// Shows the after view when some rune is under repair by this blacksmith, with the crystal
		/// cost of finishing it now; otherwise it shows the before view. The first matching rune
		/// wins.
		/// </summary>
		public void init(MapObject blacksmith)
		{
			_blacksmith = blacksmith;
			_runes = null;
			RuneData isRepairing = null;
			//一応
			_runes = AnimalMain.Instance.UserData.GetRuneData();
			for(int i = 0; i < _runes.Count; i++)
			{
				MapObject repairer = AnimalMain.Instance.UserData.FindBlacksmith(_runes[i]);
				if(_runes[i].getIsRepair() && repairer == _blacksmith)
				{
					isRepairing = _runes[i];
					break;
				}
			}
			if(isRepairing == null)
			{
				initBefore(_runes);
			}
			else
			{
				int required_crystals, crystal_shortage;
				AnimalMain.Instance.UserData.CanFinishRuneRepairNow(isRepairing, out required_crystals, out crystal_shortage);
				initAfter(_runes, isRepairing, required_crystals, crystal_shortage);
			}
		}
		
		/// <summary>
		/// On each call, counts down the shown repair times. When a rune's remaining time reaches
		/// zero, it restores the usage count to the master UsageCount, clears the repair flag and
		/// re-enables the button only if uses are still below the maximum. If the rune shown in the
		/// after view is no longer repairing, the panel returns to the before view.
		/// </summary>
		public void update()
		{
			for(int i = 0; i < _runes.Count; i++)
			{
				UnitRuneRepair btn = _btnArr[i];
				RuneData runeData = btn.getRuneData();
				if(runeData.getIsRepair())
				{
					int restRepairTime = AnimalMain.Instance.UserData.GetRuneRemainRepairTime(runeData);
					// Negative remaining times are shown as 0, so a repair that ran out between
					// calls also completes here.
					if(restRepairTime < 0)
					{
						restRepairTime = 0;
					}
					btn.setRepairTime(restRepairTime);
					if(restRepairTime == 0)
					{
						runeData.setNumUsable(runeData.getRune().master.UsageCount);
						runeData.setIsRepair(false);
						btn.setNumUsable();
						btn.setBtnEnable(runeData.getNumUsable() < runeData.getNumMaxUsable());
					}
				}
			}
			if(_runeDataInRepair != null)
			{
				if(_runeDataInRepair.getIsRepair())
				{
					int restTime = AnimalMain.Instance.UserData.GetRuneRemainRepairTime(_runeDataInRepair);
					setRepairRestTime(restTime);
				}
				else
				{
					switchToBeforeView();
				}
			}
		}
		
		/// <summary>
		/// Tears down the after view and its CANCEL and USE_CRYSTAL handlers, then refreshes every
		/// button. A button is enabled only when its rune is not repairing and has fewer uses than
		/// its maximum, and it is marked as having enough materials only when CanRuneRepair also
		/// reports NoError.
		/// </summary>
		private void switchToBeforeView()
		{
			_runeDataInRepair = null;
			if((object)_afterView != null)
			{
				_afterView.ClearEH(AfterViewRuneRepair.CANCEL);
				_afterView.ClearEH(AfterViewRuneRepair.USE_CRYSTAL);
				_afterView.finalize();
				mc.DetachMovie("after");
				_afterView = null;
			}
			for(int i = 0; i < _runes.Count; i++)
			{
				UnitRuneRepair btn = _btnArr[i];
				RuneData data = btn.getRuneData();
				int restTime = AnimalMain.Instance.UserData.GetRuneRemainRepairTime(data);
				btn.setRepairTime(restTime);
				btn.setNumUsable();
				btn.setBtnEnable(!data.getIsRepair() && data.getNumUsable() < data.getNumMaxUsable());
				int requiredOrbs, shortageOrbs;
				Error isEnough = AnimalMain.Instance.UserData.CanRuneRepair(data.getRune(), out requiredOrbs, out shortageOrbs);
				var isEnoughIngredients = 
					(
							!data.getIsRepair() && 
							isEnough == Error.NoError
					);
				btn.setIsEnough(isEnoughIngredients);
			}
			RuneRepair r = this;
			mc.AttachMovie(LINKAGE_BEFORE, "before", -1, false, null, delegate(LWF.Movie a) {
				r._beforeView = a;
			}, null, null, null, null);
		}
		
		/// <summary>
		/// Stores the rune under repair, replaces the before view with a new after view wired to
		/// cancel and crystal handlers, and disables every rune button so no second repair can
		/// start while this one runs.
		/// </summary>
		private void switchToAfterView(RuneData r, int required, int shortage)
		{
			_runeDataInRepair = r;
			if((object)_beforeView != null)
			{
				mc.DetachMovie("before");
				_beforeView = null;
			}
			RuneRepair _this = this;
			mc.AttachMovie(LINKAGE_AFTER, "after", -1, false, null, delegate(LWF.Movie a) {
				_this._afterView = new AfterViewRuneRepair(a);
				_this._afterView.AddEH(AfterViewRuneRepair.CANCEL, delegate(){
					_this._cancelRepair();
				});
				_this._afterView.AddEH(AfterViewRuneRepair.USE_CRYSTAL, delegate(){
					_this._useCrystal();
				});
				_this._afterView.init(r, required, shortage);
			}, null, null, null, null);
			for(int i = 0; i < _btnArr.Length; i++)
			{
				var btn = _btnArr[i];
				btn.setBtnEnable(false);
			}
		}
		
		/// <summary>
		/// Entry into the before view at first display; _runeDataInRepair is cleared so _setRune
		/// leaves buttons enabled by usage count alone.
		/// </summary>
		public void initBefore(ListEx<RuneData> runeDataArr)
		{
			RuneRepair _this = this;
			_runeDataInRepair = null;
			mc.AttachMovie(LINKAGE_BEFORE, "before", -1, false, null, delegate(LWF.Movie a) {
				_this._beforeView = a;
			}, null, null, null, null);
			_setRune(runeDataArr);
		}
		
		/// <summary>
		/// Entry into the after view at first display; _runeDataInRepair is set before _setRune so
		/// that every new button is created disabled.
		/// </summary>
		public void initAfter(ListEx<RuneData> runeDataArr, RuneData repairRuneData, int numPriceDone, int numPriceShortage)
		{
			RuneRepair _this = this;
			_runeDataInRepair = repairRuneData;
			mc.AttachMovie(LINKAGE_AFTER, "after", -1, false, null, delegate(LWF.Movie a) {
				_this._afterView = new AfterViewRuneRepair(a);
				_this._afterView.AddEH(AfterViewRuneRepair.CANCEL, delegate(){
					_this._cancelRepair();
				});
				_this._afterView.AddEH(AfterViewRuneRepair.USE_CRYSTAL, delegate(){
					_this._useCrystal();
				});
				_this._afterView.init(repairRuneData, numPriceDone, numPriceShortage);
			}, null, null, null, null);
			_setRune(runeDataArr);
		}
		
		public void setRepairRestTime(int restTime)
		{
			if(_afterView != null)
			{
				_afterView.setRestTime(restTime);
			}
		}
		
		public void setRepairNumCrystal(int numPriceDone, bool isEnough)
		{
			if(_afterView != null)
			{
				_afterView.setPriceCrystal(numPriceDone, isEnough);
			}
		}
		
		/// <summary>
		/// Finds the rune this blacksmith is repairing and asks for confirmation before cancelling.
		/// NotEnoughStorage and NoError show different texts, filled with the returned rune count
		/// or the used orb count; any other result throws. The confirming callback cancels the
		/// repair and returns to the before view, and another callback clears
		/// MapTap.runeRepairInConfirmation.
		/// </summary>
		private void _cancelRepair()
		{
			for(int i = 0; i < _runes.Count; i++)
			{
				var r = _runes[i];
				MapObject blacksmith = AnimalMain.Instance.UserData.FindBlacksmith(r);
				if(r.getIsRepair() && blacksmith == _blacksmith)
				{
					int returnRunes, usedOrbs;
					Error canCancelRepair = AnimalMain.Instance.UserData.CanCancelRuneRepair(r, out usedOrbs, out returnRunes);
					if(canCancelRepair == Error.NotEnoughStorage)
					{
						MapTap.runeRepairInConfirmation = true;
						string text = MasterText.GetText(22000005);
						text = text.Replace("#{Count}", returnRunes.ToString());
						ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, text, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, delegate() {
							MapTap.runeRepairInConfirmation = false;
						}, delegate() {
							AnimalMain.Instance.UserData.CancelRuneRepair(r);
							switchToBeforeView();
						}, delegate() {}, null, false);
					}
					else if(canCancelRepair == Error.NoError)
					{
						MapTap.runeRepairInConfirmation = true;
						string text = MasterText.GetText(22000006);
						text = text.Replace("#{Count}", usedOrbs.ToString());
						ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, text, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, delegate() {
							MapTap.runeRepairInConfirmation = false;
						}, delegate () {
							AnimalMain.Instance.UserData.CancelRuneRepair(r);
							switchToBeforeView();
						}, delegate () {}, null, false);
					}
					else
					{
						throw new InvalidOperationException("unknown CanCancelRuneRepair error: " + canCancelRepair);
					}
					// Only the first rune in repair by this blacksmith is handled.
					break;
				}
			}
		}
		
		/// <summary>
		/// Finishes the current repair at once for crystals. Both NoError and NotEnoughCrystal open
		/// the purchase flow, which is given the cost and shortage stored in the after view rather
		/// than the values just returned. On success it finishes the repair, returns to the before
		/// view and clears the MapTap reference, which the cancel callback also clears.
		/// </summary>
		private void _useCrystal()
		{
			for(int i = 0; i < _runes.Count; i++)
			{
				var r = _runes[i];
				var blacksmith = AnimalMain.Instance.UserData.FindBlacksmith(r);
				if(r.getIsRepair() && blacksmith == _blacksmith)
				{
					int required, shortage;
					var canFinish = AnimalMain.Instance.UserData.CanFinishRuneRepairNow(r, out required, out shortage);
					if(canFinish == Error.NotEnoughCrystal || canFinish == Error.NoError) 
					{
						MapTap.runeRepairCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
						MapTap.runeRepairCrystalConsumptionAndPurchase.Init(_afterView.numCrystalsRequired, _afterView.numCrystalsShortage, delegate(object a) {
							AnimalMain.Instance.UserData.FinishRuneRepairNow(r);
							switchToBeforeView();
							MapTap.runeRepairCrystalConsumptionAndPurchase = null;
						},
						MasterText.GetText(22000003),
						MasterText.GetText(22000004),
						null,
						delegate(System.Object a){ MapTap.runeRepairCrystalConsumptionAndPurchase = null;},
						null,
						null);
					}
					else
					{
						throw new InvalidOperationException("unknown CanFinishRuneRepairNow error: " + canFinish);
					}
					break;
				}
			}
			
		}
			
		/// <summary>
		/// Rebuilds the button lists and attaches one button per rune, column i / 2 and row i % 2.
		/// For example, i = 5 gives x = 289 * 2 = 578 and y = 196. It then sizes the scroll range
		/// from the column count and re-arms the swipe handlers.
		/// </summary>
		private void _setRune(ListEx<RuneData> runeDataArr)
		{
			RuneRepair self = this;
			_runeDataArr = new ListEx<RuneData>();
			_btnArr = new ListEx<UnitRuneRepair>();
			
			var runesCount = runeDataArr.Length;
			for(int i = 0; i < runesCount; i++)
			{
				RuneData runeData = runeDataArr[i];
				_runeDataArr.Add(runeData);
				_target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, delegate (LWF.Movie a) {
					UnitRuneRepair btn = new UnitRuneRepair(a);
					btn.init(runeData);
					// Buttons start disabled while any repair is in progress or when the rune
					// already has its maximum uses.
					if(self._runeDataInRepair != null || runeData.getNumUsable() == runeData.getNumMaxUsable())
					{
						btn.setBtnEnable(false);
					}
					btn.setX((self.BTN_W + self.DISTANCE_X) * MathEx.Floor((float)(i / 2)));
					btn.setY((self.BTN_H + self.DISTANCE_Y) * MathEx.Floor((float)(i % 2)));
					self._btnArr.Add(btn);
				}, null, null, null, null);
			}
			
			// From here runesCount holds the number of columns, so 5 runes give 3.
			runesCount = MathEx.Ceil(runesCount / 2.0f);
			
			// With 3 columns, 289 * 3 + 34 + 20 = 921 exceeds 806, so _btnsW = 867 - 2 - 806 - 34
			// + 25 = 50 and _target.x may range from -50 to 34. Two columns give 632, so no swipe
			// is needed and _btnsW keeps its previous value.
			if((DISTANCE_X + BTN_W) * runesCount + TARGET_X + 20f > SHOW_AREA_W)
			{
				_btnsW = (BTN_W + DISTANCE_X) * runesCount - DISTANCE_X - SHOW_AREA_W - TARGET_X + 25f;
				_isMustSwipe = true;
			}
			else
			{
				_isMustSwipe = false;
			}
			_pointPlusX = mc.x + MathEx.Floor(_width / 2f);
			_pointPlusY = mc.y + MathEx.Floor(_height / 2f);
			if(_isMustSwipe)
			{
				_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * runesCount, TARGET_X, TARGET_X);
			}
			
			_setSwipe();
		}
		
		/// <summary>
		/// Returns how far the grid is scrolled left of its resting position; restoreScrollOffset
		/// takes the same value back.
		/// </summary>
		public float saveScrollOffset()
		{
			return TARGET_X - _target.x;
		}
		/// <summary>
		/// Inverse of saveScrollOffset, clamped to [-_btnsW, TARGET_X]. For example, an offset of
		/// 60 with _btnsW 50 gives 34 - 60 = -26, which is in range.
		/// </summary>
		public void restoreScrollOffset(float offset)
		{
			_target.x = TARGET_X - offset;
			if(_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
			}
			else if(_target.x > TARGET_X)
			{
				_target.x = TARGET_X;
			}
			//ペーパーエッジ更新
			var moveTopX = _target.x - TARGET_X;
			_paperEdge.setMove(moveTopX);
			//スクロールバー更新
			if(_isMustSwipe)
			{
				_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * MathEx.Ceil(_btnArr.Length / 2f), TARGET_X, _target.x);
			}
		}
		
		/// <summary>
		/// Runs on a tap on an enabled rune button. If UserData reports NotEnoughOrb, the orb
		/// shortage is priced in crystals and bought through the purchase flow before the repair
		/// starts. If it reports NoError, the repair starts at once. Either way the panel then
		/// switches to the after view with the crystal cost of finishing now, and any other result
		/// throws.
		/// </summary>
		private void _onPressBtn()
		{
			if(!_nowBtn.getBtnEnable())
			{
				return;
			}
			
			_nowBtn.onReleaseBtn();
			
			var r = _nowBtn.getRuneData();
			int required, shortage;
			Error canRuneRepair = AnimalMain.Instance.UserData.CanStartRuneRepair(_blacksmith, r, out required, out shortage);
			if(canRuneRepair == Error.NotEnoughOrb)
			{
				var now = AnimalMain.Instance.UserData.GetPlayerCrystal();
				MapTap.runeRepairCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
				var shouldPrice = (uint)Converter.OrbToCrystal(shortage);
				// The shortage is computed in uint only when the price exceeds the player's
				// crystals, so it cannot wrap: a price of 50 with 30 crystals gives 20, and with
				// 60 crystals it gives 0.
				var shortagePrice = shouldPrice > now ? (uint)(shouldPrice - now) : 0;
				MapTap.runeRepairCrystalConsumptionAndPurchase.Init(shouldPrice, shortagePrice, delegate(object a) {
					AnimalMain.Instance.UserData.StartRuneRepair(_blacksmith, r);
					int n, u;
					Error canFinish = AnimalMain.Instance.UserData.CanFinishRuneRepairNow(r, out n, out u);
					switchToAfterView(r, n, u);
					MapTap.runeRepairCrystalConsumptionAndPurchase = null;
				},
				MasterText.GetText(22000001),
				MasterText.GetText(22000002),
				null,
				delegate(System.Object a){ MapTap.runeRepairCrystalConsumptionAndPurchase = null;},
				null,
				null);
			}
			else if(canRuneRepair == Error.NoError)
			{
				AnimalMain.Instance.UserData.StartRuneRepair(_blacksmith, r);
				int n, u;
				Error canFinish = AnimalMain.Instance.UserData.CanFinishRuneRepairNow(r, out n, out u);
				switchToAfterView(r, n, u);
			}
			else
			{
				throw new InvalidOperationException("unknown CanStartRuneRepair error: " + canRuneRepair);
			}
		}
		
		/// <summary>
		/// Saves the scroll offset to MapTap, closes the window UI and opens the rune information
		/// screen for this rune and blacksmith.
		/// </summary>
		private void _onPressInfo()
		{
			_nowBtn.onReleaseInfo();
			RuneData r = _nowBtn.getRuneData();
			MapTap.runeRepairScrollOffset = saveScrollOffset();
			ViewEngine.GetInstance().RemoveWindowUI("windowBase");
			MapTap.runeRepairInformation = new Information();
			MapTap.runeRepairInformation.SetStartViewing(Information.StartViewing.RuneInformation, delegate
			{
			}, delegate
			{
			}, new object[]
			{
				r.getRune(),
				_blacksmith
			});
		}
		
		/// <summary>
		/// Shows only the buttons that overlap the horizontal range between VISIBLE_MAX and
		/// VISIBLE_MIN at the current scroll.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			for(int i = _btnArr.Length, j = 0; j < i; j++)
			{
				UnitRuneRepair btn = _btnArr[j];
				if(btn != null)
				{
					float btn_l = btn.getX() + _target.x;
					float btn_r = btn.getX() + BTN_W + _target.x;
					if(btn_l > VISIBLE_MIN || btn_r < VISIBLE_MAX)
					{
						btn.setVisible(false);
					}
					else
					{
						btn.setVisible(true);
					}
				}
			}
		}
		
		/// <summary>
		/// Resets all press state and clears the frame and button handlers. It then either starts a
		/// new swipe at once, which is used when a press interrupts an inertial scroll, or waits
		/// for the next PRESS.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			var self = this;
			_anyPressed = false;
			_isPressBtn = false;
			_isPressInfo = false;
			_isPressing = false;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if(shouldStartSwipeImmeidately)
			{
				self._startSwipe();
			}
			else
			{
				_btnBase.AddEH(LwfButtonEvent.PRESS, delegate(){
					self._startSwipe();
				});
			}
		}
		
		/// <summary>
		/// Records the start point and time and arms RELEASE, ROLL_OUT and a per-frame handler.
		/// While _t0 is non-zero each frame calls _checkSwipe. After that, a frame samples the
		/// touch point only when it moved or 0.3 s have passed, so _pX0 and _pX1 hold the last real
		/// step.
		/// </summary>
		private void _startSwipe()
		{
			initTouchScale();
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_nowBtn = null;
			_firstX = touchX;
			_firstY = touchY;
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeX = _firstX;
			_beforeTargetX = _target.x;
			RuneRepair _this = this;
			_btnBase.AddEH(LwfButtonEvent.RELEASE, delegate(){
				_this._endSwipe();
			});
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, delegate(){
				_this._endSwipe();
			});
			mc.AddEH(LwfEvent.ENTER_FRAME, delegate(){
				float x = touchX;
				float y = touchY;
				float time = Time.time;
				if(_t0 != 0f)
				{
					_this._checkSwipe();
				}
				else if(_pX1 != x || _pY1 != y || time - _t1 > 0.3f)
				{
					_t1 = time;
					_pX0 = _pX1;
					_pX1 = x;
					_pY0 = _pY1;
					_pY1 = y;
					_this._checkSwipe();
				}
			});
		}
		
		/// <summary>
		/// Hit-tests the start point against each button. The info area is checked first, and the
		/// main area only for buttons that are enabled, not repairing, while no repair is in
		/// progress. The first hit sets _nowBtn, shows it pressed and stops the search.
		/// </summary>
		private void _checkBtnPush()
		{
			for(int i = _btnArr.Length, j = 0; j < i; j++)
			{
				UnitRuneRepair btn = _btnArr[j];
				SizeData btnInfoData = btn.getSizeBtnInfo();
				float btnInfo_l = btnInfoData.getMinX() + _target.x + _pointPlusX;
				float btnInfo_r = btnInfoData.getMaxX() + _target.x + _pointPlusX;
				float btnInfo_t = btnInfoData.getMinY() + _target.y + _pointPlusY;
				float btnInfo_b = btnInfoData.getMaxY() + _target.y + _pointPlusY;
				if(_firstX >= btnInfo_l && _firstX <= btnInfo_r && _firstY >= btnInfo_t && _firstY <= btnInfo_b)
				{
					_nowBtn = btn;
					_isPressInfo = true;
					_isPressing = true;
					_nowBtn.onPressInfo();
					_anyPressed = true;
					OnTap();
					break;
				}
				if(!btn.getIsRepair() && _runeDataInRepair == null)
				{
					SizeData btnData = btn.getSizeBtn();
					float btn_l = btnData.getMinX() + _target.x + _pointPlusX;
					float btn_r = btnData.getMaxX() + _target.x + _pointPlusX;
					float btn_t = btnData.getMinY() + _target.y + _pointPlusY;
					float btn_b = btnData.getMaxY() + _target.y + _pointPlusY;
					if(_firstX >= btn_l && _firstX <= btn_r && _firstY >= btn_t && _firstY <= btn_b && btn.getBtnEnable())
					{
						_nowBtn = btn;
						_isPressBtn = true;
						_isPressing = true;
						_nowBtn.onPressBtn();
						_anyPressed = true;
						OnTap();
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// While the gesture is undecided, a touch that stays within DragStartThreshold returns
		/// until 0.3 s pass and then becomes a hold on a button; moving farther makes it a drag.
		/// Once decided, _target follows the finger by the x change since the last frame, clamped
		/// to the scroll range. If a button was pressed, the change is zero and the grid stays
		/// still.
		/// </summary>
		private void _checkSwipe()
		{
			float x = touchX;
			float y = touchY;
			if(_t0 != 0f)
			{
				Vector2 vec = new Vector2(x - _firstX, y - _firstY);
				float scale = vec.magnitude;
				if(scale < ScreenParameters.DragStartThreshold)
				{
					if(Time.time - _t0 > 0.3f)
					{
						_t0 = 0f;
						_checkBtnPush();
					}
					else
					{
						return;
					}
				}
				else
				{
					_t0 = 0f;
				}
			}
			if(_anyPressed)
			{
				x = _beforeX;
			}
			_target.x = _target.x - (_isMustSwipe ? _beforeX - x : 0);
			if(_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
			}
			else if(_target.x > TARGET_X)
			{
				_target.x = TARGET_X;
			}
			//ペーパーエッジ更新
			var moveTopX = _isMustSwipe ? _target.x - _beforeTargetX : 0;
			_paperEdge.setMove(moveTopX);
			//スクロールバー更新
			_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * MathEx.Ceil(_btnArr.Length / 2f), TARGET_X, _target.x);
			
			// Stored after clamping, so the next frame's step and paper edge move start from the
			// position that was actually shown.
			_beforeX = x;
			_beforeTargetX = _target.x;
			_checkShowcaseVisible();
			
			//ボタン押し解除処理
			_checkBtnPushing();
		}
		
		/// <summary>
		/// Shows the held area as pressed or released as the latest sampled point enters or leaves
		/// it. _isPressing then records whether a release still counts as a tap.
		/// </summary>
		private void _checkBtnPushing()
		{
			if(_nowBtn == null || (!_isPressInfo && !_isPressBtn))
			{
				return;
			}
			//押下情報ボタン
			if(_isPressInfo)
			{
				SizeData btnInfoData = _nowBtn.getSizeBtnInfo();
				float l = btnInfoData.getMinX() + _target.x + _pointPlusX;
				float r = btnInfoData.getMaxX() + _target.x + _pointPlusX;
				float t = btnInfoData.getMinY() + _target.y + _pointPlusY;
				float b = btnInfoData.getMaxY() + _target.y + _pointPlusY;
				//範囲外にいる
				if(_pX1 < l || _pX1 > r || _pY1 < t || _pY1 > b)
				{
					if(_isPressing)
					{
						_isPressing = false;
						_nowBtn.onReleaseInfo();
					}
				}
				else
				{
					if(!_isPressing)
					{
						_isPressing = true;
						_nowBtn.onPressInfo();
					}
				}
			}
			//ルーン本体ボタン
			if(_isPressBtn)
			{
				var btnInfoData = _nowBtn.getSizeBtn();
				var l = btnInfoData.getMinX() + _target.x + _pointPlusX;
				var r = btnInfoData.getMaxX() + _target.x + _pointPlusX;
				var t = btnInfoData.getMinY() + _target.y + _pointPlusY;
				var b = btnInfoData.getMaxY() + _target.y + _pointPlusY;
				//範囲外にいる
				if(_pX1 < l || _pX1 > r || _pY1 < t || _pY1 > b)
				{
					if(_isPressing)
					{
						_isPressing = false;
						_nowBtn.onReleaseBtn();
					}
				}
				else
				{
					if(!_isPressing)
					{
						_isPressing = true;
						_nowBtn.onPressBtn();
					}
				}
			}
		}
		
		/// <summary>
		/// Ends the gesture. A release within DragStartThreshold before the hold timeout is tested
		/// as a tap. A pressed button fires only if the finger is still inside it, since a pressed
		/// button forces movedX to 0. Otherwise the last sampled step starts an inertial scroll
		/// when it is at least 1 and the grid is scrollable; a new press during that scroll
		/// restarts swiping at once.
		/// </summary>
		private void _endSwipe()
		{
			var self = this;
			_checkShowcaseVisible();
			float x = touchX;
			float y = touchY;
			if(_t0 != 0f)
			{
				Vector2 vec = new Vector2(x - _firstX, y - _firstY);
				float scale = vec.magnitude;
				if(scale < ScreenParameters.DragStartThreshold)
				{
					_checkBtnPush();
					_checkBtnPushing();
				}
				_t0 = 0f;
			}
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if(_nowBtn != null)
			{
				x = _firstX;
			}
			float movedX = _firstX - x;
			bool isPressed = false;
			if(_isPressInfo)
			{
				//押下情報ボタン
				if(movedX < 1 && movedX > -1)
				{
					isPressed = true;
					//ルーン本体ボタン押さずに押下情報ボタンを押せた
					if(_isPressing)
					{
						_onPressInfo();
					}
					_setSwipe();
				}
			}
			else if(_isPressBtn)
			{
				//ルーン本体ボタン
				if(movedX < 1 && movedX > -1)
				{
					isPressed = true;
					//ルーン本体ボタンを押せた
					if(_isPressing)
					{
						_onPressBtn();
					}
					_setSwipe();
				}
			}
			//どちらも押せなかった場合
			if(!isPressed)
			{
				_movePower = _isMustSwipe ? _pX1 - _pX0 : 0;
				//移動量が少ない(スワイプとみなさない)・押下ボタンが無い場合は中断
				if((_movePower < 1 && _movePower > -1) || _btnsW <= 0 || !_isMustSwipe)
				{
					_setSwipe();
				}
				//要スワイプ
				else
				{
					//慣性スワイプ(再スワイプ可能)
					_btnBase.AddEH(LwfButtonEvent.PRESS, delegate(){
						self._setSwipe(true);
					});
					mc.AddEH(LwfEvent.ENTER_FRAME, delegate(){
						self._lastMoveSwipe();
					});
				}
			}
		}
		
		/// <summary>
		/// Each frame scales the speed by 0.8 and moves the grid by it. A step of 10 moves 8, then
		/// 6.4, then 5.12, and stops after the eleventh frame, when the step drops to about 0.86.
		/// Reaching either scroll limit also stops it, and each stop re-arms the swipe handlers.
		/// </summary>
		private void _lastMoveSwipe()
		{
			_movePower *= 0.8f;
			_target.x += _movePower;
			//スワイプ中にスライド先端・終端到着
			if(_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_target.x > TARGET_X)
			{
				_target.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			//強制終了
			else if(_movePower < 1 && _movePower > -1)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			//スクロールバー更新
			_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * MathEx.Ceil(_btnArr.Length / 2f), TARGET_X, _target.x);
			//ペーパーエッジ更新
			var moveTopX = _target.x - _beforeTargetX;
			_paperEdge.setMove(moveTopX);
			
			_checkShowcaseVisible();
			
			_beforeTargetX = _target.x;
		}
		
		
		/// <summary>
		/// Frame and button handlers are cleared first, so no callback runs on the fields nulled
		/// below. Buttons are detached by the same "unit" + index names that _setRune used.
		/// </summary>
		public override void finalize()
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			for(int i = _btnArr.Length, j = 0; j < i; j++)
			{
				UnitRuneRepair btn = _btnArr[j];
				btn.finalize();
				_target.DetachMovie("unit" + j);
			}
			_btnArr = null;
			_target = null;
			if((object)_beforeView != null)
			{
				mc.DetachMovie("before");
				_beforeView = null;
			}
			if(_afterView != null)
			{
				_afterView.ClearEH(AfterViewRuneRepair.CANCEL);
				_afterView.ClearEH(AfterViewRuneRepair.USE_CRYSTAL);
				_afterView.finalize();
				mc.DetachMovie("after");
				_afterView = null;
			}
			_nowBtn = null;
			_btnBase = null;
			_paperEdge.finalize();
			_paperEdge = null;
			_scrollBar.finalize();
			_scrollBar = null;
			
			base.finalize();
		}
	}
}
