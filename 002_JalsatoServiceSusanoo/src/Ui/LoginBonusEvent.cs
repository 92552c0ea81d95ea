/*
 * Event names that LoginBonus dispatches after the day check and on OK.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class LoginBonusEvent
	{
		public const string ON_CHECK = "ON_CHECK_LoginBonusEvent";
		public const string OK = "OK_LoginBonusEvent";
	}
}
