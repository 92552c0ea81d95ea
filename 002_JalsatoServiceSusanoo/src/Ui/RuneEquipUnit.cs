/*
 * Displays one rune in the rune list: usable and maximum counts, artwork, name, a selection flash,
 * a new icon, an equipped marker and a broken-rune repair countdown. init must run before the
 * members that read the rune data it stores. init also attaches two child movies, and their
 * callbacks fill _repairView and _equipMc later, so both can be null before then. Each update of
 * the repair movie calls _updateRepair, which polls the user data for the remaining repair time. A
 * zero time is flagged and handled on the following update, which restores the usable count and
 * hides the repair view.
 */
using System;
using LWF;
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// ルーン一覧内のルーン情報を表示するためのユニット
    /// </summary>
    internal class RuneEquipUnit : ViewBase, IComparable
    {
        /// <summary>
        /// Event name dispatched by RuneEquipMainUnit's press handler.
        /// </summary>
        public static string PRESS = "PRESS_RUNE_EQUIP_UNIT";

        /// <summary>
        /// ボタンのMC
        /// </summary>
        protected LWF.Movie _btnMc;
        /// <summary>
        /// 装備しているかどうか
        /// </summary>
        protected LWF.Movie _equipMc;
        /// <summary>
        /// ボタン
        /// </summary>
        protected LWF.Button _btn;
        /// <summary>
        /// 折れた時表示するMAX値
        /// </summary>
        protected NumDigit3 _maxNum;
        /// <summary>
        /// MAX値の位置操作配列
        /// </summary>
        private ListEx<int> _xArr;
        /// <summary>
        /// 折れた時表示する現在値
        /// </summary>
        protected NumDigit3 _nowNum;
        /// <summary>
        /// ルーン本体mc
        /// </summary>
        protected LWF.Movie _runeTarget;
        /// <summary>
        /// 点滅mc
        /// </summary>
        protected LWF.Movie _flash;
        /// <summary>
        /// NEWアイコンのmc
        /// </summary>
        protected LWF.Movie _newMc;

        /// <summary>
        /// 折れてもルーンを回復できるエフェクトのルーンユニット(装備ルーンユニットの場合は表示無し)
        /// </summary>
        protected RepairViewRuneEquipUnit _repairView;

        protected string LINKAGE_REPAIR_EQUIP = "_runeRuneScroll__runeEquipUnit_equipView";
        protected string LINKAGE_REPAIR_RUNEMAIN = "_runeEquipMain__runeEquipUnit_repairView";
        private string LINKAGE_REPAIR_RUNESCROLL = "_runeRuneScroll__runeEquipUnit_repairView";
        
        /// <summary>
        /// インデックス
        /// </summary>
        private int _index;
        /// <summary>
        /// ルーン一覧
        /// </summary>
        public RuneEquipRuneScroll _runeEquipRuneScroll;

        /// <summary>
        /// ルーンデータ
        /// </summary>
        private RuneData _runeData;
        /// <summary>
        /// 選択されているかどうか
        /// </summary>
        private bool _isSelect;
        /// <summary>
        /// 折れから回復したかどうかの有効フラグ
        /// </summary>
        private bool _isRepaired;
        /// <summary>
        /// 折れ時から残りの修復時間が進んでいるかを判定するための保存時間
        /// </summary>
        private int _prevRepairTime;

        public RuneEquipUnit(LWF.Movie mc) : base(mc)
        {
            {
                // Offsets added to the now-count x position to place the max count, indexed by the
                // digit count of the usable count; counts of one to three digits use entries 1 to
                // 3.
                ListEx<int> tmp = new ListEx<int>();
                tmp.Add(8);
                tmp.Add(22);
                tmp.Add(34);
                tmp.Add(46);
                _xArr = tmp;
            }

            _btnMc = this.mc.SearchMovieInstance("btnMc", true);
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _maxNum = new NumDigit3(this.mc.SearchMovieInstance("maxNum", true));
            _nowNum = new NumDigit3(this.mc.SearchMovieInstance("nowNum", true));
            _runeTarget = this.mc.SearchMovieInstance("runeTarget", true);
            _flash = this.mc.SearchMovieInstance("flash", true);
            _newMc = this.mc.SearchMovieInstance("newMc", true);
        }

        public int CompareTo(object obj) {
            // Falls back to ID_D ordering when the unit belongs to no scroll.
            var condition = RuneSortCondition.Condition.ID_D;
            if(_runeEquipRuneScroll != null){
                condition = _runeEquipRuneScroll.GetSortCondition();
            }
            RuneEquipUnit tar = (RuneEquipUnit)obj;
            // Delegates to GetSortOffset on this unit's rune data, passing both runes and the
            // condition; the cast throws if obj is not a RuneEquipUnit.
            return this.getRuneData().GetSortOffset(getRuneData(), tar.getRuneData (), condition);
        }

        public int getIndex()
        {
            return _index;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="runeData">ルーンデータ</param>
        /// <param name="index">インデックス</param>
        public void init(RuneData runeData, int index = 0, RuneEquipRuneScroll runeEquipRuneScroll = null)
        {
            // Repair tracking is reset so a reused unit does not carry the previous rune's
            // countdown.
            _index = index;
            _runeEquipRuneScroll = runeEquipRuneScroll;
            _runeData = runeData;
            _prevRepairTime = 0;
            _isRepaired = false;

            _nowNum.setNum(runeData.getNumUsable());
            _maxNum.setNum(runeData.getNumMaxUsable());
            
            string numStr = string.Empty + runeData.getNumUsable();
            int digit = numStr.Length;
            // Example: usable count 12 gives "12", two digits, so the max count is placed at
            // nowNum x plus 22.
            _maxNum.setX(_nowNum.getX() + _xArr[digit]);

            _attachLWF(_runeTarget, "rune_m." + _runeData.getName(), "rune", null, false);
            
            mc.SetText("txtName", _runeData.getJName());

            setSelect(false);

            _newMc.Visible = _runeData.getIsNew();

            RuneEquipUnit self = this;
            // The repair movie gets a post-load handler and an update handler. The post-load
            // handler builds _repairView, seeds its countdown, applies the equip state through the
            // virtual setEquip and shows the view only for broken runes. The update handler keeps
            // the countdown moving.
            mc.AttachMovie(
                _getLinkageRepair(),
                "repairView",
                -1,
                false,
                null,
                (LWF.Movie moc) =>
                {
                    self._repairView = new RepairViewRuneEquipUnit(moc);
                    self._repairView.setRestTime(AnimalMain.Instance.UserData.GetRuneRemainRepairTime(self.getRuneData()));
                    self.setEquip(self._runeData.getIsEquip());
                    self._updateRepairMcVisible();
                },
                null,
                null,
                (LWF.Movie moc) =>
                {
                    if(self != null){
                        self._updateRepair();
                    }
                },
                null);

            // The equip marker is attached only once per unit; later init calls only refresh its
            // visibility.
            if (_equipMc == null)
            {
                // 装備しているかどうか用を作成して表示状態を更新
                mc.AttachMovie(
                    LINKAGE_REPAIR_EQUIP,
                    "equip",
                    -1,
                    false,
                    null,
                    (LWF.Movie moc) =>
                    {
                        self._equipMc = moc;
                        self._updateEquipMcVisible();
                    },
                    null,
                    null,
                    null,
                    null);
            } else {
                _updateEquipMcVisible();
            }
        }

        /// <summary>
        /// 選択状態の設定
        /// </summary>
        /// <param name="isSelect">true:選択中　false:未選択</param>
        public void setSelect(bool isSelect)
        {
            _isSelect = isSelect;
            _flash.Visible = isSelect;
        }

        /// <summary>
        /// ルーンデータの取得
        /// </summary>
        public RuneData getRuneData()
        {
            return _runeData;
        }

        protected virtual string _getLinkageRepair()
        {
            return LINKAGE_REPAIR_RUNESCROLL;
        }

        /// <summary>
        /// 装備しているかどうかの表示、主にオーバーライド用
        /// </summary>
        protected virtual void _updateEquipMcVisible()
        {
            // Broken equipped runes hide this marker; the repair view shows its own equipped
            // variant through setEquip instead.
            _equipMc.Visible = _runeData.getIsEquip() && !getIsRepair();
        }

        private void _updateRepair()
        {
            // Reached on the update after setRepairTime saw a zero remaining time.
            if (_isRepaired)
            {
                //残り修復時間が0になったので回復したルーンとする
                _runeData.setIsRepair(false);
                // Refills the displayed usable count to the maximum without recomputing the max
                // count position.
                _nowNum.setNum(getRuneData().getNumMaxUsable());
                _isRepaired = false;
                _updateRepairMcVisible();
                _updateEquipMcVisible();
            }
            else if(getIsRepair())
            {
                //残り修復時間を進める処理
                this.setRepairTime(AnimalMain.Instance.UserData.GetRuneRemainRepairTime(this.getRuneData()));
            }
        }
        /// <summary>
        /// 残り修復時間に準拠した処理
        /// </summary>
        /// <param name="restTime">残り修復時間</param>
        private void setRepairTime(int restTime)
        {
            // Unchanged nonzero times are skipped, so the view is redrawn only when the countdown moves.
            // Only nonzero times are stored in _prevRepairTime.
            if(_repairView != null && (restTime == 0 || restTime != _prevRepairTime))
            {
                // 修復時間が残っていればルーンの修復時間を進める処理開始
                if(restTime == 0)
                {
                    // Only a flag is set here; the repair itself is finished on the next
                    // _updateRepair call.
                    _isRepaired = true;
                }
                else
                {
                    // Example: 30 then 29 both redraw and are stored, while a repeated 29 is
                    // skipped.
                    _repairView.setRestTime(restTime);
                    _prevRepairTime = restTime;
                }
            }
        }

        /// <summary>
        /// ルーンが折れているかどうか
        /// </summary>
        private bool getIsRepair()
        {
            return this._runeData.getIsRepair();
        }

        /// <summary>
        /// 折れからの回復用エフェクトの表示
        /// </summary>
        private void _updateRepairMcVisible()
        {
            if (_repairView != null)
            {
                _repairView.setVisible(getIsRepair());
            }
        }

        /// <summary>
        /// サイズ情報の取得
        /// </summary>
        /// <returns>SizeData</returns>
        public SizeData getSize()
        {
            var l = mc.x;
            // Right and bottom edges use the button size scaled by the button movie; example: x
            // 100, width 80, scaleX 1.5 gives r = 220.
            var r = mc.x + this._btn.width * _btnMc.scaleX;
            var t = mc.y;
            var b = mc.y + this._btn.height * _btnMc.scaleY;
            SizeData result = new SizeData(l, r, t, b);
            return result;
        }

        /// <summary>
        /// 「装備してます」の表示
        /// </summary>
        /// <param name="isEquip"></param>
        public virtual void setEquip(bool isEquip)
        {
            // The flag is stored in rune data first, so _updateEquipMcVisible and isEquip read the
            // new value.
            _runeData.setIsEquip(isEquip);
            if(_repairView != null){
                _repairView.setEquip(isEquip);
            }
            if (_equipMc != null)
            {
                _updateEquipMcVisible();
            }
        }

        public bool isEquip()
        {
            return _runeData.getIsEquip();
        }

        private bool getIsSelect()
        {
            return _isSelect;
        }

        public override void finalize()
        {
            // Press handlers are cleared before the button reference is dropped.
            this._btn.ClearEH(LwfButtonEvent.PRESS);
            _btn = null;
            _btnMc = null;
            _runeTarget.DetachLWFObject("rune");
            if (_repairView != null)
            {
                _repairView.finalize();
                _repairView = null;
            }
            // The equip marker is detached only when it is present under that name.
            if (mc["equip"] != null)
            {
                mc.DetachMovie("equip");
            }
            _newMc = null;
            _maxNum.finalize();
            _maxNum = null;
            _nowNum.finalize();
            _nowNum = null;
            _runeEquipRuneScroll = null;
            _flash = null;
            _runeData = null;

            base.finalize();
        }
    }

    /// <summary>
    /// Wraps the repair movie: a remaining-time view plus two repair graphics, one for equipped and
    /// one for unequipped runes, of which setEquip shows exactly one.
    /// </summary>
    internal class RepairViewRuneEquipUnit : ViewBase
    {
        /// <summary>
        /// 折れてからの残り修復時間エフェクト用MC
        /// </summary>
        private RestTimeView _restTimeView;
        private LWF.Movie _repair;
        private LWF.Movie _equipRepair;
        private string LINKAGE_EQUIP = "_runeRuneScroll__runeEquipUnit_equipView";

        public RepairViewRuneEquipUnit(LWF.Movie mc) : base(mc)
        {
            _restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true), false);
            _repair = this.mc.SearchMovieInstance("repair", true);
            _equipRepair = this.mc.SearchMovieInstance("equipRepair", true);
        }
        public void setEquip(bool isEquip)
        {
            _equipRepair.Visible = isEquip;
            _repair.Visible = !isEquip;
        }
        public void showEquipView()
        {
            // Attaches under the name "equip", which hideEquipView looks up before detaching.
            mc.AttachMovie(LINKAGE_EQUIP,"equip");
        }
        public void hideEquipView()
        {
            if(mc["equip"] != null){
                mc.DetachMovie("equip");
            }
        }
        public void setRestTime(int restTime)
        {
            _restTimeView.timeCount(restTime, true);
        }
        public override void finalize()
        {
            // The countdown view is finalized before the base teardown.
            _restTimeView.finalize();
            _restTimeView = null;

            base.finalize();
        }
    }
}
