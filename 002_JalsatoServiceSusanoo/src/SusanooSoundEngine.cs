/*
 * Plays sound effects (SE), music effects (ME) and one background track (BGM) from MasterSound
 * entries, using AudioSources that start as eight sources added in Awake. Play only appends a
 * Sound to mSoundsRequested. Each unpaused Update first releases the sources of finished SE and ME
 * sounds. It then gives sources to requests whose delay has passed, in Sound.Comparer order.
 * Finally it fades out stopped sounds and starts any sound whose source changed. Clips whose
 * category includes Cached are kept in a 50-entry most-recently-used list keyed by file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Service.Susanoo;
using System.Linq;
using System.Collections.ObjectModel;
using UnityEngine;

public class SusanooSoundEngine : MonoBehaviour, IDisposable
{
	private const int NumberOfChannelsBGM = 1;
	private const int NumberOfChannelsSE = 4;
	private const int NumberOfChannelsME = 3;
	private const int NumberOfChannelsMax = 8;

	private const float FadeoutTimeBGM = 1.5f; // seconds
	private const float FadeoutTimeSEME = 0.5f; // seconds

	private const string SoundPreffix = "Sound/";

	/// <summary>
	/// One playback request; RequestTime is stamped at creation and drives both the delay and
	/// duplicate matching.
	/// </summary>
	public class Sound
	{
		public readonly MasterSound.Element Master;
		public bool SourceNeedsUpdate = false;
		public readonly float RequestTime;
		public float FadeoutStartTime = 0f;

		public class Comparer : IComparer<Sound>
		{
			public int Compare(Sound a, Sound b)
			{
				// Orders by the numeric value of the category bits limited to BGM, ME and SE,
				// grouping requests of the same kind. Within a group it orders by ascending
				// Priority.
				var MusicCategoryMask = MasterSound.SoundCategory.BGM | MasterSound.SoundCategory.ME | MasterSound.SoundCategory.SE;
				int aCategoryIsMusic = (ushort)(a.Master.Category & MusicCategoryMask);
				int bCategoryIsMusic = (ushort)(b.Master.Category & MusicCategoryMask);

				if (bCategoryIsMusic == aCategoryIsMusic)
				{
					return a.Master.Priority.CompareTo(b.Master.Priority);
				}
				else
				{
					return aCategoryIsMusic.CompareTo(bCategoryIsMusic);
				}
			}
		}

		public Sound(MasterSound.Element master)
		{
			if (master == null) {
				throw new InvalidOperationException("Master MUST not be null");
			}
			this.Master = master;
			this.RequestTime = Time.realtimeSinceStartup;
		}

		private AudioSource source;
		public AudioSource Source
		{
			get { return source; }
			set {
				source = value;
				if (source != null) {
					// The loop flag follows the Loopable category bit. Any assignment, even null,
					// sets SourceNeedsUpdate so UpdateSounds reloads the clip and restarts it.
					source.loop = !((this.Master.Category & MasterSound.SoundCategory.Loopable) == 0);
				}
				SourceNeedsUpdate = true;
			}
		}

		public bool IsPlaying()
		{
			return Source != null && Source.isPlaying;
		}

		public bool ShouldPlayNow()
		{
			// Delay is in milliseconds: with Delay 250 the request waits until more than 0.25 s of
			// real time has passed since RequestTime.
			return (Time.realtimeSinceStartup - RequestTime) > (Master.Delay * 0.001f);
		}
	}

	public SusanooSoundEngine()
	{ }

	private static string GAME_OBJECT_NAME = "SoundEngine";
	/// <summary>
	/// Awake finds this object by GAME_OBJECT_NAME to attach its AudioSources, so the name must
	/// stay unique.
	/// </summary>
	public static SusanooSoundEngine GetInstance()
	{
		if (sSoundEngine == null) {
			var go = new GameObject(GAME_OBJECT_NAME);
			sSoundEngine = go.AddComponent<SusanooSoundEngine>();
		} 
		return sSoundEngine;
	}

	public void Awake()
	{
		mSoundsSE = new List<Sound>(NumberOfChannelsSE);
		mSoundsME = new List<Sound>(NumberOfChannelsME);
		mSoundsFading = new List<Sound>();
		mSoundsRequested = new LinkedList<Sound>();
		mAudioSourcesUnused = new Stack<AudioSource>(NumberOfChannelsMax);

		// AudioSource has to be attached to a GameObject.
		GameObject go = GameObject.Find(GAME_OBJECT_NAME);

		// Every source starts on the unused stack; the SE, ME and BGM slots pop from it and return
		// sources to it.
		for (int i = 0; i < NumberOfChannelsMax; ++i) {			
			AudioSource audioSource = go.AddComponent<AudioSource>();
			mAudioSourcesUnused.Push(audioSource);
		}

		mCacheDictionary = new Dictionary<string, AudioClip>(CacheSize);
		mCacheLinkedList = new LinkedList<AudioClip>();

		// The plugin sends the sound id as text; Convert.ToUInt32 throws if the text is not a
		// number.
		SusanooPlugin.RegisterKeyValueDelegate(SusanooPlugin.Key.StopSound, delegate(SusanooPlugin.Key key, string idStr) {
			uint soundId = Convert.ToUInt32(idStr);
			this.Stop(soundId);
		});
	}

	public static void OnDestroy()
	{
		// Clears the singleton reference so the next GetInstance builds a new object.
		sSoundEngine = null;
	}

	private static SusanooSoundEngine sSoundEngine;

	#region PUBLIC API
	public void OnApplicationPause(bool pauseStatus)
	{
		// While paused, Update does nothing, but RequestTime uses real time, so delayed requests
		// play at once on resume if their delay has passed.
		applicationIsPaused = pauseStatus;
	}
	
	/// <summary>
	/// Unknown ids and calls made before MasterSound is initialised are ignored silently. Otherwise
	/// the sound is only queued until the next Update.
	/// </summary>
	public void Play(uint soundId)
	{
		if (!MasterSound.IsInitialized) {
			return;
		}
		var master = MasterSound.Get(soundId);
		if (null == master) {
			return;	
		}
		PlayMaster(master);
	}
	
	public void PlayOpeningBGM()
	{
		var master = MasterSound.Element.OpeningBGM();
		PlayMaster(master);
	}
	#endregion
	
	private void PlayMaster(MasterSound.Element master)
	{
		var sound = new Sound(master);
		var node = new LinkedListNode<Sound>(sound);
		this.mSoundsRequested.AddLast(node);
	}
	
	private IEnumerable<Sound> AllSounds()
	{
		foreach (var se in mSoundsSE) {
			yield return se;
		}
		foreach (var me in mSoundsME) {
			yield return me;
		}
		// Yields mSoundBGM even when it is null, so callers must check.
		yield return mSoundBGM;
	}

	private void StopSound(Sound s, bool fadeout, System.Collections.Generic.List<Sound> list)
	{
		// When fading, the Sound keeps its source for FadeoutSounds and a newly added AudioSource
		// is pushed in its place so the pool keeps its size. Without fading, the source returns to
		// the pool at once. BGM passes a null list because callers clear mSoundBGM themselves.
		if (fadeout) {
			s.FadeoutStartTime = Time.realtimeSinceStartup;
			mSoundsFading.Add(s);
			// the sound preceding the fade-out must be stopped immediately. send it back to the unused queue.
			// so we replace a new ended (and later disposed) source instead.
			var go = this.gameObject;
			var endedSource = go.AddComponent<AudioSource>();
			mAudioSourcesUnused.Push(endedSource);
		} else {
			s.Source.Stop();
			mAudioSourcesUnused.Push(s.Source);
		}
		// remove list
		if (list != null) {
			list.Remove(s);
		}
	}
	
	private void Stop(uint? soundId, MasterSound.SoundCategory? category, bool fadeout = false) {
		// The lists are walked backwards because StopSound removes entries. A given id matches
		// SoundId, and only sounds with a source are stopped. Otherwise any shared category bit
		// matches.
		for (int i = mSoundsSE.Count-1; i >= 0; --i) {
			var s = mSoundsSE[i];
			if (soundId != null) {
				if (soundId.Value == s.Master.SoundId) {
					if (soundId != null && s.Source != null) {
						StopSound(s, fadeout, mSoundsSE);
					}
				}
			} else {
				if ((category & s.Master.Category) != 0) {
					StopSound(s, fadeout, mSoundsSE);
				}
			}
		}
		for (int i = mSoundsME.Count-1; i >= 0; --i) {
			var s = mSoundsME[i];
			if (soundId != null) {
				if(soundId.Value == s.Master.SoundId) {
					if(soundId != null && s.Source != null) {
						StopSound(s, fadeout, mSoundsME);
					}
				}
			} else {
				if ((category & s.Master.Category) != 0) {
					StopSound(s, fadeout, mSoundsME);
				}
			}
		}
		if (mSoundBGM == null) {
			return;
		}
		if (soundId != null) {
			if (soundId.Value == mSoundBGM.Master.SoundId) {
				if (soundId != null && mSoundBGM.Source != null) {
					StopSound(mSoundBGM, fadeout, null);
					mSoundBGM = null;
				}
			}
		} else {
			// On a category match, BGM is cleared even when it has no source yet, which also
			// cancels a BGM waiting to start.
			if ((category & mSoundBGM.Master.Category) != 0) {
				if (mSoundBGM.Source != null) {
					StopSound(mSoundBGM, fadeout, null);
				}
				mSoundBGM = null;
			}
		}
	}

	public void StopOther(uint soundId, MasterSound.SoundCategory category)
	{
		// Stops SE and ME sounds in the category at once, without fading, except those with the
		// given id; BGM is untouched.
		for (int i = mSoundsSE.Count-1; i >= 0; --i) {
			var s = mSoundsSE[i];
			if ((category & s.Master.Category) != 0) {
				if (s.Source != null) {
					if (soundId != s.Master.SoundId) {
						StopSound(s, false, mSoundsSE);
					}
				}
			}
		}
		for (int i = mSoundsME.Count-1; i >= 0; --i) {
			var s = mSoundsME[i];
			if ((category & s.Master.Category) != 0) {
				if (s.Source != null) {
					if (soundId != s.Master.SoundId) {
						StopSound(s, false, mSoundsME);
					}
				}
			}
		}
	}
	
	public void Stop(MasterSound.SoundCategory category, bool fadeout = false)
	{
		this.Stop(null, category, fadeout);
	}

	public void Stop(uint soundId, bool fadeout = false)
	{
		this.Stop(soundId, null, fadeout);
	}
	
	public void Mute(MasterSound.SoundCategory category, bool mute)
	{
		foreach(var sound in AllSounds())
		{
			if(sound != null && sound.Master != null && sound.Source != null && (category & sound.Master.Category) != 0)
			{
				sound.Source.mute = mute;
			}
		}
	}

	public void Update()
	{
		if (applicationIsPaused) {
			return;
		}

		PurgeRequestedSounds();
		UpdateSounds();
		// Runs every frame, so a BGM Mute call made elsewhere is overridden by the AllowBGM
		// setting.
		Mute(MasterSound.SoundCategory.BGM, !Settings.SharedInstance().AllowBGM);
	}

	public void Dispose()
	{
		Mute(MasterSound.SoundCategory.All, true);
		// Stops every listed category without fading, so all held sources go back to the pool at
		// once.
		Stop(MasterSound.SoundCategory.BGM|MasterSound.SoundCategory.ME|MasterSound.SoundCategory.SE|MasterSound.SoundCategory.Cached|MasterSound.SoundCategory.Loopable|MasterSound.SoundCategory.Exclusive, false);
	}

	#region PRIVATE
	private void PurgeRequestedSounds()
	{
		// Remove ended SE, BGM & SME
		for (int i = mSoundsSE.Count - 1; i >= 0; i--) {
			// A sound that got a source but was never started, for example while AllowSE is off,
			// is not playing and is dropped here the next frame.
			if (!mSoundsSE[i].IsPlaying()) {
				mAudioSourcesUnused.Push(mSoundsSE[i].Source);
				mSoundsSE.RemoveAt(i);
			}
		}
		for (int i = mSoundsME.Count - 1; i >= 0; i--) {
			if (!mSoundsME[i].IsPlaying()) {
				mAudioSourcesUnused.Push(mSoundsME[i].Source);
				mSoundsME.RemoveAt(i);
			}
		}

		// OrderBy buffers the requests before the loop, so removing from mSoundsRequested inside
		// it is allowed.
		var mSoundsRequestedSortedByPriority = mSoundsRequested.OrderBy(s => s, new Sound.Comparer()); // Custom Comparer defined in Sound
		foreach (var s in mSoundsRequestedSortedByPriority)
		{
			if (!s.ShouldPlayNow())
			{ continue; }

			var category = s.Master.Category;

			//==========================
			#region BGM
			//==========================
			if ((MasterSound.SoundCategory.BGM & category) != 0) {
				// A different BGM while one plays: the old one fades and the new one waits for
				// UpdateSounds to give it a source. A request for the same id is simply dropped.
				if (mSoundBGM != null && mSoundBGM.IsPlaying()) {
					if (s.Master.SoundId != mSoundBGM.Master.SoundId) {
						mSoundBGM.FadeoutStartTime = Time.realtimeSinceStartup;
						mSoundsFading.Add(mSoundBGM);
						mSoundBGM = s;
						// the sound preceding the fade-out must be stopped immediately. send it back to the unused queue.
						// so we replace a new ended (and later disposed) source instead.
						var go = this.gameObject;
						var endedSource = go.AddComponent<AudioSource>();
						mAudioSourcesUnused.Push(endedSource);
					}
				} else {
					mSoundBGM = s;
				}
			}
			#endregion

			//==========================
			#region SE
			//==========================
			else if ((MasterSound.SoundCategory.SE & category) != 0) {
				// SE placement: a sound with the same file is replaced and restarted, unless the
				// request is Exclusive, in which case it is dropped. Otherwise a free SE slot
				// (under 4) is used, then a free ME slot (under 3). Failing that, the SE with the
				// largest Priority above the request's is taken over, or the request is dropped.
				int index = IndexOfSoundInList(this.mSoundsSE, s);
				if (index >= 0) {
					// An Exclusive request for a file already playing is dropped; otherwise it takes
					// over that sound's source and restarts.
					if ((category & MasterSound.SoundCategory.Exclusive) != 0) {
					} else {
						s.Source = mSoundsSE[index].Source;
						mSoundsSE[index] = s;
					}
				}	else if (mSoundsSE.Count < NumberOfChannelsSE) {
					s.Source = mAudioSourcesUnused.Pop();
					mSoundsSE.Add(s);
				} else if (mSoundsME.Count < NumberOfChannelsME) {
					s.Source = mAudioSourcesUnused.Pop();
					mSoundsME.Add(s);
				} else {
					index = IndexOfSoundWithLowestPriority(this.mSoundsSE, s.Master.Priority);
					if (index >= 0) {
						s.Source = mSoundsSE[index].Source;
						mSoundsSE[index] = s;
					} else {
						// N/A
					}
				}
			}
			#endregion

			//==========================
			#region ME
			//==========================
			else if ((MasterSound.SoundCategory.ME & category) != 0) {
				// ME placement: a sound with the same file in ME, then in SE, is taken over unless
				// the request is Exclusive. Otherwise an SE sound sitting in ME is reused, then a
				// free ME slot, then the ME with the largest Priority above the request's.
				int index = IndexOfSoundInList(this.mSoundsME, s);
				if (index >= 0) {
					if ((category & MasterSound.SoundCategory.Exclusive) != 0) {
					} else {
						s.Source = mSoundsME[index].Source;
						mSoundsME[index] = s;
					}
				} else {
					index = IndexOfSoundInList(this.mSoundsSE, s);
					if (index >= 0) {
						if ((category & MasterSound.SoundCategory.Exclusive) != 0) {
						} else {
							// try to play as ME
							s.Source = mSoundsSE[index].Source;
							mSoundsSE[index] = s;
						}
					} else {
						//--------------------------
						// Find appropriate lowest-priority sound
						//--------------------------
						// 1. find and reuse the LOWEST priority SE sound in ME so far.
						// 2. find and reuse the LOWEST priority SOUND in ME so far.
						// 3. cancel that sound.
						index = IndexOfSESoundInList(this.mSoundsME);
						if (index >= 0) {
							s.Source = mSoundsME[index].Source;
							mSoundsME[index] = s;
						} else if (mSoundsME.Count < NumberOfChannelsME) {
							s.Source = mAudioSourcesUnused.Pop();
							mSoundsME.Add(s);
						} else {
							index = IndexOfSoundWithLowestPriority(this.mSoundsME, s.Master.Priority);
							if (index >= 0) {
								s.Source = mSoundsME[index].Source;
								mSoundsME[index] = s;
							} else {
								// N/A
							}
						}
					}
				}
			}
			#endregion
			else {
				ErrorEngine.LogError("Couldn't play sound. Invalid Category. (id "+s.Master.SoundId+")");
			}

			// Each due request leaves the queue whether it got a source or was dropped, so it is
			// never tried again.
			mSoundsRequested.Remove(s);
		}
		// Warns once SE and ME together hold all 8 sources.
		if ((mSoundsSE.Count+mSoundsME.Count) > NumberOfChannelsMax - 1) {
			ErrorEngine.LogError("Too Many sounds to play. SE: "+mSoundsSE.Count+" + ME: "+mSoundsME.Count);
		}
	}
	
	private void UpdateSounds()
	{
		FadeoutSounds();
		
		// Start playing SoundBGM
		if (mSoundBGM != null && !mSoundBGM.IsPlaying()) {
			// Also restarts a BGM that finished. If the clip fails to load, the BGM stays pending
			// and loading is retried next frame.
			AudioClip audioClip = AudioClipForSound(mSoundBGM);
			if (audioClip != null) {
				if (mSoundBGM.Source != null) {
					mAudioSourcesUnused.Push(mSoundBGM.Source);
				}
				mSoundBGM.Source = mAudioSourcesUnused.Pop();
				mSoundBGM.Source.clip = audioClip;
				mSoundBGM.Source.volume = mSoundBGM.Master.Volume * 0.01f;
				mSoundBGM.Source.Play();
				mSoundBGM.SourceNeedsUpdate = false;					
			}
		}
		
		// Start playing SESoundME
		if (Settings.SharedInstance().AllowSE) {
			// With AllowSE off, newly placed SE and ME sounds are not started.
			var m_Sounds = new List<Sound>(NumberOfChannelsMax - NumberOfChannelsBGM);
			m_Sounds.AddRange(mSoundsSE);
			m_Sounds.AddRange(mSoundsME);
			foreach (var sound in m_Sounds) {
				if (sound.SourceNeedsUpdate) {
					AudioClip audioClip = AudioClipForSound(sound);
					if (audioClip != null) {
						sound.Source.Stop();
						sound.Source.clip = audioClip;
						sound.Source.volume = sound.Master.Volume * 0.01f;
						sound.Source.Play();
						sound.SourceNeedsUpdate = false;					
					}
					
				}
			}
		}
	}
	
	private void FadeoutSounds()
	{
		for (int i = mSoundsFading.Count - 1; i >= 0; i--) {
			var s = mSoundsFading[i];
			var currentWaitTime = Time.realtimeSinceStartup - s.FadeoutStartTime;
			var allowTime = ((s.Master.Category & MasterSound.SoundCategory.BGM) != 0) ? FadeoutTimeBGM : FadeoutTimeSEME;
			if (currentWaitTime < allowTime) {
				// Linear ramp: volume 80 at 0.75 s of a 1.5 s BGM fade gives 0.8 × 0.5 = 0.4. When
				// the fade finishes, the source is stopped and detached, not pushed back to the
				// pool.
				s.Source.volume = s.Master.Volume * 0.01f * (1.0f - (currentWaitTime / allowTime));
			} else {
				s.Source.Stop();
				s.Source = null;
				mSoundsFading.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Sound stop when I get an empty AudioClip
	/// </summary>
	/// <returns>The clip for sound.</returns>
	/// <param name="sound">Sound.</param>
	private AudioClip AudioClipForSound(Sound sound)
	{
		AudioClip audioClip = null;
		var category = sound.Master.Category;
		if ((category & MasterSound.SoundCategory.Cached) != 0
			&& mCacheDictionary.ContainsKey(sound.Master.Filename)) {
			audioClip = mCacheDictionary[sound.Master.Filename];
			// The clip name is set to the file name because eviction looks up the dictionary key
			// through node.Value.name.
			audioClip.name = sound.Master.Filename;
			mCacheLinkedList.Remove(audioClip);
			mCacheLinkedList.AddFirst(new LinkedListNode<AudioClip>(audioClip));
		} else {
			// A cache miss loads "Sound/" + Filename from Resources. Cached clips go to the front
			// of the list, and the 51st entry evicts the least recently used one at the back.
			audioClip = Resources.Load(SoundPreffix + sound.Master.Filename) as AudioClip;
			if ((category & MasterSound.SoundCategory.Cached) != 0
				&& audioClip != null) {
				mCacheDictionary.Add(sound.Master.Filename, audioClip);
				audioClip.name = sound.Master.Filename;
				mCacheLinkedList.AddFirst(new LinkedListNode<AudioClip>(audioClip));
				if (mCacheLinkedList.Count > CacheSize) {
					LinkedListNode<AudioClip> node = mCacheLinkedList.Last;
					mCacheDictionary.Remove(node.Value.name);
					mCacheLinkedList.RemoveLast();
				}
			}
		}

		if (audioClip == null)
		{
			ErrorEngine.LogWarning("Couldn't load resource: '" + sound.Master.Filename + "' id: " + sound.Master.SoundId);
		}
		return audioClip;
	}
	
	private int IndexOfSoundWithLowestPriority(List<Sound> sounds, ushort minimunPriority)
	{
		// Returns the index of the largest Priority strictly above the given one, or -1. With a
		// request Priority of 5 and a list of 3, 7, 9, it returns the index holding 9.
		ushort maximunPriority = minimunPriority;
		int foundIndex = -1;
		for (int i = 0; i < sounds.Count; i++) {
			var s = sounds[i];
			if (s.Master.Priority > maximunPriority) {
				maximunPriority = s.Master.Priority;
				foundIndex = i;
			}
		}
		return foundIndex;
	}
	
	/// <summary>
	/// Indexs the of sound in list.
	/// </summary>
	/// <returns>The of sound in list.</returns>
	/// <param name="sounds">The list to search.</param>
	/// <param name="sound">The same Filename SE</param>
	private int IndexOfSoundInList(List<Sound> sounds, Sound sound)
	{
		int foundIndex = -1;
		float foundTime = float.MaxValue;
		for (int i = 0; i < sounds.Count; i++) {
			var s = sounds[i];
			// The test compares the request's own RequestTime, so after the first match it fails
			// and the first sound with the same Filename is returned.
			if (sound.Master.Filename.Equals(s.Master.Filename) && sound.RequestTime < foundTime) {
				foundTime = sound.RequestTime;
				foundIndex = i;
			}
		}
		return foundIndex;
	}
	
	private int IndexOfSESoundInList(List<Sound> soundsME)
	{
		ushort maximunPriority = 0;
		int foundIndex = -1;
		for (int i = 0; i < soundsME.Count; i++) {
			var s = soundsME[i];
			if ((MasterSound.SoundCategory.SE & s.Master.Category) != 0
			&& s.Master.Priority >= maximunPriority) {
				maximunPriority = s.Master.Priority;
				foundIndex = i;
			}
		}
		return foundIndex;
	}
	#endregion
	
	#region VARS
	Stack<AudioSource> mAudioSourcesUnused;					// Language.Debug		| Collection of audioSources ready to be used
	Sound mSoundBGM;										// Language.Debug.BGM	| Sound that will be playing on BGM AudioSource
	List<Sound> mSoundsFading;								// Language.Debug.BGM	| Sounds that will be fading, they wont be on mSoundsSE, mSoundsME or mSoundBGM.
	List<Sound> mSoundsSE;									// Language.Debug.SE	| Collection of sounds playing on SE AudioSources
	List<Sound> mSoundsME;									// Language.Debug.ME	| Collection of sounds playing on ME AudioSources
	/// <summary>
	/// Requests waiting for their delay to pass and for a source; a due request leaves this list in
	/// PurgeRequestedSounds.
	/// </summary>
	LinkedList<Sound> mSoundsRequested;
	bool applicationIsPaused = false;

	/// <summary>
	/// Maximum number of clips kept in the cache dictionary and list.
	/// </summary>
	const int CacheSize = 50;
	LinkedList<AudioClip> mCacheLinkedList;
	Dictionary<string, AudioClip> mCacheDictionary;
	#endregion
}
