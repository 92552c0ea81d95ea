/*
 * Event names that LobbySelectDialog dispatches for its close, private and public buttons.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class LobbySelectDialogEvent
	{
		public const string CLOSE = "CLOSE_LobbySelectDialogEvent";
		public const string PRIVATE = "PRIVATE_LobbySelectDialogEvent";
		public const string PUBLIC = "PUBLIC_LobbySelectDialogEvent";
	}
}
