/*
 * Hosts the pre-battle view and runs its countdown. init attaches the view, wires its back and
 * next-search events to re-dispatch under the same names, and starts timing from remainTime.
 * UpdateTime shows the seconds left and calls the time-up action once when they run out.
 * BattleBeforeData carries the values the view is set up from.
 */
namespace Jalsato.Service.Susanoo.Ui {
	using System;
	using UnityEngine;
	
	public class BattleBeforeData {
		
		public string enemyName;
		
		public string leagueName;
		
		public int winTrophy;
		
		public int loseTrophy;
		
		public int remainTime;
		
		public bool enableNextMap;
		
		public int needMateriaNum;

		public bool isPvp;

		public bool isMulti;
	}
	
	public class Battle : ViewBase {
		
		private LWF.Movie _target;
		
		private BeforeView _beforeView;
		
		private RankingUnionData _myUnionData;
		
		private int _numCountTime;
		
		private int _countFrame;
		
		private int _width;
		
		private int _height;
		
		private bool _isTablet;

		private bool enableCountTime;
		private float startTime;
		private float startGameTime;
		private Action timeUpFunc;

		private string LINKAGE_BEFORE = "_battle_beforeView";

		public Battle(LWF.Movie mc, int width, int height, bool isTablet) : 
				base(mc) {
			this._isTablet = isTablet;
			// On tablets the movie is scaled by 1.5 and the layout size is shrunk to match, so a
			// width of 1536 becomes floor(1536*0.666666)=1023.
			if (isTablet) {
				this._width = MathEx.Floor((width * 0.666666f));
				this._height = MathEx.Floor((height * 0.666666f));
				this.mc.scaleX = (this.mc.scaleY = 1.5f);
			}
			else {
				this._width = width;
				this._height = height;
			}
		}
		
		public void init(BattleBeforeData data, Action func) {
			this.timeUpFunc = func;
			this._target = this.mc.AttachEmptyMovie("target", -1, false);
			this._target.AttachMovie(LINKAGE_BEFORE, "beforeView", -1, false, null, (LWF.Movie a) => {
					this._beforeView = new BeforeView(a, this._width, this._height);
					this._beforeView.AddEH("BACK_HOME_BATTLE", new Action(() => {
						this._backHome();
					}));
					// Next-search is hooked only when the data allows it; otherwise the view's
					// event is ignored.
					if (data.enableNextMap) {
						this._beforeView.AddEH("NEXT_SEARCH_BATTLE", new Action(() => {
							this._nextSearch();
						}));
					}
					this._beforeView.init(data);
					this.startTime = data.remainTime;
					this.startGameTime = Time.time;
					this.enableCountTime = true;
				}, null, null, (LWF.Movie a) => {
					this.UpdateTime();
				}, null);
		}

		private void UpdateTime()
		{
			if (this.enableCountTime && this._beforeView != null)
			{
				// With remainTime 30 and 17.3 s elapsed, this gives 12.7, shown as 12 by the cast.
				// Below 1 the value is held at 1, counting stops and timeUpFunc runs exactly once,
				// so the display never shows 0.
				float num = this.startTime - (Time.time - this.startGameTime);
				if (num < 1f)
				{
					num = 1f;
					this.enableCountTime = false;
					this.timeUpFunc();
				}
				this._beforeView.countDown((int)num);
			}
		}

		private void _backHome() {
			this.DispatchE("BACK_HOME_BATTLE");
		}
		
		private void _nextSearch() {
			this.DispatchE("NEXT_SEARCH_BATTLE");
		}
		
		public override void finalize() {
			this._removeBefore();
			base.finalize();
		}
		
		/// <summary>
		/// Does nothing if the view was never created. Handlers are cleared before finalize, so no
		/// event reaches this object afterward.
		/// </summary>
		private void _removeBefore() {
			if ((this._beforeView != null)) {
				this._beforeView.ClearEH("BACK_HOME_BATTLE");
				this._beforeView.ClearEH("NEXT_SEARCH_BATTLE");
				this._beforeView.finalize();
				this._target.DetachMovie("beforeView");
				this._beforeView = null;
			}
		}
	}
}
