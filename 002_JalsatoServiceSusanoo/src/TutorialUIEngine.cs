/*
 * Drives the tutorial's UI overlays: full-screen movies, scripted conversations, tip dialogs and a
 * pointer arrow attached to another view's LWF movie clip. Each feature keeps its own pending
 * state, and ViewEngine creates the UI asynchronously through AddUI callbacks. Update and
 * LateUpdate then poll each feature, drain ViewEngine events queued under the UI's name and invoke
 * the caller's completion callback. Finish tears all four down together. Every feature's callback
 * state is copied to locals and cleared before the callback runs, so a callback may start the next
 * movie, dialog or conversation without that state being wiped afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using LWF;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Tutorial;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo
{

    public class TutorialUIEngine
    {
        /// <summary>
        /// PlayMovie accepts only these two names; each is both the UI name passed to ViewEngine
        /// and the event queue polled in UpdateMovie.
        /// </summary>
        public const string MOVIE_OPENING = "Opening_1";
        public const string MOVIE_ENDING = "TutorialEnd";

        /// <summary>
        /// Start rows in CONVERSATIONS for ShowConversation. Playback advances row by row on NEXT
        /// events until it reaches a HIDE row; for example, CONVERSATION_3 = 1 shows rows 1 and 2,
        /// then hides at row 3. The value is also the tag passed back to the completion callback.
        /// </summary>
        public const int CONVERSATION_3 = 1;
        public const int CONVERSATION_28 = 4;
        public const int CONVERSATION_33_34 = 7;
        public const int CONVERSATION_48 = 10;
        public const int CONVERSATION_48b = 12;
        public const int CONVERSATION_60 = 14;
        public const int CONVERSATION_79_80 = 16;
        public const int CONVERSATION_82a = 19;
        public const int CONVERSATION_82b = 21;
        public const int CONVERSATION_84 = 23;
        public const int CONVERSATION_90 = 27;
        public const int CONVERSATION_114 = 37;
        public const int CONVERSATION_118 = 40;
        public const int CONVERSATION_120c = 43;
        public const int CONVERSATION_200 = 45;
        public const int CONVERSATION_300 = 48;

        /// <summary>
        /// Number of consecutive master text entries CopyMasterText writes into the non-HIDE rows
        /// of CONVERSATIONS.
        /// </summary>
        private const uint TUTORIAL_TIPS_COUNT = 32;

        /// <summary>
        /// Tip dialog names; the constructor puts these 22 keys in DIALOG_NAMES, and Open ignores
        /// any other name.
        /// </summary>
        public const string BATTLE_TIPS_1 = "tutorial.Battle_Tips_1";
        public const string BATTLE_TIPS_2 = "tutorial.Battle_Tips_2";
        public const string BATTLE_TIPS_3 = "tutorial.Battle_Tips_3";
        public const string BATTLE_TIPS_4 = "tutorial.Battle_Tips_4";
        public const string BATTLE_TIPS_5 = "tutorial.Battle_Tips_5";
        public const string BATTLE_TIPS_6 = "tutorial.Battle_Tips_6";

        public const string CONSTRUCTION_TIPS_1 = "tutorial.Construction_Tips_1";
        public const string CONSTRUCTION_TIPS_2 = "tutorial.Construction_Tips_2";
        public const string CONSTRUCTION_TIPS_3 = "tutorial.Construction_Tips_3";
        public const string CONSTRUCTION_TIPS_4 = "tutorial.Construction_Tips_4";
        public const string CONSTRUCTION_TIPS_5 = "tutorial.Construction_Tips_5";
        public const string CONSTRUCTION_TIPS_6 = "tutorial.Construction_Tips_6";
        public const string CONSTRUCTION_TIPS_7 = "tutorial.Construction_Tips_7";

        public const string GAME_PLAY_TIPS_1 = "tutorial.GamePlay_Tips_1";
        public const string GAME_PLAY_TIPS_2 = "tutorial.GamePlay_Tips_2";
        public const string GAME_PLAY_TIPS_3 = "tutorial.GamePlay_Tips_3";
        public const string GAME_PLAY_TIPS_4 = "tutorial.GamePlay_Tips_4";
        public const string GAME_PLAY_TIPS_5 = "tutorial.GamePlay_Tips_5";
        public const string GAME_PLAY_TIPS_6 = "tutorial.GamePlay_Tips_6";
        public const string GAME_PLAY_TIPS_7 = "tutorial.GamePlay_Tips_7";
        public const string GAME_PLAY_TIPS_8 = "tutorial.GamePlay_Tips_8";
        public const string GAME_PLAY_TIPS_9 = "tutorial.GamePlay_Tips_9";

        /// <summary>
        /// Used both as the LWF load name and as the GameObject name that HideArrow and UpdateArrow
        /// look up with GameObject.Find.
        /// </summary>
        private const string ARROW = "arrow";

        /// <summary>
        /// Rows are {sprite key, text} or {"HIDE", null}. Row 0 is a placeholder, so
        /// ShowConversation rejects 0 and a tag of 0 means that no conversation is active. The
        /// inline texts are overwritten by CopyMasterText on first use, except where the tip count
        /// runs out.
        /// </summary>
        private string[][] CONVERSATIONS = new string[][]{
            new string[]{null, null}
            ,new string[]{"lord_luko", "一体どういうことなの・・・\n女神の島にこんなに魔物が・・・"}
            ,new string[]{"lord_kyzer", "あいつら・・・っ！こんなところにまで・・・\nロード達まで取り込んじまったのか！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"lord_luko", "これでここは大丈夫かしらね"}
            ,new string[]{"lord_kyzer", "ん？？？\nな、なんだあれは！黒い光がっ！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_sad", "・・・まだロード達は帰ってきていないみたいです\nこれからどうなってしまうんでしょうか・・・\n今后天府が対策を検討しているみたいではあるんですが・・・"}
            ,new string[]{"navi_impatience", "この島もいつ戦いになるか分かりません\n后天府からの通達まで戦いに備えて準備をしておきましょう"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "すごいです！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "とっても素敵です！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "さすがですね！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "これで準備はバッチリですね！"}
            ,new string[]{"navi_sad", "でも、やっぱりロードさん達のことが心配です・・・\n戦いの準備も整ったことですし、一度様子を見に戻りませんか？"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_impatience", "そんな・・・冷たいこと言わないでください\n本当は心配なんですよね？"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "さっそく出発しましょう！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_sad", "あっ・・・あれは、スサノオ・・・さん？？"}
            ,new string[]{"darkLord_kyzer", "・・・おれは・・・もう・・・誰にも・・・\n負けはしない！！！"}
            ,new string[]{"navi_suprise", "キャァ！！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "スサノオさん！よくぞご無事で！"}
            ,new string[]{"navi_sad", "あそこで一体何があったんですか・・・？"}
            ,new string[]{"lord_kyzer", "それは俺が聞きたいぜ・・・\n突然黒い光が周りを覆って・・・そっから全く記憶がなくってよ\n他のロード達もどうなったか・・・"}
            ,new string[]{"navi_impatience", "スサノオさんはその黒い光に操られているように見えました\nということは、他のロード達も・・・"}
            ,new string[]{"lord_kyzer", "・・・かもしれねぇな\nただ、俺は絶対にあの黒い光と戦わなくっちゃいけねぇんだ"}
            ,new string[]{"lord_kyzer", "もう・・・あんなことを起こさないためにも\n・・・"}
            ,new string[]{"lord_kyzer", "女神を取り戻すためにも、あんた達の力に\nなるぜ\nいや、ならせてくれ！"}
            ,new string[]{"navi_smile", "本当ですか！もちろんです！"}
            ,new string[]{"lord_kyzer", "よろしく頼むぜ！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "やりましたね！"}
            ,new string[]{"navi_normal", "これで私達の島の基礎は整いました\nあとは后天府から通達を待ちましょう"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_normal", "聖なる決闘・・・これが私達の希望・・・なんですよね\n心を決めて聖なる決闘を行いましょう！"}
            ,new string[]{"navi_smile", "お疲れ様でした！\nこれから頑張らないといけないですね\nあ、えーと、えーと、お名前をど忘れしてしまいました・・・"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "そうでした！{PlayerName}さん！\nこれから戦いが続くと思いますので、私の方でしばらくの間兵士の錬成を行っておきますね\n戦い頑張ってください！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "すごいです！\n順調に進んでいるみたいですね。\nこれだけ順調ならわたしの助けはもういらないですね、とっても安心しました！"}
            ,new string[]{"navi_smile", "私が行っていた兵士の練成はここまでにさせていただきますね。\n \n聖なる決闘がんばってください！"}
            ,new string[]{"HIDE", null}
            ,new string[]{"navi_smile", "あっ、マテリアが足りない！困りましたね。\n \nこれ私からの内緒のプレゼントです。使って下さい♪"}
            ,new string[]{"HIDE", null}
        };

        /// <summary>
        /// DIALOG_NAMES is readonly, so this set is fixed for the instance's lifetime.
        /// </summary>
        public TutorialUIEngine()
        {
            HashSet<string> s = new HashSet<string>();
            s.Add(BATTLE_TIPS_1);
            s.Add(BATTLE_TIPS_2);
            s.Add(BATTLE_TIPS_3);
            s.Add(BATTLE_TIPS_4);
            s.Add(BATTLE_TIPS_5);
            s.Add(BATTLE_TIPS_6);

            s.Add(CONSTRUCTION_TIPS_1);
            s.Add(CONSTRUCTION_TIPS_2);
            s.Add(CONSTRUCTION_TIPS_3);
            s.Add(CONSTRUCTION_TIPS_4);
            s.Add(CONSTRUCTION_TIPS_5);
            s.Add(CONSTRUCTION_TIPS_6);
            s.Add(CONSTRUCTION_TIPS_7);

            s.Add(GAME_PLAY_TIPS_1);
            s.Add(GAME_PLAY_TIPS_2);
            s.Add(GAME_PLAY_TIPS_3);
            s.Add(GAME_PLAY_TIPS_4);
            s.Add(GAME_PLAY_TIPS_5);
            s.Add(GAME_PLAY_TIPS_6);
            s.Add(GAME_PLAY_TIPS_7);
            s.Add(GAME_PLAY_TIPS_8);
            s.Add(GAME_PLAY_TIPS_9);

            DIALOG_NAMES = s;
        }

        /// <summary>
        /// Removes every UI this engine owns and clears its pending state. FinishMovie and
        /// FinishConversation clear fields without invoking callbacks, but FinishDialog goes
        /// through Close, which still fires the dialog's onClose.
        /// </summary>
        public void Finish()
        {
            FinishMovie();
            FinishConversation();
            FinishDialog();
            FinishArrow();
        }

        /// <summary>
        /// Polls each feature once per frame. Each poll returns at once when its feature is idle.
        /// </summary>
        public void Update()
        {
            UpdateMovie();
            UpdateConversation();
            UpdateDialog();
        }

        /// <summary>
        /// Arrow attachment and positioning run after the other updates, in LateUpdate.
        /// </summary>
        public void LateUpdate()
        {
            UpdateArrow();
        }

        /// <summary>
        /// Non-null while a movie UI is requested; its value is also the event queue name.
        /// </summary>
        private string _currentMovie;
        Action<string> _onMovieCompleted;

        #region "MOVIE"
        /// <summary>
        /// Unknown names are ignored silently. A second call replaces the stored name and callback
        /// without removing the earlier movie's UI.
        /// </summary>
        public void PlayMovie(string name, Action<string> onMovieCompleted = null)
        {
            if (name != MOVIE_OPENING && name != MOVIE_ENDING) {
                return;
            }
            this._currentMovie = name;
            this._onMovieCompleted = onMovieCompleted;
            // The callback receives the created UI component; it is cast to the concrete movie
            // type so its init can run.
            ViewEngine.GetInstance().AddUI(_currentMovie, delegate(object c) {
                switch (name) {
                case MOVIE_OPENING:
                    (c as Ui.Opening_1).init();
                    break;
                case MOVIE_ENDING:
                    (c as Ui.TutorialEnd).init();
                    break;
                }
            });
        }

        /// <summary>
        /// Drains every queued event for the current movie. The local name keeps the loop on the
        /// same queue after OnMovieCompleted has set _currentMovie to null.
        /// </summary>
        public void UpdateMovie()
        {
            if (_currentMovie != null) {
                Jalsato.Ville.EventInfo e;
                string name = _currentMovie;
                while(ViewEngine.GetInstance().TryPopEvent(name, out e)) {
                    switch (e.Name) {
                    case "ON_COMPLETE_Opening_1Event":
                        OnMovieCompleted();
                        break;
                    case "ON_COMPLETE_TutorialEndEvent":
                        OnMovieCompleted();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots name and callback before FinishMovie nulls them, so the callback may call
        /// PlayMovie again without its new state being erased.
        /// </summary>
        private void OnMovieCompleted()
        {
            string name = _currentMovie;
            var onCompleted = this._onMovieCompleted;
            FinishMovie();
            if (name != null && onCompleted != null) {
                onCompleted(name);
            }
        }

        /// <summary>
        /// Guarded by _currentMovie, so repeated calls after completion do nothing.
        /// </summary>
        public void FinishMovie()
        {
            if (_currentMovie != null) {
                ViewEngine.GetInstance().RemoveUI(_currentMovie);
                _onMovieCompleted    = null;
                _currentMovie        = null;
            }
        }
        #endregion

        /// <summary>
        /// Runs once per instance, guarded by _isMasterTextCopied. It fills the table from master
        /// text ids 140000003 onwards. After each write it skips HIDE rows, so the 32 texts land on
        /// the first 32 non-HIDE rows: 1, 2, 4, 5, 7 and so on up to 46. Row 48 keeps its inline
        /// text.
        /// </summary>
        private void CopyMasterText()
        {
            if (_isMasterTextCopied) {
                return;
            }
            _isMasterTextCopied = true;
            uint id = 1;
            for (uint tipsId = 0; tipsId < TUTORIAL_TIPS_COUNT; tipsId++)
            {
                // id is post-incremented, so the next write targets the row after this one unless
                // the inner loop skips HIDE rows.
                CONVERSATIONS[id++][1] = MasterText.GetText(140000003 + tipsId);
                // Empty-body loop: it only advances id past consecutive HIDE rows, stopping at the
                // table end.
                for (; id < CONVERSATIONS.Length && CONVERSATIONS[id][0] == "HIDE"; id++);
            }
        }

        /// <summary>
        /// _conversationTag is the start row reported on completion. _conversationId is the row to
        /// show, and _conversationId0 is the last row actually shown; when they differ,
        /// UpdateConversation renders a new row.
        /// </summary>
        int _conversationTag;
        Ui.TutorialConversation _conversation;
        Action<int> _onConversationCompleted;
        int _conversationId0;
        int _conversationId;
        /// <summary>
        /// Time.time when the blackout effect started; zero means no effect is running.
        /// </summary>
        float _t0;
        bool _isHideCalledInEffect;
        bool _isOnCompletedCalledInEffect;
        bool _isMasterTextCopied = false;

        #region "Conversation"
        /// <summary>
        /// Clears the row and tag state and drops the view reference, but leaves the completion
        /// callback and _t0 untouched.
        /// </summary>
        public void FinishConversation()
        {
            ViewEngine.GetInstance().RemoveUI("tutorialConversation");
            _conversationId0 = 0;
            _conversationId = 0;
            _conversationTag = 0;
            _conversation = null;
        }

        /// <summary>
        /// Valid starts are 1 to CONVERSATIONS.Length - 1; anything else is ignored.
        /// </summary>
        public void ShowConversation(int i, Action<int> onConversationCompleted = null)
        {
            if (!(0 < i && i < CONVERSATIONS.Length)) {
                return;
            }
            CopyMasterText();
            this._conversationTag = i;
            this._onConversationCompleted = onConversationCompleted;
            // Setting _conversationId0 to 0 differs from any valid start row, so the next
            // UpdateConversation always renders row i, even when the view is reused.
            this._conversationId0 = 0;
            this._conversationId = i;
            // The view is created only once and reused. _conversation stays null until the AddUI
            // callback runs, and UpdateConversation waits for it.
            if (_conversation == null) {
                ViewEngine.GetInstance().AddUI("tutorialConversation", delegate(object c) {
                    this._conversation = c as Ui.TutorialConversation;
                });
            }
        }

        /// <summary>
        /// Resetting _t0 is the only way to leave effect mode; while _t0 is non-zero,
        /// UpdateConversation skips event handling.
        /// </summary>
        public void StopConversationBlackoutEffect()
        {
            _t0 = 0;
            FinishConversation();
        }

        private void UpdateConversation()
        {
            // Nothing to do until the AddUI callback has supplied the view.
            if (_conversation == null) {
                return;
            }
            // Renders only when the row changed, so a row is shown once rather than every frame.
            if (_conversationId0 != _conversationId) {
                _conversationId0 = _conversationId;
                string[] c = CONVERSATIONS[_conversationId];
                if (c[0] != "HIDE") {
                    // Substitutes the player's name for the {PlayerName} placeholder. It only
                    // works on non-HIDE rows, whose text CopyMasterText may have replaced.
                    string text = c[1].Replace("{PlayerName}", AnimalMain.Instance.UserData.GetPlayerName());
                    _conversation.show(c[0], text);
                } else
                if (_conversationTag == 4) {
                    _t0 = Time.time;
                    _isHideCalledInEffect = false;
                    _isOnCompletedCalledInEffect = false;
                    _conversation.showEffect();
                    SusanooSoundEngine.GetInstance().Play(94u);
                } else {
                    _conversation.hide();
                }
            }
            // Timed effect: hide after more than 5 seconds, complete after more than 6. Each step
            // is latched by its flag so it fires once. For example, an effect started at t = 10
            // hides after t = 15 and completes after t = 16.
            if (_t0 != 0) {
                if (!_isHideCalledInEffect && Time.time - _t0 > 5) {
                    _isHideCalledInEffect = true;
                    _conversation.hide();
                }
                // Queued conversation events are cleared before completion, so NEXT or HIDE events
                // raised during the effect are never processed later.
                if (!_isOnCompletedCalledInEffect && Time.time - _t0 > 5 + 1) {
                    _isOnCompletedCalledInEffect = true;
                    ViewEngine.GetInstance().ClearEvent("tutorialConversation");
                    OnConversationCompleted();
                }
                // Skips the event loop for as long as _t0 is non-zero, including after the effect
                // has completed.
                return;
            }
            Jalsato.Ville.EventInfo e;
            // A NEXT event only bumps the row id; the new row is rendered on the next frame by the
            // change check above. The view's ON_HIDE event fires the callback first, then tears
            // the conversation down.
            while (ViewEngine.GetInstance().TryPopEvent("tutorialConversation", out e)) {
                switch (e.Name) {
                case "NEXT_TutorialConversationEvent":
                    _conversationId++;
                    break;
                case "ON_HIDE_TutorialConversationEvent":
                    OnConversationCompleted();
                    FinishConversation();
                    break;
                }
            }
            // Guards the table index in case NEXT events advance past the last row.
            if (_conversationId >= CONVERSATIONS.Length) {
                FinishConversation();
            }
        }

        /// <summary>
        /// Tag 0 means there is no active conversation, so no callback fires. The callback field is
        /// not cleared here or in FinishConversation.
        /// </summary>
        private void OnConversationCompleted()
        {
            int conversationTag = this._conversationTag;
            var onConversationCompleted = this._onConversationCompleted;
            if (conversationTag != 0 && onConversationCompleted != null) {
                onConversationCompleted(conversationTag);
            }
        }
        #endregion

        #region "Dialog"
        public string dialogName {
            get; private set;
        }

        /// <summary>
        /// Assigned once by the constructor; Open checks names against it.
        /// </summary>
        readonly HashSet<string> DIALOG_NAMES;

        private void FinishDialog()
        {
            Close();
        }

        Action<string> _onOpen;
        Action<string> _onClose;

        /// <summary>
        /// Only names in DIALOG_NAMES are accepted. The UI itself is created later, by
        /// UpdateDialog.
        /// </summary>
        public void Open(string name, Action<string> onOpen = null, Action<string> onClose = null)
        {
            if (!DIALOG_NAMES.Contains(name)) {
                return;
            }
            // Closing first removes the previous dialog and fires its onClose before the new name
            // and callbacks are stored.
            Close();
            this.dialogName     = name;
            this._onOpen        = onOpen;
            this._onClose       = onClose;
        }

        /// <summary>
        /// Does nothing when no dialog is open. State is cleared before onClose runs, so the
        /// callback can Open another dialog safely.
        /// </summary>
        public void Close()
        {
            string name         = this.dialogName;
            var onClose         = this._onClose;
            if (name == null) {
                return;
            }
            ViewEngine.GetInstance().RemoveUI(name);
            this._onClose       = null;
            this._onOpen        = null;
            this.dialogName     = null;
            if (onClose != null) {
                onClose(name);
            }
        }

        /// <summary>
        /// Creates the dialog lazily. While GetUI returns null, it requests the UI, initialises it
        /// and fires onOpen in the AddUI callback; once the UI exists, it handles its events.
        /// </summary>
        private void UpdateDialog()
        {
            if (dialogName == null) {
                return;
            }
            // Relies on GetUI returning non-null once the UI is registered; until then, each frame
            // repeats the AddUI request.
            if (ViewEngine.GetInstance().GetUI(dialogName) == null) {
                var name = dialogName;
                ViewEngine.GetInstance().AddUI(name, delegate(object c) {
                    (c as Ui.Tutorial).init();
                    if (_onOpen != null) { _onOpen(name); }
                }, "CLOSE_TutorialEvent");
            } else {
                Jalsato.Ville.EventInfo e;
                // The dialogName check stops the loop after Close nulls the name, since
                // TryPopEvent needs a valid queue name. Either a CLOSE or a YES event closes the
                // dialog.
                while (dialogName != null && ViewEngine.GetInstance().TryPopEvent(dialogName, out e)) {
                    switch (e.Name) {
                    case "CLOSE_TutorialEvent":
                    case "YES_TutorialEvent":
                        Close();
                        break;
                    }
                }
            }
        }
        #endregion

        #region "Arrow"
        /// <summary>
        /// Pending attachment request: target view and clip path, plus the arrow's offset and
        /// scale. These are consumed and cleared once UpdateArrow attaches the arrow.
        /// </summary>
        string _viewName;
        string _movieClipPath;
        float _offsetX;
        float _offsetY;
        float _scaleX;
        float _scaleY;
        /// <summary>
        /// _arrow holds the loaded LWF until it is attached; _movie is the clip it was attached to.
        /// </summary>
        LWF.LWF _arrow;
        LWF.Movie _movie;

        private void FinishArrow()
        {
            HideArrow();
        }

        /// <summary>
        /// Convenience overload that unpacks a Tutorial.Arrow description.
        /// </summary>
        public void ShowArrow(Tutorial.Arrow arrow)
        {
            ShowArrow(
                arrow.viewName
                , arrow.movieClipPath
                , arrow.offsetX
                , arrow.offsetY
                , arrow.scaleX
                , arrow.scaleY
            );
        }

        public void ShowArrow(
            string viewName
            , string movieClipPath
            , float offsetX = 0f
            , float offsetY = 0f
            , float scaleX = 1f
            , float scaleY = 1f
        )
        {
            // Only one arrow exists at a time: any loaded or attached arrow is removed before the
            // new request is stored.
            HideArrow();
            this._viewName      = viewName;
            this._movieClipPath = movieClipPath;
            this._offsetX       = offsetX;
            this._offsetY       = offsetY;
            this._scaleX        = scaleX;
            this._scaleY        = scaleY;
            // Loads asynchronously. Attachment waits in UpdateArrow until this callback has set
            // _arrow.
            LwfLoader.Load(ARROW, ARROW, delegate(LWF.LWF v) {
                _arrow      = v;
                // This root movie handler clears _movie, so a later HideArrow will not try to
                // detach from that clip.
                _arrow.AddMovieEventHandler("_root", null, null, delegate(Movie m) {
                    _movie  = null;
                }, null, null, null, null);
            });
        }

        /// <summary>
        /// Handles both phases. A loaded but unattached arrow is destroyed by its GameObject name,
        /// and an attached one is detached from its clip. All pending request fields are then
        /// cleared.
        /// </summary>
        public void HideArrow()
        {
            if (_arrow != null) {
                GameObject g    = GameObject.Find(ARROW);
                if (g != null) {
                    UnityEngine.Object.Destroy(g);
                }
                _arrow = null;
            }
            // The lwf check makes sure the clip's LWF is still available before detaching.
            if (_movie != null && _movie.lwf != null) {
                _movie.DetachLWFObject("tutorial_arrow");
            }
            _movie              = null;
            _arrow              = null;
            this._offsetY       = 0;
            this._offsetX       = 0;
            this._movieClipPath = null;
            this._viewName      = null;
            this._isArrowVisible = false;
        }

        bool _isArrowVisible;

        /// <summary>
        /// Phase 1 attaches the arrow once the arrow is loaded and the target view and clip both
        /// exist; until then it retries every frame. Phase 2 keeps the arrow GameObject's vertical
        /// position in sync with the camera offset.
        /// </summary>
        private void UpdateArrow()
        {
            if (_movie == null && _viewName != null && _movieClipPath != null && _arrow != null) {
                LwfIntegration view = ViewEngine.GetInstance().FindPreparedView(_viewName);
                if (view != null) {
                    Movie movie = view.lwf[_movieClipPath];
                    if (movie != null) {
                        movie.AttachLWFObject(_arrow, "tutorial_arrow");
                        float scaleX   = 1f;
                        float scaleY   = 1f;
                        // Multiplies the scales from the clip up to the root, giving the clip's
                        // net scale on screen.
                        for(Movie m = movie; m != null; m = m.parent) {
                            scaleX     *= m.scaleX;
                            scaleY     *= m.scaleY;
                        }
                        // Only the sign of the net scale is used. Multiplying the arrow's scale by
                        // it cancels any mirroring above it: with a parent scaleX of -1 and a clip
                        // scaleX of 1, the net scaleX is -1, the arrow gets scaleX × _scaleX × -1,
                        // and it appears unflipped.
                        float signX     = scaleX > 0 ? 1 : -1;
                        float signY     = scaleY > 0 ? 1 : -1;
                        scaleX          = Math.Abs(scaleX);
                        scaleY          = Math.Abs(scaleY);
                        // Combines the arrow's existing scale, the requested scale and the sign
                        // correction; the offsets are set in the clip's local coordinates.
                        movie["tutorial_arrow"].scaleX = movie["tutorial_arrow"].scaleX * _scaleX * signX;
                        movie["tutorial_arrow"].scaleY = movie["tutorial_arrow"].scaleY * _scaleY * signY;
                        movie["tutorial_arrow"].x      = _offsetX;
                        movie["tutorial_arrow"].y      = _offsetY;
                        _movie              = movie;
                        // Ownership moves to the clip: _arrow is nulled so HideArrow detaches
                        // rather than destroys, and clearing _viewName stops phase 1 from running
                        // again.
                        _arrow              = null;
                        this._offsetY       = 0;
                        this._offsetX       = 0;
                        this._movieClipPath = null;
                        this._viewName      = null;
                        this._isArrowVisible = true;
                    }
                }
            }
            // Runs every frame while the arrow is visible.
            if (_isArrowVisible) {
                GameObject g    = GameObject.Find(ARROW);
                float yOffset   = 0;
                LWF.LWF lwf     = null;
                // Walks to the root movie to reach the LWF whose renderer factory supplies the
                // camera y offset.
                for (Movie m = _movie; m != null; m = m.parent)
                {
                    if (m.parent == null) { lwf = m.lwf; }
                }
                if (lwf != null) {
                    // Assumes the Unity renderer factory; a different factory type would make this
                    // cast throw.
                    var factory = (LWF.UnityRenderer.Factory)lwf.rendererFactory;
                    factory.AddCamera("ta");
                    yOffset     = factory.cameraYOffset;
                }
                // Overwrites only the local y of the object named ARROW with the camera offset; x
                // and z keep their values.
                if (g != null && g.transform != null && g.transform.parent != null) {
                    var v           = g.transform.localPosition;
                    v.y             = yOffset;
                    g.transform.localPosition = v;
                }
            }
        }
        #endregion
    }
}
