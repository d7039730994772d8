/*
 * Gathers everything needed to start one transaction: merchant account and reference, amount,
 * options and type, order reference, optional recurring and shopper details, and optional extra
 * key-value data. The constructor sets all of these values and upper-cases the recurring contract.
 */
using System;
using System.Collections.Generic;

namespace EFTServer.Comm.Adyen
{
    public class TransactionParams
    {
        public string MerchantAccount { get; set; }
        public string MerchantReference { get; set; }
        public string AmountCurrency { get; set; }
        public int AmountValue { get; set; }
        /// <summary>
        /// OrderRef, RecurringContractDetail and AdditionalData are public fields, not properties.
        /// </summary>
        public string OrderRef;
        public TransactionOptions Options { get; set; }
        public TransactionTypeEnum TransactionType { get; set; }
        public string RecurringContract { get; set; }
        public string ShopperReference { get; set; }
        public string ShopperEmail { get; set; }
        /// <summary>
        /// The constructor always replaces this initial value with its argument, whose own default
        /// is also the empty string.
        /// </summary>
        public string RecurringContractDetail = "";

        public Dictionary<string, string> AdditionalData;

        /// <summary>
        /// The argument order differs from the property order: amountValue comes before
        /// amountCurrency, and shopperEmail comes before shopperReference, so positional calls must
        /// follow this list.
        /// </summary>
        public TransactionParams(
            string merchantAccount,
            int amountValue,
            string amountCurrency,
            TransactionOptions options,
            TransactionTypeEnum transactionType,
            string merchantReference,
            string orderRef,
            string recurringContract = null,
            string shopperEmail = null,
            string shopperReference = null,
            string recurringContractDetail = "",
            Dictionary<string, string> additionalData = null
            )
        {
            // A null value stays null; any other value is upper-cased using the current culture,
            // for example "abc" becomes "ABC".
            if (recurringContract != null)
            {
                recurringContract = recurringContract.ToUpper();
            }
            MerchantAccount = merchantAccount;

            AmountValue = amountValue;
            AmountCurrency = amountCurrency;
            Options = options;
            TransactionType = transactionType;

            MerchantReference = merchantReference;
            RecurringContract = recurringContract;

            ShopperEmail = shopperEmail;
            ShopperReference = shopperReference;

            OrderRef = orderRef;
            RecurringContractDetail = recurringContractDetail;
            // Stored as given, so it is null when omitted and otherwise shares the caller's
            // dictionary.
            AdditionalData = additionalData;
        }
    }
}
