/*
 * Holds the message id and retry count that every request shown here inherits.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public abstract class RequestBase<REQ>
		where REQ : RequestBase<REQ>, new()
	{
		public int msg_id;
		public int retry_count;
	}
}
