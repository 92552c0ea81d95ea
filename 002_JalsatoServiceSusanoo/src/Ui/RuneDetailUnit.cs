
/*
 * Renders one rune's detail card and turns its buttons and horizontal swipes into events for the
 * owning view. The constructor finds the child movies, and init fills them from a RuneData in one
 * of two layouts. The repairing layout shows a countdown and disabled repair and sell buttons; the
 * normal layout shows a usable-count gauge and active buttons. setRepairRestTime is called
 * repeatedly to refresh the countdown and switch layouts when the repair state changes. Swipes on
 * the base button compare touchX at press and release and dispatch BACK or NEXT, while the other
 * buttons dispatch EQUIP, REPAIR, SELL, SET_FAVORITE or REMOVE_FAVORITE with the rune.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneDetailUnit : ViewBase
	{
		/// <summary>
		/// Event names dispatched by this unit; they differ from RuneDetailEvent's strings, so the
		/// owner subscribes to these.
		/// </summary>
		public static string SELL = "SELL_RuneDetailUnit";
		public static string REPAIR = "REPAIR_RuneDetailUnit";
		public static string EQUIP = "EQUIP_RuneDetailUnit";
		public static string SET_FAVORITE = "SET_FAVORITE_RuneDetailUnit";
		public static string REMOVE_FAVORITE = "REMOVE_FAVORITE_RuneDetailUnit";
		public static string BACK = "BACK_RuneDetailUnit";
		public static string NEXT = "NEXT_RuneDetailUnit";
		private SubButton _btnEquip;
		private ButtonPrice _btnRepair;
		private ButtonPrice _btnSell;
		private BtnStarRuneDetail _btnStar;
		private LWF.Button _btnBase;
		private LWF.Movie _repairView;
		private NumDigit3 _maxNum;
		/// <summary>
		/// Horizontal offsets of maxNum from nowNum, indexed by the digit count of the usable
		/// number.
		/// </summary>
		private ListEx<int> _xArr;
		private NumDigit3 _nowNum;
		private GaugeBarNoTexture _gaugeBar;
		/// <summary>
		/// target1 to target3 receive the rune effect units, one effect per target in order.
		/// </summary>
		private LWF.Movie _target1;
		private LWF.Movie _target2;
		private LWF.Movie _target3;
		private ListEx<LWF.Movie> _targetArr;
		private LWF.Movie _equipLord;
		private LWF.Movie _iconTarget;
		private LWF.Movie _runeTarget;
		private LWF.Movie _newMc;
		private LWF.Movie _targetRestTime;
		private RestTimeView _restTimeView;
		private string LINKAGE_RESTTIME;
		private ListEx<RuneEffectUnitRuneDetail> _runeEffectArr;
		private string LINKAGE_RE;
		private RuneData _runeData;
		private float _firstX;
		/// <summary>
		/// Minimum horizontal drag between press and release that counts as a swipe rather than a
		/// tap.
		/// </summary>
		private float SWIPE_DISTANCE = 50;
		/// <summary>
		/// Total rune count, compared with the rune id to decide whether a NEXT swipe is allowed.
		/// </summary>
		private float _numAllRune;

		/// <summary>
		/// Only looks up child movies and wraps the buttons; nothing is filled in until init.
		/// </summary>
		public RuneDetailUnit (LWF.Movie mc) : base (mc)
		{
			ListEx<int> xArr = new ListEx<int> ();
			xArr.Add (0);
			xArr.Add (16);
			xArr.Add (32);
			xArr.Add (47);
			this._xArr = xArr;
			LINKAGE_RE = "_runeDetail__unit_runeEffect";
			LINKAGE_RESTTIME = "_runeDetail__unit_restTimeView";
			_btnEquip = new SubButton (this.mc.SearchMovieInstance ("btnEquipRuneDetail", true));
			_btnRepair = new ButtonPrice (this.mc.SearchMovieInstance ("btnRepairRuneDetail", true));
			_btnSell = new ButtonPrice (this.mc.SearchMovieInstance ("btnSellRuneDetail", true));
			_btnStar = new BtnStarRuneDetail (this.mc.SearchMovieInstance ("btnStar", true));
			_btnBase = ButtonSearcher.search (this.mc, "btnBase");
			_maxNum = new NumDigit3 (this.mc.SearchMovieInstance ("maxNum", true));
			_nowNum = new NumDigit3 (this.mc.SearchMovieInstance ("nowNum", true));
			_gaugeBar = new GaugeBarNoTexture (this.mc.SearchMovieInstance ("gaugeBar", true));
			_runeTarget = this.mc.SearchMovieInstance ("runeTarget", true);
			_target1 = this.mc.SearchMovieInstance ("target1", true);
			_target2 = this.mc.SearchMovieInstance ("target2", true);
			_target3 = this.mc.SearchMovieInstance ("target3", true);
			ListEx<LWF.Movie> targetArr = new ListEx<LWF.Movie> ();
			targetArr.Add (_target1);
			targetArr.Add (_target2);
			targetArr.Add (_target3);
			_targetArr = targetArr;
			_equipLord = this.mc.SearchMovieInstance ("equipLord", true);
			_iconTarget = _equipLord.SearchMovieInstance ("iconTarget", true);
			_repairView = this.mc.SearchMovieInstance ("repairView", true);
			_targetRestTime = this.mc.SearchMovieInstance ("targetRestTime", true);
			_newMc = this.mc.SearchMovieInstance ("newMc", true);
		}

		/// <summary>
		/// numAllRune caps NEXT swipes. fromLottery zeroes the sell price and hides all action
		/// buttons; RuneDetail passes its not-player's-rune flag here.
		/// </summary>
		public void init (RuneData runeData, float numAllRune, bool fromLottery = false)
		{
			this._runeData = runeData;
			this._numAllRune = numAllRune;
			RuneDetailUnit self = this;
			// Repairing layout: a countdown view is attached and the gauge and counts are hidden.
			// Repair and sell show prices but stay disabled, while equip stays active.
			if (this._runeData.getIsRepair ()) {
				this._repairView.Visible = true;
				this._targetRestTime.AttachMovie (LINKAGE_RESTTIME, "restTimeView", -1, false, null, delegate(LWF.Movie mc) {
					self._restTimeView = new RestTimeView (mc, false);
					self._restTimeView.timeCount (self._runeData.getRepairTime (), true);
				}, null, null, null, null);
				this._gaugeBar.setParam (0, 0);
				this._gaugeBar.setVisible (false);
				this._maxNum.setNum (0);
				this._maxNum.setVisible (false);
				this._nowNum.setNum (0);
				this._nowNum.setVisible (false);
				this._btnRepair.ClearEH (SubButton.PRESS);
				this._btnRepair.setPrice (this._runeData.getNumRepairType (), this._runeData.getNumRepair (), this._runeData.getIsEnoughRepair ());
				this._btnRepair.disable ();
                this._btnSell.ClearEH(SubButton.PRESS);
                this._btnSell.setPrice(this._runeData.getNumSellType(), this._runeData.getRune().SellPrice, true);
				this._btnSell.disable ();
				this._btnEquip.AddEH (SubButton.PRESS, () => {
					self._equip ();
				});
				this._btnEquip.init ();
				// txtUse gets master text 23000000 here and 23000001 in the normal layout;
				// setRepairRestTime swaps between the same two.
				string txtSp = MasterText.GetText (23000000);
				this.setTxt ("txtUse", txtSp);
				this._newMc.Visible = false;
			} else {
				// Normal layout: all three buttons are active, and the gauge and counts show
				// usable out of max.
				this._btnRepair.AddEH (SubButton.PRESS, () => {
					self._repair ();
				});
				this._btnRepair.setPrice (this._runeData.getNumRepairType (), this._runeData.getNumRepair (), this._runeData.getIsEnoughRepair ());
				this._btnRepair.init ();
				this._btnEquip.AddEH (SubButton.PRESS, () => {
					self._equip ();
				});
				this._btnEquip.init ();
				this._btnSell.AddEH (SubButton.PRESS, () => {
					self._sell ();
				});
                var sellPrice = fromLottery ? 0 : this._runeData.getRune().SellPrice;
                this._btnSell.setPrice(this._runeData.getNumSellType(), sellPrice, true);
                this._btnSell.init();
				this._repairView.Visible = false;
				// Drops any countdown view left from an earlier repairing layout.
				if (this._restTimeView != null) {
					this._restTimeView.finalize ();
					this._targetRestTime.DetachMovie ("restTimeView");
					this._restTimeView = null;
				}
				this._gaugeBar.setParam (this._runeData.getNumUsable (), this._runeData.getNumMaxUsable ());
				this._gaugeBar.setVisible (true);
				this._nowNum.setNum (this._runeData.getNumUsable ());
				this._nowNum.setVisible (true);
				// maxNum is positioned after nowNum by the digit count; e.g. 12 usable has 2
				// digits, so maxNum sits 32 to the right of nowNum.
				string tempStr = "" + this._runeData.getNumUsable ();
				int tempInt = tempStr.Length;
				this._maxNum.setX (_nowNum.getX () + this._xArr [tempInt]);
				this._maxNum.setNum (this._runeData.getNumMaxUsable ());
				this._maxNum.setVisible (true);
				string txtNd = MasterText.GetText (23000001);
				this.setTxt ("txtUse", txtNd);
				this._newMc.Visible = this._runeData.getIsNew ();
			}
			// Each effect i is attached into the i-th of the three targets as child "re" + i, and
			// finalize detaches by the same names. The units are added to _runeEffectArr inside
			// the attach callback.
			this._runeEffectArr = new ListEx<RuneEffectUnitRuneDetail> ();
			ListEx<RuneEffectData> rERow = this._runeData.getEffects ();
			ListEx<RuneEffectData> rER = rERow;
			for (int i = rER.Length, ri = 0; ri < i; ri++) {
				RuneEffectData re = rER [ri];
				LWF.Movie mctmp = this._targetArr [ri];
				mctmp.AttachMovie (this.LINKAGE_RE, "re" + ri, -1, false, null, delegate(LWF.Movie mc) {
					RuneEffectUnitRuneDetail reu = new RuneEffectUnitRuneDetail (mc);
					reu.init (re.target, re.effect, re.jTarget, re.jEffect, re.isPercent, re.value);
					self._runeEffectArr.Add (reu);
				}, null, null, null, null);
			}
			// The star's state starts from the rune's favourite flag.
			this._btnStar.AddEH (BtnStarRuneDetail.PRESS, 
				() => {
					this._pressStar ();
				});
			this._btnStar.init (this._runeData.getIsFavorite ());
			// Pressing the base arms swipe detection; see _checkSwipe.
			this._btnBase.AddEH (LWF.LwfButtonEvent.PRESS, () => {
				self._checkSwipe ();
			});
			this._attachLWF (_runeTarget, "rune_l." + this._runeData.getName (), "rune", null, false);
			mc.SetText ("txtRuneName", this._runeData.getJName ());
			mc.SetText ("txtExp", this._runeData.getExp ());
			// The equipping lord's icon is attached only when the rune is equipped.
			if (this._runeData.getIsEquip () == false) {
				this._equipLord.Visible = false;
			} else {
				this._equipLord.Visible = true;
				this._attachLWF (_iconTarget, "icon_s." + this._runeData.getEquipLordName (), "icon", null, false);
			}
			// Hides all four actions after they were set up above; the helpers also disable them
			// and clear the star's handlers.
			if (fromLottery) {
				this.SetEquipButtonVisible (false);
				this.SetRepairButtonVisible (false);
				this.SetSellButtonVisible (false);
				this.SetStarButtonVisible (false);
			}
		}
		
		/// <summary>
		/// Called by RuneDetail.update with the remaining repair time t. The repair button is
		/// enabled only when the rune is not repairing and usable is below max. It is toggled only
		/// when its state differs, so handlers are not stacked. Price and countdown refresh on
		/// every call. repairView.Visible records which layout is showing, so the layout is rebuilt
		/// only when the repair flag disagrees with it, e.g. after update clears the flag once time
		/// runs out.
		/// </summary>
		public void setRepairRestTime (int t)
		{
			RuneDetailUnit self = this;
			RuneData runeData = _runeData;
			if (runeData.getIsRepair () || runeData.getNumUsable () == runeData.getNumMaxUsable ()) {
				if (this._btnRepair.isEnabled () == true) {
					this._btnRepair.ClearEH (SubButton.PRESS);
					this._btnRepair.disable ();
				}
			} else {
				if (this._btnRepair.isEnabled () == false) {
					this._btnRepair.ClearEH (SubButton.PRESS);
					this._btnRepair.AddEH (SubButton.PRESS, () => {
						self._repair ();
					});
					this._btnRepair.enable ();
				}
			}
			this._btnRepair.setPrice (runeData.getNumRepairType (), runeData.getNumRepair (), runeData.getIsEnoughRepair ());
			if (this._restTimeView != null) {
				this._restTimeView.timeCount (t, true);
			}
			if (runeData.getIsRepair () == true) {
				if (this._repairView.Visible == false) {
					this._btnSell.ClearEH (SubButton.PRESS);
					this._btnSell.disable ();
					string txtSp = MasterText.GetText (23000000);
					this.setTxt ("txtUse", txtSp);
					this._repairView.Visible = true;
					// The countdown starts from the rune's own repair time; later calls pass t to
					// it.
					this._targetRestTime.AttachMovie (LINKAGE_RESTTIME, "restTimeView", -1, false, null, delegate(LWF.Movie mc) {
						self._restTimeView = new RestTimeView (mc, false);
						self._restTimeView.timeCount (self._runeData.getRepairTime (), true);
					}, null, null, null, null);
					this._gaugeBar.setParam (0, 0);
					this._gaugeBar.setVisible (false);
					this._maxNum.setNum (0);
					this._maxNum.setVisible (false);
					this._nowNum.setNum (0);
					this._nowNum.setVisible (false);
					this._newMc.Visible = false;
				}
			} else {
				if (this._repairView.Visible == true) {
					this._btnSell.ClearEH (SubButton.PRESS);
					this._btnSell.AddEH (SubButton.PRESS, () => {
						self._sell ();
					});
					this._btnSell.enable ();
					this._btnSell.setPrice (this._runeData.getNumSellType (), this._runeData.getRune ().SellPrice, true);
					string txtNd = MasterText.GetText (23000001);
					this.setTxt ("txtUse", txtNd);
					this._repairView.Visible = false;
					if (this._restTimeView != null) {
						this._restTimeView.finalize ();
						this._targetRestTime.DetachMovie ("restTimeView");
						this._restTimeView = null;
					}
					this._gaugeBar.setParam (runeData.getNumUsable (), runeData.getNumMaxUsable ());
					this._gaugeBar.setVisible (true);
					this._nowNum.setNum (runeData.getNumUsable ());
					this._nowNum.setVisible (true);
					string tempStr = "" + runeData.getNumUsable ();
					int tempInt = tempStr.Length;
					this._maxNum.setX (_nowNum.getX () + this._xArr [tempInt]);
					this._maxNum.setNum (runeData.getNumMaxUsable ());
					this._maxNum.setVisible (true);
					this._newMc.Visible = runeData.getIsNew ();
				}
			}
		}

		/// <summary>
		/// These helpers disable their button regardless of the visible argument.
		/// </summary>
		private void SetRepairButtonVisible (bool visible)
		{
			this._btnRepair.disable ();
			this._btnRepair.setVisible (visible);
		}

		private void SetEquipButtonVisible (bool visible)
		{
			this._btnEquip.disable ();
			this._btnEquip.setVisible (visible);
		}

		private void SetSellButtonVisible (bool visible)
		{
			this._btnSell.disable ();
			this._btnSell.setVisible (visible);
		}

		private void SetStarButtonVisible (bool visible)
		{
			this._btnStar.ClearEH (BtnStarRuneDetail.PRESS);
			this._btnStar.setVisible (visible);
		}
		
		private void _equip ()
		{
			DispatchEventE (EQUIP, this._runeData);
		}
		
		private void _repair ()
		{
			DispatchEventE (REPAIR, this._runeData);
		}
		
		private void _sell ()
		{
			DispatchEventE (SELL, this._runeData);
		}

		/// <summary>
		/// Chooses the event from the state the star button reports when pressed, so a star now
		/// marked favourite sends SET_FAVORITE.
		/// </summary>
		private void _pressStar ()
		{
			if (this._btnStar.getIsFavorite () == true) {
				DispatchEventE (SET_FAVORITE, this._runeData);
			} else {
				DispatchEventE (REMOVE_FAVORITE, this._runeData);
			}
		}
		
		public RuneData getRuneData ()
		{
			return this._runeData;
		}

		/// <summary>
		/// Public entry to the same swipe start as a base press.
		/// </summary>
		public void checkSwipe ()
		{
			_checkSwipe ();
		}
		
		/// <summary>
		/// Records touchX at press and swaps the press handler for a release handler, so only one
		/// swipe is tracked at a time.
		/// </summary>
		private void _checkSwipe ()
		{
			this._btnBase.ClearEH (LWF.LwfButtonEvent.PRESS);
			this._firstX = touchX;
			RuneDetailUnit self = this;
			this._btnBase.AddEH (LWF.LwfButtonEvent.RELEASE, () => {
				self._endSwipe ();
			});
		}
		
		/// <summary>
		/// A drag within ±50 (exclusive) is a tap and re-arms the press handler. Dragging right
		/// asks for BACK unless this is rune id 1, and dragging left asks for NEXT unless the id
		/// has reached numAllRune. For example, press at 300 and release at 240 give diff -60, so
		/// NEXT is dispatched. After a dispatch the press is not re-armed, since RuneDetail slides
		/// this unit out.
		/// </summary>
		private void _endSwipe ()
		{
			this._btnBase.ClearEH (LWF.LwfButtonEvent.RELEASE);
			RuneDetailUnit self = this;
			float diff = touchX - _firstX;
			if (diff < SWIPE_DISTANCE && diff > -(SWIPE_DISTANCE)) {
				this._btnBase.AddEH (LWF.LwfButtonEvent.PRESS, () => {
					self._checkSwipe ();
				});
			} else if (diff > 0) {
				if (this._runeData.getId () > 1) {
					this.DispatchE (BACK);
				} else {
					this._btnBase.AddEH (LWF.LwfButtonEvent.PRESS, () => {
						self._checkSwipe ();
					});
				}
			} else {
				if (this._runeData.getId () < this._numAllRune) {
					this.DispatchE (NEXT);
				} else {
					this._btnBase.AddEH (LWF.LwfButtonEvent.PRESS, () => {
						self._checkSwipe ();
					});
				}
			}
		}

		/// <summary>
		/// Releases handlers, child views and attached movies, detaching effect children by the
		/// same "re" + index names used in init.
		/// </summary>
		public override void finalize ()
		{
			this._btnBase.ClearEH (LWF.LwfButtonEvent.PRESS);
			this._btnBase.ClearEH (LWF.LwfButtonEvent.RELEASE);
			this._btnBase = null;
			this._btnEquip.ClearEH (SubButton.PRESS);
			this._btnEquip.finalize ();
			this._btnEquip = null;
			this._btnRepair.ClearEH (SubButton.PRESS);
			this._btnRepair.finalize ();
			this._btnRepair = null;
			this._btnSell.ClearEH (SubButton.PRESS);
			this._btnSell.finalize ();
			this._btnSell = null;
			this._btnStar.ClearEH (BtnStarRuneDetail.PRESS);
			this._btnStar.finalize ();
			this._btnStar = null;
			this._maxNum.finalize ();
			this._maxNum = null;
			this._nowNum.finalize ();
			this._nowNum = null;
			this._gaugeBar.finalize ();
			this._gaugeBar = null;
			// The icon exists only if the rune was equipped when init ran.
			if (_iconTarget ["icon"] != null) {
				this._iconTarget.DetachLWFObject ("icon");
			}
			this._iconTarget = null;
			this._equipLord = null;
			ListEx<RuneEffectUnitRuneDetail> tERow = this._runeEffectArr;
			ListEx<RuneEffectUnitRuneDetail> tER = tERow;
			for (int i = tER.Length, ti = 0; ti < i; ti++) {
				RuneEffectUnitRuneDetail t = tER [ti];
				t.finalize ();
				LWF.Movie mctmp = this._targetArr [ti];
				mctmp.DetachMovie ("re" + ti);
				t = null;
			}
			this._runeEffectArr = new ListEx<RuneEffectUnitRuneDetail> ();
			this._target1 = null;
			this._target2 = null;
			this._target3 = null;
			this._targetArr = null;
			this._runeData = null;
			if (this._restTimeView != null) {
				this._restTimeView.finalize ();
				this._targetRestTime.DetachMovie ("restTimeView");
				this._restTimeView = null;
			}
			this._targetRestTime = null;
			this._repairView = null;
			this._newMc = null;
			base.finalize ();
		}
	}
}
