/*
 * Shows the box at the top of the rune equip screen that holds an equipped sub-rune, reusing the
 * list unit's layout. init shows the movie and runs the base init only when rune data is given;
 * otherwise it hides the movie. In both cases it then rebuilds the press handler and clears the
 * selection. A press marks the unit selected and dispatches PRESS. The equip marker is never
 * updated by this unit.
 */
using LWF;
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 装備中ルーンユニット(ルーン装備のトップにあるサブルーンをセットしてあるボックスのユニット)
    /// </summary>
    internal class RuneEquipMainUnit : RuneEquipUnit
    {
        /// <summary>
        /// ルーンをセットしているかどうか
        /// </summary>
        private bool _hasRune;

        public RuneEquipMainUnit(LWF.Movie mc) : base(mc)
        {
        }

        public void init(RuneData runeData, bool isEnable, int index = 0, RuneEquipRuneScroll runeEquipRuneScroll = null)
        {
            if (runeData != null) {
                // ルーンデータがある場合
                mc.Visible = true;
                init(runeData, index, runeEquipRuneScroll);
            } else {
                // ルーンがない場合は空の状態にする
                mc.Visible = false;
            }

            // With null data the base init is skipped, so the rune artwork target is hidden here
            // rather than left showing the previous rune.
            _setHasRune(runeData != null);

            RuneEquipMainUnit self = this;
            // Existing press handlers are cleared first so repeated init calls do not stack
            // handlers; when isEnable is false the unit ends up with none.
            _btn.ClearEH(LwfButtonEvent.PRESS);

            if (isEnable) {
                // 有効ならタップ処理を追加
                _btn.AddEH(LwfButtonEvent.PRESS, () => {
                    self._onPress();
                });
            }

            // 「新！」は非表示
            _newMc.Visible = false;
            setSelect(false);
        }

        public override void setEquip(bool isEquip){
            // The argument is replaced with false, so rune data is left untouched and the repair
            // view always shows its non-equipped variant.
            isEquip = false;

            if(_repairView != null){
                _repairView.setEquip(isEquip);
            }
            if (_equipMc != null)
            {
                _updateEquipMcVisible();
            }
        }

        public bool hasRune()
        {
            return _hasRune;
        }

        public void clearUnit()
        {
            // Hides and empties the unit but leaves _hasRune as last set by init.
            mc.Visible = false;
            _runeTarget.DetachLWFObject("rune");
            setTxt("txt", string.Empty);
        }

        /// <summary>
        /// 装備しているかどうかの表示。下層移管の場合は上書き。
        /// </summary>
        protected override void _updateEquipMcVisible()
        {
            // not process override
        }

        private void _setHasRune(bool hasRune)
        {
            _hasRune = hasRune;
            _runeTarget.Visible = hasRune;
        }

        protected override string _getLinkageRepair()
        {
            return LINKAGE_REPAIR_RUNEMAIN;
        }

        /// <summary>
        /// タップ処理
        /// </summary>
        private void _onPress()
        {
            setSelect(true);
            DispatchE(PRESS);
        }

        public override void finalize()
        {
            base.finalize();
        }
    }
}
