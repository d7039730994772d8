/*
 * Holds one account's id, display text, picture, PIN code and level names; the constructor creates
 * an empty level list, so a new object's list is never null.
 */
using System.Collections.Generic;

namespace CheckoutCore.DAO
{
    public class AccountsDAO
    {
        public int account_accountId {get;set;}
        public string account_display {get;set;}
        public List<string> account_levels {get;set;}
        public string account_profilePicture {get;set;}
        public string account_PINCode {get;set;}
        public AccountsDAO()
        {
            account_levels = new List<string>();
        }
    }
}
