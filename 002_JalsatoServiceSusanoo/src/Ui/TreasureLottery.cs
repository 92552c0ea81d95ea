/*
 * Shows the treasure-box lottery screen: a dimming overlay, rune candidates, a remaining-box
 * counter and, inside "target", either a treasure box or a result view. init or nextTreasure
 * attaches a box, and box events turn into TreasureLotteryEvent dispatches for the caller. The
 * caller then calls showResult, which swaps the box for the result view and starts rarity-based
 * effects. retryLottery or nextTreasure then removes the result and attaches a new box. Effect
 * state is shared between showResult's per-attach callback, showResultEffect and
 * _hideResultEffect.
 */
using Jalsato.Service.Susanoo.UserData;
using RuneRarity = Jalsato.Service.Susanoo.UserData.Data.RuneRarity;
using Jalsato.Ville;
using LWF;
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class TreasureLottery : ViewBase
	{
		static readonly int DEF_W = 960;
		static readonly int DEF_H = 640;

		private readonly string LINKAGE_EFFECT_OPEN = "_treasureLottery__effect_effectOpen"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_RARE_BASE = "_treasureLottery__effect_effectRare"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_RARE0 = "_treasureLottery__effect_effectRare0"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_RARE1 = "_treasureLottery__effect_effectRare1"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_RARE2 = "_treasureLottery__effect_effectRare2"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_NORMAL_BASE = "_treasureLottery__effect_effectNormal"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_NORMAL0 = "_treasureLottery__effect_effectNormal0"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_NORMAL1 = "_treasureLottery__effect_effectNormal1"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_NORMAL2 = "_treasureLottery__effect_effectNormal2"; //$NON-NLS-0$
		private readonly string LINKAGE_EFFECT_PARTICLE = "_treasureLottery__effect_effectParticle"; //$NON-NLS-0$


		private readonly string LINKAGE_TREASUREBOX = "_treasureLottery_treasureBox"; //$NON-NLS-0$
		private readonly string LINKAGE_RESULT = "_treasureLottery_resultView"; //$NON-NLS-0$

		private readonly string LOOP_EFFECT_NORMAL = "EF_get_treasure_normal_UI";
		private readonly string LOOP_EFFECT_RARE = "EF_get_treasure_rare_UI";
		private readonly string GAME_OBJECT_NAME_PARTICLE = "EF_get_treasure_particle_UI";
		private readonly string GAME_OBJECT_NAME_CMN = "EF_get_treasure_cmn_UI";
		/// <summary>
		/// Number of looping result effect variants, suffixed 0, 1 and 2 on both the linkage and
		/// the instance name.
		/// </summary>
		private readonly int EFFECT_COUNTER_MAX = 3;
		/// <summary>
		/// Minimum seconds between two result-effect attachments.
		/// </summary>
		private readonly float INSTANCE_TIME = 1f;

		private Movie _black;
		private Button _blackBtn;

		private RuneCandidate _runeCandidate;

		private Movie _title;

		private NumDigit3 _numBox;

		private Movie _target;

		private int _treasureNum;

		private TreasureBoxLottery _treasureBox;

		private ResultViewLottery _resultView;

		private float _width;
		private float _height;
		private bool _isTablet;

		private float _mcScale = 1.0f;

		private ListEx<TreasureRuneData> _runeDataArr;

		/// <summary>
		/// Index of the first isPrize entry in _runeDataArr. If no entry is a prize, the previous
		/// value is kept.
		/// </summary>
		private int prizeRuneIndex;

		/// <summary>
		/// While true and updateEffectLink is set, showResult's callback keeps attaching result
		/// effects.
		/// </summary>
		private bool viewingResult;

		/// <summary>
		/// Linkage prefix for looping result effects. It stays empty for rarities without a looping
		/// effect, which disables the attachment.
		/// </summary>
		private string updateEffectLink = string.Empty;

		private int effectCounter;

		/// <summary>
		/// Unity GameObject name searched when tearing down the looping effects. It stays empty
		/// when none were started.
		/// </summary>
		private string findGameObjectName = string.Empty;

		private float prevInstanceTime;

		public TreasureLottery(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_black = this.mc.SearchMovieInstance("black", true); //$NON-NLS-0$
			_blackBtn = ButtonSearcher.search(_black, "btn"); //$NON-NLS-0$

			_runeCandidate = new RuneCandidate(this.mc.SearchMovieInstance("runeCandidate", true)); //$NON-NLS-0$
			_runeCandidate.setVisible(false);

			_title = this.mc.SearchMovieInstance("title", true); //$NON-NLS-0$

			_numBox = new NumDigit3(this.mc.SearchMovieInstance("numBox", true)); //$NON-NLS-0$

			_target = this.mc.SearchMovieInstance("target", true); //$NON-NLS-0$

			_isTablet = isTablet;
			if (isTablet)
			{
				// Tablets use a 1.5 scale. Example: a 2048-wide stage gives _width 1365.3 and x =
				// (1365.3 − 960) / 2 × 1.5 ≈ 304.
				_mcScale = 1.5f;
			}

			_width = width / _mcScale;
			_height = height / _mcScale;

			this.mc.scaleY = this.mc.scaleX = _mcScale;

			setX((_width - DEF_W) / 2.0f * _mcScale);
			setY((_height - DEF_H) / 2.0f * _mcScale);

			// The overlay is sized from its button's dimensions to cover the whole stage.
			_black.scaleX = _width / _blackBtn.width * 2.0f;
			_black.scaleY = _height / _blackBtn.height * 2.0f;
			// The overlay is offset by the negative of the movie's centering offset, so its origin
			// stays at the stage's top-left corner.
			_black.x = -this.mc.x;
			_black.y = -this.mc.y;
			_black.alpha = 0.85f;
		}

		public void init(TreasureQueue.BoxType type, ListEx<TreasureRuneData> runeDataArr)
		{
			TreasureLottery self = this;
			// Nine info buttons map to candidate indexes 0–8. finalize clears each of these
			// handlers.
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO0, () =>
					{
						self._showRuneInfo(0);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO1, () =>
					{
						self._showRuneInfo(1);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO2, () =>
					{
						self._showRuneInfo(2);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO3, () =>
					{
						self._showRuneInfo(3);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO4, () =>
					{
						self._showRuneInfo(4);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO5, () =>
					{
						self._showRuneInfo(5);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO6, () =>
					{
						self._showRuneInfo(6);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO7, () =>
					{
						self._showRuneInfo(7);
					});
			_runeCandidate.AddEH(RuneCandidate.PRESS_INFO8, () =>
					{
						self._showRuneInfo(8);
					});

			_runeDataArr = runeDataArr;
			_runeCandidate.init(_runeDataArr);

			_title.GotoAndPlay("show");

			// Shows one less than the remaining box count. With 3 boxes remaining, the counter
			// reads 2.
			_treasureNum = AnimalMain.Instance.UserData.GetRemainTreasureBox() - 1;
			_numBox.setNum(_treasureNum);

			Movie mcs = _target;

			// The box is built in the attach callback. OPEN_BOX is forwarded as OPEN_TREASURE_BOX,
			// and ON_TAP plays the open effect.
			mcs.AttachMovie(LINKAGE_TREASUREBOX, "treasureBox", -1, false, null, (l) =>
					{
						self._treasureBox = new TreasureBoxLottery(l); //$NON-NLS-0$
						self._treasureBox
			.AddEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.OPEN_BOX,
									() =>
									{
										self._openBox();
									});
						self._treasureBox
			.AddEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.ON_TAP,
									() =>
									{
										self._showOpenEffect();
									});
						self._treasureBox.init((int)type);
					});

			_runeCandidate.setAlpha(0.0f);
			_runeCandidate.setVisible(true);
			// The candidates and the counter fade in together after a delay of 6 over 6 steps.
			_runeCandidate.AddTween().Delay(6).Alpha(1.0f).Duration(6).Start();

			_numBox.setAlpha(0.0f);
			_numBox.AddTween().Delay(6).Alpha(1.0f).Duration(6).Start();
		}

		void _showOpenEffect()
		{
			mc.AttachMovie(LINKAGE_EFFECT_OPEN, "effectOpen"); // $NON-NLS-0$
		}

		public void showResult()
		{
			// If no prize rune is found, the error is logged and the box stays on screen.
			RuneData prizeRune = _runeCandidate.OpenTreasureBox();
			if (prizeRune == null)
			{
				ErrorEngine.LogError("Prize rune not found.");
				return;
			}

			for (int i = 0, l = _runeDataArr.Length; i < l; i++)
			{
				if (_runeDataArr[i].isPrize)
				{
					prizeRuneIndex = i;
					break;
				}
			}

			bool isEnableLotteryByOrb = AnimalMain.Instance.UserData.CanLotteryOrb();
			bool isEnoughOrb = false;
			int logic;
			// A logic value of 0 or less counts as enough currency. The same out variable is
			// reused for the crystal cost.
			int priceOrbNum = AnimalMain.Instance.UserData.GetTreasureLotteryCostByOrb(out logic);
			if (logic <= 0)
			{
				isEnoughOrb = true;
			}

			bool isEnoughCrystal = false;
			int priceCrystalNum = AnimalMain.Instance.UserData.GetTreasureLotteryCostByCrystal(out logic);
			if (logic <= 0)
			{
				isEnoughCrystal = true;
			}

			// The box is removed before the result view is attached in the same "target" movie.
			_removeTreasureBox();

			Movie mcs = _target;

			TreasureLottery self = this;
			mcs.AttachMovie(LINKAGE_RESULT, "result", -1, false, null, (l) =>
					{
						self._resultView = new ResultViewLottery(l); //$NON-NLS-0$
						self._resultView
			.AddEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_GET,
									() =>
									{
										_hideResultEffect();
										self._runeGet();
									});
						self._resultView
			.AddEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_GETANDNEXT,
									() =>
									{
										_hideResultEffect();
										self._runeGetAndNext();
									});
						self._resultView
			.AddEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_INFO,
									() =>
									{
										self._showRuneInfoResult(prizeRuneIndex);
									});
						self._resultView
			.AddEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_LOTTERY_CRYSTAL,
									() =>
									{
										self._lotteryCrystal();
									});
						self._resultView
			.AddEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_LOTTERY_ORB,
									() =>
									{
										self._lotteryOrb();
									});
						self._resultView
			.init(prizeRune.getName(),
									prizeRune.getJName(),
									prizeRune.getRareName(),
									prizeRune.getEffects(),
									_treasureNum,
									priceCrystalNum,
									isEnoughCrystal,
									isEnableLotteryByOrb,
									priceOrbNum,
									isEnoughOrb,
									CanLottery());
						// The effect starts after init, and viewingResult is set last, which lets
						// the repeating callback begin attaching effects.
						showResultEffect((RuneRarity)prizeRune.getRare());
						viewingResult = true;
					}, null, null, (_) =>
            {
                // Cycles through effect variants at most once per second. showResultEffect
                // attached variant 0 and set the counter to 1, so later attachments go 1, 2, 0, 1,
                // and each one replaces the instance of the same name.
                if (viewingResult && this.updateEffectLink != string.Empty)
                {
                	float currentTime = Time.time;
                    if(currentTime - prevInstanceTime >= INSTANCE_TIME)
					{
						prevInstanceTime = currentTime;
						mc.AttachMovie(this.updateEffectLink + this.effectCounter.ToString(), "effectResult" + this.effectCounter.ToString()); // $NON-NLS-0$
                        this.effectCounter++;
                        if (this.effectCounter >= EFFECT_COUNTER_MAX)
                        {
                            this.effectCounter = 0;
                        }
					}
                }
            }
			);
		}

		public void showResultEffect(RuneRarity rarity)
		{
			// The open effect from the tap is replaced by the result effects.
			if (mc["effectOpen"] != null) // $NON-NLS-0$
			{
				mc.DetachMovie("effectOpen"); // $NON-NLS-0$
			}

			mc.AttachMovie(LINKAGE_EFFECT_PARTICLE, "effectParticle"); // $NON-NLS-0$

            // Seeds the timer so the next variant is attached one INSTANCE_TIME after variant 0.
            this.prevInstanceTime = Time.time;
			switch (rarity)
			{
				case RuneRarity.High:
				case RuneRarity.HighPlus:
					this.updateEffectLink = LINKAGE_EFFECT_NORMAL_BASE;
					findGameObjectName = LOOP_EFFECT_NORMAL;
					mc.AttachMovie(LINKAGE_EFFECT_NORMAL0, "effectResult0"); // $NON-NLS-0$
					this.effectCounter = 1;
					break;
				case RuneRarity.Master:
				case RuneRarity.MasterPlus:
					this.updateEffectLink = LINKAGE_EFFECT_RARE_BASE;
					findGameObjectName = LOOP_EFFECT_RARE;
					mc.AttachMovie(LINKAGE_EFFECT_RARE0, "effectResult0"); // $NON-NLS-0$
					this.effectCounter = 1;
					break;
				// Other rarities get only the particle effect, because updateEffectLink and
				// findGameObjectName stay as they were.
				default:
					break;
			}
		}

		/// <summary>
		/// Does nothing for null. Otherwise it deactivates the object, then destroys its
		/// LwfUIEffect only if that effect is still alive.
		/// </summary>
		void DestroyUIEffect(GameObject game)
		{
			if( game != null )
			{
				game.SetActive(false);
				LwfUIEffect lwfEffect = game.GetComponent<LwfUIEffect>();
				if (lwfEffect != null && lwfEffect.Alive)
				{
					lwfEffect.Destroy();
				}
			}
		}

		private void _hideResultEffect()
		{
			// Flags are reset first so the repeating callback stops attaching while effects are
			// being removed.
			viewingResult = false;
			updateEffectLink = string.Empty;
			effectCounter = 0;
			DestroyUIEffect(GameObject.Find(GAME_OBJECT_NAME_CMN));

			if (mc["effectParticle"] != null) // $NON-NLS-0$
			{
				DestroyUIEffect(GameObject.Find(GAME_OBJECT_NAME_PARTICLE));
				mc.DetachMovie("effectParticle"); // $NON-NLS-0$
			}

			// Each occupied slot searches the same GameObject name again. GameObject.Find only
			// returns active objects, and DestroyUIEffect deactivates what it finds, so each pass
			// reaches a further instance.
			for (int i = 0; i < EFFECT_COUNTER_MAX; i++)
			{
				if (mc["effectResult" + i.ToString()] != null) // $NON-NLS-0$
				{
					if(findGameObjectName != string.Empty)
					{
						DestroyUIEffect(GameObject.Find(findGameObjectName));
					}
					mc.DetachMovie("effectResult" + i.ToString()); // $NON-NLS-0$
				}
			}
			findGameObjectName = string.Empty;
		}

		/// <summary>
		/// True when at least one candidate is neither the prize nor settled. An empty list gives
		/// false.
		/// </summary>
		bool CanLottery()
		{
			foreach (TreasureRuneData data in _runeDataArr)
			{
				if (!data.isPrize && !data.isSettled)
				{
					return true;
				}
			}

			return false;
		}

		// 抽出し直し時 新しくデータ受け取る
		// 宝箱完成
		// 宝箱が出てる状態
		public void retryLottery(TreasureQueue.BoxType type, ListEx<TreasureRuneData> runeDataArr)
		{
			// 結果画面消す
			_removeResultView();

			// The box count and counter are left unchanged. Only the candidates are replaced and
			// faded in again.
			_runeDataArr = runeDataArr;

			_runeCandidate.init(_runeDataArr);
			_runeCandidate.setAlpha(0.0f);
			_runeCandidate.setVisible(true);
			_runeCandidate.AddTween().Delay(6).Alpha(1.0f).Duration(6).Start();

			Movie mcs = _target;

			TreasureLottery self = this;
			mcs.AttachMovie(LINKAGE_TREASUREBOX, "treasureBox", -1, false, null, (l) =>
			{
				self._treasureBox = new TreasureBoxLottery(l); //$NON-NLS-0$
				self._treasureBox
	.AddEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.OPEN_BOX,
							() =>
							{
								self._openBox();
							});
				self._treasureBox
	.AddEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.ON_TAP,
							() =>
							{
								self._showOpenEffect();
							});
				// Starts the box through retryLottery, not init.
				self._treasureBox.retryLottery((int)type);
			});
		}

		// 次の宝箱
		// 数換わる
		// 次の宝箱出てくる
		// 結果消す
		public void nextTreasure(TreasureQueue.BoxType type, ListEx<TreasureRuneData> runeDataArr)
		{
			// Also stops result effects, then refreshes the counter exactly as init does.
			_removeResultView();

			_treasureNum = AnimalMain.Instance.UserData.GetRemainTreasureBox() - 1;
			_numBox.setNum(_treasureNum);

			// Hidden before init so the new candidates appear only through the fade-in below.
			_runeCandidate.setVisible(false);

			// 値再セット
			_runeDataArr = runeDataArr;
			_runeCandidate.init(_runeDataArr);

			Movie mcs = _target;

			TreasureLottery self = this;
			mcs.AttachMovie(LINKAGE_TREASUREBOX, "treasureBox", -1, false, null, (l) =>
			{
				self._treasureBox = new TreasureBoxLottery(l); //$NON-NLS-0$
				self._treasureBox
	.AddEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.OPEN_BOX,
							() =>
							{
								self._openBox();
							});
				self._treasureBox
	.AddEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.ON_TAP,
							() =>
							{
								self._showOpenEffect();
							});
				self._treasureBox.init((int)type);
			});

			_runeCandidate.setAlpha(0.0f);
			_runeCandidate.setVisible(true);
			_runeCandidate.AddTween().Delay(6).Alpha(1.0f).Duration(6).Start();
		}

		public void EnableLotteryOrbButton()
		{
			// Does nothing when no result view is attached.
			if (_resultView != null)
			{
				_resultView.EnableLotteryOrbButton();
			}
		}

		public void DisableLotteryOrbButton()
		{
			if (_resultView != null)
			{
				_resultView.DisableLotteryOrbButton();
			}
		}

		public void EnableLotteryCrystalButton()
		{
			if (_resultView != null)
			{
				_resultView.EnableLotteryCrystalButton();
			}
		}

		public void DisableLotteryCrystalButton()
		{
			if (_resultView != null)
			{
				_resultView.DisableLotteryCrystalButton();
			}
		}

		private void _showRuneInfo(int index)
		{
			string s = _runeCandidate.getRuneName();
			// Payload is the event name, the current candidate list, and the tapped index.
			DispatchEventE(new object[]{Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.SHOW_RUNE_INFO, _runeDataArr, index});
		}

		private void _openBox()
		{
			DispatchE(Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.OPEN_TREASURE_BOX);
		}

		private void _runeGet()
		{
			DispatchE(Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.RUNE_GET);
		}

		private void _runeGetAndNext()
		{
			DispatchE(Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.RUNE_GET_AND_NEXT);
		}

		private void _lotteryCrystal()
		{
			DispatchE(Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.LOTTERY_CRYSTAL);
		}

		private void _lotteryOrb()
		{
			DispatchE(Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.LOTTERY_ORB);
		}

		private void _showRuneInfoResult(int index)
		{
			// Same payload as _showRuneInfo. showResult passes prizeRuneIndex as the index.
			DispatchEventE(new object[]{Jalsato.Service.Susanoo.Ui.TreasureLotteryEvent.SHOW_RUNE_INFO, _runeDataArr, index});
		}

		private void _removeTreasureBox()
		{
			// Nulling the field makes repeated calls do nothing.
			if (_treasureBox != null)
			{
				_treasureBox.ClearEH(Jalsato.Service.Susanoo.Ui.TreasureBoxLottery.OPEN_BOX);
				_treasureBox.finalize();

				_target.DetachMovie("treasureBox");

				_treasureBox = null;
			}
		}

		private void _removeResultView()
		{
			_hideResultEffect();
			// Handlers are cleared before finalize and detach, so presses during teardown dispatch
			// nothing.
			if (_resultView != null)
			{
				_resultView.ClearEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_GET);
				_resultView.ClearEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_GETANDNEXT);
				_resultView.ClearEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_INFO);
				_resultView.ClearEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_LOTTERY_CRYSTAL);
				_resultView.ClearEH(Jalsato.Service.Susanoo.Ui.ResultViewLottery.PRESS_LOTTERY_ORB);
				_resultView.finalize();

				_target.DetachMovie("result");

				_resultView = null;
			}
		}

		public override void finalize()
		{
			// The result view and the box go first, because their removal also tears down effects.
			// The candidates and the title come after.
			_removeResultView();
			_removeTreasureBox();

			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO0);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO1);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO2);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO3);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO4);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO5);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO6);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO7);
			_runeCandidate.ClearEH(RuneCandidate.PRESS_INFO8);
			_runeCandidate.finalize();
			_runeCandidate = null;

			_title.Stop();
			_title = null;

			base.finalize();
		}

		/// <summary>
		/// Destroys the Unity effect objects only. It does not detach the LWF effect movies or
		/// reset the attachment flags, unlike _hideResultEffect.
		/// </summary>
		public void DestroyAllEffect()
		{
			DestroyUIEffect(GameObject.Find(GAME_OBJECT_NAME_CMN));
			DestroyUIEffect(GameObject.Find(GAME_OBJECT_NAME_PARTICLE));
			if (findGameObjectName != string.Empty)
			{
				DestroyUIEffect(GameObject.Find(findGameObjectName));
			}
		}
	}
}
