/*
 * Holds articles in two classes, neither with logic. ArticlesSimplifiedDAO keeps a short record
 * with one price level and plain numbers for deposit, article_homeCopy and removal. ArticlesDAO
 * keeps the full record, where most linked items (department, group, factory, brand, box, package,
 * VAT, deposit, location) appear as an int id next to their text.
 */
namespace CheckoutCore.DAO
{
    public class ArticlesSimplifiedDAO
    {
        /// <summary>
        /// article_vatPercentage is an int here but a double in ArticlesDAO, so putting a double
        /// into it needs an explicit cast, which drops the fraction.
        /// </summary>
        public int article_articleId { get; set; }
        public string article_identifier { get; set; }
        public string article_description { get; set; }
        public string article_contents { get; set; }
        public double article_pricelevel { get; set; }
        public int article_vatPercentage { get; set; }
        public double article_deposit { get; set; }
        public double article_homeCopy { get; set; }
        public double article_removal { get; set; }
        public string article_location { get; set; }
    }
    public class ArticlesDAO
    {
        /// <summary>
        /// Kept as a string; nothing in this class parses or compares it.
        /// </summary>
        public string article_revisionTimestamp { get; set; }
        public int article_articleId { get; set; }
        public string article_description { get; set; }
        // department
        public int article_departmentId { get; set; }
        public string article_department { get; set; }
        // group
        public int article_groupId { get; set; }
        public string article_group { get; set; }
        // commercial group
        public int article_commmericalGroupId { get; set; }
        public string article_commericalGroup { get; set; }
        // factory
        public int article_factoryId { get; set; }
        public string article_factory { get; set; }
        // brand
        public int article_brandId { get; set; }
        public string article_brand { get; set; }
        public string article_type { get; set; }
        /// <summary>
        /// Each of these is a single string, not a collection; nothing here splits them.
        /// </summary>
        public string article_assortments { get; set; }
        public string article_lists { get; set; }
        public string article_dynamicGroups { get; set; }

        // boxes
        public int article_boxId { get; set; }
        public string article_box { get; set; }
        public string article_boxContents { get; set; }

        // packaging
        public int article_packageId { get; set; }
        public string article_package { get; set; }
        public string article_contents { get; set; }
        public int article_contentsUnitId { get; set; }
        public string article_contentsUnit { get; set; }
        public int article_mainContentsCalculated { get; set; }
        public int article_weightPresentationContents { get; set; }
        public int article_weightPresentationContentsUnitId { get; set; }
        public double article_weightTare { get; set; }

        // vat
        public int article_vatId { get; set; }
        public string article_vatDescription { get; set; }
        public double article_vatPercentage { get; set; }
        public double article_purchase { get; set; }
        public double article_cost { get; set; }
        /// <summary>
        /// The ten price levels are separate properties, not an array, so picking one by its number
        /// takes a switch or reflection.
        /// </summary>
        public double article_pricelevel1 { get; set; }
        public double article_pricelevel2 { get; set; }
        public double article_pricelevel3 { get; set; }
        public double article_pricelevel4 { get; set; }
        public double article_pricelevel5 { get; set; }
        public double article_pricelevel6 { get; set; }
        public double article_pricelevel7 { get; set; }
        public double article_pricelevel8 { get; set; }
        public double article_pricelevel9 { get; set; }
        public double article_pricelevel10 { get; set; }
        // deposit
        public int article_depositId { get; set; }
        public string article_depositDescription { get; set; }
        public double article_depositValue { get; set; }
        // homecopy
        public int article_homeCopyId { get; set; }
        public string article_homeCopyDescription { get; set; } // name
        public double article_homeCopyValue { get; set; }
        public double article_removal { get; set; }
        public string article_disabledConditions { get; set; }
        /// <summary>
        /// These are ints, not bools, so this class does not limit them to 0 and 1.
        /// </summary>
        public int article_requireSerials { get; set; }
        public int article_requireDescriptions { get; set; }
        public int article_requireAge { get; set; }
        // location
        public int article_locationId { get; set; }
        public string article_locationDescription { get; set; }
        public string article_locationShort { get; set; }
        public string article_shelf { get; set; }
        public string article_row { get; set; }
        public string article_position { get; set; }

        /// <summary>
        /// Each record holds a single barcode string.
        /// </summary>
        public string article_barcode { get; set; }
        public string article_weightInfo { get; set; }
    }
}
