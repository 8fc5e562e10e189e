using P2NCommonLib.ClientServer;

using System;

using System.Collections;

using System.IO;

using System.Runtime.Remoting.Channels;

using System.Runtime.Remoting.Messaging;

using System.Runtime.Serialization;

using System.Runtime.Serialization.Formatters.Binary;

using System.Threading;



namespace P2NCommonLib.P2NRemoting

{
    internal class P2NServerChannelSink : IServerChannelSink, IDisposable

    {

        private byte[] receivebuffer = null;



        private byte[] sendbuffer = null;



        private P2NServer server = null;

        private string ipaddress = null;

        private ushort port = 0;



        private ManualResetEvent receiveEvent = new ManualResetEvent(false);
        private ManualResetEvent sendEvent = new ManualResetEvent(false);
        private ManualResetEvent sendCompletedEvent = new ManualResetEvent(false);



        private IServerChannelSink m_NextSink = null;



        public P2NServerChannelSink(IServerChannelSink nextSink, string ipaddress, ushort port)
        {

            m_NextSink = nextSink;

            this.ipaddress = ipaddress;

            this.port = port;

            server = new P2NServer(ipaddress, port);



            server.ServerDefaultCallBack = new P2NServer.ServerDefaultCallBackDelegate(ServerDefaultCallBack);



            if (!server.Start())

                throw new P2NServerRemotingException("Can't start server");

        }



        public ServerProcessing ProcessMessage(
            IServerChannelSinkStack sinkStack,
            IMessage requestMsg,

            ITransportHeaders requestHeaders,

            Stream requestStream,

            out IMessage responseMsg,

            out ITransportHeaders responseHeaders,

            out Stream responseStream)
        {

            throw new System.NotSupportedException();

        }



        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, Object state,IMessage msg, ITransportHeaders headers, Stream stream)

        {

            //do Nothing

        }



        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, Object state, IMessage msg, ITransportHeaders headers)

        {

            return null;

        }



        public IServerChannelSink NextChannelSink

        {

            get { return m_NextSink; }

        }



        public System.Collections.IDictionary Properties

        {

            get { return null; }

        }



        internal void ListenAndProcessMessage()
        {
            while (true)
            {
                try
                {

                    ChannelP2NData request = WaitForClientAndGetChannelP2NData();

                    ITransportHeaders requestHeaders = request.header;

                    requestHeaders["__RequestUri"] = request.URI;

                    Stream requestStream = request.stream;



                    // now we can invoke the next sink - right after our channel

                    ServerChannelSinkStack sinkStack = new ServerChannelSinkStack();

                    sinkStack.Push(this, null);



                    IMessage dummy;



                    ITransportHeaders responseHeaders;

                    Stream responseStream;



                    ServerProcessing srvProcessing = m_NextSink.ProcessMessage(

                                sinkStack, // current recieve stack

                                null, //we have no IMessage here

                                requestHeaders,

                                requestStream,

                                out dummy,

                                out responseHeaders,

                                out responseStream);



                    // building up return information

                    ChannelP2NData responseData;



                    switch (srvProcessing)
                    {

                        case ServerProcessing.Complete:
                            sinkStack.Pop(this);

                            responseData = new ChannelP2NData(null, responseHeaders, responseStream);

                            RespondToClient(responseData);

                            break;

                        case ServerProcessing.Async:

                            sinkStack.StoreAndDispatch(m_NextSink, null);

                            // no later reply comes back on this link: an empty one releases the waiting callback

                            RespondToClient(new ChannelP2NData(null, null, null));

                            break;

                        case ServerProcessing.OneWay:

                            // Here we have a bit of a problem. Since we must terminate the call, and we cannot signal it to the other side.

                            // This is ( in this implementation ) a bad thing. ( We hand a responsibility to the client. )

                            // Actually this is not the case because we will never gain an ability to process such a message - we honor everything

                            // Because of this these calls get an empty reply, so that the waiting callback returns

                            RespondToClient(new ChannelP2NData(null, null, null));

                            break;

                        default:

                            // this cannot actually happen

                            continue;

                    }
                }
                catch (ThreadAbortException)
                {

                    throw;

                }
                catch (Exception)
                {

                    // a request that cannot be read or processed still gets an (empty) reply, so that

                    // its callback returns and the next request is served

                    RespondToClient(new ChannelP2NData(null, null, null));

                }
            }

        }





        protected ChannelP2NData WaitForClientAndGetChannelP2NData()
        {

            receiveEvent.WaitOne();

            // Deserialize this ChannelP2NData and return

            MemoryStream dataStream = new MemoryStream(receivebuffer);

            IFormatter formatter = new BinaryFormatter();

            formatter.Binder = new ChannelP2NDataBinder();

            ChannelP2NData data = (ChannelP2NData)formatter.Deserialize(dataStream);

            dataStream.Close();



            return data;

        }



        protected void RespondToClient(ChannelP2NData data)
        {

            // 序列化data

            IFormatter formatter = new BinaryFormatter();

            MemoryStream dataStream = new MemoryStream();



            formatter.Serialize(dataStream, data);

            sendbuffer = new byte[dataStream.Length];

            dataStream.Seek(0, SeekOrigin.Begin);

            dataStream.Read(sendbuffer, 0, sendbuffer.Length);

            dataStream.Close();



            // 发送这个返回的data

            sendCompletedEvent.Reset();

            sendEvent.Set();

            sendCompletedEvent.WaitOne();

        }



        private void ServerDefaultCallBack(P2NServer server, uint clientPid, P2BufferObject inobj, P2BufferObject outobj)

        {
            Monitor.Enter(this.server);

            try
            {
                sendEvent.Reset();

                receivebuffer = inobj.ObjectBuffer;

                receiveEvent.Set();

                sendEvent.WaitOne();

                receiveEvent.Reset();



                outobj.ObjectBuffer = sendbuffer;

                sendCompletedEvent.Set();
            }
            finally
            {

                Monitor.Exit(this.server);

            }

        }



        public void Dispose()

        {

            if (server != null)

            {
                Monitor.Enter(server);

                try
                {
                    server.Dispose();

                }
                finally
                {

                    Monitor.Exit(server);

                }

            }

            GC.SuppressFinalize(this);

        }



        ~P2NServerChannelSink()

        {

            Dispose();

        }



    }
}
