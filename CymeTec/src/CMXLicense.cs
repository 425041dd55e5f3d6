/*
 * Validates a 20-character licence code against a product, platform and version, and reports the
 * outcome as an AuthenticateResult. Authenticate runs IsValid first, which decodes fixed character
 * positions as base-24 digits through BaseNToNum and NumToBaseN. As it goes, IsValid fills
 * SerialNumber, UserLimit, the licence type and the expiry fields that the later checks and the
 * display strings read. The per-machine installation rule, the expiry date and the blacklist are
 * checked after that. The serial ranges and the blacklist are static, so all instances share them,
 * and the blacklist only grows. EncryptLicence converts the code to and from a substituted form
 * using EncryptCodeChars.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;

namespace CymeTec
{
	/// <summary>
	/// CMXLicense handles application licence validation
	/// </summary>
	public class CMXLicense : CMILicense
	{
		public string LicenceString { get; private set; }
		private LicenceType LicenceType;
		private int ExpiryMonth;
		private int ExpiryYear;
		private PlatformType Platform;
		private bool LicenceExpires;
		private ProductCode Product;
		public string EncryptLicence
		{
			get { return EncryptLicenceString(LicenceString); }
			// An undecodable value sets LicenceString to null, which IsValid rejects. Reading
			// returns null unless the stored code holds exactly 20 characters besides dashes, so a
			// fresh instance gives null.
			set { LicenceString = DecryptLicenceString(value); }
		}

		public int SerialNumber { get; private set; }
		public int UserLimit { get; private set; }
		public bool IsProVersion { get; private set; }
		public bool IsStudentVersion { get { return LicenceType == LicenceType.Student; } }
		public bool IsEducationVersion { get { return LicenceType == LicenceType.EducationPG || LicenceType == LicenceType.EducationCampus; } }

		/// <summary>
		/// The character at position 4 of the code selects the licence type, and position 9 must
		/// hold the next character code after it.
		/// </summary>
		private const char LicenceCharNone = 'X';
		private const char LicenceCharEducationPG = 'E';
		private const char LicenceCharStandardPG = 'S';
		private const char LicenceCharStudent = 'U';
		private const char LicenceCharEducationCampus = 'C';
		private const char LicenceCharStandardCampus = 'R';
        /// <summary>
        /// Obsolete types are still listed in the IsValid switch, but only so that they are
        /// rejected.
        /// </summary>
        [System.Obsolete]
		private const char LicenceCharClassroom = 'L';
        [System.Obsolete]
        private const char LicenceCharEducationDept = 'D';
        [System.Obsolete]
        private const char LicenceCharStandardDept = 'T';

		// Base numbers used to check serial numbers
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
		/// Inclusive serial limits per product; only the Win values are loaded into the
		/// dictionaries by the static constructor.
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
		/// Only Win entries exist, so a Mac code, or ProductCode.None, that reaches the range
		/// lookup in IsValid throws KeyNotFoundException.
		/// </summary>
		private static Dictionary<ProductCode, Dictionary<PlatformType, int>> MaxSerialNumbers;
		private static Dictionary<ProductCode, Dictionary<PlatformType, int>> MinSerialNumbers;

		/// <summary>
		/// Substitution table for EncryptLicence: a character's base-24 value is its index here.
		/// </summary>
		private const string EncryptCodeChars = "fz4s1pi9ghylcdv2tq0jmwk5ux6rna7b3e8o";
		/// <summary>
		/// Only the first 24 characters of the digit alphabet count as valid digits; the trailing
		/// '+' entries serve only as encoder output.
		/// </summary>
		private const int EncodingBase = 24;

		/// <summary>
		/// Static and never cleared: Authenticate and InitBlackList both append to it, duplicates
		/// included, and every instance checks against the combined list.
		/// </summary>
		private static List<int> Blacklist { get; set; }

		static CMXLicense()
		{
			MaxSerialNumbers = new Dictionary<ProductCode, Dictionary<PlatformType, int>>();
			MaxSerialNumbers[ProductCode.ZalsaTor]    = new Dictionary<PlatformType, int>() { { PlatformType.Win, CMWinMaxSerialNum } };
			MaxSerialNumbers[ProductCode.ZalsaTorPro] = new Dictionary<PlatformType, int>() { { PlatformType.Win, CMWinMaxSerialNum } };
			MaxSerialNumbers[ProductCode.CrystalDiffract] = new Dictionary<PlatformType, int>() { { PlatformType.Win, CDWinMaxSerialNum } };
			MaxSerialNumbers[ProductCode.SingleCrystal]   = new Dictionary<PlatformType, int>() { { PlatformType.Win, SCWinMaxSerialNum } };

			MinSerialNumbers = new Dictionary<ProductCode, Dictionary<PlatformType, int>>();
			MinSerialNumbers[ProductCode.ZalsaTor]    = new Dictionary<PlatformType, int>() { { PlatformType.Win, CMWinMinSerialNum } };
			MinSerialNumbers[ProductCode.ZalsaTorPro] = new Dictionary<PlatformType, int>() { { PlatformType.Win, CMWinMinSerialNum } };
			MinSerialNumbers[ProductCode.CrystalDiffract] = new Dictionary<PlatformType, int>() { { PlatformType.Win, 0 } };
			MinSerialNumbers[ProductCode.SingleCrystal]   = new Dictionary<PlatformType, int>() { { PlatformType.Win, 0 } };

            Blacklist = new List<int>();
		}

		/// <summary>
		/// The code is only stored here; nothing is checked until Authenticate calls IsValid.
		/// </summary>
		public CMXLicense(string licence)
        {
            ClearLicensing();
            LicenceString = licence;
		}

        /// <summary>
        /// Authentication of a licence
        /// </summary>
        /// <param name="product">The product code to validate against</param>
        /// <param name="platform">The platform to validate against</param>
        /// <param name="version">The version number to validate against</param>
        /// <param name="blackList">Serial numbers of blacklisted numbers</param>
        /// <returns>AuthenticateReult</returns>
        public AuthenticateResult Authenticate(ProductCode product, PlatformType platform, int version, IEnumerable<int> blackList)
        {
            // IsValid must run first, because it sets LicenceType, LicenceExpires, the expiry
            // fields and SerialNumber, which every check below reads.
            if (!IsValid(product, platform, version))
            {
                return new AuthenticateResult()
                {
                    Valid = false,
                    Error = "Invalid licence code",
                    DetailError = "Sorry, you have entered an invalid licence code. Please check that you have entered a valid licence number and try again."
                };
            }

            // Single-user licence types are refused on a per-machine installation; campus types
            // skip this check.
            if (LicenceType == LicenceType.EducationPG ||
                LicenceType == LicenceType.StandardPG ||
                LicenceType == LicenceType.Student ||
                LicenceType == LicenceType.Classroom)
            {
                if (RegistryHelper.IsPerMachineInstallation())
                    return new AuthenticateResult()
                    {
                        Valid = false,
                        Error = "Invalid licence code",
                        DetailError = "Sorry, your licence code is only valid for a single user installation. Please contact Northwind Labs for assistance."
                    };
            }

            // LicenceExpires is false for codes whose month value is at most 10 and whose year
            // value is at most 7, so those codes never expire.
            if (LicenceExpires && HasExpired())
                return new AuthenticateResult()
                {
                    Valid = false,
                    Error = "This program has expired",
                    DetailError = string.Format("This licence expired on {0}. Please contact Northwind Labs (sales@northwind.example) to obtain a new licence.",
                        StringGregorianDate(LicenceExpiryDateGregorian()))
                };

            // Add blacklisted numbers
            if (blackList != null)
            {
                // Because the list is static, numbers passed here also apply to later Authenticate
                // calls on other instances.
                Blacklist.AddRange(blackList);
            }

            if (IsSerialNumberBlacklisted(SerialNumber))
            {
                return new AuthenticateResult() { Valid = false, Error = "Invalid licence code", DetailError = "Sorry, your licence code is invalid. Please contact Northwind Labs for assistance." };
            }

            return new AuthenticateResult() { Valid = true };
		}
		
		public string LicenceLimitString()
		{
			string theString = "";

			switch(LicenceType)
			{
				case LicenceType.EducationPG:
					// After validation UserLimit is 0, 1, 5 or 10; both 0 and 1 give the personal
					// wording.
					if (UserLimit > 1)
						theString = string.Format("{0}-User Group Licence (Education)", UserLimit);
					else
						theString = "Personal Licence (Education)";
					break;
				case LicenceType.StandardPG:
					if (UserLimit > 1)
						theString = string.Format("{0}-User Group Licence (Standard)", UserLimit);
					else
						theString = "Personal Licence (Standard)";
					break;
				case LicenceType.Student:
					theString = "Personal Licence (Student)";
					break;
				case LicenceType.EducationCampus:
					theString = "Site Licence (Education)";
					break;
				case LicenceType.StandardCampus:
					theString = "Site Licence (Standard)";
					break;
			}
			if(LicenceExpires)
			{
				string[] Months = new string[12]{"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
				// Months[ExpiryMonth - 1] needs ExpiryMonth between 1 and 12; D2 pads the year
				// value, so 5 prints as 05.
				theString += string.Format(". Expires: {0} {1}", Months[ExpiryMonth - 1], string.Format("{0:D2}", ExpiryYear));
			}
			
			return theString;
		}

		public string LicenceWarningString()
		{
			string theString = "";

			switch (LicenceType)
			{
				case LicenceType.EducationPG:
				case LicenceType.StandardPG:
					if (UserLimit > 1)
						theString = "For use by members of the licensed group only";
					else
						theString = "Shared/group use of this licence is prohibited";
					break;
				case LicenceType.Student:
					theString = "Shared/group use of this licence is prohibited";
					break;
				case LicenceType.EducationCampus:
				case LicenceType.StandardCampus:
					theString = "For use at the licensed site only";
					break;
			}

			return theString;
		}

        public static void InitBlackList(IEnumerable<int> blackList)
        {
            Blacklist.AddRange(blackList);
        }

        private bool IsValid(ProductCode product, PlatformType platform, int version)
        {
			if (LicenceString == null || LicenceString.Length == 0)
				return false;

			string eString = LicenceString;
			char[] sCode = new char[32];
			string s;
			int num, num2, num4, num5, num6, num7, num8, num9;
			ProductCode theProduct;
			PlatformType thePlatform;
			int versionBaseNum = 0;

			s = eString.ToUpper().Trim();

			// Check that the code is the right length
			num5 = s.Length;
			// Dashes are not stripped here, so a code must arrive as exactly 20 characters with no
			// separators.
			if (num5 != 20)
				return false;

			// Check that only valid chars are present
			for (num = 0; num < num5; num++)
			{
				// BaseNToNum searches only the first EncodingBase alphabet characters, so '+' and
				// any other character outside those 24 fail here.
				if (!BaseNToNum(s.Substring(num, 1), EncodingBase, 1, out num2))
					return false;
			}

			// Get the product
			if (s[0] == 'C' && s[1] == 'M')
				theProduct = ProductCode.ZalsaTor;
			else if (s[0] == 'C' && s[1] == 'P')
			{
				theProduct = ProductCode.ZalsaTorPro;
                // IsProVersion is set as soon as the prefix is read, even if a later check rejects
                // the code.
                IsProVersion = true;
			}
			else if (s[0] == 'C' && s[1] == 'D')
				theProduct = ProductCode.CrystalDiffract;
			else if (s[0] == 'S' && s[1] == 'C')
				theProduct = ProductCode.SingleCrystal;
			else
				theProduct = ProductCode.None;

			// Product types must match (CP is ok for ZalsaTor too).
			if ((theProduct != product) && (!(product == ProductCode.ZalsaTor && theProduct == ProductCode.ZalsaTorPro)))
				return false; 

			// Get the platform
			if (s[2] == 'M')
				thePlatform = PlatformType.Mac;
			else if (s[2] == 'W')
				thePlatform = PlatformType.Win;
			else
				thePlatform = PlatformType.None;

			// Platforms must match
			if (thePlatform != platform)
				return false;

			// Get the version
			bool versionCheck = true;
			// The fourth character is a base-24 digit one below the version, so a digit value of 9
			// means version 10.
			if (BaseNToNum(s.Substring(3, 1), EncodingBase, 1,out num) == true)
			{
				versionBaseNum = num + 1;
				if (versionBaseNum == version)
					versionCheck = false;
			}

			if(versionCheck == true)
				return false;

			// Check the expiry date checks out
			bool expiryCheck = true;
			// The month comes from position 10 and the year from position 5, each a single base-24
			// digit.
			if ((BaseNToNum(s.Substring(10,1),EncodingBase,1, out ExpiryMonth)) &&
				(BaseNToNum(s.Substring(5,1),EncodingBase,1, out ExpiryYear)))
			{
				if ((ExpiryMonth <= 10) && (ExpiryYear <= 7))
					LicenceExpires = false;
				else
					LicenceExpires = true;

				if (BaseNToNum(s.Substring(16,1),EncodingBase, 1,out num9))
				{
					// num8 is the last decimal digit of the year value, and position 16 must equal
					// the month plus that digit; for example, month 11 and year 17 need 11 + 7 =
					// 18.
					num8 = ExpiryYear - 10 * (ExpiryYear / 10);
					if (num9 == (ExpiryMonth + num8))
						expiryCheck = false;
				}
			}
			if(expiryCheck == true)
				return false;


			// Check serial number
			sCode[0] = s[11];
			sCode[1] = s[17];
			sCode[2] = s[7];

			bool serialChecks = true;

			if(BaseNToNum(new string(sCode),EncodingBase,3,out num6))
			{
				// SerialNumber is stored before the range check, so a rejected code can still
				// leave it set.
				SerialNumber = num6;
				
				// Range check it
				if (SerialNumber <= MaxSerialNumbers[theProduct][thePlatform] && SerialNumber >= MinSerialNumbers[theProduct][thePlatform])
				{
					// Check encrypted using correct number
					num7 = SeedBaseForProduct(theProduct, thePlatform, versionBaseNum);

					// SeedBaseForProduct returns 0 for a product, platform and version it does not
					// list, and that fails the code.
					if (num7 == 0)
						return false;

					// The seed plus the serial is re-encoded as three digits, and its last two
					// digits must match positions 12 and 18.
					NumToBaseN(num7 + SerialNumber, EncodingBase, 3, ref sCode);
						if (sCode[1] == s[12] && sCode[2] == s[18])
							serialChecks = false;
				}
			}
			if(serialChecks)
				return false;

			// Check number of users
			sCode[0] = s[19];
			sCode[1] = s[8];
			
			bool userChecks = true;
			int num10;

			if(BaseNToNum(new string(sCode),EncodingBase,2,out num10))
			{
				UserLimit = num10;
				NumToBaseN(UserLimit + 5, EncodingBase, 2,ref sCode);
				if(sCode[1] == s[15] && (UserLimit == 0 || UserLimit == 1 || 
					UserLimit == 5 || UserLimit == 10))
				{
					userChecks = false;
				}
			}
			if(userChecks == true)
				return false;

			// Check the licence type
			switch(s[4])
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
				case LicenceCharEducationCampus:
					LicenceType = LicenceType.EducationCampus;
					break;
				case LicenceCharStandardCampus:
					LicenceType = LicenceType.StandardCampus;
					break;
				case LicenceCharClassroom:
				case LicenceCharEducationDept:
				case LicenceCharStandardDept:
				default:
					return false;
			}


			// A student licence must be single-user and not Pro, and a campus licence must have a
			// user limit of 0.
			if (LicenceType == LicenceType.Student)
			{
				if (UserLimit != 1)
					return false;

				if (IsProVersion)
					return false;
			}
			else if (LicenceType == LicenceType.EducationCampus || LicenceType == LicenceType.StandardCampus )
			{
				if (UserLimit != 0)
					return false;
			}

			// Check the licence type check character
			if (s[9] != (s[4]+1))
				return false;

			// Check random num
			num4 = (int)theProduct + (int)platform + versionBaseNum + UserLimit + (int)LicenceType +
				ExpiryMonth + ExpiryYear + SerialNumber;
			
			NumToBaseN(num4,EncodingBase,3,ref sCode);
			if(sCode[0] != s[13] || sCode[1] != s[6] || sCode[2] != s[14])
				return false;
	
			// The requested product is stored, so a CP code accepted for ZalsaTor is recorded as
			// ZalsaTor.
			Product = product;
			Platform = platform;
			return true;
		}

		/// <summary>
		/// Returns 0 for any combination not listed, which IsValid treats as invalid; theVersion is
		/// the version decoded from the code.
		/// </summary>
		private int SeedBaseForProduct(ProductCode theProduct, PlatformType thePlatform, int theVersion)
		{
			int returnNum = 0;
			switch(theProduct)
			{
				case ProductCode.ZalsaTor:
					if(thePlatform == PlatformType.Mac)
					{
						if(theVersion == 10)
							returnNum = kCMMac10BaseNum;
						else if(theVersion == 8)
							returnNum = CMMac8BaseNum;
						else if(theVersion == 9)
							returnNum = CMMac9BaseNum;
					}
					else
					{
						if(theVersion == 10)
							returnNum = kCMWin10BaseNum;
						else if(theVersion == 2)
							returnNum = CMWin2BaseNum;
						else if(theVersion == 9)
							returnNum = CMWin9BaseNum;
					}
					break;

				case ProductCode.ZalsaTorPro:
					if(thePlatform == PlatformType.Mac)
					{
						if(theVersion == 10)
							returnNum = kCPMac10BaseNum;
					}
					else
					{
						if(theVersion == 10)
							returnNum = kCPWin10BaseNum;
					}
					break;

				case ProductCode.CrystalDiffract:
					if(thePlatform == PlatformType.Mac)
					{
						if(theVersion == 6)
							returnNum = CDMac6BaseNum;
						else if(theVersion == 5)
							returnNum = CDMac5BaseNum;
					}
					else
					{
						if(theVersion == 6)
							returnNum = CDWin6BaseNum;
						else if(theVersion == 1)
							returnNum = CDWin1BaseNum;
					}
					break;

				case ProductCode.SingleCrystal:
					if (thePlatform == PlatformType.Mac)
					{
						if(theVersion == 2)
							returnNum = SCMac2BaseNum;
					}
					else
					{
						if(theVersion == 2)
							returnNum = SCWin2BaseNum;
					}
					break;
			}
			
			return returnNum;
		}

		/// <summary>
		/// Resets to the unvalidated state: SerialNumber is -1, Platform is Win and Product is
		/// None.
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
		/// The licence counts as expired once the current UTC time passes
		/// LicenceExpiryDateGregorian.
		/// </summary>
		private bool HasExpired()
		{
			bool retVal = false;
			if (LicenceExpires)				
			{
				if (DateTime.UtcNow > LicenceExpiryDateGregorian())
					retVal = true;
			}
			return retVal;
		}

		private bool IsSerialNumberBlacklisted(int theNumber)
		{
			return Blacklist.Contains(theNumber);
		}

		/// <summary>
		/// The cutoff is the first day of the month after ExpiryMonth, in year 2000 + ExpiryYear,
		/// and AddMonths turns month 12 into January of the next year. An ExpiryMonth outside 1 to
		/// 12 makes the DateTime constructor throw ArgumentOutOfRangeException.
		/// </summary>
		private DateTime LicenceExpiryDateGregorian()
		{
			var date = new DateTime(2000 + ExpiryYear, ExpiryMonth, 1);
            return date.AddMonths(1);
		}
		
		private string StringGregorianDate(DateTime gregorianDate)
		{
			return gregorianDate.ToString("d MMMMM yyyy"); ;
		}

        // private methods
		private string EncryptLicenceString(string aString)
		{
			char[] j = new char[20];
			string s = aString;
			int num;
		
			s = s.ToUpper().Trim();
			int len = s.Length;
			int pos = 0;

			for(int i=0; i < len; i++)
			{
				if (s[i] != '-')
				{
					BaseNToNum(s[i].ToString(), EncodingBase, 1, out num);
					j[pos++] = EncryptCodeChars[num];
				}
			}

			if (pos == 20)
				return new string(j);

			return null;
		}
		
		/// <summary>
		/// The lookup is case-sensitive, and either a length other than 20 or a character missing
		/// from EncryptCodeChars gives null. Each index is written back as one base-24 digit, so
		/// the result contains no dashes.
		/// </summary>
		private string DecryptLicenceString(string encryptedString)
		{
			char[] j = new char[20];
			string s;
			int num2;
			bool FoundNum;

			s = encryptedString;

			if (s.Length != 20)
				return null;
				
			int codeLength = EncryptCodeChars.Length;
			int pos = 0;

			for (int i = 0; i < 20; i++)
			{
				FoundNum = false;
				
				for (num2 = 0; num2 < codeLength; num2++)
				{
					if (s[i] == EncryptCodeChars[num2])
					{
						FoundNum = true;
						break;
					}
				}
				
				if (!FoundNum)
					return null;
                // NumToBaseN writes into its array from index 0, so each character goes through a
                // one-element buffer.
                char[] temp = new char[] { j[pos] };
                NumToBaseN(num2, EncodingBase, 1, ref temp);
                j[pos] = temp[0];
				pos++;
			}

			return new string(j);
		}

		/// <summary>
		/// Reads numChars digits from the right, multiplying the place value by b at each step; for
		/// example, "BA" in base 24 is 1*24 + 0 = 24. An unmatched character returns false with
		/// oNum set to 0, and a code shorter than numChars throws IndexOutOfRangeException.
		/// </summary>
		private bool BaseNToNum(string code,int b,int numChars,out int oNum)
		{
			int number;
			int num = 0;
			number = 1;

			for(int i = numChars - 1 ; i >= 0; i--)
			{
				int j;
				bool ok = false;
				
				for(j = 0 ; j < b; j++)
				{
					if(code[i] == "ABCDEFGHJKLMNPQRSTUVWXYZ+++"[j])
					{
						num += (j * number);
						ok = true;
						break;
					}
				}
				
				if (!ok)
				{
					oNum = 0;
					return false;
				}

				number = number * b;				
			}
			
			oNum	= num;
			return true;
		}

		/// <summary>
		/// Writes the most significant digit first into code[0] through code[numChars - 1]; for
		/// example, 29 in two digits is 1 and 5, written "BF". The loop and the decrement estimate
		/// the top power of b needed. If that power exceeds numChars, or b exceeds EncodingBase,
		/// every slot is filled with '+'.
		/// </summary>
		private void NumToBaseN(int num,int b,int numChars,ref char[] code)
		{
			int k = 0;
			int temp;

			while (num > Math.Pow(b, k))
			{
				k++;
			}
		
			if (k > 0)
			{
				k--;
			}
		
			if (k > numChars || b > EncodingBase)
			{
				for (int i = 0 ; i < numChars; i++)
				{
					code[i] = '+';
				}
				return;
			}
		
			int cTemp = num;

			for(int i = numChars - 1 ; i >= 0; i--)
			{
				temp = (int)(cTemp / Math.Pow(b, i));
				cTemp -= (int)(temp * Math.Pow(b, i));
				code[numChars - 1 - i] = "ABCDEFGHJKLMNPQRSTUVWXYZ+++"[temp];
			}
		}
	}

    /// <summary>
    /// On success only Valid is set; a failure fills Error with a short title and DetailError with
    /// the message to show.
    /// </summary>
    public struct AuthenticateResult
    {
        public bool Valid { get; set; }
        public String Error { get; set; }
        public String DetailError { get; set; }
    }
}
