using IO_Drivers.EFTTerminals;
using IO_Drivers.Interfaces;
using IO_Tools.ConnectionTypes;
using Xunit;

/// <summary>The till's EasyCTEP driver paying through IO_CTEP, which the CTEP connection type starts.</summary>
public class CTEPHelperTests
{
    static async Task<EFTResponseDetails> Pay(EasyCTEP driver, double amount)
    {
        var response = new TaskCompletionSource<EFTResponseDetails>();
        driver.Transaction(amount, details => response.TrySetResult(details), _ => { });
        return await response.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task SaleRefusalAndRefundThroughTheHelper()
    {
        _ = Suite.Bin;
        var port = WWServiceTests.FreePort();
        var driver = new EasyCTEP { Connection = new CTEP { Port = port.ToString() } };
        driver.SetDriverFieldValue("TerminalID", port.ToString("D8"));
        await driver.Start().WaitAsync(TimeSpan.FromSeconds(30));
        try
        {
            var approved = await Pay(driver, 12.50);
            Assert.Equal((EFTStatusCode.PositiveMessage, "Bancontact", false), (approved.StatusCode, approved.CardBrandName, approved.SignatureRequired));
            Assert.Contains("SALE EUR 12.50", approved.Receipt);
            Assert.Contains("APPROVED", approved.Receipt);

            Assert.Equal(EFTStatusCode.TransactionRefusedByTheCardInEmvMode, (await Pay(driver, 10.13)).StatusCode);
            Assert.Contains("REFUND EUR 5.00", (await Pay(driver, -5)).Receipt);
        }
        finally
        {
            driver.Stop();
        }
    }
}
