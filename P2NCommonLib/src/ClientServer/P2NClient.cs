/*
 * Managed front end to a native client that connects to a server by IPv4 address and port, sends
 * requests and blocks for replies, and receives asynchronous messages. Connect turns the dotted
 * address into a 32-bit integer before calling native code. The send methods pass the stored
 * client id and the handles of P2BufferObject wrappers, so replies land directly in the caller's
 * output object. Asynchronous messages arrive through private delegates registered with the native
 * client; these wrap the raw arguments and forward them to the public handlers set through the
 * callback properties. Every member checks the native handle first, so after Dispose the object
 * returns defaults and ignores setters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace P2NCommonLib.ClientServer
{
    public class P2NClient : IDisposable
    {
        [DllImport("P2NCommonNative", EntryPoint = "Create_P2NClient")]
        private static extern IntPtr    Create_P2NClient();

        [DllImport("P2NCommonNative", EntryPoint = "Free_P2NClient")]
        private static extern void      Free_P2NClient(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "GetTimeOut_P2NClient")]
        private static extern Int32     GetTimeOut_P2NClient(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "SetTimeOut_P2NClient")]
        private static extern void      SetTimeOut_P2NClient(IntPtr self,Int32 timeout);
    
        [DllImport("P2NCommonNative", EntryPoint = "IsConnected_P2NClient")]
        private static extern Int32     IsConnected_P2NClient(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "Connect_P2NClient")]
        private static extern Int32     Connect_P2NClient(IntPtr self, UInt32 address, UInt16 port);

        [DllImport("P2NCommonNative", EntryPoint = "Disconnect_P2NClient")]
        private static extern void      Disconnect_P2NClient(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "RegisterClientDefaultCallBack_P2NClient")]
        private static extern void      RegisterClientDefaultCallBack_P2NClient(IntPtr p2nclient,InternalAsynchClientDefaultCallBackDelegate callback);

        [DllImport("P2NCommonNative", EntryPoint = "RegisterClientXMLCallBack_P2NClient")]
        private static extern void      RegisterClientXMLCallBack_P2NClient(IntPtr p2nclient,InternalAsynchClientXMLCallBackDelegate callback);

        [DllImport("P2NCommonNative", EntryPoint = "SendAndWaitDefault_P2NClient")]
        private static extern Int32     SendAndWaitDefault_P2NClient(IntPtr p2nclient, UInt32 clientPid,IntPtr indata, IntPtr outdata);

        [DllImport("P2NCommonNative", EntryPoint = "SendAndWaitXML_P2NClient")]
        private static extern Int32     SendAndWaitXML_P2NClient(IntPtr p2nclient, UInt32 clientPid,IntPtr xmldata, UInt32 xmldatalength,IntPtr outdata);

        /*parameters then delegates*/
        internal IntPtr self = IntPtr.Zero;
        /// <summary>
        /// Id sent with every SendAndWait call; it can be changed between calls through ClientPid.
        /// </summary>
        private UInt32 clientPid = 0;
        /// <summary>
        /// Set by Connect only when the native connect succeeds, and reset to empty and 0 when it
        /// fails.
        /// </summary>
        private string conaddress = "";
        private UInt16 conport = 0;
        /// <summary>
        /// Signatures native code calls back with raw pointers; the adapters pass this instance to
        /// the public handlers instead of the client pointer they receive.
        /// </summary>
        private delegate void InternalAsynchClientDefaultCallBackDelegate(IntPtr client, IntPtr pIP2BufferObject);
        private delegate void InternalAsynchClientXMLCallBackDelegate(IntPtr client, IntPtr xml, UInt32 length);
        /// <summary>
        /// These fields keep the delegates handed to native code alive as long as the object lives,
        /// so the garbage collector cannot collect them while the native client may still call
        /// them.
        /// </summary>
        private InternalAsynchClientXMLCallBackDelegate     internalAsynchClientXMLCallBack     = null;
        private InternalAsynchClientDefaultCallBackDelegate internalAsynchClientDefaultCallBack = null;
        public delegate void AsynchClientDefaultCallBackDelegate(P2NClient client, P2BufferObject inobj);
        public delegate void AsynchClientXMLCallBackDelegate(P2NClient client,string xml);
        private AsynchClientDefaultCallBackDelegate asynchClientDefaultCallBack = null;
        private AsynchClientXMLCallBackDelegate     asynchClientXMLCallBack     = null;

        /*constructor*/
        public P2NClient(UInt32 clientPid)
        {
            self = P2NClient.Create_P2NClient();
            this.clientPid = clientPid;
            // Both adapters are built once here and reused by every registration in the callback
            // setters.
            internalAsynchClientDefaultCallBack = new InternalAsynchClientDefaultCallBackDelegate(InternalAsynchClientDefaultCallBack);
            internalAsynchClientXMLCallBack     = new InternalAsynchClientXMLCallBackDelegate(InternalAsynchClientXMLCallBack);
        }
        /*methods*/
        public bool Connect(string ipaddress, UInt16 port)
        {
            bool connected = false;
            if (self != IntPtr.Zero)
            {
                /*Decodage de l'adresse IP*/
                Match matchip = Regex.Match(ipaddress, @"(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})");
                // The pattern is not anchored, so the first run of four dot-separated groups of
                // one to three digits anywhere in the string is used; a string without one throws
                // ArgumentException.
                if (!matchip.Success)
                {
                    throw new ArgumentException("Bad IP Address");
                }
                /*encodage en entier*/
                UInt32 cip = 0;
                // Packs the four groups with the first group in the top byte: groups 1, 2, 3, 4
                // give 1*2^24 + 2*2^16 + 3*2^8 + 4 = 16909060.
                cip += UInt32.Parse(matchip.Groups[4].Value);
                cip += UInt32.Parse(matchip.Groups[3].Value) * (UInt32)Math.Pow(2, 8);
                cip += UInt32.Parse(matchip.Groups[2].Value) * (UInt32)Math.Pow(2, 16);
                cip += UInt32.Parse(matchip.Groups[1].Value) * (UInt32)Math.Pow(2, 24);
                // Native code reports success with a positive value.
                connected = P2NClient.Connect_P2NClient(self, cip, port) > 0;

                if (connected)
                {
                    conaddress = ipaddress;
                    conport = port;
                }
                else
                {
                    conaddress = "";
                    conport = 0;
                }
            }
            return connected;
        }
        /// <summary>
        /// Leaves ConnectedAddress and ConnectedPort as they were.
        /// </summary>
        public void Disconect()
        {
            if (self != IntPtr.Zero)
            {
                P2NClient.Disconnect_P2NClient(self);
            }
        }
        public bool SendAndWaitDefault(P2BufferObject inobj, P2BufferObject outobj)
        {
            bool done = false;
            if (self != IntPtr.Zero)
            {
                // Blocks until the native call returns, and the reply is written into outobj's
                // native object; a null inobj or outobj throws NullReferenceException before
                // native code is reached.
                done = P2NClient.SendAndWaitDefault_P2NClient(self, clientPid, inobj.self, outobj.self) > 0;
            }
            return done;
        }
        public bool SendAndWaitXML(string xml, P2BufferObject outobj)
        {
            bool done = false;
            if (self != IntPtr.Zero)
            {
                IntPtr pxml = Marshal.StringToCoTaskMemAnsi(xml);
                // The string is copied to ANSI memory for the call and freed right after; the
                // length passed is the string's character count.
                done = P2NClient.SendAndWaitXML_P2NClient(self, clientPid, pxml, (UInt32)xml.Length, outobj.self) > 0;
                Marshal.FreeCoTaskMem(pxml);
            }
            return done;
        }
        private void InternalAsynchClientDefaultCallBack(IntPtr client,IntPtr pIP2BufferObject)
        {
            if (asynchClientDefaultCallBack != null)
            {
                // The wrapper borrows the native buffer, so managed code never frees it.
                P2BufferObject inobj = new P2BufferObject(pIP2BufferObject);
                asynchClientDefaultCallBack(this, inobj);
            }
        }
        private void InternalAsynchClientXMLCallBack(IntPtr client, IntPtr xml,UInt32 length)
        { 
            if (asynchClientXMLCallBack != null)
            {
                // Copies exactly length bytes of ANSI text instead of searching for a terminator.
                string xmlText=Marshal.PtrToStringAnsi(xml,(int)length);
                this.asynchClientXMLCallBack(this, xmlText);
            }
        }
        /*properties*/
        public Int32 TimeOut
        {
            get
            {
                Int32 t = 0;
                if (self != IntPtr.Zero)
                {
                    // Returns 0 when there is no native client.
                    t = P2NClient.GetTimeOut_P2NClient(self);
                }
                return t;
            }
            set
            {
                if (self != IntPtr.Zero)
                {
                    P2NClient.SetTimeOut_P2NClient(self, value);
                }
            }
        }
        public Boolean IsConnected
        {
            get
            {
                bool connected=false;
                if (self != IntPtr.Zero)
                {
                    connected = P2NClient.IsConnected_P2NClient(self) > 0;
                }
                return connected;
            }
        }
        public UInt32 ClientPid
        {
            get
            {
                return clientPid;
            }
            set
            {
                clientPid = value;
            }
        }
        public String ConnectedAddress
        {
            get
            {
                return conaddress;
            }
        }
        public UInt16 ConnectedPort
        {
            get
            {
                return conport;
            }
        }
        public AsynchClientDefaultCallBackDelegate AsynchClientDefaultCallBack
        {
            get
            {
                return asynchClientDefaultCallBack;
            }
            set
            {
                // With no native client the new handler is dropped, so the getter keeps returning
                // the old value.
                if (self != IntPtr.Zero)
                {
                    asynchClientDefaultCallBack = value;
                    if (value != null)
                    {
                        // The private adapter is registered instead of the user's delegate because
                        // native code calls with raw pointers; passing null unregisters it.
                        P2NClient.RegisterClientDefaultCallBack_P2NClient(self, internalAsynchClientDefaultCallBack);
                    }
                    else
                    {
                        P2NClient.RegisterClientDefaultCallBack_P2NClient(self, null);
                    }
                }
            }
        }
        public AsynchClientXMLCallBackDelegate AsynchClientXMLCallBack
        {
            get
            {
                return asynchClientXMLCallBack;
            }
            set
            {
                // Same rule as the default callback: the setter is ignored without a native
                // client, and null unregisters the native hook.
                if (self != IntPtr.Zero)
                {
                    asynchClientXMLCallBack = value;
                    if (value != null)
                    {
                        P2NClient.RegisterClientXMLCallBack_P2NClient(self, internalAsynchClientXMLCallBack);
                    }
                    else
                    {
                        P2NClient.RegisterClientXMLCallBack_P2NClient(self, null);
                    }
                }
            }
        }
        /*destructor*/
        public void Dispose()
        {
            if (self != IntPtr.Zero)
            {
                // Disconnects while the handle is still valid, then frees and zeroes it so the
                // finalizer's later call does nothing.
                if (IsConnected)
                {
                    Disconect();
                }
                P2NClient.Free_P2NClient(self);
                self = IntPtr.Zero;
            }
        }
        ~P2NClient()
        {
            Dispose();
        }
    }
}
