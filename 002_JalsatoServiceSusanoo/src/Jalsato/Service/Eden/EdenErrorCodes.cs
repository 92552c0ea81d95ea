/*
 * Defines the numeric result codes used by the service, grouped by range. 200, 302 and 400 share
 * their values with the HTTP statuses OK, Found and Bad Request. The 1000s hold client-side
 * failures, 9000 to 9005 client fatal conditions, and 10000 to 10009 common errors. The 11000s,
 * 12000s and 15000s cover access checks, request logging and data lookups, and 30000 to 31999
 * cover game rules. Every value is distinct, so one code never carries two meanings. Two static
 * lists, built from these constants when the class initialises, pick out codes for special
 * handling.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Eden
{
    public class EdenErrorCodes
    {
        // 200: No Error
        public const int ERROR_NO_ERROR = 200;

        /// <summary>
        /// Unlike every other code here, this one is prefixed REDIRECTION rather than ERROR, and it
        /// falls outside all the error ranges below.
        /// </summary>
        public const int REDIRECTION_HTTP_FOUND = 302; // HTTPステータスコード 302（アプリアセットのダウンロード時）

        // 400: SDK network Error
        public const int ERROR_SDK_NETWORK_ERROR = 400; // [SDK ネットワークエラー]

        // 1000~1999:  client side error
        public const int ERROR_JALSATO_LOGIN_FAILED = 1001; // [<GREE単体>JALSATO SDKログイン失敗]
        /// <summary>
        /// This client-side range holds only two codes, 1001 and 1002.
        /// </summary>
        public const int ERROR_MASTER_DATA_CHANGED = 1002; // [<GREE単体>マスターデータの改ざん]

        // 9000: CLIENT_FATAL --system will generate.
        public const int ERROR_CLIENT_FATAL = 9000; // [通信時のFATALエラー]
        public const int ERROR_JSON_EXCEPTION = 9001; // [JSON Exception]
        public const int ERROR_NO_ERROR_CODE = 9002; // [errorCodeの存在しないエラー]
        public const int ERROR_EMPTY_RESPONSE = 9003; // [Emptyデータ取得エラー]

        public const int ERROR_UNEXPECTED_HTML_RESPONSE_ERROR = 9004; // [予期しないHTMLレスポンスエラー]
        public const int ERROR_UNEXPECTED_LOCATION_ERROR = 9005; // [予期しないLocationのレスポンスエラー]

        // 10000~10999: COMMON_ERROR
        public const int ERROR_FATAL_ERROR = 10000; // [FATALエラー]
        /// <summary>
        /// 10001 and 10005 from this group are the two members of NO_RESTART below, so renumbering
        /// either one also changes that list's contents.
        /// </summary>
        public const int ERROR_GENERIC_ERROR = 10001; // [汎用エラー]
        public const int ERROR_INVALID_ARGUMENT = 10002; // [リクエスト引数が正しくありません]
        public const int ERROR_DATA_COUNT_MISMATCH = 10003; // [データの個数が一致しません。設定に問題があります]
        public const int ERROR_UNDEFINED_CONSTANT = 10004; // [定義されていない定数を参照しました]
        public const int ERROR_COMMIT_LOCKED = 10005; // [コミットロック中にコミットしようとしました]
        public const int ERROR_AUTHORIZE_FAILED = 10006; // [認証情報が正しくありません]
        public const int ERROR_DUPLICATE_LOGIN = 10007; // [重複のログイン使用不可のエラー]
        public const int ERROR_REQUIRE_VERSION_ERROR = 10008; // [対象の機能を利用するために必要なバージョン]
        public const int ERROR_MAINTENANCE_ERROR = 10009; // [リクエストを受け付けない状態]

        // 11000~11999: message protect error
        public const int ERROR_ACCESS_NOT_FOUND_APP_VERSION = 11001; // [ゲームのバージョンが見つかりません]
        public const int ERROR_ACCESS_NOT_FOUND_UATYPE = 11002; // [ゲームのUATYPEが見つかりません]

        // 12000~12999: request log error
        public const int ERROR_LOGGER_WRITE_ARRAY_EMPTY = 12001; // ログの書き込む配列が空]
        public const int ERROR_LOGGER_INVALID_DATA = 12002; // [定義されていないログが送られてきています]

        // 15000~15999: access resource error
        public const int ERROR_DB_NOT_FOUND_MASTER_DATA = 15001; // [マスターDBのデータ取得に失敗]
        public const int ERROR_DB_NOT_FOUND_USER_DATA = 15002; // [ユーザーDBのデータ取得に失敗]
        public const int ERROR_DB_NOT_FOUND_HISTORY_DATA = 15003; // [ログDBのデータ取得に失敗]

        // 30000~39999: game error
        // USER_MAP
        public const int ERROR_USER_MAP_INVALID_COORDINATES = 30001; // [配置可能な座標がありません]
        /// <summary>
        /// Game codes take their area from the block of a hundred above 30000. The blocks are 300xx
        /// map, 301xx locks, 302xx points, 303xx plants, 304xx decorations, 305xx animals and 306xx
        /// hunts. 314xx, 315xx and 316xx hold breeding, follow and invite.
        /// </summary>
        public const int ERROR_USER_MAP_OBJECT_NOT_PLACEABLE= 30002; // [配置不可設定のオブジェクトを配置しようとしています]

        public const int ERROR_USER_LOCKED_PLANT = 30101; // [未開放の作物のため、購入できません]
        public const int ERROR_USER_LOCKED_DECORATION = 30102; // [未開放のオブジェクトのため、購入できません]

        // PAYMENT USER_POINT_1, USER_POINT_2
        public const int ERROR_USER_POINT_1_INSUFFICIENT_BALANCE = 30201 ; // [USER_POINT_1の残高が不足しています]
        public const int ERROR_USER_POINT_2_INSUFFICIENT_BALANCE = 30202; // [USER_POINT_2の残高が不足しています]

        // USER_PLANT ストレージ(倉庫)  		
        public const int ERROR_USER_PLANT_STORED_SHORTAGE_REMAINS = 30302; // [取り出そうとした数にたいして倉庫の在庫が不足しています]
        public const int ERROR_USER_PLANT_OVER_PLANT_MAX = 30304; // [ストレージが上限数をオーバーするため、収穫できません]
        public const int ERROR_USER_PLANT_NOT_BLOSSOM = 30305; // [収穫可能ステータスではないため、成長促進できません]
        public const int ERROR_USER_PLANT_ALREADY_GROWTH = 30306; // [成長完了ステータスのため、成長促進できません]
		
        // USER_DECORATION ストレージ(倉庫)
        public const int ERROR_USER_DECORATION_OVER_STORED_MAX= 30401; // [現在のストレージに格納可能な残数を超えています]
        public const int ERROR_USER_DECORATION_STORED_SHORTAGE_REMAINS = 30402; // [取り出そうとした数にたいして倉庫の在庫が不足しています]

        // 動物
        public const int ERROR_USER_ANIMAL_OVER_ANIMAL_MAX = 30501; // [飼育上限を超える動物の配置は許可されていません。]
        public const int ERROR_USER_ANIMAL_NOT_PLACE_ISLAND = 30502; // [配置されていない動物へのアクセスです]
        public const int ERROR_USER_ANIMAL_NOT_FOUND_GIMMICK = 30503; // [対象の地上絵からギミック情報が見つかりません]

        // 動物狩り
        public const int ERROR_USER_ANIMAL_HUNT_NO_ACTIVE_HUNT = 30601; // [狩りに挑戦していない動物に対しての要求エラー]
        public const int ERROR_USER_ANIMAL_HUNT_ALREADY_STARTED = 30602; // [狩りの挑戦済みに対しての開始要求エラー]
        public const int ERROR_USER_ANIMAL_HUNT_ALREADY_CONTINUED = 30603; // [狩りのベット済みに対しての再開要求エラー]
        public const int ERROR_USER_ANIMAL_HUNT_ALREADY_ESCAPED = 30604; // [狩りの逃走済みに対しての再開要求エラー]
        public const int ERROR_USER_ANIMAL_HUNT_ALREADY_ENDED = 30605; // [狩りの終了済みに対しての再開要求エラー]

        // 動物派生
        public const int ERROR_USER_ANIMAL_BREEDING_ALREADY_BORN = 31404; // [産卵済みの卵に対しての産卵要求エラー]

        // FOLLOW
        public const int ERROR_USER_FOLLOW_USER_NOT_FOUND = 31501; // [フォロー対象のユーザーが存在しない]
        public const int ERROR_USER_FOLLOW_ALREADY_EXIST = 31502; // [既にフォロー済みのユーザー]
        /// <summary>
        /// 31503 and 31504 check the two sides of a follow: this user's follow count and the
        /// target's follower count. 31505 and 31506 repeat the same pair for the target's login
        /// friend.
        /// </summary>
        public const int ERROR_USER_FOLLOW_COUNT_MAX = 31503; // [自分が最大フォロー数に達している]
        public const int ERROR_USER_FOLLOWER_COUNT_MAX = 31504; // [相手が最大フォロワー数に達している]
        public const int ERROR_USER_FRIEND_FOLLOW_COUNT_MAX = 31505; // [対象ユーザーのログインフレンドが最大フォロー数に達している]
        public const int ERROR_USER_FRIEND_FOLLOWER_COUNT_MAX = 31506; // [対象ユーザーのログインフレンドが最大フォロワー数に達している]

        // INVITE
        public const int ERROR_USER_INVITE_INVALID_FRIENDCODE = 31601; // [フレンドコードが不正エラー]
        public const int ERROR_USER_INVITE_USER_NOT_FOUND = 31602; // [フレンドコードに紐付くユーザーが存在しないエラー]

        // エラーが発生しても、以下のエラーコードに一致する場合にはエラー処理をさせず、通常のハンドリングをする
        public static readonly List<int> NO_RESTART = new List<int>() {
            ERROR_GENERIC_ERROR,
            ERROR_COMMIT_LOCKED,
        };

        // エラーが発生しても、以下のエラーとして処理させない（リトライで復帰できるため）
        public static readonly List<int> NO_FATAL_STATUS_CODE = new List<int>() {
            ERROR_SDK_NETWORK_ERROR,
        };
    }
}
