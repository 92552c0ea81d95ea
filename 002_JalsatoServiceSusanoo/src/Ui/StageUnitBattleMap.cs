/*
 * Builds the stage units on the battle map and the stage detail panel. StageUnitBattleMap is
 * filled by init with texts, rune marks, the damage gauge, rewards, and a castle, wreck or
 * dark-lord icon chosen from the clear state. show slides it in from the right, and _showInfo then
 * fades in its info panel, clear mark, chain and tap text. GaugeDamageStageUnit,
 * RestoreViewStageUnit and RuneGetViewStageUnit are the sub-views it creates and finalizes.
 * BattleMapDetail reuses the gauge and price views, builds a rune scroll once its LWF is attached,
 * and dispatches payloads whose keys match BattleMapDetailEvent.
 */
using TweenLWF;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// ステージのユニット
	/// </summary>
	class StageUnitBattleMap : ViewBase
	{


        /// <summary>
        /// ボタンMC
        /// </summary>
        private Movie _btnMc;

        /// <summary>
        /// ボタン
        /// </summary>
        private Button _btn;

        /// <summary>
        /// ボタンMC情報
        /// </summary>
		private Movie _btnMcInfo;

        /// <summary>
        /// ボタン情報
        /// </summary>
		private Button _btnInfo;

        /// <summary>
        /// ボタンMC情報
        /// </summary>
		private Movie _btnInfoMc;

        /// <summary>
        /// タップテキスト
        /// </summary>
		private Movie _txtTap;

        /// <summary>
        /// ルーンゲットビュー
        /// </summary>
		private RuneGetViewStageUnit _runeGetView;

        /// <summary>
        /// ゲージダメージ
        /// </summary>
		private GaugeDamageStageUnit _gaugeDamage;

        /// <summary>
        /// ダメージビュー
        /// </summary>
		private Movie _damageView;

        /// <summary>
        /// オーブ数
        /// </summary>
		private NumPrice _numOrb;

        /// <summary>
        /// マテリア数
        /// </summary>
		private NumPrice _numMateria;

        /// <summary>
        /// クリア済みMC
        /// </summary>
		private Movie _clearMc;

        /// <summary>
        /// 新しいMC
        /// </summary>
		private Movie _newMc;

		/// <summary>
		/// ターゲット復元
		/// </summary>
		private Movie _targetRestore;
		/// <summary>
		/// Created in the attach callback of restoreTimeCount; null before that callback and after
		/// hideRestoreView.
		/// </summary>
		private RestoreViewStageUnit _restoreView;

        /// <summary>
        /// ターゲット
        /// </summary>
		private Movie _target;

        /// <summary>
        /// 鎖
        /// </summary>
		private Movie _chain;

        /// <summary>
        /// 岩
        /// </summary>
		private Movie _rock;

        /// <summary>
        /// ターゲット暗黒魔王
        /// </summary>
		private Movie _targetDarkLord;

        /// <summary>
        /// 未開放かどうか
        /// </summary>
		private bool _isYet;

        /// <summary>
        /// ステージ数
        /// </summary>
		private int _stageNum;

        /// <summary>
        /// ステージId
        /// </summary>
		private uint _stageId;

		/// <summary>
		/// Panel that holds the name, rune marks, damage, rewards, new mark and info button. init
		/// hides it and _showInfo fades it in.
		/// </summary>
		private Movie _infoMc;

		/// <summary>
		/// The restore view is attached under _targetRestore as "restore". The wreck (cleared
		/// stage) or castle (uncleared stage) is attached under _target as "obj". The clear effect
		/// is attached on mc as "effect". finalize detaches these by the same names.
		/// </summary>
		private string LINKAGE_RESTORE = "_battleMap__stageView__unit_restoreView";
		private string LINKAGE_WRECK = "_battleMap__stageView__unit_wreck";
		private string LINKAGE_CASTLE = "_battleMap__stageView__unit_castle";

		private string LINKAGE_EFFECT_STAGE_CLEAR = "_battleMap__effect_effectStageClear";

		/// <summary>
		/// The info button and most counters are looked up inside _infoMc rather than mc, so their
		/// x and y are relative to that panel.
		/// </summary>
		public StageUnitBattleMap (Movie mc) : base(mc)
		{
			_infoMc = this.mc.SearchMovieInstance ("infoMc", true);
			_btnMc = this.mc.SearchMovieInstance ("btnMc", true);
			_btn = ButtonSearcher.search(_btnMc, "btn");
			_btnMcInfo = _infoMc.SearchMovieInstance ("btnMcInfo", true);
			_btnInfo = ButtonSearcher.search (_btnMcInfo, "btn");
			_btnInfoMc = _infoMc.SearchMovieInstance ("btnInfoMc", true);
			_txtTap = this.mc.SearchMovieInstance ("txtTap", true);
			_runeGetView = new RuneGetViewStageUnit (
				_infoMc.SearchMovieInstance ("runeGetView", true));
			_gaugeDamage = new GaugeDamageStageUnit (
				_infoMc.SearchMovieInstance ("gaugeDamage", true));
			_damageView = _infoMc.SearchMovieInstance ("damageView", true);
			_numOrb = new NumPrice (
				_infoMc.SearchMovieInstance ("numOrb", true));
			_numMateria = new NumPrice (
				_infoMc.SearchMovieInstance ("numMateria", true));
			_clearMc = this.mc.SearchMovieInstance ("clearMc", true);
			_target = this.mc.SearchMovieInstance ("target", true);
			_chain = this.mc.SearchMovieInstance ("chain", true);
			_rock = this.mc.SearchMovieInstance ("rock", true);
			_targetRestore = this.mc.SearchMovieInstance ("targetRestore", true);
			_newMc = _infoMc.SearchMovieInstance ("newMc", true);
			_targetDarkLord = this.mc.SearchMovieInstance ("targetDarkLord", true);
		}

		/// <summary>
		/// 初期化する
		/// </summary>
		public void init (uint stageId,
		                  int stageNum,
		                  string stageName,
		                  bool isYet,
		                  bool isNew,
		                  bool isClear,
		                  bool isDarkLord,
		                  bool isLastStage,
		                  int damageNum,
		                  int damageLv,
		                  int materiaNum,
		                  int orbNum,
		                  int numGetRune,
		                  int numAllRune,
		                  string darkLordName = null)
		{
			_stageId = stageId;
			_stageNum = stageNum;

			_infoMc.SetText ("txtStageName", stageName);
			_isYet = isYet;
			// The tap text exists only for opened stages and starts at alpha 0 until _showInfo
			// fades it in.
			_txtTap.Visible = !isYet;
			_txtTap.alpha = 0.0f;
			_runeGetView.init (numGetRune, numAllRune);
			_gaugeDamage.init (damageNum);
			// damageLv is used directly as a frame number of the damage image.
			_damageView.GotoAndStop (damageLv);
			_numMateria.setIcon ("materia");
			_numMateria.setNum (materiaNum);
			_numOrb.setIcon ("orb");
			_numOrb.setNum (orbNum);
			_chain.Visible = false;
			_chain.GotoAndStop (1);
			// Cleared stages show the clear mark plus a wreck or dark-lord icon, with the chain
			// shown unless this is the last stage. For dark-lord stages the clear mark is moved 44
			// up from its current y.
			if (isClear) {
				_clearMc.Visible = true;
				if (isDarkLord) {
                    _attachLWF(_targetDarkLord, 
						"icon_all_shade." + darkLordName, 
						"darklord",
						null,
						false
					);
				} else {
					_target.AttachMovie (
						LINKAGE_WRECK,
						"obj",
						-1,
						false);
				}
				if (isLastStage) {
					_chain.Visible = false;
				} else {
					_chain.Visible = true;
				}
				if (isDarkLord) {
					_clearMc.y -= 44;
				}
			} else {
				_clearMc.Visible = false;
				_chain.Visible = false;
				if (isDarkLord) {
                    _attachLWF(_targetDarkLord, 
						"icon_all_shade." + darkLordName, 
						"darklord",
						null,
						false
					);
				} else {
					// The castle's frame can only be set once the attached movie exists, so the
					// callback picks "disable" for unopened stages and "enable" otherwise.
					_target.AttachMovie (
						LINKAGE_CASTLE,
						"obj",
						-1,
						false,
						null,
						a => {
							Movie b = a;
							if (isYet) {
								b.GotoAndStop ("disable");
							} else {
								b.GotoAndStop ("enable");
							} 
						});
				}
			}
			if (isYet) {
				_rock.GotoAndStop ("disable");
			} else {
				_rock.GotoAndStop ("enable");
			}
			// The clear mark and the info panel start hidden even for cleared stages; show leads
			// to _showInfo, which reveals them.
			_clearMc.alpha = 0.0f;
			_infoMc.Visible = false;
			setNew (isNew);
			_btnInfoMc.GotoAndStop ("def"); // release の間違いではありません
		}

		/// <summary>
		/// Starts the unit one width to the right of its goal and tweens x to goalX over 8 with
		/// cubic ease-out, staggered by stageNum * 4. For example, goalX 100, width 640 and
		/// stageNum 2 give a start of 740, a wait of 8, then a slide to 100. When the slide ends,
		/// _showInfo runs.
		/// </summary>
		public void show (float goalX, float width, bool isLastStage)
		{
			StageUnitBattleMap self = this;
			mc.x = width + goalX;
			TweenLWF
				.LWFTween
				.AddTween (mc)
				.Delay (_stageNum * 4)
				.X (goalX)
				.Duration (8)
				.SetEasing (TweenLWF.Tween.Easing.Cubic.Out)
				.OnComplete (__ => self._showInfo(isLastStage))
				.Start ();
		}

		/// <summary>
		/// _clearMc.Visible, set by init, serves as the cleared flag here. The chain restarts from
		/// frame 1 and stays hidden on the last stage. The clear-mark and tap-text fades run for
		/// every stage, but uncleared or unopened stages keep those movies invisible.
		/// </summary>
		private void _showInfo (bool isLastStage)
		{
			_infoMc.alpha = 0.0f;
			_infoMc.Visible = true;
			TweenLWF
				.LWFTween
				.AddTween (_infoMc)
				.Alpha (1.0f)
				.Duration (6)
				.Start ();
			if (_clearMc.Visible) {
				_chain.GotoAndPlay (1);
				if (isLastStage) {
					_chain.Visible = false;
				} else {
					_chain.Visible = true;
				}
			}

			TweenLWF
				.LWFTween
				.AddTween (_clearMc)
				.Alpha (1.0f)
				.Duration (5)
				.Start ();
			
			TweenLWF
				.LWFTween
					.AddTween (_txtTap)
					.Delay (0)
					.Alpha (1.0f)
					.Duration (5)
					.Start ();
		}

		/// <summary>
		/// New表示を設定する
		/// </summary>
		public void setNew (bool isNew)
		{
			_newMc.Visible = isNew;
		}

		/// <summary>
		/// 探索時間を表示する
		/// </summary>
		public void restoreTimeCount (int nowHPNum, int maxHPNum, int restoreTime)
		{
			StageUnitBattleMap self = this;
			// The first call attaches the restore view and fills it in the callback; later calls
			// update the existing view.
			if (_restoreView == null) {
				_targetRestore.AttachMovie (
					LINKAGE_RESTORE,
					"restore",
					-1,
					false,
					null,
					a => {
						self._restoreView = new RestoreViewStageUnit (a);
						self._restoreView.setHPAndTime (nowHPNum, maxHPNum, restoreTime);
					});
			} else {
				_restoreView.setHPAndTime (nowHPNum, maxHPNum, restoreTime);
			}
		}

		/// <summary>
		/// 探索時間を非表示にする
		/// </summary>
		public void hideRestoreView ()
		{
			// Does nothing when no view is attached, so finalize can call it unconditionally.
			if (_restoreView != null) {
				_restoreView.finalize ();
				_targetRestore.DetachMovie ("restore");
				_restoreView = null;
			}
		}

		/// <summary>
		/// A zero-delay tween postpones the attach to its completion callback. There the effect is
		/// placed at the clear mark's current x and y.
		/// </summary>
		public void showEffectStageClear ()
		{
			TweenLWF
				.LWFTween
				.AddTween (mc)
				.Delay (0)
				.OnComplete (__ => {
				StageUnitBattleMap self = this;
				mc.AttachMovie (
					LINKAGE_EFFECT_STAGE_CLEAR,
					"effect",
					-1,
					false,
					null,
					a => {
						Movie x = a;
						x.x = self._clearMc.x;
						x.y = self._clearMc.y;
					});
			})
				.Start ();
		}

		#region インフォボタン

		public void pressInfo ()
		{
			_btnInfoMc.GotoAndStop ("press");
		}

		public void releaseInfo ()
		{
			_btnInfoMc.GotoAndStop ("release");
		}

		#endregion

		public bool getIsYet ()
		{
			return _isYet;
		}

		public int getStageNum ()
		{
			return _stageNum;
		}

		public uint getStageId ()
		{
			return _stageId;
		}

		/// <summary>
		/// Builds the button's rectangle in the parent's coordinates: the unit's position plus the
		/// button movie's offset, extended by the button's size times its scale. For example, mc.x
		/// 100, _btnMc.x 20, width 50 and scaleX 2 give x0 120 and x1 220. SizeData takes x0, x1,
		/// y0, y1 in that order.
		/// </summary>
		public SizeData getSizeBtn ()
		{
			var x0 = mc.x + _btnMc.x;
			var x1 = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
			var y0 = mc.y + _btnMc.y;
			var y1 = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
			var sizeData = new SizeData (x0, x1, y0, y1);
			return sizeData;
		}

		public SizeData getSizeBtnInfo ()
		{
			// The same calculation as getSizeBtn, using the info button movie and its scale.
			var x0 = mc.x + _btnMcInfo.x;
			var x1 = mc.x + _btnMcInfo.x + _btnInfo.width * _btnMcInfo.scaleX;
			var y0 = mc.y + _btnMcInfo.y;
			var y1 = mc.y + _btnMcInfo.y + _btnInfo.height * _btnMcInfo.scaleY;
			var sizeData = new SizeData (x0, x1, y0, y1);
			return sizeData;
		}

		public override void finalize ()
		{
			// "obj" is detached only if init attached a wreck or castle; dark-lord stages use
			// _targetDarkLord instead.
			if (_target["obj"] != null) {
				_target.DetachMovie ("obj");
			}

			_btn = null;
			_btnInfo = null;
			_btnInfoMc.Stop ();
			_btnInfoMc = null;
			_btnMc = null;
			_btnMcInfo = null;
			_chain = null;
			_clearMc = null;
			_damageView.Stop ();
			_damageView = null;
			_gaugeDamage.finalize ();
			_gaugeDamage = null;
			_numMateria.finalize ();
			_numMateria = null;
			_numOrb.finalize ();
			_numOrb = null;
			_rock.Stop ();
			_rock = null;
			_runeGetView.finalize ();
			_runeGetView = null;
			_target = null;
			_txtTap = null;
			hideRestoreView ();
			_targetRestore = null;
			_newMc = null;
			if (_targetDarkLord != null) {
				_targetDarkLord.DetachLWFObject ("darklord");
			}
			if (mc["effect"] != null) {
				mc.DetachMovie ("effect");
			}
			_targetDarkLord = null;
			_infoMc = null;
			base.finalize ();
		}
	}

	/// <summary>
	/// Shows damageNum both as a number and as a gauge filled out of 100. For example, 40 shows
	/// "40" and a bar at 40 of 100.
	/// </summary>
	class GaugeDamageStageUnit : ViewBase
	{
		private NumDigit3 _numPercent;
		private GaugeBarNoTexture _gaugeBar;

		public GaugeDamageStageUnit (Movie mc) : base(mc)
		{
			_numPercent = new NumDigit3 (this.mc.SearchMovieInstance ("numPercent", true));
			_gaugeBar = new GaugeBarNoTexture (this.mc.SearchMovieInstance ("gaugeBar", true));
		}

		public void init (int damageNum)
		{
			_numPercent.setNum (damageNum);
			_gaugeBar.setParam (damageNum, 100.0f);
		}

		public override void finalize ()
		{
			_numPercent.finalize();
			_numPercent = null;
			_gaugeBar.finalize();
			_gaugeBar = null;
			base.finalize ();
		}
	}

	class RestoreViewStageUnit : ViewBase
	{
		private RestTimeView _restTimeView;
		private NumDigit8 _numHP;
		private GaugeBarNoTexture _gaugeBar;

		public RestoreViewStageUnit (Movie mc) : base(mc)
		{
			_gaugeBar = new GaugeBarNoTexture (this.mc.SearchMovieInstance ("gaugebar", true));
			_numHP = new NumDigit8 (this.mc.SearchMovieInstance ("numHP", true));
			_restTimeView = new RestTimeView (this.mc.SearchMovieInstance ("restTimeView", true), false);
		}
		/// <summary>
		/// HP fills the gauge as nowHPNum of maxHPNum, and the same HP value is printed as a number
		/// next to the remaining time.
		/// </summary>
		public void setHPAndTime(int nowHPNum, int maxHPNum, int restTime) {
			_gaugeBar.setParam(nowHPNum, maxHPNum);
			_numHP.setNum(nowHPNum);
			_restTimeView.timeCount(restTime, true);
		}

		public override void finalize()
		{
			_gaugeBar.finalize();
			_gaugeBar = null;
			_numHP.finalize();
			_numHP = null;
			_restTimeView.finalize();
			_restTimeView = null;
		}
	}

	class RuneGetViewStageUnit : ViewBase
	{
		private Movie _unit1;
		private Movie _unit2;
		private Movie _unit3;
		private Movie _unit4;
		private Movie _unit5;
		private Movie _unit6;
		private Movie _unit7;
		private Movie _unit8;
		private Movie _unit9;
		private Movie _unit10;
		private ListEx<Movie> _unitArr;

		public RuneGetViewStageUnit (Movie mc) : base(mc)
		{
			_unit1 = this.mc.SearchMovieInstance ("unit1", true);
			_unit2 = this.mc.SearchMovieInstance ("unit2", true);
			_unit3 = this.mc.SearchMovieInstance ("unit3", true);
			_unit4 = this.mc.SearchMovieInstance ("unit4", true);
			_unit5 = this.mc.SearchMovieInstance ("unit5", true);
			_unit6 = this.mc.SearchMovieInstance ("unit6", true);
			_unit7 = this.mc.SearchMovieInstance ("unit7", true);
			_unit8 = this.mc.SearchMovieInstance ("unit8", true);
			_unit9 = this.mc.SearchMovieInstance ("unit9", true);
			_unit10 = this.mc.SearchMovieInstance ("unit10", true);
			// The list order fixes which slot is rune 1 through rune 10; init indexes into it by
			// position.
			_unitArr = new ListEx<Movie> () {
				_unit1, _unit2, _unit3, _unit4, _unit5, _unit6, _unit7, _unit8, _unit9, _unit10,
			};
		}

		/// <summary>
		/// The first numAllRune of the ten slots are shown, and of those the first numGetRune show
		/// "get". For example, numGetRune 2 and numAllRune 4 give slots 1–2 "get", slots 3–4 "yet",
		/// and slots 5–10 stopped and hidden. Counts above ten show all ten slots, and zero hides
		/// them all.
		/// </summary>
		public void init (int numGetRune, int numAllRune)
		{
			int length = _unitArr.Length;
			for (int i = 0; i < length; i++) {
				Movie m = _unitArr [i];
				if (i < numAllRune) {
					m.Visible = true;
					if (i < numGetRune) {
						m.GotoAndStop ("get");
					} else {
						m.GotoAndStop ("yet");
					}
				} else {
					m.Stop ();
					m.Visible = false;
				}
			}
		}

		public override void finalize()
		{
			int length = _unitArr.Length;
			for (int i = 0; i < length; i++) {
				Movie m = _unitArr [i];
				m.Stop ();
				m = null;
			}
			base.finalize ();
		}
	}

	#region 詳細ボタン

	/// <summary>
	/// Detail panel for one stage. init fills it from a ShowStageData. The setHp, setRestTime and
	/// updateDarkLordInfo methods refresh the dark-lord gauge and timer afterwards.
	/// </summary>
	class BattleMapDetail : ViewBase
	{
		private SubButton _btnBattleMapStart;

		private GaugeDamageStageUnit _gaugeDamage;

		private NumPrice _numOrb;

		private NumPrice _numMateria;

		private Movie _targetRuneScroll;

		private RestTimeView _restTime;

		private BattleMapDetailRuneScroll _runeScroll;

		private BattleMapDetailGaugebar _gaugeHp;

		private Movie _targetDarklord;

		private uint _areaId;

		private uint _stageId;

		private ListEx<StageRuneData> _runeDataArr;

		private bool _isTablet;

		private float _width;

		private float _height;

		private Movie _damageImage;

		public BattleMapDetail (Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnBattleMapStart = new SubButton (this.mc.SearchMovieInstance ("btnBattleStart", true));
			_gaugeDamage = new GaugeDamageStageUnit (this.mc.SearchMovieInstance ("gaugeDamage", true));
			_numOrb = new NumPrice (this.mc.SearchMovieInstance ("numOrb", true));
			_numMateria = new NumPrice (this.mc.SearchMovieInstance ("numMateria", true));
			_targetRuneScroll = this.mc.SearchMovieInstance ("targetRuneScroll", true);
			_gaugeHp = new BattleMapDetailGaugebar (this.mc.SearchMovieInstance ("gaugeHp", true));
			_restTime = new RestTimeView (this.mc.SearchMovieInstance ("restTime", true), false);
			_targetDarklord = this.mc.SearchMovieInstance ("targetDarklord", true);
			_damageImage = this.mc.SearchMovieInstance ("damageImage", true);
			_isTablet = isTablet;
			_width = width;
			_height = height;
		}

		public void init (ShowStageData stageData, bool showBattleStartButton = true)
		{
			// The rune entries are copied into new StageRuneData objects, which are handed to the
			// rune scroll when it is built.
			_runeDataArr = new ListEx<StageRuneData> ();
			int length = stageData.RuneDataArr.Length; 
			for (int i = 0; i < length; i++) {
				_runeDataArr.Add (new StageRuneData (
					stageData.RuneDataArr [i].RuneData, 
					stageData.RuneDataArr [i].MasterTreasurePrizeId, 
					stageData.RuneDataArr [i].IsObtained));
			}
			BattleMapDetail self = this;
			// The handler reads self._areaId and self._stageId when pressed, so it sends the ids
			// assigned further down in init.
			_btnBattleMapStart.AddEH (SubButton.PRESS, () => {
				DispatchEventE(new object[] {
					"START_BATTLE_BATTLEMAPDETAIL",
					self._areaId,
					self._stageId
				});
			});
			_btnBattleMapStart.init ();
			setTxt ("txtMapName", stageData.StageName);
			_gaugeDamage.init (stageData.Destroy);
			_damageImage.GotoAndStop (stageData.DestroyLv);
			_numMateria.setIcon ("materia");
			_numMateria.setNum ((int)stageData.Materia);
			_numOrb.setIcon ("orb");
			_numOrb.setNum ((int)stageData.Orb);
			_areaId = stageData.AreaId;
			_stageId = stageData.StageId;
			if (stageData.IsDarklord) {
				// A dark-lord stage needs at least one entry in DarklordDataArr; only the first is
				// shown. Its Name also selects the shaded icon symbol "icon_all_shade.<Name>".
				var darklordData = stageData.DarklordDataArr [0];
				mc.GotoAndStop ("darklord");
				setTxt ("txtDarklordName", darklordData.JName);
				setTxt ("txtRewardName", darklordData.Reward);
				_restTime.timeCount (darklordData.RestTime, true);
				_gaugeHp.setGauge (darklordData.Hp, darklordData.MaxHp);
				_attachLWF (_targetDarklord, "icon_all_shade." + darklordData.Name, "darklord", null, false);
			} else {
				mc.GotoAndStop ("normal");
				// Normal stages hide the timer, the HP gauge and the dark-lord icon instead of
				// clearing them.
				_restTime.setVisible (false);
				_gaugeHp.setVisible (false);
				_targetDarklord.Visible = false;
			}

			// The callback runs _onAddRuneScroll, which wraps the child attached as
			// "battleMapDetailRuneScroll" and needs _runeDataArr, filled at the top of init.
			_attachLWF (_targetRuneScroll, "battleMapDetailRuneScroll", "battleMapDetailRuneScroll", () => {
				self._onAddRuneScroll ();
			}, false);
			// Without the start button it is both hidden and disabled, so it cannot dispatch
			// START_BATTLE.
			if (!showBattleStartButton) {
				_btnBattleMapStart.setVisible (false);
				_btnBattleMapStart.disable ();
			}
		}

		public uint getStageId ()
		{
			return _stageId;
		}

		public void setHp (int hp, int maxHp)
		{
			_gaugeHp.setGauge (hp, maxHp);
		}

		public void setRestTime (int time)
		{
			_restTime.timeCount (time, true);
		}

		public void updateDarkLordInfo(int hp, int maxHp, int time)
		{
			_gaugeHp.setGauge (hp, maxHp);
			_restTime.timeCount (time, true);
		}

		/// <summary>
		/// The scroll is given its origin as the panel position plus the target's offset. Its
		/// SHOW_INFO event is re-dispatched with the rune data of the scroll's current button, the
		/// whole rune list, and the area and stage ids.
		/// </summary>
		private void _onAddRuneScroll ()
		{
			BattleMapDetail self = this;
			_runeScroll = new BattleMapDetailRuneScroll (
				_targetRuneScroll ["battleMapDetailRuneScroll"],
				_width,
				_height,
				_isTablet);
			_runeScroll.init (_runeDataArr, mc.x + _targetRuneScroll.x, mc.y + _targetRuneScroll.y);
			_runeScroll.AddEH ( BattleMapDetailRuneScroll.SHOW_INFO, () => {
				self.DispatchEventE(new object[] {
					"SHOW_INFO__BATTLEMAPDETAIL",
					self._runeScroll._nowBtn.getRuneData(),
					self._runeScroll.runeList,
					self._areaId,
					self._stageId
				});
			});
		}

		public override void finalize()
		{
			_btnBattleMapStart.ClearEH ("START_BATTLE_BATTLEMAPDETAIL");
			_btnBattleMapStart.finalize ();
			_btnBattleMapStart = null;
			_gaugeDamage.finalize ();
			_gaugeDamage = null;
			_numOrb.finalize ();
			_numOrb = null;
			_numMateria.finalize ();
			_numMateria = null;
			_targetRuneScroll.DetachLWFObject ("battleMapDetailRuneScroll");
			_targetRuneScroll = null;
			_runeDataArr = null;
			_restTime.finalize ();
			_restTime = null;
			_gaugeHp.finalize ();
			_gaugeHp = null;
			_damageImage.Stop ();
			_damageImage = null;
			_targetDarklord.DetachLWFObject ("darklord");
			_targetDarklord = null;
			base.finalize ();
		}
	}

	/// <summary>
	/// These constants hold the same strings that BattleMapDetail dispatches as literals, so
	/// listeners can match on them.
	/// </summary>
	class BattleMapDetailEvent
	{
		public const string START_BATTLE = "START_BATTLE_BATTLEMAPDETAIL";
		public const string SHOW_INFO = "SHOW_INFO__BATTLEMAPDETAIL";
	}
	#endregion

}
