/*
 * Builds a modal window around one inner view and animates it in over a dimming backdrop. The
 * inner view is either a single view or a set of up to four tabs. WindowBase loads the inner LWF
 * movie into its target slot and creates the matching view class by reflection from the movie
 * name. It forwards that view's events through itself and reports close, back and tab presses as
 * WindowBaseEvent strings. TabViewWindowBase draws the tab strip, marks the selected tab, shows
 * per-tab badge counts and raises TAB_PRESS, which WindowBase answers by detaching the old tab's
 * movie and attaching the new one. The constructor leaves the window hidden, and init or initTabs
 * shows it and sets up its header, view or tabs.
 */
using System;
using UnityEngine;
using LWF;
using TweenLWF;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{

    /// <summary>
    /// ウィンドウの基底.
    /// </summary>
    internal class WindowBase : ViewBase
    {

        /// <summary>
        /// public constant
        /// </summary>
        public static string BACK = "BACK_WINDOWBASE";

        /// <summary>
        /// 現在のウィンドウの単一インスタンスを返す
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public static WindowBase current { get; protected set; }

        /// <summary>
        /// The let view of _closeButton
        /// </summary>
        private SubButton _btnClose;

        /// <summary>
        /// The let view of _backButton
        /// </summary>
        private SubButton _btnBack;

        /// <summary>
        /// The let view of _black
        /// </summary>
        private Movie _black;

        /// <summary>
        /// The let view of _btn
        /// </summary>
        private Button _btn;

        /// <summary>
        /// The let view of _target
        /// </summary>
        private Movie _target;

        /// <summary>
        /// The let view of _bDetailData
        /// </summary>
        private BuildingDetailData bDetailData;

        /// <summary>
        /// The let view of _backCallback
        /// </summary>
        private Action _backCallback;

        /// <summary>
        /// The let view of _header
        /// </summary>
        private Movie _header;

        /// <summary>
        /// The let view of _targetHeader
        /// </summary>
        private Movie _targetHeader;

        /// <summary>
        /// The let view of _tab
        /// </summary>
        private TabViewWindowBase _tab;

        /// <summary>
        /// The let view of _targetTab
        /// </summary>
        private Movie _targetTab;

        /// <summary>
        /// The let view of _width
        /// </summary>
        private float _width;

        /// <summary>
        /// The let view of _height
        /// </summary>
        private float _height;

        /// <summary>
        /// The let view of _isTablet
        /// </summary>
        private bool _isTablet;

        /// <summary>
        /// The let view of _mcScale
        /// </summary>
        private float _mcScale = 1.0f;

        /// <summary>
        /// The _view. 
        /// </summary>
        private ViewBase view;

        /// <summary>
        /// The current tab view. 
        /// </summary>
        private string currentTabView;

        /// <summary>
        /// The tab views. 
        /// </summary>
        private Dictionary<string, ViewEngine.TabParams> tabViews;


        /// <summary>
        /// The lin kag e_ header.
        /// </summary>
        private string LINKAGE_HEADER = "_windowBase_header";

        /// <summary>
        /// The lin kag e_ tab.
        /// </summary>
        private string LINKAGE_TAB = "_windowBase_tabView";

        /// <summary>
        /// _s the view.
        /// </summary>
        /// <returns>The view.</returns>
        public T View<T>() where T : ViewBase
        {
            // Returns the view built in the attach callback, cast with as, so the result is null
            // before that callback has run and also when T does not match the class that was
            // created.
            return this.view as T;
        }

        /// <summary>
        /// The <see cref="WindowBase"/> class.
        /// </summary>
        public WindowBase(Movie mc, int width, int height, bool isTablet) : base(mc)
        {
            // The static current is overwritten by every construction, so it points at the most
            // recently built window; nothing in this class clears it.
            current = this;

            // The close and back buttons, the header slot and the tab slot are all found by
            // instance name in the window movie's layout.
            _btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseWindowBase"));
            _btnBack  = new SubButton(this.mc.SearchMovieInstance("btnBackWindowBase"));
            _targetHeader = this.mc.SearchMovieInstance("targetHeader");
            _targetTab = this.mc.SearchMovieInstance("targetTab");

            _black = this.mc.SearchMovieInstance("black");
            // The backdrop's own button supplies the reference size used below to stretch the
            // backdrop across the screen.
            _btn = ButtonSearcher.search(_black, "btn");

            _target = this.mc.SearchMovieInstance("target");
            _isTablet = isTablet;
            // On tablets the whole window is drawn at 1.5 times size, and the logical width and
            // height handed to inner views are divided by that factor, so views lay themselves out
            // in unscaled units.
            if (isTablet) {
                _mcScale = 1.5f;
            }
            // The window's origin sits at the screen centre; integer division floors odd sizes,
            // e.g. a width of 641 puts x at 320.
            setX(width / 2);
            setY(height / 2);
            // Example: a tablet call with width 1536 and height 2048 gives _width 1024 and _height
            // about 1365.33, which inner views receive truncated to 1024 and 1365.
            this._width  = (float)(width / _mcScale);
            this._height = (float)(height / _mcScale);

            // Start state for the opening animation: the window is transparent, shrunk to
            // BLACK_FRONT_ALPHA times its final scale and hidden until _show tweens alpha to 1 and
            // scale to _mcScale.
            _black.alpha = BLACK_FRONT_ALPHA;
            this.mc.alpha = 0;
            this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;
            this.mc.Visible = false;


            // Because the window origin is the screen centre, the backdrop is placed at minus the
            // logical width and height and scaled by twice those sizes over the button's size, so
            // it reaches from one side of the centre to the other. Example: _width 640 and a
            // 100-unit button give x -640 and scaleX 12.8, covering 1280 units.
            _black.x = (float) (-MathEx.Floor(_width));
            _black.y = (float) (-MathEx.Floor(_height));
            _black.scaleX = this._width  / _btn.width  * 2;
            _black.scaleY = this._height / _btn.height * 2;
        }
        /// <summary>
        /// _s the register window events.
        /// </summary>
        /// <param name="windowType">Window type.</param>
        private void RegisterWindowEvents(string windowType)
        {
            WindowBase self = this;

            // Clearing before adding keeps a single close handler however often this runs.
            // SwitchTab calls it on every tab change, so without the clear each switch would stack
            // another handler and one press would dispatch CLOSE several times.
            self._btnClose.ClearEH(SubButton.PRESS);
            self._btnClose.AddEH(SubButton.PRESS, () => {
                // While the tutorial asks for the close to be skipped, the press is ignored.
                // Otherwise the tutorial is told of the close before CLOSE is dispatched.
                if (TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.CloseWindow, null))
                {
                    return;
                }
                TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.CloseWindow, null);
                self._close();
            });
            self._btnClose.init();

            // Each registration hides the back button and removes its handler. init and initTabs
            // turn it back on afterwards when asked, but SwitchTab does not, so a tab change
            // leaves the back button hidden.
            disableBtnBack();
        }
        /// <summary>
        /// _s the init.
        /// </summary>
        /// <param name="viewNameInsideWindow">View name inside window.</param>
        /// <param name="onCreated">On created.</param>
        /// <param name="enableBackButton">If set to <c>true</c> enable back button.</param>
        /// <param name="titleName">Title name.</param>
        public void init(string viewNameInsideWindow, Action<object> onCreated, bool enableBackButton = false, string titleName = null)
        {
            // The steps run in this order: events are wired, the inner movie is requested, the
            // window animates in, the optional back button is enabled, and the header is attached
            // last.
            RegisterWindowEvents(viewNameInsideWindow);
            // The movie is attached under the view's own name, so the new view reads its movie
            // back as _target[viewNameInsideWindow] and contains() can find it by that name.
            this._attachLWF(this._target, viewNameInsideWindow, viewNameInsideWindow, () => {
                // The class is resolved from the movie name and constructed by reflection with
                // (Movie, int, int, bool). A name that resolves to no type, or a class without
                // that constructor, makes CreateInstance throw here.
                this.view = (ViewBase)Activator.CreateInstance(Type.GetType(LwfUI.Name2ClassName(viewNameInsideWindow)), new object[] { this._target[viewNameInsideWindow], (int)_width, (int)_height, _isTablet});
                // Each event name listed for this view is re-raised by the window, so listeners on
                // the window receive the inner view's events.
                foreach (var eventName in LwfUI.Events(viewNameInsideWindow))
                {
                    this.AddForwardingEvent(this.view, eventName);
                }
                // onCreated runs inside the attach callback after this.view is assigned, so it
                // receives the new view rather than null.
                onCreated (this.view);
            }, false);

            // The opening animation starts without waiting for the attach callback.
            _show();

            if (enableBackButton) {
                enableBtnBack();
            }

            // The header frame is picked by label: the explicit title if one is given, else the
            // view name. The header movie therefore needs a frame labelled with each view name
            // that is opened without a title.
            _targetHeader.AttachMovie (LINKAGE_HEADER, "header", -1,
                false,null,
                (owner) => {
                    _header = owner;
                    if (titleName != null) {
                        _header.GotoAndStop (titleName);
                    } else {
                        _header.GotoAndStop (viewNameInsideWindow);
                    }
                }
            );
        }

        /// <summary>
        /// _s the init tabs.
        /// </summary>
        /// <param name="tabViews">Tab views.</param>
        /// <param name="nowViewName">Now view name.</param>
        /// <param name="enableBackButton">If set to <c>true</c> enable back button.</param>
        /// <param name="enableCloseButton">If set to <c>true</c> enable close button.</param>
        public void initTabs(Dictionary<string, ViewEngine.TabParams> tabViews, string nowViewName, bool enableBackButton = false, bool enableCloseButton = true)
        {
            // tabViews is keyed by tab name. Each entry gives the LWF file to load, the callback
            // to run when its view is created, and its badge count.
            this.tabViews = tabViews;
            this.currentTabView = nowViewName;

            RegisterWindowEvents(tabViews [nowViewName].LwfFileName);

            // Unlike init, the movie is attached under the tab key rather than the file name, so
            // two tabs can share one LWF file. _detachLwf and the view constructor find the
            // instance by that key.
            this._attachLWF(this._target, tabViews [nowViewName].LwfFileName, nowViewName, () => {

                this.view = (ViewBase)Activator.CreateInstance(Type.GetType(LwfUI.Name2ClassName(tabViews [nowViewName].LwfFileName)), new object[] { this._target[nowViewName], (int)_width, (int)_height, _isTablet});
                foreach (var eventName in LwfUI.Events(tabViews [nowViewName].LwfFileName))
                {
                    this.AddForwardingEvent(this.view, eventName);
                }


                // Func is the tab's own creation callback and receives the freshly built view, as
                // onCreated does in init.
                tabViews [nowViewName].Func (this.view);
            }, false);

            _show();

            if (enableBackButton) {
                enableBtnBack ();
            }

            // The close button is kept by default; passing false hides and disables it.
            if (!enableCloseButton) {
                disableCloseButton();
            }

            // Tab order follows the dictionary's key enumeration, and setTab takes a 1-based
            // position, so the second key opens with nowTabNum 2.
            var windowTypeArr = new List<string> (tabViews.Keys);
            this.setTab (windowTypeArr, windowTypeArr.IndexOf (nowViewName) + 1);

        }
        /// <summary>
        /// _s the switch tab.
        /// </summary>
        /// <param name="nowViewName">Now view name.</param>
        private void SwitchTab(string nowViewName)
        {
            // SE.
            if (MasterSound.IsInitialized)
            {
                // A sound effect plays on each switch, but only once the sound master is
                // initialized; before that, switching tabs is silent.
                SusanooSoundEngine.GetInstance().Play(91u);
            }

            // The old tab must be detached before currentTabView is reassigned, because _detachLwf
            // looks up its file in tabViews by that old key and removes the UI events registered
            // for it.
            this._detachLwf (_target, this.currentTabView);

            this.currentTabView = nowViewName;
            // This registration for the new tab's file pairs with the removal in _detachLwf when
            // this tab is later left.
            ViewEngine.GetInstance ().RegisterUIEventsForWindow (tabViews [nowViewName].LwfFileName, "windowBase");
            RegisterWindowEvents(tabViews [nowViewName].LwfFileName);

            this._attachLWF(this._target, tabViews [nowViewName].LwfFileName, nowViewName, () => {
                
                // Same reflection path as initTabs. this.view is replaced only when this callback
                // runs, so until then View<T>() still returns the previous tab's view.
                this.view = (ViewBase)Activator.CreateInstance(Type.GetType(LwfUI.Name2ClassName(tabViews [nowViewName].LwfFileName)), new object[] { this._target[nowViewName], (int)_width, (int)_height, _isTablet});
                foreach (var eventName in LwfUI.Events(tabViews [nowViewName].LwfFileName))
                {
                    this.AddForwardingEvent(this.view, eventName);
                }


                tabViews [nowViewName].Func (this.view);
            }, false);
        }

        /// <summary>
        /// _s the add window.
        /// </summary>
        /// <param name="windowType">Window type.</param>
        private void _addWindow(string windowType)
        {
        }
        #region 演出

        /// <summary>
        /// _s the show.
        /// </summary>
        private void _show()
        {
            // The window is made visible first so the tween can be seen. The tween then takes
            // alpha from 0 to 1 and scale up to _mcScale after a delay of 1 over a duration of 6,
            // and its Back.Out easing briefly overshoots the final scale before settling.
            this.mc.Visible = true;
            Tween tween;
            tween = LWFTween.AddTween(this.mc);
            tween.Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6);
            tween.Delay(1);
            tween.SetEasing(Tween.Easing.Back.Out);
            tween.Start();

        }
        /// <summary>
        /// _s the set tab.
        /// </summary>
        /// <param name="windowTypeArr">Window type arr.</param>
        /// <param name="nowTabNum">Now tab number.</param>
        public void setTab(List<string> windowTypeArr, int nowTabNum)
        {
            WindowBase self = this;
            // The tab strip is built only inside the attach callback, so _tab stays null until
            // then, which setTabNewNum guards against.
            _targetTab.AttachMovie(LINKAGE_TAB, "tab", -1,
                false,null,
                (owner) => {
                    self._tab = new TabViewWindowBase (owner);
                    // The press reads Movie.args as an object array and takes element 1 as the tab
                    // name. The window first swaps the inner movie, then re-dispatches the name so
                    // outside listeners learn of the switch.
                    self._tab.AddEH (WindowBaseEvent.TAB_PRESS, () => {
                        self.SwitchTab(((object[])Movie.args)[1].ToString());
                        self.DispatchEventE (WindowBaseEvent.TAB_PRESS, ((object[])Movie.args)[1].ToString());
                    });

                    self._tab.init(windowTypeArr, nowTabNum);
                    // The badge list has exactly four entries, one per tab slot, so a fifth tab
                    // would index past it. Slots with no tab keep 0, which setNewNum hides.
                    // tabViews is read here, so initTabs must have set it.
                    var tabBadges = new List<int>{ 0, 0, 0, 0 };
                    for (var i = 0; i < windowTypeArr.Count; i++) {
                        var windowType = windowTypeArr [i];
                        tabBadges [i] = tabViews [windowType].badgeNum;
                    }
                    self._tab.setNewNum (tabBadges);
                }
            );
        }

        /// <summary>
        /// _s the set tab new number.
        /// </summary>
        /// <param name="tabsBages">Tabs bages.</param>
        public void setTabNewNum(List<int> tabsBages)
        {
            // _tab exists only after setTab's attach callback, so earlier calls are dropped
            // instead of failing. The list must hold at least four counts, since setNewNum reads
            // four slots.
            if (_tab == null) {
                return;
            }
            this._tab.setNewNum (tabsBages);
        }

        /// <summary>
        /// _s the set title.
        /// </summary>
        /// <param name="titleName">Title name.</param>
        public void setTitle(string titleName)
        {
            // _header is assigned only in init's header callback, so this needs that header to be
            // attached. The title is a frame label of the header movie.
            this._header.GotoAndStop (titleName);
        }

        /// <summary>
        /// _s the disable close button.
        /// </summary>
        public void disableCloseButton()
        {
            this._btnClose.disable ();
            this._btnClose.setVisible (false);
        }

        /// <summary>
        /// _s the add ranking main.
        /// </summary>
        /// <param name="type">Type.</param>
        private void _addRankingMain(string type)
        {
            WindowBase self = this;
            // The ranking movie is attached under the name rankingMain, and the window animates in
            // once it is attached, whereas init starts the animation immediately.
            _attachLWF(this._target, "rankingMain", "rankingMain", () => {
                self._onAddRankingMain(type);
            }, false);

        }

        /// <summary>
        /// _s the on add ranking main.
        /// </summary>
        /// <param name="type">Type.</param>
        private void _onAddRankingMain(string type)
        {
            this._show();
        }

        /// <summary>
        /// _s the show button back ranking.
        /// </summary>
        private void _showBtnBackRanking()
        {
            WindowBase self = this;
            // This is a one-shot back action: the next back press hides the back button again, and
            // _back then clears _backCallback.
            this._backCallback = () => {
                self.disableBtnBack();
            };

            this.enableBtnBack ();
        }

        #endregion


        #region プレゼント受け取り

        /// <summary>
        /// _s the add present box.
        /// </summary>
        private void _addPresentBox()
        {

        }

        /// <summary>
        /// _s the on add present box.
        /// </summary>
        private void _onAddPresentBox()
        {
        }

        /// <summary>
        /// _s the remove present box.
        /// </summary>
        private void _removePresentBox()
        {

        }

        #endregion

        #region レベルアップ演出

        /// <summary>
        /// _s the add soldier levelup.
        /// </summary>
        private void _addSoldierLevelup()
        {
            WindowBase self = this;
            // The movie is attached under the name soldierLevelup, so contains("soldierLevelup")
            // reports it once it is present.
            _attachLWF(this._target, "soldierLevelup", "soldierLevelup", () => {
                self._onAddSoldierLevelup();
            }, false);

        }

        /// <summary>
        /// _s the on add soldier levelup.
        /// </summary>
        private void _onAddSoldierLevelup()
        {
        }

        /// <summary>
        /// _s the remove soldier levelup.
        /// </summary>
        private void _removeSoldierLevelup()
        {

        }

        /// <summary>
        /// _s the add soldier levelup detail.
        /// </summary>
        private void _addSoldierLevelupDetail()
        {

        }

        /// <summary>
        /// _s the on add soldier levelup detail.
        /// </summary>
        private void _onAddSoldierLevelupDetail()
        {
        }
        #endregion

        #region ロール選択

        /// <summary>
        /// _s the add lord select.
        /// </summary>
        private void _addLordSelect()
        {

        }

        /// <summary>
        /// _s the on add lord select.
        /// </summary>
        private void _onAddLordSelect()
        {
        }

        #endregion

        #region Alert

        /// <summary>
        /// _s the close alert.
        /// </summary>
        private void _closeAlert()
        {
            this._removeAlertWindow();
        }

        /// <summary>
        /// _s the remove alert window.
        /// </summary>
        private void _removeAlertWindow()
        {

        }

        #endregion

        #region 共通

        /// <summary>
        /// _s the detach lwf.
        /// </summary>
        /// <param name="target">Target.</param>
        /// <param name="name">Name.</param>
        private void _detachLwf(Movie target, string name)
        {
            // name is a tab key, so this works only in tab mode, where tabViews is set. UI events
            // are removed before the movie is detached.
            ViewEngine.GetInstance().RemoveUIEventsForWindow(this.tabViews[name].LwfFileName, "windowBase");
            target.DetachLWF(name);
        }

        /// <summary>
        /// _s the enable btn back.
        /// </summary>
        public void enableBtnBack()
        {
            WindowBase self = this;
            // This adds a handler without clearing first; disableBtnBack, which every
            // RegisterWindowEvents call runs, is what removes it.
            this._btnBack.AddEH(SubButton.PRESS, () => {
                self._back();
            });
            this._btnBack.enable ();
            this._btnBack.setVisible (true);
        }

        /// <summary>
        /// _s the disable btn back.
        /// </summary>
        public void disableBtnBack()
        {
            this._btnBack.ClearEH (SubButton.PRESS);
            this._btnBack.disable();
            this._btnBack.setVisible(false);
        }

        /// <summary>
        /// _s the close.
        /// </summary>
        private void _close()
        {
            // Closing only dispatches CLOSE; the window neither hides nor detaches anything here.
            this.DispatchE (WindowBaseEvent.CLOSE);
        }
        /// <summary>
        /// _s the back.
        /// </summary>
        private void _back()
        {
            // BACK_BUTTON is dispatched before the callback runs, and the callback is cleared
            // after running, so each setBackCallback applies to one press only.
            this.DispatchE (WindowBaseEvent.BACK_BUTTON);
            if (this._backCallback != null)
            {
                this._backCallback ();
                this._backCallback = null;
            }
        }

        /// <summary>
        /// _s the set back callback.
        /// </summary>
        /// <param name="backCallback">Back callback.</param>
        public void setBackCallback(Action backCallback)
        {
            // This replaces any earlier callback; passing null leaves back presses with only the
            // BACK_BUTTON dispatch.
            this._backCallback = backCallback;
        }

        /// <summary>
        /// _s the get target.
        /// </summary>
        /// <returns>The target.</returns>
        public Movie getTarget()
        {
            // The slot that holds the inner movie; attached movies are its children, found by
            // name.
            return this._target;
        }

        /// <summary>
        /// _s the get width.
        /// </summary>
        /// <returns>The width.</returns>
        public float getWidth()
        {
            // The logical width, already divided by the tablet scale, e.g. 1024 for a 1536-wide
            // tablet screen.
            return this._width;
        }

        /// <summary>
        /// _s the get height.
        /// </summary>
        /// <returns>The height.</returns>
        public float getHeight()
        {

            return this._height;
        }

        /// <summary>
        /// _s the get is tablet.
        /// </summary>
        /// <returns><c>true</c>, if is tablet was gotten, <c>false</c> otherwise.</returns>
        public bool getIsTablet()
        {
            return this._isTablet;
        }

        /// <summary>
        /// _s the contains.
        /// </summary>
        /// <returns><c>true</c>, if contains was-ed, <c>false</c> otherwise.</returns>
        /// <param name="targetName">Target name.</param>
        public bool contains(string targetName)
        {
            // True when a movie of that name is attached in the target slot, such as the current
            // tab key in tab mode or the view name after init.
            return ( _target [targetName] != null );
        }

        #endregion
    }

    /// <summary>
    /// Event name strings shared between the window, its tab strip and outside listeners, which
    /// match on these exact values.
    /// </summary>
    internal class WindowBaseEvent
    {
        public const string ON_BUILDING_DETAIL_UPGRADE = "ON_UPGRADE_BUILDINGDETAIL";
        public const string BACK_BUTTON = "ON_PRESS_BACK_BUTTON";
        public const string CLOSE       = "CLOSE_WINDOWBASE";
        public const string TAB_PRESS   = "TAB_PRESS_WindowBaseEvent";

        public WindowBaseEvent()
        {
        }
    }

    /// <summary>
    /// A tab strip with four fixed slots. Each slot has a down movie, which is unselected and
    /// pressable through its button, and an up movie, which is selected; each of these carries its
    /// own badge. Tab positions are 1-based in init and _setTab, and 0-based for slot lists and
    /// press handlers.
    /// </summary>
    internal class TabViewWindowBase : ViewBase
    {
        /// <summary>
        /// The lists built from these hold the slots in order, so index i is slot i+1.
        /// </summary>
        private Movie _tabDown1;
        private Button _btn1;
        private Movie _tabDown2;
        private Button _btn2;
        private Movie _tabDown3;
        private Button _btn3;
        private Movie _tabDown4;
        private Button _btn4;
        private ListEx<Movie> _tabDownArr;
        private ListEx<Button> _btnArr;
        private Movie _tabUp1;
        private Movie _tabUp2;
        private Movie _tabUp3;
        private Movie _tabUp4;
        private ListEx<Movie> _tabUpArr;

        /// <summary>
        /// Tab names in slot order; entry i is the frame label shown by slot i.
        /// </summary>
        private List<string> _windowTypeArr;

        /// <summary>
        /// Each slot's badge exists twice, once on the down movie and once on the up movie, and
        /// both copies are updated together because either one may be the visible movie.
        /// </summary>
        private Movie _newNumViewDown1;
        private NumDigit3 _numDown1;
        private Movie _newNumViewDown2;
        private NumDigit3 _numDown2;
        private Movie _newNumViewDown3;
        private NumDigit3 _numDown3;
        private Movie _newNumViewDown4;
        private NumDigit3 _numDown4;
        private ListEx<Movie> _newNumViewDownArr;
        private ListEx<NumDigit3> _numDownArr;
        private Movie _newNumViewUp1;
        private NumDigit3 _numUp1;
        private Movie _newNumViewUp2;
        private NumDigit3 _numUp2;
        private Movie _newNumViewUp3;
        private NumDigit3 _numUp3;
        private Movie _newNumViewUp4;
        private NumDigit3 _numUp4;
        private ListEx<Movie> _newNumViewUpArr;
        private ListEx<NumDigit3> _numUpArr;

        /// <summary>
        /// The 1-based position of the selected tab, as last passed to _setTab.
        /// </summary>
        private int currentTabIndex;

        public TabViewWindowBase(Movie mc) : base(mc)
        {
            // All four slots are looked up even when fewer tabs are used, so the layout must
            // contain tabDown1 to tabDown4 and tabUp1 to tabUp4.
            this._tabDown1 = this.mc.SearchMovieInstance("tabDown1");
            this._btn1 = ButtonSearcher.search(this._tabDown1, "btn");
            this._tabDown2 = this.mc.SearchMovieInstance("tabDown2");
            this._btn2 = ButtonSearcher.search(this._tabDown2, "btn");
            this._tabDown3 = this.mc.SearchMovieInstance("tabDown3");
            this._btn3 = ButtonSearcher.search(this._tabDown3, "btn");
            this._tabDown4 = this.mc.SearchMovieInstance("tabDown4");
            this._btn4 = ButtonSearcher.search(this._tabDown4, "btn");
            this._tabDownArr = new ListEx<Movie>() { _tabDown1, _tabDown2, _tabDown3, _tabDown4 };
            this._btnArr = new ListEx<Button>() { this._btn1, this._btn2, this._btn3, this._btn4 };

            this._newNumViewDown1 = this._tabDown1.SearchMovieInstance("newNumView");
            this._numDown1 = new NumDigit3(this._newNumViewDown1.SearchMovieInstance("num"));
            this._newNumViewDown2 = this._tabDown2.SearchMovieInstance("newNumView");
            this._numDown2 = new NumDigit3(this._newNumViewDown2.SearchMovieInstance("num"));
            this._newNumViewDown3 = this._tabDown3.SearchMovieInstance("newNumView");
            this._numDown3 = new NumDigit3(this._newNumViewDown3.SearchMovieInstance("num"));
            this._newNumViewDown4 = this._tabDown4.SearchMovieInstance("newNumView");
            this._numDown4 = new NumDigit3(this._newNumViewDown4.SearchMovieInstance("num"));
            this._newNumViewDownArr = new ListEx<Movie>() { _newNumViewDown1, _newNumViewDown2, _newNumViewDown3, _newNumViewDown4 };
            this._numDownArr = new ListEx<NumDigit3>() { _numDown1, _numDown2, _numDown3, _numDown4 };

            this._tabUp1 = this.mc.SearchMovieInstance("tabUp1");
            this._tabUp2 = this.mc.SearchMovieInstance("tabUp2");
            this._tabUp3 = this.mc.SearchMovieInstance("tabUp3");
            this._tabUp4 = this.mc.SearchMovieInstance("tabUp4");
            this._tabUpArr = new ListEx<Movie>() { _tabUp1, _tabUp2, _tabUp3, _tabUp4 };

            this._newNumViewUp1 = this._tabUp1.SearchMovieInstance("newNumView");
            this._numUp1 = new NumDigit3(this._newNumViewUp1.SearchMovieInstance("num"));
            this._newNumViewUp2 = this._tabUp2.SearchMovieInstance("newNumView");
            this._numUp2 = new NumDigit3(this._newNumViewUp2.SearchMovieInstance("num"));
            this._newNumViewUp3 = this._tabUp3.SearchMovieInstance("newNumView");
            this._numUp3 = new NumDigit3(this._newNumViewUp3.SearchMovieInstance("num"));
            this._newNumViewUp4 = this._tabUp4.SearchMovieInstance("newNumView");
            this._numUp4 = new NumDigit3(this._newNumViewUp4.SearchMovieInstance("num"));
            this._newNumViewUpArr = new ListEx<Movie>() { _newNumViewUp1, _newNumViewUp2, _newNumViewUp3, _newNumViewUp4 };
            this._numUpArr = new ListEx<NumDigit3>() { _numUp1, _numUp2, _numUp3, _numUp4 };
        }



        public void init(List<string> windowTypeArr, int nowTabNum)
        {
            this._windowTypeArr = windowTypeArr;

            // Init.
            this._setTab(nowTabNum);
        }

        /// <summary>
        /// _s the set tab.
        /// </summary>
        /// <param name="nowTabNum">Now tab number.</param>
        private void _setTab(int nowTabNum)
        {
            // Example: types [a, b, c] with nowTabNum 2. Slot 1 shows down "a" with a press
            // handler, slot 2 shows up "b" with none, slot 3 shows down "c" with a handler, slot 4
            // is stopped and hidden, and the strip goes to frame "open2".
            this.currentTabIndex = nowTabNum;

            var self = this;

            int size = this._windowTypeArr.Count;
            for (var i = 0; i < 4; ++i)
            {
                var down = this._tabDownArr[i];
                var up   = this._tabUpArr[i];
                var btn  = this._btnArr[i];

                // Every slot's handler is cleared first, so a redraw after a press leaves one
                // handler on each unselected tab and none on the selected one, and pressing the
                // selected tab does nothing.
                btn.ClearEH(LwfButtonEvent.PRESS);

                if (i < size)
                {
                    var type = this._windowTypeArr[i];
                    down.GotoAndStop(type);
                    up.GotoAndStop(type);

                    if (nowTabNum - 1 == i)
                    {
                        down.Visible = false;
                        up.Visible = true;
                    }
                    else
                    {
                        up.Visible = false;
                        down.Visible = true;

                        self._setBtnEvent(btn, i);
                    }
                }
                else
                {
                    down.Stop();
                    up.Stop();
                    down.Visible = false;
                    up.Visible = false;
                }
            }

            // The strip has a frame for each selected position, labelled "open" plus the 1-based
            // position.
            this.mc.GotoAndStop("open" + nowTabNum);

        }

        /// <summary>
        /// _s the set new number.
        /// </summary>
        /// <param name="numArr">Number arr.</param>
        public void setNewNum(List<int> numArr)
        {
            // Exactly four counts are read, so numArr must have at least four entries.
            for (var i = 0; i < 4; ++i)
            {
                var newNumViewDown = this._newNumViewDownArr[i];
                var newNumViewUp   = this._newNumViewUpArr[i];
                var numDown = this._numDownArr[i];
                var numUp = this._numUpArr[i];
                var num    = numArr[i];

                // A zero count stops, resets and hides both copies of the slot's badge.
                if (num == 0)
                {
                    newNumViewDown.Stop();
                    numDown.setNum(0);
                    newNumViewDown.Visible = false;

                    newNumViewUp.Stop();
                    numUp.setNum(0);
                    newNumViewUp.Visible = false;
                }
                else
                {
                    // The badge frame depends on the digit count: 7 has one digit and selects
                    // frame 1, while 12 or 150 select frame 2.
                    var strLen = ("" + num).Length;
                    var numStatus = strLen > 1 ? 2 : 1;

                    newNumViewDown.GotoAndStop(numStatus);
                    numDown.setNum(num);
                    newNumViewDown.Visible = true;

                    newNumViewUp.GotoAndStop(numStatus);
                    numUp.setNum(num);
                    newNumViewUp.Visible = true;
                }
            }
        }

        /// <summary>
        /// _s the set btn event.
        /// </summary>
        /// <param name="btn">Btn.</param>
        /// <param name="num">Number.</param>
        private void _setBtnEvent(Button btn, int num)
        {
            TabViewWindowBase self = this;
            // num is the 0-based slot, captured separately for each button.
            btn.AddEH(LwfButtonEvent.PRESS, () => {
                self._press(num);
            });
        }

        /// <summary>
        /// _s the press.
        /// </summary>
        /// <param name="num">Number.</param>
        private void _press(int num)
        {
            // The badge of the tab being left is cleared on both copies, so a count shown on a tab
            // is wiped when another tab is pressed while that tab is selected.
            var currentNewNumViewDown = this._newNumViewDownArr [this.currentTabIndex - 1];
            var currentNewNumViewUp = this._newNumViewUpArr [this.currentTabIndex - 1];
            var currentNumDown = this._numDownArr [this.currentTabIndex - 1];
            var currentNumUp = this._numUpArr [this.currentTabIndex - 1];

            currentNewNumViewDown.Stop();
            currentNumDown.setNum(0);
            currentNewNumViewDown.Visible = false;

            currentNewNumViewUp.Stop();
            currentNumUp.setNum(0);
            currentNewNumViewUp.Visible = false;

            // num is 0-based and _setTab wants a 1-based position, hence num + 1. The strip is
            // redrawn before TAB_PRESS is dispatched, so WindowBase swaps the inner movie with the
            // new selection already shown.
            var type = this._windowTypeArr[num];
            this._setTab(num + 1);

            this.DispatchEventE(WindowBaseEvent.TAB_PRESS, type);
        }


        //----------

        // Override.

        /// <summary>
        /// _s the finalize.
        /// </summary>
        public override void finalize ()
        {

            // Button handlers are cleared before the references are dropped, so the buttons stop
            // calling _press. Badge digits are finalized before their views are stopped, and
            // base.finalize runs last.
            this._btn1.ClearEH(LwfButtonEvent.PRESS);
            this._btn1 = null;
            this._tabDown1.Stop ();
            this._tabDown1 = null;
            this._btn2.ClearEH(LwfButtonEvent.PRESS);
            this._btn2 = null;
            this._tabDown2.Stop ();
            this._tabDown2 = null;
            this._btn3.ClearEH(LwfButtonEvent.PRESS);
            this._btn3 = null;
            this._tabDown3.Stop ();
            this._tabDown3 = null;
            this._btn4.ClearEH(LwfButtonEvent.PRESS);
            this._btn4 = null;
            this._tabDown4.Stop ();
            this._tabDown4 = null;
            this._btnArr = null;
            this._tabUp1.Stop ();
            this._tabUp1 = null;
            this._tabUp2.Stop ();
            this._tabUp2 = null;
            this._tabUp3.Stop ();
            this._tabUp3 = null;
            this._tabUp4.Stop ();
            this._tabUp4 = null;
            this._tabUpArr = null;

            this._numDown1.finalize();
            this._numDown1 = null;
            this._newNumViewDown1.Stop ();
            this._newNumViewDown1 = null;
            this._numDown2.finalize();
            this._numDown2 = null;
            this._newNumViewDown2.Stop ();
            this._newNumViewDown2 = null;
            this._numDown3.finalize();
            this._numDown3 = null;
            this._newNumViewDown3.Stop ();
            this._newNumViewDown3 = null;
            this._numDown4.finalize();
            this._numDown4 = null;
            this._newNumViewDown4.Stop ();
            this._newNumViewDown4 = null;
            this._numUp1.finalize();
            this._numUp1 = null;
            this._newNumViewUp1.Stop ();
            this._newNumViewUp1 = null;
            this._numUp2.finalize();
            this._numUp2 = null;
            this._newNumViewUp2.Stop ();
            this._newNumViewUp2 = null;
            this._numUp3.finalize();
            this._numUp3 = null;
            this._newNumViewUp3.Stop ();
            this._newNumViewUp3 = null;
            this._numUp4.finalize();
            this._numUp4 = null;
            this._newNumViewUp4.Stop ();
            this._newNumViewUp4 = null;
            this._windowTypeArr = null;
            base.finalize ();
        }

    }
}
