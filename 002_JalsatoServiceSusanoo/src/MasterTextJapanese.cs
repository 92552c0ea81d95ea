/*
 * Maps numeric text ids to strings through a master table, returning null when the table isn't
 * loaded or lacks the id, so callers can fall back to other sources.
 */
namespace Jalsato.Service.Susanoo
{
	public class MasterTextJapanese : MasterBase<uint, MasterTextJapanese, MasterTextJapanese.Element>
	{	
		public class Element
		{
			public uint		Id {	get; protected set;	}
			public string		Text {	get; protected set;	}
		}

		///////////////////////////////////////////////
		// manager
		///////////////////////////////////////////////
		public static string GetText( uint id )
		{
			if ( MasterTextJapanese.instance == null )
			{
				return null;
			}

			// Id 0 yields empty text without a table lookup.
			if ( id == 0 )
			{
				return string.Empty;
			}

			Element element = MasterTextJapanese.Get( id );
			if ( element == null )
			{
				return null;
			}

			return element.Text;
		}
		
	}

}
