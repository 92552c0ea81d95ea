/*
 * Runs the full-screen scene transition as a shared, lazily created object. Start blocks input,
 * plays a sound and shows a transition movie centred on the last tap. When that movie loops, it
 * runs the caller's loading action, resets the map camera and unloads unused assets, and only then
 * marks loading as done. StartBlack plays a black fade instead and runs the action as soon as the
 * fade movie is added. End unblocks input and tells whichever movie is live to finish, and that
 * movie's end event returns the object to idle.
 */
using System;
using UnityEngine;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Ui
{
    public class Transition
    {
        const string LWF_NAME = "transitionStage";
        const string LWF_NAME_BLACK = "blackFadeOut";
        const string BLOCK_TRANSITION_TAG = "BlockInteractionTRANSITION";
        /// <summary>
        /// Built on first use by GetInstance; Destroy only drops the reference, so the next call
        /// builds a fresh object.
        /// </summary>
        static Transition instance = null;

        TransitionStage movie;
        BlackFadeOut movieBlack = null;

        /// <summary>
        /// Set while a transition runs; both start methods return early while it is true.
        /// </summary>
        bool isPlay = false;
        /// <summary>
        /// Marks that End has already run for the current transition.
        /// </summary>
        bool isPlayEnd = false;

        System.Action loading;
        /// <summary>
        /// Becomes true once the loading step is finished: immediately in StartBlack, and only
        /// after asset unloading in Start.
        /// </summary>
        bool isNowLoading = true;
        bool isIdle = true;

        /// <summary>
        /// Only Start sets this, so End plays the closing sound only after Start and never after
        /// StartBlack.
        /// </summary>
        bool startedTransitionSound = false;

        #region マジックメソッド

        public Transition()
        {
        }

        #endregion マジックメソッド

        #region miscメソッド

        public static Transition GetInstance()
        {
            if (instance == null) {
                instance = new Transition();
            }

            return instance;
        }

        // noTappedはタップした位置取得できない時にtrueにしてください
        // その場合、中心からトランジションが開始します
        // 通常は指定の必要はありません
        public void Start(System.Action loadingFunc = null, bool noTapped = false)
        {
            // A second Start during a running transition is ignored, including its loading action.
            if (isPlay) {
                return;
            }
            BlockInteractionTransition();

            float position_x;
            float position_y;
            if (noTapped) {
                position_x = Screen.width / 2f;
                position_y = Screen.height / 2f;
            } else {
                // 最後にタップした位置に依存して画面エフェクトを出すので
                var prev_pos = Interaction.Instance.GetPrevPressedPosition();
                position_x = prev_pos.x;
                position_y = prev_pos.y;
            }
            // Stored in a field so the loop handler can run the action later.
            loading = loadingFunc;

            isPlay = true;
            isPlayEnd = false;
            isNowLoading = false;
            isIdle = false;

            SusanooSoundEngine.GetInstance().Play(SoundCommand.ESusanooSE.SE_SYSTEM_44);
            startedTransitionSound = true;

            // The movie arrives through a callback, so movie stays null until it runs, and an End
            // call made before then has no effect.
            ViewEngine.GetInstance().AddUI(LWF_NAME, c => {
                movie = c as TransitionStage;

                // Resets every flag to idle and removes the movie when its end animation finishes.
                movie.AddEH("ON_END_TransitionStageEvent", delegate {
                    isPlay = false;
                    isNowLoading = false;
                    isPlayEnd = false;
                    isIdle = true;
                    movie.ClearEH("ON_END_TransitionStageEvent");
                    movie.finalize();
                    movie = null;
                    ViewEngine.GetInstance().RemoveUI(LWF_NAME);
                });
                movie.AddEH("ON_LOOP_TransitionStageEvent", delegate {
                    // The handler clears itself, so the loading action runs once per transition.
                    movie.ClearEH("ON_LOOP_TransitionStageEvent");
                    if (loading != null) {
                        loading();
                    }
                    MapCamera.Instance.InitCameraPosition();

					// Runs after the loading action, so assets the action stopped using can be
					// unloaded.
					RefreshResource();
                });

                movie.init(position_x, position_y);
            }, null, ViewEngine.DepthParams[ViewEngine.Depth.TRANSITION]);
        }

        // 暗転のトランジションを開始する
        public void StartBlack(System.Action loadingFunc = null)
        {
            if (isPlay) {
                return;
            }
            loading = loadingFunc;

            BlockInteractionTransition();

            isPlay = true;
            // Loading is marked done at once here, unlike in Start.
            isNowLoading = true;

            isIdle = false;

            ViewEngine.GetInstance().AddUI(LWF_NAME_BLACK, c => {
                // The loading action runs inside the add callback, before the fade movie starts.
                if (loading != null) {
                    loading();
                }
                movieBlack = c as BlackFadeOut;

                // Returns the object to idle when the fade finishes, mirroring the end handler in
                // Start.
                movieBlack.AddEH("ON_COMPLETE_BlackFadeOutEvent", delegate {
                    isPlay = false;
                    isNowLoading = false;
                    isPlayEnd = false;
                    isIdle = true;
                    movieBlack.ClearEH("ON_COMPLETE_BlackFadeOutEvent");
                    movieBlack = null;
                    ViewEngine.GetInstance().RemoveUI(LWF_NAME_BLACK);
                });

                movieBlack.Start();
            }, null, ViewEngine.DepthParams[ViewEngine.Depth.TRANSITION]);
        }

        public void End()
        {
            // Ignored when nothing is running or when End already ran for this transition.
            if (!isPlay || isPlayEnd) {
                return;
            }
            // Also ignored until a movie callback has stored a movie; isPlayEnd stays false, so a
            // later call can still succeed.
            if (movie == null && movieBlack == null) {
                return;
            }

            isPlayEnd = true;

            UnlockInteractionTransition();

            // The tap transition takes precedence when it is present; otherwise the black fade is
            // ended.
            if (movie != null) {
                movie.end();
            } else if (movieBlack != null) {
                movieBlack.End();
            }

            if (startedTransitionSound) {
                SusanooSoundEngine.GetInstance().Play(SoundCommand.ESusanooSE.SE_SYSTEM_45);
                startedTransitionSound = false;
            }

            MapCamera.Instance.InitCameraPosition();
        }

        public bool IsNowLoading() {
            return isNowLoading;
        }

        public bool IsIdle() {
            return isIdle;
        }

        public void Destroy()
        {
            instance = null;
        }

        private void BlockInteractionTransition()
        {
            ViewEngine.GetInstance().BlockInteraction(BLOCK_TRANSITION_TAG);
        }

        private void UnlockInteractionTransition()
        {
            ViewEngine.GetInstance().UnlockInteraction(BLOCK_TRANSITION_TAG);
        }

        private void RefreshResource()
        {
            // The first callback collects garbage and clears the LWF cache, and the second
            // collects garbage and marks loading as done, which is what IsNowLoading reports.
            Map.UnusedAssetsUnloader.SharedInstance().Unload(delegate() {
                GC.Collect();
                LWFCachedObject.ClearCache();
            },
            delegate() {
                GC.Collect();
                isNowLoading = true;
            });
        }

        #endregion miscメソッド
    }
}
