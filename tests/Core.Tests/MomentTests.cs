/*
 * Checks Moment formatting and parsing against expected strings: a Dutch locale, the 12-hour clock
 * at its edges, parsing of ordinal and month-name tokens, two-digit years, and conversion of PHP
 * date formats into Moment tokens.
 */
using Moment.Localization;
using Xunit;

public class MomentTests
{
    [Fact]
    public void FormatsAndParsesWithTheDutchLocale()
    {
        // SetLocale is static, so the Dutch locale applies to every Moment until the finally block
        // puts a default Locale back.
        Moment.Moment.SetLocale(new nl_NL());
        try
        {
            var date = new Moment.Moment(new DateTime(2026, 3, 2, 14, 5, 9));
            Assert.Equal("maandag 2 maart 2026", date.ToString("dddd LL"));
            Assert.Equal("14:05:09", date.ToString("LTS"));
            Assert.Equal("02-03-2026 ma mrt.", date.ToString("L ddd MMM"));

            var parsed = new Moment.Moment("2026-12-24 18:30:00", "YYYY-MM-DD HH:mm:ss");
            Assert.Equal(new DateTime(2026, 12, 24, 18, 30, 0), parsed.GetDateTime());
        }
        finally
        {
            Moment.Moment.SetLocale(new Moment.Locale());
        }
    }

    /// <summary>
    /// Hour 0 shows as 12 AM and hour 12 as 12 PM, the two cases where hh is not simply the hour
    /// taken modulo 12; hour 23 gives 11 PM.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "12:00 AM")]
    [InlineData(12, 0, "12:00 PM")]
    [InlineData(23, 59, "11:59 PM")]
    public void TwelveHourClockAroundNoonAndMidnight(int hour, int minute, string expected)
    {
        var date = new Moment.Moment(new DateTime(2026, 1, 1, hour, minute, 0));
        Assert.Equal(expected, date.ToString("hh:mm A"));
    }

    /// <summary>
    /// Lowercase a accepts pm, so 9:05 pm becomes 21:05, and 12:30 AM becomes 00:30. The
    /// single-letter M token reads a one-digit month.
    /// </summary>
    [Theory]
    [InlineData("21st December 2026 9:05 pm", "Do MMMM YYYY h:mm a", "2026-12-21 21:05")]
    [InlineData("5 March 2026 12:30 AM", "D MMMM YYYY hh:mm A", "2026-03-05 00:30")]
    [InlineData("2026-3-24 12:30 PM", "YYYY-M-DD h:mm A", "2026-03-24 12:30")]
    public void ParsesNamesOrdinalsAndShortTokens(string timestamp, string format, string expected)
    {
        var parsed = new Moment.Moment(timestamp, format);
        Assert.Equal(expected, parsed.GetDateTime().ToString("yyyy-MM-dd HH:mm"));
    }

    [Fact]
    public void TwoDigitYearsAndPhpFormatsConvert()
    {
        // YY keeps the last two digits whatever the century, so years ending in 99 and 05 give 99
        // and 05.
        Assert.Equal("99 05", new Moment.Moment(new DateTime(1999, 1, 1)).ToString("YY") + " " + new Moment.Moment(new DateTime(2105, 1, 1)).ToString("YY"));
        Assert.Equal("DD-MM-YYYY HH:mm:ss", Moment.Moment.ConvertPhpDateToMoment("d-m-Y H:i:s"));
        Assert.Equal("dddd Do MMMM YYYY", Moment.Moment.ConvertPhpDateToMoment("l jS F Y"));
    }
}
