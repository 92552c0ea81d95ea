/*
 * Defines the event names for make and info presses on each of the eight soldier types in the
 * barrack select scroll. BarrackMenuSelectScroll dispatches these same values as string literals
 * from sendMakeEvent and _onPressInfo, so the two places must change together.
 */
namespace Jalsato.Service.Susanoo.Ui {
	
	
	internal class BarrackMenuScrollSelectEvent {
		
		/// <summary>
		/// A make event can fire several times during one held press, because
		/// BarrackMenuSelectScroll resends it on a frame timer.
		/// </summary>
		public const string ON_PRESS_MAKE_FIGHTER = "ON_PRESS_MAKE_BARRACKMENU_FIGHTER";
		
		public const string ON_PRESS_MAKE_ELF = "ON_PRESS_MAKE_BARRACKMENU_ELF";
		
		public const string ON_PRESS_MAKE_CAT = "ON_PRESS_MAKE_BARRACKMENU_CAT";
		
		public const string ON_PRESS_MAKE_OGRE = "ON_PRESS_MAKE_BARRACKMENU_OGRE";
		
		public const string ON_PRESS_MAKE_ELEMENT = "ON_PRESS_MAKE_BARRACKMENU_ELEMENT";
		
		public const string ON_PRESS_MAKE_HARPY = "ON_PRESS_MAKE_BARRACKMENU_HARPY";
		
		public const string ON_PRESS_MAKE_KNIGHT = "ON_PRESS_MAKE_BARRACKMENU_KNIGHT";
		
		public const string ON_PRESS_MAKE_DRAGON = "ON_PRESS_MAKE_BARRACKMENU_DRAGON";
		
		/// <summary>
		/// An info event fires at most once per press: on release, and only if the finger stayed on
		/// the info button.
		/// </summary>
		public const string ON_PRESS_INFO_FIGHTER = "ON_PRESS_INFO_BARRACKMENU_FIGHTER";
		
		public const string ON_PRESS_INFO_ELF = "ON_PRESS_INFO_BARRACKMENU_ELF";
		
		public const string ON_PRESS_INFO_CAT = "ON_PRESS_INFO_BARRACKMENU_CAT";
		
		public const string ON_PRESS_INFO_OGRE = "ON_PRESS_INFO_BARRACKMENU_OGRE";
		
		public const string ON_PRESS_INFO_ELEMENT = "ON_PRESS_INFO_BARRACKMENU_ELEMENT";
		
		public const string ON_PRESS_INFO_HARPY = "ON_PRESS_INFO_BARRACKMENU_HARPY";
		
		public const string ON_PRESS_INFO_KNIGHT = "ON_PRESS_INFO_BARRACKMENU_KNIGHT";
		
		public const string ON_PRESS_INFO_DRAGON = "ON_PRESS_INFO_BARRACKMENU_DRAGON";
	}
}
