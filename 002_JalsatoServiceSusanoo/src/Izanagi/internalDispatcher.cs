/*
 * Generic callback type that takes a single item of type T and returns nothing.
 */
namespace Izanagi
{
	public delegate void internalDispatcher<T>(T item);
}
