/*
 * Base wrapper around an LWF Movie that view classes build on. It forwards event and tween calls
 * to the movie, exposes position, scale, alpha and text accessors, and attaches loaded LWF content
 * with a once-only ready callback. It also converts LWF pointer positions into this view's local
 * coordinates. initTouchScale should run before touchX or touchY are read; until then the scales
 * stay 1. After finalize, mc is null, and any member that uses it throws.
 */
using System;
using LWF;
using TweenLWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	public class ViewBase
	{
		public const float BLACK_FRONT_ALPHA = 0.75f;
		public const float BLACK_BACK_ALPHA = 0.0f;
		
		public Movie mc;
		protected float diffMultiResolutionX;
		protected float diffMultiResolutionY;
		protected float scaleToPointX = 1f, scaleToPointY = 1f;
		
		public ViewBase(Movie mc)
		{
			this.mc = mc;
		}
		
		/// <summary>
		/// Sends the event type with two null extra arguments.
		/// </summary>
		public void DispatchE(string type)
		{
			mc.DispatchE(type, null, null);
		}
		
		public void DispatchEventE(params object[] args)
		{
			mc.DispatchE(args);
		}
		
		public void AddEH(string type, Action handler)
		{
			mc.AddEH(type, handler);
		}
		
		public void RemoveEH(string type, Action handler)
		{
			mc.RemoveEH(type, handler);
		}
		
		public void ClearEH(string type)
		{
			mc.ClearEH(type);
		}
		
		/// <summary>
		/// These handlers live on the whole LWF instance, keyed by the type string, unlike AddEH,
		/// which targets this movie.
		/// </summary>
		public void lwfSetEventHandler(string type, Action<Movie, Button> handler)
		{
			mc.lwf.SetEH(type, handler);
		}
		
		public void lwfClearEventHandler(string type)
		{
			mc.lwf.ClearEH(type);
		}
		
		public Tween AddTween()
		{
			return LWFTween.AddTween(mc);
		}
		
		public void StopTweens()
		{
			LWFTween.StopTweens(mc);
		}
		
		/// <summary>
		/// The tap sound plays only once the sound master is initialized.
		/// </summary>
		protected void OnTap()
		{
			if (MasterSound.IsInitialized)
			{
				SusanooSoundEngine.GetInstance().Play((uint)SE.TAP);
			}
		}
		
		//--------------------------------------------------------------------
		// About MovieClip
		//--------------------------------------------------------------------
		public void setX(float value)
		{
			mc.x = value;
		}
		public float getX()
		{
			return mc.x;
		}
		public void setY(float value)
		{
			mc.y = value;
		}
		public float getY()
		{
			return mc.y;
		}
		public void setVisible(bool boo)
		{
			mc.Visible = boo;
		}
		public bool getVisible()
		{
			return mc.Visible;
		}
		public void setScaleX(float value)
		{
			mc.scaleX = value;
		}
		public void setScaleY(float value)
		{
			mc.scaleY = value;
		}
		public void setAlpha(float value)
		{
			mc.alpha = value;
		}
		public void setTxt(string textField, string text)
		{
			mc.SetText(textField, text);
		}
		public string getTxt(string textField)
		{
			return mc.GetText(textField);
		}
		
		public string GetLWFObjectName(Movie movie)
		{
			return LWFObject.lwfObjects[movie.lwf].name;
		}
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		public virtual void finalize()
		{
			mc.Stop();
			mc = null;
		}
		
		/// <summary>
		/// Re-dispatches each ev event from another view as the same event on this view's movie.
		/// </summary>
		public void AddForwardingEvent(ViewBase from, string ev)
		{
			from.AddEH(ev, () => {
				this.DispatchE(ev);
			});
		}
		
		/// <summary>
		/// The callback runs at most once. It runs at once if the attached movie is not found or
		/// has already post-loaded; otherwise it runs on its first POST_LOAD, whose handlers are
		/// then cleared.
		/// </summary>
		public void _attachLWF(Movie target, string linkage, string name, Action callback = null, bool useCombinedMeshRenderer = false)
		{
			LwfLoader.Load(linkage, name,
			    (LWF.LWF lwf) => {
				target.AttachLWFObject(lwf, name, -1, false, null);
				
				// Movieのイベント(POST_LOAD)では、DepthのConvertAttach処理が終わっていないため、
				// DepthContainer(Movie名が@depth_container)以下の処理がおかしくなることがあるため使用しない。
				Movie lwfMovie = target[name];
				if (lwfMovie != null && !lwfMovie.postLoaded)
				{
					lwfMovie.AddEH(LwfEvent.POST_LOAD, () => {
						lwfMovie.ClearEH(LwfEvent.POST_LOAD);
						if (callback != null)
						{
							callback();
							callback = null;
						}
					});
				}
				else
				{
					if (callback != null)
					{
						callback();
						callback = null;
					}
				}
			},
			    GetLWFObjectName(target),
			    useCombinedMeshRenderer);
		}
				
		
		/// <summary>
		/// Multiplies scales up the parent chain. At an LWF's root movie it also applies that LWF's
		/// property scale and continues into the LWF's parent. For example, 0.5 × 2 × LWF scale 1.5
		/// gives 1.5.
		/// </summary>
		public void initTouchScale()
		{
			var parentWalker = this.mc;
			this.scaleToPointX = 1f;
			this.scaleToPointY = 1f;
			while(parentWalker != null)
			{
				this.scaleToPointX *= parentWalker.scaleX;
				this.scaleToPointY *= parentWalker.scaleY;
				if (parentWalker.parent == null)
				{
					this.scaleToPointX *= parentWalker.lwf.property.m_scaleX;
					this.scaleToPointY *= parentWalker.lwf.property.m_scaleY;
					parentWalker = parentWalker.lwf.parent;
				}
				else
				{
					parentWalker = parentWalker.parent;
				}
			}
		}
		
		public void setMultiResolutionDiff(float diffX, float diffY)
		{
			this.diffMultiResolutionX = diffX;
			this.diffMultiResolutionY = diffY;
		}
		
		public float touchX
		{
			get {
				// For a pointer x of 300 and scale 1.5, this gives 200 plus the multi-resolution
				// offset.
				return this.mc.lwf.pointX / this.scaleToPointX + this.diffMultiResolutionX;
			}
		}
		
		public float touchY
		{
			get {
				return this.mc.lwf.pointY / this.scaleToPointY + this.diffMultiResolutionY;
			}
		}
	}
}
