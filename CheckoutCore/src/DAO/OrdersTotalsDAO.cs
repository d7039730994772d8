/*
 * Holds an order's totals as nullable doubles, which keeps "not set" distinct from zero, plus VAT
 * details both as a list and as a dictionary keyed by int. Empty() builds a starting object with
 * zeros and new empty collections, and Clone() copies one. The copy is shallow (MemberwiseClone),
 * so a clone and its source share the same list and dictionary. Changing VAT details through
 * either one is therefore seen by both, while the double totals are copied by value.
 */
using System;
using System.Collections.Generic;

namespace CheckoutCore.DAO
{
    public class OrdersTotalsDAO : ICloneable
    {
        public double? total_amount { get; set; }
        public double? total_cost { get; set; }
        public double? total_sale { get; set; }
        public double? total_saleBeforeExtraDiscount { get; set; }
        public double? total_vat { get; set; }
        public double? total_vatRaw { get; set; }
        public double? total_deposit { get; set; }
        public double? total_depositDelivered { get; set; }
        public double? total_depositReturned { get; set; }
        public double? total_homecopy { get; set; }
        public double? total_removalCost { get; set; }
        public double? total_serviceCharge { get; set; }
        public List<OrderTotalsVATDetailsDAO>? total_vatDetails { get; set; }
        /// <summary>
        /// Holds the same OrderTotalsVATDetailsDAO type as total_vatDetails, but this class does
        /// nothing to keep the two in step.
        /// </summary>
        public Dictionary<int, OrderTotalsVATDetailsDAO>? total_vatDetailsHelper { get; set; }
        public double? total_total { get; set; }
        public double? total_totalBeforeExtraDiscount { get; set; }

        public double? total_exclude { get; set; }
        public double? total_include { get; set; }
        public double? total_pay { get; set; }
        public double? total_payRounded { get; set; }
        public double? total_discount { get; set; }
        public double? total_extraDiscount { get; set; }
        public double? total_payed { get; set; }
        public double? total_remaining { get; set; }
        public double? total_remainingRounded { get; set; }
        public double? total_return { get; set; }
        public double? total_orderCosts { get; set; }
        /// <summary>
        /// total_vatRaw and total_orderCosts are left out here and stay null, unlike every other
        /// total. Adding a number to a null double? gives null, so they need a value before being
        /// summed. Each call returns new collections, so two Empty() results share nothing.
        /// </summary>
        public static OrdersTotalsDAO Empty()
        {
            return new OrdersTotalsDAO    
            {
                total_amount = 0.0,
                total_cost = 0.0,
                total_sale = 0.0,
                total_saleBeforeExtraDiscount = 0.0,
                total_vat = 0.0,
                total_deposit = 0.0,
                total_depositDelivered = 0.0,
                total_depositReturned = 0.0,
                total_homecopy = 0.0,
                total_removalCost = 0.0,
                total_serviceCharge = 0.0,
                total_vatDetails = new List<OrderTotalsVATDetailsDAO>(),
                total_vatDetailsHelper = new Dictionary<int, OrderTotalsVATDetailsDAO>(),
                total_total = 0.0,
                total_totalBeforeExtraDiscount = 0.0,
                total_exclude = 0.0,
                total_include= 0.0,
                total_discount= 0.0,
                total_extraDiscount= 0.0,
                total_pay= 0.0,
                total_payRounded = 0.0,
                total_payed = 0.0,
                total_remaining = 0.0,
                total_remainingRounded = 0.0,
                total_return = 0.0
                
            };
        }

        /// <summary>
        /// Returns object, so callers cast back to OrdersTotalsDAO.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
    /// <summary>
    /// Holds one VAT rate's breakdown. Every number is nullable and has no default, so a new object
    /// has all of them null.
    /// </summary>
    public class OrderTotalsVATDetailsDAO
    {
        public int? vat_vatId { get; set; }
        public string vat_description { get; set; }
        public double? vat_percentage { get; set; }
        public double? vat_sale { get; set; }
        public double? vat_vat { get; set; }
        public double? vat_vatRaw { get; set; }
        public double? vat_exclude { get; set; }
        public double? vat_include { get; set; }
    }
}
