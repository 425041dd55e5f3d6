/*
 * Declares settable preferences for update checks, the last program version, a list of integer
 * entries and the licence name, address and encrypted text.
 */
namespace CymeTec
{
    using System;
    using System.Collections.Generic;

    public interface IPreferences
    {
        bool CheckForUpdates { get; set; }

        DateTime LastUpdateCheck { get; set; }

        UInt32 LastUpdate { get; set; }

        UInt32 LastUpgrade { get; set; }

        List<int> BlackList { get; set; }

        string LastProgramVersion { get; set; }

        string LicenceName { get; set; }

        string LicenceAddress { get; set; }

        string LicenceEncrypted { get; set; }
    }
}
