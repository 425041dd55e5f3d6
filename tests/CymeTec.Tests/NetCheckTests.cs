/*
 * Runs two copies of a helper program in separate Linux network namespaces and checks the network
 * copy limit from what they print. TwoHosts is a class fixture, so its constructor builds the
 * namespaces and their veth link once for the whole test class, and Dispose removes them. Each
 * test starts a first copy, waits, then starts a second on the other host with the same or a
 * different app id, serial or version. It then compares the two outputs and how long the second
 * copy ran.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CymeTec.Tests
{
    /// <summary>
    /// Two hosts for the network copy limit: two network namespaces joined by a veth pair on
    /// 10.251.0.0/24, removed afterwards. Needs root; nothing is sent outside them.
    /// </summary>
    public sealed class TwoHosts : IDisposable
    {
        /// <summary>
        /// The process id in each name keeps two test runs on one machine from clashing over
        /// namespace or link names.
        /// </summary>
        public readonly string First = "cmnc" + Process.GetCurrentProcess().Id + "a";
        public readonly string Second = "cmnc" + Process.GetCurrentProcess().Id + "b";
        public const string Broadcast = "10.251.0.255";

        public TwoHosts()
        {
            string link = "cmv" + Process.GetCurrentProcess().Id;
            Run("ip", "netns add " + First);
            Run("ip", "netns add " + Second);
            // The veth pair must exist before each end is moved into its namespace. Each end then
            // gets an address on the shared /24 with the same broadcast address and is brought up.
            Run("ip", "link add " + link + "a type veth peer name " + link + "b");
            Run("ip", "link set " + link + "a netns " + First);
            Run("ip", "link set " + link + "b netns " + Second);
            Run("ip", "-n " + First + " addr add 10.251.0.1/24 broadcast " + Broadcast + " dev " + link + "a");
            Run("ip", "-n " + Second + " addr add 10.251.0.2/24 broadcast " + Broadcast + " dev " + link + "b");
            Run("ip", "-n " + First + " link set " + link + "a up");
            Run("ip", "-n " + Second + " link set " + link + "b up");
        }

        public static Process Start(string file, string arguments)
        {
            // Output and error are redirected so Run and the tests can read what the process
            // printed.
            ProcessStartInfo info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        public static string Run(string file, string arguments)
        {
            using (Process p = Start(file, arguments))
            {
                // Both streams are read to their end before the exit code is checked, so a failure
                // message carries whatever the command printed.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + arguments + ": " + output);
                return output;
            }
        }

        /// <summary>
        /// Runs one copy of the program in the given namespace for at most the given seconds.
        /// </summary>
        public Process StartCopy(string host, string appGuid, uint serial, byte version, double seconds)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(TwoHosts).Assembly.Location), "NetCheckCopy.exe");
            // The program runs under mono inside the namespace through ip netns exec. Its
            // arguments are, in order: app id, serial, version, 1, broadcast address and run time
            // in seconds.
            return Start("ip", string.Format("netns exec {0} mono {1} {2} {3} {4} 1 {5} {6}", host, exe, appGuid, serial, version, Broadcast, seconds));
        }

        public void Dispose()
        {
            // Deleting each namespace also removes the veth end placed in it.
            Run("ip", "netns del " + First);
            Run("ip", "netns del " + Second);
        }
    }

    public class NetCheckTests : IClassFixture<TwoHosts>
    {
        private const string App = "8b0e2c1a-5d7f-4e3b-9a61-2f4c8d9e0b17";
        private readonly TwoHosts hosts;

        public NetCheckTests(TwoHosts hosts)
        {
            this.hosts = hosts;
        }

        /// <summary>
        /// Starts the first copy, then the second, and returns what each printed.
        /// </summary>
        private string[] RunTwoCopies(string secondApp, uint secondSerial, byte secondVersion)
        {
            // The first copy runs 6 s and the second starts 1.5 s later for at most 4 s, so the
            // second ends by about 5.5 s while the first is still running.
            using (Process first = hosts.StartCopy(hosts.First, App, 4321, 10, 6))
            {
                System.Threading.Thread.Sleep(1500);
                Stopwatch watch = Stopwatch.StartNew();
                string second, seconds;
                using (Process copy = hosts.StartCopy(hosts.Second, secondApp, secondSerial, secondVersion, 4))
                {
                    copy.WaitForExit();
                    // The elapsed time covers only the second copy, from its start to its exit,
                    // and is returned as text.
                    seconds = watch.Elapsed.TotalSeconds.ToString();
                    second = copy.StandardOutput.ReadToEnd();
                }
                first.WaitForExit();
                return new[] { first.StandardOutput.ReadToEnd(), second, seconds };
            }
        }

        [Fact]
        public void ASecondCopyOverTheLimitIsReported()
        {
            string[] outputs = RunTwoCopies(App, 4321, 10);
            Assert.Contains("NetEvent: Licence Violation", outputs[1]);
            Assert.DoesNotContain("NetEvent", outputs[0]);
            // A second copy found over the limit is expected to stop before its 4 s run time ends.
            Assert.True(double.Parse(outputs[2]) < 4, "reported after " + outputs[2] + " s");
        }

        [Theory]
        [InlineData(App, 4322u, (byte)10)]
        [InlineData("0f6a1b2c-3d4e-4f50-8a61-7b8c9d0e1f23", 4321u, (byte)10)]
        [InlineData(App, 4321u, (byte)11)]
        public void CopiesOfAnotherLicenceOrProgramAreNotCounted(string app, uint serial, byte version)
        {
            // Each row changes the serial, the app id or the version from the first copy's, so the
            // second copy must run to Done with no NetEvent on either side.
            string[] outputs = RunTwoCopies(app, serial, version);
            Assert.Contains("Done", outputs[1]);
            Assert.DoesNotContain("NetEvent", outputs[1]);
            Assert.DoesNotContain("NetEvent", outputs[0]);
        }
    }
}
