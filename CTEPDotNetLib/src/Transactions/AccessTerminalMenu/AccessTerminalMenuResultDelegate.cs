/*
 * Callback signature that receives the AccessTerminalMenuResult of a menu access.
 */
namespace CTEPDotNetLib.Transactions.AccessTerminalMenu
{
    public delegate void AccessTerminalMenuResultDelegate(AccessTerminalMenuResult result);
}
