/*
 * Shows a notice popup in one of three modes chosen by the header label: a battle wait with a
 * countdown, maintenance, or a required app update. The constructor finds the parts and hides the
 * popup. One of the init methods then sets the mode and ends with the same fade-and-scale-in
 * tween. ChangeMaintenanceMessage can replace the text later, and finalize releases the timer,
 * navigator, header and link buttons.
 */
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class AlertWaiting : ViewBase
	{
		/// <summary>
		/// Frame labels of the header movie, one for each mode.
		/// </summary>
		public const string BATTLE_LABEL   = "battle";
		public const string MAINTENANCE_LABEL = "maintenance";
		public const string UPDATE_LABEL = "update";
		
		LWF.Movie _targetNavi;
		LWF.Movie _remainText;
		LWF.Movie _line;
		AlertBattleRestTimeView _restTimeView;
		SubButton _btnClose;
		float _mcScale;
		
		LWF.Movie _header;
		SubButton _btnLinkAndroid;
		SubButton _btnLinkIos;
		
		private float endTime;
		private float startTime;

		public AlertWaiting(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseAlertWaiting"));
			_restTimeView = new AlertBattleRestTimeView(this.mc.SearchMovieInstance("restTimeView"));
			_targetNavi = this.mc.SearchMovieInstance("targetNavi");
			
			_header     = this.mc.SearchMovieInstance("header");
			_remainText = this.mc.SearchMovieInstance("textRemain");
			_line       = this.mc.SearchMovieInstance("line");
			
			_btnLinkIos     = new SubButton(this.mc.SearchMovieInstance("btnLinkIos"));
			_btnLinkAndroid = new SubButton(this.mc.SearchMovieInstance("btnLinkAndroid"));
			
			if(isTablet)
			{
				_mcScale = 1.5f;
			}else
			{
				_mcScale = 1.0f;
			}
			setX(width / 2.0f);
			setY(height/ 2.0f);
			
			this.mc.alpha = 0.0f;
			this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;

			this.mc.Visible = false;
		}
		
		public void initBattle(string text, float start, float end, float margin)
		{
			_header.GotoAndStop(BATTLE_LABEL);
			
			// Same timing as AlertBattle.init: end becomes an absolute realtimeSinceStartup
			// deadline, and the first count shown is end - start.
			var time = UnityEngine.Time.realtimeSinceStartup;
			endTime = end + time;
			startTime = start;
			_restTimeView.SetUpdataTime(startTime, endTime, margin);
			_restTimeView.timeCount((int)(endTime - (startTime+time)), true);
			
			initCommon(text);
		}
		
		public void initMaintenance(string text)
		{
			_header.GotoAndStop(MAINTENANCE_LABEL);
			// Maintenance has no deadline, so the timer, its line and the remaining-time caption
			// are hidden.
			_restTimeView.setVisible(false);
			_line.SetVisible(false);
			_remainText.SetVisible(false);
			
			initCommon(text);
		}
		
		/// <summary>
		/// Unlike initCommon, this mode uses the plain navigator icon and enables the Android store
		/// button, whose press dispatches "GO_STORE_AlertWaitingEvent". The iOS button stays
		/// disabled and hidden.
		/// </summary>
		public void initWrongAppVersion(string text)
		{
			_header.GotoAndStop(UPDATE_LABEL);
			_restTimeView.setVisible(false);
			_line.SetVisible(false);
			_remainText.SetVisible(false);
			setTxt("txt", text);
			
			_btnClose.init();
			_btnClose.setVisible(false);
			_attachLWF(_targetNavi, "icon_all.navi", "navi");
			
			_btnLinkAndroid.AddEH(SubButton.PRESS, () => { DispatchE("GO_STORE_AlertWaitingEvent"); });
			_btnLinkAndroid.init();
			
			_btnLinkIos.disable();
			_btnLinkIos.setVisible(false);
			
			mc.Visible = true;
			LWFTween.AddTween(mc).Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(TweenLWF.Tween.Easing.Back.Out).Start();
		}
		
		private void initCommon(string text)
		{
			setTxt("txt", text);
			
			_btnClose.init();
			_btnClose.setVisible(false);
			// Battle and maintenance share the impatient navigator icon and hide both store
			// buttons.
			_attachLWF(_targetNavi, "icon_all.navi_impatience", "navi");
			
			_btnLinkAndroid.disable();
			_btnLinkAndroid.setVisible(false);
			_btnLinkIos.disable();
			_btnLinkIos.setVisible(false);
			
			mc.Visible = true;
			LWFTween.AddTween(mc).Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(TweenLWF.Tween.Easing.Back.Out).Start();
		}
		
		/// <summary>
		/// Change the maintenance message.
		/// </summary>
		/// <param name="text">Text.</param>
		public void ChangeMaintenanceMessage(string text)
		{
			setTxt("txt", text);
		}
		override public void finalize()
		{
			// Press handlers are removed before each button is finalized.
			_btnClose.ClearEH(SubButton.PRESS);
			_restTimeView.finalize();
			_restTimeView = null;
			_targetNavi.DetachLWFObject("navi");
			_targetNavi = null;
			
			
			_header.Stop();
			_header = null;
			
			_btnLinkAndroid.ClearEH(SubButton.PRESS);
			_btnLinkAndroid.finalize();
			_btnLinkAndroid = null;
			
			_btnLinkIos.ClearEH(SubButton.PRESS);
			_btnLinkIos.finalize();
			_btnLinkIos = null;
			base.finalize();
		}
	}
}
