/*
 * Terminal and card-reader states, plus the prompts and card actions reported during a
 * transaction, with explicit codes 0 to 20.
 */
namespace CTEPDotNetLib
{
    /// <summary>
    /// Every value is fixed explicitly, so reordering members changes no code. A new event needs a
    /// number that no other member uses.
    /// </summary>
    public enum TerminalEvents
    {
        TerminalIdle = 0,
        TerminalMaintenance = 1,
        TerminalOutOfOrder = 2,
        TerminalBusy = 3,
        CardReaderIdle = 4,
        CardReaderOutOfOrder = 5,
        PINEntry = 6,
        AdditionalDataEntry = 7,
        InsertCard = 8,
        SwipeCard = 9,
        RemoveCard = 10,
        AwaitingNextCard = 11,
        SlaveCard = 12,
        CardInserted = 13,
        CardRemoved = 14,
        BadReading = 15,
        AmountConfirmation = 16,
        ConfigurationChanged = 17,
        TransactionStarted = 18,
        CurrencySelection = 19,
        KeyPressed = 20,
    }
}
