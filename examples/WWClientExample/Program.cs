// A sale through a running WWService: WWClientExample [endpoint] [terminal port] [amount]
using System.Globalization;
using WWClient;

var Endpoint = args.Length > 0 ? args[0] : "http://127.0.0.1:6127";
var Port = args.Length > 1 ? int.Parse(args[1]) : 9100;
// InvariantCulture makes "12.50" parse with a dot as the decimal separator, whatever the machine's
// locale.
var Amount = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 12.50;

var Client = new WWComClass(Endpoint);
Console.WriteLine("WWService " + Client.ServiceVersion());
Console.WriteLine("AddTerminal " + Port + ": " + Client.AddTerminal(Port, "Example"));

// The terminal connects in to the port the service listens on; wait until the service lists it.
string Terminal = null;
// Polls up to 60 times, 500 ms apart (about 30 s), for an entry on this port with a non-empty
// terminal name; the sleep runs in the loop's step, so one more 500 ms pause follows a successful
// check.
for (int i = 0; i < 60 && Terminal == null; i++, Thread.Sleep(500))
    Terminal = Client.GetTerminalInfo().FirstOrDefault(t => t.Port == Port && !string.IsNullOrEmpty(t.Terminal))?.Terminal;
if (Terminal == null)
{
    Console.WriteLine("No terminal connected on port " + Port);
    return 1;
}
Console.WriteLine("Terminal " + Terminal);

var Started = Client.NewTransac(Amount, Terminal, "Example @transacid");
Console.WriteLine("NewTransac: " + Started.Status + " " + Started.Description);
// Only StatusCode 1 is treated as a started transaction; anything else ends the program with exit
// code 1.
if (Started.StatusCode != 1) return 1;

// The Description of the start reply is used as the transaction id in every later call.
var Status = Client.GetTransacStatus(Started.Description);
// Polls every 500 ms, with no time limit, until StatusCode is between 2 and 5, printing the status
// only when its text changes from the last one printed.
for (var Last = ""; Status.StatusCode < 2 || Status.StatusCode > 5; Thread.Sleep(500), Status = Client.GetTransacStatus(Started.Description))
    if (Status.Status != Last) Console.WriteLine("Status: " + (Last = Status.Status));
Console.WriteLine("Status: " + Status.Status + " " + Status.Description);

var Response = Client.GetTransactionReponse(Started.Description);
Console.WriteLine($"{Response.State}: {Response.CardName} {Response.ClippedPAN} authorization {Response.AuthorizationCode} amount {Response.AuthorizedAmount}");
Console.WriteLine(Response.CustomerTicket);
// The exit code is 0 only when the response state is "Ok", and 2 otherwise.
return Response.State == "Ok" ? 0 : 2;
