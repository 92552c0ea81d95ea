/*
 * Shows one map unit at a time inside "targetMap", along with a PvP price button and next/back
 * arrows for moving between maps. Map-unit events become this class's PRE_GO_AREA, GO_AREA and
 * GOING_AREA dispatches, carrying the map number, area number and area id. An arrow tap fades in a
 * black overlay and then dispatches NEXT or BACK; the owner answers with showOtherMap, which swaps
 * the unit and fades the overlay out. init must run first, because it stores the map list that
 * showOtherMap and back index and attaches the unit that back reuses.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class MapViewBattleMap : ViewBase
	{
		string LINKAGE_MAP_PREFIX = "_battleMap__mapView_mapUnit";
		string LINKAGE_EFFECT_MAP_CLEAR = "_battleMap__effect_effectMapClear";
		string LINKAGE_BLACK = "_battleMap__mapView__mapUnit_black";
		
		private ButtonPrice _btnPvP;
		/// <summary>
		/// Resting Y of the PvP button: init and back tween it to this value, and GOING_AREA tweens
		/// it down to _height, below the layout.
		/// </summary>
		private float Y_btnPvP;
		
		private Movie _targetMap;
		/// <summary>
		/// init and showOtherMap start this list empty and add the single unit they attach; back
		/// reads its first entry, so the attach callback must already have run.
		/// </summary>
		private ListEx<MapUnitBattleMap> _mapUnitArr;
		public MapUnitBattleMap _mapUnit;
		private SubButton _btnNext;
		private SubButton _btnBack;
		
		private Movie _black;
		private Button _btnBlack;
		
		private ListEx<MapData> _mapDataArr;
		private int _mapNum;

		private uint _nowMapId;
		
		private float _width;
		private float _height;
		private bool _isTablet;
		
		public MapViewBattleMap(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnPvP = new ButtonPrice(this.mc.SearchMovieInstance("btnPvPBattleMap"));
			Y_btnPvP = height - 208;
			_btnPvP.setX(width-313);
			_btnPvP.setY(height-208);

			_targetMap = this.mc.SearchMovieInstance("targetMap");
			
			_btnNext = new SubButton(this.mc.SearchMovieInstance("btnArrowNextBattleMap"));
			_btnBack = new SubButton(this.mc.SearchMovieInstance("btnArrowBackBattleMap"));
			_btnNext.setY(height/2);
			_btnNext.setX(width-37);
			_btnBack.setY(height/2);

			_width = width;
			_height = height;
			_isTablet = isTablet;
		}
		
		public static string PRE_GO_AREA = "PRE_GO_AREA_MapViewBattleMap";
		public static string GO_AREA = "GO_AREA_MapViewBattleMap";
		public static string GO_PVP = "GO_PVP_MapViewBattleMap";
		public static string GOING_AREA = "GOING_AREA_MapViewBattleMap";
		public static string MOVING = "MOVING_MapViewBattleMap";
		public static string NEXT = "NEXT_MapViewBattleMap";
		public static string BACK = "BACK_MapViewBattleMap";
		
		public void init(ListEx<MapData> mapDataArr, int mapNum, int numPricePvP, bool isEnoughPvP)
		{
			_btnPvP.setPrice("materia", numPricePvP, isEnoughPvP);
			_btnPvP.AddEH(SubButton.PRESS, () => {
				_goPvP();
			});
			_btnPvP.init();
			_btnPvP.AddTween().Y(Y_btnPvP).Duration(6).Start();

			_mapNum = mapNum;
			_mapDataArr = mapDataArr;
			_mapUnitArr = new ListEx<MapUnitBattleMap>();
			MapData nowMapData = _mapDataArr[_mapNum-1];
			_nowMapId = nowMapData.MapId;
			
			ListEx<AreaData> areaDataArr = nowMapData.AreaDataArr;

			// The unit is created in the attach callback, so _mapUnit and _mapUnitArr hold nothing
			// until it runs; the darklord methods below skip their work while _mapUnit is null.
			_targetMap.AttachMovie(LINKAGE_MAP_PREFIX + _mapNum, "map"+_mapNum, -1, false, null, (attachedMc) => {
				_mapUnit = new MapUnitBattleMap(attachedMc, _width, _height, _isTablet);
				
				_mapUnit.AddEH(MapUnitBattleMap.PRE_GO_AREA, () => {
					_preGoArea((int)Movie.args[1], (uint)Movie.args[2]);
				});
				
				_mapUnit.AddEH(MapUnitBattleMap.ON_GO_AREA, () => {
					// The arrows are unbound and hidden as soon as an area is entered, so no map
					// switch can start once an area is chosen.
					_btnBack.ClearEH(SubButton.PRESS);
					_btnBack.disable();
					_btnBack.setVisible(false);
					_btnNext.ClearEH(SubButton.PRESS);
					_btnNext.disable();
					_btnNext.setVisible(false);

					_goArea((int)Movie.args[1], (uint)Movie.args[2]);
				});

				_mapUnit.AddEH(MapUnitBattleMap.GOING_AREA, () => {
					_btnPvP.ClearEH(SubButton.PRESS);
					_btnPvP.disable();
					// Removes the PvP handler and slides the button down to the layout's bottom
					// edge before telling the owner that an area is being entered.
					_btnPvP.AddTween().Y(_height).Duration(6).Start();

					DispatchE(GOING_AREA);
				});
				
				_mapUnit.init(_mapNum, areaDataArr);
				_mapUnitArr.Add(_mapUnit);
			});
			
			_btnBack.AddEH(SubButton.PRESS, () => {
				_backMap();
			});
			_btnBack.init();
			
			_btnNext.AddEH(SubButton.PRESS, () => {
				_nextMap();
			});
			_btnNext.init();
			
			// Next stays hidden until the current map is cleared. The checks below then hide back
			// on map 1 and next on the last map, for example map 2 of a two-entry list.
			if (!nowMapData.IsClear) {
				_btnNext.setVisible (false);
			}

			if (_mapNum == 1) {
				_btnBack.ClearEH(SubButton.PRESS);
				_btnBack.disable();
				_btnBack.setVisible(false);
			} else if (_mapNum >= _mapDataArr.Length) {
				_btnNext.ClearEH(SubButton.PRESS);
				_btnNext.disable();
				_btnNext.setVisible(false);
			}
		}
		
		private void _goPvP()
		{
			_btnPvP.init();
			// The button is re-initialised on every press, but the PvP event is dropped while the
			// tutorial engine is busy.
			if (TutorialEngine.Instance.IsBusy == true) {
				return;
			}
			
			DispatchE(GO_PVP);
		}
		
		private void _preGoArea(int areaNum, uint areaId)
		{
			DispatchEventE(PRE_GO_AREA, _mapNum, areaNum, areaId);
		}
		
		private void _goArea(int areaNum, uint areaId)
		{
			// Notifies the tutorial engine of the area event before the arrows are disabled and
			// GO_AREA is dispatched.
			TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.NpcArea, null);
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.disable();
			_btnBack.setVisible(false);
			_btnNext.ClearEH(SubButton.PRESS);
			_btnNext.disable();
			_btnNext.setVisible(false);

			DispatchEventE(GO_AREA, _mapNum, areaNum, areaId);
		}
		
		private void _nextMap()
		{
			DispatchE(MOVING);
			
			// Removing both arrow handlers stops a second tap from starting another fade before
			// showOtherMap rebinds them.
			_btnBack.ClearEH(SubButton.PRESS);
			_btnNext.ClearEH(SubButton.PRESS);
			_addBlack(()=>{
				DispatchE(NEXT);
			});
		}
		
		private void _backMap()
		{
			DispatchE(MOVING);
			
			_btnBack.ClearEH(SubButton.PRESS);
			_btnNext.ClearEH(SubButton.PRESS);
			_addBlack(()=>{
				DispatchE(BACK);
			});
		}
		
		private void _addBlack(System.Action callback)
		{
			mc.AttachMovie(LINKAGE_BLACK, "black", -1, false, null, (attachedMc) => {
				_black = attachedMc;
				
				_btnBlack = ButtonSearcher.search(_black, "btn");
				// Scales the overlay so that its button's size matches the layout; a 100-wide
				// button with _width 640 gives scaleX 6.4.
				_black.scaleX = _width/_btnBlack.width;
				_black.scaleY = _height/_btnBlack.height;
				
				_black.alpha = 0;
				TweenLWF.LWFTween.AddTween(_black).Alpha(1).Duration(5).OnComplete((__) => {
					callback();
				}).Start();
			});
		}
		
		public int getMapNum()
		{
			return _mapNum;
		}
		
		public void showOtherMap(int mapNum)
		{
			for (int i = 0, limit = _mapUnitArr.Length; i < limit; i++) {
				MapUnitBattleMap mapUnit = _mapUnitArr[i];
				mapUnit.ClearEH(MapUnitBattleMap.PRE_GO_AREA);
				mapUnit.ClearEH(MapUnitBattleMap.ON_GO_AREA);
				mapUnit.finalize();
				// Detaches using the old _mapNum, so this loop must run before _mapNum is
				// reassigned below.
				_targetMap.DetachMovie("map" + _mapNum);
				if (mapUnit == _mapUnit) {
					_mapUnit = null;
				}
				mapUnit = null;
			}
			
			_mapNum = mapNum;
			_mapUnitArr = new ListEx<MapUnitBattleMap>();
			MapData nowMapData = _mapDataArr[_mapNum-1];
			_nowMapId = nowMapData.MapId;
			
			ListEx<AreaData> areaDataArr = nowMapData.AreaDataArr;

			_targetMap.AttachMovie(LINKAGE_MAP_PREFIX + _mapNum, "map"+_mapNum, -1, false, null, (attachedMc) => {
				_mapUnit = new MapUnitBattleMap(attachedMc, _width, _height, _isTablet);
				
				_mapUnit.AddEH(MapUnitBattleMap.PRE_GO_AREA, () => {
					_preGoArea((int)Movie.args[1], (uint)Movie.args[2]);
				});
				
				_mapUnit.AddEH(MapUnitBattleMap.ON_GO_AREA, () => {
					_goArea((int)Movie.args[1], (uint)Movie.args[2]);
				});

				_mapUnit.AddEH(MapUnitBattleMap.GOING_AREA, () => {
					_btnPvP.ClearEH(SubButton.PRESS);
					_btnPvP.disable();
					_btnPvP.AddTween().Y(_height).Duration(6).Start();

					DispatchE(GOING_AREA);
				});
				
				_mapUnit.init(_mapNum, areaDataArr);
				_mapUnitArr.Add(_mapUnit);
			});

			// Fades out and detaches the overlay that _addBlack attached, so showOtherMap expects
			// a NEXT or BACK transition to have set _black.
			TweenLWF.LWFTween.AddTween(_black).Alpha(0).Duration(5).OnComplete((__) => {
				mc.DetachMovie("black");
			}).Start();
			
			// Both arrows are rebound and shown, and then the same rules as in init hide them: the
			// clear check and the first-map and last-map checks.
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.AddEH(SubButton.PRESS, () => {
				_backMap();
			});
			_btnBack.enable();
			_btnBack.setVisible(true);
			_btnNext.ClearEH(SubButton.PRESS);
			_btnNext.AddEH(SubButton.PRESS, () => {
				_nextMap();
			});
			_btnNext.enable();
			_btnNext.setVisible(true);
			
			if (!nowMapData.IsClear) {
				_btnNext.setVisible (false);
			}

			if (_mapNum == 1) {
				_btnBack.ClearEH(SubButton.PRESS);
				_btnBack.disable();
				_btnBack.setVisible(false);
			} else if (_mapNum >= _mapDataArr.Length) {
				_btnNext.ClearEH(SubButton.PRESS);
				_btnNext.disable();
				_btnNext.setVisible(false);
			}
		}

		public void back(ListEx<MapData> mapDataArr, int mapNum, int numPricePvP, bool isEnoughPvP)
		{
			_mapDataArr = mapDataArr;
			_mapNum = mapNum;
			// Reuses the unit that is already attached instead of attaching a new one, and passes
			// it the area data of the given map.
			MapUnitBattleMap currMapUnit = _mapUnitArr[0];
			MapData nowMapData = _mapDataArr[_mapNum-1];
			
			ListEx<AreaData> currAreaDataArr = nowMapData.AreaDataArr;
			currMapUnit.back(currAreaDataArr);
			
			_btnPvP.AddEH(SubButton.PRESS, () => {
				_goPvP();
			});
			_btnPvP.init();
			_btnPvP.setVisible(true);
			_btnPvP.AddTween().Y(Y_btnPvP).Duration(6).Start();

			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.AddEH(SubButton.PRESS, () => {
				_backMap();
			});
			_btnBack.enable();
			_btnBack.setVisible(true);
			_btnNext.ClearEH(SubButton.PRESS);
			_btnNext.AddEH(SubButton.PRESS, () => {
				_nextMap();
			});
			_btnNext.enable();
			_btnNext.setVisible(true);
			
			if (!nowMapData.IsClear) {
				_btnNext.setVisible (false);
			}
			
			if (_mapNum == 1) {
				_btnBack.ClearEH(SubButton.PRESS);
				_btnBack.disable();
				_btnBack.setVisible(false);
			} else if (_mapNum >= _mapDataArr.Length) {
				_btnNext.ClearEH(SubButton.PRESS);
				_btnNext.disable();
				_btnNext.setVisible(false);
			}
		}

		public void showMapClear()
		{
			mc.AttachMovie(LINKAGE_EFFECT_MAP_CLEAR, "effectMapClear", -1, false, null, (attachedMc) => {
				Movie effectMapClearMc = attachedMc;
				effectMapClearMc.x = _width / 2;
				effectMapClearMc.y = _height / 2;
			});
		}

		public bool isShowingMapClearEffect()
		{
			// Reports whether a movie named "effectMapClear" is currently attached to the root.
			if (mc["effectMapClear"] != null) {
				return true;
			} else {
				return false;
			}
		}

		public uint getNowMapId()
		{
			return  _nowMapId;
		}

		public void updateDarklordInfoOnMap (int areaNum, int restoreTime)
		{
			if (_mapUnit != null) {
				_mapUnit.restoreTimeCount (areaNum, restoreTime);
			}
		}

		public void hideDarklordInfoOnMap (int areaNum)
		{
			if (_mapUnit != null) {
				_mapUnit.hideRestoreTime (areaNum);
			}
		}

		public void hideAllDarklordInfoOnMap ()
		{
			if (_mapUnit != null) {
				_mapUnit.hideAllRestoreTime ();
			}
		}
		
		/// <summary>
		/// Finalizes every map unit, then the three buttons, and detaches the clear effect if it is
		/// still attached, before the base teardown runs.
		/// </summary>
		public override void finalize()
		{
			for (int i = 0, limit = _mapUnitArr.Length; i < limit; i++) {
				MapUnitBattleMap mapUnit = _mapUnitArr[i];
				mapUnit.ClearEH(MapUnitBattleMap.PRE_GO_AREA);
				mapUnit.ClearEH(MapUnitBattleMap.ON_GO_AREA);
				mapUnit.finalize();
				_targetMap.DetachMovie("map");
				mapUnit = null;
			}
			
			_targetMap = null;
			
			_btnPvP.ClearEH(SubButton.PRESS);
			_btnPvP.finalize();
			_btnPvP = null;
			
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.finalize();
			_btnBack = null;
			
			_btnNext.ClearEH(SubButton.PRESS);
			_btnNext.finalize();
			_btnNext = null;

			if (mc["effectMapClear"] != null) {
				mc.DetachMovie("effectMapClear");
			}
			
			base.finalize();
		}
	}
}
