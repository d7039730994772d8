using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IO_Tools {
	public delegate void TCPRelayDataReceivedEventHandler(object Sender, TCPRelayDataReceivedEventArgs Args);
	public class TCPRelayDataReceivedEventArgs : EventArgs {
		public byte[] Buffer = [];
	}

	/// <summary>
	/// Accepts TCP clients on every interface and broadcasts Write data to all of them; data
	/// received from any client is raised through DataReceived.
	/// </summary>
	public class TCPRelay {
		public event TCPRelayDataReceivedEventHandler DataReceived;
		private TcpListener Listener;
		private List<TcpClient> ConnectedClients = [];

		public TCPRelay(int Port) {
			// Port 0 disables the relay; no listener is created.
			if (Port.Equals(0)) { return; }
			new Thread(new ThreadStart(()=> {
				Start(Port);
			})).Start();
		}

		private void Start(int Port) {
			Listener = new TcpListener(IPAddress.Any, Port);
			Listener.Start();
			while (true) {
				var Client = Listener.AcceptTcpClient();
				ConnectedClients.Add(Client);
				ThreadPool.QueueUserWorkItem(ClientConnection, Client);
			}
		}

		private void ClientConnection(object? Sender) {
			var Client = (TcpClient)Sender!;
			var ClientStream = Client.GetStream();
			while (true) {
				// Spins without sleeping while the client is idle, and never exits even after the
				// client disconnects.
				if (Client.Available > 0) {
					var Buffer = new byte[Client.Available];
					ClientStream.Read(Buffer,0,Client.Available);
					DataReceived?.Invoke(Client, new TCPRelayDataReceivedEventArgs() {
						Buffer = Buffer
					});
				}
			}
		}

		public void Write(byte[] Buffer) {
			// Disconnected clients are removed in place, and x-- keeps the index on the next
			// entry.
			for (int x = 0; x < ConnectedClients.Count(); x++) {
				if (ConnectedClients[x].Connected) {
					try {
						var Stream = ConnectedClients[x].GetStream();
						Stream.Write(Buffer);
						Stream.Flush();
					} catch (Exception Err) {
					}
				} else {
					ConnectedClients.RemoveAt(x);
					x--;
				}
			}
		}
	}
}
