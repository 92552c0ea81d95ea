/*
 * Converts Unity's per-frame input state into a queue of InputEvent objects. Update must be called
 * once per frame to sample touches, the mouse and the Escape key, and the caller then drains the
 * queue with TryPopEvent. The flags mTouching, mDragging, mPressed and mPinching carry a gesture
 * across frames, while mStart, mLast and mLastMove hold its anchor, latest position and last
 * delta.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Turns the touch, mouse and back key state of each frame into events. Positions are screen
	/// pixels. A touch starts with OnTap; moving past the drag threshold gives OnDrag, holding still
	/// for PRESS_SECONDS gives one OnPress after which moves are OnDragWhilePress; lifting gives
	/// OnRelease, whose prevPosition is the last move. Two touches give OnPinchPress with the vector
	/// between them (position now, prevPosition before).
	/// </summary>
	public class BaseInput
	{
		public enum EventType
		{
			OnTap,
			OnPress,
			OnRelease,
			OnDrag,
			OnDragWhilePress,
			OnPinchPress,
			OnKeyDown,
			OnKeyUp,
		}

		public class InputEvent
		{
			public EventType type;
			public Vector3 position;
			public Vector3 prevPosition;
			public KeyCode keyCode;

			public InputEvent(EventType pType, Vector3 pPosition, Vector3 pPrevPosition, KeyCode pKeyCode = KeyCode.None)
			{
				type = pType;
				position = pPosition;
				prevPosition = pPrevPosition;
				keyCode = pKeyCode;
			}
		}

		private const float PRESS_SECONDS = 0.5f;

		private Queue<InputEvent> mEvents = new Queue<InputEvent>();
		private bool mTouching;
		private bool mDragging;
		private bool mPressed;
		private bool mPinching;
		private bool mEscape;
		private float mTouchTime;
		private Vector3 mStart;
		private Vector3 mLast;
		private Vector3 mLastMove;
		private Vector3 mPinch;

		/// <summary>
		/// Events stay queued in arrival order until popped, so nothing is lost if the caller
		/// drains them late.
		/// </summary>
		public bool TryPopEvent(out InputEvent e)
		{
			if (mEvents.Count == 0) {
				e = null;
				return false;
			}
			e = mEvents.Dequeue();
			return true;
		}

		public void Update()
		{
			updateKey();

			// With two or more touches only the first two count, and the single-touch logic is
			// skipped for this frame.
			if (Input.touchCount >= 2) {
				Vector3 pinch = (Vector3)(Input.GetTouch(1).position - Input.GetTouch(0).position);
				if (!mPinching) {
					mPinching = true;
					mPinch = pinch;
				}
				// On the first pinch frame the vector equals mPinch, so an event is queued only if
				// no touch was already active.
				if (pinch != mPinch || !mTouching) {
					mEvents.Enqueue(new InputEvent(EventType.OnPinchPress, pinch, mPinch));
				}
				mPinch = pinch;
				mLast = Input.GetTouch(0).position;
				mLastMove = Vector3.zero;
				// When one finger lifts, the other carries on as a drag from touch 0's position
				// instead of starting a new tap.
				mTouching = true;
				mDragging = true;
				return;
			}
			mPinching = false;

			bool down = Input.touchCount == 1 || Input.GetMouseButton(0);
			Vector3 position = Input.touchCount == 1 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
			if (down && !mTouching) {
				mTouching = true;
				mDragging = false;
				mPressed = false;
				mTouchTime = Time.time;
				mStart = mLast = position;
				mLastMove = Vector3.zero;
				mEvents.Enqueue(new InputEvent(EventType.OnTap, position, position));
			} else if (down) {
				// The drag test runs before the press test, so crossing the threshold on the same
				// frame as the half-second mark gives a drag, and either state blocks the other.
				if (!mDragging && !mPressed && (position - mStart).magnitude > dragThreshold()) {
					mDragging = true;
				}
				if (!mDragging && !mPressed && Time.time - mTouchTime >= PRESS_SECONDS) {
					mPressed = true;
					mEvents.Enqueue(new InputEvent(EventType.OnPress, position, mLast));
				}
				if (position != mLast && (mDragging || mPressed)) {
					mEvents.Enqueue(new InputEvent(mPressed ? EventType.OnDragWhilePress : EventType.OnDrag, position, mLast));
					mLastMove = position - mLast;
					mLast = position;
				}
			} else if (mTouching) {
				mTouching = false;
				mEvents.Enqueue(new InputEvent(EventType.OnRelease, mLast, mLastMove));
			}
		}

		private void updateKey()
		{
			bool escape = Input.GetKey(KeyCode.Escape);
			if (escape != mEscape) {
				mEscape = escape;
				mEvents.Enqueue(new InputEvent(escape ? EventType.OnKeyDown : EventType.OnKeyUp, mLast, mLast, KeyCode.Escape));
			}
		}

		private static float dragThreshold()
		{
			return ScreenParameters.DragStartThreshold * Screen.height / 640f;
		}
	}
}
