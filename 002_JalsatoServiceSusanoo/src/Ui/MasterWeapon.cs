namespace Jalsato.Service.Susanoo.Ui
{
	public static class MasterWeapon
	{
		/// <summary>
		/// Lord kind held in the field object's TypeSpecific; 0 is none.
		/// </summary>
		public enum WeaponType : byte
		{
			ATTACK = 1,
			DEFENSE = 2,
		}
	}
}
