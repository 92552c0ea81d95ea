namespace Jalsato.Service.Susanoo.Tutorial
{
	/// <summary>
	/// Ends a tutorial step when a game event matches.
	/// </summary>
	public interface ITrigger
	{
		bool Event(Event e, object obj);
		void SetTrigger(bool enable);
	}
}
