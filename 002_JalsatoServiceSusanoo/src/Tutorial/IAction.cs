using System;

namespace Jalsato.Service.Susanoo.Tutorial
{
	/// <summary>
	/// Something a tutorial step does while it is active: set up in Init, undone in Dispose.
	/// </summary>
	public interface IAction : IDisposable
	{
		void Init();

		/// <summary>
		/// Whether the game event may pass while this action is active.
		/// </summary>
		bool ShouldSkip(Event e, object obj);
	}
}
