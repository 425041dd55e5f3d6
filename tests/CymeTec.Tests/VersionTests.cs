/*
 * Tests packing version strings into unsigned codes and back, and printing System.Version values
 * in the same form. The expected codes show the layout major × 100000 + minor × 10000 + sub × 1000
 * + stage × 100 + revision, with stage 0 for d, 1 for a, 2 for b and 3 for a release.
 */
using System;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class VersionTests
    {
        [Theory]
        [InlineData("3.2.1", 321300u, "3.2.1")]
        [InlineData("3.2.1a5", 321105u, "3.2.1a5")]
        [InlineData("3.2.1b12", 321212u, "3.2.1b12")]
        [InlineData("3.2.1d7", 321007u, "3.2.1d7")]
        [InlineData("3.2.1f5", 321305u, "3.2.1f5")]
        [InlineData("10.0.2b4", 1002204u, "10.0.2b4")]
        [InlineData("10.1.0", 1010300u, "10.1.0")]
        public void VersionStringsAndCodesRoundTrip(string version, uint code, string canonical)
        {
            // For example, 3.2.1b12 is 300000 + 20000 + 1000 + 2·100 + 12 = 321212. A plain
            // release takes stage 3 and revision 0, so 3.2.1 is 321300 and prints without a
            // suffix.
            Assert.Equal(code, VersionUtils.GetVersionInteger(version));
            Assert.True(VersionUtils.VersionStringToCode(version, out uint parsed));
            Assert.Equal(code, parsed);
            // The canonical text comes back through the out parameter, and the return value is not
            // checked.
            VersionUtils.CanonicalVersionString(code, out string text);
            Assert.Equal(canonical, text);
        }

        [Fact]
        public void CodesSplitIntoTheirParts()
        {
            VersionUtils.VersionCodeToValues(1002204u, out uint major, out uint minor, out uint sub, out char level, out uint revision);
            Assert.Equal(new uint[] { 10, 0, 2, 4 }, new[] { major, minor, sub, revision });
            Assert.Equal('b', level);

            // A release revision prints as 'f', a development 'p' comes back as 'd'.
            Assert.True(VersionUtils.VersionStringToCode("3.2.1f5", out uint fix));
            VersionUtils.CanonicalVersionString(fix, out string fixText);
            Assert.Equal("3.2.1f5", fixText);
            Assert.True(VersionUtils.VersionStringToCode("3.2.1p3", out uint pre));
            VersionUtils.CanonicalVersionString(pre, out string preText);
            Assert.Equal("3.2.1d3", preText);
            // A missing sub-version counts as 0 and a missing suffix as a release, so 4.5 is
            // 450300 and 3.2b1 is 320201.
            Assert.True(VersionUtils.VersionStringToCode("4.5", out uint shortCode));
            Assert.Equal(450300u, shortCode);
            Assert.True(VersionUtils.VersionStringToCode("3.2b1", out uint shortBeta));
            Assert.Equal(320201u, shortBeta);
            // Text with no version fails and sets the out code to 0.
            Assert.False(VersionUtils.VersionStringToCode("version", out uint none));
            Assert.Equal(0u, none);
            // A trailing "-7" leaves the code the same as plain 3.2.1.
            Assert.Equal(321300u, VersionUtils.GetVersionInteger("3.2.1-7"));
        }

        [Fact]
        public void AssemblyVersionsPrintAsProgramVersions()
        {
            // The fourth Version field is read as stage × 100 + revision: 204 prints b4, 101
            // prints a1, 9 prints d9, and 300 is a release with no suffix.
            Assert.Equal("3.2.1b4", VersionUtils.GetStringCMVersion(new Version(3, 2, 1, 204)));
            Assert.Equal("11.0.1", VersionUtils.GetStringCMVersion(new Version(11, 0, 1, 300)));
            Assert.Equal("2.0.0a1", VersionUtils.GetStringCMVersion(new Version(2, 0, 0, 101)));
            Assert.Equal("2.0.0d9", VersionUtils.GetStringCMVersion(new Version(2, 0, 0, 9)));
        }
    }
}
