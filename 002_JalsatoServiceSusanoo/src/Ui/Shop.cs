/*
 * Drives a shop screen built on LWF movies. Shop owns a ShopMain genre menu and, when needed, one
 * ShowcaseMain item list attached under the windowTarget movie. When a genre is tapped, ShopMain
 * hides all six buttons, plays a "GO_" animation, and on its COMPLETE event dispatches the genre
 * name. Shop's handlers turn that name into a showcase filled from the matching ShopData list, and
 * relay the showcase's BUY, CLOSE and BACK upward as its own events. The *Only entry points skip
 * the menu and open one showcase straight away, and finalize must run so handlers are cleared and
 * the attached showcase movie is detached.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui
{
	using Jalsato.Service.Susanoo.Tutorial;
	using LWF;

	public class Shop : ViewBase
	{
		/// <summary>
		/// Set by the TREASURE handler and reset to false whenever the showcase is hidden; that
		/// handler opens no showcase itself.
		/// </summary>
		public bool isTreasureShowcase;

		/// <summary>
		/// Parent into which the showcase movie is attached as "mc_windowShowcase"; the same name
		/// is used to detach it.
		/// </summary>
		private Movie _windowTarget;
		
		private ShopMain _shopMain;
		private ShowcaseMain _showcaseMain;
		private ShopData _shopData;
		private ShopPlayerData _shopPlayerData;
		/// <summary>
		/// Item taken from the showcase just before BUY is dispatched; it is read back through
		/// getBuyItemData.
		/// </summary>
		private ItemData _buyItemData;

		private float _width;
		private float _height;
		private bool _isTablet;

		/// <summary>
		/// All three hold "OTHERS", the same string as ShopEvent.OTHERS, and the matching init*Only
		/// methods pass them as the showcase type.
		/// </summary>
		private String ALCHEMIST = "OTHERS";
		private String SHIELD = "OTHERS";
		private String RUNECASE = "OTHERS";

		/// <summary>
		/// Only builds ShopMain; no handlers are attached and nothing animates until one of the
		/// init methods runs.
		/// </summary>
		public Shop(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_windowTarget = this.mc["windowTarget"];
	
			this._shopMain = new ShopMain(this.mc.SearchMovieInstance("windowShop", true), width, height, isTablet);
			_width = width;
			_height = height;
			_isTablet = isTablet;
		}

		/// <summary>
		/// SetShopPlayerData must come before _shopMain.init, because init calls AddNew, which
		/// reads _shopPlayerData.items for each genre. The handlers read _shopData only when they
		/// fire, so they use whatever data the latest init* call stored.
		/// </summary>
		public void init(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopMain.SetShopPlayerData(shopPlayerData);
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;

			Shop self = this;
			// TREASURE only raises the flag; each of the other genres opens a showcase with the
			// list from its matching ShopData getter.
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.TREASURE,
				delegate() {
					self.isTreasureShowcase = true;
			});
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.RESOURCE,
				delegate() {
					self._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.RESOURCE, self._shopData.getResourceArr());
			});
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.ARMY,
				delegate() {
					self._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.ARMY, self._shopData.getArmyArr());
			});
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.DEFENSE,
				delegate() {
					self._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.DEFENSE, self._shopData.getDefenseArr());
			});
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.LORD,
				delegate() {
					self._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.LORD, self._shopData.getLordArr());
			});
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.OTHERS,
				delegate() {
					self._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.OTHERS, self._shopData.getOthersArr());
			});
			this._shopMain.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
				delegate() {
					self._close();
			});
			this._shopMain.init();
		}

		/// <summary>
		/// Opens the OTHERS showcase directly without initialising _shopMain, leaving isShowBack at
		/// its default of true.
		/// </summary>
		public void initOthersOnly(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;

			_showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.OTHERS, this._shopData.getOthersArr());

		}

		/// <summary>
		/// Clears every handler that init registered before finalizing, then nulls the field so a
		/// second call does nothing.
		/// </summary>
		private void _hideWindowShop()
		{
			if(_shopMain != null) {
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.TREASURE);
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.RESOURCE);
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.ARMY);
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.DEFENSE);
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.LORD);
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.OTHERS);
				_shopMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE);
				_shopMain.finalize();
				_shopMain = null;
			}
		}

		/// <summary>
		/// Hiding first clears the old ShowcaseMain's handlers and detaches its movie before a new
		/// one is attached under the same name.
		/// </summary>
		public void updateGemOnly(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;

			this._hideWindowShowcase();
			this._shopMain.initGemOnly();
			this._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.TREASURE, this._shopData.getTreasureArr(), false);
		}

		/// <summary>
		/// Skips the genre menu: ShopMain freezes on its ON_TREASURE frame with the black backdrop
		/// fully opaque, and the showcase gets isShowBack false.
		/// </summary>
		public void initGemOnly(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;

			this._shopMain.initGemOnly();
			this._showWindowShowcase(Jalsato.Service.Susanoo.Ui.ShopEvent.TREASURE, this._shopData.getTreasureArr(), false);
		}

		/// <summary>
		/// Same pattern as initGemOnly, but ShopMain stops on ON_OTHERS and the list comes from
		/// getAlchemistArr.
		/// </summary>
		public void initAlchemistOnly(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;

			this._shopMain.initAlchemistOnly();
			this._showWindowShowcase(ALCHEMIST, this._shopData.getAlchemistArr(), false);
		}

		public void initShieldOnly(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;

			this._shopMain.initShieldOnly();
			this._showWindowShowcase(SHIELD, this._shopData.getShieldArr(), false);
		}

		/// <summary>
		/// Besides isShowBack false, this entry passes isTitle true and isRuneCase true through to
		/// ShowcaseMain.init.
		/// </summary>
		public void initRuneCaseOnly(ShopData shopData, ShopPlayerData shopPlayerData)
		{
			this._shopData = shopData;
			this._shopPlayerData = shopPlayerData;
			
			this._shopMain.initRuneCaseOnly();
			this._showWindowShowcase(RUNECASE, this._shopData.getRuneCaseArr(), false, true, true);
		}

		/// <summary>
		/// Lets calling code enter the LORD genre as though the player had tapped it.
		/// </summary>
		public void changeToLordShop()
		{
			_shopMain.programPressedLordButton();
		}

		/// <summary>
		/// Attaches a new showcase movie under _windowTarget. The first delegate builds
		/// ShowcaseMain on the attached movie, wires its BUY, CLOSE and BACK to this Shop, and
		/// passes type, dataArr and the three flags to its init before marking the items as
		/// checked.
		/// </summary>
		private void _showWindowShowcase(string type, ListEx<ItemData> dataArr, bool isShowBack = true, bool isTitle = true, bool isRuneCase = false)
		{
			Shop self = this;
			_windowTarget.AttachMovie("_shop_windowShowcase", "mc_windowShowcase", -1, false,
				null,
				delegate(Movie c) {
					self._showcaseMain = new ShowcaseMain(c, self._width, self._height, self._isTablet);
					self._showcaseMain.AddEH(
						Jalsato.Service.Susanoo.Ui.ShopEvent.BUY,
						delegate() {
							self._onBuy();
					});
					self._showcaseMain.AddEH(
						Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
						delegate() {
							self._close();
					});
					self._showcaseMain.AddEH(
						Jalsato.Service.Susanoo.Ui.ShopEvent.BACK,
						delegate() {
							self._back();
					});
					self._showcaseMain.init(type, dataArr, _shopPlayerData, isShowBack, isTitle, isRuneCase);
					// 新着確認状態を更新
					AnimalMain.Instance.UserData.CheckedNewItems(dataArr);
				},
				null,
				null,
				delegate(Movie c) {
					// Runs each time LWF invokes this handler for the attached movie. It pushes
					// the player's materia, orb and crystal totals, cast to int, into the
					// showcase, and does nothing once _showcaseMain has been cleared.
					if (self._showcaseMain != null)
					{
						self._showcaseMain.UpdateResource((int)AnimalMain.Instance.UserData.GetPlayerMateria(), (int)AnimalMain.Instance.UserData.GetPlayerOrb(), (int)AnimalMain.Instance.UserData.GetPlayerCrystal());
					}
				},
				null);
		}

		/// <summary>
		/// Forwards to the open showcase and is ignored when none is attached;
		/// hideAgeVerificationButton and updateBalance follow the same rule.
		/// </summary>
		public void showAgreement(int crystalNum, int crystalBuyNum, int crystalPresentNum, bool showAgeVerificationButton)
		{
			if (_showcaseMain != null)
			{
				_showcaseMain.addAgreement(crystalNum, crystalBuyNum, crystalPresentNum, showAgeVerificationButton);
			}
		}
		
		public void hideAgeVerificationButton()
		{
			if (_showcaseMain != null)
			{
				_showcaseMain.hideAgeVerificationButton();
			}
		}

		public void updateBalance(int crystalNum, int crystalBuyNum, int crystalPresentNum)
		{
			if (_showcaseMain == null)
			{
				return;
			}
			
			_showcaseMain.updateBalance(crystalNum, crystalBuyNum, crystalPresentNum);
		}
		
		/// <summary>
		/// Handlers are cleared and the ShowcaseMain finalized before its movie is detached from
		/// _windowTarget. The flag is reset even when no showcase exists.
		/// </summary>
		private void _hideWindowShowcase()
		{
			isTreasureShowcase = false;
			if(_showcaseMain != null) {
				_showcaseMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.BUY);
				_showcaseMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE);
				_showcaseMain.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.BACK);
				_showcaseMain.finalize();
				_windowTarget.DetachMovie("mc_windowShowcase");
				_showcaseMain = null;
			}
		}

		/// <summary>
		/// The item is read before dispatch so BUY listeners can call getBuyItemData; _showcaseMain
		/// is set whenever its BUY handler can fire.
		/// </summary>
		public void _onBuy()
		{
			this._buyItemData = this._showcaseMain.getNowItemData();
			this.DispatchE(Jalsato.Service.Susanoo.Ui.ShopEvent.BUY);
		}

		public ItemData getBuyItemData()
		{
			return this._buyItemData;
		}

		private void _close()
		{
			this.DispatchE(Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE);
		}

		/// <summary>
		/// Returns from a showcase to the menu. init(true) resets the six buttons and their new
		/// marks without re-adding the title's CLOSE handler or replaying "show", and backDef then
		/// resumes the timeline so ON_SHOW rewires the buttons.
		/// </summary>
		private void _back()
		{
			this._hideWindowShowcase();

			this._shopMain.init(true);
			this._shopMain.backDef();

			this.DispatchE(Jalsato.Service.Susanoo.Ui.ShopEvent.BACK);
		}

		/// <summary>
		/// The showcase goes first because its teardown detaches from _windowTarget, which is
		/// nulled afterwards.
		/// </summary>
		public override void finalize()
		{
			this._hideWindowShowcase();
			this._hideWindowShop();
			this._windowTarget = null;

			base.finalize();
		}
	}

	/// <summary>
	/// Event names shared by Shop, ShopMain and ShowcaseMain. The genre values also serve as keys
	/// into ShopPlayerData.items and as the suffix of ShopMain's "GO_" frame labels.
	/// </summary>
	class ShopEvent
	{
		public const string TREASURE = "TREASURE";
		public const string RESOURCE = "RESOURCE";
		public const string ARMY = "ARMY";
		public const string DEFENSE = "DEFENSE";
		public const string LORD = "LORD";
		public const string OTHERS = "OTHERS";
		public const string CLOSE = "CLOSE_SHOP";
		public const string BACK = "BACK_SHOP";
		public const string BUY = "BUY_SHOP";
		public const string SHOW_NEW = "SHOW_NEW";
		public const string AGE = "AGE_SHOP";
		public const string HISTORY = "HISTORY_SHOP";
		public const string INQUIRY = "INQUIRY_SHOP";
		public const string CURRENCY = "CURRENCY_SHOP";
		public const string LAW = "LAW_SHOP";
	}

	/// <summary>
	/// Genre menu made of six BtnGenre buttons, a title bar that slides between TITLE_SHOW_Y and
	/// TITLE_HIDE_Y, and a black backdrop stretched over the screen. Its flow runs show, ON_SHOW,
	/// press, ON_HIDE, zoom, COMPLETE, and then dispatch of the chosen genre.
	/// </summary>
	class ShopMain : ViewBase
	{
		private ShopPlayerData _shopPlayerData;

		private BtnGenre _btnTreasure;
		private BtnGenre _btnResource;
		private BtnGenre _btnArmy;
		private BtnGenre _btnDefense;
		private BtnGenre _btnLord;
		private BtnGenre _btnOthers;

		private ShopTitleView _titleView;

		/// <summary>
		/// Starts at the float default of 0; the constructor then shifts both title positions by
		/// the menu's vertical offset so they stay aligned to the screen.
		/// </summary>
		private float TITLE_SHOW_Y;
		private float TITLE_HIDE_Y = -78;

		private Movie _black;
		private Button _btn;

		/// <summary>
		/// Button and genre name recorded on press, then read later by _zoomMap and _goShowcase.
		/// </summary>
		private BtnGenre _nowBtn;
		private string _eventName;
		
		private float _width;
		private float _height;
		
		private float _firstScaleX;
		private float _firstScaleY;

		/// <summary>
		/// Names of LWF timeline events this class listens for: ON_SHOW leads to _onShow, and
		/// COMPLETE leads to _goShowcase after a zoom.
		/// </summary>
		private String ON_SHOW = "ON_SHOW_SHOPMAIN";
		private String COMPLETE = "COMPLETE_SHOPMAIN";

		/// <summary>
		/// On tablets the layout is computed at half size and the movie is drawn at scale 2, so
		/// offsets inside the movie are halved again below.
		/// </summary>
		public ShopMain(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			if (isTablet)
			{
				this._width = MathEx.Floor(width * 0.5f);
				this._height = MathEx.Floor(height * 0.5f);
				this.mc.scaleX = this.mc.scaleY = 2f;
			}
			else
			{
				this._width = width;
				this._height = height;
			}
			this._btnTreasure = new BtnGenre(this.mc.SearchMovieInstance("btnTreasure", true));
			this._btnResource = new BtnGenre(this.mc.SearchMovieInstance("btnResource", true));
			this._btnArmy = new BtnGenre(this.mc.SearchMovieInstance("btnArmy", true));
			this._btnDefense = new BtnGenre(this.mc.SearchMovieInstance("btnDefense", true));
			this._btnLord = new BtnGenre(this.mc.SearchMovieInstance("btnLord", true));
			this._btnOthers = new BtnGenre(this.mc.SearchMovieInstance("btnOthers", true));

			this._titleView = new ShopTitleView(this.mc.SearchMovieInstance("titleView", true), this._width, isTablet);
			
			// A genre button is disabled when the tutorial reports that its event should be
			// skipped.
			this._btnTreasure.Enable = !TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.ShopTreasure);
			this._btnResource.Enable = !TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.ShopResource);
			this._btnArmy.Enable = !TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.ShopArmy);
			this._btnDefense.Enable = !TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.ShopDefense);
			this._btnLord.Enable = !TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.ShopLord);
			this._btnOthers.Enable = !TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.ShopOthers);

			// While the tutorial is busy, the title view's DontClose flag is set.
			this._titleView.DontClose = TutorialEngine.Instance.IsBusy;

			this._black = this.mc.SearchMovieInstance("black", true);
			this._btn = ButtonSearcher.search(this._black, "btn");

			this._firstScaleX = this._black.scaleX;
			this._firstScaleY = this._black.scaleY;

			// Centres the menu. For example, with width 640, btn.width 320 and black.scaleX 1,
			// mc.x = (640 - 320) * 0.5 = 160. On a tablet with width 1280, _width is 640, and the
			// same 160 is doubled to 320.
			this.mc.x = (this._width - this._btn.width * this._black.scaleX) * 0.5f;
			this.mc.y = (this._height - this._btn.height * this._black.scaleY) * 0.5f;
			if (isTablet)
			{
				this.mc.x *= 2f;
				this.mc.y *= 2f;
			}

			// Stretches the backdrop over the screen in its own units, so 640 / 320 gives scaleX
			// 2. The original scales were saved above, before this overwrites them.
			var scaleX = this._width / this._btn.width;
			this._black.scaleX = scaleX;
			var scaleY = this._height / this._btn.height;
			this._black.scaleY = scaleY;

			// For example, mc.y 100 gives TITLE_SHOW_Y -100 and TITLE_HIDE_Y -178; on a tablet an
			// mc.y of 200 is halved back to 100 first.
			this.TITLE_SHOW_Y -= isTablet ? this.mc.y * 0.5f : this.mc.y;
			this.TITLE_HIDE_Y -= isTablet ? this.mc.y * 0.5f : this.mc.y;

			// Moves the backdrop back to the screen's top-left corner, so with mc.x 160 it sits at
			// x -160 inside the menu.
			this._black.x = isTablet ? -this.mc.x * 0.5f : -this.mc.x;
			this._black.y = isTablet ? -this.mc.y * 0.5f : -this.mc.y;
			this._black.Visible = false;

			var x = isTablet ? -this.mc.x * 0.5f : -this.mc.x;
			this._titleView.setX(x);
			this._titleView.setY(this.TITLE_HIDE_Y);
		}

		/// <summary>
		/// With isReshow true, as Shop._back passes, only the buttons and their new marks are
		/// reset. A first call also wires the title's CLOSE, slides the title to TITLE_SHOW_Y and
		/// plays "show", whose ON_SHOW event calls _onShow.
		/// </summary>
		public void init(bool isReshow = false)
		{
			ShopMain self = this;

			this._btnTreasure.init();
			this._btnResource.init();
			this._btnArmy.init();
			this._btnDefense.init();
			this._btnLord.init();
			this._btnOthers.init();

			// Treasure gets no new mark here; within this class only setNew sets it.
			this.AddNew(this._btnResource, Jalsato.Service.Susanoo.Ui.ShopEvent.RESOURCE);
			this.AddNew(this._btnArmy, Jalsato.Service.Susanoo.Ui.ShopEvent.ARMY);
			this.AddNew(this._btnDefense, Jalsato.Service.Susanoo.Ui.ShopEvent.DEFENSE);
			this.AddNew(this._btnLord, Jalsato.Service.Susanoo.Ui.ShopEvent.LORD);
			this.AddNew(this._btnOthers, Jalsato.Service.Susanoo.Ui.ShopEvent.OTHERS);

			if (!isReshow)
			{
				this._titleView.AddEH(
					Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
					delegate() {
						self._close();
				});
				this._titleView.init();

				var tween = this._titleView.AddTween().Y(this.TITLE_SHOW_Y).Duration(5).Start();

				this.lwfSetEventHandler(this.ON_SHOW,
				    delegate(Movie m, Button b) {
						self._onShow();
				});
				this.mc.GotoAndPlay("show");
			}
		}
		
		/// <summary>
		/// Marks the button new as soon as one item id under key is new, then stops. If no item is
		/// new, the mark stays as the button's init left it. Assumes items has an entry for key.
		/// </summary>
		private void AddNew(BtnGenre btn, string key)
		{
			var items = this._shopPlayerData.items[key];
			foreach (uint id in items.Keys)
			{
				if (AnimalMain.Instance.UserData.IsNewItem(id))
				{
					btn.setNew(true);
					return;
				}
			}
		}

		public void SetShopPlayerData(ShopPlayerData shopPlayerData)
		{
			this._shopPlayerData = shopPlayerData;
		}

		public void setNew(bool isNewTreasure, bool isNewResource, bool isNewArmy, bool isNewDefense, bool isNewLord, bool isNewOthers)
		{
			this._btnTreasure.setNew(isNewTreasure);
			this._btnResource.setNew(isNewResource);
			this._btnArmy.setNew(isNewArmy);
			this._btnDefense.setNew(isNewDefense);
			this._btnLord.setNew(isNewLord);
			this._btnOthers.setNew(isNewOthers);
		}

		/// <summary>
		/// Used for direct showcase entry. It wires the title's CLOSE and swaps any COMPLETE
		/// handler for one that does nothing, so a running zoom can no longer reach _goShowcase. It
		/// then resets the buttons and freezes on ON_TREASURE with the backdrop fully opaque.
		/// </summary>
		public void initGemOnly()
		{
			ShopMain self = this;

				this._titleView.AddEH(
					Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
					delegate() {
						self._close();
				});
			this._titleView.init();

			this.lwfClearEventHandler(this.COMPLETE);
			this.lwfSetEventHandler(this.COMPLETE,
				delegate(Movie m, Button b) {
			});

			this._btnTreasure.init();
			this._btnResource.init();
			this._btnArmy.init();
			this._btnDefense.init();
			this._btnLord.init();
			this._btnOthers.init();

			this.mc.GotoAndStop("ON_TREASURE");
			this._black.Visible = true;
			this._black.alpha = 1f;
		}

		/// <summary>
		/// Same steps as initGemOnly but stops on ON_OTHERS; initAlchemistOnly and initRuneCaseOnly
		/// below match it.
		/// </summary>
		public void initShieldOnly()
		{
			ShopMain self = this;
			
			this._titleView.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
				delegate() {
					self._close();
			});
			this._titleView.init();
			
			this.lwfClearEventHandler(this.COMPLETE);
			this.lwfSetEventHandler(this.COMPLETE,
			    delegate(Movie m, Button b) {
			});
			
			this._btnTreasure.init();
			this._btnResource.init();
			this._btnArmy.init();
			this._btnDefense.init();
			this._btnLord.init();
			this._btnOthers.init();

			this.mc.GotoAndStop("ON_OTHERS");
			this._black.Visible = true;
			this._black.alpha = 1f;
		}

		public void initAlchemistOnly()
		{
			ShopMain self = this;
			
			this._titleView.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
			    delegate() {
					self._close();
			});
			this._titleView.init();
			
			this.lwfClearEventHandler(this.COMPLETE);
			this.lwfSetEventHandler(this.COMPLETE,
			    delegate(Movie m, Button b) {
			});
			
			this._btnTreasure.init();
			this._btnResource.init();
			this._btnArmy.init();
			this._btnDefense.init();
			this._btnLord.init();
			this._btnOthers.init();
			
			this.mc.GotoAndStop("ON_OTHERS");
			this._black.Visible = true;
			this._black.alpha = 1f;
		}

		public void initRuneCaseOnly()
		{
			ShopMain self = this;
			
			this._titleView.AddEH(
				Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE,
			    delegate() {
					self._close();
			});
			this._titleView.init();
			
			this.lwfClearEventHandler(this.COMPLETE);
			this.lwfSetEventHandler(this.COMPLETE,
			    delegate(Movie m, Button b) {
			});
			
			this._btnTreasure.init();
			this._btnResource.init();
			this._btnArmy.init();
			this._btnDefense.init();
			this._btnLord.init();
			this._btnOthers.init();
			
			this.mc.GotoAndStop("ON_OTHERS");
			this._black.Visible = true;
			this._black.alpha = 1f;
		}
		
		/// <summary>
		/// Runs once per show. The ON_SHOW handler removes itself, the menu stops on def, and each
		/// button gets a PRESS handler that records its genre, starts the press flow and reports
		/// its tutorial event.
		/// </summary>
		private void _onShow()
		{
			ShopMain self = this;
			this.lwfClearEventHandler(this.ON_SHOW);
			this.mc.GotoAndStop("def");


			this._btnTreasure.AddEH(
				BtnGenre.PRESS,
			    delegate() {
					self._eventName = Jalsato.Service.Susanoo.Ui.ShopEvent.TREASURE;
					self._nowBtn = self._btnTreasure;
					self._btnPress();
					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.ShopTreasure);
			});
			this._btnResource.AddEH(
				BtnGenre.PRESS,
				delegate() {
					self._eventName = Jalsato.Service.Susanoo.Ui.ShopEvent.RESOURCE;
					self._nowBtn = self._btnResource;
					self._btnPress();
					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.ShopResource);
			});
			this._btnArmy.AddEH(
				BtnGenre.PRESS,
				delegate() {
					self._eventName = Jalsato.Service.Susanoo.Ui.ShopEvent.ARMY;
					self._nowBtn = self._btnArmy;
					self._btnPress();
					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.ShopArmy);
			});
			this._btnDefense.AddEH(
				BtnGenre.PRESS,
				delegate() {
					self._eventName = Jalsato.Service.Susanoo.Ui.ShopEvent.DEFENSE;
					self._nowBtn = self._btnDefense;
					self._btnPress();
					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.ShopDefense);
			});
			this._btnLord.AddEH(
				BtnGenre.PRESS,
				delegate() {
					self._eventName = Jalsato.Service.Susanoo.Ui.ShopEvent.LORD;
					self._nowBtn = self._btnLord;
					self._btnPress();
					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.ShopLord);
			});
			this._btnOthers.AddEH(
				BtnGenre.PRESS,
				delegate() {
					self._eventName = Jalsato.Service.Susanoo.Ui.ShopEvent.OTHERS;
					self._nowBtn = self._btnOthers;
					self._btnPress();
					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.ShopOthers);
			});
			this._btnTreasure.show();
			this._btnResource.show();
			this._btnArmy.show();
			this._btnDefense.show();
			this._btnLord.show();
			this._btnOthers.show();
		}

		/// <summary>
		/// _onShow is called directly so the PRESS handlers exist before the lord button is pressed
		/// from code.
		/// </summary>
		public void programPressedLordButton(){
			this._onShow();
			_btnLord.programCalledOnPress();
		}

		/// <summary>
		/// All PRESS handlers are cleared at once, so a second tap while the buttons hide cannot
		/// start another flow. Only the pressed button's ON_HIDE continues to _zoomMap.
		/// </summary>
		private void _btnPress()
		{
			base.OnTap();
			
			ShopMain self = this;

			this._btnTreasure.ClearEH(BtnGenre.PRESS);
			this._btnResource.ClearEH(BtnGenre.PRESS);
			this._btnArmy.ClearEH(BtnGenre.PRESS);
			this._btnDefense.ClearEH(BtnGenre.PRESS);
			this._btnLord.ClearEH(BtnGenre.PRESS);
			this._btnOthers.ClearEH(BtnGenre.PRESS);

			this._nowBtn.AddEH(
				BtnGenre.ON_HIDE,
			    delegate() {
					self._zoomMap();
			});

			this._btnTreasure.hide();
			this._btnResource.hide();
			this._btnArmy.hide();
			this._btnDefense.hide();
			this._btnLord.hide();
			this._btnOthers.hide();
		}

		/// <summary>
		/// For example, pressing Army plays "GO_ARMY" while the backdrop fades from alpha 0 to 1
		/// over 6 and the title slides to TITLE_HIDE_Y over 5. That animation's COMPLETE event
		/// leads to _goShowcase.
		/// </summary>
		private void _zoomMap()
		{
			ShopMain self = this;

			this._nowBtn.ClearEH(BtnGenre.ON_HIDE);
			this.lwfSetEventHandler(this.COMPLETE,
				delegate(Movie m, Button b) {
					self._goShowcase();
			});
			this.mc.GotoAndPlay("GO_" + this._eventName);

			this._black.Visible = true;
			this._black.alpha = 0f;

			var tween = TweenLWF.LWFTween.AddTween(this._black).Alpha(1).Duration(6).Start();

			var tween2 = this._titleView.AddTween().Y(this.TITLE_HIDE_Y).Duration(5).Start();
		}

		/// <summary>
		/// Dispatches the genre name, for example "ARMY", which Shop's handlers map to opening that
		/// genre's showcase.
		/// </summary>
		private void _goShowcase()
		{
			this.lwfClearEventHandler(this.COMPLETE);
			this.mc.Stop();
			this.DispatchE(this._eventName);
		}

		/// <summary>
		/// Resumes the stopped timeline and re-arms ON_SHOW, so _onShow rewires the buttons when
		/// the menu returns. The backdrop fades out and is hidden only when its tween completes.
		/// </summary>
		public void backDef()
		{
			ShopMain self = this;

			this.lwfSetEventHandler(this.ON_SHOW,
				delegate(Movie m, Button b) {
					self._onShow();
			});
			this.mc.Play();

			var tween = TweenLWF.LWFTween.AddTween(this._black).Alpha(0f).Duration(6).OnComplete(delegate(Movie _){
				self._black.Visible = false;
			}).Start();

			var tween2 = this._titleView.AddTween().Y(this.TITLE_SHOW_Y).Duration(5).Start();
		}

		/// <summary>
		/// Removes the title's CLOSE handler before dispatching, so repeated taps raise CLOSE only
		/// once until a handler is added again.
		/// </summary>
		private void _close()
		{
			this._titleView.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE);
			this.DispatchE(Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE);
		}

		/// <summary>
		/// Restores the backdrop's original scale, taken in the constructor, before releasing it,
		/// and clears both timeline handlers last.
		/// </summary>
		public override void finalize()
		{
			this._eventName = null;
			this._shopPlayerData = null;

			this._btnTreasure.ClearEH(BtnGenre.PRESS);
			this._btnResource.ClearEH(BtnGenre.PRESS);
			this._btnArmy.ClearEH(BtnGenre.PRESS);
			this._btnDefense.ClearEH(BtnGenre.PRESS);
			this._btnLord.ClearEH(BtnGenre.PRESS);
			this._btnOthers.ClearEH(BtnGenre.PRESS);

			this._btnTreasure.ClearEH(BtnGenre.ON_HIDE);
			this._btnResource.ClearEH(BtnGenre.ON_HIDE);
			this._btnArmy.ClearEH(BtnGenre.ON_HIDE);
			this._btnDefense.ClearEH(BtnGenre.ON_HIDE);
			this._btnLord.ClearEH(BtnGenre.ON_HIDE);
			this._btnOthers.ClearEH(BtnGenre.ON_HIDE);

			this._btnTreasure.finalize();
			this._btnResource.finalize();
			this._btnArmy.finalize();
			this._btnDefense.finalize();
			this._btnLord.finalize();
			this._btnOthers.finalize();

			this._btnTreasure = null;
			this._btnResource = null;
			this._btnArmy = null;
			this._btnDefense = null;
			this._btnLord = null;
			this._btnOthers = null;

			this._nowBtn = null;

			this._titleView.ClearEH(Jalsato.Service.Susanoo.Ui.ShopEvent.CLOSE);
			this._titleView.finalize();
			this._titleView = null;

			this._btn = null;
			this._black.scaleX = this._firstScaleX;
			this._black.scaleY = this._firstScaleY;
			this._black = null;

			this.lwfClearEventHandler(this.ON_SHOW);
			this.lwfClearEventHandler(this.COMPLETE);

			base.finalize();
		}
	}
}
