/*
 * Plays the effect clip at full opacity when shown and stops it at half opacity when hidden.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class EffectShowcase : ViewBase
	{
		public EffectShowcase(LWF.Movie mc) : base(mc)
		{
		}
		
		public void show()
		{
			this.mc.Play();
			this.mc.alpha = 1f;
		}
		
		public void hide()
		{
			this.mc.Stop();
			this.mc.alpha = 0.5f;
		}
	}
}
