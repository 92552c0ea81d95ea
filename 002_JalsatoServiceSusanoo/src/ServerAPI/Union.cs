/*
 * Union data model that the union commands share. It holds enums for join qualification, talk,
 * style, required trophy tier, ranking league, and member status, role and approval. It also holds
 * nested member, unit and donation records next to the union's own fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class Union
	{
		public enum QualifyType
		{
			Anyone,
			InviteOnly,
			Close
		}
		
		public enum TalkType
		{
			Shiteinashi,
			Sukuname,
			Futsu,
			Ooi
		}
		
		public enum StyleType
		{
			Shiteinashi,
			Mattari,
			Bochibochi,
			Sokosoko,
			Gattsuri
		}
		
		public enum RequiredTrophy
		{
			LayerAny,
			Layer1,
			Layer2,
			Layer3,
			Layer4,
			Layer5
		}
		
		/// <summary>
		/// Tiers start at multiples of ten, and each has three ranks counting up from its base; for
		/// example, Silver3 is 11, Silver2 is 12 and Silver1 is 13, while Champion stands alone at
		/// 91.
		/// </summary>
		public enum RankingLeague
		{
			Bronce3 = 1,
			Bronce2,
			Bronce1,
			
			Silver3 = 11,
			Silver2,
			Silver1,
			
			Gold3 = 21,
			Gold2,
			Gold1,
			
			Crystal3 = 31,
			Crystal2,
			Crystal1,
			
			Master3 = 41,
			Master2,
			Master1,
			
			Champion = 91
		}

		public class Member
		{
			public enum Status
			{
				Done = 1,
				Dissaproved,
				Refused
			}
			
			public enum Role
			{
				Member,
				Elder,
				Leader,
				/// <summary>
				/// Unclassified is fixed at 255, while the other roles take 0 to 2.
				/// </summary>
				Unclassified = 255
			}
			
			public enum ApprovalType
			{
				Rejected = 0,
				Approved = 1
			}

			/// <summary>
			/// Donation and receipt counters kept for total, weekly and daily periods.
			/// </summary>
			public class Soldier
			{
				public uint total_donate;
				public uint total_receive;
				public uint weekly_donate;
				public uint weekly_receive;
				public uint daily_donate;
				public uint daily_receive;
			}

			public string name;
			public ulong player_id;
			public ushort level;
			public Status status;
			public Role role;
			public ushort trophy;
			/// <summary>
			/// Starts at 16 for a new instance until it is assigned.
			/// </summary>
			public uint league_id = 16;
			public Soldier soldier;
		}

		public class Unit
		{
			public uint master_field_object_id;
			public uint soldier_level;
			public uint quantity;
		
		}

		public class Donation
		{
			public ulong target_player_id;
			public uint quantity;
		
		}

		public ulong union_id;
		public string union_name;
		public uint master_field_object_id;
		public string message;
		public QualifyType qualify;
		public ushort union_trophy;
		public ushort union_members;
		public RequiredTrophy required_trophy;
		public TalkType talk;
		public StyleType style;
		public uint master_union_league_id;
	}
}
