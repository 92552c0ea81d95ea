/*
 * Callback type that takes one RecvInfo argument and returns nothing.
 */
namespace Izanagi
{
	public delegate void OnReceive(RecvInfo info);
}
