/*
 * Holds the last receipt number, a list of active receipt strings and the selected one.
 */
using System.Collections.Generic;

namespace Frontoffice
{
    public class ReceiptsInfo
    {
        public int LastReceiptNo;
        public List<string> ActiveReceipts = new List<string>();
        public string SelectedReceipt;
    }
}
