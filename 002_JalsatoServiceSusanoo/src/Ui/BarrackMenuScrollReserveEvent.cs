/*
 * Defines the event-name strings for cancel-reserve presses on each of the eight soldier types in
 * the barrack menu, plus one reserve-all press. Each value differs from its counterpart in the
 * make event class only by the RESERVE part. Listeners match these by exact text.
 */
namespace Jalsato.Service.Susanoo.Ui {
	
	
	internal class BarrackMenuScrollReserveEvent {
		
		public const string ON_PRESS_CANCEL_RESERVE_FIGHTER = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_FIGHTER";
		
		public const string ON_PRESS_CANCEL_RESERVE_ELF = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELF";
		
		public const string ON_PRESS_CANCEL_RESERVE_CAT = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_CAT";
		
		public const string ON_PRESS_CANCEL_RESERVE_OGRE = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_OGRE";
		
		public const string ON_PRESS_CANCEL_RESERVE_ELEMENT = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELEMENT";
		
		public const string ON_PRESS_CANCEL_RESERVE_HARPY = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_HARPY";
		
		public const string ON_PRESS_CANCEL_RESERVE_KNIGHT = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_KNIGHT";
		
		public const string ON_PRESS_CANCEL_RESERVE_DRAGON = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_DRAGON";
		
		public const string ON_PRESS_MAKE_RESERVE_ALL = "ON_PRESS_MAKE_RESERVE_ALL_BARRACKMENU";
	}
}
