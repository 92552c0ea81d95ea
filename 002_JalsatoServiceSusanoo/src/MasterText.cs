namespace Jalsato.Service.Susanoo
{
	using Jalsato.Ville;
	using Jalsato.Ville.LitJson;

	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	
	/// <summary>
	/// Looks up display text by numeric id and replaces #{...} placeholders. Ids here are only keys
	/// into the text master. Some values appear twice (15000000, 18000000, 92000000, 100000004 and
	/// 100000005), and both constants of such a pair always resolve to the same text.
	/// </summary>
	public class MasterText
	{
		// Supported Language Type
		private enum SystemLanguage
		{
			/// <summary>
			/// Parsed by name from UnityEngine.Application.systemLanguage, so member names must
			/// match Unity's SystemLanguage names exactly. The numbers need not match Unity's.
			/// </summary>
			English = 0,
			Japanese = 1,
			/// <summary>
			/// Also the fallback for any device language not named in this enum.
			/// </summary>
			Unknown = 2,
		};

		public const uint SKILL_ENHANCE_POINT_SHORTAGE		                                     = 6700000;

		//For Rune Pop Up. Attack Type
		public const uint ATTACK_TARGET_REF_NUM		                                             = 10000000;
		/// <summary>
		/// The REF_NUM bases are 100 apart (10000000, 10000100, 10000200, ...), so each group keeps
		/// its own hundred of ids.
		/// </summary>
		public const uint PRIORITY_TARGET_REF_NUM	                                             = 10000100;
		public const uint DAMAGE_TYPE_REF_NUM		                                             = 10000200;
		public const uint ATTACK_TYPE_REF_NUM		                                             = 10000300;
		public const uint MOVE_TYPE_REF_NUM		                                                 = 10000400;

		//For Rune Pop Up. LordType
		public const uint LORD_TYPE_REF_NUM		                                                 = 10001000;

		/// <summary>
		/// The 11000xxx block is also used by PVP_SHIELD_CONFIRMATION (11000007),
		/// SOCIAL_MEDIA_MESSAGE (11000020), TOAST_SOCIAL_MEDIA_UNAVAILABLE (11000021) and
		/// CONFIRM_TRANSITION_TO_CRYSTAL_SHOP (11000101), all declared further down. Check them
		/// before taking a number here.
		/// </summary>
		public const uint CONFIRM_RESTORE_TRAPS                                                  = 11000001;
		public const uint CONFIRM_PURCHASE_SOMETHING                                             = 11000002;
		public const uint CONFIRM_CANCEL_BUILDING                                                = 11000003;
		public const uint CONFIRM_CANCEL_UPGRADING                                               = 11000004;
		public const uint CONFIRM_CANCEL_REMOVING                                                = 11000005;
		public const uint CONFIRM_LOSING_MATERIA                                                 = 11000006;
		public const uint CONFIRM_RESTORE_SINGLE_TRAP                                            = 11000008;
		public const uint CONFIRM_SKILL_RESET                                                    = 11000009;
		public const uint CONFIRM_SNGLE_RUNE_SALE							                     = 11000011;
		public const uint RUNE_UNDER_REPAIR		                                                 = 11000012;
		public const uint RUNE_IS_FAVORITE		                                                 = 11000013;
		public const uint RUNE_IS_EQUIPPED		                                                 = 11000014;
		public const uint ORB_STORAGE_CAPACITY_UNSUFFICIENT		                                 = 11000015;
		public const uint RUNE_SET_FAVORITE                                                      = 11000016;
		public const uint CONFIRM_CANCEL_ALCHEMIST                                               = 11000017;
		public const uint CONFIRM_FINISH_ALCHEMIST                                               = 11000018;
		public const uint CONFIRM_PURCHASE_RUNECASE						                         = 11000019;
		public const uint UPGRADE_BUILDING_BY_CRYSTAL_REQUIRED                                   = 11000024;
		public const uint UPGRADE_BUILDING_BY_CRYSTAL_SHORTAGE                                   = 11000025;
		public const uint LOBBY_BECAME_UNAVAILABLE			                                     = 11000026;
		public const uint REMOVE_NATURE_BY_MATERIA_SHORTAGE			                             = 11000027;
		public const uint REMOVE_NATURE_BY_MATERIA_CRYSTAL_SHORTAGE		                         = 11000028;
		public const uint RESOURCE_USAGE_MATERIA_MAX_SHORTAGE                                    = 11000029;
        public const uint RESOURCE_USAGE_ORB_MAX_SHORTAGE                                        = 11000030;
        public const uint BLACKSMITH_NOT_AVAILABLE                                               = 11000031;
        public const uint GET_ALL_PRESENTS	                                                     = 11000032;
        public const uint CONFIRM_REPAIR_DESTROYED_UNION_FLAG                                    = 11000033;
        public const uint RANKING_PAGE_BUTTON                                                    = 11000034;
        public const uint SOLDIER_UPGRADING_CONDITION                                            = 11000035;
        public const uint CONFIRM_REMOVE_DECORATION				                                 = 11000036;
        public const uint REACHED_RUNECASE_EXPAND_LEVEL_MAX                                      = 11000037;

		public const uint MULTIPLAY_FRIEND_INVITATION_SUCCESS                                    = 11100001;
		public const uint MULTIPLAY_FRIEND_INVITATION_FAILED                                     = 11100002;
		public const uint MULTIPLAY_FRIEND_INVITATION_NOT_SELECTED                               = 11100003;
		public const uint MULTIPLAY_UNION_INVITATION_SUCCESS                                     = 11100004;
		public const uint MULTIPLAY_UNION_INVITATION_FAILED_NOT_MEMBER                           = 11100005;
		public const uint MULTIPLAY_UNION_INVITATION_FAILED                                      = 11100006;
		public const uint COULD_NOT_JOIN_LOBBY                                                   = 11100007;
		public const uint INVITED_FIELD_NOT_UNLOCKED                                             = 11100008;
		public const uint MULTIPLAY_FACEBOOK_NOT_LOGGED_IN                                       = 11100009;
		public const uint LOBBY_RTS_DISCONNECTED                                                 = 11100010;


        public const uint MATERIA = 12000000;
        public const uint ORBS = 12000001;
        public const uint CRYSTAL = 12000002;

        /// <summary>
        /// Lies in the 11000xxx block, not in the 12000xxx block beside it.
        /// </summary>
        public const uint CONFIRM_TRANSITION_TO_CRYSTAL_SHOP = 11000101;

		public const uint RECOVER_LORD = 14000000;
		public const uint PRODUCE_RESERVED_TROOPS = 14000010;
		public const uint PRODUCE_TROOPS = 14000020;

		/// <summary>
		/// Same value as DISPLAY_SPEED, so both yield one text.
		/// </summary>
		public const uint FOR_DISPLAY_NUM = 15000000;
		public const uint DISPLAY_SPEED = 15000000;
		public const uint DISPLAY_SECOND = 15000001;

		public const uint TOAST_FOUND_CRYSTAL = 16000000;

		public const uint TOAST_PRESENT_NOT_RECEIVE_CAPACITY = 16000001;
		public const uint TOAST_PRESENT_NOT_RECEIVE_ALREADY = 16000002;
		public const uint TOAST_PRESENT_NOT_RECEIVE_EXPIRED = 16000003;
		public const uint TOAST_PRESENT_NOT_RECEIVE_TOOMUCH_CRYSTAL = 16000004;

		/// <summary>
		/// These fill 11000020 and 11000021 in the CONFIRM_* block above.
		/// </summary>
		public const uint SOCIAL_MEDIA_MESSAGE = 11000020;
		public const uint TOAST_SOCIAL_MEDIA_UNAVAILABLE = 11000021;

		public const uint UNION_SORT_COND_QUALIFY_TYPE = 19000000;
		public const uint UNION_SORT_COND_STYLE_TYPE = 19000100;
		public const uint UNION_SORT_COND_TALK_TYPE = 19000200;
		public const uint UNION_SORT_COND_REQUIRED_TROPHY = 19000300;
		public const uint UNION_CREATE_UNION_NAME = 19000401;
		public const uint UNION_CREATE_UNION_DESC = 19000402;

		public const uint RUNE_SORT_COND_ID_U		            = 20000000;
		public const uint RUNE_SORT_COND_ID_D		            = 20000001;
		public const uint RUNE_SORT_COND_RARE_U		            = 20000002;
		public const uint RUNE_SORT_COND_RARE_D		            = 20000003;
		public const uint RUNE_SORT_COND_QUANTITY_U	            = 20000004;
		public const uint RUNE_SORT_COND_QUANTITY_D	            = 20000005;

		public const uint CONFIRM_LOTTERY                       = 21000000;
		public const uint CONFIRM_LOTTERY_CRYSTAL               = 21000001;
		public const uint CONFIRM_LOTTERY_SHORTAGE              = 21000002;

		public const uint CONFIRM_RUNE_REPAIR                       = 22000000;
		public const uint CONFIRM_RUNE_REPAIR_ORB_REQUIRED          = 22000001;
		public const uint CONFIRM_RUNE_REPAIR_ORB_SHORTAGE          = 22000002;
		public const uint CONFIRM_RUNE_REPAIR_CRYSTAL_REQUIRED      = 22000003;
		public const uint CONFIRM_RUNE_REPAIR_CRYSTAL_SHORTAGE      = 22000004;
		public const uint CONFIRM_RUNE_REPAIR_CANCEL_LEFT_OVER      = 22000005;
		public const uint CONFIRM_RUNE_REPAIR_CANCEL_REFUND         = 22000006;

		public const uint RUNE_DETAIL_TIME_LEFT	                    = 23000000;	
		public const uint RUNE_DETAIL_NUMBER_USES	                = 23000001;	
        public const uint RUNE_CANNOT_SELL_MESSAGE                  = 23000002;	
        /// <summary>
        /// The GAMELIB ids are 40000xxx even though they sit among the 23000xxx ids.
        /// </summary>
        public const uint GAMELIB_AKABAN                            = 40000001;	
        public const uint GAMELIB_KEYWORD_FILTER                    = 40000002;	
		public const uint MISSION_REWARD_GET                        = 24000000;
		public const uint BATTLE_START                              = 50000000;
		public const uint BATTLE_SURRENDER                          = 50000001;
		public const uint DELETE_SHIELD                             = 50000002;
		public const uint TARGET_PLAYER_IS_ONLINE                   = 50000003;
		public const uint TARGET_PLAYER_HEVE_SHIELD                 = 50000004;
		public const uint NO_BATTLE_UNIT                            = 50000005;
		public const uint BATTLE_NOT_SELECT_UNIT                    = 50000006; 
		public const uint BATTLE_CANNOT_PUT_POSITION                = 50000007;
		public const uint BATTLE_CANNOT_PUT_UNIT                    = 50000008;
		public const uint MATERIA_MINE_TAPPED_MAX                   = 50000009;   
        public const uint BATTLE_COST_OVER_UNIT                     = 50000010;
        public const uint TARGET_PLAYER_IS_UNION_MEMBER             = 50000011;
        public const uint TARGET_PLAYER_IS_UNKNOWN_STATUS           = 50000012;

		public const uint LOCAL_PUSH_ADD_BUILDING                   = 70000000;
		public const uint LOCAL_PUSH_UPGRADE_BUILDING               = 70000001;
		public const uint LOCAL_PUSH_MATERIAMINE_FULL               = 70000002;
		public const uint LOCAL_PUSH_READY_TROOPS                   = 70000003;
		public const uint LOCAL_PUSH_UPGRADE_TROOPS					= 70000004;
		public const uint LOCAL_PUSH_RECOVER_LORD					= 70000005;
		public const uint LOCAL_PUSH_UPGRADE_LORD					= 70000006;
		public const uint LOCAL_PUSH_REPAIR_RUNE					= 70000007;
		public const uint LOCAL_PUSH_REMOVE_NATURE					= 70000008;

		/// <summary>
		/// Fills 11000007 in the CONFIRM_* block above.
		/// </summary>
		public const uint PVP_SHIELD_CONFIRMATION                   = 11000007;

		public const uint NOTIFICATION_TITLE_LOBBY_INVITE			= 17900001;
		public const uint NOTIFICATION_MESSAGE_LOBBY_INVITE			= 17900002;

		/// <summary>Base ID for notification title in union</summary>
		public const uint UNION_NOTIFICATION_TITLE_BASE			 	= 18000000;
		/// <summary>Base ID of the text of union join reject popup</summary>
		public const uint UNION_JOIN_POPUP_BASE                     = 18000100;
        /// <summary>
        /// Lies inside the 18000000 block that UNION_NOTIFICATION_TITLE_BASE starts, below the join
        /// popup base 18000100.
        /// </summary>
        public const uint UNION_KICKED_OUT_DEFAULT_COMMENT          = 18000008;
		/// <summary>Text ID of the text of union not found popup</summary>
		public const uint UNION_JOIN_POPUP_DOES_NOT_EXIST           = 18701101;
		/// <summary>Base ID of the text of union refuse popup</summary>
		public const uint UNION_APPROVE_POPUP_BASE                  = 18000200;
		/// <summary>Base ID of the text of union invite reject popup</summary>
		public const uint UNION_INVITE_POPUP_BASE                  	= 18000300;
		/// <summary>Text ID of the text of union invite reject popup (not joined union)</summary>
		public const uint UNION_INVITE_POPUP_NOT_JOINED_UNION      	= 18000302;
		/// <summary>Text ID of the text of union invite reject popup (already joined union)</summary>
		public const uint UNION_INVITE_POPUP_ALREADY_JOINED_UNION  	= 18000303;

		public const uint UNION_NG_NOT_FOUND						= 18701301;

		/// <summary>
		/// Request texts use 18702xxx, and sent results use 18703xxx and 18704000.
		/// UNION_REINFORCEMENT_SENT_BASE has the same value, 18000000, as
		/// UNION_NOTIFICATION_TITLE_BASE.
		/// </summary>
		public const uint UNION_REINFORCEMENT_REQUEST				= 18702000;
		public const uint UNION_REINFORCEMENT_REQUEST_DEFAULT_MESSAGE = 18702001;

		/// <summary>Base ID for message after sending union reinforcements</summary>
		public const uint UNION_REINFORCEMENT_SENT_BASE				= 18000000;
		/// <summary>Message when sending union reinforcements is completed</summary>
		public const uint UNION_REINFORCEMENT_SENT_OK				= 18703000;
		/// <summary>Message when the player isn't in a union at the time of the reinforcements are sent</summary>
		public const uint UNION_REINFORCEMENT_SENT_NG_NOT_IN_UNION	= 18703002;
		/// <summary>Message for a bad parameter</summary>
		public const uint UNION_REINFORCEMENT_SENT_NG_PARAMETER		= 18703003;
		/// <summary>Message for when the requested reinforcements exceed the capacity of the player's player's house</summary>
		public const uint UNION_REINFORCEMENT_SENT_NG_CAPACITY		= 18703005;
		/// <summary>Message for when the requested reinforcements exceed the limit of reinforcements per limit time</summary>
		public const uint UNION_REINFORCEMENT_SENT_NG_LIMIT			= 18703004;
		/// <summary>Message when you send 0 units</summary>
		public const uint UNION_REINFORCEMENT_SENT_NG_0_UNITS		= 18704000;

        public const uint SERIAL_CODE_SUCCESS                       = 80000001;
        public const uint SERIAL_CODE_RECEIVED_VIA_PRESENT_BOX      = 80000002;
        public const uint SERIAL_CODE_FAILURE                       = 80000010;
        /// <summary>
        /// Declared after them, but the success and failure ids above all lie in the 80000000 block
        /// this base starts.
        /// </summary>
        public const uint SERIAL_CODE_FAILURE_BASE 			        = 80000000;

        public const uint INVITE_CODE_SUCCESS                       = 81000001;
        public const uint INVITE_CODE_RECEIVED_VIA_PRESENT_BOX      = 81000002;
        public const uint INVITE_CODE_FAILURE                       = 81000010;
        public const uint INVITE_CODE_FAILURE_BASE 			        = 81000000;

        /// <summary>
        /// Validation failures use 81901xxx, outside the 81000xxx block of
        /// INVITE_CODE_FAILURE_BASE.
        /// </summary>
        public const uint INVITE_CODE_FAILURE_VALIDATION            = 81901010;
        public const uint INVITE_CODE_FAILURE_RECEIVED		        = 81901011;
        
        public const uint CHAT_ERROR_LONG_MESSAGE			        = 91900001;

        /// <summary>
        /// Same value as LOBBY_CHAT_BASE, so this error and the lobby chat base resolve to one
        /// text.
        /// </summary>
        public const uint CHAT_ERROR_FAILED_TO_SEND_MESSAGE         = 92000000;

        /// <summary>Base ID for text output to LobbyChat</summary>
        public const uint LOBBY_CHAT_BASE 					        = 92000000;
        /// <summary>The beginning ID of notification comments in LobbyChat </summary>
        public const uint LOBBY_CHAT_NOTICE_NAME			        = 92000100;

        /// <summary>Text ID to display during the name retrieval process within LobbyChan</summary>
        public const uint LOBBY_PLAYER_NAME_LOADING			        = 93000000;

        /// <summary>Base ID for messages output as union errors</summary>
        public const uint UNION_ERROR_BASE					        = 100000000;
		/// <summary>For a common locale, if the name of the union exceeds [UNION_LENGTH_NAME]. Reference when the CS422 is returned from the server. </summary>
		public const uint UNION_INFO_ERROR_LONG_NAME		        = 100000004;
		/// <summary>For a common locale, if the name of the union exceeds [UNION_LENGTH_DESCRIPTION]. Reference when the CS422 is returned from the server. </summary>
		public const uint UNION_INFO_ERROR_LONG_DESCRIPTION	        = 100000005;
		/// <summary>If the format of name is wrong at the union search screen. It is just part of the client.</summary>
		public const uint UNION_SEARCH_FORMAT_ERROR			        = 100000006;
		/// <summary>For a common locale, when the name of a union is empty. Reference when the CS422 is returned from the server. </summary>
		public const uint UNION_INFO_ERROR_EMPTY_NAME		        = 100000007;

        /// <summary>
        /// 100703005 is UNION_ERROR_BASE (100000000) plus 703005, the same offset
        /// UNION_REINFORCEMENT_SENT_NG_CAPACITY (18703005) has from 18000000.
        /// </summary>
        public const uint UNION_REQUEST_REINFORCEMENTS_ERROR_FULL   = 100703005;

		public const uint UNION_REQUEST_REINFORCEMENTS_ERROR_INTERVAL  = 100801001;

		public const uint UNION_RESIGN_CONFIRMATION                 = 100801002;
		public const uint UNION_CREATE_BY_ORB_SHORTAGE              = 100801003;
		public const uint UNION_CREATE_BY_ORB_CRYSTAL_SHORTAGE      = 100801004;

        public const uint UNION_FLAG_PURCHASE_BY_CRYSTAL_REQUIRED		       = 100801005;
        public const uint UNION_FLAG_PURCHASE_BY_CRYSTAL_SHORTAGE	           = 100801006;
        public const uint UNION_RESIGN_AND_JOIN_CONFIRMATION        = 100801007;
        public const uint UNION_JOIN_REQUEST_SUCCESS                = 100801008;
        public const uint UNION_KICK_MESSAGE                        = 100801009;
        public const uint UNION_DISMISSED                           = 100801011;

        public const uint REVIEW_DIALOG                             = 110000001;
        public const uint CONFIRM_APP_QUIT                          = 110000010;

        public const uint UNLOCK_AREA_BY_PALACELEVEL                = 120000001;
        public const uint UNLOCK_AREA_BY_ORB                        = 120000002;
        public const uint UNLOCK_AREA_BY_ORB_SHORTAGE               = 120000003;
        public const uint UNLOCK_AREA_BY_ORB_CRYSTAL_SHORTAGE       = 120000004;
        public const uint START_PVP_MATERIA_SHORTAGE                = 120000005;
        public const uint START_PVP_MATERIA_CRYSTAL_SHORTAGE        = 120000006;
        public const uint RUNE_EXPAND_REQUIRED_FOR_BATTLE           = 120000007;
        public const uint RUNE_SELL_REQUIRED_FOR_BATTLE             = 120000008;


        public const uint FACEBOOK_UNEXPECTED_ERROR                 = 130000000;
        public const uint FACEBOOK_ACCESS_REFUSED                   = 130000001;
        public const uint FACEBOOK_NOT_LOGGEDIN_ERROR               = 130000002;
        public const uint FACEBOOK_NOT_ENOUGH_PERMISSIONS           = 130000003;

        /// <summary>
        /// Continues the 130000xxx block of the Facebook ids above.
        /// </summary>
        public const uint INVITATION_CODE_COPIED                    = 130000004;

        /// <summary>Display notification of Union data change by:ame (server push) DELETE</summary>
		public const uint UNION_EXTERNAL_UPDATE_KICKED		        = 100000001;

		/// <summary>Display notification of Union data change by:ame (server push) Change in role</summary>
		public const uint UNION_EXTERNAL_UPDATE_NEW_ROLE	        = 100000002;
		/// <summary>Display notification of Union data change by:ame (server push) ADD</summary>
		public const uint UNION_EXTERNAL_UPDATE_NEW_UNION	        = 100000003;
		
		/// <summary>Display to indicate that the union name maximum length was exceed</summary>
		public const uint UNION_NAME_MAX_EXCEEDED			        = 100000004;
		/// <summary>Display to indicate that the union introduction maximum length was exceed</summary>
		public const uint UNION_DESC_MAX_EXCEEDED			        = 100000005;

		/// <summary>Base ID for Crystal Shop error message</summary>
		public const uint CRYSTAL_SHOP_ERROR_BASE			        = 60000000;

		/// <summary>Error id returned by the crystal shop server due to maintenance on the crystal shop.</summary>
		public const uint CRYSTAL_SHOP_ERROR_MAINTENANCE	        = 60010006;
		
		/// <summary>Unknown error</summary>
		public const uint CRYSTAL_SHOP_ERROR_UNKNOWN		        = 60000001;
		
		/// <summary>Error id corresponding to a retrieval error when the current Crystal amount data is up to date from the server</summary>
		public const uint CRYSTAL_SHOP_ERROR_BALANCE		        = 60011001;
		
		/// <summary>Crystal - getBalanceHistory List not found error</summary>
		public const uint CRYSTAL_SHOP_ERROR_BALANCE_LIST			= 60012001;
		
		/// <summary>Crystal - getHistory detailed history not found error</summary>
		public const uint CRYSTAL_SHOP_ERROR_HISTORY				= 60013001;

		/// <summary>Crystal - Error id corresponding to a retrieval error when product list</summary>
		public const uint CRYSTAL_SHOP_ERROR_PRODUCT_LIST 			= 60015001;
		
		/// <summary>Crystal - Error id corresponding when the requested product does not exist in the crystal shop</summary>
		public const uint CRYSTAL_SHOP_ERROR_PRODUCT_ID 			= 60016001;
		
		/// <summary>Crystal - Error id corresponding to exceeding the maximum charge limit</summary>
		public const uint CRYSTAL_SHOP_ERROR_EXCEED_CHARGE			= 60016002;
		
		/// <summary>Crystal - Error id for the server's other errors</summary>
		public const uint CRYSTAL_SHOP_ERROR_OTHER					= 60016003;
		
		/// <summary>Crystal - Error id corresponding to a server error when requesting SubmitPurchaseWithOrder</summary>
		public const uint CRYSTAL_SHOP_ERROR_INTERNAL_SERVER  	     = 60016004;
		/// <summary>Error id corresponding to a request that exceeded the maximum crystal stock</summary>
		public const uint CRYSTAL_SHOP_ERROR_EXCEED_BALANCE		     = 60016005;

		/// <summary>Crystal Restore order error</summary>
		public const uint CRYSTAL_SHOP_ERROR_RESTORE_ORDER  	     = 60017000;
		
		//Crystal - Submit Purchase Id 
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_1   = 60017001;
		/// <summary>
		/// Ids 1 to 6 are consecutive (60017001 to 60017006), while 7 and 8 jump to 60017100 and
		/// 60017200.
		/// </summary>
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_2   = 60017002;
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_3   = 60017003;
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_4   = 60017004;
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_5   = 60017005;
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_6   = 60017006;
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_7   = 60017100;
		public const uint CRYSTAL_SHOP_ERROR_SUBMIT_PRURCHASE_ID_8   = 60017200;
		
		/// <summary>Crystal - Age Restriction Error Message</summary>
		public const uint CRYSTAL_SHOP_ERROR_VERIFY_AGE_1			= 60020001;
		public const uint CRYSTAL_SHOP_ERROR_VERIFY_AGE_2			= 60020002;
		public const uint CRYSTAL_SHOP_ERROR_REGISTER_AGE_1			= 60021001;
		public const uint CRYSTAL_SHOP_ERROR_REGISTER_AGE_2			= 60021002;

        /// <summary>
        /// Six-digit ids, far below every other block here.
        /// </summary>
        public const uint SHOP_CONDITION_DEFEAT                     = 950000;
        public const uint SHOP_CONDITION_LEVEL                      = 950001;


		public const uint TUTORIAL_NAME_INPUT                        = 140000000;
		public const uint TUTORIAL_NAME_INPUT_CONFIRM                 = 140000001;
		public const uint TUTORIAL_BATTLE_SELECT                     = 140000002;
		public const uint TUTORIAL_TIPS                              = 140000003;

		public const uint TUTORIAL_GO_BATTLE                         = 140000050;

		/// <summary>
		/// Name input errors start 100 above TUTORIAL_NAME_INPUT (140000000 becomes 140000100).
		/// </summary>
		public const uint TUTORIAL_NAME_INPUT_MODERATION_ERROR       = 140000100;
		public const uint TUTORIAL_NAME_INPUT_EMPTY_ERROR             = 140000101;
		public const uint TUTORIAL_NAME_INPUT_TOO_LONG_ERROR			 = 140000102;

		public const uint SHOP_OTHER_CONFIRMATION                    = 140001000;
		public const uint SHOP_OTHER_CONFIRMATION_FOR_SHORTAGE		 = 140001001;
		public const uint SHOP_OTHER_SHORTAGE                        = 140001002;

		public const uint ERROR_TIME_NOT_SYNCED						 = 150000000;

		public const uint SHIELD_PURCHASE_PREFIX					 = 160000000;
        public const uint TIME_BETWEEN_SHIELD_PURCHASE_NOT_ENOUGH    = 160000001;

		/// <summary>
		/// 111000004 is not assigned here; the block goes from 111000003 to 111000005.
		/// </summary>
		public const uint DISCONNECTED								 = 111000000;
		public const uint MAINTENANCE								 = 111000001;
		public const uint TIMEDOUT									 = 111000002;
		public const uint DISCONNECTED_DUE_TO_NO_TOUCH				 = 111000003;
		public const uint DOWNLOAD_NEW_APP							 = 111000005;
		public const uint MASTER_HAS_UPDATED						 = 111000006;
		public const uint CLIENT_VERSION_DOES_NOT_MATCH				 = 111000007;
        public const uint RTS_BAD_CONNECTION_IN_BATTLE               = 111000008;

        public const uint RTS_DOWN                                   = 111000009;
        public const uint RTS_CONNECT_FAILED                         = 111000010;
        public const uint RTS_INITIALIZE_FAILED                      = 111000011;
        public const uint RTS_NPC_BATTLE_START_FAILED                = 111000012;
        public const uint RTS_PVP_BATTLE_START_FAILED                = 111000013;
        public const uint RTS_MULTI_BATTLE_START_FAILED              = 111000014;
        public const uint RTS_NPC_BATTLE_END_FAILED                  = 111000015;
        public const uint RTS_PVP_BATTLE_END_FAILED                  = 111000016;
        public const uint RTS_MULTI_BATTLE_END_FAILED                = 111000017;
        public const uint RTS_EVERYPLAY_RESUME_FAILED                = 111000018;
        public const uint RTS_CRYSTALSHOP_RESUME_FAILED              = 111000019;
        public const uint RTS_SHIELD_ADD_FAILED                      = 111000020;
        public const uint INVADED                                    = 111000021;
        public const uint STILL_WHILE_BATTLE                         = 111000022;
        public const uint RTS_SHELTER_TIMEOUT                        = 111000023;
        public const uint RTS_BAD_CONNECTION                         = 111000024;
        /// <summary>
        /// Alone in the 180000000 block.
        /// </summary>
        public const uint UNKNOWN_ERROR                              = 180000000;

		/// <summary>
		/// Texts of the start-up gates, shown before the text master is loaded (the local JSON file
		/// holds them).
		/// </summary>
		public static class TEXT_ID
		{
			public const uint COMMON_CAPTION                              = 111000100;
			public const uint GGL_LOGIN_ERROR                             = 111000004;
			public const uint CLIENT_VERSION_ERROR_DOWNLOAD_THE_LATEST    = DOWNLOAD_NEW_APP;
			public const uint CONNECTING_TO_BATTLE                        = STILL_WHILE_BATTLE;
			public const uint GAME_DATA_ERROR_DETAIL                      = RTS_INITIALIZE_FAILED;
		}

		/// <summary> "__EMPTY__" code change in empty string </summary>
		static string EMPTY = "__EMPTY__";
		
		/// <summary> Player name substitution string for the substitution by MasterText </summary>
		static string REPLACE_PLAYER_NAME = "#{PlayerName}";

		/// <summary> Host Player Name substitution string for the substitution by MasterText </summary>
		static string REPLACE_HOST_NAME = "#{HostName}";

		/// <summary> League name of the substitution string for the substitution by MasterText </summary>
		static string REPLACE_LEAGUE_NAME = "#{PlayerLeague}";

		/// <summary> Player UnionName substitution string for the substitution by MasterText </summary>
		static string REPLACE_PLAYER_UNION_NAME = "#{PlayerUnionName}";
		
		/// <summary> Applicant Player Name substitution string for the substitution by MasterText </summary>
		static string REPLACE_APPLICANT_NAME = "#{ApplicantName}";
		
		/// <summary> Union Name substitution string for the substitution by MasterText </summary>
		static string REPLACE_UNION_NAME = "#{UnionName}";
		
		/// <summary> Role substitution string for the substitution by MasterText </summary>
		static string REPLACE_ROLE = "#{Role}";

		/// <summary>Field name substitution string for the purpose of the substitution by MasterText </summary>
		static string REPLACE_FIELD_NAME = "#{FieldName}";
		
		////////////////////////////////////////////////////////////
		// Get methods
		////////////////////////////////////////////////////////////
		
		/// <summary> Obtained text of the language settings of the terminal.</summary>
		public static string GetText( uint id )
		{	
			// ToString gives the Unity enum name, for example "Japanese", which is then matched by
			// name below.
			string systemLanguageName = UnityEngine.Application.systemLanguage.ToString();
			SystemLanguage systemLanguage;
			try
			{
				// A name absent from the local enum, such as "French", makes Enum.Parse throw
				// ArgumentException, which is caught below.
				systemLanguage = (SystemLanguage)System.Enum.Parse( typeof( SystemLanguage ), systemLanguageName );
			}
			catch ( System.ArgumentException )
			{
				systemLanguage = SystemLanguage.Unknown;
			}
			string tmpLocalizeText = null;
			// READ system language
			switch( systemLanguage )
			{
			// Every case, including default, reads MasterTextJapanese, so the device language
			// never changes the returned text.
			case SystemLanguage.English:
				tmpLocalizeText = MasterTextJapanese.GetText( id );
				break;
			case SystemLanguage.Japanese:
				tmpLocalizeText = MasterTextJapanese.GetText( id );
				break;
			case SystemLanguage.Unknown:
				tmpLocalizeText = MasterTextJapanese.GetText( id );
				break;
			default:
				tmpLocalizeText = MasterTextJapanese.GetText( id );
				break;
			}

            // Null means the text master is not loaded or has no row for this id. Id 0 returns an
            // empty string and never reaches this fallback.
            if (tmpLocalizeText == null)
            {
                // jsonファイルから取得
                string json = FileUtility.ReadText(SusanooConstants.LOCAL_MASTER_TEXT);

                if (!string.IsNullOrEmpty(json))
                {
                    // Malformed JSON makes LitJson throw JsonException, which reaches the caller
                    // without the log line below.
                    JsonData data = JsonMapper.ToObject(json);

                    // Keys are decimal id strings, so id 11000001 looks up "11000001".
                    JsonData value = data[id.ToString()];
                    if (value != null)
                    {
                        // Returned as is, without the Unescape and __EMPTY__ handling that the
                        // master path applies.
                        return value.ToString();
                    }
                }

                // Also reached when the file is empty. The method then returns null, so callers
                // must handle null.
                ErrorEngine.LogError("No MasterText found for id = " + id);
            }
			else
			{
				// Turns escapes stored in master text, such as \n, into real characters. An
				// unrecognized escape makes Regex.Unescape throw ArgumentException.
				tmpLocalizeText = Regex.Unescape(tmpLocalizeText);

				// Compared after unescaping. "__EMPTY__" marks a deliberately empty text, while a
				// missing text stays null.
				if ( tmpLocalizeText == EMPTY )
				{
					tmpLocalizeText = string.Empty;
				}
			}

			return tmpLocalizeText;
		}
		
		/// <summary>
		/// 指定されたテキストの改行、EMPTYをアンエスケープする(Regex.Unescape)
		/// </summary>
		/// <returns>処理後の文字列</returns>
		/// <param name="text">対象の文字列</param>
		public static string UnescapeText(string text)
		{
			// Same handling as the master branch of GetText. A null text makes Regex.Unescape
			// throw ArgumentNullException.
			string tmpLocalizeText = Regex.Unescape(text);
			
			if ( tmpLocalizeText == EMPTY )
			{
				tmpLocalizeText = string.Empty;
			}
			return tmpLocalizeText;
		}
		
		/// <summary>
		/// An unknown fieldObjectId throws ArgumentException instead of returning null.
		/// </summary>
		public static string GetName( uint fieldObjectId )
		{
			MasterFieldObject.Element masterFieldObject = MasterFieldObject.Get( fieldObjectId );
			
			if ( masterFieldObject == null )
			{
				throw new System.ArgumentException("Invalid id. id = "+fieldObjectId);
			}
			
			// Name is a text id, so GetText may still return null when that id has no text.
			return GetText( masterFieldObject.Name );
		}

		/// <summary>
		/// Same as GetName, but for the Description text id.
		/// </summary>
		public static string GetDescription( uint fieldObjectId )
		{
			MasterFieldObject.Element masterFieldObject = MasterFieldObject.Get( fieldObjectId );
			
			if ( masterFieldObject == null )
			{
				throw new System.ArgumentException("Invalid id. id = "+fieldObjectId);
			}
			
			
			return GetText( masterFieldObject.Description );
		}


		/// <summary>
		///  Converts the player names of the input string that has been assigned as #{PlayerName} text
		/// (and then returns it) 
		/// </summary>
		public static string ReplacePlayerName( string input )
		{
			// Replaces every occurrence, case-sensitively. A null input throws
			// NullReferenceException, and a null player name removes the placeholder.
			return input.Replace( REPLACE_PLAYER_NAME, AnimalMain.Instance.UserData.GetPlayerName() );
		}
		
		/// <summary>
		/// Converts the player names of the input string that has been assigned as #{PlayerName} text
		/// The conversion of the player name you specify by player name (and returns it) 
		/// </summary>
		/// <param name="playerName"> player name </param>
		public static string ReplacePlayerName( string input, string playerName )
		{
			return input.Replace( REPLACE_PLAYER_NAME, playerName );
		}
		
		/// <summary>
		/// Converts the specified string into text of the league's name (and returns it) 
		/// </summary>
		public static string ReplaceLeagueName( string input )
		{
			// The placeholder replaced is #{PlayerLeague}.
			return input.Replace( REPLACE_LEAGUE_NAME, AnimalMain.Instance.UserData.GetPlayerLeagueName() );
		}

		/// <summary>
		/// Converts the union name of the input string that has been assigned as #{PlayerUnionName} text
		/// (and then returns it) 
		/// </summary>
		public static string ReplacePlayerUnionName( string input )
		{
			return input.Replace( REPLACE_PLAYER_UNION_NAME, AnimalMain.Instance.UserData.GetPlayerUnionName() );
		}

		/// <summary>
		/// Converts the applicant's name of the input string(specified to #{ApplicantName}) assigned as a text
		/// About the input received (and then returns it) 
		/// </summary>
		/// <param name="input"> Input conversion target string </param>
		/// <param name="applicantName"> Applicant Name </param>
		public static string ReplaceApplicantName( string input, string applicantName )
		{
			return input.Replace( REPLACE_APPLICANT_NAME, applicantName );
		}

		/// <summary>
		/// Converts the union name of the specified string(specified to #{UnionName} that has been assigned as text
		/// The spelling and union name you specified (and returns it)
		/// </summary>
		/// <param name="input"> Input conversion target string </param>
		/// <param name="unionName"> Union Name </param>
		public static string ReplaceUnionName( string input, string unionName )
		{
			return input.Replace( REPLACE_UNION_NAME, unionName );
		}

		/// <summary>
		/// Converts the specified string (specifies #{Role} is assigned as a text)
		/// The specified string replaced will the passing role string (and returns it)
		/// </summary>
		/// <param name="input"> Input conversion target string </param>
		/// <param name="role"> Role </param>
		public static string ReplaceRole( string input, string role )
		{
			return input.Replace( REPLACE_ROLE, role );
		}

		/// <summary>
		/// Replaces every #{HostName}; a null hostName removes the placeholder.
		/// </summary>
		public static string ReplaceHostName( string input, string hostName )
		{
			return input.Replace( REPLACE_HOST_NAME, hostName );
		}

		/// <summary>
		/// Replaces every #{FieldName}; a null fieldName removes the placeholder.
		/// </summary>
		public static string ReplaceFieldName( string input, string fieldName )
		{
			return input.Replace( REPLACE_FIELD_NAME, fieldName );
		}
	}
}
