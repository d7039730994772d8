using System;
using System.Collections.Generic;
using System.Linq;
using CheckoutCore.DAO;
using IO_Drivers.Interfaces;

namespace CheckoutCore
{
    /// <summary>
    /// Edits an order the way the till does: lines, deposits, discounts, corrections, subtotal and
    /// total states, payments. After every change order_totals (and each part's totals) are
    /// computed again from the lines and payments.
    /// Prices are the VAT-inclusive unit prices of the price levels (rule_pricelevel1..10; a line
    /// with an entered price carries that price on every level). With order_vatType "NONE"
    /// (intra-community) the lines are charged without VAT. Deposits, home-copy levies and removal
    /// costs are passed on without VAT.
    /// </summary>
    public class OrderHandler
    {
        protected OrdersDAO Order { get; set; }

        public OrderHandler(OrdersDAO Order)
        {
            this.Order = Order;
        }

        // ------------------------------------------------------------------------------
        // Order state
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Gives a new order its defaults: the default currency, the shop's location, price level
        /// 1, VAT included, an anonymous customer. Values already set are kept.
        /// </summary>
        protected void PrepareOrder()
        {
            if (Order.order_currencyId == null)
            {
                CurrenciesDAO Currency = Currencies.GetCurrency();
                Order.order_currencyId = Currency.currency_currencyId;
                Order.order_currencyTimestamp = Currency.currency_revisionTimestamp;
                Order.order_currencyDescription = Currency.currency_description;
                Order.order_currencyIso = Currency.currency_iso;
                Order.order_currencySymbol = Currency.currency_symbol;
                Order.order_currencySymbolLocation = Currency.currency_symbolLocation;
                Order.order_currencyDecimals = Currency.currency_decimals;
                Order.order_currencyDecimalSeperator = Currency.currency_decimalSeperator;
                Order.order_currencyThousandSeperator = Currency.currency_thousandSeperator;
                Order.order_currencyRounding = Currency.currency_rounding;
                Order.order_currencyRoundingType = Currency.currency_roundingType;
            }

            if (Order.order_locationTimestamp == null)
            {
                LocationDAO Location = CheckoutCore.Location.FetchLocation();
                Order.order_locationTimestamp = Location.location_revisionTimestamp;
                Order.order_locationCompanyname = Location.location_companyname;
                Order.order_locationHoldingname = Location.location_holdingname;
                Order.order_locationCoc = Location.location_coc;
                Order.order_locationVat = Location.location_vat;
                Order.order_locationTitle = Location.location_title;
                Order.order_locationFirstname = Location.location_firstname;
                Order.order_locationInsertion = Location.location_insertion;
                Order.order_locationLastname = Location.location_lastname;
                Order.order_locationDeliveryStreet = Location.location_deliveryStreet;
                Order.order_locationDeliveryHousenumber = Location.location_deliveryHousenumber;
                Order.order_locationDeliveryZipcode = Location.location_deliveryZipcode;
                Order.order_locationDeliveryCity = Location.location_deliveryCity;
                Order.order_locationDeliveryCountryId = Location.location_deliveryCountryId;
                Order.order_locationDeliveryCountry = Location.location_deliveryCountry;
                Order.order_locationPhonenumber = Location.location_phonenumber;
                Order.order_locationMobilenumber = Location.location_mobilenumber;
                Order.order_locationMailaddress = Location.location_mailaddress;
                Order.order_locationWebsite = Location.location_website;
                Order.order_locationBankname = Location.location_bankname;
                Order.order_locationIban = Location.location_iban;
                Order.order_locationBic = Location.location_bic;
            }

            Order.order_pricelevel ??= 1;
            Order.order_vatType ??= "INCLUDE";
            Order.order_relationType ??= "ANONYMOUS";
            Order.order_relationId ??= -1;
            Order.order_locked ??= "N";
            Order.order_cancelled ??= "N";
            Recalculate();
        }

        public OrdersDAO GetOrder()
        {
            return Order;
        }

        public bool IsTotalled()
        {
            return Order.order_locked == "Y";
        }

        /// <summary>
        /// True when a line is left on the receipt; corrected lines (amount 0) do not count.
        /// </summary>
        public bool HasRules()
        {
            return AllRules().Any(Rule => (Rule.rule_amount ?? 0) != 0);
        }

        public bool HasPayments()
        {
            return Order.order_payments.Count > 0;
        }

        public bool HasOrderDiscount()
        {
            return (Order.order_discountAmount ?? 0) != 0;
        }

        public void RemoveOrderDiscount()
        {
            Order.order_discountReasonId = null;
            Order.order_discountType = null;
            Order.order_discountAmount = null;
            Recalculate();
        }

        /// <summary>
        /// The line with this guid, or an empty line (rule_guid null) when there is none.
        /// </summary>
        public OrdersRulesDAO GetRule(string RuleGuid)
        {
            return FindRule(RuleGuid) ?? new OrdersRulesDAO();
        }

        /// <summary>
        /// The payment with this guid, or an empty payment (payment_guid null) when there is none.
        /// </summary>
        public OrdersPaymentsDAO GetPayment(string PaymentGuid)
        {
            return Order.order_payments.FirstOrDefault(Payment => PaymentGuid != null && Payment.payment_guid == PaymentGuid) ?? new OrdersPaymentsDAO();
        }

        public void SetManager(AccountsDAO Manager)
        {
            Order.order_managerId = Manager.account_accountId;
            Order.order_manager = Manager.account_display;
        }

        public void SetHandledAge(int Age)
        {
            Order.order_handledAge = Age;
        }

        // ------------------------------------------------------------------------------
        // Customer, price level and VAT
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Books the order on a customer: the customer's price level (else the given default) and,
        /// for an intra-community delivery, no VAT.
        /// </summary>
        public void SetRelation(RelationsDAO Relation, int Pricelevel, bool IntraCommunity)
        {
            Relation.person_insertion ??= "";
            Order.FillWithRelation(Relation);
            Order.order_conditionsGroupId = Relation.relation_conditionGroupId;
            Order.order_vatType = IntraCommunity ? "NONE" : "INCLUDE";
            ChangePricelevel(Relation.relation_pricelevel > 0 ? Relation.relation_pricelevel : Pricelevel);
        }

        public void RemoveRelation(int Pricelevel)
        {
            Order.FillWithRelation(new RelationsDAO { relation_relationId = -1, person_title = null, person_insertion = "" });
            Order.order_conditionsGroupId = null;
            Order.order_vatType = "INCLUDE";
            ChangePricelevel(Pricelevel);
        }

        /// <summary>
        /// Lines take their price from this level (level 1 where this level has no price); lines
        /// with an entered price keep it.
        /// </summary>
        public void ChangePricelevel(int Pricelevel)
        {
            Order.order_pricelevel = Pricelevel;
            Recalculate();
        }

        // ------------------------------------------------------------------------------
        // Lines
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Adds an article. A weight article is charged for Weight (kg) at its price per contents;
        /// a Price above 0 replaces the price levels.
        /// </summary>
        public OrdersRulesDAO AddArticle(ArticlesDAO Article, int Amount, double Weight, string[] ExtraDescriptions, string[] Serials, double Price)
        {
            OrdersRulesDAO Rule = NewRule("ARTICLE", Article.article_description, Amount, ExtraDescriptions, Serials);
            ArticleUnitsDAO Unit = ArticleUnits.FetchUnit(Article.article_contentsUnitId);
            Rule.rule_articleId = Article.article_articleId;
            Rule.rule_departmentId = Article.article_departmentId;
            Rule.rule_groupId = Article.article_groupId;
            Rule.rule_vatId = Article.article_vatId;
            Rule.rule_vatDescription = Article.article_vatDescription;
            Rule.rule_vatPercentage = Article.article_vatPercentage;
            Rule.rule_boxId = Article.article_boxId;
            Rule.rule_box = Article.article_box;
            Rule.rule_boxContents = Article.article_boxContents;
            Rule.rule_packageId = Article.article_packageId;
            Rule.rule_package = Article.article_package;
            Rule.rule_contents = Article.article_contents;
            Rule.rule_contentsUnitId = Article.article_contentsUnitId;
            Rule.rule_contentsUnit = Unit.unit_short;
            Rule.rule_contentsUnitDescription = Unit.unit_description;
            Rule.rule_purchase = Article.article_purchase;
            Rule.rule_cost = Article.article_cost;
            Rule.rule_depositId = Article.article_depositId;
            Rule.rule_deposit = Article.article_depositValue;
            Rule.rule_homeCopyId = Article.article_homeCopyId;
            Rule.rule_homecopy = Article.article_homeCopyValue;
            Rule.rule_removalCost = Article.article_removal;

            if (Article.article_type == "WEIGHT")
            {
                // The price is per contents (e.g. 1 kg, or 100 g with a unit ratio of 0.001 kg).
                double Contents = AvaloniaTools.Parsers.ParseDouble(Article.article_contents);
                Rule.rule_weightArticle = "Y";
                Rule.rule_weight = Weight;
                Rule.rule_weightContents = (Contents > 0 ? Contents : 1) * (Unit.unit_ratio > 0 ? Unit.unit_ratio : 1);
            }

            if (Price > 0)
                SetPrice(Rule, Price);
            else
            {
                double[] Levels = { Article.article_pricelevel1, Article.article_pricelevel2, Article.article_pricelevel3, Article.article_pricelevel4, Article.article_pricelevel5, Article.article_pricelevel6, Article.article_pricelevel7, Article.article_pricelevel8, Article.article_pricelevel9, Article.article_pricelevel10 };
                SetLevels(Rule, Levels);
            }

            return AddRule(Rule);
        }

        public OrdersRulesDAO AddDepartment(DepartmentsDAO Department, string Description, int Amount, double Price, string[] ExtraDescriptions, string[] Serials)
        {
            OrdersRulesDAO Rule = NewRule("DEPARTMENT", Description, Amount, ExtraDescriptions, Serials);
            Rule.rule_departmentId = Department.department_departmentId;
            Rule.rule_departmentDescription = Department.department_description;
            Rule.rule_vatId = Department.department_vatId;
            Rule.rule_vatDescription = Department.department_vatDescription;
            Rule.rule_vatPercentage = Department.department_vatPercentage;
            SetPrice(Rule, Price);
            return AddRule(Rule);
        }

        public OrdersRulesDAO AddTextRule(string Text)
        {
            // Amount 1: the receipt hides lines with amount 0 as corrected.
            return AddRule(NewRule("TEXT", Text, 1, null, null));
        }

        public OrdersRulesDAO AddDeposit(ArticleDepositsDAO Deposit, int Amount)
        {
            OrdersRulesDAO Rule = NewRule("DEPOSIT", Deposit.deposit_description, Amount, null, null);
            Rule.rule_depositId = Deposit.deposit_depositId;
            Rule.rule_deposit = Deposit.deposit_value;
            return AddRule(Rule);
        }

        public OrdersRulesDAO AddFreeDeposit(int Amount, string Description, double Value)
        {
            OrdersRulesDAO Rule = NewRule("DEPOSIT", Description, Amount, null, null);
            Rule.rule_deposit = Value;
            return AddRule(Rule);
        }

        /// <summary>
        /// Takes Amount units off a line (all when Amount exceeds it). A line at 0 stays in the order
        /// as corrected (rule_amountPOSCorrected) and is no longer shown or charged.
        /// </summary>
        public void CorrectAmount(OrdersRulesDAO Rule, int Amount)
        {
            OrdersRulesDAO? Line = FindRule(Rule.rule_guid);
            if (Line == null)
                return;

            double Current = Line.rule_amount ?? 0;
            double Corrected = System.Math.Sign(Current) * System.Math.Min(Math.Abs(Amount), Math.Abs(Current));
            Line.rule_amount = Current - Corrected;
            Line.rule_amountPOSCorrected = (Line.rule_amountPOSCorrected ?? 0) + Corrected;
            Recalculate();
        }

        public void UpdateRuleAmount(OrdersRulesDAO Rule, int Amount, string[] Serials)
        {
            OrdersRulesDAO? Line = FindRule(Rule.rule_guid);
            if (Line == null)
                return;

            Line.rule_amount = Amount;
            if (Serials != null && Serials.Length > 0)
                Line.rule_serials = Serials.Select(Serial => new OrdersRulesSerialsDAO { serial_serial = Serial }).ToList();

            Recalculate();
        }

        // ------------------------------------------------------------------------------
        // Discounts
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Discounts Amount units of a line (a smaller amount is split off into a line of its own)
        /// by DiscountType: PERCENTAGE or AMOUNT (per unit) off, FIXEDAMOUNT (new unit price),
        /// AMOUNTRAISE or PERCENTAGERAISE (a raise).
        /// </summary>
        public void ManualDiscount(OrdersRulesDAO Rule, int Amount, int ReasonId, string DiscountType, double Value)
        {
            OrdersRulesDAO? Line = FindRule(Rule.rule_guid);
            if (Line == null)
                return;

            double Current = Line.rule_amount ?? 0;
            if (Amount != 0 && Math.Abs(Amount) < Math.Abs(Current))
            {
                double Split = System.Math.Sign(Current) * Math.Abs(Amount);
                OrdersRulesDAO Discounted = Line.Clone();
                Discounted.rule_guid = Guid.NewGuid().ToString();
                Discounted.rule_amount = Split;
                Discounted.rule_serials = new List<OrdersRulesSerialsDAO>();
                Line.rule_amount = Current - Split;
                List<OrdersRulesDAO> Rules = Order.order_parts.First(Part => Part.part_rules.Contains(Line)).part_rules;
                Rules.Insert(Rules.IndexOf(Line) + 1, Discounted);
                Line = Discounted;
            }

            Line.rule_reasonId = ReasonId;
            Line.rule_discounts.Add(new OrdersRulesDiscountsDAO
            {
                discount_reasonId = ReasonId,
                discount_description = DiscountReasons.FetchReason(ReasonId).reason_description,
                discount_type = DiscountType,
                discount_value = Value,
                discount_deleted = "N"
            });
            Recalculate();
        }

        /// <summary>
        /// A discount on the whole order (its articles and departments), spread over the lines by
        /// their share so each VAT rate carries its part.
        /// </summary>
        public void OrderDiscount(int ReasonId, string DiscountType, double Value)
        {
            Order.order_discountReasonId = ReasonId;
            Order.order_discountType = DiscountType;
            Order.order_discountAmount = Value;
            Recalculate();
        }

        // ------------------------------------------------------------------------------
        // Subtotal, total, corrections of those, cancel, on account
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Closes the current part; following lines open a new part.
        /// </summary>
        public void Subtotal()
        {
            OrdersPartsDAO? Part = Order.order_parts.LastOrDefault();
            if (Part != null && Part.part_rules.Any(Rule => (Rule.rule_amount ?? 0) != 0))
                Part.part_locked = "Y";

            Recalculate();
        }

        public void CorrectSubtotal()
        {
            OrdersPartsDAO? Part = Order.order_parts.LastOrDefault();
            if (Part != null)
                Part.part_locked = "N";

            Recalculate();
        }

        /// <summary>
        /// Locks the order for payment. An order without lines is not totalled.
        /// </summary>
        public void Total()
        {
            if (HasRules())
                Order.order_locked = "Y";

            Recalculate();
        }

        public void CorrectTotal()
        {
            Order.order_locked = "N";
            Recalculate();
        }

        /// <summary>
        /// Removes a payment and the transaction-cost line booked with it.
        /// </summary>
        public void CorrectPayment(OrdersPaymentsDAO Payment)
        {
            OrdersPaymentsDAO Found = GetPayment(Payment?.payment_guid);
            if (Found.payment_guid == null)
                return;

            Order.order_payments.Remove(Found);
            if (Found.payment_transactionCostId != null)
                RemoveTransactionCostRule(Found.payment_transactionCostId);

            Recalculate();
        }

        /// <summary>
        /// Cancels the order: every line is corrected to 0, the order discount dropped.
        /// </summary>
        public void Cancel()
        {
            foreach (OrdersRulesDAO Rule in AllRules())
            {
                Rule.rule_amountPOSCorrected = (Rule.rule_amountPOSCorrected ?? 0) + (Rule.rule_amount ?? 0);
                Rule.rule_amount = 0;
            }

            Order.order_discountReasonId = null;
            Order.order_discountType = null;
            Order.order_discountAmount = null;
            Order.order_cancelled = "Y";
            Recalculate();
        }

        /// <summary>
        /// The customer pays the remaining later, by invoice.
        /// </summary>
        public void OnAccount()
        {
            Order.order_requestedPaymentMoment = "ONACCOUNT";
            Recalculate();
        }

        // ------------------------------------------------------------------------------
        // Payments
        // ------------------------------------------------------------------------------
        /// <summary>
        /// The method's cost for a transaction of Amount: its fixed amount plus its percentage.
        /// </summary>
        public double CalculateTransactionCost(PaymentMethodsDAO Method, double Amount)
        {
            return Math.Round(Method.method_costAmount + Amount * Method.method_costPercentage / 100, Decimals());
        }

        /// <summary>
        /// Books the transaction cost on the method's cost department and VAT (Cost is with VAT
        /// unless method_costAmountVatType is EXCLUDE). No cost gives an empty line (rule_guid null)
        /// that is not booked.
        /// </summary>
        public OrdersRulesDAO AddTransactionCostRule(PaymentMethodsDAO Method, double Cost)
        {
            if (Cost == 0)
                return new OrdersRulesDAO();

            OrdersRulesDAO Rule = NewRule("TRANSACTIONCOST", Method.method_costDepartmentDescription ?? Method.method_description, 1, null, null);
            Rule.rule_departmentId = Method.method_costDepartmentId;
            Rule.rule_departmentDescription = Method.method_costDepartmentDescription;
            Rule.rule_vatId = Method.method_costVatId;
            Rule.rule_vatDescription = Method.method_costVatDescription;
            Rule.rule_vatPercentage = Method.method_costVatPercentage;
            SetPrice(Rule, Method.method_costAmountVatType == "EXCLUDE" ? Math.Round(Cost * (100 + Method.method_costVatPercentage) / 100, Decimals()) : Cost);
            return AddRule(Rule);
        }

        public void RemoveTransactionCostRule(string RuleGuid)
        {
            foreach (OrdersPartsDAO Part in Order.order_parts)
                Part.part_rules.RemoveAll(Rule => Rule.rule_guid == RuleGuid);

            Order.order_parts.RemoveAll(Part => Part.part_rules.Count == 0);
            Recalculate();
        }

        /// <summary>
        /// Adds a payment. Amount 0 pays the remaining (rounded for a method with cash rounding). A
        /// payment that settles the order with such a method carries the rounding difference in
        /// payment_rounded. Paying more than the method allows above the remaining (or per payment)
        /// throws a CheckoutException and leaves the order as it was.
        /// </summary>
        public void AddPayment(PaymentMethodsDAO Method, double Amount, string? TransactionCostRuleGuid, bool Success, EFTResponseDetails? EFTResponse, AccountsDAO Account)
        {
            Recalculate();
            double Remaining = Order.order_totals.total_remaining ?? 0;
            double Due = Method.method_roundingApply == "Y" ? Order.order_totals.total_remainingRounded ?? 0 : Remaining;
            if (Amount == 0)
                Amount = Due;

            if (Method.method_maxAmountOnTotal == "Y" ? Math.Round(Amount - Due, Decimals()) > Method.method_maxAmount : Method.method_maxAmount > 0 && Amount > Method.method_maxAmount)
                throw new CheckoutException("The amount exceeds what " + Method.method_description + " allows.", "PAYMENT_MAXAMOUNT");

            bool Settles = Due >= 0 ? Amount >= Due : Amount <= Due;
            OrdersPaymentsDAO Payment = new OrdersPaymentsDAO
            {
                payment_guid = Guid.NewGuid().ToString(),
                payment_timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                payment_methodId = Method.method_methodId,
                payment_method = Method.method_description,
                payment_methodTimestamp = Method.method_revisionTimestamp,
                payment_currencyId = Method.method_currencyId,
                payment_currencyTimestamp = Currencies.GetCurrency(Method.method_currencyId).currency_revisionTimestamp,
                payment_amount = Amount,
                payment_currencyAmount = Amount,
                payment_rounded = Settles && Due != Remaining ? Math.Round(Due - Remaining, Decimals()) : 0,
                payment_success = Success ? "Y" : "N",
                payment_accountId = Account?.account_accountId,
                payment_account = Account?.account_display,
                payment_transactionCostId = TransactionCostRuleGuid
            };

            if (EFTResponse != null)
            {
                EFTResponseDetails Response = EFTResponse.Value;
                Payment.payment_response = Response.Receipt ?? "";
                Payment.payment_cardBrandName = Response.CardBrandName;
                Payment.payment_signatureRequired = Response.SignatureRequired ? "Y" : "N";
                if (Response.SignatureRequired)
                    Order.order_signatureRequired = "Y";
            }

            Order.order_payments.Add(Payment);
            Recalculate();
        }

        // ------------------------------------------------------------------------------
        // Helpers
        // ------------------------------------------------------------------------------
        private int Decimals() => Order.order_currencyDecimals ?? Currencies.GetCurrency().currency_decimals;

        private double Rounding(double Amount) => Currencies.Rounding(Amount, Order.order_currencyId ?? Currencies.GetCurrency().currency_currencyId);

        private IEnumerable<OrdersRulesDAO> AllRules() => Order.order_parts.SelectMany(Part => Part.part_rules);

        private OrdersRulesDAO? FindRule(string? RuleGuid) => AllRules().FirstOrDefault(Rule => RuleGuid != null && Rule.rule_guid == RuleGuid);

        private static bool IsGoods(OrdersRulesDAO Rule) => Rule.rule_type == "ARTICLE" || Rule.rule_type == "DEPARTMENT" || Rule.rule_type == "TRANSACTIONCOST";

        private static OrdersRulesDAO NewRule(string Type, string Description, int Amount, string[]? ExtraDescriptions, string[]? Serials)
        {
            return new OrdersRulesDAO
            {
                rule_guid = Guid.NewGuid().ToString(),
                rule_type = Type,
                rule_description = Description,
                rule_amount = Amount,
                rule_extraDescriptions = (ExtraDescriptions ?? Array.Empty<string>()).Select(Text => new OrdersRulesExtraDescriptionDAO { description_description = Text }).ToList(),
                rule_serials = (Serials ?? Array.Empty<string>()).Select(Serial => new OrdersRulesSerialsDAO { serial_serial = Serial }).ToList()
            };
        }

        /// <summary>
        /// An entered price: the same on every level, so a change of level leaves it.
        /// </summary>
        private static void SetPrice(OrdersRulesDAO Rule, double Price)
        {
            Rule.rule_fixedPrice = "Y";
            SetLevels(Rule, Enumerable.Repeat(Price, 10).ToArray());
        }

        private static void SetLevels(OrdersRulesDAO Rule, double[] Levels)
        {
            Rule.rule_pricelevel1 = Levels[0]; Rule.rule_pricelevel2 = Levels[1]; Rule.rule_pricelevel3 = Levels[2];
            Rule.rule_pricelevel4 = Levels[3]; Rule.rule_pricelevel5 = Levels[4]; Rule.rule_pricelevel6 = Levels[5];
            Rule.rule_pricelevel7 = Levels[6]; Rule.rule_pricelevel8 = Levels[7]; Rule.rule_pricelevel9 = Levels[8];
            Rule.rule_pricelevel10 = Levels[9];
        }

        /// <summary>
        /// Lines go into the last part; a closed (subtotalled) part gets a new part after it,
        /// except on a totalled order (its transaction cost).
        /// </summary>
        private OrdersRulesDAO AddRule(OrdersRulesDAO Rule)
        {
            if (Order.order_parts.Count == 0 || (Order.order_parts.Last().part_locked == "Y" && !IsTotalled()))
                Order.order_parts.Add(new OrdersPartsDAO { part_locked = "N" });

            Order.order_parts.Last().part_rules.Add(Rule);
            Recalculate();
            return Rule;
        }

        /// <summary>
        /// The discount on one unit of Price; a raise is negative.
        /// </summary>
        private static double DiscountOn(double Price, string? DiscountType, double Value)
        {
            switch (DiscountType)
            {
                case "PERCENTAGE": return Price * Value / 100;
                case "FIXEDAMOUNT": return Price - Value;
                case "AMOUNTRAISE": return -Value;
                case "PERCENTAGERAISE": return -Price * Value / 100;
                default: return Value;
            }
        }

        /// <summary>
        /// The VAT-inclusive unit price of a line on the order's price level (level 1 where that
        /// level has none); a weight line is charged for its weight.
        /// </summary>
        private double ListPrice(OrdersRulesDAO Rule)
        {
            double[] Levels = { Rule.rule_pricelevel1, Rule.rule_pricelevel2, Rule.rule_pricelevel3, Rule.rule_pricelevel4, Rule.rule_pricelevel5, Rule.rule_pricelevel6, Rule.rule_pricelevel7, Rule.rule_pricelevel8, Rule.rule_pricelevel9, Rule.rule_pricelevel10 };
            int Level = Order.order_pricelevel ?? 1;
            double Price = Level >= 1 && Level <= 10 ? Levels[Level - 1] : 0;
            if (Price == 0)
                Price = Rule.rule_pricelevel1;

            if (Rule.rule_weightArticle == "Y")
            {
                Rule.rule_weightBasePrice = Price;
                Price = Math.Round(Price * (Rule.rule_weight ?? 0) / (Rule.rule_weightContents ?? 1), Decimals());
            }

            return Price;
        }

        /// <summary>
        /// Prices one line: unit prices with and without discounts, VAT, line totals, deposit,
        /// home copy and removal cost.
        /// </summary>
        private void PriceRule(OrdersRulesDAO Rule)
        {
            int D = Decimals();
            double Amount = Rule.rule_amount ?? 0;
            Rule.rule_totalDeposit = Math.Round((Rule.rule_deposit ?? 0) * Amount, D);
            if (Rule.rule_type == "DEPOSIT")
            {
                Rule.rule_brutt = Rule.rule_nett = Rule.rule_deposit;
                Rule.rule_total = Rule.rule_totalDeposit;
            }

            if (!IsGoods(Rule))
                return;

            double Percentage = Order.order_vatType == "NONE" ? 0 : Rule.rule_vatPercentage ?? 0;
            // Without VAT the VAT-inclusive prices are charged without their VAT.
            double Factor = Order.order_vatType == "NONE" ? 100 / (100 + (Rule.rule_vatPercentage ?? 0)) : 1;
            double List = ListPrice(Rule);
            double Nett = List;
            if (Rule.rule_weightArticle == "Y")
                Rule.rule_weightBasePrice = Math.Round((Rule.rule_weightBasePrice ?? 0) * Factor, D);

            foreach (OrdersRulesDiscountsDAO Discount in Rule.rule_discounts.Where(Discount => Discount.discount_deleted != "Y"))
            {
                // Rounded once, so the discount shown and the line's price agree.
                double Off = Math.Round(DiscountOn(Nett, Discount.discount_type, Discount.discount_value ?? 0), D);
                Nett -= Off;
                Discount.discount_discount = Math.Round(Off * Factor, D);
                Discount.discount_total = Math.Round((Discount.discount_discount ?? 0) * Amount, D);
                Discount.discount_vat = Math.Round((Discount.discount_total ?? 0) * Percentage / (100 + Percentage), D);
                Discount.discount_sale = Discount.discount_total - Discount.discount_vat;
            }

            Rule.rule_brutt = Math.Round(List * Factor, D);
            Rule.rule_nett = Math.Round(Nett * Factor, D);
            Rule.rule_sale = Math.Round((Rule.rule_nett ?? 0) * 100 / (100 + Percentage), D);
            Rule.rule_vat = Math.Round((Rule.rule_nett ?? 0) - (Rule.rule_sale ?? 0), D);
            Rule.rule_total = Math.Round((Rule.rule_nett ?? 0) * Amount, D);
            Rule.rule_manualDiscounts = Math.Round(((Rule.rule_brutt ?? 0) - (Rule.rule_nett ?? 0)) * Amount, D);
            Rule.rule_totalHomecopy = Math.Round((Rule.rule_homecopy ?? 0) * Amount, D);
            Rule.rule_totalRemovalCost = Math.Round((Rule.rule_removalCost ?? 0) * Amount, D);
        }

        /// <summary>
        /// Prices every line, spreads the order discount, and fills the totals of each part
        /// (part_totals its own lines, part_subtotals all lines up to it) and of the order.
        /// </summary>
        private void Recalculate()
        {
            int D = Decimals();
            List<OrdersRulesDAO> Rules = AllRules().ToList();
            foreach (OrdersRulesDAO Rule in Rules)
                PriceRule(Rule);

            // The order discount works on the articles and departments, not on transaction costs.
            List<OrdersRulesDAO> Discounted = Rules.Where(Rule => Rule.rule_type == "ARTICLE" || Rule.rule_type == "DEPARTMENT").ToList();
            double Base = Discounted.Sum(Rule => Rule.rule_total ?? 0);
            double Extra = HasOrderDiscount() && Base != 0 ? Math.Round(DiscountOn(Base, Order.order_discountType, Order.order_discountAmount ?? 0), D) : 0;
            double Left = Extra;
            foreach (OrdersRulesDAO Rule in Rules)
            {
                double Share = 0;
                if (Discounted.Contains(Rule))
                {
                    // The last line takes what is left, so the shares add up to the discount.
                    Share = Rule == Discounted.Last() ? Math.Round(Left, D) : Math.Round(Extra * (Rule.rule_total ?? 0) / Base, D);
                    Left -= Share;
                }

                double Percentage = Order.order_vatType == "NONE" ? 0 : Rule.rule_vatPercentage ?? 0;
                Rule.rule_orderDiscountNett = Share;
                Rule.rule_orderDiscountVat = Math.Round(Share * Percentage / (100 + Percentage), D);
                Rule.rule_orderDiscountSale = Share - Rule.rule_orderDiscountVat;
            }

            List<OrdersRulesDAO> UpToPart = new List<OrdersRulesDAO>();
            foreach (OrdersPartsDAO Part in Order.order_parts)
            {
                UpToPart.AddRange(Part.part_rules);
                Part.part_totals = Sum(Part.part_rules);
                Part.part_subtotals = Sum(UpToPart);
            }

            OrdersTotalsDAO Totals = Sum(Rules);
            double Payed = Order.order_payments.Where(Payment => Payment.payment_success != "N").Sum(Payment => (Payment.payment_amount ?? 0) - (Payment.payment_rounded ?? 0));
            Totals.total_payed = Math.Round(Payed, D);
            Totals.total_remaining = Math.Round((Totals.total_pay ?? 0) - Payed, D);
            Totals.total_remainingRounded = Rounding(Totals.total_remaining ?? 0);
            Totals.total_return = HasPayments() && Totals.total_remaining < 0 ? -Totals.total_remaining : 0;
            Order.order_totals = Totals;
            Order.order_amount = Totals.total_amount;
        }

        /// <summary>
        /// The totals of some lines: sale, discounts, deposits, levies, VAT per rate, total to pay.
        /// </summary>
        private OrdersTotalsDAO Sum(List<OrdersRulesDAO> Rules)
        {
            int D = Decimals();
            OrdersTotalsDAO Totals = OrdersTotalsDAO.Empty();
            double Sale = 0, Discount = 0, Extra = 0, Deposit = 0, Delivered = 0, Returned = 0, Homecopy = 0, Removal = 0, Amount = 0, Cost = 0, VatRaw = 0;
            foreach (OrdersRulesDAO Rule in Rules)
            {
                Deposit += Rule.rule_totalDeposit ?? 0;
                Delivered += System.Math.Max(Rule.rule_totalDeposit ?? 0, 0);
                Returned -= System.Math.Min(Rule.rule_totalDeposit ?? 0, 0);
                if (!IsGoods(Rule))
                    continue;

                Homecopy += Rule.rule_totalHomecopy ?? 0;
                Removal += Rule.rule_totalRemovalCost ?? 0;
                Sale += Rule.rule_total ?? 0;
                Discount += Rule.rule_manualDiscounts ?? 0;
                Extra += Rule.rule_orderDiscountNett ?? 0;
                Cost += (Rule.rule_cost ?? 0) * (Rule.rule_amount ?? 0);
                if (Rule.rule_type != "TRANSACTIONCOST")
                    Amount += Rule.rule_amount ?? 0;

                // Each VAT code gets its own row with the lines' amounts including VAT.
                double Percentage = Order.order_vatType == "NONE" ? 0 : Rule.rule_vatPercentage ?? 0;
                double Include = (Rule.rule_total ?? 0) - (Rule.rule_orderDiscountNett ?? 0);
                int VatId = Rule.rule_vatId ?? 0;
                if (!Totals.total_vatDetailsHelper!.ContainsKey(VatId))
                    Totals.total_vatDetailsHelper[VatId] = new OrderTotalsVATDetailsDAO { vat_vatId = VatId, vat_description = Rule.rule_vatDescription, vat_percentage = Percentage, vat_include = 0, vat_vatRaw = 0 };

                OrderTotalsVATDetailsDAO Detail = Totals.total_vatDetailsHelper[VatId];
                Detail.vat_include += Include;
                Detail.vat_vatRaw += Include * Percentage / (100 + Percentage);
                VatRaw += Include * Percentage / (100 + Percentage);
            }

            // The VAT of a rate is taken from its total, so the rows add up to what is charged.
            foreach (OrderTotalsVATDetailsDAO Detail in Totals.total_vatDetailsHelper!.Values)
            {
                Detail.vat_include = Math.Round(Detail.vat_include ?? 0, D);
                Detail.vat_vat = Math.Round((Detail.vat_include ?? 0) * (Detail.vat_percentage ?? 0) / (100 + (Detail.vat_percentage ?? 0)), D);
                Detail.vat_exclude = Math.Round((Detail.vat_include ?? 0) - (Detail.vat_vat ?? 0), D);
                Detail.vat_sale = Detail.vat_exclude;
                Totals.total_vat += Detail.vat_vat;
            }

            Totals.total_vatDetails = Totals.total_vatDetailsHelper.Values.OrderBy(Detail => Detail.vat_percentage).ToList();
            Totals.total_vat = Math.Round(Totals.total_vat ?? 0, D);
            Totals.total_vatRaw = VatRaw;
            Totals.total_amount = Amount;
            Totals.total_cost = Math.Round(Cost, D);
            Totals.total_sale = Totals.total_saleBeforeExtraDiscount = Math.Round(Sale, D);
            Totals.total_discount = Math.Round(Discount, D);
            Totals.total_extraDiscount = Math.Round(Extra, D);
            Totals.total_deposit = Math.Round(Deposit, D);
            Totals.total_depositDelivered = Math.Round(Delivered, D);
            Totals.total_depositReturned = Math.Round(Returned, D);
            Totals.total_homecopy = Math.Round(Homecopy, D);
            Totals.total_removalCost = Math.Round(Removal, D);
            Totals.total_totalBeforeExtraDiscount = Math.Round(Sale + Deposit + Homecopy + Removal, D);
            Totals.total_total = Math.Round(Sale - Extra + Deposit + Homecopy + Removal, D);
            Totals.total_include = Totals.total_total;
            Totals.total_exclude = Math.Round((Totals.total_total ?? 0) - (Totals.total_vat ?? 0), D);
            Totals.total_pay = Totals.total_total;
            Totals.total_payRounded = Rounding(Totals.total_pay ?? 0);
            return Totals;
        }
    }
}
