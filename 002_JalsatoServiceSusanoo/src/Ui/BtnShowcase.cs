/*
 * Builds one shop showcase card around an LWF clip: item name and icon, price button, info button,
 * counters, timers, a "new" mark and a locked-condition panel. init fills the card for one item,
 * with separate layouts for the "TREASURE" and "LORD" types and a default layout split into
 * shield, rune and normal stock. InitPurchaseState and ChangePurchaseState read the player's item
 * state and route it through SetPurchaseState, SetNew and SetNecessaryCondition. Within the card,
 * enable, disable, show and hide switch the effect, the disable sheet and an ENTER_FRAME handler
 * that makes the item icon bob. _isMoving tracks that handler so it is registered only once.
 * finalize tears everything down, and the clear of that handler comes first.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using System;
	
	class BtnShowcase:ViewBase
	{
		RestTimeView _buildTime;
		/// <summary>
		/// X position for the build timer in shield layout, where the count icons and numbers are
		/// hidden.
		/// </summary>
		readonly int X_INTERVAL_BT = 114;
		
		LWF.Movie _intervalView;
		LWF.Movie _iconTime;
		LWF.Movie _iconBuild;
		NumDigit8 _maxNum;
		/// <summary>
		/// Offset from nowNum to maxNum, indexed by nowNum's digit count; a two-digit count such as
		/// 42 takes entry 2, placing maxNum 25 units to its right.
		/// </summary>
		readonly ListEx<float> _xArr = new ListEx<float>() {0, 12.5f, 25, 37.5f, 57.25f, 70.5f};
		NumDigit8 _nowNum;
		LWF.Movie _targetDisable;
		/// <summary>
		/// Library linkage attached under the name "disableSheet" while the card is disabled.
		/// </summary>
		readonly string LINKAGE_DISABLE = "_shop__showcaseMain__btnShowcase_disableSheet";
		NecessaryConditionView _necessaryConditionView;
		readonly string LINKAGE_NC = "_shop__showcaseMain__btnShowcase_necessaryCondition";
		RestTimeView _shieldRestTime;
		readonly string LINKAGE_SHIELD_RT = "_shop__showcaseMain__btnShowcase_shieldRestTime";
		LWF.Movie _itemTargetBlack;
		NumDigit8 _numCrystal;
		LWF.Movie _iconType;
		NumDigit3 _numPlus;
		LWF.Movie _effect;
		LWF.Movie _sheet;
		LWF.Movie _itemTarget;
		BtnBuyShowcase _btnBuy;
		BtnInfoShowcase _btnInfo;
		LWF.Movie _newMc;
		bool _isNew = false;
		string _type;
		bool _isEnable0;
		bool _isEnable = false;
		ItemData _itemData;
		/// <summary>
		/// Bobbing parameters for _move: centre y, amplitude and degrees added per frame.
		/// </summary>
		float C_Y = 265f;
		float R = 5f;
		float OMEGA = 1.0f;
		float _theta = 0f;
		float _radian;
		/// <summary>
		/// True while an ENTER_FRAME handler calling _move is registered; checked before adding
		/// another.
		/// </summary>
		bool _isMoving = false;
		ShopPlayerItem _shopPlayerItem;
		bool isRuneCase = false;
		ShopPlayerItem.ItemState _itemState;
		bool isLockedOrPurchased = false;
		
		/// <summary>
		/// Only btnBuy and newMc are required in the clip; every other part is wrapped only when
		/// the clip contains it, so card variants may leave those fields null.
		/// </summary>
		public BtnShowcase(LWF.Movie mc, string type) : base(mc)
		{
			this._type = type;
			
			this._itemTarget = this.mc.SearchMovieInstance("itemTarget", true);
			this._effect = this.mc.SearchMovieInstance("effect", true);
			this._sheet = this.mc.SearchMovieInstance("sheet", true);
			if (this.mc.SearchMovieInstance("buildTime", true) != null) {
				this._buildTime = new RestTimeView(this.mc.SearchMovieInstance("buildTime", true), false);
			}
			if (this.mc.SearchMovieInstance("intervalView", true) != null) {
				this._intervalView = this.mc.SearchMovieInstance("intervalView", true);
			}
			if (this.mc.SearchMovieInstance("iconTime", true) != null) {
				this._iconTime = this.mc.SearchMovieInstance("iconTime", true);
			}
			if (this.mc.SearchMovieInstance("iconBuild", true) != null) {
				this._iconBuild = this.mc.SearchMovieInstance("iconBuild", true);
			}
			if (this.mc.SearchMovieInstance("itemTargetBlack", true) != null) {
				this._itemTargetBlack = this.mc.SearchMovieInstance("itemTargetBlack", true);
			}
			if (this.mc.SearchMovieInstance("maxNum", true) != null) {
				this._maxNum = new NumDigit8(this.mc.SearchMovieInstance("maxNum", true));
			}
			if (this.mc.SearchMovieInstance("nowNum", true) != null) {
				this._nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
			}
			if (this.mc.SearchMovieInstance("targetDisable", true) != null) {
				this._targetDisable = this.mc.SearchMovieInstance("targetDisable", true);
			}
			if (this.mc.SearchMovieInstance("numCrystal", true) != null) {
				this._numCrystal = new NumDigit8(this.mc.SearchMovieInstance("numCrystal", true));
			}
			if (this.mc.SearchMovieInstance("iconType", true) != null) {
				this._iconType = this.mc.SearchMovieInstance("iconType", true);
			}
			if (this.mc.SearchMovieInstance("btnInfo", true) != null) {
				this._btnInfo = new BtnInfoShowcase(this.mc.SearchMovieInstance("btnInfo", true));
			}
			if (this.mc.SearchMovieInstance("numPlus", true) != null) {
				this._numPlus = new NumDigit3(this.mc.SearchMovieInstance("numPlus", true));
			}
			this._btnBuy = new BtnBuyShowcase(this.mc.SearchMovieInstance("btnBuy", true));
			this._newMc = this.mc.SearchMovieInstance("newMc", true);
			this._newMc.Visible = false;
			this._isNew = false;
		}

		public void init(ItemData itemData, ShopPlayerItem playerItem, bool isShield, bool runeCase)
		{
			// An item counts as a rune case when the caller says so or when the user data flags
			// its id as rune-limited.
			this.isRuneCase = runeCase || AnimalMain.Instance.UserData.IsRuneLimit(itemData.getId());
			BtnShowcase self = this;
			// Enable state is reset so the later enable call in SetPurchaseState is not skipped by
			// its early return.
			this._isEnable = false;
			this._isMoving = false;
			this._itemData = itemData;
			this.setTxt("txtName", this._itemData.getName());
			this._sheet.GotoAndStop("def");
			string linkageName;
			switch (this._type) {
				case "TREASURE":
					// Treasure cards show a gem count and attach the item's "_1" icon; they never
					// bob.
					this._numCrystal.setNum(this._itemData.getGemNum());
					linkageName = "item." + this._itemData.getLabel() + "_1";
					break;
				
				case "LORD":
					// The weapon type picks the icon frame: 3 for defense, 2 for attack, 1
					// otherwise.
					MasterWeapon.WeaponType type = (MasterWeapon.WeaponType)MasterFieldObject.GetTypeSpecificById(this._itemData.getId());
					switch (type) {
						case MasterWeapon.WeaponType.DEFENSE: this._iconType.GotoAndStop(3); break;
						case MasterWeapon.WeaponType.ATTACK:  this._iconType.GotoAndStop(2); break;
						default:                              this._iconType.GotoAndStop(1); break;
					}
					this._btnInfo.init();
					linkageName = "icon_all." + this._itemData.getLabel();
					break;
				
				default:
					// Shield items hide the build icons and counters and move the build timer to
					// X_INTERVAL_BT.
					if (isShield) {
						this._iconBuild.Visible = false;
						this._iconTime.Visible = false;
						this._buildTime.setX(this.X_INTERVAL_BT);
						this._nowNum.setNum(0);
						this._nowNum.setVisible(false);
						this._maxNum.setNum(0);
						this._maxNum.setVisible(false);
						if (this._numPlus != null) {
							this._numPlus.setNum(0);
							this._numPlus.setVisible(false);
						}
					} else if(this.isRuneCase) {
						// Rune items show the item's info string, parsed as an integer, in numPlus
						// and hide the counters, timer and interval view.
						this._numPlus.setNum(int.Parse(itemData.getInfo()));
						this._iconBuild.Visible = false;
						this._iconTime.Visible = false;
						this._nowNum.setNum(0);
						this._nowNum.setVisible(false);
						this._maxNum.setNum(0);
						this._maxNum.setVisible(false);
						this._buildTime.setVisible(false);
						if (this._intervalView != null) {
							this._intervalView.Visible = false;
						}
					} else {
						int maxNum, nowNum;
						// Normal items show the player's current and maximum counts, with maxNum
						// shifted by the width of the current count's digits.
						AnimalMain.Instance.UserData.GetShopPlayerItemState(itemData.getId(), out maxNum, out nowNum);
						this._nowNum.setNum(nowNum);
						this._maxNum.setNum(maxNum);
						string str = "" + nowNum;
						int len = str.Length;
						this._maxNum.setX(this._nowNum.getX() + this._xArr[len]);
						if (this._intervalView != null) {
							this._intervalView.Visible = false;
						};
						if (this._numPlus != null) {
							this._numPlus.setNum(0);
							this._numPlus.setVisible(false);
						}
					}
					
					linkageName = "item." + this._itemData.getLabel() + "_1";
					
					// Rune items hide the info button and skip the build timer; other items start
					// the timer with the item's time.
					if (isRuneCase) {
						this._btnInfo.disable();
					} else {
						this._btnInfo.init();
						this._buildTime.timeCount(this._itemData.getTime(), false);
					}
					
					// Default-type cards start bobbing right away; enable and show skip
					// re-registering while _isMoving stays true.
					this._isMoving = true;
					this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate {
						self._move();
					});
					break;
			}
		
			// The price always starts in the not-enough style; ChangePriceColor switches it once
			// the balance has been checked.
			this._btnBuy.init(_itemData.getPrice(), _itemData.getType(), false);
			// The item icon is attached under the item's label, the same name finalize uses to
			// detach it.
			this._attachLWF(_itemTarget, linkageName, _itemData.getLabel(), null, false);
		}
		
		public void InitPurchaseState(ItemData item)
		{
			// Treasure items are always treated as purchasable; everything else takes its state
			// from the user data.
			this._itemState = item.IsTreasure() ? ShopPlayerItem.ItemState.CanPurchase : AnimalMain.Instance.UserData.GetShopPlayerItemState(item.getId());
			this.SetPurchaseState();
			this.SetNew(item);
			this.SetNecessaryCondition(item);
		}
		
		/// <summary>
		/// Treasure cards ignore state changes. For other cards the three refresh steps run only
		/// when the fetched state differs from the cached one.
		/// </summary>
		public void ChangePurchaseState(ItemData item)
		{
			if (this._type == "TREASURE") {
				return;
			}
			
			var state = AnimalMain.Instance.UserData.GetShopPlayerItemState(item.getId());
			if (this._itemState != state) {
				this._itemState = state;
				this.SetPurchaseState();
				this.SetNew(item);
				this.SetNecessaryCondition(item);
			}
		}
		
		/// <summary>
		/// Locked and Purchased both disable the card, and Purchased also restyles the buy button.
		/// Every other state enables it.
		/// </summary>
		public void SetPurchaseState()
		{
			switch(this._itemState) {
				case ShopPlayerItem.ItemState.Locked:
					this.disableForItemState();
					break;
					
				case ShopPlayerItem.ItemState.Purchased:
					this.disableForItemState();
					this.ChangeBuyButtonStyle();
					break;
					
				case ShopPlayerItem.ItemState.CanPurchase:
					this.enableForItemState();
					break;
					
				default:
					this.enableForItemState();
					break;
			}
		}
		
		/// <summary>
		/// Compares the price with the balance of the item's currency. A price equal to the balance
		/// is affordable (100 against 100 gives true, 101 gives false). A currency type not listed
		/// here always counts as affordable.
		/// </summary>
		private bool CanPurchase()
		{
			var purchaseResource = 0;
			switch (this._itemData.getType()) {
			case "materia":
				purchaseResource = (int)AnimalMain.Instance.UserData.GetPlayerMateria();
				break;
			case "orb":
				purchaseResource = (int)AnimalMain.Instance.UserData.GetPlayerOrb();
				break;
			case "crystal":
				purchaseResource = (int)AnimalMain.Instance.UserData.GetPlayerCrystal();
				break;
			default:
				return true;
			}
			if (this._itemData.getPrice() > purchaseResource) {
				return false;
			}
			return true;
		}
		
		public void SetNew(ItemData item)
		{
			if (AnimalMain.Instance.UserData.IsNewItem(item.getId())) {
				this.showNew();
			} else {
				this.hideNew();
			}
		}
		
		public void ChangePriceColor()
		{
			this._btnBuy.ChangePriceColor(this.CanPurchase());
		}
		
		/// <summary>
		/// Runs after disable() has put btnBuy on its "disable" frame, so disableMax overrides that
		/// frame for id 109000 and for rune cases.
		/// </summary>
		private void ChangeBuyButtonStyle()
		{
			if (this._itemData.getId() == 109000 || this.isRuneCase) { // HACK: all in コアマジックは最大数が増えるので 最大数を越えたら押せないままにしたい
				this._btnBuy.disableMax();
			} 

			if (this.isRuneCase) {
				this._numPlus.setVisible(false);
			}
		}
		
		private void disableForItemState()
		{
			this.isLockedOrPurchased = true;
			this.disable();
		}
		
		private void enableForItemState()
		{
			this.isLockedOrPurchased = false;
			this.enable();
		}
		
		public bool isBtnInfoVisible()
		{
			return this._btnInfo.mc.Visible;
		}

		/// <summary>
		/// Snapshot of the current enable state, read back later through IsEnable0.
		/// </summary>
		public void saveIsEnable()
		{
			this._isEnable0 = this._isEnable;
		}

		public bool IsEnable0()
		{
			return this._isEnable0;
		}

		/// <summary>
		/// Returns early when already enabled, so repeated calls do not replay the effect or
		/// re-attach icons.
		/// </summary>
		public void enable()
		{
			if (this._isEnable) {
				return;
			}
			
			BtnShowcase self = this;
			this._isEnable = true;
			if (this._effect != null) {
				this._effect.Play();
				this._effect.Visible = true;
			}

			this._btnBuy.enable();
			this._sheet.GotoAndStop("def");

			// The disable sheet is detached only if present, since disable may have run without a
			// targetDisable part.
			if (this._targetDisable != null && this._targetDisable["disableSheet"] != null) {
				this._targetDisable.DetachMovie("disableSheet");
			}

			// Lord cards swap back from the darkened copy to the full-colour icon.
			if (this._type == "LORD") {
				this._attachLWF(_itemTarget, "icon_all." + this._itemData.getLabel(), this._itemData.getLabel(), null, false);
				this._itemTargetBlack.DetachLWF(this._itemData.getLabel());
			}

			// Treasure and lord cards never bob; others restart only if no handler is registered.
			if (this._isMoving == false && this._type != "TREASURE" && this._type != "LORD") {
				this._isMoving = true;
				this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate {
					self._move();
				});
			}
		}
		
		/// <summary>
		/// Has no early return, so each call attaches the disable sheet again and clears every
		/// ENTER_FRAME handler on the clip.
		/// </summary>
		public void disable()
		{
			this._isEnable = false;
			
			if (this._effect != null) {
				this._effect.Stop();
				this._effect.Visible = false;
			}
			
			if (this._targetDisable != null) {
				this._targetDisable.AttachMovie(this.LINKAGE_DISABLE, "disableSheet", -1, false);
			}

			if (this._type == "LORD") {
				// A locked lord hides the info button and shows a shaded icon; a purchased lord
				// keeps its icon and adds a copy in the black target.
				if (this._itemState == ShopPlayerItem.ItemState.Locked) {
					this._btnInfo.disable();
					this._attachLWF(_itemTarget, "icon_all_shade." + this._itemData.getLabel(), this._itemData.getLabel(), null, false);
				} else {
					this._attachLWF(_itemTargetBlack, "icon_all." + this._itemData.getLabel(), this._itemData.getLabel(), null, false);
				}
			}

			this._sheet.GotoAndStop("disable");
			
			this._btnBuy.disable();
			
			this._isMoving = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
		}

		public bool GetActivate()
		{
			return this._isEnable;
		}

		public void showNew()
		{
			this._isNew = true;
			this._newMc.Visible = true;
		}
		
		public void hideNew()
		{
			this._isNew = false;
			this._newMc.Visible = false;
		}
		
		/// <summary>
		/// On first use the panel is attached asynchronously and built inside the attach callback,
		/// using the arguments of that call. Later calls re-init the existing panel.
		/// </summary>
		public void showNecessaryCondition(string buildName, int lvNum)
		{
			BtnShowcase self = this;
			if (this._necessaryConditionView == null) {
				this.mc.AttachMovie(this.LINKAGE_NC, "nc", -1, false, null, delegate(LWF.Movie mc) {
					self._necessaryConditionView = new NecessaryConditionView(mc);
					self._necessaryConditionView.init(buildName, lvNum);
				}, null, null, null, null);
			} else {
				this._necessaryConditionView.init(buildName, lvNum);
			}
		}
		
		public void hideNecessaryCondition()
		{
			if (this._necessaryConditionView != null) {
				this._necessaryConditionView.finalize();
				this.mc.DetachMovie("nc");
				this._necessaryConditionView = null;
			}
		}
		
		/// <summary>
		/// The panel appears only for Locked items; any other state removes it. An unknown
		/// requirement type returns and leaves any current panel as it is.
		/// </summary>
		public void SetNecessaryCondition(ItemData item)
		{
			if (this._itemState != ShopPlayerItem.ItemState.Locked) {
				this.hideNecessaryCondition();
				return;
			}
			MasterFieldObjectLevelUnlock.RequiredType type = (MasterFieldObjectLevelUnlock.RequiredType)item.getUnlockType();
			int value = item.getUnlockValue();
			string buildName = string.Empty;
			uint buildNameId = 0;
			int lvNum = 0;
			switch(type) {
				case MasterFieldObjectLevelUnlock.RequiredType.LordId:
					buildNameId = MasterFieldObject.GetNameById(MasterExchange.GetDarkLordIdFromLordId((uint)value));
					// The text template's "#{Value}" placeholder is replaced with the required
					// building's name. lvNum stays 0 here, so the panel hides its level number.
					buildName = MasterText.GetText(950000).Replace("#{Value}", MasterText.GetText(buildNameId));
					break;
				case MasterFieldObjectLevelUnlock.RequiredType.Palace:
					buildNameId = MasterFieldObject.GetNameById(100000); // NOTE: 100000: master_field_object id postfix
					buildName = MasterText.GetText(950001).Replace("#{Value}", MasterText.GetText(buildNameId));
					// For a palace requirement the unlock value itself is the level.
					lvNum = value;
					break;
				case MasterFieldObjectLevelUnlock.RequiredType.LordLevel:
					buildNameId = MasterFieldObject.GetNameById(MasterFieldObjectLevel.GetFieldObjectIdById((uint)value));
					buildName = MasterText.GetText(950001).Replace("#{Value}", MasterText.GetText(buildNameId));
					// For a lord-level requirement the value is a level record id, from which both
					// the object name and the level are looked up.
					lvNum = MasterFieldObjectLevel.GetLevelById((uint)value);
					break;
				default:
					return;
			}
			this.showNecessaryCondition(buildName, lvNum);
		}

		public bool getIsNew()
		{
			return this._isNew;
		}

		public void setIsNew(bool boo)
		{
			this._isNew = boo;
		}
		
		/// <summary>
		/// Attaches the shield timer clip once, placing it at (91, 397) in the callback; later
		/// calls only restart the count.
		/// </summary>
		public void setRestTime(int numRest)
		{
			if (this._shieldRestTime == null) {
				BtnShowcase self = this;
				this.mc.AttachMovie(this.LINKAGE_SHIELD_RT, "shieldRestTime", -1, false, null, delegate(LWF.Movie mc) {
					self._shieldRestTime = new RestTimeView(mc, false);
					self._shieldRestTime.timeCount(numRest, true);
					self._shieldRestTime.setX(91f);
					self._shieldRestTime.setY(397f);
				}, null, null, null, null);
			} else {
				this._shieldRestTime.timeCount(numRest, true);
			}
		}
		
		public void hideRestTime()
		{
			if (this._shieldRestTime != null) {
				this._shieldRestTime.finalize();
				this.mc.DetachMovie("shieldRestTime");
				this._shieldRestTime = null;
			}
		}

		public void setCanBuyingTime(int num)
		{
			if (this._buildTime != null) {
				this._buildTime.timeCount(num, false);
			}
		}
		
		/// <summary>
		/// Advances the angle by OMEGA degrees each frame and sets y = C_Y + sin × R, so the icon
		/// moves between 260 and 270, e.g. 90° gives 270, with one cycle every 360 frames.
		/// </summary>
		private void _move()
		{
			this._theta += this.OMEGA;
			this._radian = (float)(this._theta * Math.PI / 180);
			this._itemTarget.y = this.C_Y + MathEx.Sin(this._radian) * this.R;
		}
		
		public void show()
		{
			BtnShowcase self = this;
			this.mc.Visible = true;
			if (this._effect != null) {
				this._effect.Play();
				this._effect.Visible = true;
			}
			if (this._isMoving == false && this._type != "TREASURE" && this._type != "LORD") {
				this._isMoving = true;
				this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate {
					self._move();
				});
			}
		}
		
		/// <summary>
		/// Clears every ENTER_FRAME handler on the clip, not only the bobbing one.
		/// </summary>
		public void hide()
		{
			this._isMoving = false;
			this.mc.Visible = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			if (this._effect != null) {
				this._effect.Stop();
				this._effect.Visible = false;
			}
		}
		
		public void pressInfo()
		{
			this._btnInfo.onPress();
		}

	
		public void releaseInfo()
		{
			this._btnInfo.onRelease();
		}
		
		public void pressBuy()
		{
			this._btnBuy.onPress();
		}

	
		public void releaseBuy()
		{
			this._btnBuy.onRelease();
		}
		
		/// <summary>
		/// Returns the buy button's rectangle in the card's parent space, e.g. mc.x 100, button x
		/// 20 and width 50 give x 120 and x2 170.
		/// </summary>
		public SizeData getBtnBuySize()
		{
			var x = (this.mc.x + this._btnBuy.getX());
			var x2 = (this.mc.x + this._btnBuy.getX() + this._btnBuy.getBtnWidth());
			var y = (this.mc.y + this._btnBuy.getY());
			var y2 = (this.mc.y + this._btnBuy.getY() + this._btnBuy.getBtnHeight());
			var size = new SizeData(x, x2, y, y2);
			return size;
		}
		
		public SizeData getBtnInfoSize()
		{
			var x = (this.mc.x + this._btnInfo.getX());
			var x2 = (this.mc.x + this._btnInfo.getX() + this._btnInfo.getBtnWidth());
			var y = (this.mc.y + this._btnInfo.getY());
			var y2 = (this.mc.y + this._btnInfo.getY() + this._btnInfo.getBtnHeight());
			var size = new SizeData(x, x2, y, y2);
			return size;
		}
		
		public ItemData getItemData()
		{
			return this._itemData;
		}
		
		public ShopPlayerItem getShopPlayerItem()
		{
			return this._shopPlayerItem;
		}
		
		/// <summary>
		/// Buy button width plus its left offset counted on both sides, e.g. offset 20 and width
		/// 150 give 190.
		/// </summary>
		public float getWidth()
		{
			return this._btnBuy.getBtnWidth() + this._btnBuy.getX() * 2;
		}
		
		/// <summary>
		/// Turns minutes into hours and minutes, e.g. 135 gives "2H15M"; zero or less gives "None".
		/// </summary>
		private string _getTimeStr(float numTime)
		{
			string timeStr;
			if (numTime > 0) {
				float numHour = MathEx.Floor(numTime / 60f);
				float numMin = numTime - (numHour * 60f);
				timeStr = "" + numHour + "H" + numMin + "M";
			} else {
				timeStr = "None";
			}
			return timeStr;
		}
		
		/// <summary>
		/// Formats two counts as "current/max", e.g. "3/5".
		/// </summary>
		private string _getBuildStr(float buildNum, float maxBuildNum)
		{
			return "" + buildNum + "/" + maxBuildNum;
		}
		
		/// <summary>
		/// The ENTER_FRAME handlers are cleared first so _move cannot run after _itemTarget is
		/// dropped. Icons are detached by the item label they were attached under. The condition
		/// panel and shield timer are removed before base.finalize, because both still need the
		/// clip.
		/// </summary>
		public override void finalize()
		{
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			if (this._effect != null) {
				this._effect.Stop();
				this._effect = null;
			}
			if (this._itemTarget[this._itemData.getLabel()] != null) {
				this._itemTarget.DetachLWFObject(this._itemData.getLabel());
			}
			this._itemTarget = null;
			if (this._itemTargetBlack != null) {
				if (this._itemTargetBlack[this._itemData.getLabel()] != null) {
					this._itemTargetBlack.DetachLWFObject(this._itemData.getLabel());
				}
				this._itemTargetBlack = null;
			}
			this._btnBuy.finalize();
			this._btnBuy = null;
			if (this._btnInfo != null) {
				this._btnInfo.finalize();
				this._btnInfo = null;
			}
			this._itemData = null;
			this._newMc = null;
			this._sheet.Stop();
			this._sheet = null;
			if (this._buildTime != null) {
				this._buildTime.finalize();
				this._buildTime = null;
			}
			if (this._intervalView != null) {
				this._intervalView = null;
			}
			if (this._iconTime != null) {
				this._iconTime = null;
			}
			if (this._iconBuild != null) {
				this._iconBuild = null;
			}
			if (this._maxNum != null) {
				this._maxNum.finalize();
				this._maxNum = null;
			}
			if (this._nowNum != null) {
				this._nowNum.finalize();
				this._nowNum = null;
			}
			if (this._targetDisable != null) {
				if (this._targetDisable["disableSheet"] != null) {
					this._targetDisable.DetachMovie("disableSheet");
				}
				this._targetDisable = null;
			}
			if (this._numCrystal != null) {
				this._numCrystal.finalize();
				this._numCrystal = null;
			}
			if (this._iconType != null) {
				this._iconType.Stop();
				this._iconType = null;
			}
			
			this.hideNecessaryCondition();
			this.hideRestTime();
			
			base.finalize();
		}
	}
}
