/*
 * Fetches realtime connection details; the response carries a host, a port and a session token.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class RtsGet : CommandBase<RtsGet.Request, RtsGet.Response>
	{
		public class Request : RequestBase<Request>
		{
		}

		public class Response : ResponseBase<Response>
		{
			public string host;
			public int port;
			public string session_token;
		}
	}
}
