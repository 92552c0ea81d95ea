/*
 * Event names dispatched by the rune equip screen. CLOSE and BACK come from the close and back
 * buttons. Lord info events are built as SHOW_LORD_INFO_BASE plus the lord's name, and each named
 * constant equals that prefix followed by a "lord_" name, so listeners can compare against them.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class RuneEquipMainEvent
	{
		public const string CLOSE = "CLOSE_RuneEquipMainEvent";

		public const string BACK = "BACK_RuneEquipMainEvent";

		/// <summary>
		/// RuneEquipMain appends getName() to this prefix. A lord whose name is not listed still
		/// dispatches an event, but it equals none of the constants below.
		/// </summary>
		public const string SHOW_LORD_INFO_BASE		=	"SHOW_LORD_INFO_RuneEquipMainEvent_";
		public const string SHOW_LORD_INFO_FENNEL	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_fennel";
		public const string SHOW_LORD_INFO_LEMLUS	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_lemlus";
		public const string SHOW_LORD_INFO_FRAGA	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_fraga";
		public const string SHOW_LORD_INFO_NELFY	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_nelfy";
		public const string SHOW_LORD_INFO_LUKO		=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_luko";
		public const string SHOW_LORD_INFO_KYZER	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_kyzer";
		public const string SHOW_LORD_INFO_DIDI		=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_didi";
		public const string SHOW_LORD_INFO_DAVIN	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_davin";
		public const string SHOW_LORD_INFO_ALON		=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_alon";
		public const string SHOW_LORD_INFO_FORD		=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_ford";
		public const string SHOW_LORD_INFO_RYZAC	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_ryzac";
		public const string SHOW_LORD_INFO_RYUKI	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_ryuki";
		public const string SHOW_LORD_INFO_MERRILL	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_merrill";
		public const string SHOW_LORD_INFO_MIGHORN	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_mighorn";
		public const string SHOW_LORD_INFO_TSUBAKI	=	"SHOW_LORD_INFO_RuneEquipMainEvent_lord_tsubaki";
	}
}
