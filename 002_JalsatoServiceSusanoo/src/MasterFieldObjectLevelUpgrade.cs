/*
 * Holds the resource cost, time and reward experience for upgrading to each field object level.
 * Both getters pass the field object level id straight to the base Get and throw ArgumentException
 * when no row comes back. CancelReturn passes the row's resource quantity, cast to int, to
 * Converter.UpgradeCancelToRefund and returns its result.
 */
using System;
using Jalsato.Service.Susanoo.UserData;

namespace Jalsato.Service.Susanoo
{
	public class MasterFieldObjectLevelUpgrade : MasterBase<uint, MasterFieldObjectLevelUpgrade, MasterFieldObjectLevelUpgrade.Element>
	{
		public enum Type : byte
		{
			Materia = 0,
			Orb = 1,
			Crystal = 2
		}


		public class Element
		{
			public Element ()
			{
			}

			public uint MasterFieldObjectLevelId{ get; protected set; }

			public Type ResourceType{ get; protected set; }

			public uint ResourceQuantity{ get; protected set; }

			public uint TimeToComplete{ get; protected set; }

			public uint RewardExp{ get; protected set; }

			public int CancelReturn()
			{
				return Converter.UpgradeCancelToRefund((int)this.ResourceQuantity);
			}
		}

		private const int DECORATION_LEVEL = 1;

		public MasterFieldObjectLevelUpgrade () : base ()
		{
		}


		/// <summary>
		/// Unlike MasterFieldObjectLevel, a missing row is an exception here rather than a logged
		/// 0.
		/// </summary>
		public static uint GetTimeToCompleteByFieldObjectLevelId (uint fieldObjectLevelId)
		{
			Element element = Get (fieldObjectLevelId);
			if (element == null) {
				throw new ArgumentException ("Invalid id " + fieldObjectLevelId);
			}
			return element.TimeToComplete;
		}

		public static uint GetResourceQuantityByFieldObjectLevelId (uint fieldObjectLevelId)
		{
			Element element = Get (fieldObjectLevelId);
			if (element == null) {
				throw new ArgumentException ("Invalid id " + fieldObjectLevelId);
			}
			return element.ResourceQuantity;
		}
	}
}
