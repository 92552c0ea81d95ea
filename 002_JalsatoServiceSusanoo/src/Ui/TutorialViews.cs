/*
 * Drives the tutorial's dialogue overlay and its closing sequence. TutorialConversation slides a
 * character in from the right, or from the left for "darkLord_kyzer". It then fades in a speech
 * bubble and hands the line to HukidasiTutorialConversation, which types it one character per
 * ENTER_FRAME and dispatches ON_COMPLETE. Two shared flags decide what a press does: while text is
 * typing, a press jumps to the full text; after it finishes, a press dispatches NEXT. TutorialEnd
 * fades in a scaled, centred panel, steps through numbered "txt" frames on presses or timeline
 * events, and fades out once the count reaches nine.
 */
using System;
using LWF;
using TweenLWF;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class TutorialConversation : ViewBase
	{
		private string LINKAGE_CHARA_L = "_tutorialConversation_charaLeft";
		/// <summary>
		/// Never assigned, so it stays 0 and the left character's slide-in ends at x = 0.
		/// </summary>
		private int W_CL;
		private int H_CL = 430;
		private Button _btn;
		private Movie _charaLeft;
		private string LINKAGE_HUKIDASI_L = "_tutorialConversation_hukidasiLeft";
		private int W_HL = 338;
		private int H_HL = 244;
		private HukidasiTutorialConversation _hukidasiLeft;
		private string LINKAGE_CHARA_R = "_tutorialConversation_charaRight";
		private int W_CR = 388;
		private int H_CR = 430;
		private Movie _charaRight;
		private string LINKAGE_HUKIDASI_R = "_tutorialConversation_hukidasiRight";
		private int W_HR = 923;
		private int H_HR = 244;
		private HukidasiTutorialConversation _hukidasiRight;
		private string LINAKGE_EFFECT = "_tutorialConversation_effectBlackOut";
		private string LINKAGE_BLACK = "_common_black";
		private Movie _black;
		private Button _blackBtn;

		/// <summary>
		/// Name of the character last passed to show; an empty value means nobody is on screen yet
		/// (set again by hide).
		/// </summary>
		private string _nowCharaName = string.Empty;
		/// <summary>
		/// True while a bubble is typing, so a press skips to the full text.
		/// </summary>
		private bool _isShowSerif = false;
		/// <summary>
		/// True once typing has completed, so the next press dispatches NEXT instead of skipping.
		/// </summary>
		private bool _isOnShowSerif = false;
		private bool _isStillSameChara = false;
		/// <summary>
		/// Layout size in the root movie's own units. On tablet the movie is drawn at 1.5x, so the
		/// size is divided by 1.5 to keep edge-relative positions on screen.
		/// </summary>
		private float _width;
		private float _height;
		private bool _isTablet;
		public TutorialConversation(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
            _btn = ButtonSearcher.search(this.mc, "btn");
			this._isTablet = isTablet;
			if(this._isTablet)
			{
				// Example: a width of 2048 gives floor(1365.33) = 1365, which the 1.5 scale draws
				// about 2047.5 wide.
				this._width = MathEx.Floor(width * 0.666666f);
				this._height = MathEx.Floor(height * 0.666666f);
				this.mc.scaleX = this.mc.scaleY = 1.5f;
			}
			else
			{
				this._width = width;
				this._height = height;
			}
			var self = this;
			this._isShowSerif = false;
			this._isOnShowSerif = false;
			this._isStillSameChara = false;
			this._btn.AddEH(LwfButtonEvent.PRESS, () =>
			{
				self._btnPress();
			});
		}

		/// <summary>
		/// Does nothing while neither flag is set, for example during the slide-in tweens before
		/// typing starts. A skip calls onShow, whose ON_COMPLETE handler flips the flags, so the
		/// press after a skip advances.
		/// </summary>
		private void _btnPress()
		{
			if(this._isShowSerif)
			{
				//スキップ
				if(this._hukidasiLeft != null)
				{
					this._hukidasiLeft.onShow();
				}
				if(this._hukidasiRight != null)
				{
					this._hukidasiRight.onShow();
				}
			}
			else if(this._isOnShowSerif)
			{
				this._isOnShowSerif = false;
				this._isShowSerif = false;
				this.DispatchE(TutorialConversationEvent.NEXT);//次へ
			}
		}

		public void show(string charaName, string serifStr)
		{
			var self = this;
			// Any two names that both contain "navi" count as the same character, so "navi_a"
			// after "navi_b" only changes the frame. On the first call _nowCharaName is empty, so
			// this is true only if charaName is empty too.
			this._isStillSameChara	= (charaName.IndexOf("navi") != -1 && this._nowCharaName.IndexOf("navi") != -1) || this._nowCharaName == charaName;
			// Every name other than "darkLord_kyzer" appears on the right.
			if(charaName != "darkLord_kyzer")
			{
				//右から出る
				if(!this._isStillSameChara)
				{
					//同じキャラではない
					if(this._charaRight != null)
					{
						//何かしらのキャラクターがいたら消す
						this._hideRight(()=>
						{
							self._showRight(charaName, serifStr);
						});	
					}
					else
					{
						//いなかったら即seiろ
						this._showRight(charaName, serifStr);
					}
				}
				else
				{
					//同じだったら同じの処理
					this._sameChara(charaName, serifStr);
				}
				
				
				//左に残っていたら消す
				if(this._charaLeft != null)
				{
					this._hideLeft();
				}
			}
			else
			{
				//左から出る
				if(this._charaRight != null)
				{
					//右に残っていたら消す
					this._hideRight();
				}
				// Shown at once, without waiting for the right character's slide-out.
				this._showLeft(charaName, serifStr);
			}
			// Recorded after branching, so the comparison above saw the previous name.
			this._nowCharaName = charaName;
		}

		/// <summary>
		/// ON_HIDE fires only after a slide-out completes. If no character is present, nothing is
		/// dispatched; if both are present, only the left one is hidden.
		/// </summary>
		public void hide()
		{
			var self = this;
			this._nowCharaName = string.Empty;
			if(this._charaLeft != null)
			{
				this._hideLeft(()=>
				{
					self.DispatchE(TutorialConversationEvent.ON_HIDE);//消えた
				});
			}
			else if(this._charaRight != null)
			{
				this._hideRight(()=>
				{
					self.DispatchE(TutorialConversationEvent.ON_HIDE);//消えた
				});
			}
		}

		/// <summary>
		/// Effect and black overlay are attached asynchronously, but both bubbles are removed
		/// immediately, so any typing in progress stops and no further ON_COMPLETE arrives.
		/// </summary>
		public void showEffect()
		{
			var self = this;
			this.mc.AttachMovie(LINAKGE_EFFECT, "effect", -1, false,
			null,
			(effectAnim)=>
			{
				effectAnim.x = self._width / 2;
				effectAnim.y = self._height / 2;
				// Cover-scales the 960x640 effect by the larger factor. Example: 1136x640 gives
				// 1.183 and 1.0, so 1.183 is used.
				var scaleX = this._width / 960;
				var scaleY = this._height / 640;
				var scale = (scaleX > scaleY)? scaleX : scaleY;
				effectAnim.scaleX = scale;
				effectAnim.scaleY = scale;
				LWFTween.AddTween(effectAnim)
					.Delay(165)
					.OnComplete((__)=>
					{
						self.mc.AttachMovie(self.LINKAGE_BLACK, "black", -1, false,
						null,
						(b)=>
						{
							self._black = b;
							self._blackBtn = ButtonSearcher.search(self._black, "btn");
							// Stretches the black overlay so its button fills the whole area, e.g.
							// 960 / button width 96 = 10.
							self._black.scaleX = self._width / self._blackBtn.width;
							self._black.scaleY = self._height / self._blackBtn.height;
						});
					})
					.Start();
			});
			if(this._hukidasiLeft != null)
			{
				this._hukidasiLeft.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				this._hukidasiLeft.finalize();
				this.mc.DetachMovie("hukidasiL");
				this._hukidasiLeft = null;
			}
			if(this._hukidasiRight != null)
			{
				this._hukidasiRight.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				this._hukidasiRight.finalize();
				this.mc.DetachMovie("hukidasiR");
				this._hukidasiRight = null;
			}
		}

		/// <summary>
		/// Character starts at width+10 (off-screen right) and eases to width - W_CR over 6. Then
		/// the bubble is attached at alpha 0, 50 right of its target, and tweened in over 4 before
		/// typing starts. Example: width 960 moves the character from 970 to 572 and the bubble
		/// from 87 to 37.
		/// </summary>
		private void _showRight(string charaName, string serifStr)
		{
			var self = this;
			this.mc.AttachMovie(this.LINKAGE_CHARA_R, "charaR", -1, false, 
			null,
			(charaMovie)=>
			{
				self._charaRight = charaMovie;
				self._charaRight.GotoAndStop(charaName);
				
				self._charaRight.x = self._width + 10;
				// Bottom-aligns the 430-high character, e.g. y = 640 - 430 = 210.
				self._charaRight.y = self._height - self.H_CR;
				var x = self._width - self.W_CR;
				LWFTween.AddTween(self._charaRight)
					.X(x)
					.Duration(6)
					.SetEasing(TweenLWF.Tween.Easing.Quadratic.Out)
					.OnComplete((__)=>{
						
						self.mc.AttachMovie(self.LINKAGE_HUKIDASI_R, "hukidasiR", -1, false, 
						null,
						(_hukidasiMovie)=>
						{
							self._hukidasiRight = new HukidasiTutorialConversation(_hukidasiMovie);
							self._hukidasiRight.setAlpha(0);
							self._hukidasiRight.setY(self._height - self.H_HR);
							var hx = self._width - self.W_HR;
							self._hukidasiRight.setX(hx + 50);
							//hukidasiMovie移動
							self._hukidasiRight
							.AddTween()
							.Alpha(1)
							.X(hx)
							.Duration(4)
							.OnComplete((___)=>
							{
								//テキストを差し込む
								self._hukidasiRight.AddEH(HukidasiTutorialConversation.ON_COMPLETE, ()=>
								{
									// The handler removes itself, so handlers do not pile up;
									// _sameChara adds a fresh one for each line.
									self._hukidasiRight.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
									self._isShowSerif = false;
									self._isOnShowSerif = true;
								});
								// Set before typing begins, so a press during typing is treated as
								// a skip.
								self._isShowSerif = true;
								self._hukidasiRight.showText(serifStr);
							})
							.Start();
						});
					})
					.Start();
			});
		}

		/// <summary>
		/// Bubble is removed instantly while the character slides out. If _charaRight is null, the
		/// tween is skipped and the callback is never called.
		/// </summary>
		private void _hideRight(Action callback = null)
		{
			var self = this;
			if(this._hukidasiRight != null)
			{
				this._hukidasiRight.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				this._hukidasiRight.finalize();
				this.mc.DetachMovie("hukidasiR");
				this._hukidasiRight = null;
			}
			if(this._charaRight != null)
			{
				LWFTween.AddTween(this._charaRight)
					.X(this._width + 10)
					.Duration(6)
					.SetEasing(TweenLWF.Tween.Easing.Quadratic.Out)
					.OnComplete((__)=>{
						self.mc.DetachMovie("charaR");
						self._charaRight = null;
						if(callback != null)
						{
							callback();
						}
					})
					.Start();
			}
		}

		private void _sameChara(string charaName, string serifStr)
		{
			var self = this;
			//一緒のキャラだったらフレームだけ変えて同じ勢いでテキストを出す
			this._charaRight.GotoAndStop(charaName);
			this._hukidasiRight.AddEH(HukidasiTutorialConversation.ON_COMPLETE, ()=>
			{
				self._hukidasiRight.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				self._isShowSerif = false;
				self._isOnShowSerif = true;
			});
			this._isShowSerif = true;
			this._hukidasiRight.showText(serifStr);
		}

		/// <summary>
		/// Mirrors _showRight: the character enters from x = -395 to W_CL, then the bubble fades
		/// from x = 288 to 338.
		/// </summary>
		private void _showLeft(string charaName, string serifStr)
		{
			var self = this;
			this.mc.AttachMovie(this.LINKAGE_CHARA_L, "charaL", -1, false, 
			null,
			(charaMovie)=>
			{
				self._charaLeft = charaMovie;
				self._charaLeft.GotoAndStop(charaName);
				self._charaLeft.x = -395;
				self._charaLeft.y = self._height - self.H_CL;
				LWFTween.AddTween(self._charaLeft)
					.X(W_CL)
					.Duration(6)
					.SetEasing(TweenLWF.Tween.Easing.Quadratic.Out)
					.OnComplete((__)=>{
						self.mc.AttachMovie(self.LINKAGE_HUKIDASI_L, "hukidasiL", -1, false, 
						null,
						(_hukidasiMovie)=>
						{
							self._hukidasiLeft = new HukidasiTutorialConversation(_hukidasiMovie);
							self._hukidasiLeft.setAlpha(0);
							self._hukidasiLeft.setY(self._height - self.H_HL);
							self._hukidasiLeft.setX(self.W_HL - 50);
							//hukidasiMovie移動
							self._hukidasiLeft
							.AddTween()
							.Alpha(1)
							.X(self.W_HL)
							.Duration(4)
							.OnComplete((___)=>
							{
								//テキストを差し込む
								self._hukidasiLeft.AddEH(HukidasiTutorialConversation.ON_COMPLETE, ()=>
								{
									self._hukidasiLeft.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
									self._isShowSerif = false;
									self._isOnShowSerif = true;
								});
								self._isShowSerif = true;
								self._hukidasiLeft.showText(serifStr);
							})
							.Start();
						});
					})
					.Start();
			});
		}

		/// <summary>
		/// Like _hideRight, the callback runs only if a left character exists, after its slide to
		/// -395.
		/// </summary>
		private void _hideLeft(Action callback = null)
		{
			var self = this;
			if(this._hukidasiLeft != null)
			{
				this._hukidasiLeft.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				this._hukidasiLeft.finalize();
				this.mc.DetachMovie("hukidasiL");
				this._hukidasiLeft = null;
			}
			if(this._charaLeft != null)
			{
				LWFTween.AddTween(this._charaLeft)
					.X(-395)
					.Duration(6)
					.SetEasing(TweenLWF.Tween.Easing.Quadratic.Out)
					.OnComplete((__)=>{
						self.mc.DetachMovie("charaL");
						self._charaLeft = null;
						if(callback != null)
						{
							callback();
						}
					})
					.Start();
			}
		}

		/// <summary>
		/// Detaches every child by the instance name it was attached with, without waiting for
		/// running tweens.
		/// </summary>
		override public void finalize()
		{
			this._btn.ClearEH(LwfButtonEvent.PRESS);
			this._btn = null;
			if(this._hukidasiLeft != null)
			{
				this._hukidasiLeft.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				this._hukidasiLeft.finalize();
				this.mc.DetachMovie("hukidasiL");
				this._hukidasiLeft = null;
			}
			if(this._hukidasiRight != null)
			{
				this._hukidasiRight.ClearEH(HukidasiTutorialConversation.ON_COMPLETE);
				this._hukidasiRight.finalize();
				this.mc.DetachMovie("hukidasiR");
				this._hukidasiRight = null;
			}
			if(this._charaLeft != null)
			{
				this._charaLeft.Stop();
				this.mc.DetachMovie("charaL");
				this._charaLeft = null;
			}
			if(this._charaRight != null)
			{
				this._charaRight.Stop();
				this.mc.DetachMovie("charaR");
				this._charaRight = null;
			}
			// The effect movie is not kept in a field, so it is looked up by instance name.
			if(this.mc["effect"] != null)
			{
				this.mc.DetachMovie("effect");
			}
			if(this._black != null)
			{
				this.mc.DetachMovie("black");
				this._blackBtn = null;
				this._black = null;
			}
			if(this.mc["loading"] != null)
			{
				this.mc.DetachMovie("loading");
			}
			base.finalize();
		}
	}

	/// <summary>
	/// Event names TutorialConversation dispatches to its listener.
	/// </summary>
	internal class TutorialConversationEvent
	{
		public const string NEXT = "NEXT_TutorialConversationEvent";
		public const string ON_HIDE = "ON_HIDE_TutorialConversationEvent";
	}

	/// <summary>
	/// Speech bubble that types its text frame by frame and reveals the "sankaku" movie when done.
	/// </summary>
	internal class HukidasiTutorialConversation : ViewBase
	{
		private Movie _sankaku;
		public static string ON_COMPLETE = "ON_COMPLETE_HukidasiTutorialConversation";
		private string _serifStr;
		private int _count;
		private int _showCount;
		private string _nowStr = string.Empty;
		public HukidasiTutorialConversation(Movie mc) : base(mc)
		{
			// Hidden until the text is complete.
			this._sankaku = this.mc.SearchMovieInstance("sankaku", true);
			this._sankaku.Visible = false;
			this.setTxt("txtSerif", string.Empty);
		}
		/// <summary>
		/// Resets the visible text before typing starts on the next ENTER_FRAME.
		/// </summary>
		public void showText(string serifStr)
		{
			this._nowStr = string.Empty;
			this.setTxt("txtSerif", string.Empty);
			this._sankaku.Visible = false;
			this._serifStr = serifStr;
			this._count = 0;
			this._showCount = 0;
			var self = this;
			this.AddEH(LwfEvent.ENTER_FRAME, ()=>
			{
				self._showTextEF();
			});
		}

		/// <summary>
		/// Appends one character per frame. Example: "abc" shows a, ab, abc over three frames and
		/// calls onShow on the fourth; an empty string completes on the first frame.
		/// </summary>
		private void _showTextEF()
		{
			if(this._showCount < this._serifStr.Length)
			{
				var c = this._serifStr[this._showCount];
				this._nowStr += c;
				this.setTxt("txtSerif", this._nowStr);
				this._showCount++;
			}
			else
			{
				this.onShow();
			}
		}

		/// <summary>
		/// Serves both natural completion and a skip. It stops the frame handler, shows the full
		/// string, and dispatches ON_COMPLETE on each call.
		/// </summary>
		public void onShow()
		{
			this.ClearEH(LwfEvent.ENTER_FRAME);
			this.setTxt("txtSerif", this._serifStr);
			this._sankaku.Visible = true;
			this._sankaku.GotoAndPlay(1);
			//sankakuアニメ
			this.DispatchE(ON_COMPLETE);//完了
		}

		override public void finalize()
		{
			this.ClearEH(LwfEvent.ENTER_FRAME);
			this._sankaku.Stop();
			this._sankaku = null;
		}
	}

	/// <summary>
	/// Scaled tutorial ending panel whose timeline pages through numbered "txt" frames.
	/// </summary>
	public class TutorialEnd : ViewBase
	{
		private Button _btn;
		
		private int _numTxt;
		private Movie _btnSkip;

		/// <summary>
		/// LWF timeline event names this panel listens for.
		/// </summary>
		private string ON_COMPLETE = "onCompleteTutorialEnd";
		private string TXT_END = "txtEndTutorialEnd";

		/// <summary>
		/// Offsets from the bottom-right of the 960x640 design size; the skip button is placed at
		/// 783, 559.
		/// </summary>
		private int X_MINUS_SKIP = 177;
		private int Y_MINUS_SKIP = 81;
		private int DEF_W = 960;
		private int DEF_H = 640;

		public TutorialEnd(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._btn = ButtonSearcher.search(this.mc, "btn");
			this._btnSkip = this.mc.SearchMovieInstance("btnSkip", true);
			// Fits by the smaller factor and centres the rest. Example: 1136x640 gives scale 1, x
			// = (1136 - 960) / 2 = 88, y = 0.
			var scaleX = width/this.DEF_W;
			var scaleY = height/this.DEF_H;
			var scale = (scaleX < scaleY)? scaleX : scaleY;
			this.mc.scaleX = scale;
			this.mc.scaleY = scale;
			this.mc.x = (width - this.DEF_W * scale)/2;
			this.mc.y = (height - this.DEF_H * scale)/2;
			this._btnSkip.x = this.DEF_W - this.X_MINUS_SKIP;
			this._btnSkip.y = this.DEF_H - this.Y_MINUS_SKIP;
			this.mc.lwf.interactive = true;
			this.mc.alpha = 0;
		}

		/// <summary>
		/// _numTxt starts at 1. The skip button is hooked up only after the 25-long fade-in
		/// completes.
		/// </summary>
		public void init()
		{
			var self = this;
			this.lwfSetEventHandler(this.ON_COMPLETE, (m, b)=>
			{
				self.lwfClearEventHandler(self.ON_COMPLETE);
				self.DispatchE(TutorialEndEvent.ON_COMPLETE);
			});
			this._numTxt = 1;
			this.lwfSetEventHandler(this.TXT_END, (m, b)=>
			{
				self._setTxtCount();
			});
			LWFTween.AddTween(this.mc)
				.Alpha(1)
				.Duration(25)
				.Start()
				.OnComplete((__)=>
				{
					self._skipBtnInit();
				});
			this.mc.GotoAndPlay(1);
		}

		/// <summary>
		/// Each press advances _numTxt and jumps to "txt"+n. When it reaches 9 (after the eighth
		/// press from 1), it jumps to "txt9", unhooks PRESS and fades out.
		/// </summary>
		private void _skipBtnInit()
		{
			var self = this;
			this._btn.AddEH(LwfButtonEvent.PRESS,()=>
			{
				self._numTxt ++;
				if(self._numTxt < 9)
				{
					self.mc.GotoAndPlay("txt"+self._numTxt);
					self._btnSkip.GotoAndPlay("press");
				}
				else
				{
					self.mc.GotoAndPlay("txt"+self._numTxt);
					self._btn.ClearEH(LwfButtonEvent.PRESS);
					LWFTween.AddTween(self.mc)
						.Alpha(0)
						.Duration(25)
						.Start();
				}
			});
			this._btn.AddEH(LwfButtonEvent.RELEASE,()=>
			{
				self._btnSkip.GotoAndPlay("release");
			});
		}

		/// <summary>
		/// Timeline TXT_END events advance the same counter as presses, and the panel fades out
		/// once the shared count reaches 9 or more.
		/// </summary>
		private void _setTxtCount()
		{
			this._numTxt ++;
			if(this._numTxt >= 9)
			{
				LWFTween.AddTween(this.mc)
					.Alpha(0)
					.Duration(25)
					.Start();
			}
		}

		override public void finalize()
		{
			this.lwfClearEventHandler(this.ON_COMPLETE);
			this.lwfClearEventHandler(this.TXT_END);
			this._btn.ClearEH(LwfButtonEvent.PRESS);
			this._btnSkip.Stop();
			this._btnSkip = null;

			base.finalize();
		}
	}
	public class TutorialEndEvent
	{
		public const string ON_COMPLETE = "ON_COMPLETE_TutorialEndEvent";
	}
}
