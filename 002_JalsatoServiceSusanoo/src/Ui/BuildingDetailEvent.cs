/*
 * Names the event BuildingDetail dispatches when its upgrade price button is pressed.
 */
namespace Jalsato.Service.Susanoo.Ui
{
class BuildingDetailEvent	{
	public const string ON_UPGRADE = "ON_UPGRADE_BUILDINGDETAIL";
}
}
