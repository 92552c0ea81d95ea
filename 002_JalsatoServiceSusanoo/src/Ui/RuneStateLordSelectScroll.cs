/*
 * Drives the three rune-state sub-clips of a lord tile. init moves each clip to the frame label it
 * is given, and finalize stops the clips and drops their references.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneStateLordSelectScroll : ViewBase
	{
		private Movie _runeState1;

		private Movie _runeState2;

		private Movie _runeState3;

		#region Constructor

		public RuneStateLordSelectScroll(Movie mc)
			: base(mc)
		{
			_runeState1 = this.mc.SearchMovieInstance("runeState1");
			_runeState2 = this.mc.SearchMovieInstance("runeState2");
			_runeState3 = this.mc.SearchMovieInstance("runeState3");
		}

		#endregion

		#region implemented abstract members of ViewBase

		public override void finalize()
		{
			_runeState1.Stop();
			_runeState1 = null;
			_runeState2.Stop();
			_runeState2 = null;
			_runeState3.Stop();
			_runeState3 = null;

			base.finalize();
		}

		#endregion

		/// <summary>
		/// Each argument is used as a frame label of the matching clip, so it must exist in the LWF
		/// data.
		/// </summary>
		public void init(string state1, string state2, string state3)
		{
			_runeState1.GotoAndStop(state1);
			_runeState2.GotoAndStop(state2);
			_runeState3.GotoAndStop(state3);
		}
	}
}
