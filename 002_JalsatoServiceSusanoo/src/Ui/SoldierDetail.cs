/*
 * Shows one soldier's details at a time and slides between neighbouring soldiers in a list. Two
 * slots, unit1 and unit2, hold SoldierDetailUnit instances under the masked target movie. A step
 * attaches the neighbour in the free slot 870 units to one side, then moves both slots over seven
 * frames on ENTER_FRAME. When the move ends, the unit left away from 0 is removed. The arrows and
 * the units' own BACK and NEXT events drive each step, and the arrows stay disabled while a slide
 * runs.
 */
using Jalsato;
using LWF;
using System;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class SoldierDetail : ViewBase
  {
    private string LINKAGE_UNIT = "_soldierDetail_detailView";
    /// <summary>
    /// Width of one slide: a next neighbour starts at +870 and a back neighbour at -870, relative
    /// to the shown unit at 0.
    /// </summary>
    private float NEXT_X = 870f;
    private float BACK_X = -870f;
    private SubButton _btnArrowBack;
    private SubButton _btnArrowNext;
    private Movie _scrollMaskSet;
    private Movie _target;
    private SoldierDetailUnit _detailUnit1;
    private SoldierDetailUnit _detailUnit2;
    /// <summary>
    /// Target x of each slot at the end of the current slide, and the per-frame step toward it.
    /// </summary>
    private float _goalX1;
    private float _goalX2;
    private float _moveX;
    /// <summary>
    /// Direction of the running slide. It is true when moving to the next soldier, which makes the
    /// units travel left.
    /// </summary>
    private bool _isNext;
    private ListEx<SoldierDetailData> _soldierDataArr;
    /// <summary>
    /// The unit resting at x 0. Its soldier name is the position looked up in _soldierDataArr.
    /// </summary>
    private SoldierDetailUnit _nowUnit;
    public SoldierDetail(Movie mc, float width, float height, bool isTablet)
      : base(mc)
    {
      this._btnArrowBack = new SubButton(this.mc.SearchMovieInstance("btnArrowBackSoldierDetail", true));
      this._btnArrowNext = new SubButton(this.mc.SearchMovieInstance("btnArrowNextSoldierDetail", true));
      this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
      this._target = this._scrollMaskSet.SearchMovieInstance("target", true);
    }
    public LWF.Point getMcPoint()
    {
      return new LWF.Point(-435f, -256f);
    }
    public void init(SoldierDetailData nowSoldierData, ListEx<SoldierDetailData> soldierDataArr)
    {
      this._soldierDataArr = soldierDataArr;
      // The ends of the list are found by name, so an arrow hides when the current soldier is
      // first or last. A one-entry list hides both arrows.
      bool isLeftLimit = nowSoldierData.SoldierName == this._soldierDataArr[0].SoldierName;
      bool isRightLimit = nowSoldierData.SoldierName == this._soldierDataArr[this._soldierDataArr.Length - 1].SoldierName;
      if (!isLeftLimit)
      {
        this._btnArrowBack.AddEH(SubButton.PRESS, (System.Action) (() => this._back()));
        this._btnArrowBack.init();
      }
      else
      {
        this._btnArrowBack.disable();
        this._btnArrowBack.setVisible(false);
      }
      if (!isRightLimit)
      {
        this._btnArrowNext.AddEH(SubButton.PRESS, (System.Action) (() => this._next()));
        this._btnArrowNext.init();
      }
      else
      {
        this._btnArrowNext.disable();
        this._btnArrowNext.setVisible(false);
      }
      // Unit1 is attached at x 0 without sliding. _nowUnit is read right after the call, so this
      // expects the attach callback to have run by then.
      this._addUnit(1f, 0.0f, nowSoldierData, false);
      this._nowUnit = this._detailUnit1;
      this.setX((float) this.getMcPoint().x);
      this.setY((float) this.getMcPoint().y);
    }
    private void _back()
    {
      // Does nothing at the start of the list, which also keeps num - 1 below from reaching -1.
      if (this._nowUnit.getSoldierName() == this._soldierDataArr[0].SoldierName)
        return;
      // Both arrows are cleared and hidden before the slide so no second step can begin mid-move;
      // _onMove restores them.
      this._btnArrowBack.ClearEH(SubButton.PRESS);
      this._btnArrowBack.disable();
      this._btnArrowBack.setVisible(false);
      this._btnArrowNext.ClearEH(SubButton.PRESS);
      this._btnArrowNext.disable();
      this._btnArrowNext.setVisible(false);
      int num = 0;
      int length = this._soldierDataArr.Length;
      // Finds the current index by name; with duplicate names the last match wins.
      for (int index = 0; index < length; ++index)
      {
        SoldierDetailData soldierDetailData = this._soldierDataArr[index];
        if (this._nowUnit.getSoldierName() == soldierDetailData.SoldierName)
          num = index;
      }
      SoldierDetailData soldierData = this._soldierDataArr[num - 1];
      this._isNext = false;
      // The new unit goes into whichever slot is free: unit2 if unit1 still holds the shown
      // soldier, otherwise unit1.
      if (this._detailUnit1 != null)
        this._addUnit(2f, this.BACK_X, soldierData, true);
      else
        this._addUnit(1f, this.BACK_X, soldierData, true);
    }
    private void _next()
    {
      // Mirror of _back: stops at the last entry, so num + 1 stays in range.
      if (this._nowUnit.getSoldierName() == this._soldierDataArr[this._soldierDataArr.Length - 1].SoldierName)
        return;
      this._btnArrowBack.ClearEH(SubButton.PRESS);
      this._btnArrowBack.disable();
      this._btnArrowBack.setVisible(false);
      this._btnArrowNext.ClearEH(SubButton.PRESS);
      this._btnArrowNext.disable();
      this._btnArrowNext.setVisible(false);
      int num = 0;
      int length = this._soldierDataArr.Length;
      for (int index = 0; index < length; ++index)
      {
        SoldierDetailData soldierDetailData = this._soldierDataArr[index];
        if (this._nowUnit.getSoldierName() == soldierDetailData.SoldierName)
          num = index;
      }
      SoldierDetailData soldierData = this._soldierDataArr[num + 1];
      this._isNext = true;
      if (this._detailUnit1 != null)
        this._addUnit(2f, this.NEXT_X, soldierData, true);
      else
        this._addUnit(1f, this.NEXT_X, soldierData, true);
    }
    private void _unitMove()
    {
      // The units move away from the side where the newcomer was placed. For next, the newcomer
      // sits at 870 and the offset is -870. The shown unit goes from 0 to -870 and the newcomer
      // from 870 to 0, at about -124.3 per frame.
      float num = this._isNext ? this.BACK_X : this.NEXT_X;
      // Both goals are read from the live slots, so both units must exist here. _addUnit calls
      // this only from the attach callback, after the new unit is stored.
      this._goalX1 = this._detailUnit1.getX() + num;
      this._goalX2 = this._detailUnit2.getX() + num;
      this._moveX = num / 7f;
      this.AddEH(LwfEvent.ENTER_FRAME, (System.Action) (() => this._moving()));
    }
    private void _moving()
    {
      // Both slots move by the same step, so testing unit1 alone tells when the slide is done.
      this._detailUnit1.setX(this._detailUnit1.getX() + this._moveX);
      this._detailUnit2.setX(this._detailUnit2.getX() + this._moveX);
      if (this._isNext)
      {
        // Moving left, the slide continues while unit1 is still right of its goal. Once at or past
        // it, both units snap to their exact goals so float drift cannot leave either off by a
        // fraction.
        if ((double) this._detailUnit1.getX() > (double) this._goalX1)
          return;
        this._detailUnit1.setX(this._goalX1);
        this._detailUnit2.setX(this._goalX2);
        this._onMove();
      }
      else
      {
        if ((double) this._detailUnit1.getX() < (double) this._goalX1)
          return;
        this._detailUnit1.setX(this._goalX1);
        this._detailUnit2.setX(this._goalX2);
        this._onMove();
      }
    }
    private void _onMove()
    {
      this.ClearEH(LwfEvent.ENTER_FRAME);
      // Because the goals are snapped, one slot sits at exactly 0 and the other at ±870, and the
      // off-centre one is removed. Example: next from unit1 leaves unit1 at -870, so unit1 goes,
      // unit2 becomes current and slot 1 is free for the following step.
      if ((double) this._detailUnit1.getX() != 0.0)
      {
        this._removeUnit1();
        this._nowUnit = this._detailUnit2;
      }
      else if ((double) this._detailUnit2.getX() != 0.0)
      {
        this._removeUnit2();
        this._nowUnit = this._detailUnit1;
      }
      if (this._nowUnit.getSoldierName() != this._soldierDataArr[0].SoldierName)
      {
        this._btnArrowBack.AddEH(SubButton.PRESS, (System.Action) (() => this._back()));
        this._btnArrowBack.enable();
        this._btnArrowBack.setVisible(true);
      }
      else
      {
        this._btnArrowBack.ClearEH(SubButton.PRESS);
        this._btnArrowBack.disable();
        this._btnArrowBack.setVisible(false);
      }
      if (this._nowUnit.getSoldierName() != this._soldierDataArr[this._soldierDataArr.Length - 1].SoldierName)
      {
        this._btnArrowNext.AddEH(SubButton.PRESS, (System.Action) (() => this._next()));
        this._btnArrowNext.enable();
        this._btnArrowNext.setVisible(true);
      }
      else
      {
        this._btnArrowNext.ClearEH(SubButton.PRESS);
        this._btnArrowNext.disable();
        this._btnArrowNext.setVisible(false);
      }
    }
    private void _addUnit(float num, float xx, SoldierDetailData soldierData, bool isMove = true)
    {
      // The limits are computed for the incoming soldier and handed to its unit, not taken from
      // the unit being replaced.
      bool isLeftLimit = soldierData.SoldierName == this._soldierDataArr[0].SoldierName;
      bool isRightLimit = soldierData.SoldierName == this._soldierDataArr[this._soldierDataArr.Length - 1].SoldierName;
      if ((double) num == 1.0)
        this._target.AttachMovie(this.LINKAGE_UNIT, "unit1", -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
        {
          this._detailUnit1 = new SoldierDetailUnit(a, isLeftLimit, isRightLimit);
          this._detailUnit1.AddEH(SoldierDetailEvent.BACK, (System.Action) (() => this._back()));
          this._detailUnit1.AddEH(SoldierDetailEvent.NEXT, (System.Action) (() => this._next()));
          this._detailUnit1.init(soldierData.SoldierName, soldierData.SoldierJName, soldierData.LvNum, soldierData.NumNowDamage, soldierData.NumMaxDamage, soldierData.NumNowHP, soldierData.NumMaxHP, soldierData.NumNowPrice, soldierData.NumMaxPrice, soldierData.Priority, soldierData.DamageType, soldierData.AttackType, soldierData.MoveType, soldierData.NumSpace, soldierData.MakingTime, soldierData.Exp);
          this._detailUnit1.setX(xx);
          // Only init passes isMove false; every other attach starts the slide once the unit
          // exists.
          if (!isMove)
            return;
          this._unitMove();
        }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
      else
        this._target.AttachMovie(this.LINKAGE_UNIT, "unit2", -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
        {
          this._detailUnit2 = new SoldierDetailUnit(a, isLeftLimit, isRightLimit);
          this._detailUnit2.AddEH(SoldierDetailEvent.BACK, (System.Action) (() => this._back()));
          this._detailUnit2.AddEH(SoldierDetailEvent.NEXT, (System.Action) (() => this._next()));
          this._detailUnit2.init(soldierData.SoldierName, soldierData.SoldierJName, soldierData.LvNum, soldierData.NumNowDamage, soldierData.NumMaxDamage, soldierData.NumNowHP, soldierData.NumMaxHP, soldierData.NumNowPrice, soldierData.NumMaxPrice, soldierData.Priority, soldierData.DamageType, soldierData.AttackType, soldierData.MoveType, soldierData.NumSpace, soldierData.MakingTime, soldierData.Exp);
          this._detailUnit2.setX(xx);
          if (!isMove)
            return;
          this._unitMove();
        }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
    }
    private void _removeUnit1()
    {
      // Returns at once on an empty slot, so finalize can call both removers unconditionally.
      if (this._detailUnit1 == null)
        return;
      // Handlers are cleared and the unit is finalized before its movie is detached by the slot
      // name.
      this._detailUnit1.ClearEH(SoldierDetailEvent.BACK);
      this._detailUnit1.ClearEH(SoldierDetailEvent.NEXT);
      this._detailUnit1.finalize();
      this._target.DetachMovie("unit1");
      this._detailUnit1 = (SoldierDetailUnit) null;
    }
    private void _removeUnit2()
    {
      if (this._detailUnit2 == null)
        return;
      this._detailUnit2.ClearEH(SoldierDetailEvent.BACK);
      this._detailUnit2.ClearEH(SoldierDetailEvent.NEXT);
      this._detailUnit2.finalize();
      this._target.DetachMovie("unit2");
      this._detailUnit2 = (SoldierDetailUnit) null;
    }
    public override void finalize()
    {
      // Stops any running slide first, so _moving cannot touch the units removed below.
      this.ClearEH(LwfEvent.ENTER_FRAME);
      this._removeUnit1();
      this._removeUnit2();
      this._btnArrowBack.ClearEH(SubButton.PRESS);
      this._btnArrowBack.finalize();
      this._btnArrowBack = (SubButton) null;
      this._btnArrowNext.ClearEH(SubButton.PRESS);
      this._btnArrowNext.finalize();
      this._btnArrowNext = (SubButton) null;
      this._target = (Movie) null;
      this._scrollMaskSet = (Movie) null;
      this._soldierDataArr = (ListEx<SoldierDetailData>) null;
      base.finalize();
    }
  }
}
