/*
 * Builds the context menu shown for a selected building: a row of one to six buttons that slide up
 * and fade in, plus a name plate with the building's level. The button set is chosen from the
 * building's state. Presses pass through a global interaction block and are turned into string
 * events. The constructor scales and places the menu, `init` builds the row, `reshow` fades it out
 * and then calls `init` again, `hide` fades it out and then sends ON_HIDE, and `finalize` detaches
 * everything. The file also holds a list-row view, the button and name plate wrappers, and two
 * data holders read from dictionaries.
 */
using System;
using System.Collections.Generic;
using LWF;
using Jalsato.Service.Susanoo.Ui;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// One row of a building detail list: an icon, a count, a "new" marker and an optional level
	/// counter, all found by instance name in the row movie.
	/// </summary>
	internal class BuildingDetailScrollUnit : ViewBase
	{
		//-----------------------------------------------
		// Member
		//-----------------------------------------------
		private NumDigit3 _numLv;
		private NumDigit3 _numPut;
		private Movie _newMc;
		private Movie _targetItem;
		
		//-----------------------------------------------
		// Operation
		//-----------------------------------------------
		public BuildingDetailScrollUnit(Movie mc) : base(mc)
		{
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv"));
			_numPut = new NumDigit3(this.mc.SearchMovieInstance("numPut"));
			_newMc = this.mc.SearchMovieInstance("newMc");
			_targetItem = this.mc.SearchMovieInstance("targetItem");
		}
		/// <summary>
		/// Passing `lvNum` of 0 or less hides the level counter and finalizes it, so the row shows
		/// no level at all.
		/// </summary>
		public void init(string name, int num, bool isNew, int lvNum = 0)
		{
			// The icon movie is attached under the label "icon", built from the prefix "icon." and
			// the name, so a name `x` loads "icon.x"; `finalize` detaches it by the same label.
			_attachLWF(_targetItem, "icon."+name, "icon");
			_numPut.setNum(num);
			_newMc.Visible = isNew;
			if(lvNum > 0)
			{
				_numLv.setNum(lvNum);
			}
			else
			{
				_numLv.setVisible(false);
				_numLv.finalize();
			}
		}
		/// <summary>
		/// Releases the icon and both counters, then the base view; call once the row is no longer
		/// shown.
		/// </summary>
		public override void finalize()
		{
			_targetItem.DetachLWFObject("icon");
			_targetItem = null;
			_numLv.finalize();
			_numLv = null;
			_numPut.finalize();
			_numPut = null;
			_newMc = null;

			base.finalize();
		}
	}
	
	/// <summary>
	/// The menu owns two lists kept side by side. `_emptyArr` holds the holder movies "empty0",
	/// "empty1" and so on, and `_btnArr` holds their buttons. Teardown and fade loops pair entry i
	/// of one list with entry i of the other.
	/// </summary>
	internal class BuildingMenu : ViewBase
	{
		//-----------------------------------------------
		// Member
		//-----------------------------------------------
		private ListEx<BtnBuildingMenu> _btnArr;
		private ListEx<Movie> _emptyArr;

		/// <summary>
		/// 1 on phones and 1.5 on tablets; the constructor applies it to both axes and to the
		/// centring maths.
		/// </summary>
		private float _mcScale = 1;
		private BuildNamePlateBuildingMenu _buildNamePlate;
		
		private static Dictionary<string, int> bte;
		
		/// <summary>
		/// Resting y of the name plate; `init` starts it 15 px lower and tweens it up to this
		/// value.
		/// </summary>
		private int BNP_Y = 437;
		/// <summary>
		/// Holder x positions for each possible button count, stepping by 136. The row for n
		/// buttons is `_emptyXArrArr[n-1]`.
		/// </summary>
		private ListEx<int> _emptyXArr1 = new ListEx<int>(){310};
		private ListEx<int> _emptyXArr2 = new ListEx<int>(){378,242};
		private ListEx<int> _emptyXArr3 = new ListEx<int>(){446,310,174};
		private ListEx<int> _emptyXArr4 = new ListEx<int>(){514,378,242,106};
		private ListEx<int> _emptyXArr5 = new ListEx<int>(){582,446,310,174,38};
		private ListEx<int> _emptyXArr6 = new ListEx<int>(){650,514,378,242,106,-30};
		private ListEx<ListEx<int> > _emptyXArrArr;
		/// <summary>
		/// The row chosen by the latest `init`; `_addBtn` reads it to place each holder.
		/// </summary>
		private ListEx<int> _emptyXArr;
		/// <summary>
		/// Resting y of every holder; entry tweens start 15 px lower, and exit tweens end there.
		/// </summary>
		private int EMPTY_Y = 502;
		
		/// <summary>
		/// Design size of the menu movie, used with `_mcScale` to centre it horizontally and pin it
		/// to the bottom of the screen.
		/// </summary>
		private int DEF_W = 960;
		private int DEF_H = 640;
		
		private bool _isHide;
		private ListEx<BuildButtonType> _btnLinkageArr;
		private BuildButtonType _pressBtnType;
		private int _selectedMapObjectId;
		private BtnBuildingMenu _getMateriaBtn;
		
		//-----------------------------------------------
		// Operation
		//-----------------------------------------------
		public BuildingMenu(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			// Index 0 holds the positions for one button, and index 5 the positions for six.
			_emptyXArrArr = new ListEx<ListEx<int> >()
			{
				_emptyXArr1,
				_emptyXArr2,
				_emptyXArr3,
				_emptyXArr4,
				_emptyXArr5,
				_emptyXArr6,
			};
			
			#region BuildNamePlateBuildingMenuの初期化
			
			// The plate stays hidden until `init` fills it in and fades it in.
			_buildNamePlate = new BuildNamePlateBuildingMenu(this.mc.SearchMovieInstance("buildNamePlate"));
			_buildNamePlate.setVisible(false);

			#endregion
			
			#region 配置処理
			
			if(isTablet)
			{
				_mcScale = 1.5f;
			}

			// Example on a 1280×960 tablet: the scale is 1.5, x = (1280 − 1440) / 2 = −80, and y =
			// 960 − 960 = 0. On a 960×640 phone both are 0.
			this.mc.scaleX = this.mc.scaleY = _mcScale;
			this.mc.x = (width - (DEF_W * _mcScale)) / 2f;
			this.mc.y = height - (DEF_H * _mcScale);
			
			#endregion
		}
		
		/// <summary>
		/// Rebuilds the whole button row for one building. `price` feeds the sell and trap-relocate
		/// buttons, `gemNum` feeds the gem and lord-recover buttons, and `resourceNum` feeds the
		/// remaining priced buttons.
		/// </summary>
		public void init(string buildName, string jBuildName, int selectedMapObjectId, int buildGrade, bool isUpgrating, bool isMaxLevel, bool isAnyTrapDestroyed, int resourceNum = 0, int gemNum = 0, int price = 0, bool isLordRecovering = false, bool isJoinedUnion = false)
		{
			// `_emptyArr` is null only before the first build. On later calls, such as from
			// `reshow`, the previous buttons and holders are detached here before new ones are
			// made under the same names.
			if(_emptyArr != null)
			{
				for(int i=0,l=_emptyArr.Length; i<l; ++i)
				{
					BtnBuildingMenu btn = _btnArr[i];
					string btnName = btn.getBuildButtonType().getName();
					btn.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
					btn.finalize();
					Movie emptyMc = _emptyArr[i];
					emptyMc.DetachMovie(btnName);
					btn = null;
					// Matches the "empty"+index name that `_addBtn` gives each holder.
					mc.DetachMovie("empty" + i);
					emptyMc = null;
				}
			}
			
			_isHide = false;
			_selectedMapObjectId = selectedMapObjectId;

			BuildMenuType buildMenuType = BuildMenuType.getTypeByName(buildName);
			// The first matching branch wins. While upgrading, the updating list is always used.
			// Otherwise: a "lordSquare…" building that is recovering gets the extra list; a
			// "trap…" building with a nonzero price gets the updating list; exactly "unionFlag"
			// with a joined union gets the extra list; anything else gets the normal list.
			if(!isUpgrating)
			{
				if(buildName.StartsWith ("lordSquare") && isLordRecovering )
				{
					_btnLinkageArr = buildMenuType.getExtra();
				}
				else if(buildName.StartsWith ("trap") && price != 0)
				{
					_btnLinkageArr = buildMenuType.getUpdating();
				}
				else if(buildName.Equals("unionFlag") && isJoinedUnion)
				{
					_btnLinkageArr = buildMenuType.getExtra();
				}
				else
				{
					_btnLinkageArr = buildMenuType.getNormal();
				}
			}
			else
			{
				_btnLinkageArr = buildMenuType.getUpdating();
			}
			
			// At max level the upgrade button is dropped. This does not happen during an upgrade,
			// because the updating list is used then.
			if(isMaxLevel && !isUpgrating)
			{
				int ii = _btnLinkageArr.IndexOf(BuildButtonType.UPGRADE);
				if(ii != -1)
				{
					_btnLinkageArr.RemoveAt(ii);
				}
			}
			
			// With no destroyed trap, both trap-relocate buttons are removed; each is removed only
			// if present.
			if(!isAnyTrapDestroyed)
			{
				int ii = _btnLinkageArr.IndexOf(BuildButtonType.TRAP_ALL_RELOCATE);
				if(ii != -1)
				{
					_btnLinkageArr.RemoveAt(ii);
				}
				ii = _btnLinkageArr.IndexOf(BuildButtonType.TRAP_RELOCATE);
				if(ii != -1)
				{
					_btnLinkageArr.RemoveAt(ii);
				}
			}
			
			// The count after the removals picks the x row. For example, 3 buttons select
			// {446,310,174}. The count must be between 1 and 6 to index `_emptyXArrArr`.
			_emptyXArr = _emptyXArrArr[_btnLinkageArr.Length-1];
			
			#region Empty&Btnの初期化
			
			_emptyArr = new ListEx<Movie>();
			_btnArr = new ListEx<BtnBuildingMenu>();
			
			int len = _btnLinkageArr.Length;
			for (int i = 0; i < len; i++)
			{
				BuildButtonType buildButtonType = _btnLinkageArr[i];
				// The sell buttons and single trap relocate show `price`; every other type gets
				// `resourceNum` here.
				int resourceLocalNum = (buildButtonType == BuildButtonType.SELL_MATERIA || buildButtonType == BuildButtonType.SELL_ORB || buildButtonType == BuildButtonType.TRAP_RELOCATE) ? price : resourceNum;
				// Only these types get a number. Gem and lord-recover buttons show `gemNum`, and
				// all other types get 0, which `_addBtn` leaves unset.
				if(	buildButtonType == BuildButtonType.UPGRADE ||
				   buildButtonType == BuildButtonType.REMOVE ||
				   buildButtonType == BuildButtonType.SELL_MATERIA ||
				   buildButtonType == BuildButtonType.SELL_ORB ||
				   buildButtonType == BuildButtonType.TRAP_ALL_RELOCATE ||
				   buildButtonType == BuildButtonType.TRAP_RELOCATE ||
				   buildButtonType == BuildButtonType.DESTROYED_UNION_FLAG_REPAIR)
				{
					_addBtn(len, i, buildButtonType, resourceLocalNum);
				}
				else if(buildButtonType == BuildButtonType.USE_GEM ||
				   buildButtonType == BuildButtonType.LORD_RECOVER)
				{
					_addBtn(len, i, buildButtonType, gemNum);
				}
				else
				{
					_addBtn(len, i, buildButtonType, 0);
				}
			}
			
			#endregion
			
			#region Nameplateの初期化
			
			_buildNamePlate.init(jBuildName, buildGrade);
			_buildNamePlate.setAlpha(0f);
			_buildNamePlate.setVisible(true);
			// The plate starts transparent and 15 px low, then tweens to full alpha at `BNP_Y`
			// over a duration of 5.
			_buildNamePlate.setY(BNP_Y + 15);
			_buildNamePlate.AddTween().Alpha(1f).Y(BNP_Y).Duration (5).Start();
			
			#endregion
		}
		
		/// <summary>
		/// Creates holder "empty"+`num` and attaches the button movie for `buildButtonType` into
		/// it. X comes from the reversed index `len-1-num`. With `len` 3, button 0 sits at 174 and
		/// button 2 at 446, so list order runs left to right. The tween delay uses the same
		/// reversed index, so the rightmost button starts first.
		/// </summary>
		private void _addBtn(int len, int num, BuildButtonType buildButtonType, int resourceNum = 0)
		{
			// Captured so the press lambda calls back into this menu.
			BuildingMenu self = this;
			
			Movie empty = mc.AttachEmptyMovie("empty"+num);
			empty.y = this.EMPTY_Y + 15;
			empty.x = _emptyXArr[len-1-num];
			// Holders begin transparent and 15 px below `EMPTY_Y`; the tween inside the attach
			// callback brings them up.
			empty.alpha = 0f;
			
			_emptyArr.Add(empty);
			
			// The first lambda wraps the attached movie as a button and wires it up. The later
			// lambda re-checks the get-materia button's state each time it runs, but only once
			// that button exists.
			empty.AttachMovie(buildButtonType.getLinkage(), buildButtonType.getName(), -1, false, null,
			                  (__movie)=>
			                  {
							BtnBuildingMenu btn = new BtnBuildingMenu(__movie);
							btn.init();
							btn.setData(buildButtonType);
							// A zero amount skips `setResourceNum`, so the counter keeps whatever
							// the movie shows by default.
							if(resourceNum != 0)
							{
								btn.setResourceNum(resourceNum);
							}

							// A press is ignored while interaction is blocked. Otherwise
							// interaction is blocked first, with the arguments shown, before
							// dispatching, so a quick second press is dropped by the check above.
							btn.AddEH(SubButton.PRESS,()=> {
								if (ViewEngine.GetInstance().IsInteractionBlocked)
								{
									return;
								}

								ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
								self._onPress(btn.getBuildButtonType());
							});
			                          	_btnArr.Add(btn);
			                          	TweenLWF.LWFTween.AddTween(empty).Y(EMPTY_Y).Alpha(1f).Duration(5).Delay(len-1-num).Start();
			                          	
			                          	// Remembered so its enabled state can follow the available
			                          	// materia amount.
			                          	if(buildButtonType == BuildButtonType.GET_MATERIA)
			                          	{
			                          		_getMateriaBtn = btn;
			                          		GetMateriaBtnStateChange();
			                          	}
			                          },
			null,
			null,
			(__movie)=>
			{
							if(_getMateriaBtn != null)
							{
								GetMateriaBtnStateChange();
							}
			},null);
		}

		/// <summary>
		/// Asks user data how much materia is ready at the selected map object. It enables the
		/// button for a nonzero amount and disables it for zero, calling `enable` or `disable` only
		/// when the state actually changes. Requires `_getMateriaBtn` to be set.
		/// </summary>
		private void GetMateriaBtnStateChange()
		{
			uint outAmount, outSecs;
			AnimalMain.Instance.UserData.GetMateriaInfo(_selectedMapObjectId, out outAmount, out outSecs);
			
			if (outAmount != 0)
			{
				if(!_getMateriaBtn.isEnabled())
				{
					_getMateriaBtn.enable();
				}
			}
			else
			{
				if(_getMateriaBtn.isEnabled())
				{
					_getMateriaBtn.disable ();
				}
			}
		}

		/// <summary>
		/// Stores the pressed type for `getBtnType`, then maps the type's name to a
		/// `BuildingMenuEvent` constant. A name not listed sends no event, but the type is still
		/// recorded.
		/// </summary>
		private void _onPress(BuildButtonType buildButtonType)
		{
			_pressBtnType = buildButtonType;
			switch(_pressBtnType.getName ())
			{
				case "btnBuildingMenuCancelUpdate":
					DispatchE(BuildingMenuEvent.ON_PRESS_CANCEL);
					break;
				case "btnBuildingMenuChangeRange":
					DispatchE(BuildingMenuEvent.ON_PRESS_CHANGE_RANGE);
					break;
				case "btnBuildingMenuFenceRotate":
					DispatchE(BuildingMenuEvent.ON_PRESS_FENCE_ROTATE);
					break;
				case "btnBuildingMenuFenceSelect":
					DispatchE(BuildingMenuEvent.ON_PRESS_FENCE_SELECT);
					break;
				case "btnBuildingMenuGetMateria":
					DispatchE(BuildingMenuEvent.ON_PRESS_GET_MATERIA);
					break;
				case "btnBuildingMenuInfo":
					DispatchE(BuildingMenuEvent.ON_PRESS_INFO);
					break;
				case "btnBuildingMenuLordChange":
					DispatchE(BuildingMenuEvent.ON_PRESS_LORD_CHANGE);
					break;
				case "btnBuildingMenuLordLevelUp":
					DispatchE(BuildingMenuEvent.ON_PRESS_LORD_LEVELUP);
					break;
				case "btnBuildingMenuLordSkill":
					DispatchE(BuildingMenuEvent.ON_PRESS_LORD_SKILL);
					break;
				case "btnBuildingMenuPlanSave":
					DispatchE(BuildingMenuEvent.ON_PRESS_PLAN_SAVE);
					break;
				case "btnBuildingMenuPlanUse":
					DispatchE(BuildingMenuEvent.ON_PRESS_PLAN_USE);
					break;
				case "btnBuildingMenuReload":
					DispatchE(BuildingMenuEvent.ON_PRESS_RELOAD);
					break;
				case "btnBuildingMenuRemove":
					DispatchE(BuildingMenuEvent.ON_PRESS_REMOVE);
					break;
				case "btnBuildingMenuRuneEquip":
					DispatchE(BuildingMenuEvent.ON_PRESS_RUNE_EQUIP);
					break;
				case "btnBuildingMenuRuneRepair":
					DispatchE(BuildingMenuEvent.ON_PRESS_RUNE_REPAIR);
					break;
				case "btnBuildingMenuSellMateria":
					DispatchE(BuildingMenuEvent.ON_PRESS_SELL_MATERIA);
					break;
				case "btnBuildingMenuSellOrb":
					DispatchE(BuildingMenuEvent.ON_PRESS_SELL_ORB);
					break;
				case "btnBuildingMenuSoldierMake":
					DispatchE(BuildingMenuEvent.ON_PRESS_SOLDIER_MAKE);
					break;
				case "btnBuildingMenuSoldierRequest":
					DispatchE(BuildingMenuEvent.ON_PRESS_SOLDIER_REQUEST);
					break;
				case "btnBuildingMenuTraining":
					DispatchE(BuildingMenuEvent.ON_PRESS_TRAINING);
					break;
				case "btnBuildingMenuTrapAllSelect":
					DispatchE(BuildingMenuEvent.ON_PRESS_TRAP_ALLRELOCATE);
					break;
				case "btnBuildingMenuTrapRelocate":
					DispatchE(BuildingMenuEvent.ON_PRESS_TRAP_RELOCATE);
					break;
				case "btnBuildingMenuUnionDetail":
					DispatchE(BuildingMenuEvent.ON_PRESS_UNION_DETAIL);
					break;
				case "btnBuildingMenuUnionSearch":
					DispatchE(BuildingMenuEvent.ON_PRESS_UNION_SEARCH);
					break;
				case "btnBuildingMenuUpdate":
					DispatchE(BuildingMenuEvent.ON_PRESS_UPGRADE);
					break;
				case "btnBuildingMenuUseGem":
					DispatchE(BuildingMenuEvent.ON_PRESS_USE_GEM);
					break;
				case "btnBuildingMenuLordRecover":
					DispatchE(BuildingMenuEvent.ON_PRESS_LORD_RECOVER);
					break;
				case "btnBuildingMenuRepair":
					DispatchE(BuildingMenuEvent.ON_PRESS_DESTROYED_UNION_FLAG_REPAIR);
					break;
				case "btnBuildingMenuInfoUnionFlagDestroy":
					DispatchE(BuildingMenuEvent.ON_PRESS_INFO_DESTROYED_UNION_FLAG);
					break;
				case "btnBuildingMenuRemoveNoMoney":
					DispatchE(BuildingMenuEvent.ON_PRESS_REMOVE_NO_RESOURCE);
					break;
			}
		}
		
		/// <summary>
		/// The type of the most recent press handled by `_onPress`; null until a press has been
		/// handled.
		/// </summary>
		public BuildButtonType getBtnType()
		{
			return _pressBtnType;
		}
		
		/// <summary>
		/// Takes the same arguments as `init`. Current buttons lose their press handlers at once,
		/// so they cannot fire while fading. Holders fade and drop with delays equal to their
		/// index. When the last holder, which has the longest delay, finishes, `init` runs with the
		/// new arguments and replaces the row.
		/// </summary>
		public void reshow(string buildName, string jBuildName, int selectedMapObjectId, int buildGrade, bool isUpgrating, bool isMaxLevel, bool isAnyTrapDestroyed, int resouseNum = 0, int gemNum = 0, int price = 0, bool isLordRecovering = false, bool isJoinedUnion = false)
		{
			BuildingMenu self = this;
			
			_isHide = false;
			// Cleared so the get-materia refresh never targets a button from the row being
			// replaced.
			_getMateriaBtn = null;
			
			for(int i=0,l=_emptyArr.Length; i<l; ++i)
			{
				BtnBuildingMenu btn = _btnArr[i];
				string btnName = btn.getBuildButtonType().getName();
				btn.ClearEH(SubButton.PRESS);
				Movie emptyMc = _emptyArr[i];
				if(i < l-1)
				{
					TweenLWF.LWFTween.AddTween(emptyMc).Y(EMPTY_Y+15).Alpha(0f).Duration(5).Delay(i).Start();
				}
				else
				{
					// Stops tweens still running on the last holder so the fade-out that carries
					// the `init` callback is the only one driving it.
					TweenLWF.LWFTween.StopTweens (emptyMc);
					TweenLWF.LWFTween.AddTween(emptyMc).Y(EMPTY_Y+15).Alpha(0f).Duration(5).Delay(i)
						.OnComplete(
						(__mc)=>
						{
							self.init(buildName, jBuildName, selectedMapObjectId, buildGrade, isUpgrating, isMaxLevel, isAnyTrapDestroyed, resouseNum, gemNum, price, isLordRecovering, isJoinedUnion);
						}
						).Start();
				}
			}
			
			_buildNamePlate.AddTween().Alpha(0f).Duration(5).Start();
		}
		
		/// <summary>
		/// Runs once per shown menu; `_isHide` blocks repeat calls until `init` resets it. Buttons
		/// vanish and lose their handlers at once, while the holders and plate fade. ON_HIDE is
		/// sent when the last holder's fade completes.
		/// </summary>
		public void hide()
		{
			if(_isHide) return;
			_isHide = true;
			
			BuildingMenu self = this;
			
			for(int i=0,l=_emptyArr.Length; i<l; ++i)
			{
				BtnBuildingMenu btn = _btnArr[i];
				btn.setVisible(false);
				string btnName = btn.getBuildButtonType().getName();
				btn.ClearEH(SubButton.PRESS);
				Movie emptyMc = _emptyArr[i];
				if(i < l-1)
				{
					TweenLWF.LWFTween.AddTween(emptyMc).Y(EMPTY_Y+15).Alpha(0f).Duration(5).Delay(i).Start();
				}
				else
				{
					TweenLWF.LWFTween.AddTween(emptyMc).Y(EMPTY_Y+15).Alpha(0f).Duration(5).Delay(i)
						.OnComplete(
						(__mc)=>
						{
							self.DispatchE(BuildingMenuEvent.ON_HIDE);
						}
						).Start();
				}
			}
			
			_buildNamePlate.AddTween().Alpha(0f).Duration(5).Start();
		}
		
		public bool HideState()
		{
			return _isHide;
		}
		
		/// <summary>
		/// Same teardown as the start of `init`, then drops the lists and the name plate. Requires
		/// `init` to have run, because `_emptyArr` is read without a null check.
		/// </summary>
		public override void finalize()
		{
			for(int i=0,l=_emptyArr.Length; i<l; ++i)
			{
				BtnBuildingMenu btn = _btnArr[i];
				string btnName = btn.getBuildButtonType().getName();
				btn.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
				btn.finalize();
				Movie emptyMc = _emptyArr[i];
				emptyMc.DetachMovie(btnName);
				btn = null;
				mc.DetachMovie("empty" + i);
				emptyMc = null;
			}
			_btnArr = null;
			_emptyArr = null;

			_btnLinkageArr = null;

			_getMateriaBtn = null;

			_buildNamePlate.finalize();
			_buildNamePlate = null;
			
			base.finalize();
		}
	}
	
	/// <summary>
	/// Event names passed to `DispatchE`: ON_HIDE from `hide`, the rest from `_onPress`.
	/// </summary>
	internal class BuildingMenuEvent
	{
		public const string ON_HIDE = "ON_HIDE_BUILDINGMENU";
		public const string ON_PRESS_INFO = "ON_PRESS_INFO_BUILDINGMENU";
		public const string ON_PRESS_UPGRADE = "ON_PRESS_UPGRADE_BUILDINGMENU";
		public const string ON_PRESS_CANCEL = "ON_PRESS_CANCEL_BUILDINGMENU";
		public const string ON_PRESS_USE_GEM = "ON_PRESS_USE_GEM_BUILDINGMENU";
		public const string ON_PRESS_GET_MATERIA = "ON_PRESS_GET_MATERIA_BUILDINGMENU";
		public const string ON_PRESS_SELL_MATERIA = "ON_PRESS_SELL_MATERIA_BUILDINGMENU";
		public const string ON_PRESS_SELL_ORB = "ON_PRESS_SELL_ORB_BUILDINGMENU";
		public const string ON_PRESS_SOLDIER_MAKE = "ON_PRESS_SOLDIER_MAKE_BUILDINGMENU";
		public const string ON_PRESS_TRAINING = "ON_PRESS_TRAINING_BUILDINGMENU";
		public const string ON_PRESS_LORD_LEVELUP = "ON_PRESS_LORD_LEVELUP_BUILDINGMENU";
		public const string ON_PRESS_LORD_SKILL = "ON_PRESS_LORD_SKILL_BUILDINGMENU";
		public const string ON_PRESS_LORD_CHANGE = "ON_PRESS_LORD_CHANGE_BUILDINGMENU";
		public const string ON_PRESS_RUNE_REPAIR = "ON_PRESS_RUNE_REPAIR_BUILDINGMENU";
		public const string ON_PRESS_REMOVE = "ON_PRESS_REMOVE_BUILDINGMENU";
		public const string ON_PRESS_FENCE_SELECT = "ON_PRESS_FENCE_SELECT_BUILDINGMENU";
		public const string ON_PRESS_FENCE_ROTATE = "ON_PRESS_FENCE_ROTATE_BUILDINGMENU";
		public const string ON_PRESS_PLAN_USE = "ON_PRESS_PLAN_USE_BUILDINGMENU";
		public const string ON_PRESS_PLAN_SAVE = "ON_PRESS_PLAN_SAVE_BUILDINGMENU";
		public const string ON_PRESS_UNION_SEARCH = "ON_PRESS_UNION_SEARCH_BUILDINGMENU";
		public const string ON_PRESS_SOLDIER_REQUEST = "ON_PRESS_SOLDIER_REQUEST_BUILDINGMENU";
		public const string ON_PRESS_UNION_DETAIL = "ON_PRESS_UNION_DETAIL_BUILDINGMENU";
		public const string ON_PRESS_RELOAD = "ON_PRESS_RELOAD_BUILDINGMENU";
		public const string ON_PRESS_CHANGE_RANGE = "ON_PRESS_CHANGE_RANGE_BUILDINGMENU";
		public const string ON_PRESS_RUNE_EQUIP = "ON_PRESS_RUNE_EQUIP_BUILDINGMENU";
		public const string ON_PRESS_TRAP_ALLRELOCATE = "ON_PRESS_TRAP_ALLRELOCATE_BUILDINGMENU";
		public const string ON_PRESS_TRAP_RELOCATE = "ON_PRESS_TRAP_RELOCATE_BUILDINGMENU";
		public const string ON_PRESS_LORD_RECOVER = "ON_PRESS_LORD_RECOVER";
		public const string ON_PRESS_DESTROYED_UNION_FLAG_REPAIR = "ON_PRESS_DESTROYED_UNION_FLAG_REPAIR";
		public const string ON_PRESS_INFO_DESTROYED_UNION_FLAG = "ON_PRESS_INFO_DESTROYED_UNION_FLAG";
		public const string ON_PRESS_REMOVE_NO_RESOURCE = "ON_PRESS_REMOVE_NO_RESOURCE";
	}
	
	/// <summary>
	/// Menu button that remembers its `BuildButtonType` and may carry an 8-digit number counter.
	/// </summary>
	internal class BtnBuildingMenu : SubButton
	{
		//-----------------------------------------------
		// Member
		//-----------------------------------------------
		private NumDigit8 _num;
		private BuildButtonType _buildButtonType;
		
		//-----------------------------------------------
		// Operation
		//-----------------------------------------------
		public BtnBuildingMenu(Movie mc) : base(mc)
		{
			// The "num" instance is optional; without it `_num` stays null and `setResourceNum`
			// does nothing.
			if((mc.SearchMovieInstance("num")) != null) { _num = new NumDigit8(mc.SearchMovieInstance("num")); }
		}

		public void setData(BuildButtonType buildButtonType)
        {
            _buildButtonType = buildButtonType;
        }
		
		public void setResourceNum(int num)
		{
			if(_num != null)
			{
				_num.setNum(num);
			}
		}
		
		public BuildButtonType getBuildButtonType()
        {
            return _buildButtonType;
        }

		public override void finalize()
		{
			if(_num != null)
			{
				_num.finalize();
				_num = null;
			}
			_buildButtonType = null;
			base.finalize();
		}
	}
	
	/// <summary>
	/// Name plate that shows the building name and a level counter placed just after the name.
	/// </summary>
	internal class BuildNamePlateBuildingMenu : ViewBase
	{
		//-----------------------------------------------
		// Member
		//-----------------------------------------------
		private NumDigit3 _numLv;
		private Movie _buildNameMc;
		
		/// <summary>
		/// Distance from the name movie's x to the level counter's x: 67 + 247 = 314.
		/// </summary>
		private int NUM_LV_X_PLUS = 67 + 247; // buildNameMc.x + this.value
		private string TXT_buildName = "txtBuildName";
		
		private int DEF_X = -236;
		private int SIZE_TXT = 24;
		private int DEF_NUM_TXT = 8;
		//-----------------------------------------------
		// Operation
		//-----------------------------------------------
		public BuildNamePlateBuildingMenu(Movie mc) : base(mc)
		{
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv"));
			_buildNameMc = this.mc.SearchMovieInstance("buildNameMc");
		}
		public void init(string buildJName, int lvNum)
		{
			_numLv.setNum(lvNum);
			_buildNameMc.SetText(TXT_buildName, buildJName);
			// Shifts the name by half a character width (24 px) for each character away from 8.
			// Example: a 5-character name gives −236 − (3·24/2) = −272, and the level goes to −272
			// + 314 = 42. A 10-character name gives −236 + 24 = −212.
			_buildNameMc.x = DEF_X - ((DEF_NUM_TXT - buildJName.Length) * SIZE_TXT / 2);
			_numLv.setX(_buildNameMc.x + NUM_LV_X_PLUS);
		}

		public override void finalize()
		{
			_numLv.finalize();
			_numLv = null;
			_buildNameMc = null;
			
			base.finalize();
		}
	}
	
	/// <summary>
	/// Player status read from a dictionary of boxed ints. Each key must exist and hold an `int`,
	/// or the cast or lookup throws. The four-argument constructor sets only materia and orb
	/// values, leaving every other field 0.
	/// </summary>
	public class GameData
	{
		private int _lv;
		private int _exp;
		private int _nextLVExp;
		private int _orb;
		private int _maxOrb;
		private int _materia;
		private int _maxMateria;
		private int _crystal;
		private int _trophy;
		private int _builderRest;
		private int _builderTotal;
		private int _shieldRemainingTime;
		
		public GameData(object obj)
		{
			Dictionary<string, object> inDicLv2 = (Dictionary<string, object>)obj;
			_lv = (int)inDicLv2["lv"];
			_exp = (int)inDicLv2["exp"];
			_nextLVExp = (int)inDicLv2["nextLVExp"];
			_orb = (int)inDicLv2["orb"];
			_maxOrb = (int)inDicLv2["maxOrb"];
			_materia = (int)inDicLv2["materia"];
			_maxMateria = (int)inDicLv2["maxMateria"];
			_crystal = (int)inDicLv2["crystal"];
			_trophy = (int)inDicLv2["trophy"];
			_builderRest = (int)inDicLv2["builderRest"];
			_builderTotal = (int)inDicLv2["builderTotal"];
			_shieldRemainingTime = (int)inDicLv2["shieldRemainingTime"];
		}
		
		public GameData(int materia, int maxMateria, int orb, int maxOrb)
		{
			_materia = materia;
			_maxMateria = maxMateria;
			_orb = orb;
			_maxOrb = maxOrb;
		}
		
		public int getLv()
		{
			return _lv;
		}
		
		public int getExp()
		{
			return _exp;
		}
		
		public int getNextLVExp()
		{
			return _nextLVExp;
		}
		
		public int getOrb()
		{
			return _orb;
		}
		
		public int getMaxOrb()
		{
			return _maxOrb;
		}
		
		public int getMateria()
		{
			return _materia;
		}
		
		public int getMaxMateria()
		{
			return _maxMateria;
		}
		
		/// <summary>
		/// Returns the value read from the "crystal" key.
		/// </summary>
		public int getGem()
		{
			return _crystal;
		}
		
		public int getTrophy()
		{
			return _trophy;
		}
		
		public int getBuilderRest()
		{
			return _builderRest;
		}
		
		public int getBuilderTotal()
		{
			return _builderTotal;
		}
		
		public int getShieldRemainingTime()
		{
			return _shieldRemainingTime;
		}
		
		/// <summary>
		/// Always returns 0, as does `getShieldMin`; neither reads `_shieldRemainingTime`.
		/// </summary>
		public int getShieldHour()
		{
			return 0;
		}
		
		public int getShieldMin()
		{
			return 0;
		}
	}
	
	/// <summary>
	/// One union row in a ranking list, read from a dictionary. String fields are cast from
	/// `object`, and numbers must be boxed ints.
	/// </summary>
	internal class RankingUnionData
	{
		private string _name;
		private string _talkStyle;
		private string _condition;
		private int _needPoint;
		private string _playStyle;
		private string _exp;
		private int _league;
		private int _crown;
		private int _member;
		private int _difference;

		private bool _isNew;
		private int _unionGateID;
		
		public RankingUnionData(object obj)
		{
			Dictionary<string, object> inDicLv2 = (Dictionary<string, object>)obj;
			_name = (string)inDicLv2["name"];
			_talkStyle = (string)inDicLv2["talkStyle"];
			_condition = (string)inDicLv2["condition"];
			_needPoint = (int)inDicLv2["needPoint"];
			_playStyle = (string)inDicLv2["playStyle"];
			_exp = (string)inDicLv2["exp"];
			_league = (int)inDicLv2["league"];
			_crown = (int)inDicLv2["crown"];
			_member = (int)inDicLv2["member"];
			_difference = (int)inDicLv2["difference"];

			// Any nonzero value counts as new.
			int num = (int)inDicLv2["isNew"];
			if(num == 0)
			{
				_isNew = false;
			}
			else
			{
				_isNew = true;
			}
			_unionGateID = (int)inDicLv2["unionGateID"];
		}
		
		public string getName()
		{
			return _name;
		}
		
		public string getTalkStyle()
		{
			return _talkStyle;
		}
		
		public string getCondition()
		{
			return _condition;
		}
		
		public int getNeedPoint()
		{
			return _needPoint;
		}
		
		public string getPlayStyle()
		{
			return _playStyle;
		}
		
		public string getExp()
		{
			return _exp;
		}
		
		public int getLeague()
		{
			return _league;
		}
		
		public int getCrown()
		{
			return _crown;
		}
		
		public int getMember()
		{
			return _member;
		}
		
		public int getDifference()
		{
			return _difference;
		}

		public bool getIsNew()
		{
			return _isNew;
		}
		
		public int getUnionGateID()
		{
			return _unionGateID;
		}
		
		/// <summary>
		/// True when every field except `_isNew` matches. Strings are compared by value with `!=`,
		/// and neither argument may be null.
		/// </summary>
		public static bool checkSameData(RankingUnionData data1, RankingUnionData data2)
		{
			if(data1.getName() != data2.getName() ||
		   	   data1.getTalkStyle() != data2.getTalkStyle() ||
		   	   data1.getCondition() != data2.getCondition() ||
		   	   data1.getNeedPoint() != data2.getNeedPoint() ||
			   data1.getPlayStyle() != data2.getPlayStyle() ||
			   data1.getExp() != data2.getExp() ||
			   data1.getLeague() != data2.getLeague() ||
			   data1.getCrown() != data2.getCrown() ||
			   data1.getMember() != data2.getMember() ||
			   data1.getUnionGateID() != data2.getUnionGateID() ||
			   data1.getDifference() != data2.getDifference())
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
