/*
 * Builds one row of three skill-effect slots for a unit level. init fills each slot from
 * effectDataArr. A selected effect becomes a static PaperUnitSkillEdit card, and any other becomes
 * a BtnUnitSkillEdit, whose object and slot movie go into separate lists for callers. A disabled
 * row gets a DisableSheetSkillEdit laid over it, and the new marker and background frame follow
 * isNew. finalize finalizes and detaches the attached children by their slot-indexed names before
 * releasing the slot movies.
 */
using Jalsato;
using LWF;
using System;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class UnitScrollSkillEdit : ViewBase
  {
    private DisableSheetSkillEdit _disableSheet;
    private Movie _target1;
    private Movie _target2;
    private Movie _target3;
    /// <summary>
    /// The three slot movies in order. Slot i receives children named with that index, such as
    /// paper0 or btn2.
    /// </summary>
    private ListEx<Movie> _targetArr;
    /// <summary>
    /// Slot movies that received a button, in attach order; getTargetArr returns this list.
    /// </summary>
    private ListEx<Movie> _btnTargetArr;
    private ListEx<PaperUnitSkillEdit> _paparArr;
    private ListEx<BtnUnitSkillEdit> _btnArr;
    private Movie _newMc;
    private NumDigit3 _numLv;
    private Movie _bg;
    private bool _isDisable;
    private string LINKAGE_DISABLE_SHEET;
    private string LINKAGE_PAPER;
    private string LINKAGE_BTN;
    public UnitScrollSkillEdit(Movie mc)
      : base(mc)
    {
      this.LINKAGE_DISABLE_SHEET = "_skillEdit__sita__skillUnit_disableSheet";
      this.LINKAGE_PAPER = "_skillEdit__sita__skillUnit_paperUnit";
      this.LINKAGE_BTN = "_skillEdit__sita__skillUnit_btnUnit";
      this._target1 = this.mc.SearchMovieInstance("target1", true);
      this._target2 = this.mc.SearchMovieInstance("target2", true);
      this._target3 = this.mc.SearchMovieInstance("target3", true);
      this._targetArr = new ListEx<Movie>() { (Movie) this._target1, (Movie) this._target2, (Movie) this._target3 };
      this._newMc = this.mc.SearchMovieInstance("newMc", true);
      this._numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
      this._bg = this.mc.SearchMovieInstance("bg", true);
    }
    public void init(int numLv, bool isDisable, bool isNew, ListEx<EffectData> effectDataArr)
    {
      this._isDisable = isDisable;
      this._newMc.Visible = isNew;
      this._numLv.setNum(numLv);
      // The background shows its new frame when isNew and def otherwise. The marker's visibility
      // carries the same flag, and getIsNew reads it back.
      this._bg.GotoAndStop(isNew ? "new" : "def");
      if (this._isDisable)
        this.mc.AttachMovie(this.LINKAGE_DISABLE_SHEET, "disableSheet", -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
        {
          this._disableSheet = new DisableSheetSkillEdit(a);
          this._disableSheet.init(numLv);
        }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
      this._btnTargetArr = new ListEx<Movie>();
      this._paparArr = new ListEx<PaperUnitSkillEdit>();
      this._btnArr = new ListEx<BtnUnitSkillEdit>();
      // effectDataArr must hold at least three entries; only the first three are used.
      for (int index = 0; index < 3; ++index)
      {
        // effectData is declared inside the loop, so each attach callback captures its own entry
        // rather than the last one.
        EffectData effectData = effectDataArr[index];
        Movie target = this._targetArr[index];
        // Example: selected flags true, false, false put paper0 in target1 and btn1, btn2 in
        // target2 and target3. _btnArr then ends with two buttons and _btnTargetArr with target2
        // and target3.
        if (effectData.IsSelected)
        {
          target.AttachMovie(this.LINKAGE_PAPER, "paper" + (object) index, -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
          {
            PaperUnitSkillEdit unitSkillEdit = new PaperUnitSkillEdit(a);
            unitSkillEdit.init(effectData.SkillEffectStr, effectData.PlusNum, effectData.IsPercent, effectData.NeedSkillPoint, effectData.IsSelected);
            this._paparArr.Add(unitSkillEdit);
          }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
        }
        else
        {
          target.AttachMovie(this.LINKAGE_BTN, "btn" + (object) index, -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
          {
            BtnUnitSkillEdit btnUnitSkillEdit = new BtnUnitSkillEdit(a);
            btnUnitSkillEdit.init(effectData);
            this._btnArr.Add(btnUnitSkillEdit);
          }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
          // The slot is added right after the attach call, while the button is added in its
          // callback. The two lists therefore line up index for index when the callbacks run in
          // call order.
          this._btnTargetArr.Add(target);
        }
      }
    }
    /// <summary>
    /// Attaches a card to every slot regardless of selection and replaces _paparArr. Unselected
    /// effects show the card's overlay.
    /// </summary>
    private void _addPaper(ListEx<EffectData> effectDataArr)
    {
      this._paparArr = new ListEx<PaperUnitSkillEdit>();
      for (int index = 0; index < 3; ++index)
      {
        EffectData effectData = effectDataArr[index];
        Movie target = this._targetArr[index];
        target.AttachMovie(this.LINKAGE_PAPER, "paper" + (object) index, -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
        {
          PaperUnitSkillEdit unitSkillEdit = new PaperUnitSkillEdit(a);
          unitSkillEdit.init(effectData.SkillEffectStr, effectData.PlusNum, effectData.IsPercent, effectData.NeedSkillPoint, effectData.IsSelected);
          this._paparArr.Add(unitSkillEdit);
        }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
      }
    }
    /// <summary>
    /// Attaches a button to every slot regardless of selection and replaces _btnArr; _btnTargetArr
    /// is left as it was.
    /// </summary>
    private void _addBtnUnit(ListEx<EffectData> effectDataArr)
    {
      this._btnArr = new ListEx<BtnUnitSkillEdit>();
      for (int index = 0; index < 3; ++index)
      {
        EffectData effectData = effectDataArr[index];
        Movie target = this._targetArr[index];
        target.AttachMovie(this.LINKAGE_BTN, "btn" + (object) index, -1, false, (System.Action<Movie>) null, (System.Action<Movie>) (a =>
        {
          BtnUnitSkillEdit btnUnitSkillEdit = new BtnUnitSkillEdit(a);
          btnUnitSkillEdit.init(effectData);
          this._btnArr.Add(btnUnitSkillEdit);
        }), (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null, (System.Action<Movie>) null);
      }
    }
    public bool getIsNew()
    {
      // The new state lives only in the marker's visibility, so setIsNew and getIsNew share it
      // without a separate field.
      return this._newMc.Visible;
    }
    public void setIsNew(bool boo)
    {
      this._newMc.Visible = boo;
    }
    public bool getIsDisable()
    {
      return this._isDisable;
    }
    public ListEx<BtnUnitSkillEdit> getBtnArr()
    {
      return this._btnArr;
    }
    public ListEx<Movie> getTargetArr()
    {
      return this._btnTargetArr;
    }
    public override void finalize()
    {
      // Stops the background animation before dropping the reference.
      this._bg.Stop();
      this._bg = (Movie) null;
      if (this._btnArr != null)
      {
        int length = this._btnArr.Length;
        for (int index = 0; index < length; ++index)
        {
          BtnUnitSkillEdit btnUnitSkillEdit = this._btnArr[index];
          btnUnitSkillEdit.finalize();
          btnUnitSkillEdit = (BtnUnitSkillEdit) null;
        }
        // Children are detached by their slot-indexed names, one name tried on each of the three
        // slots.
        for (int index = 0; index < this._targetArr.Length; ++index)
          this._targetArr[index].DetachMovie("btn" + (object) index);
        this._btnArr = (ListEx<BtnUnitSkillEdit>) null;
      }
      if (this._paparArr != null)
      {
        int length = this._paparArr.Length;
        for (int index = 0; index < length; ++index)
        {
          PaperUnitSkillEdit unitSkillEdit = this._paparArr[index];
          unitSkillEdit.finalize();
          unitSkillEdit = (PaperUnitSkillEdit) null;
        }
        for (int index = 0; index < this._targetArr.Length; ++index)
          this._targetArr[index].DetachMovie("paper" + (object) index);
        this._paparArr = (ListEx<PaperUnitSkillEdit>) null;
      }
      // The slot movies are released only after both detach loops, which still read _targetArr.
      this._target1 = (Movie) null;
      this._target2 = (Movie) null;
      this._target3 = (Movie) null;
      this._targetArr = (ListEx<Movie>) null;
      // The sheet exists only when init ran with isDisable and its attach callback fired.
      if (this._disableSheet != null)
      {
        this._disableSheet.finalize();
        this.mc.DetachMovie("disableSheet");
        this._disableSheet = (DisableSheetSkillEdit) null;
      }
      this._newMc = (Movie) null;
      this._numLv.finalize();
      this._numLv = (NumDigit3) null;
      base.finalize();
    }
  }
}
