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
				lock (ConnectedClients) { ConnectedClients.Add(Client); }
				ThreadPool.QueueUserWorkItem(ClientConnection, Client);
			}
		}

		private void ClientConnection(object? Sender) {
			var Client = (TcpClient)Sender!;
			var ClientStream = Client.GetStream();
			while (true) {
				// Waits while the client is idle; readable with nothing to read means the client has
				// disconnected, and it is closed.
				if (Client.Available > 0) {
					var Buffer = new byte[Client.Available];
					var Count = ClientStream.Read(Buffer,0,Buffer.Length);
					DataReceived?.Invoke(Client, new TCPRelayDataReceivedEventArgs() {
						Buffer = Buffer[..Count]
					});
				} else if (Client.Client.Poll(-1, SelectMode.SelectRead) && Client.Available == 0) {
					break;
				}
			}
			Client.Close();
		}

		public void Write(byte[] Buffer) {
			// Disconnected clients are removed in place, and x-- keeps the index on the next
			// entry. The lock keeps a client connecting meanwhile out of the list until then.
			lock (ConnectedClients) {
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
}
