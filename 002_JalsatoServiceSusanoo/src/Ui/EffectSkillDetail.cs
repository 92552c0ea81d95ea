/*
 * Wraps one DetailEffectSkillDetail built from the "skillEffectDetail" instance and passes an
 * effect's data to it through init. finalize tears the child down, detaches the "disableSheet"
 * movie and then runs the base teardown.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    class EffectSkillDetail : ViewBase
    {
        private DetailEffectSkillDetail  _effectDetail=null;

        public EffectSkillDetail(Movie mc) : base(mc)
        {
            this._effectDetail = new  DetailEffectSkillDetail( this.mc.SearchMovieInstance("skillEffectDetail"));
        }

        public void init(SkillDetailEffectData skillEffect)
        {

            var self = this;
            this._effectDetail.init(skillEffect);
        }

        #region Finalize

        public override void finalize()
        {
            // The null check makes a second finalize call skip the child teardown and the detach,
            // though base.finalize still runs.
            if (this._effectDetail != null)
            {

                this._effectDetail.finalize();
                mc.DetachMovie("disableSheet");
                this._effectDetail = null;
            }

            base.finalize();
        }

        #endregion Finalize
    }
}
