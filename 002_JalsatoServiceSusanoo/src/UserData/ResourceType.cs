/*
 * Generic change callback that receives the sender plus an increase and a limit, both as long.
 */
namespace Jalsato.Service.Susanoo.UserData
{
	public delegate void ChangeEventHandler<T>(T sender, long increase, long limit);
}
