/*
 * Builds a modal window from an LWF movie, with close and back buttons, a header, optional tabs
 * and a dimming backdrop. The constructor finds the child movies, centers the window, applies
 * tablet scaling and hides the window. init or initTabs then attaches the inner view's LWF and
 * creates that view by reflection from the LWF name. The new view's events are forwarded, and the
 * window plays its show tween. Tab presses detach the current tab's LWF and attach the chosen one.
 * Close and back presses are passed to listeners as events.
 */
using System;
using System.Collections.Generic;
using LWF;
using Jalsato.Service.Susanoo;
using TweenLWF;
namespace Jalsato.Service.Susanoo.Ui
{
	internal class WindowBase2Event
	{
		public const string ON_BUILDING_DETAIL_UPGRADE = "ON_UPGRADE_BUILDINGDETAIL_WindowBase2Event";
		public const string BACK_BUTTON                = "ON_PRESS_BACK_BUTTON_WindowBase2Event";
		public const string CLOSE                      = "CLOSE_WindowBase2Event";
		public const string TAB_PRESS                  = "TAB_PRESS_WindowBase2Event";
	}

	//******************************************
	//WindowBaseモジュール
	//ウィンドウをまとめたクラス
	//******************************************
	internal class WindowBase2 : ViewBase
	{
		/// <summary>
		/// Set by each constructor to the newest window. Nothing here clears it.
		/// </summary>
		public static WindowBase2 current { get; protected set; }

		public WindowBase2 (LWF.Movie mc, int width, int height, bool isTablet) : base (mc)
		{
			WindowBase2.current = this;
			this._btnClose  = new SubButton(this.mc.SearchMovieInstance("btnCloseWindowBase", true));
			this._btnBack   = new SubButton(this.mc.SearchMovieInstance("btnBackWindowBase", true));


			this._targetHeader = this.mc.SearchMovieInstance("targetHeader" , true);
			this._targetTab    = this.mc.SearchMovieInstance("targetTab"    , true);
			this._black        = this.mc.SearchMovieInstance("black"        , true);
			this._btn          = ButtonSearcher.search(this._black          , "btn");
			this._target       = this.mc.SearchMovieInstance("target"       , true);


			this._isTablet = isTablet;
			if (isTablet) {
				// On tablets the movie is drawn 1.5x larger, and _width and _height are divided by
				// that scale. Example: 960 wide becomes 640.
				this._mcScale = 1.5f;
			}
			// Places the window's origin at the screen center.
			this.setX(width  / 2);
			this.setY(height / 2);
			this._width    = width  / this._mcScale;
			this._height   = height / this._mcScale;

			this._black.alpha = BLACK_FRONT_ALPHA;
			this.mc.alpha = 0f;
			// The window starts invisible, transparent and shrunk; _show tweens it to full alpha
			// at _mcScale.
			this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;
			this.mc.Visible = false;
			// Puts the backdrop's corner at (-_width, -_height) and scales it by its button's size
			// so it spans twice the window in each direction. Example: _width 640 with a 100-wide
			// button gives scaleX 12.8.
			this._black.x = (float)-MathEx.Floor(this._width);
			this._black.y = (float)-MathEx.Floor(this._height);
			this._black.scaleX = this._width  / this._btn.width  * 2.0f;
			this._black.scaleY = this._height / this._btn.height * 2.0f;
		}

		public static string BACK = "BACK_WINDOWBASE";

		/// <summary>
		/// Returns null if the view has not been created yet or is of another type.
		/// </summary>
		public T View<T>() where T : ViewBase {
			return this.view as T;
		}

		private void RegisterWindowEvents(string windowType)
		{
			WindowBase2 self = this;
			// Old close handlers are cleared first so that registering again on a tab switch does
			// not stack them. The tutorial may veto the close; otherwise the close is reported to
			// it before the window closes. The back button is reset to disabled each time, and
			// callers re-enable it.
			this._btnClose.ClearEH(SubButton.PRESS);
			this._btnClose.AddEH(SubButton.PRESS, () => {
				if (TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.CloseWindow, null)) return;
				TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.CloseWindow, null);

				self._close();
			});
			this._btnClose.init();
			this.disableBtnBack();
		}

		public void	init(string viewNameInsideWindow,  Action<object> onCreated, bool enableBackButton = false, string titleName = null){
			this.RegisterWindowEvents(viewNameInsideWindow);
			this._attachLWF(this._target, viewNameInsideWindow, viewNameInsideWindow, () => {
				// The class comes from LwfUI.Name2ClassName and must take (Movie, int, int, bool).
				// If no type is found, Type.GetType returns null and CreateInstance throws.
				this.view = (ViewBase)Activator.CreateInstance(Type.GetType(LwfUI.Name2ClassName(viewNameInsideWindow)), new object[] { this._target[viewNameInsideWindow], (int)this._width, (int)this._height, this._isTablet });
				foreach (var eventType in LwfUI.Events(viewNameInsideWindow)) {
					AddForwardingEvent(this.view, eventType);
				}
				onCreated(this.view);
			}, false);

			this._show();

			if(enableBackButton){
				this.enableBtnBack();
			}

			// The header shows the frame named by titleName, or by the view name when titleName is
			// null.
			this._targetHeader.AttachMovie(this.LINKAGE_HEADER, "header", -1, false, null, (c) => {
				this._header = c;
				if (titleName != null) {
					this._header.GotoAndStop(titleName);
				} else {
					this._header.GotoAndStop(viewNameInsideWindow);
				}
			}, null, null, null, null);
		}

		private float _mcScale = 1.0f;

		public void	initTabs(Dictionary<string, ViewEngine.TabParams> tabViews, string nowViewName, bool enableBackButton = false){
			this.tabViews = tabViews;
			this.currentTabView = nowViewName;
			this._backEnabled = enableBackButton;
			// nowViewName must be a key of tabViews. Each entry's LwfFileName picks the LWF to
			// attach, and its Func receives the created view.
			this.RegisterWindowEvents(tabViews[nowViewName].LwfFileName);
			this._attachLWF(this._target, tabViews[nowViewName].LwfFileName, nowViewName, () => {
				this.view = (ViewBase)Activator.CreateInstance(Type.GetType(LwfUI.Name2ClassName(tabViews[nowViewName].LwfFileName)), new object[] { this._target[nowViewName], (int)this._width, (int)this._height, this._isTablet });
				foreach (var eventType in LwfUI.Events(tabViews[nowViewName].LwfFileName)) {
					AddForwardingEvent(this.view, eventType);
				}
				var action = tabViews[nowViewName].Func;
				action(this.view);
			}, false);

			this._show();

			if(enableBackButton){
				this.enableBtnBack();
			}

			var tabViewKeys = new List<string>(tabViews.Keys);
			// Tab numbers start at 1. Example: with keys [a, b, c] and b current, it passes 2.
			this.setTab(tabViewKeys, tabViewKeys.IndexOf(nowViewName) + 1);
		}

		private void SwitchTab(string nowViewName)
		{
			// Detaching removes the old tab's UI events; the new tab's events are then registered
			// before its LWF is attached. The back button is restored only if it was enabled at
			// initTabs.
			this._detachLwf(this._target, this.currentTabView);
			this.currentTabView = nowViewName;
			ViewEngine.GetInstance().RegisterUIEventsForWindow(tabViews[nowViewName].LwfFileName, "windowBase2");
			this.RegisterWindowEvents(tabViews[nowViewName].LwfFileName);
			if (this._backEnabled) {
				this.enableBtnBack();
			}
			this._attachLWF(this._target, tabViews[nowViewName].LwfFileName, nowViewName, () => {
				this.view = (ViewBase)Activator.CreateInstance(Type.GetType(LwfUI.Name2ClassName(tabViews[nowViewName].LwfFileName)), new object[] { this._target[nowViewName], (int)this._width, (int)this._height, this._isTablet });
				foreach (var eventType in LwfUI.Events(tabViews[nowViewName].LwfFileName)) {
					AddForwardingEvent(this.view, eventType);
				}
				var action = tabViews[nowViewName].Func;
				action(this.view);
			}, false);
		}

		private void	_addWindow(string windowType){
		}

		private void	_show(){
			this.mc.Visible = true;
			var t = LWFTween.AddTween(this.mc);
			t.Alpha(1.0f).ScaleX(this._mcScale).ScaleY(this._mcScale).Duration(6);
			t.Delay(1);
			// Back.Out easing overshoots slightly before settling.
			t.SetEasing(Tween.Easing.Back.Out);
			t.Start();
		}

		public void setTab(List<string> windowTypeArr, int nowTabNum){
			WindowBase2 self = this;
			this._targetTab.AttachMovie(this.LINKAGE_TAB, "tab", -1, false, null, (c) => {
				self._tab = new TabViewWindowBase(c);
				self._tab.AddEH(WindowBase2Event.TAB_PRESS, () => {
					// args[1] is treated as the pressed tab's key, so it must be a key of
					// tabViews.
					this.SwitchTab(LWF.Movie.args[1].ToString());
					self.DispatchEventE(WindowBase2Event.TAB_PRESS, LWF.Movie.args[1].ToString());
				});
				self._tab.init(windowTypeArr, nowTabNum);
				int i;
				// Four fixed slots, so more than four tabs would throw; slots without a tab stay
				// 0.
				var tabsBages = new List<int>{0, 0, 0, 0}; // 余分な領域分も確保
				for(i=0; i<windowTypeArr.Count; i++){
					tabsBages[i] = this.tabViews[windowTypeArr[i]].badgeNum;
				}
				self._tab.setNewNum(tabsBages);
			}, null, null, null, null);
		}

		public void setTabNewNum(List<int> tabsBages)
		{
			// Ignored until the tab movie has been attached.
			if (this._tab == null) return;
			this._tab.setNewNum(tabsBages);
		}


		private void	_addRankingMain(string type){
			WindowBase2 self = this;
			this._attachLWF(_target, "rankingMain", "rankingMain", () => {
				self._onAddRankingMain(type);
			}, false);
		}

		private void	_onAddRankingMain(string type){
			this._show();
		}

		private void	_showBtnBackRanking(){
			WindowBase2 self = this;
			// A one-shot callback that hides the back button after the first back press.
			this._backCallback = () => {
				self.disableBtnBack();
			};
			this.enableBtnBack();
		}






		private void	_addPresentBox(){
		}

		private void	_onAddPresentBox(){
		}

		private void	_removePresentBox(){
		}



		private void	_addSoldierLevelup(){
			WindowBase2 self = this;
			this._attachLWF(_target, "soldierLevelup", "soldierLevelup", () => {
				self._onAddSoldierLevelup();
			}, false);
		}

		private void	_onAddSoldierLevelup(){
		}

		private void	_removeSoldierLevelup(){
		}



		private void	_addSoldierLevelupDetail(){
		}

		private void	_onAddSoldierLevelupDetail(){
		}



		private void	_addLordSelect(){
		}

		private void	_onAddLordSelect(){
		}

		private System.Action _backCallback;

		private void	_closeAlert(){
			this._removeAlertWindow();
		}



		private void	_removeAlertWindow(){
		}


		private SubButton _btnClose;
		private SubButton _btnBack;

		private LWF.Movie	_black;
		private LWF.Button _btn;

		private LWF.Movie _target;

		private BuildingDetailData bDetailData;
 		
		private string LINKAGE_HEADER = "_windowBase_header";
		private LWF.Movie _header;
		private LWF.Movie _targetHeader;

		private string LINKAGE_TAB = "_windowBase_tabView";
		private TabViewWindowBase _tab;
		private LWF.Movie _targetTab;
		
		private float _width;
		private float _height;
		private bool _isTablet;

		private void _detachLwf(LWF.Movie target, string name)
		{
			// name must be a key of tabViews.
			ViewEngine.GetInstance().RemoveUIEventsForWindow(tabViews[name].LwfFileName, "windowBase2");
			target.DetachLWF(name);
		}

		private ViewBase view;
		private string currentTabView;
		private Dictionary<string, ViewEngine.TabParams> tabViews;
		private bool _backEnabled;
		
		public void	enableBtnBack(){
			WindowBase2 self = this;
			// Adds a handler without clearing old ones; only disableBtnBack clears them.
			// RegisterWindowEvents calls disableBtnBack, so each registration pass starts clean.
			this._btnBack.AddEH(SubButton.PRESS, () => {
				self._back();
			});
			this._btnBack.enable();
			this._btnBack.setVisible(true);
		}

		public void disableBtnBack(){
			this._btnBack.ClearEH(SubButton.PRESS);
			this._btnBack.disable();
			this._btnBack.setVisible(false);
		}


		private void	_close(){
			// The same string as WindowBase2Event.CLOSE.
			this.DispatchE("CLOSE_WindowBase2Event");
		}

		private void	_back(){
			this.DispatchE("ON_PRESS_BACK_BUTTON_WindowBase2Event");
			// Listeners get the event first; then any callback runs once and is cleared.
			if (this._backCallback != null) {
				this._backCallback();
				this._backCallback = null;
			}
		}

		public bool	contains(string targetName){
			// True when the target movie has a child with this name.
			if( this._target[targetName] == null ){
				return false;
			}
			else{
				return true;
			}
		}

		public void setBackCallback(System.Action backCallback)
		{
			this._backCallback = backCallback;
		}

		public LWF.Movie	getTarget(){
			return this._target;
		}

		public float getWidth(){
			return this._width;
		}

		public float getHeight(){
			return this._height;
		}

		public bool getIsTablet(){
			return this._isTablet;
		}
	}
}
