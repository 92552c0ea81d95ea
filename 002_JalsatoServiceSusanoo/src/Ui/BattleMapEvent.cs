/*
 * Defines the event names BattleMap dispatches to its owner; every value ends in
 * "_BattleMapEvent", so none can equal a child view's event string of the same kind.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BattleMapEvent
	{
		public const string BACK = "BACK_BattleMapEvent";
		public const string CLOSE = "CLOSE_BattleMapEvent";
		
		public const string PRE_GO_AREA = "PRE_GO_AREA_BattleMapEvent";
		public const string GO_AREA = "GO_AREA_BattleMapEvent";
		public const string GO_PVP = "GO_PVP_BattleMapEvent";
		
		public const string GO_STAGE = "GO_STAGE_BattleMapEvent";
		public const string SHOW_INFO = "SHOW_INFO_BattleMapEvent";

		public const string MOVING = "MOVING_BattleMapEvent";
	}
}
