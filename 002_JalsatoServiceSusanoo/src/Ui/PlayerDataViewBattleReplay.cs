/*
 * Name plate for a replay: it sets the name text and stops the league clip on the frame named by
 * the league string. A null or empty league hides that clip instead of jumping to a frame.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class PlayerDataViewBattleReplay : ViewBase
    {
        private LWF.Movie _league;

        public PlayerDataViewBattleReplay(LWF.Movie mc) : base(mc)
        {
            _league = this.mc.SearchMovieInstance("league");
        }

        public void init(string name, string league)
        {
            mc.SetText("nameTxt", name);

            if(league == null || league == string.Empty)
            {
                _league.SetVisible(false);
            }
            else
            {
                _league.GotoAndStop(league);
            }
        }

        public override void finalize()
        {
            _league = null;
            base.finalize();
        }
    }
}
