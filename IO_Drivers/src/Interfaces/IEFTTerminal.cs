namespace IO_Drivers.Interfaces
{
    #region Enums
    /// <summary>
    /// Members carry no explicit values, so each ordinal runs 0, 1, 2 and not the protocol byte in
    /// its comment. Casting a received byte to this enum therefore gives the wrong member, for
    /// example 0x30 cast gives 48 rather than PositiveMessage (0). Translate codes member by member
    /// instead.
    /// </summary>
    public enum EFTStatusCode
    {
        /// <summary>
        /// 0x30 and 0x31 are the only codes that report an approval. Every later member is some
        /// form of rejection, refusal or fault.
        /// </summary>
        PositiveMessage,                        // 0x30, Positive message answer
        PartialApproval,                        // 0x31, Partial Approval
        UnexpectedMessage,                      // 0x32, Unexpected Message
        TimeoutExpiration,                      // 0x33, Timeout Expiration
        TechnicalProblem,                       // 0x34, Technical problem
        ConnectionFailure,                      // 0x35, Connection failure
        /// <summary>
        /// The protocol byte list has gaps, for example 0x38, 0x40 and 0x50 have no member.
        /// Ordinals stay consecutive, so the distance between two members says nothing about the
        /// distance between their bytes.
        /// </summary>
        Reserved,                               // 0x36
        UnknownAcquirerIdentifier,              // 0x37, Rejection, unknown acquirer
        UnsupportedBalanceActionCode,           // 0x39, Rejection, unsupported balance action code
        CorruptedMessage,                       // 0x41, Rejection, corrupted Message
        ExternalEquipmentCancellation,          // 0x42, Deny, cancelled by the other equipment
        UserCancellation,                       // 0x43, Refusal, Cancellation by the user
        DeviceCancellation,                     // 0x44, Denial, cancelation by the device
        HostCancellation,                       // 0x45, Rejection, cancellation by the acquirer by the Host.
        HostError,                              // 0x46, Rejection, Host error
        OperationAlreadyPerformed,              // 0x47, Rejection, operation already performed
        OperationBusy,                          // 0x48, Refusal, Occupation, operation in progress
        OperationNotPerformed,                  // 0x49, Rejection, operation not performed
        DoesntExist,                            // 0x4a, Refusal, does not exist
        NotAllowed,                             // 0x4b, Denied, not allowed
        BadSignature,                           // 0x4c, Rejection, bad signature
        ConditionalFieldMissing,                // 0x4d, Rejection, absent conditional field.
        NotFound,                               // 0x4e, Rejection, absent field.
        DependencyNotFound,                     // 0x4f, Rejection, absent dependent field.
        BadValue,                               // 0x51, Rejection, invalid value
        BadSequence,                            // 0x52, Rejected, bad sequence
        DeviceAttachment,                       // 0x53, Refusal, device not attached
        UnexpectedField,                        // 0x54, Rejection, unexpected field
        ChipCardExpected,                       // 0x55, Rejection, chip card expected
        CardNotWellRead,                        // 0x56, Rejection, Card not well read
        ConditionOfUseNotSatisfied,             // 0x60, Denial, condition of use not satisfied
        PurseTechnicalProblem,                  // 0x61, Rejection, purse technical problem
        PurseHostIdentifierInvalid,             // 0x62, Rejection, invalid purse host identifier
        PurseSdaCertificateError,               // 0x63, Rejection, Error certificate
        PurseExtendedSdaCertificateError,       // 0x64, Rejection, error certificate CPA/SDAE
        PurseInRedList,                         // 0x65, Rejection, purse in red list
        PurseIsLockedForCredit,                 // 0x66, Rejection, purse is locked for credit
        PurseIsLockedForDebit,                  // 0x67, Rejection, purse is locked for debit
        PurseExpired,                           // 0x68, Rejection, purse expired
        PurseStateError,                        // 0x69, Rejection, purse status errorr
        PurseRecoveryError,                     // 0x6a, Rejection, purse recovery error
        PurseKeyIdentifierError,                // 0x6b, Rejection, purse key identifier error
        PurseBalanceTooLarge,                   // 0x6c, Rejection, purse balance too large
        InsufficientPurseBalance,               // 0x6d, Rejection, purse balance insufficient
        NoPurseInReaderAndTimeOutExpired,       // 0x6e, Rejection, no purse in reader and timeout expired.
        TimeoutOnFallbackCardReading,           // 0x6f, Rejection, timeout on fallback reading of the card.
        ProblemLinkedToCard,                    // 0x70, Rejection, problem related to the card
        CardInformationNotAvailable,            // 0x71, Rejection, card informations not available
        EnteredAmountInvalid,                   // 0x72, Rejection, Entered amount invalid
        DoubleOperation,                        // 0x73, Rejection, double operation
        InvalidCurrency,                        // 0x74, Rejection, invalid currency
        AmountHigherThanAuthorizedAmount,       // 0x75, Rejection, amount higher than the authorized amount
        FloorLimitExceededInEmvMode,            // 0x76, Rejection, Under EMV mode, floor limit exceeded
        TransactionRefusedByTheTerminalInEmvMode,       // 0x77, Rejection, under EMV mode, transaction refused by the terminal
        TransactionRefusedByTheCardInEmvMode,           // 0x78, Rejection, under EMV mode, transaction refused by the card.
        ProductNotAvailable,                    // 0x7a, Rejection, product not available
        CashbackNotSupportedByTerminal,         // 0x7b, Rejection, cashback not supported by this equipment 
        CashbackNotAllowedForTheSelectedBrand,  // 0x7c, Rejection, cashback not allowed for the selected brand 
        MaximumCashbackAmountExceeded,          // 0x7d, Rejection, maximum cashback amount exceeded 
        CashbackServiceDeclinedByCardNfc,       // 0x7e, Rejection, cashback service declined by the card (for NFC)
        ServiceAlreadyActivated,                // 0x81, Rejection, service already activated.
        ServiceAlreadyDeactivated,              // 0x82, Rejection, service already disabled
        MaximalTransactionNumberPerCalendarMonthReached, // 0x83, Rejection, maximum number of transactions limit per calendar month reached.
        MaximalUncollectedJournalsNumberReached,        // 0x84, Rejection, maximum number of uncollected files reached.
        ServiceActivationNotSupported,          // 0x85, Rejection, service activation not supported.
        MaximumTransactionRecordsReached,       // 0x86, Rejection, maximum number of transaction records reached.
        MaximumServiceActivationNumberReached,  // 0x87, Rejection, maximum number of service activations reached.
        ProductDeliveryFailed,                  // 0x88, Rejection, delivery of product failed. 
        PartialProductDelivery,                 // 0x89, Rejection, delivery of products in progress.
        /// <summary>
        /// 0x8A to 0x8E are the terminal's own printer states, not states of the receipt printer
        /// interface.
        /// </summary>
        PaperJam,                               // 0x8A, Refusal , printer, paper jam.
        RemovePreviousTicket,                   // 0x8B, Refusal , printer, please remove previous ticket.
        NoPaper,                                // 0x8c, Refusal , printer, no paper.
        LowPaper,                               // 0x8d, Refusal , printer, low paper.
        PrinterSpecific,                        // 0x8e, Refusal , printer, specific.
        ActionCodeNotSupported,                 // 0x91, Rejection, action code not supported
        ProductNotAllowed,                      // 0x92, Rejection, product not permitted 
        BadPumpNumber,                          // 0x93, Rejection, invalid pump number.
        IncorrectPumpSessionNumber,             // 0x94, Rejection, incorrect pump session number 
        TransactionAmountNull,                  // 0x95, Rejection, the amount of the transaction is null
        TransactionAmountNullAndQuantityNull,   // 0x96, Rejection, transaction amount and quantity are null
        PumpUnhookedTimeoutExpiration,          // 0x97, Rejection, pump took off, timeout expiration
        NoKeyFault,                             // 0xa1, Rejection, key error, no key
        CryptographicFault,                     // 0xa2, Rejection, cryptographic fault
        NoPinFault,                             // 0xa3, Rejection, no PIN key
        BadMac,                                 // 0xa4, Rejection, bad MAC
        BadMdc,                                 // 0xa5, Rejection, bad MDC
        /// <summary>
        /// Last member and the only one without a protocol byte. It is the place to put any byte
        /// that has no named member. New codes must go above it to keep it last.
        /// </summary>
        Unknown
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Receives the final outcome of a call to IEFTTerminal.Transaction.
    /// </summary>
    public delegate void TransactionResponse(EFTResponseDetails Details);

    /// <summary>
    /// Receives intermediate progress codes while a transaction is still running.
    /// </summary>
    public delegate void TransactionEvent(EFTEventCode EventCode);
    #endregion

    /// <summary>
    /// Card payment terminal as seen by the point-of-sale code. Transaction gets no return value,
    /// so results arrive only through the two callbacks.
    /// </summary>
    public interface IEFTTerminal
    {
        #region Properties
        /// <summary>
        /// Exposed as a method, not a property, as are Timeout and SupportNegativeTransactions.
        /// Implementations must be called with parentheses.
        /// </summary>
        public string CustomWindow();

        public int Timeout();

        /// <summary>
        /// When this returns false, callers must not pass a negative Amount to Transaction.
        /// </summary>
        public bool SupportNegativeTransactions();
        #endregion

        #region Transactions
        /// <summary>
        /// Amount is a double, so cent values such as 0.1 are not exact. Response reports the
        /// result and Event reports progress until then.
        /// </summary>
        public void Transaction(double Amount, TransactionResponse Response, TransactionEvent Event);

        /// <summary>
        /// Aborts a Transaction that is still in progress. Its outcome is still expected through
        /// that transaction's Response callback.
        /// </summary>
        public void CancelCurrentTransaction();
        #endregion
    }
}
