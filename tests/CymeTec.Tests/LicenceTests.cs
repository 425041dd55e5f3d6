/*
 * Checks that both licence classes, CMXLicense and CMLicense, refuse malformed or mismatched codes
 * with the same error texts, and that their encrypted form works in both directions. RefusedCodes
 * feeds one theory that runs every row through both classes. The two facts then look at what a
 * refused code still reports, and at EncryptLicence being set and read in each class.
 */
using System.Collections.Generic;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    /// <summary>
    /// Every code here is one the check refuses.
    /// </summary>
    public class LicenceTests
    {
        // Product CM, platform W, version K (10); the remaining characters do not make a valid code.
        private const string Code = "CMWKABCDEFGHJKLMNPQR";
        private const string Detail = "Sorry, you have entered an invalid licence code. Please check that you have entered a valid licence number and try again.";

        /// <summary>
        /// Each row gives code, product, platform and version. Apart from the empty code, each row
        /// changes one thing from Code: its length, one character, its first two characters, or the
        /// product, platform or version asked for.
        /// </summary>
        public static IEnumerable<object[]> RefusedCodes()
        {
            yield return new object[] { Code, ProductCode.ZalsaTor, PlatformType.Win, 10 };
            yield return new object[] { "CMWKABCDEFGHJKLMNPQ", ProductCode.ZalsaTor, PlatformType.Win, 10 };
            yield return new object[] { Code + "S", ProductCode.ZalsaTor, PlatformType.Win, 10 };
            yield return new object[] { "CMWKABCDEFGHJKLMNPQI", ProductCode.ZalsaTor, PlatformType.Win, 10 };
            yield return new object[] { "CMWK0BCDEFGHJKLMNPQR", ProductCode.ZalsaTor, PlatformType.Win, 10 };
            yield return new object[] { Code, ProductCode.ZalsaTorPro, PlatformType.Win, 10 };
            yield return new object[] { "XXWKABCDEFGHJKLMNPQR", ProductCode.ZalsaTor, PlatformType.Win, 10 };
            yield return new object[] { Code, ProductCode.ZalsaTor, PlatformType.Mac, 10 };
            yield return new object[] { Code, ProductCode.ZalsaTor, PlatformType.Win, 9 };
            yield return new object[] { "", ProductCode.ZalsaTor, PlatformType.Win, 10 };
        }

        [Theory]
        [MemberData(nameof(RefusedCodes))]
        public void BothChecksRefuseBadCodes(string code, ProductCode product, PlatformType platform, int version)
        {
            // Both classes get the same arguments, so a difference in either class's error or
            // detail text fails the same row.
            foreach (AuthenticateResult result in new[]
            {
                new CMXLicense(code).Authenticate(product, platform, version, null),
                new CMLicense(code).Authenticate(product, platform, version, null)
            })
            {
                Assert.False(result.Valid);
                Assert.Equal("Invalid licence code", result.Error);
                Assert.Equal(Detail, result.DetailError);
            }
        }

        [Fact]
        public void ARefusedProCodeStillReadsAsPro()
        {
            // This code differs from Code only in its second character. After the refusal,
            // IsProVersion is still expected to be true while SerialNumber reads -1.
            CMXLicense pro = new CMXLicense("CPWKABCDEFGHJKLMNPQR");
            Assert.False(pro.Authenticate(ProductCode.ZalsaTor, PlatformType.Win, 10, null).Valid);
            Assert.True(pro.IsProVersion);
            Assert.Equal(-1, pro.SerialNumber);
        }

        [Fact]
        public void EncryptedCodeGivesTheCodeBack()
        {
            // This input is lowercase with dashes, yet the LicenceString read back later equals
            // Code, so case and dashes are dropped before encrypting.
            CMXLicense x = new CMXLicense("cmwk-abcd-efgh-jklm-npqr");
            string encrypted = x.EncryptLicence;
            Assert.Equal(20, encrypted.Length);
            Assert.NotEqual(Code, encrypted.ToUpper());
            CMXLicense xBack = new CMXLicense("") { EncryptLicence = encrypted };
            Assert.Equal(Code, xBack.LicenceString);

            CMLicense c = new CMLicense(Code);
            // Both classes are expected to encrypt the same code to the same 20 characters.
            Assert.Equal(encrypted, c.EncryptLicence);
            CMLicense cBack = new CMLicense("") { EncryptLicence = c.EncryptLicence };
            Assert.Equal(Code, cBack.LicenceString);

            // A 4-character code gives no encrypted form. A short encrypted string, or a
            // 20-character one that no code encrypts to, gives no LicenceString and fails the
            // check.
            Assert.Null(new CMXLicense("CMWK").EncryptLicence);
            Assert.Null(new CMXLicense("") { EncryptLicence = "short" }.LicenceString);
            Assert.Null(new CMLicense("") { EncryptLicence = "ABCDEFGHIJKLMNOPQRST" }.LicenceString);
            Assert.False(new CMLicense("") { EncryptLicence = "short" }.Authenticate(ProductCode.ZalsaTor, PlatformType.Win, 10, null).Valid);
        }
    }
}
