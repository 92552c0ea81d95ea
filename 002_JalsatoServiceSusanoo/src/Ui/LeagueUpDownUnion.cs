/*
 * Plays the same three-stage league-change animation as LeagueUpDown, but for a union league. The
 * differences are the "iconUnionLeague_xl." icon prefix, the "btnOkLeagueUpDownUnion" button
 * instance, a first delay of 30 instead of 60, no sound, and an OK press that dispatches
 * LeagueUpDownUnionEvent.OK. init takes a LeagueUpDownData and must follow construction. The later
 * stages run from tween completion callbacks, and finalize detaches only what is present before
 * releasing the clips.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//LeagueUpDownUnionデータ
	//--------------------------------------------------
	class LeagueUpDownUnion : ViewBase
	{
		//==================================================
		//定数
		//==================================================
		//リンクエージ
		string LINKAGE_EFFECT_ICON_IN = "_leagueUpDownUnion__effect_effectIconIn";
		/// <summary>
		/// Index order matches the league switch in _changeLeague, from 0 for "preSelection" to 5
		/// for "grandMessiah".
		/// </summary>
		ListEx<string> LINKAGE_EFFECT_PROMOTED_ARR = new ListEx<string> {
			"_leagueUpDownUnion__effect_effectPromoted_00",
			"_leagueUpDownUnion__effect_effectPromoted_01",
			"_leagueUpDownUnion__effect_effectPromoted_02",
			"_leagueUpDownUnion__effect_effectPromoted_03",
			"_leagueUpDownUnion__effect_effectPromoted_04",
			"_leagueUpDownUnion__effect_effectPromoted_05" };
		string LINKAGE_EFFECT_DEMOTED = "_leagueUpDownUnion__effect_effectDemoted";
		ListEx<string> LINKAGE_EFFECT_NO_CHANGE_ARR = new ListEx<string> {
			"_leagueUpDownUnion__effect_effectNoChange_00",
			"_leagueUpDownUnion__effect_effectNoChange_01",
			"_leagueUpDownUnion__effect_effectNoChange_02",
			"_leagueUpDownUnion__effect_effectNoChange_03",
			"_leagueUpDownUnion__effect_effectNoChange_04",
			"_leagueUpDownUnion__effect_effectNoChange_05" };

		//==================================================
		//変数
		//==================================================
		SubButton _btnOk;
		LWF.Movie _targetEffectIconIn;
		LWF.Movie _targetLeague;
		LWF.Movie _targetEffectBg;
		LWF.Movie _txtMc;
		LWF.Movie _illust;

		string _currentLeagueStr;
		/// <summary>
		/// The state from LeagueUpDownData as an int: 0 Up, 1 Stay, 2 Down.
		/// </summary>
		int _state;

		//==================================================
		//Getter
		//==================================================
		public LWF.Point getMcPoint()
		{
			return new LWF.Point(-414f, -256f);
		}

		bool _isTablet;

		//==================================================
		//コンストラクタ
		//==================================================
		public LeagueUpDownUnion(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_isTablet = isTablet;
			
			// The children are found by recursive name search, so the clip must contain every name
			// used here.
			_btnOk = new SubButton(this.mc.SearchMovieInstance("btnOkLeagueUpDownUnion", true));
			_targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
			_targetEffectIconIn = this.mc.SearchMovieInstance("targetEffectIconIn", true);
			_targetEffectBg = this.mc.SearchMovieInstance("targetEffectBg", true);
			_txtMc = this.mc.SearchMovieInstance("txtMc", true);
			_illust = this.mc.SearchMovieInstance("illust", true);

			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}
		
		//==================================================
		//初期化
		//==================================================
		public void init(LeagueUpDownData leagueChange)
		{
			//各データ受け取り
			this._currentLeagueStr = leagueChange.CurrentLeagueName;
			this._state = leagueChange.State;

			//---------------
			//表示開始
			//---------------
			LeagueUpDownUnion self = this;
			// The previous league's icon stays shown until _changeLeague swaps in the current one.
			_attachLWF(this._targetLeague, "iconUnionLeague_xl." + leagueChange.PreLeagueName, "icon");
			this._txtMc.GotoAndStop(leagueChange.CurrentLeagueNameDetail);
			// The detail text is chosen now but hidden until the swap.
			this._txtMc.Visible = false;
			this._illust.GotoAndStop("def");

			//ボタン表示
			this._btnOk.disable();
			// The button stays disabled and hidden until _changeLeague wires its press handler.
			this._btnOk.setVisible(false);

			//何かを実行
			TweenLWF.LWFTween.AddTween(this.mc).Delay(30).OnComplete((LWF.Movie _) => {
				// Runs after the delay; self keeps the callback bound to this view.
				self._showEffectIconIn();
			}).Start();
		}

		//==================================================
		//エフェクト表示
		//==================================================
		void _showEffectIconIn()
		{
			//インアウトを再生
			LeagueUpDownUnion self = this;
			// Named "effectIconIn" so that _changeLeague and finalize can detach it by name.
			this._targetEffectIconIn.AttachMovie(this.LINKAGE_EFFECT_ICON_IN, "effectIconIn");

			//何かを実行
			TweenLWF.LWFTween.AddTween(this.mc).Delay(14).OnComplete((LWF.Movie _) => {
				// The icon swap waits this delay so the icon-in effect is already playing.
				self._changeLeague();
			}).Start();
		}

		void _changeLeague()
		{
			//リーグを変更
			this._targetLeague.DetachLWFObject("icon");
			// The new icon is attached only after the previous "icon" is detached, so a single
			// icon stays in place.
			this._attachLWF(this._targetLeague, "iconUnionLeague_xl." + this._currentLeagueStr, "icon");
			this._targetEffectIconIn.DetachMovie("effectIconIn");

			//演出実行
			this._illust.GotoAndPlay("shake");
			this._txtMc.Visible = true;

			string linkage = String.Empty;
			// Example: state 0 with "preMessiah" selects PROMOTED_ARR[4], and state 1 selects
			// NO_CHANGE_ARR[4]. State 2 uses LINKAGE_EFFECT_DEMOTED for any league.
			ListEx<string> linkageArr = (this._state == 0) ? this.LINKAGE_EFFECT_PROMOTED_ARR : this.LINKAGE_EFFECT_NO_CHANGE_ARR;
			if (this._state != 2)
			{
				switch (this._currentLeagueStr)
				{
					case "preSelection":
						linkage = linkageArr[0];
						break;
					case "selection":
						linkage = linkageArr[1];
						break;
					case "highSelection":
						linkage = linkageArr[2];
						break;
					case "elite":
						linkage = linkageArr[3];
						break;
					case "preMessiah":
						linkage = linkageArr[4];
						break;
					case "grandMessiah":
						linkage = linkageArr[5];
						break;
				}
			}
			else
			{
				linkage = this.LINKAGE_EFFECT_DEMOTED;
			}
			// Cancels the view's own offset, so the background is positioned from the parent's
			// origin.
			this._targetEffectBg.x = -this.mc.x;
			this._targetEffectBg.y = -this.mc.y;
			this._targetEffectBg.AttachMovie(linkage, "effectBg");
			
			//ボタンの処理を追加
			LeagueUpDownUnion self = this;
			// OK can be dispatched only once this stage is reached, because the handler is added
			// here.
			this._btnOk.AddEH(SubButton.PRESS, () => { self.DispatchE(LeagueUpDownUnionEvent.OK); });
			this._btnOk.init();
			this._btnOk.setVisible(true);
		}

		//==================================================
		//終了
		//==================================================
		public override void finalize()
		{
			//ボタン削除
			this._btnOk.ClearEH(LwfButtonEvent.PRESS);
			this._btnOk.finalize();
			this._btnOk = null;

			//リーグ削除
			if (this._targetLeague["icon"] != null)
			{
				// The presence checks let finalize run at any stage of the sequence.
				this._targetLeague.DetachLWFObject("icon");
			}
			this._targetLeague = null;

			//演出返還
			if (this._targetEffectIconIn["effectIconIn"] != null)
			{
				this._targetEffectIconIn.DetachMovie("effectIconIn");
			}
			this._targetEffectIconIn = null;

			if (this._targetEffectBg["effectBg"] != null)
			{
				this._targetEffectBg.DetachMovie("effectBg");
			}
			this._targetEffectBg = null;

			//キャラ削除
			this._illust.Stop();
			this._illust = null;

			//説明ステータス削除
			this._txtMc.Stop();
			this._txtMc = null;

			// The base cleanup runs after every child has been released.
			base.finalize();
		}
	}
}
