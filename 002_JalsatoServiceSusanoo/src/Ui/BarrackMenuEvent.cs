/*
 * Event names the barrack dialog uses for button presses, grouped by button kind: cancel a
 * reserved soldier, cancel one in production, make one, and open its info. Every group covers the
 * same eight soldier types, and the reserve-cancel and make-cancel groups each add one all-at-once
 * name. Each value is a distinct string, so listeners tell presses apart by plain string
 * comparison.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 兵舎画面で押された場合に発生するイベントです。。
	/// </summary>
	internal class BarrackMenuEvent
	{
        /// <summary>
        /// Cancel presses in the reserved list, one per soldier type; each value carries both the
        /// action and the type as a suffix.
        /// </summary>
        public const string ON_PRESS_CANCEL_RESERVE_FIGHTER = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_FIGHTER";
		public const string ON_PRESS_CANCEL_RESERVE_ELF = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELF";
		public const string ON_PRESS_CANCEL_RESERVE_CAT = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_CAT";
		public const string ON_PRESS_CANCEL_RESERVE_OGRE = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_OGRE";
		public const string ON_PRESS_CANCEL_RESERVE_ELEMENT = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELEMENT";
		public const string ON_PRESS_CANCEL_RESERVE_HARPY = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_HARPY";
		public const string ON_PRESS_CANCEL_RESERVE_KNIGHT = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_KNIGHT";
		public const string ON_PRESS_CANCEL_RESERVE_DRAGON = "ON_PRESS_CANCEL_RESERVE_BARRACKMENU_DRAGON";
		/// <summary>
		/// The reserve group's all-at-once press; its value ends in BARRACKMENU with no type,
		/// unlike the per-type names above.
		/// </summary>
		public const string ON_PRESS_MAKE_RESERVE_ALL = "ON_PRESS_MAKE_RESERVE_ALL_BARRACKMENU";

        /// <summary>
        /// Cancel presses in the production list, with the same eight types in the same order as
        /// the reserve group.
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

        /// <summary>
        /// Make presses from the soldier selection list.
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
		/// Info presses, one per type, matching the make group.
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
