/*
 * Look-up tests on the seeded database, pinning the values the seed holds. The "Seed" collection
 * keeps them from running in parallel with the receipt print tests.
 */
using CheckoutCore;
using CheckoutCore.DAO;
using Xunit;

/// <summary>The till's look-ups on the database synced from the platform stand-in's seed.</summary>
[Collection("Seed")]
public class LookupTests
{
    [Fact]
    public void AccountsLogInWithTheirRightsForThisApplication()
    {
        // The list order matters: the first account has a PIN and the MANAGER level, the second
        // has no levels.
        var Listed = Accounts.FetchAccounts().FetchAll<AccountsDAO>();
        // The storeroom group has no access to this application.
        Assert.Equal(["Marie Peeters", "Tom Janssens"], Listed.Select(Account => Account.account_display));
        Assert.Equal("1234", Listed[0].account_PINCode);
        Assert.Equal(["MANAGER"], Listed[0].account_levels);
        Assert.Empty(Listed[1].account_levels);

        // A badge barcode resolves to the full account record, levels included.
        var ByBadge = Accounts.FetchAccountByBarcode("2690000000018");
        Assert.Equal(1, ByBadge.account_accountId);
        Assert.Contains("MANAGER", ByBadge.account_levels);
    }

    [Fact]
    public void ArticlesAreFoundByBarcodeWithVatPriceLevelAndDeposit()
    {
        // LookupBarcode returns only the id that is needed here. FetchArticle then loads the full
        // record.
        var Scanned = Articles.LookupBarcode("5412345000044");
        Assert.Equal(4, Scanned.article_articleId);
        var Article = Articles.FetchArticle(Scanned.article_articleId);
        Assert.Equal(21, Article.article_vatPercentage);
        Assert.Equal(17.5, Article.article_pricelevel2);
        Assert.Equal(3.9, Article.article_depositValue);

        // Internal code 268 + article id, and a weight label found by its first six digits.
        Assert.Equal(2, Articles.LookupBarcode("2680000000020").article_articleId);
        Assert.Equal("WEIGHT", Articles.LookupBarcode("2100010012340").article_type);
        // An unknown barcode gives an empty record with id 0, not null.
        Assert.Equal(0, Articles.LookupBarcode("9999999999999").article_articleId);

        // Single() fails if the search finds no article or more than one.
        var Found = Articles.SearchArticles("Croissant", 2).FetchAll<ArticlesSimplifiedDAO>().Single();
        Assert.Equal(1.1, Found.article_pricelevel);
        Assert.Equal(6, Found.article_vatPercentage);
    }

    [Fact]
    public void DepartmentsAndDepositsCarryTheirVatAndValue()
    {
        var Department = Departments.FetchDepartment(3);
        Assert.Equal("Dranken", Department.department_description);
        Assert.Equal(21, Department.department_vatPercentage);
        Assert.Equal(20, Department.department_maxPercentageDiscount);

        Assert.Equal(3.9, ArticleDeposits.FetchDeposit(2).deposit_value);
        var Favourites = ArticleDeposits.FetchDepositList(true).FetchAll<ArticleDepositsDAO>();
        // Passing true still lists the deposit marked "N", after the two favourites.
        Assert.Equal(["Y", "Y", "N"], Favourites.Select(Deposit => Deposit.deposit_favorite));
    }

    [Fact]
    public void CurrencyFormatAndCashRounding()
    {
        // Currency 1 puts the symbol first, with dots for thousands and a comma for decimals.
        // Passing false drops the symbol, and passing 2 uses the dollar's separators.
        Assert.Equal("€ 1.234,50", Currencies.Format(1234.5));
        Assert.Equal("-0,35", Currencies.Format(-0.35, false));
        Assert.Equal("$ 1,234.50", Currencies.Format(1234.5, 2));

        // The euro rounds cash to 0.05 by the seed's NORMAL type: to the nearest step.
        Assert.Equal(1.10, Currencies.Rounding(1.12));
        Assert.Equal(1.15, Currencies.Rounding(1.13));
        Assert.Equal(-1.15, Currencies.Rounding(-1.13));
        Assert.Equal(1.15, Currencies.Rounding(1.125));
        Assert.Equal(4.35, Currencies.Rounding(4.35));
        // The dollar keeps cents.
        Assert.Equal(1.24, Currencies.Rounding(1.236, 2));
    }
}
