/*
 * Picks sound effects and plays them through the shared SusanooSoundEngine instance, keeping no
 * state of its own. For a map object, a select or moved sound is chosen first by a few special
 * master ids and then by the master's object type. Skill and cut-in sounds get their id from
 * arithmetic on a field object id and a cue number in soundId. Because of that, playing a cue and
 * stopping the same cue always compute the same id.
 */
namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Sound effects picked by object. Map objects use the select/move ids of MasterSound by kind.
	/// Skill sounds follow the numbering of the object sounds: the field object's id / 1000, then a
	/// two-digit cue, then 002 (cues 40-42 skill effects 1-3, 45 skill voice, 46 cut-in voice).
	/// </summary>
	public static class SoundUtil
	{
		/// <summary>
		/// These cue numbers become the middle part of the id that soundId builds; SE2 is the only
		/// cue that can also be stopped (StopSkillSE2).
		/// </summary>
		const uint CUE_SKILL_SE1 = 40;
		const uint CUE_SKILL_SE2 = 41;
		const uint CUE_SKILL_SE3 = 42;
		const uint CUE_SKILL_VOICE = 45;
		const uint CUE_CUTIN_VOICE = 46;

		public static void PlayObjectSelectSound(Jalsato.Service.Susanoo.UserData.Map.MapObject obj)
		{
			MasterFieldObject.Element master = MasterFieldObject.Get(obj.master_field_object_id);
			// A master id with no master entry plays nothing.
			if (master == null) {
				return;
			}
			uint id;
			// The palace and the lord square are checked by id before the type switch, so their
			// own sounds win over whatever type their master has.
			if (master.Id == MasterFieldObject.ID_PALACE) {
				id = MasterSound.ID_SE_SELECT_PALACE;
			} else if (master.Id == MasterFieldObject.ID_LORD_SQUARE) {
				id = MasterSound.ID_SE_SELECT_LORD_SQUARE;
			} else {
				switch (master.Type) {
				case MasterFieldObject.ObjectType.TRAP: id = MasterSound.ID_SE_SELECT_TRAP; break;
				case MasterFieldObject.ObjectType.ARTILLERY: id = MasterSound.ID_SE_SELECT_ARTILLERY; break;
				case MasterFieldObject.ObjectType.FENCE_FACILITY: id = MasterSound.ID_SE_SELECT_FENCE_FACILITY; break;
				case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
				case MasterFieldObject.ObjectType.GENERAL_RESOURCE_FACILITY: id = MasterSound.ID_SE_SELECT_RESOURCE_FACILITY; break;
				case MasterFieldObject.ObjectType.NATURE_OBJECT:
					// Nature objects split on the Plant attribute bit: set gives the tree sound,
					// clear gives the rock sound.
					id = (master.Attribute & MasterFieldObject.Attribute.Plant) != 0 ? MasterSound.ID_SE_SELECT_TREE : MasterSound.ID_SE_SELECT_ROCK;
					break;
				// Any type not listed above falls back to the other-facility sound.
				default: id = MasterSound.ID_SE_SELECT_OTHER_FACILITY; break;
				}
			}
			SusanooSoundEngine.GetInstance().Play(id);
		}

		public static void PlayObjectMovedSound(MasterFieldObject.Element master)
		{
			if (master == null) {
				return;
			}
			uint id;
			// Unlike selection, only the lord square is special here: the palace goes through the
			// type switch, and nature objects have no case, so they get the other-facility sound.
			if (master.Id == MasterFieldObject.ID_LORD_SQUARE) {
				id = MasterSound.ID_SE_MOVED_LORD_SQUARE;
			} else {
				switch (master.Type) {
				case MasterFieldObject.ObjectType.TRAP: id = MasterSound.ID_SE_MOVED_TRAP; break;
				case MasterFieldObject.ObjectType.ARTILLERY: id = MasterSound.ID_SE_MOVED_ARTILLERY; break;
				case MasterFieldObject.ObjectType.FENCE_FACILITY: id = MasterSound.ID_SE_MOVED_FENCE_FACILITY; break;
				case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
				case MasterFieldObject.ObjectType.GENERAL_RESOURCE_FACILITY: id = MasterSound.ID_SE_MOVED_RESOURCE_FACILITY; break;
				default: id = MasterSound.ID_SE_MOVED_OTHER_FACILITY; break;
				}
			}
			SusanooSoundEngine.GetInstance().Play(id);
		}

		public static void PlaySkillSE1(uint fieldObjectId) { play(fieldObjectId, CUE_SKILL_SE1); }
		public static void PlaySkillSE2(uint fieldObjectId) { play(fieldObjectId, CUE_SKILL_SE2); }
		public static void PlaySkillSE3(uint fieldObjectId) { play(fieldObjectId, CUE_SKILL_SE3); }
		public static void PlaySkillVoice(uint fieldObjectId) { play(fieldObjectId, CUE_SKILL_VOICE); }
		public static void PlayCutinVoice(uint fieldObjectId) { play(fieldObjectId, CUE_CUTIN_VOICE); }

		public static void StopSkillSE2(uint fieldObjectId, bool fadeout = false)
		{
			// The id is rebuilt from the same field object id and cue, so it matches a sound
			// started by PlaySkillSE2 for that object; fadeout is passed straight to the engine.
			SusanooSoundEngine.GetInstance().Stop(soundId(fieldObjectId, CUE_SKILL_SE2), fadeout);
		}

		public static void PlayCutin(bool isDarkUnit)
		{
			SusanooSoundEngine.GetInstance().Play(isDarkUnit ? MasterSound.ID_SE_CUTIN_DARKLORD : MasterSound.ID_SE_CUTIN_LORD);
		}

		private static void play(uint fieldObjectId, uint cue)
		{
			SusanooSoundEngine.GetInstance().Play(soundId(fieldObjectId, cue));
		}

		private static uint soundId(uint fieldObjectId, uint cue)
		{
			// Integer division drops the last three digits of the field object id first, e.g. id
			// 123456 with cue 45 gives 123 * 100000 + 45 * 1000 + 2 = 12345002; ids below 1000
			// give 0 for the first part.
			return fieldObjectId / 1000 * 100000 + cue * 1000 + 2;
		}
	}
}
