/*
 * Builds a battle map view from an LWF movie: the stage points point1 to point15 and the
 * connecting lines line1 to line14 are looked up by instance name, and a black overlay is
 * stretched to cover the screen. After construction, init binds each area's data to the point at
 * the same list index and reveals the line after it with a staggered animation. A point's press
 * events lead to _preGoArea and _goArea, which raise PRE_GO_AREA, then GOING_AREA at once and
 * ON_GO_AREA when the timeline reaches its event; back reverses the move and redraws the area.
 * Area numbers given to the public methods are 1-based indexes into the point list. LineMapUnit
 * wraps one line movie and switches it between its hide frame, an animated sequence and a static
 * clear or not-yet frame.
 */
using UnityEngine;


using LWF;


namespace Jalsato.Service.Susanoo.Ui {
    //--------------------------------------------------
    //	マップ個別要素のクラス
    //--------------------------------------------------
    public class MapUnitBattleMap : ViewBase
    {
        //ポイント系
        private StagePointMapUnit _point1;
        private StagePointMapUnit _point2;
        private StagePointMapUnit _point3;
        private StagePointMapUnit _point4;
        private StagePointMapUnit _point5;
        private StagePointMapUnit _point6;
        private StagePointMapUnit _point7;
        private StagePointMapUnit _point8;
        private StagePointMapUnit _point9;
        private StagePointMapUnit _point10;
        private StagePointMapUnit _point11;
        private StagePointMapUnit _point12;
        private StagePointMapUnit _point13;
        private StagePointMapUnit _point14;
        private StagePointMapUnit _point15;
        /// <summary>
        /// Holds only the point movies that exist, in name order from point1 to point15, so a
        /// missing instance shifts later points down one index; every method maps area number n to
        /// index n - 1 of this list.
        /// </summary>
        public ListEx<StagePointMapUnit> _pointArr;

        //ライン系
        private LineMapUnit _line1;
        private LineMapUnit _line2;
        private LineMapUnit _line3;
        private LineMapUnit _line4;
        private LineMapUnit _line5;
        private LineMapUnit _line6;
        private LineMapUnit _line7;
        private LineMapUnit _line8;
        private LineMapUnit _line9;
        private LineMapUnit _line10;
        private LineMapUnit _line11;
        private LineMapUnit _line12;
        private LineMapUnit _line13;
        private LineMapUnit _line14;
        /// <summary>
        /// Built the same way from line1 to line14; index i is the line drawn after area i + 1, so
        /// a map with n areas uses the first n - 1 entries.
        /// </summary>
        private ListEx<LineMapUnit> _lineArr;

        //マップ
        private LWF.Movie _black;
        private LWF.Button _btnBlack;
        private LWF.Movie _mapClearMc;

        //リンケージ
        //エフェクト
        private string LINKAGE_EFFECT_AREA_CLEAR = "_battleMap__effect_effectAreaClear";
        //マップクリア
        private string LINKAGE_MAPCLEAR = "_battleMap__mapView__mapUnit_mapClear";

        //座標
        private float _width;
        private float _height;
        /// <summary>
        /// Scale of the black movie as found in the movie, saved so finalize can put it back after
        /// the constructor has stretched it.
        /// </summary>
        private float _firstScaleX;
        private float _firstScaleY;

        //表示関係の変数
        private int _areaNum;
        /// <summary>
        /// _areaNum and _areaId are set by _goArea and read later by _onGoArea, so ON_GO_AREA
        /// reports the area that started the move.
        /// </summary>
        private uint _areaId;
        private int _nowMapNum;
        /// <summary>
        /// Area data from init, used by refreshStagePointMapUnit and hideAllRestoreTime; null until
        /// init runs.
        /// </summary>
        private ListEx<AreaData> _areaDataArr;

        //イベント用
        private string GO_AREA = "goArea_mapUnit";
        /// <summary>
        /// Names of LWF events raised from the movie timeline; _goArea and back register handlers
        /// for them.
        /// </summary>
        private string BACK_AREA = "backArea_mapUnit";

        /************************************************
        //	公開static
        ************************************************/
        public static string PRE_GO_AREA = "PRE_GO_AREA_MapUnitBattleMap";
        /// <summary>
        /// Event names sent as the first argument of DispatchEventE, followed by the area number
        /// and the area id.
        /// </summary>
        public static string ON_GO_AREA = "ON_GO_AREA_MapUnitBattleMap";
        public static string GOING_AREA = "GOING_AREA_MapUnitBattleMap";

        /************************************************
        //	公開メソッド
        ************************************************/
        public MapUnitBattleMap(LWF.Movie mc, float width, float height, bool isTablet):base(mc) {
            //ポイント系
            _pointArr = new ListEx<StagePointMapUnit>();
            // Each instance is searched twice, once to test for null and once to build the
            // wrapper; the order of these checks fixes the list order.
            if (this.mc.SearchMovieInstance("point1",true) != null) {
                _point1 = new StagePointMapUnit(this.mc.SearchMovieInstance("point1",true));
                _pointArr.Add(_point1);
            }
            if (this.mc.SearchMovieInstance("point2", true) != null) {
                _point2 = new StagePointMapUnit(this.mc.SearchMovieInstance("point2",true));
                _pointArr.Add(_point2);
            }
            if (this.mc.SearchMovieInstance("point3", true) != null) {
                _point3 = new StagePointMapUnit(this.mc.SearchMovieInstance("point3",true));
                _pointArr.Add(_point3);
            }
            if (this.mc.SearchMovieInstance("point4", true) != null) {
                _point4 = new StagePointMapUnit(this.mc.SearchMovieInstance("point4",true));
                _pointArr.Add(_point4);
            }
            if (this.mc.SearchMovieInstance("point5", true) != null) {
                _point5 = new StagePointMapUnit(this.mc.SearchMovieInstance("point5",true));
                _pointArr.Add(_point5);
            }
            if (this.mc.SearchMovieInstance("point6", true) != null) {
                _point6 = new StagePointMapUnit(this.mc.SearchMovieInstance("point6",true));
                _pointArr.Add(_point6);
            }
            if (this.mc.SearchMovieInstance("point7", true) != null) {
                _point7 = new StagePointMapUnit(this.mc.SearchMovieInstance("point7",true));
                _pointArr.Add(_point7);
            }
            if (this.mc.SearchMovieInstance("point8", true) != null) {
                _point8 = new StagePointMapUnit(this.mc.SearchMovieInstance("point8",true));
                _pointArr.Add(_point8);
            }
            if (this.mc.SearchMovieInstance("point9", true) != null) {
                _point9 = new StagePointMapUnit(this.mc.SearchMovieInstance("point9",true));
                _pointArr.Add(_point9);
            }
            if (this.mc.SearchMovieInstance("point10", true) != null) {
                _point10 = new StagePointMapUnit(this.mc.SearchMovieInstance("point10",true));
                _pointArr.Add(_point10);
            }
            if (this.mc.SearchMovieInstance("point11", true) != null) {
                _point11 = new StagePointMapUnit(this.mc.SearchMovieInstance("point11",true));
                _pointArr.Add(_point11);
            }
            if (this.mc.SearchMovieInstance("point12", true) != null) {
                _point12 = new StagePointMapUnit(this.mc.SearchMovieInstance("point12",true));
                _pointArr.Add(_point12);
            }
            if (this.mc.SearchMovieInstance("point13", true) != null) {
                _point13 = new StagePointMapUnit(this.mc.SearchMovieInstance("point13",true));
                _pointArr.Add(_point13);
            }
            if (this.mc.SearchMovieInstance("point14", true) != null) {
                _point14 = new StagePointMapUnit(this.mc.SearchMovieInstance("point14",true));
                _pointArr.Add(_point14);
            }
            if (this.mc.SearchMovieInstance("point15", true) != null) {
                _point15 = new StagePointMapUnit(this.mc.SearchMovieInstance("point15",true));
                _pointArr.Add(_point15);
            }

            //ライン系
            _lineArr = new ListEx<LineMapUnit>();
            if (this.mc.SearchMovieInstance("line1",true) != null) {
                _line1 = new LineMapUnit(this.mc.SearchMovieInstance("line1",true));
                _lineArr.Add(_line1);
            }
            if (this.mc.SearchMovieInstance("line2", true) != null) {
                _line2 = new LineMapUnit(this.mc.SearchMovieInstance("line2",true));
                _lineArr.Add(_line2);
            }
            if (this.mc.SearchMovieInstance("line3", true) != null) {
                _line3 = new LineMapUnit(this.mc.SearchMovieInstance("line3",true));
                _lineArr.Add(_line3);
            }
            if (this.mc.SearchMovieInstance("line4", true) != null) {
                _line4 = new LineMapUnit(this.mc.SearchMovieInstance("line4",true));
                _lineArr.Add(_line4);
            }
            if (this.mc.SearchMovieInstance("line5", true) != null) {
                _line5 = new LineMapUnit(this.mc.SearchMovieInstance("line5",true));
                _lineArr.Add(_line5);
            }
            if (this.mc.SearchMovieInstance("line6", true) != null) {
                _line6 = new LineMapUnit(this.mc.SearchMovieInstance("line6",true));
                _lineArr.Add(_line6);
            }
            if (this.mc.SearchMovieInstance("line7", true) != null) {
                _line7 = new LineMapUnit(this.mc.SearchMovieInstance("line7",true));
                _lineArr.Add(_line7);
            }
            if (this.mc.SearchMovieInstance("line8", true) != null) {
                _line8 = new LineMapUnit(this.mc.SearchMovieInstance("line8",true));
                _lineArr.Add(_line8);
            }
            if (this.mc.SearchMovieInstance("line9", true) != null) {
                _line9 = new LineMapUnit(this.mc.SearchMovieInstance("line9",true));
                _lineArr.Add(_line9);
            }
            if (this.mc.SearchMovieInstance("line10", true) != null) {
                _line10 = new LineMapUnit(this.mc.SearchMovieInstance("line10",true));
                _lineArr.Add(_line10);
            }
            if (this.mc.SearchMovieInstance("line11", true) != null) {
                _line11 = new LineMapUnit(this.mc.SearchMovieInstance("line11",true));
                _lineArr.Add(_line11);
            }
            if (this.mc.SearchMovieInstance("line12", true) != null) {
                _line12 = new LineMapUnit(this.mc.SearchMovieInstance("line12",true));
                _lineArr.Add(_line12);
            }
            if (this.mc.SearchMovieInstance("line13", true) != null) {
                _line13 = new LineMapUnit(this.mc.SearchMovieInstance("line13",true));
                _lineArr.Add(_line13);
            }
            if (this.mc.SearchMovieInstance("line14", true) != null) {
                _line14 = new LineMapUnit(this.mc.SearchMovieInstance("line14",true));
                _lineArr.Add(_line14);
            }

            _width = width;
            _height = height;

            _black = this.mc.SearchMovieInstance("black",true);
            // The hit area inside the black movie supplies the unscaled width and height used for
            // all sizing below.
            _btnBlack = ButtonSearcher.search(_black, "btn");

            _firstScaleX = _black.scaleX;
            _firstScaleY = _black.scaleY;

            // Centres the map on the screen using the overlay's current size; with width 1136, a
            // 100-wide hit area and scale 10, x = (1136 - 1000) / 2 = 68.
            this.mc.x = (_width - (_btnBlack.width * _black.scaleX)) / 2;
            this.mc.y = (_height - (_btnBlack.height * _black.scaleY)) / 2;
            // The overlay is then stretched so its hit area equals the screen size: 1136 / 100 =
            // 11.36 in the same example.
            float scaleX = _width / _btnBlack.width;
            _black.scaleX = scaleX;
            float scaleY = _height / _btnBlack.height;
            _black.scaleY = scaleY;
            // The overlay is a child of the centred map, so moving it by the negative map offset
            // (-68 in the example) puts its top-left corner at the screen origin.
            _black.x = -this.mc.x;
            _black.y = -this.mc.y;
            // Stays hidden until _goArea shows it and fades it in.
            _black.Visible = false;
        }


        //初期化
        public void init(int mapNum, ListEx<AreaData> areaDataArr) {
            // Must run after construction and before any method that reads _areaDataArr; mapNum is
            // also kept for refreshStagePointMapUnit.
            _nowMapNum = mapNum;
            _areaDataArr = areaDataArr;

            //パーツセット
            int max = areaDataArr.Length;
            for (int i = 0; i < max; i++) {
                AreaData areaData = (AreaData)areaDataArr[i];
                // The list index pairs area i with the i-th found point.
                StagePointMapUnit point = _pointArr[i];
                if (point != null) {
                    // Each handler reads the area number from LWF.Movie.args[1] and the area id
                    // from args[2] at the moment the event fires, so these casts must match what
                    // the point sends.
                    point.AddEH(StagePointMapUnit.PRE_ON_PRESS, () => {
                        _preGoArea((int)LWF.Movie.args[1], (uint)LWF.Movie.args[2]);
                    });
                    point.AddEH(StagePointMapUnit.ON_PRESS, () => {
                        _goArea((int)LWF.Movie.args[1], (uint)LWF.Movie.args[2]);
                    });
                    point.AddEH(StagePointMapUnit.HIDE_ANIMATION, () => {
                        _hideAnimation((int)LWF.Movie.args[1]);
                    });
                    // The final argument is true here, while refreshStagePointMapUnit passes false
                    // for it.
                    point.init(mapNum,areaData.AreaId,areaData.AreaNum, areaData.IsYet, areaData.IsNew, areaData.IsClear, areaData.IsDarkLord,areaData.DarkLordName, true);
                }
                LineMapUnit line = null;
                if (i < max - 1) {
                    line = (LineMapUnit)_lineArr[i];
                }
                if (line != null) {
                    // Passing i as the id makes each line wait i * 2 before animating, so the
                    // lines appear one after another along the route.
                    line.show(i, areaData.IsClear, true);
                }
            }
            // Parks the map timeline on the def label.
            mc.GotoAndStop("def");
        }

        //表示アニメーション非表示
        private void _hideAnimation(int areaNum) {
            // Hides every point except the one whose area number matches, plus all lines, so only
            // the pressed point stays on screen.
            int max = _pointArr.Length;
            for (int i = 0; i < max; i++) {
                StagePointMapUnit point = _pointArr[i];
                if (point != null && point.getAreaNum() != areaNum) {
                    point.hide();
                }
            }

            max = _lineArr.Length;
            for (int i = 0; i < max; i++) {
                LineMapUnit line = _lineArr[i];
                if (line != null) {
                    line.hide();
                }
            }
        }

        //new表示開放
        public void setNew(int areaNum,bool isNew) {
            // areaNum is 1-based; area 1 is the first entry of _pointArr.
            StagePointMapUnit btn = (StagePointMapUnit)_pointArr[areaNum - 1];
            btn.setNew(isNew);
        }
        
        //ステージクリアのエフェクト表示
        public void showClearEffect(int areaNum) {
            // The point is captured so the load callback below can place the effect on it.
            var point = _pointArr[areaNum - 1];
            // The effect is attached under the fixed name effect, which finalize looks up and
            // detaches.
            mc.AttachMovie(LINKAGE_EFFECT_AREA_CLEAR,
                "effect",
                -1,
                false,
                (_) => { },
                m => {
                    // The second callback receives the attached movie and moves it to the point's
                    // coordinates in the map.
                    LWF.Movie ef = m;
                    ef.x = point.getX();
                    ef.y = point.getY();
                },
                (_) => { },
                (_) => { },
                (_) => { },
                (_) => { }
            );
        }

        //タイマーリストア
        public void restoreTimeCount(int areaNum,int restoreTime) {
            StagePointMapUnit btn = (StagePointMapUnit)_pointArr[areaNum - 1];
            btn.restoreTimeCount(restoreTime);
        }

        //スタミナ回復時間を消す処理
        public void hideRestoreTime(int areaNum) {
            StagePointMapUnit btn = (StagePointMapUnit)_pointArr[areaNum - 1];
            btn.hideRestoreTime();
        }

        public void hideAllRestoreTime() {
            // Does nothing before init; otherwise clears the timer on areas 1 to Count, one call
            // per area in the data.
            if (_areaDataArr != null) { 
                for (int i = 0; i < _areaDataArr.Count; i++) {
                    hideRestoreTime(i + 1);
                }
            }
        }

        //特定ポイントイベント処理更新
        public void refreshStagePointMapUnit(int areaNum) {
            // Rebinds the two press handlers and reinitialises one point from the stored data with
            // the map number saved by init; the HIDE_ANIMATION handler from init is not registered
            // again here.
            AreaData areaData = (AreaData)_areaDataArr[areaNum - 1];
            var point = (StagePointMapUnit)_pointArr[areaNum - 1];
            point.AddEH(StagePointMapUnit.PRE_ON_PRESS, () => {
                _preGoArea((int)LWF.Movie.args[1], (uint)LWF.Movie.args[2]);
            });
            point.AddEH(StagePointMapUnit.ON_PRESS, () => {
                _goArea((int)LWF.Movie.args[1], (uint)LWF.Movie.args[2]);
            });
            point.init(_nowMapNum,areaData.AreaId,areaData.AreaNum, areaData.IsYet, areaData.IsNew, areaData.IsClear, areaData.IsDarkLord, areaData.DarkLordName, false);
        }

        //予備進むボタン
        private void _preGoArea(int areaNum, uint areaId) {
            // Raised on the pre-press event; no state changes here.
            DispatchEventE(new object[] { PRE_GO_AREA, areaNum, areaId });
        }

        //エリア進む
        public void _goArea(int areaNum, uint areaId) {
            // Stored so _onGoArea can report them when the timeline event arrives.
            _areaNum = areaNum;
            _areaId = areaId;
            // Registered before the label is played, so the timeline's goArea_mapUnit event calls
            // _onGoArea when it is reached.
            lwfSetEventHandler(GO_AREA,(m, _) => {
                _onGoArea();
            });
            // Each area has its own timeline label; area 3 plays goArea3.
            string labelName = "goArea" +areaNum;
            mc.GotoAndPlay(labelName);
            _black.Visible = true;
            _black.alpha = 0f;
            // The overlay starts at alpha 0 and tweens to 0.6 over a duration of 6.
            TweenLWF.LWFTween.AddTween(_black).Alpha(0.6f).Duration(6).Start();

            // GOING_AREA goes out right away, ahead of ON_GO_AREA, which waits for the timeline
            // event.
            DispatchEventE(new object[] { GOING_AREA, areaNum, areaId });
        }

        //進みエリア
        private void _onGoArea() {
            DispatchEventE(new object[] { ON_GO_AREA, _areaNum, _areaId});
        }


        //戻り
        public void back(ListEx<AreaData> areaDataArr) {
            // The handler captures the areaDataArr passed to back, so the redraw uses that data
            // and not the data from init.
            lwfSetEventHandler(BACK_AREA, (m, 　_) => {
                _showArea(areaDataArr);
            });
            // Resumes the stopped timeline; when it raises backArea_mapUnit, _showArea redraws the
            // area.
            mc.Play();
            // Fades the overlay back to 0; _showArea then hides it.
            TweenLWF.LWFTween.AddTween(_black).Alpha(0).Duration(6).Start();
        }

        //今のエリア非表示
        private void _hideArea() {
            // Hides every point and line, with no null checks.
            int max = _pointArr.Length;
            for (int i = 0; i < max; i++) {
                StagePointMapUnit point = _pointArr[i];
                point.hide();
            }
            max = _lineArr.Length;
            for (int i = 0; i < max; i++) {
                LineMapUnit line = _lineArr[i];
                line.hide();
            }
        }

        //エリア表示
        private void _showArea(ListEx<AreaData> areaDataArr) {
            _black.Visible = false;

            int max = areaDataArr.Length;
            for (int i = 0; i < max; i++) {
                StagePointMapUnit point = _pointArr[i];
                AreaData areaData = (AreaData)areaDataArr[i];
                if (point != null) {
                    // Points are shown with the new state flags instead of being reinitialised, so
                    // their handlers are left as they were.
                    point.show(areaData.IsYet, areaData.IsClear, areaData.IsNew, true);
                }
            }

            // One line fewer than areas, as in init.
            max = areaDataArr.Length - 1;
            for (int i = 0; i < max; i++) {
                AreaData areaData = (AreaData)areaDataArr[i];
                LineMapUnit line = _lineArr[i];
                if (line != null) {
                    // hide first resets the line to its hide frame so the animated show starts
                    // over.
                    line.hide();
                    line.show(i, areaData.IsClear, true);
                }
            }
        }

        override public void finalize() { 
            int max = _pointArr.Length;
            for (int i = 0; i < max; i++) {
                StagePointMapUnit point = (StagePointMapUnit)_pointArr[i];
                // Only the HIDE_ANIMATION handlers are cleared here before each point's own
                // finalize.
                point.ClearEH(StagePointMapUnit.HIDE_ANIMATION);
                point.finalize();
                point = null;
            }

            _pointArr = null;

            max = _lineArr.Length;
            for (int i = 0; i < max; i++) {
                LineMapUnit line = (LineMapUnit)_lineArr[i];
                line.finalize();
                line = null;
            }

            _lineArr = null;
            
            // Puts back the scale saved in the constructor, undoing the stretch to screen size.
            _black.scaleX = _firstScaleX;
            _black.scaleY = _firstScaleY;
            _btnBlack = null;

            _black = null;
            // The effect exists only after showClearEffect, so it is detached only when found.
            if (mc["effect"] != null) {
                mc.DetachMovie("effect");
            }
            base.finalize();
        }
    }

    //--------------------------------------------------
    //	線系の処理
    //--------------------------------------------------
    class LineMapUnit : ViewBase {
        public LineMapUnit(LWF.Movie mc):base(mc) {
            // A new line starts stopped and invisible; show is what makes it appear.
            this.mc.Stop();
            setVisible(false);
        }

        public void show(int id, bool isClear, bool isAnimation) {
            // Animated mode waits id * 2 in a tween, then plays the clear or yet sequence; the
            // line is made visible at once, before the delay ends.
            if (isAnimation) {
                AddTween().Delay(id * 2).OnComplete(__ => {
                    if (isClear) {
                        this.mc.GotoAndPlay("clear");
                    } else {
                        this.mc.GotoAndPlay("yet");
                    }
                }).
                Start();
                setVisible(true);
            } else {
                // Static mode jumps straight to the onClear or onYet frame.
                if (isClear) {
                    mc.GotoAndStop("onClear");
                } else {
                    mc.GotoAndStop("onYet");
                }
                setVisible(true);
            }
        }

        public void hide() {
            // Only moves to the hide frame and leaves setVisible unchanged, so a later show plays
            // from there.
            mc.GotoAndStop("hide");
        }
    }
}
