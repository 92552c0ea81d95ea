/*
 * Common response envelope with a status byte, error and mission_complete integers, and meta data
 * that lists master versions and client info.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public abstract class ResponseBase<RES>
		where RES : ResponseBase<RES>, new()
	{
		public enum Status
		{
			ERROR = 0,
			SUCCESS = 1,
			MAINTENANCE = 2
		}
		
		public class MasterInfo
		{
			public int master_category;
			public string version;
		}

		public class Client
		{
			public int deveice;
			public string required;
			public string latest;
			public string url;
		}

		public class Meta
		{
			public MasterInfo[] master;
			public Client[] client;
		}

		public byte status;
		public int error;
		public int mission_complete;
		public ResponseBase<RES>.Meta meta;

		public bool Success
		{
			get
			{
				// Only the byte value 1 is success; 0 (ERROR), 2 (MAINTENANCE) and any other value
				// give false.
				return this.status == (byte)ResponseBase<RES>.Status.SUCCESS;
			}
		}


	}
}
