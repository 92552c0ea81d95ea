/*
 * Gathers the service's fixed settings as static members of one class: two integer IDs and a
 * server root, log, save, master-data and version paths, preference keys, a request timeout, a set
 * of short string names, animal offsets and scales for several screens, image path fragments, and
 * two lists of screen identifiers. The fields declared const are copied into each calling assembly
 * when it is compiled, so changing one needs those callers rebuilt. The static readonly fields are
 * read at run time instead. The class holds no state beyond these values and the two lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Eden
{
    public class EdenConstants
    {
        public const int PRODUCTION_ID = 58243;
        public const int APPLICATION_ID = 0;
        public const string SERVER_ROOT = "https://api.example/rest/";
        //ログ
        public const string   LOG_DATA_PATH = "ext://log/";
        /// <summary>
        /// Each log file path spells out the LOG_DATA_PATH prefix literally rather than building on
        /// that field, so moving the log folder means editing every one of these strings too.
        /// </summary>
        public const string FATAL_LOG_FILE = "ext://log/fatal_log";
        public const string ERROR_LOG_FILE = "ext://log/error_log";
        public const string WARNING_LOG_FILE = "ext://log/warning_log";
        public const string TRACE_PROGRESS_LOG_FILE = "ext://log/trace_progress_log";
        public const string TRACE_GEM_LOG_FILE = "ext://log/trace_gem_log";
        public const string TRACE_PAYMENT_LOG_FILE = "ext://log/trace_payment_log";
        public const string TRACE_PLAYTIME_LOG_FILE = "ext://log/trace_playtime_log";
        public const string TRACE_INVITE_LOG_FILE = "ext://log/trace_invite_log";

        public const string PREFS_APP_VERSION = "CachedAppVersion";
        public const string PREFS_CONFIG_SE = "ConfigSe";
        public const string PREFS_CONFIG_BGM = "ConfigBGM";
        public const string PREFS_CONFIG_LOCAL_NOTIFICATION = "ConfigLocalNotification";

        public static readonly string MASTER_DATA_PATH = "ext://master/" + "eden/";
        public static readonly string PERSISTENT_DATA_PATH = "ext://save/" + "eden/";
        public static readonly string DATA_VERSION_PATH = "ext://versions/";
        public static readonly string LOCAL_MASTER_TEXT = "res://DefineFiles/MasterText.txt";
        public static readonly string TUTORIAL_ISLAND = "res://DefineFiles/TutorialIsland.txt";
        public static readonly string ASSET_DOWNLOAD_URL = "https://api.example/rest/asset";
        public static readonly string INQUIRY_URL = "http://help.example/?action=form&rnt_type=3,232";

        /// <summary>
        /// 20000 milliseconds, that is 20 seconds.
        /// </summary>
        public static readonly int REQUEST_TIME_OUT_MILISECOND = 20000;
        public static readonly int ISLAND_ID = 1;

        /// <summary>
        /// These are twenty-five distinct names. Each value is its field name in PascalCase, except
        /// POPUP, whose text is "PopUp", and SDK_PAYMENT, which keeps "SDK" in upper case.
        /// </summary>
        public static readonly string LOGIN = "Login";
        public static readonly string SDK_PAYMENT = "SDKPayment";
        public static readonly string LETTER_FALLING = "LetterFalling";
        public static readonly string COMMUNICATION_MODULE = "CommunicationModule";
        public static readonly string COMMON_TRANSITION = "CommonTransition";
        public static readonly string NEIGHBOR_TRANSITION = "NeighborTransition";
        public static readonly string NEIGHBOR_FOLLOW = "NeighborFollow";
        public static readonly string ANIMAL_HUNT = "AnimalHunt";
        public static readonly string ANIMAL_HUNT_TRANSITION = "AnimalHuntTransition";
        public static readonly string EFFECT_FERTILIZER = "EffectFertilizer";
        public static readonly string EFFECT_GEM = "EffectGem";
        public static readonly string EFFECT_GEM_NEIGHBOR = "EffectGemNeighbor";
        public static readonly string EFFECT_GEM_REDUCE = "EffectGemReduce";
        public static readonly string OTHERS = "Others";
        public static readonly string QUEST = "Quest";
        public static readonly string PRESENT_BOX = "PresentBox";
        public static readonly string TUTORIAL = "Tutorial";
        public static readonly string ANIMAL_BREEDING = "AnimalBreeding";
        public static readonly string ANIMAL_BREEDING_TRANSITION = "AnimalBreedingTransition";
        public static readonly string APPLICATION_ESCAPE = "ApplicationEscape";
        public static readonly string POPUP = "PopUp";
        public static readonly string ANIMAL_CAPACITY = "AnimalCapacity";
        public static readonly string LP_SHOP = "LpShop";
        public static readonly string GEM_SHOP = "GemShop";
        public static readonly string MINIGAME = "Minigame";

        public static readonly int PRESENT_BOX_MAX = 200;

        /// <summary>
        /// These are offsets and scales for an animal on the encounter and success screens. The
        /// integer literal 0 converts implicitly to 0f. On the encounter screen the animal is
        /// scaled 2.4 times and moved -20 on Y. On the success screen it keeps scale 1 and moves +1
        /// on Y.
        /// </summary>
        public static readonly float LWF_TO_ENCOUNTER_SCREEN_ADHOC_ANIMAL_OFFSET_X = 0;
        public static readonly float LWF_TO_ENCOUNTER_SCREEN_ADHOC_ANIMAL_OFFSET_Y = -20f;
        public static readonly float LWF_TO_ENCOUNTER_SCREEN_ADHOC_ANIMAL_SCALE = 2.4f;

        public static readonly float LWF_TO_SUCCESS_SCREEN_ADHOC_ANIMAL_OFFSET_X = 0;
        public static readonly float LWF_TO_SUCCESS_SCREEN_ADHOC_ANIMAL_OFFSET_Y = 1f;
        public static readonly float LWF_TO_SUCCESS_SCREEN_ADHOC_ANIMAL_SCALE = 1f;

        /// <summary>
        /// Only a Y offset is given for the 2x2 and minigame cases. This class declares no matching
        /// X offset or scale for them.
        /// </summary>
        public static readonly float LWF_TO_ENCOUNTER_SCREEN_ADHOC_ANIMAL_2x2_OFFSET_Y = 5;

        public static readonly float LWF_TO_MINIGAME_SCREEN_ADHOC_ANIMAL_OFFSET_Y = -40f;

        /// <summary>
        /// Both fragments start and end with a slash, so each can sit between a base and a file
        /// name without extra separators.
        /// </summary>
        public static readonly string REPLACED_IMAGE_PATH_FOR_GEM = "/img/magicberry/";
        public static readonly string REPLACED_IMAGE_PATH_FOR_SALEPACK = "/img/salepack/";

        // 黒幕表示対象外PIT
        public static readonly List<string> SHOULD_NOT_APPEAR_BLACK_VIEW = new List<string> {
            "Menu.Main.Top",
            "Menu.Main.Menu",
            "Menu.Main.Neighbor",
            "Menu.Main.Plant",
            "Menu.Main.Decoration",
            "Menu.Main.Animal",
            "Menu.Main.Animal.Evolution",
            "Menu.Main.Animal.Growth",
            "Menu.Main.Shop.Plant",
            "Menu.Main.Shop.Decoration",
            "Menu.Main.Itembox.Plant",
            "Menu.Main.Itembox.Decoration",
            "Menu.Sub.Info.Evolution",
            "Map.Confirm.Normal",
        };

        // PopUpであっても戻る時に黒幕を表示する必要があるPIT
        public static readonly List<string> SHOULD_APPEAR_BLACK_VIEW = new List<string> {
            "PopupshopLp", //ハート購入
            "PopupshopGem", //ジェム(魔法の実)購入
            "PopupEffectBirth", //動物誕生エフェクト
            "WindowMessageUserLevelupunlock", //レベルアップ演出 + オープンするアイテムのお知らせ
            "PopupEffectEvolution", // 動物召喚 or 動物進化演出
        };
    }
}
