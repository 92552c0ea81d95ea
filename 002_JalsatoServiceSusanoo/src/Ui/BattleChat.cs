/*
 * Runs an in-battle chat as two views: a collapsed open button and a main panel that slides in and
 * out. The main panel's inputs go out as BattleChatEvent dispatches. Init must come first: it
 * builds both views through AttachMovie callbacks that set _openBtn and _main, then calls
 * ShowOpenBtn, which uses _openBtn at once. Show and Hide methods register and clear the child
 * handlers in pairs, so repeated toggling does not stack handlers. Surrendered player IDs are kept
 * in a set and replayed onto each view when it is shown, so views built or re-shown later still
 * mark them.
 */
using System.Collections.Generic;
using LWF;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleChat : ViewBase
    {
        private OpenBtnBattleChat _openBtn;
        private MainChatBattle _main;
        private LWF.Movie targetMain;
        private LWF.Movie targetOpenBtn;
        /// <summary>
        /// On tablets these hold half the passed size, because the movie is drawn at scale 2; for
        /// example width 1280 is stored as 640.
        /// </summary>
        private float _width;
        private float _height;
        private bool _isTablet;

        // 戦闘参加者の情報
        private ListEx<BattleChatUserData> _usersData;

        /// <summary>
        /// A set, so calling Surrender twice with the same ID counts once in
        /// IsSurrenderOtherPlayers.
        /// </summary>
        private HashSet<ulong> surrenderPlayerList;
        /// <summary>
        /// Taken from the user list in Init; a null list gives 0.
        /// </summary>
        private int otherPlayerCount;

        private const string LINKAGE_OPEN_BTN = "_battleChat_openBtn";
        private const string LINKAGE_MAIN = "_battleChat_main";

        /// <summary>
        /// Offset added to _width for the slid-in panel; with _width 640 the shown panel sits at x
        /// = 321, while the hidden panel rests at x = _width.
        /// </summary>
        private const float SHOW_X = -319;
        /// <summary>
        /// Subtracted from _height before it is passed to MainChatBattle; for example, a tablet
        /// height of 2048 becomes 1024 - 640 = 384.
        /// </summary>
        private int DEF_H = 640;

        public BattleChat(LWF.Movie mc, float width, float height, bool isTablet)
            : base(mc)
        {
            targetMain = (LWF.Movie)this.mc.SearchMovieInstance("targetMain", true);
            targetOpenBtn = (LWF.Movie)this.mc.SearchMovieInstance("targetOpenBtn", true);
            IsBattlePointerOn = false;

            _isTablet = isTablet;
            // Halving the size and doubling the scale keeps positions computed from _width and
            // _height in the movie's own unscaled space.
            if (_isTablet)
            {
                _width = width / 2;
                _height = height / 2;
                this.mc.scaleX = this.mc.scaleY = 2.0f;
            }
            else
            {
                _width = width;
                _height = height;
            }
            surrenderPlayerList = new HashSet<ulong>();
        }

        /// <summary>
        /// Entry point; the open button is shown first, and ShowMain must not run before the attach
        /// callback has set _main.
        /// </summary>
        public void Init(ListEx<BattleChatUserData> userDataArr, ListEx<uint> tabCategoryArr, ListEx<BattleChatPhraseData> contributeTxtArr)
        {
            if (userDataArr == null)
            {
                otherPlayerCount = 0;
            }
            else
            {
                otherPlayerCount = userDataArr.Count;
            }
            _usersData = userDataArr;
            InitMain(userDataArr, tabCategoryArr, contributeTxtArr);
            InitOpenBtn(userDataArr);
            ShowOpenBtn();
        }

        /************************************/
        /********** MAIN ********************/
        /************************************/

        public void InitMain(ListEx<BattleChatUserData> userDataArr, ListEx<uint> tabCategoryArr, ListEx<BattleChatPhraseData> contributeTxtArr)
        {
            // The main panel starts hidden and is built at x = _width; the pointer state passed to
            // it is the one current at attach time.
            targetMain.SetVisible(false);
            targetMain.AttachMovie(LINKAGE_MAIN, "main", -1, false, (System.Action<LWF.Movie>)null, new System.Action<LWF.Movie>((a) =>
            {
                _main = new MainChatBattle(a, _height - DEF_H, _isTablet);
                _main.init(userDataArr, tabCategoryArr, contributeTxtArr, this.IsBattlePointerOn);
                _main.setX(_width);
            }));
        }

        public void ShowMain()
        {
            _main.AddEH(MainChatBattle.CONTRIBUTE_TXT, () =>
            {
                // The tapped phrase arrives through LWF.Movie.args: index 1 is the text, 2 is a
                // uint ID, and 3 is the command checked against the tutorial.
                int command = (int)LWF.Movie.args[3];
                // If the tutorial wants this chat skipped, nothing is recorded or dispatched.
                if (TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.SendChat, command))
                {
                    return;
                }
                TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.SendChat, command);
                this.DispatchEventE(new object[]{
					BattleChatEvent.CONTRIBUTE,(string)LWF.Movie.args[1],(uint)LWF.Movie.args[2]
				});
            });

            _main.AddEH(MainChatBattle.PRESS_ARROW, () =>
            {
                if (TutorialEngine.Instance.IsBusy)
                {
                    // チュートリアル中コメント操作不可
                    return;
                }

                HideMain();
            });

            _main.AddEH(MainChatBattle.PRESS_TAB, () =>
            {
                if (TutorialEngine.Instance.IsBusy)
                {
                    // チュートリアル中コメント操作不可
                    return;
                }

                this.DispatchEventE(new object[]{
					BattleChatEvent.PRESS_TAB,(uint)LWF.Movie.args[1]
				});
            });
            _main.AddEH(MainChatBattle.PRESS_POINTER, () =>
            {
                if (TutorialEngine.Instance.IsBusy)
                {
                    // チュートリアル中コメント操作不可
                    return;
                }

                // Only the local flag flips here; listeners read IsBattlePointerOn after
                // PRESS_POINTER, and SetBattlePointerMode is the path that updates the panel's
                // button.
                IsBattlePointerOn = !IsBattlePointerOn;
                DispatchE(BattleChatEvent.PRESS_POINTER);
            });

            // Replays surrenders recorded while the panel was hidden or not yet built.
            foreach (ulong playerId in surrenderPlayerList)
            {
                _main.Surrender(playerId);
            }

            targetMain.SetVisible(true);
            // Slides to _width + SHOW_X over 6 tween units; on completion the final position is
            // stored through setPoint.
            _main.AddTween().X(_width + SHOW_X).Duration(6).OnComplete(new System.Action<LWF.Movie>((Movie __) =>
            {
                _main.setPoint(_main.getX(), _main.getY());
            })).Start();

            HideOpenBtn();
        }

        /// <summary>
        /// Handlers are cleared only after the slide-out finishes, so input during the tween still
        /// reaches them.
        /// </summary>
        public void HideMain()
        {
            _main.AddTween().X(_width).Duration(6).OnComplete(delegate(Movie __)
            {
                _main.ClearEH(MainChatBattle.CONTRIBUTE_TXT);
                _main.ClearEH(MainChatBattle.PRESS_ARROW);
                _main.ClearEH(MainChatBattle.PRESS_TAB);
                _main.ClearEH(MainChatBattle.PRESS_POINTER);
                // A one-unit delay before hiding the container lets the slide-out finish drawing.
                _main.AddTween().Duration(1).OnComplete(delegate(Movie ___)
				{
					targetMain.SetVisible(false);
				}).Start();
                // Re-registers the OPEN handler that HideOpenBtn removed when the panel opened.
                ShowOpenBtn();
            }).Start();
        }

        /************************************/
        /********** オープンボタン **********/
        /************************************/

        private void InitOpenBtn(ListEx<BattleChatUserData> usersData)
        {
            // Mirrors InitMain: hidden container, view built in the attach callback and placed at
            // x = _width.
            targetOpenBtn.SetVisible(false);
            targetOpenBtn.AttachMovie(LINKAGE_OPEN_BTN, "openBtn", -1, false, (System.Action<LWF.Movie>)null, new System.Action<LWF.Movie>((a) =>
            {
                _openBtn = new OpenBtnBattleChat(a);
                _openBtn.init(usersData);
                _openBtn.setX(_width);
            }));
        }

        private void ShowOpenBtn()
        {
            // OPEN is dispatched only when the tutorial does not skip OpenChat; the handler is
            // removed again in HideOpenBtn.
            _openBtn.AddEH(OpenBtnBattleChat.OPEN, () =>
            {
                if (TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.OpenChat, null))
                {
                    return;
                }
                TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.OpenChat, null);

                DispatchE(BattleChatEvent.OPEN);
            });

            foreach (ulong playerId in surrenderPlayerList)
            {
                _openBtn.Surrender(playerId);
            }

            targetOpenBtn.SetVisible(true);
        }

        private void HideOpenBtn()
        {
            targetOpenBtn.SetVisible(false);
            // Clearing here matters because ShowOpenBtn adds a fresh handler each time.
            _openBtn.ClearEH(OpenBtnBattleChat.OPEN);
        }

        /************************************/
        /********** ピック射撃 **************/
        /************************************/

        public bool IsBattlePointerOn
        {
            // Read by InitMain when the panel is built, and toggled by the pointer button.
            get;
            private set;
        }

        public void SetBattlePointerMode(bool flag)
        {
            IsBattlePointerOn = flag;
            // Before the main panel exists, only the flag is stored, and InitMain passes it on
            // later.
            if (_main != null)
            {
                _main.SetPointerBtn(IsBattlePointerOn);
            }
        }

        /************************************/
        /********** リタイヤ ****************/
        /************************************/

        public void Surrender(ulong playerId)
        {
            // Applies to views that exist now; the set entry makes later ShowMain and ShowOpenBtn
            // calls apply it as well.
            SurrenderExe(playerId);
            surrenderPlayerList.Add(playerId);
        }

        private void SurrenderExe(ulong playerId)
        {
            if (_openBtn != null)
            {
                _openBtn.Surrender(playerId);
            }
            if (_main != null)
            {
                _main.Surrender(playerId);
            }
        }

        public bool IsSurrenderOtherPlayers()
        {
            // True when the count of distinct surrendered IDs equals the user count; with no users
            // and no surrenders this is 0 == 0, so it is true.
            return surrenderPlayerList.Count == otherPlayerCount;
        }

        /************************************/
        /********** 色々 ********************/
        /************************************/

        public void setBtnContributeTxt(ListEx<BattleChatPhraseData> contributeTxtArr)
        {
            // Does nothing before the main panel's attach callback has run.
            if (_main != null)
            {
                _main.setTxtBtnContribute(contributeTxtArr);
            }
        }

        /// <summary>
        /// Clears each child's handlers before finalizing it; each child is skipped if it was never
        /// built.
        /// </summary>
        public override void finalize()
        {
            if (_openBtn != null)
            {
                _openBtn.ClearEH(OpenBtnBattleChat.OPEN);
                _openBtn.finalize();
                mc.DetachMovie("openBtn");
                _openBtn = null;
            }
            if (_main != null)
            {
                _main.ClearEH(MainChatBattle.CONTRIBUTE_TXT);
                _main.ClearEH(MainChatBattle.PRESS_ARROW);
                _main.ClearEH(MainChatBattle.PRESS_TAB);
                _main.ClearEH(MainChatBattle.PRESS_POINTER);
                _main.finalize();
                mc.DetachMovie("main");
                _main = null;
            }
            base.finalize();
        }
    }
}
