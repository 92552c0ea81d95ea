// Stand-in for the Unity engine: WWW over files (file://, jar:, plain paths; read at once) and http(s) (on a background thread).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine.Host;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        private volatile bool mDone;
        private byte[] mBytes;
        private string mError;
        private float mProgress;
        private WebRequest mRequest;

        public WWW(string url)
        {
            this.url = url;
            string lower = url.ToLowerInvariant();
            if (lower.StartsWith("http://") || lower.StartsWith("https://"))
            {
                Thread t = new Thread(Fetch);
                t.IsBackground = true;
                t.Start();
            }
            else
            {
                // Files are read in the constructor, so isDone is already true when it returns,
                // unlike Unity, where WWW loads even local files asynchronously.
                ReadFile(FilePath(url));
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return mDone; } }
        public float progress { get { return mDone ? 1f : mProgress; } }
        /// <summary>
        /// The value is only stored and never affects loading in this stub, unlike Unity, where it
        /// sets the priority of background work for this request.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }

        public string error { get { return mDone ? mError : null; } }

        public byte[] bytes { get { return mDone && mBytes != null ? mBytes : new byte[0]; } }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        // "jar:file:///x.apk!/assets/a" is read from Player.StreamingAssetsPath/a; "file:///a" and plain paths from /a.
        private static string FilePath(string url)
        {
            string path = url;
            if (path.StartsWith("jar:", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(4);
                int bang = path.IndexOf("!/", StringComparison.Ordinal);
                if (bang >= 0)
                {
                    string inner = path.Substring(bang + 2);
                    if (inner.StartsWith("assets/", StringComparison.Ordinal))
                    {
                        inner = inner.Substring("assets/".Length);
                    }
                    return Path.Combine(Player.StreamingAssetsPath, inner);
                }
            }
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(path.Substring("file://".Length));
            }
            return path;
        }

        private void ReadFile(string path)
        {
            try
            {
                mBytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                mError = "Couldn't open file " + path + ": " + e.Message;
            }
            mDone = true;
        }

        private void Fetch()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                mRequest = request;
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    response = e.Response as HttpWebResponse;
                    if (response == null)
                    {
                        throw;
                    }
                    mError = (int)response.StatusCode + " " + response.StatusDescription;
                }
                using (response)
                {
                    long length = response.ContentLength;
                    MemoryStream body = new MemoryStream();
                    using (Stream s = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[16384];
                        int n;
                        while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            body.Write(buffer, 0, n);
                            if (length > 0)
                            {
                                mProgress = Math.Min(0.99f, (float)body.Length / length);
                            }
                        }
                    }
                    mBytes = body.ToArray();
                }
            }
            catch (Exception e)
            {
                mError = e.Message;
            }
            mDone = true;
        }

        public void Dispose()
        {
            WebRequest r = mRequest;
            if (r != null && !mDone)
            {
                r.Abort();
            }
        }

        // Form encoding: Uri.EscapeDataString with '+' for spaces.
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder b = new StringBuilder();
            foreach (byte c in Encoding.UTF8.GetBytes(s))
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                {
                    b.Append((char)c);
                }
                else if (c == ' ')
                {
                    b.Append('+');
                }
                else
                {
                    b.Append('%').Append(c.ToString("x2"));
                }
            }
            return b.ToString();
        }
    }
}
