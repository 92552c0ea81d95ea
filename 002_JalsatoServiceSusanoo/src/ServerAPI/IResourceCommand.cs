namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// A command carrying the resources before and after it, adjustable while it waits in the queue.
	/// </summary>
	public interface IResourceCommand
	{
		void AddMateria(int materia);
		void AddOrb(int orb);
		void AddCrystal(int crystal);
		void UpdateAfter();
	}
}
