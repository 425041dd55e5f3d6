/*
 * Tests of assorted CymeTec helpers: a SerialQueue that runs work items one at a time in order, a
 * queue that drops its oldest items past a size limit, local file URLs and the help pages built on
 * them, the CMImage bitmap wrapper with its creation counters, reflection helpers that name
 * members and copy or set properties by name, deep list clones, and site-occupant sorting and
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Gives the reflection tests a private property, a nullable one, a nested child and a
        /// method to name.
        /// </summary>
        private class Sample
        {
            public int Count { get; set; }
            public string Name { get; set; }
            private double Hidden { get; set; }
            public long? Maybe { get; set; }
            public Sample Child { get; set; }
            public string Describe() { return Name; }
        }

        [Fact]
        public void SerialQueueRunsItemsInOrderOneAtATime()
        {
            SerialQueue queue = new SerialQueue();
            List<int> order = new List<int>();
            int running = 0, overlap = 0;
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < 20; i++)
            {
                int n = i;
                // Sleeps of 0 to 2 ms by index would let later items finish first if they ran
                // together, and the running counter records any overlap.
                tasks.Add(queue.Enqueue(() =>
                {
                    if (Interlocked.Increment(ref running) > 1)
                        overlap++;
                    Thread.Sleep(n % 3);
                    order.Add(n);
                    Interlocked.Decrement(ref running);
                }));
            }
            // As the queue is serial, this last item sees the count after all 20 earlier items.
            Task<int> last = queue.Enqueue(() => order.Count);
            Assert.True(last.Wait(10000));
            Assert.Equal(20, last.Result);
            Assert.Equal(Enumerable.Range(0, 20), order);
            Assert.Equal(0, overlap);
        }

        [Fact]
        public void ConcurrentQueueMaxSizeKeepsTheNewest()
        {
            ConcurrentQueueMaxSize<int> queue = new ConcurrentQueueMaxSize<int>(3);
            for (int i = 1; i <= 5; i++)
                queue.Enqueue(i);
            // Past the limit of 3 the oldest items go, leaving the three newest.
            Assert.Equal(new[] { 3, 4, 5 }, queue.ToArray());
        }

        [Fact]
        public void SystemAndPaths()
        {
            // Not Windows NT here, so the generic name.
            Assert.Equal("win", SystemInfo.OSInfo());
            string path = "/data/a b/c.xtl";
            Assert.Equal("file://127.0.0.1//data/a%20b/c.xtl", PathUtilities.GetLocalPath(path));
            Assert.Equal(path, PathUtilities.GetUniversalPath(path));
        }

        [Fact]
        public void HelpLocationsFollowHelpDirectory()
        {
            string entryDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string saved = CMHelpUtils.HelpDirectory;
            try
            {
                CMHelpUtils.HelpDirectory = "help";
                // A relative HelpDirectory is resolved against the entry assembly's folder, topic
                // pages sit in a pages subfolder, and every result is a file URL.
                Assert.Equal(PathUtilities.GetLocalPath(Path.Combine(entryDir, "help", "Index.html")), CMHelpUtils.OpenHelp());
                Assert.Equal(PathUtilities.GetLocalPath(Path.Combine(entryDir, "help", "pages", "Topic.html")), CMHelpUtils.OpenHelpPage("Topic.html"));

                string rooted = Path.Combine(Path.GetTempPath(), "helpdir");
                // A rooted HelpDirectory is used as it stands.
                CMHelpUtils.HelpDirectory = rooted;
                Assert.Equal(PathUtilities.GetLocalPath(Path.Combine(rooted, "pages", "WhatsNew.html")), CMHelpUtils.OpenWhatsNew());
                Assert.Equal(PathUtilities.GetLocalPath(Path.Combine(rooted, "pages", "Credits.html")), CMHelpUtils.OpenCreditsPage());
                Assert.EndsWith("/helpdir/pages/Credits.html", CMHelpUtils.OpenCreditsPage());
            }
            finally
            {
                // HelpDirectory is static, so it is put back for other tests.
                CMHelpUtils.HelpDirectory = saved;
            }
        }

        [Fact]
        public void ImageWrapperCountsBitmapsAndHandsOutCopies()
        {
            // The counters are static and shared, so only their change from these starting values
            // is checked.
            int created = CMImage.Created, destroyed = CMImage.Destroyed;
            CMImage image = new CMImage(new Bitmap(4, 3));
            // Each read of Image hands out a new Bitmap for the caller to dispose, and disposing
            // these leaves later reads working.
            using (Bitmap copy = image.Image)
            using (Bitmap other = image.Image)
            {
                Assert.NotSame(copy, other);
                Assert.Equal(4, copy.Width);
            }
            Assert.NotNull(image.Image);
            Assert.Equal(created + 1, CMImage.Created);

            image.Dispose();
            // A second Dispose changes nothing: Destroyed rises once and Image stays null.
            image.Dispose();
            Assert.Equal(destroyed + 1, CMImage.Destroyed);
            Assert.Null(image.Image);

            MemoryStream png = new MemoryStream();
            new Bitmap(2, 2).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            CMImage fromStream = new CMImage(png);
            Assert.Equal(2, fromStream.Image.Height);
            Assert.Equal(created + 2, CMImage.Created);
            // A null stream creates no bitmap, so Created does not move.
            new CMImage((MemoryStream)null);
            Assert.Equal(created + 2, CMImage.Created);
            fromStream.Dispose();
        }

        [Fact]
        public void ReflectionHelpersNameMembersAndCopyProperties()
        {
            Sample s = new Sample { Count = 3, Name = "n", Maybe = 4, Child = new Sample() };
            Assert.Equal("Count", StaticReflection.GetMemberName<Sample>(x => x.Count));
            // For a chain such as x.Child.Name only the last member is named, and a method call
            // gives the method's name.
            Assert.Equal("Name", s.GetMemberName(x => x.Child.Name));
            Assert.Equal("Describe", StaticReflection.GetMemberName<Sample>(x => x.Describe()));
            Assert.Throws<ArgumentException>(() => StaticReflection.GetMemberName<Sample>((System.Linq.Expressions.Expression<Func<Sample, object>>)null));
            Assert.Equal("Count", ReflectionExtension.GetName(() => s.Count));
            Assert.Equal("Name", ReflectionExtension.GetName(() => s.Name));
            // Anything but a member or method expression, such as a constant, throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => ReflectionExtension.GetMemberName(System.Linq.Expressions.Expression.Constant(1)));

            Sample t = new Sample();
            StaticReflection.CopyProperty(t, s, "Count");
            // An unknown property name is ignored when copying, setting and reading, where reading
            // gives null.
            StaticReflection.CopyProperty(t, s, "Missing");
            // SetValue and GetValue reach the private Hidden property too.
            StaticReflection.SetValue(t, "Hidden", 2.5);
            StaticReflection.SetValue(t, "Missing", 1);
            Assert.Equal(3, t.Count);
            Assert.Equal(2.5, StaticReflection.GetValue(t, "Hidden"));
            Assert.Null(StaticReflection.GetValue(t, "Missing"));
            Assert.Equal("n", StaticReflection.GetValue(s, "Name"));
        }

        [Fact]
        public void ListClonesAreIndependent()
        {
            IList<CMSiteOccupant> sites = new List<CMSiteOccupant> { new CMSiteOccupant("Fe", 0.5) };
            IList<CMSiteOccupant> copy = sites.Clone();
            // Clone and CMClone copy the items themselves, so edits to a copy leave the source
            // list unchanged.
            copy[0].Occupancy = 0.1;
            Assert.Equal(0.5, sites[0].Occupancy);

            IList<CMVector> vectors = new List<CMVector> { new CMVector(1, 2, 3) };
            IList<CMVector> vectorCopy = vectors.CMClone();
            vectorCopy[0].X = 9;
            Assert.Equal(1.0, vectors[0].X);
            Assert.Empty(vectors.Empty());
        }

        [Fact]
        public void SiteOccupantsSortAndCompare()
        {
            List<CMSiteOccupant> sites = new List<CMSiteOccupant> { new CMSiteOccupant("B", 0.5), new CMSiteOccupant("A", 0.2), new CMSiteOccupant("C", 0.3) };
            sites.Sort(CMSiteOccupant.CompareByOccupancyAscending);
            Assert.Equal(new[] { "A", "C", "B" }, sites.Select(s => s.Symbol));
            sites.Sort(CMSiteOccupant.CompareByOccupancyDescending);
            Assert.Equal(new[] { "B", "C", "A" }, sites.Select(s => s.Symbol));

            CMSiteOccupant fe = new CMSiteOccupant("Fe", 0.5);
            Assert.True(fe.IsEqualToOccupant(new CMSiteOccupant("Fe", 0.5)));
            // Symbols compare case-sensitively, and occupancies must match as well.
            Assert.False(fe.IsEqualToOccupant(new CMSiteOccupant("fe", 0.5)));
            Assert.False(fe.IsEqualToOccupant(new CMSiteOccupant("Fe", 0.25)));
        }
    }
}
