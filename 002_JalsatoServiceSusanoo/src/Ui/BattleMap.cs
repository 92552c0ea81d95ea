/*
 * Coordinates the battle-map screen from three child views: a header, a map view, and a stage view
 * that is attached under "targetStage" once an area is entered. Events from the child views become
 * BattleMapEvent dispatches that carry map, area and stage ids. The class keeps the current map
 * number and ids so that later calls know which map or area is on screen. init must run before any
 * other call, because it registers the map handlers and shows the first map. showArea creates the
 * stage view, backMap tears it down and returns to the map, and finalize releases all three views.
 */
using System;
using LWF;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Ui
{
	public class BattleMap : ViewBase
	{
		string LINKAGE_STAGE = "_battleMap_stageView";

		public MapViewBattleMap _mapView;
		private Movie _targetStage;
		public StageViewBattleMap _stageView;
		
		HeaderViewBattleMap _headerView;

		private int _nowMapNum;
		private int _nowAreaNum;
		private uint _nowMapId;
		private uint _nowAreaId;
		
		/// <summary>
		/// init and backMap keep only the first _mapLimit entries of the map list, so with 2 a list
		/// of five maps is cut to maps 1 and 2.
		/// </summary>
		private int _mapLimit = 2;

		private float _width;
		private float _height;
		private bool _isTablet;
		
		public BattleMap(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_isTablet = isTablet;
			
			// On tablets the layout is built at half the given size and the root movie is scaled
			// by 2, so the children still fill the screen; a width of 1536 gives _width 768.
			if (isTablet) {
				_width = MathEx.Floor(width * 0.5f);
				_height = MathEx.Floor(height * 0.5f);
				this.mc.scaleX = this.mc.scaleY = 2;
			} else {
				_width = width;
				_height = height;
			}
			
			_mapView = new MapViewBattleMap(this.mc.SearchMovieInstance("mapView"), _width, _height, isTablet);
			_targetStage = this.mc.SearchMovieInstance("targetStage");
			
			_headerView = new HeaderViewBattleMap(this.mc.SearchMovieInstance("header"), _width, isTablet);
			// The header starts 75 units above its rest position. It is tweened to Y 0 when a map
			// or area title is shown, and back to -75 while moving.
			_headerView.setY(-75);
			
			// Offsets the stage container by half the difference between the layout height and
			// 640; a _height of 1136 gives y 248.
			_targetStage.y = (_height - 640) / 2;
		}
		
		public void init(ListEx<MapData> mapDataArr, int mapNum, int numPricePvP, bool isEnoughPvP)
		{
			// Removes entries from the end down to index _mapLimit, which trims the caller's list
			// in place; a list at or under the limit is left unchanged.
			for (int i = mapDataArr.Count - 1; i >= _mapLimit; i--) {
				mapDataArr.Remove(mapDataArr[i]);
			}

			_nowMapNum = mapNum;
			
			_mapView.AddEH(MapViewBattleMap.PRE_GO_AREA, () => {
				// Movie.args from index 1 hold the values MapViewBattleMap passes to
				// DispatchEventE, in this order: map number, area number, area id.
				_preGoArea((int)Movie.args[1], (int)Movie.args[2], (uint)Movie.args[3]);
			});
			
			_mapView.AddEH(MapViewBattleMap.GO_AREA, () => {
				_goArea((int)Movie.args[1], (int)Movie.args[2], (uint)Movie.args[3]);
			});
			
			_mapView.AddEH(MapViewBattleMap.GO_PVP, () => {
				_goPvP();
			});
			
			_mapView.AddEH(MapViewBattleMap.MOVING, () => {
				DispatchE(BattleMapEvent.MOVING);
				_headerView.AddTween().Y(-75).Duration(5).Start();
			});

			_mapView.AddEH(MapViewBattleMap.BACK, () => {
				// Map numbers are 1-based, so the list index is one less; going back from map 2
				// reads mapDataArr[0].
				_nowMapNum -= 1;
				MapData mapData = mapDataArr[_nowMapNum-1];
				_nowMapId = mapData.MapId;
				
				_headerView.setTitle(true, mapData.IsClear, _nowMapNum, 0);
				_headerView.hideBtnBack();
				_headerView.AddTween().Y(0).Duration(5).Start();

				_mapView.showOtherMap (_nowMapNum);				
			});
			
			_mapView.AddEH(MapViewBattleMap.NEXT, () => {
				_nowMapNum += 1;
				MapData mapData = mapDataArr[_nowMapNum-1];
				_nowMapId = mapData.MapId;

				_headerView.setTitle(true, mapData.IsClear, _nowMapNum, 0);
				_headerView.hideBtnBack();
				_headerView.AddTween().Y(0).Duration(5).Start();

				_mapView.showOtherMap (_nowMapNum);
			});

			_mapView.AddEH(MapViewBattleMap.GOING_AREA, () => {
				_headerView.AddTween().Y(-75).Duration(5).Start();
			});
			
			_mapView.init(mapDataArr, mapNum, numPricePvP, isEnoughPvP);			
			
			_headerView.AddEH(HeaderViewBattleMap.BACK, () => {
				_back();
			});
			
			_headerView.AddEH(HeaderViewBattleMap.CLOSE, () => {
				// Close taps are ignored while the tutorial engine is busy.
				if (TutorialEngine.Instance.IsBusy == true) {
					return;
				}
				
				_close();
			});
			
			// mapNum must lie between 1 and the trimmed list length, or the indexing throws.
			MapData mapData2 = mapDataArr[mapNum-1];
			_nowMapId = mapData2.MapId;

			_headerView.setTitle(true, mapData2.IsClear, mapNum, 0);
			_headerView.hideBtnBack();
			_headerView.AddTween().Y(0).Duration(5).Start();
		}

		public void updateDarklordInfoOnMap (int areaNum, int restoreTime)
		{
			_mapView.updateDarklordInfoOnMap (areaNum, restoreTime);
		}

		public void hideDarklordInfoOnMap (int areaNum)
		{
			_mapView.hideDarklordInfoOnMap (areaNum);
		}

		public void hideAllDarklordInfoOnMap ()
		{
			_mapView.hideAllDarklordInfoOnMap ();
		}

		public void updateDarklordInfoOnArea (int stageNum, int nowHPNum, int maxHPNum, int restoreTime)
		{
			_stageView.restoreTimeCount (stageNum, nowHPNum, maxHPNum, restoreTime);
		}

		public void hideDarklordInfoOnArea (int stageNum)
		{
			_stageView.hideRestoreTime (stageNum);
		}
		
		public void showArea(uint areaId, ListEx<StageData> stageDataArr, int mapNum, int areaNum)
		{
			_nowAreaId = areaId;
			
			// The stage view exists only after the attach callback runs, so _stageView stays null
			// until then, and its handlers are bound to the new instance inside that callback.
			_targetStage.AttachMovie(LINKAGE_STAGE, "stageView", -1, false, null, (attachedMc) => {
				_stageView = new StageViewBattleMap(attachedMc, _width, _height, _isTablet);
				
				_stageView.AddEH(StageViewBattleMap.GO_STAGE, () => {
					_goStage((uint)Movie.args[1]);
				});
				
				_stageView.AddEH(StageViewBattleMap.SHOW_INFO, () => {
					if (TutorialEngine.Instance.IsBusy == true) {
						return;
					}
					
					_showInfo((uint)Movie.args[1]);
				});

				_stageView.init(stageDataArr);
			});
			
			// Area titles show the back button, which raises HeaderViewBattleMap.BACK and so, in
			// turn, BattleMapEvent.BACK.
			_headerView.setTitle(false, false, mapNum, areaNum);
			_headerView.showBtnBack();
			_headerView.AddTween().Y(0).Duration(5).Start();
		}
		
		public void refreshAreaData(ListEx<StageData> stageDataArr)
		{
			_stageView.init(stageDataArr);
		}
		
		public void backMap(ListEx<MapData> mapDataArr, int mapNum, int numPricePvP, bool isEnoughPvP)
		{
			// The whole return is skipped while the tutorial engine is busy, which leaves the
			// stage view in place.
			if (TutorialEngine.Instance.IsBusy == true) {
				return;
			}
			
			for (int i = mapDataArr.Count - 1; i >= _mapLimit; i--) {
				mapDataArr.Remove(mapDataArr[i]);
			}
			
			// Handlers are cleared before finalize and detach, so no stage event reaches this
			// class after the view is gone; nulling the field lets showArea attach a fresh view.
			if (_stageView != null) {
				_stageView.ClearEH(StageViewBattleMap.GO_STAGE);
				_stageView.ClearEH(StageViewBattleMap.SHOW_INFO);
				_stageView.finalize();
				_targetStage.DetachMovie("stageView");
				_stageView = null;
			}

			_mapView.back(mapDataArr, mapNum, numPricePvP, isEnoughPvP);
			MapData mapData = mapDataArr[mapNum-1];

			// The header slides out first. Only when that tween completes are the clear badge, the
			// map title and the back button updated, and the header slid back in.
			_headerView.AddTween().Y(-75).Duration(5).OnComplete((__)=>{
				if (mapData.IsClear) {
					_headerView.showMapClear();
				} else {
					_headerView.hideMapClear();
				}
				_headerView.setTitle(true, false, mapNum, 0);
				_headerView.hideBtnBack();
				_headerView.AddTween().Y(0).Duration(5).Start();
			}).Start();
		}

		public int getNowMapNum()
		{
			return _nowMapNum;
		}
		
		/// <summary>
		/// Reads the map view's own id, which showOtherMap updates, rather than the _nowMapId kept
		/// in this class.
		/// </summary>
		public uint getNowMapIdFromChild()
		{
			return _mapView.getNowMapId();
		}

		public uint getNowAreaId(){
			return _nowAreaId;
		}

		public void showMapClear(int mapNum)
		{
			_mapView.showMapClear();
			_headerView.showMapClear();
		}

		private void _preGoArea(int mapNum, int areaNum, uint areaId)
		{
			// Sends the map id held here, the area id and the area number; the mapNum argument is
			// not forwarded.
			DispatchEventE(BattleMapEvent.PRE_GO_AREA, _nowMapId, areaId, areaNum);
		}
		
		private void _goArea(int mapNum, int areaNum, uint areaId)
		{
			// Records the chosen map and area numbers before dispatching, so getNowMapNum matches
			// the area being entered.
			_nowMapNum = mapNum;
			_nowAreaNum = areaNum;

			DispatchEventE(BattleMapEvent.GO_AREA, _nowMapId, areaId);
		}
		
		private void _goPvP()
		{
			DispatchE(BattleMapEvent.GO_PVP);
		}

		private void _goStage(uint stageId)
		{
			DispatchEventE(BattleMapEvent.GO_STAGE, _nowAreaId, stageId);
		}
		
		private void _showInfo(uint stageId)
		{
			DispatchEventE(BattleMapEvent.SHOW_INFO, _nowAreaId, stageId);
		}
		
		private void _back()
		{
			DispatchE(BattleMapEvent.BACK);
		}
		
		private void _close()
		{
			DispatchE(BattleMapEvent.CLOSE);
		}
		
		#region IDisposable implementation
		/// <summary>
		/// Releases the stage view if one is attached, then the map view and the header, clearing
		/// each view's handlers before its finalize call.
		/// </summary>
		public override void finalize()
		{
			if(_stageView != null){
				_stageView.ClearEH(StageViewBattleMap.GO_STAGE);
				_stageView.ClearEH(StageViewBattleMap.SHOW_INFO);
				_stageView.finalize();
				_targetStage.DetachMovie("stageView");
				_stageView = null;
			}
			
			_targetStage = null;
			
			_mapView.ClearEH(MapViewBattleMap.PRE_GO_AREA);
			_mapView.ClearEH(MapViewBattleMap.GO_AREA);
			_mapView.ClearEH(MapViewBattleMap.GO_PVP);
			_mapView.ClearEH(MapViewBattleMap.MOVING);
			_mapView.ClearEH(MapViewBattleMap.BACK);
			_mapView.ClearEH(MapViewBattleMap.NEXT);
			_mapView.ClearEH(MapViewBattleMap.GOING_AREA);
			_mapView.finalize();
			_mapView = null;
			
			_headerView.ClearEH(HeaderViewBattleMap.BACK);
			_headerView.ClearEH(HeaderViewBattleMap.CLOSE);
			_headerView.finalize();
			_headerView = null;

			base.finalize();
		}
		#endregion
	}
}
