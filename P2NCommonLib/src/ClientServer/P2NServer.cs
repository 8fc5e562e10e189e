/*
 * Managed front end to a native server that listens on an IPv4 address and port, checks the ids of
 * connecting clients, and answers binary or XML requests. The constructor parses the address,
 * creates the native server and records it in a static table keyed by handle. Start and Stop then
 * run it, and Dispose stops, unregisters and frees it. Requests reach managed code through private
 * delegates registered with the native server; these wrap the raw pointers in borrowing
 * P2BufferObject instances and pass them to the public handlers, whose writes to the output object
 * go straight into the native reply. The server can also push messages to a client by id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections;

namespace P2NCommonLib.ClientServer
{
    public class P2NServer : IDisposable
    {
        [DllImport("P2NCommonNative", EntryPoint = "Create_P2NServer")]
        private static extern IntPtr Create_P2NServer(UInt32 address, UInt16 port);
        [DllImport("P2NCommonNative", EntryPoint = "Free_P2NServer")]
        private static extern void   Free_P2NServer(IntPtr self);
        [DllImport("P2NCommonNative", EntryPoint = "IsStarted_P2NServer")]
        private static extern Int32  IsStarted_P2NServer(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "Start_P2NServer")]
        private static extern Int32 Start_P2NServer(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "Stop_P2NServer")]
        private static extern void Stop_P2NServer(IntPtr self);

        [DllImport("P2NCommonNative", EntryPoint = "RegisterCheckPidCallBack_P2NServer")]
        private static extern void RegisterCheckPidCallBack_P2NServer(IntPtr self,InternalCheckPidCallBackDelegate callback);
        [DllImport("P2NCommonNative", EntryPoint = "RegisterServerDefaultCallBack_P2NServer")]
        private static extern void RegisterServerDefaultCallBack_P2NServer(IntPtr self,InternalServerDefaultCallBackDelegate callback);

        [DllImport("P2NCommonNative", EntryPoint = "RegisterServerXMLCallBack_P2NServer")]
        private static extern void RegisterServerXMLCallBack_P2NServer(IntPtr self,InternalServerXMLCallBackDelegate callback);


        [DllImport("P2NCommonNative", EntryPoint = "SendToClientDefault_P2NServer")]
        private static extern void SendToClientDefault_P2NServer(IntPtr p2nserver,UInt32 clientPid,IntPtr data);

        [DllImport("P2NCommonNative", EntryPoint = "SendToClientXML_P2NServer")]
        private static extern void SendToClientXML_P2NServer(IntPtr p2nserver,UInt32 clientPid,IntPtr xmldata,UInt32 xmldatasize);


        /*Param then delegates*/
        private static Hashtable servers = new Hashtable();
        /// <summary>
        /// Native handle, also the key under which this instance is stored in servers; while that
        /// entry exists the static table keeps the instance reachable, so its finalizer cannot run
        /// before Dispose removes it.
        /// </summary>
        internal IntPtr self = IntPtr.Zero;

        /// <summary>
        /// Copies of the constructor arguments, reported by IpAddress and Port; Stop and Dispose do
        /// not clear them.
        /// </summary>
        private string ipaddress="";
        private UInt16 port = 0;

        /// <summary>
        /// The check adapter answers native code with an int: 1 accepts the client id and 0 rejects
        /// it.
        /// </summary>
        private delegate int InternalCheckPidCallBackDelegate(UInt32 clientPid);
        private delegate void InternalServerDefaultCallBackDelegate(IntPtr server, UInt32 clientPid, IntPtr inP2BufferObject, IntPtr outP2BufferObject);
        private delegate void InternalServerXMLCallBackDelegate(IntPtr server, UInt32 clientPid, IntPtr xml, UInt32 xmlsize, IntPtr outP2BufferObject);

        /// <summary>
        /// Held in fields for the object's lifetime so the delegates handed to native code stay
        /// alive while the native server may call them.
        /// </summary>
        private InternalCheckPidCallBackDelegate      internalCheckPidCallBack     = null;
        private InternalServerDefaultCallBackDelegate internalServerDefaultCallBack= null;
        private InternalServerXMLCallBackDelegate     internalServerXMLCallBack    = null;

        public delegate bool CheckPidCallBackDelegate(UInt32 clientPid);
        public delegate void ServerDefaultCallBackDelegate(P2NServer server,UInt32 clientPid,P2BufferObject inobj,P2BufferObject outobj);
        public delegate void ServerXMLCallBackDelegate(P2NServer server,UInt32 clientPid,string xml,P2BufferObject outobj);
        
        private CheckPidCallBackDelegate checkPidCallBack = null;
        private ServerDefaultCallBackDelegate serverDefaultCallBack = null;
        private ServerXMLCallBackDelegate serverXMLCallBack = null;

        /*Constructor*/
        public P2NServer(string ipaddress,UInt16 port)
        {
            /*decodage de l'adresse IP*/
            Match matchip = Regex.Match(ipaddress, @"(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})");
            if (!matchip.Success)
            {
                throw new ArgumentException("Bad IP Address");
            }
            UInt32 cip=0;
            // Same packing as P2NClient.Connect: groups 1, 2, 3, 4 give 16909060.
            cip +=  UInt32.Parse(matchip.Groups[4].Value);
            cip += UInt32.Parse(matchip.Groups[3].Value) * (UInt32)Math.Pow(2, 8);
            cip += UInt32.Parse(matchip.Groups[2].Value) * (UInt32)Math.Pow(2, 16);
            cip += UInt32.Parse(matchip.Groups[1].Value) * (UInt32)Math.Pow(2, 24);

            // Creation and starting are separate native calls, and only Start reports success.
            self = P2NServer.Create_P2NServer(cip,port);
            // Hashtable.Add throws ArgumentException if another live instance is already stored
            // under the same handle value.
            P2NServer.servers.Add(self, this);
            this.ipaddress = ipaddress;
            this.port = port;
            internalCheckPidCallBack      = new InternalCheckPidCallBackDelegate(InternalCheckPidCallBack);
            internalServerDefaultCallBack = new InternalServerDefaultCallBackDelegate(InternalServerDefaultCallBack);
            internalServerXMLCallBack     = new InternalServerXMLCallBackDelegate(InternalServerXMLCallBack);
        }
        /*methods*/
        public bool Start()
        {
            bool done = false;
            if (self != IntPtr.Zero)
            {
                // A positive native result means the server started.
                done=P2NServer.Start_P2NServer(self)>0;
            }
            return done;
        }
        public void Stop()
        {
            if (self != IntPtr.Zero)
            {
                P2NServer.Stop_P2NServer(self);
            }
        }
        public void SendToClientDefault(UInt32 clientPid,P2BufferObject obj)
        {
            if (self != IntPtr.Zero)
            {
                // The native call returns nothing, so delivery to clientPid is not reported back.
                P2NServer.SendToClientDefault_P2NServer(self, clientPid, obj.self);
            }
        }
        public void SendToClientXML(UInt32 clientPid,string xml)
        {
            if (self != IntPtr.Zero)
            {
                IntPtr pxml=Marshal.StringToCoTaskMemAnsi(xml);
                // The string is copied to ANSI memory for the call and freed right after; the size
                // passed is the character count.
                P2NServer.SendToClientXML_P2NServer(self, clientPid,pxml,(UInt32)xml.Length);
                Marshal.FreeCoTaskMem(pxml);
            }
        }
        /*Internal internal CallBack*/
        private int InternalCheckPidCallBack(UInt32 clientPid)
        {
            if (checkPidCallBack != null)
            {
                // The handler's bool becomes 1 or 0 for native code.
                if (checkPidCallBack(clientPid))
                {
                    return 1;
                }
                return 0;
            }
            // Accepts when no handler is stored.
            return 1; /*accept all*/
        }
        private void InternalServerDefaultCallBack(IntPtr server,UInt32 clientPid, IntPtr inP2BufferObject,IntPtr outP2BufferObject)
        {
            if (this.serverDefaultCallBack != null)
            {
                // Both wrappers borrow objects owned by the native server; the handler answers by
                // writing into outobj, for example through its ObjectBuffer setter, which copies
                // into the native reply object.
                P2BufferObject inobj = new P2BufferObject(inP2BufferObject);
                P2BufferObject outobj = new P2BufferObject(outP2BufferObject);
                this.serverDefaultCallBack(this, clientPid, inobj, outobj);
            }
        }
        private void InternalServerXMLCallBack(IntPtr server,UInt32 clientPid, IntPtr xml,UInt32 xmlsize, IntPtr outP2BufferObject)
        {
            if (this.serverXMLCallBack != null)
            {
                // Copies exactly xmlsize bytes of ANSI text.
                string xmlText= Marshal.PtrToStringAnsi(xml, (int)xmlsize);
                // Only an output wrapper is made here, since the request arrives as text.
                P2BufferObject outobj = new P2BufferObject(outP2BufferObject);
                this.serverXMLCallBack(this, clientPid, xmlText, outobj);
            }
        }
        /*Properties*/
        public String IpAddress
        {
            get
            {
                return ipaddress;
            }
        }
        public UInt16 Port
        {
            get
            {
                return port;
            }
        }
        public Boolean IsStarted
        {
            get
            {
                bool started=false;
                if (self != IntPtr.Zero)
                {
                    // Native code reports a running server with a positive value.
                    started= P2NServer.IsStarted_P2NServer(self)>0;
                }
                return started;
            }
        }
        public CheckPidCallBackDelegate CheckPidCallBack
        {
            get
            {
                return checkPidCallBack;
            }
            set
            {
                // Without a native server the handler is dropped and the getter keeps the old one.
                if (self != IntPtr.Zero)
                {
                    checkPidCallBack = value;
                    if (value != null)
                    {
                        // The private adapter is registered instead of the user's delegate because
                        // native code calls with raw arguments; null unregisters it.
                        P2NServer.RegisterCheckPidCallBack_P2NServer(self, internalCheckPidCallBack);
                    }
                    else
                    {
                        P2NServer.RegisterCheckPidCallBack_P2NServer(self, null);
                    }
                }
            }
        }
        public ServerDefaultCallBackDelegate ServerDefaultCallBack
        {
            get
            {
                return serverDefaultCallBack;
            }
            set
            {
                if (self != IntPtr.Zero)
                {
                    // Replacing one non-null handler with another re-registers the same adapter,
                    // which reads this field on each call.
                    this.serverDefaultCallBack = value;
                    if (value != null)
                    {
                        P2NServer.RegisterServerDefaultCallBack_P2NServer(self, internalServerDefaultCallBack);
                    }
                    else
                    {
                        P2NServer.RegisterServerDefaultCallBack_P2NServer(self, null);
                    }
                }
            }
        }
        public ServerXMLCallBackDelegate ServerXMLCallBack
        {
            get
            {
                return serverXMLCallBack;
            }
            set
            {
                if (self != IntPtr.Zero)
                {
                    // Ignored without a native server; null unregisters the native hook.
                    this.serverXMLCallBack = value;
                    if (value != null)
                    {
                        P2NServer.RegisterServerXMLCallBack_P2NServer(self, internalServerXMLCallBack);
                    }
                    else
                    {
                        P2NServer.RegisterServerXMLCallBack_P2NServer(self, null);
                    }
                }
            }
        }
        /*destructor*/
        public void Dispose()
        {
            if (self != IntPtr.Zero)
            {
                // Stops a running server before freeing it, and removes the table entry while self
                // still holds the key.
                if (IsStarted)
                {
                    Stop();
                }
                servers.Remove(self);
                P2NServer.Free_P2NServer(self);
                // Zeroing the handle makes later calls, including the finalizer's, do nothing.
                self = IntPtr.Zero;
            }
        }
        ~P2NServer()
        {
            Dispose();
        }
    }
}
