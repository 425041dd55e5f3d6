/*
 * Stores preferences through the generic Preferences class with a serializable settings type,
 * reads them back, and checks reset and licence data. The "Stored state" collection keeps these
 * tests from running in parallel with the other classes that share stored files or registry keys.
 */
using System;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    [Collection("Stored state")]
    public class PreferencesTests
    {
        [Serializable]
        public class ViewSettings
        {
            public int Zoom;
            /// <summary>
            /// Construct is expected to create the settings through this private constructor, since
            /// Zoom starts at 1.
            /// </summary>
            private ViewSettings() { Zoom = 1; }
        }

        [Serializable]
        public class LicenceSettings
        {
            private LicenceSettings() { }
        }

        public class NotSerializable
        {
            private NotSerializable() { }
        }

        [Fact]
        public void SavedPreferencesAreReadBack()
        {
            Preferences<ViewSettings> prefs = Preferences<ViewSettings>.Construct();
            Assert.Equal(1, prefs.UserPreferences.Zoom);
            prefs.LicenceName = "Ann";
            prefs.CheckForUpdates = false;
            prefs.LastUpdate = 321204;
            prefs.BlackList.Add(4321);
            prefs.UserPreferences.Zoom = 5;
            prefs.Save();

            Preferences<ViewSettings> read = Preferences<ViewSettings>.Load();
            // Load returns a new object holding the saved values, then the same object again on a
            // second call.
            Assert.NotSame(prefs, read);
            Assert.Equal("Ann", read.LicenceName);
            Assert.False(read.CheckForUpdates);
            Assert.Equal(321204u, read.LastUpdate);
            Assert.Equal(new[] { 4321 }, read.BlackList);
            Assert.Equal(5, read.UserPreferences.Zoom);
            Assert.Same(read, Preferences<ViewSettings>.Load());
        }

        [Fact]
        public void ResetAndLicenceData()
        {
            Preferences<LicenceSettings> prefs = Preferences<LicenceSettings>.Construct();
            prefs.CheckForUpdates = false;
            prefs.LastUpdate = 7;
            // Reset(false) restores CheckForUpdates but leaves LastUpdate as it was.
            prefs.Reset(false);
            Assert.True(prefs.CheckForUpdates);
            Assert.Equal(7u, prefs.LastUpdate);

            // A code the check refuses still has an encrypted form to store.
            CMXLicense licence = new CMXLicense("CMWKABCDEFGHJKLMNPQR");
            prefs.SaveLicenceData("Ann", "1 Road", licence, "3.2.1");
            Assert.Equal(licence.EncryptLicence, prefs.LicenceEncrypted);
            Assert.Equal("1 Road", prefs.LicenceAddress);
            Assert.Equal(7u, prefs.LastUpdate);

            // Saving with no licence clears the name, address and encrypted code and resets
            // LastUpdate and the blacklist. LastProgramVersion still takes the version given.
            prefs.SaveLicenceData("Ann", "1 Road", null, "3.2.2");
            Preferences<LicenceSettings> read = Preferences<LicenceSettings>.Load();
            Assert.Equal("", read.LicenceName);
            Assert.Equal("", read.LicenceAddress);
            Assert.Equal("", read.LicenceEncrypted);
            Assert.Equal("3.2.2", read.LastProgramVersion);
            Assert.Equal(0u, read.LastUpdate);
            Assert.Empty(read.BlackList);
        }

        [Fact]
        public void NonSerializableSettingsAreRefused()
        {
            // A settings type without [Serializable] is refused on Load with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Preferences<NotSerializable>.Load());
        }
    }
}
