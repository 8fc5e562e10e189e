using System;
using System.Net;
using System.Net.Sockets;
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
				server.ServerDefaultCallBack = delegate(P2NServer s, uint pid, P2BufferObject inobj, P2BufferObject outobj)
				{
					seenPid = pid;
					byte[] reply = (byte[])inobj.ObjectBuffer.Clone();
					Array.Reverse(reply);
					outobj.ObjectType = inobj.ObjectType;
					outobj.ObjectBuffer = reply;
				};
				server.ServerXMLCallBack = delegate(P2NServer s, uint pid, string xml, P2BufferObject outobj)
				{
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
				server.ServerDefaultCallBack = delegate { called = true; Thread.Sleep(600); };
				server.CheckPidCallBack = delegate(uint pid) { return pid != 7; };
				Assert.True(client.Connect("127.0.0.1", 20102));
				Assert.False(client.SendAndWaitDefault(request, reply));
				Assert.False(called);

				client.ClientPid = 8;
				client.TimeOut = 100;
				Assert.False(client.SendAndWaitDefault(request, reply));
				Assert.True(called);
				Thread.Sleep(700);
				// the late reply is not taken for the next one
				server.ServerDefaultCallBack = null;
				Assert.True(client.SendAndWaitDefault(request, reply));
			}
		}

		[Fact]
		public void ServerPushesReachTheClientAndStopDisconnects()
		{
			P2NServer server = StartServer(20103);
			using (P2NClient client = new P2NClient(9))
			using (P2BufferObject request = new P2BufferObject())
			using (P2BufferObject reply = new P2BufferObject())
			{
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
				for (int i = 0; i < 50 && client.IsConnected; i++)
					Thread.Sleep(20);
				Assert.False(client.IsConnected);
				Assert.False(client.SendAndWaitDefault(request, reply));
			}
		}
	
		[Fact]
		public void P2ClientSendsItsHandshakeToItsPort()
		{
			TcpListener listener = new TcpListener(IPAddress.Any, 11000);
			listener.Start();
			try
			{
				ClientCharp.p2Client client = new ClientCharp.p2Client();
				Assert.True(listener.Server.Poll(3000000, SelectMode.SelectRead));
				using (TcpClient peer = listener.AcceptTcpClient())
				{
					peer.ReceiveTimeout = 3000;
					byte[] buffer = new byte[256];
					int read = peer.GetStream().Read(buffer, 0, buffer.Length);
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
