/*
 * Pairs a type string with an account.
 */
using CheckoutCore.DAO;

namespace Frontoffice.GUI
{
    public struct LoginEmployeeRecord
    {
        public string type { get; set; }
        public AccountsDAO account { get; set; }
    }
}
