/*
 * Exercises the two recent-file managers on real empty files in a temporary folder: ordering, the
 * ten-entry cap, reloading from storage without missing files, and clearing. CheckManager drives
 * either type through dynamic, using member names both share, and uses the type's static Clear to
 * empty the stored list. The last test checks that a change made by one smart manager raises the
 * static NewFileEvent so another manager can reload it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    [Collection("Stored state")]
    public class RecentFilesTests
    {
        private static void WithFiles(int count, Action<List<string>> test)
        {
            // A fresh GUID-named folder per call keeps runs apart, and the finally block removes
            // it even when the test fails.
            string dir = Path.Combine(Path.GetTempPath(), "cmrecent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                List<string> files = Enumerable.Range(0, count).Select(i => Path.Combine(dir, "f" + i + ".xtl")).ToList();
                files.ForEach(f => File.WriteAllText(f, ""));
                test(files);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The same rules for both managers, through their common members.
        /// </summary>
        private static void CheckManager(Func<dynamic> make, Action clear)
        {
            WithFiles(12, files =>
            {
                dynamic manager = make();
                foreach (string f in files)
                    manager.AddEntry(f);
                // Adding files 0 to 11 in turn keeps the last ten, newest first: files 11 down to
                // 2.
                IList<string> expected = Enumerable.Range(2, 10).Reverse().Select(i => files[i]).ToList();
                Assert.Equal(expected, (IList<string>)manager.Files);

                // Each added entry moves to the front. files[5] is moved up, then files[0] becomes
                // first and pushes out the oldest, files[2], so the count stays at 10.
                manager.AddEntries(new[] { files[5], files[0] });
                Assert.Equal(new[] { files[0], files[5], files[11] }, ((IList<string>)manager.Files).Take(3));
                Assert.Equal(10, ((IList<string>)manager.Files).Count);

                File.Delete(files[11]);
                dynamic other = make();
                other.Load();
                // A new manager's Load is expected to read the stored list, skipping the file
                // deleted just before.
                Assert.Equal(((IList<string>)manager.Files).Where(f => f != files[11]), (IList<string>)other.Files);

                clear();
                other.Load();
                Assert.Empty((IList<string>)other.Files);
                GC.SuppressFinalize(manager);
                GC.SuppressFinalize(other);
            });
        }

        [Fact]
        public void RecentFilesManagerKeepsTenNewestFirst()
        {
            CheckManager(() => new RecentFilesManager(), RecentFilesManager.Clear);
        }

        [Fact]
        public void SmartRecentFilesManagerKeepsTenNewestFirst()
        {
            CheckManager(() => new SmartRecentFilesManager(), SmartRecentFilesManager.Clear);
        }

        [Fact]
        public void SmartManagersStayInStep()
        {
            WithFiles(2, files =>
            {
                SmartRecentFilesManager first = new SmartRecentFilesManager();
                SmartRecentFilesManager second = new SmartRecentFilesManager();
                int events = 0;
                // The handler runs on whatever thread raises the event, so the count is kept with
                // Interlocked.
                EventHandler reload = (s, e) => { Interlocked.Increment(ref events); second.Load(); };
                SmartRecentFilesManager.NewFileEvent += reload;
                try
                {
                    first.AddEntries(files);
                    Stopwatch watch = Stopwatch.StartNew();
                    while (second.Files.Count < 2 && watch.Elapsed < TimeSpan.FromSeconds(10))
                    {
                        Thread.Sleep(50);
                        // A load that overlaps another one is skipped (see Load), so the event's
                        // load may have read the file half written; once it came, load again.
                        if (events > 0)
                            second.Load();
                    }
                    Assert.True(events > 0);
                    Assert.Equal(new[] { files[1], files[0] }, second.Files);
                }
                finally
                {
                    // The event and its handler list are static, so the handler must be detached
                    // before the next test.
                    SmartRecentFilesManager.NewFileEvent -= reload;
                    SmartRecentFilesManager.Clear();
                }
            });
        }
    }
}
