/// <summary>
/// Loading indicator shown while interaction is blocked (view "Common.Loading"). Covers the screen like the other
/// common views; it has no handlers of its own.
/// </summary>
public class LwfCommonLoading : LwfIntegration
{
	public override void OnPostLoad(object obj)
	{
		base.OnPostLoad(obj);
		LWFTypeScriptCompatibleObject.FitToTSCordinates(this);

		int virtualWidth;
		int virtualHeight;
		bool retina;
		LwfUI.GetScreenVirtualSize(out virtualWidth, out virtualHeight, out retina);
		float scale = (float)UnityEngine.Screen.height / virtualHeight;
		lwf.property.Scale(scale, scale);
	}
}
