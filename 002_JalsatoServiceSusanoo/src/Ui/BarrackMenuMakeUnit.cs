/*
 * Displays one production-queue entry: the soldier icon, the count to make, an optional gauge with
 * remaining time, a highlight effect, and a minus button. The scroll view creates, positions and
 * hit-tests these panels and drives their counts, gauges and button animation.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui {
	internal class BarrackMenuMakeUnit : ViewBase {
		private int _id;

		private int _numMake;

		private string _name;

		private NumDigit3 _num;

		private GaugeBarNoTexture _gauge;

		private LWF.Movie _effect;

		private SubButton _btnMinus;

		private RestTimeView _time;

		private LWF.Movie _target;

		public BarrackMenuMakeUnit(LWF.Movie mc) : base(mc) {
			this._num = new NumDigit3(this.mc.SearchMovieInstance("num", true));
			this._gauge = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gauge", true));
			this._effect = this.mc.SearchMovieInstance("effect", true);
			this._btnMinus = new SubButton(this.mc.SearchMovieInstance("btn", true));
			this._time = new RestTimeView(this.mc.SearchMovieInstance("time", true), false);
			this._target = this.mc.SearchMovieInstance("target", true);
			// The attached icon is drawn at 65% scale.
			this._target.scaleX = this._target.scaleY = 0.65f;
		}

		/// <summary>
		/// The effect always starts hidden; the caller turns it on for the head of the queue.
		/// </summary>
		public void initialize(string name, int numMake, int maxTime = 0, float restTime = 0) {
			this._btnMinus.init();
			this._numMake = numMake;
			this.setLwf(name);
			this.setGauge(maxTime, restTime);
			this.setEffect(false);
			this.setMakeNum(this._numMake);
		}

		public void setLwf(string name) {
			this._name = name;
			// The icon is attached under the name "icon." + name, which finalize uses to detach
			// it.
			this._attachLWF(this._target, "icon_big." + name, "icon." + name, null, false);
		}

		/// <summary>
		/// A maxTime of 0 hides both the gauge and the time. Otherwise restTime is rounded up for
		/// display and the gauge shows elapsed time: max 30, rest 12.2 shows 13 seconds and a gauge
		/// at 17.8 of 30.
		/// </summary>
		public void setGauge(int maxTime, float restTime) {
			bool isVisible = !(maxTime == 0);

			this._time.mc.Visible = isVisible;
			this._gauge.mc.Visible = isVisible;

			if (isVisible) {
				this._time.timeCount((int)Math.Ceiling(restTime));
				this._gauge.setParam(maxTime - restTime, maxTime);
			}
		}

		public void setEffect(bool Visible) {
			this._effect.Visible = Visible;
		}

		public void setMakeNum(int value) {
			this._numMake = value;
			this._num.setNum(value);
		}

		public void incrementNum() {
			this.setMakeNum(this._numMake + 1);
		}

		public void decrementNum() {
			this.setMakeNum(this._numMake - 1);
		}

		/// <summary>
		/// Hit rectangle of the minus button, fixed at 42 × 45, in the coordinates of the panel's
		/// parent movie.
		/// </summary>
		public SizeData getBtnSize() {
			float minX = this.mc.x + this._btnMinus.mc.x;
			float maxX = this.mc.x + this._btnMinus.mc.x + 42f;
			float minY = this.mc.y + this._btnMinus.mc.y;
			float maxY = this.mc.y + this._btnMinus.mc.y + 45f;
			SizeData size = new SizeData(minX, maxX, minY, maxY);

			return size;
		}

		public void press() {
			this._btnMinus.mc.GotoAndPlay("press");
		}

		public void release() {
			this._btnMinus.mc.GotoAndPlay("release");
		}

		public string getName() {
			return this._name;
		}

		public override void finalize() {
			this._num.finalize();
			this._num = null;
			this._gauge.finalize();
			this._gauge = null;
			this._effect = null;
			this._btnMinus.finalize();
			this._btnMinus = null;
			this._time.finalize();
			this._time = null;
			this._target.DetachLWFObject("icon." + this._name);
			this._target = null;
		}
	}
}
