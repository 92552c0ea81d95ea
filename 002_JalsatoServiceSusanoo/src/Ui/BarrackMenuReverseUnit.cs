/*
 * Represents one reserved soldier in the scroll row: an icon loaded by soldier name, a three-digit
 * count and a minus button. The scroll view creates it through initialize, changes the count with
 * setMakeNum, hit-tests the minus button through getBtnSize and asks this class to play the press
 * or release animation.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BarrackMenuReverseUnit : ViewBase
    {
        public int id;

        public int numMake;

        public string name;

        private NumDigit3 _num;

        private SubButton _btnMinus;

        private LWF.Movie _target;

        public BarrackMenuReverseUnit(LWF.Movie mc) : base(mc)
        {
            this._num = new NumDigit3(this.mc.SearchMovieInstance("num", true));
            this._btnMinus = new SubButton(this.mc.SearchMovieInstance("btnMinus", true));
            this._target = this.mc.SearchMovieInstance("target", true);
            // The icon holder is scaled to 65 percent on both axes.
            this._target.scaleX = (this._target.scaleY = 0.65f);
        }

        public void initialize(string name, int numMake)
        {
            this._btnMinus.init();
            this.setLwf(name);
            this.setMakeNum(numMake);
        }

        public void setLwf(string name)
        {
            this.name = name;
            // The icon is keyed by "icon." plus the soldier name, which finalize uses to detach
            // it.
            this._attachLWF(this._target, "icon_big." + name, "icon." + name, null, false);
        }

        public void setMakeNum(int value)
        {
            this.numMake = value;
            this._num.setNum(value);
        }

        public void incrementNum()
        {
            this.setMakeNum(this.numMake + 1);
        }

        public void decrementNum()
        {
            this.setMakeNum(this.numMake - 1);
        }

        public SizeData getBtnSize()
        {
            // Returns a 42 by 45 rect in the row's coordinates, starting from the button's
            // position plus the unit's. Example: a unit at x 288 with its button at x 90 spans 378
            // to 420.
            var num = this.mc.x + this._btnMinus.mc.x;
            var num2 = this.mc.x + this._btnMinus.mc.x + 42f;
            var num3 = this.mc.y + this._btnMinus.mc.y;
            var num4 = this.mc.y + this._btnMinus.mc.y + 45f;
            var result = new SizeData(num, num2, num3, num4);
            return result;
        }

        public void press()
        {
            this._btnMinus.mc.GotoAndPlay("press");
        }

        public void release()
        {
            this._btnMinus.mc.GotoAndPlay("release");
        }

        public override void finalize()
        {
            this._num.finalize();
            this._num = null;
            this._btnMinus.finalize();
            this._btnMinus = null;
            // Detaches by the same "icon." name that `setLwf` attached it under.
            this._target.DetachLWFObject("icon." + this.name);
            this._target = null;
        }
    }
}
