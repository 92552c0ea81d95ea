/*
 * Callback type that takes one EventInfo argument and returns nothing.
 */
namespace Izanagi
{
	public delegate void OnEvent(EventInfo info);
}
