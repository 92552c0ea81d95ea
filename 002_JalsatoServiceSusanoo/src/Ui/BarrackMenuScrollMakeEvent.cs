/*
 * Defines the event-name strings for cancel-make presses on each of the eight soldier types in the
 * barrack menu's make scroll, plus one make-all press.
 */
namespace Jalsato.Service.Susanoo.Ui {
	
	
	internal class BarrackMenuScrollMakeEvent {
		
		/// <summary>
		/// Values are plain strings matched by exact text, so changing a value stops any listener
		/// that still uses the old text.
		/// </summary>
		public const string ON_PRESS_CANCEL_MAKE_FIGHTER = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_FIGHTER";
		
		public const string ON_PRESS_CANCEL_MAKE_ELF = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_ELF";
		
		public const string ON_PRESS_CANCEL_MAKE_CAT = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_CAT";
		
		public const string ON_PRESS_CANCEL_MAKE_OGRE = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_OGRE";
		
		public const string ON_PRESS_CANCEL_MAKE_ELEMENT = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_ELEMENT";
		
		public const string ON_PRESS_CANCEL_MAKE_HARPY = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_HARPY";
		
		public const string ON_PRESS_CANCEL_MAKE_KNIGHT = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_KNIGHT";
		
		public const string ON_PRESS_CANCEL_MAKE_DRAGON = "ON_PRESS_CANCEL_MAKE_BARRACKMENU_DRAGON";
		
		public const string ON_PRESS_MAKE_ALL = "ON_PRESS_MAKE_ALL_BARRACKMENU";
	}
}
