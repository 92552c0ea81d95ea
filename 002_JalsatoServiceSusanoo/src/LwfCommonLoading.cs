/// <summary>
/// Loading indicator shown while interaction is blocked (view "Common.Loading"). Covers the screen like the black backdrop;
/// it has no handlers of its own.
/// </summary>
public class LwfCommonLoading : LwfBlack
{
}
