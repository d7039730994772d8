/*
 * Wraps a registered app object from the payment library and turns its indexed accessors into
 * lists of currencies, payment methods and merchants. Each list method first asks for a count,
 * then reads positions 1 through that count, so indexes are 1-based here and a count of 0 yields
 * an empty list. The single-item methods pass an index straight to the library without range
 * checks.
 */
using System;
using System.Collections.Generic;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public class AdyenPosApp{
        private AppInfo _appObj;

        public AdyenPosApp(AppInfo appObj)
        {
            _appObj = appObj;
        }

        public List<string> GetCurrencies()
        {
            var currencyCount = GetCurrencyCount();
            var res = new List<string>();

            for (var i = 1; i <= currencyCount; i++)
            {
                var currency = this._appObj.GetCurrency(i);
                res.Add(currency);
            }

            return res;
        }

        public int GetCurrencyCount()
        {
            return this._appObj.GetCurrencyCount();
        }

        public string GetCurrencyName(int currencyID)
        {
            return this._appObj.GetCurrency(currencyID);
        }

        public List<KeyValuePair<string, string>> GetPaymentMethods()
        {
            var numberOfPaymentMethods = GetPaymentMethodCount();
            var paymentMethods = new List<KeyValuePair<string,string>>();

            for (var i = 1; i <= numberOfPaymentMethods; i++)
            {
                // Both slots start as fresh objects that the library overwrites through ref. An
                // entry whose aid comes back null is left out, while a null name becomes a null
                // value in the pair.
                object aid = new Object();
                object name = new Object();
                this._appObj.GetPaymentMethod(i, ref aid, ref name);
                if (aid != null)
                {
                    paymentMethods.Add(new KeyValuePair<string, string>(aid.ToString(), name?.ToString()));
                }
            }
            return paymentMethods;
        }

        public int GetPaymentMethodCount()
        {
            return this._appObj.GetPaymentMethodCount();
        }

        /// <summary>
        /// Exposes the raw ref form for one index, without the null filtering that
        /// GetPaymentMethods applies.
        /// </summary>
        public void GetPaymentMethod(int methodID, ref object aid, ref object name)
        {
            this._appObj.GetPaymentMethod(methodID, ref aid, ref name);
        }

        public List<string> GetMerchants()
        {
            var merchantCount = GetMerchantCount();
            var res = new List<string>();

            for (var i = 1; i <= merchantCount; i++)
            {
                var merchant = this._appObj.GetMerchantName(i);
                res.Add(merchant);
            }

            return res;
        }

        public int GetMerchantCount()
        {
            return this._appObj.GetMerchantCount();
        }

        public string GetMerchantName(int merchantID)
        {
            return this._appObj.GetMerchantName(merchantID);
        }

        public int GetRegisteredForOfflineUsage()
        {
            return this._appObj.GetRegisteredForOfflineUsage();
        }
    }
    



}
