// A host for the CTEP terminal plug-in: CTEPExampleHost [plug-in dll]
// Loads the plug-in from its file, then pays, refunds, reprints and reconciles, printing receipts.
using System.Reflection;
using EFTServer;

var PluginFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "EFTServer.Terminal.CTEP.dll");
var Plugin = Assembly.LoadFrom(PluginFile);
// First throws InvalidOperationException when no type carries EFTTerminalAttribute and implements
// ITerminal, so a wrong DLL ends the program here.
var TerminalType = Plugin.GetTypes().First(t => t.GetCustomAttribute<EFTTerminalAttribute>() != null && typeof(ITerminal).IsAssignableFrom(t));
// The configuration is built with its parameterless constructor, so the terminal is started with
// that type's default settings.
var ConfigurationType = Plugin.GetTypes().First(t => typeof(IConfiguration).IsAssignableFrom(t) && !t.IsAbstract);
var Attribute = Helper.GetTerminalAttribute(TerminalType);
Console.WriteLine($"Plug-in {TerminalType.FullName}: interface {Attribute.Interface}, supports {Attribute.Support}");

// `using var` disposes the terminal when the program ends, including on the early return when no
// terminal connects.
using var Terminal = (ITerminal)Activator.CreateInstance(TerminalType)!;
Terminal.OnDisplayMessage = (Sender, Message, Image, Buttons) =>
    Console.WriteLine($"  [display] {Message}" + string.Concat(Buttons.Where(b => b != null).Select(b => $" [{b.Text}]")));
Terminal.OnPrintReceipt = (Sender, Receipt) =>
    Console.WriteLine($"  [receipt {Receipt.Type} {Receipt.Reference}]{Environment.NewLine}    " + string.Join(Environment.NewLine + "    ", Receipt.Lines));
// Log lines from the plug-in are dropped.
Terminal.OnLogLine = (Line, Error) => { };

await Terminal.Init(Attribute.Interface, null, (IConfiguration)Activator.CreateInstance(ConfigurationType)!, false, null);
using var Waiting = new CancellationTokenSource(TimeSpan.FromSeconds(30));
if (!await Terminal.Connect(Waiting.Token))
{
    Console.WriteLine("No terminal connected");
    return 1;
}

void Show(string What, TransactionResult Result) =>
    Console.WriteLine($"{What}: {Result.Result} {Result.Message} card {Result.CardType}, {Result.Receipts.Count} receipt(s)");

// Amounts are in minor units: 1250 is 12.50. Each call gets its own receipt number on shift 1.
Show("Payment 12.50", await Terminal.SendPayment(1250, new Bucket("R0001", 1), CancellationToken.None));
Show("Refund 5.00", await Terminal.SendRefund(500, new Bucket("R0002", 1), CancellationToken.None));
Show("Reprint", await Terminal.SendReprint(new Bucket("R0003", 1), CancellationToken.None));
Show("Reconciliation", await Terminal.SendReconciliation(new Bucket("R0004", 1), CancellationToken.None));
await Terminal.Disconnect();
return 0;

record Bucket(string ReceiptNumber, int ShiftNumber) : IBucket;
