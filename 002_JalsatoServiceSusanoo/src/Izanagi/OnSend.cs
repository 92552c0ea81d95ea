/*
 * Callback type that takes one SendInfo argument and returns nothing.
 */
namespace Izanagi
{
	public delegate void OnSend(SendInfo info);
}
