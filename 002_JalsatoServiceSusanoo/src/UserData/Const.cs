using Jalsato.Service.Susanoo.ServerAPI;

namespace Jalsato.Service.Susanoo.UserData
{
	public static class Const
	{
		public static class Common
		{
			/// <summary>
			/// Reward type of a reply that pays out crystals.
			/// </summary>
			public const PlayerFieldObjectObstacleDeleteComplete.Type RESOURCE_TYPE_CRYSTAL = PlayerFieldObjectObstacleDeleteComplete.Type.Crystal;
		}
	}
}
