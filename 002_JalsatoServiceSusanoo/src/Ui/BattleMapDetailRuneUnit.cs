/*
 * One rune tile in the scroll strip. init chooses the "obtained" or "not_obtained" frame. An
 * obtained rune shows its name and its own graphic, while one not obtained shows a shade picked by
 * whether its name contains "A", then "B", and otherwise C. The unit also tracks the info button's
 * press state and reports a hit box for the strip's touch tests.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleMapDetailRuneUnit : ViewBase
    {
        public static string PRESS = "PRESS_RUNE_EQUIP_UNIT";

        private LWF.Movie _btnInfoMc;

        private LWF.Movie _obtainedMc;

        private LWF.Movie _btnMc;

        private LWF.Button _btn;

        private LWF.Movie _runeTarget;

        private bool _isObtained;

        private RuneData _runeData;

        private bool _isBtnInfoPress;

        public BattleMapDetailRuneUnit(LWF.Movie mc) : base(mc)
        {
            _btnInfoMc = this.mc.SearchMovieInstance("btnInfo");
            _btnMc = this.mc.SearchMovieInstance("btnMc");
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _runeTarget = this.mc.SearchMovieInstance("runeTarget");
            _obtainedMc = this.mc.SearchMovieInstance("obtained");
        }

        public void init(RuneData runeData, bool isObtained)
        {
            _runeData = runeData;
            _isObtained = isObtained;

            if(isObtained)
            {
                mc.GotoAndStop("obtained");
                mc.SetText("txtName", _runeData.getJName());
                _attachLWF(_runeTarget, "rune_m." + _runeData.getName(), "rune");
            }
            else
            {
                mc.GotoAndStop("not_obtained");

                // A name containing both "A" and "B" gets the A shade, because "A" is checked
                // first.
                if(_runeData.getName().IndexOf("A") >= 0)
                {
                    _attachLWF(_runeTarget, "rune_m_shade.A", "rune");
                }
                else if(_runeData.getName().IndexOf("B") >= 0)
                {
                    _attachLWF(_runeTarget, "rune_m_shade.B", "rune");
                }
                else
                {
                    _attachLWF(_runeTarget, "rune_m_shade.C", "rune");
                }
            }
            _btnInfoMc.GotoAndStop("def");
            _isBtnInfoPress = false;
        }

        public void onPressInfo()
        {
            _isBtnInfoPress = true;
            _btnInfoMc.GotoAndPlay("press");
        }

        public void onReleaseInfo()
        {
            // The guard means that repeated releases, as _endSwipe can make, play the release
            // animation only once per press.
            if(!_isBtnInfoPress) return;
            _btnInfoMc.GotoAndPlay("release");
            _isBtnInfoPress = false;
        }

        public RuneData getRuneData()
        {
            return _runeData;
        }

        public bool getIsObtained()
        {
            return _isObtained;
        }

        /// <summary>
        /// The box starts at the unit's own origin and spans the button's size scaled by _btnMc's
        /// scale, in the strip's coordinates.
        /// </summary>
        public SizeData getBtnInfoSize()
        {
            float minX = mc.x;
            float maxX = mc.x + _btn.width * _btnMc.scaleX;
            float minY = mc.y;
            float maxY = mc.y + _btn.height * _btnMc.scaleY;
            SizeData dataSize = new SizeData(minX, maxX, minY, maxY);
            return dataSize;
        }

        public override void finalize()
        {
            // Both branches of init attach the graphic under the name "rune", so this single
            // detach covers either case.
            _runeTarget.DetachLWFObject("rune");
            _runeData = null;
            base.finalize();
        }
    }
}
