/*
 * Holds Dutch locale data: the format shortcuts and the long and short month and day names,
 * assigned to the base Locale's properties.
 */
namespace Moment.Localization {
    public class nl_NL : Locale {
        public nl_NL() {
            ShortCuts = new MomentShortCuts {
                L = "DD-MM-YYYY",
                LL = "D MMMM YYYY",
                LLL = "D MMMM YYYY HH:mm",
                LLLL = "dddd D MMMM YYYY HH:mm",
                LT = "HH:mm",
                LTS = "HH:mm:ss"
            };
            MonthsLong = new MomentLocale { "januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december" };
            MonthsShort = new MomentLocale { "jan.", "feb.", "mrt.", "apr.", "mei", "jun.", "jul.", "aug.", "sep.", "okt.", "nov.", "dec." };
            // Both day lists run from Monday (maandag) to Sunday.
            DaysLong = new MomentLocale { "maandag", "dinsdag", "woensdag", "donderdag", "vrijdag", "zaterdag", "zondag" };
            DaysShort = new MomentLocale { "ma", "di", "wo", "do", "vr", "za", "zo" };
        }
    }
}
