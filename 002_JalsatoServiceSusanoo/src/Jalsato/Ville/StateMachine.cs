using System;

namespace Jalsato.Ville
{
	/// <summary>
	/// One state (an Action) runs per Exec. SwitchTo takes effect on the next Exec; YieldTo switches
	/// and runs the new state at once. After Exit, Exec does nothing.
	/// </summary>
	public class StateMachine
	{
		private string mName;
		private Action mCurrent;
		private Action mNext;

		public bool Exited { get; private set; }

		public bool DisableLog { get; set; }

		public StateMachine() : this(null) { }

		public StateMachine(string pName)
		{
			mName = pName;
		}

		public void Spawn(Action pState)
		{
			Exited = false;
			mNext = null;
			setState(pState);
		}

		public void Exec()
		{
			if (Exited) {
				return;
			}
			if (mNext != null) {
				setState(mNext);
				mNext = null;
			}
			if (mCurrent != null) {
				mCurrent();
			}
		}

		public void SwitchTo(Action pState)
		{
			mNext = pState;
		}

		public void YieldTo(Action pState)
		{
			mNext = null;
			setState(pState);
			if (!Exited && mCurrent != null) {
				mCurrent();
			}
		}

		public void Exit()
		{
			Exited = true;
			mNext = null;
			mCurrent = null;
		}

		/// <summary>
		/// A change of state is logged unless DisableLog is set.
		/// </summary>
		private void setState(Action pState)
		{
			if (!DisableLog && pState != null && !pState.Equals(mCurrent)) {
				UnityEngine.Debug.Log("[StateMachine:" + mName + "] " + pState.Method.Name);
			}
			mCurrent = pState;
		}
	}
}
