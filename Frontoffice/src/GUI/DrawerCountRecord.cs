using Avalonia.Controls;
using CheckoutCore.DAO;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Working state for one coin or note while counting; the three text boxes are bound to this
    /// record.
    /// </summary>
    public class DrawerCountRecord
    {
        // Currency coin record
        public CurrenciesCoinsDAO Coin;
        // Amount in loose coins
        public int Counted;
        // Amount to remove
        public int Dispose;
        // Amount in rolls
        public int CountedRolls;
        // Amount to remove as rolls
        public int DisposeRolls;
        // Textbox for amount
        public TextBox AmountBox;
        // Textbox for roll amount
        public TextBox RollBox;
        // Total value
        public TextBox ValueBox;
    }
}
