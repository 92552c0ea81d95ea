/*
 * Holds string event names; UnionCreate dispatches four of them from its complete, flag, name and
 * description buttons, and listeners must register with exactly these strings.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionCreateEvent
	{
		public const string PUSH_COMPLETE			= "COMPLETE_UNION_CREATE";
		public const string PUSH_FLAG_SELECT		= "FLAG_SELECT_UNION_CREATE";
		public const string PUSH_TXT_UNION_NAME		= "PUSH_TXT_UNION_NAME_UNION_CREATE";
		public const string PUSH_TXT_DESCRIPTION	= "PUSH_TXT_DESCRIPTION_UNION_CREATE";

		public const string PUSH_NEW_CREATE			= "NEW_CREATE_UNION_CREATE";
	}
}
