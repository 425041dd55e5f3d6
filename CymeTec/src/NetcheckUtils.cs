/*
 * Limits how many copies of one application run on a local network, using UDP broadcast.
 * NetCheckInit stores the app GUID, serial, major version and copy limit. When the limit is above
 * zero, it starts a background thread running NetCheckStart, which repeatedly binds a time-derived
 * hello port and a random reply port, broadcasts a hello, then waits on both sockets and a
 * termination handle. Peers whose app, serial components, version and platform match answer with a
 * copy message. Replies to the latest hello add sender instances, and reaching MaxCopies raises
 * NetEvent. NetCheckTerm signals the thread to stop.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace CymeTec
{
    /// <summary>
    /// Carries a short title and a longer explanation to NetEvent subscribers.
    /// </summary>
    public class NetEventArgs : EventArgs
    {
        public string Message
        {
            get;
            set;
        }
        
        public string Details
        {
            get;
            set;
        }
    }
    
	/// <summary>
	/// All state is static, so a process has a single checker no matter how many instances are
	/// constructed.
	/// </summary>
	public class NetCheck
	{
        #region Net Check Messages
		//Hello & Copy Msg's need to be separate to prevent
		// 'weaving' of the Hello msg broadcast
		private static uint NetCheckHelloMsgID = 0x68656C6Fu; // 'helo'
        /// <summary>
        /// This goes in the header's Type field, and each FromArray compares it to tell a copy
        /// reply from a hello.
        /// </summary>
        private static uint NetCheckCopyMsgID = 0x636F7079u;  // 'copy'

        // increment version for any changes in the structure of the NetCheck message
        readonly private static uint NetCheckMsgVersion = 1;
        /// <summary>
        /// XORed into SerialNumber once, when the thread starts, before the two 16-bit components
        /// are split out.
        /// </summary>
        readonly private static uint NetCheckSerialXOR = 0x8B8DAE15u;

        // This duration before reinforcing number of copies running again, 15 minutes
        readonly static int NetCheckTimeoutHello = 900000;     
        /// <summary>
        /// The fraction by which each hello period is randomly shortened or lengthened. With 900000
        /// ms this gives a period from 720000 up to just under 1080000 ms.
        /// </summary>
        readonly static double kTimeoutSlopFactor = 0.2;
        
        /// <summary>
        /// The wire format comes from ToByteArray and FromArray writing fields one by one, not from
        /// this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]		
        private struct NetCheckMsgHeader
        {
            /// <summary>
            /// A hello with version 0 is accepted from any platform and carries no Platform byte.
            /// </summary>
            public uint Version;
            /// <summary>
            /// ToByteArray ignores this field and writes the message type's own ID constant
            /// instead.
            /// </summary>
            public uint Type;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack=1)]		
        private struct NetCheckMsgHello
        {
            public NetCheckMsgHeader Header;
            /// <summary>
            /// Must equal the receiver's AppGuid before a reply is sent.
            /// </summary>
            public Guid AppID;
            /// <summary>
            /// The sender's per-process GUID; a hello carrying our own InstID is our own broadcast
            /// coming back.
            /// </summary>
            public Guid InstID;
            /// <summary>
            /// Holds the complement of the low 16 bits of the XORed serial, so all upper bits are
            /// set. For example, low bits 0x1234 give 0xFFFFEDCB.
            /// </summary>
            public uint FirstNum;
            /// <summary>
            /// Identifies one broadcast round; copy replies echo it back as HelloID.
            /// </summary>
            public Guid MsgID;
            public uint SecondNum;
            public byte AppVers;
            /// <summary>
            /// The port on which the sender waits for copy replies; it is chosen per cycle by
            /// GetCopyPortNumber.
            /// </summary>
            public ushort ReplyPort;
            public byte Platform;
            
            /// <summary>
            /// Lays out 68 bytes in order: version, type, AppID, InstID, FirstNum, MsgID,
            /// SecondNum, AppVers, ReplyPort and Platform. Integers are written big-endian and
            /// GUIDs in Guid.ToByteArray order. The rest of the 512-byte buffer stays zero until
            /// the whole buffer is obscured.
            /// </summary>
            public byte[] ToByteArray()
            {
                // Clear Request
                byte[] data = new byte[512];

                // The writer writes straight into data, a fixed-size array that cannot grow, so
                // writing past 512 bytes would throw.
                BinaryWriter w = ByteArrayToBinaryWriter (data);
                
                w.Write( IPAddress.HostToNetworkOrder ((int)Header.Version));
                w.Write( IPAddress.HostToNetworkOrder ((int)NetCheckHelloMsgID));
                w.Write( AppID.ToByteArray());
                w.Write( InstID.ToByteArray());
                w.Write( IPAddress.HostToNetworkOrder ((int)FirstNum));
                w.Write( MsgID.ToByteArray());
                w.Write( IPAddress.HostToNetworkOrder ((int)SecondNum));
                w.Write( AppVers);
                w.Write( IPAddress.HostToNetworkOrder ((short)ReplyPort));
                w.Write( this.Platform);
                
                // data keeps the written bytes after Close, because the stream wrote directly into
                // it.
                w.Close ();
                
                // All 512 bytes, padding included, are XORed with the AppGuid bytes; running the
                // same routine again restores them, which FromArray relies on.
                ObscureData (data.Length, ref data);
                
                return data;
            }
            
            /// <summary>
            /// Decodes in place, so the caller's array is changed. It returns null when the type is
            /// not a hello. A buffer too short for the fields throws, and the receive handler
            /// catches that.
            /// </summary>
            public static NetCheckMsgHello? FromArray (byte [] bytes)
            {
                ObscureData (bytes.Length, ref bytes);
            
                BinaryReader bp = ByteArrayToBinaryReader (bytes);
            
                // The int casts let NetworkToHostOrder swap the big-endian bytes back while
                // keeping the bit pattern.
                uint Version = (uint)IPAddress.NetworkToHostOrder ((int) bp.ReadUInt32 ());
                uint Type = (uint)IPAddress.NetworkToHostOrder ((int) bp.ReadUInt32 ());
                
                if (Type == NetCheckHelloMsgID) {
                    NetCheckMsgHello h = new NetCheckMsgHello ();
                    
                    h.Header = new NetCheckMsgHeader
                    {
                        Version = Version,
                        Type    = Type
                    };
                    
                    h.AppID         = new Guid (bp.ReadBytes (16));
                    h.InstID        = new Guid (bp.ReadBytes (16));
                    h.FirstNum      = (uint)IPAddress.NetworkToHostOrder (bp.ReadInt32());
                    h.MsgID         = new Guid (bp.ReadBytes (16));
                    h.SecondNum     = (uint)IPAddress.NetworkToHostOrder (bp.ReadInt32());
                    h.AppVers       = bp.ReadByte ();
                    // Going through short makes the swap work on 16 bits, matching the 2 bytes
                    // written.
                    h.ReplyPort     = (ushort)IPAddress.NetworkToHostOrder ((short) bp.ReadUInt16 ());
                    
                    // Platform is read only for version 1. Version 0 and any other version leave
                    // it at 0 and still return the message.
                    if (Version == NetCheckMsgVersion) {
                        h.Platform      = (byte) bp.ReadByte ();
                    }
                    
                    return h;
                }
                
                return null;
            }
            
            public override string ToString()
            {
                string str = "NetCheckMsgHello" + string.Format (CultureInfo.InvariantCulture, "(Version {0})", Header.Version) + Environment.NewLine;
                str += string.Format(CultureInfo.InvariantCulture, "\tAppID: {0} InstID: {1}", AppID.ToString(), InstID.ToString()) + Environment.NewLine;
                str += string.Format(CultureInfo.InvariantCulture, "\tFirst: {0} Second: {1}", FirstNum, SecondNum) + Environment.NewLine;
                str += string.Format(CultureInfo.InvariantCulture, "\tMsgID: {0} AppVers: {1} ReplyPort: {2}", MsgID, AppVers, ReplyPort);
                
                return str;
            }
		}
		
	    [StructLayout(LayoutKind.Sequential, Pack=1)] 
        private struct NetCheckMsgCopy
        {
            /// <summary>
            /// The version echoes the hello being answered, so a version-0 hello gets a version-0
            /// reply.
            /// </summary>
            public NetCheckMsgHeader Header;
            public Guid InstID;
            /// <summary>
            /// The MsgID of the hello being answered; HandleCopyMessage counts the reply only if
            /// this equals LastMessageGuid.
            /// </summary>
            public Guid HelloID;
            
            /// <summary>
            /// Writes 40 bytes (version, type, InstID, HelloID) into a zeroed 512-byte buffer, then
            /// obscures all of it the same way as a hello.
            /// </summary>
            public byte[] ToByteArray()
            {
                // Clear Request
                byte[] data = new byte[512];

                BinaryWriter w = ByteArrayToBinaryWriter (data);
                
                w.Write(IPAddress.HostToNetworkOrder ((int)Header.Version));
                w.Write(IPAddress.HostToNetworkOrder ((int)NetCheckCopyMsgID));
                w.Write(InstID.ToByteArray());
                w.Write(HelloID.ToByteArray());
                
                w.Close ();

                ObscureData (data.Length, ref data);
                
                return data;
            }
            
            /// <summary>
            /// Mirrors the hello decoder. Input is decoded in place, a non-copy type gives null,
            /// and a short buffer throws.
            /// </summary>
            public static NetCheckMsgCopy? FromArray (byte [] bytes)
            {
                ObscureData (bytes.Length, ref bytes);
            
                BinaryReader bp = ByteArrayToBinaryReader (bytes);

                uint Version    = (uint) IPAddress.NetworkToHostOrder ((int) bp.ReadUInt32 ());
                uint Type       = (uint) IPAddress.NetworkToHostOrder ((int) bp.ReadUInt32 ());
                
                if (Type == NetCheckCopyMsgID) {
                    NetCheckMsgCopy c = new NetCheckMsgCopy ();
                    c.Header        =
                        new NetCheckMsgHeader
                    {
                        Version = Version,
                        Type    = Type
                    };
                    
                    c.InstID        = new Guid (bp.ReadBytes (16));
                    c.HelloID       = new Guid (bp.ReadBytes (16));
                    return c;
                }
                
                return null;
            }

            public override string ToString()
            {
                string str = "NetCheckMsgCopy" + string.Format (CultureInfo.InvariantCulture, "(Version {0})", Header.Version) + Environment.NewLine;
                str += string.Format(CultureInfo.InvariantCulture, "\tHelloID: {0} InstID: {1}", HelloID.ToString(), InstID.ToString());
                
                return str;
            }
        }
        #endregion // Net Check Messages
        
        #region Private vars
        private static byte MajorVersion;
        private static Guid AppGuid;
        /// <summary>
        /// The MsgID of the latest hello sent, or Guid.Empty if that send was short.
        /// </summary>
        private static Guid LastMessageGuid;
        /// <summary>
        /// Overwritten with the raw value by NetCheckInit, then XORed in place once when the thread
        /// starts.
        /// </summary>
        private static uint SerialNumber;
        private static uint FirstSNComponent;
        private static uint SecondSNComponent;
        /// <summary>
        /// Zero means NetCheckInit starts no thread, so no checking happens.
        /// </summary>
        private static uint MaxCopies = 0;
        
        public enum Platform
        {
            Any = 88,
            Mac = 77,
            Win = 87,
        };
        /// <summary>
        /// Sent in every hello. A receiver accepts a version-1 hello whose Platform equals its own
        /// or Any.
        /// </summary>
        private static Platform RunningPlatform = Platform.Any;
        
        /// <summary>
        /// Seeded from only the low 16 bits of the tick count. It drives both the period slop and
        /// the reply port choice.
        /// </summary>
        private static Random Rand = new Random ((int)DateTime.Now.Ticks & 0xFFFF);
        /// <summary>
        /// New for each process, so it tells this copy apart from others, including on the same
        /// machine.
        /// </summary>
        private static Guid InstanceGuid = Guid.NewGuid();

        /// <summary>
        /// Distinct InstIDs that answered the current hello. It is cleared before each hello and
        /// touched only on the net thread. This copy never answers itself, so the list counts other
        /// copies only.
        /// </summary>
        private static List<Guid> Instances = new List<Guid>();

        private static Thread NetThread = null;
        /// <summary>
        /// Manual reset keeps the signal set until NetCheckInit resets it, so both wait points in
        /// NetCheckStart see it.
        /// </summary>
        private static EventWaitHandle ThreadTermHandle = new EventWaitHandle(
            initialState: false,
            mode: EventResetMode.ManualReset);
        
        private static ILog _Log;
        #endregion // Private vars

        #region Public methods

		/// <summary>
		/// Does nothing; every member is static.
		/// </summary>
		public NetCheck ()
		{
		}
		
		/// <summary>
		/// Raised from the net thread with a null sender.
		/// </summary>
		public static event NetEventHandler NetEvent;

		/// <summary>
		/// Where hello messages are broadcast; the limited broadcast address unless set.
		/// </summary>
		public static IPAddress BroadcastAddress = IPAddress.Broadcast;
		
		/// <summary>
		/// Later calls while the thread runs still update the stored fields but do not restart it.
		/// The running thread keeps the serial components it derived at start, while a new AppGuid
		/// or MaxCopies takes effect at once.
		/// </summary>
		public static void NetCheckInit (Guid appGuid, uint serialNumber, byte majorVersion, uint userLimit)
		{
            AppGuid = appGuid;
            SerialNumber = serialNumber;
            MajorVersion = majorVersion;
            MaxCopies = userLimit;
            
            // A thread already exists, so another would duplicate the sockets and the counting.
            if (null != NetThread) {                
                return;
            }
            
            if (userLimit > 0) {
                // Clears a termination signal left set by an earlier NetCheckTerm, so the new
                // thread does not quit at once.
                ThreadTermHandle.Reset();

                NetThread = new Thread(
                    new ThreadStart(() => { NetCheckStart(); }));
                NetThread.Name = "NetCheckThread";
                // A background thread does not keep the process alive at exit.
                NetThread.IsBackground = true;
                NetThread.Start ();
            }
		}
        
        /// <summary>
        /// Signals termination and waits up to one second for the thread, aborting it otherwise.
        /// The handle stays set until the next NetCheckInit.
        /// </summary>
        public static void NetCheckTerm ()
        {
            if (NetThread != null && NetThread.IsAlive) {
                ThreadTermHandle.Set();
    
                if (!NetThread.Join (1000)) {
                    NetThread.Abort ();
                }
                
                NetThread = null;
            }
            return;
        }
        #endregion // Public Methods
        
        #region Private methods
        /// <summary>
        /// Each outer pass is one hello cycle with fresh sockets, and the loop ends only when
        /// termination is seen. Serial example: if the XORed serial were 0x00010002,
        /// FirstSNComponent would be ~0x0002 = 0xFFFFFFFD and SecondSNComponent ~0x0001 =
        /// 0xFFFFFFFE.
        /// </summary>
        private static void NetCheckStart ()
        {
            SerialNumber            ^= NetCheckSerialXOR;
            FirstSNComponent        = ~(SerialNumber & 0xFFFF);
            SecondSNComponent       = ~((uint)(SerialNumber >> 16) & 0xFFFF);
        
            bool s = false;
            
            while (!s) {
                double time             = 0;
                DateTime dt             = DateTime.Now;
                UdpClient helloClient   = null;
                UdpClient copyClient    = null;
                
                try {
                    // Try not to trigger multiple responses by staggering hello message emission in time
                    time            = NetCheckTimeoutHello + 
                        Math.Truncate(
                            (Rand.NextDouble() - 0.5) * 2 * kTimeoutSlopFactor * NetCheckTimeoutHello);
                            
                    // This is the baseline from which each wait's elapsed time is subtracted.
                    dt              = DateTime.Now;

                    // Create a broadcast socket according to the agreed port number.
                    int helloPort           = GetHelloPortNumber();
                    // Every copy of the same app with a clock in the same two-hour window computes
                    // this same port, which is why they hear each other's broadcasts. If binding
                    // fails, the catch waits out the period and then retries.
                    helloClient             = new UdpClient(helloPort);
                    Console.WriteLine("Listening in " + helloPort.ToString());
                    helloClient.EnableBroadcast = true;
                    helloClient.Client.ReceiveTimeout = 30 * 1000;
                    
                    // A random port in 49152 to 65534 that differs from the hello port; peers
                    // learn it from ReplyPort.
                    int copyPort            = GetCopyPortNumber (helloPort);
                    Console.WriteLine("Listening as well in " + copyPort.ToString());
                    
                    // Bind the reply port before the HELLO goes out, so a quick reply is not lost
                    copyClient              = new UdpClient(copyPort);

                    // Send HELLO msg before entering listener
                    SendHelloMessage(helloClient, helloPort, copyPort);                
                
                    // One receive stays pending per socket and is re-armed after each message is
                    // handled.
                    IAsyncResult helloListen    = helloClient.BeginReceive (null, null);
                    IAsyncResult copyListen     = copyClient.BeginReceive (null, null);
                            
                    // check CANCEL
                    for ( ; ; ) {
                        // The array order sets the meaning of n below: 0 is a hello, 1 is a copy
                        // reply, 2 is termination. When several are ready, WaitAny reports the
                        // lowest index.
                        WaitHandle[] handles    = new WaitHandle[] { helloListen.AsyncWaitHandle, copyListen.AsyncWaitHandle, ThreadTermHandle };
                        // For example, with time at 900000 and a reply arriving after 100000 ms,
                        // the next wait gets about 800000 ms, so a busy network does not lengthen
                        // the cycle.
                        int n = WaitHandle.WaitAny (handles, (int) time);
                                                
                        if (n == WaitHandle.WaitTimeout) {
                            // Time's up, reinforce number of copies running
                            break;
                        } else if (n == 0) {
                            // Got a request Check everything (version etc.), then reply if appropriate
                            HandleHelloMessage (helloListen, helloClient);
                            // Handling consumed the finished receive, so a new one is needed
                            // before the next wait.
                            helloListen = helloClient.BeginReceive (null, null);
                        } else if (n == 1) {
                            HandleCopyMessage (copyListen, copyClient);
                            copyListen = copyClient.BeginReceive (null, null);
                        } else if (n == 2) {
                            // Cancel received, time to quit, completely:
                            s = true;
                            break;
                        }
                        
                        // New delay based on old delay and how far we've got through the old one.
                        // This may prevent us using more broadcasts than needed if the number of copies increases.
                        time -= (DateTime.Now - dt).TotalMilliseconds;
                        
                        // If a time-out queued up while we were processing another event, then don't go into a negative wait next time around.
                        if (time < 0) {
                            time = 0;
                        }
                        
                        dt = DateTime.Now;
                    }
                } catch (Exception ex) {
                    // After a failure such as a bind error, this waits out the rest of the current
                    // period unless termination arrives, then the outer loop rebuilds the sockets.
                    time -= (DateTime.Now - dt).TotalMilliseconds;
                    int n = WaitHandle.WaitAny (new WaitHandle[]{ ThreadTermHandle }, (int) time);
                    
                    if (n == 0) {
                        // Cancel received, time to quit, completely:
                        s = true;
                    }
                    
                    Console.WriteLine(ex.ToString());
                } finally {
                    // Close all clients since we'll re-create next time around the loop
                    if (copyClient != null) {
                        // Closing both sockets ends their pending receives before the next cycle
                        // binds again.
                        copyClient.Close();
                    }
                    
                    if (helloClient != null) {
                        helloClient.Close();
                    }
                }
            }
        }
		#endregion // Private methods
		
		#region Private Support methods
        /// <summary>
        /// Returns false for our own echoed hello or on any exception, and true otherwise; the
        /// caller ignores the result. A reply goes only when app GUID, both serial components and
        /// major version match, and the platform is compatible or the version is 0.
        /// </summary>
        private static bool HandleHelloMessage (IAsyncResult result, UdpClient client)
        {
            try {
                IPEndPoint from         = null;
                byte[] bytes            = client.EndReceive (result, ref from);
                
                var msgHello            = NetCheckMsgHello.FromArray (bytes);
                if (msgHello.HasValue) {
                    Logger.DebugFormat (CultureInfo.InvariantCulture, "HandleHelloMessage Received: {0}", msgHello.ToString());
    
                    NetCheckMsgHello h  = msgHello.Value;
                    
                    if (h.InstID != InstanceGuid) {
                        if (h.AppID == AppGuid &&
                            h.FirstNum == FirstSNComponent &&
                            h.SecondNum == SecondSNComponent &&
                            h.AppVers == MajorVersion &&
                            (0 == h.Header.Version ||
                            ((uint)RunningPlatform == h.Platform) || (uint)Platform.Any == h.Platform) ) {
                            // The reply goes to the sender's source address at its advertised
                            // ReplyPort, echoing its version and MsgID, and is sent from the hello
                            // socket.
                            SendCopyMessage (client, new IPEndPoint (from.Address, h.ReplyPort), h.Header.Version, h.MsgID);
                        }
                    } else {
                        return false;
                    }
                }
                
                return true;
            } catch (Exception ex) {
                // Swallow the exception and return false
                Logger.WarnFormat (CultureInfo.InvariantCulture, "HandleHelloMessage Exception: {0}", ex.ToString());
                return false;
            }
        }
        
        /// <summary>
        /// Only replies to the latest hello are counted; a late reply to an earlier cycle carries
        /// an old HelloID and is ignored.
        /// </summary>
        private static bool HandleCopyMessage (IAsyncResult result, UdpClient client)
        {
            try {
                IPEndPoint from         = null;
                byte[] bytes            = client.EndReceive (result, ref from);
                
                var msgCopy             = NetCheckMsgCopy.FromArray (bytes);
                if (msgCopy.HasValue) {
                    Logger.DebugFormat (CultureInfo.InvariantCulture, "HandleCopyMessage Received: {0}", msgCopy.ToString());

                    if (msgCopy.Value.HelloID == LastMessageGuid) {
                        AddAppInstance (msgCopy.Value.InstID);
                    }
                }
                
                return true;
        	} catch (Exception ex) {
                // Swallow the exception and return false
                Logger.WarnFormat (CultureInfo.InvariantCulture, "HandleCopyMessage Exception: {0}", ex.ToString());
                return false;
            }
        }
        
        /// <summary>
        /// Clearing Instances and making a new LastMessageGuid start a fresh count each cycle. A
        /// short send clears LastMessageGuid, so replies to the just-generated ID no longer match.
        /// The caller does not check the result.
        /// </summary>
        private static bool SendHelloMessage (UdpClient client, int helloPort, int copyPort)
        {
            NetCheckMsgHello hm;
            hm = new NetCheckMsgHello ();

            // Reset Instance list for next time we receive call for our copies
            Instances.Clear();
            
            hm.Header.Version   = NetCheckMsgVersion;
            hm.Header.Type      = NetCheckHelloMsgID;
            
            hm.FirstNum         = FirstSNComponent;
            hm.SecondNum        = SecondSNComponent;
            
            hm.AppVers          = MajorVersion;
            hm.AppID            = AppGuid;
            hm.InstID           = InstanceGuid;
            
            hm.Platform         = (byte)RunningPlatform;
            
            hm.ReplyPort        = (ushort)copyPort;
            
            LastMessageGuid         = Guid.NewGuid();
            hm.MsgID            = LastMessageGuid;
            
            IPEndPoint e        = new IPEndPoint (BroadcastAddress, helloPort);
            byte[] buffer       = hm.ToByteArray();
            int len             = client.Send (buffer, buffer.Length, e);
            
            bool r              = buffer.Length == len;

            if (!r) {
                LastMessageGuid     = Guid.Empty;
            }
            
            return r;
        }
        
        /// <summary>
        /// Only a hello with a nonzero version gets the full 512-byte reply. For version 0 the
        /// length stays 0 and an empty datagram is sent, which the receiver's decoder cannot read.
        /// Returns whether the sent count equals the length asked for.
        /// </summary>
        private static bool SendCopyMessage (UdpClient client, IPEndPoint copyEndPoint, uint version, Guid msgID)
        {
            int len = 0;

            NetCheckMsgCopy cm = new NetCheckMsgCopy ();
            cm.Header   = new NetCheckMsgHeader {
                Version = version,
                Type    = NetCheckCopyMsgID
            };
            
            cm.InstID       = InstanceGuid;
            cm.HelloID      = msgID;
            
            byte[] data     = cm.ToByteArray();
            if (version > 0) {
                len = data.Length;
            }
            int size        = client.Send (data, len, copyEndPoint);
            
            Logger.DebugFormat (CultureInfo.InvariantCulture, "SendCopyMessage Sent: {0}", cm.ToString());
            return len == size;
        }
        #endregion // Private Support methods

        #region General utility functions used in above methods       
        /// <summary>
        /// The MemoryStream wraps the given array, so reads come straight from the caller's buffer.
        /// </summary>
        private static BinaryReader ByteArrayToBinaryReader (byte[] data)
        {
            BinaryReader bp = new BinaryReader (new MemoryStream (data));
            bp.BaseStream.Position = 0;

            return bp;
        }

        /// <summary>
        /// The stream wraps the caller's fixed array, so every write lands in that buffer and
        /// cannot grow it.
        /// </summary>
        private static BinaryWriter ByteArrayToBinaryWriter (byte[] data)
        {
            BinaryWriter bp = new BinaryWriter (new MemoryStream (data));
            bp.BaseStream.Position = 0;

            return bp;
        }        

        /// <summary>
        /// XORs each byte with the AppGuid byte at index i mod 16; for example, byte 17 uses key
        /// byte 1. The same call undoes itself. dataLen must not exceed data.Length.
        /// </summary>
        private static void ObscureData (int dataLen, ref byte[] data)
        {
            byte [] key = AppGuid.ToByteArray();

            for (uint i = 0; i < dataLen; ++i) {
                data [i] ^= key [i % key.Length];
            }
        }
        
        /// <summary>
        /// Retries only when the draw equals the hello port, so the result is always in 49152 to
        /// 65534 and differs from helloPort.
        /// </summary>
        private static int GetCopyPortNumber (int helloPort)
        {
            int port = 0;
            // Avoid using the port number used for the hello messages.
            // Also keep away from any well know ports.
            do {
                port = GetRandomPortNumber (49152, 65535);
            } while (port == helloPort);
            
            return port;
        }
        
        /// <summary>
        /// Random.Next excludes max, so 65535 is never returned here.
        /// </summary>
        private static int GetRandomPortNumber (int min, int max)
        {
            return Rand.Next (min, max);
        }
        
        /// <summary>
        /// Counts whole two-hour windows since a fixed UTC epoch and adds the app offset. It then
        /// applies five rounds of p = (58381 * p + 3463) mod 16384 and returns 49152 + p, a port
        /// from 49152 to 65535. For example, a first round starting from 0 gives 3463. Copies whose
        /// clocks fall in different windows choose different ports.
        /// </summary>
        private static int GetHelloPortNumber ()
        {
            uint portIndex  = 0;
            
            DateTime epoch = new DateTime (2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan span = DateTime.UtcNow - epoch;
            portIndex = (uint) (span.TotalSeconds / 60.0 / 60.0 / 2.0);
            portIndex += GetNetCheckPortOffset();

            for (int i = 0; i < 5; i++) {
                // ulong arithmetic keeps 58381 times a full 32-bit index from overflowing; after
                // the first round the index is below 16384.
                portIndex = (uint) (((58381ul * portIndex) + 3463ul) % 16384);
            }

            return 49152 + ((int) portIndex);
        }
        
        /// <summary>
        /// Sums the 16 GUID bytes to give a value from 0 to 4080, so different app GUIDs usually
        /// land on different hello ports.
        /// </summary>
        private static UInt32 GetNetCheckPortOffset()
        {
            UInt32 sum = 0U;

            int index = 0;
            byte[] buffer = AppGuid.ToByteArray();
            
            for (index = 0; index < buffer.Length; ++index)
                sum += buffer[index];
                
            return sum;
        }
        
        /// <summary>
        /// Duplicate InstIDs are not added again, but the threshold check runs on every counted
        /// reply, so the event can fire repeatedly in one cycle. With MaxCopies 1, the first other
        /// copy that answers triggers it.
        /// </summary>
        private static void AddAppInstance (Guid instance)
        {
            if (!Instances.Contains (instance)) {
                Instances.Add (instance);
            }
            
            Logger.DebugFormat (CultureInfo.InvariantCulture, "AddAppInstance(MaxCopies: {0}): {1}", MaxCopies, Instances.Count.ToString());
            
            if (Instances.Count >= MaxCopies && NetEvent != null) {
                string message1 = "Licence Violation";
                string message2 = "It has been detected more active copies of this program than were permitted by your licence, and was therefore forced to quit.\n\nPlease contact ZalsaTor Software Ltd to increase your user limit.";
                NetEventArgs e = new NetEventArgs ();
                e.Message = message1;
                e.Details = message2;
                // Handlers run on NetCheckThread, not on the caller's thread.
                NetEvent(null, e);
            }
        }
        #endregion // General utility fuinctions used in above methods
       
        
        #region Logging Properties
        /// <summary>
        /// The logger is created on first use and reused afterwards.
        /// </summary>
        static ILog Logger
        {
            get {
                if (_Log == null) {
                    _Log = LogManager.GetLogger(typeof(NetCheck));
                }
                return _Log;
            }
        }
        #endregion // Logging Properties
        
	}
}
