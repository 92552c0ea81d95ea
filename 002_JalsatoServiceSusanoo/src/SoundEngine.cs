/*
 * Singleton audio engine built around cached Sound objects. Init stores the lookup delegate,
 * attaches one BGM and five SE AudioSources to the main camera's GameObject, and registers each in
 * mPlayingList with no sound. load caches Sounds by master id in both mSoundList and
 * mSoundDictionary. Once the cap is reached, it sorts the list and evicts its first entry.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SoundEngine : IDisposable
{
    private const float VOLUME_NORMAL = 1.0f;
    private const float VOLUME_SMALL = 0.2f;

    public class PlayAttr
    {
        public bool ShouldLoop;

        public TimeSpan FadeIn = new TimeSpan(0);
        public TimeSpan FadeOut = new TimeSpan(0);
        /// <summary>
        /// By default there is no fade and Period is unlimited.
        /// </summary>
        public TimeSpan Period = TimeSpan.MaxValue;
    }

    public class MasterSoundInfo
    {
        public readonly int Id;
        public readonly string Filename;
        public readonly Type Type;
        public readonly string TriggerEvent;
        public readonly string FinishEvent;

        public MasterSoundInfo(int id, string filename, Type type, string triggerEvent, string finishEvent = null)
        {
            Id = id;
            Filename = filename;
            Type = type;
            TriggerEvent = triggerEvent;
            FinishEvent = finishEvent;
        }

        public override string ToString()
        {
            return string.Format("id={0}, trigger={1}, type={2}, trigger={3}, finish={4}", Id, TriggerEvent, Type, Filename, FinishEvent);
        }
    }


    /// <summary>
    /// Ordering puts sounds that are not playing first, oldest state change first; load evicts the
    /// front entry.
    /// </summary>
    public class Sound : IComparable
    {
        private const string SOUND_PREFIX = "Sound/";

        public readonly MasterSoundInfo Info;
        public readonly AudioClip Clip;
        public readonly PlayAttr Attr;

        private DateTime time;
        private DateTime startTime;

        private bool isPlaying;

        public Sound(MasterSoundInfo info, PlayAttr attr = null)
        {
            // Clips load from Resources under "Sound/". A missing clip is only logged, and the
            // Sound is still built with a null Clip.
            Clip = Resources.Load(SOUND_PREFIX + info.Filename) as AudioClip;

            if (Clip == null)
            {
                Jalsato.Ville.ErrorEngine.LogError("missing sound file: " + info.Filename);
            }

            Info = info;
            Attr = attr;
        }

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            // Every assignment stamps time, but startTime only changes when playback starts, so
            // time records the last state change.
            set
            {
                isPlaying = value;
                time = DateTime.Now;

                if (value == true)
                {
                    startTime = time;
                }
            }
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        public int CompareTo(object obj)
        {
            // Comparing with anything other than a Sound throws on this cast.
            Sound target = (Sound)obj;
            
            if (isPlaying == true && target.isPlaying == false)
            {
                return 1;
            }
            
            if (isPlaying == false && target.isPlaying == true)
            {
                return -1;
            }
            
            // Example: A stopped at 10:00, B stopped at 10:05 and C playing sort as A, B, C.
            return time.CompareTo(target.time);
        }

        public override string ToString()
        {
            return Info.ToString() + ", isPlaying=" + isPlaying;
        }
    }

    public enum Type
    {
        BGM = 1,
        ME = 2,
        SE = 3,
    }

    private enum Volume
    {
        Normal,
        Small,
    }

    /// <summary>
    /// Maps a key to the master entries for that key.
    /// </summary>
    public delegate IEnumerable<MasterSoundInfo> SoundInfo(string key);

    /* ---------------------------------- */

    private AudioSource mBGMAudioSource;
    private List<Sound> mSoundList = new List<Sound>();
    private Dictionary<int, Sound> mSoundDictionary = new Dictionary<int, Sound>();
    private Dictionary<AudioSource, Sound> mPlayingList = new Dictionary<AudioSource, Sound>();
    private SoundInfo mSoundInfo;

    private string[] mBGMPlayList;
    private PlayAttr[] mBGMPlayAttrs;
    private int mCurrentBGM;
    private bool mShouldBGMPlayListLoop;

    private List<string> mMEFinishEventList = new List<string>();

    private static int SOUND_LOAD_MAX = 100;

    private List<AudioSource> mSEAudioSources = new List<AudioSource>();

    private static SoundEngine sInstance;

    private SoundEngine()
    {
    }

    public static SoundEngine GetInstance()
    {
        if (sInstance == null)
        {
            sInstance = new SoundEngine();
        }

        return sInstance;
    }

    public static void DestroyInstance()
    {
        // Only drops the reference; AudioSources already added to the camera remain.
        sInstance = null;
    }

    public void Init(SoundInfo soundInfo)
    {
        mSoundInfo = soundInfo;
        mPlayingList.Clear();
        mSEAudioSources.Clear();
        mSoundList.Clear();

        // Requires Camera.main. Each Init call adds new components, so calling it twice adds six
        // more sources.
        mBGMAudioSource = Camera.main.gameObject.AddComponent<AudioSource>();
        // Sources start mapped to null, meaning nothing is playing on them.
        mPlayingList.Add(mBGMAudioSource, null);

        for (int index = 0; index < 5; index++)
        {
            AudioSource audioSource = Camera.main.gameObject.AddComponent<AudioSource>();
            mSEAudioSources.Add(audioSource);
            mPlayingList.Add(audioSource, null);
        }

        // Assert
        if (mBGMAudioSource == null || mSEAudioSources.Count == 0)
        {
            // Only reached if AddComponent returned null.
            Jalsato.Ville.ErrorEngine.LogWarning("missing audio source");
        }
    }

    public void Update()
    {
    }

    public void Dispose()
    {
    }

    public void Mute(bool mute)
    {
    }

    public void MuteBGM(bool mute)
    {
    }

    public void MuteAllSE(bool mute)
    {
    }

    public void Stop()
    {
    }

    public void StopBGM()
    {
    }

    private void playBGM(string key, bool shouldLoop, PlayAttr attr = null)
    {
    }

    public void PlayBGM(string key, bool shouldLoop = true)
    {
    }

    private void playBGMPlayList()
    {
    }

    public void PlayBGM(string[] keys, bool shouldLoop = true, PlayAttr[] attrs = null)
    {
    }

    public void PlaySE(string key)
    {
    }

    public AudioSource getSEAudioSource()
    {
        return null;
    }

    public void StopAllSE()
    {
    }

    public void StopSE(string key)
    {
    }

    private Sound load(SoundEngine.MasterSoundInfo info, PlayAttr attr = null)
    {
        // A cached Sound is returned as is, and the attr passed on this call is ignored.
        if (mSoundDictionary.ContainsKey(info.Id) == true)
        {
            return mSoundDictionary[info.Id];
        }

        if (mSoundList.Count >= SOUND_LOAD_MAX)
        {
            // Sorting with Sound.CompareTo moves the oldest non-playing sound to index 0, so it is
            // evicted from both collections.
            mSoundList.Sort();
            mSoundDictionary.Remove(mSoundList[0].Info.Id);
            mSoundList.Remove(mSoundList[0]);
        }

        // The new sound's id must not already be in the dictionary, or Add throws.
        Sound sound = new Sound(info, attr);
        mSoundList.Add(sound);
        mSoundDictionary.Add(info.Id, sound);

        return sound;
    }

    private void play(AudioSource source, Sound sound)
    {
    }

    private void stop(AudioSource source)
    {
    }

    public void Event(string e)
    {
    }
}
