/*
 * Drives the toggle button that opens and closes the rune list's sort pull-down. It flips an arrow
 * clip between its "open" and "close" frames and dispatches OPEN or CLOSE. Each press swaps the
 * PRESS handler, so presses alternate between _open and _close. init must run before the first
 * press, because it installs the first handler and stores the RuneList that _open checks.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
        internal class BtnPullDownRuneList : ViewBase {

		#region field
		private Button _btn;
		private Movie  _arrow;
		private RuneList _runeList;
		#endregion

		#region eventTypes
		public static string OPEN  = "OPEN_BtnPullDownRuneList";
		public static string CLOSE = "CLOSE_BtnPullDownRuneList";
		#endregion

		#region constructor
			public BtnPullDownRuneList( Movie mc ) : base( mc )
			{
				// get buttons.
				_btn = ButtonSearcher.search( this.mc, "btn" );

				// get doMovies.
				_arrow = this.mc.SearchMovieInstance( "arrow", true );
			}
		#endregion

			#region method
			/// <summary>
			/// Always starts in the closed state, whatever frame the arrow was on.
			/// </summary>
			public void init(RuneList runeList)
			{
				_runeList = runeList;

				// set as close.
				_arrow.GotoAndStop( "close" );

				// set text.
				setTxt( "txt", "並べ替える" );

				// set clickable.
				var	self = this; 
				_btn.AddEH( LwfButtonEvent.PRESS, () => {
					self._open();
				});
			}

			public void setTxtSortStr(string str)
			{
				setTxt( "txt", str );
			}

			/// <summary>
			/// Clears the old handler before adding the next one, so only one PRESS handler is
			/// bound at a time.
			/// </summary>
			private void _open()
			{
				// 他PullDownリストが開いてたら返る
				if(_runeList.ExistsPullDown() == true)
				{
					return;
				}

				// remove eh.
				_btn.ClearEH( LwfButtonEvent.PRESS );

				// change mode.
				_arrow.GotoAndStop( "open" );
				DispatchE( OPEN );

				// set clickable.
				var	self = this; 
				_btn.AddEH( LwfButtonEvent.PRESS, () => {
					self._close();
				});
			}

			private void _close()
			{
				// remove eh.
				_btn.ClearEH( LwfButtonEvent.PRESS );

				// change mode.
				_arrow.GotoAndStop( "close" );
				DispatchE( CLOSE );

				// set clickable.
				var	self = this; 
				_btn.AddEH( LwfButtonEvent.PRESS, () => {
					self._open();
				});
			}

			/// <summary>
			/// Runs the closing path even when the list is already closed, so CLOSE is still
			/// dispatched and the handler is rebound to _open.
			/// </summary>
			public void close()
			{
				_close();
			}

			/// <summary>
			/// Removes the press handler first, so no press can reach the view while it is being
			/// released.
			/// </summary>
			public override void finalize()
			{
				_btn.ClearEH( LwfButtonEvent.PRESS );

				_arrow.Stop();
				_arrow = null;

				_btn = null;

				base.finalize ();
			}
			#endregion
	}
}
