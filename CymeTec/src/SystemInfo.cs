/*
 * Reports host details: a short operating-system tag derived from the runtime's version number,
 * and graphics-adapter data queried from WMI's Win32_VideoController class. Both WMI methods run
 * the same query, walk every returned controller, and dispose the result collection and the
 * searcher before returning.
 */
using System;
using System.Management;

namespace CymeTec {

  /// <summary>
  /// Common system information classes.
  /// </summary>
  public static class SystemInfo {

    public static String OSInfo() {

      OperatingSystem os_info = System.Environment.OSVersion;
      // Stays "win" for non-NT platforms and for any NT version not matched below.
      string os_name = "win";

      if (os_info.Platform == PlatformID.Win32NT) {
        // Versions 5.1 and 5.2 both map to "winxp".
        if (os_info.Version.Major == 5) {
          if (1 == os_info.Version.Minor) {
            os_name = "winxp";
          }
          else if (2 == os_info.Version.Minor) {
            os_name = "winxp";
          }
        }
        else if (6 == os_info.Version.Major) {
          if (0 == os_info.Version.Minor) {
            os_name = "winvista";
          }
          else if (1 == os_info.Version.Minor) {
            os_name = "win7";
          }
          else if (2 == os_info.Version.Minor) {
            os_name = "win8";
          }
          else if (3 == os_info.Version.Minor) {
            os_name = "win8_1";
          }
        }
        else if (10 == os_info.Version.Major) {
          // Any minor version under major 10 maps to "win10".
          os_name = "win10";
        }
      }

      return os_name;
    }

    #region GraphicsCard

    public static string GraphicsCardInformation(bool extendedVersion = false) {
      var searcher = new ManagementObjectSearcher("select * from Win32_VideoController");
      var found = searcher.Get();
      String results = String.Empty;
      // Each controller adds one block of "Key  -  value" lines ended by a blank line; with no
      // controllers the result is an empty string.
      foreach (ManagementObject item in found) {
        results += "Name  -  " + item["Name"] + Environment.NewLine;
        if (extendedVersion) {
          results += "Caption  -  " + item["Caption"] + Environment.NewLine;
          results += "Description  -  " + item["Description"] + Environment.NewLine;
        }
        results += "DeviceID  -  " + item["DeviceID"] + Environment.NewLine;
        results += "AdapterRAM  -  " + item["AdapterRAM"] + Environment.NewLine;
        results += "DriverVersion  -  " + item["DriverVersion"] + Environment.NewLine;
        if (extendedVersion) {
          results += "DriverDate  -  " + item["DriverDate"] + Environment.NewLine;
        }
        results += "VideoProcessor  -  " + item["VideoProcessor"] + Environment.NewLine;
        results += Environment.NewLine;
      }
      found.Dispose();
      searcher.Dispose();
      return results;
    }

    public static uint MaxVRAMAvailable() {
      uint max_vram = 0;

      var search = new ManagementObjectSearcher("select * from Win32_VideoController");
      if (search != null) {
        var found = search.Get();
        foreach (ManagementObject result in found) {
          object amountOfbytes = result["AdapterRAM"];
          if (amountOfbytes != null) {
            // AdapterRAM is in bytes; integer division by 1,048,576 truncates to whole megabytes,
            // so 2,147,483,648 bytes gives 2048.
            uint mb = (UInt32)amountOfbytes / (1024 * 1024);
            max_vram = Math.Max(max_vram, mb);
          }
        }
        found.Dispose();
        search.Dispose();
      }

      // Returns the largest value across controllers, or 0 when none reports AdapterRAM.
      return max_vram;
    }

    #endregion

  } // class
}
