/*
 * Builds a battle unit-selector button that shows a unit's remaining count and cost. A lord
 * variant turns into a skill button once its count reaches zero. init must run before everything
 * else: it fills the display from SoldierData and attaches the hidden skillWait, effectWait and
 * skillEnd overlays that later calls toggle. minusCharaNum and plusCharaNum write the count back
 * into the shared SoldierData. At zero, a normal unit gets a shadow and is disabled, while a lord
 * starts a charge gauge. When setSkillGauge reports full, the gauge is removed, a charge effect
 * fades in, and the skill button appears with _isEnableSkill set; endSkill takes it away again.
 * GaugeLordSkillCharge only forwards values to its GaugeBar.
 */
using System;
using LWF;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{
    // 領主かスキルのアイコンも含めて
    internal class BtnChara : ViewBase
    {
        private LWF.Movie _btnMc;
        private LWF.Button _btn;
        private NumDigit3 _numChara;
        private LWF.Movie _chara;
        private LWF.Movie _frame;
        private NumDigit3 _numCost;

        private SoldierData _soldierData;
        private bool _isSelected;
        /// <summary>
        /// Set when the count reaches zero; it blocks setEnable and further decrements until
        /// plusCharaNum raises the count again.
        /// </summary>
        private bool _isZero;
        private bool _isEnable;

        // 領主か判定
        private bool _isLord;
        private LWF.Movie _targetBtn;
        private LWF.Movie _targetGauge;
        private LWF.Movie _btnSkill;
        private float _numSkillGauge;
        private LWF.Movie _targetEffect;
        private GaugeLordSkillCharge _gaugeSkill;
        private LWF.Movie _effectCharge;
        private bool _isEnableSkill;

        private string LINKAGE_GAGESKILL = "_battleCharaSelector__btnChara__lord_gageLordSkillCharge";
        private string LINKAGE_BTNSKILL = "_battleCharaSelector__btnChara__lord_btnSkill";
        private string LINKAGE_EFFECTCHARGE = "_battleCharaSelector__btnChara__lord_effectSkillCharge";
        private string LINKAGE_SKILL_WAIT = "_battleCharaSelector__btnChara__lord_skillWait";
        private string LINKAGE_EFFECT_WAIT = "_battleCharaSelector__btnChara__lord_effectSkillWait";
        private string LINKAGE_SKILL_END = "_battleCharaSelector__btnChara__lord_skillEnd";
        private string LINKAGE_SHADOW = "_battleCharaSelector__btnChara_btnCharaShadow";

        /// <summary>
        /// Filled only for lords, by looking up the soldier name in MasterFieldObject.
        /// </summary>
        public uint FieldObjectId;

        // スキル待機の演出をした後
        public bool isSkillWait;

        // キャラもタップし、ゲージも満タンで、スキル発動できる時
        public bool isSkillFinish;

        // 領主やスキルが死亡したら
        private bool isDead;

        public BtnChara(LWF.Movie mc)
            : base(mc)
        {
            _btnMc = (LWF.Movie)this.mc.SearchMovieInstance("btnMc", true);
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _numChara = new NumDigit3((LWF.Movie)this.mc.SearchMovieInstance("numChara", true));
            _chara = (LWF.Movie)this.mc.SearchMovieInstance("chara", true);
            _frame = (LWF.Movie)this.mc.SearchMovieInstance("frame", true);
            _numCost = new NumDigit3((LWF.Movie)this.mc.SearchMovieInstance("numCost", true));
            _targetBtn = (LWF.Movie)this.mc.SearchMovieInstance("targetBtn", true);
            _targetEffect = (LWF.Movie)this.mc.SearchMovieInstance("targetEffect", true);
            _targetGauge = (LWF.Movie)this.mc.SearchMovieInstance("targetGage", true);
        }

        public void init(SoldierData soldierData, bool isLord, string unionFlagName = "free_1")
        {
            _soldierData = soldierData;

            _numChara.setNum(_soldierData.getNum());
            // A union gate picks its frame by name plus flag, so with the default flag it goes to
            // "unionGate_free_1".
            if (_soldierData.getName() != "unionGate")
            {
                _chara.GotoAndStop(_soldierData.getName());
            }
            else
            {
                _chara.GotoAndStop(_soldierData.getName() + "_" + unionFlagName);
            }
            _numCost.setNum(_soldierData.getCost());
            _isSelected = false;
            _isLord = isLord;
            if (!_isLord)
            {
                _frame.GotoAndStop("off");
            }
            else
            {
                // Lords use the _lord frame labels and hide the unit count.
                _frame.GotoAndStop("off_lord");
                _numChara.setVisible(false);
                FieldObjectId = MasterFieldObject.GetIdByName(_soldierData.getName());
            }
            _isZero = false;
            _isEnableSkill = false;
            _isEnable = true;
            // Overlays are attached once here and only made visible later, so the Show and Hide
            // methods can assume they exist.
            _targetBtn.AttachMovie(LINKAGE_SKILL_WAIT, "skillWait");
            _targetBtn.GetAttachedMovie("skillWait").SetVisible(false);
            mc.AttachMovie(LINKAGE_EFFECT_WAIT, "effectWait");
            mc.GetAttachedMovie("effectWait").SetVisible(false);
            _targetBtn.AttachMovie(LINKAGE_SKILL_END, "skillEnd");
            _targetBtn.GetAttachedMovie("skillEnd").SetVisible(false);
        }

        /// <summary>
        /// Passing true shows the "off" frame and clears _isSelected; passing false shows the "on"
        /// frame and sets it. The call is ignored while the count is zero.
        /// </summary>
        public void setEnable(bool boo)
        {
            if (_isZero) return;
            if (boo)
            {
                _isSelected = false;
                if (!_isLord)
                {
                    _frame.GotoAndStop("off");
                }
                else
                {
                    _frame.GotoAndStop("off_lord");
                }

            }
            else
            {
                _isSelected = true;
                if (!_isLord)
                {
                    _frame.GotoAndStop("on");
                }
                else
                {
                    _frame.GotoAndStop("on_lord");
                }
            }
        }

        public SizeData getBtnSize()
        {
            // Bounds are in the parent's coordinates, from this movie's and the button movie's
            // offsets plus the scaled button size; with mc.x 100, _btnMc.x 10, width 80 and scaleX
            // 0.5, this gives left 110 and right 150.
            float leftSize = mc.x + _btnMc.x;
            float rightSize = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
            float upSize = mc.y + _btnMc.y;
            float downSize = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
            SizeData sizeData = new SizeData(leftSize, rightSize, upSize, downSize);
            return sizeData;
        }

        public float getWidth()
        {
            return _btn.width * _btnMc.scaleX;
        }

        public int getUnitNumber()
        {
            return _soldierData.getNum();
        }

        public void minusCharaNum()
        {
            if (_isZero) return;

            // The change is written back into the SoldierData object, so other holders of it see
            // the new count.
            int num = _soldierData.getNum();
            num -= 1;
            _soldierData.setNum(num);
            _numChara.setNum(num);

            // For example, a count of 1 becomes 0 here; a normal unit is shadowed and disabled,
            // but a lord stays enabled and starts charging.
            if (num <= 0)
            {
                _isZero = true;
                if (!_isLord)
                {
                    // 普通の部隊ならば
                    _frame.GotoAndStop("off");
                    mc.AttachMovie(LINKAGE_SHADOW, "charaShadow");
                    _isEnable = false;
                }
                else
                {
                    _frame.GotoAndStop("off_lord");
                    // 領主の場合はスキルのチャージを開始する
                    _startChargeSkill();
                }
            }
        }

        public void plusCharaNum()
        {
            // There is no upper guard; leaving zero re-enables only normal units, and a lord's
            // charge state is left as it is.
            int num = _soldierData.getNum();
            num += 1;
            _soldierData.setNum(num);
            _numChara.setNum(num);
            if (_isZero)
            {
                // 0なら有効にする
                if (!_isLord)
                {
                    mc.DetachMovie("charaShadow");
                    _isEnable = true;
                }
                _isZero = false;
            }
        }

        public void ShowSkillWait()
        {
            // Guarded by isSkillWait, so repeated calls do not reset anything.
            if (isSkillWait) return;
            _targetBtn.GetAttachedMovie("skillWait").SetVisible(true);
            mc.GetAttachedMovie("effectWait").SetVisible(true);
            isSkillWait = true;
        }

        public void HideSkillWait()
        {
            // Once the skill is finished, the wait overlays stay as they are.
            if (isSkillFinish) return;
            _targetBtn.GetAttachedMovie("skillWait").SetVisible(false);
            mc.GetAttachedMovie("effectWait").SetVisible(false);
            isSkillWait = false;
        }

        public void ShowSkillFinish()
        {
            if (isSkillFinish) return;
            // HideSkillWait runs before isSkillFinish is set; in the reverse order its guard would
            // return early and leave the wait overlays visible.
            HideSkillWait();
            _targetBtn.GetAttachedMovie("skillEnd").SetVisible(true);
            isSkillFinish = true;
        }

        public void HideSkillFinish()
        {
            // Only the overlay is hidden; isSkillFinish stays true.
            _targetBtn.GetAttachedMovie("skillEnd").SetVisible(false);
        }

        // 領主が死亡したら or スキルが死亡したら
        public void Dead()
        {
            // Only records the state for IsDead; the display does not change.
            isDead = true;
        }

        public bool IsDead()
        {
            return isDead;
        }

        public void setDisable()
        {
            if (_isLord)
            {
                _frame.GotoAndStop("off_lord");
            }
            else
            {
                _frame.GotoAndStop("off");
            }
            // The shadow is attached whatever the current state, unlike minusCharaNum, which does
            // it only for normal units.
            mc.AttachMovie(LINKAGE_SHADOW, "charaShadow");
            _isEnable = false;
        }

        public void setBackEnable()
        {
            // The detach is guarded because the shadow exists only after setDisable or a normal
            // unit's count reaches zero.
            if (mc["charaShadow"] != null) mc.DetachMovie("charaShadow");
            if (!_isLord)
            {
                // 普通の部隊ならば
                _frame.GotoAndStop("off");
            }
            else
            {
                _frame.GotoAndStop("off_lord");
            }
            _isEnable = true;
        }

        public bool getIsEnable()
        {
            return _isEnable;
        }

        public bool getIsLord()
        {
            return _isLord;
        }

        ////////////////////
        // SKILL GAUGE
        ////////////////////

        private void _startChargeSkill()
        {
            // The gauge takes the place of the hidden count; it starts at 0 of 100 once the attach
            // callback runs.
            _numChara.setVisible(false);
            _targetGauge.AttachMovie(LINKAGE_GAGESKILL, "gaugeSkill", -1, false, (Action<Movie>)null, new Action<Movie>((a) =>
            {
                _gaugeSkill = new GaugeLordSkillCharge(a);
                _numSkillGauge = 0;
                _gaugeSkill.setParam((int)_numSkillGauge, 100);
            }));
        }

        // スキルのチャージゲージの数値更新
        public void setSkillGauge(float currentNum, float maxNum)
        {
            // Does nothing before the gauge exists and after the charge has completed, because
            // _onChargeSkill sets _gaugeSkill to null; a full gauge therefore triggers the finish
            // only once.
            if (_gaugeSkill != null)
            {
                _gaugeSkill.setParam(currentNum, maxNum);
                if (currentNum >= maxNum)
                {
                    _onChargeSkill();
                }
            }
        }

        // スキルのチャージ終わり
        private void _onChargeSkill()
        {
            // Removes every ENTER_FRAME handler on this view before the gauge is torn down.
            ClearEH(LwfEvent.ENTER_FRAME);
            _gaugeSkill.finalize();
            _targetGauge.DetachMovie("gaugeSkill");
            _gaugeSkill = null;
            mc.AttachMovie(LINKAGE_EFFECTCHARGE, "effectOnCharge", -1, false, (Action<Movie>)null, new Action<Movie>((a) =>
            {
                _effectCharge = a;
                _effectCharge.alpha = 0;
                // The charge effect fades from alpha 0 to 0.9 over 5 tween units; only then does
                // _showSkillBtn remove it and show the skill button.
                TweenLWF.Tween tween = TweenLWF.LWFTween.AddTween(_effectCharge).Alpha(0.9f).Duration(5).OnComplete(delegate(Movie __)
                {
                    _showSkillBtn();
                }).Start();
            }));
        }

        // ゲージが満タンでチャージ開始ので、扇形のエフェクトを消さないといけない。
        public void HideSkillEffect()
        {
            // Checks that btnSkill exists, since it is attached only after a charge finishes and
            // is detached by endSkill.
            if (_targetBtn != null && _targetBtn.GetAttachedMovie("btnSkill") != null)
            {
                _targetBtn.GetAttachedMovie("btnSkill").SetVisible(false);
            }
        }

        // スキル発動出来なくなったので、扇形のエフェクトを再表示させる。
        public void ShowSkillEffect()
        {
            if (_targetBtn != null && _targetBtn.GetAttachedMovie("btnSkill") != null)
            {
                _targetBtn.GetAttachedMovie("btnSkill").SetVisible(true);
            }
        }

        // スキル発動済みでなければ技ボタンを隠す
        public void HideSkillBtn()
        {
            // This hides the whole _targetBtn container, which also holds the skillWait and
            // skillEnd overlays.
            if (_targetBtn != null && !isSkillFinish)
            {
                _targetBtn.SetVisible(false);
            }
        }

        // 技ボタンを表示させる
        private void _showSkillBtn()
        {
            mc.DetachMovie("effectOnCharge");
            _effectCharge = null;
            _targetBtn.AttachMovie(LINKAGE_BTNSKILL, "btnSkill", -1, false, (Action<Movie>)null, new Action<Movie>((a)=>
            {
                _btnSkill = a;
            }));
            // Set after the attach call, and read by getIsEnableSkill and endSkill's guard.
            _isEnableSkill = true;
        }

        public SoldierData getSoldierData()
        {
            return _soldierData;
        }

        public bool getIsZero()
        {
            return _isZero;
        }

        public bool getIsEnableSkill()
        {
            return _isEnableSkill;
        }

        // 効果を発動させた後の再チャージするやつ
        public void endSkill()
        {
            // Works only while the skill button is up, so a second call has no effect.
            if (!_isEnableSkill) return;
            _isEnableSkill = false;
            _targetBtn.DetachMovie("btnSkill");
            _btnSkill = null;
            mc.AttachMovie(LINKAGE_EFFECTCHARGE, "effectOnCharge", -1, false, (Action<Movie>)null, new Action<Movie>((a) =>
            {
                _effectCharge = a;
                _effectCharge.alpha = 0;
                // Plays the charge effect from alpha 0 to 1 over 4 tween units, then detaches it.
                TweenLWF.Tween tween = TweenLWF.LWFTween.AddTween(_effectCharge).Alpha(1).Duration(4).OnComplete(delegate(Movie __)
                {
                    mc.DetachMovie("effectOnCharge");
                    _effectCharge = null;
                }).Start();
            }));
        }

        public override void finalize()
        {
            _btn = null;
            _btnMc = null;
            _frame.Stop();
            _frame = null;
            _numChara.finalize();
            _numChara = null;
            _numCost.finalize();
            _numCost = null;
            _soldierData = null;
            _chara.Stop();
            _chara = null;
            // The shadow, gauge, charge effect and skill button are each optional, so each is
            // checked before it is detached.
            if (mc["charaShadow"] != null)
            {
                mc.DetachMovie("charaShadow");
            }
            ClearEH(LwfEvent.ENTER_FRAME);
            if (_gaugeSkill != null)
            {
                _gaugeSkill.finalize();
                _targetGauge.DetachMovie("gaugeSkill");
                _gaugeSkill = null;
            }
            if (_effectCharge != null)
            {
                mc.DetachMovie("effectOnCharge");
                _effectCharge = null;
            }
            if (_btnSkill != null)
            {
                _targetBtn.DetachMovie("btnSkill");
                _btnSkill = null;
            }
            _targetBtn = null;
            _targetEffect = null;
            _targetGauge = null;
            base.finalize();
        }
    }

    /// <summary>
    /// Holds the "gageBar" GaugeBar and passes current and maximum values through to it.
    /// </summary>
    internal class GaugeLordSkillCharge : ViewBase
    {
        private GaugeBar _gaugeBar;

        public GaugeLordSkillCharge(LWF.Movie mc)
            : base(mc)
        {
            _gaugeBar = new GaugeBar((LWF.Movie)this.mc.SearchMovieInstance("gageBar", true));
        }
        public void setParam(float currentNum, float maxNum)
        {
            _gaugeBar.setParam(currentNum, maxNum);
        }

        public override void finalize()
        {
            _gaugeBar.finalize();
            _gaugeBar = null;
            base.finalize();
        }
    }
}
