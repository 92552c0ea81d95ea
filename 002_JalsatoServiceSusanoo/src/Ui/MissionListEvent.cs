/*
 * Names the three event strings MissionList dispatches for category, reward and info presses.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class MissionListEvent
	{
		public const string PRESS_CATEGORY = "PRESS_CATEGORY_MissionListEvent";
		
		public const string PRESS_REWARD_GET = "PRESS_REWARD_GET_MissionListEvent";
		
		public const string PRESS_INFO = "PRESS_INFO_MissionListEvent";
	}
}
