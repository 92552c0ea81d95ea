/*
 * Fills the defense section of a building detail view: init attaches a background movie as child
 * "defenseInfo", using the trap linkage when isTrap is set, places it at 175,305 in the attach
 * callback, then passes range, aim, damage and priority to setTxt.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailDefenseInfo : ViewBase
	{
		string LINKAGE_DEFENSE_BG = "_buildingDetail_defenseBg";
		string LINKAGE_DEFENSE_TRAP_BG = "_buildingDetail_defenseTrapBg";

		public BuildingDetailDefenseInfo(LWF.Movie mc) : base(mc)
		{
		}

		public void init(string range, string aim, string damage, string priority, bool isTrap)
		{
			String linkage_str = LINKAGE_DEFENSE_BG;
			if (isTrap)
			{
				linkage_str = LINKAGE_DEFENSE_TRAP_BG;
			}

			mc.AttachMovie(linkage_str, "defenseInfo", -1, false, null, delegate(LWF.Movie mc2) {
				mc2.x = 175;
				mc2.y = 305;
			});

			setTxt("txtRange", range);
			setTxt("txtAim", aim);
			setTxt("txtDamage", damage);
			setTxt("txtPriority", priority);
		}
	}
}
