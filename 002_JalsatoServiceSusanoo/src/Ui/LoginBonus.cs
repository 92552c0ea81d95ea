/*
 * Login bonus screen that coordinates a day list, crystal counts, a navigation balloon and an OK
 * button. The constructor scales and centres a 960 by 640 layout and hides the list, the crystal
 * info and the OK button. init fills them and fades the list and crystal info in. When the crystal
 * fade ends, init asks the list to animate the current day, and the list's ON_CHECK is
 * re-dispatched as LoginBonusEvent.ON_CHECK. onCompleteCheckBonus then shows the navi view or goes
 * straight to the OK button, and pressing OK dispatches LoginBonusEvent.OK.
 */
using LWF;
using TweenLWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	public class LoginBonus : ViewBase
	{
		// linkage
		private string LINKAGE_NAVI = "_loginBonus_naviView";
		
		// mc
		private Movie _black;
		private Button _blackBtn;
		
		private SubButton _btnOK;
		
		private Movie _targetNavi;
		private NaviViewLoginBonus _naviView;
		
		private ListLoginBonus _list;
		private Movie _title;
		
		private CrystalInfoLoginBonus _crystalInfo;
		
		private int _nowDayNum;
		
		// value
		private float _width;
		private float _height;
		private bool _isTablet;
		private float _mcScale = 1f;
		private int DEF_W = 960;
		private int DEF_H = 640;

		public LoginBonus(Movie mc, float width, float height, bool isTablet) : base( mc ) {
			this._black = this.mc.SearchMovieInstance( "black" );
			this._blackBtn = ButtonSearcher.search( this._black, "btn" );
			
			this._title = this.mc.SearchMovieInstance( "title" );
			
			this._btnOK = new SubButton(this.mc.SearchMovieInstance( "btnOKLoginBonus" ));
			this._btnOK.setVisible( false );
			       
			this._targetNavi = this.mc.SearchMovieInstance( "targetNavi" );
			
			this._crystalInfo = new CrystalInfoLoginBonus(this.mc.SearchMovieInstance( "crystalInfo" ));
			this._crystalInfo.setVisible( false );
			
			this._list = new ListLoginBonus(this.mc.SearchMovieInstance( "list" ));
			this._list.setVisible( false );
			
			this._isTablet = isTablet;
			if( isTablet ) {
				this._mcScale = 1.5f;
			}
			
			// _width and _height are the screen size in the view's own units, and centring offsets
			// the 960 by 640 layout. A 1136 by 640 phone gives x = (1136 - 960) / 2 = 88. A 1440
			// by 960 tablet gives width 960 and x = 0.
			this._width = width / this._mcScale;
			this._height = height / this._mcScale;
			this.mc.scaleX = this.mc.scaleY = this._mcScale;
			this.setX( ( this._width - this.DEF_W ) / 2f * this._mcScale );
			this.setY( ( this._height - this.DEF_H ) / 2f * this._mcScale );
			
			// The dimming layer is scaled to twice the view size and moved back by the view's
			// offset, so it reaches past the layout edges.
			this._black.scaleX = this._width / this._blackBtn.width * 2;
			this._black.scaleY = this._height / this._blackBtn.height * 2;
			this._black.x = -this.mc.x;
			this._black.y = -this.mc.y;
			this._black.alpha = 0.6f;
		}
		
		// ____________________________________________________________________________________________________ initarea

		public void init( 
			BonusData[] bonusDataArr,
			int restDayNum,
			int nowDayNum,
			int numCrystalAll,
			int numCrystalPresent,
			int numCrystalBuy,
			string description
		) {
			this._list.init( bonusDataArr, restDayNum, description );
			this._crystalInfo.setCrystalNum( numCrystalAll, numCrystalPresent, numCrystalBuy );
			// The OK button stays disabled and hidden until _showBtnOK initialises it.
			this._btnOK.disable();
			this._nowDayNum = nowDayNum;
			
			this._title.GotoAndPlay( 1 );
			
			LoginBonus t = this;
			this._list.setAlpha( 0f );
			this._list.setVisible( true );
			this._list.AddTween()
				.Alpha( 1f )
				.Duration( 6 )
				.Delay( 8 )
				.Start();
			
			this._crystalInfo.setAlpha( 0f );
			this._crystalInfo.setVisible( true );
			// The crystal info fade starts two units after the list fade, and its completion
			// triggers the current-day check.
			this._crystalInfo.AddTween()
				.Alpha( 1f )
				.Duration( 6 )
				.Delay( 10 )
				.OnComplete( delegate( Movie __ ) {
					t._checkNowBonus();
				} )
				.Start();
			
			this.mc.lwf.interactive = true;
		}
		
		private void _checkNowBonus() {
			LoginBonus t = this;
			this._list.AddEH( ListLoginBonus.ON_CHECK, delegate() {
				t._onCheck();
			});
			// The list's ON_CHECK handler is added before checkNowBonus runs, so the unit's
			// completion is not missed. This tween only waits 15 before the call.
			this._list.AddTween()
				.Delay( 15 )
				.OnComplete( delegate( Movie __ ) {
					t._list.checkNowBonus( t._nowDayNum );
				} )
				.Start();
		}
		
		private void _onCheck() {
			this.DispatchE( LoginBonusEvent.ON_CHECK );
		}
		
		public void onCompleteCheckBonus( string bonusType, int bonusNum = 0, int limitDay = 0 ) {
			LoginBonus t = this;
			// A null bonusType skips the navi view and shows the OK button at once. Otherwise the
			// OK button waits for the navi view's ON_SHOW_NAVI.
			if( bonusType != null ) {
				this._targetNavi.AttachMovie(
					this.LINKAGE_NAVI,
					"navi",
					-1,
					false,
					null,
					delegate( Movie m ) {
						t._naviView = new NaviViewLoginBonus( m );
						t._naviView.AddEH( NaviViewLoginBonus.ON_SHOW_NAVI, delegate() {
							t._showBtnOK();
						});
						t._naviView.init( bonusType, bonusNum, limitDay );
					} );
			} else {
				t._showBtnOK();
			}
		}
		
		public void setCrystalNum( int numCrystalAll, int numCrystalPresent, int numCrystalBuy ) {
			this._crystalInfo.setCrystalNum( numCrystalAll, numCrystalPresent, numCrystalBuy );
		}
		
		private void _showBtnOK() {
			LoginBonus t = this;
			this._btnOK.setAlpha( 0f );
			this._btnOK.setVisible( true );
			this._btnOK.AddEH( SubButton.PRESS, delegate() {
				t._ok();
			});
			this._btnOK.init();
			this._btnOK.AddTween()
				.Alpha( 1f )
				.Duration( 6 )
				.Start();
		}
		
		private void _ok() {
			this.DispatchE( LoginBonusEvent.OK );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			// _naviView exists only after onCompleteCheckBonus has attached it with a non-null
			// bonusType.
			if( this._naviView != null ) {
				this._naviView.ClearEH( NaviViewLoginBonus.ON_SHOW_NAVI );
				this._naviView.finalize();
				this._targetNavi.DetachMovie( "navi" );
				this._naviView = null;
			}
			this._targetNavi = null;
			
			this._list.ClearEH( ListLoginBonus.ON_CHECK );
			this._list.finalize();
			this._list = null;
			
			this._crystalInfo.finalize();
			this._crystalInfo = null;
			
			this._btnOK.ClearEH( SubButton.PRESS );
			this._btnOK.finalize();
			this._btnOK = null;
			
			this._title.Stop();
			this._title = null;
			
			base.finalize();
		}
		
		/// <summary>
		/// Read-only data for one calendar day, consumed by ListLoginBonus.init. A null bonusType
		/// marks a day with no bonus.
		/// </summary>
		public class BonusData {
			public BonusData( int numDay, string bonusType, int bonusNum, bool isCheck ) {
				this.numDay = numDay;
				this.bonusType = bonusType;
				this.bonusNum = bonusNum;
				this.isCheck = isCheck;
			}
			
			public int numDay { get; private set; }

			public string bonusType { get; private set; }

			public int bonusNum { get; private set; }

			public bool isCheck { get; private set; }
		}
	}
}
