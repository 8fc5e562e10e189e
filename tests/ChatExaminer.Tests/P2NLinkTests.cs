/*
 * Tests the P2NCommonLib link over loopback TCP, with each test on its own port so they do not
 * collide. The first tests cover request and reply through the default and XML callbacks, refusal
 * by pid and a reply that comes too late, and server pushes and disconnection when the server is
 * disposed. A further test reaches the library's internal remoting channel sinks through
 * reflection and sends three kinds of request. The last test accepts the p2Client connection
 * itself and reads its handshake.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using P2NCommonLib.ClientServer;
using Xunit;

namespace ChatExaminer.Tests
{
	public class P2NLinkTests
	{
		static P2NServer StartServer(ushort port)
		{
			P2NServer server = new P2NServer("127.0.0.1", port);
			Assert.True(server.Start());
			Assert.True(server.IsStarted);
			return server;
		}

		[Fact]
		public void DefaultAndXmlRequestsGetTheServersReplies()
		{
			using (P2NServer server = StartServer(20101))
			using (P2NClient client = new P2NClient(42))
			{
				uint seenPid = 0;
				// The reply is the request reversed, with its ObjectType kept, so { 1, 2, 3 }
				// comes back as { 3, 2, 1 }; the pid seen is the 42 given to the client's
				// constructor.
				server.ServerDefaultCallBack = delegate(P2NServer s, uint pid, P2BufferObject inobj, P2BufferObject outobj)
				{
					seenPid = pid;
					// The buffer is cloned so the request's own bytes are not reversed in place.
					byte[] reply = (byte[])inobj.ObjectBuffer.Clone();
					Array.Reverse(reply);
					outobj.ObjectType = inobj.ObjectType;
					outobj.ObjectBuffer = reply;
				};
				server.ServerXMLCallBack = delegate(P2NServer s, uint pid, string xml, P2BufferObject outobj)
				{
					// The XML reply is the request upper-cased, so "<a/>" becomes "<A/>".
					outobj.ObjectBuffer = Encoding.ASCII.GetBytes(xml.ToUpper());
				};
				Assert.True(client.Connect("127.0.0.1", 20101));
				Assert.True(client.IsConnected);

				using (P2BufferObject request = new P2BufferObject(CallBackType.ExternalBookMark, new byte[] { 1, 2, 3 }))
				using (P2BufferObject reply = new P2BufferObject())
				{
					Assert.True(client.SendAndWaitDefault(request, reply));
					Assert.Equal(42u, seenPid);
					Assert.Equal(new byte[] { 3, 2, 1 }, reply.ObjectBuffer);
					Assert.Equal(CallBackType.ExternalBookMark, reply.ObjectType);

					Assert.True(client.SendAndWaitXML("<a/>", reply));
					Assert.Equal("<A/>", Encoding.ASCII.GetString(reply.ObjectBuffer));
				}
			}
		}

		[Fact]
		public void RefusedPidAndLateReplyMakeSendAndWaitFalse()
		{
			using (P2NServer server = StartServer(20102))
			using (P2NClient client = new P2NClient(7))
			using (P2BufferObject request = new P2BufferObject())
			using (P2BufferObject reply = new P2BufferObject())
			{
				bool called = false;
				// The handler sleeps 600 ms, longer than the 100 ms timeout set below, and records
				// whether it ran.
				server.ServerDefaultCallBack = delegate { called = true; Thread.Sleep(600); };
				// Pid 7 is refused, so the first request fails without reaching the default
				// callback.
				server.CheckPidCallBack = delegate(uint pid) { return pid != 7; };
				Assert.True(client.Connect("127.0.0.1", 20102));
				Assert.False(client.SendAndWaitDefault(request, reply));
				Assert.False(called);

				// Pid 8 is accepted, but the 100 ms timeout ends the wait before the 600 ms
				// handler answers: false, although the callback ran.
				client.ClientPid = 8;
				client.TimeOut = 100;
				Assert.False(client.SendAndWaitDefault(request, reply));
				Assert.True(called);
				// Sleeping 700 ms lets the late answer arrive before the next request; with the
				// callback cleared, that request gets its own prompt reply.
				Thread.Sleep(700);
				// the late reply is not taken for the next one
				server.ServerDefaultCallBack = null;
				Assert.True(client.SendAndWaitDefault(request, reply));
			}
		}

		[Fact]
		public void ServerPushesReachTheClientAndStopDisconnects()
		{
			// Not in a using block, because the server is disposed in the middle of the test.
			P2NServer server = StartServer(20103);
			using (P2NClient client = new P2NClient(9))
			using (P2BufferObject request = new P2BufferObject())
			using (P2BufferObject reply = new P2BufferObject())
			{
				// Only the XML callback sets the event; the byte push is sent before the XML push.
				ManualResetEvent pushed = new ManualResetEvent(false);
				byte[] pushedBytes = null;
				string pushedXml = null;
				client.AsynchClientDefaultCallBack = delegate(P2NClient c, P2BufferObject obj)
				{
					pushedBytes = obj.ObjectBuffer;
				};
				client.AsynchClientXMLCallBack = delegate(P2NClient c, string xml)
				{
					pushedXml = xml;
					pushed.Set();
				};
				Assert.True(client.Connect("127.0.0.1", 20103));
				Assert.True(client.SendAndWaitDefault(request, reply));

				using (P2BufferObject push = new P2BufferObject(CallBackType.DefaultCallBack, new byte[] { 5, 6 }))
					server.SendToClientDefault(9, push);
				server.SendToClientXML(9, "<push/>");
				Assert.True(pushed.WaitOne(2000));
				Assert.Equal(new byte[] { 5, 6 }, pushedBytes);
				Assert.Equal("<push/>", pushedXml);

				server.Dispose();
				// Polls for up to 50 × 20 ms, one second, for the client to notice the server is
				// gone.
				for (int i = 0; i < 50 && client.IsConnected; i++)
					Thread.Sleep(20);
				Assert.False(client.IsConnected);
				Assert.False(client.SendAndWaitDefault(request, reply));
			}
		}
	
		/// <summary>
		/// The next sink of the server channel: by the request's "mode" header it ends the call
		/// one way, fails, or returns the request's body.
		/// </summary>
		class ModeSink : IServerChannelSink
		{
			/// <summary>
			/// For an echo the response stream is the request stream itself, so the client gets
			/// back the same 3 bytes; "oneway" ends the call and "fail" throws.
			/// </summary>
			public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders,
				Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
			{
				responseMsg = null;
				responseHeaders = new TransportHeaders();
				responseStream = requestStream;
				if ((string)requestHeaders["mode"] == "oneway")
					return ServerProcessing.OneWay;
				if ((string)requestHeaders["mode"] == "fail")
					throw new RemotingException("refused");
				return ServerProcessing.Complete;
			}

			/// <summary>
			/// Only ProcessMessage does work in this sink; these members return nothing or null.
			/// </summary>
			public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
			{
			}

			public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
			{
				return null;
			}

			public IServerChannelSink NextChannelSink { get { return null; } }

			public IDictionary Properties { get { return null; } }
		}

		class UriMessage : IMessage
		{
			/// <summary>
			/// Provides only the "__Uri" property, in a new table on each read.
			/// </summary>
			public IDictionary Properties { get { Hashtable properties = new Hashtable(); properties["__Uri"] = "/chat.rem"; return properties; } }
		}

		[Fact]
		public void RemotingChannelSinksAnswerEveryRequest()
		{
			// The channel sinks are non-public types, so they are built with Activator and
			// non-public binding flags.
			BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			Assembly library = typeof(P2NServer).Assembly;
			// The server sink is given the ModeSink as its next sink, plus the loopback address
			// and port 20104.
			object server = Activator.CreateInstance(library.GetType("P2NCommonLib.P2NRemoting.P2NServerChannelSink"), any, null,
				new object[] { new ModeSink(), "127.0.0.1", (ushort)20104 }, null);
			MethodInfo listen = server.GetType().GetMethod("ListenAndProcessMessage", any);
			// The listen loop runs on a background thread, which does not keep the process alive,
			// and any exception it ends with is caught there.
			Thread listener = new Thread(delegate() { try { listen.Invoke(server, null); } catch (Exception) { } });
			listener.IsBackground = true;
			listener.Start();
			object client = Activator.CreateInstance(library.GetType("P2NCommonLib.P2NRemoting.P2NClientChannelSink"), any, null,
				new object[] { "127.0.0.1", (ushort)20104, 2000 }, null);
			try
			{
				// a one-way call and a failing one are answered (empty), and the listener goes on
				foreach (string mode in new[] { "oneway", "fail", "echo" })
				{
					TransportHeaders headers = new TransportHeaders();
					headers["mode"] = mode;
					// The last two slots receive ProcessMessage's out values through reflection:
					// args[3] the response headers, args[4] the response stream.
					object[] args = { new UriMessage(), headers, new MemoryStream(new byte[] { 1, 2, 3 }), null, null };
					client.GetType().GetMethod("ProcessMessage").Invoke(client, args);
					// The echo returns 3 bytes, while one-way and failing calls get an empty
					// answer.
					Assert.Equal(mode == "echo" ? 3 : 0, ((Stream)args[4]).Length);
				}
			}
			finally
			{
				((IDisposable)client).Dispose();
			}
			((IDisposable)server).Dispose();
		}

		[Fact]
		public void P2ClientSendsItsHandshakeToItsPort()
		{
			// The listener takes the port that the p2Client constructor is expected to connect to.
			TcpListener listener = new TcpListener(IPAddress.Any, 11000);
			listener.Start();
			try
			{
				ClientCharp.p2Client client = new ClientCharp.p2Client();
				// Poll's timeout is in microseconds: 3,000,000 waits up to 3 seconds for a pending
				// connection.
				Assert.True(listener.Server.Poll(3000000, SelectMode.SelectRead));
				using (TcpClient peer = listener.AcceptTcpClient())
				{
					peer.ReceiveTimeout = 3000;
					byte[] buffer = new byte[256];
					int read = peer.GetStream().Read(buffer, 0, buffer.Length);
					// The handshake is "P2C" followed by the current process id in UTF-16; for pid
					// 1234, "P2C1234" arrives as 14 bytes in one read.
					Assert.Equal("P2C" + System.Diagnostics.Process.GetCurrentProcess().Id,
						Encoding.Unicode.GetString(buffer, 0, read));
				}
				client.StopClient();
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
