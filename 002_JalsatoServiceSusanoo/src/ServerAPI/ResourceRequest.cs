namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Request base that holds before and after balances of materia, orb and crystal as long
	/// values.
	/// </summary>
	public abstract class ResourceRequest<REQ> : RequestBase<REQ>
		where REQ : ResourceRequest<REQ>, new()
	{
		public long materia_before;
		public long materia_after;
		public long orb_before;
		public long orb_after;
		public long crystal_before;
		public long crystal_after;
	}
}
