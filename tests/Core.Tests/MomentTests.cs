using Moment.Localization;
using Xunit;

public class MomentTests
{
    [Fact]
    public void FormatsAndParsesWithTheDutchLocale()
    {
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

    [Theory]
    [InlineData(0, 0, "12:00 AM")]
    [InlineData(12, 0, "12:00 PM")]
    [InlineData(23, 59, "11:59 PM")]
    public void TwelveHourClockAroundNoonAndMidnight(int hour, int minute, string expected)
    {
        var date = new Moment.Moment(new DateTime(2026, 1, 1, hour, minute, 0));
        Assert.Equal(expected, date.ToString("hh:mm A"));
    }
}
