/*
 * Drives one circular area point on the stage map. The constructor finds the child movies and
 * hides the unit. init, or show after a hide, sets the state frames and the press handler, then a
 * tween delayed by areaNum * 2 reveals the point. A press runs in two phases. The button only
 * makes _preOnPress dispatch PRE_ON_PRESS. The public _onPress then plays "press", dispatches
 * HIDE_ANIMATION, and dispatches ON_PRESS once the movie fires "onHideAreaPoint". The dark-lord
 * pin and the restore-time view are attached through AttachMovie callbacks, and finalize detaches
 * them.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// エリアポイントの一つの円のユニット
	/// </summary>
	public class StagePointMapUnit : ViewBase
	{
		/// <summary>
		/// These strings go first in the object arrays passed to DispatchEventE by _preOnPress and
		/// _onPress, followed by the area number and, except for HIDE_ANIMATION, the area id.
		/// </summary>
		public static string ON_PRESS = "ON_PRESS_StagePointMapUnit";
		public static string PRE_ON_PRESS = "PRE_ON_PRESS_StagePointMapUnit";
		public static string HIDE_ANIMATION = "HIDE_ANIMATION_StagePointMapUnit";

		/// <summary>
		/// Attached under _targetPin with the instance name "pin" for dark-lord areas; finalize
		/// detaches it by that name.
		/// </summary>
		private string LINKAGE_PIN = "_battleMap__mapView__mapUnit__areaPoint_pinDarkLord";

		/// <summary>
		/// Attached under _targetRestoreTime as "restoreTime" on the first restoreTimeCount call;
		/// hideRestoreTime detaches that name.
		/// </summary>
		private string LINKAGE_RESTORE_TIME = "_battleMap__mapView__mapUnit_restoreTimeView";

         /// <summary>
         /// ボタン
         /// </summary>
         private Button _btn;

         /// <summary>
         /// クリア済みMC
         /// </summary>
		private Movie _clearMc;

         /// <summary>
         /// エリア名前
         /// </summary>
		private Movie _areaName;

         /// <summary>
         /// 未開放のエリア名前
         /// </summary>
		private Movie _areaNameYet;

         /// <summary>
         /// 目標押しピン
         /// </summary>
		private Movie _targetPin;

         /// <summary>
         /// ピン暗黒魔王
         /// </summary>
		private PinDarkLordStagePoint _pinDarkLord;

         /// <summary>
         /// エリアポイント
         /// </summary>
		private Movie _areaPoint;

         /// <summary>
         /// 新しいMC
         /// </summary>
		private Movie _newMc;

		/// <summary>
		/// ターゲット復元時間
		/// </summary>
		private Movie _targetRestoreTime;
		/// <summary>
		/// Created in the AttachMovie callback of restoreTimeCount, so it is null until that
		/// callback runs, and null again after hideRestoreTime.
		/// </summary>
		private RestTimeView _restoreTimeView;

         /// <summary>
         /// エリア数
         /// </summary>
		private int _areaNum;

         /// <summary>
         /// エリアID
         /// </summary>
		private uint _areaId;

		#region 追加した要素

         /// <summary>
         /// エリアポイント2
         /// </summary>
		private Movie _areaPoint2;

         /// <summary>
         /// エリア名前EF
         /// </summary>
		private Movie _areaNameEF;

		#endregion



		public StagePointMapUnit (Movie mc) : base (mc)
		{
			_btn = ButtonSearcher.search (this.mc, "btn");
			_clearMc = this.mc.SearchMovieInstance ("clearMc", true);
			_areaName = this.mc.SearchMovieInstance ("areaName", true);
			_areaNameYet = this.mc.SearchMovieInstance ("areaNameYet", true);
			_targetPin = this.mc.SearchMovieInstance ("targetPin", true);
			_areaPoint = this.mc.SearchMovieInstance ("areaPoint", true);
			_newMc = this.mc.SearchMovieInstance ("newMc", true);
			_targetRestoreTime = this.mc.SearchMovieInstance ("targetRestoreTime", true);

			#region 追加した要素
			_areaNameEF = this.mc.SearchMovieInstance ("areaNameEF", true);
			_areaPoint2 = this.mc.SearchMovieInstance ("areaPoint2", true);
			#endregion

			// Parks the movie on frame 1 and hides it, so nothing shows until the delayed tween in
			// init calls setVisible(true).
			this.mc.GotoAndStop (1);
			setVisible (false);
		}

		/// <summary>
		/// 初期化する
		/// </summary>
		public void init (int mapNum, uint areaId, int areaNum, bool isYet, bool isNew, bool isClear, bool isDarkLord, string darkLordName = null, bool isAnimation = false)
		{
			StagePointMapUnit self = this;

			_areaNum = areaNum;
			_areaId = areaId;

			_clearMc.Visible = isClear;
			// Each name movie has one label per area, built as "s<mapNum>_<areaNum>". For example,
			// map 2 area 5 goes to "s2_5". All three name movies move to the same label.
			_areaName.GotoAndStop ("s" + mapNum + "_" + areaNum);
			_areaNameYet.GotoAndStop ("s" + mapNum + "_" + areaNum);

			#region 追加した要素
			_areaNameEF.GotoAndStop ("s" + mapNum + "_" + areaNum);
			#endregion

			// Unopened areas get the "yet" point frame, lose both visible name movies and get no
			// press handler, so they cannot be tapped. Opened areas get the handler and hide only
			// the unopened name; _areaName keeps whatever visibility it already had.
			if (isYet) {
				_areaPoint.GotoAndStop ("yet");
				_areaName.Visible = false;

				#region 追加した要素 2
				_areaPoint2.GotoAndStop ("yet");
				_areaNameEF.Visible = false;
				#endregion

            } else { 
				if (isDarkLord) {
					_areaPoint.GotoAndStop ("darkLord");

					#region 追加した要素 2
					_areaPoint2.GotoAndStop ("darkLord");
					#endregion
				} else {
					_areaPoint.GotoAndStop ("normal");

					#region 追加した要素 2
					_areaPoint2.GotoAndStop ("normal");
					#endregion
				}
				// The button never calls _onPress directly. It only raises PRE_ON_PRESS, and the
				// press animation and ON_PRESS follow from _onPress.
				_btn.AddEH (LwfButtonEvent.PRESS, () => {
					self._preOnPress();
				});
				_areaNameYet.Visible = false;
			}
			setNew (isNew);

			// A tween with no property changes acts as a timer, staggering the reveal by area:
			// area 3 waits 6 tween units and area 4 waits 8. When it completes, the unit either
			// plays "show" or jumps to the resting "onShow" frame. For dark-lord areas it then
			// attaches the pin, and last it makes the unit visible.
			TweenLWF
				.LWFTween
				.AddTween (mc)
				.Delay (areaNum * 2)
				.OnComplete (__ => {
					if (isAnimation) {
						self.mc.GotoAndPlay ("show");
					} else {
						self.mc.GotoAndStop ("onShow");
					}
					if (isDarkLord) {
						// The pin is attached only after the delay, so _pinDarkLord stays null
						// until then. show() later uses that null check to choose the "darkLord"
						// or "normal" point frame.
						_targetPin
							.AttachMovie (LINKAGE_PIN, "pin", -1, false,
								null, 
								a => {
									self._pinDarkLord = new PinDarkLordStagePoint(a);
									self._pinDarkLord.init (darkLordName, isYet, isAnimation);
								});
					}
					self.setVisible (true);
				})
				.Start ();
		}

		/// <summary>
		/// New表示を設定する
		/// </summary>
		public void setNew (bool isNew)
		{
			_newMc.Visible = isNew;
		}

		/// <summary>
		/// 探索時間を表示する
		/// </summary>
		public void restoreTimeCount (int restoreTime)
		{
			StagePointMapUnit self = this;
			// On the first call the view is attached. Its callback sets the count, starts it at
			// alpha 0 and fades it to 1 over 5 after a delay of 10. Later calls only update the
			// count on the existing view.
			if (_restoreTimeView == null) {
				_targetRestoreTime.AttachMovie (LINKAGE_RESTORE_TIME,
					"restoreTime",
					-1,
					false,
					null,
					a => {
						self._restoreTimeView = new RestTimeView (a, false);
						self._restoreTimeView.timeCount (restoreTime, true);
						self._restoreTimeView.setAlpha (0.0f);
						self._restoreTimeView.AddTween ().Alpha (1.0f).Duration (5).Delay (10).Start ();
					});
			} else {
				_restoreTimeView.timeCount (restoreTime, true);
			}
		}

		/// <summary>
		/// 探索時間を非表示にする
		/// </summary>
		public void hideRestoreTime ()
		{
			// Does nothing when no view exists, which lets finalize call it without checking.
			if (_restoreTimeView != null) {
				_restoreTimeView.finalize ();
				_targetRestoreTime.DetachMovie ("restoreTime");
				_restoreTimeView = null;
			}
		}


		public void _preOnPress ()
		{
			DispatchEventE(new object[] {
					PRE_ON_PRESS,
					_areaNum,
					_areaId
				});
		}

		/// <summary>
		/// The press handler is cleared first, so the point cannot be pressed again during the
		/// animation. The onHideAreaPoint handler is registered before GotoAndPlay("press"), so it
		/// is in place when the animation fires that event. The handler clears itself, so ON_PRESS
		/// is sent once per registration.
		/// </summary>
		public void _onPress ()
		{
			OnTap ();
			_btn.ClearEH (LwfButtonEvent.PRESS);

			DispatchEventE(new object[] {
					HIDE_ANIMATION, 
					_areaNum
				});

			StagePointMapUnit self = this;
			this.lwfSetEventHandler ("onHideAreaPoint", (Movie m, Button b) => {
				self.lwfClearEventHandler ("onHideAreaPoint");
				DispatchEventE(new object[] {
						ON_PRESS,
						_areaNum,
						_areaId
					});
			});

			mc.GotoAndPlay ("press");

			#region 追加した要素 
			_areaNameEF.Visible = true;
			#endregion

			if (_pinDarkLord != null) {
				_pinDarkLord.press ();
			}
		}

		/// <summary>
		/// Removing both the press handler and any pending onHideAreaPoint handler keeps a hidden
		/// point from later dispatching PRE_ON_PRESS or ON_PRESS.
		/// </summary>
		public void hide ()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			lwfClearEventHandler ("onHideAreaPoint");
			if (_pinDarkLord != null) {
				_pinDarkLord.hide ();
			}
			mc.GotoAndPlay ("hide");
		}

		/// <summary>
		/// Re-shows a unit after hide without attaching anything. Dark-lord state is not a
		/// parameter here; it comes from whether the pin exists. Unlike init, opened areas set
		/// _areaName visible, mc.Visible is set directly instead of through setVisible, and the pin
		/// replays its own show.
		/// </summary>
		public void show (bool isYet, bool isClear, bool isNew, bool isAnimation = false)
		{
			mc.Visible = true;

			StagePointMapUnit self = this;
			self.setNew (isNew);
			_clearMc.Visible = isClear;
			if (isYet) {
				_areaPoint.GotoAndStop ("yet");
				_areaName.Visible = false;
				_areaNameYet.Visible = true;

				#region 追加した要素 
				_areaPoint2.GotoAndStop ("yet");
				_areaNameEF.Visible = false;
				#endregion

			} else {
				if (_pinDarkLord != null) {
					_areaPoint.GotoAndStop ("darkLord");

					#region 追加した要素 
					_areaPoint2.GotoAndStop ("darkLord");
					#endregion

				} else {
					_areaPoint.GotoAndStop ("normal");

					#region 追加した要素 
					_areaPoint2.GotoAndStop ("normal");
					#endregion

				}
				_btn.AddEH (LwfButtonEvent.PRESS, () => {
					self._preOnPress();
				});
				_areaName.Visible = true;
				_areaNameYet.Visible = false;
			}
			TweenLWF
				.LWFTween
				.AddTween (mc)
				.Delay (_areaNum * 2)
				.OnComplete (__ => {
					if (isAnimation) {
						self.mc.GotoAndPlay ("show");
					} else {
						self.mc.GotoAndStop ("onShow");
					}
					if (self._pinDarkLord != null) {
						self._pinDarkLord.show (isAnimation);
					}
				})
				.Start ();
		}

		public int getAreaNum ()
		{
			return _areaNum;
		}

		/// <summary>
		/// Clears the handler and detaches the pin and restore-time view before nulling the fields
		/// they hang from, then calls base.finalize.
		/// </summary>
		public override void finalize ()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_btn = null;
			_clearMc = null;
			if(_pinDarkLord != null){
				_pinDarkLord.finalize ();
				_targetPin.DetachMovie ("pin");
				_pinDarkLord = null;
			}
			hideRestoreTime ();
			_newMc = null;
			_targetPin = null;
			_areaName.Stop ();
			_areaName = null;
			_areaNameYet.Stop ();
			_areaNameYet = null;
			_areaPoint.Stop ();
			_areaPoint = null;
			_areaNameEF.Stop ();
			_areaNameEF = null;
			_areaPoint2.Stop ();
			_areaPoint2 = null;
			base.finalize ();
		}
	}

	/// <summary>
	/// Pin shown over a dark-lord area. It uses the same "show", "onShow", "press" and "hide"
	/// labels as the unit, so StagePointMapUnit can drive the two in step.
	/// </summary>
	class PinDarkLordStagePoint : ViewBase
	{
		private Movie _black;
		private Movie _darkLord;

		public PinDarkLordStagePoint (Movie mc) : base(mc)
		{
			_black = this.mc.SearchMovieInstance ("black", true);
			_darkLord = this.mc.SearchMovieInstance ("darkLord", true);
		}

		public void init (string darkLordName, bool isYet, bool isAnimation = false)
		{
			// A null darkLordName leaves _darkLord on its current frame; otherwise the name is
			// used as a frame label.
			if (darkLordName != null) {
				_darkLord.GotoAndStop (darkLordName);
			}
			// The "black" overlay is shown only while the area is unopened.
			_black.Visible = isYet;
			if (isAnimation) {
				this.mc.GotoAndPlay ("show");
			} else {
				this.mc.GotoAndStop ("onShow");
			}
		}

		public void press ()
		{
			mc.GotoAndPlay ("press");
		}

		public void hide ()
		{
			mc.GotoAndPlay ("hide");
		}
		public void show (bool isAnimation)
		{
			if (isAnimation) {
				this.mc.GotoAndPlay ("show");
			} else {
				this.mc.GotoAndStop ("onShow");
			}
		}

		public override void finalize ()
		{
			_darkLord.Stop ();
			_darkLord = null;
			_black = null;
			base.finalize ();
		}
	}
}
