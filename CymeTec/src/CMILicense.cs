/*
 * Exposes licence text as a settable encrypted string and a read-only string.
 */
namespace CymeTec
{
    public interface CMILicense
    {
        string EncryptLicence { get; set; }
        string LicenceString { get; }
    }
}
