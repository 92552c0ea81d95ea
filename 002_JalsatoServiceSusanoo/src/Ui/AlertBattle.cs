/*
 * Shows a battle alert popup centred on screen with a message, a navigator icon and a countdown.
 * The constructor finds the child movies and hides the popup. init fills the text, starts
 * AlertBattleRestTimeView counting and tweens the popup in. setRestTime overrides the count, and
 * finalize detaches the navigator and releases the timer view.
 */
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class AlertBattle : ViewBase
	{
		private string textArea = "txtMessage";
		LWF.Movie _targetNavi;
		AlertBattleRestTimeView _restTimeView;
		SubButton _btnClose;
		
		private float endTime;
		private float startTime;
		private float _mcScale = 1.0f;

		public AlertBattle(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseAlertBattle"));
			_restTimeView = new AlertBattleRestTimeView(this.mc.SearchMovieInstance("restTimeView"));
			_targetNavi = this.mc.SearchMovieInstance("targetNavi");
			setTxt(textArea, string.Empty);
			
			// Tablets use 1.5 as the final scale reached by the opening tween.
			if(isTablet)
			{
				_mcScale = 1.5f;
			}
			setX(width / 2.0f);
			setY(height/ 2.0f);
			
			// Starts hidden and transparent; init fades it in and scales it to _mcScale.
			this.mc.alpha = 0.0f;
			this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;
			this.mc.Visible = false;
		}

		public void init(float start, float end, float margin)
		{
			setTxt(textArea, MasterText.GetText( MasterTextData.ID.MSTXT_ID_111000021 ));
			
			_attachLWF(_targetNavi, "icon_all.navi", "navi");
			
			AlertBattle self = this;
			// endTime becomes an absolute realtimeSinceStartup deadline: start 10, end 70 at time
			// 100 gives endTime 170 and a first count of 60.
			var time = UnityEngine.Time.realtimeSinceStartup;
			endTime = end + time;
			startTime = start;
			_restTimeView.SetUpdataTime(startTime, endTime, margin);
			_restTimeView.timeCount((int)(endTime - (startTime+time)), true);
			
			_btnClose.init();
			_btnClose.setVisible(false);
			mc.Visible = true;
			
			TweenLWF.Tween tweener =  LWFTween.AddTween(mc);
			tweener.Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6);
			tweener.Delay( 1 ); //lwfのせいかUpdateManagerのせいか遅いので強制的に然らしめる
			tweener.SetEasing(TweenLWF.Tween.Easing.Back.Out);	
			tweener.Start();
		}
		
		public void setRestTime(int restTime)
		{
			_restTimeView.timeCount(restTime, true);
		}
		
		private void _close()
		{
			DispatchE(AlertBattleEvent.CLOSE);
		}
		
		override public void finalize()
		{
			_restTimeView.finalize();
			_restTimeView = null;
			_targetNavi.DetachLWFObject("navi");
			_targetNavi = null;
			
			base.finalize();
		}

	}
}
