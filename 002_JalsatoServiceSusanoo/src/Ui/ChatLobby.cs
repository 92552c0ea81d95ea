/*
 * Shows chat entries in a vertically scrolling list built from LobbyChatData. Each entry is first
 * measured by attaching a hidden unit, reading its height and detaching it. Entries are then
 * linked through prev/next and given an absolute y, where each y is the previous y plus its height
 * plus DISTANCE. Only units whose y, offset by the scroll of _target, lies inside the ±800 window
 * are kept visible. Units that leave the window are hidden and pooled in _restUnitList, and
 * _checkShowcaseVisible reuses them. Touch drags move _target, and a release continues with
 * decaying inertia; every move also updates the paper edge, the scroll bar and the visible units.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ChatLobby : ViewBase
	{
		private LWF.Button _btnBase;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		private ListEx<UnitChatLobby> _btnArr;
		private PaperEdgeRow _paperEdge;
		private ScrollBarRow _scrollBar;
		/// <summary>
		/// Maximum scroll distance; _target.y is kept within [-_btnsH, TARGET_Y].
		/// </summary>
		private float _btnsH = 0f;
		private float _sumHeight = 0;
		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		private float _movePower;
		private bool _isMustSwipe;
		private bool _anyPressed;
		private ListEx<LobbyChatData> _chatDataArr;
		private ListEx<UnitChatLobby> _visibleUnitList;
		private ListEx<UnitChatLobby> _restUnitList;
		/// <summary>
		/// Time the press began, reset to 0 once the press counts as a drag (moved past the
		/// threshold or held over 0.3 s).
		/// </summary>
		private float _t0;
		private float _t1;
		/// <summary>
		/// _pX0/_pY0 and _pX1/_pY1 are the two most recent sampled touch positions; their Y
		/// difference becomes the release inertia.
		/// </summary>
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;
		private readonly string LINKAGE_UNIT = "_lobby__chat_unitChat";
		/// <summary>
		/// Vertical gap added between consecutive entries when laying out y.
		/// </summary>
		private readonly float DISTANCE = 2.3f;
		private readonly float BTN_H = 55.7f;
		private readonly float TARGET_Y = 49;
		private readonly float SHOW_AREA_H = 418;
		/// <summary>
		/// The names read as reversed: units are shown only while the offset y lies strictly
		/// between VISIBLE_MAX (-800) and VISIBLE_MIN (800).
		/// </summary>
		private readonly float VISIBLE_MAX = -800;
		private readonly float VISIBLE_MIN = 800;

		public ChatLobby(LWF.Movie mc) : base(mc)
		{
			this._btnBase = ButtonSearcher.search(this.mc, "btnBase");
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
			this._target = this._scrollMaskSet.SearchMovieInstance("target");
			var PAPER_EDGE_CHANGE_HEIGHT = 177.35f;
			var PAPER_EDGE_REQUIRED_HEIGHT = 155.35f;
			var PAPER_EDGE_REQUIRED_WIDTH = 665.4f;

			this._paperEdge = new PaperEdgeRow(this._scrollMaskSet.SearchMovieInstance("paperEdge"), 
				new ListEx<float>{PAPER_EDGE_CHANGE_HEIGHT, PAPER_EDGE_REQUIRED_HEIGHT, PAPER_EDGE_CHANGE_HEIGHT, PAPER_EDGE_REQUIRED_HEIGHT},
				new ListEx<float>{PAPER_EDGE_CHANGE_HEIGHT, PAPER_EDGE_REQUIRED_HEIGHT, PAPER_EDGE_CHANGE_HEIGHT, PAPER_EDGE_REQUIRED_HEIGHT},
				PAPER_EDGE_REQUIRED_WIDTH);

			this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar"), 415, 10);
		}

		/// <summary>
		/// Must run before pushFront/pushBack, because those use _chatDataArr and the unit lists
		/// created here; layout and swipe wiring happen only after every entry has been measured.
		/// </summary>
		public void init(ListEx<LobbyChatData> chatDataArr)
		{
			this._sumHeight = 0;
			this._btnArr = new ListEx<UnitChatLobby>();

			this._visibleUnitList = new ListEx<UnitChatLobby>();
			this._restUnitList = new ListEx<UnitChatLobby>();

			this._chatDataArr = chatDataArr;
			var len = this._chatDataArr.Length;
			this._calcDataListHeight(this._chatDataArr, () =>
			{
				for(var i = 0; i < len; i++){
					var data = this._chatDataArr[i];
					if(i - 1 >= 0){
						data.prev = this._chatDataArr[i - 1];
					}else{
						this._chatDataArr[i].prev = null;
					}
					if(i + 1 < this._chatDataArr.Length){
						this._chatDataArr[i].next = this._chatDataArr[i + 1];
					}else{
						this._chatDataArr[i].next = null;
					}
					if(i==0){
						data.y = 0;
					}else{
						// Example: if entry 0 has height 100, entry 1 gets y = 0 + 100 + 2.3 =
						// 102.3.
						data.y = this._chatDataArr[i - 1].y + this._chatDataArr[i - 1].height + this.DISTANCE;
					}
					// At init the visibility test uses y without the _target offset, so entries
					// within 800 of the list top get units.
					if(VISIBLE_MAX < data.y && data.y < VISIBLE_MIN){
						// 構成とパラメータが決まったので、まずUnitChatを作成し、続いて構築と作成
						this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + this._visibleUnitList.Length, -1, false, null, (LWF.Movie movie) =>
						{
							var item = new UnitChatLobby(movie);
							item.init(data);
							item.setY(data.y);
							this._visibleUnitList.Add(item);
						});
					}
				}
				this._update();
				// コールバックを登録してスワイプの初期登録
				this._setSwipe();
			});
			// データが0の場合は、尚のことcolbackが動かないので。ちょっとおざなりだが
			if(this._chatDataArr.Length == 0){
				this._update();
				// コールバックを登録してスワイプの初期登録
				this._setSwipe();
			}
		}

		/// <summary>
		/// Measurements finish asynchronously, so completions are counted and callback runs once,
		/// when the count reaches len; with an empty list it never runs.
		/// </summary>
		private void _calcDataListHeight(ListEx<LobbyChatData> dataList, Action callback){
			var len = dataList.Length;
			var count = 0f;
			for(var i = 0; i < len; i++){
				var data = dataList[i];
				this._calcDataHeight(i, data, () =>
				{
					count++;
					if(count == len)callback();
				});
			}
		}

		/// <summary>
		/// The index only makes the temporary instance name unique; the unit is detached and
		/// finalized once init reports it is built, leaving just data.height.
		/// </summary>
		private void _calcDataHeight(int i, LobbyChatData data, Action callback){
			this._target.AttachMovie(LINKAGE_UNIT, "height_unit" + i, -1, false, null, (LWF.Movie movie) =>
			{
				var unit = new UnitChatLobby(movie);
				// The unit is placed off the visible area while it is measured.
				unit.setY(-1000);
				// 構成とパラメータが決まったので、まずUnitChatを作成し、続いて構築と作成
				unit.init(data, () =>
				{
					this._target.DetachMovie("height_unit" + i);
					data.height = unit.getHeight();
					unit.finalize();
					callback();
				});
			});
		}

		/// <summary>
		/// Measures the new entry, puts it at index 0 and recomputes every y, because each later
		/// entry moves down by the new height plus DISTANCE.
		/// </summary>
		public void pushFront(LobbyChatData data){
			
			// 展開された構成要素の高さの計算のみ、し終わったらpush
			this._calcDataHeight(this._chatDataArr.Length, data, () =>
			{
				// 先頭に最新データが来た場合

				// 末尾にこいつの値になっていることの最終確認
				if(this._chatDataArr.Length > 0){
					this._chatDataArr[0].prev = data;
					data.next = this._chatDataArr[0];
				}else{
					data.next = null;
				}
				data.prev = null;
				this._chatDataArr.Insert(0, data);
				// どうせ先頭が変わってるんだし、ほかもまとめて変更しちゃう
				var len = this._chatDataArr.Length;
				for(var i = 0; i < len; i++){
					if(i == 0){
						this._chatDataArr[i].y = 0;
					}else{
						this._chatDataArr[i].y = this._chatDataArr[i - 1].y + this._chatDataArr[i - 1].height + this.DISTANCE;;
					}
				}
				// &下に押された分の見えているものを、位置を再確定させる
				len = this._visibleUnitList.Length;
				for(var i = 0; i < len; i++){
					// Dataの位置はYは絶対値　Y = リストの位置
					this._visibleUnitList[i].setY(this._visibleUnitList[i].data.y);
				}
				// &逆算して表示すべきかを判定
				this._checkShowcaseVisible();
				// onMoveでスクロール位置が最下段ではない場合は、高さのぶんだけtargetの位置を下にずらす
				if(this._target.y < this.TARGET_Y){
					this._target.y -= data.height + this.DISTANCE;
					// &逆算して表示すべきかを判定
					this._checkShowcaseVisible();
				}
				this._setScrollBar();
			});
		}

		/// <summary>
		/// Appends after the current last entry without moving _target, so the view does not jump.
		/// </summary>
		public void pushBack(LobbyChatData data){
			// 展開された構成要素の高さの計算のみ、し終わったらpush
			this._calcDataHeight(this._chatDataArr.Length, data, () =>
			{
				// 最新データが末尾に来た場合 基本的に0が入ることはない
				if(this._chatDataArr.Length > 0){
					var bLastdata = this._chatDataArr[this._chatDataArr.Length - 1];
					bLastdata.next = data;
					data.prev = bLastdata;
					data.y = bLastdata.y + bLastdata.height  + this.DISTANCE;
				}else{
					data.y = 0;
					data.prev = null;
				}
				data.next = null;
				this._chatDataArr.Add(data);
				// &逆算して表示すべきかを判定
				this._checkShowcaseVisible();
			});
		}

		/// <summary>
		/// Recomputes the total content height and whether scrolling is needed.
		/// </summary>
		private void _update()
		{
			// 終端のデータのyとheightを計算して
			if(this._chatDataArr.Length > 0){
				var data = this._chatDataArr[this._chatDataArr.Length - 1]; 
				this._sumHeight = data.y + data.height;
			}else{
				this._sumHeight = 0;
			}

			// マスクの高さを加味してスワイプの必要性、及び
			if(this._sumHeight + 15 > this.SHOW_AREA_H){
				// Example: a sumHeight of 1000 gives 1015 > 418, so _btnsH = 1000 - 418 - 49 + 25
				// = 558 and _target.y ranges over [-558, 49]. A sumHeight of 400 gives 415, which
				// is not over 418, so no swipe is needed.
				this._btnsH = this._sumHeight - this.SHOW_AREA_H - this.TARGET_Y + 25; 
				this._isMustSwipe = true;
			}else{
				this._isMustSwipe = false;
			}
		}


		/// <summary>
		/// First pools units that are out of range. If none stay visible, it finds or creates one
		/// as an anchor, then walks prev and next links from the visible ends, adding units until
		/// an entry falls outside the window.
		/// </summary>
		private void _checkShowcaseVisible(){
			// 可視エリアに入る可能性があるものを見えた状態に変えます。
			var _visibleLen = this._visibleUnitList.Length;
			// Iterates backwards so RemoveAt does not shift indices that are still to be visited.
			while(_visibleLen-- > 0){
				var unit = this._visibleUnitList[_visibleLen];
				// Dataの位置はYは絶対値　Y = リスト全体の位置 + target.yで求める。
				var y = unit.getY() + this._target.y - this.TARGET_Y;
				// YがVISIBLE_MAXよりも小さいか、VISIBLE_MINよりも大きい場合は、非表示に逃す
				if(y < VISIBLE_MAX || VISIBLE_MIN < y){
					unit.setVisible(false);
					this._visibleUnitList.RemoveAt(_visibleLen);
					this._restUnitList.Add(unit);
				}
			}

			// ------------------------------------
			// 表示領域変更が起こった時は表示データは無いので、表示データを探しに行く
			LobbyChatData data = null;
			if(this._visibleUnitList.Length == 0){
				UnitChatLobby unit;
				// 画面要素で1個も見えていないという時は、二分探索で絶対にどれか見える状態の場所を探しに行く
				var begin = 0;
				var end = this._chatDataArr.Length;
				var center = 0;
				// Relies on y ascending with index. It narrows toward any entry inside the window,
				// and leaves with center on that entry.
				while(begin <= end){
					center = (begin + end) / 2;
					var y = this._chatDataArr[center].y + this._target.y - this.TARGET_Y;
					if(VISIBLE_MAX < y && y < VISIBLE_MIN){
						// いっこみつけてしもた・・・
						break;
					}else if(y <= VISIBLE_MAX){
						begin = center + 1;
					}else{
						end = center - 1;
					}
				}
				// 見つからない場合はどうするか・・・
				// とりあえず何も変えないで去っていってもらう。
				if(begin > end)return;

				data = this._chatDataArr[center];
				// 可視状態になっていない領域内のunitのほうが空いてる
				if(this._restUnitList.Length > 0){
					unit = this._restUnitList[this._restUnitList.Length - 1];
					this._restUnitList.RemoveAt(this._restUnitList.Length - 1);
					unit.init(data);
					unit.setY(data.y);
					unit.setVisible(true);
					this._visibleUnitList.Insert(0, unit);
				}else{
					var len = this._visibleUnitList.Length + this._restUnitList.Length;
					// 新規作成しかない・・
					this._target.AttachMovie(LINKAGE_UNIT, "unit" + len, -1, false, null, (LWF.Movie movie) =>
					{
						unit = new UnitChatLobby(movie);
						unit.init(data);
						unit.setY(data.y);
						unit.setVisible(true);
						this._visibleUnitList.Insert(0, unit);
					});
				}
			}
			// 見えるべき可視を判定し、可視・不可視を変更していく
			// 前端へ移行
			data = this._visibleUnitList[0].data.prev;
			while(data != null){
				// Dataの位置はYは絶対値　Y = リスト全体の位置 + target.yで求める。
				var y = data.y + this._target.y - this.TARGET_Y;
				if(VISIBLE_MAX < y){
					UnitChatLobby unit;
					// 作って再生成はコストがかさむので、一回利用した物があれば再利用する。
					if(this._restUnitList.Length > 0){
						unit = this._restUnitList[this._restUnitList.Length - 1];
						this._restUnitList.RemoveAt(this._restUnitList.Length - 1);
						unit.init(data);
						unit.setY(data.y);
						unit.setVisible(true);
						this._visibleUnitList.Insert(0, unit);
					}else{
						var len = this._visibleUnitList.Length + this._restUnitList.Length;
						// 新規作成しかない・・
						this._target.AttachMovie(LINKAGE_UNIT, "unit" + len, -1, false, null, (LWF.Movie movie) =>
						{
							unit = new UnitChatLobby(movie);
							unit.init(data);
							unit.setY(data.y);
							unit.setVisible(true);
							this._visibleUnitList.Insert(0, unit);
						});
					}
					data = data.prev;
				}else{
					break;
				}
			}
			// 後端へ移行
			data = this._visibleUnitList[this._visibleUnitList.Length - 1].data.next;
			while(data != null){
				// Dataの位置はYは絶対値　Y = リスト全体の位置 + target.yで求める。
				var y = data.y + this._target.y - this.TARGET_Y;
				if(VISIBLE_MIN > y){
					UnitChatLobby unit;
					// 作って再生成はコストがかさむので、一回利用した物があれば再利用する
					if(this._restUnitList.Length > 0){
						unit = this._restUnitList[this._restUnitList.Length - 1];
						this._restUnitList.RemoveAt(this._restUnitList.Length - 1);
						unit.init(data);
						unit.setY(data.y);
						unit.setVisible(true);
						this._visibleUnitList.Add(unit);
					}else{
						var len = this._visibleUnitList.Length + this._restUnitList.Length;
						// 新規作成しかない・・
						this._target.AttachMovie(LINKAGE_UNIT, "unit" + len, -1, false, null, (LWF.Movie movie) =>
						{
							unit = new UnitChatLobby(movie);
							unit.init(data);
							unit.setY(data.y);
							unit.setVisible(true);
							this._visibleUnitList.Add(unit);
						});
					}
					data = data.next;
				}else{
					break;
				}
			}
			// Recomputed here so _sumHeight and _btnsH reflect entries added by pushFront/pushBack
			// before the scroll bar is updated.
			this._update();
		}

		/// <summary>
		/// Clears every touch and frame handler first, so no old swipe or inertia handler keeps
		/// running. Passing true starts tracking right away, which is used when a press interrupts
		/// inertia.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false) {
			this._anyPressed = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if (shouldStartSwipeImmeidately) {
				this._startSwipe();
			} else {
				this._btnBase.AddEH(LwfButtonEvent.PRESS, () =>
				{
					this._startSwipe();
				});
			}
		}

		/// <summary>
		/// Records the start position and time, and hooks release and roll-out so the swipe always
		/// ends; per-frame movement is added only when the content is taller than the view.
		/// </summary>
		private void _startSwipe()
		{
			this.initTouchScale();

			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			this._t0 = this._t1 = Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;
			this._beforeY = this._firstY;
			this._beforeTargetY = this._target.y;

			this._btnBase.AddEH(LwfButtonEvent.RELEASE, () =>
			{
				this._endSwipe();
			});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () =>
			{
				this._endSwipe();
			});

			// スワイプ不可の際には必要のない部分
			if(!this._isMustSwipe)return;

			this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
			{
				var nx = this.touchX;
				var ny = this.touchY;
				var t = Time.time;
				// During the initial hold window _checkSwipe runs every frame. After it, the
				// position is sampled only when the touch moved or 0.3 s passed since the last
				// sample, which keeps _pY0/_pY1 as real movement.
				if(_t0 != 0){
					this._checkSwipe();
				}else if(this._pX1 != nx || this._pY1 != ny || t - this._t1 > 0.3f){
					this._t1 = t;
					this._pX0 = this._pX1;
					this._pX1 = nx;
					this._pY0 = this._pY1;
					this._pY1 = ny;

					this._checkSwipe();
				}
			});
		}

		/// <summary>
		/// Until the press counts as a drag it returns without moving, so a small tap does not
		/// scroll.
		/// </summary>
		private void _checkSwipe()
		{
			// MultipleExeから持ってきた
			var x = this.touchX;
			var y = this.touchY;
			if (this._t0 != 0)
			{
				var v = new Vector2(x - this._firstX, y - this._firstY);
				var d = v.magnitude;
				if (d < ScreenParameters.DragStartThreshold)
				{
					var t = Time.time;
					if (t - this._t0 > 0.3f)
					{
						this._t0 = 0;
					}
					else
					{
						return;
					}
				}
				else
				{
					this._t0 = 0;
				}
			}

			// スワイプ前に指が動いている場合は、初期値としてスワイプ前の最後の位置のYを利用する
			if(this._anyPressed) y = this._beforeY;

			// スワイプ可能の場合のみスワイプの動作を種立と成す
			this._target.y -= this._isMustSwipe ? this._beforeY - y : 0;
			if (this._target.y < -this._btnsH) {
				this._target.y = -this._btnsH;
			} else if (this._target.y > this.TARGET_Y) {
				this._target.y = this.TARGET_Y;
			}
			var my = this._target.y - this._beforeTargetY;
			// スワイプ可能ならペーパーエッジの動作を建てる
			this._paperEdge.setMove(my);
			this._setScrollBar();

			this._beforeY = y;
			this._beforeTargetY = _target.y;
			
			// スワイプされた新しい座標領域を計算して、ユニットを再度配置する
			this._checkShowcaseVisible();
		}

		/// <summary>
		/// Removes the drag handlers. A weak last movement, no scroll range or non-scrollable
		/// content returns straight to waiting for a press; otherwise inertia starts.
		/// </summary>
		private void _endSwipe()
		{
			// MultipleExeから持ってきた
			var x = this.touchX;
			var y = this.touchY;
			if (this._t0 != 0)
			{
				var v = new Vector2(x - this._firstX, y - this._firstY);
				var d = v.magnitude;
				if (d < ScreenParameters.DragStartThreshold)
				{
				}
				this._t0 = 0;
			}

			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// スワイプ開始点からスワイプ終了点を計算
			var my = _firstY - y;

			// スワイプ可能でないか、スワイプ力が弱い場合は終了していく
			this._movePower = this._isMustSwipe ? this._pY1 - this._pY0 : 0;
			if(this._movePower < 1 && this._movePower > -1 || this._btnsH <= 0 || !this._isMustSwipe){
				this._setSwipe();
				return;
			}

			// スワイプされた力がある場合は、機能を再設定するために再び、受け付けられるように待ち除外の時間を作る
			this._btnBase.AddEH(LwfButtonEvent.PRESS, () =>
			{
				this._setSwipe(true);
			});

			// 最終的な調整時間を生成
			this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
			{
				this._lastMoveSwipe();
			});
		}

		/// <summary>
		/// Runs each frame after a strong release, applying the decaying speed and clamping at
		/// either end; reaching an end or a speed under 1 stops it and re-arms the swipe.
		/// </summary>
		private void _lastMoveSwipe()
		{
			// Example: a speed of 10 becomes 8, 6.4 and so on; it first drops below 1 on the 11th
			// frame (about 0.86), and that last step is still applied.
			this._movePower *= 0.8f;
			var by = this._target.y;
			this._target.y += this._movePower;
			if(this._movePower < 1 && this._movePower > -1){
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				// スワイプに戻りましょう
				this._setSwipe();
			}
			// 超端に来たかどうかを計算する
			if (this._target.y < -this._btnsH) {
				this._target.y = -this._btnsH;
				// スワイプを閉じる
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				// スワイプに戻りましょう
				this._setSwipe();
			} else if (this._target.y > this.TARGET_Y) {
				this._target.y = this.TARGET_Y;
				// スワイプを閉じる
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				// スワイプに戻りましょう
				this._setSwipe();
			}
			// 変化量を垂れ込み部分に加える
			this._paperEdge.setMove(this._target.y - by);
			this._setScrollBar();
			this._checkShowcaseVisible();
			return;
		}

		/// <summary>
		/// Passes the view height, content height, top limit and current offset so the bar can size
		/// and place its thumb.
		/// </summary>
		private void _setScrollBar(){
			this._scrollBar.setScroll(this.SHOW_AREA_H, this._sumHeight, this.TARGET_Y, this._target.y);
		}

		/// <summary>
		/// Clears every frame and button handler first, so no callback runs on the fields set to
		/// null below.
		/// </summary>
		public override void finalize()
		{
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			var len = this._btnArr.Length;
			for (var i = 0; i < len; ++i)
			{
				var btn = this._btnArr[i];
				btn.finalize();
				this._target.DetachMovie("unit" + i);
				btn = null;
			}
			this._btnArr = null;
			this._target = null;
			this._btnBase = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._scrollMaskSet = null;
			this._scrollBar.finalize();
			this._scrollBar = null;
			base.finalize();
		}
	}
}
