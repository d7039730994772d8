// Stand-in for the restaurant ("Horeca") host program that tills pair with on the local network
// (the real host is not available). It listens on 127.0.0.1 only, on the ports the till's client
// uses: UDP 5091 takes "HostDiscoveryRequest|{}" and answers
// "HostDiscovery|{IPAddress, PhysicialAddress, Registered, Description}" to UDP 6001 of the
// asking till; TCP 5092 takes one "METHOD|endpoint|json" per connection and answers "200|json",
// "404|text" / "405|text", or "510|{message, stacktrace}" for a failure, then closes. During a
// database sync it sends "HostDatabaseSync|{Progress, Table, Percentage}" to UDP 6001 of the till.
// Everything is answered from its state folder (HostState.cs).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using HorecaHost;

string? Option(string Name, string Variable)
{
	var Index = Array.IndexOf(args, Name);
	return Index >= 0 && Index + 1 < args.Length ? args[Index + 1] : Environment.GetEnvironmentVariable(Variable);
}

var State = new HostState(
	Option("--state", "HORECA_HOST_STATE_DIR") ?? Path.Combine(Path.GetTempPath(), "HorecaHost"),
	Option("--source", "HORECA_HOST_SOURCE") ?? Path.Combine(AppContext.BaseDirectory, "PlatformData"));
var Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5091));
var Tcp = new TcpListener(IPAddress.Loopback, 5092);
Tcp.Start();
Console.WriteLine("Horeca host on 127.0.0.1 (UDP 5091, TCP 5092), state in " + State.Folder);

void Send(IPAddress Till, string Event, JsonObject Args)
{
	var Data = Encoding.UTF8.GetBytes(Event + "|" + Args.ToJsonString());
	lock (Udp)
	{
		Udp.Send(Data, Data.Length, new IPEndPoint(Till, 6001));
	}
}

_ = Task.Run(async () =>
{
	while (true)
	{
		var Datagram = await Udp.ReceiveAsync();
		if (Encoding.UTF8.GetString(Datagram.Buffer).Split('|', 2)[0] != "HostDiscoveryRequest")
		{
			continue;
		}
		lock (State)
		{
			Send(Datagram.RemoteEndPoint.Address, "HostDiscovery", State.Discovery(Datagram.RemoteEndPoint.Address));
		}
	}
});

while (true)
{
	var Client = await Tcp.AcceptTcpClientAsync();
	_ = Task.Run(() => Serve(Client));
}

async Task Serve(TcpClient Client)
{
	using var _ = Client;
	var Stream = Client.GetStream();
	var Till = ((IPEndPoint)Client.Client.RemoteEndPoint!).Address;
	string Reply;
	try
	{
		var (Method, Endpoint, Parameters) = await ReadRequest(Stream);
		if (!HostState.Endpoints.Contains(Endpoint))
		{
			throw new HostError(404, "Unknown endpoint " + Endpoint);
		}
		if (Method != "POST")
		{
			throw new HostError(405, $"{Endpoint} takes POST, not {Method}");
		}
		lock (State)
		{
			Reply = "200|" + (State.Answer(Endpoint, Parameters, Till, (Progress, Table, Percentage) =>
				Send(Till, "HostDatabaseSync", new JsonObject { ["Progress"] = Progress, ["Table"] = Table, ["Percentage"] = Percentage }))?.ToJsonString() ?? "null");
		}
	}
	catch (HostError Error)
	{
		Reply = Error.Status + "|" + Error.Message;
	}
	catch (Exception Error)
	{
		Reply = "510|" + new JsonObject { ["message"] = Error.Message, ["stacktrace"] = Error.StackTrace }.ToJsonString();
	}
	var Data = Encoding.UTF8.GetBytes(Reply);
	await Stream.WriteAsync(Data);
}

// The till sends no terminator and does not half-close: the request is complete once its JSON is.
async Task<(string, string, JsonObject)> ReadRequest(NetworkStream Stream)
{
	var Received = new MemoryStream();
	var Buffer = new byte[4096];
	while (true)
	{
		var Count = await Stream.ReadAsync(Buffer);
		if (Count == 0)
		{
			throw new HostError(400, "Incomplete request");
		}
		Received.Write(Buffer, 0, Count);
		var Parts = Encoding.UTF8.GetString(Received.ToArray()).Split('|', 3);
		if (Parts.Length < 3)
		{
			continue;
		}
		try
		{
			return (Parts[0], Parts[1], JsonNode.Parse(Parts[2]) as JsonObject ?? new JsonObject());
		}
		catch (JsonException)
		{
		}
	}
}

class HostError(int Status, string Message) : Exception(Message)
{
	public int Status { get; } = Status;
}
