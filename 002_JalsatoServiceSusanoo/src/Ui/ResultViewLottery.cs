/*
 * Builds the panel shown after a treasure lottery. It shows the drawn rune's large icon, title and
 * rarity, plus up to three effect rows. It lays out a row of two or three buttons, depending on
 * whether the orb lottery is offered. Each button press is re-sent as one of the class's PRESS_*
 * events through DispatchE. Call init once after construction, and call finalize to detach
 * everything that init and the constructor attached.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ResultViewLottery : ViewBase
	{
		/// <summary>
		/// Event names that listeners subscribe to. Each is dispatched by the matching private
		/// _onPress* handler when its button is pressed.
		/// </summary>
		public static string PRESS_GET = "PRESS_GET_ResultViewLottery";
		public static string PRESS_GETANDNEXT = "PRESS_GETANDNEXT_ResultViewLottery";
		public static string PRESS_LOTTERY_ORB = "PRESS_LOTTERY_ORB_ResultViewLottery";
		public static string PRESS_LOTTERY_CRYSTAL = "PRESS_LOTTERY_CRYSTAL_ResultViewLottery";
		public static string PRESS_INFO = "PRESS_INFO_ResultViewLottery";
		private  SubButton _btnGet;
		private string LINKAGE_BTN_GET;
		private  SubButton _btnGetAndNext;
		private string LINKAGE_BTN_GAN;
		private  ButtonPrice _btnLotteryOrb;
		private string LINKAGE_BTN_ORB;
		private  ButtonPrice _btnLotteryCrystal;
		/// <summary>
		/// X positions for the three-button row, in the order orb, crystal, get. The two-button row
		/// below drops the orb slot and uses crystal, then get.
		/// </summary>
		private  ListEx<int> _btnXArr3;
		private  ListEx<int> _btnXArr2;
		/// <summary>
		/// Shared y for the buttons attached at runtime. The crystal button only gets setX, so its
		/// y stays where the timeline placed it.
		/// </summary>
		private  int BTN_Y;
		private  SubButton _btnInfo;
		private  Movie _target1;
		private  Movie _target2;
		private  Movie _target3;
		private ListEx<Movie> _targetArr;
		private ListEx<RuneEffectUnitLottery> _runeEffectArr;
		private string LINKAGE_RE;
		private  Movie _targetRuneRare;
		private  Movie _iconTarget;
		private string _runeName;
		private bool isEnoughOrb;

		public ResultViewLottery(Movie mc) : base(mc)
		{
			LINKAGE_BTN_GET = "_treasureLottery__resultView_btnGet";
			LINKAGE_BTN_GAN = "_treasureLottery__resultView_btnGetAndNext";
			LINKAGE_BTN_ORB = "_treasureLottery__resultView_btnLottery_orb";
			_btnXArr3 = new ListEx<int>{84, 371, 659};
			_btnXArr2 = new ListEx<int>{227, 515};
			BTN_Y = 536;
			LINKAGE_RE = "_treasureLottery__resultView_runeEffect";
			// The crystal button already exists in the timeline, unlike the orb and get buttons.
			// It stays hidden until init has priced and positioned it.
			_btnLotteryCrystal = new ButtonPrice(mc.SearchMovieInstance("btnLotteryCrystal"));
			_btnLotteryCrystal.setVisible(false);
			_btnInfo = new SubButton(mc.SearchMovieInstance("btnInfoRuneReslutTreasureLottery"));
			_target1 = mc.SearchMovieInstance("target1");
			_target2 = mc.SearchMovieInstance("target2");
			_target3 = mc.SearchMovieInstance("target3");
			_targetArr = new ListEx<Movie>{_target1, _target2, _target3};
			_targetRuneRare = mc.SearchMovieInstance("targetRuneRare");
			_iconTarget = mc.SearchMovieInstance("iconTarget");
		}

		/// <summary>
		/// runeEffectDataArr may hold at most three entries, because entry i is attached into
		/// _targetArr[i]. A fourth entry would index past the three targets.
		/// </summary>
		public void init(string runeName, string runeJName, string runeType, ListEx<RuneEffectData> runeEffectDataArr, int treasureNum, int priceCrystalNum, bool isEnoughCrystal, bool isEnableLotteryByOrb, int priceOrbNum, bool isEnoughOrb, bool canLottery)
		{
			this.isEnoughOrb = isEnoughOrb;
			_runeName = runeName;
			// The icon is attached under the name "rune" and the rarity under "rune_type".
			// finalize detaches them by these exact names.
			_attachLWF(_iconTarget, "rune_l."+runeName, "rune");
			setTxt("txtTitle", runeJName);
			_attachLWF(_targetRuneRare, "rune_type."+runeType, "rune_type");
			_runeEffectArr = new ListEx<RuneEffectUnitLottery>();
			ResultViewLottery self = this;
			int runeEffectDataArrLen = runeEffectDataArr.Length;
			for (int i = 0; i < runeEffectDataArrLen; i++)
			{
				RuneEffectData runeEffectData = runeEffectDataArr[i];
				Movie target = _targetArr[i];
				// Each effect row is attached as "re"+i. finalize detaches it from the same target
				// by the same name, so the index pairing must be kept.
				target.AttachMovie(LINKAGE_RE, "re"+i, -1, false, null, (Movie target2) =>
				{
					var runeEffectUnit = new RuneEffectUnitLottery(target2);
					runeEffectUnit.init(runeEffectData.target, runeEffectData.effect, runeEffectData.jTarget, runeEffectData.jEffect, runeEffectData.isPercent, runeEffectData.value);
					self._runeEffectArr.Add(runeEffectUnit);
				});
			}
			_btnLotteryCrystal.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, () =>
			{
				self._onPressLotteryCrystal();
			});
			_btnLotteryCrystal.setPrice("crystal", priceCrystalNum, isEnoughCrystal);
			_btnLotteryCrystal.init();
			// When lotteries are not allowed, the crystal button stays disabled whatever its price
			// state is.
			if (!canLottery)
			{
				_btnLotteryCrystal.disable();
			}
			// Example: with no orb lottery, crystal sits at x 227 and the get button at 515. With
			// the orb lottery, orb sits at 84, crystal at 371 and get at 659.
			if (!isEnableLotteryByOrb)
			{
				_btnLotteryCrystal.setX(_btnXArr2[0]);
				// A positive treasureNum shows the get-and-next button; zero or below shows the
				// plain get button. Only one of the two is ever created.
				if (treasureNum > 0)
				{
					_addBtnGetAndNext(_btnXArr2[1], BTN_Y);
				}
				else
				{
					_addBtnGet(_btnXArr2[1], BTN_Y);
				}
			}
			else
			{
				_btnLotteryCrystal.setX(_btnXArr3[1]);
				if (treasureNum > 0)
				{
					_addBtnGetAndNext(_btnXArr3[2], BTN_Y);
				}
				else
				{
					_addBtnGet(_btnXArr3[2], BTN_Y);
				}
				// The orb button is attached at runtime and kept invisible while its handler,
				// price and position are set. It is made visible only at the end of the callback.
				mc.AttachMovie(LINKAGE_BTN_ORB, "btnLotteryOrb", -1, false, null, (Movie orbMc) =>
				{
					self._btnLotteryOrb = new ButtonPrice(orbMc);
					self._btnLotteryOrb.setVisible(false);
					self._btnLotteryOrb.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, () =>
					{
						self._onPressLotteryOrb();
					});
					self._btnLotteryOrb.setPrice("orb", priceOrbNum, isEnoughOrb);
					self._btnLotteryOrb.init();
					self._btnLotteryOrb.setX(self._btnXArr3[0]);
					self._btnLotteryOrb.setY(self.BTN_Y);
					// The orb button is disabled if the player lacks orbs or lotteries are
					// blocked.
					if (!isEnoughOrb || !canLottery)
					{
						self._btnLotteryOrb.disable();
					}
					self._btnLotteryOrb.setVisible(true);
				});
			}
			_btnLotteryCrystal.setVisible(true);
			_btnInfo.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, () =>
			{
				self._onPressInfo();
			});
			_btnInfo.init();
		}

		/// <summary>
		/// Also checks isEnoughOrb, so this never re-enables an orb button the player cannot pay
		/// for. Before enabling, it jumps to the "def" frame to reset the button's look.
		/// </summary>
		public void EnableLotteryOrbButton()
		{
			if (_btnLotteryOrb != null && _btnLotteryOrb.mc != null && isEnoughOrb)
			{
				_btnLotteryOrb.mc.GotoAndStop("def");
				_btnLotteryOrb.enable();
			}
		}

		public void DisableLotteryOrbButton()
		{
			if (_btnLotteryOrb != null && _btnLotteryOrb.mc != null)
			{
				_btnLotteryOrb.disable();
			}
		}

		public void EnableLotteryCrystalButton()
		{
			if (_btnLotteryCrystal != null && _btnLotteryCrystal.mc != null)
			{
				_btnLotteryCrystal.mc.GotoAndStop("def");
				_btnLotteryCrystal.enable();
			}
		}

		public void DisableLotteryCrystalButton()
		{
			if (_btnLotteryCrystal != null && _btnLotteryCrystal.mc != null)
			{
				_btnLotteryCrystal.disable();
			}
		}

		/// <summary>
		/// The instance name "btnGetAndNextTreasure" must match the DetachMovie call in finalize.
		/// The position arguments are applied inside the attach callback, once the button exists.
		/// </summary>
		private void _addBtnGetAndNext(int xx, int yy)
		{
			ResultViewLottery self = this;
            mc.AttachMovie(LINKAGE_BTN_GAN, "btnGetAndNextTreasure", -1, false, null, delegate(Movie getAndNext2)
			{
				self._btnGetAndNext = new SubButton(getAndNext2);
				self._btnGetAndNext.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, delegate
				{
					self._onPressGetAndNext();
				});
				self._btnGetAndNext.init();
				self._btnGetAndNext.setX(xx);
				self._btnGetAndNext.setY(yy);
			}, null, null, null, null);
		}

		private void _addBtnGet(int xx, int yy)
		{
			ResultViewLottery self = this;
            mc.AttachMovie(LINKAGE_BTN_GET, "btnGetTreasure", -1, false, null, delegate(Movie get2)
			{
				self._btnGet = new SubButton(get2);
				self._btnGet.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, delegate
				{
					self._onPressGet();
				});
				self._btnGet.init();
				self._btnGet.setX(xx);
				self._btnGet.setY(yy);
			}, null, null, null, null);
		}

		private void _onPressGetAndNext()
		{
			base.DispatchE(PRESS_GETANDNEXT);
		}

		private void _onPressGet()
		{
			base.DispatchE(PRESS_GET);
		}

		private void _onPressLotteryOrb()
		{
			base.DispatchE(PRESS_LOTTERY_ORB);
		}

		private void _onPressLotteryCrystal()
		{
			base.DispatchE(PRESS_LOTTERY_CRYSTAL);
		}

		private void _onPressInfo()
		{
			base.DispatchE(PRESS_INFO);
		}

		public string getRuneName()
		{
			return _runeName;
		}

		/// <summary>
		/// Null checks guard the runtime-attached buttons. The get or get-and-next button exists
		/// only on its branch, and the orb button exists only when the orb lottery was enabled.
		/// </summary>
		public override void finalize()
		{
			if (_iconTarget["rune"] != null) { _iconTarget.DetachLWFObject("rune"); }
			_iconTarget = null;
			if (_btnGet != null)
			{
				_btnGet.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
				_btnGet.finalize();
				mc.DetachMovie("btnGetTreasure");
				_btnGet = null;
			}
			if (_btnGetAndNext != null)
			{
				_btnGetAndNext.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
				_btnGetAndNext.finalize();
				mc.DetachMovie("btnGetAndNextTreasure");
				_btnGetAndNext = null;
			}
			if (_btnLotteryOrb != null)
			{
				_btnLotteryOrb.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
				_btnLotteryOrb.finalize();
				mc.DetachMovie("btnLotteryOrb");
				_btnLotteryOrb = null;
			}
			// The crystal and info buttons are timeline instances found in the constructor. They
			// are finalized but not detached.
			_btnLotteryCrystal.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
			_btnLotteryCrystal.finalize();
			_btnLotteryCrystal = null;
			_btnInfo.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
			_btnInfo.finalize();
			_btnInfo = null;
			// Relies on the effect units having been added in index order, so unit i is detached
			// as "re"+i from _targetArr[i].
			int runeEffectArrLen = _runeEffectArr.Length;
			for (int i = 0; i < runeEffectArrLen; i++)
			{
				var runeEffectUnit = _runeEffectArr[i];
				runeEffectUnit.finalize();
				var target = _targetArr[i];
				target.DetachMovie("re"+i);
				runeEffectUnit = null;
			}
			_target1 = null;
			_target2 = null;
			_target3 = null;
			_targetArr = null;
			if (_targetRuneRare["rune_type"] != null) { _targetRuneRare.DetachLWFObject("rune_type"); }
			_targetRuneRare = null;
			base.finalize();
		}
	}
}
