/*
 * Keeps one relation as a single flat record: company and tax details under the relation_ prefix,
 * a contact person under person_, and a postal address under address_. These are the same groups
 * that the Person, Company and Address structs hold separately. It derives from PropEqual and adds
 * only these properties.
 */
using AvaloniaTools;

namespace CheckoutCore.DAO
{
    public class RelationsDAO : PropEqual
    {
        public int relation_relationId { get; set; }

        public string relation_companyname { get; set; }

        public string relation_holdingname { get; set; }

        public string relation_coc { get; set; }

        public string relation_vat { get; set; }

        public string relation_vatViesVerified { get; set; }

        public string relation_vatViesTimestamp { get; set; }

        public string relation_vatViesCompanyname { get; set; }

        public string relation_vatViesAddress { get; set; }

        public string relation_vatViesIntracommunity { get; set; }

        public string relation_vatLiable { get; set; }

        public int relation_businessTypeId { get; set; }

        public int relation_groupId { get; set; }

        public int relation_conditionGroupId { get; set; }

        /// <summary>
        /// Only three properties get explicit defaults: price level 1, and "N" for payment on
        /// account and for title. The rest start as null or 0.
        /// </summary>
        public int relation_pricelevel { get; set; } = 1;

        public string relation_paymentOnAccount { get; set; } = "N";

        public string relation_bankname { get; set; }

        public string relation_iban { get; set; }

        public string relation_bic { get; set; }

        public string relation_website { get; set; }

        /// <summary>
        /// The default "N" equals the name of the Title enum member N.
        /// </summary>
        public string person_title { get; set; } = "N";

        public string person_firstname { get; set; }

        public string person_insertion { get; set; }

        public string person_lastname { get; set; }

        public string person_phonenumber { get; set; }

        public string person_mobilenumber { get; set; }

        public string person_mailaddress { get; set; }

        public string address_street { get; set; }

        public string address_housenumber { get; set; }

        public string address_zipcode { get; set; }

        public string address_city { get; set; }

        public string address_state { get; set; }

        public int address_countryId { get; set; }
    }
}
