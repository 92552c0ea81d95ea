/*
 * Holds one rune effect: two icon keys, two text parts that RuneEffectUnit joins into the
 * displayed name, and a value shown as a percent or as a plain number.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class RuneEffectData
	{
		
		public string target;
		public string effect;
		public string jTarget;
		public string jEffect;
		
		public bool isPercent;
		public int value;
		
		
		public RuneEffectData(
			string target,
			string effect,
			string jTarget,
			string jEffect,
			bool isPercent, int value)
		{
			
			this.target = target;
			this.effect = effect;
			this.isPercent = isPercent;
			this.jTarget = jTarget;
			this.jEffect = jEffect;
			this.value = value;
		}
	}
}
