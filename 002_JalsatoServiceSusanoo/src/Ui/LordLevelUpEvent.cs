/*
 * Names of the events for pressing the level-up button and the crystal button, kept as constants
 * so senders and listeners share one spelling.
 */
namespace Jalsato.Service.Susanoo.Ui
{
//	===========================================================
//	Class	: LordLevelUpEvent
//	Date	: 2013/06/04
//	===========================================================
	internal class LordLevelUpEvent
	{
		public const string ON_PRESS_LEVELUP_BUTTON = "ON_PRESS_LEVELUP_BUTTON_LordLevelUpEvent";
		public const string ON_PRESS_USE_CRYSTAL_BUTTON = "ON_PRESS_USE_CRYSTAL_BUTTON_LordLevelUpEvent";
		
		public LordLevelUpEvent () {
		}
	}
}
