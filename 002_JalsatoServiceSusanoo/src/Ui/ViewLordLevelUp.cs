/*
 * Views for the lord level-up screen. BeforeLordLevelUp shows the timer and price button and
 * attaches one of three child panels: a level cap notice, a required-building panel or the level
 * change. AfterLordLevelUp shows the timer and price after leveling and can be refreshed with new
 * values. Both turn a button press into their own ON_PRESS event. DetailLordLevelUp stacks the
 * changes from a list of LordLevelUpDetailData top to bottom, and the two gauge views show a
 * current value against a maximum, one of them with a projected gain.
 */
using System;
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
//	===========================================================
//	Class	: AfterLordLevelUp
//	Date	: 2013/06/04
//	Summary	: 領主のレベルUP後の表示
//	===========================================================
	internal class AfterLordLevelUp : ViewBase
	{
		private RestTimeView _restTimeView;
		private ButtonPrice _btnMake;
		
		
		public AfterLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true), false);
			this._btnMake = new ButtonPrice(this.mc.SearchMovieInstance("btnMakeLordLevelUp", true));
		}
		
		public static string ON_PRESS = "ON_PRESS_AfterLordLevelUp";
		
		/// <summary>
		/// The values are set before the press handler is registered and the button is initialized.
		/// </summary>
		public void init(int restTime, int numPrice, string typePrice, bool isEnough)
		{
			this.setTimeAndPrice( restTime, numPrice, typePrice, isEnough);
			AfterLordLevelUp self = this;
			this._btnMake.AddEH(SubButton.PRESS, 
				()=>
				{
					self._onPress();
				});
			this._btnMake.init();
		}
		
		/// <summary>
		/// Can be called again after init to update the timer and price without adding another
		/// handler.
		/// </summary>
		public void setTimeAndPrice(int restTime, int numPrice, string typePrice, bool isEnough)
		{
			this._restTimeView.timeCount( restTime, true);
			this._btnMake.setPrice(typePrice, numPrice, isEnough);
		}
		
		private void _onPress()
		{
			this.DispatchE( ON_PRESS);
		}
		
		public override void finalize()
		{
			this._restTimeView.finalize();
			this._restTimeView = null;
			
			this._btnMake.ClearEH(SubButton.PRESS);
			this._btnMake.finalize();
			this._btnMake = null;
			
			base.finalize();						
		}

        public void RefreshLvUpData(int restTime, int crystalAmount, bool isEnough)
        {
            // The price type is fixed to crystals here.
            setTimeAndPrice(restTime, crystalAmount, "crystal", isEnough);
        }
	}
	
//	===========================================================
//	Class	: BeforeLordLevelUp
//	Date	: 2013/06/04
//	Summary	: 領主のレベルUP前の表示
//	===========================================================
	internal class BeforeLordLevelUp : ViewBase
	{
		private RestTimeView 				_restTimeView;
		private NecessaryConditionLordLevelUp 	_necessaryCondition;
		private UpgradeExpLordLevelUp			_upgradeExp;
		private ButtonPrice 					_btnPrice;
		
		private string LINKAGE_NC = "_lordLevelUp__beforeLevelup_necessaryCondition";
		private string LINKAGE_UE = "_lordLevelUp__beforeLevelup_upgradeExp";
		private string LINKAGE_EL = "_lordLevelUp__beforeLevelup_expLimit";
		
		
		/// <summary>
		/// No child panel is created here; init attaches whichever one applies.
		/// </summary>
		public BeforeLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true), false);
			this._btnPrice = new ButtonPrice(this.mc.SearchMovieInstance("btnPriceLordLevelUp", true));
		}
		
		public static string ON_PRESS = "ON_PRESS_BeforeLordLevelUp";
		
		/// <summary>
		/// conditionBuildName and conditionBuildLv are used only when the level is neither at
		/// maximum nor unlocked.
		/// </summary>
		public void init(int nowLV, int nextLV, int maxLV, bool isMaxLV, int restTime, int numPrice, string typePrice, bool isEnough, bool isUnLock, string conditionBuildName = null, int conditionBuildLv = 0)
		{
			BeforeLordLevelUp self = this;
			this._restTimeView.timeCount( restTime, true);
			this._btnPrice.setPrice(typePrice, numPrice, isEnough);
			// The handler is added in every case and then removed below in the cases that hide the
			// button.
			this._btnPrice.AddEH(SubButton.PRESS, 
			                     ()=>
			                     {
				self._onPress();
			});
			this._btnPrice.init();

			// At maximum level the timer and button are hidden, the level cap movie is attached as
			// "lvMax" and the level-up text is cleared.
			if(isMaxLV){
				this._restTimeView.setVisible(false);
				
				this._btnPrice.ClearEH(SubButton.PRESS);
				this._btnPrice.disable();
				this._btnPrice.setVisible(false);
				
				mc.AttachMovie(LINKAGE_EL, "lvMax", -1, false, null, null, null, null, null, null);
				
				this.setTxt("txtLevelUp", string.Empty);
			}else{
				// While locked, the button is hidden and the condition panel shows the required
				// building level; otherwise the panel shows the level change.
				if(!isUnLock){
					this._btnPrice.ClearEH(SubButton.PRESS);
					this._btnPrice.disable();
					this._btnPrice.setVisible(false);
					
					this.mc.AttachMovie(this.LINKAGE_NC, "necessaryCondition", -1, false, null, 
					                    (LWF.Movie a)=>{
						self._necessaryCondition = new NecessaryConditionLordLevelUp(a);
						self._necessaryCondition.init(nowLV, nextLV, conditionBuildName, conditionBuildLv);
					},
					                    null, null, null, null, null);
				}else{
					mc.AttachMovie(this.LINKAGE_UE, "upgradeExp", -1, false, null, 
					                    (LWF.Movie a)=>{
						self._upgradeExp = new UpgradeExpLordLevelUp(a);
						self._upgradeExp.init(nowLV, nextLV);
					},
					                    null, null, null, null, null);
				}
			}
		}
		
		/// <summary>
		/// Reinitializes the price button without touching its handler.
		/// </summary>
		public void initBtn()
		{
			this._btnPrice.init();
		}
		
		private void _onPress()
		{
			this.DispatchE( ON_PRESS);
		}
		
		public override void finalize()
		{
			this._restTimeView.finalize();
			this._restTimeView = null;
			
			// init attaches at most one of these children, so each is detached only when it
			// exists.
			if(this.mc["lvMax"] != null){
				this.mc.DetachMovie("lvMax");
			}
			
			if(this._necessaryCondition != null){
				this._necessaryCondition.finalize();
				this.mc.DetachMovie("necessaryCondition");
				this._necessaryCondition = null;
			}
			
			if(this._upgradeExp != null){
				this._upgradeExp.finalize();
				this.mc.DetachMovie("upgradeExp");
				this._upgradeExp = null;
			}
			
			this._btnPrice.ClearEH(SubButton.PRESS);
			this._btnPrice.finalize();
			this._btnPrice = null;
			
			base.finalize();						
		}
	}
	
//	===========================================================
//	Class	: DetailLordLevelUp
//	Date	: 2013/06/04
//	Summary	: 領主強化の詳細
//	===========================================================
	internal class DetailLordLevelUp : ViewBase
	{
		
		private ListEx<UnitDetailOtherLordLevelUp> _unitOtherArr;
		private UnitDetailSkillLordLevelUp _unitPS;
		private UnitDetailSkillLordLevelUp _unitAS;
		
		private string LINKAGE_UNITSKILL_PS = "_lordLevelUp__skillDetail_unitDetailPS";
		private string LINKAGE_UNITSKILL_AS = "_lordLevelUp__skillDetail_unitDetailAS";
		private string LINKAGE_UNITOTHER = "_lordLevelUp__skillDetail_unitDetailOther";
		
		
		public DetailLordLevelUp (LWF.Movie mc) : base(mc)
		{
		}
		
		/// <summary>
		/// yy is the running top of the next row and is captured by the attach callbacks, so each
		/// new unit is placed where the previous one ended.
		/// </summary>
		public void init(ListEx<LordLevelUpDetailData>detailArr)
		{
			DetailLordLevelUp self = this;
			this._unitOtherArr = new ListEx<UnitDetailOtherLordLevelUp>();
			
			int num = detailArr.Length;
			float yy = 0;
			for (int i = 0; i < num; i++) {
				LordLevelUpDetailData data = detailArr[i];
				string skillName = data.SkillName;
				string detail = data.Detail;
				float numPlus = data.NumPlus;
				bool isPercent = data.IsPercent;
				
				// This count, taken before the row is added, names the unit "unitO" plus index,
				// the name finalize detaches it by.
				int uo_len = this._unitOtherArr.Length;
				
				// Types other than these three are skipped.
				switch(data.Type){
				case "activeSkill":
					// All active skill entries share one unit: the first creates it at yy, and
					// later ones add a detail row to it.
					if(this._unitAS == null){
						this.mc.AttachMovie(LINKAGE_UNITSKILL_AS, "unitAS", -1, false, null, 
						                    (LWF.Movie a)=>{
							self._unitAS = new UnitDetailSkillLordLevelUp(a);
							self._unitAS.init(skillName, detail, numPlus, isPercent);
							self._unitAS.setY(yy);
							yy += self._unitAS.getHeight();
						},
						                    null, null, null, null, null);
					}else{
						this._unitAS.addDetail(detail, numPlus, isPercent);
						// A new detail row makes the skill unit taller, so the running offset
						// grows by one row and the units below are pushed down.
						yy += this._unitAS.getPlusHeight();
						
						this._setYY(this._unitAS.getY(), this._unitAS.getPlusHeight());
					}
					break;

				case "passiveSkill":
					if(this._unitPS == null){
						
						this.mc.AttachMovie(LINKAGE_UNITSKILL_PS, "unitPS", -1, false, null, 
						                    (LWF.Movie a)=>{
							self._unitPS = new UnitDetailSkillLordLevelUp(a);
							self._unitPS.init(skillName, detail, numPlus, isPercent);
							self._unitPS.setY(yy);
							yy += self._unitPS.getHeight();
						},
						                    null, null, null, null, null);
					}else{
						this._unitPS.addDetail(detail, numPlus, isPercent);
						yy += this._unitPS.getPlusHeight();
						
						this._setYY(this._unitPS.getY(), this._unitPS.getPlusHeight());
					}
					break;

				// Each "other" entry gets its own unit, stacked at yy.
				case "other":
					
					this.mc.AttachMovie(LINKAGE_UNITOTHER, "unitO"+ uo_len, -1, false, null, 
					                    (LWF.Movie a)=>{
						UnitDetailOtherLordLevelUp unit = new UnitDetailOtherLordLevelUp(a);
						unit.init(detail, numPlus, isPercent);
						
						unit.setY(yy);
						yy += unit.getHeight();
						
						self._unitOtherArr.Add(unit);
					},
					                    null, null, null, null, null);
					break;
				}
			}
		}
		
		/// <summary>
		/// Moves every unit whose top lies below mcY down by plusY, leaving the unit at mcY in
		/// place. With the active skill block at 0 and an other row at 47, adding a 24-unit detail
		/// moves that row to 71.
		/// </summary>
		private void _setYY(float mcY, float plusY)
		{
			if(this._unitAS != null && this._unitAS.getY() > mcY){
				this._unitAS.setY( this._unitAS.getY() + plusY);
			}
			if(this._unitPS != null && this._unitPS.getY() > mcY){
				this._unitPS.setY( this._unitPS.getY() + plusY);
			}
			
			int num = this._unitOtherArr.Length;
			for (int i = 0; i < num; i++) {
				UnitDetailOtherLordLevelUp unit = this._unitOtherArr[i];
				if(unit.getY() > mcY){
					unit.setY( unit.getY() + plusY);
				}
			}
		}
		
		/// <summary>
		/// Skill units are detached by the names used to attach them, and other rows by their
		/// index.
		/// </summary>
		public override void finalize ()
		{
			if(this._unitAS != null){
				this._unitAS.finalize();
				this.mc.DetachMovie("unitAS");
				this._unitAS = null;
			}
			if(this._unitPS != null){
				this._unitPS.finalize();
				this.mc.DetachMovie("unitPS");
				this._unitPS = null;
			}
			if(this._unitOtherArr != null){
				int num = this._unitOtherArr.Length;
				for (int i = 0; i < num; i++) {
					UnitDetailOtherLordLevelUp unit = this._unitOtherArr[i];
					unit.finalize();
					this.mc.DetachMovie("unitO"+ i);
					unit = null;
				}
			}
			this._unitOtherArr = null;
			
			base.finalize ();
		}
	}
	
//	===========================================================
//	Class	: GaugeLordLevelUp
//	Date	: 2013/06/04
//	===========================================================
	internal class GaugeLordLevelUp : ViewBase
	{
		private GaugeBarNoTexture _gaugeBar;
		private NumDigit8 _nowNum;
		
		
		public GaugeLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
			this._nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
		}
		
		/// <summary>
		/// The bar shows numNow out of numMax, and the number shows numNow.
		/// </summary>
		public void setGauge(int numNow, int numMax)
		{
			this._gaugeBar.setParam(numNow, numMax);
			this._nowNum.setNum(numNow);
		}
		
		public override void finalize()
		{
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			this._nowNum.finalize();
			this._nowNum = null;
			
			base.finalize();						
		}
	}
	
//	===========================================================
//	Class	: GaugePlusLordLevelup
//	Date	: 2013/06/04
//	===========================================================
	internal class GaugePlusLordLevelup : ViewBase
	{
		private GaugeBarNoTexture 	_gaugeBar;
		private LWF.Movie			_gaugeBarPlusBlink;
		private GaugeBarNoTexture 	_gaugeBarPlus;
		
		private NumDigit8 	_nowNum;
		private NumDigit8 	_plusNum;
		
		/// <summary>
		/// X offsets for the plus number, indexed by the number of characters in the current value.
		/// </summary>
		private ListEx<float> _xArr;
		
		public GaugePlusLordLevelup (LWF.Movie mc) : base(mc)
		{
			ListEx<float> tempArr = new ListEx<float>();
			tempArr.Add(0);
			tempArr.Add(14);
			tempArr.Add(26.5f);
			tempArr.Add(39);
			tempArr.Add(54);
			tempArr.Add(66.5f);
			tempArr.Add(79);
			
			tempArr.Add(94);
			tempArr.Add(106.5f);
			
			this._xArr = tempArr;
			
			this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
			// gaugeBarPlus is kept both as a raw movie, stopped in finalize, and as a gauge bar.
			this._gaugeBarPlusBlink = this.mc.SearchMovieInstance("gaugeBarPlus", true);
			this._gaugeBarPlus = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBarPlus", true));
			
			this._nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
			this._plusNum = new NumDigit8(this.mc.SearchMovieInstance("plusNum", true));
		}
		
		/// <summary>
		/// numPlus is the value after the gain: the plus bar shows numPlus out of numMax and the
		/// number shows the difference, so a current 120 and a plus of 200 show 80.
		/// </summary>
		public void setGauge(int numNow, int numMax, int numPlus)
		{
			this._gaugeBar.setParam(numNow, numMax);
			this._gaugeBarPlus.setParam(numPlus, numMax);
			this._nowNum.setNum(numNow);
			
			this._plusNum.setNum( numPlus - numNow );
			string s = string.Empty + numNow;
			
			// A current value of 350 has three characters, so the plus number sits 39 units to the
			// right of the current one.
			int index = s.Length;
			this._plusNum.setX( this._nowNum.getX() + this._xArr[index]);
		}
		
		public override void finalize()
		{
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			
			this._gaugeBarPlusBlink.Stop();
			this._gaugeBarPlusBlink = null;

			this._gaugeBarPlus.finalize();
			this._gaugeBarPlus = null;
			this._nowNum.finalize();
			this._nowNum = null;
			
			this._plusNum.finalize();
			this._plusNum = null;
			
			base.finalize();						
		}
	}
}
