/*
 * Plays a named lord's cut-in by attaching that lord's LWF under the lordRoot instance inside the
 * cutIn child. When the movie raises EndCutIn, it dispatches END. init must be called after
 * construction, and finalize removes the handler and the attached movie.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 君主のカットインを扱う
    /// </summary>
    class BattleCutInLord : ViewBase
    {
        private LWF.Movie _cutIn;
        private LWF.Movie _lordTarget;

        public BattleCutInLord(LWF.Movie mc)
            : base(mc)
        {
            _cutIn = this.mc.SearchMovieInstance("cutIn", true);
            _lordTarget = _cutIn.SearchMovieInstance("lordRoot", true);
            // Sets the child's rate to the parent's, so the attached lord movie plays in step with
            // it.
            _lordTarget.lwf.SetFrameRate(this.mc.lwf.frameRate);
        }

        public static string END = "END_BattleCutInLord";

        public void init(string lordName)
        {
            // For lordName "Abc", this attaches "battleCutIn.Abc" as instance "cutInAbc".
            _attachLWF(
                _lordTarget,
                "battleCutIn." + lordName,
                "cutIn" + lordName,
                null,
                false
            );

            lwfSetEventHandler("EndCutIn", (m, b) =>
            {
                _endCutIn();
            });
        }

        private void _endCutIn()
        {
            // Clearing before dispatching means a repeated EndCutIn cannot raise END twice.
            lwfClearEventHandler("EndCutIn");
            DispatchE(END);
        }

        public override void finalize()
        {
            lwfClearEventHandler("EndCutIn");

            if (_lordTarget["cutIn"] != null)
            {
                _lordTarget.DetachLWFObject("cutIn");
            }

            _lordTarget = null;
            _cutIn = null;
            base.finalize();
        }
    }
}
