/*
 * Builds help-file paths and website addresses, and launches the web and PDF targets with
 * Process.Start. The help page methods only compose a path under HelpDirectory and pass it to
 * OpenHelp(string). That method anchors the path at the entry assembly's folder and returns
 * PathUtilities.GetLocalPath's result without opening anything. The web methods fill the format
 * strings with CMWebSiteURL. The support and registration links also append a query that
 * BuildHelpInfo builds from the OS version, service pack, product suffix, version and serial.
 * HelpDirectory must be set before any help page method is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace CymeTec
{
	public class CMHelpUtils
	{
		/// <summary>
		/// Site root substituted as {0} in every web format string below; each format supplies its
		/// own slash after {0}, so this value carries no trailing one.
		/// </summary>
		private static readonly string CMWebSiteURL = "http://www.northwind.example";
        private static readonly string HelpReleaseNotesHTML = "{0}/{1}/release-notes/win/{2}/index.html";
        private static readonly string HelpWebSupportResources = "{0}/support/";
        private static readonly string QuickTourWeb = "{0}/{1}/video-tour/";
        private static readonly string HelpTutorial = "{0} Tutorials.pdf";
		private static readonly string HelpUserGuide = "{0} User's Guide.pdf";
        private static readonly string WhatsNewPage = "WhatsNew.html";
        private static readonly string CreditsPage = "Credits.html";
        private static readonly string HelpPage = "Index.html";
        private static readonly string WebRegisterURLString = "{0}/support/register/index.html{1}";
        private static readonly string WebRequestURLString = "{0}/contact/support.html{1}";
        /// <summary>
        /// Query appended after the page name: {0} is the OS description, {1}.{2}({3}) is major,
        /// minor and build, and {4}.{5} is the service pack, e.g. osversion=6.1(7601)/1.0. The
        /// two-letter product suffix, the version and the serial follow.
        /// </summary>
        private static readonly string HelpInstallationInfo = "?platform={0}&osversion={1}.{2}({3})/{4}.{5}&product={6}&version={7}&serial={8}";
        private static readonly string WebSalesURLString = "{0}/sales";

        public CMHelpUtils()
		{
        }
        // Directory of help content
        public static string HelpDirectory;

        public static string OpenHelp()
        {
            return OpenHelp(Path.Combine(HelpDirectory, HelpPage));
        }

        /// <summary>
        /// helpPage is resolved in the pages subfolder of HelpDirectory, the same folder the
        /// WhatsNew and Credits pages use.
        /// </summary>
        public static string OpenHelpPage(string helpPage)
        {
            return OpenHelp(Path.Combine(HelpDirectory, "pages", helpPage));
        }

        public static string OpenWhatsNew()
        {
            return OpenHelp(Path.Combine(HelpDirectory, "pages", WhatsNewPage));
        }

        public static string OpenCreditsPage()
        {
            return OpenHelp(Path.Combine(HelpDirectory, "pages", CreditsPage));
        }

        /// <summary>
        /// Returns a local path rather than launching anything; if uri is already rooted,
        /// Path.Combine keeps it unchanged and the assembly folder is ignored.
        /// </summary>
        public static string OpenHelp(string uri)
		{
            var currentDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var path = Path.Combine(currentDir, uri);
            return PathUtilities.GetLocalPath(path);
		}

        public static void OpenTutorial(string productName)
        {
            // No directory is added to the PDF name, so product X starts the relative file name "X
            // Tutorials.pdf".
            Process.Start(string.Format(HelpTutorial, productName));
        }

        public static void OpenUsersGuide(string productName)
        {
            Process.Start(string.Format(HelpUserGuide, productName));
        }

		public static void OnReleaseNotesCommand(string productName, int version)
		{
			// The product name is lowercased for the URL, e.g. "ZalsaTor" with version 10 gives
			// ".../zalsator/release-notes/win/10/index.html".
			Process.Start(string.Format(HelpReleaseNotesHTML, CMWebSiteURL, productName.ToLower(), version));
		}

        public static void OpenWebSupportResources()
        {
            Process.Start(string.Format(HelpWebSupportResources, CMWebSiteURL));
        }

        public static void OpenWebSales()
        {
            Process.Start(string.Format(WebSalesURLString, CMWebSiteURL));
        }

        public static void OpenWebMain()
        {
            Process.Start(CMWebSiteURL);
        }

        /// <summary>
        /// Builds the same query string as OpenRegister, so both pages receive identical
        /// installation details.
        /// </summary>
        public static void OpenRequestTechnicalSupport(string assemblyName, string version, int serialNumber)
        {
            var helpInfo = BuildHelpInfo(assemblyName, version, serialNumber);
            Process.Start(string.Format(WebRequestURLString, CMWebSiteURL, helpInfo));
        }

        public static void OpenRegister(string assemblyName, string version, int serialNumber)
        {
            var helpInfo = BuildHelpInfo(assemblyName, version, serialNumber);
            Process.Start(string.Format(WebRegisterURLString, CMWebSiteURL, helpInfo));
        }

		public static void OnQuickTourCommand(string productName)
		{
            Process.Start(string.Format(QuickTourWeb,CMWebSiteURL, productName.ToLower()));
        }

        /// <summary>
        /// productShortName is the last two characters of assemblyName in lower case, so "AppCM"
        /// yields "cm"; a name shorter than two characters makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string BuildHelpInfo(string assemblyName, string version, int serialNumber)
        {
            var osVersion = Environment.OSVersion;
            var osInfo = SystemInfo.OSInfo();
            var servicePackMajor = 0;
            var servicePackMinor = 0;

            // Both service pack numbers stay 0 unless PathUtilities.GetServicePack overwrites them
            // through the ref parameters.
            PathUtilities.GetServicePack(ref servicePackMajor, ref servicePackMinor);
            var productShortName = assemblyName.Substring(assemblyName.Count() - 2).ToLower();

            return string.Format(HelpInstallationInfo, osInfo, osVersion.Version.Major, osVersion.Version.Minor,
                osVersion.Version.Build, servicePackMajor, servicePackMinor, productShortName, version, serialNumber);
        }
    }
}
