/*
 * Holds the event names RuneDetail dispatches, with the selected RuneData, for sell, repair,
 * equip, and adding or removing a favourite.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneDetailEvent
	{
		public const string SELL = "SELL_RuneDetailEvent";
		public const string REPAIR = "REPAIR_RuneDetailEvent";
		public const string EQUIP = "EQUIP_RuneDetailEvent";
        public const string SET_FAVORITE = "SET_FAVORITE_RuneDetailEvent";
        public const string REMOVE_FAVORITE = "REMOVE_FAVORITE_RuneDetailEvent";
		public RuneDetailEvent ()
		{
		}
	}
}
