/*
 * Checks a web server for newer releases of the running product and tells the user through the
 * OnNotifyUser callback. CheckForUpdate first probes connectivity, then downloads an XML version
 * list. ExtractUpdateInfo pulls from it the newest same-major update, the newest release overall,
 * and a list of numbers for Preferences.BlackList, and CheckForUpdate then picks a single message.
 * Automatic checks stay silent on errors and do not repeat a version already announced, tracked in
 * Preferences.LastUpdate and LastUpgrade; manual checks report every outcome. When the callback
 * returns true, the matching web page is opened.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

namespace CymeTec
{
    public class CMUpdater
    {
        /// <summary>
        /// Captured once at construction and sent in every request's user agent.
        /// </summary>
        private string OSInfo;

        #region Localization message IDs

        /// <summary>
        /// These texts are used directly as format strings: {0} takes the version string and {1}
        /// the product name, filled in only when NotifyUser gets a non-zero version.
        /// </summary>
        private const string Update_Check_Update1       = "A newer version ({0}) of {1} is available and can be downloaded from our website.";
        private const string Update_Check_Update2       = "Would you like to go to the website now?";

        private const string Update_Check_Upgrade1      = "{1} {0} is now available.";
        private const string Update_Check_Upgrade2      = "Would you like to visit the ZalsaTor Software website and learn more about this major release?";
        
        private const string Update_Check_Timeout1      = "Update check timed out";
        private const string Update_Check_Timeout2      = "Communicating with the server took too long. Would you like to visit the updates page of our website instead?";
        
        private const string Update_Check_Incomplete1   = "Unable to complete update check";
        private const string Update_Check_Incomplete2   = "There was a problem reading the version data. Would you like to visit the updates page of our website instead?";

        private const string Update_Check_Up_To_Date    = "This program is up-to-date.";
        
        private const string Update_Check_Offline1      = "You are not connected to the internet.";
        private const string Update_Check_Offline2      = "Please connect to the internet, then try this command again.";
        
        #endregion // Localization message IDs

        #region Web Site URL definitions

        /// <summary>
        /// The version list is fetched from the first address; the second is the page opened for
        /// updates and after a failed check.
        /// </summary>
        private const string WebUpdateVersURLString     = "http://www.software-vendor.example/support/updates/VersionData.xml";
        private const string WebUpdateURLString         = "http://www.software-vendor.example/support/updates/";

        /// <summary>
        /// {0} takes the product name in lower case, giving the page for a major release.
        /// </summary>
        private const string WebUpgradeURLString        = "http://www.software-vendor.example/{0}/";

        /// <summary>
        /// Fetched only to test whether the internet can be reached.
        /// </summary>
        private const string TestURLString              = "http://www.software-vendor.example/";
        
        #endregion // Web Site URL definitions

        /// <summary>
        /// The only version-data format ExtractUpdateInfo accepts; a root with any other version
        /// attribute counts as unreadable data.
        /// </summary>
        private const uint CurrentFileVers = 1;
        
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public string Product { get; set; }
    
        /// <summary>
        /// Must be set before a check: it supplies CheckForUpdates and the last-announced versions,
        /// and it receives the blacklist and the check time.
        /// </summary>
        public IPreferences Preferences { get; set; }
    
        /// <summary>
        /// Arguments are the alert type (0 info, 1 warning), whether the user is offered a choice,
        /// a title and a message. A true return opens the web page for that message. It must be
        /// set, because NotifyUser invokes it without a null test.
        /// </summary>
        public Func<byte, bool, string /*title*/, string, bool> OnNotifyUser;
        private const int InfoNotification      = 0;
        private const int WarningNotification   = 1;
                
        public CMUpdater()
        {
            OSInfo = SystemInfo.OSInfo();
        }
        
        /// <summary>
        /// autoCheck false is a request from the user. true is a background check that never
        /// reports errors or an up-to-date result and shows nothing unless
        /// Preferences.CheckForUpdates is true.
        /// </summary>
        public void CheckForUpdate(bool autoCheck = false)
        {
            StreamReader versionResult      = null;
            WebResponse versionResponse     = null;
            HttpWebRequest versionRequest   = null;
            uint updateVersNumber = 0;
            // These stay true on manual checks, so any newer version is announced; automatic
            // checks may lower them below.
            bool backoffUpdateCheck = true;
            bool backoffUpgradeCheck = true;
            bool hasAlert = false;
            
            // The page opened if the user accepts: the updates page, unless an upgrade is
            // announced.
            string updateURL = WebUpdateURLString;

            // When the internet cannot be reached nothing else runs, so LastUpdateCheck is not
            // stamped.
            if (IsInternetThere(autoCheck))
            {
                try
                {
                    // build a request from the URL provided
                    versionRequest = (HttpWebRequest)WebRequest.Create(WebUpdateVersURLString);

                    // setup the version info request header
                    var uiCulture   = System.Threading.Thread.CurrentThread.CurrentUICulture;
                    var culture     = System.Threading.Thread.CurrentThread.CurrentCulture;
    
                    // Example: product P, version 10.0.1 and serial 4400 give
                    // "P:W:10.0.1:4400:(OS:en-US:en-US)", with the OS string and the two culture
                    // names filled in.
                    string userAgent = string.Format("{0}:W:{1}:{2}:({3}:{4}:{5})", 
                        Product, Version, SerialNumber, OSInfo, uiCulture.Name, culture.Name);
                    versionRequest.UserAgent                = userAgent;
                    versionRequest.Accept                   = "text/xml";
                    versionRequest.Headers.Add("Pragma", "no-cache");
    
                    // In milliseconds. A slow server raises a WebException with Timeout status,
                    // which the catch reports.
                    versionRequest.Timeout                  = 3000; // 3 seconds
    
                    versionResponse = versionRequest.GetResponse();
    
                    versionResult   = new StreamReader(versionResponse.GetResponseStream());
    
                    var xmlFile         = versionResult.ReadToEnd();
                
                    uint latestUpgradeNumber;
                    var updateOpts = new List<int>();
                    
                    // On false the outputs hold the current version code, or whatever values were
                    // reached before parsing stopped.
                    bool extracted = ExtractUpdateInfo(xmlFile, xmlFile.Length, out latestUpgradeNumber, out updateVersNumber, ref updateOpts);

                    // Verify the response was valid XML
                    if  (
                            !extracted
                            &&
                            !autoCheck
                        )
                    {
                        hasAlert = NotifyUser(WarningNotification, true, 
                            0, Update_Check_Incomplete1, Update_Check_Incomplete2);
                    }
    
                    // An empty list leaves the stored blacklist unchanged.
                    if (updateOpts.Count > 0) 
                    {
                        Preferences.BlackList = updateOpts;
                    }

                    // Display output only if the version data was read and user has chosen to be notified of updates
                    if (extracted && (!autoCheck || Preferences.CheckForUpdates == true))
                    {
                        uint myCurVersion   = VersionUtils.GetVersionInteger(Version);

                        if (autoCheck)
                        {
                            // An automatic check announces a version only if it is newer than the
                            // last one announced, so each release is offered once.
                            backoffUpdateCheck      = (updateVersNumber > Preferences.LastUpdate);
                            backoffUpgradeCheck     = (latestUpgradeNumber > Preferences.LastUpgrade);
                        }

                        // An update within the current major wins over an upgrade, and only one
                        // message is shown per check. Example with codes: current 100, update 103,
                        // upgrade 200 announces the update; once 103 is installed, the upgrade is
                        // announced.
                        if (backoffUpdateCheck && myCurVersion < updateVersNumber)
                        {
                            hasAlert = NotifyUser(InfoNotification, true, 
                                updateVersNumber, Update_Check_Update1, Update_Check_Update2);
                            // Recorded so later automatic checks skip this version.
                            Preferences.LastUpdate = updateVersNumber;
                        }
                        else if (backoffUpgradeCheck && updateVersNumber < latestUpgradeNumber)
                        {
                            hasAlert = NotifyUser(InfoNotification, true, 
                                latestUpgradeNumber, Update_Check_Upgrade1, Update_Check_Upgrade2);
                            Preferences.LastUpgrade = latestUpgradeNumber;
                            // Switches the page opened on acceptance to the product's release
                            // page.
                            updateURL = string.Format(WebUpgradeURLString, Product.ToLower());
                        }
                        else if (!autoCheck)
                        {
                            // choice is false here: the message only informs, and there is nothing
                            // to open.
                            hasAlert = NotifyUser(InfoNotification, false, 
                                0, Update_Check_Up_To_Date, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine (e.Message);
                    // A check the user asked for tells of the failure and offers the updates page.
                    if (!autoCheck)
                    {
                        if (e is WebException && ((WebException)e).Status == WebExceptionStatus.Timeout)
                            hasAlert = NotifyUser(WarningNotification, true, 
                                0, Update_Check_Timeout1, Update_Check_Timeout2);
                        else
                            hasAlert = NotifyUser(WarningNotification, true, 
                                0, Update_Check_Incomplete1, Update_Check_Incomplete2);
                    }
                }
                finally
                {
                    // hasAlert holds the callback's answer, so the page opens only when the user
                    // accepted an offer.
                    if (hasAlert)
                    {
                        DoUpdate(updateURL);
                    }
                    
                    // Stamped after any attempt that passed the connectivity test, including
                    // failed ones.
                    Preferences.LastUpdateCheck = DateTime.Now;
                    
                    if (versionResult != null) 
                    {
                        versionResult.Close();
                    }
                    
                    if (versionResponse != null) 
                    {
                        versionResponse.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Probes with a plain GET. Any status other than 200, and any exception such as a name
        /// lookup or timeout failure, counts as offline.
        /// </summary>
        bool IsInternetThere()
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(TestURLString)).GetResponse();
                HttpStatusCode status = response.StatusCode;
                response.Close();
                if (status == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Only a manual check tells the user that the internet cannot be reached.
        /// </summary>
        bool IsInternetThere(bool isAutoCheck)
        {
            bool isConnected = false;

            if (IsInternetThere()) 
            {
                isConnected = true;
            }
            else
            {
                isConnected = false;

                if (!isAutoCheck) 
                {
                    NotifyUser(WarningNotification, false, 
                        0, Update_Check_Offline1, Update_Check_Offline2);
                }
            }
            
            return isConnected;
        }
        
        /// <summary>
        /// Walks productlist/product[name] to platform[name=Windows], then reads its
        /// versionlist/version entries and an optional opdata element. latestUpgrade becomes the
        /// highest version code listed, and latestUpdate the highest one sharing the current major
        /// number. Both start at the current code, so a list with nothing newer leaves both equal
        /// to it. Returns true only if at least one version string parsed. A wrong format version,
        /// a missing product or platform, or any exception (bad XML, a missing element or
        /// attribute) gives false.
        /// </summary>
        bool ExtractUpdateInfo(string versionXML, int xmlSize, out uint latestUpgrade, out uint latestUpdate, ref List<int> blacklist)
        {
            latestUpdate = latestUpgrade = VersionUtils.GetVersionInteger(Version);

            try
            {
                bool retFound = false;

                // Version file predicates
                XElement xmlVersionDescriptor = XElement.Parse(versionXML);
                
                XAttribute versionAttribute = xmlVersionDescriptor.Attribute("version");
                if (versionAttribute == null) return false;
                if (Convert.ToInt32(versionAttribute.Value) != CurrentFileVers) return false;
                
                var productDescriptor = from product in xmlVersionDescriptor.Element("productlist").Descendants("product")
                    select new 
                    {
                        name = product.Attribute("name").Value,
                        elem = product
                    };

                // Products are matched against Product by exact, case-sensitive name.
                var productEntry = productDescriptor.FirstOrDefault(p => p.name == Product);
                    
                if (productEntry == null)
                {
                    return false;
                }

                XElement platformElem = (from platform in productEntry.elem.Descendants("platform")
                    where platform.Attribute("name").Value == "Windows"
                    select platform).FirstOrDefault();
                    
                if (platformElem == null)
                {
                    return false;
                }
                
                var productPlatformVersList = from versions in platformElem.Element("versionlist").Descendants("version")
                                        select versions;

                // Have the software version data, evaluate for updates
                uint myVersMajor, myVersMinor, myVersRev;
                char myVersBetaNumChar;
                uint myVersBuildNum;
                
                // Only the major part of the current version is used below.
                VersionUtils.VersionCodeToValues(latestUpdate, out myVersMajor, out myVersMinor, out myVersRev, out myVersBetaNumChar, out myVersBuildNum);

                foreach (XElement versionElem in productPlatformVersList)
                {
                    uint versionEvalResult;
                    
                    if (VersionUtils.VersionStringToCode(versionElem.Value, out versionEvalResult))
                    {
                        retFound = true;

                        if (versionEvalResult > latestUpgrade)
                        {
                            latestUpgrade = versionEvalResult;
                        }
                        
                        // Looking to update current version or go to beta to secure the release, 
                        // which is numerically higher in this case
                        if (versionEvalResult > latestUpdate) 
                        {
                            uint vMajor, vMinor, vRev, vBuildNum;
                            char vBeta;
                            VersionUtils.VersionCodeToValues(versionEvalResult, out vMajor, out vMinor, out vRev, out vBeta, out vBuildNum);

                            // A newer code with another major number raises only latestUpgrade.
                            if (myVersMajor == vMajor)
                            {
                                latestUpdate = versionEvalResult;
                            }
                        }
                    }
                }

                // Retrieve blacklist
                XElement opDataElem = platformElem.Element("opdata");
                
                if (opDataElem != null)
                {
                    // opdata is a comma-separated list of integers: "12, 15" adds 12 and 15. A
                    // non-number makes Convert throw, so the method returns false with the earlier
                    // entries already added.
                    var badVersStrings = opDataElem.Value.Trim(new char[] {' ', '\t', '\n'}).Split(new char[] {','});
                    foreach (string elem in badVersStrings)
                    {
                        blacklist.Add(Convert.ToInt32(elem));
                    }
                }

                return retFound;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        void DoUpdate(string updateURL)
        {
            // Hands the address to the operating system to open.
            System.Diagnostics.Process.Start(updateURL);
        }
        
        /// <summary>
        /// With newVers 0 the first text is used unformatted, so it must carry no placeholders. An
        /// empty first text gives an empty message even when a second is given, and the title is
        /// always the same.
        /// </summary>
        bool NotifyUser(byte alertType, bool choice, uint newVers, string firstStrID, string secondStrID)
        {
            string vStr;
            string firstFmtStr      = null;
            string firstFmtRes      = null;
            string secondFmtRes     = null;

            if (newVers > 0)
            {
                VersionUtils.CanonicalVersionString(newVers, out vStr);
                firstFmtStr = firstStrID;
                if (firstFmtStr != null)
                {
                    firstFmtRes = string.Format(firstFmtStr, vStr, Product);
                }
            }
            else
            {
                firstFmtRes = firstStrID;
            }
            
            if (secondStrID != null)
            {
                secondFmtRes = secondStrID;
            }
            
            var messageString = 
                (firstFmtRes != null && firstFmtRes.Length > 0)
                    ? (secondFmtRes != null && secondFmtRes.Length > 0)
                        ? string.Format("{0} {1}", firstFmtRes, secondFmtRes)
                        : string.Format("{0}", firstFmtRes)
                    : string.Empty;

            return OnNotifyUser(alertType, choice, "Check for Update", messageString);
        }
    }
}
