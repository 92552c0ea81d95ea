/*
 * Keeps a server-relative clock as a MonoBehaviour singleton on its own GameObject. The stored
 * offset is local UTC epoch seconds minus server seconds, and Now subtracts it from the current
 * local time. SetTime sets the offset directly. SynchronizeServerTime re-derives it, raising an
 * error on drift. Hold freezes Now, and releasing Hold recomputes the offset so the clock resumes
 * from the frozen value.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	public class ServerTime : MonoBehaviour {
		private const long tolerrance = 30;

		private static ServerTime instance;
		private static readonly DateTime epoch = new DateTime (1970, 1, 1, 0, 0, 0, 0);

		private long offset;
		private long holdTime;
		private bool hold;

		private ServerTime() {
		}

		public static ServerTime Instance {
			get {
				if (instance == null) {
					GameObject obj = new GameObject ("Server Time");
					// A MonoBehaviour must be added as a component, so a dedicated GameObject is
					// created to host the instance.
					instance = obj.AddComponent<ServerTime> ();
				}
				return instance;
			}
		}

		public void OnApplicationPause(bool paused) {
			// Only a resume (paused == false) triggers the refresh, and only once the main
			// instance and its user data exist.
			if (!paused && AnimalMain.Instance != null && AnimalMain.Instance.UserData != null) {
				AnimalMain.Instance.UserData.UpdateAll();
			}
		}

		public void SetTime(long time) {
			// Example: local UTC time 1000 s and server time 990 s give offset 10. Later, at local
			// 1005, Now returns 995.
			offset = (long)(DateTime.Now.ToUniversalTime () - epoch).TotalSeconds - time;
		}
		public long Now {
			get {
				if (hold) {
					return holdTime;
				}
				return (long)(DateTime.Now.ToUniversalTime () - epoch).TotalSeconds - offset;
			}
		}
		public void SynchronizeServerTime(long time) {
			if (TutorialEngine.Instance.IsBusy) {
				return;
			}
			// This local variable shadows the field, which is why the stored value is read through
			// this.offset.
			long offset = (long)(DateTime.Now.ToUniversalTime () - epoch).TotalSeconds - time;
			// A difference of more than 30 seconds from the stored offset throws, and the
			// exception has AutoClose set. The field starts at 0, so without an earlier SetTime
			// any device-to-server gap above 30 seconds fails here.
			if (Math.Abs (this.offset - offset) > tolerrance) {
				throw new SusanooException (MasterText.GetText (150000000), true);
			}
			this.offset = offset;
		}
		public override string ToString() {
			return epoch.AddSeconds (Now).ToLocalTime ().ToString ();
		}
		public bool Hold {
			get {
				return this.hold;
			}
			set {
				if (value) {
					holdTime = Now;
				} else {
					// On release, the offset is rebuilt so that Now continues from holdTime.
					// Wall-clock time that passed during the hold is therefore not counted.
					offset = (long)(DateTime.Now.ToUniversalTime () - epoch).TotalSeconds - holdTime;
				}
				this.hold = value;
			}
		}
	}

}
