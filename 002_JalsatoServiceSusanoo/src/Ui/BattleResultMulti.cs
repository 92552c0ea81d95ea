/*
 * Builds the multi-player battle record screen: up to four user rows, each in a fixed slot, and a
 * soldier detail popup opened on demand. init attaches one row per user, and a row's info press
 * becomes a SHOW_INFO event carrying that player's id. showSoldierDetail attaches a stretched
 * close button and the scroll; a press on that button fades the scroll out before it is finalized
 * and detached. finalize tears down rows, button and scroll in that order.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using UnityEngine;
	using LWF;
	
	//戦績
	internal class BattleResultMulti: ViewBase
	{
		private string LINKAGE_UNIT = "_battleResultMulti_unit";
		private string LINKAGE_SOLDIER_SCROLL = "_battleResultMulti_soldierScroll";
		private string LINKAGE_BTN_MC = "_common__btn_btnMc";
		
		private Movie _target1;
		private Movie _target2;
		private Movie _target3;
		private Movie _target4;
		/// <summary>
		/// The four slot clips in order; entry i receives the row for user i.
		/// </summary>
		private ListEx<Movie> _targetArr;
		private int WW = 960;
		private int HH = 640;
		
		private ListEx<UserUnitBattleResultMulti> _unitArr;
		
		private SoldierScrollBattleResultMulti _soldierScroll;
		private Movie _btnMcSoldierScroll;
		private Button _btnSoldierScroll;
		
		private float _width;
		private float _height;
		
		public BattleResultMulti(Movie mc, float width, float height): base(mc)
		{
			this._target1 = (Movie) mc.SearchMovieInstance("target1", true);
			this._target2 = (Movie) mc.SearchMovieInstance("target2", true);
			this._target3 = (Movie) mc.SearchMovieInstance("target3", true);
			this._target4 = (Movie) mc.SearchMovieInstance("target4", true);
			this._targetArr = new ListEx<Movie> {
				this._target1,
				this._target2,
				this._target3,
				this._target4
			};
			
			this._width = width;
			this._height = height;
		}
		
		/// <summary>
		/// userDataArr may hold at most four entries, one per slot in _targetArr. Each row clip is
		/// named "unit"+index inside its slot, and finalize relies on that name and on _unitArr and
		/// _targetArr sharing indices.
		/// </summary>
		public void init(ListEx<BattleResultMultiUserData> userDataArr) {
			BattleResultMulti self = this;
			
			self._unitArr = new ListEx<UserUnitBattleResultMulti>();
			int len = userDataArr.Length;
			for (int i = 0; i < len; i++)
			{
				BattleResultMultiUserData userData = userDataArr[i];
				Movie target = self._targetArr[i];
				target.AttachMovie(self.LINKAGE_UNIT, "unit"+i, -1, false, null,
				(Movie _mc) => 
				{
					UserUnitBattleResultMulti userUnitBattleResultMulti = new UserUnitBattleResultMulti(_mc);
					userUnitBattleResultMulti.AddEH(UserUnitBattleResultMulti.ON_INFO, () =>
					{ 
						// Reads the player id from index 1 of Movie.args, matching the {ON_INFO,
						// playerId} array that the row dispatches.
						self._showInfo((ulong)((object[])Movie.args)[1]);
					});
					userUnitBattleResultMulti.init(i, userData.PlayerId, userData.UserName, userData.IsSelf, userData.PercentNum);
					self._unitArr.Add(userUnitBattleResultMulti);
				});
			}
		}
		
		private void _showInfo(ulong playerId) {
			this.DispatchEventE(new object[]{ BattleResultMultiEvent.SHOW_INFO, playerId});
		}
		
		
		/// <summary>
		/// The close button is placed at the negated sum of this view's and its parent's offsets
		/// and stretched to _width × _height, so it spans that area from the parent's origin; a
		/// 100-wide button with _width 960 gets scaleX 9.6.
		/// </summary>
		public void showSoldierDetail(ListEx<SoldierData> lordDataArr, ListEx<SoldierData> soldierDataArr, string unionFlagName, float thisX, float thisY, float parentX, float parentY)
		{
			float pointPlusX = thisX+parentX;
			float pointPlusY = thisY+parentY;
			
			
			BattleResultMulti self = this;
			
			this.mc.AttachMovie(self.LINKAGE_BTN_MC, "btnMcSS", -1, false, null,
			(Movie _mc) =>
			{
				self._btnMcSoldierScroll = _mc;
				self._btnSoldierScroll = ButtonSearcher.search(self._btnMcSoldierScroll, "btn");
				self._btnMcSoldierScroll.x = -pointPlusX;
				self._btnMcSoldierScroll.y = -pointPlusY;
				self._btnMcSoldierScroll.scaleX = self._width / self._btnSoldierScroll.width;
				self._btnMcSoldierScroll.scaleY = self._height / self._btnSoldierScroll.height;
				
				self._btnSoldierScroll.AddEH(LwfButtonEvent.PRESS, () =>
				{
					self._hideSoldierScroll();
				});
			});
			
			this.mc.AttachMovie(self.LINKAGE_SOLDIER_SCROLL, "soldierScroll", -1, false, null,
			(Movie _mc) =>
			{
				self._soldierScroll = new SoldierScrollBattleResultMulti(_mc);
				self._soldierScroll.init(lordDataArr, soldierDataArr, unionFlagName);
				// Positions the scroll at half the 960×640 reference size minus this view's
				// offset; thisX 100 gives x 380.
				self._soldierScroll.setX(self.WW / 2 - thisX);
				self._soldierScroll.setY(self.HH / 2 - thisY);
				
			});
		}
		/// <summary>
		/// The close button and its listener are removed at once, while the scroll is finalized
		/// only after its alpha tween to 0 completes; with no scroll open, only the button is
		/// removed.
		/// </summary>
		private void _hideSoldierScroll(){
			this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);
			this.mc.DetachMovie("btnMcSS");
			this._btnSoldierScroll = null;
			this._btnMcSoldierScroll = null;
			
			BattleResultMulti self = this;
			if (this._soldierScroll != null) {
				this._soldierScroll.AddTween().Alpha(0).Duration(5).OnComplete(
				(Movie __) => 
				{
					self._onHideSoldierScroll();
				}).Start();
				
			}
		}
		private void _onHideSoldierScroll() {
			this._soldierScroll.finalize();
			this.mc.DetachMovie("soldierScroll");
			this._soldierScroll = null;
		}
		
		/// <summary>
		/// Expects init to have run, since _unitArr is created there. Each row's ON_INFO listener
		/// is cleared before the row is finalized and its "unit"+i clip detached from the matching
		/// slot; the close button and scroll are torn down only if still open.
		/// </summary>
		public override void finalize()
		{
			
			int len = this._unitArr.Length;
			for (int i = 0; i < len; i++)
			{
				UserUnitBattleResultMulti userUnitBattleResultMulti = this._unitArr[i];
				userUnitBattleResultMulti.ClearEH(UserUnitBattleResultMulti.ON_INFO);
				userUnitBattleResultMulti.finalize();
				
				Movie target = this._targetArr[i];
				target.DetachMovie("unit"+i);
					
				userUnitBattleResultMulti = null;
				target = null;
			}
			this._unitArr = null;
			this._targetArr = null;
			
			
			if (this._btnSoldierScroll != null) {
				this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);
				this.mc.DetachMovie("btnMcSS");
				this._btnSoldierScroll = null;
				this._btnMcSoldierScroll = null;
			}
			if (this._soldierScroll != null) {
				this._soldierScroll.finalize();
				this.mc.DetachMovie("soldierScroll");
				this._soldierScroll = null;
			}
			
			base.finalize();
		}
	}
	
	/// <summary>
	/// Event name dispatched by BattleResultMulti, with the selected player id as the second array
	/// element.
	/// </summary>
	internal class BattleResultMultiEvent {
		public static string SHOW_INFO = "SHOW_INFO_BattleResultMultiEvent";
	}
	
	/// <summary>
	/// Per-player input for init; the lord and soldier lists and the union flag name match the
	/// arguments showSoldierDetail passes on to the scroll.
	/// </summary>
	public class BattleResultMultiUserData {
		
		public ulong PlayerId {get; private set;}
		private string userName;
		private bool isSelf;
		private int percentNum;
		
		public ListEx<SoldierData> lordDataArr {get; private set;}
		public ListEx<SoldierData> soldierDataArr {get; private set;}
		
		public string useUnionFlagName {get; private set;}
		
		public BattleResultMultiUserData(ulong playerId, string userName, bool isSelf, int percentNum, ListEx<SoldierData> lordDataArr, ListEx<SoldierData> soldierDataArr, string useUnionFlagName) {
			this.PlayerId = playerId;
			this.userName = userName;
			this.isSelf = isSelf;
			this.percentNum = percentNum;
			this.lordDataArr = lordDataArr;
			this.soldierDataArr = soldierDataArr;
			this.useUnionFlagName = useUnionFlagName;
		}
		
		public string UserName
		{
			get { return this.userName; }
		}
		public bool IsSelf
		{
			get { return this.isSelf; }
		}
		public int PercentNum
		{
			get { return this.percentNum; }
		}
	}
	
}
