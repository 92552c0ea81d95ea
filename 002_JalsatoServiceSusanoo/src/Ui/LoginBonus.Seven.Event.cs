/*
 * Event names that LoginBonusSeven dispatches to its listeners.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class LoginBonusSevenEvent
	{
		public const string ON_CHECK = "ON_CHECK_LoginBonusEvent";
		public const string OK = "OK_LoginBonusEvent";
	}
}
