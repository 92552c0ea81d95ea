/*
 * Builds up to three gauge bars in the building detail view, one per entry of the data list.
 * initDetail attaches plain gauge movies wrapped in BuildingDetailGaugebar, while initUpgrade
 * attaches the upgrade variants wrapped in BuildingDetailGaugebarUpgrade, which also receive
 * getMaxLevelMax. Both pick each movie name through _getGaugeLinkage from the entry's type, and
 * show bg2 and bg3 only when a second or third entry exists. The wrappers are created inside
 * AttachMovie callbacks and stored on fields; finalize finalizes and detaches whichever of the six
 * were set, then clears the movie references.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailGaugeView : ViewBase
	{
		/// <summary>
		/// Second and third background plates; both init methods show each only when the list has a
		/// second or third entry.
		/// </summary>
		private LWF.Movie _bg2;
		private LWF.Movie _bg3;
		private BuildingDetailGaugebar _gauge1;
		private BuildingDetailGaugebar _gauge2;
		private BuildingDetailGaugebar _gauge3;
		private BuildingDetailGaugebarUpgrade _gaugeUpgrade1;
		private BuildingDetailGaugebarUpgrade _gaugeUpgrade2;
		private BuildingDetailGaugebarUpgrade _gaugeUpgrade3;
		/// <summary>
		/// Slot movies that receive the attached gauge as child "gauge1" to "gauge3"; both init
		/// paths use these same child names, which finalize detaches.
		/// </summary>
		private LWF.Movie _targetGauge1;
		private LWF.Movie _targetGauge2;
		private LWF.Movie _targetGauge3;

		private string LINKAGE_ORB = "_buildingDetail__gauge_gaugeOrb";
		private string LINKAGE_MATERIA_AMOUNT = "_buildingDetail__gauge_gaugeMateriaAmount";
		private string LINKAGE_MATERIA_MINE = "_buildingDetail__gauge_gaugeMateriaMine";
		private string LINKAGE_HP = "_buildingDetail__gauge_gaugeHP";
		private string LINKAGE_SOLDIER = "_buildingDetail__gauge_gaugeSoldier";
		private string LINKAGE_DAMAGE = "_buildingDetail__gauge_gaugeDamage";
		private string LINKAGE_BULLET = "_buildingDetail__gauge_gaugeBullet";
		private string LINKAGE_UNIT_MAKE = "_buildingDetail__gauge_gaugeSoldierBarrack";

		/// <summary>
		/// Upgrade variants, chosen by _getGaugeLinkage when isUpgrade is true.
		/// </summary>
		private string LINKAGE_UNIT_MAKE_UG = "_buildingDetail__gauge_gaugeSoldierBarrack_upgrade";
		private string LINKAGE_ORB_UG = "_buildingDetail__gauge_gaugeOrb_upgrade";
		private string LINKAGE_MATERIA_AMOUNT_UG = "_buildingDetail__gauge_gaugeMateriaAmount_upgrade";
		private string LINKAGE_MATERIA_MINE_UG = "_buildingDetail__gauge_gaugeMateriaMine_upgrade";
		private string LINKAGE_HP_UG = "_buildingDetail__gauge_gaugeHP_upgrade";
		private string LINKAGE_SOLDIER_UG = "_buildingDetail__gauge_gaugeSoldier_upgrade";
		private string LINKAGE_DAMAGE_UG = "_buildingDetail__gauge_gaugeDamage_upgrade";
		private string LINKAGE_BULLET_UG = "_buildingDetail__gauge_gaugeBullet_upgrade";

		public BuildingDetailGaugeView(LWF.Movie mc) : base(mc)
        {
			_bg2 = this.mc.SearchMovieInstance("bg2", true);
			_bg3 = this.mc.SearchMovieInstance("bg3", true);

			_targetGauge1 = this.mc.SearchMovieInstance("targetGauge1", true);
			_targetGauge2 = this.mc.SearchMovieInstance("targetGauge2", true);
			_targetGauge3 = this.mc.SearchMovieInstance("targetGauge3", true);
		}

		public void initDetail(ListEx<BuildingDetailGaugeData> gaugeDataArr)
		{
			BuildingDetailGaugeView _self = this;

			// At least one entry is required, since index 0 is read without a length check;
			// entries past the third are ignored.
			int num = gaugeDataArr.Length;
			BuildingDetailGaugeData gaugeData1 = gaugeDataArr[0];
			// The wrapper is built inside the attach callback, so _gauge1 stays null until
			// AttachMovie runs it; finalize relies on that null to skip slots never filled.
			_targetGauge1.AttachMovie(_getGaugeLinkage(gaugeData1.getType(), false), "gauge1", -1, false, null, delegate(LWF.Movie mc) {
				_self._gauge1 = new BuildingDetailGaugebar(mc);
				_self._gauge1.setGauge(gaugeData1.getNow(), gaugeData1.getMax());
			});

			// Example: a two-entry list attaches gauge2 and shows bg2, while bg3 is hidden and
			// slot 3 stays empty.
			if (num >= 2) {
				BuildingDetailGaugeData gaugeData2 = gaugeDataArr[1];
				_targetGauge2.AttachMovie(_getGaugeLinkage(gaugeData2.getType(), false), "gauge2", -1, false, null, delegate(LWF.Movie mc) {
					_self._gauge2 = new BuildingDetailGaugebar(mc);
					_self._gauge2.setGauge(gaugeData2.getNow(), gaugeData2.getMax());
				});
				_bg2.Visible = true;
			}
			else
			{
				_bg2.Visible = false;
			}

			if (num >= 3) {
				BuildingDetailGaugeData gaugeData3 = gaugeDataArr[2];
				_targetGauge3.AttachMovie(_getGaugeLinkage(gaugeData3.getType(), false), "gauge3", -1, false, null, delegate(LWF.Movie mc) {
					_self._gauge3 = new BuildingDetailGaugebar(mc);
					_self._gauge3.setGauge(gaugeData3.getNow(), gaugeData3.getMax());
				});
				_bg3.Visible = true;
			}
			else
			{
				_bg3.Visible = false;
			}
		}

		/// <summary>
		/// Same layout as initDetail but with upgrade gauges; setGauge gets getNow, getMaxLevelMax
		/// and getMax as now, scale and plus value, so now 3, max-level max 10 and max 5 draw bars
		/// of 3/10 and 5/10 with a plus number of 2.
		/// </summary>
		public void initUpgrade(ListEx<BuildingDetailGaugeData> gaugeDataArr)
		{
			BuildingDetailGaugeView _self = this;

			int num = gaugeDataArr.Length;
			BuildingDetailGaugeData gaugeData1 = gaugeDataArr[0];
			_targetGauge1.AttachMovie(_getGaugeLinkage(gaugeData1.getType(), true), "gauge1", -1, false, null, delegate(LWF.Movie mc) {
				_self._gaugeUpgrade1 = new BuildingDetailGaugebarUpgrade(mc);
				_self._gaugeUpgrade1.setGauge(gaugeData1.getNow(), gaugeData1.getMaxLevelMax(), gaugeData1.getMax());
			});

			if (num >= 2) {
				BuildingDetailGaugeData gaugeData2 = gaugeDataArr[1];
				_targetGauge2.AttachMovie(_getGaugeLinkage(gaugeData2.getType(), true), "gauge2", -1, false, null, delegate(LWF.Movie mc) {
					_self._gaugeUpgrade2 = new BuildingDetailGaugebarUpgrade(mc);
					_self._gaugeUpgrade2.setGauge(gaugeData2.getNow(), gaugeData2.getMaxLevelMax(), gaugeData2.getMax());
				});
				_bg2.Visible = true;
			}
			else
			{
				_bg2.Visible = false;
			}

			if (num >= 3) {
				BuildingDetailGaugeData gaugeData3 = gaugeDataArr[2];
				_targetGauge3.AttachMovie(_getGaugeLinkage(gaugeData3.getType(), true), "gauge3", -1, false, null, delegate(LWF.Movie mc) {
					_self._gaugeUpgrade3 = new BuildingDetailGaugebarUpgrade(mc);
					_self._gaugeUpgrade3.setGauge(gaugeData3.getNow(), gaugeData3.getMaxLevelMax(), gaugeData3.getMax());
				});
				_bg3.Visible = true;
			}
			else
			{
				_bg3.Visible = false;
			}
		}

		/// <summary>
		/// Maps a gauge type to its movie linkage, e.g. "hp" with isUpgrade gives LINKAGE_HP_UG;
		/// "unit" maps to the soldier linkage and "unit_make" to the barrack one, and any other
		/// type returns an empty string.
		/// </summary>
		string _getGaugeLinkage(string type, bool isUpgrade)
		{
			string name = string.Empty;

			switch (type)
			{
				case "orb" :
					name = isUpgrade ? LINKAGE_ORB_UG : LINKAGE_ORB;
					break;
				case "materiaAmount" :
					name = isUpgrade ? LINKAGE_MATERIA_AMOUNT_UG : LINKAGE_MATERIA_AMOUNT;
					break;
				case "materiaMine" :
					name = isUpgrade ? LINKAGE_MATERIA_MINE_UG : LINKAGE_MATERIA_MINE;
					break;
				case "hp" :
					name = isUpgrade ? LINKAGE_HP_UG : LINKAGE_HP;
					break;
				case "bullet" :
					name = isUpgrade ? LINKAGE_BULLET_UG : LINKAGE_BULLET;
					break;
				case "damage" :
					name = isUpgrade ? LINKAGE_DAMAGE_UG : LINKAGE_DAMAGE;
					break;
				case "unit" :
					name = isUpgrade ? LINKAGE_SOLDIER_UG : LINKAGE_SOLDIER;
					break;
				case "unit_make" :
					name = isUpgrade ? LINKAGE_UNIT_MAKE_UG : LINKAGE_UNIT_MAKE;
					break;
			}

			return name;
		}

		/// <summary>
		/// Each of the six wrappers is checked separately because either init path may have filled
		/// the slots; a set wrapper is finalized before its child is detached by the name used when
		/// attaching, and base.finalize runs last.
		/// </summary>
		public override void finalize()
		{
			if (_gauge1 != null)
			{
				_gauge1.finalize();
				_targetGauge1.DetachMovie("gauge1");
				_gauge1 = null;
			}
			if (_gauge2 != null)
			{
				_gauge2.finalize();
				_targetGauge2.DetachMovie("gauge2");
				_gauge2 = null;
			}
			if (_gauge3 != null)
			{
				_gauge3.finalize();
				_targetGauge3.DetachMovie("gauge3");
				_gauge3 = null;
			}
			if (_gaugeUpgrade1 != null)
			{
				_gaugeUpgrade1.finalize();
				_targetGauge1.DetachMovie("gauge1");
				_gaugeUpgrade1 = null;
			}
			if (_gaugeUpgrade2 != null)
			{ 
				_gaugeUpgrade2.finalize();
				_targetGauge2.DetachMovie("gauge2");
				_gaugeUpgrade2 = null;
			}
			if (_gaugeUpgrade3 != null)
			{
				_gaugeUpgrade3.finalize();
				_targetGauge3.DetachMovie("gauge3");
				_gaugeUpgrade3 = null;
			}

			_bg2 = null;
			_bg3 = null;
			_targetGauge1 = null;
			_targetGauge2 = null;
			_targetGauge3 = null;

			base.finalize();
		}
	}
}
