/*
 * One cell of the daily bonus row, showing the day label, the bonus amount and an already-checked
 * mark. checkTodayBonus attaches an effect movie over the mark and waits. It then shows the mark,
 * plays a sound and, after a further wait, raises ON_CHECK, which the row listens for.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ListUnitLoginBonusSeven : ViewBase
	{
		public static string ON_CHECK = "ON_CHECK_ListUnitLoginBonusSeven";
		
		private string TXT_day = "txtDay";
		private NumDigit8 _numBonus;
		private LWF.Movie _checkMc;
		private int _dayNum;
		private LWF.Movie _black;
		
		
		private string LINKAGE_EFFECT = "_loginBonusSeven__list__unit_effectBonus";
		
		public ListUnitLoginBonusSeven(LWF.Movie mc) : base (mc)
		{
			this._numBonus = new NumDigit8(this.mc.SearchMovieInstance("numBonus", true));
			this._checkMc = this.mc.SearchMovieInstance("checkMc", true);
			this._black = this.mc.SearchMovieInstance("black", true);
		}
		
		public void init(int numDay, string bonusType, int bonusNum, bool isCheck)
		{
			this.setTxt(this.TXT_day, numDay + "日目");
			this._numBonus.setNum(bonusNum);
			this._dayNum = numDay;
			// The check mark and the dark overlay share one flag, so a previously claimed day
			// starts marked and darkened.
			this._checkMc.Visible = isCheck;
			this._black.Visible = isCheck;
		}
		
		public int getDayNum()
		{
			return this._dayNum;
		}
		
		public void checkTodayBonus()
		{
			ListUnitLoginBonusSeven self = this;
			this.mc.AttachMovie(self.LINKAGE_EFFECT, "effect", -1, false, null,
				delegate(Movie a) {// onLoaded
					
					Movie mcEffect = a;
					mcEffect.x = self._checkMc.x;
					mcEffect.y = self._checkMc.y;
					
					TweenLWF.LWFTween.AddTween(mcEffect).Delay(20).OnComplete(delegate(Movie __) {
							self._onCheck();
							SusanooSoundEngine.GetInstance().Play(1903002);
						}).Start();
				},null,null,null,null);
		}
		
		private void _onCheck()
		{
			ListUnitLoginBonusSeven self = this;
			this._checkMc.Visible = true;
			// The expression gives a 15-unit delay before ON_CHECK, following the effect's own
			// 20-unit delay.
			TweenLWF.LWFTween.AddTween(this._checkMc).Delay(20 -5).
				OnComplete(delegate(Movie __) {
					self.DispatchE(ListUnitLoginBonusSeven.ON_CHECK);
				}).Start();
		}
		
		public override void finalize ()
		{
			// Only checkTodayBonus attaches "effect", so the lookup avoids detaching a child that
			// was never added.
			if(this.mc["effect"] != null)
				this.mc.DetachMovie("effect");
			
			this._numBonus.finalize();
			this._numBonus = null;
			this._checkMc = null;
			
			base.finalize ();
		}
		
		
	}

}
