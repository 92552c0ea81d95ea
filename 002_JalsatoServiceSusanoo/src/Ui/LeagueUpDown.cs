/*
 * Plays a league-change animation for one player. The previous league icon is shown first, then an
 * icon-in effect plays after a delay. After a second delay the icon is swapped for the current
 * league, a background effect and a sound matching the change are attached, and an OK button is
 * enabled. A LeagueUpDownData supplies the league names and an Up/Stay/Down state. init must run
 * after construction, and the later stages are chained through tween completion callbacks.
 * Pressing OK dispatches LeagueUpDownEvent.OK, and finalize detaches whatever children are
 * attached and releases the clips.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
//LeagueUpDownデータ
//--------------------------------------------------
class LeagueUpDown : ViewBase
{
	//==================================================
	//定数
	//==================================================
	//リンクエージ
	string LINKAGE_EFFECT_ICON_IN = "_leagueUpDown__effect_effectIconIn";
	/// <summary>
	/// Indexed by league in _changeLeague, from 0 for "preSelection" to 5 for "grandMessiah"; the
	/// no-change list below uses the same order.
	/// </summary>
	ListEx<string> LINKAGE_EFFECT_PROMOTED_ARR = new ListEx<string> {
		"_leagueUpDown__effect_effectPromoted_00",
		"_leagueUpDown__effect_effectPromoted_01",
		"_leagueUpDown__effect_effectPromoted_02",
		"_leagueUpDown__effect_effectPromoted_03",
		"_leagueUpDown__effect_effectPromoted_04",
		"_leagueUpDown__effect_effectPromoted_05" };
	/// <summary>
	/// Demotion uses this single linkage whatever the current league is.
	/// </summary>
	string LINKAGE_EFFECT_DEMOTED = "_leagueUpDown__effect_effectDemoted";
	ListEx<string> LINKAGE_EFFECT_NO_CHANGE_ARR = new ListEx<string> {
		"_leagueUpDown__effect_effectNoChange_00",
		"_leagueUpDown__effect_effectNoChange_01",
		"_leagueUpDown__effect_effectNoChange_02",
		"_leagueUpDown__effect_effectNoChange_03",
		"_leagueUpDown__effect_effectNoChange_04",
		"_leagueUpDown__effect_effectNoChange_05" };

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
	/// Holds LeagueChangeState as an int following the enum's declaration order: 0 Up, 1 Stay, 2
	/// Down.
	/// </summary>
	int _state;

	//==================================================
	//Getter
	//==================================================
	public LWF.Point getMcPoint()
	{
		// Fixed offset that the constructor applies as this view's position.
		return new LWF.Point(-414f, -256f);
	}

	bool _isTablet;

	//==================================================
	//コンストラクタ
	//==================================================
	public LeagueUpDown(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
	{
		_isTablet = isTablet;
		
		// Each child is found by instance name with a recursive search, so the clip must contain
		// every one of these names.
		_btnOk = new SubButton(this.mc.SearchMovieInstance("btnOkLeagueUpDown", true));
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
		LeagueUpDown self = this;
		// The icon starts as the previous league; _changeLeague later replaces the "icon" object
		// with the current league.
		_attachLWF(this._targetLeague, "iconLeague_xl." + leagueChange.PreLeagueName, "icon");
		// The text frame is chosen now but stays hidden until the league swap, so it appears
		// together with the new icon.
		this._txtMc.GotoAndStop(leagueChange.CurrentLeagueNameDetail);
		this._txtMc.Visible = false;
		this._illust.GotoAndStop("def");

		//ボタン表示
		this._btnOk.disable();
		// The button stays disabled and hidden until _changeLeague adds its press handler and
		// calls init on it.
		this._btnOk.setVisible(false);

		//何かを実行
		TweenLWF.LWFTween.AddTween(this.mc).Delay(60).OnComplete((LWF.Movie _) => {
			// self is captured so that, after the delay, the next stage runs on this instance.
			self._showEffectIconIn();
		}).Start();
	}

	//==================================================
	//エフェクト表示
	//==================================================
	void _showEffectIconIn()
	{
		//インアウトを再生
		LeagueUpDown self = this;
		// Attached under the name "effectIconIn" so that _changeLeague and finalize can detach it
		// by that name.
		this._targetEffectIconIn.AttachMovie(this.LINKAGE_EFFECT_ICON_IN, "effectIconIn");

		//何かを実行
		TweenLWF.LWFTween.AddTween(this.mc).Delay(14).OnComplete((LWF.Movie _) => {
			// The league swap waits for the icon-in effect to run for this delay first.
			self._changeLeague();
		}).Start();
	}

	void _changeLeague()
	{
		//リーグを変更
		this._targetLeague.DetachLWFObject("icon");
		// The old "icon" is detached on the line above before this attach, so only one icon object
		// sits under _targetLeague.
		_attachLWF(this._targetLeague, "iconLeague_xl." + this._currentLeagueStr, "icon");
		this._targetEffectIconIn.DetachMovie("effectIconIn");

		//演出実行
		this._illust.GotoAndPlay("shake");
		this._txtMc.Visible = true;

		string linkage = String.Empty;
		// Example: state 0 with "elite" picks PROMOTED_ARR[3]. State 1 with "elite" picks
		// NO_CHANGE_ARR[3]. State 2 ignores the league and uses LINKAGE_EFFECT_DEMOTED.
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
		// Negating the view clip's position places the background at the parent's origin. For
		// example, with mc at (-414, -256) the background is set to (414, 256).
		this._targetEffectBg.x = -this.mc.x;
		this._targetEffectBg.y = -this.mc.y;
		this._targetEffectBg.AttachMovie(linkage, "effectBg");
		
		// Each change state plays its own sound ID.
		switch ((LeagueUpDownData.LeagueChangeState)this._state)
		{
			case LeagueUpDownData.LeagueChangeState.Up:
				SusanooSoundEngine.GetInstance().Play(22u);
				break;
			case LeagueUpDownData.LeagueChangeState.Stay:
				SusanooSoundEngine.GetInstance().Play(21u);
				break;
			case LeagueUpDownData.LeagueChangeState.Down:
				SusanooSoundEngine.GetInstance().Play(20u);
				break;
		}

		//ボタンの処理を追加
		LeagueUpDown self = this;
		// The handler is added only here, so OK cannot be dispatched before the animation reaches
		// this stage.
		this._btnOk.AddEH(SubButton.PRESS, () => { self.DispatchE(LeagueUpDownEvent.OK); });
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
			// Every child is detached only if present, because finalize may run before the tweens
			// reach _changeLeague, or after the icon-in effect has already been removed.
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

		// base.finalize runs last, after all the child clips are released.
		base.finalize();
	}
}

//--------------------------------------------------
//LeagueUpDownデータ
//--------------------------------------------------
public class LeagueUpDownData
{
	//==================================================
	//定数
	//==================================================
	//変化量
	public enum LeagueChangeState
	{
		Up,
		Stay,
		Down
	}

	//==================================================
	//変数
	//==================================================
	//リーグ名
	string preLeagueName;
	string currentLeagueName; 
	string currentLeagueNameDetail;

	//状態
	LeagueChangeState state;

	//==================================================
	//Getter
	//==================================================
	public string PreLeagueName
	{
		get { return this.preLeagueName; }
	}

	public string CurrentLeagueName
	{
		get { return this.currentLeagueName; }
	}

	public string CurrentLeagueNameDetail
	{
		get { return this.currentLeagueNameDetail; }
	}

	public int State
	{
		get { return (int)this.state; }
	}

	//==================================================
	//コンストラクタ
	//==================================================
	public LeagueUpDownData(string preLeagueName, string currentLeagueName, string currentLeagueNameDetail, LeagueUpDownData.LeagueChangeState state)
	{
		this.preLeagueName = preLeagueName;
		this.currentLeagueName = currentLeagueName;
		this.currentLeagueNameDetail = currentLeagueNameDetail;

		this.state = state;
	}
}
}
