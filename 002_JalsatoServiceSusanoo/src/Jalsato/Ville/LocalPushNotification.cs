/*
 * Schedules and cancels local notifications through a static Android Java class. It keeps a static
 * list of LocalPushData entries, so that turning the notice option off and on can cancel or
 * re-issue all of them. Callers use Schedule and Cancel with isOption false. SetPush and UnsetPush
 * call back with isOption true, which changes the native notification without adding or removing
 * list entries. When notices are disallowed, Schedule only records the entry as Canceled, so a
 * later OptionOn will schedule it.
 */
using UnityEngine;
using Jalsato.Service.Susanoo;
using System;
using System.Collections.Generic;

namespace Jalsato.Ville
{
    public class LocalPushData
    {
        public enum State
        {
            Scheduled,
            Canceled,
        }

        public long time;
        public string message;
        public ulong key;
        public State state;

        public LocalPushData(long time, string message, ulong key, State state)
        {
            this.time = time;
            this.message = message;
            this.key = key;
            this.state = state;
        }

        /// <summary>
        /// Skips entries that are already Scheduled, so calling OptionOn twice does not post
        /// duplicates.
        /// </summary>
        public void SetPush()
        {
            if (state == State.Scheduled) {
                return;
            }
            LocalPushNotification.Schedule(time, message, key, true);
            state = State.Scheduled;
        }

        public void UnsetPush()
        {
            if (state == State.Canceled) {
                return;
            }
            LocalPushNotification.Cancel(key, true);
            state = State.Canceled;
        }
    };

    public class LocalPushNotification
    {
        /// <summary>
        /// Shared by all callers. Schedule adds an entry on every call without checking the key,
        /// and Cancel removes only the first entry with a matching key.
        /// </summary>
        public static List<LocalPushData> dataList = new List<LocalPushData>();
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        public static void OptionOn()
        {
            foreach (var data in dataList) {
                data.SetPush();
            }
        }

        public static void OptionOff()
        {
            foreach (var data in dataList) {
                data.UnsetPush();
            }
        }

        public static void Schedule(long unixtime, string message, ulong key, bool isOption = false)
        {
            if (!Settings.SharedInstance().AllowNotice) {
                if (!isOption) {
                    dataList.Add(new LocalPushData(unixtime, message, key, LocalPushData.State.Canceled));
                }
                return;
            }

            using (AndroidJavaClass c = new AndroidJavaClass("net.obtebex.tenmega.SusanooActivity")) {
                // key is cast to int, so only its low 32 bits reach the native side. Keys that
                // differ only above those bits map to the same native notification.
                c.CallStatic ("showLocalNotification", message, unixtime, (int)key);
            }

            if (!isOption) {
                LocalPushData data = new LocalPushData(unixtime, message, key, LocalPushData.State.Scheduled);
                dataList.Add(data);
            }
        }

        public static void Cancel(ulong key, bool isOption = false)
        {
            using (AndroidJavaClass c = new AndroidJavaClass("net.obtebex.tenmega.SusanooActivity")) {
                c.CallStatic ("cancelLocalNotification", (int)key);
            }

            if (!isOption) {
                // Removing the entry means a later OptionOn will not bring this notice back.
                var data = dataList.Find((d) => d.key == key);
                if (data != null) {
                    data.state = LocalPushData.State.Canceled;
                    dataList.Remove(data);
                }
            }
        }
    }
}
