/*
 * Event names for the union chat dialog. The dialog itself dispatches CLOSE and SUBMIT.
 */
using Jalsato;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionChatDialogEvent
	{
		public UnionChatDialogEvent ()
		{
		}

		public static string CLOSE = "CLOSE_UnionChatDialogEvent";
		public static string SUBMIT = "SUBMIT_UnionChatDialogEvent";
		public static string OK = "OK_UnionChatDialogEvent";
	}
}
