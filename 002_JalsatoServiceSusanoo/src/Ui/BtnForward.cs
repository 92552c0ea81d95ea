/*
 * Sub-button that shows a number by stopping its numForward clip on that frame. The number is also
 * stored so that getNumForward returns it without reading the clip.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BtnForward : SubButton
    {
        private Movie _numForward;
        private int _nowNum;

        public BtnForward(Movie mc) : base(mc)
        {
            _numForward = this.mc.SearchMovieInstance("numForward");
        }

        public void setNumForward(int num)
        {
            _nowNum = num;
            _numForward.GotoAndStop(num);
        }

        public int getNumForward()
        {
            return _nowNum;
        }

        public override void finalize()
        {
            _numForward.Stop();
            _numForward = null;
            base.finalize();
        }
    }
}
