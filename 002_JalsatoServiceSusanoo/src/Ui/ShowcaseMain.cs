/*
 * Builds and runs a horizontally scrolling shop showcase. The constructor sizes the view, halving
 * it and drawing at 2x on tablets. init then attaches one BtnShowcase per item the player data
 * knows and slides the header and table in, after which the button strip tweens into place. Touch
 * input flows press → _startSwipe → per-frame _checkSwipe → _endSwipe: a drag scrolls the strip, a
 * still hold or short tap hit-tests the info and buy areas, and a fling hands off to an inertial
 * glide. An info tap centers the button, dims the screen and opens a detail window; closing it
 * restores the buttons and brings the strip back into range.
 */
using System.Collections.Generic;
using UnityEngine;
using LWF;
using TweenLWF;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ShowcaseMain : ViewBase
	{
		LWF.Movie _targetDetail;
		DetailWindow _detailWindow;
		LWF.Movie _btnMc;
		LWF.Button _baseBtn;
		LWF.Movie _target;
		ListEx<BtnShowcase> _btnShowcaseArr;
		float _btnsW;
		ShowcaseTitleView _header;
		LWF.Movie _table;
		float TITLE_SHOW_Y = 0;
		float TITLE_HIDE_Y = -78;
		LWF.Movie _black;
		LWF.Movie _targetBlack;
		string LINKAGE_BLACK = "_common_black";
		ItemData _nowItemData;
		ShopPlayerItem _nowShopPlayerItem;
		string _type;
		ListEx<ItemData> _itemDataArr;
		ShopPlayerData _shopPlayerData;
		Dictionary<uint,ShopPlayerItem> _shopPlayerItems;
		float TARGET_X = 7.0f;
		float VISIBLE_MAX = 0;
		float VISIBLE_MIN = 0;
		BtnShowcase _nowBtnShowcase;
		int _buttonType;
		bool _isButtonPressed;
		bool _isShowInfo;
		float BTN_WIDTH = 313;
		bool _isOverRight;
		bool _isOverLeft;
		string LINKAGE_BTN_SC_T = "_shop__showcaseMain_btnShowcaseTreasure";
		string LINKAGE_BTN_SC_O = "_shop__showcaseMain_btnShowcaseOther";
		string LINKAGE_BTN_SC_L = "_shop__showcaseMain_btnShowcaseLord";
		string LINKAGE_BTN_SC = "_shop__showcaseMain_btnShowcase";
		string LINKAGE_ATTENTION = "_shop__showcaseMain_attentionView";
		int W_ATTENTION = 365;
		string ON_SHOW = "ON_SHOW_SHOWCASEMAIN";
		AgreementViewShop _agreementView;
		string LINKAGE_AGREEMENT = "_shop__showcaseMain_agreementView";
		LWF.Movie _targetAgreement;
		bool _isMustSwipe;

		bool _anyPressed;
		float _firstX;
		float _firstY;

		float _beforeX;
		float _beforeTargetX;
		float _movePower;
		float _centerX;
		float _goalX;
		float _width;
		float _height;
		bool _isTablet;
		bool _isRuneCase;
		bool updateShieldTime;
		Dictionary<int,ShopShieldItem> _shieldDataArr;

		/// <summary>
		/// On tablets the logical size is halved (floored) and the movie scaled 2x, so a width of
		/// 2048 gives _width 1024 drawn full-size. The base button is scaled to cover _width ×
		/// _height so it catches every touch. The strip starts off-screen at _width + 50, and its
		/// resting left edge TARGET_X follows mc.x.
		/// </summary>
		public ShowcaseMain(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_isTablet = isTablet;
			if(isTablet){
				_width = MathEx.Floor(width * 0.5f);
				_height = MathEx.Floor(height * 0.5f);
				mc.scaleX = mc.scaleY = 2.0f;
			}else{
				_width = width;
				_height = height;
			}

			_targetDetail = mc["targetDetail"];
			_btnMc = mc.SearchMovieInstance("btnMc");
			_baseBtn = ButtonSearcher.search(_btnMc, "btn");
			_target = mc["target"];
			_header = new ShowcaseTitleView(mc.SearchMovieInstance("header"), _width, _isTablet);
			_table = mc.SearchMovieInstance("table");
			_targetAgreement = mc.SearchMovieInstance("targetAgreement");
			_targetBlack = mc.SearchMovieInstance("targetBlack");

			_targetDetail.x = (float)MathEx.Floor(_width / 2);
			_targetDetail.y = (float)MathEx.Floor(_height / 2);

			var ratioX = _width / _baseBtn.width;
			_btnMc.scaleX = ratioX;

			var ratioY = _height / _baseBtn.height;
			_btnMc.scaleY = ratioY;

			_header.setY(TITLE_HIDE_Y);
			_target.x = _width + 50;
			// Centers a 640-high area and shifts it down 70; for _height 800 this gives 80 + 70 =
			// 150.
			_target.y = (_height - 640)/2 + 70;
			_targetAgreement.y = _height - 640;
			TARGET_X = mc.x + 7;
			// Right-hand visibility cutoff used by _checkShowcaseVisible; VISIBLE_MAX stays 0 as
			// the left cutoff.
			VISIBLE_MIN = _width;
			_table.y = _height;
		}

		/// <summary>
		/// Resets all press, info and overscroll state, so this method sets up the whole
		/// interaction from scratch.
		/// </summary>
		public void init(string type, ListEx<ItemData> dataArr, ShopPlayerData shopPlayerData, bool isShowBack = true, bool isTitle = true, bool isRuneCase = false)
		{
			_type = type;
			_itemDataArr = dataArr;
			_shopPlayerData = shopPlayerData;

			_buttonType = 0;
			_isButtonPressed = false;
			_nowBtnShowcase = null;
			_isShowInfo = false;
			_isOverRight = false;
			_isOverLeft = false;
			_isRuneCase = isRuneCase;
			_isMustSwipe = false;
			
			// When the type key is missing, only an error is logged and _shopPlayerItems keeps its
			// previous value.
			if(_shopPlayerData.items.ContainsKey(_type))
			{
				_shopPlayerItems = _shopPlayerData.items[_type];
			}
			else
			{
				ErrorEngine.LogError("No ShopPlayerData. Key : " + type);
			}

			// TREASURE, LORD and OTHERS each get their own button movie; any other type uses the
			// generic one.
			string linkage = null;
			if(_type == "TREASURE")
			{
				linkage = LINKAGE_BTN_SC_T;
			}
			else if(_type == "LORD")
			{
				linkage = LINKAGE_BTN_SC_L;
			}
			else if(_type == "OTHERS")
			{
				linkage = LINKAGE_BTN_SC_O;
			}
			else
			{
				linkage = LINKAGE_BTN_SC;
			}

			_setShowcase(linkage);

			var ts = this;

			_header.AddEH("BACK_SHOP", () => {
				ts._back();
			});

			_header.AddEH("CLOSE_SHOP", () => {
				ts._close();
			});

			_header.init(_type, _shopPlayerData, isShowBack, isTitle);

			// Both tweens start together, but only the table's completion triggers _showBtns, so
			// the strip slides in after the table reaches _height - 293.
			var tw_t = _header.AddTween().Y(ts.TITLE_SHOW_Y).Duration(5).Start();
			var tw = LWFTween.AddTween(_table)
						.Y(_height - 293).Duration(5).OnComplete(
							__ =>{
								ts._showBtns();
							}
						).Start();
		}

		/// <summary>
		/// Items with no entry in the player's item map for this type are skipped, so
		/// _btnShowcaseArr can be shorter than _itemDataArr. Each button is named "mc_btnShowcase"
		/// + loop index, which is the name finalize detaches.
		/// </summary>
		void _setShowcase(string linkage)
		{
			var ts = this;

			var len = _itemDataArr.Length;
			_btnShowcaseArr = new ListEx<BtnShowcase>();
			
			var shieldItems = AnimalMain.Instance.UserData.GetShopShieldData().items;
			for(int i = 0; i < len; i++)
			{
				BtnShowcase btnShowcase = null;

				var itemData = ts._itemDataArr[i];
				var itemId = itemData.getId();
				if(!ts._shopPlayerItems.ContainsKey(itemId))
				{
					continue;
				}
				
				_target.AttachMovie(
					linkage, 
					"mc_btnShowcase" + i, 
					-1, 
					false, 
					null, 
					(LWF.Movie a) => {
						btnShowcase = new BtnShowcase(a, this._type);
						var playerItem = ts._shopPlayerItems[itemId];
						
						// Rune cases and regular items get an initial purchase state. Shields do
						// not, because setShieldTime below decides whether they are enabled.
						if(itemData.IsRuneCase()) 
						{
							btnShowcase.init(itemData, playerItem, false, true);
							btnShowcase.InitPurchaseState(itemData);
						}
						else if(itemData.IsShield())
						{
							btnShowcase.init(itemData, playerItem, true, false);
						}
						else
						{
							btnShowcase.init(itemData, playerItem, false, false);
							btnShowcase.InitPurchaseState(itemData);
						}

						btnShowcase.setX(ts.BTN_WIDTH * i);
						btnShowcase.ChangePriceColor();

						ts._btnShowcaseArr.Add(btnShowcase);
					},
					null,
					null,
					//updateH
					_ =>{ UpdateShieldTime();},
					null
				);
			}
			// Applies the current shield snapshot once all buttons exist, since setShieldTime only
			// walks _btnShowcaseArr.
			setShieldTime(shieldItems);
			
			// Scroll range uses the full item count, including skipped items. With 5 items and
			// _width 1000: 1565 - 1000 = 565, so swiping is on; with 3 items: 939 - 1000 = -61, so
			// it is off.
			_btnsW = BTN_WIDTH * len - _width;
			_isMustSwipe = _btnsW > 0;
		}

		public void addAgreement(int crystalNum, int crystalBuyNum, int crystalPresentNum, bool showAgeVerificationButton)
		{
			var ts = this;
			// Each agreement link event is re-dispatched on the root movie as the matching *_SHOP
			// event. Only TREASURE receives the age-verification flag.
			_targetAgreement.AttachMovie(
				LINKAGE_AGREEMENT, 
				"agreement", 
				-1, 
				false, 
				null,
				(LWF.Movie a) => {
					ts._agreementView = new AgreementViewShop(a, ts._width);
					ts._agreementView.AddEH("AGE_Agreement", ()=>{
						ts.mc.lwf.rootMovie.DispatchE("AGE_SHOP", null, null);
					});
					ts._agreementView.AddEH("CURRENCY_Agreement", ()=>{
						ts.mc.lwf.rootMovie.DispatchE("CURRENCY_SHOP", null, null);
					});
					ts._agreementView.AddEH("HISTORY_Agreement", ()=>{
						ts.mc.lwf.rootMovie.DispatchE("HISTORY_SHOP", null, null);
					});
					ts._agreementView.AddEH("INQUIRY_Agreement", ()=>{
						ts.mc.lwf.rootMovie.DispatchE("INQUIRY_SHOP", null, null);
					});
					ts._agreementView.AddEH("LAW_Agreement", ()=>{
						ts.mc.lwf.rootMovie.DispatchE("LAW_SHOP", null, null);
					});

					if(ts._type == "TREASURE")
					{
						ts._agreementView.initTreasure(crystalNum, crystalBuyNum, crystalPresentNum, showAgeVerificationButton);
					}
					else
					{
						ts._agreementView.initOther(crystalNum, crystalBuyNum, crystalPresentNum);
					}
				},
				null,
				null,
				null,
				null
			);
		}

		public void hideAgeVerificationButton()
		{
			_agreementView.hideAgeVerificationButton();
		}

		public void updateBalance(int crystalNum, int crystalBuyNum, int crystalPresentNum)
		{
			// Does nothing until addAgreement's callback has created the view.
			if(null == _agreementView){
				return;
			}
			_agreementView.updateBalance(crystalNum, crystalBuyNum, crystalPresentNum);
		}

		/// <summary>
		/// Linear scan; every button whose item id matches is disabled, not just the first.
		/// setEnable and showNew below work the same way.
		/// </summary>
		public void setDisable(int id)
		{
			var len = _btnShowcaseArr.Length;
			for(int i = 0; i < len; i++)
			{
				var btn = _btnShowcaseArr[i];
				if(btn.getItemData().getId() == id)
				{
					btn.disable();
				}
			}
		}

		public void UpdateResource(int materia, int orb, int crystal)
		{
			_header.UpdateResource(materia, orb, crystal);
		}

		public void setEnable(int id)
		{
			var len = _btnShowcaseArr.Length;
			for(int i = 0; i < len; i++)
			{
				var btn =  _btnShowcaseArr[i];
				if(btn.getItemData().getId() == id)
				{
					btn.enable();
				}
			}
		}

		public void showNew(int id)
		{
			var len = _btnShowcaseArr.Length;
			for(int i = 0; i < len; i++)
			{
				var btn =  _btnShowcaseArr[i];
				if(btn.getItemData().getId() == id)
				{
					btn.showNew();
				}
			}			
		}

		/// <summary>
		/// Only buttons whose id is in the shield map are touched. An unavailable shield is
		/// disabled with its rest time, and the updateShieldTime flag is raised so per-frame
		/// polling starts. The flag is never cleared here.
		/// </summary>
		public void setShieldTime(Dictionary<int,ShopShieldItem> shieldDataArr)
		{
			var len = _btnShowcaseArr.Length;
			_shieldDataArr = shieldDataArr;
			for(int i = 0; i < len; i++)
			{
				var btn = _btnShowcaseArr[i];
				if(shieldDataArr.ContainsKey((int)btn.getItemData().getId()))
				{
					var item = shieldDataArr[(int)btn.getItemData().getId()];
					if(!item.available)
					{
						updateShieldTime = true;
						btn.disable();
						btn.setRestTime((int)item.availableTime);
					}
					else
					{
						btn.enable();
						btn.hideRestTime();
					}
					btn.setCanBuyingTime((int)AnimalMain.Instance.UserData
													.GetShopShieldMasterAvalableTime(btn.getItemData().getId()));
				}
			}
		}

		void UpdateShieldTime()
		{
			// Guards against update callbacks arriving after finalize has dropped the list.
			if(null == _btnShowcaseArr)
			{
				return;
			}

			if(updateShieldTime)
			{
				var length = _btnShowcaseArr.Length;
				// The flag is cleared first and raised again only if some shield is still
				// unavailable, so polling stops by itself once all shields are available. Buttons
				// that are already active are not re-checked.
				updateShieldTime = false;
				for(int i = 0; i < length; i++)
				{
					if(_btnShowcaseArr[i].GetActivate())
					{
						continue;
					}
					if(_shieldDataArr.ContainsKey((int)_btnShowcaseArr[i].getItemData().getId()))
					{
						long time;
						if(!AnimalMain.Instance.UserData
						   				   .GetShopShieldAvalableState(_btnShowcaseArr[i].getItemData().getId(), out time))
						{
							updateShieldTime = true;
							_btnShowcaseArr[i].disable();
							_btnShowcaseArr[i].setRestTime((int)time);
						}
						else
						{
							_btnShowcaseArr[i].enable();
							_btnShowcaseArr[i].hideRestTime();
						}
					}
				}
			}
		}



		/// <summary>
		/// A button is hidden when its buy area lies entirely right of VISIBLE_MIN or entirely left
		/// of VISIBLE_MAX, in screen terms after adding the strip offset. A button marked new
		/// raises SHOW_NEW_&lt;id&gt; the first time it is shown, then loses the mark.
		/// </summary>
		void _checkShowcaseVisible()
		{
			var len = _btnShowcaseArr.Length;
			for(int i = 0; i < len; i++)
			{
				var btn = _btnShowcaseArr[i];
				if(btn != null)
				{
					var sizeBuy = btn.getBtnBuySize();
					
					var sbx = sizeBuy.getMinX() + _target.x;
					var six = sizeBuy.getMaxX() + _target.x;
					
					if(sbx > VISIBLE_MIN || six < VISIBLE_MAX)
					{
						btn.hide();
					}
					else
					{
						btn.show();
					
						if(btn.getIsNew())
						{
							btn.setIsNew(false);
							DispatchE("SHOW_NEW_" + btn.getItemData().getId());
						}
					}
				}
			}
		}
		
		
		void _showBtns()
		{
			var ts = this;
			// Slides the strip from off-screen to TARGET_X; input is armed only afterwards, in
			// _onShow.
			var tw = LWFTween.AddTween(_target)
							  .X(TARGET_X).Duration(7).OnComplete(
									__ => {
										ts._onShow();
									}
								).Start();
		}

		void _onShow()
		{
			ClearEH(LwfEvent.ENTER_FRAME);
			_setSwipe();
		}



		// ---------------------------------------------上のはページ遷移等処理
		// 以下はボタン等動かす処理

		void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			// Removes every per-frame handler (drag, glide, centering) and all base-button
			// handlers before re-arming, so only one input loop is ever live. The immediate path
			// is used when a press interrupts a glide, because that PRESS has already happened.
			var ts = this;
			
			_anyPressed = false;
			_buttonType = 0;
			_isButtonPressed = false;

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_baseBtn.ClearEH(LwfButtonEvent.PRESS);
			_baseBtn.ClearEH(LwfButtonEvent.RELEASE);
			_baseBtn.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			if (shouldStartSwipeImmeidately) {
				this._startSwipe();
			} else {
				_baseBtn.AddEH(LwfButtonEvent.PRESS, () => { ts._startSwipe(); });
			}
		}

		void _startSwipe()
		{
			initTouchScale();
			
			// While the detail window is open, a press anywhere only closes it.
			if(_isShowInfo)
			{
				_hideInfo();
				return;
				
			}

			_baseBtn.ClearEH(LwfButtonEvent.PRESS);
			_nowBtnShowcase = null;

			_firstX = touchX;
			_firstY = touchY;
			// A nonzero _t0 marks the undecided phase, before the gesture is known to be a drag or
			// a press. Both sample pairs start at the touch point, so a fling velocity of zero is
			// the default.
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeX = _firstX;
			_beforeTargetX = _target.x;

			var ts = this;

			_baseBtn.AddEH(LwfButtonEvent.RELEASE, () => {
				ts._endSwipe();
			});

			_baseBtn.AddEH(LwfButtonEvent.ROLL_OUT, () => {
				ts._endSwipe();
			});
			
			// Without scroll room there is no per-frame check, and taps are resolved only on
			// release in _endSwipe.
			if(_isMustSwipe)
			{
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
//				同じ場所ならスワイプしなくていいよね。
					var tX = touchX;
					var tY = touchY;
					var t = Time.time;
					// During the undecided phase the check runs every frame. After that, a new
					// sample is taken only when the touch moves or 0.3 s have passed, so _pX0/_pX1
					// hold the last two distinct positions that _endSwipe uses for fling speed.
					if (_t0 != 0) {
						ts._checkSwipe();
					} else if (_pX1 != tX || _pY1 != tY || t - _t1 > 0.3f) {
						_t1 = t; _pX0 = _pX1; _pX1 = tX; _pY0 = _pY1; _pY1 = tY;
						ts._checkSwipe();
					}
				});
			}
		}

		/// <summary>
		/// _t0 is the gesture start time, with 0 meaning decided; _t1 is the last sample time;
		/// _pX0/_pY0 and _pX1/_pY1 are the previous and latest sampled touch.
		/// </summary>
		float _t0, _t1;
		float _pX0, _pY0, _pX1, _pY1;

		/// <summary>
		/// Hit-tests the initial touch against each button's areas, shifted by the strip position.
		/// The info area is checked first, and only for non-TREASURE types, a visible info button
		/// and an idle tutorial. _buttonType becomes 1 for info or 2 for buy, and _anyPressed
		/// freezes scrolling.
		/// </summary>
		void _checkBtnPush()
		{
			var len = _btnShowcaseArr.Length;
			// 購買ハンドルをもらってしまっているので、ボタンを押してもらえない不具合がある.
			// ここの開発の優先度が低いため、ここでチュートリアル中は下記の処理を飛ばしてもらうことにした.
			for(int i = 0; i < len; i++)
			{
				if (TutorialEngine.Instance.ShouldSkip(Susanoo.Tutorial.Event.ShopItem, i))
					continue;

				var shownTar = _btnShowcaseArr[i];
				if (_type != "TREASURE" && shownTar.isBtnInfoVisible() && !TutorialEngine.Instance.IsBusy) {
					var sizeInfo = shownTar.getBtnInfoSize();
					
					var sib = sizeInfo.getMinX() + _target.x;
					var sii = sizeInfo.getMaxX() + _target.x;
					var sif = sizeInfo.getMinY() + _target.y;
					var sit = sizeInfo.getMaxY() + _target.y;

					if(_firstX >= sib && _firstX <= sii && _firstY >= sif && _firstY <= sit)
					{
						_nowBtnShowcase = shownTar;
						_nowBtnShowcase.pressInfo();
						_buttonType = 1;
						_isButtonPressed = true;
						_anyPressed = true;
						break;
					}
				}
				{
					// The first buy-area hit ends the loop even if the button is inactive. In that
					// case _nowBtnShowcase is set but _buttonType stays 0, so no action fires.
					var sizeBuy = shownTar.getBtnBuySize();
					
					var sbx = sizeBuy.getMinX() + _target.x;
					var six = sizeBuy.getMaxX() + _target.x;
					var sby = sizeBuy.getMinY() + _target.y;
					var siy = sizeBuy.getMaxY() + _target.y;
					
					
					if(_firstX >= sbx && _firstX <= six && _firstY >= sby && _firstY <= siy)
					{
						_nowBtnShowcase = shownTar;
						if(_nowBtnShowcase.GetActivate())
						{
							_nowBtnShowcase.pressBuy();
							_buttonType = 2;
							_isButtonPressed = true;
							_anyPressed = true;
							TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.ShopItem, i);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Still within DragStartThreshold: the code waits until 0.3 s have passed, then treats the
		/// gesture as a press. Past the threshold it becomes a drag and no hit-test is done.
		/// </summary>
		void _checkSwipe()
		{
			if (_btnsW <= 0) return;
			
			var tX = touchX;
			var tY = touchY;
			
			if (_t0 != 0) {
				var move = new Vector2(tX - _firstX, tY - _firstY);
				var moveA = move.magnitude;
				if (moveA < ScreenParameters.DragStartThreshold) { // no move
					if ((Time.time - _t0) > 0.3f) {
						// no move (both of two following actions are delayed)
						_t0 = 0;
						this._checkBtnPush();
					} else { // do nothing. Waiting dragStartThreshold
						return;
					}
				} else { // drag start
					_t0 = 0;
				}
			}

			// Once a button is pressed, the delta is forced to zero so the strip stays put while
			// the finger is down.
			if(_anyPressed)
				tX = _beforeX;
			
			_target.x -= _isMustSwipe ? _beforeX - tX : 0;
			
			if(_target.x >= _btnsW){
				_isOverRight = false;
			}
			
			if(_target.x <= TARGET_X){
				_isOverLeft = false;
			}
			
			// Normal range is [-_btnsW, TARGET_X]; with _btnsW 565 a move to -600 is clamped to
			// -565. If centering left the strip out of range (an over flag is set), it may stay
			// there but cannot move further out than last frame.
			if(_target.x < -_btnsW){
				if(!_isOverRight)
				{
					_target.x = -_btnsW;
				}
				else{
					if(_target.x < _beforeTargetX){
						_target.x = _beforeTargetX;
					}
				}
			}else if(_target.x > TARGET_X){
				if(!_isOverLeft)
				{
					_target.x = TARGET_X;
				}
				else{
					if(_target.x > _beforeTargetX){
						_target.x = _beforeTargetX;
					}
				}
			}
			
			_beforeX = tX;
			_beforeTargetX = _target.x;

			// Re-tests the pressed button after the strip moved, because hit areas are in strip
			// coordinates.
			_checkBtnPushing();
		}

		/// <summary>
		/// Compares the latest sampled touch with the pressed button's area. It toggles the pressed
		/// look as the finger leaves and returns, so releasing outside cancels the action.
		/// </summary>
		void _checkBtnPushing()
		{
			switch(_buttonType)
			{
				case 1:
					var sizeInfo = _nowBtnShowcase.getBtnInfoSize();
					var sib = sizeInfo.getMinX() + _target.x;
					var sii = sizeInfo.getMaxX() + _target.x;
					var sif = sizeInfo.getMinY() + _target.y;
					var sit = sizeInfo.getMaxY() + _target.y;

					if( _pX1 < sib || _pX1 > sii || _pY1 < sif || _pY1 > sit)
					{
						if(_isButtonPressed)
						{
							_nowBtnShowcase.releaseInfo();
							_isButtonPressed = false;
						}
					}else{
						if(!_isButtonPressed)
						{
							_nowBtnShowcase.pressInfo();
							_isButtonPressed = true;
						}
					}
					break;

				case 2:
					var sizeBuy = _nowBtnShowcase.getBtnBuySize();
					var sbx = sizeBuy.getMinX() + _target.x;
					var six = sizeBuy.getMaxX() + _target.x;
					var sby = sizeBuy.getMinY() + _target.y;
					var siy = sizeBuy.getMaxY() + _target.y;

					if( _pX1 < sbx || _pX1 > six || _pY1 < sby || _pY1 > siy)
					{
						if(_isButtonPressed)
						{
							_nowBtnShowcase.releaseBuy();
							_isButtonPressed = false;
						}
					}else{
						if(!_isButtonPressed)
						{
							_nowBtnShowcase.pressBuy();
							_isButtonPressed = true;
						}
					}
					break;
			}
		}

		void _endSwipe()
		{
			var ts = this;
			
			var tX = touchX;
			var tY = touchY;
			
			// A release before any decision with little movement counts as a quick tap, so the
			// hit-test and press check run here.
			if (_t0 != 0) {
				var move = new Vector2(tX - _firstX, tY - _firstY);
				var moveA = move.magnitude;
				if (moveA < ScreenParameters.DragStartThreshold) {
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				_t0 = 0;
			}
			
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_baseBtn.ClearEH(LwfButtonEvent.RELEASE);
			_baseBtn.ClearEH(LwfButtonEvent.ROLL_OUT);

			var isBtnAction = false;
			if(_isButtonPressed)
			{
				switch(_buttonType)
				{
					// infoボタン
					case 1:
						isBtnAction = true;
						_onInfo();
						break;
					// 購入ボタン
					case 2:
						isBtnAction = true;
						_onBuy();
						break;
				}
			}

			if(!isBtnAction)
			{
				// Fling speed is the last sampled step, for example _pX1 - _pX0 = 10. Under 1 px,
				// or with nothing to scroll, input is simply re-armed. Otherwise a glide starts,
				// and a new press stops it through _setSwipe(true).
				_movePower = _isMustSwipe ? _pX1 - _pX0 : 0;
				
				if(_movePower < 1 && _movePower > -1 || _btnsW <= 0)
				{
					_setSwipe();
				}else{
					_baseBtn.AddEH(LwfButtonEvent.PRESS, () => {
						ts._setSwipe(true);
					});

					mc.AddEH(LwfEvent.ENTER_FRAME, () => {
						ts._lastMoveSwipe();
					});
				}
			}
		}

		void _lastMoveSwipe()
		{
			// Speed decays by 0.8 each frame after being applied: 10 → 8 → 6.4 … and falls below 1
			// (0.86) on the eleventh frame, which ends the glide. Reaching either end clamps the
			// strip and also ends it.
			_movePower *= 0.8f;
			
			_target.x += _movePower;
			
			if(_movePower < 1 && _movePower > -1)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			if(_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_target.x > TARGET_X){
				_target.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
		}

		/// <summary>
		/// _nowItemData is stored before BUY_SHOP is dispatched, so listeners can read it through
		/// getNowItemData.
		/// </summary>
		void _onBuy()
		{
			_nowBtnShowcase.releaseBuy();
			_nowItemData = _nowBtnShowcase.getItemData();
			mc.DispatchE("BUY_SHOP");
			_setSwipe();
			OnTap();
		}

		public ItemData getNowItemData()
		{
			return _nowItemData;
		}

		void _onInfo()
		{
			_nowBtnShowcase.releaseInfo();
			_nowItemData = _nowBtnShowcase.getItemData();
			// Disables every button behind the detail window; _btnsDisable saves each button's
			// state first.
			_btnsDisable();
			_isShowInfo = true;
			//真ん中につうびします
			_moveCenterNowBtn();
			OnTap();
		}

		void _btnsDisable()
		{
			var len = _btnShowcaseArr.Length;
			for(int i = 0; i < len; i++)
			{
				var b = _btnShowcaseArr[i];
				// Saves the enabled state before disabling, so _btnsEnable re-enables only buttons
				// that were enabled before and the detail window can read IsEnable0.
				b.saveIsEnable();
				b.disable();
			}
		}

		void _btnsEnable()
		{
			var len = _btnShowcaseArr.Length;
			for(int i = 0; i < len; i++)
			{
				var b = _btnShowcaseArr[i];
				if(b.IsEnable0())
				{
					b.enable();
				}
			}
		}

		void _moveCenterNowBtn()
		{
			var ts = this;
			
			// Moves the strip so the button's x lands on screen x 367. With _target.x = -200 and a
			// button at 939: the center in strip coordinates is 567, dX = -372, and the goal is
			// -572.
			_centerX = _nowBtnShowcase.getX();
			
			var centerNowX = _getNowCenterX();

			var dX = centerNowX - _centerX;

			//真ん中に来た時のシューケース一式の座標
			_goalX = _target.x + dX;

			mc.AddEH(LwfEvent.ENTER_FRAME, () => {
				ts._movingCenterNowBtn();
			});
		}

		float _getNowCenterX()
		{
			return (-_target.x + 367f);
		}
		

		void _movingCenterNowBtn()
		{
			// Halves the remaining gap each frame (-372 → -186 → -93 …) until it is within 5 px,
			// then snaps and opens the info. Goals outside the scroll range set the over flags so
			// _checkSwipe does not snap the strip back at once.
			var dX = _goalX - _target.x;

			if(dX > 5 || dX < -5)
			{
				_target.x += dX / 2;
			}else{
				_target.x = _goalX;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_showInfo();
			}


			if(_target.x < -_btnsW){
				_isOverRight = true;
			}else if(_target.x > TARGET_X){
				_isOverLeft = true;
			}
		}
		

		void _showInfo()
		{
			var ts = this;
			// The dim layer is scaled to cover the whole view and fades from alpha 0 to 0.6.
			_targetBlack.AttachMovie(
				LINKAGE_BLACK, 
				"black", 
				-1, 
				false, 
				null,
				(LWF.Movie a) => {
					ts._black = a;
					var b = ButtonSearcher.search(ts._black, "btn");
					ts._black.scaleX = ts._width / b.width;
					ts._black.scaleY = ts._height / b.height;
					ts._black.alpha = 0;
					var tw = LWFTween.AddTween(ts._black).Alpha(0.6f).Duration(6).Start();
				},
				null,
				null,
				null,
				null
			);

			_targetDetail.AttachMovie(
				"_shop__showcaseMain_detailWindow",
				"mc_detailWindow",
				-1,
				false,
				null,
				(LWF.Movie a) => {
					ts._detailWindow = new DetailWindow(a);
					// The window's BUY_SHOP re-dispatches on mc; _nowItemData was already set by
					// _onInfo.
					ts._detailWindow.init(ts._nowItemData, ts._type, _nowBtnShowcase.IsEnable0());
					ts._detailWindow.AddEH("CLOSE_SHOP", () => {
						ts._hideInfo();
					});
					ts._detailWindow.AddEH("BUY_SHOP", () => {
						ts.mc.DispatchE("BUY_SHOP");
					});
				},
				null,
				null,
				null,
				null
			);
		}

		void _hideInfo()
		{
			var ts = this;
	
			// Restores the saved enabled states and re-arms input before detaching the overlays.
			// The strip then eases back into range, to 0 when there is nothing to scroll.
			_btnsEnable();
			_setSwipe();
			_isShowInfo = false;

			if(_detailWindow != null)
			{
				_detailWindow.ClearEH("CLOSE_SHOP");
				_detailWindow.finalize();
				_targetDetail.DetachMovie("mc_detailWindow");
				_detailWindow = null;
			}
			
			if(_black != null)
			{
				_targetBlack.DetachMovie("black");
				_black = null;
			}

			var goalX = _btnsW > 0 ? -_btnsW : 0;
			var goalX_R = TARGET_X;

			if(_target.x < goalX){
				var tw = LWFTween.AddTween(_target).X(goalX)
						.Duration(10).SetEasing(TweenLWF.Tween.Easing.Cubic.Out).Start();
			}else if(_target.x > goalX_R){
				var tw = LWFTween.AddTween(_target).X(goalX_R)
						.Duration(10).SetEasing(TweenLWF.Tween.Easing.Cubic.Out).Start();
			}
		}

		void _close()
		{
			DispatchE("CLOSE_SHOP");
		}

		void _back()
		{
			DispatchE("BACK_SHOP");
		}

		public override void finalize()
		{
			// Tweens on the strip are stopped before its children are detached. Names follow the
			// "mc_btnShowcase" + index scheme used when attaching.
			if(_btnShowcaseArr != null)
			{
				var length = _btnShowcaseArr.Length;
				TweenLWF.LWFTween.StopTweens(_target);
				for(int i = 0; i < length; i++)
				{
					var btn = _btnShowcaseArr[i];
					btn.finalize();
					_target.DetachMovie("mc_btnShowcase" + i);
					btn = null;
				}
				_btnShowcaseArr = null;
			}
			
			if(_target["attention"] != null)
			{
				_target.DetachMovie("attention");
			}

			_target = null;
			_nowItemData = null;

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_baseBtn.ClearEH(LwfButtonEvent.PRESS);
			_baseBtn.ClearEH(LwfButtonEvent.RELEASE);
			_baseBtn.ClearEH(LwfButtonEvent.ROLL_OUT);
			_baseBtn = null;
			_btnMc = null;

			if(_detailWindow != null)
			{
				_detailWindow.ClearEH("CLOSE_SHOP");
				_detailWindow.finalize();
				_targetDetail.DetachMovie("mc_detailWindow");
				_detailWindow = null;
			}
			_targetDetail = null;

			if(_black != null)
			{
				_targetBlack.DetachMovie("black");
				_black = null;
			}
			_targetBlack = null;

			_header.ClearEH("BACK_SHOP");
			_header.ClearEH("CLOSE_SHOP");
			_header.finalize();
			_header = null;

			_table = null;

			_type = null;
			_itemDataArr = null;
			_shopPlayerData = null;
			_nowBtnShowcase = null;

			// Every agreement handler registered in addAgreement is removed before the view is
			// finalized; base.finalize runs last.
			if(_agreementView != null)
			{
				_agreementView.ClearEH("AGE_Agreement");
				_agreementView.ClearEH("CURRENCY_Agreement");
				_agreementView.ClearEH("HISTORY_Agreement");
				_agreementView.ClearEH("INQUIRY_Agreement");
				_agreementView.ClearEH("LAW_Agreement");
				_agreementView.finalize();
				_agreementView = null;
			}

			mc.Stop();

			base.finalize();
		}
	}
}
