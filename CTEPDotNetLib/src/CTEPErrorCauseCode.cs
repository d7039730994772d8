/*
 * Lists the causes behind a CTEP error as integer codes, with None at zero and the first twelve
 * values, 0 to 11, set explicitly.
 */
namespace CTEPDotNetLib
{
    public enum CTEPErrorCauseCode
    {
        None = 0,
        UnableToStartServer = 1,
        InvalidConnectionAdvice = 2,
        NoConnectionWithTerminal = 3,
        ExistingConnectionWithTerminal = 4,
        TransactionAlreadyRunning = 5,
        InvalidRequest = 6,
        InvalidResponse = 7,
        UnknownTerminalIdentifier = 8,
        NetworkError = 9,
        IncidentCode = 10,
        RejectionCode = 11,
        /// <summary>
        /// From here the values are implicit and continue after 11: ResetTransaction is 12,
        /// InvalidAcquirerIdentifier is 13, and so on up to
        /// RetailService_CashbackNotAllowedForCurrency at 22. Inserting or reordering members here
        /// shifts every value after it.
        /// </summary>
        ResetTransaction,
        InvalidAcquirerIdentifier,
        InvalidData,
        RetailService_InvalidCurrencyCode,
        RetailService_InvalidAmount,
        RetailService_InvalidMerchantReference,
        RetailService_InvalidAuthorizationCode,
        RetailService_InvalidDiscretionaryData,
        RetailService_InvalidTicketText,
        RetailService_CashbackNotSpecified,
        RetailService_CashbackNotAllowedForCurrency,
    }
}
