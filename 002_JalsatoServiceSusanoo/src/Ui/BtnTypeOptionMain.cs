/*
 * Option screen buttons, where Count has value thirteen, so NotUse, at fourteen, lies past it.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal enum BtnTypeOptionMain
	{
		SEOn,
		SEOff,
		BGMOn,
		BGMOff,
		NoticeOn,
		NoticeOff,
		RecOn,
		RecOff,
		RecDetail,
		Line,
		Google,
		Twitter,
		Facebook,
		Count,
		NotUse,
	}
}
