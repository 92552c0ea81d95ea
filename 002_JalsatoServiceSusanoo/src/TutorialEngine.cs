/*
 * Runs the tutorial on a single lazily created GameObject. Load takes the next scene from the
 * user's tutorial data and starts it. Update then forwards Update and Timer events to that scene
 * every frame. When a scene reports it is done, the user data is cleared and the following scene
 * is started at once. This repeats until Next returns null, after which IsBusy is false and events
 * are ignored.
 */
namespace Jalsato.Service.Susanoo
{
	using Jalsato.Ville;
	using UnityEngine;

	public class TutorialEngine : MonoBehaviour
	{
		private static TutorialEngine instance;
		Tutorial.TutorialBase tutorial;
		TutorialUIEngine ui;

		TutorialEngine()
		{
		}

		public TutorialUIEngine Ui
		{
			get
			{
				// Creates the UI helper on first access, so it is never null when read.
				if (ui == null) {
					ui = new TutorialUIEngine();
				}
				return ui;
			}
			private set
			{
				ui = value;
			}
		}

		public BattleEngine BattleEngine
		{
			get;
			set;
		}

		public BuildingEngine BuildingEngine
		{
			get;
			set;
		}

		public Building Building
		{
			get;
			set;
		}

		public int CurrentFieldObjectId
		{
			get;
			set;
		}

		public Vector3 TargetFieldPosition
		{
			get;
			set;
		}

		/// <summary>
		/// float.MaxValue means disarmed, because Time.time never reaches it.
		/// </summary>
		private float timer = float.MaxValue;

		public static TutorialEngine Instance
		{
			get
			{
				// The first access creates a GameObject named "Tutorial" holding the engine.
				// OnDestroy clears the reference, so the next access builds a new one.
				if (instance == null) {
					GameObject go = new GameObject("Tutorial");
					instance = go.AddComponent<TutorialEngine>();
				}
				return instance;
			}
		}

		public void OnApplicationPause(bool paused)
		{
			// Pause handling only runs while a tutorial is active. It holds server time and pauses
			// the battle engine if one is set.
			if (IsBusy) {
				if (this.BattleEngine != null) {
					this.BattleEngine.TutorialPause = paused;
				}
				ServerTime.Instance.Hold = paused;
			}
		}

		public void OnDestroy()
		{
			instance = null;
		}

		public void Load()
		{
			tutorial = AnimalMain.Instance.UserData.Tutorial.Next();
			if (tutorial != null) {
				tutorial.Start();
			}
		}

		public void Update()
		{
			this.Ui.Update();
			Event(Tutorial.Event.Update);

			// Disarms and then fires Timer once, so a SetTimer made during that event (the next
			// step's Init) stays armed. It is checked after the Update event, so a SetTimer(0) made
			// during that event fires in the same frame.
			if (Time.time >= timer) {
				timer = float.MaxValue;
				Event(Tutorial.Event.Timer);
			}
		}

		public void LateUpdate()
		{
			this.Ui.LateUpdate();
		}

		public void SetTimer(float time)
		{
			// The delay is relative to now. For example, at Time.time 10, SetTimer(2.5) arms the
			// timer for 12.5, and the first Update at or after that sends Event.Timer once.
			timer = Time.time + time;
		}

		public bool IsBusy
		{
			get{ return tutorial != null; }
		}

		public bool ShouldSkip(Tutorial.Event e, object o = null)
		{
			if (!IsBusy) {
				return false;
			}

			return tutorial.ShouldSkip(e, o);
		}

		public bool Event(Tutorial.Event e, object o = null)
		{
			if (!IsBusy) {
				return false;
			}

			bool isDone = tutorial.Event(e, o);
			if (isDone) {
				// Clear runs before Next, so that Next hands back the scene that follows the one
				// just finished.
				AnimalMain.Instance.UserData.Tutorial.Clear();
				tutorial = AnimalMain.Instance.UserData.Tutorial.Next();
				if (tutorial != null) {
					tutorial.Start();
				}
			}
			return isDone;
		}
	}
}
