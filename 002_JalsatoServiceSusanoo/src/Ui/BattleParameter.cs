/*
 * Battle HUD for the player's materia and orb gauges and the enemy's matching gauges. Each move
 * call adds to a player gauge and subtracts from the enemy's. On tablets the clip is scaled by
 * 1.5.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleParameter : ViewBase
    {
        private ParamGaugeView _gaugeMateria;

        private ParamGaugeView _gaugeOrb;

        private EnemyParamGaugeView _enemyMateria;

        private EnemyParamGaugeView _enemyOrb;

        private bool _isFirst = true;

        private float _mcScale = 1.0f;

        public BattleParameter(LWF.Movie mc, int width, int height, bool isTablet) : base(mc)
        {

            if(isTablet)
            {
                _mcScale = 1.5f;
            }

            this.mc.scaleX = this.mc.scaleY = _mcScale;
            _isFirst = true;
            _gaugeMateria = new ParamGaugeView(this.mc.SearchMovieInstance("gageMateria"));
            _gaugeOrb = new ParamGaugeView(this.mc.SearchMovieInstance("gageOrb"));
            _enemyMateria = new EnemyParamGaugeView(this.mc.SearchMovieInstance("enemyMateria"));
            _enemyOrb = new EnemyParamGaugeView(this.mc.SearchMovieInstance("enemyOrb"));
            // Positions are divided by the scale so they land right-aligned after scaling.
            // Example: with width 1200 on a phone, orb x = 1200 - 210 = 990. On a tablet it is 800
            // - 210 = 590, which is 885 on screen.
            _gaugeOrb.setX(width / _mcScale - (167 + 43));
            _gaugeMateria.setX(width / _mcScale - (356 + 43));
            // FreezeAllowed is turned on here. moveMateria and moveOrb call Unfreeze after
            // changing values, but init does not.
            this.mc.lwf.FreezeAllowed = true;
        }

        public void init(GameData gameData, EnemyData enemyData)
        {
            _gaugeMateria.init(gameData.getMateria(), gameData.getMaxMateria());
            _gaugeOrb.init(gameData.getOrb(), gameData.getMaxOrb());
            // Enemy gauges use their current value as the maximum, so they start full.
            _enemyMateria.init(enemyData.getMateria(), enemyData.getMateria());
            _enemyOrb.init(enemyData.getOrb(), enemyData.getOrb());
        }

        public void moveMateria(int playerPlusNum, int enemyMinusNum)
        {
            _gaugeMateria.numPlus(playerPlusNum);
            _enemyMateria.numMinus(enemyMinusNum);
            mc.lwf.Unfreeze(-1);
        }

        public void moveOrb(int playerPlusNum, int enemyMinusNum)
        {
            _gaugeOrb.numPlus(playerPlusNum);
            _enemyOrb.numMinus(enemyMinusNum);
            mc.lwf.Unfreeze(-1);
        }

        public override void finalize()
        {
            _gaugeMateria.finalize();
            _gaugeMateria = null;
            _gaugeOrb.finalize();
            _gaugeOrb = null;
            _enemyMateria.finalize();
            _enemyMateria = null;
            _enemyOrb.finalize();
            _enemyOrb = null;
            base.finalize();
        }
    }
}
