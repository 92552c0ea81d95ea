/*
 * Five error levels declared in order from Log to Crash, with implicit values zero to four.
 */
namespace Jalsato.Ville
{
	public enum LErrorLevel
	{
		Log,
		NotifyServer,
		NotifyUser,
		ServerError,
		Crash
	}
}
