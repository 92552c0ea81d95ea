/**
*@file : RuneEquipMain.cs
*@brief: ルーンリ装着画面
*/


namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Rune equip screen for one lord at a time. A lord scroll picks the lord, three slot buttons
	/// and three slot units show that lord's equipped runes, and a rune scroll supplies the rune to
	/// equip. Up to three effect rows describe the selected rune. Slot state is rebuilt from
	/// AnimalMain.Instance.UserData after every equip or disarm.
	/// </summary>
	class RuneEquipMain : ViewBase
	{
		private SubButton _btnBack;
		private SubButton _btnClose;
		
		LWF.Movie _targetRuneScroll;
		RuneEquipRuneScroll _runeScroll;
		
		LWF.Movie _targetLordScroll;
		RuneEquipLordScroll _lordScroll;
		

		LWF.Movie _targetUnit1 = null;
		LWF.Movie _targetUnit2 = null;
		LWF.Movie _targetUnit3 = null;
		ListEx<LWF.Movie> _targetArr = null;
		
		
		/// <summary>
		/// Starts as three nulls. An entry is filled only when its attached movie's enter-frame
		/// callback runs, so every reader checks for null.
		/// </summary>
		ListEx<RuneEquipMainUnit> _equipUnitArr = null;
		
		private BtnRuneEquip _btnRuneEquip1;
		private BtnRuneEquip _btnRuneEquip2;
		private BtnRuneEquip _btnRuneEquip3;
		ListEx<BtnRuneEquip> _btnRuneEquipArr = null;
		/// <summary>
		/// Index (0 to 2) of the selected slot. It is shared by the slot buttons, the slot units,
		/// equip and cancel.
		/// </summary>
		int _nowNumBtn;
		
		
		LWF.Movie _targetRuneEffect1 = null;
		LWF.Movie _targetRuneEffect2 = null;
		LWF.Movie _targetRuneEffect3 = null;
		ListEx<LWF.Movie> _targetREArr = null;
		/// <summary>
		/// Row i is attached into _targetREArr[i] under the name "re"+i, and removal relies on that
		/// index pairing.
		/// </summary>
		ListEx<RuneEffectUnit> _runeEffectArr = null;

		
		LWF.Movie _targetLord;
		NumDigit3 _numLv;

		SubButton _btnInfoLord;
		
		/// <summary>
		/// Index into _lordDataArr of the lord on display. _getNowLordData reads through it.
		/// </summary>
		int _selectLordIndex;
		
		ListEx<LordData> _lordDataArr;
		ListEx<RuneData> _runeDataArr;
		
		LWF.Movie _black;
		LWF.Button _btn;
		
		// 値キャッシュ
		bool _isTablet;
		
		float _width;
		float _height;
		
		string LINKAGE_EQUIPUNIT = "_runeEquipMain_runeEquipUnit";
		string LINKAGE_RUNEEFFECT = "_runeEquipMain_runeEffect";
		
		uint _nowLordId;
		/// <summary>
		/// Id of the rune whose effects are shown, or -1 when none are shown. _setSelect compares
		/// against it to avoid rebuilding the same rows.
		/// </summary>
		int _nowRuneEffectId;
		
		/// <summary>
		/// Last unlocked-slot count seen. Update compares it with the live value to decide when to
		/// rebuild the slots.
		/// </summary>
		int _runeEquipFieldNumber;
		
		/// <summary>
		/// True while a rune passed to init still waits for the user to pick a slot. It is cleared
		/// once that rune is equipped, or at init when the rune already sits on a lord.
		/// </summary>
		bool _isChoiceEquipLordMode;
		ulong _equipChoicePlayerRuneID;

		private float _mcScale = 1.0f;

		public RuneEquipMain(LWF.Movie mc, float width, float height, bool isTablet)
			: base(mc)
		{
			_nowLordId = 0;

			_btnBack = new SubButton(this.mc.SearchMovieInstance("btnBackRuneEquip", recursive: true));
			_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseRuneEquip", recursive: true));
			
			_targetRuneScroll = this.mc.SearchMovieInstance("targetRuneScroll", recursive: true);

			_targetLordScroll = this.mc.SearchMovieInstance("targetLordScroll", recursive: true);
			
			_targetUnit1 = this.mc.SearchMovieInstance("targetUnit1", recursive: true);
			_targetUnit2 = this.mc.SearchMovieInstance("targetUnit2", recursive: true);
			_targetUnit3 = this.mc.SearchMovieInstance("targetUnit3", recursive: true);
			_targetArr = new ListEx<LWF.Movie>()
				{
					_targetUnit1,
					_targetUnit2,
					_targetUnit3
				};
			
			_btnRuneEquip1 = new BtnRuneEquip(this.mc.SearchMovieInstance("btnRuneEquip1", recursive: true));
			_btnRuneEquip2 = new BtnRuneEquip(this.mc.SearchMovieInstance("btnRuneEquip2", recursive: true));
			_btnRuneEquip3 = new BtnRuneEquip(this.mc.SearchMovieInstance("btnRuneEquip3", recursive: true));
			_btnRuneEquipArr = new ListEx<BtnRuneEquip>()
				{
					_btnRuneEquip1,
					_btnRuneEquip2,
					_btnRuneEquip3
				};
			
			_equipUnitArr = new ListEx<RuneEquipMainUnit>()
				{
					null,
					null,
					null
				};
			
			_targetLord = this.mc.SearchMovieInstance("targetLord", recursive: true);
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", recursive: true));
			
			_btnInfoLord = new SubButton(this.mc.SearchMovieInstance("btnInfoRuneEquip", recursive: true));
			
			
			_targetRuneEffect1 = this.mc.SearchMovieInstance("targetRuneEffect1", recursive: true);
			_targetRuneEffect2 = this.mc.SearchMovieInstance("targetRuneEffect2", recursive: true);
			_targetRuneEffect3 = this.mc.SearchMovieInstance("targetRuneEffect3", recursive: true);
			_targetREArr = new ListEx<LWF.Movie>()
				{
					_targetRuneEffect1,
					_targetRuneEffect2,
					_targetRuneEffect3
				};
			
			_isTablet = isTablet;
			
			_black = this.mc.SearchMovieInstance("black", recursive: true);
			_btn = ButtonSearcher.search(_black, "btn");
			
			if ( isTablet )
			{
				// On tablets the whole movie is drawn at 1.5x, so width and height are divided by
				// the scale into local units. For example, a height of 2048 becomes about 1365.33.
				this._mcScale = 1.5f;
			}
			
			this.mc.scaleX = this.mc.scaleY = this._mcScale;
			
			this._width = width / this._mcScale;
			this._height = height / this._mcScale;
			
			// The backdrop is moved to minus the local size and scaled to twice that size relative
			// to its button. With the movie centred, it then spans from -width to +width, e.g.
			// from -1024 to +1024 for a local width of 1024.
			_black.x = (float)(-MathEx.Floor( this._width ));
			_black.y = (float)(-MathEx.Floor( this._height ));
			_black.scaleX = (this._width / _btn.width) * 2;
			_black.scaleY = (this._height / _btn.height) * 2;
			_black.alpha = BLACK_FRONT_ALPHA;

			// Centres the movie using the unscaled screen size.
			setX(width / 2);
			setY(height / 2);
		}
		public LWF.Point getMcPoint()
		{
			// セグメント用調整
			return new LWF.Point( -427, -320 );
		}
		
		
		/// <summary>
		/// A nonzero playerRuneID enters choice mode. If that rune is already equipped, the screen
		/// opens on its owner instead and choice mode is dropped. Both scrolls attach
		/// asynchronously and finish their wiring in callbacks. With no lords, only back and close
		/// get wired and the level display is hidden.
		/// </summary>
		public void init(ListEx<LordData> lordDataArr, ListEx<RuneData> runeDataArr, uint selectLordFieldObjectID = 0, ulong  playerRuneID = 0)
		{
			_equipChoicePlayerRuneID = playerRuneID;
			_isChoiceEquipLordMode = playerRuneID != 0;
			
			_lordDataArr = lordDataArr;
			_runeDataArr = runeDataArr;

			// Falls back to index 0 when no lord has this id.
			int lordIndex = GetLordIndex( selectLordFieldObjectID );
			
			string equipLordName = GetEquipLordName( playerRuneID );
			if (equipLordName != string.Empty)
			{
				lordIndex = GetLordIndex( equipLordName );
				_isChoiceEquipLordMode = false;
			}
			_selectLordIndex = lordIndex;

			
			_attachLWF( _targetLordScroll, "runeEquipLordScroll", "runeEquipLordScroll",
			           () => {_onAddLordScroll(_selectLordIndex);});
			_attachLWF( _targetRuneScroll, "runeEquipRuneScroll", "runeEquipRuneScroll",
			           () => {_onAddRuneScroll();});
			
			_btnBack.AddEH(SubButton.PRESS, () => _back());
			_btnBack.init();
			
			_btnClose.AddEH(SubButton.PRESS, () => _close());
			_btnClose.init();


			if (_lordDataArr.Length == 0)
			{
				_numLv.setVisible(false);
				return;
			}
			_setLord();
			
			
			_btnInfoLord.AddEH(SubButton.PRESS, () => _showInfoLord() );
			_btnInfoLord.init();
			
			_runeEffectArr = new ListEx<RuneEffectUnit>();
			
			// When the rune is on no lord, the slots are built with nothing preselected and slot
			// 0's rune effects are shown. Otherwise the slot holding playerRuneID becomes
			// _nowNumBtn.
			if ( equipLordName == string.Empty )
			{
				_setEquipBtn();
				_setRuneEffect(_getRuneDataByRunePlayerID( _getNowLordData().getEquipRune(0) ));
			}
			else
			{
				_setEquipBtn(playerRuneID);
			}

			// In choice mode the pending rune's effects are shown before any slot is picked.
			if (_isChoiceEquipLordMode)
			{
				_setRuneEffect(_getRuneDataByRunePlayerID(playerRuneID));
			}
			
			// Registered only after a lord is set, because Update reads the current lord on every
			// frame.
			mc.AddEH(LwfEvent.ENTER_FRAME, () => Update());
		}

		private LordData _getNowLordData()
		{
			return _lordDataArr[_selectLordIndex];
		}

		/// <summary>
		/// Refreshes the level on every frame. It rebuilds the slots only when the lord's
		/// unlocked-slot count differs from the cached count, which _setEquipBtn then updates.
		/// </summary>
		public void Update()
		{
			if ( _numLv != null && _getNowLordData() != null)
			{
				_numLv.setNum( AnimalMain.Instance.UserData.GetLordLevel(_getNowLordData().getFieldObjectId()) );
				
				int runeEquipFieldNumber = AnimalMain.Instance.UserData.GetRuneEquipFieldNumber(_getNowLordData().getFieldObjectId());
				
				if (_runeEquipFieldNumber != runeEquipFieldNumber)
				{
					_setEquipBtn();
				}
			}
		}
		
		/// <summary>
		/// Linear scan that keeps the last match. It returns 0 when nothing matches, which selects
		/// the first lord.
		/// </summary>
		private int GetLordIndex( uint selectLordFieldObjectID )
		{
			int index = 0;
			int max = _lordDataArr.Length;
			for (int i = 0; i < max; i++)
			{
				if (_lordDataArr[i].getFieldObjectId() == selectLordFieldObjectID)
				{
					index = i;
				}
			}
			
			return index;
		}
		
		/// <summary>
		/// Same scan as the id version, matching by name and falling back to 0.
		/// </summary>
		private int GetLordIndex( string equipLordName )
		{
			int index = 0;
			int max = _lordDataArr.Length;
			for (int i = 0; i < max; i++)
			{
				if (_lordDataArr[i].getName() == equipLordName)
				{
					index = i;
				}
			}
			
			return index;
		}
		
		/// <summary>
		/// Returns the name of the lord holding this rune. It returns string.Empty when the rune is
		/// unknown or not equipped, which init treats as not equipped.
		/// </summary>
		private string GetEquipLordName(ulong id)
		{
			int max = _runeDataArr.Length;
			for (int i = 0; i < max; i++)
			{
				if (_runeDataArr[i].isSameRune(id) && _runeDataArr[i].getIsEquip())
				{
					return _runeDataArr[i].getEquipLordName();
				}
			}
			
			return string.Empty;
		}

		/// <summary>
		/// Replaces the lord icon, name and level, resets the selected slot to 0 and marks a new
		/// lord as read. It records _nowLordId so _selectLord can tell whether the lord changed.
		/// </summary>
		private void _setLord()
		{
			if (_targetLord["lord"] != null)
			{
				_targetLord.DetachLWFObject("lord");
			}

			string ASSET_NAME = "icon_big."+_getNowLordData().getName();
			
			_attachLWF(_targetLord, ASSET_NAME, "lord");
			
			setTxt("txtName", _getNowLordData().getJName());
			
			_numLv.setNum( AnimalMain.Instance.UserData.GetLordLevel(_getNowLordData().getFieldObjectId()) );
			
			_nowNumBtn = 0;
			
			if ( _getNowLordData().getIsNew() )
			{
				AnimalMain.Instance.UserData.MarkLordAsRead( _getNowLordData().getFieldObjectId() );
			}
			
			_nowLordId = _getNowLordData().getFieldObjectId();
		}
		
		/// <summary>
		/// Clears the old rows, then attaches one row per effect into the matching target. It
		/// expects at most three effects, one per entry of _targetREArr. A null rune just leaves
		/// the effects empty and sets the id to -1.
		/// </summary>
		private void _setRuneEffect(RuneData runeData)
		{
			_removeRuneEffect();
			if (runeData != null)
			{
				_nowRuneEffectId = runeData.getId();

				int max = runeData.getEffects().Length;
				for (int i = 0; i < max; i++)
				{
					RuneEffectData runeEffectData = runeData.getEffects()[i];
					LWF.Movie targetRuneEffect = _targetREArr[i];
					targetRuneEffect.AttachMovie(
						LINKAGE_RUNEEFFECT,
						"re"+i,
						depth: -1,
						approach: false,
						onAttachCallBack:       null,
						onEnterFrameCallBack:   (LWF.Movie a) =>
							{
								RuneEffectUnit runeEffectUnit = new RuneEffectUnit(a);
								runeEffectUnit.init( runeEffectData.target,
							                    	runeEffectData.effect,
							                    	runeEffectData.jTarget,
								                    runeEffectData.jEffect,
								                    runeEffectData.isPercent,
								                    runeEffectData.value);
								
								_runeEffectArr.Add( runeEffectUnit );
							},
						onUnloadCallBack:       null,
						onUpdateCallBack:       null,
						onInitializeCallBack:   null);
				}
			}
			else
			{
				_nowRuneEffectId = -1;
			}
		}
		
		/// <summary>
		/// Finalizes each row and detaches "re"+i from the target with the same index, then starts
		/// a fresh list. It does nothing before the list exists.
		/// </summary>
		private void _removeRuneEffect()
		{
			if (_runeEffectArr == null)
			{
				return;
			}
			int max = _runeEffectArr.Length;
			for  (int i = 0; i < max; i++)
			{
				RuneEffectUnit runeEffectUnit = _runeEffectArr[i];
				runeEffectUnit.finalize();
				LWF.Movie targetRuneEffect = _targetREArr[i];
				targetRuneEffect.DetachMovie("re"+i);
				runeEffectUnit = null;
			}
			_runeEffectArr = new ListEx<RuneEffectUnit>();
		}


		/// <summary>
		/// Reloads the rune list and the lord's unlocked-slot count, then rebuilds every slot with
		/// enabled meaning i &lt; count. For example, a count of 2 enables slots 0 and 1 and shows
		/// "no" on slot 2. A slot whose rune matches playerRuneID becomes selected. The selection
		/// is reapplied only outside choice mode.
		/// </summary>
		private void _setEquipBtn(ulong playerRuneID = 0)
		{
			if ( _getNowLordData() == null)
			{
				return;
			}
			int runeEquipFieldNumber = AnimalMain.Instance.UserData.GetRuneEquipFieldNumber(_getNowLordData().getFieldObjectId());
			_runeEquipFieldNumber = runeEquipFieldNumber;

			_runeDataArr = AnimalMain.Instance.UserData.GetRuneData();
			
			int max = _equipUnitArr.Length;
			for (int i = 0; i < max; i++)
			{
				RuneData runeData = _getRuneDataByRunePlayerID(_getNowLordData().getEquipRune(i));
				bool isEnable = runeEquipFieldNumber > i;
				
				
				_initBtnRune(i, runeData, isEnable);
				_initEquipUnit(i, runeData, isEnable);



				if (runeData != null && runeData.isSameRune(playerRuneID))
				{
					_nowNumBtn = i;
				}
			}

			if (!_isChoiceEquipLordMode)
			{
				_selectBtn(_nowNumBtn);
			}
		}
		
		/// <summary>
		/// Replaces the PRESS listener with one bound to the copied slot index, so each button
		/// selects its own slot. init then re-arms the inner handler.
		/// </summary>
		private void _initBtnRune(int i, RuneData runeData, bool isEnable)
		{
			
			var self = this;
			
			_btnRuneEquipArr[i].ClearEH(BtnRuneEquip.PRESS);
			
			int nowNumBtn = i;
			_btnRuneEquipArr[i].AddEH(BtnRuneEquip.PRESS, () => self._selectBtn(nowNumBtn));
			
			_btnRuneEquipArr[i].init(isEnable, runeData != null);
		}
		
		/// <summary>
		/// The first call attaches the unit movie and creates the unit in its enter-frame callback.
		/// Later calls reuse the unit and only rebind its listener and contents.
		/// </summary>
		private void _initEquipUnit(int i, RuneData runeData, bool isEnable)
		{
			var self = this;
			
			if (_equipUnitArr[i] == null)
			{
				LWF.Movie targetUnit = _targetArr[i];
				targetUnit.AttachMovie(
					LINKAGE_EQUIPUNIT,
					"unit"+i.ToString(),
					depth: -1,
					approach: false,
					onAttachCallBack:       null,
					onEnterFrameCallBack:   (LWF.Movie a) =>
						{
						int tmp = i;
						self._equipUnitArr[i] = new RuneEquipMainUnit(a);
						self._equipUnitArr[i].AddEH(RuneEquipUnit.PRESS, () => self._selectBtn(tmp));
						self._equipUnitArr[i].init( runeData, isEnable );
					},
					onUnloadCallBack:       null,
					onUpdateCallBack:       null,
					onInitializeCallBack:   null);
				
				
			}
			else
			{
				int tmp = i;
				_equipUnitArr[i].ClearEH(RuneEquipUnit.PRESS);
				_equipUnitArr[i].AddEH(RuneEquipUnit.PRESS, () => self._selectBtn(tmp));
				_equipUnitArr[i].init( runeData, isEnable );
			}
		}
		
		/// <summary>
		/// Returns the first rune for which isSameRune matches, or null. Callers pass null on to
		/// _setRuneEffect, which clears the effects.
		/// </summary>
		private RuneData _getRuneDataByRunePlayerID(ulong id)
		{
			RuneData tmp = null;
			
			int max = _runeDataArr.Length;
			for (int j = 0; j < max; j++)
			{
				RuneData runeData = _runeDataArr[j];
				if (runeData.isSameRune(id))
				{
					tmp = runeData;
					break;
				}
			}
			
			return tmp;
		}
		
		/// <summary>
		/// Stores the slot even on early return, so _onAddRuneScroll can apply it later. It does
		/// nothing until the rune scroll exists, when there are no lords, or when the slot is
		/// locked. In choice mode it equips the pending rune, clears the flag and calls itself once
		/// for normal selection. Clearing the flag ends the recursion.
		/// </summary>
		private void _selectBtn(int nowNumBtn)
		{
			_nowNumBtn = nowNumBtn;
			
			if (_runeScroll == null || _lordDataArr.Length == 0)
			{
				return;
			}

			int runeEquipFieldNumber = AnimalMain.Instance.UserData.GetRuneEquipFieldNumber(_getNowLordData().getFieldObjectId());
			
			if (runeEquipFieldNumber <= nowNumBtn)
			{
				return;
			}
			
			if (_isChoiceEquipLordMode)
			{
				_onEquipRune();
				
				_runeScroll.setBtnCancelEnable(_hasEquipRune());
				
				_isChoiceEquipLordMode = false;
				_selectBtn(_nowNumBtn);
				_runeScroll.hideSelectFlash();
				
				return;
			}
			
			_setSelect();
			
			_runeScroll.setBtnCancelEnable(_hasEquipRune());
		}
		
		/// <summary>
		/// True only when the selected slot's unit exists and holds a rune. This decides whether
		/// the cancel button is enabled.
		/// </summary>
		private bool _hasEquipRune()
		{
			if ( _equipUnitArr[_nowNumBtn] == null )
			{
				return false;
			}
			
			return _equipUnitArr[_nowNumBtn].hasRune();
		}
		
		
		/// <summary>
		/// Runs once the lord scroll movie has loaded. It builds the scroll on the current lord and
		/// wires its presses to _selectLord.
		/// </summary>
		private void _onAddLordScroll(int selectId)
		{
			var self = this;
			
			_lordScroll = new RuneEquipLordScroll(_targetLordScroll["runeEquipLordScroll"], _width, _height, _isTablet);
			_lordScroll.AddEH(RuneEquipLordScroll.PRESS, () => self._selectLord());

			_lordScroll.init(_lordDataArr, _targetLordScroll.x, _targetLordScroll.y, selectId);
		}
		
		/// <summary>
		/// Runs once the rune scroll movie has loaded. In choice mode a rune press only previews
		/// that rune's effects; otherwise it equips the rune into the current slot. After setup it
		/// either preselects the pending rune or applies the slot stored before the scroll existed.
		/// </summary>
		private void _onAddRuneScroll()
		{
			var self = this;
			
			_runeScroll = new RuneEquipRuneScroll(_targetRuneScroll["runeEquipRuneScroll"], _width, _height, _isTablet);
			_runeScroll.AddEH(RuneEquipRuneScroll.PRESS_CANCEL, () => self._cancelEquipRune());
			
			_runeScroll.AddEH(RuneEquipRuneScroll.PRESS_RUNE, () =>
			{
				if (self._isChoiceEquipLordMode)
				{
					_setRuneEffect(self._runeScroll.getChoiceRuneData());
				}
				else
				{
					self._onEquipRune();
				}
				
			});
			
			_runeScroll.init(_runeDataArr, _targetRuneScroll.x, _targetRuneScroll.y);
			
			if (_isChoiceEquipLordMode)
			{
				_runeScroll.setChoicePlayerRuneID(_equipChoicePlayerRuneID, true);
			}
			else
			{
				_selectBtn(_nowNumBtn);
			}
		}
		
		/// <summary>
		/// Writes the scroll's lord data back, and rebuilds only when the field object id differs
		/// from _nowLordId. The old units are cleared first. _setLord runs after _setEquipBtn and
		/// resets the slot to 0, so _setSelect then highlights slot 0.
		/// </summary>
		private void _selectLord()
		{
			_selectLordIndex = GetLordIndex( _lordScroll.getNowLordData().getFieldObjectId() );
			_lordDataArr[_selectLordIndex] = _lordScroll.getNowLordData();

			if (_nowLordId != _getNowLordData().getFieldObjectId())
			{
				_clearEquipUnits();
				
				_setEquipBtn();
				_setLord();

				if (!_isChoiceEquipLordMode)
				{
					
					_setRuneEffect(_getRuneDataByRunePlayerID(_getNowLordData().getEquipRune(0)));
					_setSelect();
				}
				_runeScroll.setBtnCancelEnable(_hasEquipRune());
			}

		}
		
		
		
		private void _clearEquipUnits()
		{
			int max = _equipUnitArr.Length;
			for (int i = 0; i < max; i++)
			{
				if (_equipUnitArr[i] != null)
				{
					_equipUnitArr[i].clearUnit();
				}
			}
		}
		
		
		
		/// <summary>
		/// Does nothing without a lord, for lord id 0, or while the slot's unit is not yet created.
		/// It clears the unit view, sets the local slot to 0, disarms in user data, refreshes the
		/// scroll's rune list, rebuilds the slots and removes the effect rows.
		/// </summary>
		private void _cancelEquipRune()
		{
			if ( _getNowLordData() == null)
			{
				return;
			}
			
			
			if (_getNowLordData().getFieldObjectId() == 0)
			{
				return;
			}
			
			RuneEquipMainUnit equipUnit = _equipUnitArr[_nowNumBtn];
			
			if (equipUnit == null)
			{
				return;
			}
			
			equipUnit.clearUnit();
			
			_changeLordEquipRune( _getNowLordData().getFieldObjectId(), _nowNumBtn, 0 );

			AnimalMain.Instance.UserData.DisarmRune(_getNowLordData().getFieldObjectId(), _nowNumBtn);

			_runeScroll.refreshRuneDataArr(
				AnimalMain.Instance.UserData.GetRuneData()
				);
			_setEquipBtn();
			
			_removeRuneEffect();
		}
		
		/// <summary>
		/// Stores the rune id in slot runePos of the current lord and copies that lord back into
		/// the array entry with the same name. Cancel passes 0 here.
		/// </summary>
		private void _changeLordEquipRune(uint lordId, int runePos, ulong playerRuneId)
		{
			_getNowLordData().setEquipRune(runePos, playerRuneId);
			_setNowLordDataInArr();
		}
		
		private void _setNowLordDataInArr()
		{
			int max = _lordDataArr.Length;
			for (int i = 0; i < max; i++)
			{
				LordData lordData = _lordDataArr[i];
				if (lordData.getName() == _getNowLordData().getName())
				{
					_lordDataArr[i] = _getNowLordData();
					break;
				}
			}
		}
		
		
		/// <summary>
		/// Takes the pending rune in choice mode and the scroll's current rune otherwise. It equips
		/// in user data, marks a new rune as read and updates the local lord data. The scroll
		/// refresh happens only when the slot unit exists. It then rebuilds the slots, shows the
		/// effects and reapplies the selection.
		/// </summary>
		private void _onEquipRune()
		{
			RuneData runeData = _isChoiceEquipLordMode ? _runeScroll.getChoiceRuneData() : _runeScroll.getNowRuneData();

			if ( _getNowLordData() == null)
			{
				return;
			}

			AnimalMain.Instance.UserData.EquipRune(_getNowLordData().getFieldObjectId(), _nowNumBtn, runeData.getPlayerRuneId());

			if (runeData.getIsNew())
			{
				AnimalMain.Instance.UserData.MarkRuneAsRead(runeData.getRune().player_rune_id);
			}
			
			
			_changeLordEquipRune( _getNowLordData().getFieldObjectId(), _nowNumBtn, runeData.getRune().player_rune_id );
			
			
			RuneEquipMainUnit equipUnit = _equipUnitArr[_nowNumBtn];
			
			if (equipUnit != null)
			{
				_runeScroll.refreshRuneDataArr(
					AnimalMain.Instance.UserData.GetRuneData()
					);
			}
			
			
			_setEquipBtn();

			_setRuneEffect(runeData);
			
			_setSelect();
		}
		
		
		/// <summary>
		/// Deselects every other slot and re-arms its button handler. The selected slot highlights
		/// its unit when it holds a rune, rebuilding the effects only when the rune id differs from
		/// _nowRuneEffectId. An empty selected slot highlights its button instead.
		/// </summary>
		private void _setSelect()
		{
			int max = _btnRuneEquipArr.Length;
			for (int i = 0; i < max; i++)
			{
				RuneEquipMainUnit equipUnit = _equipUnitArr[i];
				BtnRuneEquip btn = _btnRuneEquipArr[i];
				
				if (i != _nowNumBtn)
				{
					if (equipUnit != null)
					{
						equipUnit.setSelect(false);
					}
					btn.setSelect(false);
					btn.setOnPressEvent();
					continue;
				}
				
				if (equipUnit != null && equipUnit.hasRune())
				{
					equipUnit.setSelect(true);
					
					if (_nowRuneEffectId != equipUnit.getRuneData().getId())
					{
						_setRuneEffect(equipUnit.getRuneData());
					}
				}
				else
				{
					btn.setSelect(true);
				}
			}
		}
		
		
		/// <summary>
		/// The event name is the prefix plus the lord's name. For example, a lord named
		/// "lord_fennel" dispatches SHOW_LORD_INFO_FENNEL.
		/// </summary>
		private void _showInfoLord()
		{
			DispatchE(RuneEquipMainEvent.SHOW_LORD_INFO_BASE+_getNowLordData().getName());
		}
		
		private void _back()
		{
			DispatchE(RuneEquipMainEvent.BACK);
		}
		
		private void _close()
		{
			DispatchE(RuneEquipMainEvent.CLOSE);
		}
		
		/// <summary>
		/// Removes the per-frame hook first, so Update cannot run against released fields.
		/// _removeRuneEffect has to run before _targetREArr is nulled, because it detaches through
		/// those targets.
		/// </summary>
		override public void finalize()
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			
			//_targetLordScroll
			_lordScroll.ClearEH(RuneEquipLordScroll.PRESS);
			_lordScroll.finalize();
			_targetLordScroll.DetachLWFObject("runeEquipLordScroll");
			_lordScroll = null;
			_targetLordScroll = null;
			
			//_targetRuneScroll
			_runeScroll.ClearEH(RuneEquipRuneScroll.PRESS_CANCEL);
			_runeScroll.ClearEH(RuneEquipRuneScroll.PRESS_RUNE);
			_runeScroll.finalize();
			_targetRuneScroll.DetachLWFObject("runeEquipRuneScroll");
			_runeScroll = null;
			_targetRuneScroll = null;
			
			//_btnRuneEquip
			_btnRuneEquip1.ClearEH(BtnRuneEquip.PRESS);
			_btnRuneEquip1.finalize();
			_btnRuneEquip1 = null;
			
			_btnRuneEquip2.ClearEH(BtnRuneEquip.PRESS);
			_btnRuneEquip2.finalize();
			_btnRuneEquip2 = null;
			
			_btnRuneEquip3.ClearEH(BtnRuneEquip.PRESS);
			_btnRuneEquip3.finalize();
			_btnRuneEquip3 = null;
			
			_btnRuneEquipArr = null;

			//_equipUnit
			int max = _equipUnitArr.Length;
			for  (int i = 0; i < max; i++)
			{
				if (_equipUnitArr[i] == null)
				{
					continue;
				}
				_equipUnitArr[i].ClearEH(RuneEquipUnit.PRESS);
				_equipUnitArr[i].finalize();
				_equipUnitArr[i] = null;
			}
			_equipUnitArr = null;
			
			//targetUnit
			_targetUnit1 = null;
			_targetUnit2 = null;
			_targetUnit3 = null;
			_targetArr = null;
			
			//_runeEffect
			_removeRuneEffect();
			
			_targetRuneEffect1 = null;
			_targetRuneEffect2 = null;
			_targetRuneEffect3 = null;
			_targetREArr = null;
			
			// ロード君
			if (_targetLord["lord"]!= null)
			{
				_targetLord.DetachLWFObject("lord");
			}
			_targetLord = null;
			
			_btnInfoLord.ClearEH(SubButton.PRESS);
			_btnInfoLord.finalize();
			_btnInfoLord = null;
			
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.finalize();
			_btnBack = null;
			
			_btnClose.ClearEH(SubButton.PRESS);
			_btnClose.finalize();
			_btnClose = null;
			
			_lordDataArr = null;
			_runeDataArr = null;

			base.finalize();
		}
	}
}
