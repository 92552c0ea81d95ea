/*
 * Base for commands that carry resource snapshots. The constructor copies the player's current
 * materia, orb and crystal balances into both the before and after fields. The Add methods shift a
 * before/after pair by the same amount, and UpdateAfter re-reads the current balances into the
 * after fields only. Because the constructor reads the balances, create the command before
 * changing them locally if before is to hold the earlier balance.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	using Jalsato.Service.Susanoo.UserData;
	
	public abstract class ResourceCommandBase<REQ, RES> : CommandBase<REQ, RES>, ICommand, IResourceCommand
		where REQ : ResourceRequest<REQ>, new()
		where RES : ResponseBase<RES>, new()
	{
		public void AddMateria(int materia)
		{
			// Both fields move by the same amount, so after minus before is unchanged; for
			// example, before 100, after 80 and AddMateria(20) give 120 and 100.
			this.request.materia_before += materia;
			this.request.materia_after += materia;
		}
		
		public void AddOrb(int orb)
		{
			this.request.orb_before += orb;
			this.request.orb_after += orb;
		}
		
		public void AddCrystal(int crystal)
		{
			this.request.crystal_before += crystal;
			this.request.crystal_after += crystal;
		}
		
		public void UpdateAfter()
		{
			// Only the after fields are overwritten, so the before snapshot taken in the
			// constructor is kept.
			Data userdata = AnimalMain.Instance.UserData;
			this.request.materia_after = userdata.GetPlayerMateria();
			this.request.orb_after = userdata.GetPlayerOrb();
			this.request.crystal_after = userdata.GetPlayerCrystal();
		}
		
		public ResourceCommandBase() : base() {
			Data userdata = AnimalMain.Instance.UserData;
			this.request.materia_before = this.request.materia_after = userdata.GetPlayerMateria();
			this.request.orb_before = this.request.orb_after = userdata.GetPlayerOrb();
			this.request.crystal_before = this.request.crystal_after = userdata.GetPlayerCrystal();
		}
	}
}
