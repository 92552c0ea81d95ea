/*
 * Builds the building detail panel from a BuildingDetailData. The constructor finds the gauge,
 * scroll and item anchors and moves the panel to a fixed offset. initDetail fills the panel for
 * the current level, and initUpgrade fills it for the next level and adds a price button that
 * dispatches BuildingDetailEvent.ON_UPGRADE. Both attach a type-specific section: defense stats
 * for TYPE_DEFENSE and a unit scroll for TYPE_SCROLL. finalize tears down whichever sub-views were
 * created.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class BuildingDetail : ViewBase
	{
		private string LINKAGE_DETAILEXP = "_buildingDetail_detailExp";
		private string LINKAGE_LEVELVIEW = "_buildingDetail_levelView";
		private string LINKAGE_UPGRADEEXP = "_buildingDetail_upgradeExp";
		private string LINKAGE_UPGRADING = "_buildingDetail_upgradingExp";
		private string LINKAGE_UPGRADETIMEVIEW = "_buildingDetail_upgradeTimeView";
		private string LINKAGE_BTNPRICE = "_buildingDetail_btnPrice";
		
		
		private LWF.Point _pointBtn = new LWF.Point(306, 487);

		private string LINKAGE_NC = "_buildingDetail_necessaryCondition";
		
		private BuildingDetailDetailExp _detailExp;
		private BuildingDetailLevelView _levelView;
		private BuildingDetailUpgradeExp _upgradeExp;
		private BuildingDetailUpgradeTimeView _upgradeTimeView;
		private ButtonPrice _btnPrice;
		private NecessaryConditionBuildingDetail _necessaryCondition;
		
		private string LINKAGE_UPGRADEEXP_NO_LV = "_buildingDetail_upgradeExpNoLv";
		
		private string LINKAGE_DEFENSEINFO = "_buildingDetail_defenseInfo";
		
		private BuildingDetailDefenseInfo _defenseInfo;
		
		//defenseの時
		private LWF.Movie _targetScroll;
		//unitScrollの時
		private BuildingDetailUnitScroll _scroll;
		
		private BuildingDetailGaugeView _gaugeView;
		
		private LWF.Movie _targetItem;

		private bool _isTablet;
		private float _width;
		private float _height;

		
		public BuildingDetail(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._gaugeView = new BuildingDetailGaugeView(this.mc.SearchMovieInstance("gaugeView"));
			this._targetScroll = this.mc.SearchMovieInstance("targetScroll");
			this._targetItem = this.mc.SearchMovieInstance("targetItem");

			this._isTablet = isTablet;
			this._width = width;
			this._height = height;
			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}

		public LWF.Point getMcPoint()
		{
			// (-416) + 1 = -415 and -(411 - 155) = -256; the constructor places the panel there.
			return new LWF.Point((-416 ) + 1 ,- (411 - 155));
		}
		
		public void initDetail(BuildingDetailData buildingData)
		{
			mc.AttachMovie(LINKAGE_LEVELVIEW, "levelView", -1, false, null, (m) =>
			{
				_levelView = new BuildingDetailLevelView(m);
				_levelView.init(buildingData.getLv());
			}, null, null, null, null);
			
			_gaugeView.initDetail(buildingData.getGauge());
			
			// Item linkage joins name and current level, e.g. name "gate" at level 3 gives
			// "item.gate_3".
			var linkName = "item." + buildingData.getName() + "_" + (buildingData.getLv());
			_attachLWF(_targetItem, linkName, "item");

			//固有の説明文をつける
			var isUnder = buildingData.getType() != BuildingDetailData.TYPE_EXP;
			mc.AttachMovie(LINKAGE_DETAILEXP, "detailExp", -1, false, null, (m) =>
			{
				_detailExp = new BuildingDetailDetailExp(m);
				_detailExp.init(isUnder, buildingData.getExp());
			}, null, null, null, null);
			
			//type毎に表示を切り替え
			switch (buildingData.getType())
			{
			case BuildingDetailData.TYPE_DEFENSE:
				this.mc.AttachMovie(LINKAGE_DEFENSEINFO, "defenseInfo", -1, false, null, (m) =>
				{
					this._defenseInfo = new BuildingDetailDefenseInfo(m);
					var ad = buildingData.getDefense();
					this._defenseInfo.init(ad.getRange(), ad.getAim(), ad.getDamage(), ad.getPriority(), ad.IsTrap());
				}, null, null, null, null);

				break;
			case BuildingDetailData.TYPE_SCROLL:
				this._attachLWF(this._targetScroll, "buildingDetailUnitScroll", "buildingDetailUnitScroll", () =>
				{
					// The scroll view is built only once the attach completes, inside
					// _targetScroll, with the panel's size and tablet flag.
					this._scroll = new BuildingDetailUnitScroll(this._targetScroll["buildingDetailUnitScroll"], this._width, this._height, this._isTablet);
					this._scroll.init(buildingData.getName(), buildingData.getUnits());
					
				}, false);
				break;
			// TYPE_EXP, TYPE_LORD and any other type add no extra section.
			default:
				break;
			}
		}

		/// <summary>
		/// Every step reads getUpgradeInfo, so the data must have been built with an upgrade info
		/// object.
		/// </summary>
		public void initUpgrade(BuildingDetailData buildingData, bool isUnionFlagDestroy = false)
		{
			mc.AttachMovie(LINKAGE_UPGRADETIMEVIEW, "upgradeTimeView", -1, false, null, (m) =>
			{
				_upgradeTimeView = new BuildingDetailUpgradeTimeView(m);
				_upgradeTimeView.init(buildingData.getUpgradeInfo().TimeToComplete);
			}, null, null, null, null);
			
			_gaugeView.initUpgrade(buildingData.getGauge());
			

			// Uses the next level's item art, unlike initDetail, which shows the current level.
			string linkName = "item." + buildingData.getName() + "_" + (buildingData.getNextLv());
			_attachLWF(_targetItem, linkName, "item");
			//固有の説明文をつける
			switch (buildingData.getType())
			{
			case BuildingDetailData.TYPE_DEFENSE:
				this.mc.AttachMovie(LINKAGE_DEFENSEINFO, "defenseInfo", -1, false, null, (m) =>
				{
					this._defenseInfo = new BuildingDetailDefenseInfo(m);
					var defenseData = buildingData.getDefense();
					this._defenseInfo.init(defenseData.getRange(),
						defenseData.getAim(), defenseData.getDamage(), defenseData.getPriority(), defenseData.IsTrap());
				}, null, null, null, null);
				break;
			case BuildingDetailData.TYPE_SCROLL:
				this._attachLWF(this._targetScroll, "buildingDetailUnitScroll", "buildingDetailUnitScroll", () =>
				{
					this._scroll = new BuildingDetailUnitScroll(this._targetScroll["buildingDetailUnitScroll"], this._width, this._height, this._isTablet);
					this._scroll.init(buildingData.getName(), buildingData.getUnits());
					
				}, false);
				
				break;
			}
			
			mc.AttachMovie(LINKAGE_BTNPRICE, "btnPriceBuildingDetail", -1, false, null, (m) =>
			{
				_btnPrice = new ButtonPrice(m);
				// ResourceType 0 means materia and any other value orb; IsEnough travels with the
				// quantity to the button.
				var priceType = buildingData.getUpgradeInfo().ResourceType == 0 ? "materia" : "orb";
				_btnPrice.setPrice(priceType, buildingData.getUpgradeInfo().ResourceQuantity, buildingData.getUpgradeInfo().IsEnough);
				// The button press dispatches ON_UPGRADE through _onUpgrade; finalize clears this
				// handler.
				_btnPrice.AddEH(SubButton.PRESS, () =>
				{
					_onUpgrade();
				});
				_btnPrice.setX(_pointBtn.x);
				_btnPrice.setY(_pointBtn.y);
				_btnPrice.init();
			}, null, null, null, null);

			//条件を満たしていない時
			if (buildingData.getUpgradeInfo().IsUnlocked == false)
			{
				//ボタンを非表示
				_btnPrice.disable();
				
				// The condition view gets both levels plus the required condition and its level.
				mc.AttachMovie(LINKAGE_NC, "necessaryCondition", -1, false, null, (m) =>
				{
					_necessaryCondition = new NecessaryConditionBuildingDetail(m);
					_necessaryCondition.init(buildingData.getLv(), buildingData.getNextLv(), buildingData.getUpgradeInfo().Condition, buildingData.getUpgradeInfo().ConditionLv);
				}, null, null, null, null);
			}
			else
			{
				// When unlocked, isUnionFlagDestroy picks the text without level numbers instead
				// of the current-to-next level text.
				if (isUnionFlagDestroy == false)
				{
					mc.AttachMovie(LINKAGE_UPGRADEEXP, "upgradeExp", -1, false, null, (m) =>
					{
						_upgradeExp = new BuildingDetailUpgradeExp(m);
						_upgradeExp.init(buildingData.getLv(), buildingData.getNextLv());
					}, null, null, null, null);
				}
				else
				{
					mc.AttachMovie(LINKAGE_UPGRADEEXP_NO_LV, "upgradeExpNoLv", -1, false, null, null, null, null, null, null);
				}
			}
		}
		

		//上方修正ボタンが押された時
		private void _onUpgrade()
		{
			this.DispatchE(BuildingDetailEvent.ON_UPGRADE);
		}

		/// <summary>
		/// Gauge view and item art always exist; the other sub-views depend on which init ran and
		/// on the type, so each is released only if set.
		/// </summary>
		public override void finalize()
		{
			_gaugeView.finalize();
			_gaugeView = null;
			
			if(_levelView != null)
			{
				_levelView.finalize();
				mc.DetachMovie("levelView");
				_levelView = null;
			}

			if(_btnPrice != null)
			{
				_btnPrice.ClearEH(SubButton.PRESS);
				_btnPrice.finalize();
				mc.DetachMovie("btnPriceBuildingDetail");
				_btnPrice = null;
			}

			if(_defenseInfo != null)
			{
				_defenseInfo.finalize();
				mc.DetachMovie("defenseInfo");
				_defenseInfo = null;
			}
			
			if(_detailExp != null)
			{
				_detailExp.finalize();
				mc.DetachMovie("detailExp");
				_detailExp = null;
			}
			
			if(_scroll != null)
			{
				_scroll.finalize();
				// The scroll was attached as an LWF object on _targetScroll, so it is detached
				// there rather than from mc.
				_targetScroll.DetachLWFObject("buildingDetailUnitScroll");
				_scroll = null;
			}
			_targetScroll = null;
			
			if(_upgradeExp != null)
			{
				_upgradeExp.finalize();
				mc.DetachMovie("upgradeExp");
				_upgradeExp = null;
			}
			
			if(_upgradeTimeView != null)
			{
				_upgradeTimeView.finalize();
				mc.DetachMovie("upgradeTimeView");
				_upgradeTimeView = null;
			}
			
			if(_necessaryCondition != null)
			{
				_necessaryCondition.finalize();
				mc.DetachMovie("necessaryCondition");
				_necessaryCondition = null;
			}
			
			// upGrading is looked up on mc and detached only when present.
			if(mc["upGrading"] != null)
			{
				this.mc.DetachMovie("upGrading");
			}
			
			_targetItem.DetachLWFObject("item");
			_targetItem = null;
			
			base.finalize();
		}
	}
}
