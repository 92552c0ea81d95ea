/*
 * Friend list button kinds, where BtnKindCount has value three and counts the buttons before it.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal enum BtnTypeFriendList
	{
		Visit,
		Union,
		Invite,
		BtnKindCount
	}
}
