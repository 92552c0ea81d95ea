/*
 * Routes each frame's touch, mouse and key input between the LWF user-interface layers under the
 * LWFCamera object and the 3D map. Update polls BaseInput, runs delayed view actions, then either
 * discards all input while ViewEngine blocks interaction or steps a state machine of idle, map
 * drag, fling deceleration, object drag, long press, LWF press and zoom states. It finishes with
 * UpdateLwf, which executes and renders every LWF at most once per frame. Map states raycast
 * through Camera.main and report grid positions through callbacks given to SetCallbacks, and they
 * move MapCamera unless HoldMap is set. The Escape key is resolved through a back-button table
 * keyed by LWF name, and Start must run before Update.
 */
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo;

using LWF;

using System;
using System.Collections.Generic;

using TweenLWF;

using UnityEngine;

namespace Jalsato.Service.Eden
{
    /// <summary>
    /// Interaction
    /// </summary>
    public class Interaction
    {
        /// <summary>
        /// Private constructor, reached only through Instance; it enables map input and builds the
        /// back-key table. Each key is matched exactly against lwf.name by HandleBackButtonEvent,
        /// and Dictionary.Add throws on a duplicate key, so every name here must be unique.
        /// </summary>
        private Interaction()
        {
            _mapEnable = true;

            _backButtons = new Dictionary<string, BackButtonHandler>();
            // Each entry lists movie paths that are tried in order, and the first visible one is
            // pressed; "battleMap", for example, tries the back button before the close button.
            _backButtons.Add("PopupWindow", new BackButtonHandler(new string[] { "_root.PopupWindow_Mc_Frame.PopupWindow_Window_Frame.btn_no_frame"}));
            _backButtons.Add("CommonInformation", new BackButtonHandler(new string[] { "_root.backBtn"}));
            _backButtons.Add("battle", new BackButtonHandler(new string[] { "_root.target.beforeView.btnBackHomeBattleBefore"}));
            // The path array holds only an empty string, but the handler always returns true and
            // propagation is off, so HandleBackButtonEvent returns before any path is read. The
            // back key is consumed even when no map tap is cancelled.
            _backButtons.Add("buildingMenu", new BackButtonHandler(new string[] { string.Empty }, false, (LwfIntegration view) =>
            {
                // The cancel is skipped while the tutorial engine reports busy, or when there is
                // no building or no pending map tap.
                if (Instance.Building != null && Instance.Building.MapTap != null && !TutorialEngine.Instance.IsBusy)
                {
                    Instance.Building.CancelMapTap();
                }
                return true;
            }));
            _backButtons.Add("battleMap", new BackButtonHandler(new string[] { "_root.header.btnBackBattleMap", "_root.header.btnCloseBattleMap"}));
            _backButtons.Add("crystalConsumptionDialog", new BackButtonHandler(new string[] { "_root.backBtn" }));
            _backButtons.Add("crystalPurchaseAgeDialog", new BackButtonHandler(new string[] { "_root.backBtn" }));
            _backButtons.Add("inviteCampaign", new BackButtonHandler(new string[] { "_root.btnCloseInviteCampaign"}));
            _backButtons.Add("optionMain", new BackButtonHandler(new string[] { "_root.btnCloseOption" }));
            _backButtons.Add("serialCodeInput", new BackButtonHandler(new string[] { "_root.btnCloseSerialCodeInput" }));
            // The order puts the detail view's close button first, then the showcase header's back
            // and close buttons, then the main shop window's header buttons.
            _backButtons.Add("shop", new BackButtonHandler(
                new string[] {
				"_root.windowTarget.mc_windowShowcase.targetDetail.mc_detailWindow.detailView.btnCloseDetailView",
				"_root.windowTarget.mc_windowShowcase.header.headerBg.btnBackShopMain",
				"_root.windowTarget.mc_windowShowcase.header.headerBg.btnCloseShopMain",
				"_root.windowShop.titleView.headerBg.btnBackShopMain",
				"_root.windowShop.titleView.headerBg.btnCloseShopMain"
			}));
            _backButtons.Add("smallDialog", new BackButtonHandler(new string[] { "_root.backBtn" }));
            _backButtons.Add("tutorial.Battle_Tips_1", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Battle_Tips_2", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Battle_Tips_3", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Battle_Tips_4", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Battle_Tips_5", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Battle_Tips_6", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_1", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_2", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_3", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_4", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_5", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_6", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.Construction_Tips_7", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_1", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_2", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_3", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_4", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_5", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_6", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_7", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_8", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("tutorial.GamePlay_Tips_9", new BackButtonHandler(new string[] { "_root.btnCloseTutorial" }));
            _backButtons.Add("unionChatWindow", new BackButtonHandler(new string[] { "_root.btnClose" }, true));
            // Every branch of this handler returns true, so the back key stops here. An open
            // expansion menu is collapsed by pressing its arrow; otherwise a popup is shown.
            _backButtons.Add("ui", new BackButtonHandler(new string[] { "_root.expandMenu.btnArrowUIExpand" }, false, (LwfIntegration view) =>
            {
                var vc = ViewEngine.GetInstance().GetUIController<Ui>("Ui");
                if (vc != null)
                {
                    if (vc.isExpansionMenuOpened())
                    {
                        var movie = view.lwf["_root.expandMenu.btnArrowUIExpand"];
                        if (movie != null && movie.Visible)
                        {
                            // This uses the same press-or-RELEASE fallback that
                            // HandleBackButtonEvent applies to table paths.
                            var btn = movie.SearchButtonInstance("btn");
                            if (btn != null)
                            {
                                btn.Press();
                            }
                            else
                            {
                                movie.GotoAndPlay("RELEASE");
                            }
                        }
                    }
                    else
                    {
                        // The only non-null callback of this OK/Cancel popup calls
                        // Application.Quit.
                        ViewEngine.GetInstance().ShowPopup(
                            LwfPopupWindow.WindowType.S,
                            LwfPopupWindow.BackgroundType.NORMAL,
                            LwfPopupWindow.Label.SHOW_OK_CANCEL,
                            MasterText.GetText(110000010),
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            0, 0, 0, 0, 0, 0,
                            null,
                            null,
                            null,
                            () =>
                            {
                                UnityEngine.Application.Quit();
                            },
                            null,
                            null
                            );
                    }
                }
                return true;
            }));
            _backButtons.Add("windowBase", new BackButtonHandler(new string[] { "_root.btnBackWindowBase", "_root.btnCloseWindowBase" }));
            _backButtons.Add("windowBase2", new BackButtonHandler(new string[] { "_root.btnBackWindowBase", "_root.btnCloseWindowBase" }));
        }

        // 移動量を画面サイズの何倍に設定するか
        private const float CAMERA_MOVEMENT_MODIFIER = 1.0f;

        // 情報モドキ閉じるのための矩形領域の設定
        private const float HIDE_INFO_RANGE_X_MIN = 0.2f;
        private const float HIDE_INFO_RANGE_X_MAX = 0.8f;
        private const float HIDE_INFO_RANGE_Y_MIN = 0.0f;
        private const float HIDE_INFO_RANGE_Y_MAX = 0.4f;

        // 減速率
        private const float DECELERATION_RATE = 0.5f;

        // 減速終了時の誤差.
        private const float DECELERATION_TOLERANCE = 1.0f;
        // マップをピンチする速度
        private const float PINCH_SPEED = 1;

        /// <summary>
        /// Created in Start. Update polls it each frame before the states pop its queued events.
        /// </summary>
        private BaseInput baseInput;
        /// <summary>
        /// When false, StateIdle drops release, press, drag and pinch events, while taps and keys
        /// still reach the LWFs.
        /// </summary>
        private bool _mapEnable;
        /// <summary>
        /// Screen position of the last OnTap. The press and drag branches of StateIdle raycast from
        /// here, not from their own event positions.
        /// </summary>
        private Vector3 tappedPosition;
        /// <summary>
        /// Written in UpdateLwf for each LWF that receives coordinates. After a pass it holds the
        /// last such LWF's local position, with Y negated.
        /// </summary>
        private Vector2 prevPressedPosition; //< LWFの引き込むためのフックバッファ
        private bool activeObjectUpdated;
        /// <summary>
        /// Found by name in Start. Its direct children are scanned for LwfIntegration components,
        /// and its camera turns screen positions into world positions for LWF hit tests.
        /// </summary>
        private GameObject lwfCamera;
        /// <summary>
        /// Reset at the start of each Update and set by the first UpdateLwf call, so any later call
        /// in the same frame returns false without running the LWFs.
        /// </summary>
        private bool lwfUpdated;
        /// <summary>
        /// Screen-space fling velocity. It is set on map-drag release and halved each frame while
        /// decelerating.
        /// </summary>
        private Vector2 positionDelta;
        /// <summary>
        /// The event that started an LWF press; StateLwfPress replays it as a drag when no new
        /// event arrives.
        /// </summary>
        private BaseInput.InputEvent lwfTap;
        private BaseInput.InputEvent mapTap;
        /// <summary>
        /// Grid-position callbacks supplied by SetCallbacks. Each one is null-checked before use,
        /// so any of them may be left null.
        /// </summary>
        private Action<Vector3> onKeepPressingCallback;
        private Action<Vector3> onReleaseCallback;
        private Action<Vector3> onDraggingCallback;
        /// <summary>
        /// When null, a press starts a long press and a drag pans the map. When set, a press drags
        /// an object, and a drag pans the map only if the callback returns true.
        /// </summary>
        private Func<Vector3, bool> checkDragMapCallback;
        /// <summary>
        /// While this returns true, StateDraggingMap pops nothing, so events stay queued.
        /// </summary>
        private Func<bool> isDragStopCallback;
        private Action<Vector3> onTapCallback;

        private static Interaction instance;

        /// <summary>
        /// Read by the "buildingMenu" back handler to cancel a pending map tap; it may be null.
        /// </summary>
        public Jalsato.Service.Susanoo.Building Building;

        private Dictionary<string, BackButtonHandler> _backButtons;

        /// <summary>
        /// When true, panning, the fling and zoom leave the camera unchanged, while the states
        /// still switch as usual.
        /// </summary>
        public bool HoldMap { get; set; }

        /// <summary>
        /// Replaces all six callbacks at once. Omitted optional arguments become null, which
        /// changes how StateIdle routes presses and drags.
        /// </summary>
        public void SetCallbacks(
			Action<Vector3> onRelease,
			Action<Vector3> onKeepPressing,
			Action<Vector3> onDragging,
			Func<Vector3, bool> checkDragMap = null,
			Func<bool> isDragStop = null,
			Action<Vector3> onTap = null)
        {
            onReleaseCallback = onRelease;
            onKeepPressingCallback = onKeepPressing;
            onDraggingCallback = onDragging;
            checkDragMapCallback = checkDragMap;
            isDragStopCallback = isDragStop;
            onTapCallback = onTap;
        }

        /// <summary>
        /// After this call, map events still drive state changes but report nothing; presses go to
        /// long-press and drags go to map panning.
        /// </summary>
        public void ClearCallbacks()
        {
            onReleaseCallback = null;
            onKeepPressingCallback = null;
            onDraggingCallback = null;
            checkDragMapCallback = null;
            isDragStopCallback = null;
            onTapCallback = null;
        }

        /// <summary>
        /// Creates the singleton on first access, which also builds the back-key table. Start must
        /// still be called before the first Update.
        /// </summary>
        public static Interaction Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Interaction();
                }
                return instance;
            }
        }

        /// <summary>
        /// Only the reference is dropped. The next Instance access builds a fresh object, which
        /// needs Start again because baseInput and the state machine are created there.
        /// </summary>
        public static void DestroyInstance()
        {
            if (instance != null)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no object named LWFCamera exists; baseInput is
        /// already set by then, but initState has not run.
        /// </summary>
        public void Start()
        {
            this.baseInput = new BaseInput();
            this.lwfCamera = GameObject.Find("LWFCamera");
            if (this.lwfCamera == null)
            {
                throw new InvalidOperationException("cannot find LWFCamera");
            }

            initState();
        }

        /// <summary>
        /// The order matters: lwfUpdated is cleared first so that one LWF pass can run this frame,
        /// and input is polled before any state consumes events.
        /// </summary>
        public void Update()
        {
            this.lwfUpdated = false;

            this.baseInput.Update();

            // Delayed view actions run before the blocked check, so an action that changes
            // IsInteractionBlocked takes effect in this same frame.
            ViewEngine.GetInstance().UpdateDelayedActions();

			// UI操作ブロック中
			if (ViewEngine.GetInstance().IsInteractionBlocked)
			{
				// Every queued event is popped and discarded, and initState rebuilds the machine,
				// so when blocking ends, input resumes from StateIdle rather than mid-drag or
				// mid-press.
				BaseInput.InputEvent buff;
				// 入力が詰まると、UI処理時にタップ操作されたかのように挙動するため
				while (this.baseInput.TryPopEvent(out buff)) {
				}
				// 蓄積された入力を破棄
				initState();
				// UI処理中は、ローカル操作（キー入力）のLWF系は処理しない
				// UpdateLwf必ずコールすること。
			}
			else
			{
				// new Interaction ステート制御。// 既存コードはUpdateLwf必ずコールされる構造が前提になっていた。
				execState();
			}

			// リモート操作（サーバー側でTutorialのFinishを受けた情報）でくるタップを処理する為、上記 isBlocked でも実行。
			UpdateLwf();
        }

        /// <summary>
        /// LwfのUpdate呼び分けをする。
        /// </summary>
        /// <param name="e">イベントテーブル</param>
        /// <returns>trueの場合、押された判定（画面外へのくりぬきなど）</returns>
        private bool UpdateLwf(BaseInput.InputEvent e = null)
        {
            // Only the first call per frame runs. StateIdle may call this several times while
            // draining its queue, but only the first event's data reaches the LWFs; the call at
            // the end of Update runs the pass with no event if nothing did earlier.
            if (this.lwfUpdated)
            {
                return false;
            }

            this.lwfUpdated = true;

            bool lwfInteractiveAnyway = false;

            Vector3 position = Vector3.zero;
            bool tap = false;
            bool release = false;
            bool keyUp = false;
            KeyCode keyCode = 0;
            // Exactly one touch, or a held left mouse button, provides a pointer. Zero touches,
            // several touches, or the A key (reported as 2) give no coordinates.
            bool exist = NumTouches() == 1;
            if (e != null)
            {
                // Event positions are screen coordinates converted through the LWF camera. With no
                // event, the live pointer position is used so presses keep being tracked.
                position = lwfCamera.camera.ScreenToWorldPoint(e.position);
                tap = e.type == BaseInput.EventType.OnTap;
                release = e.type == BaseInput.EventType.OnRelease;
                keyUp = e.type == BaseInput.EventType.OnKeyUp;
                keyCode = e.keyCode;
            }
            else if (exist)
            {
                position = lwfCamera.camera.ScreenToWorldPoint(CurrentPosition());
            }

            bool eventPropagation = true;

            // An Escape key-up goes to the back-button table first. If it is handled, propagation
            // is turned off, so no LWF receives coordinates, a tap or a release in this pass, and
            // the method returns true.
            if (keyUp && keyCode == KeyCode.Escape)
            {
                lwfInteractiveAnyway = HandleBackButtonEvent();
                eventPropagation = !lwfInteractiveAnyway;
            }

            // The list is ordered by ascending z, so input is offered to the smallest-z LWF first.
            List<LwfIntegration> lwfList = GetLwfList();
            for (int i = 0; i < lwfList.Count; ++i)
            {
                LwfIntegration lwfIntegration = lwfList[i];
                // int.MinValue marks "no pointer" for this LWF. It is passed to ExecLWF and is
                // used below to skip the hit re-check.
                int positionX = int.MinValue;
                int positionY = int.MinValue;
                if (exist && eventPropagation)
                {
                    Vector3 buff = lwfIntegration.gameObject.transform.worldToLocalMatrix.MultiplyPoint(position);
                    positionX = (int)buff.x;
                    // Both axes are truncated to int after the local transform, and Y is negated.
                    positionY = -(int)buff.y;

                    this.prevPressedPosition = new Vector2(
                        (float)positionX,
                        (float)positionY);
                }

                // Tap and release flags reach an LWF only while propagation is on. Every LWF is
                // still executed on each pass, so animations keep advancing.
                lwfIntegration.ExecLWF(
                    Time.deltaTime,
                    positionX,
                    positionY,
                    tap && eventPropagation,
                    release && eventPropagation);

                // An interactive LWF that has a focused button or is intercepted consumes the
                // input, and LWFs later in the list get no coordinates or flags.
                if (lwfIntegration.lwf.interactive)
                {
                    if (lwfIntegration.lwf.focus != null || lwfIntegration.lwf.intercepted)
                    {
                        if (!release)
                        {
                            // システム内部で使用しているリリースイベントWebviewなどに
                            // 吸われることがあるため、プレス時に入力されなかった時だけ
                            // インターセプトしておく
                            lwfInteractiveAnyway = true;
                        }

                        eventPropagation = false;
                    }
                }

                // On release, every LWF's focus and pressed button are cleared, including LWFs
                // that received no release flag.
                if (release)
                {
                    lwfIntegration.lwf.ClearFocus(lwfIntegration.lwf.focus);
                    lwfIntegration.lwf.ClearPressed(lwfIntegration.lwf.pressed);
                }

                // A pressed button whose hit area no longer contains the pointer is released, for
                // example when the finger slides off it.
                if (positionX != int.MinValue && positionY != int.MinValue &&
                    lwfIntegration.lwf.pressed != null && !lwfIntegration.lwf.pressed.CheckHit(positionX, positionY))
                {
                    lwfIntegration.lwf.ClearPressed(lwfIntegration.lwf.pressed);
                }
            }

            // Rendering runs in the reverse of the input order, largest z first.
            for (int i = lwfList.Count - 1; i >= 0; --i)
            {
                LwfIntegration lwfIntegration = lwfList[i];
                lwfIntegration.RenderLWF();
            }

            return lwfInteractiveAnyway;
        }

        /// <summary>
        /// Returns 0 while an Alert is visible or interaction is blocked, so UpdateLwf sends no
        /// pointer coordinates then. Mouse button 0 counts as one touch, and holding A reports 2.
        /// </summary>
        private int NumTouches()
        {
			if(Alert.SharedInstance().visible || ViewEngine.GetInstance().IsInteractionBlocked) {
				return 0;
			}
			// マウス操作しか存在しない端末の対応が追加されるまでは現状維持。
            else if (Input.touchCount > 0)
            {
                return Input.touchCount;
            }
            else if (Input.GetMouseButton(0))
            {
                return 1;
            }
            else if (Input.GetKey(KeyCode.A))
            {
                return 2;
            }
			return 0;
        }

        /// <summary>
        /// Falls back to the mouse only when touchCount is not 1. With no mouse button held either,
        /// it returns Vector2.zero, which is why UpdateLwf checks NumTouches first.
        /// </summary>
        private Vector2 CurrentPosition()
        {
            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).position;
            }
            else if (Input.GetMouseButton(0))
            {
                return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Controls whether StateIdle acts on map release, press, drag and pinch events; taps and
        /// keys are unaffected.
        /// </summary>
        public void SetMapEnable(bool enable)
        {
            _mapEnable = enable;
        }


        /// <summary>
        /// 背後の LWFモヤを作る。
        /// </summary>
        /// <param name="destroyedLwfName">
        /// 指定した名前のLWFを除外して、モヤモヤを計算する。
        /// LWFを破棄する時などに、「今後削除される予定の古いLWFを計算に含めないため」
        /// </param>
        public void UpdateBlack(string destroyedLwfName = null)
        {
            // Walks the LWFs in ascending z, skipping the one named destroyedLwfName (compared
            // case-insensitively), and counts those whose root has a "black" movie. The first gets
            // 0.75 alpha, the second fades as shown below, and any later ones are hidden.
            List<LwfIntegration> lwfList = GetLwfList();
            int blackCount = 0;
            Movie black0 = null;
            for (int i = 0; i < lwfList.Count; ++i)
            {
                LwfIntegration lwfIntegration = lwfList[i];

                if (destroyedLwfName != null &&
                    lwfIntegration.lwf.name != null &&
                    lwfIntegration.lwf.name.ToLower() == destroyedLwfName.ToLower())
                {
                    continue;
                }

                // LWFs without a root movie are skipped and are not counted.
                if (lwfIntegration.lwf.rootMovie != null)
                {
                    Movie black = lwfIntegration.lwf.rootMovie.SearchMovieInstance("black");
                    if (black != null)
                    {
                        ++blackCount;

                        switch (blackCount)
                        {
                            case 1:
                                black0 = black;
                                black.alpha = 0.75f;

                                // スキップするルートがある場合はBlackを再計算する
                                lwfIntegration.lwf.Exec(0.1f);
                                // Exec(0.1f) advances this LWF by 0.1 and Render draws it right
                                // away, outside the normal UpdateLwf pass.
                                lwfIntegration.lwf.Render();
                                break;
                            
                            case 2:
                                if (destroyedLwfName == null)
                                {
                                    // On each tween update, the second overlay's alpha is set so
                                    // the two overlays stacked stay at 0.75 coverage. With
                                    // effective first alpha a, stacked opacity is a + b(1 - a), so
                                    // b = (0.75 - a) / (1 - a); for example, a = 0.5 gives b =
                                    // 0.5, and 0.5 + 0.5 × 0.5 = 0.75.
                                    TweenLWF.LWFTween.AddTween(black0)
                                        .Duration(6)
                                        .Delay(1)
                                        .OnUpdate((Movie m, float t) =>
                                        {
                                            var alpha = black0.alpha * black0.lwf.rootMovie.alpha;
                                            var alpha_ = 0.75f - alpha;
                                            var den = 1.0f - alpha;
                                            // When 1 - a is within 0.001 of zero, the divisor
                                            // becomes 1 instead. With a = 0.75, b comes out as 0.
                                            black.alpha = alpha_ / (Math.Abs(den) < 0.001f ? 1.0f : den);
                                        })
                                        .OnComplete((Movie m) =>
                                        {
                                            // After the tween completes, only the first overlay
                                            // stays visible.
                                            black.alpha = 0.0f;
                                        })
                                        .Start();
                                }
                                else
                                {
                                    // During a destroy pass, the second overlay is hidden at once,
                                    // without a tween.
                                    black.alpha = 0.0f;
                                }
                                break;
                            
                            default:
                                black.alpha = 0.0f;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the LWFs in ascending z. For a table entry, a true result from its optional
        /// handler ends the scan with true, or moves on to the next LWF when eventPropagation is
        /// set; otherwise the first visible path is pressed and the method returns true. It returns
        /// false when interaction is blocked or nothing was pressed.
        /// </summary>
        public bool HandleBackButtonEvent()
        {
			if(ViewEngine.GetInstance().IsInteractionBlocked) {
				return false;
			}

            List<LwfIntegration> lwfList = GetLwfList();
			for (int i = 0; i < lwfList.Count; ++i)
			{
                LwfIntegration lwfIntegration = lwfList[i];
                BackButtonHandler h;
                if (_backButtons.TryGetValue(lwfIntegration.lwf.name, out h))
                {
                    // eventPropagation is read only after the optional handler returns true.
                    if (h.optionalHandler != null && h.optionalHandler(lwfIntegration))
                    {
                        if (h.eventPropagation)
                        {
                            continue;
                        }
                        return true;
                    }
                    // If none of the listed paths is visible, the scan moves on to the next LWF.
                    for (int k = 0; k < h.paths.Length; ++k)
                    {
                        Movie m = lwfIntegration.lwf[h.paths[k]];
                        if (m != null && m.Visible)
                        {
                            // Prefers the movie's button named "btn" so that its press handling
                            // runs; without such a button, the movie plays its RELEASE label.
                            LWF.Button b = m.SearchButtonInstance("btn");
                            if (b != null)
                            {
                                b.Press();
                            }
                            else
							{
								m.GotoAndPlay("RELEASE");
							}

                            return true;
                        }
                    }
                }
				else
				{
					// The first LWF with no table entry shows the popup and breaks out of the
					// loop. The method then returns false, and LWFs later in the list are never
					// checked.
					ViewEngine.GetInstance().ShowPopup(
						LwfPopupWindow.WindowType.S,
						LwfPopupWindow.BackgroundType.NORMAL,
						LwfPopupWindow.Label.SHOW_OK_CANCEL,
						MasterText.GetText(110000010),
						string.Empty,
						string.Empty,
						string.Empty,
						0, 0, 0, 0, 0, 0,
						null,
						null,
						null,
						() =>
						{
							UnityEngine.Application.Quit();
						},
						null,
						null
						);
					break;
				}
            }
            return false;
        }

        /// <summary>
        /// Collects the direct children of LWFCamera that have an LwfIntegration with a non-null
        /// lwf, sorted by ascending world z. The list is rebuilt on every call, and it is empty
        /// before Start has found the camera.
        /// </summary>
        private List<LwfIntegration> GetLwfList()
        {
			List<LwfIntegration> list = new List<LwfIntegration>();
			if (lwfCamera == null) {
				return list;
			}
            foreach (Transform c in this.lwfCamera.transform)
            {
                LwfIntegration lwfIntegration = c.gameObject.GetComponent<LwfIntegration>();
                if (lwfIntegration == null || lwfIntegration.lwf == null)
                {
                    continue;
                }
                list.Add(lwfIntegration);
            }
            list.Sort((LwfIntegration left, LwfIntegration right) =>
            {
                // Math.Sign turns the float difference into the comparison result; for example, z
                // 3 against z 5 gives -1, so the z 3 LWF comes first.
                return Math.Sign(left.gameObject.transform.position.z - right.gameObject.transform.position.z);
            });

            return list;
        }

        /// <summary>
        /// Returns the LWF-local coordinates from the last UpdateLwf pass that delivered a pointer;
        /// they stay unchanged on frames without one.
        /// </summary>
        public Vector2 GetPrevPressedPosition()
        {
            return this.prevPressedPosition;
        }

        #region State

        /// <summary>
        /// Rebuilt by initState in Start and on every blocked frame. execState runs the current
        /// state once per unblocked frame.
        /// </summary>
        private StateMachine mStateMachine;
        private Vector3 pressingPosition;
        /// <summary>
        /// Time of the last keep-pressing callback. It is zeroed when a long press begins, so the
        /// first callback fires on the first eligible frame.
        /// </summary>
        private float lastTimeOfPressingCallback;

        /// <summary>
        /// Logging is off, and the machine starts in StateStart, which switches to StateIdle on its
        /// first run.
        /// </summary>
        private void initState()
        {
            mStateMachine = new StateMachine("Interaction");
            mStateMachine.DisableLog = true;

            mStateMachine.Spawn(StateStart);
        }

        private void execState()
        {
            mStateMachine.Exec();
        }

        /// <summary>
        /// Each frame applies one deceleration step and pops at most one event. A tap goes to the
        /// LWFs and either starts an LWF press or returns to idle; any other popped event is
        /// discarded.
        /// </summary>
        private void StateDecelerating()
        {
            if (!this.Decelerating())
            {
                mStateMachine.SwitchTo(StateIdle);
                return;
            }

            BaseInput.InputEvent e;
            if (baseInput.TryPopEvent(out e) && e.type == BaseInput.EventType.OnTap)
            {
                this.tappedPosition = e.position;

                if (UpdateLwf(e))
                {
                    this.lwfTap = e;
                    mStateMachine.SwitchTo(StateLwfPress);
                }
                else
                {
                    mStateMachine.SwitchTo(StateIdle);
                }
            }
        }

        /// <summary>
        /// Halves the delta, pans the camera by it unless HoldMap is set, and reports whether the
        /// result is still above the tolerance. Starting from 16, it pans 8, 4, 2 and then 1; on
        /// that fourth call, 1 is not above 1.0, so it returns false after 15 screen units in
        /// total.
        /// </summary>
        private bool Decelerating()
        {
            this.positionDelta *= DECELERATION_RATE;
            if (!this.HoldMap)
            {
                MapCamera.Instance.TranslateCameraByScreenPos(this.positionDelta);
            }

            return this.positionDelta.magnitude > DECELERATION_TOLERANCE;
        }

        /// <summary>
        /// Each drag pans by the world-space difference between the event's current and previous
        /// screen positions, computed through Camera.main and scaled by PINCH_SPEED.
        /// </summary>
        private void StateDraggingMap()
        {
            if (this.isDragStopCallback != null && this.isDragStopCallback())
            {
                return;
            }

            BaseInput.InputEvent e;
            while (baseInput.TryPopEvent(out e))
            {
                if (e.type == BaseInput.EventType.OnDrag)
                {
                    Vector3 worldDiff = Camera.main.ScreenToWorldPoint(e.position) -
                        Camera.main.ScreenToWorldPoint(e.prevPosition);

                    if (!this.HoldMap)
                    {
                        MapCamera.Instance.TranslateCameraByWorldPos(worldDiff * PINCH_SPEED);
                    }

                    continue;
                }
                else if (e.type == BaseInput.EventType.OnRelease)
                {
                    // The release event's prevPosition becomes the starting fling delta. The loop
                    // keeps draining events after the yield.
                    this.positionDelta = e.prevPosition;
                    mStateMachine.YieldTo(StateDecelerating);
                }
            }
        }

        /// <summary>
        /// Every event is raycast into the scene. If one misses, the method returns and the
        /// remaining events stay queued for the next frame. A release reports its grid cell and
        /// returns to idle; a drag reports it through onDraggingCallback.
        /// </summary>
        private void StateDraggingObject()
        {
            BaseInput.InputEvent e;
            while (this.baseInput.TryPopEvent(out e))
            {
                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(e.position);
                if (!Physics.Raycast(ray, out hit))
                {
                    return;
                }

                Vector3 gridPosition = GridPosition.ToGridCordinateFromHitPoint(hit.point);
                if (e.type == BaseInput.EventType.OnRelease)
                {
                    if (onReleaseCallback != null)
                    {
                        onReleaseCallback(gridPosition);
                    }

                    mStateMachine.SwitchTo(StateIdle);
                }
                else if (e.type == BaseInput.EventType.OnDrag ||
                         e.type == BaseInput.EventType.OnDragWhilePress) {
                    if (onDraggingCallback != null)
                    {
                        onDraggingCallback(gridPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Drains the whole queue each frame. Apart from a tap consumed by an LWF, it keeps popping
        /// after a SwitchTo, so later events in the same frame are still read by this method.
        /// </summary>
        private void StateIdle()
        {
            BaseInput.InputEvent e;
            while (this.baseInput.TryPopEvent(out e))
            {
                // Keys go only to the LWFs. An Escape consumed by the back table returns true, but
                // it must not start an LWF press, so only other keys do.
                if (e.type == BaseInput.EventType.OnKeyDown || e.type == BaseInput.EventType.OnKeyUp)
                {
                    if (this.UpdateLwf(e))
                    {
                        if (e.keyCode != KeyCode.Escape)
                        {
                            this.lwfTap = e;
                            mStateMachine.SwitchTo(StateLwfPress);
                        }
                    }

                    continue;
                }
                else if (e.type == BaseInput.EventType.OnTap)
                {
                    // onTapCallback receives the tapped grid cell before the LWFs see the tap,
                    // even when an LWF then consumes it.
                    this.tappedPosition = e.position;
                    if (this.onTapCallback != null)
                    {
                        RaycastHit hitTap;
                        Ray rayTap = Camera.main.ScreenPointToRay(e.position);
                        if (Physics.Raycast(rayTap, out hitTap))
                        {
                            Vector3 gridPosition = GridPosition.ToGridCordinateFromHitPoint(hitTap.point);
                            this.onTapCallback(gridPosition);
                        }
                    }

                    // Returning here leaves the rest of the queue for StateLwfPress.
                    if (this.UpdateLwf(e))
                    {
                        this.lwfTap = e;
                        mStateMachine.SwitchTo(StateLwfPress);
                        return;
                    }
                }
                else if (!this._mapEnable)
                {
                    // With the map disabled, the remaining map events are popped and dropped.
                    continue;
                }
                else if (e.type == BaseInput.EventType.OnRelease)
                {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(e.position);
                    if (!Physics.Raycast(ray, out hit))
                    {
                        // A release that hits nothing returns early and leaves later events
                        // queued.
                        return;
                    }

                    Vector3 gridPosition = GridPosition.ToGridCordinateFromHitPoint(hit.point);
                    if (this.onReleaseCallback != null)
                    {
                        this.onReleaseCallback(gridPosition);
                    }
                }
                else if (e.type == BaseInput.EventType.OnPress)
                {
                    // Without a drag-map check, a press is treated as a long press at the tapped
                    // position. With one, the pressed cell is reported and an object drag begins.
                    if (this.checkDragMapCallback == null)
                    {
                        this.lastTimeOfPressingCallback = 0.0f;
                        this.pressingPosition = this.tappedPosition;
                        mStateMachine.SwitchTo(StateLongPressingOnMap);
                    }
                    else
                    {
                        RaycastHit hit;
                        Ray ray = Camera.main.ScreenPointToRay(this.tappedPosition);
                        if (!Physics.Raycast(ray, out hit))
                        {
                            return;
                        }

                        Vector3 gridPosition = GridPosition.ToGridCordinateFromHitPoint(hit.point);
                        if (this.onKeepPressingCallback != null)
                        {
                            this.onKeepPressingCallback(gridPosition);
                        }

                        mStateMachine.SwitchTo(StateDraggingObject);
                    }
                }
                else if (e.type == BaseInput.EventType.OnDrag)
                {
                    RaycastHit hit;
                    // The drag decision raycasts from the original tap rather than the current
                    // drag point, so whether the map or an object moves depends on where the press
                    // began.
                    Ray ray = Camera.main.ScreenPointToRay(this.tappedPosition);
                    if (!Physics.Raycast(ray, out hit))
                    {
                        return;
                    }

                    Vector3 gridPosition = GridPosition.ToGridCordinateFromHitPoint(hit.point);

                    // 割り込みを防ぐ
                    if (this.checkDragMapCallback == null || this.checkDragMapCallback(gridPosition))
                    {
                        mStateMachine.SwitchTo(StateDraggingMap);
                    }
                    else
                    {
                        mStateMachine.SwitchTo(StateDraggingObject);
                    }
                }
                else if (e.type == BaseInput.EventType.OnPinchPress)
                {
                    // The current orthographic size becomes the base that Zoom scales.
                    prevSize = MapCamera.Instance.camera.orthographicSize;
                    mStateMachine.SwitchTo(StateZooming);
                }
            }
        }

        /// <summary>
        /// Fires onKeepPressingCallback at most once per 0.1 seconds of Time.time, at the current
        /// press point, which OnDragWhilePress events move. A release returns to idle.
        /// </summary>
        private void StateLongPressingOnMap()
        {
            float now = Time.time;
            if (now - this.lastTimeOfPressingCallback > 0.1f)
            {
                this.lastTimeOfPressingCallback = now;

                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(this.pressingPosition);
                if (Physics.Raycast(ray, out hit))
                {
                    if (this.onKeepPressingCallback != null)
                    {
                        Vector3 gridPosition = GridPosition.ToGridCordinateFromHitPoint(hit.point);
                        this.onKeepPressingCallback(gridPosition);
                    }
                }
            }

            BaseInput.InputEvent e;
            while (baseInput.TryPopEvent(out e))
            {
                if (e.type == BaseInput.EventType.OnRelease)
                {
                    mStateMachine.SwitchTo(StateIdle);
                }
                else if (e.type == BaseInput.EventType.OnDragWhilePress)
                {
                    this.pressingPosition = e.position;
                }
            }
        }

        /// <summary>
        /// Pops at most one event per frame. A release goes to the LWFs and ends in idle, a drag is
        /// forwarded, and other events are dropped. With an empty queue, the stored start event is
        /// retyped to OnDrag and resent, so the press keeps being tracked.
        /// </summary>
        private void StateLwfPress()
        {
            BaseInput.InputEvent e;
            if (baseInput.TryPopEvent(out e))
            {
                if (e.type == BaseInput.EventType.OnRelease)
                {
                    this.UpdateLwf(e);
                    mStateMachine.SwitchTo(StateIdle);
                }
                else if (e.type == BaseInput.EventType.OnDrag)
                {
                    this.UpdateLwf(e);
                }
            }
            else
            {
                // This changes the type on the stored event object itself, so every later replay
                // also sends OnDrag.
                this.lwfTap.type = BaseInput.EventType.OnDrag;
                this.UpdateLwf(this.lwfTap);
            }
        }

        /// <summary>
        /// Entry state spawned by initState; all it does is move to idle.
        /// </summary>
        private void StateStart()
        {
            mStateMachine.SwitchTo(StateIdle);
        }

        /// <summary>
        /// Each pinch event scales the size by the ratio of the previous to the current position
        /// magnitude. A release returns to idle.
        /// </summary>
        private void StateZooming()
        {
            BaseInput.InputEvent e;
            while (baseInput.TryPopEvent(out e))
            {
                if (e.type == BaseInput.EventType.OnRelease)
                {
                    mStateMachine.SwitchTo(StateIdle);
                }
                else if (e.type == BaseInput.EventType.OnPinchPress)
                {
                    // For example, magnitudes 200 and 100 give 2, which doubles the size. 0/0
                    // gives NaN, which Zoom ignores, and a nonzero value over 0 gives infinity,
                    // which the clamp caps at the maximum.
                    float delta = e.prevPosition.magnitude / e.position.magnitude;
                    Zoom(delta);
                }
            }
        }
        #endregion

        /// <summary>
        /// Base size for the next zoom step. It is set on pinch start and after each step, so
        /// successive ratios compound.
        /// </summary>
        private float prevSize;

        /// <summary>
        /// Ignores the step when HoldMap is set or delta is NaN. Otherwise it clamps the size into
        /// ClientCapability's map range, applies it to MapCamera, re-fits the camera's bounds, and
        /// saves it to the current PresentationCameraModel entry when one exists.
        /// </summary>
        private void Zoom(float delta)
        {
            if (this.HoldMap)
            {
                return;
            }

            if (float.IsNaN(delta))
            {
                return;
            }

            float size = Mathf.Clamp(this.prevSize * delta * PINCH_SPEED, ClientCapability.MAP_MIN_ORTHOGRAPHIC_SIZE, ClientCapability.MAP_MAX_ORTHOGRAPHIC_SIZE);

            if (size < ClientCapability.MAP_MIN_ORTHOGRAPHIC_SIZE)
            {
                size = ClientCapability.MAP_MIN_ORTHOGRAPHIC_SIZE;
            }
            else if (size > ClientCapability.MAP_MAX_ORTHOGRAPHIC_SIZE)
            {
                size = ClientCapability.MAP_MAX_ORTHOGRAPHIC_SIZE;
            }

            this.prevSize = size;
            MapCamera.Instance.camera.orthographicSize = size;
            MapCamera.Instance.AdjustScreenBounds();

            var pcm = PresentationCameraModel.Get();
            if (pcm != null && pcm.Current != null)
            {
                pcm.Current.OrthographicSize = MapCamera.Instance.camera.orthographicSize;
                pcm.Save();
            }
        }

        /// <summary>
        /// Runs for a table entry before its paths are tried; true means the back key was handled.
        /// </summary>
        private delegate bool BackButtonOptionalHandler(LwfIntegration view);

        /// <summary>
        /// One back-key table entry: movie paths tried in order, whether a consumed key moves on to
        /// the next LWF, and an optional handler that runs first.
        /// </summary>
        private class BackButtonHandler
        {
            public BackButtonHandler(string[] paths, bool eventPropagation = false, BackButtonOptionalHandler optionalHandler = null)
            {
                this.paths = paths;
                this.eventPropagation = eventPropagation;
                this.optionalHandler = optionalHandler;
            }

            public string[] paths { get; private set; }
            public bool eventPropagation { get; private set; }
            public BackButtonOptionalHandler optionalHandler { get; private set; }
        }
    }
}
