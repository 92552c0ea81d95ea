/*
 * Builds a popup that shows mission rewards: up to two runes, a flag, and materia, orb and crystal
 * counts. The constructor centres the popup on screen, hidden and shrunk. initialize fills each
 * slot from a MissionRewardInfo, lays out the visible slots, wires the two buttons and tweens the
 * popup in. The buttons report back only through dispatched event names, which
 * RewardGetDialogEvent mirrors. Slot setters hide their part when the data is empty, and the
 * layout step reads that visibility, so it runs after them.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class RewardGetDialog : ViewBase
    {
        private SubButton _btnClose;
        private SubButton _btnOk;
        private LWF.Movie _materia;
        private LWF.Movie _orb;
        private LWF.Movie _crystal;
        private NumDigit8 _numMateria;
        private NumDigit8 _numOrb;
        private NumDigit8 _numCrystal;
        private LWF.Movie _rune1;
        private LWF.Movie _rune2;
        private LWF.Movie _targetRune1;
        private LWF.Movie _targetRune2;
        private NumDigit3 _numRune1;
        private NumDigit3 _numRune2;
        private LWF.Movie _flag;
        private LWF.Movie _targetFlag;

        private float _width;
        private float _height;

        /// <summary>
        /// The whole popup uses scale 1.5 on a tablet and 1 otherwise.
        /// </summary>
        private float _mcScale = 1f;


        public RewardGetDialog(LWF.Movie mc,
                               float     width,
                               float     height,
                               bool      isTablet
        )
            : base(mc)
        {
            _btnClose = new SubButton(this.mc.SearchMovieInstance("btnClose", true));
            _btnOk = new SubButton(this.mc.SearchMovieInstance("btnOk", true));
            _materia = this.mc.SearchMovieInstance("materia", true);
            _orb = this.mc.SearchMovieInstance("orb", true);
            _crystal = this.mc.SearchMovieInstance("crystal", true);
            _numMateria = new NumDigit8(_materia.SearchMovieInstance("num", true));
            _numOrb = new NumDigit8(_orb.SearchMovieInstance("num", true));
            _numCrystal = new NumDigit8(_crystal.SearchMovieInstance("num", true));
            _rune1 = this.mc.SearchMovieInstance("rune1", true);
            _rune2 = this.mc.SearchMovieInstance("rune2", true);
            _targetRune1 = _rune1.SearchMovieInstance("target", true);
            _targetRune2 = _rune2.SearchMovieInstance("target", true);
            _numRune1 = new NumDigit3(_rune1.SearchMovieInstance("num", true));
            _numRune2 = new NumDigit3(_rune2.SearchMovieInstance("num", true));
            _flag = this.mc.SearchMovieInstance("flag", true);
            _targetFlag = _flag.SearchMovieInstance("target", true);
            if (isTablet)
            {
                _mcScale = 1.5f;
            }
            // The stored sizes are in the popup's own units, so a 1536-wide tablet screen gives
            // _width 1024.
            _width = width / _mcScale;
            _height = height / _mcScale;
            // Position uses the unscaled screen size, which puts the popup's origin at the screen
            // centre.
            setX(width / 2f);
            setY(height / 2f);
            // The popup starts transparent, hidden and scaled down by BLACK_FRONT_ALPHA, so the
            // tween in initialize can fade it in and grow it to _mcScale.
            this.mc.alpha = 0f;
            this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;
            this.mc.scaleX = _mcScale * BLACK_FRONT_ALPHA;
            this.mc.Visible = false;
        }

        public void initialize(MissionRewardInfo data
        )
        {
            // Captured by the button handlers so they dispatch on this dialog.
            RewardGetDialog self = this;

            string text = MasterText.GetText(24000000);
            setTxt("txt", text);
            setRune1(data.rune1);
            setRune2(data.rune2);
            setRewardMateria(data.rewardMateria);
            setRewardOrb(data.rewardOrb);
            setRewardCrystal(data.rewardCrystal);
            setFlag(data.rewardFlagNameLwf);
            // Runs after every setter because it places only the parts they left visible.
            _updateRewardPosition();
            _btnClose.init();
            // Each tap dispatches the literal name held in RewardGetDialogEvent.CLOSE or OK, and
            // finalize clears these handlers.
            _btnClose.AddEH(SubButton.PRESS, () => {

                self.DispatchE("CLOSE_RewardGetDialogEvent");
            });
            _btnOk.init();
            _btnOk.AddEH(SubButton.PRESS, () => {

                self.DispatchE("OK_RewardGetDialogEvent");
            });
            mc.Visible = true;
            // Fades alpha to 1 and scales from the shrunk start to _mcScale with a Back.Out ease,
            // which overshoots before settling.
            TweenLWF.LWFTween.AddTween(mc).Alpha(1f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(TweenLWF.Tween.Easing.Back.Out).Start();
        }

        public void setRune1(MissionRuneData rune
        )
        {
            // A null rune hides the slot so the layout skips it.
            if (rune == null)
            {
                _rune1.Visible = false;
            }
            else
            {
                _rune1.SetText("txtName", rune.name);
                // Detaching the previous child first stops repeated calls from stacking two rune
                // graphics under the same name.
                _targetRune1.DetachLWFObject("reward_rune1");
                _numRune1.setNum(rune.number);
                // The asset name joins the "rune_m." prefix to the rune's lwfName. The attach name
                // is the one finalize detaches.
                _attachLWF(_targetRune1, "rune_m." + rune.lwfName, "reward_rune1");
            }
        }

        public void setRune2(MissionRuneData rune
        )
        {
            if (rune == null)
            {
                _rune2.Visible = false;
            }
            else
            {
                _rune2.SetText("txtName", rune.name);
                _targetRune2.DetachLWFObject("reward_rune2");
                _numRune2.setNum(rune.number);
                _attachLWF(_targetRune2, "rune_m." + rune.lwfName, "reward_rune2");
            }
        }

        public void setFlag(string flagName
        )
        {
            // A null flag hides the slot; otherwise the "flag_l." asset replaces any earlier one
            // under "reward_flag".
            if (flagName == null)
            {
                _flag.Visible = false;
            }
            else
            {
                _targetFlag.DetachLWFObject("reward_flag");
                _attachLWF(_targetFlag, "flag_l." + flagName, "reward_flag");
            }
        }

        public void setRewardMateria(int value
        )
        {
            // A count of zero or less hides the row, so the layout neither stacks it nor counts it
            // toward hasReward.
            if (value > 0)
            {
                _materia.Visible = true;
                _numMateria.setNum(value);
            }
            else
            {
                _materia.Visible = false;
            }
        }

        public void setRewardOrb(int value
        )
        {
            if (value > 0)
            {
                _orb.Visible = true;
                _numOrb.setNum(value);
            }
            else
            {
                _orb.Visible = false;
            }
        }

        public void setRewardCrystal(int value
        )
        {
            if (value > 0)
            {
                _crystal.Visible = true;
                _numCrystal.setNum(value);
            }
            else
            {
                _crystal.Visible = false;
            }
        }

        private void _updateRewardPosition()
        {
            // Visible reward rows stack downward from -27.7 in steps of 40. With orb hidden,
            // materia sits at -27.7 and crystal at 12.3.
            float posY = -27.7f;

            ListEx<LWF.Movie> listEx = new ListEx<LWF.Movie>();
            listEx.Add(_materia);
            listEx.Add(_orb);
            listEx.Add(_crystal);
            ListEx<LWF.Movie> rewardMcs = listEx;

            ListEx<float> listEx2 = new ListEx<float>();
            listEx2.Add(40f);
            listEx2.Add(40f);
            listEx2.Add(40f);
            ListEx<float> rewardHeights = listEx2;
            bool hasReward = false;
            for (int i = 0; i < 3; i++)
            {
                if (rewardMcs[i].Visible)
                {
                    hasReward = true;
                    rewardMcs[i].y = posY;
                    posY += rewardHeights[i];
                }
            }
            // Columns run left to right as rune1, rune2, flag, then the reward stack. Each is
            // 119.35 wide except the reward column at 136.75, and a 15 gap is added only when a
            // column already precedes.
            float posX = 0f;
            if (_rune1.Visible)
            {
                _rune1.x = posX;
                posX += 119.35f;
            }
            if (_rune2.Visible)
            {
                if (posX > 0f)
                {
                    posX += 15f;
                }
                _rune2.x = posX;
                posX += 119.35f;
            }
            if (_flag.Visible)
            {
                if (posX > 0f)
                {
                    posX += 15f;
                }
                _flag.x = posX;
                posX += 119.35f;
            }
            if (hasReward)
            {
                if (posX > 0f)
                {
                    posX += 15f;
                }
                _materia.x = (_orb.x = (_crystal.x = posX));
                posX += 136.75f;
            }
            // Shifting everything left by half the total width centres the row on 0. For example,
            // rune1 plus rewards are placed at 0 and 134.35 with a total of 271.1, so they end at
            // -135.55 and -1.2.
            float offsetX = -posX / 2f;
            _rune1.x += offsetX;
            _rune2.x += offsetX;
            _flag.x += offsetX;
            _materia.x += offsetX;
            _orb.x += offsetX;
            _crystal.x += offsetX;
        }

        private void _close()
        {
            DispatchE("CLOSE_RewardGetDialogEvent");
        }

        override public void finalize()
        {
            // Handlers are cleared before each button is finalized, which drops the closures that
            // hold this dialog.
            _btnClose.ClearEH(SubButton.PRESS);
            _btnClose.finalize();
            _btnClose = null;
            _btnOk.ClearEH(SubButton.PRESS);
            _btnOk.finalize();
            _btnOk = null;
            _materia = null;
            _orb = null;
            _crystal = null;
            _numMateria.finalize();
            _numMateria = null;
            _numOrb.finalize();
            _numOrb = null;
            _numCrystal.finalize();
            _numCrystal = null;
            _rune1 = null;
            _rune2 = null;
            // Detaches by the same names the setters used for the attached rune and flag graphics.
            _targetRune1.DetachLWFObject("reward_rune1");
            _targetRune2.DetachLWFObject("reward_rune2");
            _targetRune1 = null;
            _targetRune2 = null;
            _targetFlag.DetachLWFObject("reward_flag");
            _targetFlag = null;
            _flag = null;
            _numRune1.finalize();
            _numRune1 = null;
            _numRune2.finalize();
            _numRune2 = null;

            base.finalize();
        }
    }

    /// <summary>
    /// These are the event names the dialog dispatches. initialize and _close repeat them as
    /// literal strings, so renaming one means changing both places.
    /// </summary>
    public class RewardGetDialogEvent
    {
        public const string CLOSE = "CLOSE_RewardGetDialogEvent";
        public const string OK = "OK_RewardGetDialogEvent";
    }
}
