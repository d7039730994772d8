/*
 * Models an order as mutable data records: the order header with delivery, invoice, location,
 * relation and currency fields, a list of parts that each hold rules, a list of payments, and
 * totals objects. Only two classes carry behaviour. OrdersDAO copies itself through a JSON round
 * trip and moves invoice and VAT data to and from a RelationsDAO. It either loads a stored
 * relation by id or builds an unsaved one from the order's own invoice fields. OrdersRulesDAO
 * builds a comparison string from selected rule fields and also clones through JSON, while the
 * extra description, serial and discount records are bare public fields.
 */
using System.Collections.Generic;

namespace CheckoutCore.DAO
{
    /// <summary>
    /// Most members are nullable so an order can be partly filled, and none of them is derived from
    /// another by this class except through FillWithRelation. The nested parts, payments and totals
    /// start as new instances, so a freshly constructed order can be walked without null checks.
    /// </summary>
    public class OrdersDAO
    {
        public int?    order_orderId { get; set; } 
        public string? order_training { get; set; }
        public string? order_type { get; set; }
        public int?    order_typeId { get; set; }
        public string? order_typeDescription { get; set; }
        public string? order_backordersType { get; set; }
        public string? order_state { get; set; }
        public string? order_orderNumber { get; set; } 
        public int?    order_accountId { get; set; }
        public string? order_account { get; set; } 
        public int?    order_managerId { get; set; }
        public string? order_manager { get; set; } 
        public int?    order_deviceId { get; set; }
        public string? order_deviceDescription { get; set; } 
        public int?    order_saleZoneId { get; set; }
        public string? order_saleZoneDescription { get; set; } 
        /// <summary>
        /// Written by FillWithRelation as ANONYMOUS for relation id -1, RELATION for a positive id
        /// and DEFINED for any other id, including 0.
        /// </summary>
        public string? order_relationType { get; set; }
        /// <summary>
        /// A positive value makes ConvertToRelation load the stored relation; FillWithRelation
        /// copies the relation's id here unchanged, so -1 and 0 can appear as well as null.
        /// </summary>
        public int?    order_relationId { get; set; }
        public string? order_relationTimestamp { get; set; } 
        public string? order_relationCreateUpdate { get; set; } 
        public int?    order_relationPersonId { get; set; }
        public int?    order_relationPerson { get; set; }
        public string? order_locationTimestamp { get; set; } 
        public string? order_timestamp { get; set; } 
        public string? order_deliveryBusiness { get; set; }
        public string? order_deliveryCompanyname { get; set; } 
        public string? order_deliveryTitle { get; set; } 
        public string? order_deliveryFirstname { get; set; } 
        public string? order_deliveryInsertion { get; set; } 
        public string? order_deliveryLastname { get; set; } 
        public int?    order_deliveryAddressId { get; set; }
        public string? order_deliveryStreet { get; set; } 
        public string? order_deliveryHousenumber { get; set; } 
        public string? order_deliveryZipcode { get; set; } 
        public string? order_deliveryCity { get; set; } 
        public string? order_deliveryState { get; set; } 
        public int?    order_deliveryCountryId { get; set; }
        public string? order_deliveryCountry { get; set; } 
        public double? order_deliveryLat { get; set; }
        public double? order_deliveryLng { get; set; }
        public string? order_deliveryPhonenumber { get; set; } 
        public string? order_deliveryMailaddress { get; set; } 
        public string? order_invoiceCopyFromDelivery { get; set; }
        /// <summary>
        /// FillWithRelation sets Y when the relation has a non-empty company name and N otherwise;
        /// ConvertToRelation doesn't read it back.
        /// </summary>
        public string? order_invoiceBusiness { get; set; }
        public string? order_invoiceCompanyname { get; set; }
        public string? order_invoiceAttn { get; set; }
        public string? order_invoiceCoc { get; set; }
        public string? order_invoiceVat { get; set; }
        public string? order_invoiceVatViesVerified { get; set; }
        public string? order_invoiceVatViesCompanyname { get; set; }
        public string? order_invoiceVatViesAddress { get; set; }
        public string? order_invoiceVatViesIntraCommunity { get; set; }
        public string? order_vatViesTimestamp { get; set; } 
        public string? order_invoiceTitle { get; set; }
        /// <summary>
        /// Composed by FillWithRelation from first name, insertion and last name; ConvertToRelation
        /// doesn't use it, reading the separate name parts instead.
        /// </summary>
        public string? order_invoicePerson { get; set; } 
        public string? order_invoiceFirstname { get; set; }
        public string? order_invoiceInsertion { get; set; }
        public string? order_invoiceLastname { get; set; }
        public int?    order_invoiceAddressId { get; set; }
        public string? order_invoiceStreet { get; set; }
        public string? order_invoiceHousenumber { get; set; }
        public string? order_invoiceZipcode { get; set; }
        public string? order_invoiceCity { get; set; }
        public string? order_invoiceState { get; set; }
        public int?    order_invoiceCountryId { get; set; }
        public string? order_invoiceCountry { get; set; }
        public double? order_invoiceLat { get; set; }
        public double? order_invoiceLng { get; set; }
        public int?    order_invoiceTypeId { get; set; }
        public string? order_invoicePhonenumber { get; set; }
        public string? order_invoiceMailaddress { get; set; }
        public int?    order_requestedTransportMethodId { get; set; }
        public string? order_requestedTransportMethod { get; set; }
        public string? order_requestedTransportDeliveryNotByNeighbours { get; set; }
        public string? order_requestedTransportMethodPickupLocationId { get; set; }
        public string? order_requestedTransportMethodPickupLocation { get; set; }
        public string? order_requestedPaymentMoment { get; set; }
        public int?    order_selectedOrderCostsId { get; set; }
        public string? order_selectedOrderCosts { get; set; }
        public string? order_requestedDeliveryDateType { get; set; }
        public string? order_requestedDeliveryDate { get; set; }
        public string? order_requestedDeliveryTimeType { get; set; }
        public string? order_requestedDeliveryTime { get; set; } 
        public string? order_comments { get; set; }
        public string? order_vatType { get; set; }
        /// <summary>
        /// ConvertToRelation passes this to a new relation, using 1 when null; FillWithRelation
        /// never writes it, so loading a relation leaves the order's price level as it was.
        /// </summary>
        public int?    order_pricelevel { get; set; }
        /// <summary>
        /// ConvertToRelation passes this on with 0 when null; like the price level,
        /// FillWithRelation leaves it unchanged.
        /// </summary>
        public int?    order_conditionsGroupId { get; set; }
        public string? order_conditionsGroup { get; set; } 
        public int?    order_receiptLayoutId { get; set; } 
        public string? order_receiptLayoutTimestamp { get; set; } 
        public string? order_receiptNumber { get; set; } 
        public int?    order_receiptPrints { get; set; }
        public int?    order_drawerTime { get; set; } 
        public string? order_receiptStartTimestamp { get; set; } 
        public string? order_receiptBarcode { get; set; } 
        public int?    order_currencyId { get; set; }
        public string? order_currencyTimestamp { get; set; } 
        public int?    order_discountReasonId { get; set; } 
        public string? order_discountType { get; set; } 
        public double? order_discountAmount { get; set; } 
        public string? order_cancelled { get; set; }
        public string? order_locationCompanyname { get; set; } 
        public string? order_locationHoldingname { get; set; } 
        public string? order_locationCoc { get; set; } 
        public string? order_locationVat { get; set; } 
        public string? order_locationTitle { get; set; } 
        public string? order_locationFirstname { get; set; } 
        public string? order_locationInsertion { get; set; } 
        public string? order_locationLastname { get; set; } 
        public string? order_locationDeliveryStreet { get; set; } 
        public string? order_locationDeliveryHousenumber { get; set; } 
        public string? order_locationDeliveryZipcode { get; set; } 
        public string? order_locationDeliveryCity { get; set; } 
        public int?    order_locationDeliveryCountryId { get; set; }
        public string? order_locationDeliveryCountry { get; set; } 
        public string? order_locationPhonenumber { get; set; } 
        public string? order_locationMobilenumber { get; set; } 
        public string? order_locationMailaddress { get; set; } 
        public string? order_locationWebsite { get; set; } 
        public string? order_locationBankname { get; set; } 
        public string? order_locationIban { get; set; } 
        public string? order_locationBic { get; set; } 
        public string? order_relationState { get; set; } 
        public string? order_relationManualNumber { get; set; } 
        public string? order_relationHoldingname { get; set; } 
        public string? order_relationCoc { get; set; }
        public string? order_relationVat { get; set; }
        /// <summary>
        /// Copied in both directions between order and relation; ConvertToRelation substitutes Y
        /// when it is null.
        /// </summary>
        public string? order_relationVatLiable { get; set; }
        public string? order_relationWebsite { get; set; } 
        public string? order_relationBankname { get; set; } 
        public string? order_relationIban { get; set; } 
        public string? order_relationBic { get; set; } 
        public string? order_relationSepaType { get; set; } 
        public string? order_relationSepaReference { get; set; } 
        public string? order_relationSepaSigningDate { get; set; } 
        public string? order_relationSepaFrequence { get; set; } 
        public string? order_relationSepaActive { get; set; } 
        public double? order_relationCreditLimit { get; set; } 
        public int?    order_relationInvoiceDays { get; set; } 
        public string? order_relationInvoiceAttn { get; set; } 
        public string? order_relationInvoiceSendMailaddress { get; set; } 
        public string? order_relationInvoiceSendUbl { get; set; } 
        public string? order_currencyDescription { get; set; } 
        public string? order_currencyIso { get; set; } 
        public string? order_currencySymbol { get; set; } 
        public string? order_currencySymbolLocation { get; set; } 
        public int?    order_currencyDecimals { get; set; } 
        public string? order_currencyDecimalSeperator { get; set; } 
        public string? order_currencyThousandSeperator { get; set; } 
        public double? order_currencyRounding { get; set; } 
        public string? order_currencyRoundingType { get; set; } 
        public string? order_invoiceNumber { get; set; } 
        public double? order_amount { get; set; } 
        public string? order_signatureRequired { get; set; }
        public string? order_locked { get; set; } 
        public string? order_archived { get; set; }
        /// <summary>
        /// A public field rather than a property, yet Clone still copies it because Json.NET
        /// serializes public fields by default; being a plain int it reads 0, not null, when never
        /// set.
        /// </summary>
        public int     order_handledAge;

        /// <summary>
        /// Deep copy by serializing this order to JSON with Json.NET and reading it back, so the
        /// copy gets new parts, rules, payments and totals and editing its lists leaves this order
        /// untouched. Only members Json.NET writes by default (public fields and properties) carry
        /// over, and the cost grows with the number of parts and rules.
        /// </summary>
        public OrdersDAO Clone()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<OrdersDAO>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Returns the relation that matches this order: a stored relation fetched through
        /// Relations.FetchRelation when the relation id is positive, otherwise a new RelationsDAO
        /// with id 0 assembled from the invoice fields.
        /// </summary>
        public RelationsDAO ConvertToRelation()
        {
            // Comparing a null int? with 0 is false, so a null id takes the else branch just like
            // 0 or -1; GetValueOrDefault only unwraps the nullable, since the id is already known
            // to be positive here.
            if(order_relationId > 0)
                return Relations.FetchRelation(order_relationId.GetValueOrDefault(0));
            else
            {
                // Missing text becomes an empty string, except the company name, which stays null;
                // the VIES flags default to N, VAT liability to Y, the title to N, the price level
                // to 1 and the condition group and country id to 0. Example: an anonymous order
                // with relation id -1 yields a relation with id 0 here, and passing that back to
                // FillWithRelation would set the order's relation type to DEFINED.
                return new RelationsDAO
                {
                    relation_relationId = 0,
                    relation_companyname = order_invoiceCompanyname,
                    relation_coc = order_invoiceCoc ?? "",
                    relation_vat = order_invoiceVat ?? "",
                    relation_vatViesVerified = order_invoiceVatViesVerified ?? "N",
                    relation_vatViesTimestamp = order_vatViesTimestamp ?? "",
                    relation_vatViesCompanyname = order_invoiceVatViesCompanyname ?? "",
                    relation_vatViesAddress = order_invoiceVatViesAddress ?? "",
                    relation_vatViesIntracommunity = order_invoiceVatViesIntraCommunity ?? "N",
                    relation_vatLiable = order_relationVatLiable ?? "Y",
                    relation_pricelevel = order_pricelevel ?? 1,
                    relation_conditionGroupId = order_conditionsGroupId ?? 0,
                    person_title = order_invoiceTitle ?? "N",
                    person_firstname = order_invoiceFirstname ?? "",
                    person_insertion = order_invoiceInsertion ?? "",
                    person_lastname = order_invoiceLastname ?? "",
                    person_phonenumber = order_invoicePhonenumber ?? "",
                    person_mailaddress = order_invoiceMailaddress ?? "",
                    address_street = order_invoiceStreet ?? "",
                    address_housenumber = order_invoiceHousenumber ?? "",
                    address_zipcode = order_invoiceZipcode ?? "",
                    address_city = order_invoiceCity ?? "",
                    address_state = order_invoiceState ?? "",
                    address_countryId = order_invoiceCountryId ?? 0,
                };
            }
        }
        
        /// <summary>
        /// Copies a relation's id, company and VAT data, contact person and address into the
        /// order's invoice fields and derives the relation type, the business flag and the combined
        /// person name. Delivery fields, the price level, the conditions group, the country text
        /// and the invoice coordinates are left as they were. Relation.person_insertion must be
        /// non-null because its Length is read; relations built by ConvertToRelation meet this
        /// because it substitutes empty strings.
        /// </summary>
        public void FillWithRelation(RelationsDAO Relation)
        {
            // Example: id -1 gives ANONYMOUS, id 42 gives RELATION, and id 0, as ConvertToRelation
            // produces for an unsaved relation, gives DEFINED.
            this.order_relationType               = Relation.relation_relationId == -1 ? "ANONYMOUS" : (Relation.relation_relationId > 0 ? "RELATION" : "DEFINED");
            this.order_relationId                 = Relation.relation_relationId;

            // A null or empty company name gives N; any other name, even one of only spaces, gives
            // Y.
            this.order_invoiceBusiness            = Relation.relation_companyname != null && Relation.relation_companyname.Length > 0 ? "Y" : "N";
            this.order_invoiceCompanyname         = Relation.relation_companyname;
            this.order_invoiceCoc                 = Relation.relation_coc;
            this.order_invoiceVat                 = Relation.relation_vat;
            this.order_invoiceVatViesVerified     = Relation.relation_vatViesVerified;
            this.order_vatViesTimestamp           = Relation.relation_vatViesTimestamp;
            this.order_invoiceVatViesCompanyname  = Relation.relation_vatViesCompanyname;
            this.order_invoiceVatViesAddress      = Relation.relation_vatViesAddress;
            this.order_invoiceVatViesIntraCommunity = Relation.relation_vatViesIntracommunity;
            this.order_relationVatLiable          = Relation.relation_vatLiable;

            this.order_invoiceTitle               = Relation.person_title;
            this.order_invoiceFirstname           = Relation.person_firstname;
            this.order_invoiceInsertion           = Relation.person_insertion;
            this.order_invoiceLastname            = Relation.person_lastname;
            // Example: First, Mid and Last give "First Mid Last"; an empty insertion gives "First
            // Last" with a single space; an empty or null first name leaves a leading space that
            // Trim removes, giving "Last". Null first or last names concatenate as empty text.
            this.order_invoicePerson              = (Relation.person_firstname + " " + (Relation.person_insertion.Length > 0 ? Relation.person_insertion + " " : "") + Relation.person_lastname).Trim();
            this.order_invoicePhonenumber         = Relation.person_phonenumber;
            this.order_invoiceMailaddress         = Relation.person_mailaddress;

            this.order_invoiceStreet              = Relation.address_street;
            this.order_invoiceHousenumber         = Relation.address_housenumber;
            this.order_invoiceZipcode             = Relation.address_zipcode;
            this.order_invoiceCity                = Relation.address_city;
            this.order_invoiceState               = Relation.address_state;
            // Only the country id is copied; order_invoiceCountry keeps its previous text until
            // something else refreshes it.
            this.order_invoiceCountryId           = Relation.address_countryId;
        }

        /// <summary>
        /// These start as empty or fresh objects with each new order; a JSON null for them during
        /// deserialization would replace them with null under Json.NET's default settings.
        /// </summary>
        public List<OrdersPartsDAO>    order_parts { get; set; } = new List<OrdersPartsDAO>();
        public List<OrdersPaymentsDAO> order_payments { get; set; } = new List<OrdersPaymentsDAO>();
        public OrdersTotalsDAO         order_totals { get; set; } = new OrdersTotalsDAO();
    }

    /// <summary>
    /// Groups a set of rules with its own totals and subtotals objects; as with the order, all
    /// three start as new instances so rules can be added straight away.
    /// </summary>
    public class OrdersPartsDAO
    {
        public int?    part_partId { get; set; }
        public int?    part_orderId { get; set; }
        public string? part_type { get; set; }
        public string? part_locked { get; set; } 
        public List<OrdersRulesDAO> part_rules { get; set; } = new List<OrdersRulesDAO>();
        public OrdersTotalsDAO      part_totals { get; set; } = new OrdersTotalsDAO();
        public OrdersTotalsDAO      part_subtotals { get; set; } = new OrdersTotalsDAO();
    }
 
    /// <summary>
    /// Holds one payment as stored values: the amount, the currency amount and the rounding are
    /// separate fields, and nothing in this class computes one from another.
    /// </summary>
    public class OrdersPaymentsDAO
    {
        public string? payment_guid { get; set; } 
        public int?    payment_paymentId { get; set; }
        public int?    payment_orderId { get; set; }
        public string? payment_type { get; set; }
        public string? payment_timestamp { get; set; } 
        public int?    payment_methodId { get; set; } 
        public int?    payment_deviceId { get; set; }
        public string? payment_device { get; set; } 
        public int?    payment_accountId { get; set; }
        public string? payment_account { get; set; } 
        public string? payment_method { get; set; } 
        public string? payment_methodTimestamp { get; set; } 
        public int?    payment_currencyId { get; set; }
        public string? payment_currencyTimestamp { get; set; } 
        public double? payment_amount { get; set; }
        public double? payment_currencyAmount { get; set; }
        public double? payment_rounded { get; set; }
        public string? payment_success { get; set; } 
        public string? payment_response { get; set; } 
        public string? payment_cardBrandName { get; set; } 
        public string? payment_signatureRequired { get; set; }
        public string? payment_transactionCostId { get; set; }
    }

    /// <summary>
    /// One rule of an order part, carrying article, pricing, discount, rental, return and service
    /// charge values as stored data; Hash and Clone are the only members that compute anything.
    /// </summary>
    public class OrdersRulesDAO
    {
        public string?   rule_guid { get; set; } 
        public int?      rule_accountId { get; set; }
        public string?   rule_account { get; set; } 
        public int?      rule_deviceId { get; set; }
        public string?   rule_device { get; set; } 
        public int?      rule_drawerId { get; set; }
        public string?   rule_type { get; set; }
        public int?      rule_departmentId { get; set; }
        public string?   rule_departmentDescription { get; set; } 
        public int?      rule_groupId { get; set; }
        public string?   rule_groupDescription { get; set; } 
        public int?      rule_vatId { get; set; }
        public string?   rule_vatDescription { get; set; } 
        public int?      rule_articleId { get; set; }
        public int?      rule_variantId { get; set; }
        public int?      rule_depositId { get; set; }
        public int?      rule_homeCopyId { get; set; }
        public int?      rule_serviceChargeId { get; set; }
        public int?      rule_reasonId { get; set; }
        public string?   rule_weightArticle { get; set; }
        public double?   rule_weightContents { get; set; }
        public double?   rule_weightBasePrice { get; set; }
        public double?   rule_amount { get; set; }
        public double?   rule_amountPOSCorrected { get; set; }
        public double?   rule_amountShortage { get; set; }
        public double?   rule_amountBackorder { get; set; }
        public double?   rule_weight { get; set; }
        public string?   rule_articleItemCode { get; set; } 
        public string?   rule_description { get; set; } 
        public string?   rule_variantDescription { get; set; } 
        public int?      rule_returnReasonId { get; set; }
        public string?   rule_returnReason { get; set; } 
        public string?   rule_returnAction { get; set; }
        public int?      rule_returnActionReasonId { get; set; }
        public string?   rule_returnCostType { get; set; }
        public double?   rule_returnCost { get; set; }
        public double?   rule_returnCostSale { get; set; }
        public double?   rule_returnCostVat { get; set; }
        public double?   rule_returnCostNett { get; set; }
        public int?      rule_supplementGroupId { get; set; }
        public int?      rule_supplementSupplementId { get; set; }
        public int?      rule_boxId { get; set; }
        public string?   rule_box { get; set; } 
        public string?   rule_boxDescription { get; set; } 
        public string?   rule_boxContents { get; set; } 
        public string?   rule_contents { get; set; } 
        public int?      rule_contentsCalculated { get; set; }
        public int?      rule_contentsUnitId { get; set; }
        public string?   rule_contentsUnit { get; set; } 
        public string?   rule_contentsUnitDescription { get; set; } 
        public double?   rule_mainContentsCalculated { get; set; }
        public int?      rule_mainContentsUnitId { get; set; }
        public int?      rule_packageId { get; set; }
        public string?   rule_package { get; set; } 
        public string?   rule_packageDescription { get; set; } 
        public double?   rule_transportSizeX { get; set; }
        public double?   rule_transportSizeY { get; set; }
        public double?   rule_transportSizeZ { get; set; }
        public double?   rule_transportSizeWeight { get; set; }
        public double?   rule_purchase { get; set; }
        public double?   rule_cost { get; set; }
        public double?   rule_discount { get; set; }
        public double?   rule_discountVat { get; set; }
        public string?   rule_fixedPrice { get; set; }

        /// <summary>
        /// The ten price levels are non-nullable public fields, so they default to 0 and Hash
        /// always writes a number for each; Clone still copies them because Json.NET serializes
        /// public fields.
        /// </summary>
        public double    rule_pricelevel1;
        public double    rule_pricelevel2;
        public double    rule_pricelevel3;
        public double    rule_pricelevel4;
        public double    rule_pricelevel5;
        public double    rule_pricelevel6;
        public double    rule_pricelevel7;
        public double    rule_pricelevel8;
        public double    rule_pricelevel9;
        public double    rule_pricelevel10;

        public double?   rule_sale { get; set; }
        public double?   rule_vat { get; set; }
        public double?   rule_vatPercentage { get; set; }
        public double?   rule_partialRounding { get; set; }
        public string?   rule_margeArticle { get; set; }
        public double?   rule_deposit { get; set; }
        public double?   rule_homecopy { get; set; }
        public double?   rule_removalCost { get; set; }
        public string?   rule_comments { get; set; } 
        public string?   rule_systemDiscount { get; set; } 
        public int?      rule_systemDiscountDiscountId { get; set; }
        public int?      rule_systemDiscountConditionId { get; set; }
        public string?   rule_systemDiscountType { get; set; }
        public string?   rule_systemDiscountRaiseOverCost { get; set; }
        public int?      rule_systemDiscountX { get; set; }
        public string?   rule_systemDiscountTypeX { get; set; }
        public string?   rule_systemDiscountTypeXVAT { get; set; }
        public int?      rule_systemDiscountTypeXUnitId { get; set; }
        public string?   rule_systemDiscountTypeXUnit { get; set; } 
        public double?   rule_systemDiscountY { get; set; }
        public double?   rule_systemDiscountSale { get; set; }
        public double?   rule_systemDiscountVat { get; set; }
        public double?   rule_systemDiscountNett { get; set; }
        public double?   rule_mixmatchSaleCorrection { get; set; }
        public double?   rule_mixmatchCostCorrection { get; set; }
        public double?   rule_orderDiscountSale { get; set; }
        public double?   rule_orderDiscountVat { get; set; }
        public double?   rule_orderDiscountNett { get; set; }
        public double?   rule_invoiceAmount { get; set; }
        public double?   rule_rentalAmount { get; set; }
        public double?   rule_rentalAmountDelivered { get; set; }
        public double?   rule_brutt { get; set; }
        public double?   rule_nett { get; set; }
        public string?   rule_serviceChargeDiscount { get; set; }
        public double?   rule_serviceChargeSale { get; set; }
        public double?   rule_serviceChargeVat { get; set; }
        public double?   rule_serviceChargeNett { get; set; }
        public double?   rule_serviceChargeTotal { get; set; }
        public double?   rule_total { get; set; }
        public double?   rule_totalDeposit { get; set; }
        public double?   rule_totalRemovalCost { get; set; }
        public double?   rule_totalHomecopy { get; set; }
        public double?   rule_rentalTotalDelivered { get; set; }
        public double?   rule_rentalTotalReturn { get; set; }
        public double?   rule_rentalTotalDepositDelivered { get; set; }
        public double?   rule_rentalTotalRemovalCostDelivered { get; set; }
        public double?   rule_rentalTotalHomecopyDelivered { get; set; }
        public double?   rule_rentalTotalDepositReturn { get; set; }
        public double?   rule_rentalTotalRemovalCostReturn { get; set; }
        public double?   rule_rentalTotalHomecopyReturn { get; set; }
        public double?   rule_broken { get; set; }
        public double?   rule_serviceCosts { get; set; }
        public double?   rule_manualDiscounts { get; set; }
        public double?   rule_totalWithDiscounts { get; set; }
        public string?   rule_stockTimestamp { get; set; } 
        public int?      rule_commericalGroupId { get; set; } 
        public int?      rule_factoryId { get; set; } 
        public int?      rule_brandId { get; set; } 
        public string?   rule_lists { get; set; } 
        public string?   rule_dynamicGroups { get; set; } 
        public string?   rule_disabledConditions { get; set; } 
        /// <summary>
        /// These lists start empty; Hash loops over the extra descriptions and discounts and
        /// depends on them being non-null.
        /// </summary>
        public List<OrdersRulesExtraDescriptionDAO> rule_extraDescriptions { get; set; } = new List<OrdersRulesExtraDescriptionDAO>();
        public List<OrdersRulesSerialsDAO> rule_serials { get; set; } = new List<OrdersRulesSerialsDAO>();
        public List<OrdersRulesDiscountsDAO> rule_discounts { get; set; } = new List<OrdersRulesDiscountsDAO>();

        /// <summary>
        /// Builds an identity string by concatenating the type, article id, department id,
        /// description, weight contents, all ten price levels and the deposit, then each extra
        /// description's text and each discount's id, type and value, with no separators. Amounts,
        /// serials, comments and every other field are left out, so rules that differ only in those
        /// produce the same string.
        /// </summary>
        public string Hash()
        {
            // Null nullables add nothing, because Nullable ToString and string concatenation both
            // render a missing value as empty text, and doubles are formatted with the current
            // culture. Example: type A, article 5, null department, description Tea, null weight
            // contents, price level 1 at 2.5, the other nine levels 0 and a null deposit give
            // "A5Tea2.5000000000" under a culture that uses a dot.
            string result = rule_type + rule_articleId.ToString() + rule_departmentId.ToString() + rule_description + rule_weightContents.ToString() + rule_pricelevel1 + rule_pricelevel2 + rule_pricelevel3 + rule_pricelevel4 + rule_pricelevel5 + rule_pricelevel6 + rule_pricelevel7 + rule_pricelevel8 + rule_pricelevel9 + rule_pricelevel10 + rule_deposit;
            
            // Every extra description is appended in list order, including those whose
            // description_deleted is set, so reordering the list changes the result.
            foreach(OrdersRulesExtraDescriptionDAO description in rule_extraDescriptions)
            {
                result += description.description_description;
            }

            // The int? id, string type and double? value join by string concatenation, with null
            // parts as empty text; deleted discounts are included as well.
            foreach (OrdersRulesDiscountsDAO discount in rule_discounts)
            {
                result += discount.discount_discountId + discount.discount_type + discount.discount_value;
            }

            return result;
        }

        /// <summary>
        /// Same JSON round trip as OrdersDAO.Clone, so the copy gets new extra description, serial
        /// and discount objects and keeps the public price level fields.
        /// </summary>
        public OrdersRulesDAO Clone()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<OrdersRulesDAO>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>
    /// Only description_description feeds OrdersRulesDAO.Hash; these public fields are still copied
    /// by both Clone methods because Json.NET serializes fields.
    /// </summary>
    public class OrdersRulesExtraDescriptionDAO
    {
        public int? description_descriptionId;
        public int? description_mainRuleId;
        public string? description_description;
        public string? description_deleted;
    }

    public class OrdersRulesSerialsDAO
    {
        public int? serial_serialId;
        public int? serial_mainRuleId;
        public string? serial_serial;
        public string? serial_deleted;
    }

    /// <summary>
    /// Only discount_discountId, discount_type and discount_value feed OrdersRulesDAO.Hash;
    /// changing any other field here leaves that string the same.
    /// </summary>
    public class OrdersRulesDiscountsDAO
    {
        public int?      discount_discountId;
        public string?   discount_headerTimestamp;
        public int?      discount_mainRuleId;
        public int?      discount_reasonId;
        public string?   discount_description;
        public double?   discount_sale;
        public double?   discount_vat;
        public string?   discount_type;
        public double?   discount_value;
        public string?   discount_claim;
        public int?      discount_claimRelationId;
        public string?   discount_claimType;
        public double?   discount_claimAmount;
        public double?   discount_claimCostCorrection;
        public string?   discount_comments;
        public double?   discount_discount;
        public double?   discount_total;
        public string?   discount_deleted;
    }
}
