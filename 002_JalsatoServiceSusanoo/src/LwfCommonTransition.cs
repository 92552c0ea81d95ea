/// <summary>
/// Screen transition view ("Common.Transition"). Covers the screen like the other
/// common views; it has no handlers of its own.
/// </summary>
public class LwfCommonTransition : LwfIntegration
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
