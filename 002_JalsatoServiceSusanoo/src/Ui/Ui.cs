/*
 * Builds the main-screen HUD by wrapping named child movies in button, gauge and menu views. It
 * places them at offsets from the right and bottom edges. Presses are re-dispatched as this view's
 * own "SHOW_WINDOW_..." or "EXPANSION_..." events. The constructor only lays out; init(GameData)
 * then registers handlers, fills the initial values and sets badge counts from AnimalMain's user
 * data. Builder, shield and gem presses are dropped while TutorialEngine.Instance.IsBusy, attack
 * and shop presses are gated by ShouldSkip, and expansion-menu items close the menu before
 * dispatching.
 */
using LWF;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class Ui : ViewBase
	{
		private BtnBuilder _btnBuilder;
		private BtnShield _btnShield;
		private BtnGem _btnGem;
		private TrophyView _trophyView;
		private ParamGaugeView _materiaGauge;
		private ParamGaugeView _orbGauge;
		private SubButton _btnAttack;
		private ButtonExpantionMenu _btnShop;
		
		private ExpansionMenu _expansionMenu;

		private float _width;
		private float _height;

		public Ui(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._btnBuilder = new BtnBuilder(this.mc.SearchMovieInstance("uiBuilder", true));
			this._btnShield = new BtnShield(this.mc.SearchMovieInstance("uiShield", true));
			this._btnGem = new BtnGem(this.mc.SearchMovieInstance("uiGem", true));
			this._trophyView = new TrophyView(this.mc.SearchMovieInstance("uiTrophy", true));
			this._materiaGauge = new ParamGaugeView(this.mc.SearchMovieInstance("uiMaterial", true));
			this._orbGauge = new ParamGaugeView(this.mc.SearchMovieInstance("uiOrb", true));
			this._btnAttack = new SubButton(this.mc.SearchMovieInstance("btnAttackUIMain", true));
			this._btnShop = new ButtonExpantionMenu(this.mc.SearchMovieInstance("btnShopUIMain", true));
			
			this._expansionMenu = new ExpansionMenu(this.mc.SearchMovieInstance("expandMenu", true));
			
			// Same tablet rule as the other views: layout size is divided by 1.5 because the movie
			// is drawn at 1.5x.
			if(isTablet)
			{
				this._width = MathEx.Floor(width * 0.666666f);
				this._height = MathEx.Floor(height * 0.666666f);
				this.mc.scaleX = this.mc.scaleY = 1.5f;
			}
			else
			{
				this._width = width;
				this._height = height;
			}
			
			// Right-edge offsets. Example: width 960 puts the gem at 862, orb 660, materia 463,
			// trophy 323, shop 744, attack 814 and the menu at 1.
			this._btnGem.setX(_width - 98);
			this._orbGauge.setX(_width - 300);
			this._materiaGauge.setX(_width - 497);
			this._trophyView.setX(_width - 637);
			
			this._btnShop.setX(_width - 216);
			this._btnAttack.setX(_width - 146);
			
			this._expansionMenu.setX(_width - 959);
			// Bottom-edge offsets. Example: height 640 puts the shop at 475, attack at 474 and the
			// menu at 531.
			this._btnShop.setY(_height - 165);
			this._btnAttack.setY(_height - 166);
			
			this._expansionMenu.setY(_height - 109);
		}

		/// <summary>
		/// Handlers are registered before the child views' init calls.
		/// </summary>
		public void init(GameData gameData)
		{
			var self = this;
			this._btnBuilder.AddEH("SHOW_WINDOW_BUILDER", ()=>
			{
				// A press arriving while the tutorial engine is busy is ignored entirely.
				if(TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				self._onPressBuilder();
			});
			this._btnShield.AddEH("SHOW_WINDOW_SHIELD", ()=>
			{
				if(TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				self._onPressShield();
			});
			this._btnGem.AddEH("SHOW_WINDOW_GEM", ()=>
			{
				if(TutorialEngine.Instance.IsBusy)
				{
					return;
				}
				self._onPressGem();
			});
			
			this._btnBuilder.init(gameData.getBuilderRest(), gameData.getBuilderTotal());
			this._btnShield.init(gameData.getShieldRemainingTime());
			this._btnGem.init(gameData.getGem());
			this._trophyView.init(gameData.getTrophy());
			this._materiaGauge.init(gameData.getMateria(), gameData.getMaxMateria());
			this._orbGauge.init(gameData.getOrb(), gameData.getMaxOrb());
			this._btnAttack.AddEH(SubButton.PRESS, ()=>
			{
				// When ShouldSkip is true the press is dropped. Otherwise the engine is told about
				// GoBattle before SHOW_WINDOW_BATTLE is dispatched, whereas shop presses are only
				// checked, not reported.
				if(TutorialEngine.Instance.ShouldSkip(Event.GoBattle))
				{
					return;
				}
				TutorialEngine.Instance.Event(Event.GoBattle);
				self._onPressAttack();
			});
			this._btnShop.AddEH(SubButton.PRESS, ()=>
			{
				if(TutorialEngine.Instance.ShouldSkip(Event.StartShop))
				{
					return;
				}
				self._onPressShop();
			});
			this._btnAttack.init();
			this._btnShop.init();
			
			this._expansionMenu.AddEH("EXPANSION_OPEN", ()=>
			{
				self._onPressArrow();
			});
			this._expansionMenu.AddEH("EXPANSION_CLOSE", ()=>
			{
				self._onPressArrowClose();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_OPTION", ()=>
			{
				self._onPressOption();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_FRIEND", ()=>
			{
				self._onPressFriend();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_INFO", ()=>
			{
				self._onPressInfo();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_MISSION", ()=>
			{
				self._onPressMission();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_RANKING", ()=>
			{
				self._onPressRanking();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_BATTLELOG", ()=>
			{
				self._onPressBattleLog();
			});
			this._expansionMenu.AddEH("SHOW_WINDOW_ITEM", ()=>
			{
				self._onPressItem();
			});
			this._expansionMenu.init();

			// The item badge combines item and sub-item counts. Option, friend and ranking badges
			// are set to 0 here.
			this.setShopBadge(AnimalMain.Instance.UserData.GetShopNewNum());
			int itemNum, subItemNum, missionNum, infoNum, battleLogNum;
			AnimalMain.Instance.UserData.GetNewBadgeNum(out itemNum, out subItemNum, out missionNum, out infoNum, out battleLogNum);
			this.setExpansionBadges(itemNum + subItemNum, 0, 0, missionNum, infoNum, 0, battleLogNum);
		}

		public void setExpansionMenuEnable(bool item, bool option, bool friend, bool mission, bool info, bool ranking, bool battleLog)
		{
			this._expansionMenu.setEnable(item, option, friend, mission, info, ranking, battleLog);
		}

		/// <summary>
		/// Sets the shop badge and all seven menu badges at once; setShopBadge and
		/// setExpansionBadges each set one part.
		/// </summary>
		public void setExpansionMenuNewNum(int shop, int item, int option, int friend, int mission, int info, int ranking, int battleLog)
		{
			this._btnShop.setNewNum(shop);
			this._expansionMenu.setNewNum(item, option, friend, mission, info, ranking, battleLog);
		}
		
		public void setShopBadge(int badgeNum)
		{
			this._btnShop.setNewNum(badgeNum);
		}
		
		public void setExpansionBadges(int item, int option, int friend, int mission, int info, int ranking, int battleLog)
		{
			this._expansionMenu.setNewNum(item, option, friend, mission, info, ranking, battleLog);
		}

		/// <summary>
		/// Covers every interactive child; the trophy view and both gauges are not touched.
		/// </summary>
		public void enableBtns()
		{
			this._btnAttack.enable();
			this._btnBuilder.enableBtn();
			this._btnGem.enableBtn();
			this._btnShield.enableBtn();
			this._btnShop.enable();
			this._expansionMenu.enableBtns();
		}

		public void disableBtns()
		{
			this._btnAttack.disable();
			this._btnBuilder.disableBtn();
			this._btnGem.disableBtn();
			this._btnShield.disableBtn();
			this._btnShop.disable();
			this._expansionMenu.disableBtns();
		}

		public bool isExpansionMenuOpened()
		{
			return this._expansionMenu.isOpen();
		}

		private void _onPressArrow()
		{
			this.DispatchE("EXPANSION_OPEN");
		}

		private void _onPressArrowClose()
		{
			this.DispatchE("EXPANSION_CLOSE");
		}

		private void _onPressBuilder()
		{
			this.DispatchE("SHOW_WINDOW_BUILDER");
		}

		private void _onPressShield()
		{
			this.DispatchE("SHOW_WINDOW_SHIELD");
		}

		private void _onPressGem()
		{
			this.DispatchE("SHOW_WINDOW_GEM");
		}

		private void _onPressAttack()
		{
			this.DispatchE("SHOW_WINDOW_BATTLE");
		}

		private void _onPressShop()
		{
			this.DispatchE("SHOW_WINDOW_SHOP");
		}

		/// <summary>
		/// Each menu item closes the expansion menu before announcing its window.
		/// </summary>
		private void _onPressOption()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_OPTION");
		}
		
		private void _onPressFriend()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_FRIEND");
		}
		
		private void _onPressInfo()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_INFO");
		}

		private void _onPressMission()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_MISSION");
		}

		private void _onPressRanking()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_RANKING");
		}

		private void _onPressBattleLog()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_BATTLELOG");
		}

		private void _onPressItem()
		{
			this._expansionMenu.closeMenu();
			this.DispatchE("SHOW_WINDOW_ITEM");
		}

		public void closeExpansionMenu()
		{
			this._expansionMenu.closeMenu();
		}

		public void UpdateShieldTime(int remainingTime)
		{
			this._btnShield.updateRestTime(remainingTime);
		}

		/// <summary>
		/// Clears each child's handlers before finalizing it, then nulls the field, and calls
		/// base.finalize last.
		/// </summary>
		override public void finalize()
		{
			this._btnBuilder.ClearEH("SHOW_WINDOW_BUILDER");
			this._btnShield.ClearEH("SHOW_WINDOW_SHIELD");
			this._btnGem.ClearEH("SHOW_WINDOW_GEM");
			this._btnBuilder.finalize();
			this._btnShield.finalize();
			this._btnGem.finalize();
			this._btnBuilder = null;
			this._btnShield = null;
			this._btnGem = null;
			this._trophyView.finalize(); this._trophyView = null;
			this._materiaGauge.finalize(); this._materiaGauge = null;
			this._orbGauge.finalize(); this._orbGauge = null;
			this._btnAttack.ClearEH(SubButton.PRESS);
			this._btnShop.ClearEH(SubButton.PRESS);
			this._btnAttack.finalize();
			this._btnShop.finalize();
			this._btnAttack = null;
			this._btnShop = null;

			this._expansionMenu.ClearEH("SHOW_WINDOW_OPTION");
			this._expansionMenu.ClearEH("SHOW_WINDOW_FRIEND");
			this._expansionMenu.ClearEH("SHOW_WINDOW_INFO");
			this._expansionMenu.ClearEH("SHOW_WINDOW_MISSION");
			this._expansionMenu.ClearEH("SHOW_WINDOW_RANKING");
			this._expansionMenu.ClearEH("SHOW_WINDOW_BATTLELOG");
			this._expansionMenu.finalize();
			this._expansionMenu = null;

			base.finalize();
		}

		/// <summary>
		/// Adds to the current amount, then applies the new limit.
		/// </summary>
		public void AddMateria(int amount, int limit)
		{
			this._materiaGauge.numPlus(amount);
			this._materiaGauge.SetMax(limit);
		}

		public void AddOrb(int amount, int limit)
		{
			this._orbGauge.numPlus(amount);
			this._orbGauge.SetMax(limit);
		}

		/// <summary>
		/// Sets the gem count absolutely, unlike AddMateria and AddOrb, which add.
		/// </summary>
		public void SetCrystal(int amount)
		{
			this._btnGem.setNum(amount);
		}

		/// <summary>
		/// Updates the builder display with idle and total counts, matching init's rest and total
		/// order.
		/// </summary>
		public void SetAlchemist(int idle, int total)
		{
			this._btnBuilder.setNum(idle, total);
		}
	}
}
