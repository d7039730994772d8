/*
 * Receives UTF-8 UDP datagrams of the form "Name|json" on a background thread and raises the event
 * "On"+Name declared on this object's runtime type, turning the JSON into the handler's second
 * parameter type. FireEvent sends the same format to BroadcastAddress on the write port. The Start
 * methods set the ports, and only the read and read-write ones start listening.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace UDPEvents;

public class UDPEvents
{
    /// <summary>
    /// Where FireEvent sends its messages: the UDP_BROADCAST_ADDRESS environment variable, else
    /// the broadcast address 255.255.255.255. The host program may set it.
    /// </summary>
    public static string BroadcastAddress { get; set; } = Environment.GetEnvironmentVariable("UDP_BROADCAST_ADDRESS") ?? "255.255.255.255";

    /// <summary>
    /// Zero until a Start method sets it.
    /// </summary>
    private int UDPReadPort;
    /// <summary>
    /// Stays zero unless a write or read-write service is started, and zero makes FireEvent send
    /// nothing.
    /// </summary>
    private int UDPWritePort;

    public void StartReadonlyService(int Port)
    {
        UDPReadPort = Port;
        StartListening();
    }

    public void StartWriteOnlyService(int Port)
    {
        UDPWritePort = Port;
    }
    public void StartReadWriteService(int ReadPort, int WritePort)
    {
        UDPReadPort = ReadPort;
        UDPWritePort = WritePort;
        StartListening();   

    }

    private void StartListening()
    {
        UdpClient ListenClient;
        try
        {
            ListenClient = new UdpClient(UDPReadPort);
        }
        catch (SocketException e)
        {
            Console.WriteLine("Can't listen on UDP port " + UDPReadPort + ": " + e.Message);
            return;
        }
        // Receive overwrites this by ref with each sender's address, so IPAddress.Any is only its
        // starting value.
        IPEndPoint Endpoint = new IPEndPoint(IPAddress.Any, UDPReadPort);

        Thread ReadThread = new Thread(() =>
        {
            // Any exception from receiving or handling is discarded, so one bad datagram never
            // ends the loop.
            while (true)
            {
                try
                {
                    byte[] Data = ListenClient.Receive(ref Endpoint);
                    HandleMessage(Encoding.UTF8.GetString(Data));
                } catch (Exception)
                {

                }
            }
        });

        // A background thread lets the process exit while Receive is blocked.
        ReadThread.IsBackground = true;
        ReadThread.Start();
    }
    private void HandleMessage(String Message)
    {
        // Splits at the first '|' only, so "Ping|{\"a\":\"x|y\"}" yields "Ping" and the whole JSON
        // and raises OnPing; with no '|', reading Parts[1] throws.
        String[] Parts = Message.Split('|', 2);
        EventInfo Event = GetType().GetEvent("On" + Parts[0]);
        if(Event != null)
        {
            var EventType = Event.EventHandlerType;
            MethodInfo Invoker = EventType.GetMethod("Invoke");
            ParameterInfo[] EventParameters = Invoker.GetParameters();
            // For an EventHandler<T>-style delegate, Invoke takes (sender, T), so the JSON object
            // becomes a T.
            object DeserialisedJSON = JObject.Parse(Parts[1]).ToObject(EventParameters[1].ParameterType);

            Console.WriteLine(Event.GetRaiseMethod());

            // Reads the event's backing field, which has the event's name, and calls each handler
            // in subscription order with this as sender.
            foreach(Delegate Handler in ((Delegate)GetType().GetField(Event.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.Instance).GetValue(this)).GetInvocationList())
            {
                Invoker.Invoke(Handler, new object[] { this, DeserialisedJSON });    
            }

        }
    }

    public void FireEvent(String Event, dynamic Args)
    {
        if(UDPWritePort == 0)
        {
            return;
        }

        try
        {

        byte[] Data = Encoding.UTF8.GetBytes(Event + "|" + JObject.FromObject(Args));
        // A new client is opened for each message and closed after the send.
        UdpClient SendClient = new UdpClient();
        SendClient.EnableBroadcast = true;

        SendClient.Send(Data, Data.Length, BroadcastAddress, UDPWritePort);

        SendClient.Close();

        }catch(Exception e)
        {
            Console.WriteLine("Can't broadcast message: " + e.Message);
        }
    }


    
}
