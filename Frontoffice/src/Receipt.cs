/*
 * Order handler tied to one receipt number: construction loads the order stored under it, Save
 * writes it back, and PrepareReceipt runs PrepareOrder and returns this for chaining.
 */
using CheckoutCore.DAO;

namespace Frontoffice
{
    public class Receipt : CheckoutCore.OrderHandler
    {
        private string ReceiptNumber;
        public Receipt(string ReceiptNo) : base(new OrdersDAO())
        {
            ReceiptNumber = ReceiptNo;
            Order = Receipts.LoadReceipt(ReceiptNo);
        }

        public void Save()
        {
            Receipts.SaveReceipt(ReceiptNumber, Order);
        }

        public Receipt PrepareReceipt()
        {
            PrepareOrder();
            return this;
        }
    }
}
