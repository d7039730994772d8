using System.Numerics;
using Moment;
using System;
using System.Linq;

namespace Moment {
    public class Moment {
        static Locale CurrentLocale = new Locale();
        private DateTime DateTime;

        private string ReplaceShortCuts(string Format) {
            // Longer shortcuts are replaced first; doing "L" before "LL" would turn "LL" into two
            // copies of the L pattern.
            Format = Format.Replace("LLLL", CurrentLocale.ShortCuts.LLLL);
            Format = Format.Replace("LLL", CurrentLocale.ShortCuts.LLL);
            Format = Format.Replace("LL", CurrentLocale.ShortCuts.LL);
            Format = Format.Replace("LTS", CurrentLocale.ShortCuts.LTS);
            Format = Format.Replace("LT", CurrentLocale.ShortCuts.LT);
            // This also replaces every standalone L left in the whole pattern, so a literal L
            // cannot survive.
            Format = Format.Replace("L", CurrentLocale.ShortCuts.L);

            return Format;
        }

        public static void SetLocale(Locale Locale) {
            // The locale is static and shared by all instances, so changing it affects parsing and
            // formatting everywhere.
            CurrentLocale = Locale;
        }

        /// <summary>
        /// Moment representing "now"
        /// </summary>
        public Moment() {
            DateTime = DateTime.Now;
        }

        /// <summary>
        /// Moment based on a DateTime
        /// </summary>
        /// <param name="Timestamp"></param>
        public Moment(DateTime Timestamp) {
            DateTime = Timestamp;
        }

        /// <summary>
        /// Converts a PHP-like date format to a moment.js format
        /// </summary>
        /// <param name="PhpDate"></param>
        /// <returns></returns>
        public static string ConvertPhpDateToMoment(string PhpDate) {
            // Each PHP letter is converted once, so no later mapping rewrites an earlier output.
            return string.Concat(PhpDate.Select(Letter => Letter switch {
                //Day
                'd' => "DD", //Day of month with leading 0
                'D' => "ddd", //Day name
                'j' => "D", //Day of month without leading 0
                'l' => "dddd", //Day name full
                'N' => "E", //Day of week
                'S' => "o", //English ordinal suffix
                'w' => "e", //Day of week
                'z' => "DDD", //Day of year
                'W' => "W", //Week of year
                //Month
                'F' => "MMMM", //Month name full
                'm' => "MM", //Month leading 0
                'M' => "MMM", //Month name
                'n' => "M", //Month no leading 0
                't' => "", //Amount of days in month
                //Year
                'L' => "", //Leap year
                'o' => "YYYY", //ISO-8601 Year
                'Y' => "YYYY", //4-Digit year
                'y' => "YY", //2-Digit year
                //AM/PM
                'a' => "a", //am/pm
                'A' => "A", //AM/PM
                //Time
                'B' => "", //Swatch time
                'g' => "h", //12-hour format no leading 0
                'G' => "H", //24-hour format no leading 0
                'h' => "hh", //12-hour format with leading 0
                'H' => "HH", //24-hour format with leading 0
                'i' => "mm", //Minutes leading 0
                's' => "ss", //Seconds leading 0
                'u' => "SSS", //Microseconds
                'e' => "zz", //Timezone identifier
                'I' => "", //Daylight savings time
                'O' => "", //Difference to GMT
                'P' => "", //Difference to GMT with colons
                'T' => "", //Timezone abbreviation
                'Z' => "", //Timezone offset in seconds
                //Full dates
                'c' => "", //ISO-8601
                'r' => "", //RFC 2822
                'U' => "X", //UNIX
                _ => Letter.ToString()
            }));
        }

        /// <summary>
        /// Moment from a created date and format
        /// </summary>
        /// <param name="Timestamp"></param>
        /// <param name="Format"></param>
        public Moment(string Timestamp, string Format) {
            //Default
            int Year = 0;
            int Month = 0;
            int Day = 0;
            int Hour = 0;
            int Minute = 0;
            int Second = 0;

            //Replace shortcuts
            Format = ReplaceShortCuts(Format);

            // Token order matters: each longer token is consumed before its prefixes, since Parse
            // scans Format with plain IndexOf.
            try {
                //Years
                Parse(ref Format, Timestamp, "YYYY", (Value) => {
                    Year = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "YY", (Value) => {
                    // Two-digit years always land in 2000-2099, e.g. "98" gives 2098.
                    Year = 2000 + int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "Y", (Value) => {
                    Year = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "y", (Value) => {
                    Year = int.Parse(Value);
                });
                //Years

                //Months
                Parse(ref Format, Timestamp, "MMMM", (Value) => {
                    // IndexOf returns -1 for an unknown name, giving Month 0, which makes the
                    // DateTime constructor throw and the catch substitute now.
                    Month = CurrentLocale.MonthsLong.IndexOf(Value) + 1;
                });

                Parse(ref Format, Timestamp, "MMM", (Value) => {
                    Month = CurrentLocale.MonthsShort.IndexOf(Value) + 1;
                });

                Parse(ref Format, Timestamp, "MM", (Value) => {
                    Month = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "Mo", (Value) => {
                    Month = int.Parse(new string(Value.Where(C => char.IsDigit(C)).ToArray()));
                });

                Parse(ref Format, Timestamp, "M", (Value) => {
                    Month = int.Parse(Value);
                });
                //Months

                //Days
                Parse(ref Format, Timestamp, "DD", (Value) => {
                    Day = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "Do", (Value) => {
                    Day = int.Parse(new string(Value.Where(C => char.IsDigit(C)).ToArray()));
                });

                Parse(ref Format, Timestamp, "D", (Value) => {
                    Day = int.Parse(Value);
                });
                //Days

                //Hours
                Parse(ref Format, Timestamp, "HH", (Value) => {
                    Hour = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "H", (Value) => {
                    Hour = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "hh", (Value) => {
                    Hour = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "h", (Value) => {
                    Hour = int.Parse(Value);
                });
                //Hours

                //Minutes
                Parse(ref Format, Timestamp, "mm", (Value) => {
                    Minute = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "m", (Value) => {
                    Minute = int.Parse(Value);
                });
                //Minutes

                //Seconds
                Parse(ref Format, Timestamp, "ss", (Value) => {
                    Second = int.Parse(Value);
                });

                Parse(ref Format, Timestamp, "s", (Value) => {
                    Second = int.Parse(Value);
                });
                //Seconds

                //AM/PM
                Parse(ref Format, Timestamp, "A", (Value) => {
                    // Runs after all hour tokens so Hour already holds the 12-hour value; 3 PM
                    // becomes 15, and 12 AM becomes 0.
                    Hour = Hour % 12 + (Value.Equals("PM") ? 12 : 0);
                });

                Parse(ref Format, Timestamp, "a", (Value) => {
                    Hour = Hour % 12 + (Value.Equals("pm") ? 12 : 0);
                });
                //AM/PM

                DateTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
            } catch (Exception) {
                DateTime = DateTime.Now;
            }
        }

        delegate void ParseExtractCallback(string Value);

        private void Parse(ref string Format, string Timestamp, string Part, ParseExtractCallback Callback) {
            while (true) {
                int Position = Format.IndexOf(Part);

                if (Position == -1) {
                    break;
                }

                // Literal characters of Format stand for themselves in Timestamp, and each run of
                // letters before the token stands for one value there (digits, then letters),
                // whatever its length: "D MMMM" reads "21 December" and "Do" reads "21st". A token
                // inside a longer run of letters ("YYYYMMDD") is read at its own width. A short
                // Timestamp throws here and the constructor falls back to now.
                int Offset = 0;
                for (int Index = 0; Index < Position; ) {
                    int RunEnd = Index;
                    while (RunEnd < Format.Length && char.IsLetter(Format[RunEnd])) RunEnd++;
                    if (RunEnd == Index) { Index++; Offset++; continue; }
                    if (RunEnd > Position) { Offset += Position - Index; break; }
                    Offset = ValueEnd(Timestamp, Offset);
                    Index = RunEnd;
                }
                bool OwnRun = (Position == 0 || !char.IsLetter(Format[Position - 1])) && (Position + Part.Length == Format.Length || !char.IsLetter(Format[Position + Part.Length]));
                string Extracted = Timestamp.Substring(Offset, OwnRun ? ValueEnd(Timestamp, Offset) - Offset : Part.Length);

                // The matched token is overwritten with X of equal length so later, shorter tokens
                // (YY after YYYY, M after MM) cannot match the same span.
                Format = Format.Substring(0, Position) + new string('X', Part.Length) + Format.Substring(Position + Part.Length);
                Callback(Extracted);
            }
        }

        private static int ValueEnd(string Timestamp, int Start) {
            while (Start < Timestamp.Length && char.IsDigit(Timestamp[Start])) Start++;
            while (Start < Timestamp.Length && char.IsLetter(Timestamp[Start])) Start++;
            return Start;
        }

        /// <summary>
        /// Add a number into the DateTime
        /// </summary>
        /// <param name="Number"></param>
        /// <param name="Type"></param>
        public Moment Add(int Number, MomentType Type) {
            switch (Type) {
                case MomentType.Seconds:
                    DateTime = DateTime.AddSeconds(Number);
                    break;
                case MomentType.Minute:
                    DateTime = DateTime.AddMinutes(Number);
                    break;
                case MomentType.Hour:
                    DateTime = DateTime.AddHours(Number);
                    break;
                case MomentType.Day:
                    DateTime = DateTime.AddDays(Number);
                    break;
                case MomentType.Month:
                    DateTime = DateTime.AddMonths(Number);
                    break;
                case MomentType.Year:
                    DateTime = DateTime.AddYears(Number);
                    break;
            }

            return this;
        }

        /// <summary>
        /// Subtract a number into the DateTime
        /// </summary>
        /// <param name="Number"></param>
        /// <param name="Type"></param>
        public Moment Subtract(int Number, MomentType Type) {
            switch (Type) {
                case MomentType.Seconds:
                    DateTime = DateTime.AddSeconds(-Number);
                    break;
                case MomentType.Minute:
                    DateTime = DateTime.AddMinutes(-Number);
                    break;
                case MomentType.Hour:
                    DateTime = DateTime.AddHours(-Number);
                    break;
                case MomentType.Day:
                    DateTime = DateTime.AddDays(-Number);
                    break;
                case MomentType.Month:
                    DateTime = DateTime.AddMonths(-Number);
                    break;
                case MomentType.Year:
                    DateTime = DateTime.AddYears(-Number);
                    break;
            }

            return this;
        }

        /// <summary>
        /// Is before DateTime
        /// </summary>
        /// <param name="OtherDateTime"></param>
        /// <returns></returns>
        public bool IsBefore(Moment OtherDateTime) {
            return GetDateTime() < OtherDateTime.GetDateTime();
        }

        /// <summary>
        /// Is same or before DateTime
        /// </summary>
        /// <param name="OtherDateTime"></param>
        /// <returns></returns>
        public bool IsSameOrBefore(Moment OtherDateTime) {
            return GetDateTime() <= OtherDateTime.GetDateTime();
        }

        /// <summary>
        /// Is after DateTime
        /// </summary>
        /// <param name="OtherDateTime"></param>
        /// <returns></returns>
        public bool IsAfter(Moment OtherDateTime) {
            return GetDateTime() > OtherDateTime.GetDateTime();
        }

        /// <summary>
        /// Is Same or After
        /// </summary>
        /// <param name="OtherDateTime"></param>
        /// <returns></returns>
        public bool IsSameOrAfter(Moment OtherDateTime) {
            return GetDateTime() >= OtherDateTime.GetDateTime();
        }

        /// <summary>
        /// Difference between Moments
        /// </summary>
        /// <param name="OtherDateTime"></param>
        /// <returns></returns>
        public TimeSpan Diff(Moment OtherDateTime) {
            return GetDateTime() - OtherDateTime.GetDateTime();
        }

        /// <summary>
        /// Conversions
        /// </summary>
        /// <returns></returns>
        public DateTime GetDateTime() {
            return DateTime;
        }

        public string ToString(string Format) {
            Format = ReplaceShortCuts(Format);

            //Years
            Replace(ref Format, "YYYY", DateTime.Year, 4);
            // The last two digits of the year, e.g. 1999 gives "99".
            Replace(ref Format, "YY", DateTime.Year % 100, 2);
            Replace(ref Format, "Y", DateTime.Year, 4);
            Replace(ref Format, "y", DateTime.Year, 4);

            //Months
            Replace(ref Format, "MMMM", "{****}");
            Replace(ref Format, "MMM", "{***}");
            Replace(ref Format, "MM", DateTime.Month, 2);
            Replace(ref Format, "M", DateTime.Month);

            //Days
            Replace(ref Format, "DD", DateTime.Day, 2);
            Replace(ref Format, "D", DateTime.Day);
            Replace(ref Format, "dddd", "{||||}");
            Replace(ref Format, "ddd", "{|||}");
            Replace(ref Format, "dd", "{||}");
            // Single d outputs the Monday-first index 0-6, not the .NET Sunday-first value.
            Replace(ref Format, "d", DayOfWeek(DateTime.DayOfWeek));

            //Hours
            Replace(ref Format, "HH", DateTime.Hour, 2);
            Replace(ref Format, "H", DateTime.Hour);
            // Hours 0 and 12 both print as 12.
            Replace(ref Format, "hh", DateTime.Hour % 12 == 0 ? 12 : DateTime.Hour % 12, 2);
            Replace(ref Format, "h", DateTime.Hour % 12 == 0 ? 12 : DateTime.Hour % 12);

            //Minutes
            Replace(ref Format, "mm", DateTime.Minute, 2);
            Replace(ref Format, "m", DateTime.Minute);

            //Seconds
            Replace(ref Format, "ss", DateTime.Second, 2);
            Replace(ref Format, "s", DateTime.Second);

            //AM/PM
            Replace(ref Format, "A", DateTime.Hour >= 12 ? "{???}" : "{!!!}");
            Replace(ref Format, "a", DateTime.Hour >= 12 ? "{??}" : "{!!}");

            // Month lists are indexed from 0, so each needs at least 12 entries in calendar order.
            Format = Format.Replace("{****}", CurrentLocale.MonthsLong[DateTime.Month - 1]);
            Format = Format.Replace("{***}", CurrentLocale.MonthsShort[DateTime.Month - 1]);

            // Day name lists are indexed Monday-first, so the locale lists must start with Monday.
            Format = Format.Replace("{||||}", CurrentLocale.DaysLong[DayOfWeek(DateTime.DayOfWeek)]);
            Format = Format.Replace("{|||}", CurrentLocale.DaysShort[DayOfWeek(DateTime.DayOfWeek)]);
            // dd uses the short day list as well.
            Format = Format.Replace("{||}", CurrentLocale.DaysShort[DayOfWeek(DateTime.DayOfWeek)]);

            Format = Format.Replace("{!!!}", "AM");
            Format = Format.Replace("{???}", "PM");

            Format = Format.Replace("{!!}", "am");
            Format = Format.Replace("{??}", "pm");

            return Format;
        }

        /// <summary>
        /// Replace a part with a value
        /// </summary>
        /// <param name="Format"></param>
        /// <param name="Part"></param>
        /// <param name="Value"></param>
        private void Replace(ref string Format, string Part, object Value) {
            Replace(ref Format, Part, Value, -1);
        }

        /// <summary>
        /// Replace a part with a value, while ensuring it will have the proper length
        /// </summary>
        /// <param name="Format"></param>
        /// <param name="Part"></param>
        /// <param name="Value"></param>
        /// <param name="Length"></param>
        private void Replace(ref string Format, string Part, object Value, int Length) {
            string NumberAsString = Value.ToString();

            //Fill based on length
            if (Length > 0) {
                // Pads with leading zeros up to Length but never truncates, e.g. 7 with length 2
                // gives "07", 2024 with length 2 stays "2024".
                while (NumberAsString.Length < Length) {
                    NumberAsString = "0" + NumberAsString;
                }
            }

            // Replaces every occurrence of Part, not only the first.
            Format = Format.Replace(Part, NumberAsString);
        }

        //Monday-first day index
        private int DayOfWeek(System.DayOfWeek Day) {
            return Day switch {
                System.DayOfWeek.Monday => 0,
                System.DayOfWeek.Tuesday => 1,
                System.DayOfWeek.Wednesday => 2,
                System.DayOfWeek.Thursday => 3,
                System.DayOfWeek.Friday => 4,
                System.DayOfWeek.Saturday => 5,
                System.DayOfWeek.Sunday => 6,
                _ => -1
            };
        }
    }
}
