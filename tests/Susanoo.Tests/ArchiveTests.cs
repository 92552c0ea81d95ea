using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Player = UnityEngine.Host.Player;

namespace Susanoo.Tests
{
    // Archives through the native stand-in (ARC0 files written here) and the downloader.
    [Collection("Rules")]
    public class ArchiveTests
    {
        /// <summary>
        /// Full path the loader gives for an empty relative path; archive paths are joined onto it,
        /// and the download tests append to it by plain concatenation.
        /// </summary>
        static readonly string Base;

        static ArchiveTests()
        {
            // Mono deadlocks if the worker thread is the first to use Regex.
            new Regex("a", RegexOptions.IgnoreCase).Match("");
            Base = ArchiveLoader.SharedInstance().GetFullPath("");
        }

        /// <summary>
        /// Writes the layout "ARC0", then a uint32 entry count, then for each entry a uint32 name
        /// length, the UTF-8 name, a uint32 data length and the data (BinaryWriter writes
        /// little-endian); Entry("a.lwf", "lwf") gives 4+4+4+5+4+3 = 24 bytes.
        /// </summary>
        static string Write(string path, params KeyValuePair<string, byte[]>[] entries)
        {
            string full = Path.Combine(Base, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (var w = new BinaryWriter(File.Create(full)))
            {
                w.Write(Encoding.ASCII.GetBytes("ARC0"));
                w.Write((uint)entries.Length);
                foreach (var e in entries)
                {
                    byte[] name = Encoding.UTF8.GetBytes(e.Key);
                    w.Write((uint)name.Length);
                    w.Write(name);
                    w.Write((uint)e.Value.Length);
                    w.Write(e.Value);
                }
            }
            return full;
        }

        static KeyValuePair<string, byte[]> Entry(string name, string text)
        {
            return new KeyValuePair<string, byte[]>(name, Encoding.UTF8.GetBytes(text));
        }

        static void RunUntil(Func<bool> done)
        {
            GameFixture.RunUntil(done);
        }

        /// <summary>
        /// Two loads of one path must yield the same Archive, which stays readable after the first
        /// Unload and has its Path cleared only after the second, so loads are counted per path.
        /// </summary>
        [Fact]
        public void SamePathTwiceLoadsOnceAndFreesAfterTheLastUnload()
        {
            string path = "t/" + Guid.NewGuid().ToString("N") + ".arc";
            Write(path, Entry("a.lwf", "lwf"));
            var got = new List<Archive>();
            var cache = ArchiveCache.SharedInstance();
            int first = cache.Load(path, (id, a) => got.Add(a));
            int second = cache.Load(path, (id, a) => got.Add(a));
            RunUntil(() => got.Count == 2);
            Assert.Same(got[0], got[1]);
            Assert.Equal("lwf", Encoding.UTF8.GetString(got[0].Get("a.lwf")));
            cache.Unload(first);
            Assert.NotNull(got[0].Get("a.lwf"));
            cache.Unload(second);
            Assert.Null(got[0].Path);
        }

        [Fact]
        public void TagIsStrippedFromArchiveAndEntryNames()
        {
            string name = "t/" + Guid.NewGuid().ToString("N");
            Write(name + ".arc", Entry("b.lwf", "tagged"));
            Archive got = null;
            bool called = false;
            // The file on disk has no ":3"; the load and the entry lookup "b:2.lwf" both succeed
            // only if the part from ':' to the extension is dropped.
            ArchiveCache.SharedInstance().Load(name + ":3.arc", (id, a) => { got = a; called = true; });
            RunUntil(() => called);
            Assert.Equal("tagged", Encoding.UTF8.GetString(got.Get("b:2.lwf")));
        }

        [Fact]
        public void CancelledRequestCallsBackWithNull()
        {
            string big = "t/" + Guid.NewGuid().ToString("N") + ".arc";
            string small = "t/" + Guid.NewGuid().ToString("N") + ".arc";
            // An 8 << 20 = 8,388,608-byte entry keeps the loader busy, so the small request is
            // still queued when it is cancelled.
            Write(big, new KeyValuePair<string, byte[]>("big", new byte[8 << 20]));
            Write(small, Entry("c.lwf", "c"));
            var results = new Dictionary<string, Archive>();
            var loader = ArchiveLoader.SharedInstance();
            loader.Load(big, a => results[big] = a);
            loader.Load(small, a => results[small] = a);
            loader.Cancel(small);
            RunUntil(() => results.Count == 2);
            Assert.NotNull(results[big]);
            Assert.Null(results[small]);
        }

        [Fact]
        public void OneLoadResultIsDeliveredPerFrame()
        {
            var done = new List<Archive>();
            for (int i = 0; i < 3; i++)
            {
                string path = "t/" + Guid.NewGuid().ToString("N") + ".arc";
                Write(path, Entry("e", "e"));
                ArchiveLoader.SharedInstance().Load(path, a => done.Add(a));
            }
            // The pause gives all three background loads time to finish, so each RunFrame call
            // shows how many finished results one frame hands out.
            System.Threading.Thread.Sleep(1000);
            Player.RunFrame();
            Assert.Single(done);
            Player.RunFrame();
            Assert.Equal(2, done.Count);
        }

        static ArchiveDownloader.STATUS Download(string path, string url, string hash, bool overwrite = false)
        {
            // Stays null until the callback fires, which is what RunUntil waits for.
            ArchiveDownloader.STATUS? status = null;
            ArchiveDownloader.SharedInstance().Download(path, url, hash, (p, s) => status = s, overwrite);
            RunUntil(() => status != null);
            return status.Value;
        }

        static string Served(string text)
        {
            string file = Path.Combine(Player.PersistentDataPath, Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, text);
            return "file://" + file;
        }

        [Fact]
        public void DownloadSkippedWhenMetaHoldsTheHashOverwriteAlwaysDownloads()
        {
            string path = "d/" + Guid.NewGuid().ToString("N");
            string full = Base + path + ".arc";
            Assert.Equal(ArchiveDownloader.STATUS.NO_ERROR, Download(path, Served("one"), "h1"));
            Assert.Equal("one", File.ReadAllText(full));
            Assert.Equal("h1", File.ReadAllText(full + ".meta"));
            // The URL names no file, so NO_ERROR here shows the download was skipped because the
            // meta file already holds "h1".
            Assert.Equal(ArchiveDownloader.STATUS.NO_ERROR, Download(path, "file:///nonexistent/" + Guid.NewGuid(), "h1"));
            Assert.Equal(ArchiveDownloader.STATUS.NO_ERROR, Download(path, Served("two"), "h2"));
            Assert.Equal("two", File.ReadAllText(full));
            // Same hash as the file on disk, but overwrite forces a new download.
            Assert.Equal(ArchiveDownloader.STATUS.NO_ERROR, Download(path, Served("three"), "h2", true));
            Assert.Equal("three", File.ReadAllText(full));
        }

        [Fact]
        public void FailedDataWriteLeavesTheMetaMarkerOnly()
        {
            string path = "d/" + Guid.NewGuid().ToString("N");
            string full = Base + path + ".arc";
            // A directory at the data file's path makes writing the data fail.
            Directory.CreateDirectory(full);
            Assert.Equal(ArchiveDownloader.STATUS.ERROR_FILE, Download(path, Served("data"), "h"));
            Assert.Equal(new byte[] { 0 }, File.ReadAllBytes(full + ".meta"));
        }
    }
}
