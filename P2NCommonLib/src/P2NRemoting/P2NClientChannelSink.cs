/*
 * Carries .NET Remoting calls from the client to a P2N server over a P2NClient connection, acting
 * as the last sink in the client chain. Each constructor finds the host and port, creates a client
 * with a random id and connects at once. A request's URI, transport headers and body stream are
 * wrapped in a ChannelP2NData and serialized with a BinaryFormatter. SendAndWait sends those
 * bytes, blocks for the reply and deserializes it back into headers and a stream. ProcessMessage
 * uses this path directly, while AsyncProcessRequest gives the data to a SendRecieveThreadKeeper
 * whose handler runs on a delegate.
 */
using System;
using System.IO;

using System.Runtime.Remoting.Channels;

using System.Runtime.Remoting.Messaging;

using System.Reflection;

using System.Runtime.Remoting;

using System.Collections;

using System.Threading;

using System.Runtime.Remoting.Metadata.W3cXsd2001;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



using P2NCommonLib.ClientServer;



namespace P2NCommonLib.P2NRemoting
{

    internal class P2NClientChannelSink : IClientChannelSink, IDisposable
    {

        /// <summary>
        /// Set by both constructors. Dispose checks it for null before releasing it and the
        /// keepers.
        /// </summary>
        public P2NClient client = null;

        /// <summary>
        /// The default is overwritten by both constructors.
        /// </summary>
        private string ipaddress = "127.0.0.1";

        private ushort port = 43690;



        public ArrayList SendRecieveKeepers = new ArrayList();



        public P2NClientChannelSink(string url)

        {

            string remoteProtocolName;

            string objectUri = P2NChannelHelper.Parse(url, out remoteProtocolName);



            // The part before the first colon becomes the host and the rest holds the port. For
            // example, "host:8085/obj" gives ipaddress "host" and remainingUrl "8085/obj".
            int pos = objectUri.IndexOf(":");

            if (pos == -1) throw new P2NClientRemotingException("Url is not correct.");

            ipaddress = objectUri.Substring(0, pos);

            string remainingUrl = objectUri.Substring(pos+1);



            pos = remainingUrl.IndexOf("/");

            // The port ends at the first slash, so "8085/obj" gives 8085. ushort.Parse throws if
            // the text is not a number from 0 to 65535.
            if (pos == -1)

                port = ushort.Parse(remainingUrl);

            else

                port = ushort.Parse(remainingUrl.Substring(0, pos));



            Random rand = new Random();

            // Random.Next never returns a negative number, so the cast to uint keeps its value.
            client = new P2NClient((uint)rand.Next());

            // A failed Connect throws, so a constructed sink always has a connected client.
            if (!client.Connect(ipaddress, port))

                throw new P2NClientRemotingException("Can't connect to server.");

        }



        public P2NClientChannelSink(string IpAddress, ushort Port, int Timeout)

        {

            ipaddress = IpAddress;

            port = Port;

            Random rand = new Random();

            client = new P2NClient((uint)rand.Next());

            // The timeout is set before Connect, so it applies from the first exchange.
            client.TimeOut = Timeout;

            if (!client.Connect(ipaddress, port))

                throw new P2NClientRemotingException("Can't connect to server.");

        }



        public static string ExtractURI(IMessage mes)

        {

            // The remote object's URI travels with the request so the server can set
            // "__RequestUri" from it.
            return mes.Properties["__Uri"].ToString();

        }



        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders requestHeaders, Stream requestStream)

        {

            // füllen wir p2n Paket auf



            // get URI from message header info

            string uri = ExtractURI(msg);



            // pack all informations to send to server

            ChannelP2NData data = new ChannelP2NData(uri, requestHeaders, requestStream);

            // next step for general function - here we can assume bytes to send are stored in the buffer

            SendRecieveThreadKeeper keeper = new SendRecieveThreadKeeper(this, data);

            // The cast throws InvalidCastException if msg is not a method call.
            if (!IsOneWayMethod((IMethodCallMessage)msg))

            {

                AsyncDelegate del = new AsyncDelegate(keeper.AsyncHandler);

                // BeginInvoke runs the handler on a thread-pool thread, so this call returns
                // before any reply arrives.
                del.BeginInvoke(sinkStack, null, null);

            }

        }



        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, Object state, ITransportHeaders headers, Stream stream)

        {

            throw new System.NotSupportedException();

        }



        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)

        {

            // A null result makes the formatter sink create its own request stream.
            return null;

        }



        /// <summary>
        /// Runs on the caller's thread and blocks until SendAndWait returns or throws.
        /// </summary>
        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)

        {

            // füllen wir p2n Paket auf



            // get URI from message header info

            string uri = ExtractURI(msg);



            // pack all informations to send to server

            ChannelP2NData data = new ChannelP2NData(uri, requestHeaders, requestStream);

            // next step for general function - here we can assume bytes to send are stored in the buffer

            ChannelP2NData result = SendAndWait(data);

            // unpack the result

            responseHeaders = result.header;

            responseStream = result.stream;

        }



        private bool IsOneWayMethod(IMethodCallMessage methodCallMessage)

        {

            MethodBase methodBase = methodCallMessage.MethodBase;

            return RemotingServices.IsOneWay(methodBase);

        }





        public IClientChannelSink NextChannelSink

        {

            // A null value marks this sink as the end of the client chain.
            get { return null; }

        }



        public System.Collections.IDictionary Properties

        {

            get { return null; }

        }



        protected ChannelP2NData SendAndWait(ChannelP2NData data)

        {

            IFormatter formatter = new BinaryFormatter();

            // The same formatter is reused for the reply at 290, so this binder controls the types
            // the reply can deserialize into.
            formatter.Binder = new ChannelP2NDataBinder();

            MemoryStream dataStream = new MemoryStream();



            formatter.Serialize(dataStream, data);

            // The buffer is sized to the exact serialized length, so the server receives no
            // trailing bytes.
            byte[] sendBuffer = new byte[dataStream.Length];

            dataStream.Seek(0, SeekOrigin.Begin);

            dataStream.Read(sendBuffer, 0, sendBuffer.Length);

            dataStream.Close();



            P2BufferObject sendObj = new P2BufferObject();

            P2BufferObject recvObj = new P2BufferObject();

            sendObj.ObjectBuffer = sendBuffer;

            // A false return and a reply without a buffer both throw the same exception, so
            // callers cannot tell them apart.
            if (!client.SendAndWaitDefault(sendObj, recvObj))

                throw new P2NRemotingException("No response from server");



            byte[] recvBuffer = recvObj.ObjectBuffer;

            if (recvBuffer == null)

                throw new P2NRemotingException("No response from server");



            dataStream = new MemoryStream(recvBuffer);

            ChannelP2NData retdata = (ChannelP2NData)formatter.Deserialize(dataStream);

            dataStream.Close();



            return retdata;

        }



        public void Dispose()

        {

            if (client != null)

            {

                client.Dispose();

                // The keepers are disposed only when a client exists.
                foreach (SendRecieveThreadKeeper keeper in SendRecieveKeepers)

                {

                    keeper.Dispose();

                }

            }

            // Once Dispose has run, the finalizer does not run again.
            GC.SuppressFinalize(this);

        }



        ~P2NClientChannelSink()

        {

            // The finalizer runs on the finalizer thread and shares the same cleanup path.
            Dispose();

        }



    }



}
