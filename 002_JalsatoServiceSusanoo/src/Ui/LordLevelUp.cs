/*
 * Drives the two-phase lord level-up screen. initBefore shows the current state with a before
 * panel that holds the level-up button. initAfter plays the level-up animation and swaps that
 * panel for an after panel. Each phase removes the other phase's panel first, so only one of
 * "before" and "after" is attached at a time. Presses on either panel are re-dispatched as string
 * events, and later time and price updates go only to the after panel.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui {
	class LordLevelUp : ViewBase {
		Movie _magicCircle; 
		Movie _targetChara; 
		Movie _targetEffect; 
		string LINKAGE_EFFECT = "_lordLevelUp__magicCircle_effect";
		DetailLordLevelUp _detailAfter; 
		NumDigit3 _numLVBefore; 
		NumDigit3 _numLVAfter; 
		NumDigit3 _numLVAfterLimit;
		NumDigit3 _numLVMax;  
		GaugePlusLordLevelup _gaugeDamageAfter; 
		GaugePlusLordLevelup _gaugeHPAfter; 
		string LINKAGE_BEFORE = "_lordLevelUp_beforeLevelup";
		string LINKAGE_AFTER = "_lordLevelUp_afterLevelup";
		BeforeLordLevelUp _beforeView;
		AfterLordLevelUp _afterView;
		public LordLevelUp(Movie mc, float width, float height, bool isTablet) : base(mc) {
			_magicCircle = this.mc.SearchMovieInstance("magicCircle", true);
			_targetChara = this.mc.SearchMovieInstance("targetChara", true);
			_targetEffect = this.mc.SearchMovieInstance("targetEffect", true);
			_detailAfter = new DetailLordLevelUp(this.mc.SearchMovieInstance("detailAfter", true));
			_numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));
			_numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
			_numLVAfterLimit = new NumDigit3(this.mc.SearchMovieInstance("numLVAfterLimit", true));
			_numLVMax = new NumDigit3(this.mc.SearchMovieInstance("numLVMax", true));
			_gaugeDamageAfter = new GaugePlusLordLevelup(this.mc.SearchMovieInstance("gaugeDamageAfter", true));
			_gaugeHPAfter = new GaugePlusLordLevelup(this.mc.SearchMovieInstance("gaugeHPAfter", true));
			// The view is placed at the fixed offset returned by getMcPoint.
			setX(getMcPoint().x);
			setY(getMcPoint().y);
		}
		public LWF.Point getMcPoint() {
			return new LWF.Point(-415, -256);
		}
		/// <summary>
		/// RemoveDetailAfter runs first, so the detail view is rebuilt empty before it may be
		/// filled again below.
		/// </summary>
		public void initBefore(LordLevelUpData lordLvUpData, bool canUpgrade) {
			_gaugeDamageAfter.setGauge(lordLvUpData.NumNowDamage, lordLvUpData.NumMaxDamage, lordLvUpData.NumNextDamage);
			_gaugeHPAfter.setGauge(lordLvUpData.NumNowHP, lordLvUpData.NumMaxHP, lordLvUpData.NumNextHP);
			RemoveDetailAfter();

			// Below max, the next level is shown in _numLVAfter and the detail list is filled. At
			// max, both after-level numbers hold MaxLV, only _numLVAfterLimit is visible, and the
			// detail list stays empty.
			if(!lordLvUpData.IsMaxLV) {
				_numLVAfter.setNum(lordLvUpData.NextLV);
				_numLVAfterLimit.setNum(lordLvUpData.NextLV);
				_numLVAfterLimit.setVisible(false);
				_numLVAfter.setVisible(true);
				_detailAfter.init(lordLvUpData.DetailArr);
			} else {
				_numLVAfter.setNum(lordLvUpData.MaxLV);
				_numLVAfterLimit.setNum(lordLvUpData.MaxLV);
				_numLVAfter.setVisible(false);
				_numLVAfterLimit.setVisible(true);
			}
			_numLVMax.setNum(lordLvUpData.MaxLV);
			_numLVBefore.setNum(lordLvUpData.NowLV);
			_attachLWF(_targetChara, "icon_all." + lordLvUpData.LordName, "icon");
			_magicCircle.GotoAndStop("def");
			RemoveAfterView();
			mc.AttachMovie(
				LINKAGE_BEFORE,
				"before",
				-1,
				false,
				null,
				(Movie a)
			=>{
				// The before panel exists only once this callback runs, and initBeforeBtn depends
				// on it.
				_beforeView = new BeforeLordLevelUp(a);
				_beforeView.AddEH(BeforeLordLevelUp.ON_PRESS, _onPressLevelup);
				_beforeView.init(lordLvUpData.NowLV, lordLvUpData.NextLV, lordLvUpData.MaxLV, lordLvUpData.IsMaxLV, lordLvUpData.RestTime, lordLvUpData.NumPrice, lordLvUpData.TypePrice, lordLvUpData.IsEnough, lordLvUpData.IsUnlock, lordLvUpData.ConditionBuildName, lordLvUpData.ConditionBuildLv);
			},
				null,
				null,
				null,
				null
			);
		}
		/// <summary>
		/// Call only after initBefore has attached the before panel; _beforeView is null otherwise.
		/// </summary>
		public void initBeforeBtn() {
			_beforeView.initBtn();
		}
		private void _onPressLevelup(){
			DispatchE("ON_PRESS_LEVELUP_BUTTON_LordLevelUpEvent");
		}
		public void initAfter(LordLevelUpData lordLvUpData) {
			_gaugeDamageAfter.setGauge(lordLvUpData.NumNowDamage, lordLvUpData.NumMaxDamage, lordLvUpData.NumNextDamage);
			_gaugeHPAfter.setGauge(lordLvUpData.NumNowHP, lordLvUpData.NumMaxHP, lordLvUpData.NumNextHP);
			_numLVAfter.setNum(lordLvUpData.NextLV);
			_numLVAfterLimit.setNum(lordLvUpData.NextLV);
			_numLVAfterLimit.setVisible(false);
			_numLVMax.setNum(lordLvUpData.MaxLV);
			_numLVBefore.setNum(lordLvUpData.NowLV);
			_attachLWF(_targetChara, "icon_all." + lordLvUpData.LordName, "icon");
			_magicCircle.GotoAndPlay("levelup");
			_targetEffect.AttachMovie(
				LINKAGE_EFFECT,
				"effect",
				-1,
				false,
				null,
				null,
				null,
				null,
				null,
				null
			);
			// Order matters: RemoveBeforeView also rebuilds _detailAfter, so the detail list must
			// be filled after it, not before.
			RemoveBeforeView();
			_detailAfter.init(lordLvUpData.DetailArr);
			mc.AttachMovie(
				LINKAGE_AFTER,
				"after",
				-1,
				false,
				null,
				(Movie a)
			=>{
				_afterView = new AfterLordLevelUp(a);
				_afterView.AddEH(AfterLordLevelUp.ON_PRESS, _onPressUseCrystal);
				_afterView.init(lordLvUpData.RestTime, lordLvUpData.NumPrice, lordLvUpData.TypePrice, lordLvUpData.IsEnough);
			},
				null,
				null,
				null,
				null
			);
		}
		/// <summary>
		/// Tears down the before panel and resets the detail view; does nothing if no before panel
		/// is attached.
		/// </summary>
		private void RemoveBeforeView() {
			if(_beforeView != null) {
				_beforeView.ClearEH(BeforeLordLevelUp.ON_PRESS);
				_beforeView.finalize();
				mc.DetachMovie("before");
				_beforeView = null;
				RemoveDetailAfter();
			}
		}
		/// <summary>
		/// The level-up effect is attached only by initAfter, so it is removed together with the
		/// after panel, after checking through the indexer that it is present.
		/// </summary>
		private void RemoveAfterView() {
			if(_afterView != null) {
				_afterView.ClearEH(AfterLordLevelUp.ON_PRESS);
				_afterView.finalize();
				mc.DetachMovie("after");
				_afterView = null;
				if(_targetEffect["effect"] != null) {
					_targetEffect.DetachMovie("effect");
				}
			}
		}
		/// <summary>
		/// Finalizes the detail view and builds a new one over the same "detailAfter" movie, which
		/// stays empty until init is called again.
		/// </summary>
		private void RemoveDetailAfter() {
			if(_detailAfter != null) {
				_detailAfter.finalize();
				_detailAfter = null;
				_detailAfter = new DetailLordLevelUp(mc.SearchMovieInstance("detailAfter", true));
			}
		}
		private void _onPressUseCrystal(){
			DispatchE("ON_PRESS_USE_CRYSTAL_BUTTON_LordLevelUpEvent");
		}

		/// <summary>
		/// Ignored while no after panel is attached, as RefreshView calls are.
		/// </summary>
		public void setTimeAndPrice(int restTime, int numPrice, string typePrice, bool isEnough) {
			if(_afterView != null) {
				_afterView.setTimeAndPrice(restTime, numPrice, typePrice, isEnough);
			}
		}
		/// <summary>
		/// Either panel may be attached, depending on which phase ran last; each is cleared,
		/// finalized and detached only if present.
		/// </summary>
		public override void finalize() {
			if(_afterView != null) {
				_afterView.ClearEH(AfterLordLevelUp.ON_PRESS);
				_afterView.finalize();
				mc.DetachMovie("after");
				_afterView = null;
			}
			if(_beforeView != null) {
				_beforeView.ClearEH(BeforeLordLevelUp.ON_PRESS);
				_beforeView.finalize();
				mc.DetachMovie("before");
				_beforeView = null;
			}
			_gaugeDamageAfter.finalize();
			_gaugeDamageAfter = null;
			_gaugeHPAfter.finalize();
			_gaugeHPAfter = null;
			_numLVAfter.finalize();
			_numLVAfter = null;
			_numLVAfterLimit.finalize();
			_numLVAfterLimit = null;
			_numLVBefore.finalize();
			_numLVBefore = null;
			_numLVMax.finalize();
			_numLVMax = null;
			_targetChara.DetachLWFObject("icon");
			if(_targetEffect["effect"] != null) {
				_targetEffect.DetachMovie("effect");
			}
			_targetEffect = null;
			_detailAfter.finalize();
			_detailAfter = null;
			_magicCircle.Stop();
			_magicCircle = null;
			base.finalize();
		}

		public void RefreshView(int restTime, int crystalAmount, bool isEnough) {
			if (_afterView != null) {
				_afterView.RefreshLvUpData (restTime, crystalAmount, isEnough);
			}
		}
	}
}
