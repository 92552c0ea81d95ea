/*
 * Shows one rune's row in the rune list. init fills it from a RuneData: name, effect clips, usage
 * gauge and count, favourite star, new mark, an optional repair countdown and the rune artwork.
 * The row installs no input handlers of its own. Its owner hit-tests getBtnSize and
 * getBtnStarSize, calls onCheck, onPressInfo and onReleaseInfo, and switches between checkbox and
 * info-button modes with showCheckbox and hideCheckBox. CompareTo lets rows be sorted by the
 * RuneList's current sort condition.
 */
using System;
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneUnit : ViewBase , IComparable
	{
				#region field
				private Movie _btnMc;
				private Button _btn;
				private Movie _btnInfoMc;
				/// <summary>
				/// Set by onPressInfo, so that onReleaseInfo plays the release animation only after
				/// a matching press.
				/// </summary>
				private bool _isBtnInfoPress;
				private CheckBoxRuneUnit _checkBox;

			private Movie _btnMcStar;
			private Button _btnStar;

				private NumDigit3 _maxNum;
				private ListEx<int> _xArr;

				private NumDigit3 _nowNum;
				private GaugeBarNoTexture _gaugeBar;

				private Movie _targetEffect1;
				private Movie _targetEffect2;
				private Movie _targetEffect3;
				/// <summary>
				/// Three slots; the rune's i-th effect is attached into the i-th slot.
				/// </summary>
				private ListEx<Movie> _targetEffectArr;
				private ListEx<RuneEffectUnitRuneList> _runeEffectArr;
				private string LINKAGE_RUNEEFFECT = "_runeList__runeUnit_runeEffect";

				private Movie _newMc;

				private RepairViewRuneEquipUnit _repairView;
				private Movie _targetRepair;
				private string LINKAGE_REPAIR = "_runeList__runeUnit_repairView";

				private Movie _star;

				private Movie _runeTarget;
				private RuneData _runeData;

				private bool _isCheck;

				/// <summary>
				/// Optional back-reference that supplies the sort condition for CompareTo.
				/// </summary>
				public RuneList _runeList;

				#endregion

				#region constructor
				public RuneUnit (Movie mc) : base(mc)
				{
						// get buttons.
						_btnMc = this.mc.SearchMovieInstance( "btnMc", true );
						_btn = ButtonSearcher.search( _btnMc, "btn" );
						_btnInfoMc = this.mc.SearchMovieInstance( "btnInfoMc", true );
						_checkBox = new  CheckBoxRuneUnit( this.mc.SearchMovieInstance( "checkBox", true )  );

						// set uIs.
						_xArr = new ListEx<int>(){ 0, 14, 26, 38 };
						_maxNum = new NumDigit3( this.mc.SearchMovieInstance( "maxNum", true ) );
						_nowNum = new NumDigit3( this.mc.SearchMovieInstance( "nowNum", true ) );
						_gaugeBar = new GaugeBarNoTexture( this.mc.SearchMovieInstance( "gaugeBar", true ) );
						_star = this.mc.SearchMovieInstance( "star", true );

						// etc.
						_runeTarget = this.mc.SearchMovieInstance( "runeTarget", true );
						_targetEffect1 = this.mc.SearchMovieInstance( "targetEffect1", true );
						_targetEffect2 = this.mc.SearchMovieInstance( "targetEffect2", true );
						_targetEffect3 = this.mc.SearchMovieInstance( "targetEffect3", true );
						_targetEffectArr = new ListEx<Movie>(){_targetEffect1, _targetEffect2, _targetEffect3};
						_newMc = 		this.mc.SearchMovieInstance( "newMc", true );

						_targetRepair = this.mc.SearchMovieInstance( "targetRepair", true );

					// favorite Button.
						_btnMcStar = this.mc.SearchMovieInstance( "btnMcStar", true );
						_btnStar = ButtonSearcher.search( _btnMcStar, "btn" );
				}
				#endregion

					/// <summary>
					/// Falls back to ID_D when init was given no RuneList. The comparison is
					/// delegated to RuneData.GetSortOffset, with this rune first and the other
					/// second; obj must be a RuneUnit, or the cast throws.
					/// </summary>
					public int CompareTo(object obj){
						RuneSortCondition.Condition sortCondition = RuneSortCondition.Condition.ID_D;
						if(_runeList != null)
						{
							sortCondition = _runeList.GetSortCondition();
						}

						RuneUnit unit = (RuneUnit)obj;

						return getRuneData().GetSortOffset(getRuneData(),unit.getRuneData(),sortCondition);
					}

				#region method
				public void init (RuneData runeData, RuneList runeList = null )
				{
					_runeList = runeList;

					_runeData = runeData;

						// set text.
						setTxt( "txtRuneName", _runeData.getJName() );

						// set runeEffect.
						_runeEffectArr = new ListEx<RuneEffectUnitRuneList>();
						// _runeEffectArr must exist before this call, because the attach callbacks
						// append to it.
						_setRuneEffect (runeData);

						// gauge bar.
						_gaugeBar.setParam( _runeData.getNumUsable(), _runeData.getNumMaxUsable() );

						// set numDigit.
						_nowNum.setNum( runeData.getNumUsable() );	// 表示のため数値を指定
						_maxNum.setNum( runeData.getNumMaxUsable() );	// 表示のため数値を指定
		
						// number of maxNum.
						var 	n = "" + runeData.getNumUsable();
						var 	length = n.Length;
						// Places the maximum right after the usable count: 3 usable (one digit)
						// gives an offset of 14, and 120 (three digits) gives 38.
						_maxNum.setX( _nowNum.getX() +  _xArr [length] );

						// star.
						_star.Visible = _runeData.getIsFavorite();

						// check.
						_checkBox.init( _runeData );

						// new.
						_newMc.Visible = _runeData.getIsNew();

						// repair.
						var 	self = this;
						// The repair view is attached only for runes under repair; otherwise
						// _repairView stays null and setRepairTime does nothing.
						if( _runeData.getIsRepair() ){
								_targetRepair.AttachMovie( LINKAGE_REPAIR, "repairView", -1, false, null,
									( mc ) => {
											self._repairView = new RepairViewRuneEquipUnit(mc);
										// Remaining time is read from the user data for this rune
										// when the clip is attached.
										self._repairView. setRestTime( AnimalMain.Instance.UserData.GetRuneRemainRepairTime(self._runeData) );
									}, null, null, null, null, null
								);
						}

						// init method.
						_btnInfoMc.GotoAndStop( "def" );
						_isCheck = false;
						_isBtnInfoPress = false;

						// Loads the artwork named "rune_m." plus the rune's name into runeTarget
						// under the name "rune", which finalize detaches.
						_attachLWF (_runeTarget, "rune_m." + _runeData.getName (), "rune", null, false);
				}

				private void _setRuneEffect(RuneData runeData){
						var 	self = this;

						if (runeData != null) {
								var len = runeData.getEffects().Length;
								for( int i = 0; i < len; i++ ){
									// Declared inside the loop, so each attach callback
									// initialises its own effect.
									RuneEffectData _runeEffectData = runeData.getEffects () [i];
									var target = _targetEffectArr [i];
									target.AttachMovie( LINKAGE_RUNEEFFECT, "re"+i, -1, false, null,
										( mc ) => {
											var 	runeEffectUnit = new RuneEffectUnitRuneList (mc);
											runeEffectUnit.init(
																			_runeEffectData.target,
																			_runeEffectData.effect,
																			_runeEffectData.isPercent,
																			_runeEffectData.value
											);
											self._runeEffectArr.Add (runeEffectUnit);
										}, null, null, null, null, null
									);
								}
						}
				}

				public void setRepairTime( int restTime ){
						if( _repairView != null ){
								_repairView.setRestTime( restTime );
						}
				}

				public bool getIsRepair ()
				{
						return _runeData.getIsRepair();
				}

				public void setFavorite (bool value)
				{
						_runeData.setIsFavorite( value );
						_star.Visible = value;
				}

				public RuneData getRuneData ()
				{
						return _runeData;
				}

				/// <summary>
				/// Only replaces the reference; nothing already displayed is redrawn.
				/// </summary>
				public void setRuneData( RuneData runeData ){
					_runeData = runeData;
				}

				/// <summary>
				/// Bounds in the parent's coordinates: row position plus the button clip's offset,
				/// with the button size scaled by the clip. For example, mc.x 100, _btnMc.x 10,
				/// width 200 and scaleX 0.5 give 110 to 210.
				/// </summary>
				public SizeData getBtnSize ()
				{
						var 	minX = mc.x + _btnMc.x;
						var 	maxX = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
						var 	minY = mc.y + _btnMc.y;
						var 	maxY = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
						var		sizeData = new SizeData( minX, maxX, minY, maxY );
						return sizeData;
				}

			public SizeData getBtnStarSize ()
			{
				var 	minX = mc.x + _btnMcStar.x;
				var 	maxX = mc.x + _btnMcStar.x + _btnStar.width * _btnMcStar.scaleX;
				var 	minY = mc.y + _btnMcStar.y;
				var 	maxY = mc.y + _btnMcStar.y + _btnStar.height * _btnMcStar.scaleY;
				var		sizeData = new SizeData( minX, maxX, minY, maxY );
				return sizeData;
			}

				public void showCheckbox ()
				{
						_checkBox.changeCheckMode ();
						_btnInfoMc.Visible = false;
				}

				/// <summary>
				/// Favourite runes and runes equipped to a lord (non-empty lord name) cannot be
				/// checked; for any other rune, each call toggles the flag and the checkbox
				/// display.
				/// </summary>
				public void onCheck ()
				{
			if(_runeData.getIsFavorite() || _runeData.getEquipLordName() != string.Empty){
				return;
			}

			if(_isCheck == false){
				_isCheck = true;
			}else{
				_isCheck = false;
			}

					_checkBox.setCheck( _isCheck );
				}

			/// <summary>
			/// Clears only the flag; the checkbox display keeps whatever it showed.
			/// </summary>
			public void offCheck()
			{
				_isCheck = false;
			}

				public bool getIsCheck ()
				{
						return _isCheck;
				}

				public void hideCheckBox ()
				{
						_checkBox.changeNormalMode ();
						_btnInfoMc.Visible = true;
				}

				public void onPressInfo ()
				{
						_isBtnInfoPress = true;
						_btnInfoMc.GotoAndPlay( "press" );
				}

				public void onReleaseInfo ()
				{
					if( _isBtnInfoPress == false ){return;}
						_btnInfoMc.GotoAndPlay( "release" );
						_isBtnInfoPress = false;
				}
				#endregion

				#region finalize
				public override void finalize ()
				{
						_btn = null;
						_btnMc = null;
						_btnInfoMc.Stop ();
						_btnInfoMc = null;
						_checkBox.finalize ();
						_checkBox = null;

						_gaugeBar.finalize();
						_gaugeBar = null;

						_maxNum.finalize ();
						_maxNum = null;
						_nowNum.finalize ();
						_nowNum = null;
						// The repair clip is detached only if init attached it.
						if( _repairView != null ){
							_repairView.finalize ();
							_targetRepair.DetachMovie( "repairView" );
							_repairView = null;
						}
						_repairView = null;
						_newMc = null;

						// Effect clips are detached by the same slot index and "re"+i name used
						// when they were attached.
						for( int i = 0, len = _runeEffectArr.Length; i < len; i++ ){
							var runeEffectUnit = _runeEffectArr[i];
							runeEffectUnit.finalize();
							var target = _targetEffectArr[i];
							target.DetachMovie( "re"+i );
							runeEffectUnit = null;
						}

						_runeEffectArr = new ListEx<RuneEffectUnitRuneList>();
						_targetEffect1 = null;
						_targetEffect2 = null;
						_targetEffect3 = null;
						_targetEffectArr = null;

						_runeTarget.DetachLWF( "rune" );
						_runeTarget = null;
						_runeData = null;

						_star.Stop();
						_star = null;

					base.finalize ();
				}
				#endregion
		}
}
