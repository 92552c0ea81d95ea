using System;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// A command sent over the real-time connection instead of HTTP; Send starts it and onReceive
	/// reports the reply.
	/// </summary>
	public interface IRtsCommand : ICommand
	{
		event Action<ICommand, RtsClient.RtsResponse> onReceive;
		void Send();
	}
}
