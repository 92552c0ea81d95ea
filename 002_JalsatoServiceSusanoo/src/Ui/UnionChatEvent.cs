/*
 * Constant event names for the union chat screen. Each value is its field name followed by the
 * class name.
 */
using Jalsato;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionChatEvent
	{
		public UnionChatEvent ()
		{
		}

		public const string SHOW_DIALOG = "SHOW_DIALOG_UnionChatEvent";
		public const string JOIN_LOBBY = "JOIN_LOBBY_UnionChatEvent";
		public const string PUSH_TXT_INPUT = "PUSH_TXT_INPUT_UnionChatEvent";
		public const string SUBMIT_TXT = "SUBMIT_TXT_UnionChatEvent";
		public const string PUSH_INFO = "PUSH_INFO_UnionChatEvent";
	}
}
