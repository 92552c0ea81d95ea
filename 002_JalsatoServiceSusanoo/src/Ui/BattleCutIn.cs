
/*
 * Plays one of two battle cut-ins on an LWF movie clip and reports when it finishes by dispatching
 * ON_END_CUT_IN. The lord cut-in hands the clip to BattleCutInLord and forwards its END event; the
 * dark-lord cut-in listens for the movie's EndCutIn event itself. On tablets the clip is drawn at
 * double scale and the stored size is halved, so positioning is worked out in unscaled units.
 * finalize clears the handlers and releases whichever helper view was created.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 戦闘時のカットイン処理
    /// </summary>
    class BattleCutIn : ViewBase
    {
        private BattleCutInLord _lordCutIn;
        private ViewBase _darkLordCutIn;
        private float _width;
        private float _height;
        private bool isTablet;

        private int CUTIN_W = 960;
        private int CUTIN_H = 640;
        private int frameRate = 30;

        public BattleCutIn(LWF.Movie mc, int width, int height, bool isTablet)
            : base(mc)
        {
            this.isTablet = isTablet;
            if (isTablet)
            {
                this.mc.scaleX = this.mc.scaleY = 2.0f;
                // Halving matches the 2.0 scale, so offsets against CUTIN_W and CUTIN_H stay in
                // unscaled units; a width of 2048 gives 1024, and an odd 2049 also gives 1024
                // because the division is on ints.
                _width = width / 2;
                _height = height / 2;
            }
            else
            {
                _width = width;
                _height = height;
            }

            if (this.mc.lwf != null)
            {
                // Stores the movie's own base rate so SetFrameRateRatio scales from it rather than
                // from 30.
                frameRate = this.mc.lwf.frameRate;
            }
        }

        /// <summary>
        /// 君主のカットインを表示する
        /// </summary>
        public void showLordCutIn(string lordName)
        {
            // Right-aligns the 960-wide cut-in, so a width of 1136 gives x = 176.
            mc.x = _width - CUTIN_W;

            _lordCutIn = new BattleCutInLord(mc);
            _lordCutIn.AddEH(BattleCutInLord.END, () =>
            {
                _endCutIn();
            });
            _lordCutIn.init(lordName);

            mc.GotoAndPlay(1);
        }

        /// <summary>
        /// 暗黒君主のカットインを表示する
        /// </summary>
        public void showDarkLordCutIn()
        {
            if (isTablet)
            {
                // The tablet scale is raised from 2.0 to 2.5, while _width and _height stay
                // halved.
                mc.scaleX = mc.scaleY = 2.5f;
            }

            // Centers the 960 by 640 cut-in, so a size of 1136 by 640 gives x = 88 and y = 0.
            mc.x = (_width - CUTIN_W) / 2;
            mc.y = (_height - CUTIN_H) / 2;

            _darkLordCutIn = new ViewBase(mc);
            _darkLordCutIn.lwfSetEventHandler("EndCutIn", (m, b) =>
            {
                _endCutIn();
            });

            mc.GotoAndPlay(1);
        }

        private void _endCutIn()
        {
            DispatchE(BattleCutInEvent.ON_END_CUT_IN);
        }

        public void SetFrameRateRatio(float ratio)
        {
            // The result is truncated toward zero, so a base of 30 and a ratio of 1.5 gives 45.
            mc.lwf.SetFrameRate((int)(frameRate * ratio));
        }

        public override void finalize()
        {
            if (_lordCutIn != null)
            {
                _lordCutIn.ClearEH(BattleCutInLord.END);
                _lordCutIn.finalize();
                _lordCutIn = null;
            }

            if (_darkLordCutIn != null)
            {
                _darkLordCutIn.ClearEH("EndCutIn");
                _darkLordCutIn.finalize();
                _darkLordCutIn = null;
            }

            // base.finalize runs only while mc is still set.
            if (mc != null)
            {
                base.finalize();
            }
        }
    }
}
