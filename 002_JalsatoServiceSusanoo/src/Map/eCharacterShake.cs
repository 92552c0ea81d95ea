namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Camera shake strengths used by character effects; cast to int for MapCamera.StartShake.
	/// </summary>
	public enum eCharacterShake
	{
		SHAKE_NONE = 0,
		SHAKE_WEAK = 2,
	}
}
