/*
 * Handles touch input and menu flow for one selected object on the building map, or, when built
 * with no arguments, runs only the union screen. The main constructor registers Release,
 * LongPress, Dragging, CheckDragMap and Tap with Eden.Interaction. These callbacks write shared
 * fields such as actObjIdInView, isDragging, isPlaceable, lastPos and activeObjReverted. Update
 * steps a StateMachine whose states read those fields and pop UI events. The path runs StateStart
 * to StateCheckTarget, which builds the building menu, then to StateWaitBuilding, which sends each
 * menu event to a sub-state that ends in StateCheckTarget or StateDone. StateStart reads
 * activeMapObj, so SetActiveObject must be called before the first Update unless the instance is
 * union-only.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Jalsato.Ville;
using ViewState = Jalsato.Service.Susanoo.SusanooPlugin.ViewState;

using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.UserData;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;
using Rune = Jalsato.Service.Susanoo.UserData.Player.Rune;
using System.Linq;
using Error = Jalsato.Service.Susanoo.UserData.Data.Error;

namespace Jalsato.Service.Susanoo {

public class MapTap {
  /// <summary>
  /// Materia thresholds that GetMateriaFromMateriaMine uses to pick the collect effect: 20000 or
  /// more plays effect 2, 10000 to 19999 plays effect 1, anything lower plays effect 0.
  /// </summary>
  const int GET_MATERIA_EFFECT_VALUE_BIG = 20000;
  const int GET_MATERIA_EFFECT_VALUE_MIDDLE = 10000;

  const string UNION_LOADING = "MapTap.Response.Waiting";

  /// <summary>
  /// When true, Release, LongPress, Tap and Dragging return at once. StateWaitBuilding sets it
  /// while it handles a building menu event and clears it again at the start of every frame it
  /// runs.
  /// </summary>
  bool disableMapTap;
  /// <summary>
  /// Set only by the parameterless constructor. It sends StateStart straight to the union screen
  /// and makes StateCheckTarget and StateDone skip every map and menu operation.
  /// </summary>
  bool isUnionDisplayOnly;

  /// <summary>
  /// The selected map data object. SetActiveObject replaces it, and its state-change handler sets
  /// it to null when the object is removed.
  /// </summary>
  Jalsato.Service.Susanoo.UserData.Map.MapObject activeMapObj;
  /// <summary>
  /// Holds the object that was active before the last SetActiveObject call, or the current one once
  /// ShowSelectedEffect has recorded it. SetActiveObject uses it to detach the old handler, and
  /// ShowSelectedEffect compares it by reference to skip repeating effects.
  /// </summary>
  Jalsato.Service.Susanoo.UserData.Map.MapObject prevSelectMapObj = null;
  Jalsato.Service.Susanoo.Ui.BuildingMenu        buildingMenu;
	/// <summary>
	/// The tappable id that buildingEngine uses for the selected object. Touch handlers compare
	/// each tap result against it, and a negative tap result means nothing tappable was hit.
	/// </summary>
	int             actObjIdInView;
	BuildingEngine  buildingEngine;

	/// <summary>
	/// True from the first accepted Dragging call until the next Release. StateWaitBuilding and
	/// StateMoveBuildingMenu use it to tell an ongoing drag from a drop.
	/// </summary>
	bool isDragging;
	/// <summary>
	/// The result of the last MoveObjectToPos call, true only for NoError. A drop commits the move
	/// only while it is true, and a tap elsewhere while it is false first snaps the object back.
	/// </summary>
	bool isPlaceable;
	/// <summary>
	/// The object position minus the touch point, taken on Tap. Adding it back while dragging keeps
	/// the object at the same distance from the finger instead of jumping under it.
	/// </summary>
	Vector3 draggingOffset;
	/// <summary>
	/// The last dragged position of the object. Tap resets it to Vector3.zero, and Release treats
	/// zero as "no drag since the tap" when it checks for a double tap. StateMoveBuildingMenu
	/// converts it to the grid cell that gets saved.
	/// </summary>
	Vector3 lastPos;

	/// <summary>
	/// Set by StateDone and exposed through IsDone so the owner knows this MapTap has finished.
	/// </summary>
	bool done;
	/// <summary>
	/// Flags set by the tap handlers. StateWaitBuilding reads them to end the interaction (map,
	/// balloon, tomb) or to start the treasure lottery.
	/// </summary>
	bool isMapTapped;
	bool isBalloonTapped;
	bool isTombTapped;
	bool isTreasureBoxTapped;

	/// <summary>
	/// Cleared by StateCheckTarget before each type switch and set by TappedMateriaMine while a
	/// mine tap is being handled.
	/// </summary>
	bool isTappingMateriaMine;

	/// <summary>
	/// Set by a double tap in Release or by a confirmed cancel that removes the object.
	/// StateWaitBuilding then switches to StateCancel. Also exposed as IsCanceled.
	/// </summary>
	bool canceled;
	/// <summary>
	/// Request to rebuild the menu for the current object. Set by reverts, object switches and
	/// ReCheckTarget, and polled by several states that then return to StateCheckTarget.
	/// StateCheckTarget clears it.
	/// </summary>
	bool activeObjReverted;
	/// <summary>
	/// Chosen per object type in StateCheckTarget. Dragging moves the object only when this is
	/// true, and CheckDragMap consults it.
	/// </summary>
	bool isActiveDraggable;
	/// <summary>
	/// Starts true in StateCheckTarget. Tomb, treasure and materia balloon taps clear it so that no
	/// building menu is shown for them.
	/// </summary>
	bool showBuildingMenu;
	bool isSoldierUpgrading;
	bool isLordUpgrading;
	/// <summary>
	/// Invoked by Tap on every accepted tap. StateDone sets it to null.
	/// </summary>
	Action onTouchCallback;
	ResourceUsage resourceUsage;
	/// <summary>
	/// Dragging moves the object only while this is true. LongPress on an object sets it, and so
	/// does a Tap on the already active object. Release clears it, and the constructor seeds it
	/// from its longPress argument.
	/// </summary>
	bool allowDragging;

  /// <summary>
  /// Runs one state method per Update. States move on with SwitchTo or YieldTo, and StateDone calls
  /// Exit.
  /// </summary>
  StateMachine mStateMachine;
  /// <summary>
  /// Player id picked on the union screen. StateWaitUnion copies it from the Union state and
  /// hasTargetPlayerId tests it for nonzero.
  /// </summary>
  public ulong targetPlayerId;
  /// <summary>
  /// Lord level-up countdown values in the same units as GetLordLvUpRefreshData returns. The view
  /// refreshes only when the current value drops below the previous one.
  /// </summary>
  int lordLvUpBeforeTimeLeft;
  int lordLvUpCurrentTimeLeft;
  /// <summary>
  /// Drag start position saved by StateMoveBuildingMenu while firstCheck is true. The menu is
  /// hidden and the cursor view entered only once lastPos leaves this point.
  /// </summary>
  float FirstX;
  float FirstY;
  /// <summary>
  /// False until the drag has moved away from its start point. After that StateMoveBuildingMenu
  /// plays a sound on every grid cell change. Reset on drop and on LongPress.
  /// </summary>
  bool floatingMode = false;
  bool firstCheck = true;
  /// <summary>
  /// Position from the previous frame of a floating drag, used to detect when the integer grid cell
  /// changes.
  /// </summary>
  Vector3 lastLastPos;
  /// <summary>
  /// Last remaining production time read from user data; -1 means nothing has been read yet.
  /// StateNewTroops resyncs its local interpolation whenever the new value differs from this.
  /// </summary>
  float lastTimeRemainsToProduceCurrentSoldier = -1f;
  // Flag to play the SE for object selected only once.
  bool canPlaySelectedSound = true;

  /// <summary>
  /// Confirmation flow shared by soldier speed-up, lord recovery and skill reset. The state that
  /// created it polls it until Done.
  /// </summary>
  CrystalConsumptionAndPurchase crystalConsumptionAndPurchase;
  /// <summary>
  /// Dialog found through the messageInputDialog callback. StateRequestReinforcements reads its
  /// message and copies keyboard text into it.
  /// </summary>
  Ui.MessageInputDialog requestReinforcementDialog;
  TouchScreenKeyboard keyboardUnionRequestReinforcements;
  /// <summary>
  /// Written by the RequestReinforcements completion callback and polled by
  /// StateRequestReinforcementsWait. The error is null on success.
  /// </summary>
  bool reinforcementRequestFinished;
  string reinforcementRequestFinishedError;

  /// <summary>
  /// Phases of the rune repair window. OPEN and REOPEN create it, RUN keeps updating it, and CLOSE
  /// returns to StateCheckTarget.
  /// </summary>
  public enum RuneRepairState {
    OPEN,
    REOPEN,
    RUN,
    CLOSE,
  }
  /// <summary>
  /// These rune repair fields are public and static, so one set is shared by every MapTap instance.
  /// StateRuneRepair reads them each frame rather than keeping private copies.
  /// </summary>
  public static RuneRepairState runeRepairState;
  public static RuneRepair runeRepair;
  public static bool isRuneRepairFinished;
  public static bool runeRepairInConfirmation;
  public static CrystalConsumptionAndPurchase runeRepairCrystalConsumptionAndPurchase;
  public static Rune runeRepairInfoRune;
  /// <summary>
  /// Scroll position handed to the repair window on REOPEN. OPEN resets it to 0.
  /// </summary>
  public static float runeRepairScrollOffset;
  /// <summary>
  /// When non-null, StateRuneRepair updates this information viewer instead of the repair window.
  /// The window's close callback then leaves the state unchanged so that the window can be reopened
  /// afterwards.
  /// </summary>
  public static Information runeRepairInformation;

  int solLvUpBeforeTimeLeft;
  int solLvUpCurrentTimeLeft;

  /// <summary>
  /// Time.time at which the production countdown was last synced with user data; negative means it
  /// has never been synced.
  /// </summary>
  float progressBarSynced = -1.0f;
  /// <summary>
  /// Time.time of the first barrack interaction not yet synced; -1 means nothing is pending.
  /// SyncSoldier resets it.
  /// </summary>
  float lastUserInteraction = -1.0f;

  /// <summary>
  /// Soldier chosen in StateTrainTroops. It later becomes the id of the ResourceUsage for the
  /// level-up.
  /// </summary>
  uint selectedSoldierId;

  /// <summary>
  /// Soldiers queued in this barrack screen but not yet produced.
  /// DisplaySoldierProductionMenu(true) replaces it with an empty list, and production helpers add
  /// to it and remove from it.
  /// </summary>
  ListEx<BarrackSoldierMakeData> reservedSoldiers;

  /// <summary>
  /// Filled through an out argument inside the barrack menu's AddWindowUI callback. It is passed to
  /// every later produce, cancel and sync call.
  /// </summary>
  Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo;

  Lottery treasureLottery;

  Information itemInformation;
  /// <summary>
  /// Set while the lord detail window is open. While it is non-null, StateWaitBuilding also pops
  /// windowBase events for that window's skill info button.
  /// </summary>
  LordDetail lordDetail;

  /// <summary>
  /// Lazily created by StateWaitFinishLordLvUp and cleared whenever that flow ends, so each new
  /// entry builds a fresh dialog.
  /// </summary>
  CrystalConsumptionAndPurchase finishLordLvUpCrystalConsumptionAndPurchase;

  /// <summary>
  /// Written by the decoration removal popup callbacks and consumed by StateWaitRemoveDecoration.
  /// </summary>
  bool isConfirmationForRemovingDecorationDone;
  bool shouldRemoveDecoration;

  /// <summary>
  /// Union screen flow created lazily by StateWaitUnion and cleared when it finishes.
  /// </summary>
  Union unionState;
  /// <summary>
  /// Layer name passed to AddWindowUI for detail windows. It is set just before each call and reset
  /// to empty right after.
  /// </summary>
  string targetObjName = string.Empty;

  CrystalConsumptionAndPurchase buildingUpgradeCrystalConsumptionAndPurchase;


  /// <summary>
  /// Registers the touch handlers, starts the state machine and replays the opening touch through
  /// Tap, so draggingOffset is set before any Dragging call. allowDragging is assigned after Tap,
  /// so the longPress argument overrides whatever Tap set.
  /// </summary>
  public MapTap ( BuildingEngine engine, Vector3 positionInGrid, Action onTouch, bool longPress ) {
    
    this.buildingEngine   = engine;
    this.onTouchCallback  = onTouch;
    this.isPlaceable      = true;

    this.prevSelectMapObj = null;

    Eden.Interaction.Instance.SetCallbacks(
      Release, 
      LongPress,
      Dragging,          
      CheckDragMap,          
      null,
      Tap
    );

    initState();

    this.Tap( positionInGrid );

    this.disableMapTap = false;
    this.allowDragging = longPress;
  }

  /// <summary>
  /// Union-only instance: no touch callbacks are registered and no building engine is held. The
  /// first Update goes to StateWaitUnion.
  /// </summary>
  public MapTap () {
    this.isUnionDisplayOnly = true;

    initState();
  }

  public bool IsDone {
    get { return done; }
  }

  public bool IsCanceled {
    get { return canceled; }
  }

  /// <summary>
  /// Swaps the selection and moves the state-change subscription to the new object. When the new
  /// object is removed, the handler clears activeMapObj and hides the menu. Any other state change
  /// calls ReCheckTarget, so the menu is rebuilt on the next StateWaitBuilding frame.
  /// </summary>
  public void SetActiveObject ( Jalsato.Service.Susanoo.UserData.Map.MapObject mapObj ) {

    // Detaching here stops an object that is no longer tracked from calling back into this MapTap.
    if( this.prevSelectMapObj != null ) {
      this.prevSelectMapObj.SetOnStateChange( null );
    }

    this.prevSelectMapObj = this.activeMapObj;
    this.activeMapObj     = mapObj;

    if( this.activeMapObj != null ) {
      this.activeMapObj.SetOnStateChange(
        delegate(Jalsato.Service.Susanoo.UserData.Map.MapObject.State state) { 
          if(state == Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Removed) {
            this.activeMapObj = null;
            HideBuildingMenu();
          } else {
            ReCheckTarget();
          }
        }
      );
    }
  }

  /// <summary>
  /// Snaps a dragged object back to its saved position, then runs StateDone directly instead of
  /// through the state machine. IsDone is therefore true as soon as this returns.
  /// </summary>
  public void Cancel () {
    if ( activeMapObj != null ) {
      revertActiveObject();
    }

    StateDone();
  }

  public void Update () {
    execState();
  }

  /// <summary>
  /// Handles finger release and picks one of three cases. A release on nothing ends the
  /// interaction. A release on another object moves the selection there. A release on the same
  /// object with no drag since the tap and a valid position counts as a double tap and cancels. In
  /// every case isDragging is cleared at the end, which tells StateWaitBuilding or
  /// StateMoveBuildingMenu that the drag is over.
  /// </summary>
  void Release ( Vector3 positionInGrid ) {
		if ( TutorialEngine.Instance.IsBusy ) return;
    allowDragging = false;
    if ( disableMapTap ) return;

    // Passed by ref, so the engine may adjust positionInGrid. The result is a negative id when
    // nothing tappable is under it.
    int tappedActiveMapObj = buildingEngine.GetTappableIdByPosition( ref positionInGrid );

    int balloonTapped;
    // A tapped balloon only overrides the hit when the hit is not already the active object, so
    // the active object keeps priority over its own balloon.
    if ( tappedActiveMapObj != actObjIdInView && Map.MeshBalloon.GetMapObjectIdOfTappedBalloon(out balloonTapped) ) {
      tappedActiveMapObj = balloonTapped;
    }

    // isMapTapped makes StateWaitBuilding go to StateDone on its next frame. An object left in an
    // invalid spot is snapped back first.
    if ( !isDragging && tappedActiveMapObj < 0 ) {
      // Tap Outside
      isMapTapped = true;
      if ( buildingMenu != null ) {
        buildingMenu.hide();
      }
      if ( !isPlaceable ) {
        revertActiveObject();
      }
    }
    else if ( !isDragging && tappedActiveMapObj != actObjIdInView ) {
      // Switch to TappedObject
      if ( !isPlaceable ) {
        // Both branches leave the old object in Normal view with activeObjReverted set, so
        // StateWaitBuilding rebuilds the menu for the new selection. Only an invalid drag position
        // also moves the object back.
        revertActiveObject();
        SetActiveObject ( AnimalMain.Instance.UserData.FindById(tappedActiveMapObj) );
        actObjIdInView = tappedActiveMapObj;
      } else {
        buildingEngine.SetViewState( actObjIdInView, ViewState.Normal );
        activeObjReverted = true;
        SetActiveObject ( AnimalMain.Instance.UserData.FindById(tappedActiveMapObj) );
        actObjIdInView = tappedActiveMapObj;
      }
    }else if ( tappedActiveMapObj == actObjIdInView && lastPos==UnityEngine.Vector3.zero && isPlaceable) {
      // double clicked
      canceled = true;      
    }

    // Reached in every case, including the double tap, so a Dragging call after this release no
    // longer counts as a drag until Dragging sets it again.
    isDragging = false;
	}

  void LongPress( Vector3 positionInGrid ) {
    if ( disableMapTap ) return;

    var tappedMapId = buildingEngine.GetTappableIdByPosition( ref positionInGrid );

    int balloonTapped;
    if ( tappedMapId != actObjIdInView && Map.MeshBalloon.GetMapObjectIdOfTappedBalloon(out balloonTapped) ) {
      tappedMapId = balloonTapped;
    }

    // Tap Outside
    if ( tappedMapId < 0 ) {
      // A long press on empty map leaves the selection and allowDragging unchanged.
      return;
    }
    // A long press on any object allows dragging right away, with no prior Tap on the same object
    // needed.
    allowDragging = true;

    // Switch to TappedObject
    if ( tappedMapId != actObjIdInView ) {
      // Switching resets the floating-drag flags so StateMoveBuildingMenu measures the next drag
      // from its new start. lastPos is set to the press point, so unless that is the grid origin,
      // the following Release is not taken as a double tap.
      revertActiveObject();
      SetActiveObject ( AnimalMain.Instance.UserData.FindById(tappedMapId) );
      actObjIdInView  = tappedMapId;
      floatingMode = false;
      firstCheck = true;
      lastPos = positionInGrid;
    }
    
  }

  /// <summary>
  /// Returns false only when the active object is draggable and the touch lies on it. Every other
  /// case, including taps on other objects, returns true.
  /// </summary>
  bool CheckDragMap( Vector3 positionInGrid ) {
    if(isActiveDraggable) {
      var tappedMapId = buildingEngine.GetTappableIdByPosition( ref positionInGrid );
      if ( tappedMapId == actObjIdInView ) {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Records the touch start. The owner callback is invoked, the drag offset is computed for
  /// whatever object is under the finger, and lastPos is zeroed so Release can tell a plain tap
  /// from a drag.
  /// </summary>
  void Tap( Vector3 positionInGrid ) {
		if ( TutorialEngine.Instance.IsBusy ) return;

    if ( disableMapTap ) return;

    var tappedMapId = buildingEngine.GetTappableIdByPosition( ref positionInGrid );

    int balloonTapped;
    // A balloon belonging to another object returns before the callback and offset, and Release
    // handles it instead.
    if ( tappedMapId != actObjIdInView && Map.MeshBalloon.GetMapObjectIdOfTappedBalloon(out balloonTapped) ) {
      return;
    }

    if ( this.onTouchCallback != null ) {
      this.onTouchCallback();
    }

    if ( tappedMapId >= 0 ) {
      // Example: the object at (10,5) is touched at (11,6), so the offset is (-1,-1). A drag to
      // (14,8) then places the object at (13,7).
      draggingOffset = buildingEngine.GetPosition( tappedMapId ) - positionInGrid;
    }
    
    // Touching the already selected object is enough to allow dragging. For other objects,
    // allowDragging stays false until a LongPress.
    if ( tappedMapId == actObjIdInView) {
      allowDragging = true;  
    }
    lastPos = UnityEngine.Vector3.zero;
  }

  void Dragging( Vector3 positionInGrid ) {
		if ( TutorialEngine.Instance.IsBusy ) return;

    if ( disableMapTap ) return;


    // Drags only when a Tap or LongPress allowed it and the object type is draggable. Otherwise
    // the call has no effect and isDragging stays false.
    if ( allowDragging && isActiveDraggable ) {
      isDragging = true;

      var posInView   = positionInGrid + draggingOffset;
      // Only the view is moved here. The user data position changes only when
      // StateMoveBuildingMenu commits a drop.
      int errorResult = buildingEngine.MoveObjectToPos( actObjIdInView, posInView.x, posInView.y );

      // Any error code other than NoError marks the spot invalid. A drop on an invalid spot only
      // plays an error sound, and a tap elsewhere snaps the object back.
      isPlaceable = ( errorResult == (int)Data.Error.NoError );
      lastPos = posInView;
    }
  }

  /// <summary>
  /// Moves the view object back to the position stored in activeMapObj and restores Normal view. It
  /// reads activeMapObj, so that must be non-null. It also sets activeObjReverted so the waiting
  /// state rebuilds the menu.
  /// </summary>
  void revertActiveObject () {
    var position = new Vector3 ( activeMapObj.x, activeMapObj.y, 0 );
    buildingEngine.MoveObject( actObjIdInView, ref position );
    buildingEngine.SetViewState( actObjIdInView, ViewState.Normal );
    activeObjReverted = true;
    isPlaceable = true;
  }

  public void HideBuildingMenu() {
    if(this.buildingMenu != null) {
      this.buildingMenu.hide();
    }
  }

  /// <summary>
  /// Used as the close callback of most windows opened from the menu. It raises the rebuild flag
  /// only while a building menu exists, and the polling state then returns to StateCheckTarget.
  /// </summary>
  public void ReCheckTarget() {
    if(this.buildingMenu != null) {
      activeObjReverted = true;
    }
  }

  /// <summary>
  /// StateStart is spawned as the first state and first runs on the next Update, after the
  /// constructor has finished.
  /// </summary>
  void initState() {
    mStateMachine = new StateMachine("MapTap");
    mStateMachine.Spawn(this.StateStart);
  }

  void execState() {
    mStateMachine.Exec();
  }

  /// <summary>
  /// Goes straight back to StateCheckTarget and rebuilds the menu. StateCollect, StateConfirmBoost
  /// and StateInfo below do the same.
  /// </summary>
  void StateBoost() {
    mStateMachine.SwitchTo(this.StateCheckTarget);
  }

  /// <summary>
  /// Hides the menu, then finishes through StateDone, which also resets the view state and removes
  /// the menu UI.
  /// </summary>
  void StateCancel() {
    if(this.buildingMenu != null) {
      this.buildingMenu.hide();
    }

    mStateMachine.SwitchTo(this.StateDone);
  }

  /// <summary>
  /// Lord selection window loop. If the window was closed (close callback ReCheckTarget), the state
  /// returns to the menu. Otherwise windowBase events are popped until one maps to a lord id. A
  /// select event changes the active lord. An info event closes the list and opens the lord
  /// information viewer. Events that map to no id are dropped.
  /// </summary>
  void StateChangeLord() {
    if(activeObjReverted) {
      mStateMachine.SwitchTo(this.StateCheckTarget);
      activeObjReverted = false;
      return;
    }

    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {

      uint lordId = 0;
      uint lordInfoId = 0;
      // Both tables map the same name suffix to the same id. Only one of lordId and lordInfoId is
      // nonzero for any event.
      switch(eventInfo.Name) {
        case "ON_SELECT_LORD_ALON":    lordId = 608000; break;
        case "ON_SELECT_LORD_DAVIN":    lordId = 607000; break;
        case "ON_SELECT_LORD_DIDI":    lordId = 606000; break;
        case "ON_SELECT_LORD_FENNEL":    lordId = 600000; break;
        case "ON_SELECT_LORD_FORD":    lordId = 609000; break;
        case "ON_SELECT_LORD_FRAGA":    lordId = 602000; break;
        case "ON_SELECT_LORD_KYZER":    lordId = 605000; break;
        case "ON_SELECT_LORD_LEMLUS":    lordId = 601000; break;
        case "ON_SELECT_LORD_LUKO":    lordId = 604000; break;
        case "ON_SELECT_LORD_MERRILL":    lordId = 612000; break;
        case "ON_SELECT_LORD_MIGHORN":    lordId = 613000; break;
        case "ON_SELECT_LORD_NELFY":   lordId = 603000; break;
        case "ON_SELECT_LORD_RYUKI":    lordId = 611000; break;
        case "ON_SELECT_LORD_RYZAC":    lordId = 610000; break;
        case "ON_SELECT_LORD_TSUBAKI":    lordId = 614000; break;

        case "ON_PRESS_INFO_LORD_ALON":    lordInfoId = 608000; break;
        case "ON_PRESS_INFO_LORD_DAVIN":    lordInfoId = 607000; break;
        case "ON_PRESS_INFO_LORD_DIDI":    lordInfoId = 606000; break;
        case "ON_PRESS_INFO_LORD_FENNEL":    lordInfoId = 600000; break;
        case "ON_PRESS_INFO_LORD_FORD":    lordInfoId = 609000; break;
        case "ON_PRESS_INFO_LORD_FRAGA":    lordInfoId = 602000; break;
        case "ON_PRESS_INFO_LORD_KYZER":    lordInfoId = 605000; break;
        case "ON_PRESS_INFO_LORD_LEMLUS":    lordInfoId = 601000; break;
        case "ON_PRESS_INFO_LORD_LUKO":    lordInfoId = 604000; break;
        case "ON_PRESS_INFO_LORD_MERRILL":    lordInfoId = 612000; break;
        case "ON_PRESS_INFO_LORD_MIGHORN":    lordInfoId = 613000; break;
        case "ON_PRESS_INFO_LORD_NELFY":    lordInfoId = 603000; break;
        case "ON_PRESS_INFO_LORD_RYUKI":    lordInfoId = 611000; break;
        case "ON_PRESS_INFO_LORD_RYZAC":    lordInfoId = 610000; break;
        case "ON_PRESS_INFO_LORD_TSUBAKI":   lordInfoId = 614000; break;
        default: break;
      }

      if(lordId != 0) {
        var mapData = AnimalMain.Instance.UserData;
        // Assigns the chosen lord to the active object in user data. The list window is then
        // removed and the menu rebuilt, so the new lord shows up in it.
        mapData.ChangeActiveLord(activeMapObj, lordId);

        ViewEngine.GetInstance().RemoveUI("windowBase");
        mStateMachine.SwitchTo(this.StateCheckTarget);
        return;
      }
      else if(lordInfoId != 0) {
        ViewEngine.GetInstance().RemoveUI("windowBase");

        // The viewer's close callback is ReCheckTarget. StateLordDetailFromChangeLord reopens the
        // lord list unless the viewer was closed with its close button.
        itemInformation = new Information();
        itemInformation.SetStartViewing(Information.StartViewing.LordInformation, this.ReCheckTarget, delegate(){}, new object[] { lordInfoId });
        mStateMachine.SwitchTo(this.StateLordDetailFromChangeLord);
        return;
      }
    }
  }

  /// <summary>
  /// Rebuilds the menu for activeMapObj. It plays the tap sound, resets per-tap flags, picks a
  /// suffix for the menu layout name, sets draggability and special tap actions by object type, and
  /// shows or refreshes the building menu. Unlisted object types end the interaction. Tomb,
  /// treasure and materia balloon taps suppress the menu, so StateWaitBuilding ends or branches on
  /// its next frame.
  /// </summary>
  void StateCheckTarget () 
  {
    // Union-only instances have no map object, so they finish here.
    if(isUnionDisplayOnly) {
      mStateMachine.YieldTo(this.StateDone);
      return;
    }

    SoundEngine.GetInstance().PlaySE("Basic.Tap");
    showBuildingMenu = true;
    isBalloonTapped = false;
    isTombTapped = false;
    isTreasureBoxTapped = false;

    var masterData = MasterFieldObject.Get(activeMapObj.master_field_object_id);

    string targetId = string.Empty;
    // For these two object ids the layout name gets a suffix derived from the lord list. "0" means
    // there is no usable lord, "1" means an unlocked lord is still unselected, and "2" means an
    // unlocked selected lord that is not on another square. Once "2" is set, a later unselected
    // lord cannot turn it back into "1".
    if(activeMapObj.master_field_object_id == 107000 || activeMapObj.master_field_object_id == 116000) {
      ListEx<LordSelectData> lord = AnimalMain.Instance.UserData.GetLordsInfo(activeMapObj);
      targetId = "0";
      if(lord.Count > 0) {
        int numberOfSummonableLords = 0;
        for(int i = 0; i < lord.Count; i++) {
          LordSelectData data = lord[i];
          if(data.IsLocked) {
            continue;
          }

          if(!data.IsSelected) {
            if(targetId != "2") {
              targetId = "1";
            }
            numberOfSummonableLords++;
          } else if(!data.IsOtherLordSquare) {
            targetId = "2";
          }
        }

        // Example: one locked lord, one unselected and one selected here, with the lord recovering (Repairing).
        // The count is 1 and the target is "2", so the suffix becomes empty.
        if(numberOfSummonableLords > 0 && targetId == "2" && activeMapObj.state == MapObject.State.Repairing) {
          targetId = string.Empty;
        }
      }
    }

    // Cleared before the switch, so TappedMateriaMine always takes its first branch when called
    // from here.
    isTappingMateriaMine = false;
    switch (masterData.Type) {

    case MasterFieldObject.ObjectType.GENERAL_FACILITY:
      // A destroyed union flag cannot be dragged. Other general facilities can.
      isActiveDraggable = activeMapObj.IsDestroyedUnionFlag() ? false : true;

      isTappingMateriaMine = false;
      ShowSelectedEffect();
      break;
    case MasterFieldObject.ObjectType.FENCE_FACILITY:
      isActiveDraggable = true;

      isTappingMateriaMine = false;
      ShowSelectedEffect();
      break;

    case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
      isActiveDraggable = true;

      // Only this resource id goes through the mine balloon logic. Other resource facilities just
      // show the selection effect.
      if ( masterData.Id == 103000 ) {
        TappedMateriaMine();
      } else {
        isTappingMateriaMine = false;
        ShowSelectedEffect();
      }
      break;

    case MasterFieldObject.ObjectType.TRAP:
      isActiveDraggable = true;
      
      isTappingMateriaMine = false;
      ShowSelectedEffect();
      break;

    case MasterFieldObject.ObjectType.ARTILLERY:
      isActiveDraggable = true;
      
      isTappingMateriaMine = false;
      ShowSelectedEffect();
      break;

    case MasterFieldObject.ObjectType.DECORATION_OBJECT:
      isActiveDraggable = true;
      
      isTappingMateriaMine = false;
      ShowSelectedEffect();
      break;
      
    case MasterFieldObject.ObjectType.NATURE_OBJECT:
      // Nature objects stay in place, but they still get a menu, with removal cost computed in
      // ShowBuildingMenu.
      isActiveDraggable = false;

      isTappingMateriaMine = false;
      ShowSelectedEffect();
      break;

    case MasterFieldObject.ObjectType.TOMB_OBJECT:
      // Tomb and treasure handlers clear showBuildingMenu, so no menu appears and
      // StateWaitBuilding acts on the flags they set.
      TappedTomb();
      isActiveDraggable = false;
      isTappingMateriaMine = false;
      break;

    case MasterFieldObject.ObjectType.TREASURE_OBJECT:
      TappedTreasureBox();
      isActiveDraggable = false;
      isTappingMateriaMine = false;
      break;

    // Object types not listed above get no menu and end the interaction.
    default:
      mStateMachine.YieldTo(this.StateDone);
      return;
    }

    // Cleared here so that a revert flagged before this rebuild does not trigger another rebuild
    // on the next frame.
    activeObjReverted = false;
    if ( showBuildingMenu ) {
      ShowBuildingMenu( MasterText.GetText( masterData.Name ), masterData.NameLwf + targetId, masterData.Type );
    }

    // Opens the union tip dialog for these two object ids each time they are selected.
    if(activeMapObj.master_field_object_id == 110000 || activeMapObj.master_field_object_id == 164000) {
      AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(Jalsato.Service.Susanoo.UserData.Tutorial.Dialog.Union, null);
    }

    mStateMachine.SwitchTo (this.StateWaitBuilding);
  }

	/// <summary>
	/// Gathers the numbers the menu shows, then creates the menu once or refreshes it. Objects
	/// under construction show a finish-now crystal cost. Nature objects show a removal cost. Traps
	/// show a restore-all cost and a single-trap price. Other non-decoration objects show the next
	/// upgrade's materia cost, replaced by a repair cost for a destroyed union flag, plus a
	/// finish-now cost for busy lord squares.
	/// </summary>
	void ShowBuildingMenu ( string name, string nameLwf, MasterFieldObject.ObjectType type ) {
    int gems = 0;
    int materia = 0;
    int price = 0;
    bool isAnyTrapDestroyed = false;
    bool isMaxLevel = false;
    bool isLordRecovering = false;
    bool isJoinedUnion = false;

    MapObject.State state;
    int lap;
    int limitDate;

    var mapData = AnimalMain.Instance.UserData;
    // Reads the building state from user data rather than from activeMapObj.state. Only the lord
    // square check further down uses the field on the object.
    mapData.GetBuildingState( activeMapObj.id, out state, out lap, out limitDate );

    bool isUnderConstruction =
    (state == MapObject.State.Building || state == MapObject.State.Upgrading || state == MapObject.State.Removing);
    if ( isUnderConstruction ) {
      gems = (int)mapData.GetFinishNowCrystalAmount( activeMapObj.id );
    }
    else if(type == MasterFieldObject.ObjectType.NATURE_OBJECT) {
      uint daysLeft;
      uint cost;
      MasterFieldObjectLevelUpgrade.Type resource;
      mapData.CanRemoveNatureObject ( activeMapObj, out daysLeft, out cost, out resource );
      materia = (int)cost;
    }
    else if(type == MasterFieldObject.ObjectType.TRAP) {
      uint price0;
      uint materia0;
      MasterFieldObjectLevelUpgrade.Type resource;
      // isAnyTrapDestroyed is true for every result except NoDevastatedTrapFound. materia is the
      // restore-all cost in either case.
      var error = mapData.CanRestoreAllTraps ( out price0, out materia0, out resource ) ;
      isAnyTrapDestroyed = !(error == Error.NoDevastatedTrapFound);
      materia = (int)materia0;
        
      if ( activeMapObj.devastated ) {
        uint price2;
        uint materia2;
        // The out arguments arrive as (materia, price), and only the price is used, for the
        // selected devastated trap.
        mapData.CanRestoreTrap( activeMapObj.id, out materia2, out price2, out resource );
        price = (int)price2;
      }
    }
    else if(type != MasterFieldObject.ObjectType.DECORATION_OBJECT) {
      isMaxLevel = mapData.IsMaximumLevel ( activeMapObj.id );

      // The upgrade key is the master id plus the next level. Example: id 104000 at level 2 reads
      // row 104003. A missing row, as at max level, shows 0 materia.
      MasterFieldObjectLevelUpgrade.Element upgradeMaster
        = MasterFieldObjectLevelUpgrade.Get( activeMapObj.master_field_object_id + activeMapObj.field_object_level + 1);
      if ( upgradeMaster == null ) {
        materia = 0;
      } else {
        materia = (int)upgradeMaster.ResourceQuantity;
      }

      if(activeMapObj.IsDestroyedUnionFlag() == true) {
        uint gems2, materia2;
        MasterFieldObjectLevelUpgrade.Type resource;
        mapData.CanRepairUnionFlag ( activeMapObj, out gems2, out materia2, out resource );
        materia = (int)materia2;
      }

      if(activeMapObj.IsLordSquare() == true ) {
        // For lord squares in any busy state, the gems value comes from CanFinishNow, overriding
        // what the construction check gave.
        if( (activeMapObj.state == MapObject.State.Upgrading) || (activeMapObj.state == MapObject.State.Removing) ||
        (activeMapObj.state == MapObject.State.Building) || (activeMapObj.state == MapObject.State.Repairing) ) {
          uint materia3, gems3;
          mapData.CanFinishNow( activeMapObj, out materia3, out gems3 );
          gems = (int)gems3;
        }
      }
    }

    isLordRecovering = (activeMapObj.master_field_object_id == 107000) && (state == MapObject.State.Repairing);
    isJoinedUnion = mapData.PlayerHasJoinedUnion();

		if ( buildingMenu == null ) {
			// The init callback stores the controller in buildingMenu and fills it. Until it runs,
			// buildingMenu stays null, and HideBuildingMenu, ReCheckTarget and later rebuilds
			// treat the menu as absent.
			ViewEngine.GetInstance().AddUI ( "buildingMenu", delegate ( object uiController ) {
				buildingMenu = uiController as Jalsato.Service.Susanoo.Ui.BuildingMenu;
				buildingMenu.init (
          nameLwf,
          name,
          activeMapObj.id,
          activeMapObj.field_object_level,
          isUnderConstruction,
          isMaxLevel,
          isAnyTrapDestroyed,
          materia,
          gems,
          price,
          isLordRecovering,
          isJoinedUnion
        );
			}, null, -1 );
			buildingEngine.SetViewState( actObjIdInView, ViewState.Selected );   
		}
		else {
			// During a drag or with the object on an invalid spot, the menu is hidden instead of
			// refreshed, and the Selected view is not applied.
			if ( !isDragging && isPlaceable ) {
        buildingMenu.setVisible(true);
				buildingMenu.reshow(
          nameLwf,
          name,
          activeMapObj.id,
          activeMapObj.field_object_level,
          isUnderConstruction,
          isMaxLevel,
          isAnyTrapDestroyed,
          materia,
          gems,
          price,
          isLordRecovering,
          isJoinedUnion
        );
        buildingEngine.SetViewState( actObjIdInView, ViewState.Selected );   
      }
      else {
        buildingMenu.hide();
      }
		}
	}

  /// <summary>
  /// Removes the tombs through user data and plays a destroy effect on each returned tomb. Example
  /// with tombCount 3: the tombs at index 0 and 1 show materiaValue and index 2 shows
  /// materiaValueMax. Tombs at index 3 or later only get the destroy effect. isTombTapped then ends
  /// the interaction.
  /// </summary>
  void TappedTomb() {
    showBuildingMenu = false;
    isTombTapped      = true;

    List<MapObject> tombList;
    int tombCount;
    uint materiaValue;
    uint materiaValueMax;
    var mapData = AnimalMain.Instance.UserData;
    mapData.RemoveTombs( out tombList, out tombCount, out materiaValue, out materiaValueMax );
    int removeTombIdx = 0;

    foreach(var tomb in tombList) {
      buildingEngine.mapEffectPlayer.Play( 10, Map.MapEffectForUI.Mode.EndDestroy, tomb );

      if(removeTombIdx == tombCount - 1) {
        buildingEngine.mapEffectPlayer.PlayGetResource( false, materiaValueMax, tomb );
      }
      else if(removeTombIdx < tombCount) {
        buildingEngine.mapEffectPlayer.PlayGetResource( false, materiaValue, tomb );
      }

      ++removeTombIdx;
    }
  }

  void TappedTreasureBox() {
    showBuildingMenu = false;

    // isTreasureBoxTapped is set only when this callback runs. StateWaitBuilding starts the
    // lottery on the first frame after that.
    var treasureBoxList = AnimalMain.Instance.UserData.TapTreasureBox( delegate() {
      isTreasureBoxTapped = true;
    });

    foreach(var treasureBox in treasureBoxList) {
      buildingEngine.mapEffectPlayer.Play( 10, Map.MapEffectForUI.Mode.EndDestroy, treasureBox );
    }
  }
  
  /// <summary>
  /// Collects from the mine's balloon when one is shown, the mine is not marked as tapped-full and
  /// there is a nonzero amount to collect. The object then becomes non-draggable, no menu is shown
  /// and the balloon flag ends the interaction. In every other case the selection effect is shown
  /// instead.
  /// </summary>
  void TappedMateriaMine() { 
    if (!isTappingMateriaMine) {
      isTappingMateriaMine = true;

      var mapData = AnimalMain.Instance.UserData;

      // Count > 0 balloon(&produce)
      if( mapData.AppearBalloon( activeMapObj.id ) && !mapData.IsTappedFullMateriaMine( activeMapObj.id ) ) {
        // Materia collecting process.
        uint collectMateria;
        uint storageMateria;
        // Only collectMateria is checked. A zero amount falls through to the selection effect.
        mapData.GetMateriaInfo( activeMapObj.id, out collectMateria, out storageMateria );

        if ( collectMateria != 0 ) {
          // Materiaballoon execution 
          isActiveDraggable   = false;
          showBuildingMenu = false;
          isBalloonTapped = true;

          // When storage is full, the mine is marked so the balloon check above rejects it next
          // time, and a red toast is shown instead of collecting.
          if ( mapData.IsMateriaStorageFull() ) {
            mapData.TappedFullMateriaMine( activeMapObj.id );

            Toast.SharedInstance().PopupMessage(
              MasterText.GetText( 50000009u ),
              Color.red
            );
          } else {
            this.GetMateriaFromMateriaMine();
          }
  
          // return so as not to showSelectedEffect
          return;

        }
      }

      // Selected object effect displayed.
      ShowSelectedEffect();
    }
    else {
      // Selected object effect displayed.
      ShowSelectedEffect();
    }
  }

  /// <summary>
  /// Collects the building's materia and plays an effect sized by the amount, then the resource
  /// pop-up and a sound. Example: 15000 picks effect 1. A result of 0 plays nothing.
  /// </summary>
  void GetMateriaFromMateriaMine() {
    uint materiaValue = AnimalMain.Instance.UserData.GetMateriaFromResourceBuilding( activeMapObj );

    if ( materiaValue > 0 ) {
      int effectID = 0;
      if ( materiaValue >= GET_MATERIA_EFFECT_VALUE_BIG ) {
        effectID = 2;
      }else if ( materiaValue >= GET_MATERIA_EFFECT_VALUE_MIDDLE ) {
        effectID = 1;
      }

      buildingEngine.mapEffectPlayer.Play( effectID, Map.MapEffectForUI.Mode.EndDestroy, activeMapObj );

      buildingEngine.mapEffectPlayer.PlayGetResource(
          false, 
          materiaValue,
          activeMapObj
      );

      SusanooSoundEngine.GetInstance().Play(2013002);
    }
  } 

  /// <summary>
  /// Plays the selection effect and sound once per newly selected object. Reselecting the same
  /// instance returns early, so rebuilds after menu actions do not replay it. Objects with the
  /// Plant attribute get the leaf effect and all others the stone effect.
  /// </summary>
  void ShowSelectedEffect () {
    if( ReferenceEquals(activeMapObj,prevSelectMapObj) ) {
      // Do not(light) if same object is selected!
      return;
    }
    
    this.prevSelectMapObj = activeMapObj;
    var masterData        = MasterFieldObject.Get( activeMapObj.master_field_object_id );
    if ( masterData == null ) {
      ErrorEngine.LogError( "No master. ID = " + activeMapObj.master_field_object_id );
      return;
    }
    if ( (masterData.Attribute & MasterFieldObject.Attribute.Plant) != 0 ) {
      ShowLeafEffect();
    } else {
      ShowStoneEffect();
    }
    // StateMoveBuildingMenu clears this flag after a move. The next selection effect that gets
    // this far skips the sound once, and the flag is then set again.
    if ( canPlaySelectedSound ) {
      SoundUtil.PlayObjectSelectSound( activeMapObj );
    }
    canPlaySelectedSound = true;
  }

  void ShowLeafEffect () {
    buildingEngine.mapEffectPlayer.Play( 6, Map.MapEffectForUI.Mode.EndDestroy, this.activeMapObj );
  }

  void ShowStoneEffect () {
    buildingEngine.mapEffectPlayer.Play( 7, Map.MapEffectForUI.Mode.EndDestroy, this.activeMapObj );
  }

  void StateCollect () {
    mStateMachine.SwitchTo (this.StateCheckTarget);
  }

  void StateConfirmBoost() {
    mStateMachine.SwitchTo(this.StateCheckTarget);
  }

  /// <summary>
  /// Waits on the union flag repair detail window. A close goes back to the menu. The upgrade
  /// button starts a ResourceUsage flow with the RepairUnionFlag type.
  /// </summary>
  void StateDestroyedUnionFlagRepair () {
    if(activeObjReverted) {
      mStateMachine.SwitchTo(this.StateCheckTarget);
      activeObjReverted = false;
      return;
    }

    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {
      switch(eventInfo.Name) {
        case "ON_UPGRADE_BUILDINGDETAIL":
          {
            // The ResourceUsage gets the master id and the map object.
            // StateUseResourcesForDestroyedUnionFlagRepair ends the whole interaction once it is
            // done or canceled.
            resourceUsage = new ResourceUsage( this.activeMapObj.master_field_object_id, ResourceUsage.ResourceUsageType.RepairUnionFlag, true, this.activeMapObj );
            mStateMachine.SwitchTo(this.StateUseResourcesForDestroyedUnionFlagRepair);
          }
          break;
      }
    }
  }

  /// <summary>
  /// True once the union screen returned a player. The owner can read targetPlayerId after IsDone.
  /// </summary>
  public bool hasTargetPlayerId() {
    return (this.targetPlayerId != 0);
  }
  
  /// <summary>
  /// Final state. It sets done and, in map mode, restores Normal view, removes the building menu
  /// and detaches every touch callback, so later touches no longer reach this instance. Exit stops
  /// further states.
  /// </summary>
  void StateDone() {
    done = true;
    if(!isUnionDisplayOnly) {
      buildingEngine.SetViewState( actObjIdInView, ViewState.Normal );
      ViewEngine.GetInstance().RemoveUI("buildingMenu");
      onTouchCallback = null;
      Eden.Interaction.Instance.ClearCallbacks();
    }
    mStateMachine.Exit ();
  }

  void StateInfo () {
    mStateMachine.SwitchTo (this.StateCheckTarget);
  }

  /// <summary>
  /// Polls the lord information viewer. A finish by any means other than the close button reopens
  /// skill edit, and the state always returns to the skill loop.
  /// </summary>
  void StateLordDetail() {
    itemInformation.Update();
    if(itemInformation.IsDone) {
      if(!itemInformation.TappedClose) {
        ViewEngine.GetInstance().RemoveUI("windowBase");
        this.DisplaySkillEdit();
      }

      mStateMachine.SwitchTo(this.StateLordSkillLevelUp);
    }
  }

  /// <summary>
  /// Same as StateLordDetail, but it reopens the lord list and returns to StateChangeLord.
  /// </summary>
  void StateLordDetailFromChangeLord() {
    itemInformation.Update();
    if(itemInformation.IsDone) {
      if(!itemInformation.TappedClose) {
        ViewEngine.GetInstance().RemoveUI("windowBase");
        this.ShowLordChangeWindow();
      }

      mStateMachine.SwitchTo(this.StateChangeLord);
    }
  }
  
  /// <summary>
  /// Lord level-up window loop. Close, crystal finish and normal level-up events each leave the
  /// state. While an upgrade runs, the remaining time is polled every frame, the view refreshes on
  /// each drop, and RefreshLordLevelup reloads everything once the time reaches zero.
  /// </summary>
  void StateLordLevelUp () 
  {
    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {

      switch(eventInfo.Name) {
        case "CLOSE_WINDOWBASE":
          ViewEngine.GetInstance().RemoveUI("windowBase");
          mStateMachine.SwitchTo(this.StateCheckTarget);
          return;

        case "ON_PRESS_USE_CRYSTAL_BUTTON_LordLevelUpEvent":
          mStateMachine.SwitchTo(this.StateWaitFinishLordLvUp);
          return;

        case "ON_PRESS_LEVELUP_BUTTON_LordLevelUpEvent":
          resourceUsage = new ResourceUsage( (uint)this.activeMapObj.id, ResourceUsage.ResourceUsageType.LordLevelUp, false, this.activeMapObj );
          mStateMachine.SwitchTo(this.StateUseResourcesForLordLvUp);
          return;
      }
    }

    if( isLordUpgrading )
    {
      var mapData = AnimalMain.Instance.UserData;
      uint materiaRequired;
      bool canLevelUp;
      // The out values overwrite lordLvUpCurrentTimeLeft directly.
      mapData.GetLordLvUpRefreshData( activeMapObj, out lordLvUpCurrentTimeLeft, out materiaRequired, out canLevelUp );

      // Example: the previous value is 0 and the current is 300, so there is no refresh and 300 is
      // stored. The next frame reads 299 < 300 and refreshes the view.
      if( lordLvUpCurrentTimeLeft < lordLvUpBeforeTimeLeft ){
        var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
        if(windowUiController == null) {
          return;
        }
        var lordLvUpRef = windowUiController.View<LordLevelUp>();
        if(lordLvUpRef == null) {
          return;
        }
        lordLvUpRef.RefreshView( lordLvUpCurrentTimeLeft, (int)materiaRequired, canLevelUp);     
      }

      // Once the time is zero or less, RefreshLordLevelup re-reads isLordUpgrading, which normally
      // ends this polling.
      if( lordLvUpCurrentTimeLeft > 0 ) {
        lordLvUpBeforeTimeLeft = lordLvUpCurrentTimeLeft;
      }else {
        this.RefreshLordLevelup();
      }
    }
  }

  /// <summary>
  /// Reloads lord level-up data and redraws the open window in its upgrading or idle layout. It
  /// returns quietly if the window or view is not open, but isLordUpgrading is still updated.
  /// </summary>
  public void RefreshLordLevelup() {    
    // Get latest data
    var mapData = AnimalMain.Instance.UserData;

    LordLevelUpData lordLevelupData;
    bool canUpgrade;    
    this.isLordUpgrading = mapData.GetLordLevelUpData( activeMapObj, out lordLevelupData, out canUpgrade );

    var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
    if(windowUiController == null) {
      return;
    }
    var lordLvUpRef = windowUiController.View<LordLevelUp>();
    if(lordLvUpRef == null) {
      return;
    }

    if ( this.isLordUpgrading ) {
      //View is "lord Upgrading".    
      lordLvUpRef.initAfter ( lordLevelupData );
    }
    else {
      //View is "After upgrading"
      lordLvUpRef.initBefore ( lordLevelupData, canUpgrade );
    }
  }

  public void FinishLordLevelUp() {
    // Finish
    var mapData = AnimalMain.Instance.UserData;
    // Completes the running lord upgrade at once and then redraws.
    mapData.FinishNow( this.activeMapObj );

    // Update UI
    this.RefreshLordLevelup();    
  }

  /// <summary>
  /// Skill edit window loop. The info buttons open an Information viewer that later returns here,
  /// reset asks for crystal confirmation, and skill effect buttons apply one effect immediately. A
  /// close (activeObjReverted set by DisplaySkillEdit's close callback) returns to the menu.
  /// </summary>
  void StateLordSkillLevelUp () {
    if(activeObjReverted) {
      mStateMachine.SwitchTo (this.StateCheckTarget);
      activeObjReverted = false;
      return;
    }

    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {

      switch(eventInfo.Name) {

        case "PRESS_INFO_LORD_SkillEditEvent":
          {
            ViewEngine.GetInstance().RemoveUI("windowBase");
            this.itemInformation = new Information();
            itemInformation.SetStartViewing(Information.StartViewing.LordInformation, this.ReCheckTarget, delegate(){}, new object[] { activeMapObj.lord_master_field_object_id });
            mStateMachine.SwitchTo(this.StateLordDetail);
          }
          return;

        case "PRESS_INFO_SKILL_SkillEditEvent":
          {
            ViewEngine.GetInstance().RemoveUI("windowBase");
            this.itemInformation = new Information();
            itemInformation.SetStartViewing(Information.StartViewing.SkillInformation, this.ReCheckTarget, delegate(){}, new object[] { activeMapObj.lord_master_field_object_id });
            mStateMachine.SwitchTo(this.StateSkillDetail);
          }
          return;

        case "PRESS_RESET_SkillEditEvent":
          { 
            uint gems;
            uint materia;
  
            // if nything to reset -> crystalConsumptionAndPurchase
            var error = AnimalMain.Instance.UserData.CanResetLordSkills( activeMapObj, out materia, out gems );
            // If no skill has been enhanced there is nothing to reset and no dialog opens.
            if ( error == Error.LordIsNotEnhancedSkill ) {
              return;
            }

            // The message text gets the gems count and the second label gets the materia count. On
            // confirmation the callback resets the skills, and StateWaitResetSkillsWithCrystal
            // then redraws.
            crystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
            string message = MasterText.GetText( 11000009u ).Replace("#{Amount}", gems.ToString() );
            string labelCrystalAmount = MasterText.GetText( 11000010u ).Replace("#{Amount}", materia.ToString() );

            crystalConsumptionAndPurchase.Init(
              gems,
              materia,
              delegate ( object _ ) {
                AnimalMain.Instance.UserData.ResetLordSkills( activeMapObj );
              },
              message,
              labelCrystalAmount,
              null,
              null,
              null,
              null
            );

            mStateMachine.SwitchTo(this.StateWaitResetSkillsWithCrystal);
          }
          return;
        case "PRESS_SKILLEFFECT_BTN_SkillEditEvent":
          object[] obj = eventInfo.AttachedData;
          // The event must carry its own name as element 0 and the skill index as a uint in
          // element 1. Any other payload is ignored.
          if(obj != null && obj.Length > 0 && ((string)obj[0]).Equals("PRESS_SKILLEFFECT_BTN_SkillEditEvent")) {
            uint addIdx = (uint)obj[1];
            string errMsg;
            // An error message from user data shows as a red toast. The view is redrawn either
            // way.
            AnimalMain.Instance.UserData.AddSkillEffect(activeMapObj, addIdx, out errMsg);
            if(errMsg != null) {
              Toast.SharedInstance().PopupMessage(errMsg, UnityEngine.Color.red);
            }

            this.RefreshSkillEdit();
          }

          return;
      }
    }
  }

  public void RefreshSkillEdit() {
    SkillData skillData;
    AnimalMain.Instance.UserData.GetLordSkillEdit( activeMapObj, out skillData );

    var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
    if(windowUiController == null) {
      return;
    }
    var skillEditRef = windowUiController.View<SkillEdit>();
    if(skillEditRef == null) {
      return;
    }
    skillEditRef.init( skillData );
  }
  
  /// <summary>
  /// Drag-and-drop loop, entered from StateWaitBuilding once isDragging is set. After Release, a
  /// valid spot is saved to user data with effect and sound, while an invalid one only plays an
  /// error sound, and the state returns to the menu. Before the first movement the start point is
  /// recorded. The first change from it hides the menu and shows the cursor view. Afterwards a
  /// sound plays on each cell change.
  /// </summary>
  void StateMoveBuildingMenu () {
    if(!isDragging) {
      firstCheck = true;
      floatingMode = false;

      if( isPlaceable ) {
        // Position determination process
        var mapData = AnimalMain.Instance.UserData;
        // Grid.ToGrid converts the last dragged view position into the grid value that
        // MoveFieldObject saves.
        Grid tappedPos = Grid.ToGrid ( this.lastPos );
        mapData.MoveFieldObject ( this.activeMapObj.id, tappedPos );
        ShowMovedEffect();
        SoundUtil.PlayObjectMovedSound( MasterFieldObject.Get( activeMapObj.master_field_object_id ) );
        canPlaySelectedSound = false;
        if ( this.buildingMenu != null ) {
          this.buildingMenu.hide();
        }
        buildingEngine.SetViewState ( this.actObjIdInView, ViewState.Normal );
        buildingEngine.ShowTerritory();
      } else {
        // The object stays where it was dropped in the view. The next tap elsewhere or Cancel
        // calls revertActiveObject, because isPlaceable is still false.
        SusanooSoundEngine.GetInstance().Play(1437002);
      }
      mStateMachine.SwitchTo(this.StateCheckTarget);
    }
    else if(!floatingMode) {
      if(firstCheck) {
        FirstX = lastPos.x;
        FirstY = lastPos.y;
        firstCheck = false;
      }
      // The comparison uses exact floats, so any movement away from the drag start enters floating
      // mode.
      if(FirstX != lastPos.x || FirstY != lastPos.y) {
        if(this.buildingMenu != null) {
          this.buildingMenu.hide();
        }
        buildingEngine.SetViewState ( this.actObjIdInView, ViewState.Cursor );
        floatingMode = true;
        lastLastPos = lastPos;
      }
    }
    else {
      // The casts truncate toward zero. Example: lastLastPos x 3.9 and lastPos x 4.1 give cells 3
      // and 4, so the move sound plays. 3.2 to 3.8 stays silent.
      int nowX = (int)lastPos.x;
      int nowY = (int)lastPos.y;
      int lastX = (int)lastLastPos.x;
      int lastY = (int)lastLastPos.y;
      if(nowX != lastX || nowY != lastY) {
        SusanooSoundEngine.GetInstance().Play(1429002);
      }

      lastLastPos = lastPos;
    }
  }

  void ShowMovedEffect () {
    buildingEngine.mapEffectPlayer.Play( 8, Map.MapEffectForUI.Mode.EndDestroy, this.activeMapObj );
  }

  /// <summary>
  /// Runs every frame while the barrack production window is open. It re-reads production info,
  /// applies all queued button events, opens a soldier detail if one was requested, and
  /// interpolates the countdown. It pushes the result to the view and syncs pending changes to user
  /// data after 5 seconds.
  /// </summary>
  void StateNewTroops () {
    var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
    if(windowUiController == null) {
      return;
    }
    var barrackMenuRef = windowUiController.View<BarrackMenu>();
    if(barrackMenuRef == null) {
      return;
    }

    uint producingSoldierId;
    ListEx<BarrackSoldierMakeData> producingQueue;
    int producingQueueMax;
    uint totalCapacity;
    int timeRemainsToProduceCurrentSoldier;
    int totalTimeNecessayToProduceCurrentSoldier;
    ListEx<BarrackSoldierData> unlockedSoldiers;
    int currentTroopCount;
    int maxTroopCount;

    bool canProduce;
    Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo;
    // Called every frame, so the view always reflects the latest queues, including changes made by
    // the handlers below in the previous frame.
    AnimalMain.Instance.UserData.GetProducingSoldierInfo(
      this.activeMapObj,
      this.reservedSoldiers,
      out currentTroopCount,
      out maxTroopCount,
      out producingQueue,
      out producingQueueMax,
      out timeRemainsToProduceCurrentSoldier,
      out totalTimeNecessayToProduceCurrentSoldier,
      out unlockedSoldiers,
      out producingSoldierId,
      out totalCapacity,
      out soldierInfo,
      out canProduce
    );

    // This local hides the float field of the same name. The code below reads the field through
    // this.lastUserInteraction.
    bool lastUserInteraction = false;  // Did the user touch, etc. to change the state?

    uint tappedSoldierId = 0;
    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {   
      lastUserInteraction = true; 
      switch(eventInfo.Name) {
        case "CLOSE_WINDOWBASE":
        {
          // Pending changes are synced before the window closes, so nothing waits on the 5 second
          // timer.
          this.SyncSoldier();
          ViewEngine.GetInstance().RemoveWindowUI("windowBase");
          mStateMachine.SwitchTo (this.StateCheckTarget);
        }
        return;

        // Each soldier type maps to a fixed id. Cancel-reserve, cancel-make, make and info use the
        // same ids for the same suffixes.
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_FIGHTER":   //"Reserved"
        this.DecrementReservedQueue( 500000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELF":
        this.DecrementReservedQueue( 501000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_CAT":
        this.DecrementReservedQueue( 502000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_OGRE":
        this.DecrementReservedQueue( 503000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELEMENT":
        this.DecrementReservedQueue( 504000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_HARPY":
        this.DecrementReservedQueue( 505000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_KNIGHT":
        this.DecrementReservedQueue( 506000 );
        break;
        case "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_DRAGON":
        this.DecrementReservedQueue( 507000 );
        break;

        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_FIGHTER":  //"On mass production"
        this.DecrementProducingQueue( 500000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_ELF":
        this.DecrementProducingQueue( 501000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_CAT":
        this.DecrementProducingQueue( 502000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_OGRE":
        this.DecrementProducingQueue( 503000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_ELEMENT":
        this.DecrementProducingQueue( 504000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_HARPY":
        this.DecrementProducingQueue( 505000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_KNIGHT":
        this.DecrementProducingQueue( 506000 );
        break;
        case "ON_PRESS_CANCEL_MAKE_BARRACKMENU_DRAGON":
        this.DecrementProducingQueue( 507000 );
        break;
        
        case "ON_PRESS_MAKE_BARRACKMENU_FIGHTER":
        this.ProduceSoldier( 500000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_ELF":
        this.ProduceSoldier( 501000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_CAT":
        this.ProduceSoldier( 502000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_OGRE":
        this.ProduceSoldier( 503000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_ELEMENT":
        this.ProduceSoldier( 504000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_HARPY":
        this.ProduceSoldier( 505000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_KNIGHT":
        this.ProduceSoldier( 506000 );
        break;
        case "ON_PRESS_MAKE_BARRACKMENU_DRAGON":
        this.ProduceSoldier( 507000 );
        break;
        
        case "ON_PRESS_MAKE_RESERVE_ALL_BARRACKMENU":
        {
          int gateCapacity;
          ListEx<BarrackSoldierMakeData> soldiersToBeMade;
          uint requiredRP;
          uint requiredGem;
          // Works out which reserved soldiers can be made now, and their gate capacity, RP and gem
          // costs, before asking for confirmation.
          AnimalMain.Instance.UserData.CheckToProduceReservedSoldiersNow (
            this.reservedSoldiers, this.soldierInfo, out soldiersToBeMade, out gateCapacity, out requiredRP, out requiredGem
          );
          uint count = this.CountSoldiers(soldiersToBeMade);
          string strCount = count.ToString();
          string labelSpeedUp = MasterText.GetText(14000010u).Replace("#{CountTroop}", strCount);
          string labelProcess = MasterText.GetText(14000011u).Replace("#{CountTroop}", strCount);
          crystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
          crystalConsumptionAndPurchase.Init (
            requiredGem,
            requiredRP,
            delegate ( object obj) {
              // The callback captures gateCapacity from this event. Reservations are cleared only
              // on NoError, and the two listed failures keep them.
              Error error = AnimalMain.Instance.UserData.ProduceReservedSoldiersNow(this.activeMapObj, this.reservedSoldiers, gateCapacity, this.soldierInfo);
              switch(error) {  
                case Error.NoError:
                  // Is there no problem in reserve updates.
                  this.reservedSoldiers.Clear();
                  break;
                case Error.NoAlchemistAvailable:
                  // no matter!
                  break;
                case Error.NotEnoughPalaceLevel:
                  // no matter!
                  break;
              }
            },
            labelSpeedUp,
            labelProcess,
            null,
            null,
            null,
            null
          );
          mStateMachine.SwitchTo(this.StateWaitNewTroopsWithCrystal);
        }
        // Uses break, not return, so further events in the queue and the view update still run
        // this frame before the new state takes over.
        break;

        case "ON_PRESS_MAKE_ALL_BARRACKMENU":
        { 
          int gateCapacity;
          ListEx<BarrackSoldierMakeData> soldiersToBeMade;
          uint requiredRP;
          uint requiredGem;
          // Same flow as the reserve case, but it finishes the soldiers already in production and
          // touches no reservations.
          AnimalMain.Instance.UserData.CheckToFinishProducingSoldiersNow (
            this.activeMapObj,
            out soldiersToBeMade,
            out gateCapacity,
            out requiredRP,
            out requiredGem
          );
          string strCount = this.CountSoldiers(soldiersToBeMade).ToString();
          string labelSpeedUp = MasterText.GetText (14000020u).Replace("#{CountTroop}", strCount);
          string labelProcess = MasterText.GetText (14000021u).Replace("#{CountTroop}", strCount);
          crystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
          crystalConsumptionAndPurchase.Init (
            requiredGem,
            requiredRP,
            delegate ( object obj ) {
              AnimalMain.Instance.UserData.FinishProducingSoldiersNow(this.activeMapObj, gateCapacity, this.soldierInfo );
            },
            labelSpeedUp,
            labelProcess,
            null,
            null,
            null,
            null
          );
        }
        mStateMachine.SwitchTo(this.StateWaitNewTroopsWithCrystal);
        break;

        case "ON_PRESS_INFO_BARRACKMENU_FIGHTER":
        tappedSoldierId = 500000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_ELF":
        tappedSoldierId = 501000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_CAT":
        tappedSoldierId = 502000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_OGRE":
        tappedSoldierId = 503000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_ELEMENT":
        tappedSoldierId = 504000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_HARPY":
        tappedSoldierId = 505000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_KNIGHT":
        tappedSoldierId = 506000;
        break;
        case "ON_PRESS_INFO_BARRACKMENU_DRAGON":
        tappedSoldierId = 507000;
        break;
      }
    }

    // A detail request is handled after the loop, so other events in the same frame are still
    // applied. Pending changes are synced first.
    if(tappedSoldierId != 0) {
      this.SyncSoldier();
      this.DisplaySoldierDetail( tappedSoldierId );      
      mStateMachine.SwitchTo (this.StateSoldierDetail);
      return;
    }

    // Interpolation processing of the remaining time to lessen the
    // off-line process amount in refreshView()
    float remainingTime;
    // Example: 30 is read at Time.time 100. At 102.5, still reading 30, the view shows 27.5. When
    // user data reports a new value, the clock resyncs.
    if(progressBarSynced < 0 || lastTimeRemainsToProduceCurrentSoldier != timeRemainsToProduceCurrentSoldier) {
      lastTimeRemainsToProduceCurrentSoldier = timeRemainsToProduceCurrentSoldier;
      remainingTime = lastTimeRemainsToProduceCurrentSoldier;
      progressBarSynced = Time.time;
    } else {
      remainingTime = lastTimeRemainsToProduceCurrentSoldier - (Time.time - progressBarSynced);
    }
    // Clamped to 0 at the low end and to the full production time at the high end.
    remainingTime = Math.Max(0.0f, remainingTime);
    remainingTime = Math.Min((float)totalTimeNecessayToProduceCurrentSoldier, remainingTime);

    barrackMenuRef.update(
      this.reservedSoldiers,
      (int)producingSoldierId,
      producingQueue,
      producingQueueMax,
      (int)totalCapacity,
      remainingTime,
      totalTimeNecessayToProduceCurrentSoldier,
      unlockedSoldiers,
      currentTroopCount,
      maxTroopCount,
      canProduce
    );
    
    // The timer starts at the first unsynced interaction, and later interactions do not move it.
    // Example: the first tap at t=10 triggers SyncSoldier on the first frame after t=15.
    if(lastUserInteraction && this.lastUserInteraction == -1) {
      this.lastUserInteraction = Time.time;
    } else if(this.lastUserInteraction >= 0 && Time.time - this.lastUserInteraction > 5.0f) {
      this.SyncSoldier();
    }
  }

  void SyncSoldier() {
    // Does nothing unless an interaction is pending, so the close and detail paths can call it
    // freely.
    if(this.lastUserInteraction != -1) {
      AnimalMain.Instance.UserData.SyncSoldier(this.activeMapObj, this.soldierInfo);
      this.lastUserInteraction = -1;
    }
  }

  /// <summary>
  /// Produces soldiers for one type button. loopCount comes from the view's press count for the
  /// select zone. A first attempt that fails only for lack of materia reserves one soldier instead.
  /// Any other first result goes on to up to loopCount-1 more attempts, stopping early when
  /// CanAddSoldier says no or an attempt fails. Example: a count of 3 gives the first call plus at
  /// most two more.
  /// </summary>
  void ProduceSoldier( uint fieldObjectId ) {
    //Press barracks Label.
    var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
    if(windowUiController == null) {
      return;
    }
    var barrackMenuRef = windowUiController.View<BarrackMenu>();
    if(barrackMenuRef == null) {
      return;
    }

    int loopCount = barrackMenuRef.getPressSelectZoneCount();

    var mapData = AnimalMain.Instance.UserData;

    Error err = mapData.ProduceSoldier( this.activeMapObj, fieldObjectId, this.soldierInfo );
    if ( err == Error.NotEnoughMateria  ) {
      this.IncrementReservedQueue( fieldObjectId );
    }
    else {
      // Normal loop. The number of loops is a function of the btn.
      while (loopCount-- > 1 && mapData.CanAddSoldier( this.activeMapObj, this.reservedSoldiers, fieldObjectId)) {
        Error err2 = mapData.ProduceSoldier( this.activeMapObj, fieldObjectId, this.soldierInfo);
        if(err2 != Error.NoError) {
          break;
        }
      }
    }
  }

  void IncrementReservedQueue( uint fieldObjectId ) {
    //temporary check
    if(!AnimalMain.Instance.UserData.CanAddSoldier( this.activeMapObj, this.reservedSoldiers, fieldObjectId )) {
      // Reserves nothing when CanAddSoldier rejects the addition.
      return;
    }

    // Reservations keep one entry per soldier type. A new type starts at 0 with its layout name,
    // and the increment below makes it 1.
    BarrackSoldierMakeData reservedItem = null;
    foreach ( var item in this.reservedSoldiers ) {
      if ( item.fieldObjectId == fieldObjectId ) {
        reservedItem = item;
        break;
      }
    }
    if ( reservedItem == null ) {
      string spriteName       = MasterFieldObject.Get( fieldObjectId ).NameLwf;
      reservedItem            = new BarrackSoldierMakeData( fieldObjectId, spriteName, 0 );
      this.reservedSoldiers.Add ( reservedItem );
    }
    ++reservedItem.numMake;
  }

  /// <summary>
  /// Removes as many reservations of one type as the view's reserved-zone press count. An entry
  /// that reaches 0 is removed and the loop stops. Example: numMake 2 with a count of 5 goes 2 to 1
  /// to 0, then the entry is removed. Unknown types do nothing.
  /// </summary>
  void DecrementReservedQueue( uint fieldObjectId ) {
    BarrackSoldierMakeData reservedItem = null;
    foreach ( var item in this.reservedSoldiers ) {
      if ( item.fieldObjectId == fieldObjectId ) {
        reservedItem = item;
        break;
      }
    }

    if (  reservedItem != null ) {

      //Press the Reserved soldiers UI.
      var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
      if(windowUiController == null) {
        return;
      }
      var barrackMenuRef = windowUiController.View<BarrackMenu>();
      if(barrackMenuRef == null) {
        return;
      }

      int loopCount = barrackMenuRef.getPressReservedZoneCount();

      for ( int i = 0; i < loopCount; ++i) {
        reservedItem.numMake--;
        if ( reservedItem.numMake <= 0 ) {
          this.reservedSoldiers.Remove ( reservedItem );
          break;
        }
      }
      
    }
  }

  /// <summary>
  /// Cancels loopCount soldiers of one type from production. Then it clears the reservations and
  /// sends each reserved soldier through ProduceSoldier again, so reservations may start now if
  /// space or materia was freed. Those that still cannot start are reserved again through
  /// IncrementReservedQueue.
  /// </summary>
  void DecrementProducingQueue( uint fieldObjectId ) {

    //Press the soldiers queue UI.
    var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
    if(windowUiController == null) {
      return;
    }
    var barrackMenuRef = windowUiController.View<BarrackMenu>();
    if(barrackMenuRef == null) {
      return;
    }

    int loopCount = barrackMenuRef.getPressMakeZoneCount();

    for ( int i = 0; i < loopCount; ++i ) {
      AnimalMain.Instance.UserData.CancelProducingSoldier(this.activeMapObj, fieldObjectId, this.soldierInfo);
    } 

    // A copy is taken before clearing, because ProduceSoldier can append to reservedSoldiers while
    // this loop runs.
    ListEx<BarrackSoldierMakeData> producedSoldiers = new ListEx<BarrackSoldierMakeData>(this.reservedSoldiers);
    this.reservedSoldiers.Clear();
    foreach ( BarrackSoldierMakeData item in producedSoldiers ) {
      for ( int i = 0; i < item.numMake; ++i ) {
        this.ProduceSoldier( item.fieldObjectId );
      }
    }
  }
  
  /// <summary>
  /// Sums numMake over all entries. An empty list gives 0.
  /// </summary>
  uint CountSoldiers(ListEx<BarrackSoldierMakeData> soldiers) {
    uint count = 0;
    foreach(var item in soldiers) {
      count += (uint)item.numMake;
    }

    return count;
  }


  /// <summary>
  /// Replaces the barrack window with the soldier detail window. Its layer name comes from the
  /// soldier's master id, and its data is loaded inside the init callback.
  /// </summary>
  void DisplaySoldierDetail ( uint soldierId ) 
  {
		ViewEngine.GetInstance().RemoveUI ( "windowBase" );
    string uiLayerID = MasterFieldObject.GetLwfNameById(soldierId);
    ViewEngine.GetInstance().AddWindowUI ( "soldierDetail", delegate (object uiController) {
      SoldierDetailData soldierDetailData;
      ListEx<SoldierDetailData> skillList;
      AnimalMain.Instance.UserData.GetSoldierDetail( soldierId, out soldierDetailData, out skillList );

      var SoldierDetail = uiController as Ui.SoldierDetail;
      SoldierDetail.init( soldierDetailData, skillList );

    }, null, null, true, uiLayerID );
  }
  
  /// <summary>
  /// Both trap flows pass through a ResourceUsage confirmation. Re-arm all passes no map object,
  /// while the single-trap flow passes activeMapObj.
  /// </summary>
  void StateReArmAllTraps() {
    resourceUsage = new ResourceUsage( this.activeMapObj.master_field_object_id, ResourceUsage.ResourceUsageType.RearmTraps, true, null);
    mStateMachine.SwitchTo(this.StateUseResourcesForReArmTraps);
  }

  void StateReArmSingleTrap() {
    resourceUsage = new ResourceUsage(this.activeMapObj.master_field_object_id, ResourceUsage.ResourceUsageType.RearmSingleTrap, true, activeMapObj);
    mStateMachine.SwitchTo(this.StateUseResourcesForReArmSingleTrap);
  }

  /// <summary>
  /// Lazily builds a finish-now dialog on the first frame, with the current RP and gem cost. It
  /// updates the dialog until Done, then returns to the menu and clears the field so the next entry
  /// builds a fresh one.
  /// </summary>
  void StateRecoverLord() {
    if(crystalConsumptionAndPurchase == null) {
      uint requiredRP;
      uint requiredGem;
      AnimalMain.Instance.UserData.CanFinishNow(this.activeMapObj, out requiredRP, out requiredGem);

      crystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
      crystalConsumptionAndPurchase.Init (
        requiredGem,
        requiredRP,
        delegate ( object obj ) {
          AnimalMain.Instance.UserData.FinishNow( activeMapObj );
        },
        MasterText.GetText(14000000u),
        MasterText.GetText(14000001u),
        null,
        null,
        null,
        null
      );
    }

    if(!crystalConsumptionAndPurchase.Done) {
      crystalConsumptionAndPurchase.Update();
    } else {
      mStateMachine.SwitchTo(this.StateCheckTarget);
      crystalConsumptionAndPurchase = null;
    }
  }

  /// <summary>
  /// Shows a confirm popup once and moves on at once. The OK and Cancel callbacks record the
  /// choice, and the closed callback signals StateWaitRemoveDecoration.
  /// </summary>
  void StateRemoveDecoration() {
    var mapData = ViewEngine.GetInstance();
    LwfPopupWindow.ButtonDelegator onOkClicked = delegate() {
      this.shouldRemoveDecoration = true;
    };
    LwfPopupWindow.ButtonDelegator onCancelClicked = delegate() {
      this.shouldRemoveDecoration = false;
    };
    LwfPopupWindow.PostPopupDelegator onPopupClosed = delegate() {
      this.isConfirmationForRemovingDecorationDone = true;
    };

    mapData.ShowPopup(
      LwfPopupWindow.WindowType.S,
      LwfPopupWindow.BackgroundType.NORMAL,
      LwfPopupWindow.Label.SHOW_OK_CANCEL,
      MasterText.GetText(11000036u),
      string.Empty,
      string.Empty,
      string.Empty,
      0, 0, 0, 0, 0, 0,
      null,
      null,
      onPopupClosed,
      onOkClicked,
      onCancelClicked,
      null,
      false
    );
    mStateMachine.SwitchTo(this.StateWaitRemoveDecoration);
  }

  /// <summary>
  /// Nature removal goes through ResourceUsage with the RemoveNature type.
  /// StateUseResourcesForRemoveNature does the removal.
  /// </summary>
  void StateRemoveNature() {
    resourceUsage = new ResourceUsage( this.activeMapObj.master_field_object_id, ResourceUsage.ResourceUsageType.RemoveNature, false, activeMapObj);
    mStateMachine.SwitchTo(this.StateUseResourcesForRemoveNature);
  }

  /// <summary>
  /// Reinforcement request dialog loop. Finished keyboard input is copied into the dialog first.
  /// Close and no return to the menu. Yes either shows a red toast when a request is not allowed,
  /// or sends the request and waits for its callback. Input start opens the on-screen keyboard with
  /// the current text.
  /// </summary>
  void StateRequestReinforcements() {
    if(this.keyboardUnionRequestReinforcements != null && this.keyboardUnionRequestReinforcements.done) {
      requestReinforcementDialog.setMessage(this.keyboardUnionRequestReinforcements.text);
      this.keyboardUnionRequestReinforcements = null;
    }

    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("messageInputDialog", out eventInfo)) {

      switch(eventInfo.Name) {
        case "CLOSE_MessageInputDialogEvent":
        case "NO_MessageInputDialogEvent":
          ViewEngine.GetInstance().RemoveUI("messageInputDialog");
          mStateMachine.SwitchTo(this.StateCheckTarget);
          break;

        case "YES_MessageInputDialogEvent":
          if(!AnimalMain.Instance.UserData.CanRequestReinforcements()) {
            Color col = Color.red;
            Toast.SharedInstance().PopupMessage(
              MasterText.GetText(100801001u),
              col
            );
            ViewEngine.GetInstance().RemoveUI("messageInputDialog");
            mStateMachine.SwitchTo(this.StateCheckTarget);
          } else {
            AnimalMain.Instance.UserData.RequestReinforcements(
              requestReinforcementDialog.getMessage(),
              delegate(bool success, string errorMessage) {
                this.reinforcementRequestFinished = true;
                this.reinforcementRequestFinishedError = success ? null : errorMessage;
              }
            );
            mStateMachine.SwitchTo(this.StateRequestReinforcementsWait);
          }
          break;

        case "INPUT_START_MessageInputDialogEvent":
          // Unity's TouchScreenKeyboard.Open returns a keyboard object whose done and text are
          // polled at the top of this state on later frames.
          keyboardUnionRequestReinforcements = TouchScreenKeyboard.Open(requestReinforcementDialog.getMessage(), TouchScreenKeyboardType.Default, false, false);
          break;
      }
    }
  }

  public void DisplayRequestReinforcementDialog() {
    ViewEngine.GetInstance().AddUI( "messageInputDialog", delegate(object c) {
      requestReinforcementDialog = c as Ui.MessageInputDialog;
      string title = MasterText.GetText(18702000u);
      requestReinforcementDialog.init(title, true);
      // Prefills the last message saved in PlayerPrefs, or a default text when none is stored.
      requestReinforcementDialog.setMessage(PlayerPrefs.GetString("LastReinforcementRequestMessage", MasterText.GetText(18702001u)));
    }, null, -1);
  }

  /// <summary>
  /// Waits for the RequestReinforcements callback. A failure message shows as a red toast, and in
  /// both cases the dialog closes and the menu is rebuilt.
  /// </summary>
  void StateRequestReinforcementsWait() {
    if(this.reinforcementRequestFinished) {
      this.reinforcementRequestFinished = false;
      if(this.reinforcementRequestFinishedError != null) {
        Color col = Color.red;
        Toast.SharedInstance().PopupMessage(reinforcementRequestFinishedError, col);
        this.reinforcementRequestFinishedError = null;
      }

      ViewEngine.GetInstance().RemoveUI("messageInputDialog");
      mStateMachine.SwitchTo(this.StateCheckTarget);
    }
  }

  /// <summary>
  /// Updates the rune equip viewer. The state returns to the menu only once the viewer reports done
  /// and one of its callbacks, both ReCheckTarget, has raised activeObjReverted.
  /// </summary>
  void StateRuneEquip() {
    itemInformation.Update();
    if(itemInformation.IsDone) {
      if(activeObjReverted) {
        mStateMachine.SwitchTo (this.StateCheckTarget);
        activeObjReverted = false;
        return;
      }
    }
  }

  /// <summary>
  /// Rune repair loop driven by the static runeRepairState. OPEN and REOPEN create the window and
  /// move to RUN. CLOSE returns to the menu. RUN updates either an open information viewer or the
  /// repair window and its crystal dialog. A finished viewer closes everything if its close button
  /// was used, otherwise it reopens the window with the saved scroll offset.
  /// </summary>
  void StateRuneRepair() {
    switch(MapTap.runeRepairState) {

      case MapTap.RuneRepairState.OPEN:
      case MapTap.RuneRepairState.REOPEN:   // Seems Redundant but Make sure the info angle/pos same all the times it's opened.
      MapTap.runeRepair = null;
      MapTap.isRuneRepairFinished = false;
      // Only OPEN resets the scroll. REOPEN keeps the offset saved before the viewer opened.
      if(MapTap.runeRepairState == MapTap.RuneRepairState.OPEN) { MapTap.runeRepairScrollOffset = 0.0f; }
      ViewEngine.GetInstance().AddWindowUI( "runeRepair", delegate(object c) {
        MapTap.runeRepair = c as Ui.RuneRepair;
        MapTap.runeRepair.init(this.activeMapObj);
        MapTap.runeRepair.restoreScrollOffset(MapTap.runeRepairScrollOffset);
      }, delegate() { 
        // When the window closes while an information viewer is open, the state stays RUN so the
        // viewer can finish and trigger REOPEN.
        MapTap.runeRepair = null;
        // Skip when for Info
        if(MapTap.runeRepairInformation == null) {
          MapTap.runeRepairState = MapTap.RuneRepairState.CLOSE;
        }
      }, null, false, null );
      // Set right after AddWindowUI, so a later frame runs the default branch and never creates
      // the window twice.
      MapTap.runeRepairState = MapTap.RuneRepairState.RUN;
      break;

      case MapTap.RuneRepairState.CLOSE: {
        runeRepairCrystalConsumptionAndPurchase = null;
        mStateMachine.SwitchTo (this.StateCheckTarget);
        break;
      }

      default: {
        if(MapTap.runeRepairInformation != null) {
          MapTap.runeRepairInformation.Update();
          if(MapTap.runeRepairInformation.IsDone) {
            if(MapTap.runeRepairInformation.TappedClose) {
              MapTap.runeRepairState = MapTap.RuneRepairState.CLOSE;
            } else {
              MapTap.runeRepairState = MapTap.RuneRepairState.REOPEN;
            }
            MapTap.runeRepairInformation = null;
          }
        } else if(MapTap.runeRepair != null) {
          // While a repair is being confirmed, the crystal dialog is not updated but the window
          // still is.
          if(MapTap.runeRepairInConfirmation) {
            // Gaze for repair end.
          } else if ( MapTap.runeRepairCrystalConsumptionAndPurchase != null ) {
            MapTap.runeRepairCrystalConsumptionAndPurchase.Update();
          }
          MapTap.runeRepair.update();
        }
        break;
      }
    }
  }

  /// <summary>
  /// Same as StateLordDetail for the skill information viewer: unless closed with its close button,
  /// skill edit reopens, and the state returns to the skill loop.
  /// </summary>
  void StateSkillDetail() {
    itemInformation.Update();
    if(itemInformation.IsDone) {
      if(!itemInformation.TappedClose) {
        ViewEngine.GetInstance().RemoveUI("windowBase");
        this.DisplaySkillEdit();
      }

      mStateMachine.SwitchTo( this.StateLordSkillLevelUp );
    }
  }

  void StateSoldierDetail () {
		EventInfo eventInfo;
		while ( ViewEngine.GetInstance().TryPopEvent ( "windowBase", out eventInfo ) ) {
			switch ( eventInfo.Name ) {
			case "ON_PRESS_BACK_BUTTON":
        ViewEngine.GetInstance().RemoveUI ( "windowBase" );
				// Passing false keeps the reservations, so queued soldiers survive a visit to the
				// detail view.
				this.DisplaySoldierProductionMenu( false );
        mStateMachine.SwitchTo( this.StateNewTroops );
				break;
			case "CLOSE_WINDOWBASE":
        ViewEngine.GetInstance().RemoveUI ( "windowBase" );
        mStateMachine.SwitchTo( this.StateCheckTarget );
				break;
			}
		}
  }

  /// <summary>
  /// Finds the view id of the selected object by looking up its stored map position, then shows its
  /// menu.
  /// </summary>
  void StateStart () {
    if(isUnionDisplayOnly) {
      mStateMachine.SwitchTo(this.StateWaitUnion);
      return;
    }

    Vector3 tappedPos = new Vector3 ( activeMapObj.x, activeMapObj.y, 0 );
    actObjIdInView = buildingEngine.GetTappableIdByPosition( ref tappedPos );
    mStateMachine.SwitchTo(this.StateCheckTarget);
  }

  /// <summary>
  /// Soldier training list loop. A soldier button opens its level-up detail and moves on. Close
  /// returns to the menu. The crystal button finishes the running upgrade. While an upgrade runs,
  /// the countdown refreshes the view on each drop, and the list reloads when it reaches zero.
  /// </summary>
  void StateTrainTroops () {
    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {
      // Reset for each event, so only the event that hits a soldier button triggers the detail
      // view.
      uint tappedSoldierId = 0;
      switch(eventInfo.Name) {
        case "CLOSE_WINDOWBASE":
          ViewEngine.GetInstance().RemoveUI("windowBase");
          mStateMachine.SwitchTo(this.StateCheckTarget);
          break;

        case "ON_PRESS_TRAINING_SOLDIER_FIGHTER":
          tappedSoldierId = 500000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_CAT":
          tappedSoldierId = 502000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_DRAGON":
          tappedSoldierId = 507000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_ELF":
          tappedSoldierId = 501000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_ELEMENT":
          tappedSoldierId = 504000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_HARPY":
          tappedSoldierId = 505000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_KNIGHT":
          tappedSoldierId = 506000;
          break;
        case "ON_PRESS_TRAINING_SOLDIER_OGRE":
          tappedSoldierId = 503000;
          break;
        case "ON_PRESS_CRYSTAL_SOLDIER_LEVELUP":
          FinishSoldierUpgrade();
          break;

        default:
          break;
      }
      if(tappedSoldierId != 0) {
        DisplayLvUpDetail( tappedSoldierId );
        selectedSoldierId = tappedSoldierId;
        mStateMachine.SwitchTo(this.StateTrainingDetails);
        return;
      }
    }

    if(isSoldierUpgrading) {
      var mapData = AnimalMain.Instance.UserData;
      uint requireMateria;
      bool canLevelUp;
      mapData.GetSoldierLvUpRefreshData( out solLvUpCurrentTimeLeft, out requireMateria, out canLevelUp );

      // The same countdown as in StateLordLevelUp: refresh only when the time has dropped, store
      // values above zero, reload at zero.
      if( solLvUpCurrentTimeLeft < solLvUpBeforeTimeLeft ){
        var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
        if(windowUiController == null) {
          return;
        }
        var soldierLvUpRef = windowUiController.View<SoldierLevelup>();
        if(soldierLvUpRef == null) {
          return;
        }
        soldierLvUpRef.RefreshRestTime( solLvUpCurrentTimeLeft, (int)requireMateria, canLevelUp);     
      }

      if( solLvUpCurrentTimeLeft > 0 ) {
        solLvUpBeforeTimeLeft = solLvUpCurrentTimeLeft;
      }else {
        this.RefreshSoldierLevelup();
      }
    }
  }

  /// <summary>
  /// Replaces the training list with one soldier's level-up detail. isSoldierUpgrading is updated
  /// from user data, and both countdown fields are set to the same rest time, so the first poll
  /// only redraws once the time has dropped.
  /// </summary>
  void DisplayLvUpDetail ( uint soldierId ) {
		ViewEngine.GetInstance().RemoveView( "windowBase", false );

    SoldierLevelupDetailData soldierLvUpDetail = AnimalMain.Instance.UserData.GetSoldierLvUpDetailInfo( soldierId, out isSoldierUpgrading );

    //for LvUp restTime refreshed right after a detailView was opened.
    if ( isSoldierUpgrading ) {
      solLvUpBeforeTimeLeft = soldierLvUpDetail.RestTime;
      solLvUpCurrentTimeLeft = soldierLvUpDetail.RestTime;
    }

    string uiLayerID = MasterFieldObject.GetLwfNameById(soldierId);
    // The init callback reads isSoldierUpgrading when it runs and picks the upgrading or idle
    // layout.
    ViewEngine.GetInstance().AddWindowUI ( "soldierLevelupDetail", delegate (object uiController) {
      var soldierLevelupDetail = uiController as Ui.SoldierLevelupDetail;
      if ( isSoldierUpgrading ) {
        soldierLevelupDetail.initAfter( soldierLvUpDetail );
      }
      else {
        soldierLevelupDetail.initBefore( soldierLvUpDetail );
      }
    }, null, null, true, uiLayerID );
  }

  private void RefreshSoldierLevelup() {
    // Get latest data
    var mapData = AnimalMain.Instance.UserData;
    
    ListEx<SoldierLevelupData> soldierLevelupDataList = null;
    LevelupData lvUpData                              = null;
    // Also resets both countdown fields when an upgrade is running, so polling starts fresh after
    // a reload.
    this.isSoldierUpgrading                           = mapData.GetSoldierLevelUp( out soldierLevelupDataList, out lvUpData );

    if(this.isSoldierUpgrading) {
      solLvUpBeforeTimeLeft = lvUpData.RestTime;
      solLvUpCurrentTimeLeft = lvUpData.RestTime;
    }

    var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
    if(windowUiController == null) {
      return;
    }
    var soldierLvUpRef = windowUiController.View<SoldierLevelup>();
    if(soldierLvUpRef == null) {
      return;
    }

    soldierLvUpRef.RefreshOnLevelUp( soldierLevelupDataList, this.isSoldierUpgrading, lvUpData );
  }

  /// <summary>
  /// Finishes the running soldier upgrade with crystals. On success it either returns from the
  /// detail view to a reopened training list or redraws the list in place. NotEnoughCrystal only
  /// logs a warning, and any other error throws InvalidOperationException.
  /// </summary>
  private void FinishSoldierUpgrade(bool shouldCloseDetailView = false) {
    Data mapData = AnimalMain.Instance.UserData;
    uint requiredGem;
    Error error = mapData.CanFinishSoldierLevelupNow(out requiredGem);
    switch(error) {
      case Error.NoError:
        mapData.FinishSoldierLevelupNow();
        if(shouldCloseDetailView) {
          ViewEngine.GetInstance().RemoveUI("windowBase");
          this.DisplaySoldierLevelup();
          mStateMachine.SwitchTo(this.StateTrainTroops);
        } else {
          this.RefreshSoldierLevelup();
        }
        break;
      case Error.NotEnoughCrystal:
        ErrorEngine.LogWarning("TODO: implement a dialog to crystal shop");
        break;
      default:
        throw new System.InvalidOperationException("unexpected error " + error);
    }
  }

  /// <summary>
  /// Soldier level-up detail loop. Close goes to the menu, back reopens the training list, level-up
  /// starts a ResourceUsage for selectedSoldierId, and crystal finishes the upgrade and returns to
  /// the list. The countdown works as in StateTrainTroops, except that reaching zero returns to the
  /// list.
  /// </summary>
  void StateTrainingDetails () {
    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {

      switch(eventInfo.Name) {
        case "CLOSE_WINDOWBASE":
          ViewEngine.GetInstance().RemoveUI ( "windowBase" );
          mStateMachine.SwitchTo(this.StateCheckTarget);
          return;
          
        case "ON_PRESS_BACK_BUTTON":
          ViewEngine.GetInstance().RemoveUI( "windowBase" );
          this.DisplaySoldierLevelup();
          mStateMachine.SwitchTo(this.StateTrainTroops);
          return;
        case "ON_PRESS_LEVELUP_BUTTON_SoldierLevelupDetail":
          {
            resourceUsage = new ResourceUsage( this.selectedSoldierId, ResourceUsage.ResourceUsageType.SoldierLevelUp, false, null);
            mStateMachine.SwitchTo(this.StateUseResourcesForTraining);
          }
          return;
        case "ON_PRESS_USE_CRYSTAL_BUTTON_SoldierLevelupDetail":
          this.FinishSoldierUpgrade(true);
          return;
      }
    }

    if(isSoldierUpgrading) {
      var mapData = AnimalMain.Instance.UserData;
      uint requireMateria;
      bool canLevelUp;
      mapData.GetSoldierLvUpRefreshData( out solLvUpCurrentTimeLeft, out requireMateria, out canLevelUp );

      if( solLvUpCurrentTimeLeft < solLvUpBeforeTimeLeft ){
        var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
        if(windowUiController == null) {
          return;
        }
        var soldierLvUpRef = windowUiController.View<SoldierLevelupDetail>();
        if(soldierLvUpRef == null) {
          return;
        }
        soldierLvUpRef.RefreshView( solLvUpCurrentTimeLeft, (int)requireMateria, canLevelUp);     
      }

      if( solLvUpCurrentTimeLeft > 0 ) {
        solLvUpBeforeTimeLeft = solLvUpCurrentTimeLeft;
      }else {
        ViewEngine.GetInstance().RemoveUI( "windowBase" );
        this.DisplaySoldierLevelup();
        mStateMachine.SwitchTo(this.StateTrainTroops);
      }
    }

    return;
  }

  /// <summary>
  /// Waits on the upgrade detail window. Its close callback ReCheckTarget returns to the menu. The
  /// upgrade button reports a tutorial event and starts the building upgrade ResourceUsage.
  /// </summary>
  void StateUpgrade () {
    if(activeObjReverted) {
      mStateMachine.SwitchTo (this.StateCheckTarget);
      activeObjReverted = false;
      return;
    }

    EventInfo eventInfo;
    while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {
      switch(eventInfo.Name) {
        case "ON_UPGRADE_BUILDINGDETAIL":
          {
            TutorialEngine.Instance.Event( Tutorial.Event.ConfirmUpgrade );
            resourceUsage = ResourceUsage.BuildUpgradeBuilding( activeMapObj );
            mStateMachine.SwitchTo (this.StateUseResourcesForUpgradeBuilding);
          }
          break;
      }
    }
  }

  void StateUseResourcesForDestroyedUnionFlagRepair () {
    resourceUsage.Update();
    // Both outcomes end the interaction. Only a completed flow removes the windowBase view first.
    if( this.resourceUsage.IsDone || this.resourceUsage.IsCanceled) {
      if( this.resourceUsage.IsDone ) {
        ViewEngine.GetInstance().RemoveView( "windowBase", false );
      }
      mStateMachine.YieldTo(this.StateDone);
    }
  }

  /// <summary>
  /// A canceled lord level-up restores the window's idle buttons. A completed one reloads the
  /// window. Both return to StateLordLevelUp.
  /// </summary>
  void StateUseResourcesForLordLvUp () {
    resourceUsage.Update();
    if( this.resourceUsage.IsCanceled ) {
      mStateMachine.SwitchTo (this.StateLordLevelUp);

      var windowUiController = ViewEngine.GetInstance().GetUIController<WindowBase>("windowBase");
      if(windowUiController == null) {
        return;
      }
      var lordLvUpRef = windowUiController.View<LordLevelUp>();
      if(lordLvUpRef == null) {
        return;
      }

      // Reached only when both the window and its LordLevelUp view exist. The state switch above
      // has already happened either way.
      lordLvUpRef.initBeforeBtn();

    } else if( this.resourceUsage.IsDone ) {
      this.RefreshLordLevelup();
      mStateMachine.SwitchTo (this.StateLordLevelUp);
    }
  }

  /// <summary>
  /// The ResourceUsage flow handles both trap re-arm outcomes, and the menu is rebuilt either way.
  /// </summary>
  void StateUseResourcesForReArmSingleTrap () {
    resourceUsage.Update();
    if( this.resourceUsage.IsDone || this.resourceUsage.IsCanceled ) {
      // No need to refresh
      mStateMachine.YieldTo(this.StateCheckTarget);
    }
  }
  
  void StateUseResourcesForReArmTraps () {
    resourceUsage.Update();
    if( this.resourceUsage.IsDone || this.resourceUsage.IsCanceled ) {
      // No need to refresh
      mStateMachine.YieldTo(this.StateCheckTarget);
    }
  }

  void StateUseResourcesForRemoveNature() {
    resourceUsage.Update();
    if( this.resourceUsage.IsCanceled ) {
      mStateMachine.SwitchTo (this.StateCheckTarget);
    } else if( this.resourceUsage.IsDone ) {
      uint daysLeft = 0;
      uint cost = 0;
      MasterFieldObjectLevelUpgrade.Type resource;
      var mapData = AnimalMain.Instance.UserData;

      // The cost is read again and compared with GetPlayerMaxMateria() before removing. A higher
      // cost skips the removal but still returns to the menu.
      mapData.CanRemoveNatureObject ( activeMapObj, out daysLeft, out cost, out resource );
      if ( mapData.GetPlayerMaxMateria() >= cost ) {
        mapData.RemoveNatureObject( activeMapObj );
      }
      mStateMachine.SwitchTo (this.StateCheckTarget);
    }
  }

  /// <summary>
  /// Both outcomes close the detail view and reopen the training list, so the list shows the new
  /// upgrade state.
  /// </summary>
  void StateUseResourcesForTraining() {
    resourceUsage.Update();
    if ( this.resourceUsage.IsDone || this.resourceUsage.IsCanceled ) {
      ViewEngine.GetInstance().RemoveView( "windowBase", false );
      this.DisplaySoldierLevelup();
      mStateMachine.SwitchTo (this.StateTrainTroops);
    }
  }

  /// <summary>
  /// Both outcomes rebuild the menu. Only a completed upgrade removes the detail window first.
  /// </summary>
  void StateUseResourcesForUpgradeBuilding () {
    resourceUsage.Update();
    if ( this.resourceUsage.IsDone || this.resourceUsage.IsCanceled ) {
      if ( this.resourceUsage.IsDone ) {
        ViewEngine.GetInstance().RemoveView( "windowBase", false );
      }
      mStateMachine.YieldTo(this.StateCheckTarget);
    }
  }


  /// <summary>
  /// Central menu state, run every frame after StateCheckTarget. The order of checks matters.
  /// Ending taps and tutorial cancels finish first, then a treasure lottery, a pending rebuild, an
  /// active drag, and a double-tap cancel. After that, events from the lord detail window and then
  /// from the building menu are handled.
  /// </summary>
  void StateWaitBuilding () {
    // Taps are re-enabled on every frame here. Handling a menu event below disables them until a
    // later frame of this state.
    this.disableMapTap = false;

    // "cancelable for Taps
    if(this.isMapTapped || isBalloonTapped || isTombTapped || (TutorialEngine.Instance.IsBusy && !TutorialEngine.Instance.ShouldSkip(Tutorial.Event.CancelMapTap, null ))) {
      // During a busy tutorial that does not skip CancelMapTap, any frame here ends the
      // interaction after reporting the cancel to the tutorial.
      TutorialEngine.Instance.Event( Tutorial.Event.CancelMapTap );
      mStateMachine.SwitchTo (this.StateDone);
      return;
    }

    // The lottery starts only after TapTreasureBox has called back. Until then this state keeps
    // running normally.
    if ( isTreasureBoxTapped ) {
      treasureLottery = new Lottery();

      mStateMachine.SwitchTo(this.StateWaitTreasureLottery);
      return;
    }

    if(this.activeObjReverted) {
      this.mStateMachine.SwitchTo (this.StateCheckTarget);
      this.activeObjReverted = false;
      return;
    }

    // Entering the drag state hides the menu first. StateMoveBuildingMenu then handles the drop.
    if(isDragging) {
      if(this.buildingMenu != null) {
        this.buildingMenu.hide();
      }
      this.mStateMachine.SwitchTo(this.StateMoveBuildingMenu);
      return;
    }

    // SwitchTo is not followed by return, so lordDetail and building menu events are still popped
    // this frame.
    if(canceled) {
      this.mStateMachine.SwitchTo (this.StateCancel);
    }

    if(lordDetail != null) {
      EventInfo eventInfo;
      while(ViewEngine.GetInstance().TryPopEvent("windowBase", out eventInfo)) {
        switch(eventInfo.Name) {

          case "PRESS_SKILL_INFO_LordDetailEvent":
            object[] obj = eventInfo.AttachedData;
            // The lord id is read from element 1 of the attached data. The skillDetail window's
            // close callback clears lordDetail and removes the windowBase view.
            uint lordID = (uint)eventInfo.AttachedData[ 1 ];

            SkillDetailData aSkill;
            SkillDetailData pSkill;
            AnimalMain.Instance.UserData.GetSkillDetailData(lordID, out aSkill, out pSkill);

            ViewEngine.GetInstance().AddWindowUI2( "skillDetail", delegate(object c ){
              SkillDetail tmp = c as SkillDetail;
              tmp.init( MasterFieldObject.Get( lordID ).NameLwf, aSkill, pSkill );  
            }, delegate(){
              this.lordDetail = null;
              ViewEngine.GetInstance().RemoveUI("windowBase");
            }, delegate() { }, true, null );
            break;
        }
      }
    }

    EventInfo eventInfo2;
    while(ViewEngine.GetInstance().TryPopEvent("buildingMenu", out eventInfo2)) {
      // Events the tutorial says to skip are dropped, and the rest are reported to the tutorial
      // before they are handled.
      if( TutorialEngine.Instance.ShouldSkip(Tutorial.Event.FieldObjectMenu, eventInfo2.Name ) ) { continue; }
      TutorialEngine.Instance.Event( Tutorial.Event.FieldObjectMenu, eventInfo2.Name  );
      
      // Disable Map-Tap until current action is completed
      this.disableMapTap = true;

      // Almost every case returns after one event, so the remaining queued menu events wait for a
      // later frame. The rune repair case uses break and keeps popping.
      switch(eventInfo2.Name) {
        case "ON_PRESS_RUNE_EQUIP_BUILDINGMENU":
          {
            uint lordId = AnimalMain.Instance.UserData.GetLordIdForLordSquare(activeMapObj.id);
            this.itemInformation = new Information();
            // Both viewer callbacks are ReCheckTarget, which StateRuneEquip waits for once the
            // viewer is done.
            itemInformation.SetStartViewing(Information.StartViewing.RuneEquip, this.ReCheckTarget, this.ReCheckTarget, new object[] { lordId });
            AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(Jalsato.Service.Susanoo.UserData.Tutorial.Dialog.AttachRune, null);
            mStateMachine.SwitchTo (this.StateRuneEquip);
            return;
          }
        
        case "ON_PRESS_INFO_BUILDINGMENU":
          {
						// Objects holding a lord show the lord's detail window. All other objects
						// show the building detail window. The state does not change, and the
						// detail close callbacks raise the rebuild flag.
						if (activeMapObj.lord_master_field_object_id != 0) {
							
              uint lordId = activeMapObj.lord_master_field_object_id;
              this.targetObjName = MasterFieldObject.GetLwfNameById( lordId );
              LordDetailData _lordDetailData;
              ListEx<LordDetailData> _lordDetailList;
              AnimalMain.Instance.UserData.GetLordDetailData( lordId, out _lordDetailData, out _lordDetailList);
              // The detail list is emptied and then holds only the single detail record.
              _lordDetailList.Clear();
              _lordDetailList.Add ( _lordDetailData );
              ViewEngine.GetInstance().AddWindowUI (
                "lordDetail",
                delegate (object uiController) {
                  this.lordDetail = uiController as LordDetail;
                  this.lordDetail.init( _lordDetailData, _lordDetailList );
                }, delegate() {
                  this.lordDetail = null;
                  this.ReCheckTarget();

                }, null, false, this.targetObjName
              );
						} else {
              
              this.targetObjName = MasterFieldObject.GetLwfNameById( activeMapObj.master_field_object_id );
							ViewEngine.GetInstance().AddWindowUI (
								"buildingDetail",
								delegate (object uiController) {
									var View = uiController as Ui.BuildingDetail;
									View.initDetail( this.CreateBuildingDetailData() );
								}, delegate() {
                  this.ReCheckTarget();
                }, delegate() { }, false, this.targetObjName
						  );
						}
            this.targetObjName = string.Empty;
            return;
          }

        // The state is written before the switch, so StateRuneRepair opens the window on its first
        // frame.
        case "ON_PRESS_RUNE_REPAIR_BUILDINGMENU":
        {
          MapTap.runeRepairState = MapTap.RuneRepairState.OPEN;
          mStateMachine.SwitchTo (this.StateRuneRepair);
          break;
        }

        case "ON_PRESS_UPGRADE_BUILDINGMENU":
        {
          this.targetObjName = MasterFieldObject.GetLwfNameById( activeMapObj.master_field_object_id );
          ViewEngine.GetInstance().AddWindowUI (
            "buildingDetail",
            delegate (object uiController) {
              var View = uiController as Ui.BuildingDetail;
              View.initUpgrade( CreateBuildingUpgradeData(), false );
            }, delegate() {
              this.ReCheckTarget();
            }, delegate() {}, false, this.targetObjName
          );
          this.mStateMachine.SwitchTo (StateUpgrade);
          this.targetObjName = string.Empty;
          return;
        }
          
        // Shows the cancel popup and stays in this state. Confirming either flags canceled or
        // requests a rebuild.
        case "ON_PRESS_CANCEL_BUILDINGMENU":
          this.ConfirmCancelDialog();
          return;
          
        case "Collect":
        this.mStateMachine.SwitchTo (this.StateCollect);
        return;

        case "ConfirmBoost":
        this.mStateMachine.SwitchTo (this.StateConfirmBoost);
        return;

        case "TrainTroops":
        this.mStateMachine.SwitchTo (this.StateTrainTroops);
        return;

        case "ON_PRESS_REMOVE_BUILDINGMENU":
        this.mStateMachine.SwitchTo (this.StateRemoveNature);
        return;
        
        // Collects from the mine without opening a window, or shows a red toast when storage is
        // full. Then it finishes through StateCancel.
        case "ON_PRESS_GET_MATERIA_BUILDINGMENU":
        {
          if ( AnimalMain.Instance.UserData.IsMateriaStorageFull() ) {
            Toast.SharedInstance().PopupMessage(
              MasterText.GetText( 50000009u ),
              Color.red
            );
          } else {
            this.GetMateriaFromMateriaMine();
          }

          this.mStateMachine.SwitchTo (this.StateCancel);
        }
        return;

        case "ON_PRESS_REMOVE_NO_RESOURCE":
        this.mStateMachine.SwitchTo(this.StateRemoveDecoration);
        return;

        case "ON_PRESS_TRAP_ALLRELOCATE_BUILDINGMENU":
        this.mStateMachine.SwitchTo (this.StateReArmAllTraps);
        return;

        case "ON_PRESS_TRAP_RELOCATE_BUILDINGMENU":
        this.mStateMachine.SwitchTo (this.StateReArmSingleTrap);
        return;

        case "ON_PRESS_TRAINING_BUILDINGMENU":
        {
          this.DisplaySoldierLevelup();
          mStateMachine.SwitchTo(this.StateTrainTroops);
        }
        return;

        case "ON_PRESS_SOLDIER_MAKE_BUILDINGMENU":
        {
					this.DisplaySoldierProductionMenu (true);
					mStateMachine.SwitchTo (this.StateNewTroops);
        }
        return;

        case "ON_PRESS_USE_GEM_BUILDINGMENU":
          mStateMachine.SwitchTo(this.StateWaitUpgradeByCrystal);
          return;

        case "ON_PRESS_LORD_CHANGE_BUILDINGMENU":
          this.ShowLordChangeWindow();
          this.mStateMachine.SwitchTo (this.StateChangeLord);
          return;

        case "ON_PRESS_LORD_RECOVER":
          // The recover button does nothing unless the object is in the Repairing state.
          if(activeMapObj.state == MapObject.State.Repairing) {
            this.mStateMachine.SwitchTo (this.StateRecoverLord);
          }
          return;

        case "ON_PRESS_DESTROYED_UNION_FLAG_REPAIR":
        {
          this.targetObjName = MasterFieldObject.GetLwfNameById( activeMapObj.master_field_object_id );
          ViewEngine.GetInstance().AddWindowUI (
            "buildingDetail",
            delegate (object uiController) {
              var View = uiController as Ui.BuildingDetail;
              View.initUpgrade( this.CreateBuildingUpgradeDataForDestroyedUnionFlag(), true );
            }, delegate() {
              this.ReCheckTarget();
            }, delegate() {}, false, this.targetObjName
          );
          this.mStateMachine.SwitchTo (this.StateDestroyedUnionFlagRepair);
          this.targetObjName = string.Empty;
          return;
        }

        case "ON_PRESS_INFO_DESTROYED_UNION_FLAG":
        {
          this.targetObjName = MasterFieldObject.GetLwfNameById( activeMapObj.master_field_object_id );
          ViewEngine.GetInstance().AddWindowUI (
            "buildingDetail",
            delegate (object uiController) {
              var View = uiController as Ui.BuildingDetail;
              View.initDetail( this.CreateBuildingDetailDataForDestroyedUnionFlag() );
            }, delegate() {
              this.ReCheckTarget();
            }, delegate() { }, false, this.targetObjName
          );
          this.targetObjName = string.Empty;
          return;
        }

        case "ON_PRESS_LORD_LEVELUP_BUILDINGMENU":
        {
          AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(Jalsato.Service.Susanoo.UserData.Tutorial.Dialog.LordLevelup, DisplayLordLevelup);
          this.mStateMachine.SwitchTo (this.StateLordLevelUp);
        }
        return;

        case "ON_PRESS_LORD_SKILL_BUILDINGMENU":
          AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(Jalsato.Service.Susanoo.UserData.Tutorial.Dialog.EnhanceSkill, DisplaySkillEdit);
          this.mStateMachine.SwitchTo (this.StateLordSkillLevelUp);
          return;

        case "ON_PRESS_UNION_SEARCH_BUILDINGMENU":
        case "ON_PRESS_UNION_DETAIL_BUILDINGMENU":
          AnimalMain.Instance.UserData.ResetUnionUpdateMessage();
          this.mStateMachine.SwitchTo(this.StateWaitUnion);
          return;
          
        case "ON_PRESS_SOLDIER_REQUEST_BUILDINGMENU":
          {
            uint nowUnits, maxUnits;
            AnimalMain.Instance.UserData.GetUnitsCapacityInfo( this.activeMapObj.id, out nowUnits, out maxUnits );
            // Full unit capacity shows a red toast and rebuilds the menu instead of opening the
            // request dialog.
            if (nowUnits >= maxUnits) {
              Color col = Color.red;
              Toast.SharedInstance().PopupMessage(MasterText.GetText(100703005u), col);
              this.mStateMachine.SwitchTo(this.StateCheckTarget);
            } else {
              DisplayRequestReinforcementDialog();
              mStateMachine.SwitchTo(this.StateRequestReinforcements);
            }
          }
          return;
      }
    }
  }

  /// <summary>
  /// Detail data for a destroyed union flag. It has fixed "exp" type with zero hp and unit gauges,
  /// with no units or armament, and only the description text is taken from master data.
  /// </summary>
  BuildingDetailData CreateBuildingDetailDataForDestroyedUnionFlag() {
    MasterFieldObject.Element buildingName = MasterFieldObject.Get ( activeMapObj.master_field_object_id );

    string type = "exp";  //"unit" "scroll" "exp" "defense"
    ListEx<BuildingDetailGaugeData> gauges = new ListEx<BuildingDetailGaugeData>();

    string buildingDesc = MasterText.GetDescription ( activeMapObj.master_field_object_id );

    gauges.Add ( new BuildingDetailGaugeData("hp", 0, 0 , 0) );
    gauges.Add ( new BuildingDetailGaugeData("unit", 0, 0, 0) );

    return new BuildingDetailData ( buildingName.NameLwf, activeMapObj.field_object_level, activeMapObj.field_object_level + 1, type, gauges, null, null, buildingDesc, null );
  }

  /// <summary>
  /// Builds the info window data for the active object. The object type picks the gauge set and
  /// layout type: "exp", "scroll" or "defense". Most types end with an hp gauge, and types with no
  /// case (nature, decoration and others) get null gauges and an empty type.
  /// </summary>
  BuildingDetailData CreateBuildingDetailData() {
		MasterFieldObject.Element buildingName = MasterFieldObject.Get( activeMapObj.master_field_object_id );
    // The level row for the current level. The resource and artillery cases read their per-level
    // master data through its Id.
    MasterFieldObjectLevel.Element level = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(activeMapObj.master_field_object_id, activeMapObj.field_object_level);

		string type = string.Empty;  //"unit" "scroll" "exp" "defense"
		ListEx<BuildingDetailGaugeData> gauges = null;
		ListEx<BuildingDetailUnitData> units = null;
		BuildingDetailDefenseData armament = null;

    ushort hp, initialHp;
    AnimalMain.Instance.UserData.GetHpInfo( activeMapObj.id, out hp, out initialHp );

		switch (buildingName.Type) {
    case MasterFieldObject.ObjectType.GENERAL_FACILITY:
      gauges = CreateGeneralFacilityGauges(ref type);
      // A units scroll is added only when CreateGeneralFacilityGauges chose "scroll".
      if (type.Equals("scroll")) CreateUnitsScroll(ref units);
      gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, 0));
      break;

    case MasterFieldObject.ObjectType.FENCE_FACILITY:
      gauges = new ListEx<BuildingDetailGaugeData>();
      gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, 0));
      type = "exp";
      break;

    case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
      {
        // Only the first product type of the level is shown. MATERIA and ARTIFACT get a gauge, and
        // any other product gets only hp.
        byte productType = MasterFieldResourceLevel.GetTypeByFieldObjectLevelId( level.Id )[0];   
        var productInfo = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType( level.Id, productType );
        BuildingDetailGaugeData gaugeData = null;

        gauges = new ListEx<BuildingDetailGaugeData>();
        if ( productInfo.Type == (byte)EnumUtil.ResourceType.MATERIA ) {
          uint materiaAmount;
          uint storageAmount;
          AnimalMain.Instance.UserData.GetMateriaInfo( activeMapObj.id, out materiaAmount, out storageAmount );
          gaugeData = new BuildingDetailGaugeData("materiaAmount", (int)materiaAmount, (int)storageAmount, 0);
          gauges.Add ( gaugeData );

          // Add materiaMine-special-gauge
          if(activeMapObj.master_field_object_id == 103000) {
            uint productionSpeedLv;
            uint productionSpeed;
            AnimalMain.Instance.UserData.GetProductionRateInfo( activeMapObj.id, out productionSpeedLv, out productionSpeed );
            gauges.Add ( new BuildingDetailGaugeData( "materiaMine", (int)productionSpeedLv, (int)productionSpeed, 0 ) );
          }
        }
        else if ( productInfo.Type == (byte)EnumUtil.ResourceType.ARTIFACT ) {
          uint orbAmount;
          uint maxAmount;
          AnimalMain.Instance.UserData.GetOrbInfo( activeMapObj.id, out orbAmount, out maxAmount );
          gaugeData = new BuildingDetailGaugeData("orb", (int)orbAmount, (int)maxAmount, 0);
          gauges.Add ( gaugeData );
        }

        gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, 0));
        type = "exp";
      }
    break;

		case MasterFieldObject.ObjectType.TRAP:
      {
        int trapDmg, trapDmgByLevelup, initialTrapHp, trapMaxHp;
        BuildingDetailDefenseData defenseData;
        AnimalMain.Instance.UserData.GetTrapInfo( activeMapObj.master_field_object_id, out trapDmg,
                                                                                       out trapDmgByLevelup,
                                                                                       out initialTrapHp,
                                                                                       out trapMaxHp,
                                                                                       out defenseData );
  			gauges = new ListEx<BuildingDetailGaugeData>();
        // The trap damage value is passed as both current and base.
        gauges.Add ( new BuildingDetailGaugeData("damage", trapDmg, trapDmg, 0) );
        gauges.Add ( new BuildingDetailGaugeData("hp", initialTrapHp, trapMaxHp, 0) );
        type = "defense";
        armament = defenseData;
      }
			break;

		case MasterFieldObject.ObjectType.ARTILLERY:
			var artilleryData = MasterFieldMilitary.Get( activeMapObj.master_field_object_id );
			var artilleryLvData = MasterFieldMilitaryLevel.Get( level.Id );

      string attackRangeStr = null;
      // With no minimum range, the "#{Minimum} ~ " part of the template is removed so only the
      // maximum shows. Both range values are divided by 10 before display.
      if( artilleryLvData.MinimumAttackRange == 0 ) {
        attackRangeStr = MasterText.GetText( 10000202u ).Replace("#{Minimum} ~ ", string.Empty).Replace("#{Max}", (artilleryLvData.AttackRange/10).ToString());
      }else {
        attackRangeStr = MasterText.GetText( 10000202u ).Replace("#{Minimum}", (artilleryLvData.MinimumAttackRange/10).ToString()).Replace("#{Max}", (artilleryLvData.AttackRange/10).ToString());
      }
			var attackAreaStr = artilleryLvData.AttackArea == 0 ? MasterText.GetText( 10000200u ) : MasterText.GetText( 10000201u );
			// The target and priority texts are found by adding the master value to fixed text-id
			// bases.
			var attackTarget = MasterText.GetText( 10000000u + artilleryData.AttackTarget );
			var priorityTarget = MasterText.GetText( 10000100u + artilleryData.PriorityTarget );
			gauges = new ListEx<BuildingDetailGaugeData>();

      uint damage, initialDamage;
      AnimalMain.Instance.UserData.GetDamageInfo( activeMapObj.id, out damage, out initialDamage );
      gauges.Add(new BuildingDetailGaugeData("damage", (int)damage, (int)initialDamage, 0));

      // Only this artillery id gets a bullet gauge here.
      if ( activeMapObj.master_field_object_id == 304000 ) {
        uint currentAmmo, initialAmmo;
        AnimalMain.Instance.UserData.GetAmmoInfo( activeMapObj.id, out currentAmmo, out initialAmmo );
        gauges.Add(new BuildingDetailGaugeData("bullet", (int)currentAmmo, (int)initialAmmo, 0));
      }
      gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, 0));

			armament = new BuildingDetailDefenseData ( attackRangeStr, attackAreaStr, attackTarget, priorityTarget, false );
			type = "defense";
			break;

		case MasterFieldObject.ObjectType.NATURE_OBJECT:
      break;
		}

		string desc = MasterText.GetDescription ( activeMapObj.master_field_object_id );
		return new BuildingDetailData ( buildingName.NameLwf, activeMapObj.field_object_level, activeMapObj.field_object_level + 1, type, gauges, units, armament, desc, null );
	}

	/// <summary>
	/// Upgrade window data for repairing a destroyed union flag. The repair cost and gauge ranges
	/// come from the flag's level 1 and max level master data, not from the object's own level. The
	/// capacity and hp gauges start at 0 current, with level 1 as the base and max level as the
	/// third value.
	/// </summary>
	BuildingDetailData CreateBuildingUpgradeDataForDestroyedUnionFlag() {
    var unionMasterData = MasterFieldObject.Get((uint)EnumUtil.LordSquareId.UnionFlag);
    var unionMasterLevelData = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel((uint)EnumUtil.LordSquareId.UnionFlag, 1);
    var upgradeMasterData = MasterFieldObjectLevelUpgrade.Get( unionMasterLevelData.Id );

    string buildingName = "unionFlag";
    var currLevel = activeMapObj.field_object_level;
    var nextLevel = activeMapObj.field_object_level + 1;

    var mapData = AnimalMain.Instance.UserData;

    string type = "exp";

		ListEx<BuildingDetailGaugeData> gaugeDataList = new ListEx<BuildingDetailGaugeData>();

    int timeToUplevel = 0;
    string requirementName = null;
    int totalUpgradeRequirement = 0;
    bool hasPalaceLevelCondition = true;

    BuildingDetailUpgradeInfo upgradeData = null;
    bool canUpgrade = false;

    uint gems;
    uint materia;
    MasterFieldObjectLevelUpgrade.Type resource;
    // Only NoError enables the upgrade button. Lack of materia or alchemist keeps the palace
    // condition met but leaves the button disabled.
    var error = mapData.CanRepairUnionFlag ( activeMapObj, out gems, out materia, out resource );
    switch(error) {
      case Error.NoError ://The price and resources fulfilled work.
        canUpgrade = true;        
        hasPalaceLevelCondition = true;
        break;

      case Error.NotEnoughMateria://Body cannot sufficiently repaired resource.
      case Error.NoAlchemistAvailable:
        hasPalaceLevelCondition = true;
        break;

      case Error.NotEnoughPalaceLevel:
        hasPalaceLevelCondition = false;

        var mapDataLvMasterData = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel( (uint)EnumUtil.LordSquareId.UnionFlag, 1);
        var masterDataList = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(mapDataLvMasterData);  //floor,level etc
        // A palace-level shortfall must map to exactly one Palace unlock row. Anything else
        // throws.
        if(masterDataList.Count != 1) {
          throw new System.InvalidOperationException("unexpected # of unlocks " + masterDataList.Count );
        }
        var requirementMaster = masterDataList[0];
        if(requirementMaster.Type != MasterFieldObjectLevelUnlock.RequiredType.Palace) {
          throw new System.InvalidOperationException("unsupported type " + requirementMaster.Type );
        }
        totalUpgradeRequirement = (int)requirementMaster.Required;
        // Requirement text is the name of master object 100000, with the required level from the
        // unlock row.
        requirementName = MasterText.GetText ( MasterFieldObject.GetNameById( 100000u ) );
        break;

      default:
        // Any other error hides the palace condition and leaves the button disabled.
        hasPalaceLevelCondition = false;
        break;
    }

    var maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel((uint)EnumUtil.LordSquareId.UnionFlag);
    var unionStartingLvMasterId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel( (uint)EnumUtil.LordSquareId.UnionFlag, 1);
    var unionMaxLvMasterId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel( (uint)EnumUtil.LordSquareId.UnionFlag, maxLevel);
    
    uint totalCapacityNow = MasterFieldResourceLevel.GetCapacityByFieldObjectLevelIdAndType( unionStartingLvMasterId, (int)EnumUtil.ResourceType.TROOP );
    uint totalCapacityMax = MasterFieldResourceLevel.GetCapacityByFieldObjectLevelIdAndType( unionMaxLvMasterId, (int)EnumUtil.ResourceType.TROOP );
    gaugeDataList.Add(new BuildingDetailGaugeData("unit", 0, (int)totalCapacityNow, (int)totalCapacityMax));

    ushort startingHp;
    // The TryGet results are not checked, so an hp missing from master data shows the value the
    // out variable was left with.
    MasterFieldObjectLevel.TryGetHpByFieldObjectIdAndLevel( (uint)EnumUtil.LordSquareId.UnionFlag, 1, out startingHp );
    ushort maxHp;
    MasterFieldObjectLevel.TryGetHpByFieldObjectIdAndLevel( (uint)EnumUtil.LordSquareId.UnionFlag, maxLevel, out maxHp );
    gaugeDataList.Add(new BuildingDetailGaugeData("hp", 0, startingHp, maxHp));

    // Repair has no time cost, so timeToUplevel stays 0.
    upgradeData = new BuildingDetailUpgradeInfo(timeToUplevel, (byte)upgradeMasterData.ResourceType, (int)upgradeMasterData.ResourceQuantity, hasPalaceLevelCondition, requirementName, totalUpgradeRequirement, canUpgrade);

		return new BuildingDetailData ( buildingName, currLevel, nextLevel, type, gaugeDataList, null, null, string.Empty, upgradeData );
		}

	/// <summary>
	/// Builds the upgrade window data from the next level's master rows. Gauges show current, base
	/// and gain values, and upgrade info holds time, resource cost, palace requirement and whether
	/// the button is enabled.
	/// </summary>
	BuildingDetailData CreateBuildingUpgradeData() {
		MasterFieldObject.Element buildingName = MasterFieldObject.Get( activeMapObj.master_field_object_id );
		// The next level is cast to byte before the lookup, and level.Id keys every per-level
		// master read below.
		MasterFieldObjectLevel.Element level = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(activeMapObj.master_field_object_id,(byte)(activeMapObj.field_object_level + 1));
    MasterFieldObjectLevelUpgrade.Element upgradeMaster = MasterFieldObjectLevelUpgrade.Get( level.Id );

		string type = string.Empty;  //"unit" "scroll" "exp" "defense"
		ListEx<BuildingDetailGaugeData> gauges = null;
		ListEx<BuildingDetailUnitData> units = null;
		BuildingDetailDefenseData armament = null;

    ushort hp, initialHp, maxHp;
    AnimalMain.Instance.UserData.GetHpInfo( activeMapObj.id, out hp, out initialHp, out maxHp );
    uint gems;
    uint materia;
    MasterFieldObjectLevelUpgrade.Type resource;    
    Error error = AnimalMain.Instance.UserData.CanUpgradeBuilding ( activeMapObj, out gems, out materia, out resource );
    
    string requirementName = null;
    int totalUpgradeRequirement = 0;
    bool hasPalaceLevelCondition = true;    //Presence or absence of "Upgrade Palace"

    BuildingDetailUpgradeInfo upgradeData = null;   
    bool canUpgrade = false;

    // Override conditions. (lvUpWindowState override )
    if ( gems == 0 ) { canUpgrade = true; }

    // The error only decides the palace requirement text. The button state was already set from
    // gems above.
    switch(error) {
      case Error.NotEnoughMateria:
      case Error.NoAlchemistAvailable:    // Body cannot sufficiently repaired resource.
      case Error.NoError:                 // The price and resources fulfilled work.
        hasPalaceLevelCondition = true;
        break;
      case Error.NotEnoughPalaceLevel:
        hasPalaceLevelCondition = false;

        //floor,level etc
        var masterDataList = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId ( level.Id );
        if(masterDataList.Count != 1) {
          throw new System.InvalidOperationException("unexpected # of unlocks " + masterDataList.Count );
        }
        var requirementMaster = masterDataList[0];
        if(requirementMaster.Type != MasterFieldObjectLevelUnlock.RequiredType.Palace) {
          throw new System.InvalidOperationException("unsupported type " + requirementMaster.Type );
        }

        requirementName = MasterText.GetText ( MasterFieldObject.GetNameById( 100000u ) );
        totalUpgradeRequirement = (int)requirementMaster.Required;
        break;

      // Any other error name appears as the requirement text.
      default:
        hasPalaceLevelCondition = false;  //Whether or not default, and never happen
        requirementName = error.ToString();
        break;
    }

		// Traps, nature objects and types without a case get null gauges here.
		switch (buildingName.Type) {

    case MasterFieldObject.ObjectType.GENERAL_FACILITY:
      //Barrack (available soldiers), etc
      gauges = CreateGeneralFacilityUpgradeGauges(ref type);
      if (type.Equals("scroll")) CreateUnitsScroll(ref units);

			gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, maxHp));
      break;
    
		case MasterFieldObject.ObjectType.FENCE_FACILITY:
      gauges = new ListEx<BuildingDetailGaugeData>();
      gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, maxHp));
      break;

    case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
      {
        byte productType = MasterFieldResourceLevel.GetTypeByFieldObjectLevelId( level.Id )[0];
        var productInfo = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType( level.Id, productType );
        BuildingDetailGaugeData gaugeData = null;

        gauges = new ListEx<BuildingDetailGaugeData>();
        if ( productInfo.Type == (byte)EnumUtil.ResourceType.MATERIA ) {
          uint materiaAmount;
          uint storageAmount;
          uint pro;
          AnimalMain.Instance.UserData.GetMateriaInfo( activeMapObj.id, out materiaAmount, out storageAmount, out pro );
          gaugeData = new BuildingDetailGaugeData("materiaAmount", (int)materiaAmount, (int)storageAmount, (int)pro);
          gauges.Add ( gaugeData );

          // Add materiaMine-special-gauge
          if(activeMapObj.master_field_object_id == 103000) {
            uint productionSpeedLv;
            uint productionSpeed;
            uint nextProductionSpeedLv;
            AnimalMain.Instance.UserData.GetProductionRateInfo( activeMapObj.id, out productionSpeedLv, out productionSpeed, out nextProductionSpeedLv );
            gauges.Add ( new BuildingDetailGaugeData( "materiaMine", (int)productionSpeedLv, (int)productionSpeed, (int)nextProductionSpeedLv ) );
          }
        }
        else if ( productInfo.Type == (byte)EnumUtil.ResourceType.ARTIFACT ) {
          uint orbAmount;
          uint maxAmount;
          uint increaseAmount;
          AnimalMain.Instance.UserData.GetOrbInfo( activeMapObj.id, out orbAmount, out maxAmount, out increaseAmount );
          gaugeData = new BuildingDetailGaugeData("orb", (int)orbAmount, (int)maxAmount, (int)increaseAmount);
          gauges.Add ( gaugeData );
        }

        gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, maxHp));
        type = "exp";
      }
    break;

		case MasterFieldObject.ObjectType.TRAP:
      break;

		case MasterFieldObject.ObjectType.ARTILLERY:
			var artilleryData = MasterFieldMilitary.Get( activeMapObj.master_field_object_id );
			var artilleryLvData = MasterFieldMilitaryLevel.Get( level.Id );

      string attackRangeStr = null;
      if( artilleryLvData.MinimumAttackRange == 0 ) {
        attackRangeStr = MasterText.GetText( 10000202u ).Replace("#{Minimum} ~ ", string.Empty).Replace("#{Max}", (artilleryLvData.AttackRange/10).ToString());
      }
      else {
        attackRangeStr = MasterText.GetText( 10000202u ).Replace("#{Minimum}", (artilleryLvData.MinimumAttackRange/10).ToString()).Replace("#{Max}", (artilleryLvData.AttackRange/10).ToString());
      }
			var attackAreaStr = artilleryLvData.AttackArea == 0 ? MasterText.GetText( 10000200u ) : MasterText.GetText( 10000201u );
			var attackTarget = MasterText.GetText( 10000000u + artilleryData.AttackTarget );
			var priorityTarget = MasterText.GetText( 10000100u + artilleryData.PriorityTarget );
			gauges = new ListEx<BuildingDetailGaugeData>();

      uint damage, initialDamage, damageByLevelup;
      AnimalMain.Instance.UserData.GetDamageInfo( activeMapObj.id, out damage, out initialDamage, out damageByLevelup );
      gauges.Add(new BuildingDetailGaugeData("damage", (int)damage, (int)initialDamage, (int)damageByLevelup));

      // Same bullet gauge as in CreateBuildingDetailData, but it also shows the ammo gain and
      // compares against EnumUtil.ArtilleryId.UnionArtillery.
      if ( activeMapObj.master_field_object_id == (uint)EnumUtil.ArtilleryId.UnionArtillery ) {
        uint currentAmmo, initialAmmo, ammoByLevelup;
        AnimalMain.Instance.UserData.GetAmmoInfo( activeMapObj.id, out currentAmmo, out initialAmmo, out ammoByLevelup );
        gauges.Add(new BuildingDetailGaugeData("bullet", (int)currentAmmo, (int)initialAmmo, (int)ammoByLevelup));
      }
      
      gauges.Add(new BuildingDetailGaugeData("hp", hp, initialHp, maxHp));

			armament = new BuildingDetailDefenseData ( attackRangeStr, attackAreaStr, attackTarget, priorityTarget, false );
			type = "defense";
			break;

		case MasterFieldObject.ObjectType.NATURE_OBJECT:
			//none
      break;
		}

    // Time and cost come from the next level's upgrade row.
    upgradeData = new BuildingDetailUpgradeInfo((int)upgradeMaster.TimeToComplete, (byte)upgradeMaster.ResourceType, (int)upgradeMaster.ResourceQuantity, hasPalaceLevelCondition, requirementName, totalUpgradeRequirement, canUpgrade);

		return new BuildingDetailData ( buildingName.NameLwf, activeMapObj.field_object_level, activeMapObj.field_object_level + 1, type, gauges, units, armament, string.Empty, upgradeData );
	}

	/// <summary>
	/// Gauges for the info window of a general facility, keyed by master id. It also sets type. Ids
	/// with no case return an empty list and leave type as the caller passed it.
	/// </summary>
	ListEx<BuildingDetailGaugeData> CreateGeneralFacilityGauges( ref string type ) {
    ListEx<BuildingDetailGaugeData> gaugeList = new ListEx<BuildingDetailGaugeData>();

    switch (activeMapObj.master_field_object_id){
      case 100000:
        uint materiaAmount, materiaMax;
        AnimalMain.Instance.UserData.GetMateriaInfo( activeMapObj.id, out materiaAmount, out materiaMax );

        uint orbAmount, maxArtifacts;
        AnimalMain.Instance.UserData.GetOrbInfo( activeMapObj.id, out orbAmount, out maxArtifacts );

        gaugeList.Add(new BuildingDetailGaugeData("materiaAmount", (int)materiaAmount, (int)materiaMax, 0));
        gaugeList.Add(new BuildingDetailGaugeData("orb", (int)orbAmount, (int)maxArtifacts, 0));
        type = "exp";
        break;
      case 104000:
        uint unitsQty, unitsMax;
        AnimalMain.Instance.UserData.GetUnitsCapacityInfo( activeMapObj.id, out unitsQty, out unitsMax );

        gaugeList.Add(new BuildingDetailGaugeData("unit_make", (int)unitsQty, (int)unitsMax, 0));
        type = "exp";
        break;
      // These ids show no extra gauges, only the hp gauge the caller adds.
      case 106000:
      case 107000:
      case 108000:
      case 109000: /* without field or stat gauge */
        type = "exp";
        break;
      // Only these two ids choose "scroll" in the info view, so only they get a units scroll
      // there.
      case 105000:
      case 110000:
        AnimalMain.Instance.UserData.GetUnitsCapacityInfo( activeMapObj.id, out unitsQty, out unitsMax );
        gaugeList.Add(new BuildingDetailGaugeData("unit", (int)unitsQty, (int)unitsMax, 0));
        type = "scroll";
        break;
    }

		return gaugeList;
	}

	/// <summary>
	/// Upgrade window counterpart of CreateGeneralFacilityGauges, with a gain value in each gauge.
	/// The types differ: here 100000 and 104000 choose "scroll" and 105000 and 110000 choose "exp",
	/// the reverse of the info view.
	/// </summary>
	ListEx<BuildingDetailGaugeData> CreateGeneralFacilityUpgradeGauges( ref string type ) {
    ListEx<BuildingDetailGaugeData> gaugeList = new ListEx<BuildingDetailGaugeData>();

    switch (activeMapObj.master_field_object_id){
      case 100000: //bulding gauges... Palace
        uint materiaAmount, materiaMax, materiaIncrease;
        AnimalMain.Instance.UserData.GetMateriaInfo( activeMapObj.id, out materiaAmount, out materiaMax, out materiaIncrease );

        uint orbAmount, maxArtifacts, orbIncrease;
        AnimalMain.Instance.UserData.GetOrbInfo( activeMapObj.id, out orbAmount, out maxArtifacts, out orbIncrease );

        gaugeList.Add(new BuildingDetailGaugeData("materiaAmount", (int)materiaAmount, (int)materiaMax, (int)materiaIncrease));
        gaugeList.Add(new BuildingDetailGaugeData("orb", (int)orbAmount, (int)maxArtifacts, (int)orbIncrease));
        type = "scroll";
        break;
      case 104000:   //Barracks. Units only.
        uint unitsQty, unitsMax, unitsIncrease;
        AnimalMain.Instance.UserData.GetUnitsCapacityInfo( activeMapObj.id, out unitsQty, out unitsMax, out unitsIncrease );

        gaugeList.Add(new BuildingDetailGaugeData("unit_make", (int)unitsQty, (int)unitsMax, (int)unitsIncrease));
        type = "scroll";
        break;
      case 106000:
      case 109000:
        type = "exp";
        break;
      case 105000:
      case 110000:
        AnimalMain.Instance.UserData.GetUnitsCapacityInfo( activeMapObj.id, out unitsQty, out unitsMax, out unitsIncrease );

        gaugeList.Add(new BuildingDetailGaugeData("unit", (int)unitsQty, (int)unitsMax, (int)unitsIncrease));
        type = "exp";
        break;
      default:
        break;
    }

    return gaugeList;
	}

	/// <summary>
	/// Fills the scroll list for the ids that have one. Other ids leave units unchanged, which is
	/// null in both callers.
	/// </summary>
	void CreateUnitsScroll( ref ListEx<BuildingDetailUnitData> units ) {
    switch (activeMapObj.master_field_object_id){
      case 110000:
        units = AnimalMain.Instance.UserData.GetUnionFlagUnitsInfo();
        break;
  		case 105000:
        units = AnimalMain.Instance.UserData.GetGateUnitsInfo();
        break;
  		case 104000:
        units = AnimalMain.Instance.UserData.GetBarrackUnlockUnitsInfo( this.activeMapObj );
        break;
      case 100000:
        units = AnimalMain.Instance.UserData.GetPalaceUnlockBuildingsInfo( this.activeMapObj );
        break;
    }
	}

  /// <summary>
  /// Opens the lord level-up window and sets isLordUpgrading. The init callback picks the upgrading
  /// or idle layout from that flag. It is passed to OpenTipDialog as its callback, not called
  /// directly.
  /// </summary>
  void DisplayLordLevelup() {
    LordLevelUpData lordLeveupData;
    bool canUpgrade;
    var mapData = AnimalMain.Instance.UserData;

    this.isLordUpgrading = mapData.GetLordLevelUpData( activeMapObj, out lordLeveupData, out canUpgrade );

    // The lord's name doubles as the window's layer id.
    string uiLayerID = lordLeveupData.LordName;
    ViewEngine.GetInstance().AddWindowUI (
      "lordLevelUp",
      delegate (object uiController) {
        var lordLevelUp = uiController as Ui.LordLevelUp;

        if ( this.isLordUpgrading ) {
          // during UpGrade
          lordLevelUp.initAfter ( lordLeveupData );
        }
        else {
          // NO UpGrade or Never
          lordLevelUp.initBefore ( lordLeveupData, canUpgrade );
        }
      }, null, null, false, uiLayerID
    );
  }

  void DisplaySoldierLevelup() {
    // Get latest data

    ListEx<SoldierLevelupData> soldierLeveupDataList = null;
    LevelupData lvUpData                             = null;
    var mapData                                      = AnimalMain.Instance.UserData;
    // Also sets isSoldierUpgrading and both countdown fields before the window opens, so
    // StateTrainTroops has valid values on its first frame.
    this.isSoldierUpgrading                          = mapData.GetSoldierLevelUp ( out soldierLeveupDataList, out lvUpData );

    if(this.isSoldierUpgrading) {
      solLvUpBeforeTimeLeft = lvUpData.RestTime;
      solLvUpCurrentTimeLeft = lvUpData.RestTime;
    }

    ViewEngine.GetInstance().AddWindowUI (
      "soldierLevelup",
      delegate (object uiController) {
        var soldierLVUp = uiController as Ui.SoldierLevelup;
        soldierLVUp.init ( soldierLeveupDataList, this.isSoldierUpgrading, lvUpData );
      }, null, null, false, null
    );
  }

  /// <summary>
  /// Opens the lord selection list for the active object. The close callback ReCheckTarget lets
  /// StateChangeLord return to the menu.
  /// </summary>
  public void ShowLordChangeWindow() {
    ListEx<LordSelectData> lordList = AnimalMain.Instance.UserData.GetLordsInfo(this.activeMapObj);
    ViewEngine.GetInstance().AddWindowUI(
      "lordSelectScroll", delegate(object c) {
        var tmp = c as LordSelectScroll;
        tmp.init(lordList, true, false);
      }, delegate() {
        this.ReCheckTarget();
      }, null, false, null
    );
  }

  /// <summary>
  /// Opens the barrack production window. A true argument starts a new empty reservation list,
  /// while false keeps the current one when coming back from a soldier detail. soldierInfo is
  /// filled only when the init callback runs.
  /// </summary>
  public void DisplaySoldierProductionMenu (bool clearReservedQueue) {
    if(clearReservedQueue) {
      this.reservedSoldiers = new ListEx<BarrackSoldierMakeData>();
    }

    ViewEngine.GetInstance().AddWindowUI(
      "barrackMenu", delegate(object c) {
        ListEx<BarrackSoldierMakeData> producingQueue;
        int producingQueueMax;
        uint producingSoldierId;
        uint totalCapacity;
        int totalTimeRemainsToProduceCurrentSoldier;  // in fact typed in int
        ListEx<BarrackSoldierData> unlockedSoldiers;

        int timeRemainsToProduceCurrentSoldier;
        int currentTroopCount;
        int maxTroopCount;

        bool canProduce;

        AnimalMain.Instance.UserData.GetProducingSoldierInfo(
          this.activeMapObj,
          this.reservedSoldiers,
          out currentTroopCount,
          out maxTroopCount,
          out producingQueue,
          out producingQueueMax,
          out timeRemainsToProduceCurrentSoldier,
          out totalTimeRemainsToProduceCurrentSoldier,
          out unlockedSoldiers,
          out producingSoldierId,
          out totalCapacity,
          out this.soldierInfo,
          out canProduce
        );

        var barrackMenu = c as BarrackMenu;
        // The window starts with an empty reserved list and producing id 0. StateNewTroops pushes
        // the real values on its first update.
        barrackMenu.init (
          new ListEx<BarrackSoldierMakeData>(),
          0,
          producingQueue,
          producingQueueMax,
          (int)totalCapacity,
          timeRemainsToProduceCurrentSoldier,
          totalTimeRemainsToProduceCurrentSoldier,
          unlockedSoldiers,
          currentTroopCount,
          maxTroopCount,
          canProduce
        );
      }, null, null, false, null
    );
  }

  /// <summary>
  /// Asks to cancel the object's build, upgrade or removal. The message depends on the state, with
  /// a refund percent for build and upgrade. Any other state throws InvalidOperationException. A
  /// positive materia overflow adds an extra line. OK cancels in user data.
  /// </summary>
  void ConfirmCancelDialog() {
    string message = null;

    MasterFieldObject.Element building = MasterFieldObject.Get( activeMapObj.master_field_object_id );
    long overflow = AnimalMain.Instance.UserData.GetCancelMateriaOverflow( this.activeMapObj );

    switch(this.activeMapObj.state) {
    case MapObject.State.Building:
      message = MasterText.GetText(11000003u).Replace("#{Name}", MasterText.GetText( building.Name )).Replace("#{Percent}", Converter.UpgradeCancelToRefundRate().ToString());
      break;
    case MapObject.State.Upgrading:
      message = MasterText.GetText(11000004u).Replace("#{Name}", MasterText.GetText( building.Name )).Replace("#{Percent}", Converter.UpgradeCancelToRefundRate().ToString());
      break;
    case MapObject.State.Removing:
      message = MasterText.GetText(11000005u);
      break;
    default:
      throw new System.InvalidOperationException("unknown state " + this.activeMapObj.state);
    }

    if ( overflow > 0 ) {
      message += MasterText.GetText( 11000006u ).Replace("#{Amount}", overflow.ToString() );
    }

    var mapData = ViewEngine.GetInstance();
    LwfPopupWindow.ButtonDelegator onOkClicked = delegate () {
      var data = AnimalMain.Instance.UserData;
      data.Cancel( this.activeMapObj );
      // If the object no longer exists after the cancel, canceled makes StateWaitBuilding finish
      // through StateCancel. Otherwise the menu is rebuilt with the new state.
      if ( this.activeMapObj == null || data.FindFieldObject(this.activeMapObj.id) == null ) {
        this.canceled = true;
      }
      else {
        this.ReCheckTarget();
      }
    };
    mapData.ShowPopup(
      LwfPopupWindow.WindowType.S,
      LwfPopupWindow.BackgroundType.NORMAL,
      LwfPopupWindow.Label.SHOW_OK_CANCEL,
      message,
      string.Empty,
      string.Empty,
      string.Empty,
      0, 0, 0, 0, 0, 0,
      null,
      null,
      null,
      onOkClicked,
      null,
      null,
      false
    );
  }

  /// <summary>
  /// Opens the lord skill edit window for the active object. Its close callback raises
  /// activeObjReverted, and StateLordSkillLevelUp polls that flag.
  /// </summary>
  public void DisplaySkillEdit() {
    SkillData skillData;
    AnimalMain.Instance.UserData.GetLordSkillEdit( this.activeMapObj, out skillData );
    ViewEngine.GetInstance().AddWindowUI(
      "skillEdit", delegate(object c) {
        var tmp = c as SkillEdit;
        tmp.init( skillData );
      }, delegate() {
        this.ReCheckTarget();
      }, null, false, null
    );
  }

  /// <summary>
  /// Lazily builds the crystal finish dialog for the lord level-up, then updates it until it ends.
  /// Success finishes the level-up. Both callbacks and the Done branch redraw, return to
  /// StateLordLevelUp and clear the field.
  /// </summary>
  void StateWaitFinishLordLvUp () {
    if(this.finishLordLvUpCrystalConsumptionAndPurchase == null) {
      LordLevelUpData lordLeveupData;
      bool canUpgrade;
      var mapData = AnimalMain.Instance.UserData;
      mapData.GetLordLevelUpData( activeMapObj, out lordLeveupData, out canUpgrade );

      uint required = (uint)lordLeveupData.NumPrice;
      // RP is the crystal shortfall. Example: a price of 50 with 30 crystals gives 20, and 80
      // crystals give 0.
      uint rp = required > (uint)AnimalMain.Instance.UserData.GetPlayerCrystal() ? required - (uint)AnimalMain.Instance.UserData.GetPlayerCrystal() : 0;

      this.finishLordLvUpCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
      this.finishLordLvUpCrystalConsumptionAndPurchase.Init( required, rp, delegate(object _) {
        this.FinishLordLevelUp();
        mStateMachine.SwitchTo(this.StateLordLevelUp);
        this.finishLordLvUpCrystalConsumptionAndPurchase = null;
      }, MasterText.GetText(11000024u), MasterText.GetText(11000025u), null, delegate(object _) {
        this.RefreshLordLevelup();
        mStateMachine.SwitchTo(this.StateLordLevelUp);
        this.finishLordLvUpCrystalConsumptionAndPurchase = null;
      }, null, null );
    }

    if(!this.finishLordLvUpCrystalConsumptionAndPurchase.Done) {
      this.finishLordLvUpCrystalConsumptionAndPurchase.Update();
    } else {
      this.RefreshLordLevelup();
      mStateMachine.SwitchTo(this.StateLordLevelUp);
      this.finishLordLvUpCrystalConsumptionAndPurchase = null;
    }
  }

  /// <summary>
  /// Runs the production speed-up dialog until Done, then returns to the barrack loop, which shows
  /// the new queues on its next update.
  /// </summary>
  void StateWaitNewTroopsWithCrystal () {
    this.crystalConsumptionAndPurchase.Update();
    if(this.crystalConsumptionAndPurchase.Done) {
      this.mStateMachine.SwitchTo(this.StateNewTroops);
    }
  }

  /// <summary>
  /// Waits for the decoration popup to close. OK removes the decoration and ends the interaction,
  /// and Cancel rebuilds the menu. Both flags are reset for the next use.
  /// </summary>
  void StateWaitRemoveDecoration() {
    if(this.isConfirmationForRemovingDecorationDone) {
      this.isConfirmationForRemovingDecorationDone = false;
      if(this.shouldRemoveDecoration) {
        this.shouldRemoveDecoration = false;
        AnimalMain.Instance.UserData.RemoveDecoration( activeMapObj );
        this.mStateMachine.SwitchTo(this.StateDone);
      } else {
        mStateMachine.SwitchTo(this.StateCheckTarget);
      }
    }
  }

  /// <summary>
  /// Waits for the reset dialog to finish, then redraws skill edit and clears the dialog before
  /// returning to the skill loop.
  /// </summary>
  void StateWaitResetSkillsWithCrystal () {
    if(!this.crystalConsumptionAndPurchase.Done) {
      this.crystalConsumptionAndPurchase.Update();
    } else {
      RefreshSkillEdit();
      this.crystalConsumptionAndPurchase = null;
      mStateMachine.SwitchTo(this.StateLordSkillLevelUp);
    }
  }

  /// <summary>
  /// Runs the treasure lottery until it is done and then ends the interaction.
  /// </summary>
  void StateWaitTreasureLottery() {
    treasureLottery.Update();

    if(treasureLottery.IsDone) {
      treasureLottery = null;

      this.mStateMachine.SwitchTo(this.StateDone);
    }
  }

  /// <summary>
  /// Creates the union screen on first entry. It opens on the detail tab when the player has joined
  /// a union and on the search tab otherwise. A chosen player is stored and the interaction ends.
  /// Otherwise the menu is rebuilt, which finishes at once for union-only instances.
  /// </summary>
  void StateWaitUnion() {
    if(this.unionState == null) {
      unionState = new Union();
      if (AnimalMain.Instance.UserData.PlayerHasJoinedUnion()) {
        unionState.Init( Union.DisplayType.TabDetail, 0 );
      } else {
        unionState.Init( Union.DisplayType.TabSearch, 0 );
      }
    }
    if( !unionState.Done ) {
      unionState.Update();
    } else {
      if(unionState.targetPlayerId != 0) {
        this.targetPlayerId = unionState.targetPlayerId;
        this.mStateMachine.SwitchTo(this.StateDone);
      } else {
        this.mStateMachine.SwitchTo(this.StateCheckTarget);
      }

      this.unionState = null;
    }
  }

  /// <summary>
  /// Lazily builds the crystal finish dialog for a building under construction, with the current
  /// crystal and materia cost. Success finishes it in user data. Both callbacks and the Done branch
  /// return to the menu and clear the field.
  /// </summary>
  void StateWaitUpgradeByCrystal () {
    if(this.buildingUpgradeCrystalConsumptionAndPurchase == null) {
      uint materiaRequired;
      uint crystalRequired;
      AnimalMain.Instance.UserData.CanFinishNow( this.activeMapObj, out materiaRequired, out crystalRequired );
      this.buildingUpgradeCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
      this.buildingUpgradeCrystalConsumptionAndPurchase.Init( crystalRequired, materiaRequired, delegate(object _) {
        AnimalMain.Instance.UserData.FinishNow( this.activeMapObj );
        this.mStateMachine.SwitchTo(this.StateCheckTarget);
        this.buildingUpgradeCrystalConsumptionAndPurchase = null;
      }, MasterText.GetText(11000024u), MasterText.GetText(11000025u), null, delegate(object _) {
        this.mStateMachine.SwitchTo(this.StateCheckTarget);
        this.buildingUpgradeCrystalConsumptionAndPurchase = null;
      }, null, null );
    }

    if(!this.buildingUpgradeCrystalConsumptionAndPurchase.Done) {
      this.buildingUpgradeCrystalConsumptionAndPurchase.Update();
    } else {
      this.mStateMachine.SwitchTo(this.StateCheckTarget);
      this.buildingUpgradeCrystalConsumptionAndPurchase = null;
    }
  }
}

}
