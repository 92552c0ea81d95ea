/*
 * Shows the current and next level of a soldier that can be upgraded. The before-levelup panel
 * creates this view or the locked-condition view, which shows the same pair of numbers.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class UpgradeExpSoldierLevelupDetail : ViewBase
    {
        public UpgradeExpSoldierLevelupDetail(Movie mc)
            : base(mc)
        {
            _numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter"));
            _numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore"));
        }

        public void init(int nowLv, int nextLv)
        {
            _numLVBefore.setNum(nowLv);
            _numLVAfter.setNum(nextLv);
        }

        public override void finalize()
        {
            _numLVAfter.finalize();
            _numLVAfter = null;
            _numLVBefore.finalize();
            _numLVBefore = null;
            base.finalize();
        }

        NumDigit3 _numLVBefore;
        NumDigit3 _numLVAfter;
    }
}
