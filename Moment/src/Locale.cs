namespace Moment {
    /// <summary>
    /// Names and shortcut patterns used to format and parse; the default is English. Day lists
    /// start with Monday.
    /// </summary>
    public class Locale {
        public MomentShortCuts ShortCuts = new MomentShortCuts();
        public MomentLocale MonthsLong = new MomentLocale { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        public MomentLocale MonthsShort = new MomentLocale { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        public MomentLocale DaysLong = new MomentLocale { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
        public MomentLocale DaysShort = new MomentLocale { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
    }
}
