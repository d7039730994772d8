namespace EFTServer.Comm.CTEP
{
    public enum TransactionTypeEnum
    {
        Payment,
        Refund
    }

    /// <summary>
    /// The terminal's events by name, plus Idle (the terminal reports it is idle), WaitingCommand
    /// (connected or done, ready for the next request) and ButtonPress (a key on the terminal).
    /// </summary>
    public enum CTEPTerminalEvents
    {
        TerminalIdle,
        TerminalMaintenance,
        TerminalOutOfOrder,
        TerminalBusy,
        CardReaderIdle,
        CardReaderOutOfOrder,
        PINEntry,
        AdditionalDataEntry,
        InsertCard,
        SwipeCard,
        RemoveCard,
        AwaitingNextCard,
        SlaveCard,
        CardInserted,
        CardRemoved,
        BadReading,
        AmountConfirmation,
        ConfigurationChanged,
        TransactionStarted,
        CurrencySelection,
        Idle,
        WaitingCommand,
        ButtonPress
    }

    /// <summary>Card brands as the terminal names them; NotAvailable when it names none we know.</summary>
    public enum CardBrandIdentifier
    {
        NotAvailable,
        Bancontact,
        BancontactP1,
        BancontactP4,
        CarteBleueParticuliereDebit,
        CarteBleuePublic,
        CbCbii,
        Clear,
        Edenred,
        ExClusiv,
        Klimarekening,
        MasterCardB,
        MasterCardDebit,
        MasterCardDebitPublic,
        MasterCardF,
        MasterCardFrenchBrand,
        MasterCardPrepaid,
        MasterCardPrepaidPublic,
        MastercardD,
        Moneo,
        Monizze,
        Sodexo,
        Ticket,
        VisaElectronComfort,
        VisaQuickWave,
        VPay,
        VPayBe,
        VPayEmv,
        VPayFR,
        VPayFrPublic,
        VPayMe,
        VPayPrepaidFr,
        VPayPublic
    }
}
