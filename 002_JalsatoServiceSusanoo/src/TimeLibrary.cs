using System;
using System.Collections.Generic;
using UnityEngine;

public class Timer
{
    protected long mTimeToFire;
	protected string mName;
	protected object mData;
	protected Jalsato.Ville.EventHandlerBase mHandler;
	
	public Timer(long pTimeToFire, string pName, object pData, Jalsato.Ville.EventHandlerBase pHandler)
	{
		mTimeToFire = pTimeToFire;
		mName = pName;
		mData = pData;
		mHandler = pHandler;
	}
	
	// Return true when timer is fired
	public bool Fire(long pCurrentTime)
	{
		// Strictly later: a time equal to mTimeToFire does not fire yet.
		if (pCurrentTime > mTimeToFire)
		{
			mHandler.HandleEvent(new Jalsato.Ville.EventInfo(mName, mData));
			return true;
		}
		
		return false;
	}
}

public class IntervalTimer
{
	public int Id;
	private long mTime;
	private long mInterval;
	private bool mRunning;
	private object mData;
	private string mCommandName;
	private Jalsato.Ville.EventHandlerBase mHandler;
	
	public IntervalTimer(int pId, long pInterval, string pCommandName, object pData, Jalsato.Ville.EventHandlerBase pHandler)
	{
		Id = pId;
		mInterval = pInterval;
		mCommandName = pCommandName;
		mData = pData;
		mHandler = pHandler;
		mTime = 0;
		mRunning = true;
	}
	
	public bool Running
	{
		get
		{
			return mRunning;
		}
		set
		{
			mRunning = value;
		}
	}

	public void Reset()
	{
		mTime = 0;
	}
	
	public void Update(long pMsElapsed)
	{
		if (!mRunning)
		{
			return;
		}
		
		mTime += pMsElapsed;
		
		// Fires at most once per call and keeps the overshoot. Example: interval 100 with 130 ms
		// accumulated fires once and leaves 30.
		if (mTime >= mInterval)
		{
			long aCarryTime = mTime - mInterval;
			mHandler.HandleEvent(new Jalsato.Ville.EventInfo(mCommandName, mData));
			// Update & reset command time
			Reset();
			// Add the carry time. (In macro update, but frame rate is fast)
			mTime += aCarryTime;
		}
	}
}

public class DelegateCallbackTimer
{
    protected long mTimeToFire;
	protected string mName;

    public delegate void TimerExpiredCallback();
    public TimerExpiredCallback mCallback;

	public DelegateCallbackTimer(long pTimeToFire, string pName, TimerExpiredCallback pCallback)
	{
		mTimeToFire = pTimeToFire;
		mName = pName;
        mCallback = pCallback;
	}
	
	// Return true when timer is fired
	public bool Fire(long pCurrentTime)
	{
		if (pCurrentTime > mTimeToFire)
		{
            mCallback.Invoke( );
			return true;
		}
		
		return false;
	}
}

public class DelegateCallbackIntervalTimer
{
    public delegate void TimerUpdateCallback();

	public int Id;
	private long mTime;
	private long mInterval;
	protected string mName;
	protected object mData;

    public TimerUpdateCallback mCallback;

	public DelegateCallbackIntervalTimer(int pId, long pInterval,  string pName, TimerUpdateCallback pCallback)
	{
		Id = pId;
		mInterval = pInterval;
		mName = pName;
		mTime = 0;
		mCallback = pCallback;
	}

	public void Reset()
	{
		mTime = 0;
	}
	
	public void Update(long pMsElapsed)
	{
		mTime += pMsElapsed;
		
		if (mTime >= mInterval)
		{
			long aCarryTime = mTime - mInterval;
            mCallback.Invoke( );
			// Update & reset command time
			Reset();
			// Add the carry time. (In macro update, but frame rate is fast)
			mTime += aCarryTime;
		}
	}
}

// Time Tracking.
public class TimeLibrary
{
	// Static
	private static TimeLibrary mInstance;

	// Constants
	public enum ActionId
	{
		Building = 0,
		Gather,
		Nursery
	}

	// Members
	private long mTime;
	private long mTimeSinceLast;
	/// <summary>
	/// 前回TimeCheckを行った時刻。
	/// Ticks.
	/// </summary>
	private long mLastDateTime;
	private bool mIsStarted = false;
    private int mTimeOffset = 0;
    private int mAutoId = 0;

    private List<System.Action> mUpdates;
	private Dictionary<string,Timer> mTimers;

    /// <summary>
    /// Timerの起動と停止をまとめてまとめて行うためのAction。
	/// Foreach中の要素数の変更を避けるために使用。
    /// </summary>
    private System.Action mAddRemoveAction;
	private List<DelegateCallbackTimer> mDelegateCallbackTimers;

	/// <summary>
	/// TimeCheckを行わない。
	/// </summary>
	private bool mIsNotTimeCheck = true;

	private TimeLibrary()
	{
		mLastDateTime = DateTime.UtcNow.Ticks;
		// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds since 0001-01-01.
		mTime = mLastDateTime / 10000;
		mTimeSinceLast = 0;
		mTimers = new Dictionary<string, Timer>();
		
		// Create update command list
		mUpdates = new List<System.Action>();

		// Create Timer List
		mDelegateCallbackTimers = new List<DelegateCallbackTimer>();

		mIsStarted = false;
	}

	// Methods
	public static TimeLibrary GetInstance()
	{
		if (mInstance == null)
		{
			mInstance = new TimeLibrary();
		}
		return mInstance;
	}
	
	public static void DestroyInstance()
	{
		if (mInstance != null)
		{
			mInstance = null;
		}
	}

	public void Start( )
	{
		mIsStarted = true;
	}

	public void Stop( )
	{
		mIsStarted = false;
		mIsNotTimeCheck = true;
	}
	// Returns the current game time in milliseconds (including the server offset)
	public long GetTime()
	{
		// mTimeOffset is in seconds, so it is scaled to milliseconds here.
		return mTime + mTimeOffset * 1000;
	}

    // 現在のゲーム時刻を日時文字列で取得する
    public string GetTimeInString( )
    {
		DateTime aDateTime = new DateTime( GetTime() * 10000 ) ;
        return aDateTime.ToString("yyyy/MM/dd HH:mm:ss");
    }

	// Return the time in milliseconds since the epoch
	// [Carefully] Offset.
	public long GetTimeInEpoch()
	{
		// 62135596800000 is the number of milliseconds from 0001-01-01 to 1970-01-01.
		return ((DateTime.UtcNow.Ticks / 10000) - 62135596800000) + mTimeOffset * 1000;
	}

	public int GetTimeInEpochShort()
	{
		// Keeps only the last six digits of the milliseconds, so the value wraps every 1000
		// seconds.
		return (int)(GetTimeInEpoch( ) % 1000000);
	}

	public int GetTimeInEpochSeconds()
	{
		return (int)(GetTimeInEpoch() / 1000);
	}

	public long GetTimeSinceLast()
	{
		return mTimeSinceLast;
	}

	public void AddUpdate(System.Action pAction)
	{
		mUpdates.Add(pAction);
	}

	// Skip TimeCheck route once.
	public void NotTimeCheckOneFrame()
	{
		mIsNotTimeCheck = true;
	}


	/// <summary>
	/// 内部時計の補正を行う。(秒数)
	/// </summary>
	public void SetServerTime( int pServerTime)
	{
		// Cleared first because GetTimeInEpochSeconds already adds the offset. Example: server
		// 1000 and local 990 give an offset of 10.
		mTimeOffset = 0;
		mTimeOffset = pServerTime - GetTimeInEpochSeconds();
	}

	// Add a timer to be updated
	// Key is for specifying a specific timer, if null, a new timer will be added
	public void StartTimer(long pTimerDuration, string pName, object pData, Jalsato.Ville.EventHandlerBase pHandler = null, string pKey = null)
	{
		if (pHandler == null)
		{
			pHandler = new Jalsato.Ville.TimerHandler();
		}
		if (pKey == null)
		{
			pKey = mAutoId.ToString();
			mAutoId++;
		}

        // Queued and applied in Step after the timer loop, so mTimers never changes during
        // enumeration. The fire time uses GetTime() when the queue runs, not when this is called.
        // A repeated key replaces the existing timer.
        mAddRemoveAction += delegate
        {
            mTimers[pKey] = new Timer(GetTime() + pTimerDuration, pName, pData, pHandler);
        };
	}
	
	// Start a timer by seconds
	public void StartTimerSeconds(int pTimerDuration, string pName, object pData, Jalsato.Ville.EventHandlerBase pHandler = null, string pKey = null)
	{
		// pTimerDuration * 1000 is done in int, so durations over about 24 days overflow before
		// widening.
		StartTimer(pTimerDuration * 1000, pName, pData, pHandler, pKey);
	}
	
	//Remove a timer
	public void RemoveTimer(string pKey)
	{
        mAddRemoveAction += delegate
        {
            mTimers.Remove(pKey);
        };
	}
	
	// Add a timer to be updated
	public void StartDelegateCallbackTimer(long pTimerDuration, string pName, DelegateCallbackTimer.TimerExpiredCallback pCallback)
	{
        if (pCallback == null)
            return;

		mDelegateCallbackTimers.Add(new DelegateCallbackTimer(GetTime() + pTimerDuration, pName, pCallback));
	}
	
	// Clear all timer
	public void ClearAllTimers()
	{
		mTimers.Clear();
		mDelegateCallbackTimers.Clear();
	}
	
	// Update all timers
	public void Step()
	{
		// Until Start, nothing advances: game time stays fixed and no timers fire.
		if (!mIsStarted)
			return;

		// TimerとActionは同一処理フレーム内で処理される。
		foreach (var update in mUpdates)
		{
			update();
		}
		
		// Measured against the previous Step, or against construction if this is the first Step.
		mTimeSinceLast = ((DateTime.UtcNow.Ticks - mLastDateTime) / 10000);
		mTime += mTimeSinceLast;

		// 60分の1秒=16.6ミリ秒
		// 重い端末は1秒に2、3フレームしか実行されない例が存在する。
		// フレームとフレームの間に時間をミスったりするとコケるので
		// 10秒に設定しておく。
		if (!mIsNotTimeCheck &&
			mTimeSinceLast > (10 * 1000)
		|| mTimeSinceLast < (-(10 * 1000)))
		{
			// Reached on a forward jump over 10 s unless checks are skipped, or on any backward
			// jump over 10 s, because && binds tighter than ||. The baseline is reset before
			// throwing so the next Step measures from now.
			mLastDateTime = DateTime.UtcNow.Ticks;
			throw new Jalsato.Ville.AnimalException( Jalsato.Ville.AnimalError.TIME_CHANG, "Time change reLogin. mTimeSinceLast=" + mTimeSinceLast);
		}
		mIsNotTimeCheck = false;
		mLastDateTime = DateTime.UtcNow.Ticks;

		if (mTimers.Count > 0)
		{
			foreach (var aPair in mTimers)
			{
				Timer t = aPair.Value;
				if (t.Fire(GetTime()))
				{
					// Only queues the removal, ahead of queued adds; the queue below applies it after enumeration ends.
					string aKey = aPair.Key;
					mAddRemoveAction = (System.Action)(() => mTimers.Remove(aKey)) + mAddRemoveAction;
				}
			}
		}

        if (mAddRemoveAction != null)
        {
            mAddRemoveAction();
        }
        mAddRemoveAction = null;

		if (mDelegateCallbackTimers.Count > 0)
		{
			// 削除してしまうとListの数が変わってしまう。
			List<DelegateCallbackTimer> aRemove = null;
			// l is captured here, so callbacks added while firing are checked on the next Step.
			for (int i=0, l=mDelegateCallbackTimers.Count; i<l && i<mDelegateCallbackTimers.Count; ++i)
			{
				if (mDelegateCallbackTimers[i].Fire(GetTime()))
				{
					if (aRemove == null)
					{
						aRemove = new List<DelegateCallbackTimer>();
					}
					aRemove.Add(mDelegateCallbackTimers[i]);
				}
			}

			// Remove.
			if (aRemove != null)
			{
				foreach (var c in aRemove)
				{
					mDelegateCallbackTimers.Remove(c);
				}
				aRemove = null;
			}
		}
	}
}
