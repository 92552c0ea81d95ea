// Stand-in for TweenLWF: tweens of a movie's x, y, scale and alpha, advanced in frames by the LWF's Exec.
using System;
using System.Collections.Generic;
using LWF;

namespace TweenLWF
{
	public static class LWFTween
	{
		public static Tween AddTween(this Movie tweenTarget)
		{
			return new Tween(tweenTarget);
		}

		public static void StopTweens(this Movie tweenTarget)
		{
			if (tweenTarget == null) { return; }
			foreach (var t in tweenTarget.lwf.tweens.ToArray()) { if (t.target == tweenTarget) { t.Stop(); } }
		}

		public static void StopTweens(global::LWF.LWF lwf)
		{
			if (lwf != null) { lwf.tweens.Clear(); }
		}
	}

	public class Tween
	{
		public class Easing
		{
			public static class Back
			{
				public static float Out(float t) { const float s = 1.70158f; t -= 1; return t * t * ((s + 1) * t + s) + 1; }
			}

			public static class Cubic
			{
				public static float Out(float t) { t -= 1; return t * t * t + 1; }
			}

			public static class Quadratic
			{
				public static float In(float t) { return t * t; }
				public static float Out(float t) { return t * (2 - t); }
			}
		}

		public readonly Movie target;
		private float mDelay, mDuration, mElapsed;
		private Func<float, float> mEasing = t => t;
		private Action<Movie> mOnComplete;
		private Action<Movie, float> mOnUpdate;
		private readonly Dictionary<int, float> mTo = new Dictionary<int, float>();
		private readonly Dictionary<int, float> mFrom = new Dictionary<int, float>();
		private bool mBegun;

		private const int PX = 0, PY = 1, PSX = 2, PSY = 3, PA = 4;

		public Tween(Movie tweenTarget) { target = tweenTarget; }

		public Tween X(float finalValue) { mTo[PX] = finalValue; return this; }
		public Tween Y(float finalValue) { mTo[PY] = finalValue; return this; }
		public Tween ScaleX(float finalValue) { mTo[PSX] = finalValue; return this; }
		public Tween ScaleY(float finalValue) { mTo[PSY] = finalValue; return this; }
		public Tween Alpha(float finalValue) { mTo[PA] = finalValue; return this; }
		public Tween Delay(float frame) { mDelay = frame; return this; }
		public Tween Duration(float frame) { mDuration = frame; return this; }
		public Tween SetEasing(Func<float, float> easeFunction) { mEasing = easeFunction; return this; }
		public Tween OnComplete(Action<Movie> onComplete) { mOnComplete = onComplete; return this; }
		public Tween OnUpdate(Action<Movie, float> onUpdate) { mOnUpdate = onUpdate; return this; }

		public Tween Start()
		{
			if (!target.lwf.tweens.Contains(this)) { target.lwf.tweens.Add(this); }
			return this;
		}

		public Tween Stop()
		{
			target.lwf.tweens.Remove(this);
			return this;
		}

		private float Get(int p)
		{
			switch (p)
			{
			case PX: return target.x;
			case PY: return target.y;
			case PSX: return target.scaleX;
			case PSY: return target.scaleY;
			default: return target.alpha;
			}
		}

		private void Set(int p, float v)
		{
			switch (p)
			{
			case PX: target.x = v; break;
			case PY: target.y = v; break;
			case PSX: target.scaleX = v; break;
			case PSY: target.scaleY = v; break;
			default: target.alpha = v; break;
			}
		}

		/// <summary>Advances by a number of frames; at the end the values are the final ones and OnComplete runs.</summary>
		internal void Step(float frames)
		{
			if (target.isUnloaded) { Stop(); return; }
			mElapsed += frames;
			if (mElapsed < mDelay) { return; }
			if (!mBegun)
			{
				mBegun = true;
				foreach (var p in mTo.Keys) { mFrom[p] = Get(p); }
			}
			float r = mDuration <= 0 ? 1 : Math.Min(1, (mElapsed - mDelay) / mDuration);
			float e = r >= 1 ? 1 : mEasing(r);
			foreach (var kv in mTo) { Set(kv.Key, mFrom[kv.Key] + (kv.Value - mFrom[kv.Key]) * e); }
			if (mOnUpdate != null) { mOnUpdate(target, e); }
			if (r < 1) { return; }
			Stop();
			if (mOnComplete != null) { mOnComplete(target); }
		}
	}
}
