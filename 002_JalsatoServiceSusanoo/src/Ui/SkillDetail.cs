/*
 * Shows two side-by-side skill panels, left index 0 for aSkill and right index 1 for pSkill, each
 * a vertically scrollable pane with its own button, target movie, paper edge and explanation. A
 * press on a pane's button starts a swipe only when the content is too tall for the visible area.
 * The swipe first waits until the touch moves past ScreenParameters.DragStartThreshold or 0.3
 * seconds pass, then moves everything in the pane by the finger's y delta, clamped to the scroll
 * area. On release it keeps moving with a per-frame decaying speed. The touch timing and sample
 * fields are shared by both panes, while positions, speeds and flags are kept per pane index.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class SkillDetail : ViewBase
	{
		private ListEx<Movie> _targets = null;
		private Movie _scrollMaskSetLeft = null;
		private Movie _scrollMaskSetRight = null;
		private Movie _skillDetailBg = null;
		private Movie _skillImage = null;

		private int BTN_INDEX_LEFT = 0;
		private int BTN_INDEX_RIGHT = 1;
		private ListEx<Button> _btns = null;
		private ListEx<PaperEdgeRow> _paperEdges = null;
		private ListEx<ExplanationSkillDetail> _explanations = null;

		private int SKILL_INDEX_NAME = 0;
		private int SKILL_INDEX_EXPLANATION = 1;
		private int SKILL_INDEX_EFFECTS = 2;

		private string LINKAGE_SKILL_EXPLANATION = "_skillDetail_skillExplanation";

		private ListEx<float> _asEffectAreaHeights = null;
		/// <summary>
		/// Height given to each effect row; a pane's effect area is this times its effect count.
		/// </summary>
		private int EFFECT_HEIGHT = 66;
		private int AS_EFFECT_START_Y = 391;
		/// <summary>
		/// Scroll limits: a pane's top edge may not go below y 88, and its bottom edge may not rise
		/// above y 552.
		/// </summary>
		private int ROOL_AREA_UP_Y = 88;
		private int ROOL_AREA_BOTTOM_Y = 552;
		private int SKILL_EXPLANATION_SIZE = 145;
		private int SKILL_IMAGE_SIZE = 180;

		private float _firstX;
		private float _firstY;

		private ListEx<float> _beforeYs;
		private ListEx<float> _movePowers;
		private ListEx<bool> _isMustSwipes = null;
		private ListEx<bool> _anyPressed = null;
		private bool _isTablet;

		/// <summary>
		/// A non-zero _t0 marks the threshold phase of a press, during which nothing moves until
		/// the touch passes the drag threshold or 0.3 seconds pass. _t1 is the time of the last
		/// touch sample.
		/// </summary>
		private float _t0 = 0;
		private float _t1 = 0;
		/// <summary>
		/// The last two touch samples; _pY1 - _pY0 becomes the release speed in _endSwipe.
		/// </summary>
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;

		public SkillDetail(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._btns = new ListEx<Button> ();
			this._btns [BTN_INDEX_LEFT] = ButtonSearcher.search (this.mc, "btnLeft");
			this._btns [BTN_INDEX_RIGHT] = ButtonSearcher.search (this.mc, "btnRight");

			this._scrollMaskSetLeft = this.mc.SearchMovieInstance ("scrollMaskSetLeft");
			this._scrollMaskSetRight = this.mc.SearchMovieInstance ("scrollMaskSetRight");

			this._targets = new ListEx<Movie> ();
			this._targets [BTN_INDEX_LEFT] = this._scrollMaskSetLeft.SearchMovieInstance ("targetSkillExplanation");
			this._targets [BTN_INDEX_RIGHT] = this._scrollMaskSetRight.SearchMovieInstance ("targetSkillExplanation");

			this._paperEdges = new ListEx<PaperEdgeRow> ();
			this._paperEdges [BTN_INDEX_LEFT] = new PaperEdgeRow (this._scrollMaskSetLeft.SearchMovieInstance ("paperEdge"), new ListEx<float> { 155.4f, 177.4f, 155.4f, 177.4f }, new ListEx<float> { 177.4f, 155.4f, 177.4f, 155.4f }, 665.6f);
			this._paperEdges [BTN_INDEX_RIGHT] = new PaperEdgeRow (this._scrollMaskSetRight.SearchMovieInstance ("paperEdge"), new ListEx<float> { 155.4f, 177.4f, 155.4f, 177.4f }, new ListEx<float> { 177.4f, 155.4f, 177.4f, 155.4f }, 665.6f);

			this._skillDetailBg = this._scrollMaskSetLeft.SearchMovieInstance ("skill_detail_bg");
			this._skillImage = this._scrollMaskSetLeft.SearchMovieInstance ("targetImage");

			this._isTablet = isTablet;

			this._explanations = new ListEx<ExplanationSkillDetail> ();
			this._explanations [BTN_INDEX_LEFT] = new ExplanationSkillDetail (this._scrollMaskSetLeft.SearchMovieInstance ("skillExplanation"));
			this._explanations [BTN_INDEX_RIGHT] = new ExplanationSkillDetail (this._scrollMaskSetRight.SearchMovieInstance ("skillExplanation"));

			this._beforeYs = new ListEx<float> ();
			this._movePowers = new ListEx<float> ();

			//位置調整
			this.setX (this.getMcPoint ().x);
			this.setY (this.getMcPoint ().y);
		}

		/// <summary>
		/// Fixed position that the constructor moves this view to.
		/// </summary>
		public Point getMcPoint(){
			return new Point (-438, -256);
		}

		/// <summary>
		/// Must run before any swipe, because it creates the per-pane height, must-swipe and
		/// pressed lists that _initScrollMask and the swipe handlers index.
		/// </summary>
		public void init(string imageName, SkillDetailData aSkill, SkillDetailData pSkill)
		{
			var self = this;



			this._attachLWF (this._skillImage, "skillDetail." + imageName, "icon");
			this._asEffectAreaHeights = new ListEx<float> ();

			this._isMustSwipes = new ListEx<bool> ();
			this._anyPressed = new ListEx<bool> ();

			this.setTxt ("txtASkillName", aSkill.SkillNameStr);
			this._initScrollMask (BTN_INDEX_LEFT, aSkill);

			this.setTxt ("txtPSkillName", pSkill.SkillNameStr);
			this._initScrollMask (BTN_INDEX_RIGHT, pSkill);
		}

		/// <summary>
		/// A pane needs swiping when its bottom lies below 552. Example: target y 200 with 2
		/// effects gives 200 + 132 + 145 = 477, so no swipe; 5 effects give 200 + 330 + 145 = 675,
		/// so the pane scrolls.
		/// </summary>
		private void _initScrollMask (int btnIndex, SkillDetailData skill)
		{
			var effects = skill.SkillEffects;

			this._explanations [btnIndex].init (skill.SkillExplanationStr, effects, EFFECT_HEIGHT);
			var num = effects.Length;
			this._asEffectAreaHeights [btnIndex] = EFFECT_HEIGHT * num;


			if (this._getBottomY (btnIndex) > ROOL_AREA_BOTTOM_Y){
                this._isMustSwipes [btnIndex] = true;
			}else {
                this._isMustSwipes [btnIndex] = false;
			}
			this._setSwipe (btnIndex);

		}






		/// <summary>
		/// Resets a pane to idle by clearing all four handlers first, so handlers from an earlier
		/// swipe or coast cannot stack. It then either starts a swipe at once, when a press
		/// interrupts a coast, or waits for the next press.
		/// </summary>
		private void _setSwipe (int btnIndex, bool shouldStartSwipeImmeidately = false)
		{
			var self = this;

			this._anyPressed [btnIndex] = false;

			this._targets [btnIndex].ClearEH (LwfEvent.ENTER_FRAME);
			this._btns [btnIndex].ClearEH (LwfButtonEvent.PRESS);
			this._btns [btnIndex].ClearEH (LwfButtonEvent.RELEASE);
			this._btns [btnIndex].ClearEH (LwfButtonEvent.ROLL_OUT);

			if (shouldStartSwipeImmeidately)
			{
				self._startSwipe (btnIndex);
			}
			else
			{
				this._btns [btnIndex].AddEH (LwfButtonEvent.PRESS, () =>
				{
					self._startSwipe (btnIndex);
                    
                });
			}

		}

		/// <summary>
		/// A pane that needs no swipe ignores the press, and its PRESS handler stays in place.
		/// Otherwise the PRESS handler is swapped for release, roll-out and per-frame handlers, and
		/// both samples and _beforeYs start at the first touch.
		/// </summary>
		private void _startSwipe (int btnIndex)
		{
			this.initTouchScale ();

			if (this._isMustSwipes [btnIndex])
			{
				this._btns [btnIndex].ClearEH (LwfButtonEvent.PRESS);

				//触り始めた最初の場所
				this._firstX = this.touchX;
				this._firstY = this.touchY;
                this._t0 = this._t1 = Time.time;
                this._pX0 = this._pX1 = this._firstX;
                this._pY0 = this._pY1 = this._firstY;

				this._beforeYs [btnIndex] = this._firstY;

				var self = this;

				this._btns [btnIndex].AddEH (LwfButtonEvent.RELEASE, () =>
				{
					self._endSwipe (btnIndex);
                  
                });
				this._btns [btnIndex].AddEH (LwfButtonEvent.ROLL_OUT, () =>
				{
					self._endSwipe (btnIndex);
				});

				this._targets [btnIndex].AddEH (LwfEvent.ENTER_FRAME, () =>
				{
					//ドラッグ中
					var nowX = self.touchX;
					var nowY = self.touchY;
                    var nowT = Time.time;
                    // During the threshold phase every frame is checked. Afterwards a new sample
                    // is taken and applied only when the touch has moved or 0.3 seconds have
                    // passed since the last sample, so _pY0 and _pY1 hold the last real movement.
                    if (_t0 != 0 )
					{
                        //タップ垂れ流し状態。
                        // ENTER_FRAM Eventにより、閾値判定と移動を行うメソッドを実行する。
                        self._checkSwipe(btnIndex);

                    }
                    else if (
                        _pX1 != nowX || _pY1 != nowY ||
                        nowT - _t1 > 0.300f)
                    {
                        _t1 = nowT;
                        _pX0 = _pX1;
                        _pX1 = nowX;
                        _pY0 = _pY1;
                        _pY1 = nowY;
                        self._checkSwipe (btnIndex);
                    }
					
                });

                
            }
		}

		/// <summary>
		/// Moves a pane by the y delta since the previous call, clamped to the scroll limits.
		/// Within the threshold phase it returns without moving while the touch stays inside the
		/// threshold and less than 0.3 seconds have passed; passing either limit ends the phase.
		/// </summary>
		private void _checkSwipe (int btnIndex)
		{
			var nowX = this.touchX;
			var nowY = this.touchY;
            if (_t0 != 0)
            {
                // タップからドラッグに移行するための処理。
                // ドラッグ中ではないため、閾値チェック
                var distance = new Vector2(nowX - _firstX, nowY - _firstY);
                if (distance.magnitude < ScreenParameters.DragStartThreshold)
                {
                    // 閾値を越えていないので移動しない。

                    if (Time.time - _t0 > 0.300f)
                    {
                        // 一定時間がたったので、閾値チェックを辞める。
                        _t0 = 0;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // 閾値を越えたので、移動する。

                    // 閾値チェック停止
                    _t0 = 0;
                }

            }

            // When the pane's _anyPressed flag is set, the delta becomes zero.
            if (this._anyPressed [btnIndex])
			{
				nowY = this._beforeYs [btnIndex];
			}

			//移動量を計算
			var yPlus = nowY - this._beforeYs [btnIndex];
			//調整
			var topY = this._getTopY (btnIndex);
			var bottomY = this._getBottomY (btnIndex);
			// Example: topY 80 and yPlus 20 would put the top at 100, past 88, so yPlus is cut to
			// 8 and the top lands exactly on 88.
			if (topY + yPlus > ROOL_AREA_UP_Y)
			{
				yPlus = ROOL_AREA_UP_Y - topY;

			}
			else if (bottomY + yPlus < ROOL_AREA_BOTTOM_Y)
			{
				yPlus = ROOL_AREA_BOTTOM_Y - bottomY;
			}

			//lwf上での移動

			if (btnIndex == BTN_INDEX_LEFT){
				// Only the left pane carries the background and the skill image, so they move with
				// its content.
				this._skillDetailBg.y += yPlus;
				this._skillImage.y += yPlus;
            }


			this._targets [btnIndex].y += yPlus;
			this._explanations [btnIndex].setMove (yPlus);
			this._paperEdges [btnIndex].setMove (yPlus);
            //数値記録
            this._beforeYs[btnIndex] = nowY;
        }

		/// <summary>
		/// Ends the threshold phase and the drag handlers, then takes the last sample delta as the
		/// speed. Below 1 pixel, or for a pane that needs no swipe, the pane simply goes back to
		/// waiting for a press. Otherwise it coasts, and a new press during the coast takes over at
		/// once through _setSwipe(btnIndex, true).
		/// </summary>
		private void _endSwipe(int btnIndex){
			var self = this;
			var nowX = this.touchX;
			var nowY = this.touchY;
            if (_t0 != 0)
            {
                // ドラッグ中ではないため、閾値チェック
                var distance = new Vector2(nowX - _firstX, nowY - _firstY);
                if (distance.magnitude < ScreenParameters.DragStartThreshold)
                {
                }

                // 閾値チェック停止
                _t0 = 0;

            }


            this._targets [btnIndex].ClearEH (LwfEvent.ENTER_FRAME);
			this._btns [btnIndex].ClearEH (LwfButtonEvent.RELEASE);
			this._btns [btnIndex].ClearEH (LwfButtonEvent.ROLL_OUT);

			//移動量
			this._movePowers [btnIndex] = this._isMustSwipes [btnIndex] ? this._pY1 - this._pY0 : 0;

			if ((this._movePowers [btnIndex] < 1 && this._movePowers [btnIndex] > -1) || !this._isMustSwipes [btnIndex])
			{
				this._setSwipe (btnIndex);
			}
			else
			{
				this._btns [btnIndex].AddEH (LwfButtonEvent.PRESS, () =>
				{
					_setSwipe (btnIndex, true);
				});


				this._targets [btnIndex].AddEH (LwfEvent.ENTER_FRAME, () =>
				{
					self._lastMoveSwipe (btnIndex);
				});
			}
		}

		/// <summary>
		/// Called every frame while a pane coasts; the speed shrinks by 0.8 each frame. Example: 10
		/// falls to 1.07 after ten frames and to 0.86 after eleven. At that point the pane goes
		/// back to idle, but that last small step is still applied.
		/// </summary>
		private void _lastMoveSwipe (int btnIndex){
			this._movePowers [btnIndex] *= 0.8f;

			if (this._movePowers [btnIndex] < 1 && this._movePowers [btnIndex] > -1)
			{
				this._targets [btnIndex].ClearEH (LwfEvent.ENTER_FRAME);
				this._setSwipe (btnIndex);

			}
			var yPlus = this._movePowers [btnIndex];
			//調整
			var topY = this._getTopY (btnIndex);
			var bottomY = this._getBottomY (btnIndex);
			// Reaching either scroll limit during the coast ends the coast at once, after the
			// clamped step lands the edge exactly on the limit.
			if (topY + yPlus > ROOL_AREA_UP_Y)
			{
				yPlus = ROOL_AREA_UP_Y - topY;
				//物理掛かっている最中、最上層に行こうとすると止まる。
				this._targets [btnIndex].ClearEH (LwfEvent.ENTER_FRAME);
				this._setSwipe (btnIndex);
			}
			else if (bottomY + yPlus < ROOL_AREA_BOTTOM_Y)
			{
				yPlus = ROOL_AREA_BOTTOM_Y - bottomY;

				//物理掛かっている最中、最下層に行こうとすると止まる。
				this._targets [btnIndex].ClearEH (LwfEvent.ENTER_FRAME);
				this._setSwipe (btnIndex);
			}

			//lwf上での移動

			if (btnIndex == BTN_INDEX_LEFT){
				this._skillDetailBg.y += yPlus;
				this._skillImage.y += yPlus;
			}

			this._targets[btnIndex].y += yPlus;
			this._explanations [btnIndex].setMove (yPlus);
			this._paperEdges [btnIndex].setMove (yPlus);
        }

		/// <summary>
		/// Bottom edge = target y + effect area height + 145 for the explanation block.
		/// </summary>
		private float _getBottomY(int btnIndex){
			
            return this._targets [btnIndex].y + this._asEffectAreaHeights [btnIndex] + SKILL_EXPLANATION_SIZE;

        }

		private float _getTopY(int btnIndex){
			
			//スキル画像によってトップは変わるので、
			if (btnIndex == BTN_INDEX_LEFT)
			{
				// The left pane's top lies 180 above its target, because the skill image sits
				// above the content.
				return this._targets [BTN_INDEX_LEFT].y - SKILL_IMAGE_SIZE;
			}
			return this._targets [BTN_INDEX_RIGHT].y;

        }

		public override void finalize()
		{

			this._scrollMaskSetLeft.Stop();
			this._scrollMaskSetLeft = null;


			this._skillDetailBg = null;
			this._skillImage = null;

			// Both panes get their handlers cleared before the references are dropped, so no
			// pending frame or button callback can reach a nulled list.
			for (int i = 0; i < 2; i++) {
				this._targets [i].ClearEH (LwfEvent.ENTER_FRAME);
				this._btns [i].ClearEH (LwfButtonEvent.PRESS);
				this._btns [i].ClearEH (LwfButtonEvent.RELEASE);
				this._btns [i].ClearEH (LwfButtonEvent.ROLL_OUT);
				this._btns [i] = null;
				this._targets [i] = null;

				this._paperEdges [i].finalize ();
				this._paperEdges [i] = null;

				this._explanations [i] = null;
			}

			this._btns = null;
			this._targets = null;
			this._paperEdges = null;

			this._explanations = null;
		}
	}
}
