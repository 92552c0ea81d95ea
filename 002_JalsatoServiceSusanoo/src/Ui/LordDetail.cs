/*
 * Shows one lord's detail page at a time and slides between neighbours in a list of lord data. The
 * current page lives in one of two slots, unit1 or unit2. Back or next loads the adjacent lord
 * into the free slot one page-width off-screen; an ENTER_FRAME handler then moves both slots one
 * page across and removes the one left off-centre. Arrow buttons are detached while sliding and
 * rebuilt afterwards, depending on whether the current lord is first or last. Unit-level events
 * are re-raised as LordDetail events.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class LordDetail: ViewBase
	{
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		
		private SubButton _btnArrowBack;
		private SubButton _btnArrowNext;
		
		private LordDetailUnit _detailUnit1;
		private LordDetailUnit _detailUnit2;
		
		private float _goalX1;
		private float _goalX2;
		private float _moveX;
		private bool _isNext;
		private bool _isSliding;
		
		private ListEx<LordDetailData> _lordDataArr;
		
		private float NEXT_X = 870;
		private float BACK_X = -870;
		
		private string LINKAGE_UNIT = "_lordDetail_detailView";
		
		private LordDetailUnit _nowUnit;
		
		
		public LordDetail(LWF.Movie mc, float width, float height, bool isTablet):base(mc)
		{
			this._btnArrowBack = new SubButton(mc.SearchMovieInstance("btnArrowBackLordDetail", true));
			this._btnArrowNext = new SubButton(mc.SearchMovieInstance("btnArrowNextLordDetail", true));
			
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			this._target = this._scrollMaskSet.SearchMovieInstance("target", true);
			
			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}
		
		// デフォルトの座業
		public LWF.Point getMcPoint() {
			// The constructor places the view at this point.
			return new LWF.Point(-435, -256);
		}
		
		public void init(LordDetailData nowLordData, ListEx<LordDetailData> lordDataArr) {
			this._lordDataArr = lordDataArr;
			
			LordDetail self = this;
			
			// The ends are decided by comparing LordName with the first and last entries, so the
			// list needs at least one entry.
			bool isLeftLimit = nowLordData.LordName == this._lordDataArr[0].LordName;
			bool isRightLimit = nowLordData.LordName == this._lordDataArr[this._lordDataArr.Length-1].LordName;
			
			if(!isLeftLimit)
			{
				this._btnArrowBack.AddEH(SubButton.PRESS, delegate{
						self._back();
					});
				this._btnArrowBack.init();
			}
			else
			{
				this._btnArrowBack.disable();
				this._btnArrowBack.setVisible(false);
			}
			
			if(!isRightLimit) {
				this._btnArrowNext.AddEH(SubButton.PRESS, delegate{
						self._next();
					});
				this._btnArrowNext.init();
			}
			else
			{
				this._btnArrowNext.disable();
				this._btnArrowNext.setVisible(false);
				
			}
			
			// The first page goes into slot 1 at x 0 without sliding.
			this._addUnit(1, 0.0f, nowLordData, false);
			this._nowUnit = this._detailUnit1;
		}
		
		private void _back()
		{
			// Presses are ignored while a slide is running or when already at the first lord, so
			// repeated presses cannot start overlapping slides.
			if(this._isSliding || this._nowUnit.getLordName() == this._lordDataArr[0].LordName){
				return;
			}
			
			// Both arrows lose their handlers and hide for the duration of the slide; _onMove
			// restores them.
			this._btnArrowBack.ClearEH(SubButton.PRESS);
			this._btnArrowBack.disable();
			this._btnArrowBack.setVisible(false);
			
			this._btnArrowNext.ClearEH(SubButton.PRESS);
			this._btnArrowNext.disable();
			this._btnArrowNext.setVisible(false);
			
			int nowNumber = 0;
			int len = this._lordDataArr.Length;
			// Finds the current lord's position by name. If names repeat, the last matching index
			// is kept.
			for (int i=0; i<len; i++) {
				LordDetailData lordData = this._lordDataArr[i];
				
				if(this._nowUnit.getLordName() == lordData.LordName)
				{
					nowNumber = i;
				}
			}
			
			LordDetailData prevLordData = this._lordDataArr[(nowNumber-1)];
			
			this._isNext = false;
			this._isSliding = true;
			
			// The new page goes into whichever slot is free: slot 2 when slot 1 holds the current
			// page, otherwise slot 1. It starts at -870, one page-width to the left.
			if(this._detailUnit1 != null){
				this._addUnit(2, BACK_X, prevLordData);
			}
			else {
				this._addUnit(1, BACK_X, prevLordData);
			}
			
			// Listeners receive the event name and the name of the lord being shown.
			this.DispatchEventE(new object[] {"EXEC_BACK_LordDetailEvent", this._lordDataArr[nowNumber-1].LordName});
		}

		private void _next()
		{
			if(this._isSliding || this._nowUnit.getLordName() == this._lordDataArr[this._lordDataArr.Length-1].LordName){
				return;
			}
			
			this._btnArrowBack.ClearEH(SubButton.PRESS);
			this._btnArrowBack.disable();
			this._btnArrowBack.setVisible(false);
			
			this._btnArrowNext.ClearEH(SubButton.PRESS);
			this._btnArrowNext.disable();
			this._btnArrowNext.setVisible(false);
			
			int nowNumber = 0;
			int len = this._lordDataArr.Length;
			for (int i=0; i<len; i++) {
				LordDetailData lordData = this._lordDataArr[i];
				
				if(this._nowUnit.getLordName() == lordData.LordName)
				{
					nowNumber = i;
				}
			}
			
			LordDetailData prevLordData = this._lordDataArr[(nowNumber+1)];
			
			this._isNext = true;
			this._isSliding = true;
			
			if(this._detailUnit1 != null){
				// This mirrors _back: the new page starts at 870, to the right, and later slides
				// left.
				this._addUnit(2, NEXT_X, prevLordData);
			}
			else {
				this._addUnit(1, NEXT_X, prevLordData);
			}
			
			this.DispatchEventE(new object[] {"EXEC_NEXT_LordDetailEvent", this._lordDataArr[nowNumber+1].LordName});
		}
		
		private void _unitMove()
		{
			LordDetail self = this;
			
			// The slide runs opposite to where the new page was placed. For next, the page at 870
			// and the current one at 0 both move by -870, ending at 0 and -870.
			float moveVal = this._isNext == false ? NEXT_X: BACK_X;
			
			this._goalX1 = this._detailUnit1.getX() + moveVal;
			this._goalX2 = this._detailUnit2.getX() + moveVal;
			// Each ENTER_FRAME tick moves a seventh of the distance, about 124.29 units, so a
			// slide takes about seven ticks.
			this._moveX = moveVal / 7;
			this.AddEH(LwfEvent.ENTER_FRAME, delegate {
					self._moving();
				});
		}
		
		// ユニットの移動
		private void _moving() {
			// Both slots move by the same step, so checking slot 1 alone detects arrival. Snapping
			// to the stored goals removes float drift.
			this._detailUnit1.setX(this._detailUnit1.getX() + this._moveX);
			this._detailUnit2.setX(this._detailUnit2.getX() + this._moveX);
			
			if(this._isNext == true) {
				if(this._detailUnit1.getX() <= this._goalX1) {
					this._detailUnit1.setX(this._goalX1);
					this._detailUnit2.setX(this._goalX2);
					this._onMove();
				}
			}
			else {
				if(this._detailUnit1.getX() >= this._goalX1) {
					this._detailUnit1.setX(this._goalX1);
					this._detailUnit2.setX(this._goalX2);
					this._onMove();
				}
			}
		}
		
		
		private void _onMove()
		{
			this.ClearEH(LwfEvent.ENTER_FRAME);
			
			this._isSliding = false;
			// After the slide, the page left at x 0 becomes current and the other slot is
			// released, so only one slot is filled when the next slide begins.
			if(this._detailUnit1.getX() != 0) {
				this._removeUnit1();
				this._nowUnit = this._detailUnit2;
			}
			else if(this._detailUnit2.getX() != 0) {
				this._removeUnit2();
				this._nowUnit = this._detailUnit1;
			}
			
			LordDetail self = this;
			// Arrows are rebuilt from the new current lord: back appears unless it is first, and
			// next unless it is last.
			if(this._nowUnit.getLordName() != this._lordDataArr[0].LordName){
				this._btnArrowBack.AddEH(SubButton.PRESS, delegate{
					self._back();
				});
				this._btnArrowBack.enable();
				this._btnArrowBack.setVisible(true);
			}
			else{
				this._btnArrowBack.ClearEH(SubButton.PRESS);
				this._btnArrowBack.disable();
				this._btnArrowBack.setVisible(false);
			}
			
			if(this._nowUnit.getLordName() != this._lordDataArr[this._lordDataArr.Length-1].LordName){
				this._btnArrowNext.AddEH(SubButton.PRESS, delegate{
					self._next();
				});
				this._btnArrowNext.enable();
				this._btnArrowNext.setVisible(true);
			}
			else{
				this._btnArrowNext.ClearEH(SubButton.PRESS);
				this._btnArrowNext.disable();
				this._btnArrowNext.setVisible(false);
			}
		}
		
		private void _addUnit(float num, float xx, LordDetailData lordData, bool isMove = true)
		{
			LordDetail self = this;
			bool isLeftLimit = lordData.LordName == this._lordDataArr[0].LordName;
			bool isRightLimit = lordData.LordName == this._lordDataArr[this._lordDataArr.Length-1].LordName;
			
			// The slot 1 and slot 2 branches differ only in the child name and the field they
			// fill; both wire the same five unit events.
			if(num == 1) {
				this._target.AttachMovie(this.LINKAGE_UNIT, "unit1", -1, false, null,
					delegate(Movie a) {// onLoaded
						self._detailUnit1 = new LordDetailUnit(a, isLeftLimit, isRightLimit);
						self._detailUnit1.AddEH("BACK_LordDetailEvent", delegate {
								self._back();
							});
						self._detailUnit1.AddEH("NEXT_LordDetailEvent", delegate {
								self._next();
							});
						self._detailUnit1.AddEH(LordDetailUnit.PRESS_RUNE_INFO, delegate {
								// The handlers read Movie.args at call time, so the arguments come
								// from the event being dispatched.
								self._pressRuneInfo((object[])Movie.args);
							});
						self._detailUnit1.AddEH(LordDetailUnit.PRESS_RUNE_PLUS, delegate {
								self._pressRunePlus((object[])Movie.args);
							});
						self._detailUnit1.AddEH(LordDetailUnit.PRESS_SKILL_INFO, delegate {
								self._pressSkillInfo((object[])Movie.args);
							});
						// The unit is initialised and positioned inside the load callback, and the
						// slide starts only then, because _unitMove reads both slots' positions.
						self._detailUnit1.init(lordData);
						self._detailUnit1.setX(xx);
						
						if(isMove) {
							self._unitMove();
						}
					},null,null,null,null);
			}
			else {
				this._target.AttachMovie(this.LINKAGE_UNIT, "unit2", -1, false, null,
					delegate(Movie a) {// onLoaded
						self._detailUnit2 = new LordDetailUnit(a, isLeftLimit, isRightLimit);
						self._detailUnit2.AddEH("BACK_LordDetailEvent", delegate {
								self._back();
							});
						self._detailUnit2.AddEH("NEXT_LordDetailEvent", delegate {
								self._next();
							});
						self._detailUnit2.AddEH(LordDetailUnit.PRESS_RUNE_INFO, delegate {
								self._pressRuneInfo((object[])Movie.args);
							});
						self._detailUnit2.AddEH(LordDetailUnit.PRESS_RUNE_PLUS, delegate {
								self._pressRunePlus((object[])Movie.args);
							});
						self._detailUnit2.AddEH(LordDetailUnit.PRESS_SKILL_INFO, delegate {
								self._pressSkillInfo((object[])Movie.args);
							});
						self._detailUnit2.init(lordData);
						self._detailUnit2.setX(xx);
						
						if(isMove) {
							self._unitMove();
						}
					},null,null,null,null);
			}
		}
		
		private void _pressRuneInfo(object[] e) {
			// Drops the first element of the unit's event arguments and forwards the next two
			// after the LordDetail event name.
			this.DispatchEventE(new object[] {"PRESS_RUNE_INFO_LordDetailEvent", e[1], e[2]});
		}
		
		private void _pressRunePlus(object[] e) {
			this.DispatchEventE(new object[] {"PRESS_RUNE_PLUS_LordDetailEvent", e[1], e[2]});
		}
		
		private void _pressSkillInfo(object[] e) {
			this.DispatchEventE(new object[] {"PRESS_SKILL_INFO_LordDetailEvent", e[1]});
		}
		
		private void _removeUnit1()
		{
			if(this._detailUnit1 != null) {
				this._detailUnit1.ClearEH("BACK_LordDetailEvent");
				this._detailUnit1.ClearEH("NEXT_LordDetailEvent");
				this._detailUnit1.ClearEH(LordDetailUnit.PRESS_RUNE_INFO);
				this._detailUnit1.ClearEH(LordDetailUnit.PRESS_RUNE_PLUS);
				this._detailUnit1.ClearEH(LordDetailUnit.PRESS_SKILL_INFO);
				this._detailUnit1.finalize();
				this._target.DetachMovie("unit1");
				this._detailUnit1 = null;
			}
		}
		
		private void _removeUnit2()
		{
			if(this._detailUnit2 != null) {
				this._detailUnit2.ClearEH("BACK_LordDetailEvent");
				this._detailUnit2.ClearEH("NEXT_LordDetailEvent");
				this._detailUnit2.ClearEH(LordDetailUnit.PRESS_RUNE_INFO);
				this._detailUnit2.ClearEH(LordDetailUnit.PRESS_RUNE_PLUS);
				this._detailUnit2.ClearEH(LordDetailUnit.PRESS_SKILL_INFO);
				this._detailUnit2.finalize();
				this._target.DetachMovie("unit2");
				this._detailUnit2 = null;
			}
		}
		
		public override void finalize ()
		{
			// The ENTER_FRAME handler is cleared first so that _moving cannot run against slots
			// being released.
			this.ClearEH(LwfEvent.ENTER_FRAME);
			this._removeUnit1();
			this._removeUnit2();
			
			this._btnArrowBack.ClearEH(SubButton.PRESS);
			this._btnArrowBack.finalize();
			this._btnArrowBack = null;
			
			this._btnArrowNext.ClearEH(SubButton.PRESS);
			this._btnArrowNext.finalize();
			this._btnArrowNext = null;
			
			this._target = null;
			this._lordDataArr = null;
			
			base.finalize ();
		}
		
		
	}
}
