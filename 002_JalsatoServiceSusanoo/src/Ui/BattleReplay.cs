/*
 * HUD for a battle replay. It holds defender and attacker gauges, name plates, a damage display, a
 * battle time counter, and back-home and forward buttons. The two buttons dispatch string events
 * that listeners compare with the BattleReplayEvent constants. Resource changes move the same
 * amount from defender to attacker.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleReplay : ViewBase
    {
        private EnemyParamGaugeView _gaugeMateriaDefense;
        private EnemyParamGaugeView _gaugeOrbDefense;
        private PlayerDataViewBattleReplay _playerDataViewDefense;
        private EnemyParamGaugeView _gaugeMateriaAttack;
        private EnemyParamGaugeView _gaugeOrbAttack;
        private PlayerDataViewBattleReplay _playerDataViewAttack;
        private DamageView _damageView;
        private Movie _expCountEnd;
        private NumDigit3 _numCount;
        private Movie _txtAttackSide;
        private SubButton _btnBackHome;
        private BtnForward _btnForward;

        public BattleReplay(Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _gaugeMateriaDefense = new EnemyParamGaugeView(this.mc.SearchMovieInstance("gaugeMateriaDefense"));
            _gaugeOrbDefense = new EnemyParamGaugeView(this.mc.SearchMovieInstance("gaugeOrbDefense"));
            _gaugeMateriaAttack = new EnemyParamGaugeView(this.mc.SearchMovieInstance("gaugeMateriaAttack"));
            _gaugeOrbAttack = new EnemyParamGaugeView(this.mc.SearchMovieInstance("gaugeOrbAttack"));
            _playerDataViewDefense = new PlayerDataViewBattleReplay(this.mc.SearchMovieInstance("playerDataViewDefense"));
            _playerDataViewAttack = new PlayerDataViewBattleReplay(this.mc.SearchMovieInstance("playerDataViewAttack"));
            _damageView = new DamageView(this.mc.SearchMovieInstance("damageView"));
            _expCountEnd =this.mc.SearchMovieInstance("expCountEnd");
            _numCount = new NumDigit3(this.mc.SearchMovieInstance("numCount"));
            _btnBackHome = new SubButton(this.mc.SearchMovieInstance("btnBackHomeBattleReplay"));
            _btnForward = new BtnForward(this.mc.SearchMovieInstance("btnForwardBattleReplay"));
            _txtAttackSide = this.mc.SearchMovieInstance("txtAttackSide");

            // Layout is computed in unscaled units. On a tablet the clip is scaled by 1.5 and the
            // sizes are multiplied by about 2/3 and floored. Example: width 1536 gives 1023, so
            // attack materia x = 1023 - 397 = 626, which is 939 on screen.
            float inWidth, inHeight;

            if(isTablet)
            {
                inWidth = MathEx.Floor(width * 0.666666f);
                inHeight = MathEx.Floor(height * 0.666666f);
                this.mc.scaleX = this.mc.scaleY = 1.5f;
            }
            else
            {
                inWidth = width;
                inHeight = height;
            }
            _gaugeMateriaAttack.setX(inWidth - (354 + 43));
            _gaugeOrbAttack.setX(inWidth - (161 + 43));
            _playerDataViewAttack.setX(inWidth - (261 + 43));
            _expCountEnd.x = MathEx.Floor(inWidth / 2);
            _numCount.setX(MathEx.Floor(inWidth / 2));
            _txtAttackSide.x = inWidth - 77;
            _btnBackHome.setY(inHeight - 74);
            _btnForward.setY(inHeight - 74);
            _btnForward.setX(inWidth - 144);
        }

        public void init(string playerNameDefense, string playerLeagueDefense, int numMateriaDefense, int numOrbDefense, int numMateriaOffense, int numOrbOffense, int numMaxMateriaOffense, int numMaxOrbOffense, string playerNameAttack, string playerLeagueAttack, int battleTime)
        {
            // Defender gauges start full with max equal to the current value, while attacker
            // gauges get their own max.
            _gaugeMateriaDefense.init(numMateriaDefense, numMateriaDefense);
            _gaugeOrbDefense.init(numOrbDefense, numOrbDefense);
            _gaugeMateriaAttack.init(numMateriaOffense, numMaxMateriaOffense);
            _gaugeOrbAttack.init(numOrbOffense, numMaxOrbOffense);
            _numCount.setNum(battleTime);
            _playerDataViewDefense.init(playerNameDefense, playerLeagueDefense);
            _playerDataViewAttack.init(playerNameAttack, playerLeagueAttack);
            _damageView.init();
            _btnBackHome.AddEH(SubButton.PRESS, delegate
            {
                _backHome();
            });
            _btnBackHome.init();
            _btnForward.AddEH(SubButton.PRESS, delegate
            {
                _forward();
            });
            _btnForward.setNumForward(1);
            _btnForward.init();
        }

        private void _forward()
        {
            // This literal must stay equal to BattleReplayEvent.FORWARD, and the one below to
            // BACK_HOME, for listeners to match them.
            DispatchE("FORWARD_BattleReplayEvent");
        }

        private void _backHome()
        {
            DispatchE("BACK_HOME_BattleReplayEvent");
        }

        /// <summary>
        /// Besides changing the shown number, this also re-enables the button.
        /// </summary>
        public void setNumForward(int num)
        {
            _btnForward.setNumForward(num);
            _btnForward.enable();
        }

        /// <summary>
        /// Moves numChange from the defender's gauge to the attacker's. A negative value moves it
        /// the other way.
        /// </summary>
        public void changeNumMateria(int numChange)
        {
            _gaugeMateriaAttack.numPlus(numChange);
            _gaugeMateriaDefense.numMinus(numChange);
        }

        public void changeNumOrb(int numChange)
        {
            _gaugeOrbAttack.numPlus(numChange);
            _gaugeOrbDefense.numMinus(numChange);
        }

        public void changeDamage(int numNowDamage, int numMinusDamage, int damageLv)
        {
            _damageView.damage(numNowDamage, numMinusDamage, damageLv);
        }

        public void timeCount(int battleTime)
        {
            _numCount.setNum(battleTime);
        }

        public override void finalize()
        {
            _gaugeMateriaDefense.finalize();
            _gaugeMateriaDefense = null;
            _gaugeOrbDefense.finalize();
            _gaugeOrbDefense = null;
            _gaugeMateriaAttack.finalize();
            _gaugeMateriaAttack = null;
            _gaugeOrbAttack.finalize();
            _gaugeOrbAttack = null;
            _playerDataViewDefense.finalize();
            _playerDataViewDefense = null;
            _playerDataViewAttack.finalize();
            _playerDataViewAttack = null;
            _damageView.finalize();
            _damageView = null;
            _expCountEnd = null;
            _numCount.finalize();
            _numCount = null;
            _btnBackHome.finalize();
            _btnBackHome = null;
            _txtAttackSide= null;
            base.finalize();
        }
    }
}
