/*
 * Wraps the RestTimeView found as "restTimeView"; init hands the remaining time to its timeCount
 * with true, and finalize releases it before the base view.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailUpgradeTimeView : ViewBase
    {
		private RestTimeView _restTimeView;

		public BuildingDetailUpgradeTimeView(LWF.Movie mc) : base(mc)
		{
			_restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true), false);
		}

		public void init(int restTime)
		{
			_restTimeView.timeCount(restTime, true);
		}

		public override void finalize()
		{
			_restTimeView.finalize();
			_restTimeView = null;
			base.finalize();
		}
	}
}
