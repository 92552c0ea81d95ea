using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// A server call as the communication engine queues, sends and answers it.
	/// </summary>
	public interface ICommand
	{
		string EndPoint { get; }
		string Server { get; }
		bool Blocking { get; }
		bool ShouldModifyCommandsInQueue { get; }
		int RetryCount { get; set; }
		bool ShouldRetry { get; set; }
		string RequestPayload();
		void OnReceive(string json, string request);
		void ModifyQueue(Queue<ICommand> queue);
		void SetMessageId(int id);
	}
}
