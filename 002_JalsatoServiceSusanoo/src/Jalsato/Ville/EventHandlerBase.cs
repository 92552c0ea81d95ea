namespace Jalsato.Ville
{
	/// <summary>
	/// Base of the event handlers: events are passed to the command engine set with SetCommandEngine.
	/// </summary>
	public class EventHandlerBase : IEventListener
	{
		protected ICommandEngine mCommand;

		public void SetCommandEngine(ICommandEngine pCommand)
		{
			mCommand = pCommand;
		}

		public virtual void HandleEvent(EventInfo pEvent)
		{
			if (mCommand != null) {
				mCommand.Execute(pEvent.Name, pEvent.Data);
			}
		}

		public virtual void HandleError(EventInfo pEvent)
		{
			ErrorEngine.LogError("[HandleError]:" + pEvent.Name);
		}
	}
}
