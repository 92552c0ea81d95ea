/*
 * Builds the battle screen UI on LWF movie clips: a pre-battle panel (BeforeView), the in-battle
 * overlay (BattleAfter), a yes/no dialog and the small number, gauge and reward views they hold.
 * Each view wraps a clip found by instance name in its constructor, gets its values and handlers
 * in init, and in finalize clears handlers, finalizes its children and drops references before
 * calling the base. Button presses are turned into string events through DispatchE, which the
 * owning screen listens for. During battle, damage() raises the damage level at set thresholds and
 * runs a centred damage effect, which shrinks away and then dispatches ON_DAMAGEVIEW_END.
 */
using System;
using Object = LWF.Object;
using Movie = LWF.Movie;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Pre-battle panel with back, next-search, countdown, reward and enemy views. The constructor
    /// places parts from the screen size; with width 960 and height 640 the countdown and exp clips
    /// sit at x 480, the next-search button at x 809 and both buttons at y 431.
    /// </summary>
    internal class BeforeView : ViewBase
    {
        private SubButton _btnBackHome;
        private ButtonBattleNextSearch _btnNextSearch;
        private CountView _countView;
        private Movie _exp;
        private Movie _expCountStart;
        private RewardView _rewardView;
        private EnemyDataView _enemyDataView;
        public BeforeView(Movie mc, int width, int height) : base(mc)
        {
            _btnBackHome = new SubButton(this.mc.SearchMovieInstance("btnBackHomeBattleBefore"));
            _btnNextSearch = new ButtonBattleNextSearch(this.mc.SearchMovieInstance("btnNextSearchBattleBefore"));
            _countView = new CountView(this.mc.SearchMovieInstance("countView"));
            _exp = this.mc.SearchMovieInstance("exp");
            _expCountStart = this.mc.SearchMovieInstance("expCountStart");
            _rewardView = new RewardView(this.mc.SearchMovieInstance("rewardView"));
            _enemyDataView = new EnemyDataView(this.mc.SearchMovieInstance("enemyDataView"));
            _expCountStart.x = (float)(width / 2);
            _countView.setX(width / 2);
            _btnNextSearch.setX(width - 151);
            _exp.x = (float)(width / 2);
            _btnBackHome.setY(height - 209);
            _btnNextSearch.setY(height - 209);
            _exp.y = (float)(height - 200);
            
        }
        /// <summary>
        /// Wires the panel from one BattleBeforeData. The back handler is attached in both modes,
        /// but in multi mode the button is hidden and disabled, so it is not shown. The next-search
        /// handler is attached only when a next map is allowed.
        /// </summary>
        public void init(BattleBeforeData data)
        {
            _btnBackHome.AddEH(SubButton.PRESS, () =>
            {
                _backHome();
            });
            if (data.isMulti)
            {
                _btnBackHome.setVisible(false);
                _btnBackHome.init();
                _btnBackHome.disable();
            }
            else
            {
                _btnBackHome.init();
            }
            _btnNextSearch.init();
            if (data.enableNextMap)
            {
                // The button's three-digit counter shows the materia cost of moving on.
                _btnNextSearch.setMateriaNum(data.needMateriaNum);
                _btnNextSearch.AddEH(SubButton.PRESS, () =>
                {
                    _nextSearch();
                });
            }
            else
            {
                _btnNextSearch.setVisible(false);
            }
            _countView.setNum(data.remainTime);
            _rewardView.init(data.winTrophy, data.loseTrophy);
            _enemyDataView.init(data.enemyName, data.leagueName);
            // Outside PvP there is no trophy reward, so the enemy block takes the reward block's Y
            // and the reward block is hidden.
            if (!data.isPvp)
            {
                _enemyDataView.setY( _rewardView.getY());
                _rewardView.setVisible(false);
            }
        }

        /// <summary>
        /// Called each tick with the remaining time; CountView ignores a value equal to the last
        /// one shown.
        /// </summary>
        public void countDown(int num)
        {
            _countView.setNum(num);
        }

        private void _backHome()
        {
            this.DispatchE("BACK_HOME_BATTLE");
        }
        private void _nextSearch()
        {
            this.DispatchE("NEXT_SEARCH_BATTLE");
        }
        /// <summary>
        /// Releases children in the same pattern as the other views; _exp and _expCountStart are
        /// plain clips and are only dropped or left, not finalized.
        /// </summary>
        public override void finalize()
        {
            _btnBackHome.ClearEH(SubButton.PRESS);
            _btnBackHome.finalize();
            _btnBackHome = null;
            _btnNextSearch.ClearEH(SubButton.PRESS);
            _btnNextSearch.finalize();
            _btnNextSearch = null;
            _countView.finalize();
            _countView = null;
            _exp = null;
            _rewardView.finalize();
            _rewardView = null;
            _enemyDataView.finalize();
            _enemyDataView = null;
            base.finalize();
        }
    }
    /// <summary>
    /// Next-search button that also shows a three-digit materia count from its "num" child clip.
    /// </summary>
    internal class ButtonBattleNextSearch : SubButton
    {
        private NumDigit3 _num;
        public ButtonBattleNextSearch(Movie mc) : base(mc)
        {
            _num = new NumDigit3(this.mc.SearchMovieInstance("num"));
        }
        public void setMateriaNum(int num)
        {
            _num.setNum(num);
        }

        public void finalise()
        {
            _num.finalize();
            _num = null;
            base.finalize();
        }
    }

    /// <summary>
    /// Shows the enemy name and moves the league clip to a frame named by the league.
    /// </summary>
    internal class EnemyDataView : ViewBase
    {
        private Movie _league;
        public EnemyDataView(Movie mc) : base(mc)
        {
            _league = this.mc.SearchMovieInstance("league");
        }
        public void init(EnemyData enemyData)
        {
            mc.SetText("nameTxt", enemyData.getName());

            _league.GotoAndStop(enemyData.getLeague());
        }
        /// <summary>
        /// A null or empty league name leaves the league clip on its current frame and only sets
        /// the name text.
        /// </summary>
        public void init(string name,string leagueName)
        {
            mc.SetText("nameTxt", name);
            if(leagueName==null || leagueName == string.Empty)
            {
                return;
            }
            _league.GotoAndStop(leagueName);
        }

        public override void finalize()
        {
            _league = null;
            base.finalize();
        }
    }
    /// <summary>
    /// Shows the trophies gained on a win and lost on a defeat as two three-digit counters with
    /// their captions.
    /// </summary>
    internal class RewardView : ViewBase
    {
        private NumDigit3 _numLose;
        private NumDigit3 _numWin;
        public RewardView(Movie mc) : base(mc)
        {
            _numLose = new NumDigit3(this.mc.SearchMovieInstance("numLose"));
            _numWin = new NumDigit3(this.mc.SearchMovieInstance("numWin"));
        }
        public void init(int winNum, int loseNum)
        {
            _numLose.setNum(loseNum);
            _numWin.setNum(winNum);
            setTxt("txtWin", "勝利:");
            setTxt("txtLose", "敗北:");
        }

        public override void finalize()
        {
            _numLose.finalize();
            _numLose = null;
            _numWin.finalize();
            _numWin = null;
            base.finalize();
        }
    }

    /// <summary>
    /// Confirmation dialog body with close, yes and no buttons, each dispatching its own event
    /// name.
    /// </summary>
    internal class BattleDialogInner : ViewBase
    {
        private SubButton _btnClose;
        private SubButton _btnNo;
        private SubButton _btnYes;
        private Movie _exp;
        public BattleDialogInner(Movie mc) : base(mc)
        {
            _btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseBattleDialog"));
            _btnNo = new SubButton(this.mc.SearchMovieInstance("btnNoBattleDialog"));
            _btnYes = new SubButton(this.mc.SearchMovieInstance("btnYesBattleDialog"));
            _exp = this.mc.SearchMovieInstance("exp");
        }
		public static string CLOSE = "CLOSE_BATTLE_DIALOG";
		public static string YES = "YES_BATTLE_DIALOG";
		public static string NO = "NO_BATTLE_DIALOG";

        /// <summary>
        /// isStart picks the "start" or "surrender" explanation frame. Handlers are added on every
        /// call, so init is expected once per dialog before finalize clears them.
        /// </summary>
        public void init(bool isStart)
        {
            if(isStart)
            {
                _exp.GotoAndStop("start");
            } else{
                _exp.GotoAndStop("surrender");
            }
            _btnClose.AddEH(SubButton.PRESS, () =>
            {
                _close();
            });
            _btnClose.init();
            _btnYes.AddEH(SubButton.PRESS, () =>
            {
                _yes();
            });
            _btnYes.init();
            _btnNo.AddEH(SubButton.PRESS, () =>
            {
                _no();
            });
            _btnNo.init();
        }

        private void _close()
        {
            DispatchE(CLOSE);
        }
        private void _yes()
        {
            DispatchE(YES);
        }
        private void _no()
        {
            DispatchE(NO);
        }

		public override void finalize ()
		{
			_btnClose.ClearEH(SubButton.PRESS);
			_btnNo.ClearEH(SubButton.PRESS);
			_btnYes.ClearEH(SubButton.PRESS);
			
			_btnClose.finalize();
			_btnNo.finalize();
			_btnYes.finalize();
			
			_btnClose = null;
			_btnNo = null;
			_btnYes = null;

            _exp.Stop();
            _exp = null;
			
			base.finalize();
		}
    }
    /// <summary>
    /// In-battle overlay: surrender button, countdown, damage gauge, trophy display, and in multi
    /// mode a character-cost gauge. It owns the damage-level state and the centred damage effect
    /// that damage() triggers.
    /// </summary>
    internal class BattleAfter : ViewBase
    {
        private SubButton _btnSurrender;
        private CharaNumGauge _charaNumGauge;
        private Movie _expCountEnd;
        private CountView _countView;
        private DamageView _damageView;
        private BattleRewardView _battleRewardView;

        /// <summary>
        /// Damage total, kept in 0..100 by damage().
        /// </summary>
        private int _damageNum;
        /// <summary>
        /// Current damage level, 1 to 4; it only rises, and each rise plays the centre effect once.
        /// </summary>
        private int _nowDamageLv;
        /// <summary>
        /// _damage1.._damage3 are the totals at which levels 2, 3 and 4 begin.
        /// </summary>
        private int _damage1;
        private int _damage2;
        private int _damage3;
        private EnemyData _enemyData;
        private DamageViewCenter _damageViewCenter;
        private float _width;
        private float _height;
        private bool isPvp;

        /// <summary>
        /// Vertical shift of the damage gauge outside PvP, where the trophy display is hidden;
        /// _backDamageCenter uses the same value so the shrinking effect ends over the moved gauge.
        /// </summary>
        private const int DAMAGE_VIEW_MOVE = 47;
        /// <summary>
        /// Linkage names of the clips attached at run time; finalize detaches them by their
        /// instance names.
        /// </summary>
        private string LINKAGE_CHARANUMGAGE = "_battleAfter_charaNumGage";
        private string LINKAGE_DAMAGECENTER = "_battleAfter_damageViewCenter";

        /// <summary>
        /// 1.5 on tablets, 1.0 otherwise.
        /// </summary>
        private float _mcScale = 1.0f;

        /// <summary>
        /// Scales the whole clip, then divides the screen size by the scale so that positions are
        /// in unscaled clip pixels. Example on a tablet with width 1200: _width is 800, so the
        /// surrender button goes to x 660 and the centred parts to x 400.
        /// </summary>
        public BattleAfter(Movie mc, int width, int height, bool isTablet) : base(mc)
        {
            if (isTablet)
            {
                _mcScale = 1.5f;
            }
            Movie m = this.mc;
            float s = this._mcScale;
            this.mc.scaleX = s;
            m.scaleY = s;
            // これらは全部scaleされる前のピクセルサイズを求める
            _width = (float)width / _mcScale;
            _height = (float)height / _mcScale;

            // Starts off-screen; Show brings the overlay back to the origin.
            Hide();
            _btnSurrender = new SubButton(this.mc.SearchMovieInstance("btnSurrenderBattle"));
            _expCountEnd = this.mc.SearchMovieInstance("expCountEnd");
            _countView = new CountView(this.mc.SearchMovieInstance("countView"));
            _damageView = new DamageView(this.mc.SearchMovieInstance("damageView"));
            _battleRewardView = new BattleRewardView(this.mc.SearchMovieInstance("battleRewardView"));
            _btnSurrender.setX(_width - 140);
            _expCountEnd.x = _width / 2;
            _countView.setX(_width / 2);
        }
        /// <summary>
        /// Resets damage state for a new battle: total 0, level 1, and the three thresholds. The
        /// cost gauge is attached only in multi mode, and the damage-centre clip is attached every
        /// time.
        /// </summary>
        public void init(int maxCharaNum, int battleTime, int putNum, EnemyData enemyData, bool isMulti, bool isPvp, int damage1, int damage2, int damage3)
        {
            this.isPvp = isPvp;
            _damageNum = 0;
            _nowDamageLv = 1;
            _damage1 = damage1;
            _damage2 = damage2;
            _damage3 = damage3;
            _btnSurrender.AddEH(SubButton.PRESS, () =>
            {
                _onSurrender();
            });
            _btnSurrender.init();
            if (isMulti)
            {
                // The second callback receives the attached clip; the gauge field stays null until
                // it runs, which is why the gauge methods below check for null.
                mc.AttachMovie(LINKAGE_CHARANUMGAGE, "charaNumGauge", -1, false, delegate
                {
                }, delegate(Movie aMovie)
                {
                    _charaNumGauge = new CharaNumGauge(aMovie);
                    _charaNumGauge.setY(_height - 176);
                    // putNum and maxCharaNum become the used and maximum cost; the gauge shows
                    // what is left.
                    _charaNumGauge.init(putNum, maxCharaNum);
                }, delegate
                {
                }, delegate
                {
                }, delegate
                {
                }, delegate
                {
                });
            }
            _countView.setNum(battleTime);
            _enemyData = enemyData;

            _damageView.init();
            InitDamageCenter();
            // The trophy display starts at the enemy's lose value.
            _battleRewardView.setNum(_enemyData.getLose());
            if(!isPvp)
            {
                // Outside PvP the gauge moves up by DAMAGE_VIEW_MOVE into the space of the hidden
                // trophy display.
                _damageView.setY(_damageView.getY() - DAMAGE_VIEW_MOVE);
                _battleRewardView.setVisible(false);
            }
        }

        /// <summary>
        /// Updates the used cost on the gauge when one exists, then unfreezes the LWF.
        /// </summary>
        public void setCharaCost(int nowNum)
        {
            if (_charaNumGauge != null)
            {
                _charaNumGauge.setNum(nowNum);
            }

            ((Object)mc).lwf.Unfreeze();
        }

        public void HideCharaCostGauge()
        {
            if (_charaNumGauge != null)
            {
                _charaNumGauge.setVisible(false);
            }
        }

        public void ShowCharaCostGauge()
        {
            if (_charaNumGauge != null)
            {
                _charaNumGauge.setVisible(true);
            }
        }

        public void countDown(int battleTime)
        {
            _countView.setNum(battleTime);
            ((Object)mc).lwf.Unfreeze();
        }

        /// <summary>
        /// Adds damage, caps the total at 100, and raises the level by at most one step per call,
        /// to the highest level whose threshold is met. Example with thresholds 30, 60, 90: total
        /// 25 plus 40 gives 65, level 1 jumps to 3 and skips 2. The centre effect plays and the
        /// gauge is hidden until the effect ends.
        /// </summary>
        public void damage(int plusNum)
        {
            _damageNum += plusNum;
            _damageNum = _damageNum > 100 ? 100 : _damageNum;
            // 各数値超えた時にまだその状態に遷移してなかった場合遷移
            if (_damageNum >= _damage3 && _nowDamageLv < 4) {
                _nowDamageLv = 4;
                _showDamageCenter();
                _damageView.setVisible(false);
            } else if (_damageNum >= _damage2 && _nowDamageLv < 3) {
                _nowDamageLv = 3;
                _showDamageCenter();
                _damageView.setVisible(false);
            } else if (_damageNum >= _damage1 && _nowDamageLv < 2) {
                _nowDamageLv = 2;
                _showDamageCenter();
                _damageView.setVisible(false);
            }

            // The gauge always gets the capped total, the raw increment and the current level,
            // which selects its image frame.
            _damageView.damage(_damageNum, plusNum, _nowDamageLv);
            ((Object)mc).lwf.Unfreeze();
        }

        // ダメージ数値が大きくなるような演出
        private void InitDamageCenter()
        {
            // The centre clip is attached hidden and parked on its first damage frame until
            // _showDamageCenter uses it.
            mc.AttachMovie(LINKAGE_DAMAGECENTER, "damageViewCenter", -1, false, delegate
            {
            }, delegate(Movie aMovie)
            {
                _damageViewCenter = new DamageViewCenter(aMovie);
                _damageViewCenter.Init();
                _damageViewCenter.setVisible(false);
            }, delegate
            {
            }, delegate
            {
            }, delegate
            {
            }, delegate
            {
            });
        }

        /// <summary>演出準備</summary>
        private void _showDamageCenter()
        {
            // Stops any running shrink tween and replaces the END_DAMAGE handler, so a new level
            // reached while the previous effect is still running restarts it at the centre at full
            // scale.
            _damageViewCenter.setVisible(false);
            _damageViewCenter.StopTweens();
            _damageViewCenter.ClearEH(DamageViewCenter.END_DAMAGE);
            _damageViewCenter.AddEH(DamageViewCenter.END_DAMAGE, () =>
                                    {
                                        _backDamageCenter();
                                    });
            _damageViewCenter.setX(_width / 2);
            _damageViewCenter.setY(_height / 2);
            _damageViewCenter.setScaleX(1);
            _damageViewCenter.setScaleY(1);
            // The level passed here is 2 to 4, so DamageViewCenter plays frames "damage1" to
            // "damage3".
            _damageViewCenter.show(_damageNum, _nowDamageLv);
            _damageViewCenter.setVisible(true);

            SusanooSoundEngine.GetInstance().Play(17u);
        }
        /// <summary>新しい演出準備の引き戻しで、後ろにくっつく予定の横に小さくなる演出</summary>
        private void _backDamageCenter()
        {
			// The handler is removed first so one END_DAMAGE gives one shrink.
			_damageViewCenter.ClearEH (DamageViewCenter.END_DAMAGE);
            float y = 0f;
            if (!isPvp)
            {
                y = DAMAGE_VIEW_MOVE;
            }
            // Moves the effect toward the gauge corner while halving its scale; the Y target
            // follows the same non-PvP shift as the gauge.
            _damageViewCenter.AddTween().
                X(68).
                Y(119-y).
                ScaleX(0.5f).
                ScaleY(0.5f).
                Duration(7).
                SetEasing(TweenLWF.Tween.Easing.Quadratic.In).
                OnComplete(__ =>
                           {
                               _hideDamageCenter();
                           }).
                Start();
        }
        /// <summary>終了、通常のDamageView の後始末</summary>
        private void _hideDamageCenter()
        {
            _damageViewCenter.setVisible(false);
            _damageViewCenter.Init();
            _damageView.setVisible(true);
            this.DispatchE(BattleAfterEvent.ON_DAMAGEVIEW_END);
        }

        /// <summary>
        /// Hides by moving far off-screen instead of toggling visibility.
        /// </summary>
        public void Hide()
        {
            setX(100000);
            setY(100000);
        }

        public void Show()
        {
            setX(0);
            setY(0);
        }

        /// <summary>
        /// Dispatches the surrender event and then runs the button's init again.
        /// </summary>
        private void _onSurrender()
        {
            this.DispatchE(BattleAfterEvent.ON_SURRENDER);
            _btnSurrender.init();
            ((Object)mc).lwf.Unfreeze();
        }

        public void setTrophyNum(int num)
        {
            _battleRewardView.setNum(num);
        }

        public void DisableSurrenderButton()
        {
            _btnSurrender.disable();
        }

        /// <summary>
        /// Clears handlers and tweens before finalizing, and detaches the two clips that init
        /// attached; both attached views may be null if their callbacks never ran.
        /// </summary>
        public override void finalize()
        {
            _btnSurrender.ClearEH(SubButton.PRESS);
            _btnSurrender.finalize();
            _btnSurrender = null;
            if (_charaNumGauge != null)
            {
                _charaNumGauge.finalize();
                mc.DetachMovie("charaNumGauge");
                _charaNumGauge = null;
            }
            _countView.finalize();
            _countView = null;
            _damageView.finalize();
            _damageView = null;
            if (_damageViewCenter != null)
            {
                _damageViewCenter.StopTweens();
                _damageViewCenter.ClearEH(DamageViewCenter.END_DAMAGE);
                _damageViewCenter.finalize();
                mc.DetachMovie("damageViewCenter");
                _damageViewCenter = null;
            }
            _expCountEnd = null;

            base.finalize();
        }
    }
    /// <summary>
    /// Event names dispatched by BattleAfter for its owner.
    /// </summary>
    internal class BattleAfterEvent
    {
		/// <summary>リタイアした</summary>
		public static string ON_SURRENDER = "ON_SURRENDER_BATTLEAFTER";
		/// <summary>ダメージ表示が終わった</summary>
		public static string ON_DAMAGEVIEW_END = "ON_DAMAGEVIEW_END_BATTLEAFTER";
		/// <summary>バトルが終わり。ゲットステータスを終えた</summary>
		public static string ON_BATTLE_END = "ON_BATTLE_END_BATTLEAFTER";
    }
    /// <summary>
    /// Shows a signed trophy change as a sign clip plus its size on a three-digit counter.
    /// </summary>
    internal class BattleRewardView : ViewBase
    {
        private NumDigit3 _numReward;
        private Movie _plusMinus;
        private Movie _txtMc;
        public BattleRewardView(Movie mc) : base(mc)
        {
            _numReward = new NumDigit3(this.mc.SearchMovieInstance("numReward"));
            _plusMinus = this.mc.SearchMovieInstance("plusMinus");
            _txtMc = this.mc.SearchMovieInstance("txtMc");
        }

        /// <summary>
        /// Negative values select "minus" and text frame 1 and show the absolute value; zero and
        /// positive select "plus" and frame 2. Example: -15 shows minus and 15.
        /// </summary>
        public void setNum(int nNum)
        {
            int num;
            
            if(nNum < 0)
            {
                _plusMinus.GotoAndStop("minus");
                num = -nNum;
                _txtMc.GotoAndStop(1);
            } else {
                _plusMinus.GotoAndStop("plus");
                num = nNum;
                _txtMc.GotoAndStop(2);
            }
            _numReward.setNum(num);
        }

        public override void finalize()
        {
            _numReward.finalize();
            _numReward = null;
            _plusMinus.Stop();
            _plusMinus = null;
            _txtMc.Stop();
            _txtMc = null;
            base.finalize();
        }
    }
	/// <summary>
	/// Cost gauge that shows the remaining cost, max minus used, both as a number and as a bar.
	/// </summary>
	internal class CharaNumGauge : ViewBase
	{
		private GaugeBarNoTexture _gaugeBar;
		private int _maxNum;
		private NumDigit3 _nowNumView;
        private NumDigit3 _maxNumView;
		public CharaNumGauge (Movie mc) : base(mc)
		{
			_gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance ("gageBar"));
			_nowNumView = new NumDigit3 (this.mc.SearchMovieInstance ("nowNumView"));
            _maxNumView = new NumDigit3(this.mc.SearchMovieInstance("maxNumView"));
            // The maximum counter is built but kept hidden.
            _maxNumView.setVisible(false);
		}
		/// <summary>
		/// Example: max 10 with 3 used shows 7 and a bar at 7 of 10. setNum keeps the max stored
		/// here.
		/// </summary>
		public void init(int nowNum,int maxNum)
		{
			_maxNum = maxNum;
            _nowNumView.setNum(_maxNum - nowNum);
			_gaugeBar.setParam (maxNum - nowNum, maxNum);
		}
		public void setNum(int nowNum)
		{
            _nowNumView.setNum(_maxNum - nowNum);
            _gaugeBar.setParam(_maxNum - nowNum, _maxNum);
        }
		public override void finalize ()
		{
			_gaugeBar.finalize ();
			_gaugeBar = null;
			_nowNumView.finalize ();
			_nowNumView = null;
            _maxNumView.finalize();
            _maxNumView = null;
			base.finalize ();
		}
	}
	/// <summary>
	/// Countdown that switches the clip to a label per digit count and shows each digit on its own
	/// clip, plus a large digit for the last seconds.
	/// </summary>
	internal class CountView : ViewBase
	{
		private DigitNum _num100;
		private DigitNum _num10;
		private DigitNum _num1;
		private DigitNum _numBig;
        private float _beforeNum;
		public CountView (Movie mc) : base(mc)
		{
		}
        public void setNum(int nNum)
        {
            // Equal values return without change. _beforeNum starts at 0, so a first call with 0
            // also returns before any digit clip is looked up.
            if (_beforeNum == nNum)
            {
                return;
            }
			
            string str = "" + nNum;
            // Digit count of the decimal text, used for the label "k" plus count. Multi-digit
            // labels are stopped; the one-digit label is played.
            int keta = str.Length;
            if(keta > 1)
            {
                mc.GotoAndStop("k" + keta);
            } else {
                mc.GotoAndPlay("k" + keta);
            }

            _onGoto(nNum, keta);
        }

        /// <summary>
        /// The digit clips are looked up again on every call, after the jump to the new label.
        /// </summary>
        private void _onGoto(int nNum, int keta)
        {
            _num1 = new DigitNum(mc.SearchMovieInstance("num1"));
            _num10 = new DigitNum(mc.SearchMovieInstance("num10"));
            _num100 = new DigitNum(mc.SearchMovieInstance("num100"));
            _numBig = new DigitNum(mc.SearchMovieInstance("numBig"));
            // Splits the value into hundreds, tens and ones; 345 gives 3, 4 and 5, and 7 gives 0,
            // 0 and 7.
            int num100 = MathEx.Floor(nNum / 100);
            int num10 = MathEx.Floor((nNum - num100 * 100) / 10);
            int num1 = nNum - (MathEx.Floor(nNum / 100) * 100) - (num10 * 10);
            _num100.setNum(num100);
            _num10.setNum(num10);
            _num1.setNum(num1);
            _numBig.setNum(num1);
            ListEx<DigitNum> numList = new ListEx<DigitNum>(){_num1,_num10,_num100};
            // Shows only as many digit clips as the value has digits, ones first; with two digits
            // the hundreds clip is hidden.
            for(int i = 0;i < 3; i ++)
            {
                DigitNum num = numList[i];
				if (keta - 1 < i) {
					num.setVisible (false);
				} else {
					num.setVisible (true);
				}
            }
            // The large digit is shown only for 1, 2 and 3.
            if(nNum > 3)
            {
                _numBig.setVisible(false);
            }
            else if (nNum == 0)
            {
                _numBig.setVisible(false);
            }
            else
            {
                _numBig.setVisible(true);
            }
			
            _beforeNum = nNum;
        }
		
		public override void finalize ()
		{
			// Digit wrappers exist only after a setNum that reached _onGoto, so they are finalized
			// only then.
			if (_num1 != null) {
				_num100.finalize();
				_num10.finalize();
				_num1.finalize();
				_numBig.finalize();
			}
			_num100 = null;
			_num10 = null;
			_num1 = null;
			_numBig = null;
			base.finalize();
		}
	}
	
	/// <summary>
	/// Damage gauge: total as a number, a bar out of 100, and an image frame chosen by damage
	/// level.
	/// </summary>
	internal class DamageView : ViewBase
	{
		private NumDigit3 _numDamage;
		private GaugeBarNoTexture _gaugeBar;
		private Movie _damageImage;
		public DamageView (Movie mc) : base(mc)
		{
			_numDamage = new NumDigit3 (this.mc.SearchMovieInstance ("numDamage"));
			_gaugeBar = new GaugeBarNoTexture (this.mc.SearchMovieInstance ("gageBar"));
			_damageImage = this.mc.SearchMovieInstance ("damageImage");
		}
		public void init()
		{
			_numDamage.setNum (0);
			_gaugeBar.setParam (0, 100);
			_damageImage.GotoAndStop (1);
		}
		/// <summary>
		/// The bar is advanced by the increment, while the counter gets the total; the level is
		/// used directly as the image frame.
		/// </summary>
		public void damage(int damageNum,int plusNum,int dLv)
		{
			_numDamage.setNum (damageNum);
			_gaugeBar.numPlus (plusNum);
			_damageImage.GotoAndStop (dLv);
		}
		public override void finalize ()
		{
			_numDamage.finalize ();
			_numDamage = null;
			_gaugeBar.finalize ();
			_gaugeBar = null;
			_damageImage.Stop ();
			_damageImage = null;
			base.finalize ();
		}
	}

	/// <summary>
	/// Centred damage effect: shows the total, plays the animation for a level and reports its end
	/// with END_DAMAGE.
	/// </summary>
	public class DamageViewCenter : ViewBase
	{
		private NumDigit3 _numDamage;
		private int _damageNum;
		private int _nowDamageLv;
		/// <summary>
		/// Event name raised by the effect's timeline when the animation reaches its end.
		/// </summary>
		private string ON_DAMAGE = "ON_DAMAGE_BATTLE";

		public static string END_DAMAGE = "END_DAMAGE_DamageViewCenter";
		public DamageViewCenter (Movie mc) : base(mc)
		{
			_numDamage = new NumDigit3 (this.mc.SearchMovieInstance ("numDamage"));
		}
		public void Init(){
			mc.GotoAndStop ("damage1");
		}
		/// <summary>
		/// Registers for the timeline event before starting playback so the end is caught. Level 2
		/// plays "damage1", level 4 plays "damage3".
		/// </summary>
		public void show(int dNum,int dLv)
		{
			_damageNum = dNum;
			_nowDamageLv = dLv;
			_numDamage.setNum (_damageNum);
			lwfSetEventHandler (ON_DAMAGE, (Movie m,LWF.Button b) => {
				_onDamage ();
			});
			mc.GotoAndPlay ("damage" + (_nowDamageLv - 1));
		}
		/// <summary>
		/// Stops on the current frame, removes the timeline handler so it fires once per show, then
		/// notifies listeners such as BattleAfter.
		/// </summary>
		private void _onDamage(){
			mc.Stop ();
			lwfClearEventHandler (ON_DAMAGE);
			DispatchE (END_DAMAGE);
		}

		public override void finalize ()
		{
			lwfClearEventHandler (ON_DAMAGE);
			_numDamage.finalize ();
			_numDamage = null;
			base.finalize ();
		}
	}
}
