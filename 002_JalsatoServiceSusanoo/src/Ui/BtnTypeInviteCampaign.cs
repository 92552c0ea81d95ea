/*
 * Invite campaign button kinds, where Count has value six and counts the buttons before it.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal enum BtnTypeInviteCampaign
	{
		Copy,
		Line,
		Google,
		Twitter,
		Facebook,
		Close,
		Count
	}
}
