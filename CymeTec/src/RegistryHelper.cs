/*
 * Wraps Windows registry access for the application. It looks up executable paths of related
 * programs under the App Paths key, writes and checks per-user file-type associations under HKCU
 * Software\Classes, and stores binary settings under Software\<company>\<product>, taken from the
 * entry assembly's version info. Program lookups try the current user before the local machine.
 * Most public methods catch every exception and report failure as false or null, with no error
 * detail. GetKey is the shared opener: it tries the 64-bit view, then the 32-bit view, and only
 * then optionally creates the key.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;

namespace CymeTec
{
    public static class RegistryHelper
    {
        const string CMSyncRegAppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\";
        const string FileAssociationsKey = @"Software\Classes\";
        const string ProgramKey = @"Software\{0}\{1}";
        const string PerMachineKey = "AllUsers";

        public static string GetZalsaTorPath()
        {
            // The per-user App Paths entry wins. The machine-wide entry is read only when the user
            // key is missing or its default value is not a string.
            string path = ReadKey<string>(RegistryHive.CurrentUser, CMSyncRegAppPaths + "WinCM.exe", null);
            if (path == null)
            {
                path = ReadKey<string>(RegistryHive.LocalMachine, CMSyncRegAppPaths + "WinCM.exe", null);
            }
            return path;
        }

        public static string GetCrystalDiffractPath()
        {
            // Same user-then-machine lookup as above, for WinCD.exe.
            string path = ReadKey<string>(RegistryHive.CurrentUser, CMSyncRegAppPaths + "WinCD.exe", null);
            if (path == null)
            {
                path = ReadKey<string>(RegistryHive.LocalMachine, CMSyncRegAppPaths + "WinCD.exe", null);
            }
            return path;
        }

        public static string GetSingleCrystalPath()
        {
            // Same user-then-machine lookup, for WinSC.exe.
            string path = ReadKey<string>(RegistryHive.CurrentUser, CMSyncRegAppPaths + "WinSC.exe", null);
            if (path == null)
            {
                path = ReadKey<string>(RegistryHive.LocalMachine, CMSyncRegAppPaths + "WinSC.exe", null);
            }
            return path;
        }

        /// <summary>
        /// Writes three levels. The extension's default value names applicationId, the
        /// applicationId key's default holds the description, DefaultIcon holds "exe,iconIndex",
        /// and shell\Open\Command runs the exe with the file as "%1". For example, exe C:\app\x.exe
        /// with iconIndex 0 gives DefaultIcon C:\app\x.exe,0 and the command "C:\app\x.exe" "%1".
        /// The method returns true once the icon key is written, even if the command key could not
        /// be created.
        /// </summary>
        public static bool AssociateFileWithApplication(string extension, string applicationId, string description, int iconIndex)
        {
            try
            {
                // HKEY_CURRENT_USER\Software\Classes.cif set to "CifDiffVu.exe.1032"
                RegistryKey key = GetKey(RegistryHive.CurrentUser, FileAssociationsKey + extension, true);
                if (key != null)
                {
                    key.SetValue(null, applicationId);
                    key.Close();
                    // CodeBase is a file URI, and Uri.LocalPath turns it into a plain file-system
                    // path for the registry strings.
                    string exe = (new Uri(Assembly.GetEntryAssembly().CodeBase)).LocalPath;
                    // HKEY_CURRENT_USER\Software\Classes\CifDiffVu.exe.1032 set to "CifDiffVu"
                    RegistryKey appkey = GetKey(RegistryHive.CurrentUser, FileAssociationsKey + applicationId, true);
                    appkey.SetValue(null, description);
                    // HKEY_CURRENT_USER\Software\Classes\CifDiffVu.exe.1032\DefaultIcon set to "C:\Program Files\CrystalSync\CifDiffVu.exe"
                    RegistryKey iconkey = appkey.CreateSubKey(@"DefaultIcon");
                    if (iconkey != null)
                    {
                        iconkey.SetValue(null, String.Format("{0},{1}", exe, iconIndex));
                        iconkey.Close();
                        RegistryKey cmdkey = appkey.CreateSubKey(@"shell\Open\Command");
                        if (cmdkey != null)
                        {
                            cmdkey.SetValue(null, string.Format(@"""{0}"" ""{1}""", exe, "%1"));
                            cmdkey.Close();
                        }
                        appkey.Close();
                        return true;
                    }
                    appkey.Close();
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the extension key read-only-style without creating it. Returns true only when its
        /// default value is a non-empty string exactly equal to applicationId, compared
        /// case-sensitively.
        /// </summary>
        public static bool IsFileAssociatedWithApplication(string extension, string applicationId)
        {
            try
            {
                string appid = null;
                // HKEY_CURRENT_USER\Software\Classes.cif set to "CifDiffVu.exe.1032"
                RegistryKey key = GetKey(RegistryHive.CurrentUser, FileAssociationsKey + extension, false);
                if (key != null)
                {
                    if (key.GetValue(null) != null)
                    {
                        appid = key.GetValue(null) as string;
                    }
                    key.Close();
                }
                if (string.IsNullOrEmpty(appid) == false)
                {
                    return (applicationId == appid);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the extension key does not exist or the association was removed, and
        /// false when another id owns it or deletion throws.
        /// </summary>
        public static bool UnAssociateFileWithApplication(string extension, string applicationId)
        {
            try
            {
                // HKEY_CURRENT_USER\Software\Classes.cif set to "CifDiffVu.exe.1032"
                RegistryKey key = GetKey(RegistryHive.CurrentUser, FileAssociationsKey + extension, false);
                if (key != null)
                {
                    // Deleting a default value that is not set throws, so the method returns
                    // false. A missing extension key returns true. The empty name is the default
                    // value on Windows and under Mono, which refuses a null name. Another
                    // application's association is left in place, and false is returned.
                    object owner = key.GetValue(null);
                    bool owned = (owner == null) || applicationId.Equals(owner);
                    if (owned)
                        key.DeleteValue("");
                    key.Close();
                    return owned;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds applicationId as an empty subkey under the extension's OpenWithProgids, listing it
        /// as an alternative handler without replacing the extension's default value. Returns true
        /// once OpenWithProgids exists, whether or not the id subkey was created.
        /// </summary>
        public static bool AssociateFileOpenWithApplication(string extension, string applicationId)
        {
            try
            {
                // HKEY_CURRENT_USER\Software\Classes.cif set to "CifDiffVu.exe.1032"
                RegistryKey key = GetKey(RegistryHive.CurrentUser, FileAssociationsKey + extension, true);
                if (key != null)
                {
                    RegistryKey appkey = key.CreateSubKey(@"OpenWithProgids");
                    // The extension key can be closed here because CreateSubKey returned an
                    // independent handle for the subkey.
                    key.Close();
                    if (appkey != null)
                    {
                        RegistryKey idkey = appkey.CreateSubKey(applicationId);
                        if (idkey != null)
                        {
                            idkey.Close();
                        }
                        appkey.Close();
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static object ReadBinaryProgramKeyUser(string key)
        {
            return ReadBinaryProgramKey(key, RegistryHive.CurrentUser);
        }

        public static object ReadBinaryProgramKeyMachine(string key)
        {
            return ReadBinaryProgramKey(key, RegistryHive.LocalMachine);
        }

        public static bool SaveBinaryProgramKeyUser(string key, object value)
        {
            // Unlike the machine variant, this passes no hive and relies on the CurrentUser
            // default of SaveBinaryProgramKey.
            return SaveBinaryProgramKey(key, value);
        }

        public static bool SaveBinaryProgramKeyMachine(string key, object value)
        {
            // Writing under HKEY_LOCAL_MACHINE usually needs administrative rights. A refused
            // write is caught and reported as false.
            return SaveBinaryProgramKey(key, value, RegistryHive.LocalMachine);
        }

        /// <summary>
        /// Opens the key read-only and never creates it. A missing settings key and a missing value
        /// both give null.
        /// </summary>
        private static object ReadBinaryProgramKey(string key, RegistryHive hive = RegistryHive.CurrentUser)
        {
            try
            {
                FileVersionInfo v = GetFileVersionInfo();
                String s = String.Format(ProgramKey, v.CompanyName, v.ProductName);
                RegistryKey k = GetKey(hive, s, false, false);
                if (k != null)
                {
                    using (k)
                        return k.GetValue(key);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Creates the settings key if needed and stores value as REG_BINARY, which requires a byte
        /// array. Any other type makes SetValue throw, and the method returns false.
        /// </summary>
        private static bool SaveBinaryProgramKey(string key, object value, RegistryHive hive = RegistryHive.CurrentUser)
        {
            try
            {
                FileVersionInfo v = GetFileVersionInfo();
                String s = String.Format(ProgramKey, v.CompanyName, v.ProductName);
                RegistryKey k = GetKey(hive, s, true);
                if (k != null)
                {
                    using (k)
                        k.SetValue(key, value, RegistryValueKind.Binary);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Opens the key writable without creating it. A missing key gives false, and so does a
        /// missing value, because DeleteValue throws for it.
        /// </summary>
        public static bool DeleteBinaryProgramKey(string key, RegistryHive hive = RegistryHive.CurrentUser)
        {
            try
            {
                FileVersionInfo v = GetFileVersionInfo();
                String s = String.Format(ProgramKey, v.CompanyName, v.ProductName);
                RegistryKey k = GetKey(hive, s);
                if (k != null)
                {
                    using (k)
                        k.DeleteValue(key);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the AllUsers value under the machine-wide settings key, and only a DWORD equal to
        /// 1 gives true. An absent value falls back to 0. A value of another type fails the int
        /// cast, and the catch returns false.
        /// </summary>
        public static bool IsPerMachineInstallation()
        {
            try
            {
                FileVersionInfo v = GetFileVersionInfo();
                String s = String.Format(ProgramKey, v.CompanyName, v.ProductName);
                RegistryKey k = GetKey(RegistryHive.LocalMachine, s, false, false);
                if (k != null)
                {
                    using (k)
                        return ((int)k.GetValue(PerMachineKey, 0) == 1);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static FileVersionInfo GetFileVersionInfo()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// Always reads the current user's hive in the default view, with an explicit value name.
        /// Returns null when the key is missing, the value is missing, or the value is not a T.
        /// </summary>
        public static T ReadStringKey<T>(string key, string name) where T : class
        {
            using (RegistryKey r = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey(key, false))
            {
                if (r != null)
                {
                    object o = r.GetValue(name);
                    if (o != null && o is T)
                    {
                        return o as T;
                    }
                }
            }
            return default(T);
        }
        /// <summary>
        /// A null name reads the key's default value. A value of a type other than T also gives
        /// null.
        /// </summary>
        private static T ReadKey<T>(RegistryHive hive, string key, string name) where T : class
        {
            using (RegistryKey r = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(key, false))
            {
                if (r != null)
                {
                    object o = r.GetValue(name);
                    if (o != null && o is T)
                    {
                        return o as T;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// The order matters: a key present in both views is taken from the 64-bit view. Only when
        /// neither view has it and createIfNotExist is set is it created, in the default view,
        /// which for a 32-bit process is the redirected 32-bit view. Callers own the returned
        /// handle and must close or dispose it.
        /// </summary>
        private static RegistryKey GetKey(RegistryHive hive, string key, bool createIfNotExist = false, bool writable = true)
        {
            RegistryKey rk = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(key, writable);
            if (rk != null)
            {
                return rk;
            }
            rk = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32).OpenSubKey(key, writable);
            if (rk != null)
            {
                return rk;
            }
            if (createIfNotExist)
            {
                return RegistryKey.OpenBaseKey(hive, RegistryView.Default).CreateSubKey(key);
            }
            return null;
        }
    }
}
