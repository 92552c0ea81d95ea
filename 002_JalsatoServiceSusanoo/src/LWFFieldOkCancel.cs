/*
 * Shows an OK/cancel prompt built from an LWF animation, scaled to follow the map camera's zoom,
 * with two arrow child objects that callers show or hide. Initialize must run before anything
 * else: it creates the arrows and leaves the whole prompt inactive. Until it has run, Update skips
 * the rescale and the arrow methods have no object to act on. Presses are forwarded to the
 * OkCallback or CancelCallback that the owner assigns, and Destroy tears down the arrows and then
 * the prompt itself.
 */
using System;
using UnityEngine;
using LWF;


namespace Jalsato.Service.Susanoo
{
	public class LWFFieldOkCancel : LWFFireEventObject
	{
		public Action OkCallback { protected get; set; }
		public Action CancelCallback { protected get; set; }

        // OKカーソル
        private GameObject okArrow = null;
        // CANCELカーソル
        private GameObject cancelArrow = null;
        
		// 初期化済みフラグ
		private bool initialized = false;
        
        // 有効フラグ
        private bool enable = true;
		
		
		public void ShowOKArrow()
		{
			this.okArrow.SetActive(true);
            
            return;
		}
		
		
		public void HideOKArrow()
		{
			this.okArrow.SetActive(false);
		    
		    return;
		}
		
		
		public void ShowCancelArrow()
		{
			this.cancelArrow.SetActive(true);
		    
		    return;
		}
		
		
		public void HideCancelArrow()
		{
			this.cancelArrow.SetActive(false);
		    
		    return;
		}

        // 有効フラグの取得、設定
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                // Only a real change replays the frame movie, so setting the same value twice does
                // not restart it; ENABLED or DISABLED is the label jumped to.
                if (enable != value)
                {
                    enable = value;

                    if (enable)
                    {
                        this.GotoAndStopMovie("MapConfirmNormal_OkButton_Frame", "ENABLED");
                    }
                    else
                    {
                        this.GotoAndStopMovie("MapConfirmNormal_OkButton_Frame", "DISABLED");
                    }
                }
            }
        }
		
		public void Initialize()
		{
			// 元のLwf初期化
			base.Init("Susanoo/ui/fieldOkCancel");
			
			// LWFの大きさを元の大きさに戻して小さくする
			var fov = MapCamera.Instance.camera.orthographicSize / 3.35f;
			// Scale is 0.01 times the camera's orthographic size divided by 3.35, so a size of 6.7
			// gives 0.02 on x and y while z stays 1.
			transform.localScale = new Vector3(0.01f * fov, 0.01f * fov, 1);

            
            this.okArrow = new GameObject("OK_ARROW");
            var okArrowClick = this.okArrow.AddComponent<LWFFireEventObject>();
            okArrowClick.Init("Susanoo/ui/arrow");
            this.okArrow.transform.parent = this.gameObject.transform;
            // The arrows are parented first, so these are offsets in the prompt's local space: OK
            // at x 70, cancel at x -50, both at y -55 and z -10.
            this.okArrow.transform.localPosition = new Vector3(70, -55f, -10);
            this.okArrow.transform.localScale = new Vector3(1, 1, 1);
            this.okArrow.SetActive(false);
            
            this.cancelArrow = new GameObject("CANCEL_ARROW");
            var cancelArrowClick = this.cancelArrow.AddComponent<LWFFireEventObject>();
            cancelArrowClick.Init("Susanoo/ui/arrow");
            this.cancelArrow.transform.parent = this.gameObject.transform;
            this.cancelArrow.transform.localPosition = new Vector3(-50, -55f, -10);
            this.cancelArrow.transform.localScale = new Vector3(1, 1, 1);
            this.cancelArrow.SetActive(false);
			
			// The prompt starts hidden; activating it is left to the caller.
			gameObject.SetActive(false);
			
			// 初期化完了
			initialized = true;
		}
		
		public override void Update()
		{
			base.Update();

			// Repeated every frame so the prompt keeps its on-screen size when the camera zooms;
			// skipped until Initialize has finished.
			if (this.initialized) {
				// LWFの大きさを元の大きさに戻して小さくする
				var fov = MapCamera.Instance.camera.orthographicSize / 3.35f;
				transform.localScale = new Vector3(0.01f * fov, 0.01f * fov, 1);
			}
		}

		/// <summary>
		/// The argument is ignored; nothing happens when no callback is set.
		/// </summary>
		protected void OkPress(object arg)
		{
			if (OkCallback != null) {
				OkCallback();
	        }
		}
		
		protected void CancelPress(object arg)
		{
			if (CancelCallback != null) {
				CancelCallback();
	        }
		}
		

		public void Destroy()
		{
			if (okArrow != null) {
				GameObject.Destroy(okArrow);
			}
			if (cancelArrow != null) {
				GameObject.Destroy(cancelArrow);
			}
			
			okArrow = null;
			cancelArrow = null;
			
			// The arrows are destroyed and their references cleared before the prompt's own object
			// is destroyed.
			GameObject.Destroy( gameObject );
		}
	}
}
