/*
 * Exposes a receipt's header, content and footer as lists of text lines. Each property rebuilds
 * its list through ToLinesList at the default width of 40 characters on every read.
 */
using System.Collections.Generic;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public class AdyenPosReceipt
    {
        private readonly Receipt _receipt;

        public AdyenPosReceipt(Receipt receipt)
        {
            _receipt = receipt;
        }

        public List<string> ReceiptHeader => (_receipt.GetReceiptHeader()).ToLinesList();
        public List<string> ReceiptContent => (_receipt.GetReceiptContent()).ToLinesList();
        public List<string> ReceiptFooter => (_receipt.GetReceiptFooter()).ToLinesList();
    }
}
