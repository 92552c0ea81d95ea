/*
 * Names the eight events dispatched when a unit's price button is tapped, one per soldier type.
 * Each value equals a string in SoldierLevelupScroll's _onPressPrice switch, so the two must
 * change together.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class SoldierLevelupScrollEvent
    {
        public const string ON_PRESS_TRAINING_FIGHTER = "ON_PRESS_TRAINING_SOLDIER_FIGHTER";
        public const string ON_PRESS_TRAINING_ELF = "ON_PRESS_TRAINING_SOLDIER_ELF";
        public const string ON_PRESS_TRAINING_CAT = "ON_PRESS_TRAINING_SOLDIER_CAT";
        public const string ON_PRESS_TRAINING_OGRE = "ON_PRESS_TRAINING_SOLDIER_OGRE";
        public const string ON_PRESS_TRAINING_ELEMENT = "ON_PRESS_TRAINING_SOLDIER_ELEMENT";
        public const string ON_PRESS_TRAINING_HARPY = "ON_PRESS_TRAINING_SOLDIER_HARPY";
        public const string ON_PRESS_TRAINING_KNIGHT = "ON_PRESS_TRAINING_SOLDIER_KNIGHT";
        public const string ON_PRESS_TRAINING_DRAGON = "ON_PRESS_TRAINING_SOLDIER_DRAGON";
    }
}
