/*
 * Drives the header button of one pull-down. Each press flips the arrow between its "close" and
 * "open" frames and dispatches OPEN or CLOSE. The label shows either plain text or a digit display
 * for the chosen option. The chosen option's id is kept for getSelectedId and is 0 after init
 * until setUnit or setData runs.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class BtnPullDownUnionJoin : ViewBase
	{
		private LWF.Button					_btn;
		private NumDigit8Wave				_num;
		private LWF.Movie					_arrow;

		private int							_id;

		public static string OPEN	= "OPEN_BtnPullDownRuneList";
		public static string CLOSE	= "CLOSE_BtnPullDownRuneList";

		public BtnPullDownUnionJoin( LWF.Movie mc ) : base( mc )
		{	
			_btn = ButtonSearcher.search( this.mc, "btn" );
			_arrow = this.mc.SearchMovieInstance( "arrow", true );
			_num = new NumDigit8Wave( this.mc.SearchMovieInstance( "num", true ) );
		}

		public void init( string text )
		{
			_arrow.GotoAndStop("close");
			setTxt ("txt", text);
			_num.setVisible (false);

			// Only one PRESS handler is registered at a time: _open and _close each clear it and
			// register the opposite one, so presses alternate between opening and closing.
			_btn.AddEH(LwfButtonEvent.PRESS, delegate(){
				_open();
			});

			_id = 0;
		}

		public void setUnit( UnitPullDownUnionJoin unit )
		{
			_id = unit.getId();
			if( unit.isNumber() )
			{
				// int.Parse throws if a numeric option's content is not an integer string.
				setNumber( int.Parse( unit.getContent() ), unit.isLessThan() );
			}else
			{
				SetText( unit.getContent() );
			}
		}


		public void setData( UnionCreate.Info data )
		{
			_id = data.id;
			if( data.isNum )
			{
				setNumber( int.Parse( data.content ), data.lessThan );
			}else
			{
				SetText( data.content );
			}
		}


		public int getSelectedId()
		{
			return _id;
		}


		private void SetText( string str )
		{
			_num.setVisible( false );
			setTxt( "txt", str );
		}


		private void setNumber( int num, bool lessThan )
		{
			setTxt( "txt", string.Empty );
			_num.setNumAndWave( num, lessThan, false );
			_num.setVisible( true );
		}

		private void _open()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_arrow.GotoAndStop("open");

			DispatchE( OPEN );
			_btn.AddEH(LwfButtonEvent.PRESS, delegate(){
				_close();
			});
		}

		private void _close()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_arrow.GotoAndStop("close");

			DispatchE( CLOSE );
			_btn.AddEH (LwfButtonEvent.PRESS, delegate() {
				_open ();
			});
		}

		/// <summary>
		/// Closing from outside takes the same path as a press, so the arrow, the CLOSE event and
		/// the next PRESS handler stay in step.
		/// </summary>
		public void close()
		{
			_close();
		}

		public override void finalize()
		{
			_btn.ClearEH (LwfButtonEvent.PRESS);
			_arrow.Stop();
			_arrow = null;
			_btn = null;
			_num.finalize();
			_num = null;
			base.finalize ();
		}
	}
}
