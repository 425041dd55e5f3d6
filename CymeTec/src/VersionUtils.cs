/*
 * Converts program versions between text and a packed integer code: major*100000 + minor*10000 +
 * subrelease*1000 + a level offset (0 for d/p, 100 for a, 200 for b, 300 otherwise) + revision.
 * Minor, subrelease, level and revision round-trip only while each fits its digit slot.
 * GetVersionInteger, VersionStringToCode and VersionValuesToCode build codes, and
 * VersionCodeToValues splits one back into parts for VersionValuesToString to format.
 */
using System;
using System.Text.RegularExpressions;

namespace CymeTec {

  public static class VersionUtils {
    public static string GetStringCMVersion(Version version) {
      uint majorVers;
      uint minorVers;
      uint subRelease;
      char level;
      uint revision;

      VersionCodeToValues((uint)((version.Major * 100000) + (version.Minor * 10000) + (version.Build * 1000) + version.Revision), out majorVers, out minorVers, out subRelease, out level, out revision);

      return VersionValuesToString(majorVers, minorVers, subRelease, level, revision);
    }

    public static uint GetVersionInteger(string programVersion) {
      uint versionInt = 0;
      uint majorVersion;
      uint minorVersion;
      uint subReleaseVersion;
      uint revision = 0;
      char[] mjVerC = new char[2];
      char mnVerC;
      char sbVerC;
      char dstChar;
      char[] sbRlsC = new char[2];

      // A '.' at index 1 means a one-digit major, so every later field sits one position earlier
      // than with a two-digit major; characters past the end read as '\0'. For "10.4.2a12" the
      // else branch reads major 10, minor '4', subrelease '2', level 'a' and revision digits
      // '1','2'.
      if (programVersion[1] == '.') {
        mjVerC[0] = ' ';
        mjVerC[1] = programVersion[0];
        mnVerC = programVersion[2];
        sbVerC = programVersion.Length > 4 ? programVersion[4] : '\x000';
        dstChar = programVersion.Length > 5 ? programVersion[5] : '\x000';
        sbRlsC[0] = programVersion.Length > 6 ? programVersion[6] : '\x000';
        sbRlsC[1] = programVersion.Length > 7 ? programVersion[7] : '\x000';
      } else {
        mjVerC[0] = programVersion[0];
        mjVerC[1] = programVersion[1];
        mnVerC = programVersion[3];
        sbVerC = programVersion.Length > 5 ? programVersion[5] : '\x000';
        dstChar = programVersion.Length > 6 ? programVersion[6] : '\x000';
        sbRlsC[0] = programVersion.Length > 7 ? programVersion[7] : '\x000';
        sbRlsC[1] = programVersion.Length > 8 ? programVersion[8] : '\x000';
      }

      if (mjVerC[0] == ' ') {
        majorVersion = (uint)(mjVerC[1] - '0');
      } else {
        majorVersion = (uint)(10 * (mjVerC[0] - '0') + (mjVerC[1] - '0'));
      }

      minorVersion = (uint)(mnVerC - '0');
      subReleaseVersion = (uint)(sbVerC - '0');

      // A '-' in the level position leaves revision 0; a second revision character above space
      // makes it a two-digit number.
      if (dstChar != '-') {
        if (sbRlsC[1] > ' ') {
          revision = (uint)(10 * (sbRlsC[0] - '0') + (sbRlsC[1] - '0'));
        } else {
          revision = (uint)(sbRlsC[0] - '0');
        }
      }

      // (10*100 + 4*10 + 2)*1000 = 1042000 for the example; level 'a' then adds 100 + 12, giving
      // 1042112.
      versionInt = (majorVersion * 100 + minorVersion * 10 + subReleaseVersion) * 1000;

      switch (dstChar) {
        case 'D':
        case 'P':
        case 'd':
        case 'p':
          versionInt = versionInt + revision;
          break;

        case 'A':
        case 'a':
          versionInt = versionInt + 100 + revision;
          break;

        case 'B':
        case 'b':
          versionInt = versionInt + 200 + revision;
          break;

        // A release with a revision, as VersionStringToCode reads it: "3.2.1f5" gives 321305.
        case 'F':
        case 'f':
          versionInt = versionInt + 300 + revision;
          break;

        // Any other level character, including '\0' for a string without one, adds 300 and leaves
        // the revision out.
        default:
          versionInt = versionInt + 300;
          break;
      }

      return versionInt;
    }

    //============== Version Integer ===================================

    public static uint VersionValuesToCode(int majorVers, int minorVers, int subRelease, char level, int revision) {
      uint versCode = (uint)((majorVers * 100000) + (minorVers * 10000) + (subRelease * 1000));

      switch (level) {
        case 'a': case 'A':
          versCode += 100;
          break;

        case 'b': case 'B':
          versCode += 200;
          break;

        case 'd': case 'D':
        case 'p': case 'P':
          versCode += 0;
          break;

        default:
          versCode += 300;
          break;
      }

      versCode += (uint)revision;
      return versCode;
    }

    public static void VersionCodeToValues(uint version, out uint majorVers, out uint minorVers, out uint subRelease, out char level, out uint revision) {

      uint majVer, minVer, subRls;
      char lvl;

      majVer = version / 100000;
      minVer = (version / 10000) % 10;
      subRls = (version / 1000) % 10;

      uint levelDigit = (version / 100) % 10;

      revision = version % 100;

      // A level digit of 3 or more decodes as ' ', which VersionValuesToString treats as a
      // release; revision is the last two digits, so 321205 gives 3, 2, 1, 'b', 5.
      switch (levelDigit) {
        case 0: lvl = 'd'; break;
        case 1: lvl = 'a'; break;
        case 2: lvl = 'b'; break;
        case 3:
        default:
          lvl = ' '; break;
      }

      majorVers = majVer;
      minorVers = minVer;
      subRelease = subRls;
      level = lvl;
    }

    public static string VersionValuesToString(uint majorVers, uint minorVers, uint subRelease, char level, uint revision) {
      string versStr = null;
      // Release levels print with no letter when revision is 0 and as 'f' otherwise: 321300 prints
      // "3.2.1" and 321312 prints "3.2.1f12".
      if ('f' == level || 'F' == level || ' ' == level) {
        if (0 == revision) {
          level = ' ';
        } else {
          level = 'f';
        }
      }

      if (' ' == level) {
        versStr = string.Format("{0}.{1}.{2}", majorVers, minorVers, subRelease);
      } else {
        versStr = string.Format("{0}.{1}.{2}{3}{4}", majorVers, minorVers, subRelease, level, revision);
      }

      return versStr.ToLower();
    }

    public static bool VersionStringToCode(string versStr, out uint versInt) {
      bool success = false;
      // Patterns run most specific first and the first match wins; they are unanchored, so a match
      // may come from anywhere in the string. "3.2.1" fails the first pattern and matches the
      // second, leaving level '\0', which VersionValuesToCode counts as a release (+300).
      string[] regex = {@"(?<major>\d+)\.(?<minor>\d+)\.(?<subrelease>\d+)(?<level>[a-zA-Z])(?<revision>\d+)",
                        @"(?<major>\d+)\.(?<minor>\d+)\.(?<subrelease>\d+)",
                        @"(?<major>\d+)\.(?<minor>\d+)(?<level>[a-zA-Z])(?<revision>\d+)",
                        @"(?<major>\d+)\.(?<minor>\d+)"};

      int major = 0, minor = 0, subrel = 0;
      char level = '\0';
      int revision = 0;

      foreach (string r in regex) {
        // Groups absent from the matching pattern keep these defaults, for example subrelease 0
        // for "3.2a4".
        major = 0;
        minor = 0;
        subrel = 0;
        level = '\0';
        revision = 0;

        Regex versionRegex = new Regex(r);
        Match match = versionRegex.Match(versStr);
        if (match.Success) {
          GroupToValue(match.Groups["major"], ref major);
          GroupToValue(match.Groups["minor"], ref minor);
          GroupToValue(match.Groups["subrelease"], ref subrel);
          GroupToValue(match.Groups["level"], ref level);
          GroupToValue(match.Groups["revision"], ref revision);
          success = true;
          break;
        }
      }

      if (success) {
        versInt = VersionValuesToCode(major, minor, subrel, level, revision);
        return true;
      } else {
        versInt = 0;
        return false;
      }
    }

    /// <summary>
    /// Converts a string group to a value.
    /// </summary>
    private static bool GroupToValue<T>(Group group, ref T value) {
      if (group.Success) {
        // The target type comes from the current value's runtime type, which is why every caller's
        // variable is initialized first; a one-letter level group converts to char.
        value = (T)Convert.ChangeType(group.Value, value.GetType());
        return true;
      }
      return false;
    }

    public static void CanonicalVersionString(uint versCode, out string versStr) {
      uint majorVers;
      uint minorVers;
      uint subRelease;
      char level;
      uint revision;

      VersionCodeToValues(versCode, out majorVers, out minorVers, out subRelease, out level, out revision);

      versStr = VersionValuesToString(majorVers, minorVers, subRelease, level, revision);
    }
  }
}
