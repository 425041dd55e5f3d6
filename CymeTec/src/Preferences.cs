/*
 * Keeps one preferences object per T for the whole process: the settings held in this class
 * (update checks and licence fields) plus an app-specific T. Each is stored as a separate
 * BinaryFormatter blob through RegistryHelper. Load returns the cached instance or reads both
 * blobs, and falls back to freshly built defaults when nothing is stored or the read throws.
 * Objects are created by reflection on non-public parameterless constructors, so T needs one and
 * must be marked [Serializable]. Save and Reset write both blobs back.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace CymeTec
{
    [Serializable]
    public class Preferences<T> : IPreferences
    {
        /// <summary>
        /// Filled by Load; once set, Load returns it and never reads storage again.
        /// </summary>
        static Preferences<T> Instance = null;

        public bool CheckForUpdates { get; set;}
        public DateTime LastUpdateCheck { get; set;}
        public uint LastUpdate { get; set;}
        public uint LastUpgrade { get; set;}
        public List<int> BlackList { get; set;}
        public string LastProgramVersion { get; set;}
        public string LicenceName { get; set;}
        public string LicenceAddress { get; set;}
        public string LicenceEncrypted { get; set;}

        /// <summary>
        /// Left out of this object's blob and stored under PreferencesFileName instead; Load
        /// attaches it again after deserialization.
        /// </summary>
        [NonSerialized]
        public T UserPreferences;

        [NonSerialized]
        const string SettingsFileName = "settings";

        /// <summary>
        /// Both names serve as value names passed to RegistryHelper.
        /// </summary>
        const string PreferencesFileName = "preferences";

        private static string PreferencesFilePath
        {
            get
            {
                var fvi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    fvi.CompanyName, fvi.ProductName, PreferencesFileName);
            }
        }

        private static string SettingsFilePath
        {
            get
            {
                // Builds ApplicationData, then the company name, the product name and the file
                // name, taken from the entry executable's version information.
                var fvi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    fvi.CompanyName, fvi.ProductName, SettingsFileName);
            }
        }

        public static Preferences<T> Load(bool delete = false)
        {
            if (null != Instance)
                return Instance;

            // Checked first because BinaryFormatter can only round-trip types marked
            // [Serializable]; without the attribute, T fails here before any storage is read.
            if (false == Attribute.IsDefined(typeof(T), typeof(SerializableAttribute)))
            {
                throw new InvalidOperationException("A serializable Type is required");
            }

            try
            {
                Object obj;

                /* Look at whether or not the program is a machine-wide per computer
                 * or a user specific install. Should the user change it, during an upgrade
                 * or re-install, the preferences will be updated with the current state.
                 */
                if (RegistryHelper.IsPerMachineInstallation ())
                {
                    Debug.WriteLine ("Load Settings from LOCAL_MACHINE");
                    obj = RegistryHelper.ReadBinaryProgramKeyMachine (SettingsFileName);
                } else
                {
                    Debug.WriteLine ("Load Settings from HKEY_CURRENT_USER");
                    obj = RegistryHelper.ReadBinaryProgramKeyUser (SettingsFileName);
                }

                // A missing value gives null, and control falls through to building a blank object
                // below.
                if (obj != null)
                {
                    MemoryStream ms = new MemoryStream(obj as byte[]);
                    IFormatter reader = new BinaryFormatter();

                    // This blob restores only this class's serialized properties. UserPreferences
                    // comes back unset and is filled from the separate blob next.
                    Preferences<T> result = (Preferences<T>)reader.Deserialize (ms);
                    // The app-specific blob is always read from the per-user key, even on a
                    // per-machine install, which matches Save, as it always writes that blob with
                    // machine set to false.
                    T up = (T)Deserialize (PreferencesFileName);

                    if (up != null)
                    {
                        // Construct the app-specific settings
                        result.UserPreferences = up;
                    } else
                    {
                        // Create new settings if object is uninitialized
                        result.UserPreferences = Construct<T> ();
                    }

                    // Assigns and returns in one step, so later Load calls get this object.
                    return Instance = result;
                }
            }
            catch (Exception)
            {
                // Data format error? fall back to default settings
                Debug.WriteLine ("Failed to read settings file, data corrupt...");
                // Any failure, such as a corrupt blob, a bad cast or a missing constructor, yields
                // defaults, and these are cached too, so later calls do not retry the read.
                return Instance = Construct();
            }

            // Construct a blank object
            return Instance = Construct();
        }

        /*
         * Protected constructor, do not want anyone creating a Preference object
         * directly, don't care if you derive them. Just want to tighten access
         * through this base class.
         */
        protected Preferences()
        {
            // Fills every base setting with its default, licence fields included.
            Init ();

            // Construct the derived object. You will need your own
            // private contructor for your own derived preference code
            // object.

            UserPreferences = Construct<T> ();
        }

        public void Reset(bool resetLicence = true)
        {
            // With resetLicence false, only CheckForUpdates is restored and the update and licence
            // history is kept. UserPreferences is not reset but is saved as it stands.
            Init (resetLicence);
            Save ();
        }

        protected virtual void Init(bool resetLicence = true)
        {
            // This initializes the base class(es) agnostic preferences
            CheckForUpdates = true;

            if (resetLicence) {
                LastUpdateCheck = DateTime.MinValue;
                LastUpdate = LastUpgrade = 0;
                BlackList = new List<int> ();
                LastProgramVersion = null;
                LicenceName = null;
                LicenceAddress = null;
                LicenceEncrypted = null;
            }
        }

        private static bool IsSerializable(T obj)
        {
            return (obj is ISerializable)
                   || Attribute.IsDefined(typeof(T), typeof(SerializableAttribute));
        }

        /*
         * These two helpers invoke the non-public parameterless constructors.
         */
        public static Preferences<T> Construct()
        {
            // Reflection is needed because the constructor is protected. GetConstructor returns
            // null when no such constructor exists, and the Invoke on that null then throws.
            return (Preferences<T>)typeof(Preferences<T>)
                        .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null)
                        .Invoke(null);
        }

        public static U Construct<U>()
        {
            // BindingFlags.NonPublic finds only private, protected or internal constructors, so a
            // U whose parameterless constructor is public is not found here.
            return (U)typeof(U)
                        .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null)
                        .Invoke(null);
        }

        public void Save()
        {
            // Makes sure the per-product folder under ApplicationData exists before anything is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName (SettingsFilePath));

            // Serialize all of the settings in this class, if appropriate.
            // 'machine' indicates if this is a per user or machine install.
            Serialize(SettingsFileName, this, RegistryHelper.IsPerMachineInstallation ());

            // Serialize the derived class
            Serialize(PreferencesFileName, UserPreferences, false);
        }

        private void Serialize (String path, Object o, Boolean machine = false)
        {
            MemoryStream ms = new MemoryStream ();
            IFormatter writer = new BinaryFormatter ();
            writer.Serialize (ms, o);

            // GetBuffer returns the stream's whole internal buffer, which can be longer than the
            // bytes written, so the stored value may carry unused bytes after the serialized
            // graph.
            if (machine)
                RegistryHelper.SaveBinaryProgramKeyMachine (path, ms.GetBuffer ());
            else
                RegistryHelper.SaveBinaryProgramKeyUser (path, ms.GetBuffer ());
        }

        private static Object Deserialize(String path)
        {
            // Always reads the per-user key, whatever the install type.
            Object obj = RegistryHelper.ReadBinaryProgramKeyUser(path);

            if (obj != null) {
                MemoryStream ms = new MemoryStream (obj as byte[]);
                IFormatter reader = new BinaryFormatter ();

                return reader.Deserialize (ms);
            }

            // Side-effect, calling this function with a non-existent path returns null.
            return null;
        }

        public void SaveLicenceData(string userName, string userAddress, CMILicense licence, string version)
        {

            bool isDefault = true;

            // Only a non-empty user name together with a licence whose LicenceString is non-empty
            // counts as a real licence; every other case stores blanks.
            if (string.IsNullOrEmpty (userName))
                isDefault = true;
            else if (null == licence)
                isDefault = true;
            else if (string.IsNullOrEmpty (licence.LicenceString))
                isDefault = true;
            else {
                    isDefault = false;
            }

            string enc = string.Empty;

            if (isDefault) {
                userName = "";
                userAddress = "";
                enc = "";
                // Reset clears the licence fields and saves once. The assignments below then store
                // blanks and the passed version, and Save runs a second time.
                this.Reset ();
            } else {
                // Stores the licence's encrypted form, not its plain LicenceString.
                enc = licence.EncryptLicence;
            }

            // Save off the user name and address
            this.LicenceName = userName;
            this.LicenceAddress = userAddress;
            this.LicenceEncrypted = enc;
            this.LastProgramVersion = version;
            // Writes both blobs, including UserPreferences.
            this.Save ();
        }
    }
}
