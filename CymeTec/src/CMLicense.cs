/*
 * Parses and checks a 20-character product licence code, then reports the terms it carries. A
 * CMLicense is built from a plain code, or the code is set through EncryptLicence, which maps it
 * through a substitution table in both directions. Authenticate must run before the descriptive
 * members mean anything. It calls IsValid, which decodes fixed character positions with the
 * base-24 helpers BaseNToNum and NumToBaseN, cross-checks them and stores the type, expiry, serial
 * number and user limit in fields. It then applies install-mode, expiry and blacklist rules. The
 * blacklist is a static list shared by every instance, and it only grows.
 */
using System;
using System.Collections.Generic;

namespace CymeTec
{
    public class CMLicense : CMILicense
    {
        /// <summary>
        /// Filled in by IsValid as it parses the code. Until then they keep the defaults set by
        /// ClearLicensing.
        /// </summary>
        LicenceType LicenceType;
        int ExpiryMonth;
        int ExpiryYear;
        public string LicenceString { get; private set; }

        /// <summary>
        /// The getter re-encodes the current plain code. The setter decodes and replaces it. An
        /// encoded value that DecryptLicenceString rejects makes LicenceString null, which IsValid
        /// then treats as an invalid code.
        /// </summary>
        public string EncryptLicence
        {
            get
            {
                return EncryptLicenceString(LicenceString);
            }
            set
            {
                LicenceString = DecryptLicenceString(value);
            }
        }

        /// <summary>
        /// SerialNumber is -1 until IsValid decodes it. Like UserLimit and IsProVersion, it is set
        /// partway through IsValid, so it may already hold a value when a later check fails.
        /// </summary>
        public int SerialNumber { get; private set; }
        public int UserLimit { get; private set; }
        public bool IsProVersion { get; private set; }

        public bool IsStudentVersion
        {
            get
            {
                return LicenceType == LicenceType.Student;
            }
        }

        /// <summary>
        /// True for the PG, Dept and Campus education kinds only. Student and Classroom licences
        /// count as neither education nor standard here.
        /// </summary>
        public bool IsEducationVersion
        {
            get
            {
                return LicenceType == LicenceType.EducationPG || LicenceType == LicenceType.EducationDept || LicenceType == LicenceType.EducationCampus;
            }
        }

        /// <summary>
        /// Product and Platform are written only when IsValid succeeds. LicenceExpires is set
        /// during parsing.
        /// </summary>
        private PlatformType Platform;
        private bool LicenceExpires;
        private ProductCode Product;

        /// <summary>
        /// These single characters identify the licence type at position 4 of the code. Position 9
        /// must hold the character one code point after it.
        /// </summary>
        private const char LicenceCharNone = 'X';
        private const char LicenceCharEducationPG = 'E';
        private const char LicenceCharStandardPG = 'S';
        private const char LicenceCharStudent = 'U';
        private const char LicenceCharClassroom = 'L';
        private const char LicenceCharEducationDept = 'D';
        private const char LicenceCharEducationCampus = 'C';
        private const char LicenceCharStandardDept = 'T';
        private const char LicenceCharStandardCampus = 'R';

        /// <summary>
        /// Per-product, per-platform, per-version seed values that SeedBaseForProduct picks from.
        /// IsValid adds the chosen seed to the serial number to produce the check digits at
        /// positions 12 and 18.
        /// </summary>
        private const int kCMMac10BaseNum = 1473;
        private const int kCMWin10BaseNum = 1448;
        private const int kCPMac10BaseNum = 1511;
        private const int kCPWin10BaseNum = 1496;
        private const int CMMac9BaseNum = 1352;
        private const int CMMac8BaseNum = 1284;
        private const int CMWin9BaseNum = 1348;
        private const int CMWin2BaseNum = 1123;
        private const int CDMac5BaseNum = 1326;
        private const int CDWin1BaseNum = 1347;
        private const int CDMac6BaseNum = 1546;
        private const int CDWin6BaseNum = 1428;
        private const int SCMac1BaseNum = 1066;
        private const int SCWin1BaseNum = 1182;
        private const int SCMac2BaseNum = 1441;
        private const int SCWin2BaseNum = 1350;

        /// <summary>
        /// Serial number limits. Only the Windows maximums are entered into MaxSerialNumbers.
        /// </summary>
        private const int CMMacMinSerialNum = 3200;
        private const int CMMacMaxSerialNum = 4000;
        private const int CMWinMinSerialNum = 4200;
        private const int CMWinMaxSerialNum = 5000;
        private const int CDMacMaxSerialNum = 2000;
        private const int CDWinMaxSerialNum = 2000;
        private const int SCMacMaxSerialNum = 1000;
        private const int SCWinMaxSerialNum = 1500;

        /// <summary>
        /// Maps product, then platform, to an exclusive upper bound on the serial number decoded by
        /// IsValid.
        /// </summary>
        private static Dictionary<ProductCode, Dictionary<PlatformType, int>> MaxSerialNumbers;

        /// <summary>
        /// Static, so numbers added through InitBlackList or Authenticate stay in force for every
        /// instance for the life of the process.
        /// </summary>
        private static List<int> Blacklist
        {
            get;
            set;
        }

        static CMLicense()
        {
            MaxSerialNumbers = new Dictionary<ProductCode, Dictionary<PlatformType, int>>();
            MaxSerialNumbers[ProductCode.ZalsaTor] = new Dictionary<PlatformType, int> { {PlatformType.Win, CMWinMaxSerialNum } };
            MaxSerialNumbers[ProductCode.CrystalDiffract] = new Dictionary<PlatformType, int> { { PlatformType.Win, CDWinMaxSerialNum } };
            MaxSerialNumbers[ProductCode.SingleCrystal] = new Dictionary<PlatformType, int> { { PlatformType.Win, SCWinMaxSerialNum } };

            Blacklist = new List<int>();
        }

        /// <summary>
        /// EncryptLicenceString replaces a digit of value v with the character at index v of this
        /// table, and DecryptLicenceString reverses that by position. Since digit values run from 0
        /// to 23, encryption only ever emits the first 24 characters.
        /// </summary>
        const string EncryptCodeChars = "fz4s1pi9ghylcdv2tq0jmwk5ux6rna7b3e8o";
        /// <summary>
        /// The number of real digit characters in the digit table used by BaseNToNum and
        /// NumToBaseN. NumToBaseN also uses it as the largest base it accepts.
        /// </summary>
        const int EncodingBase = 24;

        /// <summary>
        /// Only resets state and stores the raw code. No parsing or checking happens until
        /// Authenticate.
        /// </summary>
        public CMLicense(string licence)
        {
            ClearLicensing();
            LicenceString = licence;
        }

        /// <summary>
        /// The rules run in a fixed order and the first one that fails returns: code validity, the
        /// single-user rule for per-machine installs, expiry, then the blacklist. Because IsValid
        /// fills the fields that the later rules read, it must come first.
        /// </summary>
        public AuthenticateResult Authenticate(ProductCode product, PlatformType platform, int version, IEnumerable<int> blackList)
        {
            if (!IsValid(product, platform, version))
            {
                return new AuthenticateResult()
                {
                    Valid = false,
                    Error = "Invalid licence code",
                    DetailError = "Sorry, you have entered an invalid licence code. " +
                                    "Please check that you have entered a valid licence number and try again."
                };
            }

            // Personal/group, student and classroom licences are refused when the installation is
            // per machine. Department and campus licences pass this step.
            if ((LicenceType == LicenceType.EducationPG || (LicenceType == LicenceType.StandardPG) || (LicenceType == LicenceType.Student) || (LicenceType == LicenceType.Classroom)))
            {
                if (RegistryHelper.IsPerMachineInstallation())
                {
                    return new AuthenticateResult()
                    {
                        Valid = false,
                        Error = "Invalid licence code",
                        DetailError = "Sorry, your licence code is only valid for a single user installation. " +
                                        "Please contact ZalsaTor Software Ltd for assistance.",
                    };
                }
            }

            // The message shows the first day of the month after the expiry month, which is the
            // moment HasExpired compares against.
            if (LicenceExpires && HasExpired())
            {
                return new AuthenticateResult()
                {
                    Valid = false,
                    Error = "This program has expired",
                    DetailError = string.Format("This licence expired on {0}. " +
                                                "Please contact ZalsaTor Software Ltd (sales@zalsator.example) to obtain a new licence.", StringGregorianDate(LicenceExpiryDateGregorian())),
                };
            }

            // Merges the caller's numbers into the shared static list, so they also apply to later
            // calls and other instances. Adding the same number again is harmless for the Contains
            // check.
            if (blackList != null)
            {
                Blacklist.AddRange(blackList);
            }

            if (IsSerialNumberBlacklisted(SerialNumber))
            {
                return new AuthenticateResult()
                {
                    Valid = false,
                    Error = "Invalid licence code",
                    DetailError = "Sorry, your licence code is invalid. Please contact ZalsaTor Software Ltd for assistance.",
                };
            }

            return new AuthenticateResult()
            {
                Valid = true
            };
        }

        /// <summary>
        /// Builds a text summary from the type and user limit, then adds the expiry if there is
        /// one. For example, StandardPG with UserLimit 5, ExpiryMonth 11 and ExpiryYear 9 gives
        /// "5-User Group Licence (Standard). Expires: Nov 09". An unrecognised type gives an empty
        /// base string.
        /// </summary>
        public string LicenceLimitString()
        {
            string result = "";

            switch (LicenceType)
            {
                case LicenceType.EducationPG:
                    if (UserLimit > 1)
                    {
                        result = String.Format("{0}-User Group Licence (Education)", UserLimit);
                    }
                    else
                    {
                        result = "Personal Licence (Education)";
                    }

                    break;

                case LicenceType.StandardPG:
                    if (UserLimit > 1)
                    {
                        result = String.Format("{0}-User Group Licence (Standard)", UserLimit);
                    }
                    else
                    {
                        result = "Personal Licence (Standard)";
                    }

                    break;

                case LicenceType.Student:
                    result = "Personal Licence (Student)";
                    break;
                case LicenceType.Classroom:
                    result = String.Format("Classroom Licence (max {0} seats)", UserLimit);
                    break;
                case LicenceType.EducationDept:
                    result = "Department Licence (Education)";
                    break;
                case LicenceType.StandardDept:
                    result = "Department Licence (Standard)";
                    break;
                case LicenceType.EducationCampus:
                    result = "Campus Licence (Education)";
                    break;
                case LicenceType.StandardCampus:
                    result = "Campus Licence (Standard)";
                    break;
            }

            if (LicenceExpires)
            {
                // ExpiryMonth is used as a 1-based index into this array, so it must lie between 1
                // and 12 here. The year is printed as at least two digits.
                string[] monthNames = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                result += String.Format(". Expires: {0} {1}", monthNames[ExpiryMonth-1], String.Format("{0:D2}", ExpiryYear));
            }

            return result;
        }

        /// <summary>
        /// Returns the usage restriction matching the licence type. Group wording is chosen when
        /// UserLimit is above 1, and None or unrecognised types give an empty string.
        /// </summary>
        public string LicenceWarningString()
        {
            string result = "";

            switch (LicenceType)
            {
                case LicenceType.EducationPG:
                case LicenceType.StandardPG:
                    if (UserLimit > 1)
                    {
                        result = "For use by members of the licensed group only";
                    }
                    else
                    {
                        result = "Shared/group use of this licence is prohibited";
                    }
                    break;

                case LicenceType.Student:
                    result = "Shared/group use of this licence is prohibited";
                    break;
                case LicenceType.Classroom:
                    result = "Not to be used outside the licensed classroom";
                    break;
                case LicenceType.EducationDept:
                case LicenceType.StandardDept:
                    result = "For use only by members of the licensed department";
                    break;
                case LicenceType.EducationCampus:
                case LicenceType.StandardCampus:
                    result = "For use at the licensed site only";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Appends to the shared static list. List.AddRange throws ArgumentNullException when given
        /// null.
        /// </summary>
        public static void InitBlackList(IEnumerable<int> blackList)
        {
            Blacklist.AddRange(blackList);
        }

        /// <summary>
        /// Returns the seed for a recognised product, platform and version, and 0 for any other
        /// combination, which IsValid treats as a rejection. Every platform other than Mac takes
        /// the Windows branch.
        /// </summary>
        private int SeedBaseForProduct(ProductCode theProduct, PlatformType thePlatform, int theVersion)
        {
            int result = 0;

            switch (theProduct)
            {
                case ProductCode.ZalsaTor:
                    if (thePlatform == PlatformType.Mac)
                    {
                        if (theVersion == 10)
                        {
                            result = kCMMac10BaseNum;
                        }
                        else if (theVersion == 8)
                        {
                            result = CMMac8BaseNum;
                        }
                        else if (theVersion == 9)
                        {
                            result = CMMac9BaseNum;
                        }
                    }
                    else
                    {
                        if (theVersion == 10)
                        {
                            result = kCMWin10BaseNum;
                        }
                        else if (theVersion == 2)
                        {
                            result = CMWin2BaseNum;
                        }
                        else if (theVersion == 9)
                        {
                            result = CMWin9BaseNum;
                        }
                    }
                    break;
                case ProductCode.ZalsaTorPro:
                    if (thePlatform == PlatformType.Mac)
                    {
                        if (theVersion == 10)
                        {
                            result = kCPMac10BaseNum;
                        }
                    }
                    else
                    {
                        if (theVersion == 10)
                        {
                            result = kCPWin10BaseNum;
                        }
                    }
                    break;
                case ProductCode.CrystalDiffract:
                    if (thePlatform == PlatformType.Mac)
                    {
                        if (theVersion == 6)
                        {
                            result = CDMac6BaseNum;
                        }
                        else if (theVersion == 5)
                        {
                            result = CDMac5BaseNum;
                        }
                    }
                    else
                    {
                        if (theVersion == 6)
                        {
                            result = CDWin6BaseNum;
                        }
                        else if (theVersion == 1)
                        {
                            result = CDWin1BaseNum;
                        }
                    }
                    break;
                case ProductCode.SingleCrystal:
                    if (thePlatform == PlatformType.Mac)
                    {
                        if (theVersion == 2)
                        {
                            result = SCMac2BaseNum;
                        }
                    }
                    else
                    {
                        if (theVersion == 2)
                        {
                            result = SCWin2BaseNum;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Decodes the code position by position and returns false at the first mismatch. Each
        /// field has a companion check digit or checksum elsewhere in the code. Fields decoded
        /// before a failure keep their new values.
        /// </summary>
        private bool IsValid(ProductCode product, PlatformType platform, int version)
        {
            if (String.IsNullOrEmpty(LicenceString))
            {
                return false;
            }

            var licenceString = LicenceString;
            char[] codeString = new char[32];

            string theString;
            int i, iNum, bNum, licCode;
            ProductCode theProduct;
            PlatformType thePlatform;

            int licVersion = 0;

            // Only case and surrounding whitespace are normalised. Separators such as dashes are
            // not removed, so the trimmed text must be exactly the 20 code characters.
            theString = licenceString.ToUpper().Trim();
            int csLength = theString.Length;
            if (csLength != 20)
            {
                return false;
            }
            else
            {
                // Every character must be one of the first 24 digit characters. This means a '+'
                // is rejected here even though NumToBaseN can produce one.
                for (i = 0; i < csLength; i++)
                {
                    if (!BaseNToNum(theString.Substring(i, 1), EncodingBase, 1, out iNum))
                    {
                        return false;
                    }
                }
                // Parse decoded string to obtain license properties and check for a 'bad license'
                if ((theString[0] == 'C') && (theString[1] == 'M'))
                {
                    theProduct = ProductCode.ZalsaTor;
                }
                else if ((theString[0] == 'C') && (theString[1] == 'P'))
                {
                    theProduct = ProductCode.ZalsaTorPro;
                    IsProVersion = true;
                }
                else if ((theString[0] == 'C') && (theString[1] == 'D'))
                {
                    theProduct = ProductCode.CrystalDiffract;
                }
                else if ((theString[0] == 'S') && (theString[1] == 'C'))
                {
                    theProduct = ProductCode.SingleCrystal;
                }
                else
                {
                    theProduct = ProductCode.None;
                }

                // A Pro code is also accepted when the caller asks for ZalsaTor. Any other product
                // mismatch fails.
                if (theProduct != product)
                {
                    if (!(product == ProductCode.ZalsaTor && theProduct == ProductCode.ZalsaTorPro))
                    {
                        return false;
                    }
                }

                if (theString[2] == 'M')
                {
                    thePlatform = PlatformType.Mac;
                }
                else if (theString[2] == 'W')
                {
                    thePlatform = PlatformType.Win;
                }
                else
                {
                    thePlatform = PlatformType.None;
                }
                if (thePlatform != platform)
                {
                    return false;
                }

                bool versionError = true;
                // Position 3 stores the version minus one. For example, digit value 9 means
                // version 10.
                if (BaseNToNum(theString.Substring(3, 1), EncodingBase, 1, out i))
                {
                    licVersion = i + 1;
                    if (licVersion == version)
                    {
                        versionError = false;
                    }
                }
                if (versionError)
                {
                    return false;
                }

                bool expiryError = true;
                // Position 10 holds the expiry month and position 5 the year, each a single digit
                // from 0 to 23. When both are at or below the limits below, the licence is treated
                // as never expiring.
                if (BaseNToNum(theString.Substring(10, 1), EncodingBase, 1, out ExpiryMonth))
                {
                    if (BaseNToNum(theString.Substring(5, 1), EncodingBase, 1, out ExpiryYear))
                    {
                        if ((ExpiryMonth <= 10) && (ExpiryYear <= 7))
                        {
                            LicenceExpires = false;
                        }
                        else
                        {
                            LicenceExpires = true;
                        }

                        if (BaseNToNum(theString.Substring(16, 1), EncodingBase, 1, out bNum))
                        {
                            // temp is the year modulo 10. The check digit at position 16 must
                            // equal month plus temp. For example, month 3 with year 9 needs digit
                            // 12, and month 3 with year 12 needs 3 + 2 = 5.
                            int temp = ExpiryYear - 10 * (ExpiryYear / 10);
                            if (bNum == (ExpiryMonth + temp))
                            {
                                expiryError = false;
                            }
                        }
                    }
                }
                if (expiryError)
                {
                    return false;
                }

                // The serial number is read as a three-digit base-24 number from positions 11, 17
                // and 7, most significant first: d11 × 576 + d17 × 24 + d7.
                codeString[0] = theString[11];
                codeString[1] = theString[17];
                codeString[2] = theString[7];

                bool serialError = true;
                if (BaseNToNum(new string(codeString), EncodingBase, 3, out i))
                {
                    SerialNumber = i;

                    // The serial must be strictly below the maximum listed for this product and
                    // platform in MaxSerialNumbers.
                    if (SerialNumber < MaxSerialNumbers[theProduct][thePlatform])
                    {
                        bNum = SeedBaseForProduct(theProduct, thePlatform, licVersion);
                        if (bNum == 0)
                        {
                            return false;
                        }

                        // The seed plus the serial is re-encoded as three digits, and the middle
                        // and last digits must match positions 12 and 18. For example, seed 1448
                        // plus serial 100 gives 1548 = 2 × 576 + 16 × 24 + 12, so position 12 must
                        // hold digit 16 and position 18 digit 12.
                        NumToBaseN(bNum + SerialNumber, EncodingBase, 3, ref codeString);
                        if ((codeString[1] == theString[12]) && (codeString[2] == theString[18]))
                        {
                            serialError = false;
                        }
                    }
                }
                if (serialError)
                {
                    return false;
                }

                // The user limit is two digits, from position 19 (high) and position 8 (low).
                // codeString[2] still holds an earlier digit, but only the first two characters
                // are read.
                codeString[0] = theString[19];
                codeString[1] = theString[8];

                bool userLimitError = true;
                if (BaseNToNum(new string(codeString), EncodingBase, 2, out bNum))
                {
                    UserLimit = bNum;
                    // The user limit plus 5 is re-encoded, and its low digit must match position
                    // 15. For example, a limit of 10 gives 15 = 0 × 24 + 15, so position 15 must
                    // hold digit 15. Only limits of 0, 1, 5 or 10 are then accepted.
                    NumToBaseN(UserLimit + 5, EncodingBase, 2, ref codeString);
                    if (codeString[1] == theString[15])
                    {
                        if ((UserLimit == 0) || (UserLimit == 1) || (UserLimit == 5) || (UserLimit == 10))
                        {
                            userLimitError = false;
                        }
                    }
                }
                if (userLimitError)
                {
                    return false;
                }

                switch (theString[4])
                {
                    case LicenceCharEducationPG:
                        LicenceType = LicenceType.EducationPG;
                        break;

                    case LicenceCharStandardPG:
                        LicenceType = LicenceType.StandardPG;
                        break;

                    case LicenceCharStudent:
                        LicenceType = LicenceType.Student;
                        break;

                    case LicenceCharClassroom:
                        LicenceType = LicenceType.Classroom;
                        break;

                    case LicenceCharEducationDept:
                        LicenceType = LicenceType.EducationDept;
                        break;

                    case LicenceCharEducationCampus:
                        LicenceType = LicenceType.EducationCampus;
                        break;

                    case LicenceCharStandardDept:
                        LicenceType = LicenceType.StandardDept;
                        break;

                    case LicenceCharStandardCampus:
                        LicenceType = LicenceType.StandardCampus;
                        break;

                    default:
                        return false;
                }

                // The type must agree with the user limit. A student licence needs exactly 1 user
                // and must not be a Pro code, while department and campus licences need 0.
                switch (LicenceType)
                {
                    case LicenceType.Student:
                        if (UserLimit != 1)
                        {
                            return false;
                        }
                        if (IsProVersion)
                        {
                            return false;
                        }
                        break;

                    case LicenceType.EducationDept:
                    case LicenceType.EducationCampus:
                    case LicenceType.StandardCampus:
                    case LicenceType.StandardDept:
                        if (UserLimit != 0)
                        {
                            return false;
                        }
                        break;

                    default:
                        break;
                }

                // The char-plus-int comparison is done on code points, so position 9 must be the
                // character immediately after the one at position 4.
                if (theString[9] != theString[4] + 1)
                {
                    return false;
                }

                // The final checksum adds the enum values and every decoded field, then re-encodes
                // the sum as three digits that must match positions 13, 6 and 14 in that order.
                // platform already equals the decoded platform at this point.
                licCode = (int)theProduct + (int)platform + licVersion + UserLimit + (int)LicenceType + ExpiryMonth + ExpiryYear + SerialNumber;
                NumToBaseN(licCode, EncodingBase, 3, ref codeString);
                if ((codeString[0] != theString[13]) || (codeString[1] != theString[6]) || (codeString[2] != theString[14]))
                {
                    return false;
                }
            }

            // Recorded only once every check has passed.
            Product = product;
            Platform = platform;
            return true;
        }

        /// <summary>
        /// Sets every parsed field back to its "nothing decoded" value. SerialNumber becomes -1,
        /// which a valid three-digit decode can never produce.
        /// </summary>
        private void ClearLicensing()
        {
            LicenceString = "";
            UserLimit = 0;
            LicenceType = LicenceType.None;
            ExpiryMonth = 0;
            ExpiryYear = 0;
            SerialNumber = -1;
            Platform = PlatformType.Win;
            LicenceExpires = false;
            Product = ProductCode.None;
            IsProVersion = false;
        }

        /// <summary>
        /// A licence expires at the first instant of the month after its expiry month, compared
        /// with the current UTC time. Licences that do not expire never report expiry.
        /// </summary>
        private bool HasExpired()
        {
            bool result = false;
            if (LicenceExpires)
            {
                if (DateTime.UtcNow > LicenceExpiryDateGregorian())
                {
                    result = true;
                }
            }
            return result;
        }

        private bool IsSerialNumberBlacklisted(int theNumber)
        {
            return Blacklist.Contains(theNumber);
        }

        /// <summary>
        /// The year digit is added to 2000 and the month is used as is, so ExpiryMonth must be
        /// between 1 and 12 or the DateTime constructor throws. A month of 12 rolls over into
        /// January of the following year.
        /// </summary>
        private DateTime LicenceExpiryDateGregorian()
        {
            DateTime date = new DateTime(2000 + ExpiryYear, ExpiryMonth, 1);
            return date.AddMonths(1);
        }

        /// <summary>
        /// Five M characters give the full month name in the current culture. For example, a date
        /// in the twelfth month with day 1 prints as "1 December " followed by the four-digit year.
        /// </summary>
        private string StringGregorianDate(DateTime gregorianDate)
        {
            return gregorianDate.ToString("d MMMMM yyyy");
        }

        /// <summary>
        /// Skips dashes, reads each remaining character as a base-24 digit and replaces it with the
        /// table character at that digit's index. Returns null unless exactly 20 characters were
        /// produced.
        /// </summary>
        private string EncryptLicenceString(string aString)
        {
            char[] result = new char[20];
            int val, strLength, j;

            aString = aString.ToUpper().Trim();
            strLength = aString.Length;
            j = 0;
            for (var i = 0; i < strLength; i++)
            {
                if (aString[i] != '-')
                {
                    BaseNToNum(aString[i].ToString(), EncodingBase, 1, out val);
                    result[j++] = EncryptCodeChars[val];
                }
            }
            if (j == 20)
            {
                return new string(result);
            }
            return null;
        }

        /// <summary>
        /// Each character's position in the table becomes a digit value, which is written back as a
        /// base-24 digit character. Returns null if the length is not 20 or a character is not in
        /// the table.
        /// </summary>
        private string DecryptLicenceString(string encryptedString)
        {
            char[] result = new char[20];
            int i, j;
            bool found;

            var theString = encryptedString;
            if (theString.Length != 20)
            {
                return null;
            }

            int srcLength = EncryptCodeChars.Length;
            j = 0;
            for (var k = 0; k < 20; k++)
            {
                found = false;
                i = 0;
                while ((i < srcLength) && (!found))
                {
                    if (theString[k] == EncryptCodeChars[i])
                    {
                        found = true;
                    }
                    else
                    {
                        i++;
                    }
                }

                if (!found)
                {
                    return null;
                }

                // NumToBaseN writes into an array, so a one-element buffer carries the single
                // digit back into result.
                char[] ch = { result[j] };
                NumToBaseN(i, EncodingBase, 1, ref ch);
                result[j] = ch[0];
                j++;
            }
            return new string(result);
        }

        /// <summary>
        /// Reads the first numChars characters as a base-b number. The last character is least
        /// significant, with weights 1, b, b² and so on. For example, digit values 1 then 5 give 1
        /// × 24 + 5 = 29. Only the first b digit characters are searched, and an unknown character
        /// gives false with oNum 0.
        /// </summary>
        private bool BaseNToNum(string code, int b, int numChars, out int oNum)
        {
            int i;
            int j = 0;
            i = 1;
            for (var k = numChars - 1; k >= 0; k--)
            {
                var found = false;
                for (var l = 0; l < b; l++)
                {
                    if (code[k] == "ABCDEFGHJKLMNPQRSTUVWXYZ+++"[l])
                    {
                        j = j + l * i;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    oNum = 0;
                    return false;
                }
                i = i * b;
            }
            oNum = j;
            return true;
        }

        /// <summary>
        /// Writes num as exactly numChars base-b digits, most significant first, with leading zero
        /// digits as padding. If the number needs more digits than fit, every position is filled
        /// with '+', which never matches a character accepted by IsValid.
        /// </summary>
        private void NumToBaseN(int num, int b, int numChars, ref char[] code)
        {
            int numCharsNeeded = 0;
            // Counts up to the smallest power of b that is at least num, then steps back one. For
            // 1548 in base 24 this reaches 3, because 24³ = 13824, and ends at 2.
            while (num > Math.Pow(b, numCharsNeeded))
            {
                numCharsNeeded++;
            }
            if (numCharsNeeded > 0)
            {
                numCharsNeeded--;
            }

            if ((numCharsNeeded <= numChars) && (b <= EncodingBase))
            {
                int tnum = num;
                for (var i = (numChars - 1); i >= 0; i--)
                {
                    int n = (int)(tnum / Math.Pow(b, i));
                    tnum = tnum - (int)(n * Math.Pow(b, i));
                    code[numChars - 1 - i] = "ABCDEFGHJKLMNPQRSTUVWXYZ+++"[n];
                }
            }
            else
            {
                for (var i = 0; i < numChars; i++)
                {
                    code[i] = '+';
                }
            }
        }
    }
}
