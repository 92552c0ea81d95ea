// Stand-in for the F.O.X ad-tracking plug-in (FoxPlugin): LTV points are not sent anywhere.
public static class FoxPlugin
{
	public static void sendLtv(int ltvId)
	{
	}
}
