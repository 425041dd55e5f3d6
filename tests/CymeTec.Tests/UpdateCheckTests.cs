/*
 * Runs CMUpdater.CheckForUpdate against a local FileServer that serves a version file written for
 * each test, and records every message passed to OnNotifyUser. Check builds the folder, routes web
 * requests to the server through the http_proxy variable and the system proxy, and restores both
 * afterwards. The facts cover a newer update in the same major version, a new major version, being
 * up to date, unreadable data or a failed request, repeated automatic checks sharing one
 * preferences object, and no server at all. Manual checks (autoCheck false) report problems, while
 * automatic ones stay silent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CymeTec;
using UpdateServer;
using Xunit;

namespace CymeTec.Tests
{
    /// <summary>
    /// CMUpdater against the update-server stand-in, which serves a version file each test writes.
    /// http_proxy points the fixed addresses at this machine; Mono reads it into the system proxy.
    /// </summary>
    public class UpdateCheckTests
    {
        [Serializable]
        public class UpdatePrefs
        {
            private UpdatePrefs() { }
        }

        private const string Update = "A newer version ({0}) of ZalsaTor is available and can be downloaded from our website. Would you like to go to the website now?";

        private static string VersionFile(string formatVersion, params string[] versions)
        {
            // The given versions go only under the Windows platform, together with the opdata
            // serial list. formatVersion fills the root version attribute.
            string list = string.Concat(Array.ConvertAll(versions, v => "<version>" + v + "</version>"));
            return "<versiondata version=\"" + formatVersion + "\"><productlist><product name=\"ZalsaTor\">" +
                   "<platform name=\"Mac\"><versionlist><version>12.0.0</version></versionlist></platform>" +
                   "<platform name=\"Windows\"><versionlist>" + list + "</versionlist><opdata> 4321,4387\n</opdata></platform>" +
                   "</product></productlist></versiondata>";
        }

        /// <summary>
        /// Runs CheckForUpdate for ZalsaTor at the given version and returns what the user was told.
        /// </summary>
        private static List<string> Check(string versionData, string version, bool autoCheck, IPreferences prefs, int? proxyPort = null)
        {
            // The updater is expected to fetch support/updates/VersionData.xml from the server
            // root, so leaving the file out makes the request fail.
            string folder = Path.Combine(Path.GetTempPath(), "cmupdate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "support", "updates"));
            if (versionData != null)
                File.WriteAllText(Path.Combine(folder, "support", "updates", "VersionData.xml"), versionData);
            IWebProxy saved = WebRequest.DefaultWebProxy;
            string savedVariable = Environment.GetEnvironmentVariable("http_proxy");
            List<string> told = new List<string>();
            try
            {
                // Port 0 lets the server take any free port, which is read back through Port.
                using (FileServer server = new FileServer(0, folder))
                {
                    Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + (proxyPort ?? server.Port));
                    // The default proxy is rebuilt from the system proxy so the new http_proxy
                    // value takes effect.
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    // Returning false answers no to every question the updater asks.
                    CMUpdater updater = new CMUpdater
                    {
                        Product = "ZalsaTor",
                        Version = version,
                        SerialNumber = "4400",
                        Preferences = prefs,
                        OnNotifyUser = (type, choice, title, message) => { told.Add(message); return false; }
                    };
                    updater.CheckForUpdate(autoCheck);
                }
            }
            finally
            {
                // Both are restored in finally, so a failed check still leaves later tests with
                // the machine's own proxy settings.
                Environment.SetEnvironmentVariable("http_proxy", savedVariable);
                WebRequest.DefaultWebProxy = saved;
                Directory.Delete(folder, true);
            }
            return told;
        }

        private static IPreferences Prefs()
        {
            return Preferences<UpdatePrefs>.Construct();
        }

        [Fact]
        public void ANewerUpdateInTheSameMajorVersionIsReported()
        {
            IPreferences prefs = Prefs();
            // From 10.0.1, the newest version in major 10 is 10.1.0b3, and that is reported.
            // 11.0.1 belongs to another major and is not announced here.
            List<string> told = Check(VersionFile("1", "10.0.0", "10.0.2", "10.1.0b3", "11.0.1"), "10.0.1", false, prefs);
            Assert.Equal(new[] { string.Format(Update, "10.1.0b3") }, told);
            Assert.Equal(1010203u, prefs.LastUpdate);
            Assert.True(prefs.LastUpdateCheck > DateTime.Now.AddMinutes(-1));
            // The opdata text " 4321,4387" is parsed into BlackList, with the space and the
            // newline dropped.
            Assert.Equal(new List<int> { 4321, 4387 }, prefs.BlackList);
        }

        [Fact]
        public void ANewMajorVersionIsReportedAsAnUpgrade()
        {
            IPreferences prefs = Prefs();
            List<string> told = Check(VersionFile("1", "10.0.0", "11.0.1"), "10.0.0", false, prefs);
            Assert.Equal(new[] { "ZalsaTor 11.0.1 is now available. Would you like to visit the ZalsaTor Software website and learn more about this major release?" }, told);
            Assert.Equal(1101300u, prefs.LastUpgrade);
            // An upgrade sets LastUpgrade and leaves LastUpdate at 0.
            Assert.Equal(0u, prefs.LastUpdate);
        }

        [Fact]
        public void AnUpToDateVersionSaysSoOnlyWhenAsked()
        {
            Assert.Equal(new[] { "This program is up-to-date." }, Check(VersionFile("1", "9.0.0", "10.0.0"), "10.0.0", false, Prefs()));
            Assert.Empty(Check(VersionFile("1", "9.0.0", "10.0.0"), "10.0.0", true, Prefs()));
        }

        [Fact]
        public void UnreadableVersionDataIsReportedOnlyWhenAsked()
        {
            IPreferences prefs = Prefs();
            string data = VersionFile("2", "10.0.2");
            // Format version 2 cannot be read, and nothing from the file is kept, not even the
            // blacklist.
            Assert.Equal(new[] { "Unable to complete update check There was a problem reading the version data. Would you like to visit the updates page of our website instead?" },
                Check(data, "10.0.0", false, prefs));
            Assert.Empty(Check(data, "10.0.0", true, prefs));
            Assert.Empty(prefs.BlackList);

            // A failed request (here 404) is reported the same way, and only when asked.
            Assert.Equal(Check(data, "10.0.0", false, prefs), Check(null, "10.0.0", false, prefs));
            Assert.Empty(Check(null, "10.0.0", true, prefs));
        }

        [Fact]
        public void AutomaticChecksReportEachNewVersionOnce()
        {
            IPreferences prefs = Prefs();
            string data = VersionFile("1", "2.3.4", "2.3.9");
            Assert.Equal(new[] { string.Format(Update, "2.3.9") }, Check(data, "2.3.4", true, prefs));
            // A second automatic check with the same preferences stays silent once 2.3.9 has been
            // reported.
            Assert.Empty(Check(data, "2.3.4", true, prefs));

            // A new major version beyond the reported update is still announced as an upgrade.
            Assert.Equal(new[] { "ZalsaTor 3.0.0 is now available. Would you like to visit the ZalsaTor Software website and learn more about this major release?" },
                Check(VersionFile("1", "2.3.4", "2.3.9", "3.0.0"), "2.3.4", true, prefs));
        }

        [Fact]
        public void NoServerIsReportedOnlyWhenAsked()
        {
            // Binding to port 0 and stopping at once yields a port where nothing listens, so the
            // proxy connection is refused.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            IPreferences prefs = Prefs();
            Assert.Equal(new[] { "You are not connected to the internet. Please connect to the internet, then try this command again." },
                Check(VersionFile("1", "11.0.0"), "10.0.0", false, prefs, closedPort));
            Assert.Empty(Check(VersionFile("1", "11.0.0"), "10.0.0", true, prefs, closedPort));
            // A check that never reached a server leaves LastUpdateCheck at DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, prefs.LastUpdateCheck);
        }
    }
}
