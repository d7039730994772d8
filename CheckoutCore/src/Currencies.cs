/*
 * Holds currency settings in a static cache and uses them to convert cents, round amounts and
 * format them. LoadCurrencies fills the cache from the database and must run before Format, which
 * throws for any id not cached. GetCurrency, ParseCents, Round and Rounding instead fall back to a
 * blank CurrenciesDAO. Every overload without a currency id uses a shared default id, which
 * SetDefaultCurrencyID changes, and GetCoins bypasses the cache to query each time. Inside this
 * namespace, Math refers to CheckoutCore.Math, so the Round calls here round midpoints away from
 * zero.
 */
using Database;
using System;
using System.Collections.Generic;

namespace CheckoutCore
{
    public class Currencies
    {

        /// <summary>
        /// Every overload without a currency argument uses this id. It stays 1 until
        /// SetDefaultCurrencyID changes it, and it is not checked against the cache.
        /// </summary>
        private static int DefaultCurrencyID = 1;

        /// <summary>
        /// Keyed by currency_currencyId, shared by all callers and refilled only through
        /// LoadCurrencies.
        /// </summary>
        private static Dictionary<int, DAO.CurrenciesDAO> IndexedCurrencies = new Dictionary<int, DAO.CurrenciesDAO>();


        // ------------------------------------------------------------------------------
        // Set default currency identifier
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Set the default currency ID to use when no specific currency ID has been passed during calls to the functions of this class.
        /// </summary>
        public static void SetDefaultCurrencyID(int CurrencyID)
        {
            // Takes effect for every later call that relies on the default id.
            DefaultCurrencyID = CurrencyID;
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Prefetch and load all available currencies
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Prefetch all defined currencies and use the cached data to calculate and process refered calls to the base currency class.
        /// </summary>
        public static void LoadCurrencies()
        {
            // Clearing first makes a reload replace the cache; without it, Add would throw on ids
            // already present.
            IndexedCurrencies.Clear();

            // Fetch all non-deleted currencies
            ResultSet CurrenciesResult = Database.Database.Query(
                "SELECT * FROM `Currencies` WHERE `currency_deleted` = 'N'"
                );

            // Fill copies the current row into its DAO, and Dictionary.Add throws if one id
            // appears twice in the result.
            while(CurrenciesResult.Read())
                IndexedCurrencies.Add(CurrenciesResult.GetInt("currency_currencyId"), CurrenciesResult.Fill<DAO.CurrenciesDAO>());
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns a single currency record based on the [CurrencyId] argument
        // ------------------------------------------------------------------------------
        public static DAO.CurrenciesDAO GetCurrency()
        {
            return GetCurrency(DefaultCurrencyID);
        }
        // ------------------------------------------------------------------------------
        public static DAO.CurrenciesDAO GetCurrency(int CurrencyId)
        {
            // A miss returns a fresh blank record rather than null, so the caller gets that
            // record's default decimals and rounding settings.
            if(IndexedCurrencies.ContainsKey(CurrencyId))
                return IndexedCurrencies[CurrencyId];

            return new DAO.CurrenciesDAO();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns all available coins/notes for the requested currency
        // ------------------------------------------------------------------------------
        public static List<DAO.CurrenciesCoinsDAO> GetCoins()
        {
            return GetCoins(DefaultCurrencyID);
        }
        // ------------------------------------------------------------------------------
        public static List<DAO.CurrenciesCoinsDAO> GetCoins(int CurrencyId)
        {
            // Coins and notes come back ordered from the smallest value upward.
            return Database.Database.Query(
                "SELECT * FROM `CurrenciesCoins` WHERE `coin_currencyId` = ? AND `coin_deleted` = 'N' ORDER BY `coin_value` ASC",
                new QueryParams() { CurrencyId }
                ).FetchAll<DAO.CurrenciesCoinsDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Parse the cents to the correct currency decimals as a double
        // ------------------------------------------------------------------------------
        public static double ParseCents(int Cents)
        {
            return ParseCents(Cents, DefaultCurrencyID);
        }
        // ------------------------------------------------------------------------------
        public static double ParseCents(int Cents, int CurrencyId)
        {
            DAO.CurrenciesDAO CurrencyRecord = GetCurrency(CurrencyId);
            // The divisor is built as "1" followed by currency_decimals zeros: 2 decimals give
            // "100" and 0 decimals give "1".
            double CalculatedValue = AvaloniaTools.Parsers.ParseDouble("1" + new string('0', CurrencyRecord.currency_decimals));

            // Example: 1250 cents with 2 decimals becomes 1250 / 100 = 12.5.
            return AvaloniaTools.Parsers.ParseDouble(Cents) / CalculatedValue;
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Round the amount according to the currency decimal settings
        // ------------------------------------------------------------------------------
        public static double Round(double Amount)
        {
            return Round(Amount, DefaultCurrencyID);
        }
        // ------------------------------------------------------------------------------
        public static double Round(double Amount, int CurrencyId)
        {
            DAO.CurrenciesDAO CurrencyRecord = GetCurrency(CurrencyId);
            // An uncached id supplies the blank record's default decimals here.
            return Math.Round(Amount, CurrencyRecord.currency_decimals);
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Round the amount according to the currency rounding settings
        // ------------------------------------------------------------------------------
        public static double Rounding(double Amount)
        {
            return Rounding(Amount, DefaultCurrencyID);
        }
        // ------------------------------------------------------------------------------
        public static double Rounding(double Amount, int CurrencyId)
        {
            // The sign is set aside so every step below works on the magnitude, so UP and DOWN
            // mean away from zero and towards zero for negative amounts. For example, -12.31 with
            // step 0.05 and UP gives -12.35.
            bool IsNegative = Amount < 0;

            DAO.CurrenciesDAO CurrencyRecord = GetCurrency(CurrencyId);
            // The amount is first brought to the currency's decimals, so the step is taken from a
            // value on the grid of cents; a currency without a rounding step keeps that value.
            Amount = Math.Round(Math.Abs(Amount), CurrencyRecord.currency_decimals);
            if (!(CurrencyRecord.currency_rounding > 0))
                return (IsNegative ? -Amount : Amount);

            // The remainder is rounded again because % on doubles leaves tiny errors. For example,
            // 12.35 % 0.10 yields about 0.0499999, which rounds to 0.05; an amount already on the
            // grid can likewise leave a value that rounds to the full step, which is why the next
            // test also accepts a remainder equal to the step.
            double Modulo = Math.Round(Amount % CurrencyRecord.currency_rounding, CurrencyRecord.currency_decimals);

            if(Modulo != 0 && Modulo != CurrencyRecord.currency_rounding)
            {
                double RoundedAmount = 0;

                switch(CurrencyRecord.currency_roundingType)
                {
                    case "UP":
                        // Example: 12.31 with step 0.05 leaves 0.01, giving 12.30 + 0.05 = 12.35.
                        RoundedAmount = (Amount - Modulo) + CurrencyRecord.currency_rounding;
                        break;
                    case "DOWN":
                        RoundedAmount = (Amount - Modulo);
                        break;
                    // Any rounding type other than UP or DOWN, including an empty or unknown
                    // value, uses the nearest rule below.
                    default:
                        // A remainder of exactly half the step is not above 50%, so it rounds
                        // down: 12.35 with step 0.10 leaves 0.05 and gives 12.30. Likewise, 12.37
                        // with step 0.05 leaves 0.02, not above 0.025, and gives 12.35.
                        if(Modulo > CurrencyRecord.currency_rounding / 2) // Round above 50% UP
                            RoundedAmount = (Amount - Modulo) + CurrencyRecord.currency_rounding;
                        else
                            RoundedAmount = (Amount - Modulo);

                        break;
                }

                // Rounded again to clear the small errors left by subtracting and adding doubles.
                RoundedAmount = Math.Round(RoundedAmount, CurrencyRecord.currency_decimals);
                return (IsNegative ? -RoundedAmount : RoundedAmount);
            }

            return (IsNegative ? -Amount : Amount);
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns a formatted and translated value for the currency
        // ------------------------------------------------------------------------------
        public static string Format(double Amount)
        {
            return Format(Amount, DefaultCurrencyID);
        }
        // ------------------------------------------------------------------------------
        public static string Format(double Amount, bool AddSymbol)
        {
            return Format(Amount, DefaultCurrencyID, AddSymbol);
        }
        // ------------------------------------------------------------------------------
        public static string Format(double Amount, int CurrencyID)
        {
            return Format(Amount, CurrencyID, true);
        }
        // ------------------------------------------------------------------------------
        public static string Format(double Amount, int CurrencyID, bool AddSymbol)
        {
            // Unlike the other helpers, this method throws for an uncached id instead of falling
            // back, so LoadCurrencies must already have run.
            if(!IndexedCurrencies.ContainsKey(CurrencyID))
                throw new Exception("Requested currency was not found.");

            DAO.CurrenciesDAO CurrencyRecord = IndexedCurrencies[CurrencyID];

            // The built-in "C" format runs with an empty symbol, so it supplies only the grouping,
            // decimals and sign. Negative pattern 1 puts a leading minus, and Trim strips leftover
            // spacing. Example: 1234.5 with 2 decimals, "," as the decimal separator and "." as
            // the group separator gives "1.234,50", or "-1.234,50" when negative.
            string FormattedAmount = Amount.ToString("C", new System.Globalization.NumberFormatInfo()
            {
                CurrencySymbol = "",
                CurrencyDecimalDigits = CurrencyRecord.currency_decimals,
                CurrencyDecimalSeparator = CurrencyRecord.currency_decimalSeperator,
                CurrencyGroupSeparator = CurrencyRecord.currency_thousandSeperator,
                CurrencyNegativePattern = 1
            }).Trim();


            if(!AddSymbol)
                return FormattedAmount;

            // The symbol is set off by one space. It goes in front only when
            // currency_symbolLocation is "BEFORE" and behind for any other value, e.g. "1.234,50
            // EUR".
            return (CurrencyRecord.currency_symbolLocation == "BEFORE" ? (CurrencyRecord.currency_symbol + " " + FormattedAmount) : (FormattedAmount + " " + CurrencyRecord.currency_symbol));
        }
        // ------------------------------------------------------------------------------

    }


}
