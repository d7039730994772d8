/*
 * Callback signature that receives the PrintTicketResult of a ticket print request.
 */
namespace CTEPDotNetLib.Transactions.Ticket
{
    public delegate void PrintTicketResultDelegate(PrintTicketResult result);
}
