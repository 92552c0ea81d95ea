/*
 * Shows another player's trophy count, which init sets and finalize releases.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 他人のフィールド。 トロフィーの数
    /// </summary>
    internal class TrophyViewAnotherField : ViewBase
    {
		private NumDigit8 _num;

        public TrophyViewAnotherField(LWF.Movie mc) : base(mc)
        {
			_num = new NumDigit8(this.mc.SearchMovieInstance("num"));
        }

        /// <summary>
        /// ushort widens to int, so counts run from 0 to 65535.
        /// </summary>
        public void init(ushort trophyNum)
        {
			_num.setNum(trophyNum);
        }

        public override void finalize()
        {
			_num.finalize();
            _num = null;
        }
    }
}
