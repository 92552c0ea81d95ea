/*
 * Lists four client connection events: connect success, connect failure, disconnect and network
 * error.
 */
namespace Izanagi
{
	public enum ClientEvent
	{
		ConnectSuccess,
		ConnectFailure,
		Disconnect,
		NetworkError
	}
}
