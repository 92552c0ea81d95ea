/*
 * Holds one process-wide reference to the map engine and an optional UI effect player. Clear only
 * drops both references. Destroy also destroys them and resets the shared instance, so the next
 * SharedInstance call builds a new holder.
 */
namespace Jalsato.Service.Susanoo.Map
{
	public class RegisterMapEngine
	{
		private static RegisterMapEngine instance = null;
		
		
		private MapEngine mapEngine = null;
		private MapEffectForUI mapEffectPlayer = null;
		
		
		public RegisterMapEngine()
		{
			return;
		}
		
		
		public static RegisterMapEngine SharedInstance()
		{
			if (instance == null) {
				instance = new RegisterMapEngine();
			}
			return instance;
		}

        public void Register(MapEngine engine, MapEffectForUI player = null)
		{
			mapEngine = engine;
			// A later Register overwrites both references without destroying the earlier objects.
			mapEffectPlayer = player;
			
			return;
		}
        
		public void Clear()
		{
			mapEngine = null;
			mapEffectPlayer = null;
			
			return;
		}
		
		public void Destroy()
		{
			if (mapEngine != null) {
				mapEngine.Destroy();
			}
			mapEngine = null;
			
			if (mapEffectPlayer != null) {
				mapEffectPlayer.Destroy();
			}
			mapEffectPlayer = null;
			
			instance = null;
			
			return;
		}
	}
}
