using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace CymeTec
{
    /// <summary>
    /// This class is used for network shares management.
    /// </summary>
    public class PathUtilities
    {
        /// <summary>
        /// Gets Service Pack installed on the operating system.
        /// </summary>
        /// <param name="spmajor">Service Pack major version number</param>
        /// <param name="spminor">Service Pack minor version number</param>
        /// <returns>True if the service pack information can be retrieved.</returns>
        public static bool GetServicePack(ref int spmajor, ref int spminor)
        {
            OSVERSIONINFO osinfo;

            osinfo = new OSVERSIONINFO();
            // The size field must be set before the call. The native function reads it to tell
            // which structure it was given, and fills the service-pack fields only when the size
            // covers the extended layout.
            osinfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
            NativeMethods.GetVersionEx(ref osinfo);

            // When no service-pack text is reported, false is returned and spmajor and spminor
            // keep the values the caller passed in.
            if (osinfo.szCSDVersion == "")
            {
                return false;
            }
            else
            {
                spmajor = osinfo.wServicePackMajor;
                spminor = osinfo.wServicePackMinor;
                return true;
            }
        }
    /// <summary>
    /// Returns what the command line url should look like for the file being displayed.
    /// It converts the drive being used to a network share, so that qtVista doesn't
    /// get confused over which copy of data it is using.
    /// </summary>
    /// <param name="path">Directory path for the file.</param>
    /// <returns>URL to be used in the command line.</returns>
    public static string GetLocalPath(string path)
    {
        string drive;

        // The path must be absolute, or the Uri constructor throws. AbsolutePath uses forward
        // slashes and percent-escapes characters such as spaces.
        Uri uri = new Uri(path);

        drive = uri.AbsolutePath;
        // Example: C:\Data\a.xtl has AbsolutePath C:/Data/a.xtl, which becomes C$/Data/a.xtl, so
        // the result reaches the drive's administrative share through the loopback host.
        drive = drive.Replace(":/", "$/");
        return "file://127.0.0.1/" + drive;
    }

    /// <summary>
    /// Gets a UNC path from a local path (if available).  For example x:\test.xtl
    /// becomes \\computername\sharename\test.xtl.  It converts the drive being used to a network share,
    /// so that qtVista doesn't get confused over which copy of data it is using.
    /// </summary>
    /// <param name="path">Directory path for the file.</param>
    /// <returns>Converted path.</returns>
    public static string GetUniversalPath(string path)
    {
        // Any exception, including one for an invalid path, is swallowed and the input path is
        // returned unchanged. A path that no share covers is also returned unchanged.
        string universalPath = path;
        try
        {
            DirectoryInfo info = new DirectoryInfo(path);
            GetNetShares getNetShares = new GetNetShares();
            // Shares on the local machine are listed at level 2. A failed enumeration gives an
            // empty list, which also leaves the path unchanged.
            List<GetNetShares.ShareInfo> shares = getNetShares.EnumNetShares("127.0.0.1");
            foreach (GetNetShares.ShareInfo share in shares)
            {
                // Shares with an empty local path are skipped. The test is a case-insensitive
                // prefix match that ends at a folder boundary, and the first matching share in
                // enumeration order wins.
                if ((share.Path.Length > 0) &&
                    (path.StartsWith(share.Path, StringComparison.OrdinalIgnoreCase)) &&
                    (path.Length == share.Path.Length || share.Path.EndsWith(@"\") || path[share.Path.Length] == '\\'))
                {
                    string remaining = path.Substring(share.Path.Length);
                    // The UNC path uses this computer's name rather than the loopback host queried
                    // above. remaining is passed on with any leading separator it has.
                    return BuildPath(@"\\" + System.Environment.MachineName,
                        share.ShareName, remaining);
                }
            }
        }
        catch
        {
        }
        return universalPath;
    }

    /// <summary>
    /// Puts together path strings making sure to double slashes.
    /// </summary>
    /// <param name="pathPart1"></param>
    /// <param name="pathPart2"></param>
    /// <param name="pathPart3"></param>
    /// <returns></returns>
    private static string BuildPath(string pathPart1, string pathPart2, string pathPart3)
    {
        // pathPart1 and pathPart2 must be non-empty, since their last character is read. A
        // backslash is added after each one only when it does not already end in one, and
        // pathPart3 is appended as given. For example, \\PC, data and x.xtl give \\PC\data\x.xtl.
        StringBuilder path = new StringBuilder();
        path.Append(pathPart1);
        if (pathPart1[pathPart1.Length - 1] != '\\') path.Append(@"\");
        path.Append(pathPart2);
        if (pathPart2[pathPart2.Length - 1] != '\\') path.Append(@"\");
        path.Append(pathPart3);
        return path.ToString();
    }

        /// <summary>
        /// Field order and sizes mirror the native extended version structure, which GetVersionEx
        /// fills in sequence. Neither this struct nor the import sets a character set, so both use
        /// ANSI and the 128-character buffer takes 128 bytes. Changing one of them alone alters the
        /// size the call expects.
        /// </summary>
        public struct OSVERSIONINFO
        {
            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        /// <summary>
        /// About Dll imports see MSDN >> P/Invoke
        /// </summary>
        #region Win32Apis

        /// <summary>
        /// Win32APIs (private and static)
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("Netapi32.dll", SetLastError = true)]
            public static extern int NetApiBufferFree(IntPtr Buffer);

            /// <summary>
            /// Unicode matches the wide-character strings in the level-2 records, and ShareInfo
            /// marshals them with the same character set.
            /// </summary>
            [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern int NetShareEnum(
                // RPC string server name
                StringBuilder ServerName,
                // type of data being returned
                int level,
                // returned buffer, free buffer with NetApiBufferFree()
                ref IntPtr bufPtr,
                // max length
                uint prefmaxlen,
                // number of entries returned
                ref int entriesread,
                // total number of shares
                ref int totalentries,
                // only used if ...
                ref int resume_handle
                );
            [DllImport("kernel32.Dll")]
            public static extern short GetVersionEx(ref OSVERSIONINFO o);
        }
        #endregion

        class GetNetShares
        {

            #region some defines
            /// <summary>
            /// All bits set asks the API to allocate as much as the data needs, so one call returns
            /// every share and the resume handle is not used again.
            /// </summary>
            const UInt32 MAX_PREFERRED_LENGTH = 0xFFFFFFFF;

            #region Success Code for NetShareEnum

            const int SuccessCode = (int)NetErrorResults.Success;

            #endregion

            #endregion

            #region enums used in structures
            private enum SHARE_TYPE : uint
            {
                /// <summary>
                /// Disk Drive
                /// </summary>
                DiskTree = 0,
                /// <summary>
                /// Print Queue
                /// </summary>
                PrintQ = 1,
                /// <summary>
                /// Communication Device
                /// </summary>
                Device = 2,
                /// <summary>
                /// IPC Share
                /// </summary>
                IPC = 3,
                /// <summary>
                /// System share e.g. ADMIN$ IPC$|Special Share
                /// </summary>
                Special = 0x80000000
            }
            #endregion

            #region Nettwork error codes that may be returned

            private enum NetErrorResults : uint
            {
                Success = 0,
                BASE = 2100,
                UnknownDevDir = (BASE + 16),
                DuplicateShare = (BASE + 18),
                BufTooSmall = (BASE + 23),
            }

            #endregion

            #region structures used for holding securing/sharing info

            /// <summary>
            /// C# structure declaration for SHARE_INFO_2
            /// </summary> 
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct ShareInfo
            {
                /// <summary>
                /// Share network name
                /// </summary>    
                public string ShareName;

                /// <summary>
                /// Share type
                /// </summary>    
                public uint ShareType;

                /// <summary>
                /// Share remark (comment)
                /// </summary>    
                public string Remark;

                /// <summary>
                /// Permissions
                /// </summary>    
                public uint Permissions;

                /// <summary>
                /// maximum number of concurrent connections that the share can support
                /// </summary> 
                public uint MaxUses;

                /// <summary>
                /// number of current connections to the resource
                /// </summary> 
                public uint CurrentUses;

                /// <summary>
                /// local path for share
                /// </summary> 
                public string Path;

                /// <summary>
                /// passwords for this share
                /// </summary> 
                public string Password;

                /// <summary>
                /// ShareInfo constructor
                /// </summary> 
                public ShareInfo(string netname, uint type, string remark, uint permissions,
                    uint max_uses, uint current_uses, string path, string password)
                {
                    ShareName = netname;
                    ShareType = type;
                    Remark = remark;
                    Permissions = permissions;
                    MaxUses = max_uses;
                    CurrentUses = current_uses;
                    Path = path;
                    Password = password;
                }
            }
            #endregion

            #region Win32API as class methods wrappers

            #region NetShareEnum wrapper
            /// <summary>
            /// Function is a wrapper for the NetShareEnum win32 API, see
            /// http://msdn.microsoft.com/library/en-us/netmgmt/netmgmt/netshareenum.asp
            /// </summary>
            /// <param name="Server">Server to list the shares, defaults to the localhost</param>
            /// <returns>a ShareInfo list of all the shares the user has access to</returns>
            public List<ShareInfo> EnumNetShares(string Server)
            {
                List<ShareInfo> ShareInfos = new List<ShareInfo>();
                //Depending on what level of detail you need you'll need to change this call and the
                //structures. Say you wanted more than the name use level 1, 
                const int dwLevel = 2;
                int dwReadEntries = 0;
                int dwTotalEntries = 0;
                int dwResumeHandle = 0;
                // ShareInfo must match the level-2 record field for field: four string pointers
                // and four 32-bit numbers. That is 32 bytes in a 32-bit process and 56 in a 64-bit
                // one because of padding. The records lie back to back, so this size is the stride
                // between them.
                int dwStructSize;
                //ptr to the struct list
                IntPtr pBuffer = IntPtr.Zero;
                // The pointer is advanced with 64-bit arithmetic in a 64-bit process, where
                // ToInt32 would throw once an address no longer fits in 32 bits.
                IntPtr pStruct;
                //Set its size variable so to just add to the pointer
                dwStructSize = Marshal.SizeOf(typeof(ShareInfo));
                //NetShareEnum Win32 API call
                int ret = NativeMethods.NetShareEnum(
                    new StringBuilder(Server),
                    dwLevel,
                    //peforms the initial buffer allocation so we can marshal the data
                    ref pBuffer,
                    MAX_PREFERRED_LENGTH,
                    ref dwReadEntries,
                    ref dwTotalEntries,
                    ref dwResumeHandle
                    );
                //Check it worked
                if (ret == SuccessCode)
                {
                    //start a counter and a pointer (which we'll increment based on the length of the struct
                    pStruct = pBuffer;
                    //loop the the number of structs returned...see below
                    for (int i = 0; i < dwReadEntries; i++)
                    {
                        //Copy the pointer into a new structure
                        ShareInfo Share = (ShareInfo)Marshal.PtrToStructure(pStruct, typeof(ShareInfo));
                        //Add to the list
                        ShareInfos.Add(Share);
                        //Set our pointer to the pointer + length of the structure
                        pStruct = new IntPtr((IntPtr.Size == 8 ? pStruct.ToInt64() : pStruct.ToInt32()) + dwStructSize);
                    }
                    //Free the buffer the API wrote our structs to. Can also wrap this
                    //in a CER to ensure its freed.
                    NativeMethods.NetApiBufferFree(pBuffer);
                    // PtrToStructure copied each string into managed memory, so the returned
                    // entries stay valid after the native buffer is freed.
                    return ShareInfos;
                }
                else
                    //hope this works, likely something to do with user security. Otherwise
                    //you should spit out the error code in ret
                    return new List<ShareInfo>();
            }

            #endregion
            #endregion
        }
    }
}
