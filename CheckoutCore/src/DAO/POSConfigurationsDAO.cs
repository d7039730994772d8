/*
 * Holds one point-of-sale configuration as plain properties with no behaviour of its own: scalar
 * settings stored as ints and strings, then lists of column, form-block, layer and button objects.
 * Nothing here checks or links the values, so their meaning comes from the code that fills or
 * reads them.
 */
using System.Collections.Generic;

namespace CheckoutCore.DAO
{
    public class POSConfigurationsDAO
    {
        public int config_configId { get; set; }
        public string config_description { get; set; }

        public int config_pricelevel { get; set; }

        public string config_loginMode { get; set; }

        public int config_autoBlock { get; set; }

        public string config_useSlots { get; set; }

        public string config_strictMode { get; set; }

        public int config_receiptDesignId { get; set; }

        public string config_autoPrintReceipt { get; set; }

        public int config_invoiceTypeId { get; set; }

        public string config_customerDisplay { get; set; }

        public string config_customerDisplayDefaultColor { get; set; }
        public int config_customerDisplayDefaultLogoStorageId { get; set; }

        public string config_customerDisplayDefaultLogoStorageHash { get; set; }

        public string config_customerDisplayDefaultShowImages { get; set; } 

        public string config_customerDisplayCustomXaml { get; set; }
        
        /// <summary>
        /// Each list property starts as an empty list, so a newly constructed instance can be
        /// enumerated or appended to without a null check; the setter can still replace the list
        /// with null.
        /// </summary>
        public List<POSConfigurationsReceiptColumnsDAO> config_interfaceReceiptColumns { get; set; } = new List<POSConfigurationsReceiptColumnsDAO>();
        
        public List<POSConfigurationsSearchArticleColumnsDAO> config_interfaceSearchArticleColumns { get; set; } = new List<POSConfigurationsSearchArticleColumnsDAO>();
        
        /// <summary>
        /// This list is two levels deep: the outer list holds inner lists of form blocks.
        /// </summary>
        public List<List<POSConfigurationsRelationFormBlockDAO>> config_interfaceRelationForm { get; set; } = new List<List<POSConfigurationsRelationFormBlockDAO>>();

        public List<List<string>> config_interfaceRelationRecognitionFields { get; set; } = new List<List<string>>();

        public List<POSConfigurationsLayersDAO> config_layers { get; set; } = new List<POSConfigurationsLayersDAO>();

        public List<POSConfigurationsButtonsDAO> config_buttons { get; set; } = new List<POSConfigurationsButtonsDAO>();
    }
}
