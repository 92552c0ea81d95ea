
/*
 * Shows one rune's detail at a time inside a masked strip, and lets the player step to the
 * previous or next rune in a list by sliding the old and new detail views sideways. init places
 * the first RuneDetailUnit at x 0. Arrow presses or a unit's swipe call _back or _next, which
 * attach a second unit one 870 step to the side. An ENTER_FRAME handler then moves both units
 * until _onMove removes the one left off-centre. Rune ids act as 1-based positions in
 * _runeDataArr. Action presses on a unit are re-dispatched as RuneDetailEvent events carrying that
 * unit's rune, and update must be called repeatedly to refresh repair timers.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneDetail : ViewBase
	{
		public RuneDetail (LWF.Movie mc, float width, float height, bool isTablet) : this (mc, width, height, isTablet, false)
		{
		}
		
		/// <summary>
		/// Linkage name of the unit movie attached into _target, once per slot.
		/// </summary>
		private string LINKAGE_UNIT = "_runeDetail_runeDetailUnit";
		/// <summary>
		/// When true, each attached unit has its sell and repair buttons hidden after its init.
		/// </summary>
		private bool _isInfoOnly = false;
		private SubButton _btnArrowBack;
		private SubButton _btnArrowNext;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		/// <summary>
		/// Two slots let the outgoing and incoming units exist together during a slide; outside a
		/// slide only one of them is non-null.
		/// </summary>
		private RuneDetailUnit _detailUnit1;
		private RuneDetailUnit _detailUnit2;
		private RuneData _nowRuneData;
		private ListEx<RuneData> _runeDataArr;
		/// <summary>
		/// _goalX1 and _goalX2 are the end positions of the current slide, _moveX is the per-frame
		/// step, and _isNext tells _moving which way to compare.
		/// </summary>
		private float _goalX1;
		private float _goalX2;
		private float _moveX;
		private bool _isNext;
		/// <summary>
		/// Offset at which an incoming unit starts: NEXT_X to the right of the centred unit for
		/// next, BACK_X to the left for back.
		/// </summary>
		private float NEXT_X = 870;
		private float BACK_X = -(870);
		/// <summary>
		/// Passed to each unit's init as its third argument, which hides all of that unit's action
		/// buttons when true.
		/// </summary>
		private bool _isNotPlayersRune = false;
		
		public RuneDetail (LWF.Movie mc, float width, float height, bool isTablet, bool isInfoOnly) : base (mc)
		{
			_isInfoOnly = isInfoOnly;
			_btnArrowBack = new SubButton (this.mc.SearchMovieInstance ("btnArrowBackRuneDetail", true));
			_btnArrowNext = new SubButton (this.mc.SearchMovieInstance ("btnArrowNextRuneDetail", true));
			_scrollMaskSet = this.mc.SearchMovieInstance ("scrollMaskSet", true);
			_target = _scrollMaskSet.SearchMovieInstance ("target", true);
			// Offsets the view by getMcPoint, i.e. (-435, -256).
			this.setX (this.getMcPoint ().x);
			this.setY (this.getMcPoint ().y);
		}
		
		/// <summary>
		/// Integer division gives (-435, -256), the negative halves of 870 and 512.
		/// </summary>
		public LWF.Point getMcPoint ()
		{
			return new LWF.Point ((-(870) / 2), (-(512) / 2));
		}
		
		/// <summary>
		/// Must run before update or navigation, since both read _runeDataArr and _nowRuneData. Ids
		/// are treated as 1-based positions: id 1 gets no back arrow, and an id equal to the list
		/// length gets no next arrow. For example, with 5 runes and id 5, only the back arrow is
		/// armed.
		/// </summary>
		public void init (RuneData nowRuneData, ListEx<RuneData> runeDataArr, bool isNotPlayersRune = false)
		{
			this._nowRuneData = nowRuneData;
			this._runeDataArr = runeDataArr;
			this._isNotPlayersRune = isNotPlayersRune;
			RuneDetail self = this;
			if (this._nowRuneData.getId () != 1) {
				this._btnArrowBack.AddEH (SubButton.PRESS, () => {
					self._back ();
				});
				this._btnArrowBack.init ();
			} else {
				this._btnArrowBack.disable ();
				this._btnArrowBack.setVisible (false);
			}
			if (this._nowRuneData.getId () < this._runeDataArr.Length) {
				this._btnArrowNext.AddEH (SubButton.PRESS, () => {
					self._next ();
				});
				this._btnArrowNext.init ();
			} else {
				this._btnArrowNext.disable ();
				this._btnArrowNext.setVisible (false);
			}
			// The first unit goes straight into slot 1 at x 0, with no slide.
			this._addUnit (1, 0, this._nowRuneData, false);
		}
		
		/// <summary>
		/// For every rune under repair, asks UserData for its remaining time. Once that reaches 0,
		/// the rune's usable count is reset to the rune's quantity and its repair flag is cleared.
		/// Each rune's time (0 for runes not repairing) is then forwarded to any unit showing the
		/// same player rune id, so this is meant to be called each tick while the view is open.
		/// </summary>
		public void update ()
		{
			RuneData rDataTmp = null;
			int rTime = 0;
			for (int i = 0; i < this._runeDataArr.Count; i++) {
				rTime = 0;
				rDataTmp = this._runeDataArr [i];
				if (this._runeDataArr [i].getIsRepair ()) {
					rTime = AnimalMain.Instance.UserData.GetRuneRemainRepairTime (rDataTmp);
					if (rTime <= 0) {
						rTime = 0;
						rDataTmp.setNumUsable (rDataTmp.getRune ().quantity);
						rDataTmp.setIsRepair (false);
					}
					updateUnitDetail (rDataTmp.getPlayerRuneId (), rTime);
				} else {
					updateUnitDetail (rDataTmp.getPlayerRuneId (), rTime);
				}
			}
		}
		
		/// <summary>
		/// Checks both slots, since either may hold the rune and both are filled during a slide.
		/// </summary>
		private void updateUnitDetail (ulong pRuneId, int rTime)
		{
			if (this._detailUnit1 != null && pRuneId == this._detailUnit1.getRuneData ().getPlayerRuneId ()) {
				this._detailUnit1.setRepairRestTime (rTime);
			}
			if (this._detailUnit2 != null && pRuneId == this._detailUnit2.getRuneData ().getPlayerRuneId ()) {
				this._detailUnit2.setRepairRestTime (rTime);
			}
		}
		
		/// <summary>
		/// Ignored on the first rune. Both arrows are cleared and hidden until _onMove re-arms
		/// them, so a second press cannot start another slide mid-animation.
		/// </summary>
		private void _back ()
		{
			if (this._nowRuneData.getId () == 1) {
				return;
			}
			this._btnArrowBack.ClearEH (SubButton.PRESS);
			this._btnArrowBack.disable ();
			this._btnArrowBack.setVisible (false);
			this._btnArrowNext.ClearEH (SubButton.PRESS);
			this._btnArrowNext.disable ();
			this._btnArrowNext.setVisible (false);
			// Ids are 1-based, so the previous rune sits at index id - 2; e.g. current id 3 loads
			// index 1, the rune with id 2.
			RuneData newRuneData = this._runeDataArr [this._nowRuneData.getId () - 1 - 1];
			this._isNext = false;
			// The new unit takes whichever slot is free: slot 2 if slot 1 still holds the current
			// unit, otherwise slot 1.
			if (this._detailUnit1 != null) {
				this._addUnit (2, this.BACK_X, newRuneData, true);
			} else {
				this._addUnit (1, this.BACK_X, newRuneData, true);
			}
		}
		
		/// <summary>
		/// Mirror of _back: ignored on the last rune, and the arrows stay disabled until the slide
		/// ends.
		/// </summary>
		private void _next ()
		{
			if (this._nowRuneData.getId () >= this._runeDataArr.Length) {
				return;
			}
			this._btnArrowBack.ClearEH (SubButton.PRESS);
			this._btnArrowBack.disable ();
			this._btnArrowBack.setVisible (false);
			this._btnArrowNext.ClearEH (SubButton.PRESS);
			this._btnArrowNext.disable ();
			this._btnArrowNext.setVisible (false);
			// The next rune is at index id (id + 1 - 1); e.g. id 3 loads index 3, the rune with id
			// 4.
			RuneData newRuneData = this._runeDataArr [this._nowRuneData.getId () + 1 - 1];
			this._isNext = true;
			if (this._detailUnit1 != null) {
				this._addUnit (2, this.NEXT_X, newRuneData, true);
			} else {
				this._addUnit (1, this.NEXT_X, newRuneData, true);
			}
		}
		
		/// <summary>
		/// Called from the attach callback once both units exist. Both units move by the opposite
		/// of the incoming offset. For next, toX is BACK_X, so the new unit goes from 870 to 0 and
		/// the old one from 0 to -870, in steps of 870 / 7 (about 124.3) per frame.
		/// </summary>
		private void _unitMove ()
		{
			RuneDetail self = this;
			float toX = !this._isNext ? this.NEXT_X : this.BACK_X;
			this._goalX1 = this._detailUnit1.getX () + toX;
			this._goalX2 = this._detailUnit2.getX () + toX;
			this._moveX = toX / 7;
			this.AddEH (LWF.LwfEvent.ENTER_FRAME, () => {
				self._moving ();
			});
		}
		
		/// <summary>
		/// Runs each frame. Both units get the same step, so only unit 1 is tested against its
		/// goal. Once it reaches or passes that goal, both units are snapped to their exact goals
		/// so the survivor ends at 0, and _onMove finishes the slide.
		/// </summary>
		private void _moving ()
		{
			this._detailUnit1.setX (this._detailUnit1.getX () + _moveX);
			this._detailUnit2.setX (this._detailUnit2.getX () + _moveX);
			if (this._isNext) {
				if (this._detailUnit1.getX () <= this._goalX1) {
					this._detailUnit1.setX (this._goalX1);
					this._detailUnit2.setX (this._goalX2);
					this._onMove ();
				}
			} else {
				if (this._detailUnit1.getX () >= this._goalX1) {
					this._detailUnit1.setX (this._goalX1);
					this._detailUnit2.setX (this._goalX2);
					this._onMove ();
				}
			}
		}
		
		/// <summary>
		/// Stops the frame handler first, then drops whichever unit is not at x 0 (the one slid
		/// out) and adopts the remaining unit's rune as current. The arrows are then re-armed with
		/// the same id rules as init.
		/// </summary>
		private void _onMove ()
		{
			this.ClearEH (LWF.LwfEvent.ENTER_FRAME);
			if (this._detailUnit1.getX () != 0) {
				this._removeUnit1 ();
				this._nowRuneData = this._detailUnit2.getRuneData ();
			} else if (this._detailUnit2.getX () != 0) {
				this._removeUnit2 ();
				this._nowRuneData = this._detailUnit1.getRuneData ();
			}
			RuneDetail self = this;
			if (this._nowRuneData.getId () != 1) {
				this._btnArrowBack.AddEH (SubButton.PRESS, () => {
					self._back ();
				});
				this._btnArrowBack.enable ();
				this._btnArrowBack.setVisible (true);
			} else {
				this._btnArrowBack.ClearEH (SubButton.PRESS);
				this._btnArrowBack.disable ();
				this._btnArrowBack.setVisible (false);
			}
			if (this._nowRuneData.getId () < this._runeDataArr.Length) {
				this._btnArrowNext.AddEH (SubButton.PRESS, () => {
					self._next ();
				});
				this._btnArrowNext.enable ();
				this._btnArrowNext.setVisible (true);
			} else {
				this._btnArrowNext.ClearEH (SubButton.PRESS);
				this._btnArrowNext.disable ();
				this._btnArrowNext.setVisible (false);
			}
		}
		
		/// <summary>
		/// num picks the slot (1, or any other value for 2) and its child name; xx is the start
		/// position; isMove starts a slide. The unit is built in AttachMovie's callback, where each
		/// of its events is wired to this view. runeData is captured so equip, repair, sell and
		/// favourite events carry the rune that unit shows, while BACK and NEXT from its swipe go
		/// to _back and _next.
		/// </summary>
		private void _addUnit (float num, float xx, RuneData runeData, bool isMove = true)
		{
			RuneDetail self = this;
			if (num == 1) {
				this._target.AttachMovie (LINKAGE_UNIT, "unit1", -1, false, null, delegate(LWF.Movie mc) {
					self._detailUnit1 = new RuneDetailUnit (mc);
					self._detailUnit1.AddEH (RuneDetailUnit.BACK, delegate() {
						self._back ();
					});
					self._detailUnit1.AddEH (RuneDetailUnit.EQUIP, delegate() {
						self._equip (runeData);
					});
					self._detailUnit1.AddEH (RuneDetailUnit.NEXT, delegate() {
						self._next ();
					});
					self._detailUnit1.AddEH (RuneDetailUnit.REPAIR, delegate() {
						self._repair (runeData);
					});
					self._detailUnit1.AddEH (RuneDetailUnit.SELL, delegate() {
						self._sell (runeData);
					});
					self._detailUnit1.AddEH (RuneDetailUnit.SET_FAVORITE, delegate() {
						self._setFavorite (runeData);
					});
					self._detailUnit1.AddEH (RuneDetailUnit.REMOVE_FAVORITE, delegate() {
						self._removeFavorite (runeData);
					});
					self._detailUnit1.init (runeData, self._runeDataArr.Length, self._isNotPlayersRune);
					self._detailUnit1.setX (xx);
					// The slide starts here, after the new unit exists, because _unitMove reads
					// both units' positions.
					if (isMove) {
						self._unitMove ();
					}
					if (self._isInfoOnly) {
						LWF.Movie runeDetailMc = self._detailUnit1.mc;
						LWF.Movie btnSell = runeDetailMc.SearchMovieInstance ("btnSellRuneDetail", true);
						btnSell.SetVisible (false);
						LWF.Movie btnRepair = runeDetailMc.SearchMovieInstance ("btnRepairRuneDetail", true);
						btnRepair.SetVisible (false);
					}
				}, null, null, null, null);
			} else {
				// Same wiring as slot 1, for the child named unit2.
				this._target.AttachMovie (LINKAGE_UNIT, "unit2", -1, false, null, delegate(LWF.Movie mc) {
					self._detailUnit2 = new RuneDetailUnit (mc);
					self._detailUnit2.AddEH (RuneDetailUnit.BACK, delegate() {
						self._back ();
					});
					self._detailUnit2.AddEH (RuneDetailUnit.EQUIP, delegate() {
						self._equip (runeData);
					});
					self._detailUnit2.AddEH (RuneDetailUnit.NEXT, delegate() {
						self._next ();
					});
					self._detailUnit2.AddEH (RuneDetailUnit.REPAIR, delegate() {
						self._repair (runeData);
					});
					self._detailUnit2.AddEH (RuneDetailUnit.SELL, delegate() {
						self._sell (runeData);
					});
					self._detailUnit2.AddEH (RuneDetailUnit.SET_FAVORITE, delegate() {
						self._setFavorite (runeData);
					});
					self._detailUnit2.AddEH (RuneDetailUnit.REMOVE_FAVORITE, delegate() {
						self._removeFavorite (runeData);
					});
					self._detailUnit2.init (runeData, self._runeDataArr.Length, self._isNotPlayersRune);
					self._detailUnit2.setX (xx);
					if (isMove) {
						self._unitMove ();
					}
					if (self._isInfoOnly) {
						LWF.Movie runeDetailMc = self._detailUnit2.mc;
						LWF.Movie btnSell = runeDetailMc.SearchMovieInstance ("btnSellRuneDetail", true);
						btnSell.SetVisible (false);
						LWF.Movie btnRepair = runeDetailMc.SearchMovieInstance ("btnRepairRuneDetail", true);
						btnRepair.SetVisible (false);
					}
				}, null, null, null, null);
			}
		}

		/// <summary>
		/// Unit events are re-dispatched under RuneDetailEvent names, with the rune as payload, for
		/// listeners on this view.
		/// </summary>
		private void _equip (RuneData runeData)
		{
			DispatchEventE (RuneDetailEvent.EQUIP, runeData);
		}

		private void _repair (RuneData runeData)
		{
			DispatchEventE (RuneDetailEvent.REPAIR, runeData);
		}

		private void _sell (RuneData runeData)
		{
			DispatchEventE (RuneDetailEvent.SELL, runeData);
		}

		private void _setFavorite (RuneData runeData)
		{
			DispatchEventE (RuneDetailEvent.SET_FAVORITE, runeData);
		}

		private void _removeFavorite (RuneData runeData)
		{
			DispatchEventE (RuneDetailEvent.REMOVE_FAVORITE, runeData);
		}

		public ListEx <RuneData> getRuneDataArr ()
		{
			return this._runeDataArr;
		}
		
		public RuneData getNowRuneData ()
		{
			return this._nowRuneData;
		}
		
		/// <summary>
		/// Unhooks every event the unit was given in _addUnit, then finalizes and detaches it; does
		/// nothing when the slot is empty.
		/// </summary>
		private void _removeUnit1 ()
		{
			if (this._detailUnit1 != null) {
				this._detailUnit1.ClearEH (RuneDetailUnit.BACK);
				this._detailUnit1.ClearEH (RuneDetailUnit.EQUIP);
				this._detailUnit1.ClearEH (RuneDetailUnit.NEXT);
				this._detailUnit1.ClearEH (RuneDetailUnit.REPAIR);
				this._detailUnit1.ClearEH (RuneDetailUnit.SELL);
				this._detailUnit1.ClearEH (RuneDetailUnit.SET_FAVORITE);
				this._detailUnit1.ClearEH (RuneDetailUnit.REMOVE_FAVORITE);
				this._detailUnit1.finalize ();
				this._target.DetachMovie ("unit1");
				this._detailUnit1 = null;
			}
		}
		
		private void _removeUnit2 ()
		{
			if (this._detailUnit2 != null) {
				this._detailUnit2.ClearEH (RuneDetailUnit.BACK);
				this._detailUnit2.ClearEH (RuneDetailUnit.EQUIP);
				this._detailUnit2.ClearEH (RuneDetailUnit.NEXT);
				this._detailUnit2.ClearEH (RuneDetailUnit.REPAIR);
				this._detailUnit2.ClearEH (RuneDetailUnit.SELL);
				this._detailUnit2.ClearEH (RuneDetailUnit.SET_FAVORITE);
				this._detailUnit2.ClearEH (RuneDetailUnit.REMOVE_FAVORITE);
				this._detailUnit2.finalize ();
				this._target.DetachMovie ("unit2");
				this._detailUnit2 = null;
			}
		}
		
		/// <summary>
		/// Stops any slide in progress first so _moving cannot run on units being removed, then
		/// tears down both slots and the arrows before the base class.
		/// </summary>
		public override void finalize ()
		{
			this.ClearEH (LWF.LwfEvent.ENTER_FRAME);
			this._removeUnit1 ();
			this._removeUnit2 ();
			this._btnArrowBack.ClearEH (SubButton.PRESS);
			this._btnArrowBack.finalize ();
			this._btnArrowBack = null;
			this._btnArrowNext.ClearEH (SubButton.PRESS);
			this._btnArrowNext.finalize ();
			this._btnArrowNext = null;
			this._target = null;
			this._nowRuneData = null;
			this._runeDataArr = null;
			base.finalize ();
		}
	}
}
