// Stand-in for the service tracker SDK (JalsatoServiceTracker.ServiceTracker): remembers the user id; nothing is sent.
namespace JalsatoServiceTracker
{
	public static class ServiceTracker
	{
		static string userId;

		public static void SetUserId(string id)
		{
			userId = id;
		}
	}
}
