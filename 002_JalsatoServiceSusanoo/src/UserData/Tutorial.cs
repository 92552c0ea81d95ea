/*
 * Keeps the player's tutorial position as a Scene, the tip dialogs already shown, and whether the
 * server reported the tutorial as cleared. Load builds it from server JSON; Next creates the step
 * object for the current scene, Clear advances the scene and reports the matching Progress
 * checkpoint, and OpenTipDialog shows each tip once and records it on the server. Cleared can
 * become true during play, while actuallyCleared keeps the loaded value and decides whether
 * progress is still sent.
 */
namespace Jalsato.Service.Susanoo.UserData
{
    using Jalsato.Service.Susanoo;
    using Jalsato.Service.Susanoo.ServerAPI;
    using Jalsato.Service.Susanoo.Tutorial;
    using Jalsato.Ville;
    using Jalsato.Ville.LitJson;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Tutorial
    {
        private const uint BATTLE_MAP_1 = 0x4a3d;
        private const uint BATTLE_MAP_2 = 0x4a3e;
        /// <summary>
        /// Only Load creates this list, so HasOpenedTipDialog and OpenTipDialog need an instance
        /// made by Load.
        /// </summary>
        private List<Dialog> dialogOpened;
        /// <summary>
        /// The two EndTrainSupport dialogs share one key, but OpenTipDialog only uses it to check
        /// they are known; they show a conversation instead.
        /// </summary>
        private Dictionary<Dialog, string> dialogMap;
        private Scene scene;
        public const uint EndTrainSupportByNpcFieldId = 0x2712;
        public const int MultiBattleTipMapNumber = 2;
        private int progress;
        /// <summary>
        /// Checkpoint sent for each scene reached through Clear; UseServerSetting, NotStarted and
        /// TutorialEnd have no entry.
        /// </summary>
        private Dictionary<Scene, Progress> sceneMap;
        public const int TrainSoldierTipPalaceLevel = 3;
        private bool actuallyCleared;

        public Tutorial()
        {
            Dictionary<Scene, Progress> dictionary = new Dictionary<Scene, Progress>();
            dictionary.Add(Scene.OpeningMovie, Progress.Save1);
            dictionary.Add(Scene.Battle1, Progress.Save9);
            dictionary.Add(Scene.Building1, Progress.Save14);
            dictionary.Add(Scene.Battle2, Progress.Save15);
            dictionary.Add(Scene.Building2, Progress.Save16);
            dictionary.Add(Scene.Direction, Progress.Save17);
            dictionary.Add(Scene.Building3, Progress.Save19);
            this.sceneMap = dictionary;
            Dictionary<Dialog, string> dictionary2 = new Dictionary<Dialog, string>();
            dictionary2.Add(Dialog.LordLevelup, "tutorial.GamePlay_Tips_1");
            dictionary2.Add(Dialog.GetFirstRune, "tutorial.GamePlay_Tips_2");
            dictionary2.Add(Dialog.RepairRune, "tutorial.GamePlay_Tips_3");
            dictionary2.Add(Dialog.MultiBattle, "tutorial.GamePlay_Tips_4");
            dictionary2.Add(Dialog.EnhanceSkill, "tutorial.GamePlay_Tips_5");
            dictionary2.Add(Dialog.TrainSoldier, "tutorial.GamePlay_Tips_6");
            dictionary2.Add(Dialog.Union, "tutorial.GamePlay_Tips_7");
            dictionary2.Add(Dialog.AttachRune, "tutorial.GamePlay_Tips_8");
            dictionary2.Add(Dialog.EndTrainSupportByPalaceLevel, "tutorial.GamePlay_Tips_9");
            dictionary2.Add(Dialog.EndTrainSupportByNpc, "tutorial.GamePlay_Tips_9");
            this.dialogMap = dictionary2;
        }

        public void CheatTutorial()
        {
            TutorialProgressSet set = new TutorialProgressSet();
            set.request.scene_id = 7;
            set.request.total_scene = this.TotalScene;
            set.request.progress = 0x13;
            SusanooCommunicationEngine.GetInstance().AddCommand(set);
            set.onReceive = delegate (string json) {
                throw new ApplicationException("YOU ARE EVIL");
            };
        }

        public void Clear()
        {
            // Precondition: scene is below Building3, since TutorialEnd has no sceneMap entry and
            // the lookup would throw. Example: Direction (6) becomes Building3 (7), 7 + 1 == 8
            // sets Cleared, and Save19 is sent.
            this.scene++;
            if (((int) this.scene) + 1 == 8)
            {
                this.Cleared = true;
                this.SendFoxLtvFinishedTutorial();
            }
            // Still sent after Cleared was set above, because SendProgress checks only
            // actuallyCleared.
            this.SendProgress(this.sceneMap[this.scene]);
        }

        /// <summary>
        /// Asks the server to start a battle on the given field and passes the raw response to
        /// onReceived.
        /// </summary>
        private static void GetTutorialBattle(uint fieldId, System.Action<string> onReceived)
        {
            TutorialBattleStart start = new TutorialBattleStart();
            start.request.master_world_field_id = fieldId;
            start.onReceive = delegate (string payload) {
                onReceived(payload);
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(start);
        }

        /// <summary>
        /// Reads a bundled text asset and calls onReceived before returning, without any server
        /// request.
        /// </summary>
        private static void GetTutorialBattle1(System.Action<string> onReceived)
        {
            TextAsset asset = UnityEngine.Object.Instantiate(Resources.Load("Tutorial/battle1")) as TextAsset;
            onReceived(asset.text);
        }

        private static void GetTutorialBattle2(System.Action<string> onReceived)
        {
            TextAsset asset = UnityEngine.Object.Instantiate(Resources.Load("Tutorial/battle2")) as TextAsset;
            onReceived(asset.text);
        }

        public int GetTutorialBattle(System.Action<string> onReceived)
        {
            // UseServerSetting, NotStarted and OpeningMovie load the first battle and return 1;
            // every later scene loads the second and returns 2.
            if (this.scene < Scene.Battle1)
            {
                GetTutorialBattle1(onReceived);
                return 1;
            }
            GetTutorialBattle2(onReceived);
            return 2;
        }

        public bool HasOpenedTipDialog(Dialog dialog)
        {
            return this.dialogOpened.Contains(dialog);
        }

        public bool HasWatchedOpening
        {
            get
            {
                return (this.scene >= Scene.OpeningMovie);
            }
        }

        public bool IsSceneBattle
        {
            get
            {
                // True for the scenes whose successor in Next is a battle: OpeningMovie leads to
                // Battle1, Building1 to Battle2.
                return ((this.scene == Scene.OpeningMovie) || (this.scene == Scene.Building1));
            }
        }

        public static Tutorial Load(JsonData json)
        {
            Tutorial tutorial = new Tutorial {
                scene = (Scene) ((int) json["scene_id"])
            };
            // The cleared value sets both flags; dialog ids are cast straight to Dialog.
            bool flag = (bool) json["cleared"];
            tutorial.Cleared = tutorial.actuallyCleared = flag;
            tutorial.dialogOpened = new List<Dialog>();
            for (int i = 0; i < json["dialogs"].Count; i++)
            {
                tutorial.dialogOpened.Add((Dialog) ((int) json["dialogs"][i]));
            }
            return tutorial;
        }

        public Jalsato.Service.Susanoo.Tutorial.TutorialBase Next()
        {
            // Each scene yields the step that follows it; Building3 returns null as the end, and
            // UseServerSetting or TutorialEnd log a warning and also return null.
            switch (this.scene)
            {
                case Scene.NotStarted:
                    return new OpeningMovie();

                case Scene.OpeningMovie:
                    return new Battle1();

                case Scene.Battle1:
                    return new Building1();

                case Scene.Building1:
                    return new Battle2();

                case Scene.Battle2:
                    return new Building2();

                case Scene.Building2:
                    return new Direction();

                case Scene.Direction:
                    return new Building3();

                case Scene.Building3:
                    return null;
            }
            ErrorEngine.LogWarning("unknown tutorial scene " + this.scene, new object[0]);
            return null;
        }

        public bool OpenTipDialog(Dialog dialog, System.Action onFinish = null)
        {
            // A tip already shown still runs onFinish at once, but shows nothing, sends nothing
            // and returns false.
            if (this.dialogOpened.Contains(dialog))
            {
                if (onFinish != null)
                {
                    onFinish();
                }
                return false;
            }
            if (!this.dialogMap.ContainsKey(dialog))
            {
                throw new System.ArgumentException("unknown dialog " + dialog);
            }
            // These two show a fixed conversation instead of the text mapped in dialogMap.
            if ((dialog == Dialog.EndTrainSupportByPalaceLevel) || (dialog == Dialog.EndTrainSupportByNpc))
            {
                // The int passed back by the conversation is ignored; only onFinish is run.
                TutorialEngine.Instance.Ui.ShowConversation(0x2d, i => {
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                });
            }
            else
            {
                string serif = this.dialogMap[dialog];
                TutorialEngine.Instance.Ui.Open(serif, null, s => {
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                });
            }
            // The dialog is recorded and reported in this call, regardless of when the UI runs
            // onFinish.
            this.dialogOpened.Add(dialog);
            TutorialDialogOpen open = new TutorialDialogOpen();
            // The server receives the enum's numeric value, for example Union as 7.
            open.request.dialog_id = (int) dialog;
            SusanooCommunicationEngine.GetInstance().AddCommand(open);
            return true;
        }

        private void SendFoxLtvFinishedTutorial()
        {
            FoxPlugin.sendLtv(0xa2e);
        }

        public void SendProgress(Progress progress)
        {
            Debug.Log("attempting to send progress: scene=" + this.scene + "/" + this.TotalScene + ", progress=" + progress);
            // Only the value loaded from the server stops the request, so a player who finishes
            // during this session still sends the final checkpoint.
            if (!this.actuallyCleared)
            {
                TutorialProgressSet set = new TutorialProgressSet();
                set.request.scene_id = (int) this.scene;
                set.request.total_scene = this.TotalScene;
                set.request.progress = (int) progress;
                SusanooCommunicationEngine.GetInstance().AddCommand(set);
            }
        }

        public override string ToString()
        {
            if (this.Cleared)
            {
                return "completed";
            }
            // Once Cleared, reports "completed"; otherwise name and number, for example
            // scene=Battle2(4).
            return ("scene=" + this.scene + "(" + ((int) this.scene) + ")");
        }

        public bool ShouldGoBattle
        {
            get
            {
                // True while not cleared and the scene is UseServerSetting, NotStarted,
                // OpeningMovie or Building1.
                return (!this.Cleared && ((this.scene < Scene.Battle1) || (this.scene == Scene.Building1)));
            }
        }

        public int TotalScene
        {
            get
            {
                // Fixed at 7, the number of scenes from OpeningMovie to Building3.
                return 7;
            }
        }

        public bool WatchedEnding
        {
            get
            {
                // Direction, Building3 and TutorialEnd count as watched.
                return (this.scene >= Scene.Direction);
            }
        }

        /// <summary>
        /// Set by Load and by Clear on reaching Building3; ToString and ShouldGoBattle read it.
        /// </summary>
        public bool Cleared { get; private set; }

        public enum Progress
        {
            NoProgress,
            Save1,
            Save2,
            Save3,
            Save4,
            Save5,
            Save6,
            Save7,
            Save8,
            Save9,
            Save10,
            Save11,
            Save12,
            Save13,
            Save14,
            Save15,
            Save16,
            Save17,
            Save18,
            Save19
        }

        public enum Scene
        {
            UseServerSetting = -1,
            NotStarted = 0,
            OpeningMovie = 1,
            Battle1 = 2,
            Building1 = 3,
            Battle2 = 4,
            Building2 = 5,
            Direction = 6,
            Building3 = 7,
            TutorialEnd = 8
        }

        public enum Dialog
        {
            LordLevelup = 1,
            GetFirstRune = 2,
            RepairRune = 3,
            MultiBattle = 4,
            EnhanceSkill = 5,
            TrainSoldier = 6,
            Union = 7,
            AttachRune = 8,
            EndTrainSupportByPalaceLevel = 9,
            EndTrainSupportByNpc = 10
        }
    }
}
