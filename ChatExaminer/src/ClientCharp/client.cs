using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace ClientCharp 
{
// State object for reading client data asynchronously
public class StateObject {
	// Client  socket.
	public Socket workSocket = null;
	// Size of receive buffer.
	public const int BufferSize = 256;
	// Receive buffer.
	public byte[] buffer = new byte[BufferSize];
	// Received data string.
	public StringBuilder sb = new StringBuilder();
}

/// <summary>
/// Talks to a host application over TCP on the local machine; subclasses override OnReceivedData to
/// handle incoming text.
/// </summary>
public class p2Client {
// The port number for the remote device.
	private const int port = 11000;

	private Socket client = null;
	/// <summary>
	/// Static, so every instance shares it; nothing shown ever assigns it, so it stays empty.
	/// </summary>
	private static String response = String.Empty;

	private bool isConnected = false;

	public bool IsConnected {
		get { return isConnected; }
	}
	public p2Client()
	{
		// The connect is asynchronous, so IsConnected is still false when the constructor returns
		// and SendData drops anything sent before the connect completes.
		StartClient();
	}

	/// <summary>
	/// Silently does nothing while not connected; the data is not queued.
	/// </summary>
	public virtual void SendData(string data)
	{
		if (isConnected)
			Send(data);
	}

	/// <summary>
	/// Called on a thread-pool thread, once per received chunk of up to 256 bytes, so one logical
	/// message can arrive split across calls.
	/// </summary>
	public virtual void OnReceivedData(string data)
	{
	}	
	
	public void StopClient()
	{
		try
		{
			if(IsConnected)
			{
				client.Shutdown(SocketShutdown.Both);
				client.Close();
			}
		}
		catch(Exception e) 
		{
			System.Diagnostics.Trace.WriteLine(e.Message);
		}

	}

	public void StartClient()
	{
		// Connect to a remote device.
		try 
		{
			// Establish the remote endpoint for the socket.
			// This example uses port 11000 on the local computer.
			IPHostEntry ipHostInfo = Dns.Resolve(Dns.GetHostName());
			// Takes the first address the local host name resolves to; the socket is IPv4-only, so
			// an IPv6 first entry makes the connect fail.
			IPAddress ipAddress = ipHostInfo.AddressList[0];
			IPEndPoint remoteEP = new IPEndPoint(ipAddress,port);

			// Create a TCP/IP socket.
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

			// Connect to the remote endpoint.
			client.BeginConnect( remoteEP, 
				new AsyncCallback(ConnectCallback), client);
			System.Diagnostics.Trace.WriteLine(String.Format("Response received : {0}", response));
		} catch (Exception e) {
			System.Diagnostics.Trace.WriteLine(e.ToString());
		}
	}
	private void ConnectCallback(IAsyncResult ar) {
		try {
			// Complete the connection.
			client.EndConnect(ar);

			System.Diagnostics.Trace.WriteLine(String.Format("Socket connected to {0}", client.RemoteEndPoint.ToString()));
			System.Diagnostics.Trace.WriteLine("Start Read");
			// The receive loop is started before the handshake is sent, so the reply cannot arrive
			// before anything is listening for it.
			Receive();
			// The handshake is "P2C" followed by this process id, in UTF-16 like all other
			// traffic.
			Send("P2C" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString());

			// Set only after the handshake send has been queued; if anything above throws, the
			// client stays disconnected.
			isConnected = true;
		} catch (Exception e) {
			System.Diagnostics.Trace.WriteLine(e.ToString());
		}
	}

	private void Receive() {
		try {
			// Create the state object.
			StateObject state = new StateObject();
			state.workSocket = client;

			// Begin receiving the data from the remote device.
			client.BeginReceive( state.buffer, 0, StateObject.BufferSize, 0,
				new AsyncCallback(ReceiveCallback), state);
		} catch (Exception e) {
			isConnected = false;
			System.Diagnostics.Trace.WriteLine(e.ToString());
		}
	}

	/// <summary>
	/// A chunk can end in the middle of a two-byte UTF-16 character, and that character then
	/// decodes wrongly.
	/// </summary>
	private void ReceiveCallback( IAsyncResult ar ) {
		try {
			// Retrieve the state object and the client socket 
			// from the asynchronous state object.
			StateObject state = (StateObject) ar.AsyncState;
			Socket client = state.workSocket;

			System.Diagnostics.Trace.WriteLine("Begin Received");

			// Read data from the remote device.
			int bytesRead = client.EndReceive(ar);
			System.Diagnostics.Trace.WriteLine("End Received");
			
			// Zero bytes means the peer closed the connection; the loop ends without rearming and
			// isConnected is left unchanged.
			if (bytesRead > 0) 
			{
				// There might be more data, so store the data received so far.
				state.sb.Append(Encoding.Unicode.GetString(state.buffer,0,bytesRead));
				
				string content = state.sb.ToString();
				OnReceivedData(content);
				
				// The buffer is reset after every chunk, so nothing accumulates between calls.
				state.sb = new StringBuilder();

				// Get the rest of the data.
				client.BeginReceive(state.buffer,0,StateObject.BufferSize,0, new AsyncCallback(ReceiveCallback), state);
			} 
		} catch (Exception e) {
			// Any failure in the loop marks the client disconnected, and it never reconnects by
			// itself.
			isConnected = false;
			System.Diagnostics.Trace.WriteLine(e.ToString());
		}
	}

	private void Send(String data) {
		// Convert the string data to byte data using Unicode encoding.
		byte[] byteData = Encoding.Unicode.GetBytes(data);

		// Begin sending the data to the remote device.
		try {
			client.BeginSend(byteData, 0, byteData.Length, 0,
				new AsyncCallback(SendCallback), client);
		}catch (Exception e) {
			isConnected = false;
			System.Diagnostics.Trace.WriteLine(e.ToString());
		}
	}

	private void SendCallback(IAsyncResult ar) {
		try {
			// Complete sending the data to the remote device.
			client.EndSend(ar);
		} catch (Exception e) {
			isConnected = false;
			System.Diagnostics.Trace.WriteLine(e.ToString());
		}
	}
}
}
