/*
 * Works on the current user's registry through RegistryHelper: file associations, reading a string
 * value, and program paths from App Paths. Each test writes only under HKEY_CURRENT_USER and
 * deletes its keys in finally. It passes false there so a key that was never made raises no error.
 * The shared collection keeps these tests from running alongside others that touch stored state.
 */
using CymeTec;
using Microsoft.Win32;
using Xunit;

namespace CymeTec.Tests
{
    [Collection("Stored state")]
    public class RegistryTests
    {
        private const string Extension = ".cmtestx";
        private const string AppId = "CMTest.File.1";
        private const string AppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\";

        [Fact]
        public void FileAssociationsAreMadeCheckedAndRemoved()
        {
            try
            {
                Assert.False(RegistryHelper.IsFileAssociatedWithApplication(Extension, AppId));
                // Removing an association that was never made is expected to succeed.
                Assert.True(RegistryHelper.UnAssociateFileWithApplication(Extension, AppId));

                Assert.True(RegistryHelper.AssociateFileWithApplication(Extension, AppId, "CM test file", 2));
                Assert.True(RegistryHelper.IsFileAssociatedWithApplication(Extension, AppId));
                Assert.False(RegistryHelper.IsFileAssociatedWithApplication(Extension, "Other.App"));
                // The association is written as the program id key under Software\Classes. Its
                // default value is the description, DefaultIcon ends in the icon index, and the
                // Open command passes the file as a quoted %1.
                using (RegistryKey app = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + AppId))
                {
                    Assert.Equal("CM test file", app.GetValue(null));
                    Assert.EndsWith(",2", (string)app.OpenSubKey("DefaultIcon").GetValue(null));
                    Assert.EndsWith("\"%1\"", (string)app.OpenSubKey(@"shell\Open\Command").GetValue(null));
                }

                Assert.True(RegistryHelper.AssociateFileOpenWithApplication(Extension, AppId));
                // Open With support adds the program id as a subkey of the extension's
                // OpenWithProgids.
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + Extension + @"\OpenWithProgids\" + AppId));

                Assert.True(RegistryHelper.UnAssociateFileWithApplication(Extension, AppId));
                Assert.False(RegistryHelper.IsFileAssociatedWithApplication(Extension, AppId));
                // Once the association is removed, removing it again returns false.
                Assert.False(RegistryHelper.UnAssociateFileWithApplication(Extension, AppId));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + Extension, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + AppId, false);
            }
        }

        [Fact]
        public void StringValuesAreReadFromTheKeyAndNameGiven()
        {
            const string key = @"Software\CMTest\Strings";
            try
            {
                using (RegistryKey r = Registry.CurrentUser.CreateSubKey(key))
                {
                    r.SetValue("Folder", "/opt/cm");
                    r.SetValue("Count", 3);
                }
                Assert.Equal("/opt/cm", RegistryHelper.ReadStringKey<string>(key, "Folder"));
                // Count is stored as a number, not a string, so it reads back as null.
                Assert.Null(RegistryHelper.ReadStringKey<string>(key, "Count"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\CMTest", false);
            }
        }

        [Fact]
        public void ProgramPathsComeFromAppPaths()
        {
            string[] exes = { "WinCM.exe", "WinCD.exe", "WinSC.exe" };
            try
            {
                // Before any entries exist, all three getters give null.
                Assert.Null(RegistryHelper.GetZalsaTorPath());
                Assert.Null(RegistryHelper.GetCrystalDiffractPath());
                Assert.Null(RegistryHelper.GetSingleCrystalPath());
                foreach (string exe in exes)
                {
                    // Each program's path is the default value of its own key under App Paths.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppPaths + exe))
                        key.SetValue(null, "/opt/cm/" + exe);
                }
                Assert.Equal("/opt/cm/WinCM.exe", RegistryHelper.GetZalsaTorPath());
                Assert.Equal("/opt/cm/WinCD.exe", RegistryHelper.GetCrystalDiffractPath());
                Assert.Equal("/opt/cm/WinSC.exe", RegistryHelper.GetSingleCrystalPath());
                // With entries only under the current user, no per-machine installation is
                // reported.
                Assert.False(RegistryHelper.IsPerMachineInstallation());
            }
            finally
            {
                foreach (string exe in exes)
                    Registry.CurrentUser.DeleteSubKeyTree(AppPaths + exe, false);
            }
        }
    }
}
