// Registers the Java-side stand-ins of the SDK plug-ins with the Unity stand-in's Java bridge.
namespace Sdk
{
	public static class JavaStandIns
	{
		public static void RegisterAll()
		{
			UnityEngine.Host.Java.Register("net.jalsato.gamelib.ggllibraryunity.UnityPluginPayment", typeof(Sdk.Java.UnityPluginPayment));
			UnityEngine.Host.Java.Register("net.jalsato.unitystats.StatsPlugin", typeof(Sdk.Java.StatsPlugin));
			UnityEngine.Host.Java.Register("net.obtebex.tenmega.SusanooActivity", typeof(Sdk.Java.SusanooActivity));
		}
	}
}
