/*
 * Sends requests to a host over TCP and turns the replies into JSON or exceptions. It also lazily
 * creates one shared HorecaEvents instance. Each shorter HostRequest overload fills in an empty
 * JObject, a zero timeout or a default token and forwards to the full overload. That overload
 * writes one pipe-delimited UTF-8 message to port 5092, reads until the host closes the stream,
 * and maps the leading status code to a result or an exception.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.IO;
using UDPEvents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.Mime.MediaTypeNames;

#pragma warning disable

namespace HorecaClient
{
    public class HorecaHostConnection
    {
        /// <summary>
        /// Shared by all callers; stays null until the first GetHostBroadcastConnection call.
        /// </summary>
        private static HorecaEvents HostBroadcastEvents;

        /// <summary>
        /// Creates and starts the service on the first call only, passing 6001 and 5091 to
        /// StartReadWriteService; later calls return that same instance.
        /// </summary>
        public static HorecaEvents GetHostBroadcastConnection()
        {
            if (HostBroadcastEvents is null)
            {
                HostBroadcastEvents = new HorecaEvents();
                HostBroadcastEvents.StartReadWriteService(6001, 5091);
            }

            return HostBroadcastEvents;
        }

        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method)
            => await HostRequest(Host, Endpoint, Method, new JObject(), 0);
        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, CancellationToken Token)
            => await HostRequest(Host, Endpoint, Method, new JObject(), 0, Token);
        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, int Timeout)
            => await HostRequest(Host, Endpoint, Method, new JObject(), Timeout);
        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, int Timeout, CancellationToken Token)
            => await HostRequest(Host, Endpoint, Method, new JObject(), Timeout, Token);

        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, dynamic Parameters)
            => await HostRequest(Host, Endpoint, Method, Parameters, 0);
        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, dynamic Parameters, CancellationToken Token)
            => await HostRequest(Host, Endpoint, Method, Parameters, 0, Token);

        public static async Task<dynamic> HostRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, dynamic Parameters, int Timeout, CancellationToken Token = default)
        {
            try
            {
                // For GET, endpoint "menu" and an empty JObject, the message is "GET|menu|{}".
                byte[] Request = Encoding.UTF8.GetBytes(Method.ToString() + "|" + Endpoint + "|" + JsonConvert.SerializeObject(Parameters));

                // Timeout is in seconds, 0 = none; it and Token end the request with a
                // TaskCanceledException.
                using CancellationTokenSource Limit = CancellationTokenSource.CreateLinkedTokenSource(Token);
                if (Timeout > 0)
                    Limit.CancelAfter(TimeSpan.FromSeconds(Timeout));

                using TcpClient HostConnection = new TcpClient();
                await HostConnection.ConnectAsync(Host.IPAddress!, 5092, Limit.Token);
                NetworkStream HostStream = HostConnection.GetStream();
                StreamReader HostStreamReader = new StreamReader(HostStream);

                await HostStream.WriteAsync(Request, Limit.Token);

                // ReadToEndAsync completes only when the host closes its side, so the reply is the
                // whole stream. Splitting into at most two parts keeps any '|' inside the body, so
                // "200|{"a":"x|y"}" yields "200" and the full JSON.
                var Response = (await HostStreamReader.ReadToEndAsync(Limit.Token)).Split('|', 2);

                HostStreamReader.Close();
                HostStream.Close();
                HostConnection.Close();

                // A 510 body is a JSON object whose message and stacktrace fields feed the
                // exception; a missing field becomes an empty string.
                if (Response[0] == "510")
                {
                    JObject StackTraceResponse = JObject.Parse(Response[1]);

                    string Message = (StackTraceResponse.GetValue("message") ?? new JValue("")).ToString();
                    string StackTrace = (StackTraceResponse.GetValue("stacktrace") ?? new JValue("")).ToString();

                    throw new HostException(510, Message, StackTrace);
                }
                else if (Response[0] != "200")
                {
                    // "404|Not found" becomes HostException(404, "Not found"). A non-numeric
                    // status or a reply without '|' throws inside the try and ends up as a 500
                    // below.
                    throw new HostException(int.Parse(Response[0]), Response[1]);
                }

                // On 200 the body may be any JSON value and is returned as a JToken.
                return JToken.Parse(Response[1]);
            }
            catch (HostException)
            {
                // Rethrown unchanged so the general handler below does not rewrap host errors as
                // 500.
                throw;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation from the token or the timeout surfaces as TaskCanceledException,
                // with the original kept as the inner exception.
                throw new TaskCanceledException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a refused connection or unparseable JSON, becomes
                // status 500 keeping only the message.
                throw new HostException(500, ex.Message);
            }
        }
    }

    public class HostException : Exception
    {
        public int StatusCode;
        /// <summary>
        /// Set only by the three-argument constructor, used for 510 replies; otherwise null.
        /// </summary>
        public string ExternalStackTrace;

        public HostException(int Code, string Message) : base(Message) => StatusCode = Code;
        public HostException(int Code, string Message, string StackTrace) : base(Message) => (StatusCode, ExternalStackTrace) = (Code, StackTrace);
    }

    /// <summary>
    /// The value's name is written as the first field of the request message.
    /// </summary>
    public enum HostRequestMethod
    { 
        GET,
        POST
    }
}
