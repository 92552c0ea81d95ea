using LWF;
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Names of the events that Title dispatches to its listeners.
    /// </summary>
    internal class TitleEvent
    {
        public const string SHOW_UI = "SHOW_UI";
        public const string START = "START_TITLE";
        public const string ON_SHOW_BLACK = "ON_SHOW_BLACK_TITLE";
        public const string PRESS_GOOGLE_PLAY = "PRESS_GOOGLE_PLAY_TITLE";
        public const string PRESS_GOOGLE_PLAY_ACHIEVEMENT = "PRESS_GOOGLE_PLAY_TITLE_ACHIEVEMENT";
    }

    internal class Title : ViewBase
    {
        private LoadingViewTitle _loading;
        private Movie _tapToStart;
        private SubButton _btnGooglePlay;
        private SubButton _btnGooglePlayAchievement;

        private Movie _target;
        private Button _btn;
        /// <summary>
        /// Working screen size: the full size on phones and half the size on tablets, so child
        /// positions can be computed in the movie's own units.
        /// </summary>
        private float _width;
        private float _height;
        private bool _isTablet = false;

        /// <summary>
        /// Set on the first showLoading call and never reset, so the loading panel and its fade-in
        /// happen at most once.
        /// </summary>
        private bool showing_loading = false;
        /// <summary>
        /// Only init sets this, so without init, showTapToStart adds no Google Play buttons.
        /// </summary>
        private bool _showsGooglePlay = false;

        private string LINKAGE_LOADING = "_title_loading";
        private string LINKAGE_TTS = "_title_tapToStart";
        private string LINKAGE_BTN_GP = "_title_btnGooglePlay";
        private string LINKAGE_CR = "_title_copyright";
        private string LINKAGE_BTN_GP_A = "_title_btnGooglePlayAchievement";

        private string SHOW_UI_TITLE = "SHOW_UI_TITLE";
        private string END_TITLE = "gameStartTitle";

        /// <summary>
        /// Design size of the title movie, used to centre it on the screen.
        /// </summary>
        private int DEF_W = 1136;
        private int DEF_H = 640;

        public Title(Movie mc, int width, int height, bool isTablet) : base(mc)
        {
            _isTablet = isTablet;
            // Phones keep scale 1 and centre the 1136x640 design; a 1334x750 screen gives x 99 and
            // y 55.
            if (!_isTablet) {
                _width = width;
                _height = height;
                this.mc.x = (_width - DEF_W) / 2;
                this.mc.y = (_height - DEF_H) / 2;
            } else {
                _width = width/2;
                _height = height/2;
                this.mc.scaleX = this.mc.scaleY = 2f;
                this.mc.x = _width - DEF_W;
                this.mc.y = _height - DEF_H;
            }
            _target = this.mc.SearchMovieInstance("target", true);
            _btn = ButtonSearcher.search(this.mc, "btn");
        }

        public void init()
        {
            _showsGooglePlay = true;

            // The handler clears itself before dispatching, so SHOW_UI goes out once per init.
            lwfSetEventHandler(SHOW_UI_TITLE,
                               (m, b) =>
                               {
                                    lwfClearEventHandler(SHOW_UI_TITLE);
                                    DispatchE(TitleEvent.SHOW_UI);
                               });
        }

        private void showLoading()
        {
            if (showing_loading) return;
            showing_loading = true;

            _target.AttachMovie(LINKAGE_LOADING, "loading", -1, false, null,
                                delegate (Movie a) {
                                    _loading = new LoadingViewTitle(a);
                                    _loading.init();
                                    if (!_isTablet) {
                                        // Child x is measured inside mc, so the movie's own offset
                                        // is subtracted, and on tablets it is halved because the
                                        // scale of 2 doubles child units. For the 2048-wide
                                        // tablet, 512 - (-56) = 568, and -112 + 2 × 568 = 1024,
                                        // half the screen width, ignoring any offset of _target.
                                        _loading.setX(_width / 2 - this.mc.x);
                                    } else {
                                        _loading.setX(_width / 2 - this.mc.x/2);
                                    }
                                    // Puts the panel 100 units above the bottom of the working
                                    // area, with the same halving of the movie offset on tablets.
                                    _loading.setY(_height - 100f - (_isTablet ? this.mc.y / 2 : this.mc.y));

                                    // Starts fully transparent and fades in over a 15-unit tween.
                                    _loading.setAlpha(0f);
                                    _loading.AddTween().Alpha(1f).Duration(15).Start();
                                }, null, null, null);

            _addCopyRight();
        }

        public void setLoadingPercent(float numPercent)
        {
            showLoading();
            // _loading stays null until the attach callback has run, and until then the percent
            // value is skipped.
            if (_loading != null) _loading.setLoadingPercent(numPercent);
        }

        public void setProgression(string state, int nowNum, int maxNum)
        {
            // A null state returns before the loading panel is created.
            if (state == null) return;
            showLoading();

            // The counters hold three digits, so a maximum above 999 is divided by 10 with integer
            // division: 1500 of 2400 becomes 150 of 240.
            if (maxNum > 999) {
                maxNum /= 10;
                nowNum /= 10;
            }

            if (_loading != null) _loading.setProgression(state, nowNum, maxNum);
        }

        public void showTapToStart()
        {
            // If a loading panel exists, it fades out over 10, is finalized and detached, and only
            // then is the prompt attached. Otherwise the prompt is attached at once.
            if (_loading != null) {
                _loading.AddTween().Alpha(0f).Duration(10).OnComplete(delegate (Movie __) {
                                                                          _loading.finalize();
                                                                          _target.DetachMovie("loading");
                                                                          _loading = null;

                                                                          _attachTapToStart();
                                                                      }).Start();
            } else {
                _attachTapToStart();
            }

            // The Google Play buttons are added straight away rather than after the loading
            // panel's fade-out.
            if (_showsGooglePlay) _addBtnGooglePlay();
        }

        private void _attachTapToStart()
        {
            _target.AttachMovie(LINKAGE_TTS, "tapToStart", -1, false, null,
                                delegate (Movie a) {
                                    _tapToStart = a;
                                    // Centres the prompt horizontally and places it 114 units
                                    // above the bottom, halving the movie offset on tablets.
                                    if (!_isTablet) {
                                        _tapToStart.x = _width / 2 - this.mc.x;
                                        _tapToStart.y = _height - 114f - this.mc.y;
                                    } else {
                                        _tapToStart.x = _width / 2 - this.mc.x / 2;
                                        _tapToStart.y = _height - 114f - this.mc.y / 2;
                                    }
                                }, null, null, null);

            // The press handler removes itself first, so a second tap cannot replay the closing
            // animation or sound.
            _btn.AddEH(LwfButtonEvent.PRESS, delegate {
                                                 _btn.ClearEH(LwfButtonEvent.PRESS);
                                                 _showBlack();
                                                 SusanooSoundEngine.GetInstance().Play(SoundCommand.ESusanooSE.SE_SYSTEM_04);
                                             });

            _addCopyRight();
        }

        private void _addCopyRight()
        {
            // The check is done by child name rather than by a field, so calls from both
            // showLoading and _attachTapToStart attach the text only once.
            if (_target["copyRight"] == null) {
                _target.AttachMovie(LINKAGE_CR, "copyRight", -1, false, null,
                                    delegate (Movie a) {
                                        Movie copyRight = a;
                                        if (!_isTablet) {
                                            // Right-aligned 204 units from the right edge and 29
                                            // above the bottom of the working area.
                                            copyRight.x = _width - 204f - this.mc.x;
                                            copyRight.y = _height - 29f - this.mc.y;
                                        } else {
                                            copyRight.x = _width - 204f - this.mc.x/2;
                                            copyRight.y = _height - 29f - this.mc.y/2;
                                        }
                                        copyRight.alpha = 0f;
                                        copyRight.AddTween().Alpha(1f).Duration(15).Start();
                                    }, null, null, null);
            }
        }

        private void _addBtnGooglePlay()
        {
            // Each button is guarded by its own field, which is set only inside its attach
            // callback.
            if (_btnGooglePlay == null) {
                _target.AttachMovie(LINKAGE_BTN_GP, "btnGooglePlayTitle", -1, false, null,
                                    delegate (Movie a) {
                                        _btnGooglePlay = new SubButton(a);
                                        // A press is forwarded only as a TitleEvent; the Google
                                        // Play action itself is left to the listener.
                                        _btnGooglePlay.AddEH(SubButton.PRESS, () => DispatchE(TitleEvent.PRESS_GOOGLE_PLAY));
                                        _btnGooglePlay.init();
                                        if (!_isTablet) {
                                            _btnGooglePlay.setX(96f - this.mc.x);
                                        	_btnGooglePlay.setY(_height - 73f - this.mc.y);
                                        } else {
                                            _btnGooglePlay.setX(96f - this.mc.x/2);
                                            _btnGooglePlay.setY(_height - 73f - this.mc.y/2);
                                        }
                                        _btnGooglePlay.setAlpha(0f);
                                        _btnGooglePlay.AddTween().Alpha(1f).Duration(15).Start();
                                    }, null, null, null);
            }
            if (_btnGooglePlayAchievement == null) {
                _target.AttachMovie(LINKAGE_BTN_GP_A, "btnGooglePlayAchievementTitle", -1, false, null,
                                    delegate (Movie a) {
                                        _btnGooglePlayAchievement = new SubButton(a);
                                        _btnGooglePlayAchievement.AddEH(SubButton.PRESS,
                                                                        () => DispatchE(TitleEvent.PRESS_GOOGLE_PLAY_ACHIEVEMENT));
                                        _btnGooglePlayAchievement.init();
                                        if (!_isTablet) {
                                            _btnGooglePlayAchievement.setX(16f - this.mc.x);
                                            _btnGooglePlayAchievement.setY(_height - 83f - this.mc.y);
                                        } else {
                                            _btnGooglePlayAchievement.setX(16f - this.mc.x/2);
                                            _btnGooglePlayAchievement.setY(_height - 83f - this.mc.y/2);
                                        }
                                        _btnGooglePlayAchievement.setAlpha(0f);
                                        _btnGooglePlayAchievement.AddTween().Alpha(1f).Duration(15).Start();
                                    }, null, null, null);
            }
        }

        private void _showBlack()
        {
            // The end handler is registered before the "end" label plays, so the event raised by
            // that animation is caught; it clears itself and then dispatches ON_SHOW_BLACK once.
            lwfSetEventHandler(END_TITLE,
                               (m, b) =>
                               {
                                    lwfClearEventHandler(END_TITLE);
                                    DispatchE(TitleEvent.ON_SHOW_BLACK);
                               });

            // The prompt fades over 5 while the end animation plays.
            if (_tapToStart != null) _tapToStart.AddTween().Alpha(0).Duration(5).Start();
            mc.GotoAndPlay("end");
        }

        public override void finalize()
        {
            // Both frame handlers are cleared because the screen may be torn down before either
            // event has fired.
            lwfClearEventHandler(SHOW_UI_TITLE);
            lwfClearEventHandler(END_TITLE);

            _btn.ClearEH(LwfButtonEvent.PRESS);
            _btn = null;

            if (_loading != null) {
                _loading.finalize();
                _target.DetachMovie("loading");
                _loading = null;
            }

            if (_tapToStart != null) {
                _tapToStart.Stop();
                mc.DetachMovie("tapToStart");
                _tapToStart = null;
            }

            if (_btnGooglePlay != null) {
                _btnGooglePlay.ClearEH(SubButton.PRESS);
                _btnGooglePlay.finalize();
                _target.DetachMovie("btnGooglePlayTitle");
                _btnGooglePlay = null;
            }

            if (_btnGooglePlayAchievement != null) {
                _btnGooglePlayAchievement.ClearEH(SubButton.PRESS);
                _btnGooglePlayAchievement.finalize();
                _target.DetachMovie("btnGooglePlayAchievementTitle");
                _btnGooglePlayAchievement = null;
            }

            if (_target["copyRight"] != null) {
                _target.DetachMovie("copyRight");
            }

            _target = null;

            base.finalize();
        }
    }
}
