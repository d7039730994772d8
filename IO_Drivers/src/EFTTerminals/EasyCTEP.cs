/*
 * Drives a payment terminal over a serial or CTEP connection. Transaction and
 * CancelCurrentTransaction build a request through SendRequest and write it out. EasyCTEPResponse,
 * subscribed to DataReceived in the constructor, parses each reply and passes the result to the
 * callback stored by the last Transaction call. Replies are matched to this terminal by the
 * eight-character terminal ID at offset 5. A reply starting with 0x21 carries a four-digit return
 * code mapped by GetStatusCode, and one starting with 0x06 carries card and receipt fields
 * separated by 0x1D bytes.
 */
using IO_Tools;
using IO_Tools.ConnectionTypes;
using IO_Drivers.Interfaces;
using Convert = IO_Tools.Convert;

namespace IO_Drivers.EFTTerminals;

public class EasyCTEP : Driver, IEFTTerminal
{
    /// <summary>
    /// Sent in every request, zero-padded to ten digits.
    /// </summary>
    private int TransactionId;
    /// <summary>
    /// Null until the first Transaction call, so replies arriving before then are parsed but go
    /// nowhere. A cancel reply is delivered to whatever callback was stored last.
    /// </summary>
    private TransactionResponse? CurrentTransactionResponse;

    public EasyCTEP()
    {
        Drivername = "Worldline CTEP Terminal";
        AvailableConnections = new AvailableConnections
        {
            ConnectionType.RS232,
            ConnectionType.CTEP
        };
        // GetTerminalId reads this field both to build outgoing requests and to filter incoming
        // replies.
        AdditionalFields = new[]
        {
            new DriverField
            {
                Name = "TerminalID",
                Type = FieldType.Text
            }
        };
        // Every buffer received by the driver passes through EasyCTEPResponse.
        DataReceived += EasyCTEPResponse;
    }

    public void EasyCTEPResponse(object? Sender, ProcessDataReceivedEventArgs Args)
    {
        // Any exception here, such as a reply too short to slice, is swallowed, and no callback
        // fires.
        try
        {
            var ResponseString = Convert.BytesToPlainText(Args.Buffer);

            // Characters 5 to 12 must equal the padded terminal ID, so replies meant for other
            // terminals are dropped.
            if (ResponseString.Substring(5, 8) != GetTerminalId())
                return;

            if (Args.Buffer[0] == 0x21)
            {
                // Characters 13 to 16 hold the return code. For example, "2629" parses to 2629,
                // which maps to UserCancellation. A non-numeric code throws and is ignored.
                var ReturnCode = int.Parse(ResponseString.Substring(13, 4));
                CurrentTransactionResponse?.Invoke(new EFTResponseDetails
                {
                    StatusCode = GetStatusCode(ReturnCode)
                });
            }
            else if (Args.Buffer[0] == 0x06)
            {
                // Skips the 13-byte header, hex-encodes the rest and splits it on the 1D
                // separator. Part 0 is not used. Parts 1 to 4 are brand name, brand identifier,
                // receipt and signature flag, where hex "01" means a signature is required. Fewer
                // than five parts throws and is ignored.
                var ResponseParts = Convert.BytesToHexString(Args.Buffer.Skip(13).ToArray()).Split("1D");
                CurrentTransactionResponse?.Invoke(new EFTResponseDetails
                {
                    StatusCode = EFTStatusCode.PositiveMessage,
                    CardBrandName = Convert.HexStringToPlainText(ResponseParts[1].Trim()),
                    CardBrandIdentifier = Convert.HexStringToPlainText(ResponseParts[2].Trim()),
                    Receipt = Convert.HexStringToPlainText(ResponseParts[3].Trim()),
                    SignatureRequired = ResponseParts[4].Trim() == "01"
                });
            }
        }
        catch (Exception)
        {
            // Ignored
        }
    }

    public string? CustomWindow()
    {
        return null;
    }

    public int Timeout() => 45;

    /// <summary>
    /// Negative amounts are accepted and sent as refund requests in Transaction.
    /// </summary>
    public bool SupportNegativeTransactions() => true;

    public void Transaction(double Amount, TransactionResponse Response, TransactionEvent Event)
    {
        // Stored before the request is written, so a reply arriving right after the write finds
        // the callback.
        CurrentTransactionResponse = Response;
        // Negative amounts go out as their absolute value under request 0x643. For example, -12.50
        // is sent as 12.50 with 0x643.
        if (Amount < 0)
            SendRequest(0x643, Math.Abs(Amount));
        else
            SendRequest(0x642, Amount);
    }

    public void CancelCurrentTransaction()
    {
        // Sends amount zero, which becomes "0000000000" in the request.
        SendRequest(0x644, 0);
    }

    private void SendRequest(int Request, double Amount)
    {
        // Converts to cents with rounding rather than truncation. For example, 19.99 * 100 gives
        // 1998.9999999999998, which rounds to 1999.
        var AmountInt = (int) Math.Round(Amount * 100);
        // Fields in order are 0x1B, request code, terminal ID, transaction ID and amount, with the
        // last two padded to ten digits. For example, 1999 becomes "0000001999".
        var RequestAsBytes = IO_Tools.Process.Combine(
            0x1B, Request, GetTerminalId(), TransactionId.ToString().PadLeft(10, '0'), AmountInt.ToString().PadLeft(10, '0'));
        WriteBuffer(RequestAsBytes);
    }

    /// <summary>
    /// A missing field falls back to "00000000", and a shorter ID is left-padded. For example,
    /// "1234" becomes "00001234".
    /// </summary>
    private string GetTerminalId() => (GetDriverFieldValue("TerminalID")?.ToString() ?? "00000000").PadLeft(8, '0'); // Must be 8 digits

    /// <summary>
    /// Codes not listed here fall through to UnexpectedMessage, the same result as 1802. The
    /// entries 0000 and 0001 are simply decimal 0 and 1.
    /// </summary>
    private EFTStatusCode GetStatusCode(int Code) => Code switch
    {
        0000 => EFTStatusCode.PositiveMessage,
        0001 => EFTStatusCode.PartialApproval,
        1802 => EFTStatusCode.UnexpectedMessage,
        1803 => EFTStatusCode.TimeoutExpiration,
        1811 => EFTStatusCode.TechnicalProblem,
        1822 => EFTStatusCode.ConnectionFailure,
        1823 => EFTStatusCode.Reserved,
        2000 => EFTStatusCode.UnknownAcquirerIdentifier,
        2100 => EFTStatusCode.UnsupportedBalanceActionCode,
        2625 => EFTStatusCode.CorruptedMessage,
        2628 => EFTStatusCode.ExternalEquipmentCancellation,
        2629 => EFTStatusCode.UserCancellation,
        2630 => EFTStatusCode.DeviceCancellation,
        2631 => EFTStatusCode.HostCancellation,
        2632 => EFTStatusCode.HostError,
        2633 => EFTStatusCode.OperationAlreadyPerformed,
        2634 => EFTStatusCode.OperationBusy,
        2635 => EFTStatusCode.OperationNotPerformed,
        2800 => EFTStatusCode.DoesntExist,
        2802 => EFTStatusCode.NotAllowed,
        2806 => EFTStatusCode.BadSignature,
        2807 => EFTStatusCode.ConditionalFieldMissing,
        2808 => EFTStatusCode.NotFound,
        2809 => EFTStatusCode.DependencyNotFound,
        2810 => EFTStatusCode.BadValue,
        2811 => EFTStatusCode.BadSequence,
        2812 => EFTStatusCode.DeviceAttachment,
        2813 => EFTStatusCode.UnexpectedField,
        3100 => EFTStatusCode.ChipCardExpected,
        3101 => EFTStatusCode.CardNotWellRead,
        3102 => EFTStatusCode.ConditionOfUseNotSatisfied,
        4000 => EFTStatusCode.PurseTechnicalProblem,
        4001 => EFTStatusCode.PurseHostIdentifierInvalid,
        4002 => EFTStatusCode.PurseSdaCertificateError,
        4003 => EFTStatusCode.PurseExtendedSdaCertificateError,
        4004 => EFTStatusCode.PurseInRedList,
        4005 => EFTStatusCode.PurseIsLockedForCredit,
        4006 => EFTStatusCode.PurseIsLockedForDebit,
        4007 => EFTStatusCode.PurseExpired,
        4008 => EFTStatusCode.PurseStateError,
        4009 => EFTStatusCode.PurseRecoveryError,
        4010 => EFTStatusCode.PurseKeyIdentifierError,
        4011 => EFTStatusCode.PurseBalanceTooLarge,
        4012 => EFTStatusCode.InsufficientPurseBalance,
        4100 => EFTStatusCode.NoPurseInReaderAndTimeOutExpired,
        4101 => EFTStatusCode.TimeoutOnFallbackCardReading,
        4102 => EFTStatusCode.ProblemLinkedToCard,
        4103 => EFTStatusCode.CardInformationNotAvailable,
        4200 => EFTStatusCode.EnteredAmountInvalid,
        4201 => EFTStatusCode.DoubleOperation,
        4202 => EFTStatusCode.InvalidCurrency,
        4203 => EFTStatusCode.AmountHigherThanAuthorizedAmount,
        4204 => EFTStatusCode.FloorLimitExceededInEmvMode,
        4205 => EFTStatusCode.TransactionRefusedByTheTerminalInEmvMode,
        4206 => EFTStatusCode.TransactionRefusedByTheCardInEmvMode,
        4207 => EFTStatusCode.ProductNotAvailable,
        4208 => EFTStatusCode.CashbackNotSupportedByTerminal,
        4209 => EFTStatusCode.CashbackNotAllowedForTheSelectedBrand,
        4210 => EFTStatusCode.MaximumCashbackAmountExceeded,
        4211 => EFTStatusCode.CashbackServiceDeclinedByCardNfc,
        4300 => EFTStatusCode.ServiceAlreadyActivated,
        4301 => EFTStatusCode.ServiceAlreadyDeactivated,
        4302 => EFTStatusCode.MaximalTransactionNumberPerCalendarMonthReached,
        4303 => EFTStatusCode.MaximalUncollectedJournalsNumberReached,
        4304 => EFTStatusCode.ServiceActivationNotSupported,
        4305 => EFTStatusCode.MaximumTransactionRecordsReached,
        4306 => EFTStatusCode.MaximumServiceActivationNumberReached,
        4400 => EFTStatusCode.ProductDeliveryFailed,
        4401 => EFTStatusCode.PartialProductDelivery,
        6003 => EFTStatusCode.PaperJam,
        6004 => EFTStatusCode.RemovePreviousTicket,
        6005 => EFTStatusCode.NoPaper,
        6006 => EFTStatusCode.LowPaper,
        6008 => EFTStatusCode.PrinterSpecific,
        7806 => EFTStatusCode.ProductNotAllowed,
        7808 => EFTStatusCode.BadPumpNumber,
        7816 => EFTStatusCode.IncorrectPumpSessionNumber,
        7817 => EFTStatusCode.TransactionAmountNull,
        7818 => EFTStatusCode.TransactionAmountNullAndQuantityNull,
        7819 => EFTStatusCode.PumpUnhookedTimeoutExpiration,
        9002 => EFTStatusCode.NoKeyFault,
        9003 => EFTStatusCode.CryptographicFault,
        9004 => EFTStatusCode.NoPinFault,
        9005 => EFTStatusCode.BadMac,
        9006 => EFTStatusCode.BadMdc,
        _ => EFTStatusCode.UnexpectedMessage
    };
}
