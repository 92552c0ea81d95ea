/*
 * A countdown view that redraws its remaining seconds on each frame of its movie until finalize
 * clears the handler.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class AlertBattleRestTimeView : RestTimeView
	{
		private float endTime;
		private float startTime;
		private float marginTime;
		
		public AlertBattleRestTimeView(LWF.Movie mc) : base(mc, false)
		{
		}

		/** 時間の設定(UpdateTime呼び出し) **/
		public void SetUpdataTime(float start, float end, float margin)
		{
			startTime = start;
			endTime = end;
			marginTime = margin;
			// Each call adds another ENTER_FRAME handler, and finalize clears them.
			mc.AddEH(LwfEvent.ENTER_FRAME, () => { Update(); });
		}
		
		/** Updateの時間ごとにアップデートする **/
		public void Update()
		{
			float time = startTime + UnityEngine.Time.realtimeSinceStartup;
		
			float remain = endTime - time + marginTime;
			 
			// Remaining time is clamped at zero, and the int cast truncates, so 3.9 shows 3.
			if(remain <= 0)
			{
				remain = 0.0f;
			}
			timeCount((int)remain, true);
		}
		
		
		override public void finalize()
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			base.finalize();
		}

	}
}
