/*
 * Shows how many runes are owned against the limit, next to a plus button that dispatches PLUS.
 * Two copies of the owned count exist, and the red one is shown only when the count exceeds the
 * limit. The limit figure is shifted right according to how many digits the count has.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class OwnViewRuneList : ViewBase
	{
				public static string PLUS = "PLUS_OwnViewRuneList";

				private NumDigit3 _maxNum;
				private ListEx<int> _xArr;

				private NumDigit3 _nowNum;
				private NumDigit3 _nowNumRed;

				private SubButton _btnPlus;

				public OwnViewRuneList (Movie mc) : base(mc)
				{
						// set uIs.
						_xArr = new ListEx<int>(){ 0, 14, 26, 38 };
						_maxNum = new NumDigit3( this.mc.SearchMovieInstance( "maxNum", true ) );
						_nowNum = new NumDigit3( this.mc.SearchMovieInstance( "nowNum", true ) );
						_nowNumRed = new NumDigit3( this.mc.SearchMovieInstance( "nowNumRed", true ) );
						_btnPlus = new SubButton( this.mc.SearchMovieInstance( "btnPlusRuneList", true ) );
				}

				#region method
				public void init (int numRune, int numLimitRune)
				{
						_nowNum.setNum( numRune );	// 表示のため数値を指定
						_maxNum.setNum( numLimitRune );	// 表示のため数値を指定

						_nowNumRed.setNum( numRune );	// 表示のため数値を指定
				
						// number of maxNum.
						var 	n = "" + numRune;
						var 	length = n.Length;
						// For example, numRune 25 has two digits, so maxNum sits 26 to the right
						// of nowNum; a count of 7 gives 14.
						_maxNum.setX( _nowNum.getX() + _xArr [length] );
				
						// show nowNum or nowNumRed
						if (numRune <= numLimitRune) {
								_nowNumRed.setVisible (false);
						} else {
								_nowNum.setVisible( false );
						}
				
						// set Plus button.
						var self = this;
						_btnPlus.AddEH(SubButton.PRESS, () => {
								self.DispatchE( PLUS );
						});
						_btnPlus.init ();
				}

				#endregion


				#region finalize
				/// <summary>
				/// Clears the PLUS handler before finalizing the button, which drops the lambda
				/// that captures this view.
				/// </summary>
				public override void finalize ()
				{
						_nowNum.finalize ();
						_nowNum = null;
						_nowNumRed.finalize ();
						_nowNumRed = null;
						_maxNum.finalize ();
						_maxNum = null;
						_btnPlus.ClearEH (SubButton.PRESS);
						_btnPlus.finalize ();
						_btnPlus = null;
						base.finalize ();
				}
				#endregion
		}
}
