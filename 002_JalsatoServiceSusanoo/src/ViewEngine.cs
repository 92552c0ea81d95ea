/*
 * Keeps one shared registry of layered LWF screens and runs their lifecycle. AddView reserves a
 * name, and reserveView either reuses a cached instance or creates a component and waits for its
 * load callback. Only when nothing is still loading and no ChangeView or ChangeUI is in progress
 * does showViewIfLoaded carry out queued removals and call show. ChangeView swaps the main screen
 * and ChangeUI swaps a set of UI overlays, while the window helpers wrap AddUI with back-press
 * bindings that HandleBackButtonEvent and TryPopEvent consume. Draw depth is recomputed on every
 * show from add order plus any fixed depth, and input blocking is a set of tags that
 * UpdateDelayedActions can release on a timer.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.Ui;

/// <summary>
/// A lazily created singleton that is reached only through GetInstance; all view state lives in the
/// one instance.
/// </summary>
public class ViewEngine
{
    /// <summary>
    /// The running depth that updateDepth starts from; the first view added without a fixed depth
    /// gets 60000 - 5000 = 55000.
    /// </summary>
    private const int BOTTOM_DEPTH = 60000;
    /// <summary>
    /// The gap subtracted for each successive loaded view that has no fixed depth.
    /// </summary>
    private const int VIEW_DEPTH_SPACE = 5000;
    /// <summary>
    /// A sentinel meaning "stack by add order"; AddView records no mDepthMap entry for it.
    /// </summary>
    private const int DEPTH_UNDEFINED = -1;

	/// <summary>
	/// Fixed depths at or above this value (WINDOW_BASE2, WINDOW_BASE, CUTIN) reset the running
	/// depth in updateDepth, so order-stacked views added later land in front of them; smaller
	/// fixed depths such as POPUP or LOADING leave the running depth alone.
	/// </summary>
	public const int DepthParamsUpdateBoundary = 10000;

	public enum Depth
	{
		POPUP = 0,
		BLACK,
		LOADING,
		CUTIN,
		TRANSITION,
		TUTORIAL_CHARACTER,
		TUTORIAL_MESSAGE,
		WINDOW_BASE,
		WINDOW_BASE2,
	};

	/// <summary>
	/// A smaller value is drawn further in front, as the POPUP note says; the enum order plays no
	/// part, only these numbers do. A view given one of these depths keeps it regardless of when it
	/// was added.
	/// </summary>
	public static Dictionary<Depth, int> DepthParams = new Dictionary<Depth, int>() {
		{ Depth.POPUP					, 0 }		// ポップアップは最前面
		, { Depth.TRANSITION			, 199 }		// カメラが0になり、3Dが見えなくなるため、ちょっと下げる
		, { Depth.BLACK					, 500 }
		, { Depth.LOADING				, 1000 }
		, { Depth.TUTORIAL_CHARACTER	, 1500 }
		, { Depth.TUTORIAL_MESSAGE		, 2000 }
		, { Depth.WINDOW_BASE2			, 10000 }
		, { Depth.WINDOW_BASE			, 20000 }
		, { Depth.CUTIN					, 55000 }	// CUTIN
	};

	/// <summary>
	/// Names of views without a dedicated Lwf class that createView gives the combined mesh
	/// renderer; every other such view gets the draw-mesh renderer.
	/// </summary>
	static readonly HashSet<string> usingCombinedMeshRenderList = new HashSet<string>() {
		"battleParameter",
		"battleAfter",
		"battle",
		"battleStart",
		"battleCutIn.darkLord",
		"battleCutIn.lord",
		"battleCutIn.lord_alon",
		"battleCutIn.lord_davin",
		"battleCutIn.lord_didi",
		"battleCutIn.lord_fennel",
		"battleCutIn.lord_ford",
		"battleCutIn.lord_fraga",
		"battleCutIn.lord_kyzer",
		"battleCutIn.lord_lemlus",
		"battleCutIn.lord_luko",
		"battleCutIn.lord_merrill",
		"battleCutIn.lord_mighorn",
		"battleCutIn.lord_nelfy",
		"battleCutIn.lord_ryuki",
		"battleCutIn.lord_ryzac",
		"battleCutIn.lord_tsubaki",
	};

    static private ViewEngine mInstance;

    private Jalsato.Ville.Database mPresentationDB;
    private GameObject mMapRoot;

    /// <summary>
    /// Views whose load has finished, keyed by view name; only these are returned by
    /// FindPreparedView, shown, and given depths.
    /// </summary>
    private Dictionary<string, LwfIntegration> mViews;
    /// <summary>
    /// Loaded views whose names are in cacheViewNameList; RemoveView hides them instead of
    /// destroying them, and reserveView puts them back into mViews without reloading.
    /// </summary>
    private Dictionary<string, LwfIntegration> mCachingViews;
    /// <summary>
    /// Names in the order they were last reserved; updateDepth walks this list, so later additions
    /// stack in front.
    /// </summary>
    private List<string> mAddedOrderViews;
    /// <summary>
    /// Names whose load has started but not finished. While this list is non-empty showViewIfLoaded
    /// does nothing, and removing a name from it makes the arriving view get destroyed.
    /// </summary>
    private List<string> mReservedViews;
    /// <summary>
    /// The fixed depth per view name; the first depth given for a name is kept, because entries are
    /// only ever added, never replaced or removed.
    /// </summary>
    private Dictionary<string, int> mDepthMap;
    /// <summary>
    /// The UI names set by the last ChangeUI, used to decide which of them to remove on the next
    /// call.
    /// </summary>
    private string[] mCurrentUiNames;
    private string mCurrentMainView;
    /// <summary>
    /// Views queued for removal once their replacements are ready; both ChangeView and ChangeUI
    /// fill it.
    /// </summary>
    private List<string> mRemovingViews;
	private List<string> mBlockTagList = new List<string>();
	/// <summary>
	/// Stored by ShowTransitionView and run at most once by ExecTransitionCloseAction.
	/// </summary>
	private Action transitionCloseAction;

	/// <summary>
	/// Views with these names are kept after removal and reused on the next add.
	/// </summary>
	static readonly HashSet<string> cacheViewNameList = new HashSet<string>() {
		"Menu.Main.Shop.Plant",
		"Menu.Main.Shop.Decoration",
		"Menu.Main.Itembox.Plant",
        "Menu.Main.Itembox.Decoration"
	};

	/// <summary>
	/// A callback due at an absolute Time.time fixed at construction; for example, created at time
	/// 10 with delay 2 gives t = 12.
	/// </summary>
	private class DelayedAction {
		public DelayedAction(string tag, Action action, float delay) {
			this.tag = tag;
			this.action = action;
			t = Time.time + delay;
		}

		public string tag { get; private set; }
		public float t { get; private set; }
		public Action action { get; private set; }
	}

	/// <summary>
	/// Pending timed callbacks; BlockInteraction keeps at most one per tag.
	/// </summary>
	private List<DelayedAction> mDelayedActions;
    /// <summary>
    /// True while ChangeView or ChangeUI are adding views, so a showViewIfLoaded call made
    /// meanwhile, for example from the cached path in reserveView, returns early.
    /// </summary>
    private bool mPreparing;

    private ViewEngine()
    {
        mRemovingViews = new List<string>();
        mViews = new Dictionary<string, LwfIntegration>();
        mCachingViews = new Dictionary<string, LwfIntegration>();
        mReservedViews = new List<string>();
        mDepthMap = new Dictionary<string, int>();
        mAddedOrderViews = new List<string>();

        escapeActions = new Dictionary<string, Action>();
        escapeEvents = new Dictionary<string, string>();

		mDelayedActions = new List<DelayedAction>();
	}

    /// <summary>
    /// Creates the instance on first use; later calls return that same object until DestroyInstance
    /// clears it.
    /// </summary>
    public static ViewEngine GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new ViewEngine();
		}
        return mInstance;
    }

	public string CurrentMainView
	{
		get { return mCurrentMainView; }
	}

    /// <summary>
    /// Destroys every cached and live view object but leaves all dictionaries and lists holding the
    /// destroyed entries.
    /// </summary>
    public void DestroyAll()
    {
        if (mCachingViews != null)
        {
            foreach (LwfIntegration lwf in mCachingViews.Values)
            {
                destroyView(lwf);
            }
        }
        if (mViews != null)
        {
            foreach (LwfIntegration lwf in mViews.Values)
            {
                destroyView(lwf);
            }
        }
    }

    /// <summary>
    /// Clear removes all loaded views, Black included, before the singleton is dropped; the next
    /// GetInstance builds an engine with empty state.
    /// </summary>
    public static void DestroyInstance()
    {
        if (mInstance != null)
        {
            mInstance.Clear();
            mInstance = null;
        }
    }

    /// <summary>
    /// Every view created after this call receives this database in its Init; views already
    /// reserved were passed the earlier value.
    /// </summary>
    public void SetPresentationDB(Database pDB)
    {
        mPresentationDB = pDB;
    }

    /// <summary>
    /// Builds the map cover, then runs show once so that any views already loaded get their depth
    /// and visibility.
    /// </summary>
    public void Initialize()
    {
        MakeMap();

        show();
    }

    private void MakeMap()
    {
        // The map root is reached by casting MapRootObject.Instance to Component; it becomes the
        // parent of the transparent cover.
        mMapRoot = ((Component)MapRootObject.Instance).gameObject;

        // UIの下に透明なマップ表示部分を生成し、全体を覆う。
        GameObject vacant = new GameObject("Vacant");
        vacant.transform.parent = mMapRoot.transform;
        vacant.AddComponent<UnityMeshGrid>();

        // ちょっと広めに覆う。
        float minx = float.MaxValue;
        float miny = float.MaxValue;
        float maxx = float.MinValue;
        float maxy = float.MinValue;
        // i and j only take the values 0 and 80, so exactly the four grid corners (0,0), (0,80),
        // (80,0) and (80,80) are measured.
        for (int i = 0; i < 80 * 2; i += 80) {
            for (int j = 0; j < 80 * 2; j += 80) {
                Vector3 pos = GridPosition.GridCordinateToPosition(i, j, 0f);
                minx = System.Math.Min(minx, pos.x);
                miny = System.Math.Min(miny, pos.y);
                maxx = System.Math.Max(maxx, pos.x);
                maxy = System.Math.Max(maxy, pos.y);
            }
        }
        // With w and h the width and height of those corners' bounding box, the cover is placed at
        // (-w, -h) and scaled to (2w, 2h), twice the measured extent.
        vacant.transform.position = new Vector3(-(maxx - minx), -(maxy - miny), 0);
        vacant.transform.localScale = new Vector3((maxx - minx) * 2f, (maxy - miny) * 2f, 1);

        // Camera setup runs only after the cover object exists.
        MapCamera.Instance.Init (1);
    }

    /// <summary>
    /// Skips only when Common.Loading has already loaded. If it is still loading, AddView runs
    /// again but reserveView ignores the duplicate, and the LOADING depth of 1000 is recorded only
    /// if no depth was recorded for that name before.
    /// </summary>
    public void displayLoadingOnTopOfTransition()
    {
        string name = "Common.Loading";

        if (mViews.ContainsKey(name))
        {
            return;
        }

        int depth = DepthParams[Depth.LOADING];
        AddView(name, null, depth);
    }

    /// <summary>
    /// Recomputes depths, then clears pending events on every loaded view and shows all of them
    /// except Black, whose visibility is decided afterwards.
    /// </summary>
    public void show()
    {
        LwfIntegration black = null;

        updateDepth();

        foreach (LwfIntegration lwf in mViews.Values)
        {
            lwf.ClearEvent();
            if (lwf.name == "Black")
            {
                black = lwf;
            }
            else
            {
                lwf.Show();
            }
        }

        // この時点では真っ黒を表示しないで次の（準備中の）Viewを待つ
        bool shouldAppearBlack = true;
        // Black stays wanted unless the current main view is in SHOULD_NOT_APPEAR_BLACK_VIEW; in
        // that case it is wanted again only if some loaded view's name is in
        // SHOULD_APPEAR_BLACK_VIEW.
        foreach (LwfIntegration lwf in mViews.Values)
        {
            if (EdenConstants.SHOULD_NOT_APPEAR_BLACK_VIEW.Contains(mCurrentMainView))
            {
                shouldAppearBlack = false;
                if (EdenConstants.SHOULD_APPEAR_BLACK_VIEW.Contains(lwf.name))
                {
                    shouldAppearBlack = true;
                    break;
                }
            }
        }

        // Black is hidden only when it is not wanted and the device is a 4-inch Retina or an iPad;
        // on any other device it is shown even when unwanted. A Black whose movie is not loaded is
        // left untouched.
        if (black != null && black.lwf != null && black.lwf.rootMovie != null)
        {
            if (!shouldAppearBlack)
            {
                // shouldAppearBlackがfalseのときに、4インチRetina端末またはiPadの場合はBlackを出さないようにする
                if (ClientCapability.Is4inchRetina() || ClientCapability.IsiPad()) {
                    black.Hide();
                    return;
                }
            }

            black.Show();
        }
    }

    public void Clear()
    {
        clearView(false);
    }

    public void ClearView()
    {
        clearView(true);
    }

    /// <summary>
    /// Only names in mViews are removed, so views still loading finish afterwards and appear once
    /// they load; mCurrentUiNames is left unchanged.
    /// </summary>
    private void clearView(bool isRetainBlack)
    {
        // Copies the keys because RemoveView changes mViews during the loop.
        List<string> viewNames = new List<string>(mViews.Keys);
        foreach (string viewName in viewNames)
        {
            /// 暗転の削除を止める
            if (viewName == "Black" && isRetainBlack)
            {
            }
            else
            {
                RemoveView(viewName);
            }
        }

        mCurrentMainView = null;
    }

    /// <summary>
    /// Returns false while the view is still loading.
    /// </summary>
    public bool IsPrepared(string viewName)
    {
        return FindPreparedView(viewName) != null;
    }

    /// <summary>
    /// A pending back press is used up by the first TryPopEvent on any loaded view. The flag is
    /// cleared even when that view has no escape event, in which case the view's own queue is read;
    /// a view that has one gets a new EventInfo carrying that event name.
    /// </summary>
    public bool TryPopEvent(string viewName, out EventInfo ev)
    {
        ev = null;

        LwfIntegration view = FindPreparedView(viewName);
        if (view == null)
        {
            return false;
        }

        if (shouldHandleEscape)
        {
            shouldHandleEscape = false;

            if (escapeEvents.ContainsKey(viewName))
            {
                ev = new EventInfo(escapeEvents[viewName], null, null);
                return true;
            }
        }

        if (view.TryPopEvent(out ev))
        {
            return true;
        }

        return false;
    }

    public void ClearEvent(string viewName)
    {
        LwfIntegration view = FindPreparedView(viewName);
        if (view == null)
        {
            return;
        }

        view.ClearEvent();
    }

    /// <summary>
    /// escapeActions maps a UI name to a callback run directly on back press, and escapeEvents maps
    /// a UI name to an event name that TryPopEvent reports. Only the window and rune helpers write
    /// escapeActions, and each clears it first, so it holds at most one entry.
    /// </summary>
    Dictionary<string, Action> escapeActions;
    Dictionary<string, string> escapeEvents;
    
    /// <summary>
    /// Set by HandleBackButtonEvent when no escape action is registered; cleared by the next
    /// TryPopEvent on a loaded view.
    /// </summary>
    bool shouldHandleEscape;

    /// <summary>
    /// Returns false only while interaction is blocked. If an escape action is registered, it runs
    /// only when that UI is loaded and its root movie is visible, and true is returned either way;
    /// with none registered, a back press is flagged for TryPopEvent.
    /// </summary>
    public bool HandleBackButtonEvent()
    {
        if (IsInteractionBlocked)
        {
            return false;
        }

        foreach (var pair in escapeActions)
        {
            string viewName = pair.Key;
            Action a = pair.Value;

            LwfUI ui = GetUI(viewName);
            if (ui != null && ui.lwf != null && ui.lwf.rootMovie != null && ui.lwf.rootMovie.visible)
            {
                a();
            }

            return true;
        }

        shouldHandleEscape = true;

        return true;
    }

    /// <summary>
    /// True from ShowPopup until HidePopup; it allows one popup at a time and makes IsInteractive
    /// false.
    /// </summary>
    bool mPopup;

    /// <summary>
    /// A second popup is refused: a warning is logged, onFailure is called and nothing else
    /// happens. Otherwise the web view is hidden for the popup's lifetime and Popup.Window is added
    /// at depth 0, the frontmost slot.
    /// </summary>
    public void ShowPopup(
            LwfPopupWindow.WindowType   windowType = LwfPopupWindow.WindowType.L,
            LwfPopupWindow.BackgroundType   backgroundType = LwfPopupWindow.BackgroundType.NORMAL,
            LwfPopupWindow.Label        label = LwfPopupWindow.Label.SHOW,
            string      message = "An unknown error occurred.",
            string      message2 = "",
            string      message3 = "",
            string      message4 = "",
            int         value1 = 0,
            int         value2 = 0,
            int         value3 = 0,
            int         value4 = 0,
            int         level = 0,
            int         rarity = 0,
            string          openUrl = null,
            LwfPopupWindow.PrePopupDelegator    prePopup = null,
            LwfPopupWindow.PostPopupDelegator   postPopup = null,
            LwfPopupWindow.ButtonDelegator      okPopup = null,
            LwfPopupWindow.ButtonDelegator      cancelPopup = null,
            LwfPopupWindow.ButtonDelegator      onFailure = null,
            bool        keepShowing = false)
    {
        if (mPopup)
        {
            ErrorEngine.LogWarning("Already show popup : " + message);
            if (onFailure != null)
            {
                onFailure.Invoke();
            }
            return;
        }

        WebViewEngine.Instance.SetVisibility(false);

        mPopup = true;

        // オートモードのためにHidePopup()を呼ぶコールバックを仕込んでおく。
        LwfPopupWindow.PostPopupDelegator newPostPopup;
        // Unless keepShowing is set, postPopup is wrapped so HidePopup runs first, clearing mPopup
        // and restoring the web view before the caller's callback; with keepShowing, mPopup stays
        // true until HidePopup is called.
        if (keepShowing) {
            newPostPopup = postPopup;
        } else {
            newPostPopup = () => {
                HidePopup();
                if (postPopup != null) {
                    postPopup();
                }
            };
            
        }

        AddView("Popup.Window", new LwfPopupWindow.Data(
            windowType,
            backgroundType,
            label,
            message,
            message2,
            message3,
            message4,
            value1,
            value2,
            value3,
            value4,
            level,
            rarity,
            openUrl,
            prePopup,
            newPostPopup,
            okPopup,
            cancelPopup,
            keepShowing
            ), ViewEngine.DepthParams[ViewEngine.Depth.POPUP]
            );

        SoundEngine.GetInstance().PlaySE("Code.Popup");
    }

    /// <summary>
    /// Every step runs even when no popup is shown, including making the web view visible again.
    /// </summary>
    public void HidePopup()
    {
        if (LwfPopupWindow.mData != null) {
            LwfPopupWindow.mData.KeepShowing = false;
        }
        RemoveView("Popup.Window");
        mPopup = false;

        WebViewEngine.Instance.SetVisibility(true);
    }

    /// <summary>
    /// True while any tag is held, except while ErrorEngine.IsBusy, during which blocking is
    /// ignored.
    /// </summary>
    public bool IsInteractionBlocked
    {
        get
        {
            return mBlockTagList.Count > 0 && !ErrorEngine.IsBusy;
        }
    }

    public bool IsInteractive
    {
        get
        {
            return !mPopup && !IsInteractionBlocked;
        }
    }

    public bool IsInteractionBlockedBy(string tag)
    {
        return mBlockTagList.Contains(tag);
    }

    /// <summary>
    /// Blocking with a tag already held does not duplicate it. With duration &gt; 0, any pending
    /// timed unlock for the same tag is replaced, so re-blocking restarts the timer; for example,
    /// blocking "x" for 3s at time 10 and again at 11 unlocks at 14, not 13. The timed unlock
    /// removes Common.Loading only if this call showed it.
    /// </summary>
    public void BlockInteraction(string tag, bool showCommonLoading = true, float duration = 0)
    {
        if (!mBlockTagList.Contains(tag))
        {
            mBlockTagList.Add(tag);
        }

        if (showCommonLoading)
        {
            AddView("Common.Loading");
        }

		if (duration > 0) {
			DelayedAction[] actions = mDelayedActions.ToArray();
			mDelayedActions.Clear();
			for (int i = 0; i < actions.Length; ++i) {
				var a = actions[i];
				if (tag != a.tag) {
					mDelayedActions.Add(a);
				}
			}
			mDelayedActions.Add(new DelayedAction(tag, () => UnlockInteraction(tag, showCommonLoading), duration));
		}
    }

    /// <summary>
    /// Common.Loading is removed regardless of other tags, even while they still block; unknown
    /// tags are ignored.
    /// </summary>
    public void UnlockInteraction(string tag, bool removeCommonLoading = true)
    {
        if (removeCommonLoading)
        {
            RemoveView("Common.Loading");
        }

        if (mBlockTagList.Contains(tag))
        {
            mBlockTagList.Remove(tag);
        }
    }

	/// <summary>
	/// Runs every action whose due time has passed and re-queues the rest. Working on a copy lets
	/// actions such as UnlockInteraction or BlockInteraction change mDelayedActions without
	/// disturbing the loop. Nothing fires unless this method is called.
	/// </summary>
	public void UpdateDelayedActions()
    {
		if (mDelayedActions.Count > 0)
        {
			var l = mDelayedActions.ToArray();
			mDelayedActions.Clear();

			for (int i = 0; i < l.Length; ++i) {
				var a = l[i];
				if (Time.time >= a.t) {
					a.action();
				} else {
					mDelayedActions.Add(a);
				}
			}
		}
	}

    /// <summary>
    /// Drops all tags at once, but queued timed unlocks remain and still run later.
    /// </summary>
    public void AllowInteraction()
    {
        RemoveView("Common.Loading");
		mBlockTagList.Clear();
    }

	public void ExecTransitionCloseAction()
	{
		if (transitionCloseAction != null)
		{
			transitionCloseAction();
		}
		transitionCloseAction = null;
	}

	/// <summary>
	/// Does nothing and returns false only when Common.Transition has already loaded; a call made
	/// while it is still loading goes through and replaces the stored close callback. Input is
	/// blocked under the COMMON_TRANSITION tag, which this method never releases.
	/// </summary>
	public bool ShowTransitionView(Action closed = null, bool commonLoading = false)
	{
        string transitionViewName = "Common.Transition";
        //既に開いている場合は処理しない
		if (mViews.ContainsKey(transitionViewName))
		{
			return false;
		}

		BlockInteraction(EdenConstants.COMMON_TRANSITION, commonLoading);

        SoundEngine.GetInstance().PlaySE("Code.Transition1stHalf");

		transitionCloseAction = closed;

		int depth = DepthParams[Depth.TRANSITION];
        AddView(transitionViewName, null, depth);

		return true;
	}

    public void ChangeUI(string uiName, Action<object> onCreate, string escapeEvent = null, int depth = DEPTH_UNDEFINED)
    {
        ChangeUI(new string[] {uiName}, (objs) => {
            if (onCreate != null)
            {
                onCreate(objs[0]);
            }
        }, escapeEvent, depth);
    }

    public void ChangeUI(string[] uiNames, Action<object[]> onCreate, string escapeEvent = null, int depth = DEPTH_UNDEFINED)
    {
        // A previous UI is queued only if it is loaded or still loading and not already queued.
        if (mCurrentUiNames != null)
        {
            for (int i = 0, iLen = mCurrentUiNames.Length; i < iLen; ++i)
            {
                if (mRemovingViews.Contains(mCurrentUiNames[i]))
                {
                    continue;
                }

                if (mViews.ContainsKey(mCurrentUiNames[i]) || mReservedViews.Contains(mCurrentUiNames[i]))
                {
                    mRemovingViews.Add(mCurrentUiNames[i]);
                }
            }
        }

        // Example: current {A, B}, new {B, C}. A and B are queued, B is taken back off the queue
        // and kept, only C is added, and A is removed afterwards. onCreate receives controllers
        // for newly added names only, and is never called if every requested name was already
        // showing.
        mCurrentUiNames = uiNames;

        List<string> uiNamesToAdd = new List<string>();

        for (int i = 0, iLen = uiNames.Length; i < iLen; ++i)
        {
            if (!mRemovingViews.Remove(uiNames[i]))
            {
                uiNamesToAdd.Add(uiNames[i]);
            }
        }

        mPreparing = true;

        string[] uiToAdd = uiNamesToAdd.ToArray();

        for (int i = 0, iLen = uiToAdd.Length; i < iLen; ++i)
        {
            // Each AddUI callback checks every newly added name; only a callback that finds all of
            // them loaded gathers their controllers, in uiToAdd order, and calls onCreate.
            AddUI(uiToAdd[i],
                    (obj) => {
                        object[] controllers = new object[uiToAdd.Length];
                        int j = 0;
                        for (; j < uiToAdd.Length; ++j)
                        {
                            LwfIntegration view = FindPreparedView(uiToAdd[j]);
                            if (view == null)
                            {
                                break;
                            }
                            controllers[j] = ((LwfUI)view).GetController<object>();
                        }
                        if (j == uiToAdd.Length)
                        {
                            onCreate(controllers);
                        }
                    },
                    escapeEvent,
                    depth
                );
        }

        // Queued names go through RemoveUI so their escape bindings are dropped too; this also
        // removes anything ChangeView left queued.
        foreach (string uiName in mRemovingViews)
        {
            RemoveUI(uiName);
        }
        mRemovingViews.Clear();

        mPreparing = false;
        showViewIfLoaded();
    }

    /// <summary>
    /// uiName must be non-empty, since its first character is lowercased to build the path; for
    /// example, "WindowBase" becomes "Susanoo/ui/windowBase". The wrapped onCreate is passed to
    /// AddView as the view's load data.
    /// </summary>
    public void AddUI(string uiName, Action<object> onCreate, string escapeEvent = null, int depth = DEPTH_UNDEFINED)
    {
        // An escape event from an earlier call stays in place when this one passes null.
        if (escapeEvent != null)
        {
            escapeEvents[uiName] = escapeEvent;
        }

        // 先頭小文字
        char[] cs = uiName.ToCharArray();
        cs[0] = char.ToLower(cs[0]);

        string lwfPath = "Susanoo/ui/" + new string(cs);

        Action<object> action = new Action<object>((obj) =>
            {
                onCreate(obj);
                Interaction.Instance.UpdateBlack(null);
            });
        // Any negative depth is turned into DEPTH_UNDEFINED, so the view stacks by add order.
        if (depth >= 0)
        {
            AddView(uiName, action, depth, lwfPath);
        }
        else
        {
            AddView(uiName, action, DEPTH_UNDEFINED, lwfPath);
        }
        SoundEngine.GetInstance().Event(uiName);
    }

	public void AddWindowUI(string name, 
                            Action<object> onCreate, 
                            Action onWindowClose = null, 
                            Action onBack = null, 
                            bool enableBackButton = false, 
                            string titleName = null)
	{
		// Back-press binding for windowBase: with enableBackButton it is onBack as a direct
		// action, or the ON_PRESS_BACK_BUTTON event when onBack is null; without it,
		// onWindowClose, or the CLOSE_WINDOWBASE event. Any earlier escape action is discarded
		// first.
		escapeActions.Clear();

		string escapeEvent = null;
		if (enableBackButton)
		{
			if (onBack != null)
			{
				escapeActions["windowBase"] = delegate() {
					ViewEngine.GetInstance().RemoveWindowUI();
					onBack();
				};
			}
			else
			{
				escapeEvent = "ON_PRESS_BACK_BUTTON";
			}
		}
		else
		{
			if (onWindowClose != null)
			{
				escapeActions["windowBase"] = delegate() {
					ViewEngine.GetInstance().RemoveWindowUI();
					onWindowClose();
				};
			}
			else
			{
				escapeEvent = "CLOSE_WINDOWBASE";
			}
		}

		// Once the window is created, the child's events are registered on it and it is
		// initialised with the child name; the close and back handlers remove the window before
		// calling the caller's callback.
		ViewEngine.GetInstance().AddUI("windowBase",
			delegate(object c) {
				ViewEngine.GetInstance().RegisterUIEventsForWindow(name, "windowBase");
				var view = c as WindowBase;
				view.init(
					name,
					delegate(object cc) {
						onCreate(cc);
					},
					enableBackButton,
					titleName
				);

				if (onWindowClose != null) {
					view.AddEH("CLOSE_WINDOWBASE", delegate() {
						ViewEngine.GetInstance().RemoveWindowUI();
						onWindowClose();
					});
				}

				if (onBack != null) {
					view.AddEH("ON_PRESS_BACK_BUTTON", delegate() {
						ViewEngine.GetInstance().RemoveWindowUI();
						onBack();
					});
				}
			},
			escapeEvent,
			DepthParams[Depth.WINDOW_BASE]
		);
	}

	/// <summary>
	/// The slot AddWindowBasesUI last opened: true after it opened windowBase, false after
	/// windowBase2 or at the start.
	/// </summary>
	private bool isOpenedWindowBase1;
	/// <summary>
	/// Same binding rules as AddWindowUI, but for the windowBase2 slot at the WINDOW_BASE2 depth
	/// (10000, in front of windowBase at 20000) and with its own event names.
	/// </summary>
	public void AddWindowUI2(string name, 
                             Action<object> onCreate, 
                             Action onWindowClose = null, 
                             Action onBack = null, 
                             bool enableBackButton = false, 
                             string titleName = null)
	{
		escapeActions.Clear();

		string escapeEvent = null;
		if (enableBackButton)
		{
			if (onBack != null)
			{
				escapeActions["windowBase2"] = delegate() {
					ViewEngine.GetInstance().RemoveWindowUI("windowBase2");
					onBack();
				};
			}
			else
			{
				escapeEvent = "ON_PRESS_BACK_BUTTON_WindowBase2Event";
			}
		}
		else
		{
			if (onWindowClose != null)
			{
				escapeActions["windowBase2"] = delegate() {
					ViewEngine.GetInstance().RemoveWindowUI("windowBase2");
					onWindowClose();
				};
			}
			else
			{
				escapeEvent = "CLOSE_WindowBase2Event";
			}
		}

		ViewEngine.GetInstance().AddUI("windowBase2",
			delegate(object c) {
				ViewEngine.GetInstance().RegisterUIEventsForWindow(name, "windowBase2");
				var view = c as WindowBase2;
				view.init(
					name,
					delegate(object cc) {
						onCreate(cc);
					},
					enableBackButton,
					titleName
				);

				if (onWindowClose != null) {
					view.AddEH("CLOSE_WindowBase2Event", delegate() {
						ViewEngine.GetInstance().RemoveWindowUI("windowBase2");
						onWindowClose();
					});
				}

				if (onBack != null) {
					view.AddEH("ON_PRESS_BACK_BUTTON_WindowBase2Event", delegate() {
						ViewEngine.GetInstance().RemoveWindowUI("windowBase2");
						onBack();
					});
				}
			},
			escapeEvent,
			DepthParams[Depth.WINDOW_BASE2]
		);
	}

	public string GetUseWindowBaseName()
	{
		return isOpenedWindowBase1 ? "windowBase" : "windowBase2";
	}

	/// <summary>
	/// Alternates slots so the new window is requested before the old one is removed. Starting with
	/// the flag false, the window opens in windowBase, GetUseWindowBaseName then names windowBase2,
	/// which is removed, and the flag becomes true; the next call opens windowBase2, removes
	/// windowBase and sets the flag back to false. titleName is not passed on.
	/// </summary>
	public void AddWindowBasesUI(string name, 
                                 Action<object> onCreate, 
                                 Action onWindowClose = null, 
                                 Action onBack = null, 
                                 bool enableBackButton = false)
	{
		if (isOpenedWindowBase1) {
            AddWindowUI2(name, onCreate, onWindowClose, onBack, enableBackButton);
        } else {
            AddWindowUI(name, onCreate, onWindowClose, onBack, enableBackButton);
        }
		RemoveWindowUI(GetUseWindowBaseName());

		isOpenedWindowBase1 = !isOpenedWindowBase1;
	}

	/// <summary>
	/// Removes the slot the flag marks as open and flips the flag, undoing one AddWindowBasesUI.
	/// </summary>
	public void RemoveWindowBasesUI()
	{
		RemoveWindowUI(GetUseWindowBaseName());

		isOpenedWindowBase1 = !isOpenedWindowBase1;
	}

	/// <summary>
	/// Per-tab settings handed to initTabs; the LwfFileName of the current tab is also used to
	/// register events.
	/// </summary>
	public struct TabParams
	{
		public string LwfFileName;
		public Action<object> Func;
		public int badgeNum;
	}

	/// <summary>
	/// Same back-press binding as AddWindowUI, but with depth -1 the window stacks by add order,
	/// unless windowBase was added earlier with a depth, which stays recorded. tabViews must
	/// contain nowViewName, or the lookup throws once the window is created.
	/// </summary>
	public void AddWindowUITabs(Dictionary<string, TabParams> tabViews,
                                string nowViewName,
                                Action onWindowClose = null,
                                Action onBack = null,
                                bool enableBackButton = false,
                                bool enableCloseButton = true)
    {
		escapeActions.Clear();

        string escapeEvent = null;
        if (enableBackButton)
        {
            if (onBack != null)
            {
                escapeActions["windowBase"] = delegate() {
                    ViewEngine.GetInstance().RemoveWindowUI();
                    onBack();
                };
            }
            else
            {
                escapeEvent = "ON_PRESS_BACK_BUTTON";
            }
        }
        else
        {
            if (onWindowClose != null)
            {
                escapeActions["windowBase"] = delegate() {
                    ViewEngine.GetInstance().RemoveWindowUI();
                    onWindowClose();
                };
            }
            else
            {
                escapeEvent = "CLOSE_WINDOWBASE";
            }
        }

		ViewEngine.GetInstance().AddUI("windowBase",
			delegate(object c) {
				ViewEngine.GetInstance().RegisterUIEventsForWindow(tabViews[nowViewName].LwfFileName, "windowBase");
				var view = c as WindowBase;
				view.initTabs(
					tabViews,
					nowViewName,
					enableBackButton,
                    enableCloseButton
				);

				if (onWindowClose != null) {
					view.AddEH("CLOSE_WINDOWBASE", delegate() {
						ViewEngine.GetInstance().RemoveWindowUI();
						onWindowClose();
					});
				}

				if (onBack != null) {
					view.AddEH("ON_PRESS_BACK_BUTTON", delegate() {
						ViewEngine.GetInstance().RemoveWindowUI();
						onBack();
					});
				}
			},
			escapeEvent,
            -1
		);
	}

	/// <summary>
	/// The escape action is the caller's onBack, or else onClose, run as given without removing the
	/// UI; only when both are null does the BACK_RuneEquipMainEvent event serve as the escape. The
	/// close and back handlers are attached in every case.
	/// </summary>
	public void AddRuneEquipMainUI(Action onClose = null, Action onBack = null, uint lordID = 0, ulong playerRuneID = 0, string name = "runeEquipMain")
	{
		escapeActions.Clear();

		string escapeEvent = null;
		if (onBack != null)
		{
			escapeActions[name] = onBack;
		}
		else if (onClose != null)
		{
			escapeActions[name] = onClose;
		}
		else
		{
            escapeEvent = "BACK_RuneEquipMainEvent";
        }

		ViewEngine.GetInstance().AddUI(name,
			delegate(object c) {
				var view = c as RuneEquipMain;
				view.init(
                    AnimalMain.Instance.UserData.GetLordData(),
                    AnimalMain.Instance.UserData.GetRuneData(),
                    lordID,
                    playerRuneID
				);

				view.AddEH("CLOSE_RuneEquipMainEvent", delegate() {
					onClose();
				});

				view.AddEH("BACK_RuneEquipMainEvent", delegate() {
					onBack();
				});
			},
			escapeEvent,
            -1
		);
	}

	/// <summary>
	/// Passes the view name on so one callback can serve several lottery views; there is no escape
	/// binding, and depth follows add order.
	/// </summary>
	public void AddTreasureLotteryUI(Action<object, string> onCreate, string name)
	{
		ViewEngine.GetInstance().AddUI(name,
            delegate(object c) {
                onCreate(c, name);
            },
            null,
            -1
		);
	}

    public void RemoveWindowUI(string windowBase = "windowBase")
    {
        RemoveUI(windowBase);
    }

    /// <summary>
    /// The window must already be loaded; otherwise GetUI returns null and the call throws.
    /// </summary>
    public void RegisterUIEventsForWindow(string childname, string windowBase)
    {
		var ui = GetUI(windowBase);
		ui.RegisterEvents(childname);
    }

    public void RemoveUIEventsForWindow(string childname, string windowBase)
    {
		var ui = GetUI(windowBase);
		ui.RemoveEvents(childname);
    }

    /// <summary>
    /// Drops the name's escape action and escape event before removing the view, so a later back
    /// press cannot target the removed UI.
    /// </summary>
    public void RemoveUI(string uiName)
    {
        if (escapeActions.ContainsKey(uiName))
        {
            escapeActions.Remove(uiName);
        }

        if (escapeEvents.ContainsKey(uiName))
        {
            escapeEvents.Remove(uiName);
        }

        RemoveView(uiName);
    }

    public void RemoveUI(params string[] uiNames)
    {
        for (int i = 0, iLen = uiNames.Length; i < iLen; ++i)
        {
            RemoveUI(uiNames[i]);
        }
    }

    public LwfUI GetUI(string name)
    {
        return FindPreparedView(name) as LwfUI;
    }

    public LwfCommonInformation GetCommonInformation()
    {
        return FindPreparedView("Common.Information") as LwfCommonInformation;
    }

    /// <summary>
    /// Returns default(T) while the UI is not loaded.
    /// </summary>
    public T GetUIController<T>(string name)
    {
        LwfUI ui = GetUI(name);
        if (ui == null)
        {
            return default(T);
        }
        return ui.GetController<T>();
    }

    /// <summary>
    /// Asking for the current main view does nothing. The old main view is queued; on the first
    /// call that is null, which RemoveView ignores. With isRemovedDelay the queue is kept, so the
    /// old view stays until every reserved view has loaded; otherwise it is removed at once.
    /// </summary>
    public void ChangeView(string mainViewName, object pData = null, bool isRemovedDelay = false, string lwfPath = null)
    {
        if (mCurrentMainView == mainViewName)
        {
            return;
        }

        ErrorEngine.Log(string.Format("[View] {0} -> {1}", mCurrentMainView, mainViewName));

        if (!mRemovingViews.Contains(mCurrentMainView))
        {
            mRemovingViews.Add(mCurrentMainView);
        }
        mCurrentMainView = mainViewName;

        mPreparing = true;

        AddView(mCurrentMainView, pData, lwfPath: lwfPath);

        if (!isRemovedDelay)
        {
            foreach (string viewName in mRemovingViews)
            {
                RemoveView(viewName);
            }
            mRemovingViews.Clear();
        }

        mPreparing = false;
        showViewIfLoaded();

        SoundEngine.GetInstance().Event(mainViewName);
    }

    /// <summary>
    /// Unlike FindPreparedView, this also counts views still loading.
    /// </summary>
    public bool HasView(string viewName)
    {
        return mViews.ContainsKey(viewName) || mReservedViews.Contains(viewName);
    }

    /// <summary>
    /// Without lwfPath the Eden path is built; for example, "Common.Loading" gives
    /// "Eden/Lwf/Common/Loading/CommonLoading". A name that has already loaded is not reloaded, and
    /// a depth is recorded only the first time one is given for that name.
    /// </summary>
    public void AddView(string viewName, object pData = null, int depth = DEPTH_UNDEFINED, string lwfPath = null)
    {
        if (lwfPath == null)
        {
            lwfPath = getEdenLwfPath(viewName);
        }

        if (!mViews.ContainsKey(viewName))
        {
            reserveView(viewName, lwfPath, pData);
        }

        if (depth != DEPTH_UNDEFINED && !mDepthMap.ContainsKey(viewName))
        {
            mDepthMap.Add(viewName, depth);
        }
        SoundEngine.GetInstance().Event(viewName);
    }

    /// <summary>
    /// Null or empty names are ignored. Dropping the name from mReservedViews makes a load still in
    /// progress destroy its view when it arrives. A loaded cached view is only hidden unless
    /// purgeCache is set, which also evicts the cache entry and destroys it.
    /// </summary>
    public void RemoveView(string viewName, bool purgeCache = false)
    {
        if (viewName == null || viewName == string.Empty)
        {
            return;
        }
        if (viewName != "Common.Loading")
        {
            Interaction.Instance.UpdateBlack(viewName);
        }
        if (mReservedViews.Contains(viewName))
        {
            mReservedViews.Remove(viewName);
        }

        LwfIntegration lwf = null;

        if (purgeCache)
        {
            if (mCachingViews.TryGetValue(viewName, out lwf))
            {
                mCachingViews.Remove(viewName);
                destroyView(lwf);
            }
        }

        if (mViews.TryGetValue(viewName, out lwf))
        {
            mViews.Remove(viewName);
            mAddedOrderViews.Remove(viewName);
            if (!purgeCache && mCachingViews.ContainsKey(viewName))
            {
                lwf.Hide();
            }
            else
            {
                destroyView(lwf);
            }
        }
    }

    /// <summary>
    /// Reaches loaded views only; views still loading do not receive the setting.
    /// </summary>
    public void SetInteractive(bool pInteractive)
    {
        foreach (LwfIntegration lwf in mViews.Values)
        {
            lwf.SetInteractive(pInteractive);
        }
    }

    public LwfIntegration FindPreparedView(string viewName)
    {
        LwfIntegration view;
        if (mViews.TryGetValue(viewName, out view))
        {
            return view;
        }

        return null;
    }

    /// <summary>
    /// Each load callback calls this, so the last pending load triggers display, provided no
    /// ChangeView or ChangeUI is mid-update; queued removals happen just before show.
    /// </summary>
    private void showViewIfLoaded()
    {
        if (mReservedViews.Count > 0 || mPreparing)
        {
            return;
        }

        foreach (string viewName in mRemovingViews)
        {
            RemoveView(viewName);
        }
        mRemovingViews.Clear();

        show();
    }

    /// <summary>
    /// Duplicate reservations are ignored. The name moves to the end of mAddedOrderViews, so
    /// re-adding a view brings it forward in the stacking.
    /// </summary>
    private void reserveView(string viewName, string lwfPath, object pData = null)
    {
        if (mReservedViews.Contains(viewName))
        {
            return;
        }

        if (mAddedOrderViews.Contains(viewName))
        {
            mAddedOrderViews.Remove(viewName);
        }
        mAddedOrderViews.Add(viewName);

        // A cached view goes back into mViews at once, without a load. pData must be a Hashtable,
        // because it is cast and marked isCached before OnPostLoad; a null pData throws here.
        if (mCachingViews.ContainsKey(viewName))
        {
            LwfIntegration lwf = mCachingViews[viewName];
            mViews.Add(viewName, lwf);

            showViewIfLoaded();

            Hashtable pDataTable = (Hashtable)pData;
            pDataTable["isCached"] = true;
            lwf.OnPostLoad(pData);

            return;
        }

        mReservedViews.Add(viewName);
        LwfIntegration view = createView(viewName);
		// The load callback hides the view first; show makes it visible later.
		view.Init(mPresentationDB, lwfPath, pData, () => {
            view.Hide();

            if (mReservedViews.Contains(viewName))
            {
                // キャッシュ対象のViewはmCachingViewsに、全ViewをmViewsに追加。
                // ただし、このタイミングでは表示しない(showメソッドを呼ばない)。
                // 一番外側のAddView呼び出し元で表示する。
                if (cacheViewNameList.Contains(viewName))
                {
                    mCachingViews[viewName] = view;
                }
                mViews.Add(viewName, view);

                mReservedViews.Remove(viewName);
                showViewIfLoaded();
            }
            else
            {
                // renserveViewを呼んだ後に、
                // メインViewの変更、または外側から引数にbackgroundLoadで呼ばれた場合に、removeされている
                destroyView(view);
            }
        });

        // MeshCombineじゃ出来ないやり方に対応
        if (LWF.UnityRenderer.Factory.maskCamerasCount > 0)
        {
            // When mask cameras exist the draw-mesh renderer is forced, overriding any
            // combined-mesh choice made in createView.
            view.UseDrawMeshRenderer();
        }
    }

    /// <summary>
    /// Example: A, B and C added with no fixed depth get 55000, 50000 and 45000. Popup.Window
    /// (fixed 0) added next gets 0 and a view after it gets 40000, whereas windowBase (20000) would
    /// reset the running value so the next view gets 15000. Names not yet loaded are skipped and
    /// use no step.
    /// </summary>
    private void updateDepth()
    {
        int depth = BOTTOM_DEPTH;
        foreach (string viewName in mAddedOrderViews)
        {
            int pDepth = depth;
            if (mViews.ContainsKey(viewName))
            {
                if (mDepthMap.ContainsKey(viewName))
                {
                    pDepth = mDepthMap[viewName];
                }
                else
                {
                    pDepth -= VIEW_DEPTH_SPACE;
                }

                // The thirteenth unfixed view in a row would get 60000 - 13 * 5000 = -5000 and is
                // clamped to 0.
                if (pDepth < 0)
                {
                    ErrorEngine.LogWarning("AddView out of range depth={0} view={1}", depth, viewName);
                    pDepth = 0;
                }

                mViews[viewName].SetDepth(pDepth);

                // DepthParams[Depth.WINDOW_BASE]より、前面(pDepth値が小さい)ならばdepthを更新する
                if (!mDepthMap.ContainsKey(viewName) || mDepthMap[viewName] >= DepthParamsUpdateBoundary)
                {
                    depth = pDepth;
                }
            }
        }
    }

    /// <summary>
    /// For example, "Popup.Window" becomes the GameObject "PopupWindow" and looks up the type
    /// "LwfPopupWindow" by name. A found type is added and cast to LwfIntegration; otherwise a
    /// generic LwfUI is used, with its renderer chosen from usingCombinedMeshRenderList.
    /// </summary>
    private LwfIntegration createView(string viewName)
    {
        string lwfName = getClassName(viewName);

        GameObject gameObject = new GameObject(lwfName);
        System.Type cls = System.Type.GetType("Lwf" + lwfName);

        if (cls != null) {
            return (LwfIntegration)gameObject.AddComponent(cls);
        } else {
            var ui = gameObject.AddComponent<LwfUI>();

            if (usingCombinedMeshRenderList.Contains(viewName))
            {
                ui.UseCombinedMeshRenderer();
            }
            else
            {
                ui.UseDrawMeshRenderer();
            }
            return ui;
        }
    }

    /// <summary>
    /// Releases the LWF data first, then destroys the GameObject; Unity's Object.Destroy takes
    /// effect after the current update loop.
    /// </summary>
    private void destroyView(LwfIntegration lwf)
    {
        lwf.Destroy();
        UnityEngine.Object.Destroy(lwf.gameObject);
    }

    private string getClassName(string viewName)
    {
        return viewName.Replace(".", string.Empty);
    }

    /// <summary>
    /// The folder path keeps one folder per dot-separated part, and the file name is the name with
    /// its dots removed.
    /// </summary>
    private string getEdenLwfPath(string viewName)
    {
        return "Eden/Lwf/" + viewName.Replace(".", "/") + "/" + viewName.Replace(".", string.Empty);
    }
};
