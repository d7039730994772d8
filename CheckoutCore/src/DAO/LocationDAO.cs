/*
 * Holds one location's details with no checks or parsing: company and contact names, delivery and
 * invoice addresses, phone, mail and web contacts, bank fields, opening hours per weekday, and a
 * few settings. Nearly everything is kept as a string.
 */
namespace CheckoutCore.DAO
{
    public class LocationDAO
    {
        /// <summary>
        /// Kept as a string, not a date type, so nothing here checks its format.
        /// </summary>
        public string location_revisionTimestamp { get; set; }
        public int location_locationId { get; set; }
        public string location_companyname { get; set; }
        public string location_holdingname { get; set; }
        public string location_coc { get; set; }
        public string location_vat { get; set; }
        public string location_title { get; set; }
        public string location_firstname { get; set; }
        public string location_insertion { get; set; }
        public string location_lastname { get; set; }
        public string location_deliveryStreet { get; set; }
        public string location_deliveryHousenumber { get; set; }
        public string location_deliveryZipcode { get; set; }
        public string location_deliveryState { get; set; }
        public string location_deliveryCity { get; set; }
        /// <summary>
        /// location_deliveryCountryId is an int, while location_invoiceCountryId is a string, so
        /// comparing the two needs a conversion.
        /// </summary>
        public int location_deliveryCountryId { get; set; }
        public string location_deliveryCountry { get; set; }
        /// <summary>
        /// This is a string, not a bool, so any test on it compares text; the invoice fields exist
        /// whatever it holds.
        /// </summary>
        public string location_invoiceDifferent { get; set; }
        public string location_invoiceStreet { get; set; }
        public string location_invoiceHousenumber { get; set; }
        public string location_invoiceZipcode { get; set; }
        public string location_invoiceState { get; set; }
        public string location_invoiceCity { get; set; }
        public string location_invoiceCountryId { get; set; }
        public string location_phonenumber { get; set; }
        public string location_mobilenumber { get; set; }
        public string location_mailaddress { get; set; }
        public string location_website { get; set; }
        public string location_bankname { get; set; }
        /// <summary>
        /// location_iban and location_bic are plain strings with no format check.
        /// </summary>
        public string location_iban { get; set; }
        public string location_bic { get; set; }
        /// <summary>
        /// Each weekday has a From and an Untill string. Times are not parsed, so an empty or
        /// malformed value passes through unchanged.
        /// </summary>
        public string location_openingHoursMondayFrom { get; set; }
        public string location_openingHoursMondayUntill { get; set; }
        public string location_openingHoursTuesdayFrom { get; set; }
        public string location_openingHoursTuesdayUntill { get; set; }
        public string location_openingHoursWednesdayFrom { get; set; }
        public string location_openingHoursWednesdayUntill { get; set; }
        public string location_openingHoursThursdayFrom { get; set; }
        public string location_openingHoursThursdayUntill { get; set; }
        public string location_openingHoursFridayFrom { get; set; }
        public string location_openingHoursFridayUntill { get; set; }
        public string location_openingHoursSaturdayFrom { get; set; }
        public string location_openingHoursSaturdayUntill { get; set; }
        public string location_openingHoursSundayFrom { get; set; }
        public string location_openingHoursSundayUntill { get; set; }
        /// <summary>
        /// A string, not a DayOfWeek, so its allowed values are not fixed here.
        /// </summary>
        public string location_firstDayOfWeek { get; set; }
        public string location_intraCommunity { get; set; }
    }
}
