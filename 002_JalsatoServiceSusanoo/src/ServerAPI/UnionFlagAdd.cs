/*
 * Resource-spending command that places a union flag by field object id and event time; the
 * resource snapshots come from its base.
 */
using System;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionFlagAdd : ResourceCommandBase<UnionFlagAdd.Request, UnionFlagAdd.Response>
	{
		public class Request : ResourceRequest<Request>
		{
			public uint master_field_object_id;
			public Int64 event_time;
		}
		public class Response : ResponseBase<Response>
		{
		}
	}
}
