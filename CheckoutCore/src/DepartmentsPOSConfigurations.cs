/*
 * Declares the plain data shapes for a POS configuration: receipt and article-search column
 * settings, the relation form layout and button layers. The form layout nests three levels: a
 * block holds rows, and each row holds columns. A layer holds its buttons in the same way. None of
 * these classes carries logic; they only hold values.
 */
using Database;
using System.Collections.Generic;

namespace CheckoutCore
{
    /// <summary>
    /// Receipt column widths are doubles, whereas the article search columns use whole-number
    /// widths.
    /// </summary>
    public class POSConfigurationsReceiptColumnsDAO
    {
        public string column_column { get; set; }
        public int column_priority { get; set; }
        public double column_width { get; set; }
    }

    /// <summary>
    /// Same members as the receipt columns, except that column_width is an int here.
    /// </summary>
    public class POSConfigurationsSearchArticleColumnsDAO
    {
        public string column_column { get; set; }
        public int column_priority { get; set; }
        public int column_width { get; set; }
    }

    /// <summary>
    /// block_rows starts out null, because no initializer creates the list, and the same holds for
    /// row_columns below.
    /// </summary>
    public class POSConfigurationsRelationFormBlockDAO
    {
        public string block_title { get; set; }
        public List<POSConfigurationsRelationFormBlockRowDAO> block_rows { get; set; }
    }

    public class POSConfigurationsRelationFormBlockRowColumnDAO
    {
        public int column_size { get; set; }
        public string column_field { get; set; }
        public string column_required { get; set; }
        public string column_vatViesCheck { get; set; }
    }

    public class POSConfigurationsRelationFormBlockRowDAO
    {
        public string row_type { get; set; }
        public List<POSConfigurationsRelationFormBlockRowColumnDAO> row_columns { get; set; }
    }

    /// <summary>
    /// layer_buttons holds this layer's buttons as a nested list and is null until assigned.
    /// </summary>
    public class POSConfigurationsLayersDAO
    {
        public int layer_layerId { get; set; }
        public int layer_configId { get; set; }
        public string layer_description { get; set; }
        public string layer_type { get; set; }
        public List<POSConfigurationsButtonsDAO> layer_buttons { get; set; }
    }

    public class POSConfigurationsButtonsDAO
    {
        public int button_layerId { get; set; }
        public string button_element { get; set; }
        public int button_positionX { get; set; }
        public int button_positionY { get; set; }
        public string button_action { get; set; }
        public string button_availability { get; set; }
        public string button_text { get; set; }
        /// <summary>
        /// Nullable members such as this one can be left null, unlike the plain int fields above,
        /// which always hold a number and default to 0.
        /// </summary>
        public int? button_articleId { get; set; }
        public int? button_departmentId { get; set; }
        public string button_departmentReturn { get; set; }
        public int? button_depositId { get; set; }
        public int? button_openLayerId { get; set; }
        public string button_openLayerAutoClose { get; set; }
        public int? button_reasonId { get; set; }
        public string button_discountType { get; set; }
        public double? button_discountValue { get; set; }
        public string button_discountValueInput { get; set; }
        public int? button_pricelevel { get; set; }
        public int? button_paymentMethodId { get; set; }
        public string button_reportSaleZones { get; set; }
        public string button_displayStyle { get; set; }
        public int? button_displayColor { get; set; }
        public string button_displayText { get; set; }
        public string button_displayIcon { get; set; }
        public int? button_displayStorageId { get; set; }
        public string button_displayStorageHash { get; set; }
        public string button_displayStorageThumbnail { get; set; }
        public string button_displayImageFromArticle { get; set; }
        public int? button_displayArticleImageStorageId { get; set; }
        public string button_displayArticleImageHash { get; set; }
        public string button_displayArticleImageThumbnail { get; set; }
    }

}
