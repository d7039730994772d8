/*
 * Holds one payment method's settings as a flat record with no behaviour: currency, rounding,
 * maximum amount, return and cost settings, with the cost group carrying its department and VAT
 * data.
 */
namespace CheckoutCore.DAO
{
    public class PaymentMethodsDAO
    {
        public string? method_revisionTimestamp { get; set; }
        /// <summary>
        /// Ids and amounts are non-nullable, so when a source omits them they read as 0, while the
        /// text members stay null.
        /// </summary>
        public int    method_methodId { get; set; }
        public string? method_description { get; set; }
        public string? method_physical { get; set; }
        public string? method_count { get; set; }
        public string? method_allowTransaction { get; set; }
        public string? method_allowNegativeTransaction { get; set; }
        public int    method_currencyId { get; set; }
        public string? method_roundingApply { get; set; }
        public int    method_roundingDepartmentId { get; set; }
        public int    method_maxAmount { get; set; }
        public string? method_maxAmountOnTotal { get; set; }
        public string? method_return { get; set; }
        public int    method_returnMethodId { get; set; }
        public string? method_costAmountVatType { get; set; }
        public double method_costAmount { get; set; }
        public double method_costPercentage { get; set; }
        public double method_costMaxAmount { get; set; }
        public int    method_costDepartmentId { get; set; }
        public string? method_costDepartmentDescription { get; set; }
        public int    method_costVatId { get; set; }
        public string? method_costVatDescription { get; set; }
        public double method_costVatPercentage { get; set; }
    }
}
