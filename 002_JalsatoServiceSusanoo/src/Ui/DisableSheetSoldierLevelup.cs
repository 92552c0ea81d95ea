/*
 * Controls the cover sheet laid over a soldier level-up row: a three-digit level number and a text
 * movie, both found by name. init writes the required level, and setConditionVisible shows or
 * hides the number and the text together.
 */
using TweenLWF;
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class DisableSheetSoldierLevelup : ViewBase
    {
        private NumDigit3 _numLv;
        private Movie _txt;

        public DisableSheetSoldierLevelup(Movie mc) : base(mc)
        {
            _numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
            _txt = this.mc.SearchMovieInstance("txt", true);
        }
        
        public void init (int conditionLV) {
            _numLv.setNum(conditionLV);
        }

        public void setConditionVisible(bool boo) {
            _numLv.setVisible(boo);
            _txt.Visible = boo;
        }

        public override void finalize ()
        {
            // _txt is a plain Movie rather than a view wrapper, so the reference is only dropped.
            _txt = null;
            _numLv.finalize();
            _numLv = null;
            base.finalize();
        }
    }
}
