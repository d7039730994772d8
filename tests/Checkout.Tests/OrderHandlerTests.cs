/*
 * Drives the order engine through a bare OrderHandler subclass on the database the Seed collection
 * syncs, and checks totals, VAT rows, deposits, discounts, corrections, payments and cancellation
 * against amounts worked out by hand from the seed prices. Each test builds its own Receipt, so no
 * order carries over from one test to the next. Articles, deposits, payment methods and accounts
 * are fetched by id from the synced tables, so every id used here must match the seed.
 */
using CheckoutCore;
using CheckoutCore.DAO;
using IO_Drivers.Interfaces;
using Xunit;

/// <summary>
/// The order engine as the till's receipt drives it (Frontoffice.Receipt without its store), on
/// the seed: bread 3.20 and croissant 1.30 at 6 %, cheese 14.90/kg at 6 %, a crate of beer 19.90 at
/// 21 % with a 3.90 deposit, milk 1.19 at 6 % with a 0.20 deposit; the euro rounds cash to 0.05.
/// </summary>
[Collection("Seed")]
public class OrderHandlerTests
{
    class Receipt : OrderHandler
    {
        /// <summary>
        /// PrepareOrder runs in the constructor, so GetOrder() has an order to return and add lines
        /// to right after construction.
        /// </summary>
        public Receipt() : base(new OrdersDAO()) => PrepareOrder();
    }

    /// <summary>
    /// Passes empty lists and 0 in the last place; the open-price line in the discount test passes
    /// 4.75 there instead.
    /// </summary>
    static OrdersRulesDAO Add(Receipt Receipt, int ArticleId, int Amount = 1, double Weight = 0) =>
        Receipt.AddArticle(Articles.FetchArticle(ArticleId), Amount, Weight, [], [], 0);

    static OrdersTotalsDAO Totals(Receipt Receipt) => Receipt.GetOrder().order_totals;

    /// <summary>
    /// Single throws when the order has no VAT row, or more than one, for that percentage, which is
    /// matched by exact double equality.
    /// </summary>
    static OrderTotalsVATDetailsDAO Vat(Receipt Receipt, double Percentage) =>
        Totals(Receipt).total_vatDetails!.Single(Detail => Detail.vat_percentage == Percentage);

    /// <summary>A VAT row: with VAT, the VAT, without VAT.</summary>
    static (double, double, double) VatRow(Receipt Receipt, double Percentage)
    {
        var Row = Vat(Receipt, Percentage);
        return (Row.vat_include!.Value, Row.vat_vat!.Value, Row.vat_exclude!.Value);
    }

    [Fact]
    public void ArticlesWeightAndDepositsTotalPerVatRate()
    {
        var Receipt = new Receipt();
        // Two breads: 2 × 3.20 = 6.40.
        Add(Receipt, 1, 2);
        // Half a kilo of cheese at 14.90/kg: 0.5 × 14.90 = 7.45.
        var Cheese = Add(Receipt, 3, 1, 0.5);
        var Beer = Add(Receipt, 4);
        // An amount of -1 books one bottle returned, the 0.10 checked below.
        Receipt.AddDeposit(ArticleDeposits.FetchDeposit(1), -1);

        Assert.Equal(7.45, Cheese.rule_total);
        Assert.Equal(14.9, Cheese.rule_weightBasePrice);
        Assert.Equal(3.9, Beer.rule_totalDeposit);

        // 6 %: 6.40 + 7.45 = 13.85 of which 0.78 VAT; 21 %: 19.90 of which 3.45 VAT.
        Assert.Equal((13.85, 0.78, 13.07), VatRow(Receipt, 6));
        // 19.90 × 21 / 121 = 3.4537, rounded to 3.45.
        Assert.Equal((19.90, 3.45, 16.45), VatRow(Receipt, 21));
        var Total = Totals(Receipt);
        // 0.78 + 3.45.
        Assert.Equal(4.23, Total.total_vat);
        // The sale leaves the deposits out: 13.85 + 19.90.
        Assert.Equal(33.75, Total.total_sale);
        // The crate's deposit delivered, one bottle returned.
        Assert.Equal((3.80, 3.90, 0.10), (Total.total_deposit!.Value, Total.total_depositDelivered!.Value, Total.total_depositReturned!.Value));
        // 33.75 plus the net deposit of 3.80.
        Assert.Equal(37.55, Total.total_total);
        Assert.Equal(37.55, Total.total_remaining);
        // Two breads, the cheese and the crate make 4; the returned bottle adds nothing to this
        // count.
        Assert.Equal(4, Total.total_amount);
    }

    [Fact]
    public void ALineDiscountOnPartOfALineAndAnOrderDiscountSpreadOverTheRates()
    {
        var Receipt = new Receipt();
        var Croissants = Add(Receipt, 2, 3);
        Add(Receipt, 4);

        // 10 % off one of the three croissants splits it off into a line of its own.
        Receipt.ManualDiscount(Croissants, 1, 1, "PERCENTAGE", 10);
        // Index 0 holds the two remaining croissants, 1 the discounted one and 2 the beer, as the
        // later steps use them.
        var Lines = Receipt.GetOrder().order_parts.Single().part_rules;
        Assert.Equal(2, Croissants.rule_amount);
        Assert.Equal((1.0, 1.30, 1.17, 1.17), (Lines[1].rule_amount!.Value, Lines[1].rule_brutt!.Value, Lines[1].rule_nett!.Value, Lines[1].rule_total!.Value));
        Assert.Equal("Personeelskorting", Lines[1].rule_discounts.Single().discount_description);
        Assert.Equal(0.13, Totals(Receipt).total_discount);

        // 10 % off the order: 2.37 of 23.67, spread over the lines by their share.
        Receipt.OrderDiscount(3, "PERCENTAGE", 10);
        Assert.True(Receipt.HasOrderDiscount());
        var Total = Totals(Receipt);
        // The sale before this discount is 2.60 + 1.17 + 19.90 = 23.67; 10 % of it, 2.367, rounds
        // to 2.37.
        Assert.Equal(2.37, Total.total_extraDiscount);
        Assert.Equal(23.67, Total.total_sale);
        // 23.67 − 2.37 + 3.90 deposit.
        Assert.Equal(25.20, Total.total_total);
        // 3.77 × 0.9 = 3.393 at 6 %; the 21 % row below is 19.90 × 0.9 = 17.91.
        Assert.Equal((3.39, 0.19, 3.20), VatRow(Receipt, 6));
        Assert.Equal((17.91, 3.11, 14.80), VatRow(Receipt, 21));

        // A fixed price on the beer: 15.00 instead of 19.90.
        Receipt.ManualDiscount(Lines[2], 1, 2, "FIXEDAMOUNT", 15);
        Assert.Equal(15.00, Lines[2].rule_total);
        Receipt.RemoveOrderDiscount();
        // With the order discount gone the total is 22.67, compared to two decimals.
        Assert.Equal(2.60 + 1.17 + 15.00 + 3.90, Totals(Receipt).total_total!.Value, 2);

        // 10 % of 4.75 is 0.475: the discount shown, the line's price and the total agree on 0.48.
        var Open = Receipt.AddArticle(Articles.FetchArticle(8), 1, 0, [], [], 4.75);
        Receipt.ManualDiscount(Open, 1, 1, "PERCENTAGE", 10);
        Assert.Equal((0.48, 4.27, 0.48), (Open.rule_discounts.Single().discount_discount!.Value, Open.rule_nett!.Value, Open.rule_manualDiscounts!.Value));
    }

    [Fact]
    public void CorrectionsOfALineASubtotalAndATotal()
    {
        var Receipt = new Receipt();
        var Bread = Add(Receipt, 1, 2);
        // Correcting one of the two breads keeps the count of corrected units on the line.
        Receipt.CorrectAmount(Bread, 1);
        Assert.Equal((1.0, 1.0), (Bread.rule_amount!.Value, Bread.rule_amountPOSCorrected!.Value));
        Assert.Equal(3.20, Totals(Receipt).total_total);

        // After a subtotal the next line opens a new part; the part's subtotal runs on.
        Receipt.Subtotal();
        Add(Receipt, 2);
        var Parts = Receipt.GetOrder().order_parts;
        Assert.Equal(2, Parts.Count);
        Assert.Equal("Y", Parts[0].part_locked);
        // The new part holds only the croissant, while its running subtotal still includes the
        // first part's 3.20.
        Assert.Equal((1.30, 4.50), (Parts[1].part_totals.total_total!.Value, Parts[1].part_subtotals.total_total!.Value));

        Receipt.Total();
        Assert.True(Receipt.IsTotalled());
        // CorrectTotal reopens the totalled receipt.
        Receipt.CorrectTotal();
        Assert.False(Receipt.IsTotalled());

        // Correcting every unit leaves the line out of the receipt.
        Receipt.CorrectAmount(Bread, 5);
        // After this correction only the croissant's 1.30 is left.
        Assert.Equal(1.30, Totals(Receipt).total_total);
    }

    [Fact]
    public void ACashPaymentLeavesTheChangeAfterCashRounding()
    {
        var Receipt = new Receipt();
        Add(Receipt, 2);
        Add(Receipt, 9);
        Receipt.Total();
        // 1.30 + 1.19 + 0.20 deposit = 2.69, in cash 2.70.
        Assert.Equal((2.69, 2.70), (Totals(Receipt).total_remaining!.Value, Totals(Receipt).total_remainingRounded!.Value));

        var Cash = PaymentMethods.FetchMethod(1);
        Receipt.AddPayment(Cash, 5.00, null, true, null, Accounts.FetchAccount(1));
        var Payment = Receipt.GetOrder().order_payments.Single();
        // payment_rounded is the 0.01 between the 2.69 due and the 2.70 asked in cash.
        Assert.Equal((5.00, 0.01), (Payment.payment_amount!.Value, Payment.payment_rounded!.Value));
        // Change is 5.00 − 2.70.
        Assert.Equal(2.30, Totals(Receipt).total_return);
        Assert.True(Totals(Receipt).total_remaining <= 0);

        // A cash payment can be corrected again.
        Receipt.CorrectPayment(Payment);
        Assert.False(Receipt.HasPayments());
        Assert.Equal(2.69, Totals(Receipt).total_remaining);
    }

    [Fact]
    public void ACardPaymentCarriesItsTransactionCost()
    {
        var Receipt = new Receipt();
        Add(Receipt, 1);
        Receipt.Total();
        var Card = PaymentMethods.FetchMethod(3);

        // 0.25 plus 1.5 % of 3.20, on the cost department at 21 %.
        double Cost = Receipt.CalculateTransactionCost(Card, 3.20);
        // 0.25 + 0.015 × 3.20 = 0.298, rounded to 0.30.
        Assert.Equal(0.30, Cost);
        var CostRule = Receipt.AddTransactionCostRule(Card, Cost);
        Assert.Equal(0.30, CostRule.rule_sale!.Value + CostRule.rule_vat!.Value, 2);
        // 3.20 plus the 0.30 cost line.
        Assert.Equal(3.50, Totals(Receipt).total_remaining);
        // 0.30 × 21 / 121 = 0.052, rounded to 0.05.
        Assert.Equal(0.05, Vat(Receipt, 21).vat_vat);

        // The cost line's guid links the payment to its transaction cost.
        Receipt.AddPayment(Card, 3.50, CostRule.rule_guid, true, new EFTResponseDetails { CardBrandName = "VISA", Receipt = "APPROVED" }, Accounts.FetchAccount(1));
        var Payment = Receipt.GetOrder().order_payments.Single();
        Assert.Equal(("VISA", "APPROVED", CostRule.rule_guid), (Payment.payment_cardBrandName, Payment.payment_response, Payment.payment_transactionCostId));
        Assert.Equal((0.0, 0.0), (Totals(Receipt).total_remaining!.Value, Totals(Receipt).total_return!.Value));

        // A failed transaction takes its cost line off again.
        var Other = new Receipt();
        Add(Other, 1);
        Other.Total();
        // Removing the cost line by its guid brings the remaining back to the bare 3.20.
        Other.RemoveTransactionCostRule(Other.AddTransactionCostRule(Card, Cost).rule_guid!);
        Assert.Equal(3.20, Totals(Other).total_remaining);
    }

    [Fact]
    public void PayingMoreThanTheRemainingIsRefusedByAMethodWithoutChange()
    {
        var Receipt = new Receipt();
        Add(Receipt, 1);
        Receipt.Total();

        // Method 3 refuses to take 5.00 against 3.20 due; the checks after it show the failed call
        // left no payment behind.
        var Error = Assert.Throws<CheckoutException>(() => Receipt.AddPayment(PaymentMethods.FetchMethod(3), 5.00, null, true, null, Accounts.FetchAccount(1)));
        Assert.Equal("PAYMENT_MAXAMOUNT", Error.Code);
        Assert.False(Receipt.HasPayments());
        Assert.Equal(3.20, Totals(Receipt).total_remaining);
    }

    [Fact]
    public void AnIntraCommunityCustomerPaysNoVat()
    {
        var Receipt = new Receipt();
        Add(Receipt, 4);
        Receipt.SetRelation(new RelationsDAO { relation_relationId = 7, relation_vatLiable = "N", relation_pricelevel = 2 }, 1, true);
        // Price level 2 (17.50) without its 21 % VAT.
        Assert.Equal(14.46, Receipt.GetOrder().order_parts[0].part_rules[0].rule_total);
        Assert.Equal(0, Totals(Receipt).total_vat);

        Receipt.RemoveRelation(1);
        // Without the relation the beer is back at 19.90, plus its deposit.
        Assert.Equal(19.90 + 3.90, Totals(Receipt).total_total!.Value, 2);
    }

    [Fact]
    public void CancelEmptiesTheReceipt()
    {
        var Receipt = new Receipt();
        Add(Receipt, 1, 2);
        Receipt.AddTextRule("Bestelling 12");
        Receipt.OrderDiscount(3, "PERCENTAGE", 10);
        // Cancel leaves no active lines, no order discount and zero totals, yet the corrected
        // lines stay in the order.
        Receipt.Cancel();

        Assert.False(Receipt.HasRules());
        Assert.False(Receipt.HasOrderDiscount());
        Assert.Equal("Y", Receipt.GetOrder().order_cancelled);
        Assert.Equal((0.0, 0.0), (Totals(Receipt).total_total!.Value, Totals(Receipt).total_remaining!.Value));
        // The lines stay in the order as corrected.
        Assert.Equal(2, Receipt.GetOrder().order_parts[0].part_rules[0].rule_amountPOSCorrected);
    }
}
