/*
 * Shows a remaining time as two two-digit numbers in one of four layouts: days and hours, hours
 * and minutes, minutes and seconds, or seconds alone. ChangeSecond splits the seconds with
 * TimeSpan, picks the coarsest unit that is not zero and, only when the layout or one of the shown
 * values changes, turns the digits into frame labels with TimeToString and flags a replay. The
 * next Update after initialization plays SequenceName on the mesh that meshName picks for the
 * current layout. Each digit label is its digit plus one, and "10" marks a value of 100 or more.
 */
using UnityEngine;
using Jalsato.Ville;
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
    public class MeshTime : MeshOrnament
    {

        #region variables

        /// <summary>
        /// One mesh source per layout; these names are both the path-table rows and the meshSources
        /// keys that meshName returns.
        /// </summary>
        private const string TIME_DAY_MESH_NAME = "restTime_day";
        private const string TIME_HOUR_MESH_NAME = "restTime_hour";
        private const string TIME_MINUTE_MESH_NAME = "restTime_minute";
        private const string TIME_SECOND_MESH_NAME = "restTime_second";

        private MeshTime.TimeMode timeMode;
        /// <summary>
        /// Last values shown, used to skip replays when nothing visible has changed.
        /// </summary>
        private MeshTime.TimeDetail completeTime;
		private MeshTime.TimeStrings times;

		// animation play
		private bool updateAnimationFlag = false;

        #endregion

        #region init frame

        public MeshTime() : base() {}

        public void Init(byte fieldObjectSize)
        {
            // init value
            meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>();
            //
            string restName = TIME_DAY_MESH_NAME;
            string arcPath = MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
            string texPath = MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
            string meshPath = MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
            meshSources.Add(restName, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});
            //
            restName = TIME_HOUR_MESH_NAME;
            arcPath = MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
            texPath = MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
            meshPath = MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
            meshSources.Add(restName, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});
            //
            restName = TIME_MINUTE_MESH_NAME;
            arcPath = MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
            texPath = MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
            meshPath = MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
            meshSources.Add(restName, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});
            //
            restName = TIME_SECOND_MESH_NAME;
            arcPath = MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
            texPath = MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
            meshPath = MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
            meshSources.Add(restName, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});

			// update layout
			// 0.35 is number for non-edge-object.
			float offsetXY = fieldObjectSize + 0.35f;
        	// A field object of size 2 gives an offset of 2.35 on both grid axes.
        	MoveToObjectOffsetGridPositionXY(offsetXY, offsetXY);
			SetPriority(-60.0f);

			// init data
			completeTime = new MeshTime.TimeDetail();
			// -1 never matches a TimeSpan component for a non-negative input, so the first
			// ChangeSecond always triggers a replay.
			completeTime.day = -1;  completeTime.hour = -1;  completeTime.minute = -1;  completeTime.second = -1;

			times = new MeshTime.TimeStrings();
			// Label "1" stands for the digit 0.
			times.place11 = "1"; times.place12 = "1"; times.place21 = "1"; times.place22 = "1";
        }

        #endregion

        #region LoadAndUpdate

        public override void Update()
        {
			if(initialized)
				UpdateAnimation();
			base.Update();
        }

		private void UpdateAnimation()
		{
			if(updateAnimationFlag) {
				// Layout and digits are read at play time, so several ChangeSecond calls within
				// one frame end in one replay showing the latest value.
				PlaySequence(SequenceName, 0, meshName);
				updateAnimationFlag = false;
			}
		}

		#endregion LoadAndUpdate

        #region Display
        
        public void ChangeSecond(int sec)
        {
            // 90061 seconds is 1 day, 1 hour, 1 minute and 1 second, so the DayHour layout shows 1
            // and 1; 3725 seconds is 1 hour, 2 minutes and 5 seconds, so HourMinute shows 1 and 2.
            TimeSpan ts = (new TimeSpan(0, 0, sec));
            // timeMode starts at its default, DayHour; a first call landing in DayHour still
            // replays because completeTime starts at -1.
            MeshTime.TimeMode prevMode = timeMode;
            if(ts.Days > 0)
            {
                timeMode = MeshTime.TimeMode.DayHour;
                // Replays only when the layout mode or one of the two shown values changes.
                if(prevMode != timeMode || completeTime.day != ts.Days || completeTime.hour != ts.Hours)
                {
                    completeTime.day = ts.Days;
                    completeTime.hour = ts.Hours;

					TimeToString(completeTime.day, completeTime.hour);
					updateAnimationFlag = true;
                }
            }
            else if(ts.Hours > 0)
            {
                timeMode = MeshTime.TimeMode.HourMinute;
                if(prevMode != timeMode || completeTime.hour != ts.Hours || completeTime.minute != ts.Minutes)
                {
                    completeTime.hour = ts.Hours;
                    completeTime.minute = ts.Minutes;

					TimeToString(completeTime.hour, completeTime.minute);
					updateAnimationFlag = true;
                }
            }
            else if(ts.Minutes > 0)
            {
                timeMode = MeshTime.TimeMode.MinuteSecond;
                if(prevMode != timeMode || completeTime.minute != ts.Minutes || completeTime.second != ts.Seconds)
                {
                    completeTime.minute = ts.Minutes;
                    completeTime.second = ts.Seconds;

					TimeToString(completeTime.minute, completeTime.second);
					updateAnimationFlag = true;
                }
            }
            else
            {
                // A remaining time under one minute, zero included, ends here.
                timeMode = MeshTime.TimeMode.SecondOnly;
                if(prevMode != timeMode || completeTime.second != ts.Seconds)
                {
                    completeTime.second = ts.Seconds;
					
					// With one argument LowerTime is -1, so the second number's labels become "1"
					// and "1".
					TimeToString(completeTime.second);
					updateAnimationFlag = true;
                }
            }
		}

		/// <summary>
		/// Fills the four labels: 23 and 5 give place12 "3", place11 "4", place22 "1" and place21
		/// "6".
		/// </summary>
		private void TimeToString(int UpperTime, int LowerTime = -1)
        {
			// upper time
			// check for time
			if(UpperTime >= 100)
			{
				// exceed time
				times.place22 = (10).ToString();
				times.place21 = (10).ToString();
				times.place12 = (10).ToString();
				times.place11 = (10).ToString();
				return;
			}

            int timeTmp = 0;

            if(UpperTime < 10)
            {
                times.place12 = (1).ToString();
                times.place11 = (UpperTime + 1).ToString();
            }
            else
            {
                // over 10 digits
                timeTmp = UpperTime/10;
                times.place12 = (timeTmp + 1).ToString();
                // Ones digit of the upper value: for 23 this is |20 - 23| = 3, stored as "4".
                timeTmp = Math.Abs(timeTmp * 10 - UpperTime);
                times.place11 = (timeTmp + 1).ToString();
            }

			// lower time
			if(LowerTime < 0)
			{
				// no low time
				times.place22 = (1).ToString();
                times.place21 = (1).ToString();
				return;
			}
			// The upper labels are already set, so an overflowing lower value changes only the
			// second number.
			if (LowerTime >= 100)
			{
				// exceed time
				times.place22 = (10).ToString();
				times.place21 = (10).ToString();
				return;
			}

			if(LowerTime < 10)
            {
				times.place22 = (1).ToString();
                times.place21 = (LowerTime + 1).ToString();
            }
            else
            {
				// over 10 digits
                timeTmp = LowerTime/10;
                times.place22 = (timeTmp + 1).ToString();
                timeTmp = Math.Abs(timeTmp * 10 - LowerTime);
                times.place21 = (timeTmp + 1).ToString();
            }
        }

        #endregion Display
		

        #region property
        private string meshName
        {
            get
            {
                // SecondOnly falls to the default branch.
                switch(timeMode)
                {
                    case MeshTime.TimeMode.DayHour :
                        return TIME_DAY_MESH_NAME;
                    case MeshTime.TimeMode.HourMinute :
                        return TIME_HOUR_MESH_NAME;
                    case MeshTime.TimeMode.MinuteSecond :
                        return TIME_MINUTE_MESH_NAME;
                    default :
                        return TIME_SECOND_MESH_NAME;
                }
            }
        }

        public string SequenceName
        {
            get
            {
                // For 23 and 5 this is "num1_1@4|num1_10@3|num2_1@6|num2_10@1".
                return "num1_1@" + times.place11 +
                       "|num1_10@" + times.place12 + 
                       "|num2_1@" + times.place21 +
                       "|num2_10@" + times.place22;
            }
        }

        #endregion Property

        // structs to handle time
		private struct TimeDetail
		{
			/// <summary>
			/// Each field holds -1 until that unit is first shown.
			/// </summary>
			public int day;
			public int hour;
			public int minute;
			public int second;
		}

		/// <summary>
		/// Layout chosen by ChangeSecond; the order of its branches runs from DayHour down to
		/// SecondOnly.
		/// </summary>
		private enum TimeMode
		{
			DayHour,
			HourMinute,
			MinuteSecond,
			SecondOnly,
		}

		// structs to handle time string
		private struct TimeStrings
		{
			/// <summary>
			/// place22 and place21 are the tens and ones labels of the second number, and place12
			/// and place11 those of the first.
			/// </summary>
			public string place22;
			public string place21;
			public string place12;
			public string place11;
		}
    }
}
