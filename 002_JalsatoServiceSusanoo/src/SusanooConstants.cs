using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	public class SusanooConstants{
#if !PRODUCTION
	    public static readonly string LOCAL_MASTER_TEXT   = "res://DefineFiles/MasterText.txt";
#endif
	    public static bool USE_RTS_CONNECTION {
	        get{
	            return true;
	        }
	    }
	//  ---------------------------------------------
	//  Constants
	//  ---------------------------------------------

		// Image Caching
		public const string 	CACHE_IMG_DIR				= "ImagesCache"; 		// My frined image chaching directory
		public const string 	FB_PROFILE_PIC_URL			= "https://graph.facebook.com/#id/picture";
		public const int		MAINTENANCE_POLLING_DURATION_IN_SEC = 60;
		public const int		NO_USER_TOUCH_SECONDS_TO_DISCONNECT = 600;	// maintenance time has been extendd to 10min.
		
		// Map Size
		public const int		MAP_WIDTH					=	44;
		public const int		MAP_HEIGHT					=	44;
		
		// Locale : Japanese
		public const MasterAsset.Locales LOCALE				= MasterAsset.Locales.ja_JP;
		
		// Number of daily present downloading
		public const int		NUM_PRESENT_DOWNLOAD		= 100;

		// Number of ranking list for one request
		public const int		NUM_RANKING_LIMIT			= 50;

		// Union Default
		public const int		NOT_BELONG_TO_UNION			= 0;

		// RTS player init reply: status, and error when status is not success
		public const int		CONNECT_STATUS_SUCCESS				= 1;
		public const int		CONNECT_ERROR_DEFENDING				= 1;	// the village is under attack
		public const int		CONNECT_ERROR_PREVIOUS_BATTLE		= 2;	// the player's previous battle is still running
		public const int		CONNECT_ERROR_BAD_CLIENT_VERSION	= 3;
		public const int		CONNECT_ERROR_INVALID_STATUS		= 4;
		public const int		CONNECT_ERROR_INVALID_USER_ID		= 5;
		public const int		CONNECT_ERROR_INVALID_SESSION		= 6;
		public const int		CONNECT_ERROR_ALREADY_FINISHED		= 7;

		// Happy Rule
		public const int		MAXIMUM_USERNAME_LENGTH     = 12;
		public const int		MAXIMUM_CHAT_MESSAGE_LENGTH = 125;

		// Union Rule
		public const int		MAXIMUM_UNION_MEMBERS_NUM   = 50;

		// MasterData Index
		public const int		MASTER_CATEGORY_ASSET		= 4;

		// Local Datastore
		public const string 	PREFS_APPLICATION_VERSION					= "ApplicationVersion";
		public const string 	PREFS_AGREEMENT_PASSED	 					= "AgreementPassed";
		public const string 	PREFS_ASSET_VERSION			 				= "AssetVersion";
		public const string 	PREFS_DEBUG_USERNAME		 				= "DEBUG_USERNAME";
		public const string     PREFS_DEBUG_USERID                          = "DEBUG_USERID";
		public const string 	PREFS_UUID					 				= "uuid";
		public const string 	PREFS_CONFIG_SE						 		= "ConfigSE";
		public const string 	PREFS_CONFIG_BGM					 		= "ConfigBGM";
		public const string 	PREFS_CONFIG_NOTIFICATION			 		= "ConfigNotification";
		public const string 	PREFS_CONFIG_EVERYPLAY						= "ConfigEveryplay";
		public const string 	PREFS_CONFIG_EVERYPLAY_LIVE_CAM				= "ConfigEveryplayLiveCam";
		public const string 	PREFS_CONFIG_EVERYPLAY_LIVE_MIC				= "ConfigEveryplayLiveMic";
		public const string 	PREFS_FACEBOOK_ID_SENT		= "FacebookIdSent";
		public const string 	PREFS_FIRST_PURCHASE		= "FoxFirstPurchase";				// flag that shows if user already purchase or not by identFox
		public const string 	PREFS_FIRST_UNION			= "FoxFirstUnion";					// flag that shows if user already has a union or not by identFox
		public const string 	PREFS_GOOGLE_PLAY_FIRSTAUTHENICATE_TRIED
															= "GooglePlayFirstAuthenticateTried";
		public const string 	PREFS_LAST_REINFORCEMENT_REQUEST_MESSAGE
															= "LastReinforcementRequestMessage";
		public const int 		GPGS_AUTHENTICATE_UNKNOWN	= 0;
		public const int 		GPGS_AUTHENTICATE_SUCCEED	= 1;
		public const int 		GPGS_AUTHENTICATE_FAILED	= 2;

		// Push Tag Parameters
		public const string 	PUSH_TAG_PLAYER_ID			= "player_id";
		public const string 	PUSH_TAG_UNION_ID			= "union_id";
		public const string 	PUSH_TAG_ALLOW_PUSH			= "allow_push";
		public const long   	LOCAL_PUSH_SOLDIER_FULL_ID	= 123456789L;

		// Legal URLs
		public const string 	OBTEBEX_URL_PRIVACY		= "http://www.publisher.example/privacypolicy_tenmega.html";
		public const string 	OBTEBEX_URL_TERMS		= "http://www.publisher.example/terms.html";
		public const string 	OBTEBEX_URL_AOS			= "http://www.publisher.example/aos_tenmega.html";
		public const string 	OBTEBEX_URL_CURRENCY	= "http://www.publisher.example/gem.html";

		// SyncSoldier
		public const float		SYNCSOLDIER_INTERVAL_SEC 	= 5.0f;

		// Crystal
		public const int		CRYSTAL_VALIDITY_TERM 				= 180;
		public const int		CRYSTAL_TRANSACTION_RECEIVE_LIMIT 	= 100000;

        public const string     RANKING = "Ranking";
        public const string     PRESENT = "Present";
        public const string     NOTICE = "Notice";
        public const string     UNION_NOTICE = "UnionNotice";
        public const string     UNION_INVITE = "UnionInvite";
        public const string     UNION_JOIN = "UnionJoin";
        public const string     UNION_NOTICE_REQUEST = "UnionNoticeRequest";
        public const string     SERIAL_CODE = "SerialCode";
        public const string     FRIENDS = "Friends";
        public const string     INVITATION_CODE = "InvitationCode";
        public const string     PRIVATE_LOBBY = "PrivateLobby";
        public const string     PUBLIC_LOBBY = "PublicLobby";
        public const string     JOIN_LOBBY = "JoinLobby";
        public const string     MULTIPLAY_FRIENDS = "MultiplayFriends";
        public const string     SEND_FRIEND_INVITATION = "SendFriendInvitation";
        public const string     UNION_RANKING = "UnionRanking";

        public const string     CRYSTAL_SHOP = "CrystalShop";
        public const string     HELP = "Help";
        public const string     BUILDING = "Building";
        public const string     SHOP = "Shop";
        public const string     BATTLE_MAP = "BattleMap";
        public const string     CRYSTAL_CONSUMPTION = "CrystalConsumption";
    }
}
