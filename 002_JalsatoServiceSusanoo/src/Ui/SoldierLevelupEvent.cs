/*
 * Event name constants for the soldier level-up screen: one crystal press, eight training presses
 * and eight per-soldier level-up presses.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class SoldierLevelupEvent {
        //lvupView
        public const string ON_PRESS_CRYSTAL = "ON_PRESS_CRYSTAL_SOLDIER_LEVELUP";
        /// <summary>
        /// These eight match the literals SoldierLevelup relays from its scroll; renaming one here
        /// needs the same change there.
        /// </summary>
        public const string ON_PRESS_TRAINING_FIGHTER = "ON_PRESS_TRAINING_SOLDIER_FIGHTER";
        public const string ON_PRESS_TRAINING_ELF = "ON_PRESS_TRAINING_SOLDIER_ELF";
        public const string ON_PRESS_TRAINING_CAT = "ON_PRESS_TRAINING_SOLDIER_CAT";
        public const string ON_PRESS_TRAINING_OGRE = "ON_PRESS_TRAINING_SOLDIER_OGRE";
        public const string ON_PRESS_TRAINING_ELEMENT = "ON_PRESS_TRAINING_SOLDIER_ELEMENT";
        public const string ON_PRESS_TRAINING_HARPY = "ON_PRESS_TRAINING_SOLDIER_HARPY";
        public const string ON_PRESS_TRAINING_KNIGHT = "ON_PRESS_TRAINING_SOLDIER_KNIGHT";
        public const string ON_PRESS_TRAINING_DRAGON = "ON_PRESS_TRAINING_SOLDIER_DRAGON";

        /// <summary>
        /// SoldierLevelup.finalize clears handlers on its scroll under these eight names, written
        /// there as literals.
        /// </summary>
        public const string ON_PRESS_FIGHTER = "ON_PRESS_SOLDIER_LEVELUP_FIGHTER";
        public const string ON_PRESS_ELF = "ON_PRESS_SOLDIER_LEVELUP_ELF";
        public const string ON_PRESS_CAT = "ON_PRESS_SOLDIER_LEVELUP_CAT";
        public const string ON_PRESS_OGRE = "ON_PRESS_SOLDIER_LEVELUP_OGRE";
        public const string ON_PRESS_ELEMENT = "ON_PRESS_SOLDIER_LEVELUP_ELEMENT";
        public const string ON_PRESS_HARPY = "ON_PRESS_SOLDIER_LEVELUP_HARPY";
        public const string ON_PRESS_KNIGHT = "ON_PRESS_SOLDIER_LEVELUP_KNIGHT";
        public const string ON_PRESS_DRAGON = "ON_PRESS_SOLDIER_LEVELUP_DRAGON";

    }
}
