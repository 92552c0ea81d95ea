/*
 * A drop-down header button that flips between closed and open on each press, turning its arrow
 * and dispatching OPEN or CLOSE so its owner can show or hide a list. It shows the chosen entry
 * either as plain text or as a number with a wave mark through NumDigit8Wave, and keeps that
 * entry's id for getSelectedId. init has to run first, because it adds the first press handler;
 * after that, _open and _close each swap in the handler for the opposite state.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class BtnPullDownUnionCreate : ViewBase
	{
		/// <summary>
		/// Static, so every instance dispatches the same two names; listeners tell instances apart
		/// by the button object they register on.
		/// </summary>
		public static string OPEN 	= "OPEN_BtnPullDownRuneList";
		public static string CLOSE 	= "CLOSE_BtnPullDownRuneList";
		LWF.Button			_btn;
		NumDigit8Wave		_num;
		LWF.Movie			_arrow;

		/// <summary>
		/// Stays 0 after init until setUnit or setData stores a chosen entry's id.
		/// </summary>
		int					_id;

		public BtnPullDownUnionCreate( LWF.Movie mc ) : base( mc )
		{
			_btn					= ButtonSearcher.search(this.mc,"btn");
			_arrow					= this.mc.SearchMovieInstance("arrow");
			_num				  = new NumDigit8Wave(this.mc.SearchMovieInstance("num"));
		}

		/// <summary>
		/// Init the specified text.
		/// </summary>
		/// <param name="text">Text.</param>
		public void init( string text )
		{
			_arrow.GotoAndStop("close");
			setTxt("txt", text);
			_num.setVisible(false);

			BtnPullDownUnionCreate self = this;
			// The first press opens; _open and _close then take turns replacing this handler.
			_btn.AddEH( LwfButtonEvent.PRESS, (() =>
			{
				self._open();
			}));

			_id	= 0;
		}

		public void setUnit( UnitPullDownUnionCreate unit)
		{
			_id = unit.getId();
			// When isNumber is true, the content must be a decimal integer string, or int.Parse
			// throws.
			if( unit.isNumber() ){ setNumber(int.Parse(unit.getContent()) , unit.isLessThan()); }
			else{ SetText( unit.getContent() ); }
		}

		public void setData( UnionCreate.Info data )
		{
			_id = data.id;
			if( data.isNum ){ setNumber(int.Parse(data.content) , data.lessThan); }
			else{ SetText( data.content ); }
		}


		public int getSelectedId()
		{
			return _id;
		}

		void SetText( string str ){
			setTxt("txt", str);
			_num.setVisible(false);
		}

		void setNumber( int num , bool lessThan ){
			// The text field is emptied so the label and the number never show together.
			setTxt("txt", "");
			_num.setNumAndWave(num, lessThan);
			_num.setVisible(true);
		}



		/// <summary>
		/// Clearing before adding leaves exactly one PRESS handler, so the next press runs _close.
		/// </summary>
		void _open()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_arrow.GotoAndStop("open");
			DispatchE( OPEN );
			BtnPullDownUnionCreate self = this;
			_btn.AddEH( LwfButtonEvent.PRESS, (() =>
			{
				self._close();
			}));
		}
		void _close()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_arrow.GotoAndStop("close");
			DispatchE( CLOSE );
			BtnPullDownUnionCreate self = this;
			_btn.AddEH( LwfButtonEvent.PRESS, (() =>
			{
				self._open();
			}));
		}
		/// <summary>
		/// Runs the closed-state steps unconditionally, so CLOSE is dispatched even if the button
		/// is already closed.
		/// </summary>
		public void close()
		{
			_close();
		}

		public override void finalize()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_arrow.Stop();
			_arrow = null;
			_btn	 = null;
			_num.finalize(); _num = null;

			base.finalize();
		}
	}

}
