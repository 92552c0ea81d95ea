/*
 * Shows why a soldier level-up is locked: the current and next level, plus the name and level of
 * the required building, with the building level positioned after the name.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class NecessaryConditionSoldierLevelupDetail : ViewBase
    {
        public NecessaryConditionSoldierLevelupDetail(Movie mc) : base(mc)
        {
            _numLVCondition = new NumDigit3(this.mc.SearchMovieInstance("numLVCondition"));
            _numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter"));
            _numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore"));
        }

        public void init(int nowLv, int nextLv, string buildName, int lvNum)
        {
            _numLVBefore.setNum(nowLv);
            _numLVAfter.setNum(nextLv);
            this.setTxt(TXT_condition, buildName);
            _numLVCondition.setNum(lvNum);

            // buildName must not be null, because its length sets the position.
            int len = buildName.Length;

            // Shifts the level number right by 24 per character of the name, starting from 539. A
            // five-character name puts it at 659. The number is then hidden after it has been
            // positioned.
            _numLVCondition.setX(DEF_X + (24 * len));
            _numLVCondition.mc.Visible = false;
        }

        public override void finalize()
        {
            _numLVAfter.finalize();
            _numLVAfter = null;
            _numLVBefore.finalize();
            _numLVBefore = null;
            _numLVCondition.finalize();
            _numLVCondition = null;
            base.finalize();
        }
        NumDigit3 _numLVCondition;
        NumDigit3 _numLVAfter;
        NumDigit3 _numLVBefore;

        int DEF_X = 539;
        string TXT_condition = "conditionTxt";
    }
}
