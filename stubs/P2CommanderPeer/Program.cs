// Stand-in for the peer application that ChatExaminer's P2Commander menu talks to. It listens
// with P2NCommonLib's P2NServer on 127.0.0.1:20000 (or the port given as the first argument),
// accepts every pid, answers every default request and prints each ExternalBookMark it receives.
// It also listens on port 11000, where ClientCharp.p2Client connects, and prints the handshake.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using P2Commander.P2Common.Bookmark;
using P2NCommonLib.ClientServer;

namespace P2CommanderPeer
{
	class Program
	{
		static void Main(string[] args)
		{
			ushort port = args.Length > 0 ? ushort.Parse(args[0]) : (ushort)20000;
			P2NServer server = new P2NServer("127.0.0.1", port);
			server.ServerDefaultCallBack = new P2NServer.ServerDefaultCallBackDelegate(OnDefault);
			if (!server.Start())
			{
				Console.WriteLine("cannot listen on 127.0.0.1:" + port);
				return;
			}
			Console.WriteLine("P2Commander peer listening on 127.0.0.1:" + port);

			TcpListener handshakes = new TcpListener(IPAddress.Any, 11000);
			handshakes.Start();
			Console.WriteLine("handshake listener on port 11000");
			while (true)
			{
				using (TcpClient client = handshakes.AcceptTcpClient())
				{
					byte[] buffer = new byte[256];
					int read = client.GetStream().Read(buffer, 0, buffer.Length);
					Console.WriteLine("handshake: " + Encoding.Unicode.GetString(buffer, 0, read));
				}
			}
		}

		static void OnDefault(P2NServer server, uint clientPid, P2BufferObject inobj, P2BufferObject outobj)
		{
			if (inobj.ObjectType != CallBackType.ExternalBookMark || inobj.ObjectBuffer == null)
			{
				Console.WriteLine("ping from pid " + clientPid);
				return;
			}
			string xml = Encoding.Unicode.GetString(inobj.ObjectBuffer).TrimEnd('\0');
			TextBookmark bookmark = (TextBookmark)new XmlSerializer(typeof(TextBookmark)).Deserialize(new StringReader(xml));
			Console.WriteLine("bookmark from pid " + clientPid);
			foreach (System.Reflection.PropertyInfo property in typeof(TextBookmark).GetProperties())
				Console.WriteLine("  " + property.Name + ": " + property.GetValue(bookmark, null));
		}
	}
}
