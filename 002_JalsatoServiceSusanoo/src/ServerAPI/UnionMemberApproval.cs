/*
 * Approves or rejects a union join notification by id; the response returns the union and a result
 * code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionMemberApproval : CommandBase<UnionMemberApproval.Request, UnionMemberApproval.Response>
	{		
		/// <summary>
		/// Named values for the response code, grouped as 7010xx and 7020xx numbers.
		/// </summary>
		public enum Code
		{		
			UnionNotFound                 = 701001,
			NotQualified                  = 701005,
			NotAuthorized                 = 701006,
			InvalidJoinStatus             = 701007,
			NotificationNotFound          = 702001,
			InvalidNotificationType       = 702002
		}
		
		public class Request : RequestBase<Request>
		{
			public ulong player_notification_union_id;
			public Union.Member.ApprovalType approval;
		}

		public class Response : ResponseBase<Response>
		{
			public Union union;
			public uint code;
		}
	}
}
