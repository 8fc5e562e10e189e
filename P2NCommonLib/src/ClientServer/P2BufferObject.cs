/*
 * Wraps a native buffer object that carries a numeric type tag and a byte payload, copying bytes
 * between managed arrays and native memory on every read or write. Instances made by the public
 * constructors own their native object and free it in Dispose or the finalizer, while instances
 * made from an existing handle only borrow it. Every accessor checks the handle first, so a
 * wrapper whose native object was not created or was already freed acts as empty and makes no
 * native call.
 */
using System;
using System.Runtime.InteropServices;

namespace P2NCommonLib.ClientServer
{
    public class P2BufferObject : IDisposable
    {
        [DllImport("P2NCommonNative", EntryPoint = "create_IP2BufferObject")]
        private static extern IntPtr create_IP2BufferObject();
        [DllImport("P2NCommonNative", EntryPoint = "free_IP2BufferObject")]
        private static extern void free_IP2BufferObject(IntPtr self);
        [DllImport("P2NCommonNative", EntryPoint = "getBufferType_IP2BufferObject")]
        private static extern uint getBufferType_IP2BufferObject(IntPtr self);
        [DllImport("P2NCommonNative", EntryPoint = "setBufferType_IP2BufferObject")]
        private static extern void setBufferType_IP2BufferObject(IntPtr self,uint type);
        [DllImport("P2NCommonNative", EntryPoint = "rawData_IP2BufferObject")]
        private static extern IntPtr rawData_IP2BufferObject(IntPtr self);
        [DllImport("P2NCommonNative", EntryPoint = "size_IP2BufferObject")]
        private static extern UInt32 size_IP2BufferObject(IntPtr self);
        [DllImport("P2NCommonNative", EntryPoint = "write_IP2BufferObject")]
        private static extern void write_IP2BufferObject(IntPtr self,IntPtr buffer,UInt32 bufferSize);

        /// <summary>
        /// Native handle; IntPtr.Zero means there is no object, either because creation returned
        /// zero or because Dispose already freed it.
        /// </summary>
        internal IntPtr self = IntPtr.Zero;
        /// <summary>
        /// Set only by the public constructor, for wrappers that created their own native object;
        /// Dispose frees the handle only when this is true.
        /// </summary>
        internal bool needdisposing = false;

        public P2BufferObject() :this(CallBackType.DefaultCallBack, null)
        {
        }
        public P2BufferObject(CallBackType callbackType, byte[] buffer)
        {
            self = create_IP2BufferObject();
            if (self != IntPtr.Zero)
                setBufferType_IP2BufferObject(self,(UInt32)callbackType);
            if (buffer != null && self != IntPtr.Zero)
            {
                // The payload is staged in a CoTaskMem block because the native write takes a raw
                // pointer; the block lives only for the duration of that call.
                IntPtr rawdata = Marshal.AllocCoTaskMem(buffer.Length);
                Marshal.Copy(buffer, 0, rawdata, buffer.Length);
                write_IP2BufferObject(self, rawdata, (UInt32)buffer.Length);
                Marshal.FreeCoTaskMem(rawdata);
            }
            needdisposing = true;
        }
        /// <summary>
        /// Wraps a handle owned by native code, as passed into the client and server callbacks;
        /// with needdisposing false, neither Dispose nor the finalizer frees it.
        /// </summary>
        internal P2BufferObject(IntPtr self)
        {
            this.self = self;
            needdisposing = false;
        }
        public CallBackType ObjectType
        {
            get
            {
                // DefaultCallBack is returned when there is no native object.
                CallBackType type = CallBackType.DefaultCallBack;
                if (self != IntPtr.Zero)
                {
                    type = (CallBackType)getBufferType_IP2BufferObject(self);
                }
                return type;
            }
            set
            {
                if (self != IntPtr.Zero)
                {
                    setBufferType_IP2BufferObject(self, (UInt32)value);
                }
            }
        }
        public byte[] ObjectBuffer
        {
            get
            {
                byte[] buffer = null;
                if (self != IntPtr.Zero)
                {
                    IntPtr rawdata = rawData_IP2BufferObject(self);
                    UInt32 length = size_IP2BufferObject(self);
                    // A zero-length payload reads back as null, just like a missing handle, so
                    // callers cannot tell an empty buffer from no buffer.
                    if (length > 0)
                    {
                        buffer = new byte[length];
                        Marshal.Copy(rawdata, buffer, 0, (int)length);

                    }
                }
                return buffer;
            }
            set
            {
                if (value == null)
                {
                    if (self != IntPtr.Zero)
                    {
                        // Null is passed to native code as a zero pointer with size zero.
                        write_IP2BufferObject(self,IntPtr.Zero, 0);
                    }
                }
                else
                {
                    if (self != IntPtr.Zero)
                    {
                        IntPtr rawdata = Marshal.AllocCoTaskMem(value.Length);
                        Marshal.Copy(value, 0, rawdata, value.Length);
                        write_IP2BufferObject(self, rawdata, (UInt32)value.Length);
                        Marshal.FreeCoTaskMem(rawdata);
                    }
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The handle is zeroed after freeing, so a later call from the finalizer does nothing.
            if (self != IntPtr.Zero && this.needdisposing==true)
            {
                free_IP2BufferObject(self);
                self = IntPtr.Zero;
            }
        }

        #endregion
        ~P2BufferObject()
        {
            Dispose();
        }
    }
}
