/*
 * Tutorial step actions. Each step prepares the screen in Init, cleans up in Dispose, and decides
 * through IsTriggered whether an incoming tutorial event completes it. ActionBase gates
 * IsTriggered behind a trigger flag, so Event returns false until SetTrigger(true). ShouldSkip
 * reports whether an event is unrelated to the step; the default is true. Many steps complete from
 * state set by their own callbacks (a camera move finishing, a dialog or movie closing), and
 * IsTriggered reports that state the next time an event arrives. Arrow steps hide the arrow and
 * reactivate the map root in Dispose.
 */
using System;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Tutorial
{
	#region Base Class
	public abstract class ActionBase : IDisposable, IAction, ITrigger {
		protected bool isTrigger = false;

		public abstract void Init();
		protected abstract bool IsTriggered(Event e, object obj);

		protected ActionBase(){}

		/// <summary>
		/// The default treats every event as skippable. Subclasses return false for the events that
		/// belong to their step.
		/// </summary>
		public virtual bool ShouldSkip(Event e, object obj) {
			return true;
		}
		public virtual void Dispose() {
		}

		public void SetTrigger(bool enable) {
			isTrigger = enable;
		}
		/// <summary>
		/// While the trigger flag is off, IsTriggered is not called at all, so steps that count or
		/// poll inside it do not advance.
		/// </summary>
		public bool Event(Event e, object obj) {
			if (isTrigger) {
				return IsTriggered (e, obj);
			} else {
				return false;
			}
		}
	}
	#endregion

	#region ActionFieldCancel
	public class ActionFieldCancel: ActionWaitEvent {
		public ActionFieldCancel() : base (Jalsato.Service.Susanoo.Tutorial.Event.PressCancel) {
		}
		public override void Init() {
			TutorialEngine.Instance.BuildingEngine.SetTutorialCancelArrow(true);
		}
		public override void Dispose () {
			TutorialEngine.Instance.BuildingEngine.SetTutorialCancelArrow(false);
		}
	}
	#endregion

	#region ActionFieldMenuTap
	public class ActionFieldMenuTap : ActionWaitUITap {
		private string eventName;

		public ActionFieldMenuTap(Event wait, string eventName, Arrow arrow) : base(wait, arrow) {
			this.eventName = eventName;
		}
		protected override bool IsTriggered (Event e, object o) {
			return !ShouldSkip (e, o);
		}
		public override bool ShouldSkip(Event e, object o) {
			// The payload is cast to string, and the step matches only a FieldObjectMenu event
			// whose payload equals the stored name.
			return !(e == Jalsato.Service.Susanoo.Tutorial.Event.FieldObjectMenu && (string)o == eventName);
		}
	}

	#endregion

	#region ActionFieldOk
	public class ActionFieldOk: ActionWaitEvent {
		public ActionFieldOk() : base (Jalsato.Service.Susanoo.Tutorial.Event.PressOk) {
		}
		public override void Init() {
			TutorialEngine.Instance.BuildingEngine.SetTutorialOkArrow(true);
		}
		public override void Dispose () {
			TutorialEngine.Instance.BuildingEngine.SetTutorialOkArrow(false);
		}
	}
	#endregion

	#region ActionHideUi
	public class ActionHideUi : ActionBase {
		public ActionHideUi() {
		}
		public override void Init () {
		}

		protected override bool IsTriggered(Event e, object o) {
			// When the UI controller exists, it is hidden, "ui.lwf" is added to the
			// forced-invisible set, and any pending map tap is cancelled. The step then completes.
			Ui.Ui ui = ViewEngine.GetInstance().GetUIController<Ui.Ui> ("Ui");
			if (ui != null){
				ui.mc.Visible = false;
				LwfIntegration.ForciblyInvisibleLwf.Add("ui.lwf");
				if (TutorialEngine.Instance.Building != null) {
					TutorialEngine.Instance.Building.CancelMapTap();
				}
				return true;
			}
			else {
				// The forced-invisible entry is still added without a controller. Returning false
				// lets a later event retry until the controller can be hidden.
				LwfIntegration.ForciblyInvisibleLwf.Add("ui.lwf");
				return false;
			}
		}
	}
	#endregion

	#region ActionInputName, dialog to ask player's name
	public class ActionInputName : ActionBase {
		private MessageInputDialog dialog;
		private TouchScreenKeyboard keyboard;
		private bool done;
		private string name;
		
		public ActionInputName() {
		}

		public override void Init() {
			// AddUI delivers the dialog through a callback. A previously entered name is restored
			// when the dialog is reopened after a rejection or a cancelled confirmation.
			ViewEngine.GetInstance().AddUI("MessageInputDialog", (object c) => {
				dialog = c as MessageInputDialog;
				dialog.init(MasterText.GetText(140000000), false);
				if (!string.IsNullOrEmpty(name)) {
					dialog.setMessage(name);
				}
			});
		}
		protected override bool IsTriggered (Event e, object o) {
			// IsTriggered is used as a polling hook: each event pumps the keyboard and dialog
			// queue, and the step completes only after the confirmation popup's OK sets done.
			UpdateNameInput();
			return done;
		}

		private void UpdateNameInput() {
			// Once the on-screen keyboard is closed, its text is copied into the dialog and the
			// keyboard reference is cleared, so the copy happens only once.
			if (keyboard != null && keyboard.done) {
				dialog.setMessage(keyboard.text);
				keyboard = null;
			}
			
			EventInfo eventInfo;
			// All queued dialog events are drained in this call. Close, yes and no events are
			// ignored.
			while(ViewEngine.GetInstance().TryPopEvent("MessageInputDialog", out eventInfo))
			{
				switch(eventInfo.Name)
				{
				case "CLOSE_MessageInputDialogEvent":
				case "YES_MessageInputDialogEvent":
				case "NO_MessageInputDialogEvent":
					break;
					
				case "OK_MessageInputDialogEvent":
					// The dialog is removed before the asynchronous name check. Every outcome
					// other than the confirmation's OK path reopens it through Init.
					ViewEngine.GetInstance().RemoveUI("MessageInputDialog");
					name = dialog.getMessage();
					AnimalMain.Instance.UserData.SetPlayerName(name, (result) => {
						switch (result) {
						case Susanoo.UserData.Data.PlayerNameSetError.NoError:
							ViewEngine.GetInstance().ShowPopup (
								LwfPopupWindow.WindowType.S, 
								LwfPopupWindow.BackgroundType.NORMAL,
								LwfPopupWindow.Label.SHOW_OK_CANCEL, 
								MasterText.GetText(140000001).Replace("{PlayerName}", name),
								string.Empty,
								string.Empty,
								string.Empty,
								0,
								0,
								0,
								0,
								0,
								0,
								null,
								null,
								null,
								delegate() {
									// Only the confirmation's OK completes the step. Its cancel
									// button reopens the name dialog through Init.
									done = true;
								},
								delegate() {
									Init ();
								},
								null,
								false);
							break;
						case Susanoo.UserData.Data.PlayerNameSetError.ModerationError:
							Toast.SharedInstance ().PopupMessage (MasterText.GetText(140000100).Replace ("#{Name}", name), Color.red);
							break;
						case Susanoo.UserData.Data.PlayerNameSetError.NullOrEmpty:
							Toast.SharedInstance ().PopupMessage (MasterText.GetText (140000101), Color.red);
							break;
						case Susanoo.UserData.Data.PlayerNameSetError.TooLong:
							// The maximum length in the message is the literal 12.
							Toast.SharedInstance ().PopupMessage (MasterText.GetText (140000102).Replace ("#{MaxLength}", 12.ToString ()), Color.red);
							break;
						}
						if (result != Susanoo.UserData.Data.PlayerNameSetError.NoError) {
							Init ();
						}
					});
					break;
					
				case "INPUT_START_MessageInputDialogEvent":
					keyboard = TouchScreenKeyboard.Open(dialog.getMessage(), TouchScreenKeyboardType.Default, false, false); 
					break;
					
				}
			}
		}
	}
	#endregion

	#region ActionLetsGo, Yes/No dialog
	public class ActionLetsGo : ActionBase {

		public ActionLetsGo() {
		}

		public override void Init() {
			OpenDialog ();
		}

		protected override bool IsTriggered (Event e, object o) {
			// The dialog buttons post DialogYes or DialogNo back through TutorialEngine.Event, so
			// the answer arrives here as an event.
			if (e == Jalsato.Service.Susanoo.Tutorial.Event.DialogYes) {
				SusanooSoundEngine.GetInstance ().Play (34);
				return true;
			} else if (e == Jalsato.Service.Susanoo.Tutorial.Event.DialogNo) {
				SusanooSoundEngine.GetInstance ().Play (33);
				// After "No", conversation 19 plays and the dialog reopens when it closes. The
				// step stays incomplete until "Yes" is chosen.
				TutorialEngine.Instance.Ui.ShowConversation (19, (n) => {
					OpenDialog ();
				});
			}
			return false;
		}

		private void OpenDialog() {
			ViewEngine.GetInstance ().ShowPopup (
				LwfPopupWindow.WindowType.S, 
				LwfPopupWindow.BackgroundType.NORMAL, 
				LwfPopupWindow.Label.SHOW_OK_CANCEL, 
				MasterText.GetText (140000050), 
				string.Empty,
				string.Empty,
				string.Empty,
				0,
				0,
				0,
				0,
				0,
				0,
				null, 
				null,
				delegate() {
					
				},
				delegate() {
					// The second delegate sends Yes, and the third sends No.
					TutorialEngine.Instance.Event (Jalsato.Service.Susanoo.Tutorial.Event.DialogYes, null);
				}, 
				delegate() {
					TutorialEngine.Instance.Event (Jalsato.Service.Susanoo.Tutorial.Event.DialogNo, null);
				}, 
				null,
				false);
		}
	}
	#endregion

	#region ActionMakeFighter, complete when fighters are made
	public class ActionMakeFighter: ActionWaitUITap {
		private const string FIGHTER = "soldier_fighter";
		int total;
		public ActionMakeFighter(int n, Arrow arrow) : base(Jalsato.Service.Susanoo.Tutorial.Event.MakeSoldier, arrow) {
			total = n;
		}
		public override bool ShouldSkip(Event e, object o) {
			// Only a MakeSoldier event whose payload is the fighter id is treated as part of this
			// step.
			return !(e == Jalsato.Service.Susanoo.Tutorial.Event.MakeSoldier && (string)o == FIGHTER);
		}

		protected override bool IsTriggered (Event e, object o) {
			// Each matching event lowers the remaining count. With n = 2, the first fighter leaves
			// 1 and returns false, and the second reaches 0 and completes. With n = 0, any event
			// completes the step at once.
			if (e == Jalsato.Service.Susanoo.Tutorial.Event.MakeSoldier && (string)o == FIGHTER) {
				total--;
			}
			return total == 0;
		}
	}
	#endregion

	#region ActionMapTap, complete on a tap on map
	public class ActionMapTap : ActionBase {
		private const float RANGE2 = 16f;

		bool palace;
		int id;
		
		public ActionMapTap(bool change = false) {
			this.palace = change;
		}
		public override void Init () {
			// The target is the palace when the constructor flag is set, and otherwise the current
			// field object. The same id is used for the arrow and for matching taps.
			id = palace ? AnimalMain.Instance.UserData.Palace.id : TutorialEngine.Instance.CurrentFieldObjectId;
			TutorialEngine.Instance.BuildingEngine.ShowTutorialArrow (id);
		}
		public override void Dispose () {
			TutorialEngine.Instance.BuildingEngine.HideTutorialArrow();
		}
		
		protected override bool IsTriggered (Event e, object o) {
			// A tap with a null payload also counts, whatever object was tapped.
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.MapTap && (o == null || (int)o == id));
		}
		public override bool ShouldSkip(Event e, object o) {
			return !IsTriggered(e, o);
		}
	}
	#endregion

	#region ActionMoveCamera, complete when camera is moved to the area
	public class ActionMoveCamera : ActionBase {
		private Vector3 target;
		private float zoom;
		private float duration;
		
		private bool finished;

		public ActionMoveCamera(float x, float y, float zoom, float duration) {
			// Grid coordinates are converted to a world position once, at construction.
			target = GridPosition.GridCordinateToPosition (x, y, 0, 0.5678788f);
			this.zoom = zoom;
			this.duration = duration;
			finished = false;
		}

		public ActionMoveCamera(float x, float y, float duration) {
			target = GridPosition.GridCordinateToPosition (x, y, 0, 0.5678788f);
			// float.MaxValue marks "no zoom given", and Init then uses the move overload without a
			// zoom argument.
			zoom = float.MaxValue;
			this.duration = duration;
			finished = false;
		}

		public ActionMoveCamera(Vector3 position, float duration) 
			: this(position.x, position.y, duration) {
		}
		
		/// <summary>
		/// The move's completion callback sets finished, which IsTriggered reports on the next
		/// event.
		/// </summary>
		public override void Init() {
			if (zoom == float.MaxValue) {
				MapCamera.Instance.Move(target, duration, () => {
					finished = true;
				});
			}
			else {
				MapCamera.Instance.Move (target, zoom, duration, () => {
					finished = true; 
				});
			}
		}
		protected override bool IsTriggered(Event e, object o) {
			return finished;
		}
	}
	#endregion
	#region ActionMovie, load and play movie
	public class ActionMovie : ActionBase {
		private string movie;
		private bool closed;
		
		public ActionMovie(string movie) {
			this.movie = movie;
			closed = false;
		}
		public override void Init () {
			TutorialEngine.Instance.Ui.PlayMovie (movie, (string m) => {
				closed = true;
			});
		}
		protected override bool IsTriggered (Event e, object o) {
			// Once the movie has closed, every call ends the transition before reporting
			// completion.
			if (closed) {
				Transition.GetInstance ().End ();
			}
			return closed;
		}
	}
	#endregion
	#region ActionOpenChat, let player open Chat (Battle Chat)
	public class ActionOpenChat : ActionTutorialArrow {
		private const Event myEvent = Jalsato.Service.Susanoo.Tutorial.Event.OpenChat;
		public ActionOpenChat() : base (MakeArrow(), Jalsato.Service.Susanoo.Tutorial.Event.OpenChat) {
		}

		public override bool ShouldSkip (Event e, object o) {
			return !(e == Jalsato.Service.Susanoo.Tutorial.Event.OpenChat);
		}

		protected override bool IsTriggered(Event e, object o) {
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.OpenChat);
		}
		
		public static Arrow MakeArrow() {
			Arrow arrow = new Arrow(){viewName = "battleChat", movieClipPath = "_root.targetOpenBtn.openBtn.btnArrowBattleChat", offsetX=30f, offsetY = 20.0f, scaleX = -1f};
			return arrow;
		}
	}
	#endregion

	#region ActionPlaceUnit, tell player to place fighters
	public class ActionPlaceUnit : ActionBase {
		private const float RANGE2 = 9f;

		private Vector3 target;
		protected int count;
		
		public ActionPlaceUnit(Vector3 target, int count) {
			this.target = target;
			this.count = count;
		}
		public override void Init() {
			BattleEngine be = TutorialEngine.Instance.BattleEngine;
			if (be != null) {
				// The marker is shown at the target, and the second argument is false only when
				// exactly one unit is expected.
				be.ShowTutorialMarker(target, count != 1);
			}
			// The map root is deactivated while the marker is shown, and Dispose reactivates it.
			MapRootObject.Instance.Active = false;
		}

		public override void Dispose() {
			BattleEngine be = TutorialEngine.Instance.BattleEngine;
			if (be != null) {
				be.HideTutorialMarker();
			}
			MapRootObject.Instance.Active = true;
		}

		protected override bool IsTriggered(Event e, object o) {
			// Each AddUnit event lowers count until it reaches zero. With count = 3, the third
			// AddUnit completes the step, and count never goes below zero.
			if (e == Jalsato.Service.Susanoo.Tutorial.Event.AddUnit && count > 0) {
				count--;
			}
			return count == 0;
		}

		public override bool ShouldSkip(Event e, object obj) {
			if (e == Jalsato.Service.Susanoo.Tutorial.Event.PlaceUnit) {
				// The payload must be a Vector3. Placements within squared distance 9 (3 units) of
				// the target are not skipped. For target (0,0,0), (2,2,0) gives 8 and passes,
				// while (3,1,0) gives 10 and is skipped.
				return (target - (Vector3)obj).sqrMagnitude > RANGE2;
			}
			return true;
		}
	}
	#endregion

	#region ActionPlaceUnitAll, tell player to place fighters
	public class ActionPlaceUnitAll : ActionPlaceUnit {
		private bool active;

		public ActionPlaceUnitAll(Vector3 target, int count) : base(target, count) {
		}
		
		/// <summary>
		/// If the units are already committed or the battle is over, no marker is shown, and active
		/// stays false so Dispose does not undo setup that never ran.
		/// </summary>
		public override void Init() {
			if (Done()) {
				active = false;
			} else {
				active = true;
				base.Init ();
			}
		}
		
		public override void Dispose() {
			if (active) {
				base.Dispose ();
			}
		}

		private bool Done() {
			// This compares committed offense units against the original count. The override of
			// IsTriggered means count is never decremented in this class.
			return (TutorialEngine.Instance.BattleEngine.NumOffenseUnitsCommitted == count)
				   || TutorialEngine.Instance.BattleEngine.IsFinished;
		}

		protected override bool IsTriggered(Event e, object o) {
			return Done();
		}
	}
	#endregion
	

	#region ActionSelectUnit, let player select a unit
	public class ActionSelectUnit : ActionTutorialArrow {
		private const Event myEvent = Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit;
		private int index;
		public ActionSelectUnit(int index) : base (MakeArrow(index), Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit) {
			this.index = index;
		}
		public override bool ShouldSkip (Event e, object o) {
			return !(e == Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit && (int)o == index);
		}

		protected override bool IsTriggered(Event e, object o) {
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit && (int)o == index);
		}
		
		public static Arrow MakeArrow(int index) {
			Arrow arrow = new Arrow(){viewName = "battleCharaSelector", movieClipPath = "_root.target.btnChara" + index};
			return arrow;
		}
	}
	#endregion

	#region ActionSelectUnitAny, let player select any unit
	public class ActionSelectUnitAny : ActionSelectUnit {
		
		/// <summary>
		/// The arrow points at unit button 0, and the inherited ShouldSkip only passes SelectUnit
		/// events for index 0.
		/// </summary>
		public ActionSelectUnitAny() : base (0) {
		}

		protected override bool IsTriggered(Event e, object o) {
			// The step completes on any UnitSelected event, or as soon as any offense unit has
			// been committed.
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.UnitSelected || TutorialEngine.Instance.BattleEngine.NumOffenseUnitsCommitted > 0);
		}
	}
	#endregion

	#region ActionSendChat, test if player has sent Chat (Battle chat)
	public class ActionSendChat : ActionTutorialArrow {
		private const Event myEvent = Jalsato.Service.Susanoo.Tutorial.Event.SendChat;
		private const int numClips = 4;
		int index;
		public ActionSendChat(int index) : base (MakeArrow(index), Jalsato.Service.Susanoo.Tutorial.Event.SendChat) {
			// MakeArrow runs in the base constructor call before this range check. Valid indexes
			// are 0 to 3.
			if (index < 0 || index >= numClips) {
				throw new ArgumentException ("invalid index " + index);
			}
			this.index = index;
		}
		public override bool ShouldSkip (Event e, object o) {
			// A null payload matches any index.
			return !(e == Jalsato.Service.Susanoo.Tutorial.Event.SendChat && (o == null || (int)o == index));
		}
		
		protected override bool IsTriggered(Event e, object o) {
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.SendChat && (o == null || (int)o == index));
		}
		public static Arrow MakeArrow(int index) {
			// Button names are 1-based, so index 0 targets "btn1BattleChat".
			string movieClipPath = string.Format("_root.targetMain.main.btn{0}BattleChat", index + 1);
			Arrow arrow = new Arrow(){viewName = "battleChat", movieClipPath = movieClipPath, scaleX = -1f};
			return arrow;
		}
	}
	#endregion

	#region Simple, do init and cancel action
	/// <summary>
	/// Runs caller-supplied actions on Init and Dispose, either of which may be null. Because it is
	/// not a trigger, it never completes through events and reports every event as skippable.
	/// </summary>
	public class Simple : IDisposable, IAction {
		Action init;
		Action dispose;

		public Simple (Action init, Action dispose = null){
			this.init = init;
			this.dispose = dispose;
		}
		public void Init() {
			if (init != null) {
				init ();
			}
		}
		public void Dispose() {
			if (dispose != null) {
				dispose ();
			}
		}
		
		public bool ShouldSkip(Event e, object obj) {
			return true;
		}
	}
	#endregion

	#region ActionTimer, check timeout
	public class ActionTimer : ActionBase {
		private float time;
		
		public ActionTimer(float seconds) {
			time = seconds;
		}
		public override void Init () {
			// The engine's timer is started here, and the step completes when that engine delivers
			// a Timer event.
			TutorialEngine.Instance.SetTimer(time);
		}
		
		protected override bool IsTriggered (Event e, object o) {
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.Timer);
		}
	}
	#endregion

	#region ActionTutorialArrow, base of ActionSelectUnit, etc.
	public class ActionTutorialArrow : ActionBase {
		private Arrow arrow;
		private Event ev;

		public ActionTutorialArrow(Arrow arrow, Event e) {
			this.arrow = arrow;
			this.ev = e;
		}
		public override void Init () {
			TutorialEngine.Instance.Ui.ShowArrow (arrow);
			// The map root stays inactive while the arrow is shown, and Dispose restores it.
			MapRootObject.Instance.Active = false;
		}
		public override void Dispose () {
			TutorialEngine.Instance.Ui.HideArrow ();
			MapRootObject.Instance.Active = true;
		}
		
		protected override bool IsTriggered (Event e, object o) {
			return (e == ev);
		}
	}
	#endregion

	#region ActionTutorialMessage, show any message of tutorial(info panel)
	public class ActionTutorialMessage : ActionBase {
		bool closed;
		int conversation;
		public ActionTutorialMessage(int conversation) {
			this.conversation = conversation;
		}
		public override void Init () {
			// The conversation's close callback sets closed. The step completes on the first event
			// after that.
			TutorialEngine.Instance.Ui.ShowConversation(conversation, (int n) => {
				closed = true;
			});
		}
		protected override bool IsTriggered (Event e, object o) {
			return closed;
		}
	}
	#endregion

	#region ActionTutorialWindow, show dialog of tutorial
	public class ActionTutorialWindow : ActionBase {
		private bool closed;
		private string name;
		
		public ActionTutorialWindow(string name) {
			closed = false;
			this.name = name;
		}
		public override void Init () {
			// The window's close callback sets closed, and the string it passes is ignored.
			TutorialEngine.Instance.Ui.Open (name, null, delegate(string s) {
				closed = true;
			});
		}
		protected override bool IsTriggered (Event e, object o) {
			return closed;
		}
	}
	#endregion

	#region ActionUpdateBattle, check frames of battle
	public class ActionUpdateBattle : ActionBase {
		int frame;
		bool control;
		public ActionUpdateBattle (int frame, bool control = false) {
			this.frame = frame;
			this.control = control;
		}
		
		public override void Init () {
			
		}
		protected override bool IsTriggered (Event e, object o) {
			// A battle end completes the step at once. A BattleUpdate payload is the frame number,
			// and any frame at or past the target completes it. With frame = 120, update 119 does
			// not complete the step, while 120 and 121 do.
			return (e == Jalsato.Service.Susanoo.Tutorial.Event.BattleEnded || 
			        (e == Jalsato.Service.Susanoo.Tutorial.Event.BattleUpdate &&
			        !((int)o < frame)));
		}
		public override bool ShouldSkip(Event e, object o) {
			if (e == Jalsato.Service.Susanoo.Tutorial.Event.BattleUpdate) {
				// Updates up to and including the target frame are not skipped, and later ones
				// are. With frame = 120, 120 is kept and 121 is skipped.
				return ((int)o > frame);
			}
			// With control enabled, unit selection and placement events are also let through
			// during the wait.
			if (control) {
				if (e == Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit || e == Jalsato.Service.Susanoo.Tutorial.Event.PlaceUnit) {
					return false;
				}
			}
			return true;
		}
	}
	#endregion
}
