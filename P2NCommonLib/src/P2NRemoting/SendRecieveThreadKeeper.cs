/*
 * Runs one remoting request over the native client on a worker thread and hands the reply back to
 * the remoting sink stack. The constructor serializes the request, adds itself to the sink's
 * keeper list and starts the thread. AsyncHandler then waits on an event that the thread always
 * sets, and either deserializes the reply and passes it on or dispatches the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace P2NCommonLib.P2NRemoting
{
    class SendRecieveThreadKeeper : IDisposable
    {
        private P2NClientChannelSink clientSink = null;
        private Thread SendRecieveThread = null;
        private byte[] sendbuffer = null;
        private byte[] receivebuffer= null;
        /// <summary>
        /// Signaled once by the worker thread, whether or not the send succeeded; AsyncHandler
        /// blocks on it.
        /// </summary>
        private ManualResetEvent receiveEvent = new ManualResetEvent(false);
        private bool disposed = false;
        /* Constructeur */
        public SendRecieveThreadKeeper(P2NClientChannelSink clientSink, ChannelP2NData data)
        {
            this.clientSink = clientSink;
            this.clientSink.SendRecieveKeepers.Add(this);

            /*pour le thread*/
            using (MemoryStream memoryStream = new MemoryStream())
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, data);
                // Rewinds and reads the whole stream, so sendbuffer holds exactly the serialized
                // bytes.
                sendbuffer = new byte[memoryStream.Length];
                memoryStream.Seek(0, SeekOrigin.Begin);
                memoryStream.Read(sendbuffer, 0, sendbuffer.Length);
                memoryStream.Close();
            }
            SendRecieveThread = new Thread(new ThreadStart(this.RunSendRecieveThread));
            SendRecieveThread.Start();
        }
        private void RunSendRecieveThread()
        {
            try
            {
                // Reset so that any failure below leaves null, which AsyncHandler reports as no
                // response.
                this.receivebuffer = null;
                P2NCommonLib.ClientServer.P2BufferObject sendobj = new P2NCommonLib.ClientServer.P2BufferObject();
                P2NCommonLib.ClientServer.P2BufferObject recobj = new P2NCommonLib.ClientServer.P2BufferObject();
                sendobj.ObjectBuffer = this.sendbuffer;
                // Blocks this thread until the native client returns; the client is shared through
                // the sink.
                this.clientSink.client.SendAndWaitDefault(sendobj, recobj);
                // An empty reply reads back as null from ObjectBuffer and is handled like a failed
                // send.
                this.receivebuffer = recobj.ObjectBuffer;

            }
            catch
            { 
                /* there is an error our sending*/
            }
            finally
            {
                // Set in finally so AsyncHandler never waits forever when the send throws.
                receiveEvent.Set();
            }
            /*fin thread*/
        }
        public void AsyncHandler(System.Runtime.Remoting.Channels.IClientChannelSinkStack sinkStack)
        {
            try
            {
                this.receiveEvent.WaitOne();
                /*test reception null*/
                if (receivebuffer == null)
                {
                    throw new P2NRemotingException("No response from server");
                }
                /*get message from bytes*/
                using (MemoryStream memoryStream = new MemoryStream(this.receivebuffer))
                {
                    IFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new ChannelP2NDataBinder();
                    ChannelP2NData data = (ChannelP2NData)formatter.Deserialize(memoryStream);
                    memoryStream.Close();
                    /*send back to Remoting chanel*/
                    sinkStack.AsyncProcessResponse(data.header, data.stream);
                }
                /*remove connection */
                clientSink.SendRecieveKeepers.Remove(this);
            }
            catch (Exception e)/* receive or send throws an exception*/
            {
                // Any failure, including the missing-reply case, goes to the sink stack; the
                // keeper is removed from the sink's list only on the success path.
                if (sinkStack != null)
                {
                    sinkStack.DispatchException(e);
                }
            }
        }
        #region IDisposable Membres

        public void Dispose()
        {
            if (disposed == false)
            {
                // Aborts the worker only if it is still blocked in the send; the disposed flag
                // makes repeat calls, including the finalizer's, do nothing.
                if (this.SendRecieveThread.IsAlive)
                {
                    this.SendRecieveThread.Abort();
                }
                disposed = true;
            }
        }

        #endregion
        ~SendRecieveThreadKeeper()
        {
            Dispose();
        }
    }
}
