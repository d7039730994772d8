using CheckoutCore;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Filters the label templates (DotLiquid, ArticleStickerWindow) may use besides DotLiquid's
    /// own: {{ article_pricelevel1 | currency }}.
    /// </summary>
    public static class LiquidFilters
    {
        public static string Currency(object Input)
        {
            return Currencies.Format(System.Convert.ToDouble(Input, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
