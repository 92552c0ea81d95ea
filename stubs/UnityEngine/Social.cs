// Stand-in for the Unity engine: the Social API; with no service activated the local user never signs in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }

    // The platform in place until a service (Google Play Games) sets Social.Active: nothing signs in, reports fail.
    internal sealed class Local : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get { return false; } }

        /// <summary>
        /// Sign-in and every report here end with false; Unity's own Local platform instead signs
        /// in a local placeholder user and keeps scores in memory, reporting true.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform active = new Local();

        public static ISocialPlatform Active
        {
            get { return active; }
            set { active = value ?? new Local(); }
        }

        public static ILocalUser localUser { get { return active.localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            active.ReportScore(score, board, callback);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            active.ReportProgress(achievementID, progress, callback);
        }
    }
}
