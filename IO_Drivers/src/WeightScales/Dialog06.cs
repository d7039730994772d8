using IO_Drivers.Interfaces;
using IO_Tools;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.WeightScales;

/// <summary>
/// A price-computing scale speaking Dialog 06. The till sends record 05 (EOT STX "05" ESC unit
/// price in cents, 6 digits, ESC tare in grams, 4 digits, ESC text, at most 13 characters, ETX)
/// and the scale answers ACK or NAK; then EOT ENQ asks the weight, answered with record 02 (STX
/// "02" ESC status digit ESC net weight in grams, 5 digits, ESC unit price ESC selling price ETX)
/// or NAK. After a NAK, record 08 (EOT STX "08" ETX) asks the reason: record 09 (STX "09" ESC
/// two-digit status ETX).
/// </summary>
public class Dialog06 : Driver, IWeightScale
{
    private const byte STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06, ESC = 0x1B, NAK = 0x15;

    private readonly List<byte> Received = new();
    private TaskCompletionSource<byte[]> Reply = new();

    public Dialog06()
    {
        Drivername = "Dialog 06 Weight Scale";
        AvailableConnections = new()
        {
            ConnectionType.RS232,
            ConnectionType.TCP,
            ConnectionType.USB
        };
        DataReceived += CollectReply;
    }

    /// <summary>A reply is one ACK or NAK byte, or a record from STX to ETX.</summary>
    private void CollectReply(object Sender, ProcessDataReceivedEventArgs Args)
    {
        lock (Received)
        {
            Received.AddRange(Args.Buffer);
            if (Received.Count > 0 && (Received[0] is ACK or NAK || Received.Contains(ETX)))
            {
                Reply.TrySetResult(Received.ToArray());
                Received.Clear();
            }
        }
    }

    /// <summary>Sends a message and waits up to two seconds for the reply; none gives empty.</summary>
    private async Task<byte[]> Ask(params object[] Message)
    {
        lock (Received)
        {
            Received.Clear();
            Reply = new TaskCompletionSource<byte[]>();
        }
        var Awaited = Reply.Task;
        await WriteBuffer(Combine(Message));
        try
        {
            return await Awaited.WaitAsync(TimeSpan.FromSeconds(2));
        }
        catch (TimeoutException)
        {
            return [];
        }
    }

    /// <summary>
    /// Price is per kilogram and Tare in kilograms, as the till keeps them; the weight returned is
    /// the net weight in kilograms.
    /// </summary>
    public async Task<CurrentWeightResponse> GetCurrentWeight(string Description, double Price, double Tare = 0)
    {
        var Text = new string((Description ?? "").Where(Char => Char >= ' ' && Char < 0x7F).Take(13).ToArray());
        var Answer = await Ask(EOT, STX, "05", ESC, ((long)Math.Round(Price * 100)).ToString("D6"), ESC,
            ((long)Math.Round(Tare * 1000)).ToString("D4"), ESC, Text, ETX);
        if (Answer is [ACK])
            Answer = await Ask(EOT, ENQ);
        if (Answer is [NAK])
            Answer = await Ask(EOT, STX, "08", ETX);

        var Fields = IO_Tools.Convert.BytesToPlainText(Answer).Trim((char)STX, (char)ETX).Split((char)ESC);
        if (Answer.Length == 0)
            return new CurrentWeightResponse { Message = WeightScaleResponseMessage.Timeout };
        if (Fields is ["02", _, var Grams, ..] && int.TryParse(Grams, out var Weight))
            return new CurrentWeightResponse { Message = WeightScaleResponseMessage.Success, Weight = Weight / 1000.0 };
        return new CurrentWeightResponse { Message = Fields is ["09", var Status, ..] ? GetStatus(Status) : WeightScaleResponseMessage.UnknownError };
    }

    private static WeightScaleResponseMessage GetStatus(string Status) => Status switch
    {
        "00" => WeightScaleResponseMessage.Success,
        "01" => WeightScaleResponseMessage.GeneralError,
        "02" => WeightScaleResponseMessage.ParityError,
        "10" => WeightScaleResponseMessage.InvalidSettings,
        "11" => WeightScaleResponseMessage.InvalidBasePrice,
        "12" => WeightScaleResponseMessage.InvalidTare,
        "13" => WeightScaleResponseMessage.InvalidText,
        "20" => WeightScaleResponseMessage.ScaleInMotion,
        "21" => WeightScaleResponseMessage.ScaleNotInMotionSinceLastWeight,
        "22" => WeightScaleResponseMessage.NoPriceCalculation,
        "30" => WeightScaleResponseMessage.WeightIsLessThenMinimum,
        "31" => WeightScaleResponseMessage.ScaleIsLessThenZero,
        "32" => WeightScaleResponseMessage.ScaleIsOverloaded,
        _ => WeightScaleResponseMessage.UnknownError
    };
}
