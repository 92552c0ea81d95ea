/// <summary>
/// Screen transition view ("Common.Transition"). Covers the screen like the black backdrop;
/// it has no handlers of its own.
/// </summary>
public class LwfCommonTransition : LwfBlack
{
}
