/*
 * Defines the shield table, where the TypeSpecific of a Shop row names a field object, and looks
 * up a shield's AvailableTime by that field object.
 */
namespace Jalsato.Service.Susanoo
{
	using System;

	public class MasterShield : MasterBase<uint, MasterShield, MasterShield.Element>
	{
		public enum ShieldType : byte
		{
			Battle = 0,
			Shop = 1,
		}

		public class Element
		{
			public uint Id { get; protected set; }
			public ShieldType Type { get; protected set; }
			public long AvailableTime { get; protected set; }
			public uint TypeSpecific { get; protected set; }	// in this case, MasterFieldObjectId
		}

		/// <summary>
		/// Only rows of type Shop match, and the first matching row in All wins. When no row
		/// matches, the method throws ArgumentException instead of returning a default.
		/// </summary>
		public static long GetTimeByFieldObjectId(uint masterFieldObjectId)
		{
			foreach (var data in All)
			{
				if (data.Type == ShieldType.Shop && data.TypeSpecific == masterFieldObjectId)
					return data.AvailableTime;
			}
			throw new ArgumentException("no shield for " + masterFieldObjectId);
		}
	}
}
