/*
 * Shows a three-digit percentage and a damage image: init sets the number, jumps the image to
 * frame damageLv and stops the clip, and show later starts its playback.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using UnityEngine;
	using LWF;

	//復発率
	internal class BattleResultDamageView: ViewBase
	{
		private NumDigit3 _numPercent;
		private Movie _damageImage;
		private string _label;
		
		public BattleResultDamageView(Movie mc): base(mc)
		{
			_numPercent = new NumDigit3((Movie)mc.SearchMovieInstance("numDamage", true));
			
			_damageImage =(Movie)mc.SearchMovieInstance("damageImage", true);
		}
		
		public void init(int nDamage, int damageLv) {
			
			_numPercent.setNum(nDamage);
			_damageImage.GotoAndStop(damageLv);
			mc.Stop();
			
		}
		
		public void show() {
			mc.Play();
		}
		
		public override void finalize()
		{
			this._numPercent.finalize();
			this._numPercent = null;
			
			base.finalize();
		}
	}
}
